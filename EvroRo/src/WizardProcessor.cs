/*
 * Runs the setup wizards. It hands out the page address for a wizard, then turns the XML that page
 * returns into a new local user and enrolls that user in every fetched curriculum. On the
 * first-run wizard it also grants the user the Administrator role and removes the first-run
 * registry key. WizardURL records the active wizard in a shared field that ProcessWizardXml reads
 * later, so callers must call the two in that order on the one shared instance. The user created
 * last stays readable through AssociatedUser until the next ProcessWizardXml call clears it.
 */
using System;
using System.Data;
using System.Xml;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using EvroRo.Data;

namespace EvroRo
{
    class WizardProcessor
    {
        public enum Wizards
        {
            FirstRun,
            RegisterUser
        }

        /// <summary>
        /// Set only by WizardURL. Until then it holds the enum's default, FirstRun, so XML
        /// processed without a prior WizardURL call takes the first-run path.
        /// </summary>
        Wizards currentWiz;
        /// <summary>
        /// Row of the user created by the latest ProcessWizardXml call; it is null between that
        /// call's reset and a successful addUser.
        /// </summary>
        dsUsers.vwUsersRow activeUser = null;

        #region Singleton

        public static WizardProcessor Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the second test inside the lock stops two threads that both saw null
                // from each creating one. The volatile field makes the write visible to other
                // threads.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new WizardProcessor();
                        }
                    }
                }
                return _instance;
            }
        }
            static volatile WizardProcessor _instance;
            static object _syncRoot = new Object();

        WizardProcessor()
        {
        }

        #endregion

        /// <summary>
        /// The user associated with the added or updated data via WizardProcessor
        /// </summary>
        public dsUsers.vwUsersRow AssociatedUser { get { return activeUser; } }

        /// <summary>
        /// Returns the wizard file URI for specified requested wizard type
        /// </summary>
        public string WizardURL(Wizards wiz)
        {
            // An empty string is returned for any value outside the two cases.
            string _url = "";

            currentWiz = wiz;

            switch (currentWiz)
            {
                case Wizards.FirstRun:
                    _url = WebFactory.Instance.URL + "/wizard/ctv/firstrun-wizard.html";
                    break;

                case Wizards.RegisterUser:
                    _url = WebFactory.Instance.URL + "/wizard/ctv/ctv-wizard.html";
                    break;
            }

            return _url;
        }

        /// <summary>
        /// Write wizard xml to local store according to the appropriate wizard type specified in local field
        /// </summary>
        public void ProcessWizardXml(string xml)
        {
            //initialize action
            activeUser = null;

            XmlDocument _doc = new XmlDocument();

            _doc.LoadXml(xml);

            // A malformed string makes LoadXml throw before this point, which leaves activeUser
            // null.
            switch (currentWiz)
            {
                case Wizards.FirstRun:
                    firstRun(_doc); 
                    break;
                case Wizards.RegisterUser:
                    registerUser(_doc);
                    break;
                default:
                    break;
            }
            
        }

        private void registerUser(XmlDocument wizXml)
        {
            // addUser fills activeUser, and the enrollment loop below reads its UserID.
            addUser(wizXml);

            dsCurricula _curricula = new dsCurricula();
            DataMgrSqliteCTV.Instance.DDM_FetchCurricula(_curricula);

            // Each curriculum in the fetched set gets one enrollment call for the new user.
            foreach (dsCurricula.vwCurriculaRow row in _curricula.vwCurricula)
            {
                DataMgrSqliteCTV.Instance.DDM_SetUserCurriculum(activeUser.UserID, row.CurriculumID, 0, false);
            }

        }
        private void firstRun(XmlDocument wizXml)
        {
            addUser(wizXml);

            dsCurricula _curricula = new dsCurricula();
            DataMgrSqliteCTV.Instance.DDM_FetchCurricula(_curricula);

            foreach (dsCurricula.vwCurriculaRow row in _curricula.vwCurricula)
            {
                DataMgrSqliteCTV.Instance.DDM_SetUserCurriculum(activeUser.UserID, row.CurriculumID, 0, false);
            }

            //assign permissions to this user
            dsPermissions.RoleDataTable _roleData = new dsPermissions.RoleDataTable();
            // Roles are fetched fresh so the Administrator role's ID can be looked up by name.
            DataMgrSqliteCTV.Instance.DDM_FetchRoles(_roleData);
                 
            // Compute sums RoleID over the rows whose Name is Administrator, which gives that
            // role's ID when exactly one row matches. For example, one such row with RoleID 1
            // yields 1.
            int _adminRole= Convert.ToInt32(_roleData.Compute("sum(RoleID)", "Name = 'Administrator'"));
            DataMgrSqliteCTV.Instance.DDM_SavePermission(activeUser.UserID, _adminRole, 0, false);
            // Passing false means no exception is raised when the firstrun subkey under the
            // configured registry path is already gone.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(System.Configuration.ConfigurationSettings.AppSettings["registry_path"].ToString() + "\\firstrun", false);
        }

        /// <summary>
        /// Parses wizard xml and adds user... returns added data as a vwUsers row data object
        /// </summary>
        private dsUsers.vwUsersRow addUser(XmlDocument wizXml)
        {
            // Reads the single user element under the wizxml root. Each attribute below is read by
            // name, so a missing attribute or element makes the access throw.
            XmlNode _userNode = wizXml.SelectSingleNode("/wizxml/user");

            dsUsers _ds = new dsUsers();

            // Existing users are loaded into this set so checkUserNameActive can test proposed
            // names against them.
            DataMgrSqliteCTV.Instance.DDM_FetchUsers(_ds);

            // The new row is created from the table's schema but not added to it, so it never
            // matches its own name during the uniqueness check.
            activeUser = _ds.vwUsers.NewvwUsersRow();
            activeUser.FirstName = _userNode.Attributes["firstname"].Value.Trim();
            activeUser.LastName = _userNode.Attributes["lastname"].Value.Trim();
            activeUser.Password = Passwords.HashPassword(_userNode.Attributes["password"].Value.Trim());
            activeUser.Address = _userNode.Attributes["address"].Value.Trim();
            activeUser.City = _userNode.Attributes["city"].Value.Trim();
            activeUser.State = _userNode.Attributes["state"].Value.Trim();
            activeUser.Zip = _userNode.Attributes["zip"].Value.Trim();
            activeUser.HomePhone = _userNode.Attributes["phone"].Value.Trim();
            activeUser.Department = _userNode.Attributes["org"].Value.Trim();
            activeUser.HireDate = DateTime.Now;
            activeUser.UserID = -1; //negative 1 designated an insert
            activeUser.UserUID = Guid.NewGuid().ToString();
            activeUser.CreatedDate = DateTime.Now;
            activeUser.Deleted = false;

            // Must run after FirstName and LastName are set, since the user name is derived from
            // them.
            activeUser.UserName = checkUserNameActive(_ds, activeUser);

            DataMgrSqliteCTV.Instance.DDM_UserAction(activeUser);

            // FullName is filled in only after DDM_UserAction returns, for callers that read it
            // through AssociatedUser.
            activeUser.FullName = activeUser.FirstName + ' ' + activeUser.LastName;
            return activeUser;
        }

        /// <summary>
        /// Users need to be assigned a unique user name to use the training system
        /// </summary>
        private string checkUserNameActive(dsUsers ds, dsUsers.vwUsersRow activeUser)
        {
            bool nameTaken = true;
            int suffix = 0;

            // Builds the name from the first letter of the first name plus the whole last name, so
            // FirstName must hold at least one character or the indexing throws. Example: "Anne"
            // and "O'Neil" give "aoneil" once the next line lowercases the name and strips
            // apostrophes.
            string proposedAcct = string.Concat(activeUser.FirstName[0], activeUser.LastName);
            proposedAcct = proposedAcct.ToLower().Replace("'", "");

            string acct = proposedAcct;

            while (nameTaken)
            {
                // With no wildcard characters this LIKE filter matches whole user names, so any
                // existing row with the same name counts as taken.
                DataRow[] rws = ds.vwUsers.Select("UserName like '" + acct + "'");

                // Each retry appends the next number to the base name. If "aoneil" and "aoneil1"
                // exist, the loop ends with "aoneil2".
                if (rws.Length>0)
                    acct = proposedAcct + (++suffix).ToString();
                else
                    nameTaken = false;
            }

            return acct;
        }

    }
}
