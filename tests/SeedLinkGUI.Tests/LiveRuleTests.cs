using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json.Linq;
using SeedLinkClient;
using SeedLinkClient.MiniSEED;
using StationStandIn;
using Xunit;

namespace SeedLinkGUI.Tests
{
    /// <summary>
    /// The rules the live jobs rest on: one-second grouping and re-stamping, decimation and axis
    /// bands, split buckets and recording modes, and the reconciler's increase and decrease.
    /// </summary>
    public class LiveRuleTests
    {
        /// <summary>
        /// Form1 shown and loaded on one station at 127.0.0.5, where nothing answers (the probe is
        /// refused at once), with its reconciler stopped so only the test drives it.
        /// </summary>
        private static void WithForm(string station, int channels, string backupJson, Action<Form1, StreamInfo> body)
        {
            Gui.Run(() =>
            {
                Gui.Settings("[{\"StationName\":\"" + station + "\",\"IpAddress\":\"127.0.0.5\",\"MetaPort\":\"1\",\"ChannelCount\":" + channels + "}]", backupJson);
                var form = Gui.StartForm();
                try
                {
                    Assert.True(Gui.Pump(() => Gui.Get<System.Windows.Forms.Timer>(form, "_channelReconciler") != null, 5));
                    Gui.Call(form, "StopChannelReconciler");
                    body(form, StreamManager.Streams[0]);
                }
                finally
                {
                    Live.Close(form);
                }
            });
        }

        /// <summary>A one-second record as the session hands it on, samples first, first + 1, ...</summary>
        private static SeedRecord Rec(string station, string channel, DateTime start, int sps, int first = 0)
        {
            var samples = Enumerable.Range(first, sps).ToArray();
            return new SeedRecord
            {
                Station = station,
                Channel = channel,
                SPS = (ushort)sps,
                StartTime = start,
                Samples = samples.Select(v => (float)v).ToArray(),
                RawBytes = SeedLinkDevice.BuildRecord(station, channel, start, sps, samples)
            };
        }

        private static readonly DateTime T = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void SamplesAreGroupedRestampedDecimatedAndBanded()
        {
            // The session hands on one second of samples at a time, stamped from its first sample,
            // with the raw records they came from.
            var session = new SeedLinkSession();
            var seconds = new List<SeedRecord>();
            session.OnSeedRecordParsed += seconds.Add;
            var raw = Enumerable.Range(0, 4).Select(k => SeedLinkDevice.BuildRecord("RG01", "C01", T.AddSeconds(0.6 * k), 100, Enumerable.Range(60 * k, 60).ToArray())).ToList();
            foreach (var r in raw)
                Gui.Call(session, "HandleMiniSeedPacket", r);
            Assert.Equal(new[] { T, T.AddSeconds(1) }, seconds.Select(s => s.StartTime));
            Assert.Equal(Enumerable.Range(0, 200).Select(v => (float)v), seconds.SelectMany(s => s.Samples));
            Assert.Equal(raw[0].Concat(raw[1]), seconds[0].RawBytes);
            Assert.Equal(raw[2].Concat(raw[3]), seconds[1].RawBytes);

            WithForm("RP01", 2, "{\"Enabled\":false,\"BackupPath\":\"\",\"WindowTimeSize\":1300,\"Stations\":[]}", (form, stream) =>
            {
                var buffer = Gui.Get<Dictionary<string, Queue<(DateTime Time, double Value)>>>(form, "buffers")["RP01_C01"];
                var chart = Live.Charts(form)["RP01_C01"];
                chart.Width = 200;

                // The first record at a rate starts the buffer with its samples.
                form.HandleIncomingRecord(stream, Rec("RP01", "C01", T, 100));
                Assert.Equal(100, buffer.Count);
                // A record starting within the buffer follows its last sample; a later one keeps its gap.
                form.HandleIncomingRecord(stream, Rec("RP01", "C01", T.AddSeconds(0.5), 100, 100));
                form.HandleIncomingRecord(stream, Rec("RP01", "C01", T.AddSeconds(5), 100, 200));
                var times = buffer.Select(b => b.Time).ToList();
                Assert.Equal(new[] { T, T.AddSeconds(1), T.AddSeconds(1.99), T.AddSeconds(5) }, new[] { times[0], times[100], times[199], times[200] });

                // 1000 samples on a plot about 190 px wide: min/max pairs per group, spikes kept, in time order.
                for (int s = 6; s < 13; s++)
                {
                    var r = Rec("RP01", "C01", T.AddSeconds(s), 100, 100 * s);
                    r.Samples[37] = s == 8 ? 1e6f : s == 11 ? -1e6f : r.Samples[37];
                    form.HandleIncomingRecord(stream, r);
                }
                var xs = Live.Xs(chart);
                var ys = Live.Ys(chart);
                Assert.InRange(xs.Count, 300, 420);
                Assert.Equal(xs.OrderBy(x => x), xs);
                Assert.Equal(T.AddSeconds(8.37).ToOADate(), xs[ys.IndexOf(1e6)], 9);
                Assert.Equal(T.AddSeconds(11.37).ToOADate(), xs[ys.IndexOf(-1e6)], 9);
                // The Y axis pads the drawn range by 5 % on each side.
                Assert.Equal(new[] { -1.1e6, 1.1e6 }, new[] { chart.ChartAreas[0].AxisY.Minimum, chart.ChartAreas[0].AxisY.Maximum });

                // Axis bands by the seconds in the window: 1 s up to 20, 10 s, 1 min past 200, 2 min past 1200.
                var axis = Live.Charts(form)["RP01_C02"].ChartAreas[0].AxisX;
                var bands = new List<string>();
                for (int s = 1; s <= 1201; s++)
                {
                    form.HandleIncomingRecord(stream, Rec("RP01", "C02", T.AddSeconds(s), 10));
                    if (s == 20 || s == 21 || s == 201 || s == 1201)
                        bands.Add(axis.Interval + " " + axis.IntervalType + " " + axis.MinorGrid.Interval);
                }
                Assert.Equal(new[] { "1 Seconds 1", "10 Seconds 1", "1 Minutes 10", "2 Minutes 30" }, bands);
            });
        }

        [Fact]
        public void RecordingSplitsByBucketCombinesAndFiltersRecord()
        {
            string rec = Live.TempDir();
            WithForm("RR01", 3, "{\"Enabled\":true,\"BackupPath\":\"" + rec + "\",\"SplitIntervalSeconds\":15,\"Stations\":[{\"StationName\":\"RR01\",\"Combined\":true,\"Channels\":" +
                "[{\"ChannelName\":\"C01\",\"Record\":true},{\"ChannelName\":\"C02\",\"Record\":false},{\"ChannelName\":\"C03\",\"Record\":true}]}]}", (form, stream) =>
            {
                var t1 = new DateTime(2024, 3, 1, 23, 52, 10, DateTimeKind.Utc);
                var t2 = new DateTime(2024, 3, 2, 0, 1, 0, DateTimeKind.Utc);
                Func<string[]> files = () => Directory.GetFiles(rec, "*", SearchOption.AllDirectories).Select(f => f.Substring(rec.Length + 1)).OrderBy(f => f).ToArray();
                Func<string, DateTime, SeedRecord> feed = (ch, t) =>
                {
                    var r = Rec("RR01", ch, t, 100);
                    form.HandleIncomingRecord(stream, r);
                    return r;
                };
                // Combined: the bucket is written once every channel to record has come, C02 left out.
                string allCh = Path.Combine("RR01", "20240301", "RR01_AllCh_20240301_2345-0000.mseed");
                Func<byte[]> written = () => File.ReadAllBytes(Path.Combine(rec, allCh));
                var c01 = feed("C01", t1);
                feed("C02", t1);
                Assert.Empty(files());
                var c03 = feed("C03", t1);
                Assert.Equal(new[] { allCh }, files());
                var expected = c01.RawBytes.Concat(c03.RawBytes).ToArray();
                Assert.Equal(expected, written());

                // A channel that has stopped delivering (C03, nothing for 13 s) is not waited for.
                Gui.Get<Dictionary<string, DateTime>>(form, "_lastSeen")["RR01_C03"] = DateTime.UtcNow.AddSeconds(-13);
                c01 = feed("C01", t1.AddSeconds(1));
                Assert.Equal(expected.Concat(c01.RawBytes), written());

                // Per channel: each record at once to its channel's file, named by its 15-minute bucket.
                BackupSettings.Stations[0].Combined = false;
                c01 = feed("C01", t2);
                feed("C02", t2);
                c03 = feed("C03", t2);
                var c01b = feed("C01", t2.AddSeconds(60));
                string day2 = Path.Combine("RR01", "20240302", "RR01_");
                Assert.Equal(new[] { allCh, day2 + "C01_20240302_0000-0015.mseed", day2 + "C03_20240302_0000-0015.mseed" }, files());
                Assert.Equal(c01.RawBytes.Concat(c01b.RawBytes), File.ReadAllBytes(Path.Combine(rec, files()[1])));
                Assert.Equal(c03.RawBytes, File.ReadAllBytes(Path.Combine(rec, files()[2])));
            });
            Directory.Delete(rec, true);
        }

        [Fact]
        public void ReconcilerRaisesAtOnceLowersAfterThreeTicksAndHold()
        {
            WithForm("RC01", 3, "{\"Enabled\":false,\"BackupPath\":\"\",\"Stations\":[]}", (form, stream) =>
            {
                Action<int> seen = n =>
                {
                    for (int c = 1; c <= n; c++)
                        form.HandleIncomingRecord(stream, Rec("RC01", "C" + c.ToString("D2"), DateTime.UtcNow, 10));
                };
                Action tick = () => Gui.Call(form, "ChannelReconciler_Tick", null, EventArgs.Empty);
                Func<string, JToken> saved = file => JToken.Parse(File.ReadAllText(Path.Combine(Gui.NexusDir, file)));

                // No data yet: no evidence, no change.
                tick();
                Assert.Equal(3, stream.ChannelCount);

                // More channels: taken on the first tick, saved, and the charts rebuilt.
                seen(4);
                tick();
                Assert.Equal(4, stream.ChannelCount);
                Assert.Equal(4, (int)saved("streams.json")[0]["ChannelCount"]);
                Assert.Equal(new[] { "C01", "C02", "C03", "C04" }, saved("backup.json")["Stations"][0]["Channels"].Select(c => (string)c["ChannelName"]));
                Assert.True(Gui.Pump(() => Live.Charts(form).Count == 4 && Live.Sessions(form).Count == 1, 5));

                // Fewer channels: three equal ticks are not enough within 12 s of the first data.
                for (int i = 0; i < 3; i++)
                {
                    seen(2);
                    tick();
                }
                Assert.Equal(4, stream.ChannelCount);
                Gui.Get<Dictionary<string, DateTime>>(form, "_firstDataAt")["RC01"] = DateTime.UtcNow.AddSeconds(-13);
                seen(2);
                tick();
                Assert.Equal(2, stream.ChannelCount);
                Assert.Equal(2, (int)saved("streams.json")[0]["ChannelCount"]);
                Assert.True(Gui.Pump(() => Live.Charts(form).Count == 2 && Live.Sessions(form).Count == 1, 5));
            });
        }
    }
}
