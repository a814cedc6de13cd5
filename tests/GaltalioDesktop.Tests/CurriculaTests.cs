/*
 * Covers storing curricula, activities and modules through DesktopDataMgrSqlite. Every test
 * instance gets a new database from TrainingDatabase.Create, so the first row of each table gets
 * ID 1, and the tests link rows by those IDs. Rows are added with the DDM_Add calls, read back
 * into dsCurricula's typed tables, and checked column by column.
 */
using System.Data;
using System.Linq;
using Galtalio.Desktop.Data;
using Xunit;

public class CurriculaTests
{
    /// <summary>
    /// The field initializer runs once per test instance, so no test sees another test's rows.
    /// </summary>
    readonly DesktopDataMgrSqlite mgr = new DesktopDataMgrSqlite { SqlConnectionString = "data source=" + TrainingDatabase.Create() };

    void AddLinkedModule()
    {
        mgr.DDM_AddCurriculum("Safety", "Site safety", "C1", 1);
        mgr.DDM_AddActivity("Ladders", "Ladder use", "A1");
        mgr.DDM_AddModule("Ladder basics", "Intro", "content/ladders/index.html", 30, 365, "M1");
        // The link calls use ID 1 for the curriculum, activity and module just added, which holds
        // only on a new, empty database.
        mgr.DDM_AddCurriculumActivities(1, 1, 1, 1);
        mgr.DDM_AddActivityModules(1, 1, 1, 1);
    }

    [Fact]
    public void CurriculaActivitiesAndModulesAreAddedListedAndLinked()
    {
        AddLinkedModule();

        dsCurricula ds = new dsCurricula();
        mgr.DDM_FetchCurricula(ds);
        Assert.Equal(1, ds.vwCurricula.Single().CurriculumID);

        dsCurricula.ModulesDataTable modules = new dsCurricula.ModulesDataTable();
        mgr.DDM_FetchModules(modules);
        Assert.Equal("Ladder basics", modules[0]["Name"]);

        // Both statuses are set to 0 here and read back through the two link views.
        mgr.DDM_UpdateCurriculumActivitiesStatus(1, 0);
        mgr.DDM_UpdateActivityModulesStatus(1, 0);
        dsCurricula.CurriculumActivityViewDataTable curAct = new dsCurricula.CurriculumActivityViewDataTable();
        mgr.DDM_FetchCurriculumActivityView(curAct);
        Assert.Equal("Ladders", curAct[0]["ActivityName"]);
        Assert.Equal(0, curAct[0]["Status"]);
        dsCurricula.ActivityModuleViewDataTable actMod = new dsCurricula.ActivityModuleViewDataTable();
        mgr.DDM_FetchActivityModuleView(actMod);
        Assert.Equal("Ladder basics", actMod[0]["ModuleName"]);
        Assert.Equal(0, actMod[0]["Status"]);
    }

    [Fact]
    public void ActivityDetailsAreUpdated()
    {
        mgr.DDM_AddActivity("Ladders", "Ladder use", "A1");
        dsCurricula.ActivitiesDataTable activities = new dsCurricula.ActivitiesDataTable();
        mgr.DDM_FetchActivities(activities);
        dsCurricula.ActivitiesRow activity = activities[0];
        // Only Subject and EstimatedMinutesMax change. Name is checked afterwards to show the
        // update keeps the untouched columns.
        activity.Subject = "Height";
        activity.EstimatedMinutesMax = 45;
        mgr.DDM_UpdateActivity(activity);

        // Cleared so the refetch cannot pass on the edited rows still held in memory.
        activities.Clear();
        mgr.DDM_FetchActivities(activities);
        Assert.Equal("Height", activities[0].Subject);
        Assert.Equal(45, activities[0].EstimatedMinutesMax);
        Assert.Equal("Ladders", activities[0]["Name"]);
    }

    [Fact]
    public void ModulePropertiesMediaAndSupervisorAreStored()
    {
        mgr.DDM_AddModule("Ladder basics", "Intro", "index.html", 30, 365, "M1");
        mgr.DDM_AddModuleProperty(1, "ADLCP", "masteryscore", "80");
        mgr.DDM_AddModuleMedia(1, "cover.png", "Image", 3, new byte[] { 1, 2, 3 });
        mgr.DDM_UpdateModuleSupervisorID(1, 7);

        dsCurricula.ModuleMediaDataTable media = new dsCurricula.ModuleMediaDataTable();
        mgr.DDM_FetchModuleMedia(media);
        // Select filters the rows in memory by module and type; the stored bytes come back
        // unchanged.
        dsCurricula.ModuleMediaRow[] images = (dsCurricula.ModuleMediaRow[])media.Select("ModuleID = 1 and Type = 'Image'");
        Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])images[0]["Data"]);

        dsCurricula.ModulesDataTable modules = new dsCurricula.ModulesDataTable();
        mgr.DDM_FetchModules(modules);
        Assert.Equal(7, modules[0]["SupervisorID"]);
    }

    [Fact]
    public void SavingACurriculumReplacesTheUsersAssignmentAndNullRemovesIt()
    {
        dsUsers.vwUsersRow user = new dsUsers().vwUsers.NewvwUsersRow();
        // UserID is -1 before DDM_UserAction. The calls that follow read user.UserID, relying on
        // the row holding the stored user's ID.
        user.UserID = -1;
        mgr.DDM_UserAction(user);
        mgr.DDM_AddCurriculum("Safety", "Site safety", "C1", 1);
        mgr.DDM_AddCurriculum("Health", "Site health", "C2", 1);
        mgr.DDM_AddUserCurricula(user.UserID, 1, 0);

        // Saving curriculum 2 still leaves one row, so the earlier assignment to curriculum 1 is
        // replaced, not added to.
        mgr.DDM_SaveCurriculum(user.UserID, 2, 0);
        Assert.Equal("Health", UsersView().Single()["CurriculumName"]);

        // A null curriculum removes the assignment, and the view then shows "unassigned".
        mgr.DDM_SaveCurriculum(user.UserID, null, 0);
        Assert.Equal("unassigned", UsersView().Single()["CurriculumName"]);
    }

    dsPermissions.PermissionsViewDataTable UsersView()
    {
        dsPermissions.PermissionsViewDataTable view = new dsPermissions.PermissionsViewDataTable();
        // Role 1's permissions view lists the user even without a grant, which is how the
        // curriculum name is read here.
        mgr.DDM_FetchPermissions(1, view);
        return view;
    }
}
