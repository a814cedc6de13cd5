/*
 * Gives the desktop app its SQLite storage. Each public DDM_ method builds one SQLiteCommand and
 * hands it to one of three private helpers, which open a fresh connection from
 * SqlConnectionString, run the command and close the connection. Reads go through
 * CommandFillDataTable, which loads rows into a typed DataTable the caller supplies. Writes that
 * need no result go through CommandExecuteInsert, which wraps the command in a transaction so that
 * multi-statement text commits or rolls back as a unit. Inserts that must return their new key go
 * through CommandExecuteScaler and read last_insert_rowid(). The only state shared between calls
 * is the connection string, which must be set first, and helper failures reach callers as
 * DataMgrException.
 */
namespace Galtalio.Desktop.Data
{
    using System;
    using System.Data;
    using System.Data.SQLite;
    using Galtalio.Desktop.Data;
    
    /// <summary>
    /// Implements IDataMgr over SQLite. An instance holds no open connection between calls, so one
    /// instance can serve call after call as long as the connection string stays valid.
    /// </summary>
    public class DesktopDataMgrSqlite : IDataMgr
    {
        /// <summary>
        /// Backing value for SqlConnectionString, null until assigned.
        /// </summary>
        private string sqlConnString = null;

        /// <summary>
        /// Must be assigned before any DDM_ method runs. Each helper copies it into a new
        /// SQLiteConnection at call time, so a change takes effect on the next call, and the
        /// helpers' outer catches pass it into the thrown DataMgrException.
        /// </summary>
        public string SqlConnectionString
        {
            get { return sqlConnString; }
            set { sqlConnString = value; }
        }
        
        /// <summary>
        /// Registers the SqLiteGenerateGUID function type with System.Data.SQLite so that SQL run
        /// through this class can call it. Registration is repeated on every construction.
        /// </summary>
        public DesktopDataMgrSqlite()
        {
            SQLiteFunction.RegisterFunction(typeof(SqLiteGenerateGUID));
        }
        
        /// <summary>
        /// Fills the vwUsers table of the given set, ordered by FullName. The argument must really
        /// be a dsUsers, because the cast throws InvalidCastException for any other DataSet type.
        /// </summary>
        public void DDM_FetchUsers(DataSet users)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
				myCommand.CommandText = "select * from vwUsers Order by FullName";
	            myCommand.CommandType = CommandType.Text;
				
                this.CommandFillDataTable(myCommand, ((dsUsers)(users)).vwUsers);
			}
	
        }
        
        /// <summary>
        /// Inserts or updates one user depending on UserID. The value -1 selects the insert path,
        /// and any other value is used as the key of an existing row. After an insert, the key
        /// returned by last_insert_rowid() is written back into rowUser.UserID, so a row saved with
        /// -1 comes back holding, for example, 42, and a second save of the same row then updates
        /// instead of inserting again.
        /// </summary>
        public void DDM_UserAction(dsUsers.vwUsersRow rowUser)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
				// The insert text ends with a second statement, so the command yields the rowid of
				// the row it just inserted on the same connection. HireDate passes through
				// datetime(..,'utc'), which treats the bound value as local time and stores it as
				// UTC.
				string sql = @"Insert into Users (LastName,FirstName,UserName,UserNumber,Password,Address,Address2,City,
	                                State,Zip,OfficePhone,CellPhone,HomePhone,Department,Supervisor,Status,
                                  UserUID,Note,HireDate)
                                values (@LastName,@FirstName,@UserName,@UserNumber,@Password,@Address,@Address2,@City,
	                                @State,@Zip,@OfficePhone,@CellPhone,@HomePhone,@Department,@Supervisor,@Status,
                                  @UserUID,@Note,datetime(@HireDate,'utc'));
	                         Select last_insert_rowid();";
	            // The update text replaces the insert text entirely. It leaves UserUID untouched,
	            // sets UpdatedDate to SQLite's current UTC time, and also writes Deleted, which
	            // the insert never sets.
	            if (rowUser.UserID != -1)
	            {
		            sql = @"Update Users set LastName = @LastName, FirstName = @FirstName, UserName = @UserName, UserNumber = @UserNumber,
	                                Password = @Password, Address = @Address, Address2 = @Address2, City = @City, State = @State,
	                                Zip = @Zip, OfficePhone = @OfficePhone, CellPhone = @CellPhone, HomePhone = @HomePhone,
	                                Department = @Department, Supervisor = @Supervisor, Status = @Status, Note = @Note,
	                                UpdatedDate = datetime(), Deleted = @Deleted, HireDate = datetime(@HireDate,'utc') Where UserID = @UserID";
	            }
	
				myCommand.CommandText = sql;
	            myCommand.CommandType = CommandType.Text;
		        // These eighteen bindings serve both statements; parameters that only one branch's
		        // text names are added below.
		        myCommand.Parameters.AddWithValue("@LastName", rowUser.LastName);
		        myCommand.Parameters.AddWithValue("@FirstName", rowUser.FirstName);
		        myCommand.Parameters.AddWithValue("@UserName", rowUser.UserName);
		        myCommand.Parameters.AddWithValue("@UserNumber", rowUser.UserNumber);
		        myCommand.Parameters.AddWithValue("@Password", rowUser.Password);
		        myCommand.Parameters.AddWithValue("@Address", rowUser.Address);
		        myCommand.Parameters.AddWithValue("@Address2", rowUser.Address2);
		        myCommand.Parameters.AddWithValue("@City", rowUser.City);
		        myCommand.Parameters.AddWithValue("@State", rowUser.State);
		        myCommand.Parameters.AddWithValue("@Zip", rowUser.Zip);
		        myCommand.Parameters.AddWithValue("@OfficePhone", rowUser.OfficePhone);
		        myCommand.Parameters.AddWithValue("@CellPhone", rowUser.CellPhone);
		        myCommand.Parameters.AddWithValue("@HomePhone", rowUser.HomePhone);
		        myCommand.Parameters.AddWithValue("@Department", rowUser.Department);
		        myCommand.Parameters.AddWithValue("@Supervisor", rowUser.Supervisor);
		        myCommand.Parameters.AddWithValue("@Status", rowUser.Status);
		        myCommand.Parameters.AddWithValue("@Note", rowUser.Note);
		        myCommand.Parameters.AddWithValue("@HireDate", rowUser.HireDate);
				
				// Existing user
		        if (rowUser.UserID != -1)
		        {
			        // UserID and Deleted appear only in the update text, so they are bound only on
			        // this path.
			        myCommand.Parameters.AddWithValue("@UserID", rowUser.UserID);
			        myCommand.Parameters.AddWithValue("@Deleted", rowUser.Deleted);
	                
			        // The update runs inside a transaction and its affected-row count is
			        // discarded, so a UserID that matches no row changes nothing and raises no
			        // error.
			        this.CommandExecuteInsert(myCommand);
		        }
		        else
		        {
			        // The UserUID for a new user is a fresh GUID string generated here, not read
			        // from the row.
			        myCommand.Parameters.AddWithValue("@UserUID", Guid.NewGuid().ToString());
			        // ExecuteScalar yields the value of the trailing select, which SQLite returns
			        // as a 64-bit integer. Convert.ToInt32 narrows it to the row's int column and
			        // would throw OverflowException for a rowid above Int32.MaxValue.
			        rowUser.UserID = Convert.ToInt32(this.CommandExecuteScaler(myCommand));
	            }
	        }
        }
        
        /// <summary>
        /// Loads one user's rows from vwLessonPlan, ordered by curriculum, then activity sort, then
        /// module sort. The set must be a dsLessonPlan, and a user with no rows leaves its table as
        /// it was.
        /// </summary>
        public void DDM_FetchLessonPlan(int userid, DataSet plan)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = @"select * from vwLessonPlan 
                            where UserID = @UserID
                            Order by CurriculumID,ActivitySort,ModuleSort;";
	            myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("@UserID", userid);

                this.CommandFillDataTable(myCommand, ((dsLessonPlan)(plan)).vwLessonPlan);
			}

        }

        /// <summary>
        /// Loads every row of vwCurricula ordered by CurriculumID; the argument must be a
        /// dsCurricula.
        /// </summary>
        public void DDM_FetchCurricula(DataSet curricula)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "select * from vwCurricula Order by CurriculumID";
	            myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, ((dsCurricula)(curricula)).vwCurricula);
		    }
        }
        
        /// <summary>
        /// Replaces a user's curriculum assignment. Every UserCurricula row of the user is deleted,
        /// and when CurriculumID has a value exactly one new row is inserted, so passing null
        /// simply unassigns the user. Both statements share one command and therefore one
        /// transaction, so a failed insert also undoes the delete.
        /// </summary>
        public void DDM_SaveCurriculum(int UserID, int? CurriculumID, int AssignorID)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            // The delete comes first in the text and the insert is appended after it, so the
	            // old rows are gone before the new one is added.
	            string sql = "Delete from UserCurricula where UserID = @UserID;";
	            if (CurriculumID != null)
	            {
			        sql += @"Insert into UserCurricula (UserCurriculaUID,UserID,CurriculumID,AssignorID)
                        Values (@UserCurriculaUID, @UserID, @CurriculumID, @AssignorID);";
		        }
				myCommand.CommandText = sql;
	            myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("@UserID", UserID);
                // These three parameters appear only in the appended insert, so they are bound
                // under the same condition that appended it.
                if (CurriculumID != null)
                {
	                myCommand.Parameters.AddWithValue("@CurriculumID", CurriculumID);
		            myCommand.Parameters.AddWithValue("@AssignorID", AssignorID);
		            myCommand.Parameters.AddWithValue("@UserCurriculaUID", Guid.NewGuid().ToString());
		        }

                this.CommandExecuteInsert(myCommand);
            }
        }
        
        /// <summary>
        /// Reads all roles ordered by RoleID. CreatedDate goes through datetime(..,'localtime'),
        /// which converts the stored UTC value to local time, and is aliased back to its own name
        /// so that it fills the CreatedDate column of the typed table.
        /// </summary>
        public void DDM_FetchRoles(dsPermissions.RoleDataTable role)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select RoleID,RoleUID,Name,Description,datetime(CreatedDate,'localtime') as CreatedDate from Role Order by RoleID";
                myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, role);
            }
        }
        
        /// <summary>
        /// Reads the Permission rows of one user ordered by RoleID, with CreatedDate converted to
        /// local time in the same way as in DDM_FetchRoles.
        /// </summary>
        public void DDM_FetchUserPermissions(int UserID, dsPermissions.PermissionDataTable userperm)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select PermissionID,PermissionUID,UserID,AssignorID,RoleID,datetime(CreatedDate,'localtime') as CreatedDate from Permission where UserID = @UserID order by RoleID";
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("@UserID", UserID);

                this.CommandFillDataTable(myCommand, userperm);
			}
        }

        /// <summary>
        /// Lists every user whose Status is above zero, with their standing for one role. The
        /// subquery puts the role's id in RoleID when the user holds it and 0 when not, so for
        /// RoleID 3 a holder shows 3 and anyone else shows 0. FullName is built as "Last, First",
        /// and users without a curriculum show 'unassigned'. Because of the outer joins, a user
        /// with several UserCurricula rows appears once for each of them.
        /// </summary>
        public void DDM_FetchPermissions(int RoleID, dsPermissions.PermissionsViewDataTable perms)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
		myCommand.CommandText = @"SELECT LastName || ', ' || FirstName AS FullName, Users.UserID as UserID,UserNumber, Department
                             ,ifnull((Select RoleID from Permission where UserID=Users.UserID and RoleID=@RoleID),0) as RoleID
                             , ifnull(Curriculum.Name,'unassigned') as CurriculumName
                            FROM Users 
                            LEFT OUTER JOIN UserCurricula ON UserCurricula.UserID = Users.UserID
                            LEFT OUTER JOIN Curriculum ON Curriculum.CurriculumID = UserCurricula.CurriculumID
                            WHERE Status > 0;";
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("@RoleID", RoleID);

                this.CommandFillDataTable(myCommand, perms);
            }
        }
        
        /// <summary>
        /// Grants or revokes one role for one user. With Remove true, every Permission row matching
        /// both the user and the role is deleted. With Remove false, one new row is inserted with a
        /// fresh PermissionUID and the assignor, without first looking for an existing grant.
        /// </summary>
        public void DDM_SavePermission(int UserID, int RoleID, int AssignorID, bool Remove)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            string sql = "";
	            if (Remove)
	            {
		            sql = "Delete from Permission where UserID = @UserID and RoleID = @RoleID;";
		        }
		        else
		        {
			        sql += @"Insert into Permission (PermissionUID,UserID,RoleID,AssignorID)
                        Values (@PermissionUID, @UserID, @RoleID, @AssignorID);";
		        }
	            
	            myCommand.CommandText = sql;
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("@UserID", UserID);
                myCommand.Parameters.AddWithValue("@RoleID", RoleID);
                // AssignorID and PermissionUID are named only in the insert text, so they are
                // bound only when not removing.
                if (!Remove)
                {
	                myCommand.Parameters.AddWithValue("@AssignorID", AssignorID);
	                myCommand.Parameters.AddWithValue("@PermissionUID", Guid.NewGuid().ToString());
	            }
    
                this.CommandExecuteInsert(myCommand);
            }
        }
                
        /// <summary>
        /// Loads at most one site: the row with Deleted = 0 that has the highest SiteID. When no
        /// such row exists, the table is left unchanged.
        /// </summary>
        public void DDM_FetchSite(dsSite.SiteViewDataTable site)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select * from Site Where Deleted = 0 order by SiteID Desc limit 1;";
                myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, site);
            }
        }
        
        /// <summary>
        /// Saves site details by marking every current site row deleted and then inserting a new
        /// row. Both statements run in one transaction, so a failed insert also undoes the soft
        /// delete. Existing rows are never updated in place, and the row's own SiteID is not used.
        /// </summary>
        public void DDM_SaveSite(dsSite.SiteViewRow site)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
				string sql = @"Update Site set Deleted = 1 Where Deleted = 0;
                      Insert into Site (SiteUID,CompanyName,SiteName,MshaID,Address
                          ,Address2,City,State,Zip,OfficePhone,Fax,Note)
                      Values (@SiteUID,@CompanyName,@SiteName,@MshaID,@Address
                          ,@Address2,@City,@State,@Zip,@OfficePhone,@Fax,@Note);";
	            myCommand.CommandText = sql;
                myCommand.CommandType = CommandType.Text;

                myCommand.Parameters.AddWithValue("@CompanyName", site.CompanyName);
                myCommand.Parameters.AddWithValue("@SiteName", site.SiteName);
                myCommand.Parameters.AddWithValue("@MshaID", site.MshaID);
                myCommand.Parameters.AddWithValue("@Address", site.Address);
                myCommand.Parameters.AddWithValue("@Address2", site.Address2);
                myCommand.Parameters.AddWithValue("@City", site.City);
                myCommand.Parameters.AddWithValue("@State", site.State);
                myCommand.Parameters.AddWithValue("@Zip", site.Zip);
                myCommand.Parameters.AddWithValue("@OfficePhone", site.OfficePhone);
                myCommand.Parameters.AddWithValue("@Fax", site.Fax);
                myCommand.Parameters.AddWithValue("@Note", site.Note);
                // SiteUID is a fresh GUID, so each save produces a row with a new identity.
                myCommand.Parameters.AddWithValue("@SiteUID", Guid.NewGuid().ToString());
    
                this.CommandExecuteInsert(myCommand);
            }
        }
        
        #region "DesktopDataManager"
        
        /// <summary>
        /// Inserts one role whose RoleUID comes from the caller, unlike the methods that generate
        /// their own GUIDs. The new key is not returned.
        /// </summary>
        public void DDM_AddRole(string roleName, string roleDescription, string guid)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "INSERT INTO Role ( RoleUID, Name, Description ) Values ( @RoleUID, @Name, @Description )";
	            myCommand.CommandType = CommandType.Text;
		        myCommand.Parameters.Add(new SQLiteParameter("Name", roleName));
		        myCommand.Parameters.Add(new SQLiteParameter("Description", roleDescription));
		        myCommand.Parameters.Add(new SQLiteParameter("RoleUID", guid));

                this.CommandExecuteInsert(myCommand);
            }
        }
        
        /// <summary>
        /// Inserts one curriculum with a caller-supplied CurriculumUID. IsAssignable is stored as
        /// the given int, with no range check here.
        /// </summary>
        public void DDM_AddCurriculum(string name, string description, string guid, int isassignable)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "INSERT INTO Curriculum ( CurriculumUID, Name, Description, IsAssignable ) Values ( @CurriculumUID, @Name, @Description, @IsAssignable )";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("CurriculumUID", guid));
		        myCommand.Parameters.Add(new SQLiteParameter("Name", name));
		        myCommand.Parameters.Add(new SQLiteParameter("Description", description));
		        myCommand.Parameters.Add(new SQLiteParameter("IsAssignable", isassignable));

                this.CommandExecuteInsert(myCommand);
            }
        }
        
		/// <summary>
		/// Adds one UserCurricula row with a generated GUID. Unlike DDM_SaveCurriculum, it does not
		/// delete the user's existing rows first.
		/// </summary>
		public void DDM_AddUserCurricula(int UserID, int curriculumID, int assignorID)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "INSERT INTO UserCurricula ( UserCurriculaUID, CurriculumID, UserID, AssignorID ) Values ( @UserCurriculaUID, @CurriculumID, @UserID, @AssignorID )";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("UserCurriculaUID", Guid.NewGuid().ToString()));
	            myCommand.Parameters.Add(new SQLiteParameter("CurriculumID", curriculumID));
	            myCommand.Parameters.Add(new SQLiteParameter("UserID", UserID));
	            myCommand.Parameters.Add(new SQLiteParameter("AssignorID", assignorID));

                this.CommandExecuteInsert(myCommand);
            }
        }
        
		/// <summary>
		/// Links an activity to a curriculum at the given SortOrder and Status. The link's UID is
		/// generated here, and the new key is not returned.
		/// </summary>
		public void DDM_AddCurriculumActivities(int curriculumID, int activityID, int sortOrder, int status)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "INSERT INTO CurriculumActivities ( CurriculumActivityUID, CurriculumID, ActivityID, SortOrder, Status ) Values ( @CurriculumActivityUID, @CurriculumID, @ActivityID, @SortOrder, @Status )";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("CurriculumActivityUID", Guid.NewGuid().ToString()));
	            myCommand.Parameters.Add(new SQLiteParameter("CurriculumID", curriculumID));
	            myCommand.Parameters.Add(new SQLiteParameter("ActivityID", activityID));
	            myCommand.Parameters.Add(new SQLiteParameter("SortOrder", sortOrder));
	            myCommand.Parameters.Add(new SQLiteParameter("Status", status));

                this.CommandExecuteInsert(myCommand);
            }
        }
        
        /// <summary>
        /// Inserts one activity with a caller-supplied ActivityUID. Its planning fields are filled
        /// later through DDM_UpdateActivity.
        /// </summary>
        public void DDM_AddActivity(string name, string description, string guid)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "INSERT INTO Activity ( ActivityUID, Name, Description ) Values ( @ActivityUID, @Name, @Description )";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("ActivityUID", guid));
		        myCommand.Parameters.Add(new SQLiteParameter("Name", name));
		        myCommand.Parameters.Add(new SQLiteParameter("Description", description));

                this.CommandExecuteInsert(myCommand);
            }
        }
        
        /// <summary>
        /// Loads every Activity row with no ORDER BY, so row order is whatever SQLite returns.
        /// </summary>
        public void DDM_FetchActivities(dsCurricula.ActivitiesDataTable activites)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "SELECT * FROM Activity";
                myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, activites);
            }
        }
        
		/// <summary>
		/// Links a module to an activity at the given SortOrder and Status, under a UID generated
		/// here.
		/// </summary>
		public void DDM_AddActivityModules(int activityID, int moduleID, int sortOrder, int status)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "INSERT INTO ActivityModules ( ActivityModuleUID, ActivityID, ModuleID,  SortOrder, Status ) Values ( @ActivityModuleUID, @ActivityID, @ModuleID,  @SortOrder, @Status )";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("ActivityModuleUID", Guid.NewGuid().ToString()));
	            myCommand.Parameters.Add(new SQLiteParameter("ModuleID", moduleID));
	            myCommand.Parameters.Add(new SQLiteParameter("ActivityID", activityID));
	            myCommand.Parameters.Add(new SQLiteParameter("SortOrder", sortOrder));
	            myCommand.Parameters.Add(new SQLiteParameter("Status", status));

                this.CommandExecuteInsert(myCommand);
            }
        }
        
        /// <summary>
        /// Inserts one module with a caller-supplied ModuleUID. Duration and ExpirationDays are
        /// stored exactly as the integers passed.
        /// </summary>
        public void DDM_AddModule(string name, string description, string url, int duration, int expirationDays, string guid)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
	            myCommand.CommandText = "INSERT INTO Module ( ModuleUID, Name, Description, URL, Duration, ExpirationDays ) Values ( @ModuleUID, @Name, @Description, @URL, @Duration, @ExpirationDays )";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("ModuleUID", guid));
		        myCommand.Parameters.Add(new SQLiteParameter("Name", name));
		        myCommand.Parameters.Add(new SQLiteParameter("Description", description));
		        myCommand.Parameters.Add(new SQLiteParameter("URL", url));
		        myCommand.Parameters.Add(new SQLiteParameter("Duration", duration));
		        myCommand.Parameters.Add(new SQLiteParameter("ExpirationDays", expirationDays));

                this.CommandExecuteInsert(myCommand);
            }

        }
        
       /// <summary>
       /// Loads every Module row, unfiltered and unordered.
       /// </summary>
       public void DDM_FetchModules(dsCurricula.ModulesDataTable modules)
       {
           using (SQLiteCommand myCommand = new SQLiteCommand())
           {
               myCommand.CommandText = "SELECT * FROM Module";
               myCommand.CommandType = CommandType.Text;

               this.CommandFillDataTable(myCommand, modules);
           }
       }
        
		/// <summary>
		/// Stores one name/value pair for a module, tagged with TypeName. Value is kept as text
		/// whatever TypeName says, and each call adds a new row with a generated PropertyUID rather
		/// than replacing an existing one.
		/// </summary>
		public void DDM_AddModuleProperty(int moduleID, string typeName, string name, string value)
        {
             using (SQLiteCommand myCommand = new SQLiteCommand())
             {
	            myCommand.CommandText = "INSERT INTO ModuleProperties ( PropertyUID, ModuleID, TypeName, Name, Value ) Values ( @PropertyUID, @ModuleID, @TypeName, @Name, @Value)";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("PropertyUID", Guid.NewGuid().ToString()));
	            myCommand.Parameters.Add(new SQLiteParameter("ModuleID", moduleID));
	            myCommand.Parameters.Add(new SQLiteParameter("TypeName", typeName));
		        myCommand.Parameters.Add(new SQLiteParameter("Name", name));
		        myCommand.Parameters.Add(new SQLiteParameter("Value", value));

                this.CommandExecuteInsert(myCommand);
            }
        }
        
        /// <summary>
        /// Stores one media item for a module, with a generated MediaUID. Size is written exactly
        /// as passed and is not derived from data.Length.
        /// </summary>
        public void DDM_AddModuleMedia(int moduleID, string name, string type, int size, byte[] data)
        {
	        using (SQLiteCommand myCommand = new SQLiteCommand())
	        {
				string sql = "INSERT INTO ModuleMedia ( MediaUID, ModuleID, Name, Type, Size, Data ) Values ( @MediaUID, @ModuleID, @Name, @Type, @Size, @Data)";
	            myCommand.CommandText = sql;
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("MediaUID", Guid.NewGuid().ToString()));
	            myCommand.Parameters.Add(new SQLiteParameter("ModuleID", moduleID));
	            myCommand.Parameters.Add(new SQLiteParameter("Name", name));
		        myCommand.Parameters.Add(new SQLiteParameter("Type", type));
		        myCommand.Parameters.Add(new SQLiteParameter("Size", size));
                // Declaring the parameter as DbType.Binary makes the byte array bind as a BLOB.
                SQLiteParameter param = new SQLiteParameter("Data", DbType.Binary);
                param.Value = data;
                myCommand.Parameters.Add(param);

                this.CommandExecuteInsert(myCommand);
            }
        }
        
		/// <summary>
		/// Loads the whole CurriculumActivityView, unfiltered and unordered.
		/// </summary>
		public void DDM_FetchCurriculumActivityView(dsCurricula.CurriculumActivityViewDataTable curriculumactivity)
	    {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select * from CurriculumActivityView";
                myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, curriculumactivity);
            }
        }

	    /// <summary>
	    /// Inserts one session result and writes the new ResultID back into the row. The column
	    /// list and the values list are built in two strings side by side, so each optional column
	    /// and its placeholder are appended together and keep the same position.
	    /// </summary>
	    public void DDM_SaveSessionResult(dsSession.SessionResultsRow result)
	    {
	        using (SQLiteCommand myCommand = new SQLiteCommand())
	        {
				string sql = "";
				string sqlend = "";
				
				sql = @"Insert into SessionResults (ResultUID,UserID,SupervisorID
                        ,ModuleName,ElapsedTime,ApplicableDate,SCORMLessonStatus,Location";
	            sqlend = @") Values (@ResultUID,@UserID,@SupervisorID,@ModuleName
                        ,@ElapsedTime,datetime(@ApplicableDate,'utc'),@SCORMLessonStatus,@Location";
				// CurriculumID and ActivityID are added only when the row holds a value, so a null
				// leaves the column to the table's default instead of binding DBNull. With both
				// null, the text ends ",Location) Values (...,@Location); Select
				// last_insert_rowid();". With both set, it ends
				// ",Location,CurriculumID,ActivityID) Values
				// (...,@Location,@CurriculumID,@ActivityID); Select last_insert_rowid();".
				if (!result.IsCurriculumIDNull())
				{
					sql += ",CurriculumID";
					sqlend += ",@CurriculumID";
		        }
				if (!result.IsActivityIDNull())
				{
					sql += ",ActivityID";
					sqlend += ",@ActivityID";
		        }
		        // Closing the values list and appending the select makes ExecuteScalar return the
		        // rowid of the inserted result.
		        sqlend += "); Select last_insert_rowid();";
		        
				myCommand.CommandText = sql + sqlend;
	            myCommand.CommandType = CommandType.Text;

                myCommand.Parameters.AddWithValue("@UserID", result.UserID);
                myCommand.Parameters.AddWithValue("@SupervisorID", result.SupervisorID);
                myCommand.Parameters.AddWithValue("@ModuleName", result.ModuleName);
                myCommand.Parameters.AddWithValue("@ElapsedTime", result.ElapsedTime);
                // ApplicableDate is bound as given; the datetime(..,'utc') in the values list
                // converts it from local time to UTC when it is stored.
                myCommand.Parameters.AddWithValue("@ApplicableDate", result.ApplicableDate);
                myCommand.Parameters.AddWithValue("@ResultUID", Guid.NewGuid().ToString());
                // SCORMLessonStatus is always the fixed text 'trainingrecord', whatever the row
                // holds.
                myCommand.Parameters.AddWithValue("@SCORMLessonStatus", "trainingrecord");
                myCommand.Parameters.AddWithValue("@Location", result.Location);
				// These checks repeat the ones that built the text, so each optional parameter is
				// bound exactly when its placeholder was added.
				if (!result.IsCurriculumIDNull())
				{
	                myCommand.Parameters.AddWithValue("@CurriculumID", result.CurriculumID);
	            }
				if (!result.IsActivityIDNull())
				{
                    myCommand.Parameters.AddWithValue("@ActivityID", result.ActivityID);
	            }
                // This path opens no explicit transaction. The insert and the select run on the
                // same connection, which is what lets last_insert_rowid() see the new row.
                result.ResultID = Convert.ToInt32(this.CommandExecuteScaler(myCommand));
	        }
	    }
	    
	    /// <summary>
	    /// Loads the whole ActivityModuleView, unfiltered and unordered.
	    /// </summary>
	    public void DDM_FetchActivityModuleView(dsCurricula.ActivityModuleViewDataTable activitymodule)
	    {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select * from ActivityModuleView";
                myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, activitymodule);
            }
        }

		/// <summary>
		/// Inserts a site row in which every field, Status and Deleted included, comes from the
		/// caller. Unlike DDM_SaveSite, it leaves existing site rows alone, so a row added with
		/// deleted = 0 is the one DDM_FetchSite returns if its SiteID is the highest.
		/// </summary>
		public void DDM_AddSite(string companyName, string siteName, string mshaID, string address, string address2, string city
                              ,string state, string zip, string officePhone, string fax, string note, int status, int deleted)
        {
             using (SQLiteCommand myCommand = new SQLiteCommand())
             {
	            myCommand.CommandText = "INSERT INTO Site ( SiteUID, CompanyName, SiteName, MshaID, Address, Address2, City, State, Zip, OfficePhone, Fax, Note, Status, Deleted) Values( @SiteUID, @CompanyName, @SiteName, @MshaID, @Address, @Address2, @City, @State, @Zip, @OfficePhone, @Fax, @Note, @Status, @Deleted )";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("SiteUID", Guid.NewGuid().ToString()));
	            myCommand.Parameters.Add(new SQLiteParameter("CompanyName", companyName));
	            myCommand.Parameters.Add(new SQLiteParameter("SiteName", siteName));
	            myCommand.Parameters.Add(new SQLiteParameter("MshaID", mshaID));
	            myCommand.Parameters.Add(new SQLiteParameter("Address", address));
	            myCommand.Parameters.Add(new SQLiteParameter("Address2", address2));
	            myCommand.Parameters.Add(new SQLiteParameter("City", city));
	            myCommand.Parameters.Add(new SQLiteParameter("State", state));
	            myCommand.Parameters.Add(new SQLiteParameter("Zip", zip));
                myCommand.Parameters.Add(new SQLiteParameter("OfficePhone", officePhone));
                myCommand.Parameters.Add(new SQLiteParameter("Fax", fax));
                myCommand.Parameters.Add(new SQLiteParameter("Note", note));
                myCommand.Parameters.Add(new SQLiteParameter("Status", status));
                myCommand.Parameters.Add(new SQLiteParameter("Deleted", deleted));
                
                this.CommandExecuteInsert(myCommand);
            }
        }
        
		/// <summary>
		/// Overwrites the planning fields of one activity identified by ActivityID, while Name and
		/// Description stay as they were. An ActivityID that matches no row updates nothing, and no
		/// error is raised.
		/// </summary>
		public void DDM_UpdateActivity(dsCurricula.ActivitiesRow activity)
        {
             using (SQLiteCommand myCommand = new SQLiteCommand())
             {
	            myCommand.CommandText = @"Update Activity set Subject = @Subject, Objectives = @Objectives
                                , TeachingMethods = @TeachingMethods, CourseMaterial = @CourseMaterial
                                , EvaluationMethod = @EvaluationMethod, EstimatedMinutesMin = @EstimatedMinutesMin
                                , EstimatedMinutesMax = @EstimatedMinutesMax
                              Where ActivityID = @ActivityID";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("ActivityID", activity.ActivityID));
	            myCommand.Parameters.Add(new SQLiteParameter("Subject", activity.Subject));
	            myCommand.Parameters.Add(new SQLiteParameter("Objectives", activity.Objectives));
	            myCommand.Parameters.Add(new SQLiteParameter("TeachingMethods", activity.TeachingMethods));
	            myCommand.Parameters.Add(new SQLiteParameter("CourseMaterial", activity.CourseMaterial));
	            myCommand.Parameters.Add(new SQLiteParameter("EvaluationMethod", activity.EvaluationMethod));
	            myCommand.Parameters.Add(new SQLiteParameter("EstimatedMinutesMin", activity.EstimatedMinutesMin));
	            myCommand.Parameters.Add(new SQLiteParameter("EstimatedMinutesMax", activity.EstimatedMinutesMax));
                
                this.CommandExecuteInsert(myCommand);
            }
        }
        
		/// <summary>
		/// Sets the SupervisorID of one module. The affected-row count is discarded, so a ModuleID
		/// that matches no row goes unnoticed.
		/// </summary>
		public void DDM_UpdateModuleSupervisorID(int ModuleID, int SupervisorID)
        {
             using (SQLiteCommand myCommand = new SQLiteCommand())
             {
	            myCommand.CommandText = @"Update Module set SupervisorID = @SupervisorID
                              Where ModuleID = @ModuleID";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("ModuleID", ModuleID));
	            myCommand.Parameters.Add(new SQLiteParameter("SupervisorID", SupervisorID));
                
                this.CommandExecuteInsert(myCommand);
            }
        }
        
		/// <summary>
		/// Sets the Status of one curriculum-activity link. As with the other updates, a missing id
		/// changes nothing and raises no error.
		/// </summary>
		public void DDM_UpdateCurriculumActivitiesStatus(int CurriculumActivityID, int Status)
        {
             using (SQLiteCommand myCommand = new SQLiteCommand())
             {
	            myCommand.CommandText = @"Update CurriculumActivities set Status = @Status
                              Where CurriculumActivityID = @CurriculumActivityID";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("CurriculumActivityID", CurriculumActivityID));
	            myCommand.Parameters.Add(new SQLiteParameter("Status", Status));
                
                this.CommandExecuteInsert(myCommand);
            }
        }
        
		/// <summary>
		/// Sets the Status of one activity-module link. A missing id changes nothing and raises no
		/// error.
		/// </summary>
		public void DDM_UpdateActivityModulesStatus(int ActivityModuleID, int Status)
        {
             using (SQLiteCommand myCommand = new SQLiteCommand())
             {
	            myCommand.CommandText = @"Update ActivityModules set Status = @Status
                              Where ActivityModuleID = @ActivityModuleID";
	            myCommand.CommandType = CommandType.Text;
	            myCommand.Parameters.Add(new SQLiteParameter("ActivityModuleID", ActivityModuleID));
	            myCommand.Parameters.Add(new SQLiteParameter("Status", Status));
                
                this.CommandExecuteInsert(myCommand);
            }
        }

        /// <summary>
        /// Loads one user's rows of CurriculumTestResultsView, using the same curriculum, activity
        /// sort, module sort ordering as DDM_FetchLessonPlan.
        /// </summary>
        public void DDM_FetchCurriculumTestResultsView(int UserID, dsLessonPlan.CurriculumTestResultsViewDataTable results)
	    {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select * from CurriculumTestResultsView where UserID = @UserID Order by CurriculumID,ActivitySort,ModuleSort;";
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.Add(new SQLiteParameter("UserID", UserID));

                this.CommandFillDataTable(myCommand, results);
            }
        }

        /// <summary>
        /// Loads the whole ApproveTrainingView, unfiltered.
        /// </summary>
        public void DDM_FetchApproveTrainingView(dsSession.ApproveTrainingViewDataTable training)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select * From ApproveTrainingView;";
                myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, training);
            }
        }


        public void DDM_SaveSessionApproval(dsSession.SessionApprovalsRow approval)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                string sql = @"Insert into SessionApprovals
                            (ApprovalUID,ResultID,CreditedTime,ApproverID,Status)
                           Values
                            (@ApprovalUID,@ResultID,@CreditedTime,@ApproverID,@Status);
                           Update SessionResults set ApplicableDate = datetime(@ApplicableDate,'utc')
                           Where ResultID = @ResultID;";
                myCommand.CommandText = sql;
                myCommand.CommandType = CommandType.Text;

                myCommand.Parameters.AddWithValue("@ApprovalUID", Guid.NewGuid().ToString());
                myCommand.Parameters.AddWithValue("@ResultID", approval.ResultID);
                myCommand.Parameters.AddWithValue("@CreditedTime", approval.CreditedTime);
                myCommand.Parameters.AddWithValue("@ApproverID", approval.ApproverID);
                myCommand.Parameters.AddWithValue("@Status", approval.Status);
                myCommand.Parameters.AddWithValue("@ApplicableDate", approval.ApplicableDate);

                this.CommandExecuteInsert(myCommand);
            }
        }

        /// <summary>
        /// Records a file name and path against a session result. Only the path text is stored, not
        /// the file contents, and the new key is not returned.
        /// </summary>
        public void DDM_SaveSessionFile(dsSession.SessionFilesRow file)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                string sql = @"Insert into SessionFiles
                            (FileUID,ResultID,FileName,FilePath)
                           Values
                            (@FileUID,@ResultID,@FileName,@FilePath);";
                myCommand.CommandText = sql;
                myCommand.CommandType = CommandType.Text;

                myCommand.Parameters.AddWithValue("@FileUID", Guid.NewGuid().ToString());
                myCommand.Parameters.AddWithValue("@ResultID", file.ResultID);
                myCommand.Parameters.AddWithValue("@FileName", file.FileName);
                myCommand.Parameters.AddWithValue("@FilePath", file.FilePath);

                this.CommandExecuteInsert(myCommand);
            }
        }

        /// <summary>
        /// Loads every ModuleMedia row, each Data blob included, so all media content is read into
        /// memory at once.
        /// </summary>
        public void DDM_FetchModuleMedia(dsCurricula.ModuleMediaDataTable modulemedia)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                myCommand.CommandText = "Select * From ModuleMedia;";
                myCommand.CommandType = CommandType.Text;

                this.CommandFillDataTable(myCommand, modulemedia);
            }
        }

        /// <summary>
        /// Loads training-record rows whose ApplicableDate lies in the range. The bounds are bound
        /// as given, with no time-zone conversion applied here, while the writes in this class
        /// store ApplicableDate converted to UTC.
        /// </summary>
        public void DDM_FetchSessionResultsTrainingRecordsView(dsLessonPlan.SessionResultsTrainingRecordsViewDataTable trainingrecords, DateTime start, DateTime end)
        {
            using (SQLiteCommand myCommand = new SQLiteCommand())
            {
                // Both bounds are inclusive.
                myCommand.CommandText = "Select * From SessionResultsTrainingRecordsView Where ApplicableDate >= @Start and ApplicableDate <= @End;";
                myCommand.CommandType = CommandType.Text;

                myCommand.Parameters.AddWithValue("@Start", start);
                myCommand.Parameters.AddWithValue("@End", end);

                this.CommandFillDataTable(myCommand, trainingrecords);
            }
        }

        /// <summary>
        /// Deletes a result, an approval and, when FileID has a value, a file row, all in one
        /// transaction, so either every listed row goes or none does. Each row is removed by its
        /// own key and no join on ResultID is made, so the caller must pass ids that belong
        /// together.
        /// </summary>
        public void DDM_DeleteTrainingRecord(int ResultID, int ApprovalID, int? FileID)
        {
             using (SQLiteCommand myCommand = new SQLiteCommand())
             {
	            myCommand.CommandText = @"Delete from SessionResults Where ResultID = @ResultID;Delete from SessionApprovals Where ApprovalID = @ApprovalID;";
	            // The file delete is appended only when an id is given, and the FileID parameter
	            // is bound under the same condition.
	            if (FileID != null)
	            {
		            myCommand.CommandText += "Delete From SessionFiles Where FileID = @FileID;";
		        }
	            myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("ResultID", ResultID);
                myCommand.Parameters.AddWithValue("ApprovalID", ApprovalID);
                if (FileID != null)
                {
                    myCommand.Parameters.AddWithValue("FileID", FileID);
                }
                
                this.CommandExecuteInsert(myCommand);
            }
        }

        #endregion
        
        #region "private methods"
        
        /// <summary>
        /// Runs a non-query command, which may hold several statements, on a new connection inside
        /// one transaction. It commits when every statement succeeds and rolls back on any error,
        /// and it serves updates and deletes as well as inserts. An error from ExecuteNonQuery is
        /// wrapped by the inner catch, and that wrapper is wrapped again, with the connection
        /// string, by the outer catch.
        /// </summary>
        private void CommandExecuteInsert(SQLiteCommand cmd)
        {
            // Check for null args
            if (cmd == null)
                throw new DataMgrException("SQLiteCommand cmd is null");

            // A new connection per call means no connection state, open transaction or
            // last_insert_rowid() value carries over between calls.
            using (SQLiteConnection cn = new SQLiteConnection())
            {
                try
                {
	                cn.ConnectionString = this.SqlConnectionString;
	                // The caller's command is attached to this connection for this call only.
	                cmd.Connection = cn;
                    cn.Open();
                    // The transaction begins after Open and commits only after ExecuteNonQuery
                    // returns, which makes texts such as delete-then-insert atomic.
                    using (SQLiteTransaction trx = cn.BeginTransaction())
                    {
                        try
                        {
                            cmd.ExecuteNonQuery();
                            trx.Commit();
                        }
                        catch (Exception e)
                        {
                            // Rollback on error
                            trx.Rollback();

                            // Wrap the error and rethrow
                            throw new DataMgrException(e);
                        }
                    }
                    // Detaches the command before the using block disposes the connection; this
                    // line runs only when nothing threw.
                    cmd.Connection = null;
                }
                catch (Exception e)
                {
                    // Any failure, a failed Open or the already wrapped error from the inner
                    // catch, reaches the caller as a DataMgrException built with the connection
                    // string.
                    throw new DataMgrException(cn.ConnectionString, e);
                }
            }
        }
        
        /// <summary>
        /// Executes a query on a new connection and loads its rows into the given table.
        /// DataTable.Load with OverwriteChanges replaces rows whose primary key matches an existing
        /// row and appends the rest. Existing rows are not cleared first, so filling the same table
        /// twice keeps earlier rows that the second query did not return.
        /// </summary>
        private void CommandFillDataTable(SQLiteCommand cmd, DataTable datatable)
        {
            // Check for null args
            if (cmd == null)
                throw new DataMgrException("SQLiteCommand cmd is null");
            if (datatable == null)
                throw new DataMgrException("DataTable datatable is null");

            using (SQLiteConnection cn = new SQLiteConnection())
            {
                try
                {
	                cn.ConnectionString = this.SqlConnectionString;
	                cmd.Connection = cn;
                    cn.Open();
                    SQLiteDataReader reader = null;
                    try
                    {
                        reader = cmd.ExecuteReader();
                        // Load runs only when the reader has rows, so an empty result leaves the
                        // table's rows and columns unchanged.
                        if (reader.HasRows)
                        {
                            datatable.Load(reader, LoadOption.OverwriteChanges);
                        }
                    }
                    catch (Exception e)
                    {
                        // Wrap the error and rethrow
                        throw new DataMgrException(e);
                    }
                    finally
                    {
                        // The reader is closed in finally, before the connection is disposed,
                        // whether Load succeeded or threw.
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                    }
                    cmd.Connection = null;
                }
                catch (Exception e)
                {
                    throw new DataMgrException(cn.ConnectionString, e);
                }
            }
        }
        
        /// <summary>
        /// Executes a command on a new connection and returns the first column of the first row of
        /// the first result set, or null when there is none. With an insert followed by select
        /// last_insert_rowid(), that value is the new rowid, because the insert yields no result
        /// set.
        /// </summary>
        private object CommandExecuteScaler(SQLiteCommand cmd)
        {
            object result = null;

            // Check for null args
            if (cmd == null)
                throw new DataMgrException("SQLiteCommand cmd is null");

            using (SQLiteConnection cn = new SQLiteConnection())
            {
                try
                {
	                cn.ConnectionString = this.SqlConnectionString;
	                cmd.Connection = cn;
                    cn.Open();
                    // No transaction is begun here, so each statement in the text commits on its
                    // own under SQLite's autocommit.
                    result = cmd.ExecuteScalar();
                    cmd.Connection = null;
                }
                catch (Exception e)
                {
                    throw new DataMgrException(cn.ConnectionString, e);
                }
            }
            return result;
        }

        #endregion
}
}
