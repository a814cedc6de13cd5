using System;
using System.Data;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Database Manager Types
    /// </summary>
    public enum DataManagerType
    {
        #region Members

        /// <summary>
        /// The explicit values let a backend choice be stored as a number and read back to the same
        /// member.
        /// </summary>
        SQLite = 0,
        SQLServer2005 = 1

        #endregion
    }

    /// <summary>
    /// Database Manager Interface
    /// </summary>
    public interface IDataMgr
    {
        #region Properties

        /// <summary>
        /// Property to retrieve/set SQL Connection String
        /// </summary>
        string SqlConnectionString { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Database Manager method to retrieve users
        /// </summary>
        /// <param name="users">Users DataSet</param>
        void DDM_FetchUsers(DataSet users);

        /// <summary>
        /// Database Manager method to add/edit users
        /// </summary>
        /// <param name="rowUser">Users table</param>
        void DDM_UserAction(dsUsers.vwUsersRow rowUser);

        /// <summary>
        /// Database Manager method to retrieve lesson plan
        /// </summary>
        /// <param name="userid">User ID</param>
        /// <param name="plan">Lesson Plan DataSet</param>
        void DDM_FetchLessonPlan(int userid, DataSet plan);

        /// <summary>
        /// Database Manager method to retrieve curricula
        /// </summary>
        /// <param name="curricula">Curricula DataSet</param>
        void DDM_FetchCurricula(DataSet curricula);

        /// <summary>
        /// Database Manager method to save curriculum
        /// </summary>
        /// <param name="UserID">User ID</param>
        /// <param name="CurriculumID">Curriculum ID</param>
        /// <param name="AssignorID">User ID of Assignor</param>
        void DDM_SaveCurriculum(int UserID, int? CurriculumID, int AssignorID);

        /// <summary>
        /// Database Manager method to retrieve roles
        /// </summary>
        /// <param name="role">Roles DataSet</param>
        void DDM_FetchRoles(dsPermissions.RoleDataTable role);

        /// <summary>
        /// Database Manager method to retrieve user permissions
        /// </summary>
        /// <param name="UserID">User ID</param>
        /// <param name="userperm">User Permissions DataSet</param>
        void DDM_FetchUserPermissions(int UserID, dsPermissions.PermissionDataTable userperm);

        /// <summary>
        /// Database Manager method to retrieve permissions by role
        /// </summary>
        /// <param name="RoleID">Role ID</param>
        /// <param name="perms">Permissions DataSet</param>
        void DDM_FetchPermissions(int RoleID, dsPermissions.PermissionsViewDataTable perms);

        /// <summary>
        /// Database Manager method to save permission for a particular user
        /// </summary>
        /// <param name="UserID">User ID</param>
        /// <param name="RoleID">Role ID</param>
        /// <param name="AssignorID">User ID of Assignor</param>
        /// <param name="Remove">Remove Permission</param>
        void DDM_SavePermission(int UserID, int RoleID, int AssignorID, bool Remove);

        /// <summary>
        /// Database Manager method to retrieve site
        /// </summary>
        /// <param name="site">Site DataSet</param>
        void DDM_FetchSite(dsSite.SiteViewDataTable site);

        /// <summary>
        /// Database Manager method to save site
        /// </summary>
        /// <param name="site">Site table</param>
        void DDM_SaveSite(dsSite.SiteViewRow site);

        /// <summary>
        /// The guid is passed as a string, so its format is up to the caller.
        /// </summary>
        void DDM_AddRole(string roleName, string roleDescription, string guid);

        /// <summary>
        /// Assignability is passed as an int rather than a bool, so callers pass a numeric flag as
        /// the backing store expects.
        /// </summary>
        void DDM_AddCurriculum(string name, string description, string guid, int isassignable);

        /// <summary>
        /// Sort order sets where the activity falls within the curriculum, and status is stored
        /// with the link.
        /// </summary>
        void DDM_AddCurriculumActivities(int curriculumID, int activityID, int sortOrder, int status);

        void DDM_AddUserCurricula(int UserID, int curriculumID, int assignorID);

        void DDM_AddActivity(string name, string description, string guid);

        void DDM_FetchActivities(dsCurricula.ActivitiesDataTable activites);

        /// <summary>
        /// Sort order sets where the module falls within the activity, and status is stored with
        /// the link.
        /// </summary>
        void DDM_AddActivityModules(int activityID, int moduleID, int sortOrder, int status);

        /// <summary>
        /// Duration and expiration days are plain integers; the contract puts no range on them.
        /// </summary>
        void DDM_AddModule(string name, string description, string url, int duration, int expirationDays, string guid);

        void DDM_FetchModules(dsCurricula.ModulesDataTable modules);

        void DDM_AddModuleProperty(int moduleID, string typeName, string name, string value);

        /// <summary>
        /// The media bytes are passed with their size given separately, so size and data length are
        /// two arguments supplied by the caller.
        /// </summary>
        void DDM_AddModuleMedia(int moduleID, string name, string type, int size, byte[] data);

        void DDM_FetchCurriculumActivityView(dsCurricula.CurriculumActivityViewDataTable curriculumactivity);

        void DDM_SaveSessionResult(dsSession.SessionResultsRow result);

        void DDM_FetchActivityModuleView(dsCurricula.ActivityModuleViewDataTable activitymodule);

        /// <summary>
        /// Status and deleted are integer flags; callers pass the whole site record as separate
        /// values in this order.
        /// </summary>
        void DDM_AddSite(string companyName, string siteName, string mshaID, string address, string address2, string city, string state, string zip, string officePhone, string fax, string note, int status, int deleted);

        void DDM_UpdateActivity(dsCurricula.ActivitiesRow activity);

        /// <summary>
        /// Only the supervisor ID of the given module is changed.
        /// </summary>
        void DDM_UpdateModuleSupervisorID(int ModuleID, int SupervisorID);

        void DDM_UpdateCurriculumActivitiesStatus(int CurriculumActivityID, int Status);

        void DDM_UpdateActivityModulesStatus(int ActivityModuleID, int Status);

        void DDM_FetchCurriculumTestResultsView(int UserID, dsLessonPlan.CurriculumTestResultsViewDataTable results);

        void DDM_FetchApproveTrainingView(dsSession.ApproveTrainingViewDataTable training);

        void DDM_SaveSessionApproval(dsSession.SessionApprovalsRow approval);

        void DDM_SaveSessionFile(dsSession.SessionFilesRow file);

        void DDM_FetchModuleMedia(dsCurricula.ModuleMediaDataTable modulemedia);

        /// <summary>
        /// The training records returned are limited to the range between start and end; the
        /// signature does not fix how the bounds are treated.
        /// </summary>
        void DDM_FetchSessionResultsTrainingRecordsView(dsLessonPlan.SessionResultsTrainingRecordsViewDataTable trainingrecords, DateTime start, DateTime end);

        /// <summary>
        /// The file ID is nullable, so a training record can be deleted whether or not a session
        /// file was saved with it; the result and approval IDs are always required.
        /// </summary>
        void DDM_DeleteTrainingRecord(int ResultID, int ApprovalID, int? FileID);

        #endregion
    }
}
