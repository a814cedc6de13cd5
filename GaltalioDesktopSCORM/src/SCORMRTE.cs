/*
 * Implements the LMS side of the SCORM runtime calls for sessions stored as XML. Initialize must
 * run first: it sets the shared connection string, builds the error-code table and the maps from
 * module property keys to session XPaths, and keeps the template session and response documents.
 * InitializeSession then loads or creates a learner's session, applies module properties and
 * launch arguments, and returns it. LMSInitialize and LMSCommit act on that session and record
 * errors on it; a finishing commit also grades the score, records interactions and saves.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Galtalio.Desktop.SCORM.Data;
using Galtalio.Desktop.Logging;


namespace Galtalio.Desktop.SCORM
{
	public class SCORMRTE : IDisposable
	{
		private XmlDocument xmlDefaultSession;
		private XmlDocument xmlDefaultResponse;
		private XmlNamespaceManager xmlNsMgr;
		private string scormNsUri;

		/// <summary>
		/// Maps SCORM error codes to their text. SetErrorState looks codes up here, so only the
		/// codes added in Initialize may be passed to it.
		/// </summary>
		private IDictionary<string, string> errorMap;
		/// <summary>
		/// Property keys whose values are copied into the session on every InitializeSession call.
		/// </summary>
		private IDictionary<string, string> propsMap1;
		/// <summary>
		/// Property keys applied only when a new session is created, so a stored mastery score is
		/// not overwritten on later visits.
		/// </summary>
		private IDictionary<string, string> propsMap2;

		public SCORMRTE()
		{
		}

	    public bool IsInitialized
	    {
	        get { return isInitialized; }
	        set { isInitialized = value; }
	    }
        private bool isInitialized = false;

        public XmlDocument DefaultSessionXml
	    {
	        get { return xmlDefaultSession; }
	    }

        public XmlDocument DefaultResponseXml
	    {
            get { return xmlDefaultResponse; }
	    }

        public XmlNamespaceManager ResponseXmlNsMgr
	    {
	        get { return xmlNsMgr; }
	    }

        public IDictionary<string, string> ErrorMap
	    {
	        get { return errorMap; }
	    }

		public void Initialize(string sqlConnectionString, XmlDocument xmlSession, XmlDocument xmlResponse, string scormNsUri)
		{
			// The connection string is static on AbstractDataMgr, so initializing any instance
			// changes it for all of them.
			AbstractDataMgr.SqlConnectionString = sqlConnectionString;

            errorMap = new Dictionary<string, string>();
			errorMap.Add("0", "No Error");
			errorMap.Add("101", "General exception");
			errorMap.Add("201", "Invalid argument error");
			errorMap.Add("202", "Element cannot have children");
			errorMap.Add("203", "Element not an array - cannot have count");
			errorMap.Add("301", "Not initialized");
			errorMap.Add("401", "Not implemented error");
			errorMap.Add("402", "Invalid set value, element is a keyword");
			errorMap.Add("403", "Element is read only");
			errorMap.Add("404", "Element is write only");
			errorMap.Add("405", "Incorrect data type");

            propsMap1 = new Dictionary<string, string>();
			propsMap1.Add("ADLCP:datafromlms", "/scorm:session/scorm:cmi/scorm:launchData");
			propsMap1.Add("ADLCP:maxtimeallowed", "/scorm:session/scorm:cmi/scorm:studentData/scorm:maxTimeAllowed");
			propsMap1.Add("ADLCP:timelimitaction", "/scorm:session/scorm:cmi/scorm:studentData/scorm:timeLimitAction");
			propsMap1.Add("SCORM:commentsfromlms", "/scorm:session/scorm:cmi/scorm:commentsFromLms");

            propsMap2 = new Dictionary<string, string>();
			propsMap2.Add("ADLCP:masteryscore", "/scorm:session/scorm:cmi/scorm:studentData/scorm:masteryScore");

			this.scormNsUri = scormNsUri;

			xmlDefaultSession = xmlSession;
			xmlDefaultResponse = xmlResponse;

			// The response namespace manager is built on the response document's name table and
			// holds only the scorm prefix.
			xmlNsMgr = new XmlNamespaceManager(xmlDefaultResponse.NameTable);
			// Add the SCORM namespace to the namespace manager
			xmlNsMgr.AddNamespace("scorm", scormNsUri);

			IsInitialized = true;
		}

		public void CheckInitializationState()
		{
			if(!IsInitialized)
			{
				throw new SCORMRTEException("Not Initialized");
			}
		}


		public SCORMSession InitializeSession(string sessionid, int userid, int? curriculumid, int? activityid, int moduleid, string initArgs)
		{
			CheckInitializationState();

			SCORMSession session = null;
			XmlDocument xml = null;
			try
			{
				int? sessionId = null;
				// null, an empty string and the literal "null" all mean no session id; any other
				// non-numeric text throws and is wrapped below.
				if(sessionid != null && !sessionid.Equals("") && !sessionid.Equals("null")){ sessionId = Convert.ToInt32(sessionid); }
				session = SCORMRTEDataMgr.SCORMRTESession_Load(sessionId, userid, curriculumid, activityid, moduleid, false);

				xml = new XmlDocument();
				SCORMRTEDataMgr.Module_GetXml(xml, moduleid);

				// The module XML must contain /root/properties, or the SelectNodes call on a null
				// root throws.
				XmlNode root = xml.SelectSingleNode("/root/properties");
				XmlNodeList properties = root.SelectNodes("property");

				if(session == null)
				{
					session = CreateSession(userid, curriculumid, activityid, moduleid);
					for(int i = 0; i < properties.Count; i++)
					{
						XmlNode property = properties[i];
						// The key joins the upper-cased typename and the lower-cased name, so
						// typename "adlcp" with name "MasteryScore" gives "ADLCP:masteryscore".
						string typeNameKey = property.Attributes["typename"].Value.ToUpper() + ":" + property.Attributes["name"].Value.ToLower();
						if(propsMap2.ContainsKey(typeNameKey))
						{
							// SetNodeText writes only into nodes that already exist in the session
							// document; a path absent from the template is skipped silently.
							session.SetNodeText(propsMap2[typeNameKey], property.InnerText);
						}
					}
					// Stored at once, so a first visit left without a commit keeps them.
					SCORMRTEDataMgr.SCORMRTESession_Update(session, null);
				}
				else
				{
					// Each visit counts its own session time from zero.
					session.SetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:sessionTime", "0000:00:00");
					// update existing session entry state
					string exitStatus = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:exit");
					// An exit of "suspend" from the previous visit becomes an entry of "resume";
					// any other exit value clears entry.
					if(exitStatus == "suspend")
					{
						session.SetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:entry", "resume");
					}
					else
					{
						session.SetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:entry", "");
					}
				}

				// These properties apply to new and resumed sessions alike, after the branch
				// above, so module changes reach existing sessions.
				for(int i = 0; i < properties.Count; i++)
				{
					XmlNode property = properties[i];
					string typeNameKey = property.Attributes["typename"].Value.ToUpper() + ":" + property.Attributes["name"].Value.ToLower();
					if(propsMap1.ContainsKey(typeNameKey))
					{
						session.SetNodeText(propsMap1[typeNameKey], property.InnerText);
					}
				}

				if(initArgs != null && !initArgs.Equals(""))
				{
					// initArgs is a semicolon list of name=value pairs, e.g.
					// "cmi.core.credit=credit;cmi.core.lesson_mode=browse" sets credit and
					// lessonMode. Unknown names are ignored, a recognised name without '=' throws
					// on arg[1], and any text after a second '=' is dropped.
					string[] args = initArgs.Split(';');
					for(int i = 0; i < args.Length; i++)
					{
						string[] arg = args[i].Split('=');
						switch(arg[0])
						{
							case "cmi.core.credit":
								session.SetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:credit", arg[1]);
								break;
							case "cmi.core.lesson_mode":
								session.SetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:lessonMode", arg[1]);
								break;
							default:
								break;
						}
					}
				}

                return session;
			}
			catch (Exception exc)
			{
				throw new SCORMRTEException("InitializeSession(...) Failed.", exc);
			}
			finally
			{
				xml = null;
			}
		}

		public SCORMSession CreateSession(int userid, int? curriculumid, int? activityid, int moduleid)
		{
			SCORMSession session = null;
			XmlDocument xml = null;
			try
			{
				xml = new XmlDocument();
				// Reparsing the template's OuterXml gives each new session its own document, so
				// stamping ids on it leaves DefaultSessionXml untouched.
				xml.LoadXml(this.DefaultSessionXml.OuterXml);

				// save the SCORM object... into the LMS database
				session = SCORMRTEDataMgr.SCORMRTESession_Create(userid, curriculumid, activityid, moduleid, xml);

				return session;
			}
			catch (Exception exc)
			{
				throw new SCORMRTEException("CreateSession(...) Failed.", exc);
			}
			finally
			{
				xml = null;
			}
		}

		public static string RETURNCODE_FALSE = "false";
		public static string RETURNCODE_TRUE = "true";

		/// <summary>
		/// Succeeds only once per session, and only with an empty string parameter. A null
		/// parameter counts as non-empty and gets 201; a second call gets 101.
		/// </summary>
		public bool LMSInitialize(SCORMSession session, string param)
		{
			bool returnCode = false;
			try
			{
				if (session.IsInitialized)
				{
					SetErrorState(session, "101"); // general exception
					returnCode = false;
				}
				else
				{
					if(param != "")
					{
						SetErrorState(session, "201"); // Invalid argument error
						returnCode = false;
					}
					else
					{
						session.IsInitialized = true;
						SetErrorState(session, "0");
						returnCode = true;
					}
				}
			}
			catch(Exception)
			{
				session.IsInitialized = false;
				SetErrorState(session, "101");
				returnCode = false;
			}

			return returnCode;
		}

		/// <summary>
		/// Every successful commit saves the session with the current time. When finish is true it
		/// first grades the score, may record results and sets IsComplete. Returns false with 301
		/// if LMSInitialize has not succeeded, or with 101 on any exception; success leaves
		/// ErrorCode as it was.
		/// </summary>
		public bool LMSCommit(SCORMSession session, string param, bool finish)
		{
			bool returnCode = false;

			try
			{
				if (session.IsInitialized)
				{
					if(finish)
					{
						string masteryScore = session.GetNodeText("/scorm:session/scorm:cmi/scorm:studentData/scorm:masteryScore");
						string lessonStatus = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:lessonStatus");

						// An empty masteryScore skips grading, and lessonStatus stays as the
						// content set it.
						if(masteryScore != "")
						{
							// get score and check against masteryscore

							// raw score
							XmlNode nodeRawScore = session.GetNode("/scorm:session/scorm:cmi/scorm:core/scorm:score/scorm:raw");
							string scoreRaw = nodeRawScore.InnerText;

							// convert to decimal
							decimal dMasteryScore = Convert.ToDecimal(masteryScore);
							// An empty raw score counts as 0, so with a mastery score of 80 it
							// grades as failed.
							decimal dScoreRaw = (!scoreRaw.Equals("") ? Convert.ToDecimal(scoreRaw) : 0.0M);

							// check for modified flag
							XmlAttribute attrState = nodeRawScore.Attributes["state"]; // might be null...

							// store pass|fail if lesson status is okay
							if(lessonStatus != "incomplete" && lessonStatus != "not attempted")
							{
								// Example: with mastery 80, a raw score of 75 turns a "completed"
								// status into "failed", and a raw score of 80 turns it into
								// "passed"; "incomplete" and "not attempted" stay as they are.
								lessonStatus = (dScoreRaw < dMasteryScore) ? "failed" : "passed";
							}
						
							session.SetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:lessonStatus", lessonStatus);
							
							// Results are written only when the raw score carries
							// state="modified". Removing that marker afterwards keeps an unchanged
							// score from being recorded again on the next finishing commit.
							if(attrState != null && attrState.Value.Equals("modified"))
							{
								createCDESessionResults(session, dMasteryScore, dScoreRaw);
								nodeRawScore.Attributes.Remove(attrState);
							}
						}

						// passed, failed and completed mark the session complete; when grading
						// ran, the status checked is the graded one.
						session.IsComplete = (lessonStatus == "completed" || lessonStatus == "passed" || lessonStatus == "failed");

						SCORMRTEDataMgr.SCORMRTESession_History(session);
					}

					SCORMRTEDataMgr.SCORMRTESession_Update(session, DateTime.Now);

					returnCode = true;
				}
				else
				{
					SetErrorState(session, "301"); // Not initialized
					returnCode = false;
				}
			}
			catch(Exception)
			{
				SetErrorState(session, "101");
				returnCode = false;
			}

			return returnCode;
		}


		/// <summary>
		/// Records one result row, then one row for each interaction not yet stamped with
		/// testresultid, then commits the transaction the data manager handed back through trans.
		/// </summary>
		private void createCDESessionResults(SCORMSession session, decimal masteryScore, decimal scoreRaw)
		{
			DateTime start = DateTime.Now;

			IDbTransaction trans = null;
			try
			{
				int testresultid = SCORMRTEDataMgr.SessionResult_Create(session, masteryScore, scoreRaw, ref trans);

				// The not(@testresultid) filter skips interactions recorded by an earlier call,
				// since each one is stamped in the loop below.
				XmlNodeList nodes = session.Xml.SelectNodes("/scorm:session/scorm:cmi/scorm:interactions/scorm:interaction[not(@testresultid)]", session.XmlNsMgr);

				for(int i = 0; i < nodes.Count; i++)
				{
					XmlNode node = nodes[i];
					XmlNode nodeId = node.SelectSingleNode("scorm:id", session.XmlNsMgr);
					// Only the first correct response pattern is recorded.
					XmlNode nodePattern = node.SelectSingleNode("scorm:correctResponses/scorm:correctResponse[1]/scorm:pattern", session.XmlNsMgr);
					XmlNode nodeStudentResponse = node.SelectSingleNode("scorm:studentResponse", session.XmlNsMgr);
					XmlNode nodeLatency = node.SelectSingleNode("scorm:latency", session.XmlNsMgr);
					XmlNode nodeResult = node.SelectSingleNode("scorm:result", session.XmlNsMgr);

					// Missing child elements are passed as null rather than as empty strings.
					string id = (nodeId != null) ? nodeId.InnerText : null; 
					string correctResponsePattern = (nodePattern != null) ? nodePattern.InnerText : null;
					string studentResponseUserEntered = (nodeStudentResponse != null) ? nodeStudentResponse.InnerText : null;
					string latencyAmountTaken = (nodeLatency != null) ? nodeLatency.InnerText : null;
					string status = (nodeResult != null) ? nodeResult.InnerText : null;

					SCORMRTEDataMgr.SessionInteraction_Create(testresultid, session.GetUserID(), id, correctResponsePattern, studentResponseUserEntered, latencyAmountTaken, status);
					((XmlElement)node).SetAttribute("testresultid", testresultid.ToString());
				}

				if(trans != null) { trans.Commit(); }
			}
			catch(Exception exc)
			{
				// ...log...
				Logger.WriteEntry("SCORMRTE." + MethodInfo.GetCurrentMethod().Name + "::\n" + exc, "Error");
				// The rethrow reaches LMSCommit's catch, which reports error 101.
				throw new Exception("createCDESessionResults", exc);
			}
			finally
			{
				// The transaction's connection is closed here whether or not the commit ran.
				if(trans != null && trans.Connection != null)
				{
					trans.Connection.Close();
				}
				if(trans != null)
				{
					trans.Dispose(); 
				}
				trans = null;
			}
			TimeSpan elapsed = DateTime.Now - start;
		}

		public void SetErrorState(SCORMSession session, string errorCode)
		{
			session.ErrorCode = errorCode;
			// An unknown code throws KeyNotFoundException from the dictionary indexer.
			session.ErrorText = errorMap[errorCode];
		}

		/// <summary>
		/// Unlike SetErrorState, an unknown code returns null rather than throwing.
		/// </summary>
		public string LookupErrorText(string code)
		{
			if(errorMap.ContainsKey(code))
			{
				return errorMap[code];
			}
			return null;
		}

		public void Dispose()
		{
			dispose(true);
		}

		/// <summary>
		/// Clears and releases the error and property maps and drops the template documents; the
		/// namespace manager is kept.
		/// </summary>
		protected void dispose(bool disposing)
		{
			if (disposing)
			{
				if(errorMap != null){ errorMap.Clear(); }
				if(propsMap1 != null){ propsMap1.Clear(); }
				if(propsMap2 != null){ propsMap2.Clear(); }
			}

			errorMap = null;
			propsMap1 = null;
			propsMap2 = null;

			xmlDefaultSession = null;
			xmlDefaultResponse = null;
		}

	}
}
