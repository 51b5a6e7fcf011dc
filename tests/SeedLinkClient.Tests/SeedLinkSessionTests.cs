using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SeedLinkClient.MiniSEED;
using StationStandIn;
using Xunit;

namespace SeedLinkClient.Tests
{
    /// <summary>Sessions against the device stand-in on free loopback ports; station names are unique per test.</summary>
    public class SeedLinkSessionTests
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, and stopping the listener at once closes it again.
        /// This gives a port where nothing answers, which the tests use as a meta port with no
        /// metadata.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs a session until a record of each channel arrives (or 10 s), then stops it.</summary>
        private static async Task<ConcurrentDictionary<string, SeedRecord>> Stream(SeedLinkSession session, SeedLinkDevice device,
            string metaPort, string station, int channels)
        {
            var records = new ConcurrentDictionary<string, SeedRecord>();
            var all = new TaskCompletionSource<bool>();
            session.OnSeedRecordParsed += r =>
            {
                // Records are keyed by channel, so a later record replaces an earlier one and
                // Count is the number of distinct channels seen; TrySetResult ignores calls after
                // the set is complete.
                records[r.Channel] = r;
                if (records.Count == channels)
                    all.TrySetResult(true);
            };
            // Only C01 and C02 are asked for, so a station with three channels on the device still
            // yields at most two channels.
            var run = session.ConnectAndHandshakeAsync("127.0.0.1", device.SeedLinkPort, metaPort, station, "AA", new[] { "C01.D", "C02.D" });
            // A timeout does not fail the test here; missing channels show up in the callers'
            // asserts.
            await Task.WhenAny(all.Task, Task.Delay(10000));
            session.Stop();
            // Assert.Same proves that the session task, not the 5 s delay, finished first, so Stop
            // does end the session; it must then report false.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
            Assert.False(await run);
            return records;
        }

        [Fact]
        public async Task StreamsOneSecondPerChannelWithDxm()
        {
            // Port 0 for both lets the device bind free ports; the meta port handed to the session
            // is read from the device after Start.
            var device = new SeedLinkDevice { SeedLinkPort = 0, MetaPort = 0 };
            device.Stations["SES1"] = 3;
            device.Start();
            try
            {
                var session = new SeedLinkSession();
                var records = await Stream(session, device, device.MetaPort.ToString(), "SES1", 2);

                // SES1 has three channels on the device, so TotalChannels is 3 even though only
                // two are streamed.
                Assert.Equal(3, session.DxmMeta.TotalChannels);
                Assert.Equal(1.0, session.DxmMeta.Calibration["2"].Scale);
                Assert.Equal(2.0, session.DxmMeta.Calibration["2"].Offset);
                Assert.Contains("\"SES1\"", SeedLinkSession.dxmRawByStation["SES1"]);
                Assert.Equal(new[] { "C01", "C02" }, records.Keys.OrderBy(k => k));
                Assert.All(records.Values, r => Assert.Equal(100, r.Samples.Length));
                // Millisecond 0 means every record starts on a whole second.
                Assert.All(records.Values, r => Assert.Equal(0, r.StartTime.Millisecond));
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public async Task MissingDxmStillStreams()
        {
            var device = new SeedLinkDevice { SeedLinkPort = 0, MetaPort = 0 };
            device.Stations["SES2"] = 1;
            device.Start();
            try
            {
                var session = new SeedLinkSession();
                string status = "";
                session.StatusMessage += (s, m) => status += m + "\n";
                // FreePort gives a closed meta port, so the metadata request fails and the session
                // reports it through StatusMessage yet still streams C01.
                var records = await Stream(session, device, FreePort().ToString(), "SES2", 1);

                Assert.Null(session.DxmMeta);
                Assert.Contains("No Metadata found", status);
                Assert.Equal(100, records["C01"].Samples.Length);
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public async Task WrongGreetingFailsAndTheNextAttemptClosesItsConnection()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // The listener accepts one client and writes a greeting the session refuses, then
            // leaves that connection open.
            var accepted = server.AcceptTcpClientAsync().ContinueWith(t =>
            {
                byte[] b = Encoding.ASCII.GetBytes("SeedLink v2.0\r\nold server\r\n");
                t.Result.GetStream().Write(b, 0, b.Length);
                return t.Result;
            });
            try
            {
                var session = new SeedLinkSession();
                int port = ((IPEndPoint)server.LocalEndpoint).Port;
                Assert.False(await session.ConnectAndHandshakeAsync("127.0.0.1", port, FreePort().ToString(), "SES3", "AA", new string[0]));

                // Start's next attempt closes the refused connection before it opens another.
                var retry = session.ConnectAndHandshakeAsync("127.0.0.1", port, FreePort().ToString(), "SES3", "AA", new string[0]);
                // Read returning 0 only after the session closes the first connection is what ends
                // the loop. ReadTimeout makes Read throw rather than hang if the connection stays
                // open.
                var first = (await accepted).GetStream();
                first.ReadTimeout = 5000;
                while (first.Read(new byte[64], 0, 64) > 0) { }
                (await server.AcceptTcpClientAsync()).Close();
                // The second connection is closed without any greeting, so the retry fails too.
                Assert.False(await retry);
            }
            finally
            {
                (await accepted).Close();
                server.Stop();
            }
        }
    }
}
