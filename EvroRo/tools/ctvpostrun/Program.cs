using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace EvroRo.PostRun
{
    /// <summary>
    /// Started by the viewer when it closes with products to uninstall:
    /// ctvpostrun /app:&lt;viewer name&gt; /file:&lt;postrun_*.xpr&gt;. It waits until the viewer has
    /// exited, removes every path listed in PostRun/Uninstalls of the .xpr file, then the file.
    /// A file name without a folder is looked up in the temp folder, where the viewer writes it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string app = null;
            string file = null;
            foreach (string arg in args)
            {
                int split = arg.IndexOf(':');
                if (split < 0)
                    continue;
                string name = arg.Substring(0, split).ToLower();
                string value = arg.Substring(split + 1);
                if (name == "/app")
                    app = value;
                else if (name == "/file")
                    file = value;
            }

            if (file == null)
            {
                Console.Error.WriteLine("Use: ctvpostrun /app:name /file:postrun.xpr");
                return 1;
            }
            if (Path.GetFileName(file) == file)
                file = Path.Combine(Path.GetTempPath(), file);

            // the viewer still holds its product folders until its process has ended; a viewer
            // started after this one may already use a reinstalled folder, so it is not waited for
            if (app != null)
            {
                int[] viewers = Process.GetProcessesByName(app).Select(p => p.Id).ToArray();
                while (Process.GetProcessesByName(app).Any(p => viewers.Contains(p.Id)))
                {
                    Thread.Sleep(500);
                }
            }

            XElement postRun = XElement.Load(file);
            foreach (XElement path in postRun.Elements("Uninstalls").Elements("Path"))
            {
                try
                {
                    if ((string)path.Attribute("type") == "dir")
                    {
                        if (Directory.Exists(path.Value))
                            Directory.Delete(path.Value, true);
                    }
                    else if (File.Exists(path.Value))
                    {
                        File.Delete(path.Value);
                    }
                }
                catch (Exception err)
                {
                    Console.Error.WriteLine(path.Value + ": " + err.Message);
                }
            }

            File.Delete(file);
            return 0;
        }
    }
}
