/*
 * Hosts a tabbed courses panel whose three parts, a catalog browser, a licensing list and a SCORM
 * importer, are built by the constructor and torn down by Dispose in that same order. A two-second
 * background timer drives polling of package transfers, and two shared storyboards open and close
 * the module edit popup.
 */
namespace EvroRo
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using EvroRo.PackageTransfer;
    using Galtalio.Services.Content.Service;
    using EvroRo.Utils;
    using EvroRo.Data;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Controls.Primitives;
    using System.Windows.Shell;
    using Galtalio.Desktop.Utils;

    using Galtalio.Services.Content.Service.Data;

    public partial class Courses : UserControl, IDisposable
    {

        #region Events

        public delegate void RefreshLessonPlanEvent();
        public event RefreshLessonPlanEvent RefreshLessonPlan;

        #endregion

        #region Fields

        Storyboard animationExpandIn;
        Storyboard animationExpandOut;
        DispatcherTimer timer;
        ListBox listBoxLicensing;

        #endregion

        #region Methods

        public Courses()
        {
            // InitializeComponent must run first, because the create methods below place their
            // controls into grids and tab items declared in markup.
            this.InitializeComponent();
            createWebBrowser();
            createLicensing();
            createScormImporter();

            animationExpandIn = AnimationHelper.CreateExpandIn();
            animationExpandOut = AnimationHelper.CreateExpandOut();
            // The popup is closed only when the collapse animation completes, so it stays visible
            // while it shrinks.
            this.animationExpandOut.Completed +=
                new EventHandler(animExpandOut_Completed);

            timer = new DispatcherTimer(
                            TimeSpan.FromSeconds(2),
                            DispatcherPriority.Background,
                            this.timer_Tick,
                            this.Dispatcher);
            // The timer starts enabled even when another tab is shown; its first tick then stops
            // it.
            timer.IsEnabled = true;
        }

        public void ShowLicensing()
        {
            this.tabControlCourses.SelectedItem = this.tabItemLicense;
            listBoxLicensing.Focus();
        }

        public void Dispose()
        {
            destroyWebBrowser();
            destroyLicensing();
            destroyScormImporter();
        }

        #endregion
    }

}
