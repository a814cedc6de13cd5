/*
 * Drives the SCORM runtime service the way the viewer page does, on a fresh training database
 * seeded with one user, one module and two of its properties. InitializeRTESession opens or
 * resumes a session and replies with XML; Posted turns the reply's session element into the
 * document the page sends back, Set edits its cmi values, and LMSCommit saves it, grading and
 * recording results when its last argument is true. A commit is refused until LMSInitialize has
 * succeeded on the same service. The assertions read the session, result, interaction and launch
 * history tables directly.
 */
using System;
using System.Data.SQLite;
using System.Xml;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.SCORM;
using Xunit;

public class ScormSessionTests
{
    /// <summary>
    /// Replies are wrapped in elements of the first namespace (root, errorState, session); the cmi
    /// tree and interactions inside a session use the second, and Ns binds them to the prefixes r
    /// and c.
    /// </summary>
    private const string Rte = "http://www.veltaro.com/galtalio/lms/scorm";
    private const string Cmi = "http://www.lms-vendor.example/galtalio/lms/scorm";

    private readonly string connectionString;
    private readonly int userId;
    private readonly int moduleId;

    public ScormSessionTests()
    {
        connectionString = "data source=" + TrainingDatabase.Create();
        // Insert returns the new rowid, so userId and moduleId are the keys the service is given.
        userId = Insert("insert into Users (LastName, FirstName) values (@p0, @p1)", "Doe", "Jane");
        // SupervisorID 7 is copied into SessionResults when a finish is graded.
        moduleId = Insert("insert into Module (Name, SupervisorID) values (@p0, @p1)", "Ladders", 7);
        // The masteryscore of 80 comes back as masteryScore and is the bar a modified raw score is
        // graded against; dataFromLMS comes back as launchData.
        Insert("insert into ModuleProperties (PropertyUID, ModuleID, TypeName, Name, Value) values (@p0, @p1, @p2, @p3, @p4)", "p1", moduleId, "adlcp", "masteryscore", "80");
        Insert("insert into ModuleProperties (PropertyUID, ModuleID, TypeName, Name, Value) values (@p0, @p1, @p2, @p3, @p4)", "p2", moduleId, "adlcp", "dataFromLMS", "chapter=2");
    }

    // As the viewer joins it: its data manager (which registers gen_guid) comes first, then ScormFactory builds the
    // service on the training database, and ScriptingObject passes the page's calls.
    private SCORMRTE12Service Start()
    {
        new DesktopDataMgrSqlite { SqlConnectionString = connectionString };
        SCORMRTE12Service service = new SCORMRTE12Service(connectionString);
        service.Initialize();
        return service;
    }

    [Fact]
    public void NewSessionCarriesTheModuleSettingsAndLMSInitializeAnswersItsErrors()
    {
        SCORMRTE12Service service = Start();
        // With no session opened on this service yet, LMSInitialize answers 101.
        Assert.Equal("101", ErrorCode(service.LMSInitialize("", "")));

        // Arguments run user, curriculum, activity, module, then overrides;
        // cmi.core.credit=no-credit sets the credit the reply carries.
        XmlDocument reply = Load(service.InitializeRTESession("", userId, 3, 4, moduleId, "cmi.core.credit=no-credit"));

        Assert.Equal("true", reply.DocumentElement.GetAttribute("result"));
        Assert.Equal("Doe, Jane", Text(reply, "core/c:studentName"));
        Assert.Equal("80", Text(reply, "studentData/c:masteryScore"));
        Assert.Equal("chapter=2", Text(reply, "launchData"));
        Assert.Equal("no-credit", Text(reply, "core/c:credit"));
        Assert.Equal(1L, Scalar("select count(*) from SCORMRTESession where UserID = @p0 and IsComplete = 0", userId));

        // Once the session exists, a non-empty second argument gives 201, an empty one succeeds
        // once with 0, and a repeat returns 101.
        Assert.Equal("201", ErrorCode(service.LMSInitialize("", "x")));
        Assert.Equal("0", ErrorCode(service.LMSInitialize("", "")));
        Assert.Equal("101", ErrorCode(service.LMSInitialize("", "")));
    }

    [Fact]
    public void SessionWithoutCurriculumOrActivityIsCreatedAndResumed()
    {
        // Each Start builds a new service, so the second call can only find the first session in
        // the database; null curriculum and activity still match, leaving one row.
        string first = Posted(Start().InitializeRTESession("", userId, null, null, moduleId, "")).DocumentElement.GetAttribute("sessionid");

        Assert.Equal(first, Posted(Start().InitializeRTESession("", userId, null, null, moduleId, "")).DocumentElement.GetAttribute("sessionid"));
        Assert.Equal(1L, Scalar("select count(*) from SCORMRTESession where CurriculumID is null and ActivityID is null"));
    }

    [Fact]
    public void CommitWithoutFinishKeepsTheSessionForResume()
    {
        SCORMRTE12Service service = Start();
        XmlDocument session = Posted(service.InitializeRTESession("", userId, 3, 4, moduleId, ""));
        service.LMSInitialize("", "");
        // Exiting with suspend and committing without finish leaves the session open, to be
        // resumed below.
        Set(session, "core/c:exit", "suspend");
        // Times are HHHH:MM:SS; 0001:05:30 is 65.5 minutes, stored as TimeSpent 65, so part
        // minutes are dropped.
        Set(session, "core/c:totalTime", "0001:05:30");
        Set(session, "core/c:sessionTime", "0001:05:30");

        Assert.Equal("true", Load(service.LMSCommit("", "", session.OuterXml, false)).DocumentElement.GetAttribute("result"));
        Assert.Equal(65L, Scalar("select TimeSpent from SCORMRTESession"));

        // A new service plays the viewer reopening the module: the same sessionid comes back with
        // entry set to resume.
        service = Start();
        XmlDocument resumed = Load(service.InitializeRTESession("", userId, 3, 4, moduleId, ""));
        Assert.Equal(session.DocumentElement.GetAttribute("sessionid"), ((XmlElement)resumed.DocumentElement.SelectSingleNode("*[local-name()='session']")).GetAttribute("sessionid"));
        Assert.Equal("resume", Text(resumed, "core/c:entry"));

        // Finished without a session time; as the page's LMSFinish does, the session time is added
        // to the total.
        session = Posted(resumed.OuterXml);
        service.LMSInitialize("", "");
        // The resumed session time adds nothing here, as the 0 in the launch history below shows,
        // so the total stays 1:05:30.
        TimeSpan total = TimeSpan.Parse(Text(session, "core/c:totalTime")) + TimeSpan.Parse(Text(session, "core/c:sessionTime"));
        // Hours are written as four digits from TotalHours, so totals past 23 hours keep counting:
        // 1:05:30 becomes 0001:05:30.
        Set(session, "core/c:totalTime", ((int)total.TotalHours).ToString("0000") + total.ToString(@"\:mm\:ss"));
        service.LMSCommit("", "", session.OuterXml, true);
        // TimeSpent stays 65 and the only launch history row is this finish's with 0, so the
        // earlier commit without finish wrote none.
        Assert.Equal("65|0", Scalar("select TimeSpent || '|' || (select group_concat(ElapsedTime) from SCORMLaunchHistory) from SCORMRTESession"));
    }

    [Fact]
    public void FinishGradesAgainstTheMasteryScoreAndRecordsTheResults()
    {
        // A first visit left without a commit; the next visit is graded all the same.
        Start().InitializeRTESession("", userId, 3, 4, moduleId, "");
        SCORMRTE12Service service = Start();
        XmlDocument session = Posted(service.InitializeRTESession("", userId, 3, 4, moduleId, ""));
        // The posted session is committed before LMSInitialize on this service, and the service
        // refuses it with 301.
        Assert.Equal("301", ErrorCode(service.LMSCommit("", "", session.OuterXml, true)));
        service.LMSInitialize("", "");
        Set(session, "core/c:lessonStatus", "completed");
        // The modified state set on raw below is what gets the score graded; without it no result
        // row is written, as the last test shows.
        Set(session, "core/c:score/c:raw", "75");
        ((XmlElement)session.SelectSingleNode("//c:raw", Ns(session))).SetAttribute("state", "modified");
        // totalTime 2:10:00 gives the 130 minutes in SessionResults and TimeSpent; sessionTime
        // 1:30:00 gives this launch's 90 minutes.
        Set(session, "core/c:totalTime", "0002:10:00");
        Set(session, "core/c:sessionTime", "0001:30:00");
        // Of the two interactions only q1 is tied to the new result; q0 already carries a
        // testresultid.
        session.SelectSingleNode("//c:interactions", Ns(session)).InnerXml =
            "<interaction xmlns='" + Cmi + "'><id>q1</id><correctResponses><correctResponse><pattern>a</pattern></correctResponse></correctResponses>"
            + "<studentResponse>b</studentResponse><latency>0000:00:12</latency><result>wrong</result></interaction>"
            + "<interaction xmlns='" + Cmi + "' testresultid='9'><id>q0</id></interaction>";

        XmlDocument reply = Load(service.LMSCommit("", "", session.OuterXml, true));

        Assert.Equal("true", reply.DocumentElement.GetAttribute("result"));
        // A raw 75 under the mastery score 80 turns the reported completed into failed.
        Assert.Equal("failed", Text(reply, "core/c:lessonStatus"));
        Assert.Equal("75|80|130|7|failed|3|4", Scalar("select Score || '|' || MasteryScore || '|' || ElapsedTime || '|' || SupervisorID || '|' || SCORMLessonStatus || '|' || CurriculumID || '|' || ActivityID from SessionResults"));
        Assert.Equal("q1|a|b|wrong", Scalar("select Interaction || '|' || CorrectResponse || '|' || UserResponse || '|' || InteractionState from SessionInteractions"));
        Assert.Equal(1L, Scalar("select count(*) from SessionInteractions where SessionResultID = (select ResultID from SessionResults)"));
        // The launch row keeps the session time both as minutes and as the posted text.
        Assert.Equal("90|0001:30:00", Scalar("select ElapsedTime || '|' || SCORMElapsedTime from SCORMLaunchHistory"));
        // Finishing sets IsComplete and CompletedDate and copies the total minutes and graded
        // status.
        Assert.Equal("1|130|failed", Scalar("select IsComplete || '|' || TimeSpent || '|' || LessonStatus from SCORMRTESession where CompletedDate is not null"));
    }

    [Fact]
    public void AnInteractionIsRecordedWithOneResultOnly()
    {
        // Two visits, each finished incomplete with a new score; the first one answers q1.
        for (int visit = 0; visit < 2; visit++)
        {
            SCORMRTE12Service service = Start();
            XmlDocument session = Posted(service.InitializeRTESession("", userId, 3, 4, moduleId, ""));
            service.LMSInitialize("", "");
            // An incomplete finish leaves the session open, as the last test shows.
            Set(session, "core/c:lessonStatus", "incomplete");
            Set(session, "core/c:score/c:raw", "60");
            ((XmlElement)session.SelectSingleNode("//c:raw", Ns(session))).SetAttribute("state", "modified");
            if (visit == 0)
                session.SelectSingleNode("//c:interactions", Ns(session)).InnerXml = "<interaction xmlns='" + Cmi + "'><id>q1</id></interaction>";
            service.LMSCommit("", "", session.OuterXml, true);
        }

        // Each visit's modified score gives a result row, yet q1 appears once: the second result
        // does not take it again.
        Assert.Equal(2L, Scalar("select count(*) from SessionResults"));
        Assert.Equal("q1", Scalar("select group_concat(Interaction) from SessionInteractions"));
    }

    [Fact]
    public void FinishKeepsAnIncompleteStatusAndRecordsNoResultWithoutAModifiedScore()
    {
        SCORMRTE12Service service = Start();
        XmlDocument session = Posted(service.InitializeRTESession("", userId, 3, 4, moduleId, ""));
        service.LMSInitialize("", "");
        Set(session, "core/c:lessonStatus", "incomplete");
        // 95 is above the mastery score, but without the modified state it is neither graded nor
        // recorded.
        Set(session, "core/c:score/c:raw", "95");

        XmlDocument reply = Load(service.LMSCommit("", "", session.OuterXml, true));

        Assert.Equal("incomplete", Text(reply, "core/c:lessonStatus"));
        Assert.Equal(0L, Scalar("select count(*) from SessionResults"));
        // The launch is still logged though no result is.
        Assert.Equal(1L, Scalar("select count(*) from SCORMLaunchHistory"));
        Assert.Equal("0|incomplete", Scalar("select IsComplete || '|' || LessonStatus from SCORMRTESession where CompletedDate is null"));
    }

    private static XmlDocument Load(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc;
    }

    private static XmlNamespaceManager Ns(XmlDocument doc)
    {
        XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("r", Rte);
        ns.AddNamespace("c", Cmi);
        return ns;
    }

    private static string ErrorCode(string reply)
    {
        XmlDocument doc = Load(reply);
        // The code attribute of errorState, directly under a root element of any name in the reply
        // namespace.
        return ((XmlElement)doc.SelectSingleNode("/r:*/r:errorState", Ns(doc))).GetAttribute("code");
    }

    // Reads below cmi, in the reply's session or in a posted session.
    private static string Text(XmlDocument doc, string path)
    {
        // path is relative to cmi and gives c: to each later step itself: core/c:credit reads
        // //c:cmi/c:core/c:credit; a missing node throws.
        return doc.SelectSingleNode("//c:cmi/c:" + path, Ns(doc)).InnerText;
    }

    private static void Set(XmlDocument doc, string path, string value)
    {
        doc.SelectSingleNode("//c:cmi/c:" + path, Ns(doc)).InnerText = value;
    }

    // The page posts the session back as its own document, with the ids the reply gave it.
    private static XmlDocument Posted(string reply)
    {
        XmlDocument doc = Load(reply);
        XmlElement returned = (XmlElement)doc.SelectSingleNode("/r:*/r:session", Ns(doc));
        // The children move under a session root in the cmi namespace, and the reply's attributes,
        // such as sessionid, are copied onto it.
        XmlDocument session = Load("<session xmlns='" + Cmi + "'>" + returned.InnerXml + "</session>");
        foreach (XmlAttribute attr in returned.Attributes)
        {
            session.DocumentElement.SetAttribute(attr.Name, attr.Value);
        }
        return session;
    }

    private object Scalar(string sql, params object[] values)
    {
        using (SQLiteConnection cn = new SQLiteConnection(connectionString))
        {
            cn.Open();
            SQLiteCommand cmd = new SQLiteCommand(sql, cn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd.ExecuteScalar();
        }
    }

    private int Insert(string sql, params object[] values)
    {
        // last_insert_rowid belongs to the connection, so it is asked in the same command that
        // inserts.
        return Convert.ToInt32(Scalar(sql + "; select last_insert_rowid()", values));
    }
}
