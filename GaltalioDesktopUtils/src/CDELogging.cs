/*
 * Records exception details as a one-element XML entry stamped with the time and origin. The entry
 * is either appended as one line to a file in the configured logs folder or handed to Logger as an
 * error entry. The folder is resolved through PathHelper when the class is first used.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Galtalio.Desktop.Logging;

namespace Galtalio.Desktop.Utils
{
    public class CDELogging
    {
        private static string logFileName = "GaltalioDesktopLog.xml";
        /// <summary>
        /// Resolved once, at type initialization, through GetPathByKey, which also creates the
        /// folder. Later changes to the settings are not picked up.
        /// </summary>
        private static string logPath = PathHelper.GetPathByKey("logs");

        /// <summary>
        /// Changing the name affects only later CDELOG_WriteLogEntry2 calls. The folder stays
        /// fixed.
        /// </summary>
        public static string CDELOG_LogFileName { get { return logFileName; } set { logFileName = value; } }

        private static string GetTempPath()
        {
            string path = logPath;
            // Adds a trailing backslash so the file name can be appended directly.
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }

            return path;
        }

        /// <summary>
        /// write a log entry someone pass an exception.
        /// </summary>
        public static string CDELOG_WriteLogEntry2(string who, Exception ex)
        {
            String path = GetTempPath() + logFileName;
            StreamWriter w;

            // The file is opened before the try block, so a failure to open propagates without
            // running the finally. Once the file is open, the finally always closes it, even if
            // building the XML fails.
            w = File.AppendText(path);
            XmlDocument xmlGenrtr = new XmlDocument();
            try
            {
                xmlGenrtr.LoadXml("<logentry></logentry>");
                xmlGenrtr.DocumentElement.SetAttribute("timestamp", String.Format("{0:G}", DateTime.Now));
                xmlGenrtr.DocumentElement.SetAttribute("origin", who);
                // Setting InnerText escapes the exception's ToString text, so the entry stays
                // well-formed. Each entry is written on its own line, so the file holds a run of
                // root elements rather than a single XML document.
                xmlGenrtr.DocumentElement.InnerText = " " + ex;

                w.WriteLine(xmlGenrtr.OuterXml);
            }
            finally
            {
                w.Close();
                xmlGenrtr.RemoveAll();

            
            }

            // Returns the full log file path so the caller can point to where the entry went.
            return path;
        }

        /// <summary>
        /// write a log entry someone pass an exception.
        /// </summary>
        public static void CDELOG_WriteLogEntry(string who, Exception ex)
        {
            XmlDocument xmlGenrtr = new XmlDocument();
            try
            {
                xmlGenrtr.LoadXml("<info></info>");
                xmlGenrtr.DocumentElement.SetAttribute("timestamp", String.Format("{0:G}", DateTime.Now));
                xmlGenrtr.DocumentElement.SetAttribute("origin", who);
                xmlGenrtr.DocumentElement.InnerText = " " + ex;
                Logger.WriteEntry(xmlGenrtr.OuterXml, "Error");
            }
            finally
            {
                xmlGenrtr.RemoveAll();
            }
        }

    }
}
