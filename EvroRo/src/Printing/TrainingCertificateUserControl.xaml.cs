using System.Windows;
using System.Windows.Controls;

namespace EvroRo.Printing
{
    /// <summary>
    /// Interaction logic for TrainingCertificateUserControl.xaml: a training certificate that
    /// prints itself; in trial mode it carries a mark that it is not valid for reporting.
    /// </summary>
    public partial class TrainingCertificateUserControl : UserControl
    {
        public TrainingCertificateUserControl()
        {
            InitializeComponent();
        }

        public void SetCertificateValues(string courseTitle, string moduleTitle, string duration, string userName, string score, string organization, string date, bool isTrialMode)
        {
            textCourse.Text = courseTitle;
            textModule.Text = moduleTitle;
            textDuration.Text = "Duration: " + duration;
            textUser.Text = userName;
            textScore.Text = "Score: " + score;
            textOrganization.Text = organization;
            textDate.Text = "Date: " + date;
            textTrial.Visibility = isTrialMode ? Visibility.Visible : Visibility.Collapsed;
        }

        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            DocumentViewer.PrintVisual(borderCertificate, "Training Certificate");
        }
    }
}
