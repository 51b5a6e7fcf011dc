/*
 * Keeps a SeedLink v3 feed running. Each attempt opens TCP, downloads the station's DXM
 * calibration JSON over HTTP, runs the HELLO, STATION, SELECT, DATA and END exchange, and then
 * reads fixed 520-byte frames until the link times out, closes or fails. Each frame's 512-byte
 * miniSEED record goes through MiniSeedDecoder, and its samples are regrouped per station and
 * channel into blocks of one sample rate's worth. Those blocks are raised through
 * OnSeedRecordParsed with the raw records gathered since the previous block. Start repeats
 * attempts five seconds apart until Stop clears the flag, and the per-channel buffers live across
 * reconnects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using SeedLinkClient.MiniSEED;
using System.Globalization;

namespace SeedLinkClient
{
    public class SeedLinkSession
    {
        private TcpClient _client;
        private NetworkStream _stream;
        private StreamReader _reader;
        private StreamWriter _writer;
        private DxmMeta _dxmMeta;

        public DxmMeta DxmMeta => _dxmMeta;
        public event EventHandler<string> StatusMessage;

        protected virtual void OnStatusMessage(string msg)
        {
            StatusMessage?.Invoke(this, msg);
        }

        public event Action<SeedRecord> OnSeedRecordParsed;
        public event Action<byte[]> OnMiniSeedPacketReceived;

        /// <summary>
        /// Volatile because Stop writes it from whichever thread calls it, while Start's loop reads
        /// it between attempts.
        /// </summary>
        private volatile bool _shouldReconnect = true;
        //for debugging catching packets
        public bool _seedLinkdebug = false;

        public async Task Start(string host, int port, string metaport, string station, string network, string[] selectors)
        {
            _shouldReconnect = true;

            while (_shouldReconnect)
            {
                Console.WriteLine("[SeedLink] Attempting connection...");
                if (!await ConnectAndHandshakeAsync(host, port,metaport, station, network, selectors))
                {
                    Console.WriteLine("[SeedLink] Connection/handshake failed. Retrying in 5 seconds...");
                    await Task.Delay(5000);
                    continue;
                }

                Console.WriteLine("[SeedLink] Streaming...");

                // Monitor loop for connection health
                while (_client != null && _client.Connected)
                {
                    await Task.Delay(1000);
                }

                Console.WriteLine("[SeedLink] Disconnected. Reconnecting in 5 seconds...");
                await Task.Delay(5000);
            }
        }

        // Optional cancellation method
        public void Stop()
        {
            // The flag is cleared first, so that when closing the client ends the current attempt,
            // Start's loop exits instead of reconnecting; a delay already in progress still runs
            // out before the check.
            _shouldReconnect = false;
            Disconnect();
        }
        //packet logging in console
        private DateTime _pktWinStart = DateTime.MinValue;
        /// <summary>
        /// Counters for the one-second log window: the sequence range, the packet count, jumps
        /// forward past the next number (gaps) and repeats or steps back (backtracks).
        /// </summary>
        private int _pktWinFirstSeq = -1, _pktWinLastSeq = -1, _pktWinCount = 0;
        private int _pktWinGaps = 0, _pktWinBacktracks = 0;
        private const int _pktLogIntervalMs = 1000; // 1s window

        public async Task<bool> ConnectAndHandshakeAsync(string host, int port, string metaport,
            string station, string network, string[] selectors)
        {
            try
            {
                // The client of an earlier attempt (rejected or timed out) is closed before the
                // next one replaces it.
                _client?.Close();
                _client = new TcpClient();
                await _client.ConnectAsync(host, port);
                _stream = _client.GetStream();
                _reader = new StreamReader(_stream, Encoding.ASCII);
                // Commands end with a bare carriage return, and AutoFlush sends each one as soon
                // as it is written.
                _writer = new StreamWriter(_stream, Encoding.ASCII) { NewLine = "\r", AutoFlush = true };

                //try to download metadata file
                string url = $"http://{host}:{metaport}/xplorer-service/dxm/{station}-Calibration.dxm";
                OnStatusMessage($"Fetching DXM metadata from {url}…");
                using (var http = new HttpClient())
                {
                    try
                    {
                        // Any HTTP failure, non-success status or JSON error lands in the catch
                        // below and is only reported, so the handshake goes on without
                        // calibration.
                        var resp = await http.GetAsync(url);
                        resp.EnsureSuccessStatusCode();
                        var json = await resp.Content.ReadAsStringAsync();

                        _dxmMeta = JsonConvert.DeserializeObject<DxmMeta>(json);
                        // A null result or a missing Calibration map is reported here but not
                        // returned from; the dereferences that follow then throw into the same
                        // catch.
                        if (_dxmMeta?.Calibration == null)
                        {
                            OnStatusMessage("ERROR: DXM metadata parse failure.");
                        }

                        // The raw text is stored before the channel listing runs, so it is kept
                        // even when the lines after it throw.
                        dxmRawByStation[station] = json;

                        OnStatusMessage($"Loaded DXM: Sensor Id={_dxmMeta.Id}, Channels={_dxmMeta.TotalChannels}");

                        OnStatusMessage($"Station \"{station}\" Calibration Data:");
                        for (int i = 1; i <= _dxmMeta.TotalChannels; i++)
                        {
                            if (_dxmMeta.Calibration.TryGetValue(i.ToString(), out var cal))
                            {
                                OnStatusMessage($"Channel {i} Offset: {cal.Offset}, scale: {cal.Scale}");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        OnStatusMessage("No Metadata found for the station at: " + host + " cause:" + ex.ToString()+ ".");
                    }
                }

                // Connection Starts
                await _writer.WriteLineAsync("HELLO");
                // The server answers HELLO with two lines; only the first is checked, for a
                // case-insensitive "SeedLink v3.0" prefix.
                string line1 = await _reader.ReadLineAsync();
                string line2 = await _reader.ReadLineAsync();
                if (line1 == null || !line1.StartsWith("SeedLink v3.0", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("[SeedLink] Invalid greeting: " + line1 + " / " + line2);
                    return false;
                }
                Console.WriteLine("[SeedLink] Greeting Line 1: " + line1);
                Console.WriteLine("[SeedLink] Greeting Line 2: " + line2);

                await _writer.WriteLineAsync($"STATION {station} {network}");
                // Each command must be answered with OK before the next is sent, and the first
                // refusal abandons the attempt.
                if (!await ExpectOKAsync("STATION")) return false;

                foreach (var sel in selectors)
                {
                    await _writer.WriteLineAsync($"SELECT {sel}");
                    if (!await ExpectOKAsync("SELECT " + sel)) return false;
                }

                await _writer.WriteLineAsync("DATA");
                if (!await ExpectOKAsync("DATA")) return false;

                // END gets no reply; from here the server sends binary data frames, which
                // StartReceiving reads straight from the network stream.
                await _writer.WriteLineAsync("END");
                Console.WriteLine("[SeedLink] Handshake complete. Streaming...");
                OnStatusMessage("[SeedLink] " + station + " " + network + " Handshake complete. Streaming...");
                // Awaiting the receive loop keeps this call open for the whole streaming period.
                await StartReceiving();
                // Reached only after streaming stops. Since every path here returns false, Start
                // takes its five-second retry branch after each session, however long it streamed.
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SeedLink] Handshake error: " + ex.Message);
                return false;
            }
        }

        //Alert if there is an Error
        private async Task<bool> ExpectOKAsync(string step)
        {
            // A null line means the server closed the connection before answering.
            string resp = await _reader.ReadLineAsync();
            if (resp == null || resp.Trim() != "OK")
            {
                Console.WriteLine("[SeedLink] Unexpected response to " + step + ": " + resp);
                return false;
            }
            Console.WriteLine("[SeedLink] " + step + " acknowledged.");
            return true;
        }

        //Read Packet Sequence
        private async Task StartReceiving()
        {
            try
            {
                byte[] buffer = new byte[520];
                int timeoutMs = 10000; // 10 seconds timeout
                
                while (_client.Connected)
                {
                    int totalRead = 0;
                    // !!!!!important to be 520 bytes!!! 

                    // Read the full 520 bytes in a loop
                    while (totalRead < 520)
                    {
                        // A frame can arrive in several pieces, so reads continue at the current
                        // offset until all 520 bytes are in.
                        var readTask = _stream.ReadAsync(buffer, totalRead, 520 - totalRead);
                        var timeoutTask = Task.Delay(timeoutMs);
                        // Each read races a fresh 10-second delay. If the delay wins, the method
                        // returns with the read still pending and the client open, and the next
                        // attempt's Close at the top of ConnectAndHandshakeAsync shuts it.
                        if (await Task.WhenAny(readTask, timeoutTask) == timeoutTask)
                        {
                            Console.WriteLine("[SeedLink] Timeout: No data received in 10 seconds.");
                            return;
                        }

                        int bytesRead = await readTask;
                        // A read that returns zero bytes means the peer shut the connection.
                        if (bytesRead == 0)
                        {
                            Console.WriteLine("[SeedLink] Server closed the connection.");
                            return;
                        }
                        totalRead += bytesRead;
                    }

                    // Read header SLnnnnnn
                    var header = Encoding.ASCII.GetString(buffer, 0, 8);
                    // The six characters after "SL" are a hex sequence number, so "SL00001A" gives
                    // 26. Only frames that parse this way feed the log window, but the record is
                    // handed on below either way.
                    if (header.StartsWith("SL") && int.TryParse(header.Substring(2, 6), NumberStyles.HexNumber, null, out int seq))
                    {
                        if (_seedLinkdebug)
                        {
                            // for debugging, print every sequence number
                            Console.WriteLine($"[SeedLink] Packet Seq: {seq:D6} (0x{seq:X6})");
                        }
                        else
                        {
                            // once-per-second summary window
                            if (_pktWinStart == DateTime.MinValue)
                            {
                                _pktWinStart = DateTime.UtcNow;
                                _pktWinFirstSeq = _pktWinLastSeq = seq;
                                _pktWinCount = 0;
                                _pktWinGaps = 0;
                                _pktWinBacktracks = 0;
                            }
                            else
                            {
                                // Example: after 5, a 6 counts nothing, a 9 counts a gap, and a 4
                                // or 5 counts a backtrack.
                                if (seq != _pktWinLastSeq + 1)
                                {
                                    if (seq > _pktWinLastSeq + 1) _pktWinGaps++;
                                    else _pktWinBacktracks++;
                                }
                                _pktWinLastSeq = seq;
                            }

                            _pktWinCount++;

                            var now = DateTime.UtcNow;
                            // there were times the packet counter goes beyond the interval (1 sec), that's why it uses >= instead of ==
                            if ((now - _pktWinStart).TotalMilliseconds >= _pktLogIntervalMs)
                            {
                                // The floor guards the division. Dividing by the real elapsed time
                                // also corrects for windows that ran past one second: 120 packets
                                // in 1.2 s gives 100.
                                double secs = Math.Max((now - _pktWinStart).TotalSeconds, 0.001);
                                double pps = _pktWinCount / secs;
                                Console.WriteLine($"[SeedLink] PPS={pps:F0} seq={_pktWinFirstSeq:D6}..{_pktWinLastSeq:D6} gaps={_pktWinGaps} back={_pktWinBacktracks}");

                                _pktWinStart = now;
                                // The new window starts from the packet just counted, so that
                                // packet both closes this range and opens the next.
                                _pktWinFirstSeq = _pktWinLastSeq = seq;
                                _pktWinCount = 0;
                                _pktWinGaps = 0;
                                _pktWinBacktracks = 0;
                            }
                        }
                    }

                    // Process only the 512 bytes after the header

                    byte[] miniSeed = new byte[512];
                    // Bytes 0-7 are the SL header; the decoder accepts only the 512-byte record
                    // that follows.
                    Array.Copy(buffer, 8, miniSeed, 0, 512);
                    HandleMiniSeedPacket(miniSeed);
                }
                Console.WriteLine("[SeedLink] Receive loop exited.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SeedLink] Stream error: " + ex.Message);
            }
        }

        
        public void Disconnect()
        {
            try
            {
                // Closing the stream and client makes a pending read in StartReceiving fail or
                // end, which finishes the receive loop; errors from closing are ignored.
                _stream?.Close();
                _client?.Close();
                Console.WriteLine("[SeedLink] Disconnected.");
                OnStatusMessage("[SeedLink] Disconnected.");
            }
            catch { /* Ignore errors */ }
        }
        /// <summary>
        /// Per-channel state keyed "station_channel": pending timestamped samples, a growable raw
        /// byte buffer with its used length, and the sample rate the buffers were started with.
        /// </summary>
        private readonly Dictionary<string, List<(DateTime timestamp, float sample)>> _oneSecondSampleBuffers = new Dictionary<string, List<(DateTime timestamp, float sample)>>();
        private readonly Dictionary<string, byte[]> _oneSecondRAWBuffers = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, int> _oneSecondRAWBuflen = new Dictionary<string, int>();
        private readonly Dictionary<string, DateTime> _oneSecondStartTime = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, int> _oneSecondSps = new Dictionary<string, int>();
        /// <summary>
        /// Decodes one record, appends its raw bytes and its samples to that channel's buffers,
        /// then emits every full block of SPS samples.
        /// </summary>
        private void HandleMiniSeedPacket(byte[] miniSeed)
        {
            var record = MiniSeedDecoder.Decode(miniSeed);
            // The decoder's whole-second lock also returns null, so records it skips are logged
            // here as decompression failures too.
            if (record == null)
            {
                Console.WriteLine("[SeedLink] Decompression failed.");
                return;
            }

            string bufferKey = $"{record.Station}_{record.Channel.Trim()}";
            ushort currentSps = record.SPS;
            if (currentSps == 0)
            {
                Console.WriteLine("[SeedLink] Invalid sample rate in record.");
                return;
            }

            // Reset buffer if not initialized or SPS has changed
            if (!_oneSecondSampleBuffers.ContainsKey(bufferKey) || !_oneSecondSps.ContainsKey(bufferKey) || _oneSecondSps[bufferKey] != currentSps)
            {
                _oneSecondSps[bufferKey] = currentSps;
                _oneSecondSampleBuffers[bufferKey] = new List<(DateTime, float)>();

                //for Reaw packet raw buffers
                _oneSecondRAWBuffers[bufferKey] = new byte[512 * 10];
                _oneSecondRAWBuflen[bufferKey] = 0;
                
            }

            //Appended RAW buffers
            byte[] rawBuf = _oneSecondRAWBuffers[bufferKey];
            int rawLen = _oneSecondRAWBuflen[bufferKey];
            // When the raw bytes would not fit, capacity doubles, or grows to the exact need if
            // that is larger: a 5120-byte buffer that is full grows to 10240 for the next record.
            if (rawLen + record.RawBytes.Length > rawBuf.Length)
            {
                Array.Resize(ref rawBuf, Math.Max(rawBuf.Length * 2, rawLen + record.RawBytes.Length));
                _oneSecondRAWBuffers[bufferKey] = rawBuf;
            }
            for (int i = 0; i < record.RawBytes.Length; i++)
            {
                _oneSecondRAWBuffers[bufferKey][_oneSecondRAWBuflen[bufferKey]] = record.RawBytes[i];
                _oneSecondRAWBuflen[bufferKey]++;
            }


            // Calculate the time interval between consecutive samples
            TimeSpan sampleInterval = TimeSpan.FromSeconds(1.0 / currentSps);

            // Start time of the current record
            DateTime startTime = record.StartTime;

            var buffer = _oneSecondSampleBuffers[bufferKey];

            // Append samples from the current record to the buffer with timestamps
            for (int i = 0; i < record.Samples.Length; i++)
            {
                DateTime sampleTime = startTime.AddTicks(sampleInterval.Ticks * i);
                buffer.Add((sampleTime, record.Samples[i]));
            }

            // Process buffered samples in chunks of currentSps
            while (buffer.Count >= currentSps)
            {
                // Get the first 'currentSps' samples
                var samplesToSend = buffer.GetRange(0, currentSps);
                // Each block takes its time from its own first sample, so blocks follow the record
                // timing and need not start on a whole second.
                DateTime recordStartTime = samplesToSend[0].timestamp;

                float[] samplesArray = new float[currentSps];
                for (int i = 0; i < currentSps; i++)
                    samplesArray[i] = samplesToSend[i].sample;

                // Copy and reset RAW bytes
                byte[] rawBytesToSend = new byte[_oneSecondRAWBuflen[bufferKey]];
                Array.Copy(_oneSecondRAWBuffers[bufferKey], rawBytesToSend, _oneSecondRAWBuflen[bufferKey]);
                _oneSecondRAWBuflen[bufferKey] = 0;


                // Fraction is not set here and stays 0.
                var outRecord = new SeedRecord
                {
                    Station = record.Station,
                    Channel = record.Channel,
                    SPS = currentSps,
                    StartTime = recordStartTime,
                    Samples = samplesArray,
                    RawBytes = rawBytesToSend
                };

                // Handlers run synchronously inside the receive loop, so a slow handler delays
                // reading the next frame.
                OnSeedRecordParsed?.Invoke(outRecord);

                //Remove the sent samples from the buffer
                buffer.RemoveRange(0, currentSps);
            }
        }

        /// <summary>
        /// Written by every session's thread and read on the UI thread.
        /// </summary>
        public static ConcurrentDictionary<string,string> dxmRawByStation = new ConcurrentDictionary<string,string>();
    }
}
