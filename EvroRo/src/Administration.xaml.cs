// File:    Administration.xaml.cs
// Purpose: Definition of Class Administration

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Forms;
using EvroRo.Utils;
using System.Windows.Interop;

using Galtalio.Desktop.Utils;

namespace EvroRo
{
	/// <summary>
	/// Interaction logic for Administration.xaml
	/// </summary>
	public partial class Administration : System.Windows.Controls.UserControl, IDisposable
	{
        /// <summary>
        /// Signature of the parameterless notification this control re-raises when its Courses tab
        /// asks for the lesson plan to be refreshed.
        /// </summary>
        public delegate void RefreshLessonPlanEvent();
        /// <summary>
        /// Raised only from coursesTab_RefreshLessonPlan, so listeners hear the Courses tab's
        /// requests through this control.
        /// </summary>
        public event RefreshLessonPlanEvent RefreshLessonPlan;

        /// <summary>
        /// Each tab's content control is created once in the constructor and released in Dispose.
        /// It stays null if its create method threw, because those methods catch and log.
        /// </summary>
        private UserManager userMan;
        private CheckForUpdates checkForUpdates;
        private Courses coursesTab;
        private Reporting reportingTab;

		public Administration()
		{
			// Must run first: the tab item fields and the BorderRoundBlack resource used by
			// createUpdates come from the XAML.
			this.InitializeComponent();
            createUserMan();
            createUpdates();
            createCourses();
            createReporting();

            // The handler is attached after checkForUpdates exists. Selecting the Users tab
            // afterwards, if it changes the selection, runs the handler and stops the update
            // timer.
            tabControl1.SelectionChanged += this.tabControl1_SelectionChanged;
            tabControl1.SelectedItem = tabItemUsers;
		}

        /// <summary>
        /// All four releases share one try. An exception from any of them skips the rest, then is
        /// logged and shown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                destroyUserMan();
                tabItemUsers.Content = null;

                // destroyUpdates catches its own errors, so a failure there still lets the courses
                // and reporting tabs be released.
                destroyUpdates();
                tabItemUpdates.Content = null;

                destroyCourses();
                destroyReporting();
            }
            catch (Exception err)
            {
                // The control's Name and the current method name together mark the failing spot in
                // both the log and the error dialog. Every create and destroy method uses this
                // pattern.
                string strErrLocation = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strErrLocation, err);
                ErrorDetails.Show(strErrLocation + "\n" + err);
            }
        }

        public void ShowLicensing()
        {
            // The outer Courses tab is selected first, so the inner tab control is live before its
            // License item is selected and focused.
            tabControl1.SelectedItem = tabItemCourses;
            coursesTab.Focus();

            coursesTab.tabControlCourses.SelectedItem = coursesTab.tabItemLicense;
            coursesTab.tabItemLicense.Focus();

            // The licensing display itself is left to the Courses control.
            coursesTab.ShowLicensing();
        }

        public void ShowCatalog()
        {
            tabControl1.SelectedItem = tabItemCourses;
            coursesTab.Focus();

            coursesTab.tabControlCourses.SelectedItem = coursesTab.tabItemStore;
            coursesTab.tabItemStore.Focus();
        }

        public void ShowImport()
        {
            tabControl1.SelectedItem = tabItemCourses;
            coursesTab.Focus();

            coursesTab.tabControlCourses.SelectedItem = coursesTab.tabItemScorm;
            coursesTab.tabItemScorm.Focus();
        }

        private void createUserMan()
        {
            try
            {
                userMan = new UserManager();
                userMan.Margin = new System.Windows.Thickness(10, 10, 10, 10);
                // Tag holds this Administration so the child control can reach its host.
                userMan.Tag = this;
                tabItemUsers.Content = userMan;
            }
            catch (Exception err)
            {
                string strErrLocation = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strErrLocation, err);
                ErrorDetails.Show(strErrLocation + "\n" + err);
            }
        }
        private void destroyUserMan()
        {
            // There is no local try, so a failure here lands in Dispose's handler.
            userMan.Dispose();
        }

        private void createUpdates()
        {
            try
            {
                checkForUpdates = new CheckForUpdates();
                checkForUpdates.Margin = new System.Windows.Thickness(6, 6, 6, 6);

                Border brdLicense = new Border();
                // FindResource throws if the style key is missing. checkForUpdates already exists
                // then, but the Updates tab is left without content.
                brdLicense.Style = (Style)this.FindResource("BorderRoundBlack");
                brdLicense.Margin = new System.Windows.Thickness(10, 10, 10, 10);
                brdLicense.Child = checkForUpdates;
                tabItemUpdates.Content = brdLicense;

                // The list is filled only after the control sits in the tab.
                checkForUpdates.fillUpdatesList();
            }
            catch (Exception err)
            {
                string strErrLocation = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strErrLocation, err);
                ErrorDetails.Show(strErrLocation + "\n" + err);
            }
        }
        private void destroyUpdates()
        {
            try
            {
                // The timer is stopped before the control is disposed, so it raises no further
                // ticks.
                checkForUpdates.timer.IsEnabled = false;
                checkForUpdates.timer.Stop();
                checkForUpdates.Dispose();
            }
            catch (Exception err)
            {
                string strErrLocation = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strErrLocation, err);
                ErrorDetails.Show(strErrLocation + "\n" + err);
            }
        }

        /// <summary>
        /// SelectionChanged is a routed event and also bubbles up from nested selectors. Every
        /// change re-checks whether the Updates tab is selected, so the timer runs only while that
        /// tab is showing.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (tabItemUpdates.IsSelected)
            {
                // Start is skipped when the timer is already enabled.
                if (checkForUpdates.timer.IsEnabled == false)
                    checkForUpdates.timer.Start();
            }
            else
            {
                checkForUpdates.timer.Stop();
            }
        }

        private void createCourses()
        {
            try
            {
                coursesTab = new Courses();
                coursesTab.Margin = new System.Windows.Thickness(10, 10, 10, 10);
                coursesTab.Tag = this;
                // The Courses tab's request is forwarded through coursesTab_RefreshLessonPlan to
                // this control's own event.
                coursesTab.RefreshLessonPlan += coursesTab_RefreshLessonPlan;
                tabItemCourses.Content = coursesTab;
            }
            catch (Exception err)
            {
                string strErrLocation = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strErrLocation, err);
                ErrorDetails.Show(strErrLocation + "\n" + err);
            }
        }

        private void coursesTab_RefreshLessonPlan()
        {
            // With no subscribers, the request is dropped instead of invoking a null delegate.
            if (RefreshLessonPlan != null)
            {
                RefreshLessonPlan();
            }
        }

        private void destroyCourses()
        {
            // Content is cleared before Dispose here, while the users and updates tabs are cleared
            // after.
            tabItemCourses.Content = null;
            coursesTab.Dispose();
        }

        private void createReporting()
        {
            try
            {
                reportingTab = new Reporting();
                reportingTab.Margin = new System.Windows.Thickness(10, 10, 10, 10);
                reportingTab.Tag = this;
                tabItemReporting.Content = reportingTab;
            }
            catch (Exception err)
            {
                string strErrLocation = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(strErrLocation, err);
                ErrorDetails.Show(strErrLocation + "\n" + err);
            }
        }
        private void destroyReporting()
        {
            tabItemReporting.Content = null;
            reportingTab.Dispose();
        }
	}
}
