/*
 * Shows a window with a message and one of three icons loaded from application resources, and
 * closes when OK is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net.Cache;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for InstallPackageResultDialog.xaml
    /// </summary>
    public partial class InstallPackageResultDialog : Window
    {
        /// <summary>
        /// Selects which bundled image the message constructor loads as the icon.
        /// </summary>
        public enum MessageIcon
        {
            Check,
            Warning,
            Error
        }
        /// <summary>
        /// Sets no message or icon from code.
        /// </summary>
        public InstallPackageResultDialog()
        {
            InitializeComponent();
        }
        public InstallPackageResultDialog(MessageIcon icon, string message)
        {
            InitializeComponent();
            txtMessage.Text = message;
            Uri iconUri = null;
            // Each icon value maps to a pack URI that names an image resource built into the
            // application assembly.
            switch (icon)
            {
                case MessageIcon.Check:
                    iconUri = new Uri(@"pack://application:,,,/Resources/check.png", UriKind.Absolute);
                    break;
                case MessageIcon.Warning:
                    iconUri = new Uri(@"pack://application:,,,/Resources/warning2.png", UriKind.Absolute);
                    break;
                case MessageIcon.Error:
                    iconUri = new Uri(@"pack://application:,,,/Resources/error.png", UriKind.Absolute);
                    break;
            }
            // The icon is fixed at 48 by 48, and UniformToFill scales the image to cover that box,
            // cropping it if its aspect ratio differs.
            imgIcon.Width = 48;
            imgIcon.Height = 48;
            imgIcon.Source = new BitmapImage(iconUri, null);
            imgIcon.Stretch = Stretch.UniformToFill;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
