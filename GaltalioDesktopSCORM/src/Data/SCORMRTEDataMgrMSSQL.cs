/*
 * Moves SCORM runtime session documents between SQL Server stored procedures and in-memory
 * SCORMSession objects. Load reads one session row and patches its XML with the row's ids and the
 * learner name. Create inserts a new session and stamps the ids the procedure hands back. Update
 * saves the document inside a transaction, and Module_GetXml fetches a module's property XML
 * through SQLXML. Each method opens its own connection from the shared SqlConnectionString,
 * releases it in finally, and wraps any failure in SCORMRTEDataMgrException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Data.SqlTypes;
using Microsoft.Data.SqlXml;

namespace Galtalio.Desktop.SCORM.Data
{
    public class SCORMRTEDataMgrMSSQL : AbstractDataMgr
    {
		/// <summary>
		/// The nullable ids are left out of the procedure call when they have no value. Returns
		/// null when the procedure yields no row.
		/// </summary>
		public static SCORMSession SCORMRTESession_Load(int? sessionid, int userid, int? curriculumid, int? activityid, int moduleid, bool isComplete)
		{
			SqlConnection sqlConn = null;
			SqlCommand sqlCmd = null;
			SqlDataReader rdr = null;
			XmlDocument doc = null;
			XmlNamespaceManager nsMgr = null;
			MemoryStream stream = null;
			try
			{
				sqlConn = new SqlConnection(SqlConnectionString);
				sqlConn.Open();

				sqlCmd = new SqlCommand("usp_SCORMRTESession_Get", sqlConn);
				sqlCmd.CommandType = CommandType.StoredProcedure;
				if(sessionid != null) { sqlCmd.Parameters.AddWithValue("@SessionID", sessionid.Value); }
				sqlCmd.Parameters.AddWithValue("@UserID", userid);
				if(curriculumid != null) { sqlCmd.Parameters.AddWithValue("@CurriculumID", curriculumid.Value); }
				if(activityid != null) { sqlCmd.Parameters.AddWithValue("@ActivityID", activityid.Value); }
				sqlCmd.Parameters.AddWithValue("@ModuleID", moduleid);
				sqlCmd.Parameters.AddWithValue("@IsComplete", isComplete);

				// SequentialAccess requires columns to be read in increasing ordinal order, so the
				// Get calls below must keep the order in which the procedure returns its columns;
				// reading an earlier column after a later one throws.
				rdr = sqlCmd.ExecuteReader(CommandBehavior.SequentialAccess);
				if(rdr.HasRows)
				{
					// Only the first row is used; any further rows are ignored.
					rdr.Read();
					stream = new MemoryStream();
					int ord_sessionid = rdr.GetOrdinal("SessionID");
					int ord_curriculumid = rdr.GetOrdinal("CurriculumID");
					int ord_activityid = rdr.GetOrdinal("ActivityID");
					int ord_stream = rdr.GetOrdinal("XML");
					int ord_createdDate = rdr.GetOrdinal("CreatedDate");
					int ord_fullname = rdr.GetOrdinal("fullname");

					int sid = rdr.GetInt32(ord_sessionid);
					int cid = rdr.GetInt32(ord_curriculumid);
					int aid = rdr.GetInt32(ord_activityid);

					doc = new XmlDocument();
					SqlXml sqlXml = rdr.GetSqlXml(ord_stream);
					doc.LoadXml(sqlXml.Value);
	
					DateTime createdDate = rdr.GetDateTime(ord_createdDate);
					string fullname = rdr.GetString(ord_fullname);

					// The reader is closed as soon as every column has been read, before the XML
					// edits; the finally block disposes it again.
					rdr.Close();

					nsMgr = new XmlNamespaceManager(doc.NameTable);
					nsMgr.AddNamespace("scorm", "http://www.lms.example/galtalio/lms/scorm");
					// possibly fix data from db
					XmlNode node = doc.SelectSingleNode("/scorm:session", nsMgr);
					// A document without a scorm:session root is returned as stored, with no
					// patching.
					if (node != null)
					{
						// Row values overwrite whatever ids the stored XML carries, so the patched
						// document agrees with the row and with the caller's user and module.
						node.Attributes["sessionid"].Value = sid.ToString();
						node.Attributes["userid"].Value = userid.ToString();
						node.Attributes["curriculumid"].Value = cid.ToString();
						node.Attributes["activityid"].Value = aid.ToString();
						node.Attributes["moduleid"].Value = moduleid.ToString();
			
						// These XPaths are absolute, so they search from the document root even
						// though they run on node. Both elements must already exist, or the
						// InnerText writes below throw and surface as SCORMRTEDataMgrException.
						XmlNode nodeStudentID = node.SelectSingleNode("/scorm:session/scorm:cmi/scorm:core/scorm:studentId", nsMgr);
						XmlNode nodeStudentName = node.SelectSingleNode("/scorm:session/scorm:cmi/scorm:core/scorm:studentName", nsMgr);

						nodeStudentID.InnerText = userid.ToString();
						nodeStudentName.InnerText = fullname;
					}
					// The session id is kept as a string, e.g. row id 42 becomes "42".
					return new SCORMSession( sid.ToString(), doc, nsMgr, createdDate );
				}

				return null;
			}
			catch(Exception exc)
			{
				throw new SCORMRTEDataMgrException("SCORMRTESession_Load(...) Failed.", exc); 
			}
			finally
			{
				if (stream != null) { stream.Dispose(); }
				if (rdr != null) { rdr.Dispose(); }
				if (sqlCmd != null) { sqlCmd.Dispose(); }

				stream = null;
				rdr = null;
				sqlCmd = null;

				DisposeSqlConnection(sqlConn);
			}
		}

		public static SCORMSession SCORMRTESession_Create(int userid, int? curriculumid, int? activityid, int moduleid, XmlDocument xmlDoc)
		{
			SqlConnection sqlConn = null;
			SqlCommand sqlCmd = null;
			MemoryStream stream = null;
			SCORMSession sessionRef = null;
			try
			{
				// shred xmlDoc to find lesson status
				XmlNamespaceManager nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
				string nsUri = "http://www.lms.example/galtalio/lms/scorm";
				nsMgr.AddNamespace("scorm", nsUri);
				XmlNode node = xmlDoc.SelectSingleNode("/scorm:session", nsMgr);
				if(node != null)
				{
					XmlNode nodeCore = node.SelectSingleNode("scorm:cmi/scorm:core", nsMgr);
					XmlNode nodeLessonStatus = nodeCore.SelectSingleNode("scorm:lessonStatus", nsMgr);

					string lessonStatus = nodeLessonStatus.InnerText;

					sqlConn = new SqlConnection(SqlConnectionString);
					sqlConn.Open();

					stream = new MemoryStream();
					// The document is serialized before the ids below are stamped, so the XML sent
					// to the procedure still holds the template's attribute values; the stamped
					// copy lives only in memory until a later save.
					xmlDoc.Save(stream);

					sqlCmd = new SqlCommand("usp_SCORMRTESession_Create", sqlConn);
					sqlCmd.CommandType = CommandType.StoredProcedure;

					// The size-only parameters added without a value are switched to outputs
					// below. The procedure fills @SessionID, @SessionUID, @EmployeeFullname and
					// @CreatedDate, and all but @SessionUID are read back after the call.
					sqlCmd.Parameters.Add("@SessionID", SqlDbType.Int, 4);
					sqlCmd.Parameters.Add("@SessionUID", SqlDbType.UniqueIdentifier, 16);
					sqlCmd.Parameters.Add("@EmployeeFullname", SqlDbType.VarChar, 128);
					sqlCmd.Parameters.AddWithValue("@UserID", userid);
					if(curriculumid != null) { sqlCmd.Parameters.AddWithValue("@CurriculumID", curriculumid.Value); }
					if(activityid != null) { sqlCmd.Parameters.AddWithValue("@ActivityID", activityid.Value); }
					sqlCmd.Parameters.AddWithValue("@ModuleID", moduleid);
					sqlCmd.Parameters.Add("@XML", SqlDbType.Xml);
					sqlCmd.Parameters["@XML"].Value = new SqlXml(stream);
					sqlCmd.Parameters.AddWithValue("@LessonStatus", lessonStatus);
					sqlCmd.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 8);

					sqlCmd.Parameters["@SessionID"].Direction = ParameterDirection.Output;
					sqlCmd.Parameters["@SessionUID"].Direction = ParameterDirection.Output;
					sqlCmd.Parameters["@EmployeeFullname"].Direction = ParameterDirection.Output;
					sqlCmd.Parameters["@CreatedDate"].Direction = ParameterDirection.Output;

					sqlCmd.ExecuteNonQuery();

					int id = (int)sqlCmd.Parameters["@SessionID"].Value;
					DateTime createdDate = (DateTime)(sqlCmd.Parameters["@CreatedDate"].Value);

					node.Attributes["sessionid"].Value = id.ToString();
					node.Attributes["userid"].Value = userid.ToString();
					// A null curriculumid or activityid renders as an empty string here, matching
					// the parameter that was left out of the call.
					node.Attributes["curriculumid"].Value = curriculumid.ToString();
					node.Attributes["activityid"].Value = activityid.ToString();
					node.Attributes["moduleid"].Value = moduleid.ToString();
					// Unlike Load, these calls create studentId and studentName under core when
					// they are missing, in the scorm namespace.
					XmlUtility.SetChildNodeText(nodeCore, "scorm", "studentId",  nsUri, nsMgr, userid.ToString());
					XmlUtility.SetChildNodeText(nodeCore, "scorm", "studentName",  nsUri, nsMgr, sqlCmd.Parameters["@EmployeeFullname"].Value.ToString());

					sessionRef = new SCORMSession( id.ToString(), xmlDoc, nsMgr, createdDate );
				}
				return sessionRef;
			}
			catch (Exception exc)
			{
				throw new SCORMRTEDataMgrException("SCORMRTESession_Create(...) Failed.", exc);
			}
			finally
			{
				if (sqlCmd != null) { sqlCmd.Dispose(); }
				sqlCmd = null;

				DisposeSqlConnection(sqlConn);
			}
		}

		/// <summary>
		/// Runs the update procedure inside a transaction of its own, committing on success and
		/// rolling back before rethrowing on failure.
		/// </summary>
		public static void SCORMRTESession_Update(SCORMSession session, DateTime? updatedDate)
		{
			SqlConnection sqlConn = null;
			SqlCommand sqlCmd = null;
			SqlTransaction trans = null;
			MemoryStream stream = null;
			try
			{
				// Read before any connection opens; GetNodeText yields null when the lessonStatus
				// node is missing.
				string lessonStatus = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:lessonStatus");

				sqlConn = new SqlConnection(SqlConnectionString);
				sqlConn.Open();

				trans = sqlConn.BeginTransaction();

				sqlCmd = new SqlCommand("usp_SCORMRTESession_Update", sqlConn, trans);
				sqlCmd.CommandType = CommandType.StoredProcedure;

				stream = new MemoryStream();
				session.Xml.Save(stream);

				// SessionID is held as a string. Non-numeric text throws here, after
				// BeginTransaction, so the catch rolls the transaction back.
				sqlCmd.Parameters.AddWithValue("@SessionID", Convert.ToInt32(session.SessionID));
				sqlCmd.Parameters.AddWithValue("@IsComplete", session.IsComplete);
				sqlCmd.Parameters.Add("@XML", SqlDbType.Xml);
				sqlCmd.Parameters["@XML"].Value = new SqlXml(stream);
				sqlCmd.Parameters.AddWithValue("@LessonStatus", lessonStatus);
				// When updatedDate is null the parameter is omitted rather than sent as a database
				// NULL.
				if(updatedDate != null) { sqlCmd.Parameters.AddWithValue("@UpdatedDate", updatedDate); }
				
				sqlCmd.ExecuteNonQuery();

				trans.Commit();
			}
			catch (Exception exc)
			{
				// trans is still null if the failure came before BeginTransaction, in which case
				// there is nothing to roll back.
				if (trans != null) { trans.Rollback(); }
				throw new SCORMRTEDataMgrException("SCORMRTESession_Update(...) Failed - Transaction Rolled Back.", exc);
			}
			finally
			{
				if (sqlCmd != null) { sqlCmd.Dispose(); }
				if (trans != null) { trans.Dispose(); }
				if (stream != null) { stream.Dispose(); }

				DisposeSqlConnection(sqlConn);

			}
		}


		/// <summary>
		/// Loads into the caller's document, replacing its content. moduleId is an int, so the
		/// concatenated command text can only hold a number.
		/// </summary>
		public static void Module_GetXml(XmlDocument xml, int moduleId)
		{
			SqlXmlCommand cmd = null;
			XmlReader reader = null;
			try
			{
				// SqlXmlCommand goes through OLE DB, so a provider entry is appended to the
				// ADO.NET connection string.
				cmd = new SqlXmlCommand(SqlConnectionString + ";provider=SQLOLEDB");
				cmd.CommandType = SqlXmlCommandType.Sql;
				cmd.CommandText = "usp_Module_GetXml @ModuleID=" + moduleId;
				// RootTag wraps the procedure's XML fragments in a single root element, which is
				// why callers look under /root.
				cmd.RootTag = "root";
				reader = cmd.ExecuteXmlReader();
				xml.Load(reader);
			}
			catch (Exception exc)
			{
				throw new SCORMRTEDataMgrException("usp_Module_GetXml(...) Failed.", exc); 
			}
			finally
			{
				if (reader != null) { reader.Close(); }
				cmd = null;
			}
		}


    }
}
