/*
 * Shows one user's lesson plan as a single flat list box, where curriculum headers, activity
 * headers and module rows follow one another in sorted order. It also lets the user act on each
 * module. FillPlan is the entry point: it stores the user, works out from the user's permissions
 * whether presenting is allowed, then rebuilds every list item from the fetched lesson plan.
 * Module rows send launch and presenter clicks out through the LaunchCourse and LaunchPresenter
 * events, and open the certificate and overview pop-ups directly. Every item carries a curriculum
 * and activity tag, so a header's expand button can show or hide its curriculum's rows.
 */
using System;
using System.Reflection;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls; 
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using EvroRo.Data;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using Galtalio.Services.Content.Providable;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for LessonPlan.xaml
    /// </summary>
    public partial class LessonPlan : UserControl
    {
        #region event handlers
        /// <summary>
        /// Raised with the module's lesson-plan row once the user confirms the launch; if no
        /// handler is attached, the click does nothing.
        /// </summary>
        public delegate void LaunchCourseEvent(DataSetLessonPlan.LessonPlanViewRow module);
        public event LaunchCourseEvent LaunchCourse;

        /// <summary>
        /// Raised with the module's row from the presenter button, which is only enabled for users
        /// with permissions.
        /// </summary>
        public delegate void LaunchPresenterEvent(DataSetLessonPlan.LessonPlanViewRow module);
        public event LaunchPresenterEvent LaunchPresenter;
        #endregion

        /// <summary>
        /// Reused across refreshes: fillLessonPlan clears it and refills it for the active user
        /// each time.
        /// </summary>
        DataSetLessonPlan.LessonPlanViewDataTable myLessonPlan = new DataSetLessonPlan.LessonPlanViewDataTable();
        /// <summary>
        /// Module media used by the overview button. It is loaded in the constructor and reloaded
        /// when FillPlan is asked to.
        /// </summary>
        dsCurricula.ModuleMediaDataTable moduleMediaDataTable = new dsCurricula.ModuleMediaDataTable();
        /// <summary>
        /// Set by FillPlan. The certificate button reads its full name and department, so FillPlan
        /// must run before any module row exists.
        /// </summary>
        dsUsers.vwUsersRow activeUser;
        /// <summary>
        /// Computed by checkSecurity and copied onto each module row as it is built.
        /// </summary>
        bool userCanPresent;

        public LessonPlan()
        {
            InitializeComponent();

            // Media is loaded once here, so the overview button works even if FillPlan never
            // reloads it.
            getModuleMedia();
        }

        private void getModuleMedia()
        {
            DataMgrSqliteCTV.Instance.DDM_FetchModuleMedia(moduleMediaDataTable);
        }

        public void FillPlan(dsUsers.vwUsersRow user, bool loadmedia)
        {
            //set local scoped active user value
            activeUser = user;

            // Must come before fillLessonPlan, because building each module row reads the
            // userCanPresent value set here.
            checkSecurity();

            fillLessonPlan();

            if (loadmedia)
            { 
                getModuleMedia(); 
            }
        }

        /// <summary>
        /// Tag stored on every list item, so buttonExpand_Click can find a curriculum's rows
        /// without inspecting their content.
        /// </summary>
        private class CurriculumActivity
        {
            private int _curriculumID;
            private int _activityID;

            public CurriculumActivity(int CurriculumID, int ActivityID)
            {
                _curriculumID = CurriculumID;
                _activityID = ActivityID;
            }

            public int CurriculumID { get { return _curriculumID; } }
            public int ActivityID { get { return _activityID; } }

        }

        private void fillLessonPlan()
        {
            // Both the visible items, with their attached click handlers, and the backing table
            // are dropped before refilling, so repeated calls do not duplicate rows.
            listboxLessonPlan.Items.Clear();
            myLessonPlan.Clear();

            DataMgrSqliteCTV.Instance.DDM_GetLessonPlan(activeUser.UserID, myLessonPlan);

            // As long as no real ID is -1, these starting values make the first row always open
            // with a curriculum header and an activity header.
            int aID = -1;
            int cID = -1;

            // The empty filter selects every row, and the sort groups modules under their activity
            // and activities under their curriculum. Example: rows (C1,A1,M1), (C1,A1,M2),
            // (C1,A2,M3), (C2,A1,M4) produce C1 header, A1 header, M1, M2, A2 header, M3, C2
            // header, A1 header, M4.
            foreach (DataRow rw in myLessonPlan.Select("", "CurriculumName ASC, ActivitySort ASC, ModuleSort ASC"))
            {
                DataSetLessonPlan.LessonPlanViewRow row = (DataSetLessonPlan.LessonPlanViewRow)rw;

                if (cID != row.CurriculumID)
                {
                    addCurriculumRow(row);
                }

                // A new curriculum always gets an activity header, even when its first activity ID
                // matches the previous activity.
                if (aID != row.ActivityID || cID != row.CurriculumID)
                {
                    addActivityRow(row);
                }

                addModuleRow(row);

                // Remembered so the next row's header tests compare against this one.
                aID = row.ActivityID;
                cID = row.CurriculumID;
            }

            // With no rows, the no-content panel takes the place of the column headings.
            if (myLessonPlan.Rows.Count <= 0)
            {
                gridNoContent.Visibility = Visibility.Visible;
                headingRowLessonPlan.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridNoContent.Visibility = Visibility.Collapsed;
                headingRowLessonPlan.Visibility = Visibility.Visible;
            }

        }

        private void addModuleRow(DataSetLessonPlan.LessonPlanViewRow module)
        {
            ModuleRow moduleRow = new ModuleRow();
            // Presenting defaults to the user's permission result, then is forced off for
            // curricula whose description is scorm_import.
            moduleRow.PresenterEnabled = userCanPresent;

            if (module.CurriculumDesc.Equals("scorm_import"))
            {
                moduleRow.PresenterEnabled = false;
            }

            // The click handlers below expect the clicked button's Tag to hold this lesson-plan
            // row.
            moduleRow.Module = module;
            // Handlers are attached per row, and the rows are thrown away on the next refill
            // rather than unsubscribed.
            moduleRow.buttonLaunch.Click += new RoutedEventHandler(buttonLaunch_Click);
            moduleRow.buttonOverview.Click += new RoutedEventHandler(buttonOverview_Click);
            moduleRow.buttonCert.Click += new RoutedEventHandler(buttonCert_Click);
            moduleRow.buttonPresenter.Click += new RoutedEventHandler(buttonPresenter_Click);

            ListBoxItem lbi = new ListBoxItem();

            lbi.Content = moduleRow;
            lbi.Style = (Style)FindResource("ListBoxItemModule");
            lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            lbi.VerticalContentAlignment = VerticalAlignment.Stretch;

            // The tag lets the expand button hide or show this module along with its curriculum.
            lbi.Tag = new CurriculumActivity(module.CurriculumID, module.ActivityID);
            listboxLessonPlan.Items.Add(lbi);
        }

        private void addActivityRow(DataSetLessonPlan.LessonPlanViewRow module)
        {
            Label l = new Label();
            // The leading spaces indent the activity name beneath its curriculum header.
            l.Content = "  " + module.ActivityName;
            l.ToolTip = module.ActivityDesc;

            l.HorizontalAlignment = HorizontalAlignment.Stretch;
            l.VerticalAlignment = VerticalAlignment.Stretch;
            l.Height = 26;
            l.Foreground = Brushes.White;

            ListBoxItem lbi = new ListBoxItem();
            lbi.Content = l;
            lbi.Style = (Style)FindResource("ListItemGroupHeader");
            lbi.Tag = new CurriculumActivity(module.CurriculumID, module.ActivityID);

            listboxLessonPlan.Items.Add(lbi);

        }

        private void addCurriculumRow(DataSetLessonPlan.LessonPlanViewRow module)
        {
            GroupRow groupRow = new GroupRow();
            groupRow.buttonExpand.Click += new RoutedEventHandler(buttonExpand_Click);
            groupRow.CurriculumID = module.CurriculumID;
            // -1 marks this row as the curriculum-level header rather than an activity.
            groupRow.ActivityID = -1;
            groupRow.labelInfo.Content = module.CurriculumName;

            // Statuses below Evaluation get a licensing notice, Evaluation itself gets an
            // evaluation notice, and higher statuses leave the name unchanged.
            if (module.ContentLicenseStatus < ContentLicenseStatus.Evaluation)
            {
                groupRow.labelInfo.Content += " - Not licensed, see Administration Licensing page";
            }

            if (module.ContentLicenseStatus == ContentLicenseStatus.Evaluation)
            {
                groupRow.labelInfo.Content += " - Evaluation Mode";
            }

            groupRow.ToolTip = module.CurriculumDesc;
            groupRow.HorizontalAlignment = HorizontalAlignment.Stretch;
            groupRow.VerticalAlignment = VerticalAlignment.Stretch;
            groupRow.Height = 26;
            groupRow.Foreground = Brushes.Black;

            ListBoxItem lbi = new ListBoxItem();
            lbi.Content = groupRow;
            lbi.Style = (Style)FindResource("ListItemGroupRow");
            // buttonExpand_Click skips GroupRow items, so a curriculum header stays visible when
            // its rows collapse.
            lbi.Tag = new CurriculumActivity(module.CurriculumID, module.ActivityID);

            listboxLessonPlan.Items.Add(lbi);

        }

        private void Run_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the store through the portal, the same action as buttonStore_Click.
            Portal.thisPortal.ShowStore();
        }

        private void buttonStore_Click(object sender, RoutedEventArgs e)
        {
            Portal.thisPortal.ShowStore();
        }
        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            Portal.thisPortal.ShowImport();
        }

        private void PrintCert(string courseTitle, string moduleTitle, string duration, string userName, string score, string organization, string date, bool isTrialMode)
        {
            // Shows the certificate in the popUpPrintCert pop-up, with every value passed as a
            // preformatted string.
            PrintViewer.Show(popUpPrintCert, courseTitle, moduleTitle, duration, userName, score, organization, date, isTrialMode);
        }

        private void checkSecurity()
        {
            dsPermissions.PermissionDataTable _permissionTable = new dsPermissions.PermissionDataTable();

            // Only the number of permission rows matters: any row at all, whatever it grants,
            // enables presenting, and no rows disable it.
            DataMgrSqliteCTV.Instance.DDM_FetchUserPermissions(activeUser.UserID, _permissionTable);

            if (_permissionTable.Rows.Count < 1)
            {  
                userCanPresent = false;
            }
            else
            {
                userCanPresent = true;
            }
        }

        private void buttonLaunch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Get our DataSetLessonPlan.LessonPlanViewRow from the passed in sender
                System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
                // A null Tag yields null, which the guard below skips. A Tag of another type
                // throws, and the catch below handles it.
                DataSetLessonPlan.LessonPlanViewRow module = (DataSetLessonPlan.LessonPlanViewRow)btn.Tag;

                //Launch this module for the activity passed in
                if (module != null && LaunchCourse != null)
                {
                    // A null status skips the prompt. Only passed or completed modules ask for
                    // confirmation, and answering No cancels the launch.
                    if (!module.IsLessonStatusNull())
                    {
                        if (module.LessonStatus == "passed" || module.LessonStatus == "completed")
                        {
                            MessageBoxResult resultReplay = MessageBoxEX.Show("You have successfully completed this Module.  Are you sure you would like to take it again?", "Take Module Again?", MessageBoxButton.YesNo, MessageBoxImage.Question);

                            if (resultReplay == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        
                    }

                    LaunchCourse(module);

                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the control's name and the method name, then shown to
                // the user, so a failing click does not escape the handler.
                string _sourcename = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(_sourcename, ex);
                ErrorDetails.Show(_sourcename + "\n" + ex);
            }

        }

        private void buttonPresenter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Get our DataSetLessonPlan.LessonPlanViewRow from the passed in sender
                System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
                // Uses the same Tag lookup as the launch button, but no status check is made
                // before presenting.
                DataSetLessonPlan.LessonPlanViewRow module = (DataSetLessonPlan.LessonPlanViewRow)btn.Tag;

                //Launch this module for the activity passed in
                if (module != null && LaunchPresenter != null)
                {
                    LaunchPresenter(module);
                }
            }
            catch (Exception ex)
            {
                string _sourcename = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(_sourcename, ex);
                ErrorDetails.Show(_sourcename + "\n" + ex);
            }

        }

        private void buttonCert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Get our DataSetLessonPlan.LessonPlanViewRow from the passed in sender
                Button btn = (Button)sender;
                DataSetLessonPlan.LessonPlanViewRow module = (DataSetLessonPlan.LessonPlanViewRow)btn.Tag;

                if (module != null)
                {
                    // A Reportable value of zero or less marks the certificate as trial; for
                    // example, 0 gives true and 1 gives false.
                    bool trialMode = (module.Reportable > 0) ? false : true;

                    // TimeSpent is printed with a minutes suffix, so 45 becomes "45 minutes". The
                    // name and organization come from the active user rather than from the row.
                    PrintCert(module.CurriculumName, module.ModuleName, module.TimeSpent.ToString() + " minutes", activeUser.FullName, module.Score.ToString(), activeUser.Department, module.CompletedDate.ToString(), trialMode);
                }
            }
            catch (Exception ex)
            {
                string _sourcename = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(_sourcename, ex);
                ErrorDetails.Show(_sourcename + "\n" + ex);
            }

        }

        private void buttonOverview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Get our DataSetLessonPlan.LessonPlanViewRow from the passed in sender
                Button btn = (Button)sender;
                DataSetLessonPlan.LessonPlanViewRow module = (DataSetLessonPlan.LessonPlanViewRow)btn.Tag;

                if (module != null)
                {
                    // Looks up the module's image media in the table loaded earlier; only the
                    // first match is shown.
                    dsCurricula.ModuleMediaRow[] imageRows = (dsCurricula.ModuleMediaRow[])moduleMediaDataTable.Select("ModuleID = " + module.ModuleID.ToString() + " and Type = 'Image'");

                    if (imageRows.Length >= 1)
                    {
                        ModuleInfo.Show(module.ModuleDesc, module.ModuleName, (byte[])imageRows[0]["Data"], popUpModuleOverview);
                    }
                    else
                    {
                        // Without an image, the picture from the package_noimage resource is used
                        // instead.
                        ModuleInfo.Show(module.ModuleDesc, module.ModuleName, ((Image)FindResource("package_noimage")).Source, popUpModuleOverview);
                    }
                }
            }
            catch (Exception ex)
            {
                string _sourcename = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(_sourcename, ex);
                ErrorDetails.Show(_sourcename + "\n" + ex);
            }
        }

        private void buttonExpand_Click(object sender, RoutedEventArgs e)
        {
            //get our group header data
            GroupRow header = (GroupRow)((Button)sender).Tag;

            //toggle the expand state
            header.Expanded = !header.Expanded;

            // The new expanded state sets one visibility for all of the curriculum's rows.
            Visibility v = Visibility.Collapsed;
            if (header.Expanded) v = Visibility.Visible;
            
            foreach (ListBoxItem lbi in listboxLessonPlan.Items)
            {
                // Curriculum headers are skipped so they stay visible and can be expanded again.
                // Activity headers and modules of the matching curriculum are shown or hidden
                // together.
                if (!(lbi.Content is GroupRow))
                {
                    CurriculumActivity curact = (CurriculumActivity)lbi.Tag;

                    if (curact.CurriculumID == header.CurriculumID)
                    {
                        lbi.Visibility = v;
                    }
                }
            }
        }

    }

}
