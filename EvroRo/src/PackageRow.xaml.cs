/*
 * Renders one package download job as a list row whose caption, status text, progress bar, icon
 * and buttons follow the job's fields. The owner sets the job fields, calls Initialize once the
 * row is built and UpdateState after each change; setting IsLocked also refreshes it. Each route
 * runs updateSelf, which picks the status text and the enabled buttons from JobState and JobError.
 * It then asks SetImageState for an icon, which swaps the bitmap and starts or stops the sbPulse
 * storyboard.
 */
using EvroRo.PackageTransfer;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for PackageRow.xaml
    /// </summary>
    public partial class PackageRow : UserControl, IDisposable
    {
        /// <summary>
        /// When true, updateSelf disables both buttons whatever the job state.
        /// </summary>
        private bool isLocked = false;
        public Guid PackageUID { get; set; }
        public EPackageType PackageType { get; set; }
        public string JobName { get; set; }
        public EJobState JobState { get; set; }
        public long JobProgress { get; set; }
        public string JobError { get; set; }

        /// <summary>
        /// Suspended and Failed pulse; Downloading and Transferred stand still.
        /// </summary>
        private enum ImageState
        {
            Downloading,
            Transferred,
            Suspended,
            Failed
        }

        /// <summary>
        /// Loaded once per row, so SetImageState can compare imgState.Source against these same
        /// instances.
        /// </summary>
        private BitmapImage bmpInfo = new BitmapImage(new Uri("pack://application:,,,/Resources/information16.png"));
        private BitmapImage bmpDown = new BitmapImage(new Uri("pack://application:,,,/Resources/download16.png"));
        private BitmapImage bmpWarn = new BitmapImage(new Uri("pack://application:,,,/Resources/warning16.png"));
        private BitmapImage bmpDone = new BitmapImage(new Uri("pack://application:,,,/Resources/check16.png"));

        /// <summary>
        /// The fields are stored before InitializeComponent, but no text or button state is shown
        /// until Initialize or UpdateState runs; only the download icon is set here.
        /// </summary>
        public PackageRow(Guid packageUid, EPackageType packageType, string jobName, EJobState jobState, long progress)
        {
            PackageUID = packageUid;
            PackageType = packageType;
            JobName = jobName;
            JobState = jobState;
            JobProgress = progress;
            InitializeComponent();
            SetImageState(ImageState.Downloading);
        }
        public bool IsLocked
        {
            get { return isLocked; }
            set {
                isLocked = value;
                updateSelf();
            }
        }
        /// <summary>
        /// Acts only when the icon would change, so repeated refreshes in one state don't restart
        /// the pulse. Example: two UpdateState calls while Failed begin the storyboard once.
        /// </summary>
        private void SetImageState(ImageState state)
        {
            switch (state)
            {
                case ImageState.Downloading:
                    if (imgState.Source != bmpDown)
                    {
                        PulseStoryboard.Stop();
                        imgState.Source = bmpDown;
                    }
                    break;
                case ImageState.Transferred:
                    if (imgState.Source != bmpDone)
                    {
                        PulseStoryboard.Stop();
                        imgState.Source = bmpDone;
                    }
                    break;
                case ImageState.Suspended:
                    if (imgState.Source != bmpInfo)
                    {
                        PulseStoryboard.Begin();
                        imgState.Source = bmpInfo;
                    }
                    break;
                case ImageState.Failed:
                    if (imgState.Source != bmpWarn)
                    {
                        PulseStoryboard.Begin();
                        imgState.Source = bmpWarn;
                    }
                    break;
            }
        }
        public void Initialize()
        {
            updateSelf();
        }

        public void Dispose()
        {
        }
        /// <summary>
        /// Looked up by key on each access; the sbPulse entry has to exist, since SetImageState
        /// calls Begin and Stop on it directly.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard PulseStoryboard
        {
            get
            {
                return (System.Windows.Media.Animation.Storyboard)this.Resources["sbPulse"];
            }
        }
        public void UpdateState()
        {
            updateSelf();
        }
        private void updateSelf()
        {
            textBlockName.Text = JobName;
            progressBar1.Value = JobProgress;
            if (isLocked)
            {
                btnCancel.IsEnabled = false;
                btnInstall.IsEnabled = false;
            }
            else
            {
                // Cancel is offered in every listed state but not DownloadQueued; Install only
                // once the transfer is complete.
                btnCancel.IsEnabled = (JobState == EJobState.Failed || JobState == EJobState.Downloading || JobState == EJobState.TransferComplete || JobState == EJobState.Installing || JobState == EJobState.Installed);
                btnInstall.IsEnabled = (JobState == EJobState.TransferComplete);
            }

            // Reset each time, so red bold text from a failed or suspended refresh does not carry
            // over.
            textBlockVersion.Foreground = Brushes.White;
            textBlockVersion.FontWeight = FontWeights.Normal;
            switch (JobState)
            {
                case EJobState.Failed:
                    textBlockVersion.Text = "Download Failed";
                    textBlockVersion.Foreground = Brushes.Red;
                    textBlockVersion.FontWeight = FontWeights.Bold;
                    imgState.ToolTip = this.JobError;
                    SetImageState(ImageState.Failed);
                    break;
                case EJobState.DownloadQueued:
                case EJobState.Downloading:
                    // A queued or downloading job that carries an error message is shown as
                    // suspended, with the message as the icon's tooltip.
                    if (JobError != null)
                    {
                        textBlockVersion.Text = "Suspended";
                        textBlockVersion.Foreground = Brushes.Red;
                        textBlockVersion.FontWeight = FontWeights.Bold;
                        imgState.ToolTip = this.JobError;
                        SetImageState(ImageState.Suspended);
                    }
                    else
                    {
                        // Example: progress 0 reads Queued, progress 35 reads Downloading.
                        textBlockVersion.Text = (JobProgress <= 0) ? "Queued" : "Downloading";
                        SetImageState(ImageState.Downloading);
                    }
                    break;
                case EJobState.TransferComplete:
                    textBlockVersion.Text = "Downloaded";
                    SetImageState(ImageState.Transferred);
                    break;
                // Installing keeps the check icon from the finished transfer. States with no case
                // here, such as Installed, keep the text and icon of the last refresh.
                case EJobState.Installing:
                    textBlockVersion.Text = "Installing";
                    SetImageState(ImageState.Transferred);
                    break;
            }
        }
    }
}
