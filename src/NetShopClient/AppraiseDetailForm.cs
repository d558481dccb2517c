/*
 * Shows the rating of one order product in a read-only window. The constructor fills one DTO
 * through three controller calls in turn, and each call takes the DTO that the previous call
 * returned. It then shows the photo and a text block. The rating level and bad-review reason in
 * that text are turned into display names through the two lookup tables that the first call fills.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// The rating of one order product, with the product's picture.
    /// </summary>
    public class AppraiseDetailForm : Form
    {
        public AppraiseDetailForm(int orderProductId, int sysId)
        {
            Text = "评价详情";
            Width = 460;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            PictureBox picture = new PictureBox { Dock = DockStyle.Left, Width = 160, SizeMode = PictureBoxSizeMode.Zoom };
            Label info = new Label { Dock = DockStyle.Fill };
            Controls.Add(info);
            Controls.Add(picture);
            AppraiseDetailController controller = new AppraiseDetailController();
            DataTable reasons = null, levels = null;
            AppraiseDetailDTO dto = new AppraiseDetailDTO { OrderProductId = orderProductId };
            Exception ex = null;
            // One exception variable is passed to all three loads and checked only once, after the
            // last of them; the text block is built whether or not a load failed.
            controller.OnLoad(sysId, ref reasons, ref levels, ref dto, ref ex);
            controller.OnLoadAppraiseProduct(dto, ref dto, ref ex);
            controller.OnLoadPhoto(dto, ref dto, ref ex);
            if (ex != null) MessageBox.Show(this, ex.Message);
            if (dto.Photo != null)
            {
                // Bytes that are not a readable image make Image.FromStream throw
                // ArgumentException, which is swallowed so the picture box stays empty.
                try { picture.Image = Image.FromStream(new MemoryStream(dto.Photo)); }
                catch (ArgumentException) { }
            }
            info.Text = "商品：" + dto.ProductName + Environment.NewLine + "单价：" + dto.Price + Environment.NewLine
                + "评价：" + ShownName(levels, dto.AppraiseLevel) + Environment.NewLine + "差评原因：" + ShownName(reasons, dto.BadReason) + Environment.NewLine
                + "内容：" + dto.Content + Environment.NewLine + "时间：" + dto.AppraiseTime;
        }

        private static string ShownName(DataTable dt, string value)
        {
            // Finds the row whose "value" equals the stored code; with a null table or no matching
            // row the code itself is shown, so a level "3" with no row of value "3" prints "3".
            DataRow row = dt == null ? null : dt.Rows.Cast<DataRow>().FirstOrDefault(r => DataConvert.ToString(r["value"]) == value);
            return row == null ? value : DataConvert.ToString(row["name"]);
        }
    }
}
