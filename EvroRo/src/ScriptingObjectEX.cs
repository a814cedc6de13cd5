/*
 * Adds to the scripting bridge the calls page script makes to launch content files, request a
 * product install, report a correct answer and exchange handshake xml. Install, answer and
 * handshake calls are passed to host subscribers through events. LaunchLink instead resolves the
 * file against WebFactory's content path and starts it itself, logging and showing any failure.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Galtalio.Desktop.Utils;

namespace EvroRo
{
    /// <summary>
    /// This class extends the ScriptingObject so that it can  
    /// Launch ContQuals and HTML files, handle new product
    /// installation requests from the CTVCatalog, as well
    /// as generate special message boxes for when a user 
    /// correctly answers a simulation question.
    /// </summary>

    [ComVisible(true)]
    public class ScriptingObjectEX : ScriptingObject
    {
        public event ProductInstallEvent ProductInstall;
        public event CorrectAnswerEvent CorrectAnswer;
        public event CatalogHandshakeEvent CatalogHandshake;

        public delegate void ProductInstallEvent(string xml);
        public delegate void CorrectAnswerEvent(string message);
        public delegate string CatalogHandshakeEvent(string xml);

        /// <summary>
        /// Launches ContQual Exe or HTML File
        /// Path is relative to the web server's content directory
        /// </summary>
        /// <param name="identifier">Examples: SimIndex.html; MyContQual.exe; Content40/SomeFile.exe</param>
        public void LaunchLink(string identifier)
        {
            try
            {
                // Both paths go through GetFullPath so that ".." parts are resolved before
                // comparing; an identifier such as ..\other.exe resolves outside the content root,
                // fails the prefix test and is ignored without any message.
                string contentRoot = System.IO.Path.GetFullPath(WebFactory.Instance.Path + "\\");
                string target = System.IO.Path.GetFullPath(WebFactory.Instance.Path + "\\" + identifier);
                if (!target.StartsWith(contentRoot, StringComparison.OrdinalIgnoreCase))
                    return;
                // Process.Start opens the resolved file with its associated program, so an html
                // file opens in the default handler rather than in the in-app browser.
                System.Diagnostics.Process.Start(target);

            } // end try
            catch (System.Exception ex)
            {

                string errorMessageHeader = "ScriptingObjectEX." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(errorMessageHeader, ex);
                ErrorDetails.Show(errorMessageHeader + "\n" + ex);

            } // end catch

        } // end method LaunchLink

        public void InstallProduct(string xml)
        {
            if (ProductInstall != null)
                ProductInstall(xml);
        }


        /// <summary>
        /// Raises the correct answer event, or shows a message box when it has no handler
        /// </summary>
        /// <param name="message">Text of the correct answer message</param>
        public void ShowCorrect(string message) 
        {
            if (CorrectAnswer != null)
                CorrectAnswer(message);
            else
                MessageBoxEX.Show(message );
        }

        public string CTVHandshake(string xml)
        {

            string ret="";
            // With no subscriber the page gets an empty string; with several, the multicast
            // delegate returns only the last handler's result.
            if (CatalogHandshake != null)
                ret = CatalogHandshake(xml);
            return ret;

        }



    }// end class ScriptingObjectEX
} // end Namespace EvroRo
