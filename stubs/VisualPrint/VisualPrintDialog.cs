// Stand-in for the third-party WPF print component "VisualPrint" (its VisualPrintDialog), which no
// package registry serves. Written from DorraVex's calls: it prints the given visual through WPF's
// PrintDialog, scaled to the page width and split over as many pages as it needs.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VisualPrint
{
    public class VisualPrintDialog
    {
        private Visual visual;

        public VisualPrintDialog(Visual visual)
        {
            this.visual = visual;
        }

        /// <summary>
        /// Shows the printer dialog and prints the visual unless the user cancels.
        /// </summary>
        public void ShowDialog()
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() != true)
            {
                return;
            }

            Size pageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            printDialog.PrintDocument(new VisualPaginator(visual, pageSize), "DorraVex");
        }

        /// <summary>
        /// Pages of the visual: each page shows the next strip of it, drawn through a VisualBrush.
        /// </summary>
        private class VisualPaginator : DocumentPaginator
        {
            private const double PAGE_MARGIN = 48;

            private Visual visual;
            private Size pageSize;
            private Size visualSize;
            private double scale;

            public VisualPaginator(Visual visual, Size pageSize)
            {
                this.visual = visual;
                this.pageSize = pageSize;

                // A visual built only for printing has no layout yet: lay it out to the page width.
                UIElement element = visual as UIElement;
                if (element != null && VisualTreeHelper.GetParent(element) == null)
                {
                    element.Measure(new Size(pageSize.Width - 2 * PAGE_MARGIN, double.PositiveInfinity));
                    element.Arrange(new Rect(element.DesiredSize));
                    element.UpdateLayout();
                }

                if (element != null)
                {
                    visualSize = element.RenderSize;
                }
                else
                {
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);
                    visualSize = new Size(bounds.Right, bounds.Bottom);
                }

                scale = Math.Min(1.0, (pageSize.Width - 2 * PAGE_MARGIN) / visualSize.Width);
            }

            private double ContentHeightPerPage
            {
                get { return pageSize.Height - 2 * PAGE_MARGIN; }
            }

            public override DocumentPage GetPage(int pageNumber)
            {
                DrawingVisual page = new DrawingVisual();
                using (DrawingContext dc = page.RenderOpen())
                {
                    dc.PushClip(new RectangleGeometry(new Rect(PAGE_MARGIN, PAGE_MARGIN, pageSize.Width - 2 * PAGE_MARGIN, ContentHeightPerPage)));
                    dc.PushTransform(new TranslateTransform(PAGE_MARGIN, PAGE_MARGIN - pageNumber * ContentHeightPerPage));
                    dc.PushTransform(new ScaleTransform(scale, scale));
                    VisualBrush brush = new VisualBrush(visual);
                    brush.ViewboxUnits = BrushMappingMode.Absolute;
                    brush.Viewbox = new Rect(visualSize);
                    dc.DrawRectangle(brush, null, new Rect(visualSize));
                }
                return new DocumentPage(page, pageSize, new Rect(pageSize), new Rect(pageSize));
            }

            public override bool IsPageCountValid
            {
                get { return true; }
            }

            public override int PageCount
            {
                get { return Math.Max(1, (int)Math.Ceiling(visualSize.Height * scale / ContentHeightPerPage)); }
            }

            public override Size PageSize
            {
                get { return pageSize; }
                set { pageSize = value; }
            }

            public override IDocumentPaginatorSource Source
            {
                get { return null; }
            }
        }
    }
}
