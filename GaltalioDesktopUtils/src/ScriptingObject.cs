/*
 * Gives COM-visible script code a bridge that drives a SCORM 1.2 runtime session through
 * SCORMRTE12Service and signals exit or wizard completion back to the host through events. The
 * host must set SCORMService, CurriculumID and ActivityID before script calls
 * InitializeRTESession, because those values are passed along with the script's own arguments.
 * Each service call catches any exception, reports its message through errorOutput and returns an
 * empty string to the script.
 */
using System;
using Galtalio.Desktop.SCORM;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Galtalio.Desktop.Utils
{
    [ComVisible(true)]
    public class ScriptingObject
    {
        public delegate void ScriptExit(string action);
        public event ScriptExit exitTest;
        public delegate void OutputError(string error);
        public event OutputError errorOutput;
        public delegate void OutputDebug(string msg);
        public event OutputDebug debugOutput;
        public delegate void FinishedWizard(string xml);
        public event FinishedWizard finishedWizard;
        
        private SCORMRTE12Service scormService;
        private int curriculumid;
        private int activityid;

        /// <summary>
        /// Debug output is optional; when nothing is subscribed, messages are dropped.
        /// </summary>
        private void sendDebugOutput(string msg)
        {
            if (debugOutput != null)
            {
                debugOutput(msg);
            }
        }
        public void exittest()
        {
            // exitTest is raised without a null check, so a handler must be attached before script
            // calls this.
            exitTest("exit");
        }

        public SCORMRTE12Service SCORMService
        {
            set { scormService = value; }
            get { return scormService; }
        }

        public int CurriculumID
        {
            set { curriculumid = value; }
            get { return curriculumid; }
        }
        public int ActivityID
        {
            set { activityid = value; }
            get { return activityid; }
        }
        public string InitializeRTESession(string sessionid, string userid, string moduleid, string initArgs)
        {
            string retVal;;
            sendDebugOutput("InitializeRTESession:" + sessionid + "," + userid + "," + moduleid + "," + initArgs);
            retVal = "";
            try
            {
                // Script passes IDs as strings. A non-numeric userid or moduleid makes
                // Convert.ToInt32 throw, and the catch then leaves the empty return value.
                retVal = scormService.InitializeRTESession(sessionid, Convert.ToInt32(userid), curriculumid, activityid, Convert.ToInt32(moduleid), initArgs);
                sendDebugOutput("InitializeRTESession-return:" + retVal);
            }
            catch (Exception ex)
            {
                // errorOutput is invoked without a null check, and an exception thrown here is not
                // caught by this method.
                errorOutput(ex.Message);
            }
            return retVal;
        }
        public string LMSInitialize(string sessionid, string param)
        {
            sendDebugOutput("lmsinitialize:" + sessionid + "," + param);
            string retVal = "";
            try
            {
                retVal = scormService.LMSInitialize(sessionid, param);
            }
            catch (Exception ex)
            {
                errorOutput(ex.Message);
            }
            return retVal;
        }
        public string LMSCommit(string sessionid, string param, string sessionXML, string finish)
        {
            sendDebugOutput("lmscommit:" + sessionid + "," + param + "," + finish + "," + sessionXML);
            string retVal = "";
            try
            {   
                // finish must be text that Boolean.Parse accepts, such as true or False. Anything
                // else is reported through errorOutput and an empty string is returned.
                retVal = scormService.LMSCommit(sessionid, param, sessionXML, Boolean.Parse(finish));
            }
            catch (Exception ex)
            {
                errorOutput(ex.Message);
            }
            return retVal;
        }
        
        /// <summary>
        /// Forwards the wizard's result XML to the host when a handler is attached.
        /// </summary>
        public void WizardFinished(string xml)
        {
            if (finishedWizard != null)
            {
                finishedWizard(xml);
            }
        }
    }
}
