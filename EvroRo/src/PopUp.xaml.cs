/*
 * Shows a topmost modal message window inset inside the Portal window: 30 units down, 10 in, 20
 * narrower and 40 shorter. It closes after a delay or when its button is pressed. ShowPopUp stores
 * the message and delay before ShowDialog because Window_Loaded reads them to fill the text and
 * start a Windows Forms timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
namespace EvroRo
{
    /// <summary>
    /// Interaction logic for PopUp.xaml
    /// </summary>
    public partial class PopUp : Window
    {
        protected string _message;
        protected int _waitMS;
        private Timer timer;

        public PopUp()
        {
            InitializeComponent();
        }

        public static void ShowPopUp(string message, int waitMS)
        {
            PopUp popUp = new PopUp();
            popUp._message = message;
            popUp._waitMS = waitMS;
            popUp.Topmost = true;
            Portal portal = Portal.thisPortal;
            popUp.Top = portal.Top + 30;
            popUp.Left = portal.Left + 10;
            popUp.Width = portal.Width - 20;
            popUp.Height = portal.Height - 40;
            popUp.ShowDialog();
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockPopUp.Text= _message;
            timer = new Timer();
            timer.Tick += new EventHandler(timer_Tick);
            // The interval is in milliseconds and must be at least 1, or the Windows Forms timer
            // throws.
            timer.Interval = _waitMS;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopping first prevents further ticks after closing.
            timer.Stop();
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            Close();
        }
    }
}
