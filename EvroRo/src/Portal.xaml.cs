/*
 * Hosts the signed-in user's lesson plan, help and administration tabs together with an embedded
 * web viewer, and drives installation of content packages. Loggin reads install paths from the
 * registry, reconciles the install manifest, fills the lesson plan and builds the admin page when
 * the user has permissions. Lesson plan launch events build a local container URL and swap the
 * viewer in front of the tabs; when viewing ends, the viewer is hidden and the plan refilled. A
 * product-install request from the scripting object becomes a queued transfer job. InstallPackage
 * later unzips that job on a background worker, whose completion registers the product, refreshes
 * the UI and resyncs the manifest. Closing the window is turned into a hide-and-logout unless
 * Dispose has set _closing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Data;
using System.Xml.Linq;
using Microsoft.Win32;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.SCORM;
using Galtalio.Desktop.Utils;
using EvroRo.Data;
using EvroRo.PackageTransfer;
using Galtalio.Services.Content.Service.Data;
using Galtalio.Services.Content.Providable;
using Ionic.Utils.Zip;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for Portal.xaml
    /// </summary>
    public partial class Portal : Window, IDisposable
    {
        /// <summary>
        /// Lower bounds that GetPreviousPlacement applies when restoring size and position: a
        /// smaller saved width or height is raised to these, and a negative left or top is raised
        /// to zero.
        /// </summary>
        private const int MIN_WIDTH = 800;
        private const int MIN_HEIGHT = 600;
        private const int MIN_LEFT = 0;
        private const int MIN_TOP = 0;

        /// <summary>
        /// Raised by buttonExit_Click after the window is hidden and the admin page is destroyed;
        /// subscribers decide what follows the logout.
        /// </summary>
        public delegate void LogoutEvent();
        public event LogoutEvent LoggedOut;

        /// <summary>
        /// Raised only by ExitApplication; nothing in this class ends the process itself.
        /// </summary>
        public delegate void ExitAppEvent();
        public event ExitAppEvent ExitApp;

        /// <summary>
        /// Set by Loggin from the local-machine registry key; SynchronizeManifest builds the
        /// manifest and Jobs paths from InstallPath, so Loggin assigns it before calling that
        /// method.
        /// </summary>
        public string InstallPath { get; set; }
        public string AppDataPath { get; set; }

        private LessonPlan lessonPlan;
        private Administration adminPage;
        /// <summary>
        /// Holds lessonPlanRefresh (added in initialize); it is attached to each new Administration
        /// page and detached before that page is disposed, so the admin page can make the plan
        /// reload for the active user.
        /// </summary>
        private Administration.RefreshLessonPlanEvent refreshLessonPlan;
        private HelpViewer helpViewer;
        /// <summary>
        /// Null until Loggin runs; webViewer_ViewingComplete checks it because wizards run without
        /// a user.
        /// </summary>
        private dsUsers.vwUsersRow activeUser;

        /// <summary>
        /// Created in the constructor with cancellation enabled; DoWork polls CancellationPending
        /// before each zip entry.
        /// </summary>
        private BackgroundWorker bgUnpackPackage;

        /// <summary>
        /// Stays false until Dispose sets it; while false, Window_Closing cancels every close and
        /// runs the logout path instead.
        /// </summary>
        private Boolean _closing = false;

        /// <summary>
        /// Assigned in the constructor only after InitializeComponent and initialize succeed, so if
        /// either throws, the static accessor keeps its previous value, which is null at first.
        /// </summary>
        private static Portal _thisPortal = null;
        private ITransferManager mgrPackageTransfer;

        public static Portal thisPortal
        {
            get
            {
                return _thisPortal;
            }
        }

        /// <summary>
        /// Builds the UI and wires handlers, then the unpack worker. An exception is logged and
        /// shown instead of rethrown, and the steps after the failing one do not run.
        /// </summary>
        public Portal()
        {
            try
            {
                this.InitializeComponent();
                initialize();

                _thisPortal = this;

                bgUnpackPackage = new BackgroundWorker();
                bgUnpackPackage.WorkerSupportsCancellation = true;
                bgUnpackPackage.DoWork += new DoWorkEventHandler(bgUnpackPackage_DoWork);
                bgUnpackPackage.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgUnpackPackage_RunWorkerCompleted);
            }
            catch (Exception exc)
            {
                string title = this.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(title, exc);
                ErrorDetails.Show(title + "\n" + exc);
            }
        }

        /// <summary>
        /// Created lazily on first access. The SQLite file sits beside the executing assembly,
        /// stripped of any file:\ prefix, and CreateDatabase receives the bare file path (the
        /// connection string minus its "Data Source=" prefix) plus the SQL script from the base
        /// directory. The manager is then initialized with the full connection string. Later reads
        /// return the cached instance; Dispose disposes and clears it, so a later read would build
        /// a new one.
        /// </summary>
        public ITransferManager PackageTransferMgr
        {
            get
            {
                if (this.mgrPackageTransfer == null)
                {
                    var connectionStr =
                        "Data Source=" +
                        Path.Combine(
                            Path.GetDirectoryName(
                                Assembly.GetExecutingAssembly().Location).Replace(@"file:\", ""),
                            "PackageTransferManager.s3db");
                    DataMgrSqliteCTV.CreateDatabase(
                        connectionStr.Substring("Data Source=".Length),
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageTransferManager.sql"));

                    this.mgrPackageTransfer = new TransferManager();
                    this.mgrPackageTransfer.Initialize(connectionStr);
                }

                return this.mgrPackageTransfer;
            }
        }

        /// <summary>
        /// CancelAsync only requests a stop; DoWork notices it before the next zip entry, so the
        /// current entry finishes and the result comes back as Cancelled.
        /// </summary>
        public void CancelPackageInstallation()
        {
            if (bgUnpackPackage != null && bgUnpackPackage.IsBusy == true)
            {
                bgUnpackPackage.CancelAsync();
            }
        }

        /// <summary>
        /// Restores the saved size, position and state once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetPreviousPlacement();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A running unpack is asked to cancel. Unless Dispose has set _closing, the close is
        /// cancelled and a 150 ms WinForms timer later runs the exit path. The window is therefore
        /// hidden rather than destroyed, and this handler returns before the logout work starts.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bgUnpackPackage != null && bgUnpackPackage.IsBusy == true)
            {
                bgUnpackPackage.CancelAsync();
            }

            if (!_closing)
            {
                e.Cancel = true;

                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 150;
                timer.Tick += new EventHandler(timer_Tick);
                timer.Enabled = true;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Disabled and disposed on its first tick so the logout runs once; buttonExit_Click
            // ignores its arguments, so nulls are passed.
            Timer timer = (System.Windows.Forms.Timer)sender;
            timer.Enabled = false;
            timer.Dispose();

            buttonExit_Click(null, null);
        }

        /// <summary>
        /// Receives the wizard's result XML from the web page. If processing yields an associated
        /// user, that user becomes the logged-in user and the portal logs in; otherwise an error is
        /// shown and the logout path runs. Exceptions are logged and shown.
        /// </summary>
        private void ScriptingObject_finishedWizard(string xml)
        {
            try
            {
                WizardProcessor.Instance.ProcessWizardXml(xml);

                if (WizardProcessor.Instance.AssociatedUser != null)
                {
                    Login.UserLoggedIn = WizardProcessor.Instance.AssociatedUser;
                    
                    Loggin(WizardProcessor.Instance.AssociatedUser);
                }
                else
                {
                    ErrorDetails.Show("no user account associated with wizard, logging out");
                    buttonExit_Click(null, null);
                }
            }
            catch (Exception exc)
            {
                string title = this.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(title, exc);
                ErrorDetails.Show(title + "\n" + exc);
            }
        }

        /// <summary>
        /// Defers the install: the XML rides in the timer's Tag and is handled 150 ms later on the
        /// UI thread, after the scripting call has returned.
        /// </summary>
        private void ScriptingObject_ProductInstall(string xml)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 150;
            timer.Tag = xml;
            timer.Tick += new EventHandler(installtimer_Tick);
            timer.Start();
        }

        private void installtimer_Tick(object sender, EventArgs e)
        {
            try
            {
                Timer timer = (System.Windows.Forms.Timer)sender;
                // Stopped first so the tick is handled once; the licensing page is shown before
                // any checks.
                timer.Stop();
                adminPage.ShowLicensing();

                string xml = timer.Tag.ToString();
                XElement xe = XElement.Parse(xml);

                // When the content manager still reports this product UID as uninstalling, the
                // user may restart through the restarter executable beside the assembly. Either
                // way the method returns without queuing a job.
                if (ContentManagerFactory.Instance.UnInstallingCheck(xe.Element("ProductUID").Value) == true)
                {
                    MessageBoxResult result =
                        MessageBoxEX.Show(
                        string.Format(
                        "Product '{0}' was recently uninstalled, please restart AlnoTec " +
                        "Viewer before trying to reinstall.\r\n\r\nWould you like to restart Galtalio " +
                        "Training Viewer now?",
                        xe.Element("Name").Value),
                        "Can't install, please restart",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Restart the EvroRo
                        string CTVRestarterPath =
                            Path.Combine(
                                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                "CTVRestarter.exe");
                        if (File.Exists(CTVRestarterPath) == true)
                        {
                            ProcessStartInfo psi =
                                new ProcessStartInfo(CTVRestarterPath);
                            Process.Start(psi);
                            // Close goes through Window_Closing, which hides and logs out unless
                            // _closing is set.
                            this.Close();
                        }
                    }

                    return;
                }

                Guid packageUid = new Guid(xe.Element("ProductUID").Value);
                string name = xe.Element("Name").Value;
                string url = xe.Element("Url").Value;
                int offset = url.LastIndexOf('/');
                string filename = url.Substring(offset + 1);
                url = url.Remove(offset);

                // Only one transfer job per product: an existing job, download or update alike,
                // stops the request with an error dialog.
                var job = this.PackageTransferMgr.GetJobByProductUID(packageUid);
                if (job != null)
                {
                    var message = "A content update or download already exists for the given product.";
                    var resultDialog = new InstallPackageResultDialog(
                        InstallPackageResultDialog.MessageIcon.Error, message);
                    resultDialog.ShowDialog();
                    return;
                }
                else
                {
                    // Names longer than 128 characters are cut to their first 128; a 200-character
                    // name keeps characters 0 to 127.
                    if (name.Length > 128)
                    {
                        name = name.Substring(0, 128);
                    }
                }

                // The same file name is passed for both of the last two arguments.
                job = this.PackageTransferMgr.CreateJob(
                    EPackageType.PACKAGE_CONTENT,
                    name,
                    url,
                    filename,
                    filename);
                // The whole request XML is kept as Metadata; InstallPackage, the unpack worker and
                // its completion handler re-parse it for Name, Path, Description and Version.
                job.ProductUID = packageUid;
                job.Metadata = xe.ToString(SaveOptions.None);

                //
                // Let's enqueue and process.
                //
                this.PackageTransferMgr.QueueJob(job);
                // Queuing alone does not start the transfer; Process is called right after to run
                // the queue.
                this.PackageTransferMgr.Process();
                return;
            }
            catch (Exception exc)
            {
                MessageBoxEX.Show("FIXMEFIXME: " + exc.Message);
            }
        }

        void webViewer_ViewingComplete()
        {
            // Refills with false as the second argument, while login and refreshes pass true.
            WebViewerVisible = false;
            // A wizard ends with no user logged in.
            if (activeUser != null)
                lessonPlan.FillPlan(activeUser, false);
        }

        /// <summary>
        /// Logout path: hides the window, moves focus to the lesson plan, stops the viewer and
        /// destroys the admin page so the next user's permissions rebuild it, then raises
        /// LoggedOut. The timer and wizard handlers call it with null arguments.
        /// </summary>
        void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            Hide();
            lessonPlan.Focus();
            webViewer.StopViewing(false);

            destroyAdminControl();
            
            if (LoggedOut != null)
                LoggedOut();
        }

        /// <summary>
        /// Points the scripting object at the module's activity and curriculum, then builds a
        /// container URL on the local web server. Imported SCORM uses the /user/ container with the
        /// module's stored width and height. Other content uses the root container and first binds
        /// the module's content database to the local server.
        /// </summary>
        private void lessonPlan_LaunchCourse(DataSetLessonPlan.LessonPlanViewRow module)
        {
            string URL = "";

            WebFactory.Instance.ScriptingObject.ActivityID = module.ActivityID;
            WebFactory.Instance.ScriptingObject.CurriculumID = module.CurriculumID;

            //local host means scorm content is already contained locally, just point to it
            if (module.CurriculumDesc == "scorm_import")
            {
                string width = "100%";
                string height = "100%";

                DataSetLessonPlan.ModulesDataTable modTable = new DataSetLessonPlan.ModulesDataTable();
                DataMgrSqliteCTV.Instance.DDM_GetModules(modTable);
                // Loads every module and takes the first row whose ModuleID matches; with no
                // match, the 100% defaults stay.
                var modRows = modTable.Cast<DataSetLessonPlan.ModulesRow>();

                var moduleRow = modRows.Where(m => m.ModuleID == module.ModuleID).FirstOrDefault();
                if (moduleRow != null)
                {
                    width = moduleRow.Width;
                    height = moduleRow.Height;
                }

                // For base B, user 5 and module 12 this yields
                // B/user/SCORMContainer.html?userid=5&moduleid=12&url=…&width=100%&height=100%.
                // Values are appended as they are, without URL encoding.
                URL = WebFactory.Instance.URL + 
                    "/user/SCORMContainer.html?userid=" + module.UserID.ToString() +
                    "&moduleid=" + module.ModuleID.ToString() +
                    "&url=" + module.URL +
                    "&width=" + width +
                    "&height=" + height;
            }
            else
            {
                URL = WebFactory.Instance.URL +
                    "/SCORMContainer.html?userid=" + module.UserID.ToString() +
                    "&moduleid=" + module.ModuleID.ToString() +
                    "&url=" + module.URL;

                // The provider returns the connection and, through the out parameter, its type;
                // both go to the local server's content database so the container pages read this
                // module's data.
                Type oDBType = null;
                var oDatabase = 
                    ContentManagerFactory.Instance.ContentMgr.ProductContentProvider.GetModuleDBConnection(
                    module.ModuleUID,
                    out oDBType);
                WebFactory.Instance.Cassini.dbContent.SetContentDB(oDatabase, oDBType);
            }

            webViewer.StartViewing(URL, false);
            WebViewerVisible = true;
        }

        /// <summary>
        /// True only when the viewer's Visibility is Visible. The setter swaps the viewer and tab
        /// control: the shown one gets Visible and z-index 99, the other Collapsed and 0, so only
        /// one is in front.
        /// </summary>
        bool WebViewerVisible
        {
            get
            {
                if (webViewer.Visibility != Visibility.Visible)
                    return false;

                return true;
            }
            set
            {
                if (value == true)
                {
                    webViewer.Visibility = Visibility.Visible;
                    System.Windows.Controls.Panel.SetZIndex(webViewer, 99);
                    tabControlMain.Visibility = Visibility.Collapsed;
                    System.Windows.Controls.Panel.SetZIndex(tabControlMain, 0);
                }
                else
                {
                    webViewer.Visibility = Visibility.Collapsed;
                    System.Windows.Controls.Panel.SetZIndex(webViewer, 0);

                    tabControlMain.Visibility = Visibility.Visible;
                    System.Windows.Controls.Panel.SetZIndex(tabControlMain, 99);
                }
            }
        }

        /// <summary>
        /// Launches a presentation through presenter.aspx on the local server, after binding the
        /// module's content database as for courses.
        /// </summary>
        private void lessonPlan_LaunchPresenter(DataSetLessonPlan.LessonPlanViewRow module)
        {
            // Uses the last '/' when present, else the last '\'. For "content/c1/index.htm" the
            // directory becomes "content/c1".
            int offset = module.URL.LastIndexOf('/') < 0 ? module.URL.LastIndexOf(@"\") : module.URL.LastIndexOf('/');
            string directory = module.URL.Substring(0, offset);
            // Statuses whose numeric value is above LICENSED pass through by name; every status at
            // or below it is sent as LICENSED.
            string contentStatus = 
                (int)module.ContentLicenseStatus > (int)ContentLicenseStatus.LICENSED 
                    ? module.ContentLicenseStatus.ToString() 
                    : ContentLicenseStatus.LICENSED.ToString();
            string URL = WebFactory.Instance.URL + "/presenter.aspx?path=" + directory +
                "&host=127.0.0.1&port=" +
                WebFactory.Instance.URL.Substring(
                    WebFactory.Instance.URL.LastIndexOf(':') + 1) +
                "&mode=" + contentStatus;

            WebFactory.Instance.ScriptingObject.ActivityID = module.ActivityID;
            WebFactory.Instance.ScriptingObject.CurriculumID = module.CurriculumID;

            Type oDBType = null;
            var oDatabase = 
                ContentManagerFactory.Instance.ContentMgr.ProductContentProvider.GetModuleDBConnection(
                    module.ModuleUID,
                    out oDBType 
                    );
            WebFactory.Instance.Cassini.dbContent.SetContentDB(oDatabase, oDBType);

            webViewer.StartViewing(URL, false);
            WebViewerVisible = true;
        }

        /// <summary>
        /// Reads the install paths first because SynchronizeManifest depends on InstallPath. It
        /// then selects the lesson plan tab, records the user, fills the plan, applies permissions,
        /// reloads help, hides the viewer and shows the window.
        /// </summary>
        public void Loggin(dsUsers.vwUsersRow user)
        {
            // Part 1 - Initialization.
            //
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"Software\Galtalio\CTV");
            InstallPath = (string)reg.GetValue("install_path");
            AppDataPath = (string)reg.GetValue("appdata_path");
            reg.Close();

            //
            // Let's validate our product manifest.
            //
            this.SynchronizeManifest();

            if (
                tabControlMain != null &&
                tabItemLessonPlan != null
                )
            {
                tabControlMain.SelectedItem = tabItemLessonPlan;
                tabItemLessonPlan.Focus();
                lessonPlan.Focus();
            }

            // Must be set before FillPlan and checkSecurity, which both read activeUser.
            activeUser = user;
            labelLoggedIn.Content = "Logged in: " + activeUser.FirstName + " " + activeUser.LastName;

            // Part 2 - Populate the lesson plan.
            //
            lessonPlan.FillPlan(activeUser, true);
            checkSecurity();
            helpViewer.ReloadHelp();

            WebViewerVisible = false;

            this.Visibility = Visibility.Visible;
            Show();
            this.Focus();
        }

        /// <summary>
        /// Shows the window with the viewer in front and no user label, with activity and
        /// curriculum reset to zero. ScriptingObject_finishedWizard logs in the user once the
        /// wizard finishes.
        /// </summary>
        public void RegisterWizard()
        {
            this.Visibility = Visibility.Visible;
            Show();

            labelLoggedIn.Content = "";
            WebFactory.Instance.ScriptingObject.ActivityID = 0;
            WebFactory.Instance.ScriptingObject.CurriculumID = 0;
            WebViewerVisible = true;

            string url = WizardProcessor.Instance.WizardURL(WizardProcessor.Wizards.RegisterUser);
            webViewer.StartViewing(url, true); // no availability in the case of register a user wizard
        }

        /// <summary>
        /// Same as RegisterWizard but opens the first-run wizard and leaves the logged-in label as
        /// it is.
        /// </summary>
        public void FirstRunWizard()
        {
            this.Visibility = Visibility.Visible;
            Show();

            WebFactory.Instance.ScriptingObject.ActivityID = 0;
            WebFactory.Instance.ScriptingObject.CurriculumID = 0;
            WebViewerVisible = true;

            string url = WizardProcessor.Instance.WizardURL(WizardProcessor.Wizards.FirstRun);
            webViewer.StartViewing(url, true);// no availability in the case of first run wizard
        }

        private void initialize()
        {
            // ProductsAvailable is compared with zero once at construction.
            bool noproducts = ContentManagerFactory.Instance.ProductsAvailable == 0;

            // Create Lesson Plan user interface.
            //
            lessonPlan = new LessonPlan();
            // The lesson plan raises these events to launch courses or presentations into the
            // shared web viewer.
            lessonPlan.LaunchCourse += new LessonPlan.LaunchCourseEvent(lessonPlan_LaunchCourse);
            lessonPlan.LaunchPresenter += new LessonPlan.LaunchPresenterEvent(lessonPlan_LaunchPresenter);
            tabItemLessonPlan.Content = lessonPlan;
            lessonPlan.Margin = new Thickness(10, 10, 10, 10);
            lessonPlan.Tag = this;

            webViewer.ViewingComplete += new WebViewer.ViewingCompleteEvent(webViewer_ViewingComplete);

            // Hook up the web page's scripting object to our finished wizard handler.
            WebFactory.Instance.ScriptingObject.finishedWizard += new ScriptingObject.FinishedWizard(ScriptingObject_finishedWizard);

            // These handlers are attached to the scripting object held by WebFactory.Instance,
            // which the web pages call into.
            WebFactory.Instance.ScriptingObject.ProductInstall += new ScriptingObjectEX.ProductInstallEvent(ScriptingObject_ProductInstall);

            // Built before any admin page exists so createAdminControl can attach it.
            refreshLessonPlan += lessonPlanRefresh;

            // Create Help user interface.
            helpViewer = new HelpViewer();
            tabItemHelp.Content = helpViewer;
            helpViewer.Margin = new Thickness(0);
            helpViewer.Tag = this;

            // So as not to go wider and taller than the actual available desktop ...
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
        }

        /// <summary>
        /// Any permission row for the active user shows the Administration tab and builds the page
        /// once. With no rows the tab is collapsed; an existing page is only destroyed on logout or
        /// Dispose.
        /// </summary>
        private void checkSecurity()
        {
            dsPermissions.PermissionDataTable ptable = new dsPermissions.PermissionDataTable();
            DataMgrSqliteCTV.Instance.DDM_FetchUserPermissions(activeUser.UserID, ptable);

            if (ptable.Rows.Count < 1)
            {
                tabItemAdministration.Visibility = Visibility.Collapsed;
            }
            else
            {
                createAdminControl();
                tabItemAdministration.Visibility = Visibility.Visible;
            }
        }

        private void createAdminControl()
        {
            // Idempotent: an existing page is reused, so refreshLessonPlan is attached once per
            // page.
            if (adminPage == null)
            {
                adminPage = new Administration();

                adminPage.RefreshLessonPlan += refreshLessonPlan;
                tabItemAdministration.Content = adminPage;
                adminPage.Margin = new Thickness(10, 10, 10, 10);
                adminPage.Tag = this;
            }
        }

        private void destroyAdminControl()
        {
            if (adminPage != null)
            {
                // Clears the tab first so it no longer hosts the page, then detaches, disposes and
                // nulls it so createAdminControl can build a fresh one.
                tabItemAdministration.Content = null;
                adminPage.RefreshLessonPlan -= refreshLessonPlan;
                adminPage.Dispose();
                adminPage = null;
            }
        }

        private void lessonPlanRefresh()
        {                       
            // Reloads the plan for whoever is logged in; the admin page reaches this through
            // refreshLessonPlan.
            lessonPlan.FillPlan(activeUser, true);            
        }

        #region Window placement
        //save current window placement to registry
        private void SetPreviousPlacement()
        {
            // Opens the configured key writable; if the key does not exist, nothing is saved. The
            // state is always written; bounds only in Normal state. A missing registry_path
            // setting throws and is logged by the catch.
            try
            {
                RegistryKey reg = null;
                reg = Registry.CurrentUser.OpenSubKey(ConfigurationSettings.AppSettings["registry_path"].ToString(), true);
                if (reg != null)
                {
                    reg.SetValue("prev_state", (int)this.WindowState, RegistryValueKind.DWord);

                    //don't save placement if minimized or maximized
                    //because then we'll never know where it was
                    if (this.WindowState == WindowState.Normal)
                    {
                        reg.SetValue("prev_width", (int)this.Width, RegistryValueKind.DWord);
                        reg.SetValue("prev_height", (int)this.Height, RegistryValueKind.DWord);
                        reg.SetValue("prev_left", (int)this.Left, RegistryValueKind.DWord);
                        reg.SetValue("prev_top", (int)this.Top, RegistryValueKind.DWord);
                    }
                    reg.Close();
                }
            }
            catch (Exception e)
            {
                string title = this.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(title, e);
                ErrorDetails.Show(title + "\n" + e);
            }
        }

        //retrieves previous window placement from registry
        private void GetPreviousPlacement()
        {
            try
            {
                // Runs only when the use_previous_placement setting is exactly "yes". Missing
                // registry values fall back to the window's current size, position and a state of
                // 0.
                if (ConfigurationSettings.AppSettings["use_previous_placement"].ToString() == "yes")
                {
                    RegistryKey reg = null;
                    reg = Registry.CurrentUser.OpenSubKey(ConfigurationSettings.AppSettings["registry_path"].ToString());
                    if (reg != null)
                    {
                        int w = Convert.ToInt32(reg.GetValue("prev_width", (int)Width));
                        int h = Convert.ToInt32(reg.GetValue("prev_height", (int)Height));
                        int l = Convert.ToInt32(reg.GetValue("prev_left", (int)Left));
                        int t = Convert.ToInt32(reg.GetValue("prev_top", (int)Top));
                        WindowState s = (WindowState)Convert.ToInt32(reg.GetValue("prev_state", 0));
                        reg.Close();

                        // Use available desktop as final defense against odd window sizes.
                        //
                        w = (w < MIN_WIDTH ? MIN_WIDTH : (w > (int)SystemParameters.WorkArea.Width ? (int)SystemParameters.WorkArea.Width : w));
                        h = (h < MIN_HEIGHT ? MIN_HEIGHT : (h > (int)SystemParameters.WorkArea.Height ? (int)SystemParameters.WorkArea.Height : h));
                        l = l + w < (int)SystemParameters.VirtualScreenWidth ? l : (int)(SystemParameters.VirtualScreenWidth - w);
                        l = l < MIN_LEFT ? MIN_LEFT : l;
                        t = t + h < (int)SystemParameters.VirtualScreenHeight ? t : (int)(SystemParameters.VirtualScreenHeight - h);
                        t = t < MIN_TOP ? MIN_TOP : t;
                        // A window saved as minimized reopens as Normal.
                        s = (s == WindowState.Minimized ? WindowState.Normal : s);

                        Width = w;
                        Height = h;
                        Left = l;
                        Top = t;
                        WindowState = s;
                    }
                }
            }
            catch (Exception e)
            {
                string title = this.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(title, e);
                ErrorDetails.Show(title + "\n" + e);
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                // Set first so Window_Closing lets the window really close. Every step shares one
                // try, so an exception skips the steps after it, such as saving placement or
                // tearing down the factories.
                _closing = true;

                if (webViewer != null)
                {
                    webViewer.StopViewing(true);
                }

                destroyAdminControl();

                if (this.mgrPackageTransfer != null)
                {
                    this.mgrPackageTransfer.Dispose();
                    this.mgrPackageTransfer = null;
                }

                SetPreviousPlacement();

                WebFactory.Destroy();
                ContentManagerFactory.Instance.Dispose();
            }
            catch (Exception exc)
            {
                string title = this.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(title, exc);
                ErrorDetails.Show(title + "\n" + exc);
            }
        }

        #endregion


        /// <summary>
        /// The UID is the job's key; the job's own ProductUID is checked against installed products
        /// in upper case, the same form the completion handler stores. Returning true means
        /// unpacking started, not finished. RunWorkerAsync throws while the worker is busy, which
        /// the catch turns into false.
        /// </summary>
        public bool InstallPackage(Guid packageUid)
        {
            try
            {
                //
                // Check if this package already exists in the repository.
                //
                var job = this.PackageTransferMgr.GetJob(packageUid);
                Guid productUid = job.ProductUID.Value;
                var product = XElement.Parse(job.Metadata);

                DataSetProduct.ProductDataTable ptable = ContentManagerFactory.Instance.ProductsTable;
                var found = ptable.ProductUIDCount(productUid.ToString().ToUpper());

                if (found <= 0)
                {
                    // The job is committed as unpacking at 0% before the worker starts, so its
                    // state is stored first.
                    job.State = EJobState.JOB_UNPACKING;
                    job.Progress = 0;
                    this.PackageTransferMgr.Commit();
                        
                    bgUnpackPackage.RunWorkerAsync(job);
                    return true;
                }
                else
                {
                    //
                    // It exists, so don't allow reinstall.
                    //

                    var message = string.Format(
                        "Content package '{0}' is already installed.",
                        product.Element("Name").Value);
                    InstallPackageResultDialog resultDialog = new InstallPackageResultDialog(InstallPackageResultDialog.MessageIcon.Warning, message);

                    resultDialog.ShowDialog();
                    return false;
                }
            }
            catch (Exception e)
            {
                string title = "ScriptingObjectEX." + System.Reflection.MethodInfo.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(title, e);
                ErrorDetails.Show(title + "\n" + e);

                return false;
            }
        }

        public void ShowStore()
        {
            if (adminPage != null)
            {
                tabControlMain.SelectedItem = tabItemAdministration;
                tabItemAdministration.Focus();
                adminPage.ShowCatalog();
            }
        }

        public void ShowImport()
        {
            if (adminPage != null)
            {
                tabControlMain.SelectedItem = tabItemAdministration;
                tabItemAdministration.Focus();
                adminPage.ShowImport();
            }
        }

        public void RefreshLessonPlan(bool show)
        {
            lessonPlan.FillPlan(activeUser, true);

            if (show)
            {
                tabControlMain.SelectedItem = tabItemLessonPlan;
                tabItemLessonPlan.Focus();
            }
        }

        public void RestartTrainingViewer()
        {
            webViewer.ResetWebBrowser();
        }

        public void ExitApplication()
        {
            if (ExitApp != null)
                ExitApp();
        }

        //
        // Handle unpack progress work here.
        //
        private void bgUnpackPackage_DoWork(object sender, DoWorkEventArgs e)
        {
            InstallPackageResult result = null;
            var job = e.Argument as ITransferJob;

            try
            {
                if (job != null)
                {
                    var packageUid = job.ProductUID.Value;
                    var product = XElement.Parse(job.Metadata);
                    var filepath = Path.Combine(job.DestinationBaseUrl, job.DestinationFilename);
                    var destPath = product.Element("Path").Value.Replace(
                        "[CONTENTDIR]", PathHelper.GetPathByKey(""));

                    var extractPath = Path.GetDirectoryName(destPath).Replace(@"file:\", "");

                    using (ZipFile zip = ZipFile.Read(filepath))
                    {
                        int fileCount = zip.EntryFilenames.Count;
                        int currFile = 0;

                        foreach (ZipEntry file in zip)
                        {
                            // Checked before each entry, so entries already extracted stay on disk
                            // when cancelled.
                            if (bgUnpackPackage.CancellationPending == true)
                            {
                                e.Result = result = new InstallPackageResult(
                                    job, ResultState.Cancelled, "Job Cancelled");
                                return;
                            }

                            // For extractPath "C:\Content", an entry "../x.dll" resolves to
                            // "C:\x.dll", which fails the check; the job ends as Error and earlier
                            // entries remain.
                            if (!IsWithinDirectory(extractPath, file.FileName))
                            {
                                throw new InvalidDataException(string.Format(
                                    "Package entry '{0}' lies outside the destination folder.",
                                    file.FileName));
                            }

                            file.Extract(extractPath, true);
                            currFile++;
                            // For 3 of 8 entries, 300 / 8.0 = 37.5, which Convert.ToInt64 rounds
                            // to 38. An empty archive skips the loop, so no division by zero
                            // happens.
                            job.Progress = System.Convert.ToInt64(((currFile * 100) / (double)fileCount));
                        }
                    }

                    e.Result = result = new InstallPackageResult(job, ResultState.Completed, null);
                    return;
                }
                else
                {
                    e.Result = result = new InstallPackageResult(
                        null, ResultState.Error, "Invalid Job");
                    return;
                }
            }
            catch (Exception exc)
            {
                e.Result = result = new InstallPackageResult(job, ResultState.Error, exc.Message);
            }
        }

        /// <summary>
        /// Resolves the entry against the base and checks the full path stays under it. The
        /// trailing separator keeps "C:\Content" from accepting "C:\ContentX\a". An empty base
        /// means the current directory, and the comparison ignores case.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs on the UI thread. A completed job is deleted and registered as a product; cancelled
        /// and failed jobs keep their transfer job. A dialog reports the outcome.
        /// </summary>
        private void bgUnpackPackage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            InstallPackageResultDialog resultDialog = null;

            var result = e.Result as InstallPackageResult;

            try
            {
                if (result.Job != null)
                {
                    var packageUid = result.Job.ProductUID.Value;
                    var metadata = result.Job.Metadata;

                    switch (result.State)
                    {
                        case ResultState.Completed:
                            {
                                //
                                // Register this content package with the Local Database.
                                //
                                this.PackageTransferMgr.DeleteJob(result.Job);

                                var product = XElement.Parse(metadata);
                                string name = product.Element("Name").Value;
                                string description = product.Element("Description").Value;
                                string strVersion = product.Element("Version").Value;
                                string path = product.Element("Path").Value.Replace(
                                    "[CONTENTDIR]", PathHelper.GetPathByKey(""));

                                // Product UIDs are stored upper-case; InstallPackage looks them up
                                // with the same upper-case form, so both must change together.
                                // The version "install" has the content manager run the package's
                                // installer, as SynchronizeManifest does; it then stores the
                                // package's own version.
                                DataMgrSqliteCTV.Instance.DDM_SetProduct(packageUid.ToString().ToUpper(), name, description, path, "install", " ", 0, 0, " ");

                                var message = "Content installation succeeded.\r\n\r\n" + result.Message;
                                resultDialog = new InstallPackageResultDialog(
                                    InstallPackageResultDialog.MessageIcon.Check,
                                    message);

                                break;
                            }
                        case ResultState.Cancelled:
                            {
                                var message = "Content installation was cancelled.\r\n\r\n" + result.Message;
                                resultDialog = new InstallPackageResultDialog(
                                    InstallPackageResultDialog.MessageIcon.Warning,
                                    message);

                                break;
                            }
                        case ResultState.Error:
                            {
                                var message = "Content installation failed.\r\n\r\n" + result.Message;
                                resultDialog = new InstallPackageResultDialog(
                                    InstallPackageResultDialog.MessageIcon.Error,
                                    message);

                                break;
                            }
                    }

                    resultDialog.ShowDialog();
                }
            }
            finally
            {
                // On success the content manager is reinitialized and the plan refilled before the
                // manifest sync. The admin page is always rebuilt; on any other outcome it then
                // shows licensing.
                if (result.State == ResultState.Completed)
                {
                    ContentManagerFactory.Instance.ReInitialize();
                    this.lessonPlan.FillPlan(activeUser, true);
                    this.tabControlMain.SelectedItem = this.tabItemLessonPlan;
                }

                this.SynchronizeManifest();
                this.destroyAdminControl();
                this.createAdminControl();

                if (result.State != ResultState.Completed)
                {
                    this.adminPage.ShowLicensing();
                }
            }
        }

        /// <summary>
        /// Reconciles Manifest.xml under InstallPath with installed products and transfer jobs. It
        /// stamps and reroutes application and updater entries, deletes Jobs folders with no
        /// matching job, and registers or removes content entries that have no product row. It then
        /// writes each product's license data and saves. An exception before Save leaves the file
        /// unchanged.
        /// </summary>
        public void SynchronizeManifest()
        {
            try
            {
                //
                // Verify that we don't have still-installing components (job still exists after
                // a system crash), remove dead/zombie components (after content is uninstalled).
                //
                var filepath = System.IO.Path.Combine(this.InstallPath, "Manifest.xml");
                var document = XDocument.Load(filepath);
                var components = document.Element("Manifest").Element("Components");
                var products = from DataSetProduct.ProductRow p in ContentManagerFactory.Instance.ProductsTable.AsEnumerable() select p;
                var component = from c in components.Descendants("Component") select c;

                var infrastructure = from c in component
                                     where (
                                        c.Element("Type").Value == "APPLICATION" ||
                                        c.Element("Type").Value == "UPDATER"
                                    )
                                    select c;

                #region Interfaces
                //
                // Set Installation date for missing fields, and reroute the path for application updates.
                //
                foreach (var c in infrastructure)
                {
                    var path = c.Element("Path");
                    var date = c.Element("InstallationDate");
                    if (string.IsNullOrEmpty(date.Value))
                    {
                        // Uses the sortable format yyyy-MM-ddTHH:mm:ss, and only where the date is
                        // empty.
                        date.Value = DateTime.Now.ToString("s");
                    }

                    string newPath = null;
                    // Matched upper-case, so any casing of these names works; other names keep
                    // their path.
                    switch (c.Element("Name").Value.ToUpper())
                    {
                        case "EVRORO":
                            {
                                newPath = this.InstallPath;
                                break;
                            }
                        case "EVRORO UPDATER":
                            {
                                newPath = this.InstallPath + @"\Updates";
                                break;
                            }
                    }

                    if (newPath != null && path.Value != newPath)
                    {
                        path.Value = newPath;
                    }
                }

                //
                // Remove non-existing packages from the type of Content.
                //
                var directories = Directory.GetDirectories(
                    Path.Combine(this.InstallPath, "Jobs"), "*.", SearchOption.TopDirectoryOnly);
                // Jobs that have a BITS UID are matched to folders by name.
                var jobs = this.PackageTransferMgr.GetJobs(true);

                // A folder is kept when its name equals a job's BITS UID in lower case without
                // hyphens, that is, 32 hex characters. Every other top-level folder is deleted
                // recursively below.
                var active = directories
                    .AsEnumerable()
                    .Join(
                        jobs.Where(J => J.JobBITSUID.HasValue),
                        (D) => { return Path.GetFileName(D); },
                        (J) => { return J.JobBITSUID.Value.ToString().ToLower().Replace("-", string.Empty); },
                        (D, J) => { return D; }).ToList();

                var except = directories.Except(active).ToList();
                foreach (var ex in except)
                {
                    // GetDirectories returns paths prefixed with the Jobs path; when that is
                    // rooted, Path.Combine returns it unchanged.
                    var directory = Path.Combine(Directory.GetCurrentDirectory(), ex);
                    if (Directory.Exists(directory))
                    {
                        try
                        {
                            Directory.Delete(directory, true);
                        }
                        catch { }
                    }
                }

                //
                // Remove installation metadata (for installer), for non-existing packages.
                //
                var missingContent = component
                    .Where(C => 
                        C.Element("Type").Value == "CONTENT" && 
                        products.Select(P => P.ProductUID.ToLower()).Contains(C.Element("UID").Value.ToLower()) == false
                    ).ToList();

                var changed = false;
                foreach (var mc in missingContent)
                {
                    var pVersion = mc.Element("Version");
                    var sVersion = mc.Element("Version").Value;
                    // Entries without the INSTALL: prefix are dropped. For "INSTALL:2.1" the
                    // stored version becomes "2.1" and the product is registered with the
                    // "install" version, as the completion handler does.
                    if (!sVersion.StartsWith("INSTALL:"))
                    {
                        mc.Remove();
                        continue;
                    }

                    sVersion = sVersion.Substring(sVersion.IndexOf(':') + 1);
                    pVersion.SetValue(sVersion);

                    string productUid = mc.Element("UID").Value;
                    string name = mc.Element("Name").Value;
                    string path = mc.Element("Path").Value;
                    DataMgrSqliteCTV.Instance.DDM_SetProduct(
                        productUid.ToString().ToUpper(), name, name, path, "install", " ", 0, 0, " ");
                    mc.Element("InstallationDate").Value = DateTime.Now.ToString("s");
                    changed = true;
                }

                if (changed == true)
                {
                    // Reinitializes only when at least one product was registered.
                    ContentManagerFactory.Instance.ReInitialize();
                }

                #endregion

                //
                // For all remainder of licensable installations, set proper UIDs, etc.

                var items = products.GroupJoin(
                    component,
                    (P) => { return P.ProductUID.ToLower(); },
                    (C) => { return C.Element("UID").Value.ToLower(); },
                    (P, map) => { return new { P, map = map }; }
                ).SelectMany(
                    (c) => { return c.map.DefaultIfEmpty(); },
                    (c, M) => { return new { c, M = M }; }
                );

                foreach (var item in items)
                {
                    var comp = item.M;
                    if (comp == null)
                    {
                        // Products with no component get one created with empty license fields,
                        // which are filled just below.
                        comp = new XElement("Component",
                            new XElement("UID", item.c.P.ProductUID),
                            new XElement("Name", item.c.P.Name),
                            new XElement("Type", "CONTENT"),
                            new XElement("Version", item.c.P.Version),
                            new XElement("InstallationDate", DateTime.Now.ToString("s")),
                            new XElement("LicenseInfo",
                                new XElement("Status"),
                                new XElement("SerialNumber")
                            ),
                            new XElement("Path", item.c.P.Path)
                        );

                        components.Add(comp);
                    }

                    var xeStatus = comp.Element("LicenseInfo").Element("Status");
                    var xeSerialNumber = comp.Element("LicenseInfo").Element("SerialNumber");
                    // The status is written by name. The serial is copied only for licensed
                    // products whose licensor supplies one; other statuses clear it, and a
                    // licensed product without a serial keeps the existing value.
                    xeStatus.Value = item.c.P.ContentLicenseStatus.ToString();
                    if (item.c.P.ContentLicenseStatus == ContentLicenseStatus.LICENSED)
                    {
                        var licensable = ContentManagerFactory.Instance.ContentMgr.ProductContentLicensor.LicensingByProduct(
                            item.c.P.ProductUID);
                        if (licensable != null && xeSerialNumber != null && licensable.SerialNumber != null)
                        {
                            xeSerialNumber.Value = licensable.SerialNumber;
                        }
                    }
                    else
                    {
                        xeSerialNumber.Value = String.Empty;
                    }
                }

                // Writes the whole document back, including removals, new components and updated
                // dates.
                document.Save(filepath);
            }
            catch (Exception exc)
            {
                string title = this.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(title, exc);
                ErrorDetails.Show(title + "\n" + exc);
            }
        }
    }
}
