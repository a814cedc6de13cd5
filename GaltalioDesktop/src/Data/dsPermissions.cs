/*
 * Declares role, permission and permissions-view tables and adds all three to the set in its
 * constructor. None has a typed property on the set, so callers reach them through Tables by name,
 * such as Tables["Permission"].
 */
using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Roles, the permissions that grant them to users, and the users listed against one role.
    /// </summary>
    public class dsPermissions : DataSet
    {
        public dsPermissions()
        {
            this.DataSetName = "dsPermissions";
            this.Tables.Add(new RoleDataTable());
            this.Tables.Add(new PermissionDataTable());
            this.Tables.Add(new PermissionsViewDataTable());
        }

        public class RoleDataTable : TypedDataTable<RoleRow>
        {
            public RoleDataTable()
                : base("Role", "RoleID",
                    "RoleID", typeof(int), "RoleUID", typeof(string), "Name", typeof(string), "Description", typeof(string),
                    "CreatedDate", typeof(DateTime))
            {
            }
        }

        public class RoleRow : TypedDataRow
        {
            public RoleRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class PermissionDataTable : TypedDataTable<PermissionRow>
        {
            /// <summary>
            /// A permission row ties UserID to RoleID and records AssignorID as a further int ID,
            /// together with the creation date.
            /// </summary>
            public PermissionDataTable()
                : base("Permission", "PermissionID",
                    "PermissionID", typeof(int), "PermissionUID", typeof(string), "UserID", typeof(int), "AssignorID", typeof(int),
                    "RoleID", typeof(int), "CreatedDate", typeof(DateTime))
            {
            }
        }

        public class PermissionRow : TypedDataRow
        {
            public PermissionRow(DataRowBuilder builder) : base(builder)
            {
            }
        }

        public class PermissionsViewDataTable : TypedDataTable<PermissionsViewRow>
        {
            public PermissionsViewDataTable()
                : base("PermissionsView", null,
                    "FullName", typeof(string), "UserID", typeof(int), "UserNumber", typeof(string), "Department", typeof(string),
                    "RoleID", typeof(int), "CurriculumName", typeof(string))
            {
            }
        }

        public class PermissionsViewRow : TypedDataRow
        {
            public PermissionsViewRow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }
}
