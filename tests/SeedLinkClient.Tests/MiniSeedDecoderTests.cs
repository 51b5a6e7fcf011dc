using System;
using System.Linq;
using SeedLinkClient.MiniSEED;
using StationStandIn;
using Xunit;

namespace SeedLinkClient.Tests
{
    /// <summary>The decoder keeps first-record state per station and channel, so each test uses its own station.</summary>
    public class MiniSeedDecoderTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 12, 34, 56, DateTimeKind.Utc);

        private static byte[] Record(string station, DateTime start)
        {
            // The samples run from -50 to 49, 100 of them at 100 samples per second, so each
            // record holds one second of data; the good-record test expects these same values back
            // as floats.
            return SeedLinkDevice.BuildRecord(station, "C02", start, 100, Enumerable.Range(-50, 100).ToArray());
        }

        [Fact]
        public void GoodRecordGivesHeaderAndSamples()
        {
            var r = MiniSeedDecoder.Decode(Record("DEC1", T0));

            Assert.Equal("DEC1", r.Station);
            Assert.Equal("C02", r.Channel);
            Assert.Equal(100, r.SPS);
            Assert.Equal(T0, r.StartTime);
            Assert.Equal(Enumerable.Range(-50, 100).Select(i => (float)i), r.Samples);
        }

        [Fact]
        public void BlockNotOf512BytesGivesNull()
        {
            // 520 bytes is not one 512-byte block, so Decode must return null.
            Assert.Null(MiniSeedDecoder.Decode(new byte[520]));
        }

        [Fact]
        public void FractionBeforeFirstWholeSecondIsSkippedThenTaken()
        {
            DateTime half = T0.AddSeconds(1.5);

            // The first DEC2 record starts 1.5 s past T0, so it is skipped. The whole-second
            // record at T0 is then taken. After that, the same half-second start decodes with its
            // time unchanged.
            Assert.Null(MiniSeedDecoder.Decode(Record("DEC2", half)));
            Assert.NotNull(MiniSeedDecoder.Decode(Record("DEC2", T0)));
            Assert.Equal(half, MiniSeedDecoder.Decode(Record("DEC2", half)).StartTime);
        }
    }
}
