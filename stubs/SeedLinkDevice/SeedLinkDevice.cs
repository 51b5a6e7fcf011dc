// Stand-in for the station device: a SeedLink v3 server that streams, once a second, one generated
// 512-byte miniSEED record per channel, with the station's DXM calibration file served on HTTP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StationStandIn
{
    /// <summary>
    /// One device serving several stations. Ports given as 0 are replaced by the bound ports on
    /// Start, so Stop and Start again reuse them.
    /// </summary>
    public class SeedLinkDevice
    {
        public string BindAddress = "127.0.0.1";
        public int SeedLinkPort = 18000;
        public int MetaPort = 8080;
        /// <summary>Samples per record and second; 1 to 112 fit one 512-byte INT32 record.</summary>
        public int Sps = 100;
        /// <summary>Station name (up to 5 characters) to channel count; read every second by running streams.</summary>
        public readonly ConcurrentDictionary<string, int> Stations = new ConcurrentDictionary<string, int>();

        private TcpListener _seedLink, _meta;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _running;

        public void Start()
        {
            if (Sps < 1 || Sps > 112)
                throw new ArgumentOutOfRangeException(nameof(Sps), "1 to 112 samples fit one record");
            _running = true;
            _seedLink = Listen(ref SeedLinkPort, ServeSeedLink);
            _meta = Listen(ref MetaPort, ServeMeta);
        }

        /// <summary>Closes the listeners and every open connection.</summary>
        public void Stop()
        {
            _running = false;
            _seedLink?.Stop();
            _meta?.Stop();
            lock (_clients)
            {
                foreach (var c in _clients)
                    c.Close();
                _clients.Clear();
            }
        }

        private TcpListener Listen(ref int port, Action<NetworkStream> serve)
        {
            var listener = new TcpListener(IPAddress.Parse(BindAddress), port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (_running)
                {
                    TcpClient c;
                    try { c = listener.AcceptTcpClient(); }
                    catch { return; }
                    lock (_clients)
                        _clients.Add(c);
                    new Thread(() =>
                    {
                        try { serve(c.GetStream()); }
                        catch { /* the peer went away */ }
                        c.Close();
                        lock (_clients)
                            _clients.Remove(c);
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// SeedLink commands end in CR or CR LF. A selector such as C01.D picks channel 1; with no
        /// SELECT every channel of the station goes out.
        /// </summary>
        private void ServeSeedLink(NetworkStream s)
        {
            string station = null;
            var selected = new List<int>();
            string line;
            while ((line = ReadLine(s, '\r')) != null)
            {
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                switch (w[0].ToUpperInvariant())
                {
                    case "HELLO":
                        Write(s, "SeedLink v3.0 (NEXUS device stand-in)\r\nNEXUS station device\r\n");
                        break;
                    case "STATION":
                        station = w.Length > 1 && Stations.ContainsKey(w[1]) ? w[1] : null;
                        Write(s, station != null ? "OK\r\n" : "ERROR\r\n");
                        break;
                    case "SELECT":
                        string code = w.Length > 1 ? w[1].Split('.')[0] : "";
                        int n = 0;
                        bool ok = code.Length >= 2 && int.TryParse(code.Substring(code.Length - 2), out n);
                        if (ok)
                            selected.Add(n);
                        Write(s, ok ? "OK\r\n" : "ERROR\r\n");
                        break;
                    case "DATA":
                        Write(s, "OK\r\n");
                        break;
                    case "END":
                        if (station != null)
                            Stream(s, station, selected);
                        return;
                    case "BYE":
                        return;
                    default:
                        Write(s, "ERROR\r\n");
                        break;
                }
            }
        }

        /// <summary>Sends "SL" + 6 hex digits of sequence + the record, for each channel at each whole UTC second.</summary>
        private void Stream(NetworkStream s, string station, List<int> selected)
        {
            Console.WriteLine($"[device] {station}: streaming");
            int seq = 0;
            DateTime second = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            while (_running && Stations.TryGetValue(station, out int count))
            {
                var channels = selected.Count > 0 ? selected.Where(c => c <= count) : Enumerable.Range(1, count);
                foreach (int ch in channels)
                {
                    var samples = new int[Sps];
                    double t0 = second.TimeOfDay.TotalSeconds;
                    for (int i = 0; i < Sps; i++)
                        samples[i] = (int)(1000 * ch * Math.Sin(Math.PI * ch * (t0 + (double)i / Sps)));
                    byte[] packet = new byte[520];
                    Encoding.ASCII.GetBytes("SL" + (seq++ & 0xFFFFFF).ToString("X6")).CopyTo(packet, 0);
                    BuildRecord(station, $"C{ch:D2}", second, Sps, samples).CopyTo(packet, 8);
                    s.Write(packet, 0, packet.Length);
                }
                second = second.AddSeconds(1);
                int wait = (int)(second - DateTime.UtcNow).TotalMilliseconds;
                if (wait > 0)
                    Thread.Sleep(wait);
            }
        }

        /// <summary>
        /// A 512-byte miniSEED v2 record (network AA, blank location) with one blockette 1000 and
        /// big-endian INT32 samples from byte 64. The start's part of a second goes into the BTIME
        /// fraction (100 µs units).
        /// </summary>
        public static byte[] BuildRecord(string station, string channel, DateTime start, int sps, int[] samples)
        {
            var r = new byte[512];
            Encoding.ASCII.GetBytes("000001D " + station.PadRight(5) + "  " + channel.PadRight(3) + "AA").CopyTo(r, 0);
            Put16(r, 20, start.Year);
            Put16(r, 22, start.DayOfYear);
            r[24] = (byte)start.Hour;
            r[25] = (byte)start.Minute;
            r[26] = (byte)start.Second;
            Put16(r, 28, (int)(start.Ticks % TimeSpan.TicksPerSecond / 1000));
            Put16(r, 30, samples.Length);
            Put16(r, 32, sps);
            Put16(r, 34, 1);
            r[39] = 1;                  // one blockette follows
            Put16(r, 44, 64);           // data offset
            Put16(r, 46, 48);           // first blockette
            Put16(r, 48, 1000);
            r[52] = 3;                  // INT32
            r[53] = 1;                  // big-endian
            r[54] = 9;                  // 2^9 = 512 bytes
            for (int i = 0; i < samples.Length; i++)
            {
                Put16(r, 64 + 4 * i, samples[i] >> 16);
                Put16(r, 66 + 4 * i, samples[i]);
            }
            return r;
        }

        private static void Put16(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 8);
            b[at + 1] = (byte)v;
        }

        /// <summary>HTTP/1.0: GET /xplorer-service/dxm/STATION-Calibration.dxm, 404 for anything else.</summary>
        private void ServeMeta(NetworkStream s)
        {
            string[] request = (ReadLine(s, '\n') ?? "").Split(' ');
            while (!string.IsNullOrEmpty(ReadLine(s, '\n')))
            {
            }
            const string prefix = "/xplorer-service/dxm/", suffix = "-Calibration.dxm";
            string path = request.Length > 1 ? request[1] : "";
            string station = path.StartsWith(prefix) && path.EndsWith(suffix)
                ? path.Substring(prefix.Length, path.Length - prefix.Length - suffix.Length) : "";
            bool found = Stations.TryGetValue(station, out int count);
            byte[] body = Encoding.UTF8.GetBytes(found ? Dxm(station, count) : "Not found");
            Write(s, (found ? "HTTP/1.0 200 OK" : "HTTP/1.0 404 Not Found") + "\r\nContent-Type: application/json\r\nContent-Length: "
                + body.Length + "\r\nConnection: close\r\n\r\n");
            s.Write(body, 0, body.Length);
        }

        /// <summary>The calibration file: channel n has Scale 0.5*n and Offset n.</summary>
        private string Dxm(string station, int channels)
        {
            var cal = Enumerable.Range(1, channels).Select(n => string.Format(CultureInfo.InvariantCulture,
                "\"{0}\":{{\"SPS\":{1},\"Type\":\"Velocity\",\"Scale\":{2},\"Offset\":{0},\"Name\":\"C{0:D2}\"}}", n, Sps, 0.5 * n));
            return string.Format(CultureInfo.InvariantCulture,
                "{{\"Id\":\"{0}\",\"TotalChannels\":{1},\"DataStatus\":\"Active\",\"DateCreated\":{2},\"Calibration\":{{{3}}}}}",
                station, channels, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), string.Join(",", cal));
        }

        /// <summary>Reads up to the end character; CR and LF are dropped. Null at end of stream.</summary>
        private static string ReadLine(Stream s, char end)
        {
            var sb = new StringBuilder();
            for (int b; (b = s.ReadByte()) != end; )
            {
                if (b < 0)
                    return null;
                if (b != '\r' && b != '\n')
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static void Write(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }

    public static class Program
    {
        /// <summary>
        /// SeedLinkDevice.exe [--port 18000] [--meta-port 8080] [--sps 100] [--bind 127.0.0.1] ST01:3 ST02:2
        /// </summary>
        public static void Main(string[] args)
        {
            var device = new SeedLinkDevice();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": device.SeedLinkPort = int.Parse(args[++i]); break;
                    case "--meta-port": device.MetaPort = int.Parse(args[++i]); break;
                    case "--sps": device.Sps = int.Parse(args[++i]); break;
                    case "--bind": device.BindAddress = args[++i]; break;
                    default:
                        string[] p = args[i].Split(':');
                        device.Stations[p[0]] = p.Length > 1 ? int.Parse(p[1]) : 1;
                        break;
                }
            }
            device.Start();
            Console.WriteLine($"[device] SeedLink on {device.BindAddress}:{device.SeedLinkPort}, DXM on port {device.MetaPort}, {device.Sps} SPS, stations: "
                + string.Join(" ", device.Stations.Select(kv => kv.Key + ":" + kv.Value)));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
