using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            int[] running = Process.GetProcessesByName(Viewer).Select(p => p.Id).ToArray();
            while (Process.GetProcessesByName(Viewer).Any(p => running.Contains(p.Id)))
            {
                Thread.Sleep(500);
            }

            string viewer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Viewer + ".exe");
            Process.Start(new ProcessStartInfo(viewer) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            return 0;
        }
    }
}
