/*
 * Exposes a native C decoder to managed code; Decode passes it one 512-byte record and treats a
 * return of zero or less as failure, otherwise as the count of samples written.
 */
using System.Runtime.InteropServices;

namespace SeedLinkClient.MiniSEED
{
    internal static class MiniSeedInterop
    {
        //Decoder C function
        [DllImport("libmseedDLL.dll", EntryPoint = "decompress_miniseed", CallingConvention = CallingConvention.Cdecl)]
        public static extern int decompress_miniseed(byte[] input, int length, [Out] float[] output, int maxSamples);
    }
}
