/*
 * Exercises the users data manager on a fresh training database: a new row goes through
 * DDM_UserAction and is read back by DDM_FetchUsers, then edited through the same call, while a
 * database file without tables shows how failures surface.
 */
using System;
using System.Linq;
using Galtalio.Desktop.Data;
using Xunit;

// Each manager registers gen_guid with the provider while others may be opening connections.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UsersTests
{
    readonly DesktopDataMgrSqlite mgr = new DesktopDataMgrSqlite { SqlConnectionString = "data source=" + TrainingDatabase.Create() };

    [Fact]
    public void AddedUserIsListedAndEdited()
    {
        dsUsers ds = new dsUsers();
        dsUsers.vwUsersRow user = ds.vwUsers.NewvwUsersRow();
        user.FirstName = "Ann";
        user.LastName = "Lee";
        user.UserName = "alee";
        user.HireDate = DateTime.Now;
        // -1 marks the row as new; the lookup below uses user.UserID afterwards, so the action
        // must write the stored id back into the row.
        user.UserID = -1;
        mgr.DDM_UserAction(user);

        mgr.DDM_FetchUsers(ds);
        dsUsers.vwUsersRow stored = ds.vwUsers.FindByUserID(user.UserID);
        Assert.Equal("Lee, Ann", stored.FullName);
        Assert.True(stored.Status > 0);
        Assert.False(stored.Deleted);

        stored.Department = "Mine";
        mgr.DDM_UserAction(stored);
        // Clearing first leaves only what the second fetch loads, so Single shows the edit updated
        // the user instead of adding one.
        ds.Clear();
        mgr.DDM_FetchUsers(ds);
        Assert.Equal("Mine", ds.vwUsers.Single().Department);
    }

    [Fact]
    public void FailedStatementIsWrappedInDataMgrException()
    {
        // GetTempFileName leaves an empty file, which opens as a database with no tables, so every
        // statement fails.
        DesktopDataMgrSqlite empty = new DesktopDataMgrSqlite { SqlConnectionString = "data source=" + System.IO.Path.GetTempFileName() };

        DataMgrException e = Assert.Throws<DataMgrException>(() => empty.DDM_FetchUsers(new dsUsers()));
        Assert.IsType<DataMgrException>(e.InnerException);
        Assert.Throws<DataMgrException>(() => empty.DDM_SavePermission(1, 1, 0, false));
    }
}
