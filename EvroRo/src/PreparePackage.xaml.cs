/*
 * Shows a modal progress window while an external downloader runs, then unpacks a zip archive into
 * its own folder. Show sizes the window inside the main portal window and blocks in ShowDialog. On
 * load, a 200 ms timer animates the progress bar, and the downloader process starts. Once a tick
 * sees the process has exited, a BackgroundWorker extracts the entries. Its completion stops the
 * timer, reports any error and closes the window.
 */
using Galtalio.Desktop.Utils;
using Ionic.Utils.Zip;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using WinFormsTimer = System.Windows.Forms.Timer;
using System.Windows.Controls;


namespace EvroRo
{
    /// <summary>
    /// Interaction logic for PreparePackage.xaml
    /// </summary>
    public partial class PreparePackage : Window
    {
        protected string zipFile = "";
        public PreparePackage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Insets the dialog 10 pixels from the portal's sides and 30 from its top. Example: a 1000
        /// by 700 portal gives a 980 by 660 dialog.
        /// </summary>
        public static void Show(string zipfile)
        {
            PreparePackage preparePackage = new PreparePackage();
            preparePackage.zipFile = zipfile;
            var portal = Portal.thisPortal;
            preparePackage.Top = portal.Top + 30;
            preparePackage.Left = portal.Left + 10;
            preparePackage.Width = portal.Width - 20;
            preparePackage.Height = portal.Height - 40;
            preparePackage.ShowDialog();
        }

        Process downloaderexe;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
            progressBar1.Maximum = 100;
            progressBar1.Minimum = 0;
            timer = new System.Windows.Forms.Timer(); timer.Interval = 200;
            timer.Tick += timer_Tick;
            timer.Start();
            downloaderexe = Process.Start(PathHelper.GetPathByKey("") + @"\galtaliodownloader.exe");
            downloaderexe.Exited += downloaderexe_Exited;
        }

        /// <summary>
        /// Runs the unpack on a worker thread so the progress bar keeps moving. Once bgwork is set,
        /// the timer stops calling this.
        /// </summary>
        void downloaderexe_Exited(object sender, EventArgs e)
        {
            bgwork = new BackgroundWorker();
            bgwork.DoWork += bgwork_DoWork;
            bgwork.RunWorkerCompleted += bgwork_RunWorkerCompleted;
            bgwork.RunWorkerAsync();
        }


        WinFormsTimer timer;
        BackgroundWorker bgwork;
        int progress = 0;
        void timer_Tick(object sender, EventArgs e)
        {
            // Steps by 2 and then wraps: 98 becomes 100, and 100 becomes 0. One sweep therefore
            // takes 51 ticks, about ten seconds.
            progress = (progress <= 98) ? progress += 2 : 0;
            progressBar1.Value = progress;
            if (downloaderexe.HasExited && bgwork == null)
            {
                downloaderexe_Exited(null, null);
            }
        }

        /// <summary>
        /// Closing the window ends ShowDialog in Show; a failed unpack is logged and shown first.
        /// </summary>
        void bgwork_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            timer.Stop();
            if (e.Error != null)
            {
                // Named after DoWork because the exception came from the unpack.
                string callingMethod = this.Name + ".bgwork_DoWork";
                CDELogging.CDELOG_WriteLogEntry(callingMethod, e.Error);
                ErrorDetails.Show(callingMethod + "\n" + e.Error);
            }
            this.Close();
        }

        /// <summary>
        /// A window closed early stops its timer, so no unpack starts later, and releases the
        /// downloader's process handle.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            timer.Stop();
            if (downloaderexe != null)
                downloaderexe.Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Extracts into the archive's own folder and skips any entry whose path would land outside
        /// it.
        /// </summary>
        void bgwork_DoWork(object sender, DoWorkEventArgs e)
        {
            using (Ionic.Utils.Zip.ZipFile zip = Ionic.Utils.Zip.ZipFile.Read(zipFile))
            {
                string targetDir = Path.GetDirectoryName(zipFile);
                foreach (ZipEntry z in zip)
                {
                    if (!IsInsideFolder(targetDir, z.FileName))
                    {
                        continue;
                    }
                    z.Extract(targetDir, true);
                }
            }

        }

        /// <summary>
        /// Resolves the entry against the base folder and checks that the full path still begins
        /// with it. The trailing separator keeps a sibling such as C:\pkg2 from matching C:\pkg. An
        /// entry ..\x.dll under C:\pkg resolves to C:\x.dll and is rejected. An empty base means
        /// the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
