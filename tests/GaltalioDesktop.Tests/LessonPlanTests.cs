/*
 * Checks that a user's lesson plan and curriculum test results follow the curriculum, activity and
 * module links, on a new database for each test.
 */
using System.Linq;
using Galtalio.Desktop.Data;
using Xunit;

public class LessonPlanTests
{
    readonly DesktopDataMgrSqlite mgr = new DesktopDataMgrSqlite { SqlConnectionString = "data source=" + TrainingDatabase.Create() };

    [Fact]
    public void PlanAndTestResultsOfAUserFollowTheCurriculumOrder()
    {
        dsUsers.vwUsersRow user = new dsUsers().vwUsers.NewvwUsersRow();
        user.UserID = -1;
        mgr.DDM_UserAction(user);
        mgr.DDM_AddCurriculum("Safety", "Site safety", "C1", 1);
        mgr.DDM_AddActivity("Ladders", "Ladder use", "A1");
        // "Second" is inserted first and gets ID 1, while "First" gets ID 2. The expected order,
        // First then Second, therefore comes from the two link rows, not from the order of
        // insertion.
        mgr.DDM_AddModule("Second", "", "b.html", 10, 0, "M1");
        mgr.DDM_AddModule("First", "", "a.html", 10, 0, "M2");
        mgr.DDM_AddCurriculumActivities(1, 1, 1, 1);
        mgr.DDM_AddActivityModules(1, 1, 2, 1);
        mgr.DDM_AddActivityModules(1, 2, 1, 1);
        mgr.DDM_AddUserCurricula(user.UserID, 1, 0);

        dsLessonPlan plan = new dsLessonPlan();
        mgr.DDM_FetchLessonPlan(user.UserID, plan);
        Assert.Equal(new[] { "First", "Second" }, plan.vwLessonPlan.Select(r => (string)r["ModuleName"]));

        dsSession.SessionResultsRow result = (dsSession.SessionResultsRow)new dsSession.SessionResultsDataTable().NewRow();
        result.UserID = user.UserID;
        result.CurriculumID = 1;
        result.ActivityID = 1;
        result.ModuleName = "Second";
        // The saved result names module Second and links the user, curriculum 1 and activity 1;
        // those names appear in the results view.
        mgr.DDM_SaveSessionResult(result);
        dsLessonPlan.CurriculumTestResultsViewDataTable results = new dsLessonPlan.CurriculumTestResultsViewDataTable();
        mgr.DDM_FetchCurriculumTestResultsView(user.UserID, results);
        Assert.Equal("Safety", results[0]["CurriculumName"]);
        Assert.Equal("Ladders", results[0]["ActivityName"]);
    }
}
