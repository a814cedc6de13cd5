/*
 * Displays a training certificate inside a popup the caller supplies, blurring the element behind
 * it and animating the panel in and out. Show reuses one static viewer, fills it with a new
 * certificate control, then SetPopup attaches it to the popup and opens it. Opening starts the
 * blur and the expand-in animation. The close button plays expand-out, whose end closes the popup;
 * a print request closes it at once. Closing disposes the blur, clears the popup grid and removes
 * the handlers SetPopup added.
 */
using EvroRo.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace EvroRo
{
    /// <summary>
    /// Interaction logic for PrintViewer.xaml
    /// </summary>
    public partial class PrintViewer : System.Windows.Controls.UserControl
    {
        private Popup parentPopup;
        private UIElement uiparent;
        private BlurThis blurParent = null;
        private Grid parentPopupGrid;
        /// <summary>
        /// Kept as fields so the same handler instances added in SetPopup can be removed in
        /// parentPopup_Closed.
        /// </summary>
        private System.EventHandler popupOpen;
        private System.EventHandler popupClose;
        private Printing.TrainingCertificateUserControl printcert;
        Storyboard animationExpandIn = null;
        Storyboard animationExpandOut = null;

        public PrintViewer()
        {
            InitializeComponent();
            popupOpen = new System.EventHandler(parentPopup_Opened);
            popupClose = new System.EventHandler(parentPopup_Closed);
            // A static event; since Show reuses one instance, this handler is added once.
            Printing.DocumentViewer.Printing += new Printing.DocumentViewer.PrintingEvent(DocumentViewer_Printing);
            animationExpandIn = AnimationHelper.CreateExpandIn();
            animationExpandOut = AnimationHelper.CreateExpandOut();
            animationExpandOut.Completed += new EventHandler(animationExpandOut_Completed);
        }

        void DocumentViewer_Printing()
        {
            parentPopup.IsOpen = false;
        }

        private void animationExpandOut_Completed(object sender, EventArgs e)
        {
            parentPopup.IsOpen = false;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            animationExpandOut.Begin(borderContents);
        }

        /// <summary>
        /// One instance shared by every Show call.
        /// </summary>
        private static PrintViewer printit = null;
        /// <summary>
        /// The popup's Tag must be a UIElement, whose rendered size the viewer copies. Its Child
        /// must be a Grid, whose old content this viewer replaces.
        /// </summary>
        public void SetPopup(Popup parent)
        {
            parentPopup = parent;
            parentPopup.Opened += popupOpen;
            parentPopup.Closed += popupClose;
            uiparent = (UIElement)parentPopup.Tag;
            this.Width = uiparent.RenderSize.Width;
            this.Height = uiparent.RenderSize.Height;
            // Caps the panel at 75% of the maximized screen height: 1040 pixels gives 780.
            borderContents.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight * 75 / 100;
            borderContents.Height = this.Height;
            parentPopupGrid = (Grid)parentPopup.Child;
            parentPopupGrid.Children.Clear();
            parentPopupGrid.Children.Add(this);
            parentPopup.IsOpen = true;
        }

        private void parentPopup_Opened(object sender, EventArgs e)
        {
            // Guard so a second Opened without a Closed in between doesn't stack another blur.
            if (blurParent == null)
            {
                blurParent = new BlurThis(uiparent, 500);
            }
            animationExpandIn.Begin(borderContents);
        }

        private void parentPopup_Closed(object sender, EventArgs e)
        {
            if (blurParent != null)
            {
                blurParent.Dispose();
            }
            blurParent = null;
            parentPopupGrid.Children.Clear();
            parentPopup.Opened -= popupOpen;
            parentPopup.Closed -= popupClose;
        }

        public void ShowPrintCert(string courseTitle, string moduleTitle, string duration, string userName, string score, string organization, string date, bool isTrialMode)
        {
            printcert = new Printing.TrainingCertificateUserControl();
            printcert.Margin = new Thickness(5);
            printcert.SetCertificateValues(courseTitle, moduleTitle, duration, userName, score, organization, date, isTrialMode);
            gridPrintControl.Children.Clear();
            gridPrintControl.Children.Add(printcert);
        }

        public static void Show(Popup container, string courseTitle, string moduleTitle, string duration, string userName, string score, string organization, string date, bool isTrialMode)
        {
            if (printit == null)
            {
                printit = new PrintViewer();
            }
            // The certificate is placed before SetPopup opens the popup, so it is already in place
            // when the expand-in animation starts.
            printit.ShowPrintCert(courseTitle, moduleTitle, duration, userName, score, organization, date, isTrialMode);
            printit.SetPopup(container);
        }
    }
}
