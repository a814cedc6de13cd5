/*
 * Wraps a flow document's own paginator for printing and forwards page count, page size and source
 * to it. GetPage fetches each inner page and returns a new page whose visual draws a one-line
 * header above the content, keeping the inner page's size and boxes.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvroRo
{
    /// <summary>
    /// Pages of a flow document with the document's title and the page number written above the
    /// content, for printing.
    /// </summary>
    public class HeaderedFlowDocumentPaginator : DocumentPaginator
    {
        private readonly DocumentPaginator flowDocumentPaginator;
        private readonly string title;

        public HeaderedFlowDocumentPaginator(FlowDocument document)
        {
            // FlowDocument implements IDocumentPaginatorSource explicitly, so this cast is how its
            // paginator is reached.
            flowDocumentPaginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
            // The title is fixed here and is never taken from the document.
            title = "User Training Summary Report";
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = flowDocumentPaginator.GetPage(pageNumber);

            ContainerVisual pageVisual = new ContainerVisual();
            DrawingVisual header = new DrawingVisual();
            using (DrawingContext context = header.RenderOpen())
            {
                // pageNumber is zero-based, so page 0 prints as "Page 1".
                FormattedText text = new FormattedText(title + " - Page " + (pageNumber + 1),
                    CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 11, Brushes.Black);
                context.DrawText(text, new Point(40, 15));
            }
            pageVisual.Children.Add(header);
            // The header is added first, so the page visual is drawn after it and lies on top
            // wherever the two overlap.
            pageVisual.Children.Add(page.Visual);

            return new DocumentPage(pageVisual, page.Size, page.BleedBox, page.ContentBox);
        }

        public override bool IsPageCountValid
        {
            get { return flowDocumentPaginator.IsPageCountValid; }
        }

        public override int PageCount
        {
            get { return flowDocumentPaginator.PageCount; }
        }

        public override Size PageSize
        {
            get { return flowDocumentPaginator.PageSize; }
            // Setting the size forwards to the inner paginator, which lays the pages out again at
            // that size.
            set { flowDocumentPaginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return flowDocumentPaginator.Source; }
        }
    }
}
