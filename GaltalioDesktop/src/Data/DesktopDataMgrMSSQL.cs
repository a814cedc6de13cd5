/*
 * Reads and writes the SQL Server tables and views behind users, curricula, activities, modules,
 * permissions, site details and session results, using one plain-text SqlCommand per public
 * method. Fetch methods build a SELECT and pass it to CommandFillDataTable, which loads the rows
 * into a typed DataTable the caller supplies. Save, add, update and delete methods bind values
 * from their arguments or typed rows as parameters and pass the command to CommandExecuteInsert,
 * which runs it inside its own transaction. Both helpers open a fresh connection per call from
 * SqlConnectionString, so that property must be set before any other method is called. Every
 * failure inside the helpers surfaces as a DataMgrException.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Holds no connection or command between calls; the connection string is its only state.
    /// </summary>
    public class DesktopDataMgrMSSQL : IDataMgr
    {
        /// <summary>
        /// Backing field read by both helpers at the start of every call, so a change takes effect
        /// on the next call.
        /// </summary>
        string sqlConnString;

        public DesktopDataMgrMSSQL()
        {
        }

        /// <summary>
        /// Must be assigned before any DDM_ method runs, because each helper copies it into a new
        /// SqlConnection just before opening it.
        /// </summary>
        public string SqlConnectionString
        {
            get
            {
                return this.sqlConnString;
            }
            set
            {
                this.sqlConnString = value;
            }
        }

        /// <summary>
        /// The argument must really be a dsUsers, or the cast below throws InvalidCastException
        /// before the helper runs, so that error is not wrapped in a DataMgrException.
        /// </summary>
        public void DDM_FetchUsers(DataSet users)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Only rows with Deleted = 0 are returned, sorted by FullName.
                cmd.CommandText = "select * from vwUsers where Deleted = 0 Order by FullName";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, ((dsUsers)(users)).vwUsers);
            }
        }

        // this should handle all the user insert and update type of activities "save"
        // it should get passed in the data set being used to relay all the user information
        // this when a new user is added the UserID should not be specified and the Users.UserID
        // field is Identity so it will be automatically selected as the rule says
        // when editing an existing user the UserID field should be used to build the update statement
        public void DDM_UserAction(dsUsers.vwUsersRow rowUser)
        {
            // A UserID of -1 marks a row that has not been stored yet; any other value is taken as
            // the key of an existing Users row.
            using (SqlCommand cmd = new SqlCommand())
            {
                //insert query
                string sqlquery = @"Insert into Users (LastName,FirstName,UserNumber,Password,Address,Address2,City,
	                                State,Zip,OfficePhone,CellPhone,HomePhone,Department,Supervisor,Status,UserUID,Note)
                                values (@LastName,@FirstName,@UserNumber,@Password,@Address,@Address2,@City,
	                                @State,@Zip,@OfficePhone,@CellPhone,@HomePhone,@Department,@Supervisor,@Status,@UserUID,@Note)";

                //Update Query
                if (rowUser.UserID != -1)
                {
                    // The update leaves UserUID alone, stamps UpdatedDate with the server's
                    // getdate(), and copies the row's Deleted flag, so soft-deleting a user goes
                    // through this path.
                    sqlquery = @"Update Users set LastName = @LastName, FirstName = @FirstName, UserNumber = @UserNumber,
	                                Password = @Password, Address = @Address, Address2 = @Address2, City = @City, State = @State,
	                                Zip = @Zip, OfficePhone = @OfficePhone, CellPhone = @CellPhone, HomePhone = @HomePhone,
	                                Department = @Department, Supervisor = @Supervisor, Status = @Status, Note = @Note,
	                                UpdatedDate = getdate(), Deleted = @Deleted Where UserID = @UserID";
                }

                //This is for any type of update not specific to one column
                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                // These sixteen parameters are shared by both statements; the branch below adds
                // only the ones that one statement needs and the other does not.
                cmd.Parameters.AddWithValue("@LastName", rowUser.LastName);
                cmd.Parameters.AddWithValue("@FirstName", rowUser.FirstName);
                cmd.Parameters.AddWithValue("@UserNumber", rowUser.UserNumber);
                cmd.Parameters.AddWithValue("@Password", rowUser.Password);
                cmd.Parameters.AddWithValue("@Address", rowUser.Address);
                cmd.Parameters.AddWithValue("@Address2", rowUser.Address2);
                cmd.Parameters.AddWithValue("@City", rowUser.City);
                cmd.Parameters.AddWithValue("@State", rowUser.State);
                cmd.Parameters.AddWithValue("@Zip", rowUser.Zip);
                cmd.Parameters.AddWithValue("@OfficePhone", rowUser.OfficePhone);
                cmd.Parameters.AddWithValue("@CellPhone", rowUser.CellPhone);
                cmd.Parameters.AddWithValue("@HomePhone", rowUser.HomePhone);
                cmd.Parameters.AddWithValue("@Department", rowUser.Department);
                cmd.Parameters.AddWithValue("@Supervisor", rowUser.Supervisor);
                cmd.Parameters.AddWithValue("@Status", rowUser.Status);
                cmd.Parameters.AddWithValue("@Note", rowUser.Note);

                //update specific info
                if (rowUser.UserID != -1)
                {
                    // @UserID and @Deleted appear only in the UPDATE text, so they are bound only
                    // on that branch.
                    cmd.Parameters.AddWithValue("@UserID", rowUser.UserID);
                    cmd.Parameters.AddWithValue("@Deleted", rowUser.Deleted);
                }
                else
                {
                    // A new user gets a freshly generated GUID string as UserUID; an existing user
                    // keeps the one already stored.
                    cmd.Parameters.AddWithValue("@UserUID", Guid.NewGuid().ToString());
                }

                // Runs as one statement in its own transaction; nothing is handed back, so a
                // caller that needs the new identity UserID must fetch the users again.
                CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchLessonPlan(int userid, DataSet plan)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Rows come back ordered by curriculum, then activity sort, then module sort, so
                // callers can walk the plan in teaching order.
                cmd.CommandText = @"select * from vwLessonPlan 
                            where UserID = @UserID
                            Order by CurriculumID,ActivitySort,ModuleSort;";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", userid);

                // The DataSet must be a dsLessonPlan, or the cast throws before the query runs.
                this.CommandFillDataTable(cmd, ((dsLessonPlan)(plan)).vwLessonPlan);
            }
        }

        public void DDM_FetchCurricula(DataSet curricula)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "select * from vwCurricula Order by CurriculumID";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, ((dsCurricula)(curricula)).vwCurricula);
            }
        }

        /// <summary>
        /// Replaces a user's curriculum assignment: the DELETE always runs first, and a null
        /// CurriculumID leaves the user with no UserCurricula row at all.
        /// </summary>
        public void DDM_SaveCurriculum(int UserID, int? CurriculumID, int AssignorID)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery;

                sqlquery = @"Delete from UserCurricula where UserID = @UserID;";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", UserID);
                // This first call commits the DELETE on its own, before the INSERT below is even
                // built.
                this.CommandExecuteInsert(cmd);

                if (CurriculumID != null)
                {
                    sqlquery = @"Insert into UserCurricula (UserCurriculaUID,UserID,CurriculumID,AssignorID)
                        Values (@UserCurriculaUID, @UserID, @CurriculumID, @AssignorID);";

                    cmd.CommandText = sqlquery;
                    cmd.CommandType = CommandType.Text;
                    // The command is reused, so @UserID is still in its parameter list from the
                    // DELETE; assigning its Value avoids adding a second parameter with the same
                    // name.
                    cmd.Parameters["@UserID"].Value = UserID;
                    // Inside this branch CurriculumID is known to be non-null, so the bound value
                    // is the plain int.
                    cmd.Parameters.AddWithValue("@CurriculumID", CurriculumID);
                    cmd.Parameters.AddWithValue("@AssignorID", AssignorID);
                    cmd.Parameters.AddWithValue("@UserCurriculaUID", Guid.NewGuid().ToString());
                    this.CommandExecuteInsert(cmd);
                }
            }
        }

        public void DDM_FetchRoles(dsPermissions.RoleDataTable role)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "select * from Role Order by RoleID";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, role);
            }
        }

        public void DDM_FetchUserPermissions(int UserID, dsPermissions.PermissionDataTable userperm)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Returns one row per role the user holds, ordered by RoleID.
                cmd.CommandText = "Select * from Permission where UserID = @UserID order by RoleID";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", UserID);

                this.CommandFillDataTable(cmd, userperm);
            }
        }

        public void DDM_FetchPermissions(int RoleID, dsPermissions.PermissionsViewDataTable perms)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Lists every user with Status > 0 against one role; RoleID comes back as the
                // requested role when the user holds it and 0 when not, and CurriculumName falls
                // back to 'unassigned' when no curriculum joins. Because of the left joins, a user
                // with two UserCurricula rows appears twice.
                cmd.CommandText = @"SELECT LastName + ', ' + FirstName AS FullName, Users.UserID as UserID,UserNumber, Department
                             ,isnull((Select RoleID from Permission where UserID=Users.UserID and RoleID=@RoleID),0) as RoleID
                             , isnull(Curriculum.Name,'unassigned') as CurriculumName
                            FROM Users 
                            LEFT OUTER JOIN UserCurricula ON UserCurricula.UserID = Users.UserID
                            LEFT OUTER JOIN Curriculum ON Curriculum.CurriculumID = UserCurricula.CurriculumID
                            WHERE Status > 0;";
                cmd.CommandType = CommandType.Text;
                // @RoleID is used only inside the correlated subquery, so it never limits which
                // users are listed.
                cmd.Parameters.AddWithValue("@RoleID", RoleID);

                this.CommandFillDataTable(cmd, perms);
            }
        }

        /// <summary>
        /// Remove true deletes the user's Permission row for the role; false inserts a new one with
        /// a generated PermissionUID and the assigning user's ID.
        /// </summary>
        public void DDM_SavePermission(int UserID, int RoleID, int AssignorID, bool Remove)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"";

                if (Remove)
                {
                    sqlquery = @"Delete from Permission where UserID = @UserID and RoleID = @RoleID;";
                }
                else
                {
                    // The += appends to the empty string set above, so the result is just the
                    // INSERT text.
                    sqlquery += @"Insert into Permission (PermissionUID,UserID,RoleID,AssignorID)
                        Values (@PermissionUID, @UserID, @RoleID, @AssignorID);";
                }

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", UserID);
                cmd.Parameters.AddWithValue("@RoleID", RoleID);
                // @AssignorID and @PermissionUID appear only in the INSERT, so they are bound only
                // when adding.
                if (!Remove)
                {
                    cmd.Parameters.AddWithValue("@AssignorID", AssignorID);
                    cmd.Parameters.AddWithValue("@PermissionUID", Guid.NewGuid().ToString());
                }
                this.CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchSite(dsSite.SiteViewDataTable site)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Returns at most one row, the non-deleted Site with the highest SiteID, which
                // after DDM_SaveSite is the row it just inserted.
                cmd.CommandText = "Select TOP 1 * from Site Where Deleted = 0 order by SiteID Desc;";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, site);
            }
        }

        /// <summary>
        /// Saving never edits a Site row in place: every non-deleted row is first flagged Deleted =
        /// 1, then a new row is inserted, so the table keeps a history of past site details.
        /// </summary>
        public void DDM_SaveSite(dsSite.SiteViewRow site)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"Update Site set Deleted = 1 Where Deleted = 0;";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                // This flagging step commits in its own transaction before the INSERT runs.
                this.CommandExecuteInsert(cmd);

                // Status and Deleted are not in this column list, so their values on the new row
                // come from the table itself rather than from the site row.
                sqlquery = @"Insert into Site (SiteUID,CompanyName,SiteName,MshaID,Address
                        ,Address2,City,State,Zip,OfficePhone,Fax,Note)
                    Values (@SiteUID,@CompanyName,@SiteName,@MshaID,@Address
                        ,@Address2,@City,@State,@Zip,@OfficePhone,@Fax,@Note);";

                // The same command object is reused; it had no parameters for the UPDATE, so the
                // list built below holds only the INSERT's values.
                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@CompanyName", site.CompanyName);
                cmd.Parameters.AddWithValue("@SiteName", site.SiteName);
                cmd.Parameters.AddWithValue("@MshaID", site.MshaID);
                cmd.Parameters.AddWithValue("@Address", site.Address);
                cmd.Parameters.AddWithValue("@Address2", site.Address2);
                cmd.Parameters.AddWithValue("@City", site.City);
                cmd.Parameters.AddWithValue("@State", site.State);
                cmd.Parameters.AddWithValue("@Zip", site.Zip);
                cmd.Parameters.AddWithValue("@OfficePhone", site.OfficePhone);
                cmd.Parameters.AddWithValue("@Fax", site.Fax);
                cmd.Parameters.AddWithValue("@Note", site.Note);
                cmd.Parameters.AddWithValue("@SiteUID", Guid.NewGuid().ToString());
                this.CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// The caller supplies the RoleUID string here, unlike most add methods below, which
        /// generate their own GUID.
        /// </summary>
        public void DDM_AddRole(string roleName, string roleDescription, string guid)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"INSERT INTO Role ( RoleUID, Name, Description ) Values ( @RoleUID, @Name, @Description )";
                cmd.CommandType = CommandType.Text;
                // Parameter names are given without the @ prefix used in the statement text; each
                // one is paired with the placeholder of the same name.
                cmd.Parameters.Add(new SqlParameter("Name", roleName));
                cmd.Parameters.Add(new SqlParameter("Description", roleDescription));
                cmd.Parameters.Add(new SqlParameter("RoleUID", guid));
                this.CommandExecuteInsert(cmd);
            }

        }

        /// <summary>
        /// CurriculumUID comes from the caller, and IsAssignable is stored as the integer passed
        /// in.
        /// </summary>
        public void DDM_AddCurriculum(string name, string description, string guid, int isassignable)
        {
            using (SqlCommand cmd = new SqlCommand())
            {

                cmd.CommandText = @"INSERT INTO Curriculum ( CurriculumUID, Name, Description, IsAssignable ) Values ( @CurriculumUID, @Name, @Description, @IsAssignable )";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("CurriculumUID", guid));
                cmd.Parameters.Add(new SqlParameter("Name", name));
                cmd.Parameters.Add(new SqlParameter("Description", description));
                cmd.Parameters.Add(new SqlParameter("IsAssignable", isassignable));
                this.CommandExecuteInsert(cmd);
            }

        }

        /// <summary>
        /// Adds one assignment row without removing any others; DDM_SaveCurriculum is the method
        /// that first deletes existing ones.
        /// </summary>
        public void DDM_AddUserCurricula(int UserID, int curriculumID, int assignorID)
        {
            using (SqlCommand cmd = new SqlCommand())
            {

                cmd.CommandText = @"INSERT INTO UserCurricula ( UserCurriculaUID, CurriculumID, UserID, AssignorID ) Values ( @UserCurriculaUID, @CurriculumID, @UserID, @AssignorID )";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("UserCurriculaUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SqlParameter("CurriculumID", curriculumID));
                cmd.Parameters.Add(new SqlParameter("UserID", UserID));
                cmd.Parameters.Add(new SqlParameter("AssignorID", assignorID));
                this.CommandExecuteInsert(cmd);
            }

        }

        /// <summary>
        /// Links an activity to a curriculum at the given SortOrder with the given Status; the link
        /// row's UID is generated here.
        /// </summary>
        public void DDM_AddCurriculumActivities(int curriculumID, int activityID, int sortOrder, int status)
        {
            using (SqlCommand cmd = new SqlCommand())
            {

                cmd.CommandText = @"INSERT INTO CurriculumActivities ( CurriculumActivityUID, CurriculumID, ActivityID, SortOrder, Status ) Values ( @CurriculumActivityUID, @CurriculumID, @ActivityID, @SortOrder, @Status )";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("CurriculumActivityUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SqlParameter("CurriculumID", curriculumID));
                cmd.Parameters.Add(new SqlParameter("ActivityID", activityID));
                cmd.Parameters.Add(new SqlParameter("SortOrder", sortOrder));
                cmd.Parameters.Add(new SqlParameter("Status", status));
                this.CommandExecuteInsert(cmd);
            }

        }

        /// <summary>
        /// ActivityUID comes from the caller; the detail columns written by DDM_UpdateActivity are
        /// not set here.
        /// </summary>
        public void DDM_AddActivity(string name, string description, string guid)
        {
            using (SqlCommand cmd = new SqlCommand())
            {

                cmd.CommandText = @"INSERT INTO Activity ( ActivityUID, Name, Description ) Values ( @ActivityUID, @Name, @Description )";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("ActivityUID", guid));
                cmd.Parameters.Add(new SqlParameter("Name", name));
                cmd.Parameters.Add(new SqlParameter("Description", description));
                this.CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchActivities(dsCurricula.ActivitiesDataTable activites)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // No WHERE and no ORDER BY, so every Activity row is loaded in whatever order the
                // server returns them.
                cmd.CommandText = "SELECT * FROM Activity";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, activites);
            }
        }

        /// <summary>
        /// Links a module to an activity at the given SortOrder with the given Status; the UID is
        /// generated here.
        /// </summary>
        public void DDM_AddActivityModules(int activityID, int moduleID, int sortOrder, int status)
        {
            using (SqlCommand cmd = new SqlCommand())
            {

                cmd.CommandText = @"INSERT INTO ActivityModules ( ActivityModuleUID, ActivityID, ModuleID,  SortOrder, Status ) Values ( @ActivityModuleUID, @ActivityID, @ModuleID,  @SortOrder, @Status )";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("ActivityModuleUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SqlParameter("ModuleID", moduleID));
                cmd.Parameters.Add(new SqlParameter("ActivityID", activityID));
                cmd.Parameters.Add(new SqlParameter("SortOrder", sortOrder));
                cmd.Parameters.Add(new SqlParameter("Status", status));
                this.CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// ModuleUID comes from the caller; Duration and ExpirationDays are stored as given, with
        /// no range checks.
        /// </summary>
        public void DDM_AddModule(string name, string description, string url
            , int duration, int expirationDays, string guid)
        {
            using (SqlCommand cmd = new SqlCommand())
            {

                cmd.CommandText = @"INSERT INTO Module ( ModuleUID, Name, Description, URL, Duration, ExpirationDays ) Values ( @ModuleUID, @Name, @Description, @URL, @Duration, @ExpirationDays )";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("ModuleUID", guid));
                cmd.Parameters.Add(new SqlParameter("Name", name));
                cmd.Parameters.Add(new SqlParameter("Description", description));
                cmd.Parameters.Add(new SqlParameter("URL", url));
                cmd.Parameters.Add(new SqlParameter("Duration", duration));
                cmd.Parameters.Add(new SqlParameter("ExpirationDays", expirationDays));

                this.CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchModules(dsCurricula.ModulesDataTable modules)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "SELECT * FROM Module";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, modules);
            }
        }

        /// <summary>
        /// Stores one named property for a module as a TypeName, Name and Value triple of strings.
        /// </summary>
        public void DDM_AddModuleProperty(int moduleID, string typeName, string name, string value)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"INSERT INTO ModuleProperties ( PropertyUID, ModuleID, TypeName, Name, Value ) Values ( @PropertyUID, @ModuleID, @TypeName, @Name, @Value)";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("PropertyUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SqlParameter("ModuleID", moduleID));
                cmd.Parameters.Add(new SqlParameter("TypeName", typeName));
                cmd.Parameters.Add(new SqlParameter("Name", name));
                cmd.Parameters.Add(new SqlParameter("Value", value));
                this.CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Size is stored as passed and is not derived from the length of data, so the caller must
        /// keep the two consistent.
        /// </summary>
        public void DDM_AddModuleMedia(int moduleID, string name, string type, int size, byte[] data)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = @"INSERT INTO ModuleMedia ( MediaUID, ModuleID, Name, Type, Size, Data ) Values ( @MediaUID, @ModuleID, @Name, @Type, @Size, @Data)";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("MediaUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SqlParameter("ModuleID", moduleID));
                cmd.Parameters.Add(new SqlParameter("Name", name));
                cmd.Parameters.Add(new SqlParameter("Type", type));
                cmd.Parameters.Add(new SqlParameter("Size", size));
                // The data parameter is declared as binary explicitly instead of inferring its
                // type from the value.
                SqlParameter dataParameter = new SqlParameter("Data", DbType.Binary);
                dataParameter.Value = data;
                cmd.Parameters.Add(dataParameter);
                this.CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchCurriculumActivityView(dsCurricula.CurriculumActivityViewDataTable curriculumactivity)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select * from CurriculumActivityView";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, curriculumactivity);
            }
        }

        /// <summary>
        /// Builds the INSERT column list and VALUES list side by side so CurriculumID and
        /// ActivityID are named only when the row holds a value for them.
        /// </summary>
        public void DDM_SaveSessionResult(dsSession.SessionResultsRow result)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = "";
                string sqlvalues = "";

                sqlquery = @"Insert into SessionResults (ResultUID,UserID,SupervisorID
                        ,ModuleName,ElapsedTime,ApplicableDate";
                sqlvalues = @") Values (@ResultUID,@UserID,@SupervisorID,@ModuleName,@ElapsedTime,@ApplicableDate";

                // For example, with CurriculumID set and ActivityID null the finished text ends in
                // ApplicableDate,CurriculumID) Values (...,@ApplicableDate,@CurriculumID);.
                if (result.IsCurriculumIDNull() == false)
                {
                    sqlquery += ",CurriculumID";
                    sqlvalues += ",@CurriculumID";
                }
                if (result.IsActivityIDNull() == false)
                {
                    sqlquery += ",ActivityID";
                    sqlvalues += ",@ActivityID";
                }

                // Closes the VALUES list only after both optional columns have had their chance to
                // be added.
                sqlvalues += @");";

                cmd.CommandText = sqlquery + sqlvalues;
                cmd.CommandType = CommandType.Text;

                // The six parameters always used are bound here; the two optional ones below
                // follow the same null checks as the text, so every placeholder gets exactly one
                // parameter.
                cmd.Parameters.AddWithValue("@UserID", result.UserID);
                cmd.Parameters.AddWithValue("@SupervisorID", result.SupervisorID);
                cmd.Parameters.AddWithValue("@ModuleName", result.ModuleName);
                cmd.Parameters.AddWithValue("@ElapsedTime", result.ElapsedTime);
                cmd.Parameters.AddWithValue("@ApplicableDate", result.ApplicableDate);
                cmd.Parameters.AddWithValue("@ResultUID", Guid.NewGuid().ToString());

                if (result.IsCurriculumIDNull() == false)
                {

                    cmd.Parameters.AddWithValue("@CurriculumID", result.CurriculumID);
                }
                if (result.IsActivityIDNull() == false)
                {

                    cmd.Parameters.AddWithValue("@ActivityID", result.ActivityID);
                }

                this.CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchActivityModuleView(dsCurricula.ActivityModuleViewDataTable activitymodule)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select * from ActivityModuleView";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, activitymodule);
            }
        }

        /// <summary>
        /// Inserts a Site row with caller-chosen Status and Deleted values and a generated SiteUID,
        /// without flagging any existing rows as deleted the way DDM_SaveSite does.
        /// </summary>
        public void DDM_AddSite(string companyName, string siteName, string mshaID, string address,
                            string address2, string city, string state, string zip, string officePhone,
                            string fax, string note, int status, int deleted)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText =
                    "INSERT INTO Site ( SiteUID, CompanyName, SiteName, MshaID, Address, Address2, City, State, Zip, OfficePhone, Fax, Note, Status, Deleted) Values(  @SiteUID, @CompanyName, @SiteName, @MshaID, @Address, @Address2, @City, @State, @Zip, @OfficePhone, @Fax, @Note, @Status, @Deleted )";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("SiteUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SqlParameter("CompanyName", companyName));
                cmd.Parameters.Add(new SqlParameter("SiteName", siteName));
                cmd.Parameters.Add(new SqlParameter("MshaID", mshaID));
                cmd.Parameters.Add(new SqlParameter("Address", address));
                cmd.Parameters.Add(new SqlParameter("Address2", address2));
                cmd.Parameters.Add(new SqlParameter("City", city));
                cmd.Parameters.Add(new SqlParameter("State", state));
                cmd.Parameters.Add(new SqlParameter("Zip", zip));
                cmd.Parameters.Add(new SqlParameter("OfficePhone", officePhone));
                cmd.Parameters.Add(new SqlParameter("Fax", fax));
                cmd.Parameters.Add(new SqlParameter("Note", note));
                cmd.Parameters.Add(new SqlParameter("Status", status));
                cmd.Parameters.Add(new SqlParameter("Deleted", deleted));

                this.CommandExecuteInsert(cmd);
            }

        }

        /// <summary>
        /// Overwrites only the descriptive and timing columns of one Activity, matched by
        /// ActivityID; Name and Description are left as they are.
        /// </summary>
        public void DDM_UpdateActivity(dsCurricula.ActivitiesRow activity)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"Update Activity set Subject = @Subject, Objectives = @Objectives
                                , TeachingMethods = @TeachingMethods, CourseMaterial = @CourseMaterial
                                , EvaluationMethod = @EvaluationMethod, EstimatedMinutesMin = @EstimatedMinutesMin
                                , EstimatedMinutesMax = @EstimatedMinutesMax
                              Where ActivityID = @ActivityID";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("ActivityID", activity.ActivityID));
                cmd.Parameters.Add(new SqlParameter("Subject", activity.Subject));
                cmd.Parameters.Add(new SqlParameter("Objectives", activity.Objectives));
                cmd.Parameters.Add(new SqlParameter("TeachingMethods", activity.TeachingMethods));
                cmd.Parameters.Add(new SqlParameter("CourseMaterial", activity.CourseMaterial));
                cmd.Parameters.Add(new SqlParameter("EvaluationMethod", activity.EvaluationMethod));
                cmd.Parameters.Add(new SqlParameter("EstimatedMinutesMin", activity.EstimatedMinutesMin));
                cmd.Parameters.Add(new SqlParameter("EstimatedMinutesMax", activity.EstimatedMinutesMax));

                this.CommandExecuteInsert(cmd);
            }

        }

        /// <summary>
        /// Sets the supervisor of one module; no rows are changed if ModuleID matches nothing, and
        /// no error is raised.
        /// </summary>
        public void DDM_UpdateModuleSupervisorID(int ModuleID, int SupervisorID)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"Update Module set SupervisorID = @SupervisorID
                              Where ModuleID = @ModuleID";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("ModuleID", ModuleID));
                cmd.Parameters.Add(new SqlParameter("SupervisorID", SupervisorID));

                this.CommandExecuteInsert(cmd);
            }

        }

        /// <summary>
        /// Changes the Status of one curriculum-activity link, keyed by its own ID rather than by
        /// the curriculum or activity.
        /// </summary>
        public void DDM_UpdateCurriculumActivitiesStatus(int CurriculumActivityID, int Status)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"Update CurriculumActivities set Status = @Status
                              Where CurriculumActivityID = @CurriculumActivityID";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("CurriculumActivityID", CurriculumActivityID));
                cmd.Parameters.Add(new SqlParameter("Status", Status));

                this.CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Changes the Status of one activity-module link, keyed by its own ID.
        /// </summary>
        public void DDM_UpdateActivityModulesStatus(int ActivityModuleID, int Status)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"Update ActivityModules set Status = @Status
                              Where ActivityModuleID = @ActivityModuleID";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("ActivityModuleID", ActivityModuleID));
                cmd.Parameters.Add(new SqlParameter("Status", Status));

                this.CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchCurriculumTestResultsView(int UserID, dsLessonPlan.CurriculumTestResultsViewDataTable results)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Uses the same ordering as the lesson plan fetch, so the two tables line up row
                // for row when a caller walks them together.
                cmd.CommandText = "Select * from CurriculumTestResultsView where UserID = @UserID Order by CurriculumID,ActivitySort,ModuleSort;";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("UserID", UserID));
                this.CommandFillDataTable(cmd, results);
            }
        }

        public void DDM_FetchApproveTrainingView(dsSession.ApproveTrainingViewDataTable training)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Loads the whole view with no filter.
                cmd.CommandText = "Select * From ApproveTrainingView;";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, training);
            }
        }

        /// <summary>
        /// Each approval gets a new ApprovalUID and is tied to a session result through ResultID.
        /// </summary>
        public void DDM_SaveSessionApproval(dsSession.SessionApprovalsRow approval)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"Insert into SessionApprovals
                            (ApprovalUID,ResultID,CreditedTime,ApproverID,Status)
                           Values
                            (@ApprovalUID,@ResultID,@CreditedTime,@ApproverID,@Status);";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@ApprovalUID", Guid.NewGuid().ToString());
                cmd.Parameters.AddWithValue("@ResultID", approval.ResultID);
                cmd.Parameters.AddWithValue("@CreditedTime", approval.CreditedTime);
                cmd.Parameters.AddWithValue("@ApproverID", approval.ApproverID);
                cmd.Parameters.AddWithValue("@Status", approval.Status);

                this.CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Records a file attached to a session result; only its name and path are stored, not its
        /// contents.
        /// </summary>
        public void DDM_SaveSessionFile(dsSession.SessionFilesRow file)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                string sqlquery = @"Insert into SessionFiles
                            (FileUID,ResultID,FileName,FilePath)
                           Values
                            (@FileUID,@ResultID,@FileName,@FilePath);";

                cmd.CommandText = sqlquery;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@FileUID", Guid.NewGuid().ToString());
                cmd.Parameters.AddWithValue("@ResultID", file.ResultID);
                cmd.Parameters.AddWithValue("@FileName", file.FileName);
                cmd.Parameters.AddWithValue("@FilePath", file.FilePath);

                this.CommandExecuteInsert(cmd);
            }
        }

        public void DDM_FetchModuleMedia(dsCurricula.ModuleMediaDataTable modulemedia)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select * From ModuleMedia;";
                cmd.CommandType = CommandType.Text;

                this.CommandFillDataTable(cmd, modulemedia);
            }
        }

        public void DDM_FetchSessionResultsTrainingRecordsView(dsLessonPlan.SessionResultsTrainingRecordsViewDataTable trainingrecords
                , DateTime start, DateTime end)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // Both ends are inclusive; if end carries a midnight time, rows later on that same
                // day fall outside the range.
                cmd.CommandText = "Select * From SessionResultsTrainingRecordsView Where ApplicableDate >= @Start and ApplicableDate <= @End;";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Start", start);
                cmd.Parameters.AddWithValue("@End", end);

                this.CommandFillDataTable(cmd, trainingrecords);
            }
        }

        /// <summary>
        /// Sends two or three DELETE statements as one batch, so the helper runs them all in a
        /// single transaction and a failure rolls back all of them.
        /// </summary>
        public void DDM_DeleteTrainingRecord(int ResultID, int ApprovalID, int? FileID)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Delete from SessionResults Where ResultID = @ResultID;Delete from SessionApprovals Where ApprovalID = @ApprovalID;";

                if(FileID != null)
                {
                    // The file delete is appended only when a FileID is given, and its parameter
                    // is bound under the same check so the batch never names an unbound @FileID.
                    cmd.CommandText += "Delete From SessionFiles Where FileID = @FileID;";
                }

                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("ResultID", ResultID);
                cmd.Parameters.AddWithValue("ApprovalID", ApprovalID);

                if(FileID != null)
                {
                    cmd.Parameters.AddWithValue("FileID", FileID);
                }

                this.CommandExecuteInsert(cmd);
            }

        }

        #region Tracing Methods

        /*
        CommandExecuteInsert
        Executes arbitrary sql data query that does not return a result.
        Wraps the sql statement as a parameter in a SqlCommand and passes the command to this method
        (nonQuery = insert)
        Also used for update and delete methods.
        */
        private void CommandExecuteInsert(SqlCommand cmd)
        {

            // Both failures in this helper come out as DataMgrException, starting with the
            // missing-command case.
            if (cmd == null)
            {
                throw new DataMgrException("SqlCommand cmd is null");
            }

            // A new connection is created and disposed on every call, so no connection is ever
            // shared between methods.
            using (SqlConnection SqlConn = new SqlConnection())
            {
                try
                {
                    SqlConn.ConnectionString = this.SqlConnectionString;
                    cmd.Connection = SqlConn;
                    SqlConn.Open();

                    // Even a single statement runs inside an explicit transaction, so a batch such
                    // as the one in DDM_DeleteTrainingRecord either commits completely or not at
                    // all.
                    using (SqlTransaction transaction = SqlConn.BeginTransaction())
                    {
                        try
                        { // manage transaction exceptions

                            cmd.Transaction = transaction;
                            cmd.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch (Exception Exc)
                        {
                            // The error is rethrown as a DataMgrException after the rollback, and
                            // the outer catch below wraps it once more.
                            transaction.Rollback();
                            throw new DataMgrException(Exc);
                        }
                    }//using       

                    // Reached only on success; it detaches the command from the connection that is
                    // about to be disposed, before callers such as DDM_SaveSite reuse the same
                    // command.
                    cmd.Connection = null;

                }
                catch (Exception Exc)
                {
                    // Wraps every failure from opening, executing or committing, so callers see a
                    // DataMgrException carrying the connection string with the original exception
                    // inside.
                    throw new DataMgrException(SqlConn.ConnectionString, Exc);
                }

            }//using
        }//Execute Insert

        /*
        *  sends some generic sql query to the sql server.  
        *  cmd contains the query (ex. "select * from users")
        *  datatable is the destination table we want to receieve the query results
        *  in
    */
        private void CommandFillDataTable(SqlCommand cmd, DataTable datatable)
        {

            // Both arguments are checked first so a missing command or table fails with a
            // DataMgrException before any connection is opened.
            if (cmd == null)
            {
                throw new DataMgrException("SqlCommand cmd is null");
            }

            if (datatable == null)
            {
                throw new DataMgrException("DataTable datatable is null");
            }

            // Each fetch opens its own connection, as the insert helper does, and disposes it when
            // done.
            using (SqlConnection SqlConn = new SqlConnection())
            {
                try
                {
                    SqlConn.ConnectionString = this.SqlConnectionString;
                    cmd.Connection = SqlConn;
                    SqlConn.Open();
                    SqlDataReader dbreader = null;

                    // perform the database ExecuteReader operation and get result in local dbreader 
                    // class object of SqlDataReader
                    try
                    {
                        dbreader = cmd.ExecuteReader();

                        // When the query returns no rows the table is left exactly as it was: no
                        // rows are removed and no schema is loaded.
                        if (dbreader.HasRows)
                        {
                            // The table is not cleared first; with OverwriteChanges, incoming rows
                            // whose primary key matches an existing row replace both its current
                            // and original values, and other incoming rows are added.
                            datatable.Load(dbreader, LoadOption.OverwriteChanges);

                        }


                    }
                    catch (Exception Exc)
                    {
                        // Reader and execution errors are wrapped here and then wrapped again by
                        // the outer catch, which adds the connection string.
                        throw new DataMgrException(Exc);
                    }
                    finally
                    {
                        //close sql data reader to avoid sql connection left open problems.
                        if (dbreader != null)
                        {
                            // Closing the reader in finally releases it even when the load throws,
                            // before the connection itself is disposed.
                            dbreader.Close();
                            dbreader.Dispose();
                        }
                    }

                    // Clears the command's connection, as in CommandExecuteInsert, so the disposed
                    // connection is not left attached to the caller's command.
                    cmd.Connection = null;
                }
                catch (Exception Exc)
                {
                    throw new DataMgrException(SqlConn.ConnectionString, Exc);
                }
            }
        }

        #endregion
    }
}
