using System;
using System.Diagnostics;
using System.Threading;

namespace EvroRo.Utils
{
    public class WindowsUserHelper
    {
        public static bool isWindowsUserAdmin()
        {
            // The result stays true unless the login name is missing from the group listing.
            bool bIsAdmin = true;
            string login = System.Environment.UserName.ToLower();

            string filename = "net.exe";
            string arg = " localgroup administrators";
            Process proc = new Process();

            proc.StartInfo = new ProcessStartInfo(filename, arg);
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            proc.Start();
            // This polls until net.exe exits and blocks the calling thread in the meantime.
            while (!proc.HasExited)
            {
                Thread.Sleep(100);
            }

            // Standard output is read only after the process exits, so a listing that fills the
            // pipe buffer could keep it from exiting.
            string strOutput = proc.StandardOutput.ReadToEnd();
            strOutput = strOutput.ToLower();
            // This is a substring test on the whole output, so a login that is part of another
            // listed name also counts as admin.
            if (!strOutput.Contains(login))
            {
                bIsAdmin = false;
            }

            return bIsAdmin;
        }
    }
}
