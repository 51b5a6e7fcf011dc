/*
 * Holds the live figures for one channel: sample rate, buffer size and the span it covers, scale
 * and offset, min, max, mean, and the time data was last received.
 */
using System;

namespace SeedLinkGUI
{
    public sealed class LiveChannelStats
    {
        public int SPS { get; set; }
        public int Buffer { get; set; }
        public int WindowSeconds { get; set; }   // span covered by the current buffer
        public double Scale { get; set; }
        public double Offset { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Mean { get; set; }
        public DateTime LastReceived { get; set; }
    }
}
