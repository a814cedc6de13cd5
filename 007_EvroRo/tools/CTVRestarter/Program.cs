using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace EvroRo.Restarter
{
    /// <summary>
    /// Started by the viewer before it closes itself: waits until the viewer (EvroRo.exe beside
    /// this program) has exited, then starts it again.
    /// </summary>
    public static class Program
    {
        private const string Viewer = "EvroRo";

        public static int Main(string[] args)
        {
            // only one viewer may run, so the new one starts after the old one has ended
            while (Process.GetProcessesByName(Viewer).Length > 0)
            {
                Thread.Sleep(500);
            }

            string viewer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Viewer + ".exe");
            Process.Start(new ProcessStartInfo(viewer) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            return 0;
        }
    }
}
