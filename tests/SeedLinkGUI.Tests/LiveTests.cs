using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json.Linq;
using SeedLinkClient;
using SeedLinkClient.MiniSEED;
using StationStandIn;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using Xunit;

namespace SeedLinkGUI.Tests
{
    /// <summary>
    /// Live monitoring (jobs 3 to 11): Form1 as Program builds it, against the device stand-in on
    /// 127.0.0.1 with ST01 (3 channels) and ST02 (2).
    /// </summary>
    public class LiveTests
    {
        /// <summary>
        /// Checks that the Form1 constructor alone reloads streams and backup settings from disk,
        /// logs both loads to the console and the daily log file, and prunes old log files.
        /// </summary>
        [Fact]
        public void SettingsAndLogLoadAtStart()
        {
            Gui.Run(() =>
            {
                // Writes settings for both stations with meta port 1 and recording into
                // '/tmp/nexus-rec'. The next two lines wipe the in-memory copies, so the
                // assertions only pass if Form1 reads the files back.
                Gui.TwoStations(1, true, "/tmp/nexus-rec");
                StreamManager.Streams.Clear();
                BackupSettings.Enabled = false;
                string logs = Path.Combine(Gui.NexusDir, "Logs");
                Directory.CreateDirectory(logs);
                // An empty log named for a date far in the past, which the retention check further
                // down expects to be deleted.
                string old = Path.Combine(logs, "nexus_app_20000101.log");
                File.WriteAllText(old, "");

                var form = new Form1();
                try
                {
                    // The constructor has already filled Streams at this point, before any
                    // pumping, so loading happens synchronously.
                    Assert.Equal(new[] { "ST01:3", "ST02:2" }, StreamManager.Streams.Select(s => s.StationName + ":" + s.ChannelCount));
                    Assert.True(BackupSettings.Enabled);
                    Assert.Equal(new[] { true, false, true }, BackupSettings.Stations[0].Channels.Select(c => c.Record));
                    // Lets the log lines posted to the UI reach the console box before it is read.
                    Gui.Pump(0.3);
                    string shown = Live.Text(form, "textBoxConsole");
                    // Live.Read is needed because the application keeps today's log file open
                    // while writing.
                    string file = Live.Read(Path.Combine(logs, "nexus_app_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
                    foreach (var line in new[] { "Loaded stations from config: 2 station(s).", "Loaded configuration: Enabled=True, Split=10s, Path='/tmp/nexus-rec'" })
                    {
                        Assert.Contains(line, shown);
                        Assert.Contains(line, file);
                    }
                    // Older than the 14 days kept.
                    Assert.False(File.Exists(old));
                }
                finally
                {
                    // Runs in finally so a failed assertion still stops the client and status
                    // timer before the next test builds a form.
                    Live.Close(form);
                }
            });
        }

        /// <summary>
        /// Covers every probe outcome in one run. A count can be raised or lowered, kept on
        /// timeout, or kept when the probe returns 0. The test also checks that the result is saved
        /// and logged and that one chart is built per channel.
        /// </summary>
        [Fact]
        public void ProbeSetsCountsSavesAndLogsKeepsSilentAndZero()
        {
            // ST03 (on the device, with no channels) takes the handshake and sends nothing; ST04's
            // server sends records without a channel code; ST05's sends 4096-byte records of 3000
            // samples, C01 and C02 in turn.
            var blank = Live.RecordServer("127.0.0.4", i => SeedLinkDevice.BuildRecord("ST04", "", DateTime.UtcNow, 100, new int[100]));
            var long4096 = Live.RecordServer("127.0.0.6", i =>
            {
                var r = SeedLinkDevice.BuildRecord("ST05", "C0" + (1 + i % 2), DateTime.UtcNow, 100, new int[100]);
                Array.Resize(ref r, 4096);
                // Bytes 30–31 hold the sample count big-endian: 3000 >> 8 = 11 and 3000 & 0xFF =
                // 184, and 11 × 256 + 184 = 3000.
                r[30] = 3000 >> 8;
                r[31] = 3000 & 0xFF;
                // 12 is the record length as a power of two, 2^12 = 4096, matching the resized
                // array.
                r[54] = 12;
                return r;
            });
            try
            {
                Live.Run(device =>
                {
                    // ST03 is on the device but has no channels. Its session completes the
                    // handshake and then stays silent until the probe's read timeout.
                    device.Stations["ST03"] = 0;
                    Gui.Settings(
                        "[{\"StationName\":\"ST01\",\"IpAddress\":\"127.0.0.1\",\"MetaPort\":\"" + device.MetaPort + "\",\"ChannelCount\":2}," +
                        " {\"StationName\":\"ST02\",\"IpAddress\":\"127.0.0.1\",\"MetaPort\":\"" + device.MetaPort + "\",\"ChannelCount\":5}," +
                        " {\"StationName\":\"ST03\",\"IpAddress\":\"127.0.0.1\",\"MetaPort\":\"1\",\"ChannelCount\":4}," +
                        " {\"StationName\":\"ST04\",\"IpAddress\":\"127.0.0.4\",\"MetaPort\":\"1\",\"ChannelCount\":1}," +
                        " {\"StationName\":\"ST05\",\"IpAddress\":\"127.0.0.6\",\"MetaPort\":\"1\",\"ChannelCount\":1}]",
                        "{\"Enabled\":false,\"BackupPath\":\"\",\"Stations\":[{\"StationName\":\"ST01\",\"Combined\":true,\"Channels\":" +
                        "[{\"ChannelName\":\"C01\",\"Record\":true},{\"ChannelName\":\"C02\",\"Record\":false}]}]}");
                },
                (form, device) =>
                {
                    // Expected results: ST01 and ST02 take the device's 3 and 2, ST03 keeps 4
                    // after the timeout, ST04 keeps 1, and ST05 counts C01 and C02 as 2.
                    var counts = new[] { "ST01:3", "ST02:2", "ST03:4", "ST04:1", "ST05:2" };
                    Assert.Equal(counts, StreamManager.Streams.Select(s => s.StationName + ":" + s.ChannelCount));
                    var saved = JArray.Parse(File.ReadAllText(Path.Combine(Gui.NexusDir, "streams.json")));
                    Assert.Equal(counts, saved.Select(s => s["StationName"] + ":" + s["ChannelCount"]));
                    var backup = JObject.Parse(File.ReadAllText(Path.Combine(Gui.NexusDir, "backup.json")));
                    // The saved backup has grown ST01 from two to three channels, all with Record
                    // true, including C02, which was false in the input.
                    Assert.Equal(new[] { "C01True", "C02True", "C03True" },
                        backup["Stations"][0]["Channels"].Select(c => (string)c["ChannelName"] + c["Record"]));

                    string log = Live.Text(form, "textBoxConsole");
                    Assert.Contains("[ST01] Channel count updated from 2 to 3.", log);
                    Assert.Contains("[ST02] Channel count updated from 5 to 2.", log);
                    Assert.Contains("[ST03] Failed to check channel count: No data within the read timeout.", log);
                    Assert.Contains("[ST04] Probe returned 0; keeping configured channel count = 1.", log);
                    Assert.Contains("[ST05] Channel count updated from 1 to 2.", log);
                    Assert.Contains("Saved updated configuration after pre-connect probe. Stations=5", log);
                    // 3 + 2 + 4 + 1 + 2 = 12 charts, one for each channel count above.
                    Assert.Equal(12, Live.Charts(form).Count);
                });
            }
            finally
            {
                // Stopping in finally frees port 18000 on both addresses for later runs. It also
                // makes the server threads' blocked calls throw and exit.
                blank.Stop();
                long4096.Stop();
            }
        }

        /// <summary>
        /// Checks chart order, titles and heights, then the rolling X axis and the calibrated Y
        /// values against the device's known waveform.
        /// </summary>
        [Fact]
        public void ChartsDrawCalibratedSamplesOverRollingWindow()
        {
            Live.Run(null, (form, device) =>
            {
                var charts = Live.Charts(form);
                Assert.Equal(new[] { "ST01_C01", "ST01_C02", "ST01_C03", "ST02_C01", "ST02_C02" }, charts.Keys);
                Assert.Equal("ST02 — C01", charts["ST02_C01"].Titles[0].Text);

                // Five charts with ChannelsInView 4: each takes a quarter of the panel, less margins.
                var panel = Gui.Get<FlowLayoutPanel>(form, "flowLayoutPanelCharts");
                // With four charts in view, each is (panel height − 4 × 4) / 4 high in integer
                // division. For example, a 420-pixel panel gives (420 − 16) / 4 = 101.
                Assert.All(charts.Values, c => Assert.Equal((panel.ClientSize.Height - 4 * 4) / 4, c.Height));

                // A 3-second window at 100 SPS holds 300 points, which the next wait depends on.
                BackupSettings.WindowTimeSize = 3;
                var c03 = charts["ST01_C03"].ChartAreas[0].AxisX;
                Assert.True(Gui.Pump(() => Live.Xs(charts["ST01_C03"]).Count == 300, 8));
                double max = c03.Maximum, min = c03.Minimum;
                // Waits for a newer maximum, proving the axis moves rather than staying at its
                // first range.
                Assert.True(Gui.Pump(() => c03.Maximum > max, 3));
                foreach (var kv in charts)
                {
                    // The key's last character is the channel digit: 'ST02_C01' gives 1.
                    int ch = kv.Key[kv.Key.Length - 1] - '0';
                    var xs = Live.Xs(kv.Value);
                    var ys = Live.Ys(kv.Value);
                    // Each Y is raw × 0.5 × ch + ch. For ch = 2 and raw 1000, that is 1000 × 1 + 2
                    // = 1002, compared to three decimal places.
                    for (int i = 0; i < xs.Count; i++)
                        Assert.Equal((float)(Live.Sample(ch, DateTime.FromOADate(xs[i])) * 0.5 * ch + ch), ys[i], 3);
                    // The axis ends at the newest sample and spans the window (less one sample).
                    var axis = kv.Value.ChartAreas[0].AxisX;
                    Assert.Equal(xs.Last(), axis.Maximum);
                    // Axis values are OLE dates in days, so × 86400 gives seconds. 300 points span
                    // 2.99 s, which falls in the range.
                    Assert.InRange((axis.Maximum - axis.Minimum) * 86400, 2.98, 3.0);
                }
                // The minimum has moved forward by at least about a second since the first
                // reading, so old samples scroll out.
                Assert.InRange((c03.Minimum - min) * 86400, 0.99, 3);
            });
        }

        [Fact]
        public void StatisticsFillPerChannel()
        {
            Live.Run(null, (form, device) =>
            {
                // The statistics tool window is a SignalStatsDataForm, and its signalStats grid
                // holds one item per label and channel category.
                var grid = ((SignalStatsDataForm)Gui.Get<ToolWindow>(form, "_statsWindow")).signalStats;
                var charts = Live.Charts(form);
                // 200 points are two seconds at 100 SPS, enough for the statistics to have been
                // filled from real data.
                Assert.True(Gui.Pump(() => charts.Values.All(c => Live.Xs(c).Count >= 200), 8));
                foreach (var kv in charts)
                {
                    // Turns the chart key into the grid category: 'ST01_C02' becomes 'Station:
                    // ST01 | Channel: C02'.
                    string cat = "Station: " + kv.Key.Replace("_", " | Channel: ");
                    Func<string, string> stat = label => (string)grid.Items.Single(i => i.Category == cat && i.Label == label).Value;
                    int ch = kv.Key[kv.Key.Length - 1] - '0';
                    var ys = Live.Ys(kv.Value);
                    Assert.Equal("100 pts", stat("SPS"));
                    Assert.Equal(ys.Count + " pts", stat("Buffer"));
                    // Integer division, so 250 points are shown as '2 sec'.
                    Assert.Equal(ys.Count / 100 + " sec", stat("Window"));
                    // Scale and Offset are the same 0.5 × ch and ch used for the chart values,
                    // formatted with 11 decimals.
                    Assert.Equal((0.5 * ch).ToString("F11"), stat("Scale"));
                    Assert.Equal(ch.ToString("F11"), stat("Offset"));
                    Assert.Equal(ys.Min().ToString("F8"), stat("MIN"));
                    Assert.Equal(ys.Max().ToString("F8"), stat("MAX"));
                    Assert.Equal(ys.Average().ToString("F8"), stat("Mean"));
                    // The last received time must equal the newest chart X, truncated to whole
                    // seconds.
                    Assert.Equal(DateTime.FromOADate(Live.Xs(kv.Value).Last()).ToString("yyyy-MM-dd HH:mm:ss"), stat("Last rec received"));
                }
            });
        }

        [Fact]
        public void StatusStripGoesLiveCountsAndLogsDisconnect()
        {
            string rec = Live.TempDir();
            // Recording is enabled into a fresh temporary folder, which the disk label must show.
            Live.Run(device => Gui.TwoStations(device.MetaPort, true, rec), (form, device) =>
            {
                Func<string, string> label = name => Gui.Get<RadLabelElement>(form, name).Text;
                // Connection is asynchronous, so the test waits up to 5 s for both stations before
                // reading the other labels.
                Assert.True(Gui.Pump(() => label("_lblConn") == "Connected: 2/2", 5));
                Assert.Equal("LIVE", label("_lblStreaming"));
                Assert.Equal("Channels: 5", label("_lblChannels"));
                // ST01 records C01 and C03, ST02 both channels.
                Assert.Equal("Recording: ON (4)", label("_lblRec"));
                Assert.Equal("Disk: " + rec, label("_lblDisk"));
                Assert.Equal(System.Drawing.Color.MediumSeaGreen, Gui.Get<LightVisualElement>(form, "_ledStreaming").BackColor);

                // Removing ST02 makes the device stop serving it, which must produce a warning and
                // drop the connected count.
                device.Stations.TryRemove("ST02", out _);
                Assert.True(Gui.Pump(() => Live.Text(form, "textBoxConsole").Contains("[WARN]  [Station] ST02 Disconnected") && label("_lblConn") == "Connected: 1/2", 8));
                // Only ST01's three channels are counted once ST02 is gone, and one live station
                // keeps the strip LIVE.
                Assert.Equal("Channels: 3", label("_lblChannels"));
                Assert.Equal("LIVE", label("_lblStreaming"));
            });
            // The form is closed by now, because Live.Run has returned, so the recording folder
            // can be deleted.
            Directory.Delete(rec, true);
        }

        [Fact]
        public void CommunicationLogShowsSessionConsole()
        {
            Live.Run(null, (form, device) =>
            {
                // Once a second, each session sums up the packets it received.
                Assert.True(Gui.Pump(() => System.Text.RegularExpressions.Regex.IsMatch(Live.Text(form, "richTextBoxConsole"),
                    @"\[SeedLink\] PPS=\d+ seq=\d{6}\.\.\d{6} gaps=0 back=0"), 5));
                // The handshake lines are logged before streaming, so they are present once a PPS
                // summary line has appeared.
                string log = Live.Text(form, "richTextBoxConsole");
                foreach (var line in new[] { "[SeedLink] Greeting Line 1: SeedLink v3.0", "[SeedLink] STATION acknowledged.",
                    "[SeedLink] SELECT C03.D acknowledged.", "[SeedLink] Handshake complete. Streaming..." })
                    Assert.Contains(line, log);
            });
        }

        [Fact]
        public void RecordingWritesRawRecordsBesideTheDxm()
        {
            string rec = Live.TempDir();
            Live.Run(device => Gui.TwoStations(device.MetaPort, true, rec), (form, device) =>
            {
                // Station and channel part of each file name, with the bytes written under it.
                Func<Dictionary<string, long>> written = () => (Directory.Exists(rec) ? Directory.GetFiles(rec, "*.mseed", SearchOption.AllDirectories) : new string[0])
                    .GroupBy(f => Path.GetFileName(f).Substring(0, Path.GetFileName(f).IndexOf('_', 5))).ToDictionary(g => g.Key, g => g.Sum(f => new FileInfo(f).Length));
                // Three groups of at least 1024 bytes means at least two 512-byte records per
                // output file.
                Assert.True(Gui.Pump(() => written().Count == 3 && written().Values.All(n => n >= 1024), 8));
                // Sessions are stopped before the files are read and decoded.
                Gui.Call(form, "StopClient");
                // ST01 is combined into one 'AllCh' file, while ST02 writes one file per channel.
                Assert.Equal(new[] { "ST01_AllCh", "ST02_C01", "ST02_C02" }, written().Keys.OrderBy(k => k));

                foreach (var file in Directory.GetFiles(rec, "*.mseed", SearchOption.AllDirectories))
                {
                    var m = System.Text.RegularExpressions.Regex.Match(Path.GetFileName(file), @"^(ST0\d)_(AllCh|C0\d)_(\d{8}_\d{4})-(\d{4})\.mseed$");
                    Assert.True(m.Success, file);
                    var start = DateTime.ParseExact(m.Groups[3].Value, "yyyyMMdd_HHmm", null);
                    // Files go under rec/station/yyyyMMdd, using the date from the file's start
                    // time.
                    Assert.Equal(Path.Combine(rec, m.Groups[1].Value, start.ToString("yyyyMMdd")), Path.GetDirectoryName(file));
                    Assert.Contains("\"Calibration\"", File.ReadAllText(Path.ChangeExtension(file, ".dxm")));
                    // Each file name ends with a time ten minutes after its start.
                    Assert.Equal(start.AddMinutes(10).ToString("HHmm"), m.Groups[4].Value);

                    // libmseed (through the program's decoder) reads every record back, raw and in the bucket.
                    var bytes = File.ReadAllBytes(file);
                    // The file is split into 512-byte records and each is decoded alone, so the
                    // length must be a multiple of 512.
                    var records = Enumerable.Range(0, bytes.Length / 512).Select(i => MiniSeedDecoder.Decode(bytes.Skip(i * 512).Take(512).ToArray())).ToList();
                    Assert.Equal(0, bytes.Length % 512);
                    foreach (var r in records)
                    {
                        Assert.Equal(m.Groups[1].Value, r.Station);
                        Assert.InRange(r.StartTime, start, start.AddMinutes(10));
                        // At 100 SPS, sample 50 lies 0.5 s after the record start. Channel[2] is
                        // the channel digit, as in 'C03'.
                        Assert.Equal(Live.Sample(r.Channel[2] - '0', r.StartTime.AddSeconds(0.5)), r.Samples[50]);
                    }
                    var channels = records.Select(r => r.Channel).Distinct().OrderBy(c => c);
                    if (m.Groups[2].Value == "AllCh")
                        Assert.Equal(new[] { "C01", "C03" }, channels);
                    else
                        Assert.Equal(new[] { m.Groups[2].Value }, channels);
                }
            });
            Directory.Delete(rec, true);
        }

        [Fact]
        public void ReconcilerLowersCountAfterHoldAndRebuilds()
        {
            Live.Run(null, (form, device) =>
            {
                // Measures how long the reconciler waits before accepting the lower count.
                var sw = Stopwatch.StartNew();
                // The device restarts with ST01 reduced to two channels, so the next probe reports
                // fewer than the three configured.
                device.Stop();
                device.Stations["ST01"] = 2;
                device.Start();
                Assert.True(Gui.Pump(() => StreamManager.Streams[0].ChannelCount == 2, 40));
                // The change must take at least 12 s, so a lower count is held rather than applied
                // on first sight.
                Assert.InRange(sw.Elapsed.TotalSeconds, 12, 40);
                Assert.True(Gui.Pump(() => Live.Text(form, "textBoxConsole").Contains("[ST01] Channel count change detected: 3 → 2"), 1));
                // Both streams.json and backup.json must be rewritten with the new count, and the
                // backup drops C03.
                Assert.Equal(2, (int)JArray.Parse(File.ReadAllText(Path.Combine(Gui.NexusDir, "streams.json")))[0]["ChannelCount"]);
                var backup = JObject.Parse(File.ReadAllText(Path.Combine(Gui.NexusDir, "backup.json")));
                Assert.Equal(new[] { "C01", "C02" }, backup["Stations"][0]["Channels"].Select(c => (string)c["ChannelName"]));

                // The rebuild probes again, then builds the charts and sessions anew.
                Assert.True(Gui.Pump(() => Live.Sessions(form).Count == 2, 5));
                Assert.Equal(new[] { "ST01_C01", "ST01_C02", "ST02_C01", "ST02_C02" }, Live.Charts(form).Keys);
                Assert.True(Gui.Pump(() => Live.Charts(form).Values.All(c => Live.Xs(c).Count > 0), 5));
            });
        }

        [Fact]
        public void StopAndStartClient()
        {
            Live.Run(null, (form, device) =>
            {
                Func<string, string> label = name => Gui.Get<RadLabelElement>(form, name).Text;
                Assert.True(Gui.Pump(() => label("_lblStreaming") == "LIVE", 5));
                Gui.Get<RadMenuItem>(form, "mnuStopClient").PerformClick();
                // Stopping removes the sessions synchronously within the click, but the status
                // label only changes on a later timer tick.
                Assert.Empty(Live.Sessions(form));
                Assert.True(Gui.Pump(() => Live.Text(form, "textBoxConsole").Contains("Client STOP requested."), 1));
                Assert.True(Gui.Pump(() => label("_lblStreaming") == "Stopped", 7));
                Assert.Equal("Connected: 0/2", label("_lblConn"));
                // A copy taken now is compared after 1.2 s, so no record may update last-seen
                // times once stopped.
                var lastSeen = new Dictionary<string, DateTime>(Gui.Get<Dictionary<string, DateTime>>(form, "_lastSeen"));
                Gui.Pump(1.2);
                Assert.Equal(lastSeen, Gui.Get<Dictionary<string, DateTime>>(form, "_lastSeen"));
                // A record queued before Stop is still handled once its session is gone.
                form.HandleIncomingRecord(StreamManager.Streams[0], new SeedRecord
                    { Station = "ST01", Channel = "C01", SPS = 100, StartTime = DateTime.UtcNow, Samples = new float[100], RawBytes = new byte[512] });

                Gui.Get<RadMenuItem>(form, "mnuStartClient").PerformClick();
                // Start creates both sessions synchronously within the click, and connection then
                // follows asynchronously.
                Assert.Equal(2, Live.Sessions(form).Count);
                Assert.True(Gui.Pump(() => Live.Text(form, "textBoxConsole").Contains("Client START requested: 2 station(s)."), 1));
                Assert.True(Gui.Pump(() => label("_lblStreaming") == "LIVE" && label("_lblConn") == "Connected: 2/2", 5));
            });
        }
    }

    /// <summary>Runs Form1 against the device and reaches into what it shows.</summary>
    internal static class Live
    {
        /// <summary>
        /// Starts the device (ST01:3, ST02:2) and Form1 on the settings (the two stations when null),
        /// waits until Form1_Load has started the reconciler, runs the body, then stops and closes.
        /// </summary>
        public static void Run(Action<SeedLinkDevice> settings, Action<Form1, SeedLinkDevice> body)
        {
            // Created outside Gui.Run so the finally below stops it even if the UI part fails.
            var device = Gui.Device();
            try
            {
                Gui.Run(() =>
                {
                    (settings ?? (d => Gui.TwoStations(d.MetaPort)))(device);
                    var form = Gui.StartForm();
                    try
                    {
                        // The reconciler timer field is set by Form1_Load, which shows that
                        // loading and probing have run.
                        Assert.True(Gui.Pump(() => Gui.Get<System.Windows.Forms.Timer>(form, "_channelReconciler") != null, 10));
                        // The log lines posted on the way are shown.
                        Application.DoEvents();
                        body(form, device);
                    }
                    finally
                    {
                        // Closing inside Gui.Run keeps it on the UI thread that created the form.
                        Close(form);
                    }
                });
            }
            finally
            {
                device.Stop();
            }
        }

        /// <summary>Stops the sessions and the status timer (which would log into the next form), then closes.</summary>
        public static void Close(Form1 form)
        {
            // StopClient runs first so no session posts to a form being closed. The status timer
            // is then stopped because it would otherwise log into the next test's form.
            Gui.Call(form, "StopClient");
            Gui.Get<System.Windows.Forms.Timer>(form, "_statusTimer").Stop();
            form.Close();
            form.Dispose();
        }

        public static string Text(Form1 form, string box) => Gui.Get<RadTextBox>(form, box).Text;

        public static Dictionary<string, Chart> Charts(Form1 form) => Gui.Get<Dictionary<string, Chart>>(form, "charts");

        public static Dictionary<StreamInfo, SeedLinkSession> Sessions(Form1 form) => Gui.Get<Dictionary<StreamInfo, SeedLinkSession>>(form, "sessions");

        /// <summary>
        /// Reads the series' non-public X or Y list through reflection, giving all point values at
        /// once.
        /// </summary>
        private static List<double> Points(Chart chart, string axis) =>
            (List<double>)typeof(DataPointCollection).GetProperty(axis, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chart.Series["LiveData"].Points);

        public static List<double> Xs(Chart chart) => Points(chart, "X");

        public static List<double> Ys(Chart chart) => Points(chart, "Y");

        /// <summary>The device's raw sample of channel ch at time t (at 100 SPS).</summary>
        public static int Sample(int ch, DateTime t)
        {
            // t0 is the time of day truncated to a whole second, and i is the hundredth of a
            // second within it. For ch = 1 at 00:00:00.500, t0 = 0 and i = 50, giving 1000 × sin(π
            // × 0.5) = 1000.
            double t0 = new DateTime(t.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond).TimeOfDay.TotalSeconds;
            // Truncates, so 507 ms and 500 ms both give sample 50.
            int i = t.Millisecond / 10;
            return (int)(1000 * ch * Math.Sin(Math.PI * ch * (t0 + (double)i / 100)));
        }

        /// <summary>Reads a file that the application log holds open.</summary>
        public static string Read(string path)
        {
            // FileShare.ReadWrite lets this open succeed while the application's writer still
            // holds the file.
            using (var r = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return r.ReadToEnd();
        }

        /// <summary>
        /// Only builds a unique path without creating it. The recording code creates it when it
        /// writes.
        /// </summary>
        public static string TempDir() => Path.Combine(Path.GetTempPath(), "nexus-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        /// <summary>
        /// A SeedLink server on ip:18000 that answers the handshake, then sends the records made by
        /// record(0), record(1), ..., four a second for three seconds.
        /// </summary>
        public static TcpListener RecordServer(string ip, Func<int, byte[]> record)
        {
            // Each server needs its own loopback address because all of them use port 18000.
            var listener = new TcpListener(IPAddress.Parse(ip), 18000);
            listener.Start();
            // Serves a single client and then ends. A background thread does not keep the test
            // process alive.
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var s = client.GetStream();
                        var reader = new StreamReader(s, Encoding.ASCII);
                        // Reads one line from the client before each reply. The greeting takes two
                        // lines, the next two commands get OK, and the fourth gets nothing.
                        foreach (var reply in new[] { "SeedLink v3.0\r\nX\r\n", "OK\r\n", "OK\r\n", "" })
                        {
                            reader.ReadLine();
                            s.Write(Encoding.ASCII.GetBytes(reply), 0, reply.Length);
                        }
                        // 12 packets at 250 ms apart make three seconds of data at four records a
                        // second.
                        for (int i = 0; i < 12; i++)
                        {
                            // Each record is prefixed with an 8-byte 'SL' header, and every packet
                            // carries sequence 000000.
                            var packet = Encoding.ASCII.GetBytes("SL000000").Concat(record(i)).ToArray();
                            s.Write(packet, 0, packet.Length);
                            Thread.Sleep(250);
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
            // Returned so the caller can Stop it. That makes the pending accept or write throw,
            // which the catch above absorbs.
            return listener;
        }
    }
}
