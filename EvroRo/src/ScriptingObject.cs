/*
 * Bridges script running in a WPF WebBrowser page to the host: WebFactory sets an instance as the
 * browser's ObjectForScripting, and ComVisible lets page script call its public methods. The SCORM
 * methods forward string arguments to the SCORMRTE12Service held in SCORMService, together with
 * the CurriculumID and ActivityID the host sets beforehand. Every failure is caught and reported
 * through errorOutput, and the caller gets an empty string. Exit, debug and wizard-finished calls
 * are passed on as events, and each is dropped silently when nobody has subscribed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Markup;
using System.Runtime.CompilerServices;

using Galtalio.Desktop.Utils;
using Galtalio.Desktop.SCORM;

namespace EvroRo
{
    [ComVisible(true)]
    public class ScriptingObject
    {


        public event OutputError errorOutput;
        public event ScriptExit  exitTest;
        public event OutputDebug debugOutput; // SCORM API debugging
        public event FinishedWizard finishedWizard; // Event for notification from JS for finished wizard

        /// <summary>
        /// Assigned from outside through SCORMService; while it is null every SCORM call throws
        /// inside its try and returns an empty string.
        /// </summary>
        private SCORMRTE12Service scormService;
        private int curriculumid;
        private int activityid;

        #region Callback delegates
        public delegate void OutputError(string error);
        public delegate void ScriptExit(string action);
        public delegate void OutputDebug(string msg);
        public delegate void FinishedWizard(string xml);
        #endregion

        //--------------
        public ScriptingObject()
        {}
        //----------------
        private void sendDebugOutput(string msg)
        {
            if (debugOutput != null)
                debugOutput(msg);
        }
        //--------
        public void exittest()
        {
            if (exitTest != null)
                exitTest("exit");
        }
  
        // Used to track scorm content
        //--------------
        public SCORMRTE12Service SCORMService
        {
            get
            {
                return scormService;
            }
            set
            {
                scormService = value;
            }
        }

 
        //------------
        public int CurriculumID
        {
            get
            {
                return curriculumid;
            }
            set
            {
                curriculumid = value;
            }
        }
        //-----------
        public int ActivityID
        {
            get
            {
                return activityid;
            }
            set
            {
                activityid = value;
            }
        }
        //------------
        public string InitializeRTESession(string sessionid, string userid, string moduleid, string initArgs)
        {
            sendDebugOutput("InitializeRTESession:" + sessionid + ","
                + userid + "," + moduleid + "," + initArgs);
            string ret = "";
            try
            {

                // userid and moduleid arrive from script as strings, and a non-numeric value makes
                // Convert.ToInt32 throw, which ends in errorOutput and an empty return. The
                // current CurriculumID and ActivityID are passed as they stand, so they must be
                // set first, or 0 goes through.
                ret = scormService.InitializeRTESession(sessionid, Convert.ToInt32(userid),
                       curriculumid, activityid, Convert.ToInt32(moduleid), initArgs);

                sendDebugOutput("InitializeRTESession-return:" + ret);
            }
            catch (Exception ex)
            {
                if (errorOutput != null)
                    errorOutput( ex.Message);
            }
            return ret;
        }


     
        //------------------
        public string LMSInitialize(string sessionid, string param)
        {

            sendDebugOutput("lmsinitialize:" + sessionid + "," + param);
            string ret = "";
            try
            {
                ret = scormService.LMSInitialize(sessionid, param);
            }
            catch (Exception ex)
            {
                if (errorOutput != null)
                    errorOutput( ex.Message);
            }
            return ret;
        }
        //--------------------------
        public string LMSCommit(string sessionid, string param, string sessionXML, string finish)
        {

            sendDebugOutput("lmscommit:" + sessionid + "," + param + "," + finish +","+sessionXML);
            string ret = "";
            try
            {
                // Boolean.Parse accepts only "true" or "false" in any case, with surrounding
                // spaces allowed; any other finish value, such as "1", throws and the commit
                // returns an empty string.
                ret = scormService.LMSCommit(sessionid, param, sessionXML,Boolean.Parse(finish));
            }
            catch (Exception ex)
            {
                if (errorOutput != null)
                    errorOutput( ex.Message);
            }
            
            return ret;
        }
        //--------------------------
        public void WizardFinished(string xml)
        {
            // Carries the xml handed over by page script on to subscribers of finishedWizard
            // unchanged.
            if (finishedWizard != null)
                finishedWizard(xml);
        }
        
    }
}
