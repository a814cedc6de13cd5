/*
 * Checks listing roles and granting and revoking a role for a user through DesktopDataMgrSqlite,
 * on a new database for each test.
 */
using Galtalio.Desktop.Data;
using Xunit;

public class PermissionsTests
{
    readonly DesktopDataMgrSqlite mgr = new DesktopDataMgrSqlite { SqlConnectionString = "data source=" + TrainingDatabase.Create() };

    [Fact]
    public void RolesAreAddedAndTheAdministratorRoleIsSeeded()
    {
        mgr.DDM_AddRole("Supervisor", "Approves training", "R2");
        dsPermissions.RoleDataTable roles = new dsPermissions.RoleDataTable();
        mgr.DDM_FetchRoles(roles);

        // Two rows: the added role plus the Administrator role the new database already holds.
        Assert.Equal(2, roles.Rows.Count);
        // Compute sums RoleID over the rows named Administrator, a short way to read its single
        // ID, which is 1.
        Assert.Equal(1, System.Convert.ToInt32(roles.Compute("sum(RoleID)", "Name = 'Administrator'")));
    }

    [Fact]
    public void GrantedRoleIsListedForTheUserAndTheRoleUntilRevoked()
    {
        dsUsers.vwUsersRow user = new dsUsers().vwUsers.NewvwUsersRow();
        user.UserID = -1;
        mgr.DDM_UserAction(user);

        // false grants role 1; the same call with true, further down, revokes it.
        mgr.DDM_SavePermission(user.UserID, 1, 0, false);
        dsPermissions.PermissionDataTable userPerms = new dsPermissions.PermissionDataTable();
        mgr.DDM_FetchUserPermissions(user.UserID, userPerms);
        Assert.Equal(1, userPerms.Rows.Count);
        dsPermissions.PermissionsViewDataTable rolePerms = new dsPermissions.PermissionsViewDataTable();
        mgr.DDM_FetchPermissions(1, rolePerms);
        Assert.Equal(1, rolePerms[0]["RoleID"]);

        mgr.DDM_SavePermission(user.UserID, 1, 0, true);
        userPerms = new dsPermissions.PermissionDataTable();
        mgr.DDM_FetchUserPermissions(user.UserID, userPerms);
        Assert.Equal(0, userPerms.Rows.Count);
        rolePerms = new dsPermissions.PermissionsViewDataTable();
        mgr.DDM_FetchPermissions(1, rolePerms);
        // After revoking, the role's view still lists the user, with RoleID 0 instead of 1.
        Assert.Equal(0, rolePerms[0]["RoleID"]);
    }
}
