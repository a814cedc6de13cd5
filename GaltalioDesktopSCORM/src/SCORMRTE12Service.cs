/*
 * Exposes SCORM 1.2 runtime calls that each return a response XML string, built on one SCORMRTE
 * and the single SCORMSession it hands out. Initialize must run first: it loads two embedded XML
 * templates and passes them, with the connection string, to the RTE. InitializeRTESession creates
 * and stores the session, and LMSInitialize and LMSCommit then act on that stored session,
 * answering with code "101" when there is none. Every call parses a fresh copy of the RTE's
 * default response, marks its method and a false result, and turns a caught exception into error
 * code 101 plus the exception chain. Dispose releases the session, then the RTE.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;

using Galtalio.Desktop.SCORM.Data;

namespace Galtalio.Desktop.SCORM
{
    //-------------------------------------------------------------------------------
    // SCORMRTE12Service class
    //-------------------------------------------------------------------------------
    public class SCORMRTE12Service : IDisposable
    {
        /// <summary>
        /// Stays null until Initialize succeeds. Each public call reads RTE.ResponseXmlNsMgr before
        /// its try block, so calling one before Initialize throws to the caller instead of
        /// returning response XML.
        /// </summary>
        private SCORMRTE rte = null;
        /// <summary>
        /// The one session the LMS calls work on; only InitializeRTESession assigns it.
        /// </summary>
        private SCORMSession session = null;
        private string sqlConnectionString;
        /// <summary>
        /// Namespace URI handed to the RTE and used for the elements this class creates in
        /// responses.
        /// </summary>
        private string scormXmlNs = "http://www.veltaro.com/galtalio/lms/scorm";

        public SCORMRTE12Service(string sqlConnectionString)
        {
            this.sqlConnectionString = sqlConnectionString;
        }

        public void Initialize()
        {
            // One variable serves both resource streams. Each is closed right after loading so the
            // first is released before the second replaces it, and the finally block disposes
            // whichever is still held. If a resource name is not found, GetManifestResourceStream
            // returns null, Load fails and the exception leaves Initialize.
            Stream stream = null;
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                XmlDocument sessionXml = new XmlDocument();
                XmlDocument responseXml = new XmlDocument();

                stream = assembly.GetManifestResourceStream("Galtalio.Desktop.SCORM.Resources.RTE12Session.xml");
                sessionXml.Load(stream);
                stream.Close();

                stream = assembly.GetManifestResourceStream("Galtalio.Desktop.SCORM.Resources.RTE12Response.xml");
                responseXml.Load(stream);
                stream.Close();

                // The RTE is assigned only after both templates have loaded, so a failed load
                // leaves rte null.
                rte = new SCORMRTE();
                rte.Initialize(this.sqlConnectionString, sessionXml, responseXml, scormXmlNs);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }

            }
        }

        private SCORMSession Session
        {
            get { return session; }
            set { session = value; }
        }

        private SCORMRTE RTE
        {
            get { return rte; }
        }

        private string SCORMXmlNs
        {
            get { return scormXmlNs; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the session before the RTE and nulls both, so a second call does nothing; with
        /// disposing false nothing is released.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (rte != null)
                {
                    rte.Dispose();
                    rte = null;
                }
            }
        }

        public string InitializeRTESession(string sessionid, int userid, int? curriculumid, int? activityid, int moduleid, string initArgs)
        {
            // Parsing OuterXml gives an independent copy, so each response starts from the
            // untouched template.
            XmlDocument xml = new XmlDocument();
            XmlNamespaceManager mgr = RTE.ResponseXmlNsMgr;
            // Stays null if the template copy fails to load; the catch block then skips error
            // details and returns the empty document's OuterXml, an empty string.
            XmlNode errorStateNode = null;

            try
            {
                xml.LoadXml(RTE.DefaultResponseXml.OuterXml);

                XmlNode rtenode = xml.DocumentElement;
                errorStateNode = rtenode.SelectSingleNode("scorm:errorState", mgr);
                XmlUtility.SetAttributeValue(rtenode, "method", "InitializeRTESession");
                // The result is set to false first and changed to true only as the last step, so
                // any early failure reports false.
                XmlUtility.SetAttributeValue(rtenode, "result", "false");

                XmlNode sessionNode = rtenode.SelectSingleNode("scorm:session", mgr);
                XmlNode configNode = rtenode.SelectSingleNode("scorm:config", mgr);

                // Retrieve the global error map
                XmlNode errorsNode = xml.CreateElement("errors", SCORMXmlNs);
                // Every ErrorMap entry becomes an entry element with code and text attributes
                // under config, in the dictionary's enumeration order, so the client receives the
                // full error table with the session.
                IEnumerator<KeyValuePair<string, string>> dic = RTE.ErrorMap.GetEnumerator();
                KeyValuePair<string, string> kv;
                XmlNode entryNode;

                while (dic.MoveNext())
                {
                    kv = dic.Current;

                    entryNode = xml.CreateElement("entry", SCORMXmlNs);
                    XmlUtility.SetAttributeValue(entryNode, "code", kv.Key);
                    XmlUtility.SetAttributeValue(entryNode, "text", kv.Value);
                    errorsNode.AppendChild(entryNode);
                }

                configNode.AppendChild(errorsNode);

                // Initialize a session
                Session = RTE.InitializeSession(sessionid, userid, curriculumid, activityid, moduleid, initArgs);

                // Load the session data
                XmlNode snode = Session.Xml.DocumentElement;
                // The five identifying attributes are copied from the session document's root. If
                // one is absent, the indexer returns null, .Value throws, and the catch reports
                // 101 with that exception.
                XmlUtility.SetAttributeValue(sessionNode, "sessionid", snode.Attributes["sessionid"].Value);
                XmlUtility.SetAttributeValue(sessionNode, "userid", snode.Attributes["userid"].Value);
                XmlUtility.SetAttributeValue(sessionNode, "moduleid", snode.Attributes["moduleid"].Value);
                XmlUtility.SetAttributeValue(sessionNode, "curriculumid", snode.Attributes["curriculumid"].Value);
                XmlUtility.SetAttributeValue(sessionNode, "activityid", snode.Attributes["activityid"].Value);
                // The session's child content is copied verbatim into the response's session node.
                sessionNode.InnerXml = snode.InnerXml;

                XmlUtility.SetAttributeValue(rtenode, "result", "true");
                return xml.OuterXml;
            }
            catch (Exception ex)
            {
                if (errorStateNode != null)
                {
                    // Any exception is reported as code 101, whatever its cause.
                    SetErrorState(errorStateNode, "101");
                    SetExceptions(errorStateNode, mgr, ex);
                }

                return xml.OuterXml;
            }
            finally
            {
                xml = null;
            }
        }

        /// <summary>
        /// Walks the InnerException chain and nests one exception element per level, each under the
        /// previous one. For example, exception A wrapping B gives
        /// errorState/exception(A)/exception(B), each with a source attribute and a message child.
        /// </summary>
        private void SetExceptions(XmlNode errorStateNode, XmlNamespaceManager mgr, Exception ex)
        {
            if (errorStateNode != null)
            {
                while (ex != null)
                {
                    XmlNode exchild = XmlUtility.SelectChildNode(errorStateNode, "scorm", "exception", SCORMXmlNs, mgr, true);
                    XmlUtility.SetAttributeValue(exchild, "source", ex.Source);
                    XmlUtility.SetChildNodeText(exchild, "scorm", "message", SCORMXmlNs, mgr, ex.Message);
                    ex = ex.InnerException;
                    // The next inner exception is written beneath the element just made.
                    errorStateNode = exchild;
                }
            }
        }

        private void SetErrorState(XmlNode errorStateNode, string code)
        {
            if (errorStateNode != null)
            {
                XmlUtility.SetAttributeValue(errorStateNode, "code", code);
                // The text comes from the RTE's error lookup for the given code.
                XmlUtility.SetAttributeValue(errorStateNode, "text", RTE.LookupErrorText(code));
            }
        }

        /// <summary>
        /// Works on the stored Session; the outcome depends on RTE.LMSInitialize. On failure, the
        /// code reported is whatever the session's ErrorCode holds.
        /// </summary>
        public string LMSInitialize(string sessionid, string param)
        {
            XmlDocument xml = new XmlDocument();
            XmlNamespaceManager mgr = RTE.ResponseXmlNsMgr;
            XmlNode errorStateNode = null;

            try
            {
                xml.LoadXml(RTE.DefaultResponseXml.OuterXml);
                XmlNode rtenode = xml.DocumentElement;

                errorStateNode = rtenode.SelectSingleNode("scorm:errorState", mgr);
                XmlUtility.SetAttributeValue(rtenode, "method", "LMSInitialize");
                XmlUtility.SetAttributeValue(rtenode, "result", "false");

                // Without a prior InitializeRTESession there is no session, so the reply is code
                // 101 with result false.
                if (Session != null)
                {
                    if (RTE.LMSInitialize(Session, param))
                    {
                        XmlUtility.SetAttributeValue(rtenode, "result", "true");
                    }
                    else
                    {
                        SetErrorState(errorStateNode, Session.ErrorCode);
                    }
                }
                else
                {
                    SetErrorState(errorStateNode, "101");
                }

                return xml.OuterXml;
            }
            catch (Exception ex)
            {
                if (errorStateNode != null)
                {
                    SetErrorState(errorStateNode, "101");
                    SetExceptions(errorStateNode, mgr, ex);
                }

                return xml.OuterXml;
            }
            finally
            {
                // The return value is already computed, so clearing the locals here does not
                // change what is returned.
                mgr = null;
                xml = null;
                errorStateNode = null;
            }
        }

        /// <summary>
        /// The client-supplied sessionXml replaces the session document's content before the RTE
        /// commits it with the finish flag. On success the committed session is echoed back in the
        /// same form InitializeRTESession uses.
        /// </summary>
        public string LMSCommit(string sessionid, string param, string sessionXml, bool finish)
        {
            XmlDocument xml = new XmlDocument();
            XmlNamespaceManager mgr = RTE.ResponseXmlNsMgr;
            XmlNode errorStateNode = null;

            try
            {
                xml.LoadXml(RTE.DefaultResponseXml.OuterXml);
                XmlNode rtenode = xml.DocumentElement;
                errorStateNode = rtenode.SelectSingleNode("scorm:errorState", mgr);

                XmlUtility.SetAttributeValue(rtenode, "method", "LMSCommit");
                XmlUtility.SetAttributeValue(rtenode, "result", "false");

                if (Session != null)
                {
                    // With no resolver, external resources referenced by the incoming XML are not
                    // fetched while it is loaded.
                    Session.Xml.XmlResolver = null;
                    // Malformed sessionXml throws here; the catch reports 101 with the parser's
                    // message and the commit is not attempted.
                    Session.Xml.LoadXml(sessionXml);

                    if (RTE.LMSCommit(Session, param, finish))
                    {
                        XmlNode sessionNode = rtenode.SelectSingleNode("scorm:session", mgr);
                        XmlNode snode = Session.Xml.DocumentElement;
                        // The echoed attributes are read after the commit, so they reflect any
                        // change the RTE made to the session document.
                        XmlUtility.SetAttributeValue(sessionNode, "sessionid", snode.Attributes["sessionid"].Value);
                        XmlUtility.SetAttributeValue(sessionNode, "userid", snode.Attributes["userid"].Value);
                        XmlUtility.SetAttributeValue(sessionNode, "moduleid", snode.Attributes["moduleid"].Value);
                        XmlUtility.SetAttributeValue(sessionNode, "curriculumid", snode.Attributes["curriculumid"].Value);
                        XmlUtility.SetAttributeValue(sessionNode, "activityid", snode.Attributes["activityid"].Value);
                        sessionNode.InnerXml = snode.InnerXml;
                        XmlUtility.SetAttributeValue(rtenode, "result", "true");
                    }
                    else
                    {
                        SetErrorState(errorStateNode, Session.ErrorCode);
                    }
                }
                else
                {
                    SetErrorState(errorStateNode, "101");
                }

                return xml.OuterXml;
            }
            catch (Exception ex)
            {
                if (errorStateNode != null)
                {
                    SetErrorState(errorStateNode, "101");
                    SetExceptions(errorStateNode, mgr, ex);
                }

                return xml.OuterXml;
            }
            finally
            {
                mgr = null;
                xml = null;
                errorStateNode = null;
            }
        }
    }
}
