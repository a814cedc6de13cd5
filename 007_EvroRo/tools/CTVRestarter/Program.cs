using System;
using System.Diagnostics;
using System.IO;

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
            foreach (Process running in Process.GetProcessesByName(Viewer))
                running.WaitForExit();

            string viewer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Viewer + ".exe");
            Process.Start(new ProcessStartInfo(viewer) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            return 0;
        }
    }
}
