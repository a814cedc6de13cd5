/*
 * Fills a 100-byte buffer through the native Random export of content.dll and returns a copy
 * trimmed to the byte count that the native call reports.
 */
using Galtalio.Desktop.Utils;
using System.Runtime.InteropServices;
using System;

namespace Galtalio.Desktop.Utils
{
    public static class UnManagedRandom
    {
        static int initialSize = 100;
        [DllImport("content.dll", EntryPoint = "Random")]
        static extern int Content_Random(byte[] info, int size);

        public static byte[] Get()
        {

            byte[] infoResult = new byte[initialSize];
            int x = Content_Random(infoResult, initialSize);
            // A count of zero or less is treated as failure. A count above 100 would make the copy
            // loop index past the buffer and throw.
            if (x <= 0)
                throw new Exception("UnManagedRandom.Get returned 0 bytes");

            byte[] entropy = new byte[x];
            for (int i = 0; i < x; i++)
                entropy[i] = infoResult[i];
            return entropy;
        }
    }
}
