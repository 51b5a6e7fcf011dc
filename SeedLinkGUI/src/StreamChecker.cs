using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SeedLinkGUI
{

    public static class StreamChecker
    {
        /// <summary>
        /// Connects to a SeedLink server, requests all data for one station and returns how many
        /// distinct channel codes arrive within readTimeoutSec seconds. Handshake and stream
        /// failures are thrown to the caller.
        /// </summary>
        public static async Task<int> CheckStreamAsync(string ipAddress, string station, int port = 18000, int readTimeoutSec = 2)
        {
            var channels = new HashSet<string>(StringComparer.Ordinal);
            int timeoutMs = readTimeoutSec * 1000;
            var sw = System.Diagnostics.Stopwatch.StartNew();

            using (var client = new TcpClient())
            {
                await client.ConnectAsync(ipAddress, port);
                using (var stream = client.GetStream())
                {
                    // The read timeout is longer than the loop budget so a read that started near
                    // the end still gets time to finish.
                    stream.ReadTimeout = timeoutMs + 500;      // a touch more
                    stream.WriteTimeout = 1000;

                    await WriteLineRawAsync(stream, "HELLO");
                    // HELLO replies with two lines, the version and then the server id; both must
                    // be consumed before the next command.
                    await ReadLineRawAsync(stream);           // version
                    await ReadLineRawAsync(stream);           // id

                    await WriteLineRawAsync(stream, "STATION " + station);
                    await ExpectOKAsync(stream, "STATION");

                    await WriteLineRawAsync(stream, "DATA");
                    await ExpectOKAsync(stream, "DATA");

                    // Start streaming
                    await WriteLineRawAsync(stream, "END");

                    byte[] header8 = new byte[8];
                    byte[] record512 = new byte[512];

                    // Elapsed time is only checked between records, so one record that blocks can
                    // push the total past the budget up to the read timeout.
                    while (sw.ElapsedMilliseconds < timeoutMs && client.Connected)
                    {
                        // Read fixed 8-byte header
                        await ReadExactAsync(stream, header8, 0, 8);

                        // Read fixed 512-byte record
                        await ReadExactAsync(stream, record512, 0, 512);

                        // Extract exponent and channel name from the record
                        // Bytes 46-47 give the offset of the first blockette, blockette 1000, whose
                        // byte 6 holds the power-of-two record length exponent; e.g. 9 gives 512
                        // and nothing is skipped, while 12 gives 4096, so 3584 bytes are skipped.
                        int blockette1000_exp = record512[((record512[46] << 8) | record512[47]) + 6];
                        int fullRecordSize = 1 << blockette1000_exp;

                        // Takes the 3 bytes at offset 15 as the channel code; trimming drops
                        // padding, and blank codes are not counted.
                        string channelCode = Encoding.ASCII.GetString(record512, 15, 3).Trim();
                        if (!string.IsNullOrEmpty(channelCode))
                            channels.Add(channelCode);

                        // Keeps the stream aligned on the next 8-byte header when records are
                        // longer than 512 bytes.
                        int bytesToSkip = fullRecordSize - 512;
                        if (bytesToSkip > 0)
                            await SkipBytesAsync(stream, bytesToSkip);
                    }

                    // Closing is best effort; the count already gathered is returned even if the
                    // goodbye fails.
                    try
                    {
                        await WriteLineRawAsync(stream, "BYE");
                        stream.Flush();
                        client.Client.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                }
            }
            return channels.Count;
        }

        static Task WriteLineRawAsync(Stream s, string line)
        {
            byte[] b = Encoding.ASCII.GetBytes(line + "\r\n");
            return s.WriteAsync(b, 0, b.Length);
        }

        /// <summary>
        /// Reads one byte at a time so nothing past the newline is consumed from the stream.
        /// Returns null at EOF, and CR characters are dropped.
        /// </summary>
        static async Task<string> ReadLineRawAsync(Stream s)
        {
            var sb = new StringBuilder();
            var buf = new byte[1];
            while (true)
            {
                int n = await ReadWithTimeoutAsync(s, buf, 0, 1);
                if (n == 0) return null;
                byte c = buf[0];
                if (c == (byte)'\n') break;
                if (c != (byte)'\r') sb.Append((char)c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Any reply not starting with OK (case-insensitive), including EOF, aborts the handshake
        /// with the command name in the error.
        /// </summary>
        static async Task ExpectOKAsync(Stream s, string cmd)
        {
            string resp = await ReadLineRawAsync(s);
            if (resp == null || !resp.StartsWith("OK", StringComparison.OrdinalIgnoreCase))
                throw new IOException($"Handshake '{cmd}' failed: {resp}");
        }

        /// <summary>
        /// A single ReadAsync may return fewer bytes, so reading loops until cnt bytes arrive; a
        /// zero-byte read ends it with EndOfStreamException.
        /// </summary>
        static async Task ReadExactAsync(Stream s, byte[] buf, int off, int cnt)
        {
            int read = 0;
            while (read < cnt)
            {
                int n = await ReadWithTimeoutAsync(s, buf, off + read, cnt - read);
                if (n <= 0) throw new EndOfStreamException("Premature EOF");
                read += n;
            }
        }

        /// <summary>
        /// ReadAsync does not honour the stream's ReadTimeout, so the read is raced against it; an
        /// overdue read fails as a timed-out synchronous read would.
        /// </summary>
        static async Task<int> ReadWithTimeoutAsync(Stream s, byte[] buf, int off, int cnt)
        {
            var read = s.ReadAsync(buf, off, cnt);
            if (await Task.WhenAny(read, Task.Delay(s.ReadTimeout)) != read)
                throw new IOException("No data within the read timeout.");
            return await read;
        }

        /// <summary>
        /// Discards cnt bytes through a 4096-byte buffer, reading at most what is still owed each
        /// time.
        /// </summary>
        static async Task SkipBytesAsync(Stream s, int cnt)
        {
            byte[] tmp = new byte[4096];
            while (cnt > 0)
            {
                int toRead = Math.Min(tmp.Length, cnt);
                int n = await ReadWithTimeoutAsync(s, tmp, 0, toRead);
                if (n <= 0) throw new EndOfStreamException("Premature EOF");
                cnt -= n;
            }
        }


    }
    public static class StreamCheckHelper
    {
        /// <summary>
        /// Check how many unique channels a SeedLink server sends in 1 second.
        /// </summary>
        /// <param name="ipAddress">IP address of SeedLink server</param>
        /// <param name="stationName">Station name</param>
        /// <returns>Number of distinct channels seen in 1 second</returns>
        public static async Task<int> CheckChannelCountAsync(string ipAddress, string stationName)
        {
            if (string.IsNullOrWhiteSpace(ipAddress) || string.IsNullOrWhiteSpace(stationName))
                throw new ArgumentException("IP address and station name must be provided.");

            // Fixed SeedLink port 18000 and a 1-second window. The probe ends only at the first
            // record read after the window, up to one record interval later, so the window plus
            // that interval must stay inside the caller's 3 s wait.
            int channelCount = await StreamChecker.CheckStreamAsync( ipAddress, stationName, 18000, 1);
            return channelCount;
        }
    }


}
