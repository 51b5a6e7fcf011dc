/*
 * Turns one 512-byte miniSEED record into a SeedRecord. The native decompressor yields the float
 * samples, and the station, channel, start time and sample rate are read straight from fixed
 * big-endian header offsets. For each station and channel, records are dropped until one starts
 * exactly on a whole second. That lock is held in a static map shared by every caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SeedLinkClient.MiniSEED
{
    public class SeedRecord
    {
        public string Station { get; set; }
        public string Channel { get; set; }
        public ushort SPS { get; set; }
        public DateTime StartTime { get; set; }
        public float[] Samples { get; set; }
        public byte[] RawBytes { get; set; }

        public uint Fraction { get; set; }   // start-time fraction in 100-µs units
    }

    public static class MiniSeedDecoder
    {
        // Shared by the sessions, each decoding on its own thread.
        private static readonly ConcurrentDictionary<string, bool> _sessionStarted = new ConcurrentDictionary<string, bool>();

        public static SeedRecord Decode(byte[] miniSeedBlock)
        {
            // Any length other than 512 is rejected, such as a whole 520-byte SeedLink frame that
            // still carries its header.
            if (miniSeedBlock == null || miniSeedBlock.Length != 512)
                return null;

            float[] buffer = new float[1000];
            // The decoder gets the buffer length as its capacity, so at most 1000 samples come
            // back; a count of zero or less ends the call with null.
            int decodedSamples = MiniSeedInterop.decompress_miniseed(miniSeedBlock, miniSeedBlock.Length, buffer, buffer.Length);
            if (decodedSamples <= 0)
                return null;

            // ---- DERIVE KEY  ---------------------------------------------
            string station = "UNKNOWN", channel = "??";
            if (miniSeedBlock.Length >= 16)
            {
                try
                {
                    station = Encoding.ASCII.GetString(miniSeedBlock, 8, 5).Trim();
                    channel = Encoding.ASCII.GetString(miniSeedBlock, 15, 3).Trim();
                }
                catch { /* ignore decode errors */ }
            }
            // Padding spaces are trimmed first, so station "AB" and channel "HHZ" give the key
            // "AB_HHZ".
            string key = $"{station}_{channel}";

            // ---- INITIAL‑DAY SYNC ----------------------------------------
            if (!_sessionStarted.ContainsKey(key))
                _sessionStarted[key] = false;

            // Two bytes at offsets 28-29, high byte first, in units of 100 µs. Until a key has
            // seen a record with fraction 0, records with any other fraction return null; once a
            // fraction-0 record passes, every later record for that key passes whatever its
            // fraction. Example: fractions 2500, 0, 2500 give null, record, record.
            uint fraction = (ushort)(
                (miniSeedBlock[28] << 8) | miniSeedBlock[29]
            );

            // if this is a non‑zero fraction and we haven't locked onto tz yet, skip
            if (fraction != 0 && !_sessionStarted[key])
                return null;
            _sessionStarted[key] = true;
            // ---------------------------------------------------------------

            float[] samples = new float[decodedSamples];
            Array.Copy(buffer, samples, decodedSamples);

            // Day of year counts from 1, so day 60 of 2024 is 1 January plus 59 days, which is 29
            // February.
            int year = (miniSeedBlock[20] << 8) | miniSeedBlock[21];
            int dayOfYear = (miniSeedBlock[22] << 8) | miniSeedBlock[23];
            int hour = miniSeedBlock[24];
            int minute = miniSeedBlock[25];
            int second = miniSeedBlock[26];



            // fraction of second
            double totalSeconds = fraction * 0.0001; //100µs units
            // One tick is 100 ns, so each fraction unit is 1000 ticks: a fraction of 2500 gives
            // 0.25 s, or 2,500,000 ticks.
            long tickOffset = (long)(totalSeconds * TimeSpan.TicksPerSecond);

            // build UTC DateTime straight from the BTIME fields
            DateTime dt = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                            .AddDays(dayOfYear - 1)
                            .AddHours(hour)
                            .AddMinutes(minute)
                            .AddSeconds(second);

            DateTime startTime = dt.AddTicks(tickOffset);


            // The two bytes at offsets 32-33, high byte first, are taken as the samples per
            // second.
            ushort sps = (ushort)((miniSeedBlock[32] << 8) | miniSeedBlock[33]);

            return new SeedRecord
            {
                Station = station,
                Channel = channel,
                SPS = sps,
                StartTime = startTime,
                Samples = samples,
                RawBytes = miniSeedBlock,
                Fraction = fraction
            };
        }

    }
}
