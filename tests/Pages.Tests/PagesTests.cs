/*
 * Checks that the content folder's pages are served, and that each page, opened in a Browser,
 * passes the expected calls on to the host. The first test runs a Cassini server directly; every
 * other test uses a Browser, prepares a page (optionally with a script string), opens it, then
 * reads browser.Calls, where each call is a string array whose first item names it. The course
 * test sends calls to a SCORMRTE12Service over a fresh training database and checks the stored
 * results. The catalog test runs the Store program on a free port, and the presenter test serves
 * pages from a SQLite Pages table.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using EvroRo;
using EvroRo.Data;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.SCORM;
using Xunit;

public class PagesTests
{
    /// <summary>
    /// Paths from the content folder's root; each one must come back as HTML with a text/html
    /// content type.
    /// </summary>
    private static readonly string[] Pages =
    {
        "/SCORMContainer.html", "/user/SCORMContainer.html", "/Finish.html", "/wizard/ctv/firstrun-wizard.html",
        "/wizard/ctv/ctv-wizard.html", "/help/help.html", "/presenter.aspx"
    };

    [Fact]
    public void TheWebServerServesEveryPageOfTheContentFolder()
    {
        // The URLs below read the port from server.Port after Start rather than assuming the 0
        // given here.
        Cassini.Server server = new Cassini.Server(0, "/", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content"));
        server.Start();
        try
        {
            using (WebClient web = new WebClient())
            {
                foreach (string page in Pages)
                {
                    Assert.Contains("<html>", web.DownloadString("http://localhost:" + server.Port + page));
                    // ResponseHeaders reflects only the latest download, so the header is checked
                    // inside the loop, once per page.
                    Assert.StartsWith("text/html", web.ResponseHeaders["Content-Type"]);
                }
                Assert.Contains("var API", web.DownloadString("http://127.0.0.1:" + server.Port + "/scorm.js"));
            }
        }
        finally
        {
            server.Stop();
        }
    }

    // A course that reads, sets (also what it may not), commits and finishes.
    private const string Sco = @"
var api = window.parent.API, codes = [];
api.LMSInitialize('');
api.LMSSetValue('cmi.core.student_id', 'x'); codes.push(api.LMSGetLastError(), api.LMSGetErrorString('403'));
api.LMSGetValue('cmi.core.session_time'); codes.push(api.LMSGetLastError());
api.LMSSetValue('cmi.interactions.1.id', 'q2'); codes.push(api.LMSGetLastError());
api.LMSSetValue('cmi.interactions.0.id', 'q1');
api.LMSSetValue('cmi.interactions.0.result', 'correct');
codes.push(api.LMSGetValue('cmi.interactions._count'), frameElement.style.width + 'x' + frameElement.style.height);
api.LMSSetValue('cmi.core.lesson_location', api.LMSGetValue('cmi.core.student_name') + '|' + codes.join('|'));
api.LMSSetValue('cmi.core.lesson_status', 'completed');
api.LMSSetValue('cmi.core.score.raw', '90');
api.LMSSetValue('cmi.core.session_time', '0000:10:00');
api.LMSCommit('');
api.LMSFinish('');";

    /// <summary>
    /// lessonLocation is the student name plus the codes the course collects: 403 and its text from
    /// setting the read-only student_id, 404 from reading session_time, 201 from setting
    /// interaction 1 before interaction 0, the interaction count 1, then the frame size. With no
    /// size the frame styles are empty, giving "x"; with width=800 and height=60% it reads
    /// "800pxx60%". Supervisor 7 comes from the inserted module, and 0 from the installed package's
    /// module.
    /// </summary>
    [Theory]
    [InlineData("SCORMContainer.html", "", "x", 0)]
    [InlineData("user/SCORMContainer.html", "&width=800&height=60%", "800pxx60%", 7)]
    public void LaunchingACourseRunsTheSessionThroughTheRteAndStoresTheResult(string container, string size, string frame, int supervisor)
    {
        // Each run gets its own database file, so SessionResults and the other tables start empty
        // and each Scalar below reads a single row.
        string connectionString = "data source=" + TrainingDatabase.Create();
        int userId = Insert(connectionString, "insert into Users (LastName, FirstName) values ('Doe', 'Jane')");
        new DesktopDataMgrSqlite { SqlConnectionString = connectionString };
        SCORMRTE12Service service = new SCORMRTE12Service(connectionString);
        service.Initialize();
        string sco = "<html><body><script>" + Sco + "</script></body></html>";

        using (Browser browser = new Browser())
        {
            int moduleId;
            string url = "course/sco.html";
            // An empty size selects the installed-package route; any other value writes the course
            // page to disk beside the container.
            if (size == "")
            {
                // A module of an installed package, launched as Portal launches it: the page comes
                // from the module's database.
                DataMgrSqliteCTV.Instance.SqlConnectionString = connectionString;
                // The product's package is built by TestPackage.Create with the course page as its
                // module page.
                DataMgrSqliteCTV.Instance.DDM_SetProduct(TestPackage.ProductUID, "Test", "", TestPackage.Create(TestPackage.Key, sco), "install", " ", 0, 0, " ");
                ContentManagerFactory factory = ContentManagerFactory.Instance;
                DataSetLessonPlan.LessonPlanViewDataTable plan = new DataSetLessonPlan.LessonPlanViewDataTable();
                DataMgrSqliteCTV.Instance.DDM_GetLessonPlan(userId, plan);
                // Single throws unless the lesson plan holds exactly one row, so the install must
                // yield one module for this user.
                DataSetLessonPlan.LessonPlanViewRow module = plan.Single();
                Type type;
                IDbConnection moduleDb = factory.ContentMgr.ProductContentProvider.GetModuleDBConnection(module.ModuleUID, out type);
                // The module's database becomes the server's content source, so module.URL
                // resolves to the page stored in it.
                browser.Server.dbContent.SetContentDB(moduleDb, type);
                moduleId = module.ModuleID;
                url = module.URL;
            }
            else
            {
                moduleId = Insert(connectionString, "insert into Module (Name, SupervisorID) values ('Ladders', 7)");
                // The course folder sits beside the container page, so the relative URL
                // course/sco.html resolves from it; for user/SCORMContainer.html that is
                // Root/user/course.
                string course = Path.Combine(Path.GetDirectoryName(Path.Combine(browser.Root, container)), "course");
                Directory.CreateDirectory(course);
                File.WriteAllText(Path.Combine(course, "sco.html"), sco);
            }
            // Mastery score 80 against the raw score 90 the course sets; the test expects the
            // stored status to be passed, not the completed the course sends.
            Insert(connectionString, "insert into ModuleProperties (PropertyUID, ModuleID, TypeName, Name, Value) values ('p1', " + moduleId + ", 'adlcp', 'masteryscore', '80')");
            // As ScriptingObject passes the page's calls on, for curriculum 3 and activity 4.
            browser.Handle = call =>
            {
                // call[0] names the method; every name not listed falls through and gets an empty
                // string.
                switch (call[0])
                {
                    case "InitializeRTESession":
                        // Curriculum 3 and activity 4 are fixed here; call[2] and call[3] arrive
                        // as strings and are parsed to int.
                        return service.InitializeRTESession(call[1], Convert.ToInt32(call[2]), 3, 4, Convert.ToInt32(call[3]), call[4]);
                    case "LMSInitialize":
                        return service.LMSInitialize(call[1], call[2]);
                    case "LMSCommit":
                        // call[4] is the commit flag; the assertion below expects false for the
                        // course's LMSCommit and then true for the commit that follows LMSFinish.
                        return service.LMSCommit(call[1], call[2], call[3], Boolean.Parse(call[4]));
                }
                return "";
            };
            browser.Prepare(container, "");

            string dom = browser.Open("/" + container + "?userid=" + userId + "&moduleid=" + moduleId + "&url=" + url + size);

            Assert.Contains("The lesson has finished", dom);
            // Only LMSCommit calls get their flag appended, which tells the two commits apart in
            // one string.
            Assert.Equal("InitializeRTESession LMSInitialize LMSCommit:false LMSCommit:true",
                string.Join(" ", browser.Calls.Select(c => c[0] + (c.Length > 4 && c[0] == "LMSCommit" ? ":" + c[4] : ""))));
            XmlDocument finished = new XmlDocument();
            // Calls[3] is the final commit; its fourth item is the session XML, searched with
            // local-name() so any namespace on lessonLocation is ignored.
            finished.LoadXml(browser.Calls[3][3]);
            Assert.Equal("Doe, Jane|403|Element is read only|404|201|1|" + frame, finished.SelectSingleNode("//*[local-name()='lessonLocation']").InnerText);
        }
        // SQLite's || joins the columns into one string, so a single ExecuteScalar checks several
        // values of the one result row.
        Assert.Equal("90|80|passed|" + supervisor, Scalar(connectionString, "select Score || '|' || MasteryScore || '|' || SCORMLessonStatus || '|' || SupervisorID from SessionResults"));
        Assert.Equal("q1|correct", Scalar(connectionString, "select Interaction || '|' || InteractionState from SessionInteractions"));
        // TimeSpent 10 comes from the session_time 0000:10:00 the course sets.
        Assert.Equal("1|10|passed", Scalar(connectionString, "select IsComplete || '|' || TimeSpent || '|' || LessonStatus from SCORMRTESession"));
    }

    [Theory]
    [InlineData("wizard/ctv/firstrun-wizard.html")]
    [InlineData("wizard/ctv/ctv-wizard.html")]
    public void TheWizardHandsTheUsersDetailsOnOnceThePasswordsMatch(string page)
    {
        using (Browser browser = new Browser())
        {
            // The first click has mismatched passwords and must hand nothing on; only the second
            // click, after confirm matches, should produce the one WizardFinished call. The quote,
            // < and & in the values check that they survive the XML round trip.
            browser.Prepare(page, @"var f = document.forms[0], button = f.querySelector('input[type=submit]');
f.firstname.value = 'Sean'; f.lastname.value = ""O'Neil""; f.password.value = 'a<b'; f.confirm.value = 'other';
f.address.value = '1 Main St'; f.city.value = 'Springfield'; f.state.value = 'IL'; f.zip.value = '62701';
f.phone.value = '555-0100'; f.org.value = 'Acme & Co';
button.click();
f.confirm.value = 'a<b';
button.click();");

            browser.Open("/" + page);

            Assert.Equal("WizardFinished", string.Join(" ", browser.Calls.Select(c => c[0])));
            // Read as WizardProcessor reads it.
            XmlDocument wizXml = new XmlDocument();
            // The first item after the call name is the wizard XML; each field is an attribute of
            // its user element.
            wizXml.LoadXml(browser.Calls[0][1]);
            XmlNode user = wizXml.SelectSingleNode("/wizxml/user");
            Assert.Equal("Sean|O'Neil|a<b|1 Main St|Springfield|IL|62701|555-0100|Acme & Co",
                string.Join("|", new[] { "firstname", "lastname", "password", "address", "city", "state", "zip", "phone", "org" }.Select(a => user.Attributes[a].Value)));
        }
    }

    [Fact]
    public void OfflineHelpHandshakes()
    {
        using (Browser browser = new Browser())
        {
            browser.Prepare("help/help.html", "");
            browser.Open("/help/help.html");
            // The whole call, name and argument, must match exactly.
            Assert.Equal("CTVHandshake <ctv></ctv>", string.Join(" ", browser.Calls.Select(c => string.Join(" ", c))));
        }
    }

    [Fact]
    public void ACatalogInstallHandsOnTheProductWhosePackageTheStoreServes()
    {
        string folder = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "ladders 1.zip"), new byte[] { 80, 75, 5, 6, 1, 2 });
        File.WriteAllText(Path.Combine(folder, "ladders.xml"), "<Product><ProductUID>5f0c6a8e-3d1b-4c1e-9a39-2b7d61c0a111</ProductUID><Name>Ladder Safety</Name>"
            + "<Path>[CONTENTDIR]\\Ladders\\Ladders.dll</Path><Version>1.2</Version><Description>Working at height &amp; ladders</Description><File>ladders 1.zip</File></Product>");
        string store = "http://127.0.0.1:" + Browser.FreePort() + "/";
        // A background thread does not keep the test process alive after the test ends, since the
        // store never returns from Main.
        new Thread(() => Store.Program.Main(new[] { folder, store })) { IsBackground = true }.Start();

        using (Browser browser = new Browser())
        using (WebClient web = new WebClient())
        {
            string catalog = null;
            // The store may not be listening yet. Attempts 0 to 49 swallow the WebException and
            // wait 100 ms; attempt 50 lets it propagate, which bounds the wait at about five
            // seconds.
            for (int i = 0; catalog == null; i++)
            {
                try { catalog = web.UploadString(store, "rand=12345"); }
                catch (WebException) when (i < 50) { Thread.Sleep(100); }
            }
            // The catalog HTML the store returns is saved into the browser's root so it can be
            // opened like any content page.
            File.WriteAllText(Path.Combine(browser.Root, "catalog.html"), catalog);
            browser.Prepare("catalog.html", "document.getElementsByTagName('button')[0].click();");

            browser.Open("/catalog.html");

            Assert.Equal("CTVHandshake InstallProduct", string.Join(" ", browser.Calls.Select(c => c[0])));
            // Read as Portal reads it.
            XElement product = XElement.Parse(browser.Calls[1][1]);
            Assert.Equal(new Guid("5f0c6a8e-3d1b-4c1e-9a39-2b7d61c0a111"), new Guid(product.Element("ProductUID").Value));
            Assert.Equal("Ladder Safety|[CONTENTDIR]\\Ladders\\Ladders.dll|1.2|Working at height & ladders",
                string.Join("|", new[] { "Name", "Path", "Version", "Description" }.Select(e => product.Element(e).Value)));
            // The Url the catalog hands on must download the exact bytes written to the zip file
            // above.
            Assert.Equal(new byte[] { 80, 75, 5, 6, 1, 2 }, web.DownloadData(product.Element("Url").Value));
        }
    }

    [Fact]
    public void ThePresenterShowsTheModuleFolderAsTheServerServesIt()
    {
        using (Browser browser = new Browser())
        {
            // The module folder is a folder of the module's database, as Portal hands it on.
            string db = Path.Combine(Path.GetTempPath(), "module-" + Guid.NewGuid().ToString("N") + ".db");
            // Stores the page under a forward-slash path, while the presenter is given the folder
            // with an encoded backslash below.
            TestPackage.Execute(db, null, "CREATE TABLE Pages (Path TEXT PRIMARY KEY, Data BLOB); INSERT INTO Pages VALUES (@p0, @p1)",
                "Ladders/Module1/index.html", System.Text.Encoding.UTF8.GetBytes("<html><body>slides</body></html>"));
            SQLiteConnection moduleDb = new SQLiteConnection("data source=" + db);
            moduleDb.Open();
            browser.Server.dbContent.SetContentDB(moduleDb, typeof(SQLiteConnection));
            browser.Prepare("presenter.aspx", "");

            // %5C is a backslash, so the presenter gets Ladders\Module1 and must present it as the
            // /Ladders/Module1/ URL the server serves.
            string dom = browser.Open("/presenter.aspx?path=Ladders%5CModule1&host=127.0.0.1&port=" + browser.Server.Port + "&mode=TRIAL");

            Assert.Contains("Presenting (TRIAL)", dom);
            string folder = "http://127.0.0.1:" + browser.Server.Port + "/Ladders/Module1/";
            Assert.Contains("src=\"" + folder + "\"", dom);
            // Fetching the folder URL returns the stored index.html, which shows the server maps
            // the folder to that page.
            Assert.Contains("slides", new WebClient().DownloadString(folder));
        }
    }

    private static object Scalar(string connectionString, string sql)
    {
        using (SQLiteConnection cn = new SQLiteConnection(connectionString))
        {
            cn.Open();
            // Opens a fresh connection for each query and returns the first column of the first
            // row.
            return new SQLiteCommand(sql, cn).ExecuteScalar();
        }
    }

    private static int Insert(string connectionString, string sql)
    {
        // last_insert_rowid is per connection, so it runs in the same command as the insert to
        // return that row's id.
        return Convert.ToInt32(Scalar(connectionString, sql + "; select last_insert_rowid()"));
    }
}
