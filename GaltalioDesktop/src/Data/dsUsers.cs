/*
 * Declares the one user table, adds it to the set and exposes it through the vwUsers property. The
 * table offers row creation and lookup by user ID, and the row has a typed property for almost
 * every column. Defaults set in the table constructor fill the columns a caller leaves unset on a
 * new row.
 */
using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Users of the training site, as the vwUsers view shows them.
    /// </summary>
    public class dsUsers : DataSet
    {
        public dsUsers()
        {
            this.DataSetName = "dsUsers";
            this.Tables.Add(new vwUsersDataTable());
        }

        public vwUsersDataTable vwUsers
        {
            get { return (vwUsersDataTable)this.Tables["vwUsers"]; }
        }

        public class vwUsersDataTable : TypedDataTable<vwUsersRow>
        {
            /// <summary>
            /// The base call supplies twenty-four columns with UserID first; Deleted is a bool
            /// here, unlike the int Deleted of SiteView.
            /// </summary>
            public vwUsersDataTable()
                : base("vwUsers", "UserID",
                    "UserID", typeof(int), "UserUID", typeof(string), "LastName", typeof(string), "FirstName", typeof(string),
                    "FullName", typeof(string), "UserName", typeof(string), "UserNumber", typeof(string), "Password", typeof(string),
                    "Address", typeof(string), "Address2", typeof(string), "City", typeof(string), "State", typeof(string),
                    "Zip", typeof(string), "OfficePhone", typeof(string), "CellPhone", typeof(string), "HomePhone", typeof(string),
                    "Department", typeof(string), "Supervisor", typeof(int), "Status", typeof(int), "Note", typeof(string),
                    "HireDate", typeof(DateTime), "CreatedDate", typeof(DateTime), "UpdatedDate", typeof(DateTime), "Deleted", typeof(bool))
            {
                // A new user saved with only some fields set stores empty text, no supervisor and an
                // active status.
                foreach (DataColumn column in this.Columns)
                {
                    // The loop covers every string column the base created, including Password and
                    // the name, address and phone columns. The int and DateTime columns get only
                    // the explicit defaults below or none at all.
                    if (column.DataType == typeof(string))
                        column.DefaultValue = "";
                }
                this.Columns["Supervisor"].DefaultValue = 0;
                this.Columns["Status"].DefaultValue = 1;
                this.Columns["Deleted"].DefaultValue = false;
            }

            /// <summary>
            /// NewRow returns a detached row carrying the defaults. If only UserName is set, the
            /// row reads LastName "", Supervisor 0, Status 1 and Deleted false, while UserID,
            /// HireDate, CreatedDate and UpdatedDate stay DBNull. It joins the table only after
            /// Rows.Add.
            /// </summary>
            public vwUsersRow NewvwUsersRow()
            {
                // The cast assumes the table's rows are built as vwUsersRow; any other row type
                // throws InvalidCastException.
                return (vwUsersRow)this.NewRow();
            }

            public vwUsersRow FindByUserID(int UserID)
            {
                // Rows.Find searches the primary key: it returns null when no row has this UserID
                // and throws MissingPrimaryKeyException if the table has no key.
                return (vwUsersRow)this.Rows.Find(UserID);
            }
        }

        public class vwUsersRow : TypedDataRow
        {
            public vwUsersRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Every column except UpdatedDate has a typed property; UpdatedDate must be read by
            /// name.
            /// </summary>
            public int UserID { get { return Get<int>("UserID"); } set { this["UserID"] = value; } }
            public string UserUID { get { return Get<string>("UserUID"); } set { this["UserUID"] = value; } }
            public string LastName { get { return Get<string>("LastName"); } set { this["LastName"] = value; } }
            public string FirstName { get { return Get<string>("FirstName"); } set { this["FirstName"] = value; } }
            public string FullName { get { return Get<string>("FullName"); } set { this["FullName"] = value; } }
            public string UserName { get { return Get<string>("UserName"); } set { this["UserName"] = value; } }
            public string UserNumber { get { return Get<string>("UserNumber"); } set { this["UserNumber"] = value; } }
            public string Password { get { return Get<string>("Password"); } set { this["Password"] = value; } }
            public string Address { get { return Get<string>("Address"); } set { this["Address"] = value; } }
            public string Address2 { get { return Get<string>("Address2"); } set { this["Address2"] = value; } }
            public string City { get { return Get<string>("City"); } set { this["City"] = value; } }
            public string State { get { return Get<string>("State"); } set { this["State"] = value; } }
            public string Zip { get { return Get<string>("Zip"); } set { this["Zip"] = value; } }
            public string OfficePhone { get { return Get<string>("OfficePhone"); } set { this["OfficePhone"] = value; } }
            public string CellPhone { get { return Get<string>("CellPhone"); } set { this["CellPhone"] = value; } }
            public string HomePhone { get { return Get<string>("HomePhone"); } set { this["HomePhone"] = value; } }
            public string Department { get { return Get<string>("Department"); } set { this["Department"] = value; } }
            public int Supervisor { get { return Get<int>("Supervisor"); } set { this["Supervisor"] = value; } }
            public int Status { get { return Get<int>("Status"); } set { this["Status"] = value; } }
            public string Note { get { return Get<string>("Note"); } set { this["Note"] = value; } }
            public DateTime HireDate { get { return Get<DateTime>("HireDate"); } set { this["HireDate"] = value; } }
            public DateTime CreatedDate { get { return Get<DateTime>("CreatedDate"); } set { this["CreatedDate"] = value; } }
            /// <summary>
            /// Deleted is a plain column on the row, so a user marked deleted still sits in the
            /// table and is still returned by FindByUserID.
            /// </summary>
            public bool Deleted { get { return Get<bool>("Deleted"); } set { this["Deleted"] = value; } }
        }
    }
}
