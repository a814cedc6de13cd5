/*
 * Runs an updater window that waits until the main application is no longer running, then lists
 * downloaded update packages from a job database and runs their installers. On load, a half-second
 * dispatcher timer probes a named mutex. While another process holds that mutex, the timer asks
 * that application's windows to close and tries again. Once the mutex is free, the buttons are
 * enabled and the install path is read from the registry. That path gives the connection string
 * for the lazily created transfer manager, which fills the list and the Jobs dictionary.
 * Installing runs each listed installer in order, deletes the jobs that succeeded, commits, and
 * rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EvroRo.PackageTransfer;
using Galtalio.Services.Update.Shared;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Diagnostics;

namespace EvroRo.Updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Startup means the timer is still waiting for the main application to exit; Running is
        /// set once the buttons have been enabled.
        /// </summary>
        private enum MainWindowState { Startup, Running }
        /// <summary>
        /// Built in initialize from the registry install path; it must be set before TransferMgr is
        /// first read, because the manager is initialized with it only once.
        /// </summary>
        private string connectionString;
        private ITransferManager mgr;
        /// <summary>
        /// Holds the transferred update jobs currently shown in lstUpdates, keyed by product UID;
        /// it is reached through Jobs so that it is created on demand.
        /// </summary>
        private IDictionary<Guid, ITransferJob> jobs;
        private Mutex mtxRunning;
        private MainWindowState WindowState { get; set; }
        private string InstallPath { get; set; }
        private string AppDataPath { get; set; }
        /// <summary>
        /// Ticks on the window's dispatcher, so its callback can touch controls directly.
        /// </summary>
        private DispatcherTimer tmrStartup;
        /// <summary>
        /// Null except while a probe runs in tmrStartup_callback or until the window unloads.
        /// </summary>
        private Mutex mtxCTV;
        
        public MainWindow()
        {
            InitializeComponent();

            // The title carries the executing assembly version, for example 1.2.0.0.
            Title = string.Format("Galtalio Training Viewer Updater Version {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // Unloaded disposes the transfer manager and any mutex still open.
            this.Unloaded += new RoutedEventHandler(MainWindow_Unloaded);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            spStatus.Visibility = Visibility.Visible;
            btnInstall.IsEnabled = false;
            btnCancel.IsEnabled = false;
            btnLaunchCTV.IsEnabled = false;

            // Run the startup routine until CTV has closed.
            // This will ensure install data is read, but the
            // user is unable to install while CTV is running.
            WindowState = MainWindowState.Startup;
            // This constructor overload with a callback already starts the timer; the next two
            // lines make sure it is enabled.
            tmrStartup = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.Normal, tmrStartup_callback, Dispatcher);
            tmrStartup.IsEnabled = true;
            tmrStartup.Start();
        }
        private void tmrStartup_callback(object sender, EventArgs e)
        {
            // Disabling first stops further ticks while this runs; only the retry path re-enables
            // it, so after success the timer stays stopped and initialize runs once.
            tmrStartup.IsEnabled = false;
            bool createdNew = false;

            // Try to create the mutex that CTV holds while it is running.
            mtxCTV = new Mutex(true, "ctv_mutex_C29D3684-6220-4694-8F0A-360EDC9C7EFE", out createdNew);
            // createdNew is false when a mutex of this name already exists in another process,
            // which here means the main application is still running.
            if (!createdNew)
            {
                // Clean up from the last round.
                mtxCTV.Close();
                mtxCTV = null;

                // Make sure CTV is shut down first.
                shutdownProcess("EvroRo");
                // Both the plain executable name and its .vshost hosting-process name are asked to
                // close.
                shutdownProcess("EvroRo.vshost");

                // Re-enabling schedules the next probe half a second later instead of waiting here
                // for the processes to exit.
                tmrStartup.IsEnabled = true;
                return;
            }
            // The mutex is only a probe, so it is closed at once and the name stays free for the
            // main application to be started later.
            mtxCTV.Close();
            mtxCTV = null;

            WindowState = MainWindowState.Running;
            btnInstall.IsEnabled = true;
            btnCancel.IsEnabled = true;
            btnLaunchCTV.IsEnabled = true;
            // initialize runs only after the probe succeeds, so the registry and the job database
            // are read while the main application is closed.
            initialize();
        }
        /// <summary>
        /// Returns true if at least one process with the given name was found and sent a close
        /// request, and false otherwise; it never waits for the processes to exit.
        /// </summary>
        private bool shutdownProcess(string processName)
        {
            Process[] procs = Process.GetProcessesByName(processName);
            if (procs.Length > 0)
            {
                // Send close signal to each process.
                foreach (Process p in procs)
                {
                    p.CloseMainWindow();
                    // Dispose releases only this Process object; the target process keeps running
                    // until it handles the close request.
                    p.Dispose();
                }
                return true;
            }
            return false;
        }
        private void initialize()
        {
            // Call this method after CTV has been shut down.
            // Read the registry for the current CTV installation.
            RegistryKey ctvKey = Registry.LocalMachine.OpenSubKey("Software\\Galtalio\\CTV");
            if (ctvKey != null)
            {
                // InstallPath later serves as the base for both the database file and the launched
                // executable.
                InstallPath = (string)ctvKey.GetValue("install_path");
                AppDataPath = (string)ctvKey.GetValue("appdata_path");
                ctvKey.Close();
                // For an install path of C:\App this gives "Data
                // Source=C:\App\PackageTransferManager.s3db".
                connectionString = "Data Source=" + Path.Combine(InstallPath, "PackageTransferManager.s3db");
                fillUpdatesList();
            }
            else
            {
                // Without the registry key nothing can be listed or launched, so the window closes
                // after the message.
                MessageBox.Show("CTV is not installed!", "Galtalio Training Viewer Updater", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }
        }
        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // mgr is non-null only if TransferMgr was read at least once.
            if (mgr != null)
            {
                mgr.Dispose();
                mgr = null;
            }
            if (mtxCTV != null)
            {
                mtxCTV.Close();
                mtxCTV = null;
            }
        }
        /// <summary>
        /// Adds the finished update jobs to lstUpdates and Jobs. Callers must clear both first,
        /// because Jobs.Add throws on a product UID that is already present.
        /// </summary>
        private void fillUpdatesList()
        {
            // Hide the status indicator.
            spStatus.Visibility = System.Windows.Visibility.Hidden;

            bool badgehigherfound = false;

            // Quick commandline arg processing to determine if we need
            // to remove some updates before we display.
            IList<string> cmdArgsToUpper = new List<string>();
            foreach (string cmdArg in App.CommandLineArgs)
            {
                // Upper-casing both sides makes the GUID match below case-insensitive, so an
                // argument in either case matches the job's product UID.
                cmdArgsToUpper.Add(cmdArg.ToUpper());
            }

            foreach (ITransferJob job in TransferMgr.GetJobs(false))
            {
                // Only these three update package types are considered; jobs of any other type are
                // left untouched.
                if (job.PackageType == EPackageType.CTVWindowsUpdate || job.PackageType == EPackageType.WindowsUpdate || job.PackageType == EPackageType.BadgeWindowsUpdate)
                {
                    // Delete any jobs that are marked for deletion, but remain in the client database.
                    if (cmdArgsToUpper.Contains(job.ProductUID.Value.ToString().ToUpper()))
                    {
                        // A job named on the command line is deleted even if its transfer is
                        // unfinished; the deletion is persisted by the Commit after the loop.
                        TransferMgr.DeleteJob(job);
                        continue;
                    }

                    // Only a finished download can be installed.
                    if (job.State != EJobState.Transferred) { continue; }

                    // Records that at least one finished badge package exists, which triggers the
                    // filter below.
                    if (job.PackageType == EPackageType.BadgeWindowsUpdate) { badgehigherfound = true; }

                    ListBoxItem itemContainer = createUpdateTransferJobItem(job);
                    lstUpdates.Items.Add(itemContainer);
                    Jobs.Add(job.ProductUID.Value, job);
                }
            }
            // Flush job delete marks
            TransferMgr.Commit();

            // Remove applications there there are badge updates.
            if (badgehigherfound)
            {
                // After a removal, i-- makes sure the item that shifts into slot i is still
                // checked. For example, with items [A, Badge, B], removing A at i=0 moves Badge to
                // index 0; i becomes -1, then 0, so Badge is examined next.
                for (int i = 0; i < lstUpdates.Items.Count; i++)
                {
                    ListBoxItem itemContainer = (ListBoxItem)lstUpdates.Items[i];
                    // Each item is a Border wrapping a SelectUpdateRow, as built by
                    // createUpdateTransferJobItem, and this cast depends on that layout.
                    SelectUpdateRow update = (SelectUpdateRow)((System.Windows.Controls.Border)itemContainer.Content).Child;

                    if (update.Type != EPackageType.BadgeWindowsUpdate)
                    {
                        // Not a badge update so remove from display list and job repository.
                        Jobs.Remove(update.ProductUID);
                        lstUpdates.Items.Remove(itemContainer);
                        i--;
                    }
                }
            }
        }
        /// <summary>
        /// Wraps one job in the ListBoxItem, Border and SelectUpdateRow nesting that
        /// fillUpdatesList and installUpdates unwrap again.
        /// </summary>
        private ListBoxItem createUpdateTransferJobItem(ITransferJob job)
        {
            // The version shown in the row comes from the job's XML metadata.
            ComponentDependencies dependencies = ComponentDependencies.FromXml(job.Metadata);
            // The installer path joins the destination base and the filename, so C:\Downloads and
            // setup.exe give C:\Downloads\setup.exe; installUpdates starts that path directly.
            SelectUpdateRow updateRow = new SelectUpdateRow(job.ProductUID.Value, job.PackageType, job.Name, dependencies.Version,
                Path.Combine(job.DestinationBaseUrl, job.DestinationFilename));
            updateRow.Initialize();

            Border itemBorder = new Border();
            // FindResource throws if the style key cannot be found in the window's resource
            // lookup.
            itemBorder.Style = (Style)FindResource("BorderRoundBlackAni");
            itemBorder.Margin = new Thickness(1, 1, 1, 1);
            itemBorder.Child = updateRow;

            ListBoxItem itemContainer = new ListBoxItem();
            itemContainer.Content = itemBorder;
            itemContainer.Style = (Style)FindResource("ListBoxItemLicense");
            itemContainer.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            itemContainer.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            return itemContainer;
        }
        /// <summary>
        /// Created and initialized on first access, so connectionString must already be set; later
        /// reads reuse the same manager until Unloaded disposes it.
        /// </summary>
        private ITransferManager TransferMgr
        {
            get
            {
                if (mgr == null)
                {
                    mgr = new TransferManager();
                    mgr.Initialize(connectionString);
                }
                return mgr;

            }
        }
        private IDictionary<Guid, ITransferJob> Jobs
        {
            get
            {
                if (jobs == null)
                {
                    jobs = new Dictionary<Guid, ITransferJob>();
                }
                return jobs;
            }
        }
        /// <summary>
        /// Installs only when every row is checked; otherwise no installer runs, and the finally
        /// block simply rebuilds the list.
        /// </summary>
        private void installUpdates()
        {
            try
            {
                // Show the status indicator while installing.
                spStatus.Visibility = System.Windows.Visibility.Visible;

                // Verify every item is selected!
                bool allselected = true;
                foreach (ListBoxItem itemContainer in lstUpdates.Items)
                {
                    SelectUpdateRow update = (SelectUpdateRow)((System.Windows.Controls.Border)itemContainer.Content).Child;
                    // One unchecked row is enough to stop the scan and block the whole install.
                    if (!update.chkInstall.IsChecked.Value)
                    {
                        allselected = false;
                        break;
                    }
                }

                if (allselected)
                {
                    btnInstall.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    btnLaunchCTV.IsEnabled = false;

                    // Start the update process for the selected jobs
                    foreach (ListBoxItem itemContainer in lstUpdates.Items)
                    {
                        SelectUpdateRow update = (SelectUpdateRow)((System.Windows.Controls.Border)itemContainer.Content).Child;

                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.FileName = update.InstallerLocation;

                        // A badge installer is started without waiting for it, and the window is
                        // then asked to close.
                        if (update.Type == EPackageType.BadgeWindowsUpdate)
                        {
                            // Badges only get clicked so do not
                            // specify /S (silent install) argument
                            // to the installer.
                            Process.Start(psi);
                            this.Close();
                        }
                        else
                        {
                            // All other updates are silent.
                            psi.Arguments = "/S";

                            // WaitForExit blocks the UI thread until the silent installer
                            // finishes, so the updates run one after another in list order.
                            Process p = Process.Start(psi);
                            p.WaitForExit();
                            int exitCode = p.ExitCode;
                            p.Dispose();
                            // A nonzero exit code ends the loop, so later updates are not
                            // attempted; the finally block still commits deletions made for
                            // earlier successes.
                            if (exitCode != 0)
                            {
                                MessageBox.Show("Update failed!");
                                break; // Jump unconditionally out of the loop.
                            }
                            else
                            {
                                MessageBox.Show("Update installation succeeded.");

                                // Remove the update job since it was successfull.
                                ITransferJob job = TransferMgr.GetJobByProductUID(update.ProductUID);
                                TransferMgr.DeleteJob(job);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Commit job deletions and refresh the update jobs list.
                TransferMgr.Commit();
                // The list and Jobs are cleared before refilling, so fillUpdatesList can add the
                // remaining jobs without duplicate keys.
                lstUpdates.Items.Clear();
                Jobs.Clear();
                fillUpdatesList();

                spStatus.Visibility = System.Windows.Visibility.Hidden;
                // The buttons are re-enabled on every path, including after a failed or skipped
                // install.
                btnInstall.IsEnabled = true;
                btnCancel.IsEnabled = true;
                btnLaunchCTV.IsEnabled = true;
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            installUpdates();
        }
        private void btnLaunchCTV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnInstall.IsEnabled = false;
                btnCancel.IsEnabled = false;
                btnLaunchCTV.IsEnabled = false;

                // Must close this mutex before launching CTV,
                // or CTV will not start due to this mutex.
                if (mtxCTV != null)
                {
                    mtxCTV.Close();
                    mtxCTV = null;
                }

                // Set the current working directory so that
                // CTV can properly initialize.
                Directory.SetCurrentDirectory(InstallPath);

                // Launch CTV
                ProcessStartInfo psi = new ProcessStartInfo(String.Format(@"{0}\{1}", InstallPath, "EvroRo.exe"));
                // The working directory is set on the start info as well as for this process.
                psi.WorkingDirectory = InstallPath;
                Process.Start(psi);
                // The updater closes as soon as the start call returns, without waiting for the
                // launched application.
                this.Close();
            }
            catch
            {
                // Any exception from changing the directory or starting the process ends up here,
                // and the buttons are re-enabled so the user can retry.
                MessageBox.Show("Unable to launch CTV", "Galtalio Training Viewer Updater", MessageBoxButton.OK, MessageBoxImage.Warning);
                btnInstall.IsEnabled = true;
                btnCancel.IsEnabled = true;
                btnLaunchCTV.IsEnabled = true;
            }
        }
    }
}
