using System;
using System.Diagnostics;
using System.Linq;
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
            string domainLogin = (System.Environment.UserDomainName + "\\" + System.Environment.UserName).ToLower();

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
            // Standard output is read before waiting, so a listing larger than the pipe buffer
            // cannot keep net.exe from exiting.
            string strOutput = proc.StandardOutput.ReadToEnd();
            // This polls until net.exe exits and blocks the calling thread in the meantime.
            while (!proc.HasExited)
            {
                Thread.Sleep(100);
            }
            proc.Close();

            strOutput = strOutput.ToLower();
            // Only the lines below the dashed rule are members, and the login (or domain\login)
            // must equal one of them as a whole.
            var members = strOutput.Substring(strOutput.IndexOf("---") + 1).Split('\n').Select(m => m.Trim());
            if (!members.Contains(login) && !members.Contains(domainLogin))
            {
                bIsAdmin = false;
            }

            return bIsAdmin;
        }
    }
}
