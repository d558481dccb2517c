/*
 * Prints a list of pages, one Page per printed sheet. The next field indexes the page to draw;
 * OnBeginPrint resets it so each print run starts at the first page. OnPrintPage draws the title,
 * the head lines, the shared header row, the data rows in equal-width boxes and the foot lines,
 * moving a y position down the margin bounds. y is never compared with the bottom margin, so each
 * Page must fit on its sheet.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace NetShop.Client.View
{
    /// <summary>
    /// Prints pages of a list (delivery notes, goods lists): each page a title, lines above, the
    /// rows under the column headers, and lines below.
    /// </summary>
    public class TablePrintDocument : PrintDocument
    {
        /// <summary>
        /// One printed page.
        /// </summary>
        public class Page
        {
            /// <summary>
            /// Title is drawn in the large font. Head and Foot hold one text line each, and each
            /// Rows entry holds one cell per header column.
            /// </summary>
            public string Title;
            public List<string> Head = new List<string>();
            public List<string[]> Rows = new List<string[]>();
            public List<string> Foot = new List<string>();
        }

        private readonly string[] headers;
        private readonly List<Page> pages;
        private readonly Font titleFont = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold);
        private readonly Font font = new Font(FontFamily.GenericSansSerif, 9);
        /// <summary>
        /// Index of the next page to print, advanced once per OnPrintPage call.
        /// </summary>
        private int next;

        public TablePrintDocument(string name, string[] headers, List<Page> pages)
        {
            DocumentName = name;
            this.headers = headers;
            this.pages = pages;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            next = 0;
            base.OnBeginPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            // With an empty page list the first call draws nothing, next becomes 1 and
            // HasMorePages is false, so one blank sheet prints.
            if (next < pages.Count)
            {
                Page page = pages[next];
                Graphics g = e.Graphics;
                Rectangle area = e.MarginBounds;
                float y = area.Top;
                g.DrawString(page.Title, titleFont, Brushes.Black, area.Left, y);
                y += titleFont.GetHeight(g) + 8;
                foreach (string line in page.Head)
                {
                    g.DrawString(line, font, Brushes.Black, area.Left, y);
                    y += font.GetHeight(g) + 2;
                }
                y += 6;
                // Columns share the margin width equally, so 650 units of width and 5 headers give
                // columns 130 wide.
                float width = area.Width / (float)headers.Length;
                // Each table row is one font line plus 6 units, the room DrawRow's 3-unit top
                // inset needs.
                float rowHeight = font.GetHeight(g) + 6;
                DrawRow(g, headers, area.Left, y, width, rowHeight);
                y += rowHeight;
                foreach (string[] cells in page.Rows)
                {
                    DrawRow(g, cells, area.Left, y, width, rowHeight);
                    y += rowHeight;
                }
                y += 6;
                foreach (string line in page.Foot)
                {
                    g.DrawString(line, font, Brushes.Black, area.Left, y);
                    y += font.GetHeight(g) + 2;
                }
            }
            next++;
            // Printing stops after the sheet whose index reaches the page count.
            e.HasMorePages = next < pages.Count;
        }

        /// <summary>
        /// Draws one grey box per cell, side by side from left, with the text inset 2 units from
        /// each side and 3 from the top. The text wraps inside the box and is cut off at its edge.
        /// A row with more cells than headers runs past the right margin.
        /// </summary>
        private void DrawRow(Graphics g, string[] cells, float left, float top, float width, float height)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                RectangleF box = new RectangleF(left + i * width, top, width, height);
                g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
                g.DrawString(cells[i], font, Brushes.Black, new RectangleF(box.X + 2, box.Y + 3, box.Width - 4, box.Height - 4));
            }
        }
    }
}
