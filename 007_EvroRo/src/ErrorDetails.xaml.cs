using System.Windows;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for ErrorDetails.xaml: a window with the text of an error.
    /// </summary>
    public partial class ErrorDetails : Window
    {
        public ErrorDetails()
        {
            InitializeComponent();
        }

        public static void Show(string details)
        {
            ErrorDetails window = new ErrorDetails();
            window.textBoxDetails.Text = details;
            window.ShowDialog();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
