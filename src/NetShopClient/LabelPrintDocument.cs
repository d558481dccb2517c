using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using CommonUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Prints courier labels, one a page: each row of the label table through the fields of a
    /// template (name, fieldName, posX, posY, width, height in millimetres; a field whose column the
    /// table lacks prints its remark).
    /// </summary>
    public class LabelPrintDocument : PrintDocument
    {
        private readonly DataTable rows;
        private readonly DataTable items;
        private readonly Font font = new Font(FontFamily.GenericSansSerif, 9);
        private int next;

        public LabelPrintDocument(DataTable rows, DataTable items, int widthMm, int heightMm)
        {
            this.rows = rows;
            this.items = items;
            DocumentName = "快递单";
            DefaultPageSettings.PaperSize = new PaperSize("快递单", Mm(widthMm), Mm(heightMm));
            DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
        }

        /// <summary>
        /// Millimetres in hundredths of an inch, the unit of the page.
        /// </summary>
        private static int Mm(int mm)
        {
            return (int)(mm * 100 / 25.4);
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            next = 0;
            base.OnBeginPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            if (next < rows.Rows.Count)
            {
                DataRow row = rows.Rows[next];
                foreach (DataRow item in items.Rows)
                {
                    string field = DataConvert.ToString(item["fieldName"]);
                    string text = rows.Columns.Contains(field) ? DataConvert.ToString(row[field]) : DataConvert.ToString(item["remark"]);
                    RectangleF box = new RectangleF(Mm(DataConvert.ToInt(item["posX"])), Mm(DataConvert.ToInt(item["posY"])),
                        Mm(DataConvert.ToInt(item["width"])), Mm(DataConvert.ToInt(item["height"])));
                    e.Graphics.DrawString(text, font, Brushes.Black, box);
                }
            }
            next++;
            e.HasMorePages = next < rows.Rows.Count;
        }
    }
}
