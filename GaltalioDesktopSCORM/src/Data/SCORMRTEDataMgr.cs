/*
 * Stores and reads SCORM runtime sessions, launch history, module properties, test results and
 * their interactions in a SQLite database, using the connection string inherited from
 * AbstractDataMgr. Every method gets its connection from getConnection, which returns one shared
 * static connection while it is open and otherwise opens a new one. The session and module methods
 * close that connection in their finally blocks. SessionResult_Create and
 * SessionInteraction_Create leave it open, so the transaction SessionResult_Create hands to its
 * caller stays usable until the caller ends it. Session XML is written by Create and Update and
 * read back by Load, which stamps the stored ids and student details into it before wrapping it in
 * a SCORMSession; each method logs any exception and rethrows it wrapped in
 * SCORMRTEDataMgrException.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Xml;
using System.Xml.XPath;

using Galtalio.Desktop.Logging;

namespace Galtalio.Desktop.SCORM.Data
{
  /// <summary>
  /// Data Manager for the Galtalio SCORM RTE
  /// </summary>
  public class SCORMRTEDataMgr : AbstractDataMgr
  {
    #region SCORMRTESession_Load

    /// <summary>
    /// Connection shared by every method of the class; being static, all callers in the process use
    /// the same instance until some method closes it.
    /// </summary>
    private static SQLiteConnection sqliteConn = null;

    /// <summary>
    /// Returns the shared connection, creating and opening a new one from SqlConnectionString when
    /// there is none yet or the current one is not open, for example after an earlier method closed
    /// it in its finally block.
    /// </summary>
    private static SQLiteConnection getConnection()
    {
      if (sqliteConn == null || sqliteConn.State != ConnectionState.Open)
      {
        sqliteConn = new SQLiteConnection(SqlConnectionString);
        sqliteConn.Open();
      }

      return sqliteConn;
    }

    /// <summary>
    /// Transaction begun by SessionResult_Create and passed to its caller; it is kept here so the
    /// catch block there can roll it back, and it is set to null at the start of each such call.
    /// </summary>
    private static SQLiteTransaction sqliteTran = null;

    /// <summary>
    /// Loads a SCORM Session
    /// </summary>
    /// <param name="sessionid"></param>
    /// <param name="userid"></param>
    /// <param name="curriculumid"></param>
    /// <param name="activityid"></param>
    /// <param name="moduleid"></param>
    /// <param name="isComplete"></param>
    /// <returns>SCORMSession</returns>
    public static SCORMSession SCORMRTESession_Load( Nullable<int> sessionid, int userid, Nullable<int> curriculumid, Nullable<int> activityid, int moduleid
      , Boolean isComplete )
    {

      SQLiteConnection conn = null;
      SQLiteCommand cmd = null;
      SQLiteDataReader reader = null;
      XmlDocument xmlDoc = null;
      XmlNamespaceManager xnm = null;

      try
      {
        // Only the first row is read and rows are ordered by SessionID descending, so the result
        // is the newest session matching the user, module and completion flag, and the session id
        // when one is given.
        conn = getConnection();

        String sql = @"SELECT SessionID,SessionUID, SCORMRTESession.UserID,CurriculumID,ActivityID,
                              SCORMRTESession.ModuleID,IsComplete,LessonStatus, XML,
                              datetime(SCORMRTESession.CreatedDate,'localtime') as CreatedDate,
                              datetime(SCORMRTESession.UpdatedDate,'localtime') as UpdatedDate,
                              datetime(CompletedDate,'localtime') as CompletedDate,  
                              U.LastName, U.FirstName,
                              (IfNull(U.LastName,'') || ', ' || IfNull(U.FirstName,'')) as  fullname,  M.Name
                            FROM  SCORMRTESession 
                            JOIN  Users as U ON (U.UserID = SCORMRTESession.UserID)
                            JOIN  Module as M ON (M.ModuleID = SCORMRTESession.ModuleID)
                            WHERE
                              (@UserID IS NULL OR (SCORMRTESession.UserID = @UserID))  AND
                              (@ModuleID IS NULL OR (SCORMRTESession.ModuleID = @ModuleID))  AND
                              (@IsComplete IS NULL OR (IsComplete = @IsComplete)) ";

        // The session filter is appended only when a session id is passed, and its parameter is
        // bound under the same condition below, so the SQL text and the parameters stay in step.
        if (sessionid.HasValue)
        {
          sql += " AND (@SessionID IS NULL OR (SessionID = @SessionID)) ";
        }

        sql += " ORDER BY SessionID DESC";


        cmd = new SQLiteCommand(sql, conn);
        cmd.CommandType = CommandType.Text;

        if (sessionid.HasValue)
        {
          cmd.Parameters.AddWithValue("@SessionID", sessionid.Value);
        }
        cmd.Parameters.AddWithValue("@UserID", userid);
        cmd.Parameters.AddWithValue("@ModuleID", moduleid);
        cmd.Parameters.AddWithValue("@IsComplete", isComplete);


        // With sequential access, the columns are read below in the order they appear in the
        // select list: SessionID, CurriculumID, ActivityID, XML, CreatedDate, then fullname.
        reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
        if (reader.HasRows)
        {
          reader.Read();
          
          Int32 idOrdSession = reader.GetOrdinal("SessionID");
          Int32 idOrdCurriculumID = reader.GetOrdinal("CurriculumID");
          Int32 idOrdActivityID = reader.GetOrdinal("ActivityID");
          Int32 idOrdXML = reader.GetOrdinal("XML");
          Int32 idOrdCreatedDate = reader.GetOrdinal("CreatedDate");
          Int32 idOrdfullname = reader.GetOrdinal("fullname");

          Int32 sessionId = reader.GetInt32(idOrdSession);
          // Curriculum and activity columns may be NULL; they become null ints, whose ToString
          // gives an empty string when they are written into the XML attributes below.
          Int32? curriculumId = reader.IsDBNull(idOrdCurriculumID) ? (Int32?)null : reader.GetInt32(idOrdCurriculumID);
          Int32? activityId = reader.IsDBNull(idOrdActivityID) ? (Int32?)null : reader.GetInt32(idOrdActivityID);

          xmlDoc = new XmlDocument();
          // With no resolver set, LoadXml does not fetch external DTDs or entities referenced by
          // the stored XML.
          xmlDoc.XmlResolver = null;
          xmlDoc.LoadXml(reader.GetString(idOrdXML));
          DateTime createdDate = reader.GetDateTime(idOrdCreatedDate);
          // fullname is built in SQL with IfNull on both parts, so it is never NULL: a user with
          // first name Ann and no last name gets ", Ann".
          String fullName = reader.GetString(idOrdfullname);


          // The reader is closed as soon as every needed value has been copied out, before the XML
          // is patched.
          reader.Close();

          xnm = new XmlNamespaceManager(xmlDoc.NameTable);
          xnm.AddNamespace("scorm", "http://www.lms-vendor.example/galtalio/lms/scorm");

          //Get the Session Node
          XmlNode sessionNode = xmlDoc.SelectSingleNode("/scorm:session", xnm);
          if (sessionNode != null)
          {
            // When the root session node exists, the ids stored in the XML are overwritten with
            // the row's session id and the values passed in; a null curriculum id, for example,
            // yields curriculumid="".
            sessionNode.Attributes["sessionid"].Value = sessionId.ToString();
            sessionNode.Attributes["userid"].Value = userid.ToString();
            sessionNode.Attributes["curriculumid"].Value = curriculumId.ToString();
            sessionNode.Attributes["activityid"].Value = activityId.ToString();
            sessionNode.Attributes["moduleid"].Value = moduleid.ToString();

            // These paths are absolute, so they search from the document root even though they are
            // run on the session node.
            XmlNode studentIdNode = sessionNode.SelectSingleNode("/scorm:session/scorm:cmi/scorm:core/scorm:studentId", xnm);
            XmlNode studentNameNode = sessionNode.SelectSingleNode("/scorm:session/scorm:cmi/scorm:core/scorm:studentName", xnm);


            studentIdNode.InnerText = userid.ToString();
            studentNameNode.InnerText = fullName;
          }

          return new SCORMSession(sessionId.ToString(), xmlDoc, xnm, createdDate);
        }

        // No matching row: the reader is closed and null is returned.
        reader.Close();

        return null;
        
      }
      catch (Exception ex)
      {
        Logger.WriteEntry("scormdatamgrsqlite." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "::\n" + ex, "Error");
        throw new SCORMRTEDataMgrException("SCORMRTESession_Load(...) Failed.", ex);
      }
      finally
      {
        if (reader != null)
        {
          reader.Dispose();
        }
        if (cmd != null)
        {
          cmd.Dispose();
        }
        if (conn != null)
        {
          // Closing the shared connection here means the next call to getConnection opens a new
          // one.
          conn.Close();
        }

        reader = null;
        cmd = null;
        conn = null;

      }
    }
    #endregion

    #region SCORMRTESession_Create
    /// <summary>
    /// Creates a SCORM Session
    /// </summary>
    /// <param name="xmlDoc">Session XML</param>
    /// <param name="userid">User ID</param>
    /// <param name="curriculumid">Curriculum ID</param>
    /// <param name="activityid">Activity ID</param>
    /// <param name="moduleid">Module ID</param>
    /// <returns>SCORMSession</returns>
    public static SCORMSession SCORMRTESession_Create(int userid, Nullable<int> curriculumid, Nullable<int> activityid, int moduleid
      , XmlDocument xmlDoc)
    {

      SQLiteConnection conn = null;
      SQLiteCommand cmd = null;
      SQLiteDataReader reader = null;
      SQLiteTransaction tran = null;

      SCORMSession session = null;

      try
      {
        // The namespace manager built here is also stored in the returned SCORMSession, so later
        // lookups on that session use the same scorm prefix.
        XmlNamespaceManager xnm = new XmlNamespaceManager(xmlDoc.NameTable);
        String nsURI = "http://www.lms-vendor.example/galtalio/lms/scorm";
        xnm.AddNamespace("scorm", nsURI);

        //Update the Node based on existing modules information
        XmlNode sessionNode = xmlDoc.SelectSingleNode("/scorm:session", xnm);
        // When the document has no scorm:session root, nothing is written to the database and null
        // is returned.
        if (sessionNode != null)
        {
          XmlNode coreNode = sessionNode.SelectSingleNode("scorm:cmi/scorm:core", xnm);
          XmlNode lessonstatusNode = coreNode.SelectSingleNode("scorm:lessonStatus", xnm);
          String lessonStatus = lessonstatusNode.InnerText;

          // These defaults remain if the follow-up select returns no row: session id 0, an empty
          // name and the current local time.
          Int32 sessionId = 0;
          DateTime createdDate = DateTime.Now;
          String fullName = "";

          conn = getConnection();
          tran = conn.BeginTransaction();

          // Insert and select run as one command; last_insert_rowid() picks the row just inserted,
          // so the select returns its SessionID, the user's full name and its creation time
          // converted to local time.
          String sql = @"INSERT INTO SCORMRTESession
                              (UserID,CurriculumID,ActivityID,ModuleID,XML,LessonStatus,SessionUID)
                            VALUES
                              (@UserID,@CurriculumID,@ActivityID,@ModuleID,@XML,@LessonStatus,gen_guid());
                            Select Users.LastName || ', ' || Users.FirstName as FullName, 
                            datetime(SCORMRTESession.CreatedDate,'localtime') as CreatedDate,
                            SCORMRTESession.SessionID as SessionID
                            From SCORMRTESession Join Users on Users.UserID = SCORMRTESession.UserID
                            where SCORMRTESession.SessionID = last_insert_rowid()";


          cmd = new SQLiteCommand(sql, conn);
          cmd.CommandType = CommandType.Text;

          cmd.Parameters.AddWithValue("@UserID", userid);

          // A missing curriculum or activity id is bound as DBNull, so the column is stored as
          // NULL.
          if (curriculumid.HasValue)
          {
            cmd.Parameters.AddWithValue("@CurriculumID", curriculumid.Value);
          }
          else
          {
            cmd.Parameters.AddWithValue("@CurriculumID", DBNull.Value);
          }

          if (activityid.HasValue)
          {
            cmd.Parameters.AddWithValue("@ActivityID", activityid.Value);
          }
          else
          {
            cmd.Parameters.AddWithValue("@ActivityID", DBNull.Value);
          }

          cmd.Parameters.AddWithValue("@ModuleID", moduleid);
          // The XML is serialized here, before the ids and student details are patched in below,
          // so the stored copy keeps the attribute values it was passed with.
          cmd.Parameters.AddWithValue("@XML", xmlDoc.OuterXml);
          cmd.Parameters.AddWithValue("@LessonStatus", lessonStatus);


          reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
          if (reader.HasRows)
          {
            reader.Read();
            Int32 idOrdSession = reader.GetOrdinal("SessionID");
            Int32 idOrdFullName = reader.GetOrdinal("FullName");
            Int32 idOrdCreatedDate = reader.GetOrdinal("CreatedDate");

            sessionId = reader.GetInt32(idOrdSession);
            fullName = reader.GetString(idOrdFullName);
            createdDate = reader.GetDateTime(idOrdCreatedDate);
          }

          reader.Close();

          // The transaction is committed only after the reader is closed; the XML changes that
          // follow are made in memory only.
          if (tran != null)
          {
            tran.Commit();
          }

          sessionNode.Attributes["sessionid"].Value = sessionId.ToString();
          sessionNode.Attributes["userid"].Value = userid.ToString();
          sessionNode.Attributes["curriculumid"].Value = curriculumid.ToString();
          sessionNode.Attributes["activityid"].Value = activityid.ToString();
          sessionNode.Attributes["moduleid"].Value = moduleid.ToString();

          // studentId and studentName under the core node are set through
          // XmlUtility.SetChildNodeText, using the user id and the full name read back from the
          // insert.
          XmlUtility.SetChildNodeText(coreNode, "scorm", "studentId", nsURI, xnm, userid.ToString());
          XmlUtility.SetChildNodeText(coreNode, "scorm", "studentName", nsURI, xnm, fullName);


          session  = new SCORMSession(sessionId.ToString(), xmlDoc, xnm, createdDate);
        }

        return session;
      }
      catch (Exception ex)
      {
        Logger.WriteEntry("scormdatamgrsqlite." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "::\n" + ex, "Error");
        throw new SCORMRTEDataMgrException("SCORMRTESession_Create(...) Failed.", ex);
      }
      finally
      {
        if (cmd != null)
        {
          cmd.Dispose();
        }
        if (conn != null)
        {
          conn.Close();
        }

        cmd = null;
        conn = null;
      }
    }
    #endregion

    #region SCORMRTESession_Update

    /// <summary>
    /// Writes the session's current status, time spent, completion flag and XML back to its row
    /// inside a transaction that is rolled back if a later step fails.
    /// </summary>
    public static void SCORMRTESession_Update(SCORMSession session, Nullable<DateTime> updatedDate)
    {
      SQLiteConnection conn = null;
      SQLiteTransaction tran = null;
      SQLiteCommand cmd = null;

      try
      {
        String lessonStatus = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:lessonStatus");
        String PTS = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:totalTime");
        // totalTime must be text that TimeSpan.Parse accepts; "01:30:45" gives 90.75 total
        // minutes, stored as "90", and a value it rejects lands in the catch before any
        // transaction is begun.
        TimeSpan timespent = TimeSpan.Parse(PTS);

        conn = getConnection();
        tran = conn.BeginTransaction();

        String sql = @"UPDATE SCORMRTESession SET
                                  IsComplete    = @IsComplete,
                                  XML           = @XML,
                                  LessonStatus  = @LessonStatus,
                                  TimeSpent     = @TimeSpent ";

        // Optional SET clauses are appended and their parameters bound under matching conditions;
        // both dates pass through datetime(...,'utc') so they are stored in UTC, and Load turns
        // them back with 'localtime'.
        if (updatedDate.HasValue)
        {
          sql += " ,UpdatedDate   = datetime(@UpdatedDate,'utc')";
        }

        if (session.IsComplete)
        {
          sql += ",CompletedDate = datetime(@CompletedDate,'utc')";
        }

        sql += " WHERE SessionID = @SessionID";

        cmd = new SQLiteCommand(sql, conn, tran);
        cmd.CommandType = CommandType.Text;

        cmd.Parameters.AddWithValue("@SessionID", session.SessionID);
        cmd.Parameters.AddWithValue("@LessonStatus", lessonStatus);
        cmd.Parameters.AddWithValue("@TimeSpent", ((int)timespent.TotalMinutes).ToString());
        cmd.Parameters.AddWithValue("@IsComplete", session.IsComplete);

        // A completed session stores a single space in place of its XML, so only unfinished
        // sessions keep their full state in the row.
        if (session.IsComplete)
        {
          cmd.Parameters.AddWithValue("@XML", " ");
        }
        else
        {
          cmd.Parameters.AddWithValue("@XML", session.Xml.OuterXml);
        }

        if (updatedDate.HasValue)
        {
          cmd.Parameters.AddWithValue("@UpdatedDate", updatedDate );
        }

        if (session.IsComplete)
        {
          // The completion time is the local time now, converted to UTC by the SQL above.
          cmd.Parameters.AddWithValue("@CompletedDate", DateTime.Now);
        }

        cmd.ExecuteNonQuery();

        tran.Commit();
      }
      catch (Exception ex)
      {
        // A transaction exists only if BeginTransaction was reached, so failures before it, such
        // as a bad totalTime, skip the rollback.
        if (tran != null)
        {
          tran.Rollback();
        }

        Logger.WriteEntry("scormdatamgrsqlite." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "::\n" + ex, "Error");
        throw new SCORMRTEDataMgrException("SCORMRTESession_Update(...) Failed - Transaction Rolled Back.", ex);
      }
      finally
      {
        if (cmd != null)
        {
          cmd.Dispose();
        }
        if (tran != null)
        {
          tran.Dispose();
        } 
        
        if (conn != null)
        {
          conn.Close();
        }

        conn = null;
      }

    }
    #endregion

    #region SCORMRTESession_History

    /// <summary>
    /// Adds one launch record for the session, holding sessionTime both as whole minutes and as the
    /// raw string.
    /// </summary>
    public static void SCORMRTESession_History(SCORMSession session )
    {
      SQLiteConnection conn = null;
      SQLiteTransaction tran = null;
      SQLiteCommand cmd = null;

      try
      {
        String pst = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:sessionTime");

        conn = getConnection();
        tran = conn.BeginTransaction();

        String sql = @"Insert into SCORMLaunchHistory (LaunchUID, SessionID, ElapsedTime, SCORMElapsedTime)
                           Values ( gen_guid(), @SessionID, @ElapsedTime, @SCORMElapsedTime )";


        cmd = new SQLiteCommand(sql, conn, tran);
        cmd.CommandType = CommandType.Text;

          
        // sessionTime is parsed with TimeSpan.Parse; "00:12:30" gives 12.5 minutes, stored as
        // "12", while the raw text goes into SCORMElapsedTime unchanged.
        TimeSpan timespent = TimeSpan.Parse(pst);

        cmd.Parameters.AddWithValue("@SessionID", session.SessionID);
        cmd.Parameters.AddWithValue("@ElapsedTime", ((int)timespent.TotalMinutes).ToString());
        cmd.Parameters.AddWithValue("@SCORMElapsedTime", pst);

        cmd.ExecuteNonQuery();

        tran.Commit();
          

      }
      catch (Exception ex)
      {
        if (tran != null)
        {
          tran.Rollback();
        }
        Logger.WriteEntry("scormdatamgrsqlite." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "::\n" + ex, "Error");
        throw new SCORMRTEDataMgrException("SCORMRTESession_History(...) Failed - Transaction Rolled Back.", ex);
      }
      finally
      {
        if (cmd != null)
        {
          cmd.Dispose();
        }
        if (tran != null)
        {
          tran.Dispose();
        }

        if (conn != null)
        {
          conn.Close();
        }

        conn = null;
      }
    }
    #endregion

    #region Module_GetXml

    /// <summary>
    /// Fills the caller's document with the module's properties, replacing whatever the document
    /// held before.
    /// </summary>
    public static void Module_GetXml(XmlDocument xml, int moduleId)
    {
      SQLiteConnection conn = null;
      SQLiteCommand cmd = null;
      SQLiteDataReader reader = null;

      try
      {
        conn = getConnection();

        String sql = @"SELECT * from ModuleProperties where ModuleID = @ModuleID;";


        cmd = new SQLiteCommand(sql, conn);
        cmd.CommandType = CommandType.Text;

        cmd.Parameters.AddWithValue("@ModuleID", moduleId);


        reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);

        // The document is reset only after the query has run, so if executing the query throws,
        // the caller's document is left as it was.
        xml.LoadXml("<root></root>");

        XmlNode propertiesNode = xml.CreateElement("properties");

        xml.DocumentElement.AppendChild(propertiesNode);

        // Each row becomes a property element with id, typename and name attributes and the value
        // as its text; a module with no rows yields an empty properties element under root.
        while (reader.Read())
        {

          Int32 idOrdPropertyId = reader.GetOrdinal("PropertyID");
          Int32 idOrdTypeName = reader.GetOrdinal("TypeName");
          Int32 idOrdName = reader.GetOrdinal("Name");
          Int32 idOrdValue = reader.GetOrdinal("Value");

          Int32 propertyId = reader.GetInt32(idOrdPropertyId);
          String typeName = reader.GetString(idOrdTypeName);
          String name = reader.GetString(idOrdName);
          String value = reader.GetString(idOrdValue);

          XmlNode node = xml.CreateElement("property");


          XmlAttribute idAtt = xml.CreateAttribute("id");
          idAtt.Value = propertyId.ToString();
          node.Attributes.Append(idAtt);

          XmlAttribute typeAtt = xml.CreateAttribute("typename");
          typeAtt.Value = typeName;
          node.Attributes.Append(typeAtt);


          XmlAttribute nameAtt = xml.CreateAttribute("name");
          nameAtt.Value = name;
          node.Attributes.Append(nameAtt);

          //Sets the value of the property
          node.InnerText = value;

          propertiesNode.AppendChild(node);
        }
      }
      catch (Exception ex)
      {
        Logger.WriteEntry("scormdatamgrsqlite." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "::\n" + ex, "Error");
        throw new SCORMRTEDataMgrException("usp_Module_GetXml(...) Failed.", ex);
      }
      finally
      {
        if (reader != null)
        {
          reader.Dispose();
        }
        if (cmd != null)
        {
          cmd.Dispose();
        }

        if (conn != null)
        {
          conn.Close();
        }

        reader = null;
        cmd = null;
        conn = null;
      }
    }
    #endregion

    #region SessionResult_Create
    /// <summary>
    /// Create a new Session Result and place the transaction into an out variable 
    /// so it can be committed at a later time.  
    /// </summary>
    /// <param name="session"></param>
    /// <param name="passingscore"></param>
    /// <param name="score"></param>
    /// <param name="outTran"></param>
    /// <returns></returns>
    public static int SessionResult_Create(SCORMSession session, Decimal passingscore, Decimal score, ref IDbTransaction outTran)
    {
      // Inserts a result row for the session and returns its id, leaving the insert uncommitted in
      // a transaction passed back through outTran.
      SQLiteConnection conn = null;
      SQLiteCommand cmd = null;

      int testResultId = 0;
      String sql = "";
      // The static slot is cleared first; any transaction left there by an earlier call stays
      // reachable only through the reference its caller received.
      sqliteTran = null;

      try
      {
        XmlNode sessionNode = session.Xml.DocumentElement;
        // The ids are read as strings from the root attributes that Load and Create wrote, so a
        // null curriculum or activity arrives as an empty string and is bound as one.
        String sessionID = sessionNode.Attributes["sessionid"].Value;
        String userId = sessionNode.Attributes["userid"].Value;
        String moduleId = sessionNode.Attributes["moduleid"].Value;
        String curriculumId = sessionNode.Attributes["curriculumid"].Value;
        String activityId = sessionNode.Attributes["activityid"].Value;

        String lessonStatus = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:lessonStatus");
        String pts = session.GetNodeText("/scorm:session/scorm:cmi/scorm:core/scorm:totalTime");

        TimeSpan timespent = TimeSpan.Parse(pts);

        conn = getConnection();
        // The transaction is begun here but never committed by this method; the caller must commit
        // or roll back what it receives through outTran.
        sqliteTran = conn.BeginTransaction();

        // SupervisorID is copied from the module row by a subquery, and the trailing select
        // returns the new row id, which ExecuteScalar yields as the result id.
        sql = @"Insert into SessionResults (ResultUID,UserID,SessionID,CurriculumID,ActivityID,ModuleID
                        ,Score,MasteryScore,ElapsedTime,SCORMElapsedTime,SCORMLessonStatus,SupervisorID)
                      Values (gen_guid(),@UserID,@SessionID,@CurriculumID,@ActivityID
                        ,@ModuleID,@Score,@MasteryScore,@ElapsedTime,@SCORMElapsedTime,@SCORMLessonStatus
                        ,(select SupervisorID from Module where ModuleID = @ModuleID));
                    Select last_insert_rowid();";

        cmd = new SQLiteCommand(sql, conn);
        cmd.CommandType = CommandType.Text;

        cmd.Parameters.AddWithValue("@UserID", userId);
        cmd.Parameters.AddWithValue("@SessionID", sessionID);
        cmd.Parameters.AddWithValue("@CurriculumID", curriculumId);
        cmd.Parameters.AddWithValue("@ActivityID", activityId);
        cmd.Parameters.AddWithValue("@ModuleID", moduleId);
        cmd.Parameters.AddWithValue("@Score", score);
        cmd.Parameters.AddWithValue("@MasteryScore", passingscore);
        // Elapsed time is bound here as an int of whole minutes, for example 95 for "01:35:10",
        // next to the raw totalTime text.
        cmd.Parameters.AddWithValue("@ElapsedTime", (int)timespent.TotalMinutes);
        cmd.Parameters.AddWithValue("@SCORMElapsedTime", pts);
        cmd.Parameters.AddWithValue("@SCORMLessonStatus", lessonStatus);



        testResultId = Convert.ToInt32(cmd.ExecuteScalar());

        outTran = sqliteTran;

      }
      catch (Exception ex)
      {

        // On failure the transaction is rolled back, disposed and cleared before the exception is
        // rethrown, so outTran is left unchanged.
        if (sqliteTran != null)
        {
          sqliteTran.Rollback();
        }

        if (sqliteTran != null)
        {
          sqliteTran.Dispose();
        }

        sqliteTran = null;

        Logger.WriteEntry("scormdatamgrsqlite." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "::\n" + ex, "Error");
        throw new SCORMRTEDataMgrException("SessionResult_Create(...) Failed.", ex);
      }
      finally
      {
        if (cmd != null)
        {
          cmd.Dispose();
        }
        
        // The connection is left open, since closing it would end the transaction just handed to
        // the caller.
        conn = null;
      }
      
      return testResultId;
    }
    #endregion

    #region SessionInteraction_Create

    /// <summary>
    /// Inserts one interaction row linked to a result id from SessionResult_Create and returns the
    /// new row's id.
    /// </summary>
    public static int SessionInteraction_Create(int testresultid, int userid, String question, String correctanswer
      , String answer, String time, String state)
    {
      SQLiteConnection conn = null;
      SQLiteCommand cmd = null;

      int interactionId = 0;
      String sql = "";


      try
      {

        // When SessionResult_Create has left the shared connection open, getConnection returns
        // that same connection, which also carries the transaction handed to its caller.
        conn = getConnection();

        sql = @"Insert into SessionInteractions (InteractionUID, SessionResultID,Interaction
                      ,CorrectResponse,UserResponse,InteractionTime,InteractionState)
                    Values (gen_guid(),@SessionResultID,@Interaction
                      ,@CorrectResponse,@UserResponse,@InteractionTime,@InteractionState);";


        cmd = new SQLiteCommand(sql, conn);
        cmd.CommandType = CommandType.Text;
        
        cmd.Parameters.AddWithValue("@SessionResultID", testresultid);
        cmd.Parameters.AddWithValue("@UserID", userid);
        cmd.Parameters.AddWithValue("@Interaction", question);
        cmd.Parameters.AddWithValue("@CorrectResponse", correctanswer);
        cmd.Parameters.AddWithValue("@UserResponse", answer);
        cmd.Parameters.AddWithValue("@InteractionTime", time);
        cmd.Parameters.AddWithValue("@InteractionState", state);

        cmd.ExecuteNonQuery();
        // LastInsertRowId is read right after the insert on the same connection, so it gives this
        // row's id.
        interactionId = Convert.ToInt32(conn.LastInsertRowId);

      }
      catch (Exception ex)
      {
        Logger.WriteEntry("scormdatamgrsqlite." + System.Reflection.MethodInfo.GetCurrentMethod().Name + "::\n" + ex, "Error");
        throw new SCORMRTEDataMgrException("SessionInteraction_Create(...) Failed.", ex);
      }
      finally
      {
        if (cmd != null)
        {
          cmd.Dispose();
        }
        // As in SessionResult_Create, the connection is not closed here.
        conn = null;
      }

      return interactionId;
    }
    #endregion


  }
}
