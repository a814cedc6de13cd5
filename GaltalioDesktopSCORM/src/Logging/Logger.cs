/*
 * Writes one XML element per call to a log file, choosing the folder at call time and serializing
 * appends within the process through one lock.
 */
using System;
using System.IO;
using System.Xml;

namespace Galtalio.Desktop.Logging
{
    /// <summary>
    /// Appends entries to the desktop log, in the logs folder that the application names through
    /// the AlnoTecDesktopLogs environment variable (see SetEnvVariable).
    /// </summary>
    public static class Logger
    {
        private const string LogsEnvironmentVariable = "AlnoTecDesktopLogs";
        private static string logFileName = "GaltalioDesktopLog.xml";
        private static object syncRoot = new object();

        public static void WriteEntry(string entry, string category)
        {
            // The variable is read on every call, so a change takes effect on the next entry; an
            // unset or empty value falls back to the temp folder.
            string path = Environment.GetEnvironmentVariable(LogsEnvironmentVariable);
            if (String.IsNullOrEmpty(path))
            {
                path = Path.GetTempPath();
            }

            XmlDocument xmlGenrtr = new XmlDocument();
            // Building the element through XmlDocument escapes markup in entry and category. The
            // file is a series of lines, each holding one logentry element, not a single XML
            // document.
            xmlGenrtr.LoadXml("<logentry></logentry>");
            xmlGenrtr.DocumentElement.SetAttribute("timestamp", String.Format("{0:G}", DateTime.Now));
            xmlGenrtr.DocumentElement.SetAttribute("category", category);
            xmlGenrtr.DocumentElement.InnerText = entry;

            lock (syncRoot)
            {
                File.AppendAllText(Path.Combine(path, logFileName), xmlGenrtr.OuterXml + Environment.NewLine);
            }
        }
    }
}
