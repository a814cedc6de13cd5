using System;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Windows.Shapes;
using System.Reflection;

namespace EvroRo.Utils
{
    /// <summary>
    /// One process is shared by all instances through a static field, so every instance starts and
    /// stops the same waiting.exe.
    /// </summary>
    public class WaitRotator : IDisposable
    {
        private static Process _waitproc = null;

        public WaitRotator()
        {
            try
            {
                if (_waitproc == null)
                {
                    // CodeBase is a file URI; removing the "file:\" prefix leaves a plain
                    // directory path.
                    string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase).Replace(@"file:\", "");

                    _waitproc = new Process();
                    _waitproc.StartInfo = new ProcessStartInfo();
                    _waitproc.StartInfo.FileName = "waiting.exe";
                    _waitproc.StartInfo.WorkingDirectory = path;
                    _waitproc.StartInfo.UseShellExecute = false;
                }
                else if (!_waitproc.HasExited)
                {
                    // the running process is shared, not started a second time
                    return;
                }

                // Start runs on every construction that finds no running process, and any failure
                // is silently ignored; a process that failed to start is dropped.
                _waitproc.Start();
            }
            catch
            {
                //eat it
                _waitproc = null;
            }
        }

        /// <summary>
        /// Asks the process to close its window first and kills it only when it is still running.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _waitproc.CloseMainWindow();
                if (!_waitproc.HasExited)
                {
                    _waitproc.Kill();
                }
            }
            catch
            {
                //eat it
            }
        }

        public static void Start()
        {
            if (_waitproc == null)
            {
                new WaitRotator();
            }
            else
            {
                // Start is called again only once the process has exited.
                if (_waitproc.HasExited)
                    _waitproc.Start();
            }
        }

        /// <summary>
        /// Does nothing when no process has been started, as when waiting.exe failed to start.
        /// </summary>
        public static void Stop()
        {
            if (_waitproc == null)
                return;

            if (!_waitproc.HasExited)
                _waitproc.CloseMainWindow();

            if (!_waitproc.HasExited)
                _waitproc.Kill();
        }
    }
}
