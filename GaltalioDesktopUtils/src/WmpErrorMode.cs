/*
 * Calls the Windows SetErrorMode API so the process handles critical errors itself rather than
 * having the system show an error dialog.
 */
using System;
using System.Runtime.InteropServices;

namespace Galtalio.Desktop.Utils
{
    public class WmpErrorMode
    {
        [DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [Flags]
        enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000,
        }
        public static void SetCriticalErrorMode()
        {
            // Replaces the whole mode with this single flag and discards the previous mode that
            // SetErrorMode returns.
            SetErrorMode(ErrorModes.SEM_FAILCRITICALERRORS);
        }
    }
}
