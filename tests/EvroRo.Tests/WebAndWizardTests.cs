/*
 * Exercises the local web server, the page scripting object and the first-run and registration
 * wizards against one training database. The database is created once in a static field and
 * reassigned to the data manager singleton before each test, because the web server and the SCORM
 * service live for the whole run. Finish plays the page's part: it checks the wizard URL, hooks
 * the scripting object's finishedWizard event to the wizard processor, sends user XML through
 * WizardFinished and unhooks the event. Insert and Scalar write and read rows directly, beside the
 * manager.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Xml;
using EvroRo;
using EvroRo.Data;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The local web server with the pages' scripting object, and the wizards that pages finish. The
/// web server and the SCORM service are made once per run, so these tests share one database.
/// </summary>
public class WebAndWizardTests
{
    /// <summary>
    /// The database is made once per run, so rows added by one test remain for the others, and the
    /// counts below are taken relative to what is already there.
    /// </summary>
    static readonly string connectionString = "data source=" + TrainingDatabase.Create();

    public WebAndWizardTests()
    {
        // Other test classes repoint the shared manager to their own databases, so each test here
        // points it back to this one.
        DataMgrSqliteCTV.Instance.SqlConnectionString = connectionString;
    }

    [Fact]
    public void WebServerServesTheContentFolder()
    {
        File.WriteAllText(Path.Combine(WebFactory.Instance.Path, "hello.html"), "<p>hello</p>");

        using (WebClient client = new WebClient())
        {
            Assert.Equal("<p>hello</p>", client.DownloadString(WebFactory.Instance.URL + "/hello.html"));
            // The server also answers for scorm.js, which holds the SCORM API the pages call.
            Assert.Contains("LMSInitialize", client.DownloadString(WebFactory.Instance.URL + "/scorm.js"));
        }
    }

    [Fact]
    public void PageStartsAScormSessionThroughTheScriptingObject()
    {
        int user = Insert("insert into Users (LastName, FirstName) values ('Lee', 'Ann')");
        int module = Insert("insert into Module (Name) values ('Ladders')");

        // Portal sets the curriculum and activity of the launched module, then the page calls
        // window.external.
        ScriptingObjectEX page = WebFactory.Instance.ScriptingObject;
        // The values set here, rather than anything in the call, are what the new session row must
        // record.
        page.CurriculumID = 3;
        page.ActivityID = 4;
        XmlDocument reply = new XmlDocument();
        reply.LoadXml(page.InitializeRTESession("", user.ToString(), module.ToString(), ""));

        // The reply is XML, and its result attribute reports whether the session started.
        Assert.Equal("true", reply.DocumentElement.GetAttribute("result"));
        Assert.Equal(1L, Scalar("select count(*) from SCORMRTESession where UserID = " + user + " and ModuleID = " + module + " and CurriculumID = 3 and ActivityID = 4"));
    }

    [Fact]
    public void FirstRunWizardMakesAnAdministratorWithAUniqueNameAndEveryCurriculum()
    {
        string firstRunKey = System.Configuration.ConfigurationManager.AppSettings["registry_path"] + "\\firstrun";
        // The wizard is expected to delete this key, as the last check shows.
        Registry.CurrentUser.CreateSubKey(firstRunKey).Close();
        // The two curricula added below are counted in advance, because an administrator must
        // receive every curriculum, including ones from earlier tests.
        int curricula = Convert.ToInt32(Scalar("select count(*) from Curriculum")) + 2;
        DataMgrSqliteCTV.Instance.DDM_SetCurriculum("One", "", Guid.NewGuid().ToString(), 1);
        DataMgrSqliteCTV.Instance.DDM_SetCurriculum("Two", "", Guid.NewGuid().ToString(), 1);
        // An existing "soneil" user forces the new user's name to gain a numeric suffix. The
        // doubled quote escapes the apostrophe in SQL.
        Insert("insert into Users (LastName, FirstName, UserName) values ('O''Neil', 'Sam', 'soneil')");

        dsUsers.vwUsersRow user = Finish(WizardProcessor.Wizards.FirstRun, "Sean", "O'Neil");

        // The user name is the first initial and the last name, lowercased with the apostrophe
        // dropped, plus "1" because "soneil" is taken.
        Assert.Equal("soneil1", user.UserName);
        // The password was sent as " secret " but verifies as "secret", so the surrounding spaces
        // are trimmed before it is hashed.
        Assert.True(Passwords.VerifyPassword("secret", (string)Scalar("select Password from Users where UserID = " + user.UserID)));
        Assert.Equal((long)curricula, Scalar("select count(*) from UserCurricula where UserID = " + user.UserID));
        Assert.Equal("Administrator", Scalar("select Name from Permission join Role on Role.RoleID = Permission.RoleID where UserID = " + user.UserID));
        Assert.Null(Registry.CurrentUser.OpenSubKey(firstRunKey));
    }

    [Fact]
    public void RegisteredUserGetsEveryCurriculumButNoRole()
    {
        DataMgrSqliteCTV.Instance.DDM_SetCurriculum("Three", "", Guid.NewGuid().ToString(), 1);
        int curricula = Convert.ToInt32(Scalar("select count(*) from Curriculum"));

        dsUsers.vwUsersRow user = Finish(WizardProcessor.Wizards.RegisterUser, "Rita", "Moreno");

        Assert.Equal("rmoreno", user.UserName);
        Assert.Equal((long)curricula, Scalar("select count(*) from UserCurricula where UserID = " + user.UserID));
        Assert.Equal(0L, Scalar("select count(*) from Permission where UserID = " + user.UserID));
    }

    [Fact]
    public void BrokenWizardXmlAddsNoUserAndLeavesNoneToLogIn()
    {
        // A successful wizard runs first, so AssociatedUser is set beforehand. The null checked
        // below then shows that the failed call cleared it.
        Finish(WizardProcessor.Wizards.RegisterUser, "Tom", "Baker");
        object users = Scalar("select count(*) from Users");

        // The XML is cut off inside an element, so parsing fails before any user is written.
        Assert.ThrowsAny<XmlException>(() => WizardProcessor.Instance.ProcessWizardXml("<wizxml><user"));

        Assert.Null(WizardProcessor.Instance.AssociatedUser);
        Assert.Equal(users, Scalar("select count(*) from Users"));
    }

    // Portal opens the wizard page and the page hands its XML to WizardFinished.
    static dsUsers.vwUsersRow Finish(WizardProcessor.Wizards wizard, string first, string last)
    {
        Assert.StartsWith(WebFactory.Instance.URL + "/wizard/ctv/", WizardProcessor.Instance.WizardURL(wizard));
        // The handler is attached only for this one call, so the page's XML reaches the processor
        // exactly once.
        WebFactory.Instance.ScriptingObject.finishedWizard += WizardProcessor.Instance.ProcessWizardXml;
        try
        {
            XmlDocument xml = new XmlDocument();
            XmlElement user = (XmlElement)xml.AppendChild(xml.CreateElement("wizxml")).AppendChild(xml.CreateElement("user"));
            // Each pair becomes an attribute of the user element, which is the shape the wizard
            // page sends.
            foreach (string[] field in new[] { new[] { "firstname", first }, new[] { "lastname", last }, new[] { "password", " secret " },
                new[] { "address", "1 Main St" }, new[] { "city", "Town" }, new[] { "state", "ST" }, new[] { "zip", "12345" },
                new[] { "phone", "555" }, new[] { "org", "Works" } })
                user.SetAttribute(field[0], field[1]);
            WebFactory.Instance.ScriptingObject.WizardFinished(xml.OuterXml);
        }
        finally
        {
            // Removing the handler in finally keeps later calls from processing the XML twice,
            // even when an assertion failed.
            WebFactory.Instance.ScriptingObject.finishedWizard -= WizardProcessor.Instance.ProcessWizardXml;
        }
        return WizardProcessor.Instance.AssociatedUser;
    }

    static int Insert(string sql)
    {
        // Appending last_insert_rowid() lets one command insert a row and return its id.
        return Convert.ToInt32(Scalar(sql + "; select last_insert_rowid()"));
    }

    static object Scalar(string sql)
    {
        using (var conn = new SQLiteConnection(connectionString))
        using (var cmd = new SQLiteCommand(sql, conn))
        {
            conn.Open();
            return cmd.ExecuteScalar();
        }
    }
}
