using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace NetShop.Common
{
    /// <summary>
    /// Draws a text mark on a picture.
    /// </summary>
    public static class WaterRemark
    {
        /// <summary>
        /// Writes the picture with the text drawn on it to destFile. The text is drawn at (x, y) from
        /// the upper left corner (position 0, the only one drawn here) in the given font and colour,
        /// with the alpha 255 - transparency. Gives false and the reason in msg when it fails.
        /// </summary>
        public static bool DrawTextWaterReMark(string srcFile, string text, bool bold, bool italic,
            bool underline, bool strikeout, int position, string fontName, int fontSize, Color color,
            int x, int y, int transparency, string destFile, bool overwrite, out string msg)
        {
            msg = null;
            try
            {
                FontStyle style = FontStyle.Regular;
                if (bold) style |= FontStyle.Bold;
                if (italic) style |= FontStyle.Italic;
                if (underline) style |= FontStyle.Underline;
                if (strikeout) style |= FontStyle.Strikeout;
                using (Stream srcStream = File.OpenRead(srcFile))
                using (Image src = Image.FromStream(srcStream))
                using (Bitmap bmp = new Bitmap(src.Width, src.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font font = new Font(fontName, fontSize, style))
                using (Brush brush = new SolidBrush(Color.FromArgb(255 - Math.Max(0, Math.Min(255, transparency)), color)))
                {
                    g.DrawImage(src, 0, 0, src.Width, src.Height);
                    g.DrawString(text, font, brush, x, y);
                    using (Stream dest = File.Create(destFile)) bmp.Save(dest, ImageFormat.Jpeg);
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }
    }
}
