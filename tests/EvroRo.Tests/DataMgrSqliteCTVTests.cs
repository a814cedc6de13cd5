/*
 * Drives the viewer's data manager singleton through products, training records, imported courses,
 * lesson plans, module edits, reports and certificates, each test on its own new training
 * database. ImportCourse repeats the importer's chain of writes: product, curriculum, activity,
 * module, their links, then sizes and a property. The tests then read the result back through the
 * same manager calls the screens use. AddUser and Scalar set up rows that the manager's calls do
 * not cover, and Scalar reads raw counts for the checks. Parallel test runs are turned off for the
 * whole assembly because every test repoints one shared manager.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using EvroRo.Data;
using EvroRo.Utils;
using Galtalio.Desktop.Data;
using Galtalio.Services.Content.Providable;
using Galtalio.Services.Content.Service.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The viewer's data manager on a new training database, called as the viewer's screens call it.
/// </summary>
public class DataMgrSqliteCTVTests
{
    /// <summary>
    /// Instance is one shared object. The constructor repoints its connection string for each test,
    /// and that is why the assembly turns off parallel test runs.
    /// </summary>
    readonly DataMgrSqliteCTV mgr = DataMgrSqliteCTV.Instance;

    public DataMgrSqliteCTVTests()
    {
        mgr.SqlConnectionString = "data source=" + TrainingDatabase.Create();
    }

    [Fact]
    public void ProductIsStoredGivenItsStatusAndDeleted()
    {
        // The returned id is the key for every later call on this product, so the tests keep it
        // rather than the UID string.
        int id = mgr.DDM_SetProduct("A1B2", "Ladders", "Course", @"c:\content\ladders.dll", "install", "Demo", 0, 0, " ");
        mgr.DDM_SetProductStatus(id, "1.2", "Ok", 1, 1, "loaded");

        var products = new DataSetProduct.ProductDataTable();
        mgr.DDM_GetProducts(products);
        var product = products.Single();
        Assert.Equal(id, product.ProductID);
        Assert.Equal("1.2", product.Version);
        Assert.Equal(ContentLicenseStatus.Ok, product.ContentLicenseStatus);
        // Setting the status stores the version, license and reportable values, but the content
        // status still reads Disabled.
        Assert.Equal(ContentStatus.Disabled, product.ContentStatus);
        Assert.Equal(1, product.Reportable);

        mgr.DDM_DeleteProduct(id);
        products.Clear();
        mgr.DDM_GetProducts(products);
        Assert.Empty(products);
    }

    [Fact]
    public void TrainingRecordsOfARangeAreListedAndAnEditReplacesTheRecord()
    {
        // The DateTime has an unspecified kind, so ToUniversalTime treats it as local time. The
        // check below therefore shows that completed dates come back in UTC.
        DateTime day = new DateTime(2026, 3, 10, 14, 0, 0);
        mgr.DDM_SetTrainingRecord(2, 3, "Forklift", "Basic", "Yard", 30, "90", day, 1);
        mgr.DDM_SetTrainingRecord(2, 3, "Crane", "Basic", "Dock", 20, "80", day.AddMonths(-2), 1);
        mgr.DDM_SetTrainingRecord(4, 3, "Forklift", "Refresher", "Yard", 10, "70", day, 1);

        // As the record viewer asks: one trainee, from the start of one day to the end of the next.
        var records = new DataSetLessonPlan.TrainingRecordsDataTable();
        // With the last argument 2, only records whose first argument was 2 are eligible. Of
        // those, the record two months earlier falls outside the range, which runs from midnight
        // of the day to one second before midnight two days later. That leaves exactly one record,
        // Forklift.
        mgr.DDM_GetTrainingRecords(records, day.Date, day.Date.AddDays(2).AddSeconds(-1), 2);
        var record = records.Single();
        Assert.Equal("Forklift", record.Activity);
        Assert.Equal(30, record.Duration);
        Assert.Equal("90", record.Score);
        Assert.Equal(day.ToUniversalTime(), record.CompletedDate);

        // TrainingRecordEdit saves an edit as a new record and then deletes the old one.
        mgr.DDM_SetTrainingRecord(2, 3, "Forklift", "Advanced", "Yard", 45, "95", day, 1);
        // The new record is written before the old one is deleted, so there is no moment when the
        // trainee has neither record.
        mgr.DDM_DeleteTrainingRecord(record.RecordID);

        records.Clear();
        // A last argument of 0 lists every trainee's records in the range: the edited record and
        // the other trainee's Refresher.
        mgr.DDM_GetTrainingRecords(records, day.Date, day.Date.AddDays(2).AddSeconds(-1), 0);
        Assert.Equal(new[] { "Advanced", "Refresher" }, records.Select(r => r.Description).OrderBy(d => d));
        // Forklift and Yard each appear in two records but are listed once.
        Assert.Equal(new[] { "Crane", "Forklift" }, mgr.DDM_GetUniqueColumnInfo("TrainingRecords", "Activity"));
        Assert.Equal(new[] { "Dock", "Yard" }, mgr.DDM_GetUniqueColumnInfo("TrainingRecords", "Location"));
    }

    [Fact]
    public void ImportedCourseIsTheLessonPlanOfItsUser()
    {
        int user = AddUser("Ann", "Lee");
        int other = AddUser("Bob", "Ray");
        int productID = ImportCourse("C0FFEE", "Ladders", "Climbing", 1);
        int curriculumID = mgr.DDM_GetCurriculumIDByProductID(productID);
        // The curriculum is found from the product id, which works only because ImportCourse links
        // the module to the product and the activity to the curriculum.
        mgr.DDM_SetUserCurriculum(user, curriculumID, 1, false);

        var plan = new DataSetLessonPlan.LessonPlanViewDataTable();
        mgr.DDM_GetLessonPlan(user, plan);
        var module = plan.Single();
        Assert.Equal(user, module.UserID);
        Assert.Equal("Ladders", module.CurriculumName);
        Assert.Equal("scorm_import", module.CurriculumDesc);
        Assert.Equal("Unit 1", module.ActivityName);
        Assert.Equal("Climbing", module.ModuleName);
        Assert.Equal("C0FFEE/index.html", module.URL);
        Assert.Equal(15, module.Duration);
        Assert.Equal(1, module.Reportable);
        // The lesson status and completed date stay null until the user has a session result for
        // the module.
        Assert.True(module.IsLessonStatusNull());
        Assert.True(module.IsCompletedDateNull());
        // ModuleRow launches only content that is enabled and licensed at least for a trial.
        Assert.Equal(ContentStatus.Enabled, module.ContentStatus);
        Assert.True((int)module.ContentLicenseStatus >= 4);

        plan.Clear();
        mgr.DDM_GetLessonPlan(other, plan);
        // The second user was never given the curriculum, so their plan is empty even though the
        // course is installed.
        Assert.Empty(plan);

        // Uninstalling the imported course deletes its product; its module leaves the plan.
        mgr.DDM_DeleteProduct(productID);
        // The plan is already empty from the previous check, so it needs no Clear before it is
        // filled again.
        mgr.DDM_GetLessonPlan(user, plan);
        Assert.Empty(plan);
    }

    [Fact]
    public void AfterAnImportTheWindowsUserIsAnAdministratorOnlyAsAWholeMemberName()
    {
        // SCORMImporter asks net.exe for the administrators group; here a script stands in for it.
        string bin = Path.Combine(Path.GetTempPath(), "evroro-net-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "net.exe"), "#!/bin/sh\ncat \"$(dirname \"$0\")/listing\"\n");
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "net.exe")).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        try
        {
            File.WriteAllText(Path.Combine(bin, "listing"), Listing("Administrator", Environment.UserName + "2"));
            // Here the user name with "2" appended is listed as a member. A name that only begins
            // with the current user's name must not count as a match.
            Assert.False(WindowsUserHelper.isWindowsUserAdmin());
            File.WriteAllText(Path.Combine(bin, "listing"), Listing("Administrator", Environment.UserName));
            Assert.True(WindowsUserHelper.isWindowsUserAdmin());
        }
        finally
        {
            // PATH is restored even when an assertion fails, so later tests do not find the
            // listing script first.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    static string Listing(params string[] members)
    {
        // The text reproduces the layout of the administrators group listing: header lines, a
        // dashed rule, one member per line, then the completion line.
        return "Alias name     administrators\r\nComment        Administrators have complete and unrestricted access\r\n\r\nMembers\r\n\r\n"
            + "-------------------------------------------------------------------------------\r\n"
            + string.Join("\r\n", members) + "\r\nThe command completed successfully.\r\n";
    }

    [Fact]
    public void RemovingAUsersCurriculaEmptiesTheLessonPlan()
    {
        int user = AddUser("Ann", "Lee");
        // The reportable flag of 0 here does not keep the curriculum out of the plan, as the two
        // names in the plan show.
        mgr.DDM_SetUserCurriculum(user, mgr.DDM_GetCurriculumIDByProductID(ImportCourse("AA", "One", "M1", 1)), 0, false);
        mgr.DDM_SetUserCurriculum(user, mgr.DDM_GetCurriculumIDByProductID(ImportCourse("BB", "Two", "M2", 1)), 0, false);

        var plan = new DataSetLessonPlan.LessonPlanViewDataTable();
        mgr.DDM_GetLessonPlan(user, plan);
        Assert.Equal(new[] { "One", "Two" }, plan.Select(m => m.CurriculumName).OrderBy(n => n));

        // A curriculum id of 0 with the last argument true removes every curriculum the user has,
        // not just one.
        mgr.DDM_SetUserCurriculum(user, 0, 0, true);
        plan.Clear();
        mgr.DDM_GetLessonPlan(user, plan);
        Assert.Empty(plan);
    }

    [Fact]
    public void EditedModuleKeepsOneNameAndSize()
    {
        int productID = ImportCourse("C0FFEE", "Ladders", "Climbing", 1);
        var modules = new DataSetLessonPlan.ModulesDataTable();
        mgr.DDM_GetModules(modules);
        var module = modules.Single();
        Assert.Equal(productID, module.ProductID);
        // The importer's sizes are stored and read back as strings, not numbers.
        Assert.Equal("1002", module.Width);
        Assert.Equal("632", module.Height);

        // The course editor saves a changed module's name and both sizes.
        mgr.DDM_SetTableColumnName(module.ModuleID, "Module", "Safe climbing");
        mgr.DDM_SetModuleDimensions(module.ModuleID, "800", "600");
        // Passing the table name selects which table's Name column changes. Here the same call
        // renames a curriculum instead of a module.
        mgr.DDM_SetTableColumnName(mgr.DDM_GetCurriculumIDByProductID(productID), "Curriculum", "Ladder safety");

        modules.Clear();
        mgr.DDM_GetModules(modules);
        module = modules.Single();
        Assert.Equal("Safe climbing", module.Name);
        Assert.Equal("800", module.Width);
        Assert.Equal("600", module.Height);
        // After two calls to DDM_SetModuleDimensions there are still only two INTERNAL properties,
        // so the sizes are replaced rather than added. The masteryscore property of type ADLCP is
        // not counted.
        Assert.Equal(2L, Scalar("select count(*) from ModuleProperties where TypeName = 'INTERNAL'"));
        Assert.Equal("Ladder safety", Scalar("select Name from Curriculum"));
        // Any product without a linked curriculum gives -1 rather than an error. The id one past
        // the imported product has no curriculum.
        Assert.Equal(-1, mgr.DDM_GetCurriculumIDByProductID(productID + 1));
    }

    [Fact]
    public void SummaryReportJoinsTrainingRecordsAndModuleResultsOfEachUser()
    {
        int ann = AddUser("Ann", "Lee");
        int bob = AddUser("Bob", "Ray");
        DateTime day = new DateTime(2026, 3, 10, 14, 0, 0);
        // The second user is passed both as the competent person and as the last argument, and the
        // report shows them as the competent person.
        mgr.DDM_SetTrainingRecord(ann, bob, "Forklift", "Basic", "Yard", 30, "NA", day, bob);
        Scalar("insert into SessionResults (UserID, SupervisorID, ModuleName, Score, ElapsedTime, SCORMLessonStatus, ApplicableDate) values (" + bob + ", " + ann + ", 'Ladders', 85, 20, 'passed', '2026-03-10 12:00:00')");
        // This result lies more than a year before the report range, so it must not appear in the
        // report.
        Scalar("insert into SessionResults (UserID, ModuleName, Score, SCORMLessonStatus, ApplicableDate) values (" + bob + ", 'Old', 50, 'failed', '2025-01-01 12:00:00')");

        var report = new DataSetLessonPlan.UserCombinedTrainingViewDataTable();
        // The range starts at midnight of the day and ends at the next midnight, so it covers the
        // training record at 14:00 and the result at 12:00.
        mgr.DDM_GetUserCombinedTrainingView(report, day.Date, day.Date.AddDays(1), 0);

        // The expected order of the IDs is not sorted here, so the report itself must list the
        // first user's record before the second user's result.
        Assert.Equal(new[] { ann, bob }, report.Select(r => r.UserID));
        var record = report.First();
        Assert.Equal("Lee, Ann", record.UserFullName);
        Assert.Equal("Forklift", record.Activity);
        Assert.Equal("Ray, Bob", record.CompetentPerson);
        Assert.Equal(30, record.Duration);
        Assert.Equal("NA", record.Score);
        var result = report.Last();
        Assert.Equal("Ladders", result.Description);
        Assert.Equal("85", result.Score);
        Assert.Equal(new DateTime(2026, 3, 10), result.Date.Date);
        Assert.Equal(new[] { ann, bob }, mgr.DDM_GetUserIDsWithTraining().OrderBy(id => id));
    }

    [Fact]
    public void CertificatesArePassedModulesOfTheRangeAndUser()
    {
        int ann = AddUser("Ann", "Lee");
        int bob = AddUser("Bob", "Ray");
        foreach (int user in new[] { ann, bob })
            Scalar("insert into SessionResults (UserID, ModuleName, Score, ElapsedTime, SCORMLessonStatus, ApplicableDate) values (" + user + ", 'Ladders', 85, 20, 'passed', '2026-03-10 12:00:00')");
        Scalar("insert into SessionResults (UserID, ModuleName, Score, SCORMLessonStatus, ApplicableDate) values (" + ann + ", 'Cranes', 40, 'failed', '2026-03-10 13:00:00')");

        var certificates = new DataSetLessonPlan.PrintCertViewDataTable();
        // Only the first user's passed result is expected. Their failed result and the second
        // user's passed result for the same module fall outside the certificate view.
        mgr.DDM_GetPrintCertView(certificates, new DateTime(2026, 3, 10), new DateTime(2026, 3, 11), ann);

        var certificate = certificates.Single();
        // Certificates show the full name as last name, comma, first name.
        Assert.Equal("Lee, Ann", certificate.FullName);
        Assert.Equal("Ladders", certificate.ModuleName);
        Assert.Equal(85, certificate.Score);
        Assert.Equal(20, certificate.TimeSpent);
    }

    // The writes of SCORMImporter.importSCORMCourse for a course of one activity and one module.
    int ImportCourse(string packageGuid, string name, string moduleName, int reportable)
    {
        // The product is written first because the module needs its id, which ties the course's
        // module back to the product for lookups and deletion.
        int productID = mgr.DDM_SetProduct(packageGuid, name, name, "/content/user/" + packageGuid, "scorm", "Standard", 0, reportable, "");
        int curriculumID = mgr.DDM_SetCurriculum(name, "scorm_import", Guid.NewGuid().ToString().ToUpper(), 1);
        int activityID = mgr.DDM_SetActivity("Unit 1", "Unit 1", Guid.NewGuid().ToString().ToUpper());
        // The two trailing arguments of both link calls are passed as 1 for a course of one
        // activity and one module.
        mgr.DDM_AddCurriculumActivities(curriculumID, activityID, 1, 1);
        int moduleID = mgr.DDM_SetModule(moduleName, "", packageGuid + "/index.html", 15, 1, 0, productID, Guid.NewGuid().ToString().ToUpper());
        mgr.DDM_AddActivityModules(activityID, moduleID, 1, 1);
        // These sizes become the two INTERNAL module properties that
        // EditedModuleKeepsOneNameAndSize counts.
        mgr.DDM_SetModuleDimensions(moduleID, "1002", "632");
        mgr.DDM_AddModuleProperty(moduleID, "ADLCP", "masteryscore", "80");
        return productID;
    }

    int AddUser(string first, string last)
    {
        dsUsers.vwUsersRow user = new dsUsers().vwUsers.NewvwUsersRow();
        user.FirstName = first;
        user.LastName = last;
        user.UserName = first.ToLower();
        user.HireDate = DateTime.Now;
        // DDM_UserAction writes the new user's id back into this row, which is what the method
        // returns.
        user.UserID = -1;
        mgr.DDM_UserAction(user);
        return user.UserID;
    }

    object Scalar(string sql)
    {
        // A new connection is opened for each statement, so inserts made here are committed before
        // the manager reads them.
        using (var conn = new SQLiteConnection(mgr.SqlConnectionString))
        using (var cmd = new SQLiteCommand(sql, conn))
        {
            conn.Open();
            return cmd.ExecuteScalar();
        }
    }
}
