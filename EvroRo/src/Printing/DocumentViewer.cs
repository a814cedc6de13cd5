using System.Windows.Controls;
using System.Windows.Media;

namespace EvroRo.Printing
{
    /// <summary>
    /// Prints a visual through the print dialog and tells the viewers that a print was sent, so
    /// they can close.
    /// </summary>
    public static class DocumentViewer
    {
        public delegate void PrintingEvent();
        public static event PrintingEvent Printing;

        public static void PrintVisual(Visual visual, string description)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(visual, description);
                if (Printing != null)
                    Printing();
            }
        }
    }
}
