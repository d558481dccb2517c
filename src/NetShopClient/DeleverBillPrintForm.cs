/*
 * Loads one courier bill, its goods and the sender address when the form opens, and builds a print
 * preview of the goods list on demand. OnFormLoad fills the shared fields bill, goods, settings
 * and address, and Preview reads them, so Preview does nothing until a bill row has loaded. Each
 * goods row gets a short title, matched by product name against the order's product list. The
 * copies count and memo start from the saved print settings and go back to them through the
 * settings button; the print button prints whatever document the preview holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Prints the goods list (发货清单) of a courier bill: its goods with their short titles, the
    /// receiver and the sender, once for each copy of the user's print settings.
    /// </summary>
    public class DeleverBillPrintForm : Form
    {
        private readonly DeleverBillPrintController controller = new DeleverBillPrintController();
        private readonly int billId;
        /// <summary>
        /// The range 1 to 4 matches the four copy titles Preview picks from, so titles[copy] stays
        /// in bounds.
        /// </summary>
        private readonly NumericUpDown numCopies = new NumericUpDown { Minimum = 1, Maximum = 4, Width = 45 };
        private readonly TextBox txtMemo = new TextBox { Width = 240 };
        private readonly Label lblSender = new Label { Dock = DockStyle.Top, Height = 22 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly PrintPreviewControl preview = new PrintPreviewControl { Dock = DockStyle.Fill, Zoom = 0.5 };
        /// <summary>
        /// These four fields are set by OnFormLoad and read by Preview and SaveSettings; bill stays
        /// null if loading fails.
        /// </summary>
        private LogisiticsBillPrintSettingDTO settings;
        private DataRow bill;
        private DataRow address;
        private DataTable goods;

        public DeleverBillPrintForm(int billId)
        {
            this.billId = billId;
            Text = "打印发货清单";
            Width = 900;
            Height = 680;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSettings = new Button { Text = "保存设置", AutoSize = true };
            Button btnPreview = new Button { Text = "预览", AutoSize = true };
            btnSettings.Click += (s, e) => SaveSettings();
            btnPreview.Click += (s, e) => Preview();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // The print button prints preview.Document, which is set only when Preview runs.
            top.Controls.AddRange(new Control[] { new Label { Text = "联数", AutoSize = true }, numCopies, new Label { Text = "备注", AutoSize = true }, txtMemo, btnSettings, btnPreview, U.NewButton("打印", () => U.Print(this, preview.Document)) });
            Controls.Add(U.NewSplit(this, Orientation.Horizontal, 150, grid, preview));
            Controls.Add(lblSender);
            Controls.Add(top);
            Load += (s, e) => OnFormLoad();
        }

        private void OnFormLoad()
        {
            Exception ex = null;
            DataSet ds = null;
            controller.BindData(billId, ref ds, ref ex);
            // An error, or a bill id with no row, ends loading here with bill still null, so
            // Preview later returns at once.
            if (ex != null || ds.Tables["bill"].Rows.Count == 0)
            {
                MessageBox.Show(this, "绑定快递单详细信息时出错" + (ex == null ? "" : "：" + ex.Message));
                return;
            }
            bill = ds.Tables["bill"].Rows[0];
            controller.BindOrderGoodsList(billId, ref goods);
            List<LoginsiticsBillProDTO> titles = null;
            // The second overload looks up the order's products by order code and sysId; these
            // give the short titles matched below.
            controller.BindOrderGoodsList(DataConvert.ToString(bill["orderCode"]), ref titles, DataConvert.ToInt(bill["sysId"]));
            // The added column lets both the grid and the printed rows show the short title next
            // to each product.
            goods.Columns.Add("shortTitle");
            foreach (DataRow row in goods.Rows)
            {
                // Matching is by exact product name and the first hit wins; a product with no
                // match gets an empty short title.
                LoginsiticsBillProDTO title = titles.FirstOrDefault(t => t.ProductName == DataConvert.ToString(row["productName"]));
                row["shortTitle"] = title == null ? "" : title.ShortTitle;
            }
            grid.DataSource = goods;
            controller.OnGetSettings(ref settings, ref ex);
            if (settings != null)
            {
                // The saved count is clamped into the control's range, since setting a
                // NumericUpDown value outside Minimum and Maximum throws; for example 6 becomes 4
                // and 0 becomes 1.
                numCopies.Value = Math.Max(1, Math.Min(4, settings.PrintCopies));
                txtMemo.Text = settings.Memo;
            }
            DataTable dtAddress = null;
            controller.OnGetDeliveryAddress(DataConvert.ToString(bill["deliveryAddressId"]), DataConvert.ToString(bill["shopId"]), ref dtAddress, ref ex);
            // A missing table or one with no rows leaves address null, and the label then shows
            // the no-address text.
            address = dtAddress == null || dtAddress.Rows.Count == 0 ? null : dtAddress.Rows[0];
            lblSender.Text = "发货人：" + (address == null ? "未设置发货地址"
                : address["contact"] + "  " + address["mobile"] + " " + address["telephone"] + "  " + address["province"] + address["city"] + address["streetAddress"]);
        }

        private void SaveSettings()
        {
            // Without loaded settings there is no object to write the copies and memo back into.
            if (settings == null) return;
            settings.PrintCopies = (int)numCopies.Value;
            settings.Memo = txtMemo.Text;
            controller.OnWriteSettings(settings);
        }

        private void Preview()
        {
            if (bill == null) return;
            // Copy index 0 uses CopyTitle1, index 3 uses CopyTitle4.
            string[] titles = { settings.CopyTitle1, settings.CopyTitle2, settings.CopyTitle3, settings.CopyTitle4 };
            List<TablePrintDocument.Page> pages = new List<TablePrintDocument.Page>();
            // One page per copy, all with the same head, rows and memo; for 3 copies this gives
            // three pages titled with CopyTitle1 to CopyTitle3.
            for (int copy = 0; copy < numCopies.Value; copy++)
            {
                TablePrintDocument.Page page = new TablePrintDocument.Page { Title = "发货清单  " + titles[copy] };
                page.Head.Add("订单号：" + bill["orderCode"] + "    快递：" + bill["logisticsCompany"] + " " + bill["logisticsNo"]);
                page.Head.Add("收货人：" + bill["receiverName"] + "    电话：" + bill["receiverMobile"] + " " + bill["receiverPhone"]);
                page.Head.Add("地址：" + bill["receiverDistrict"] + " " + bill["receiverStreetAddress"]);
                // The sender line reuses the label text built at load time.
                page.Head.Add(lblSender.Text);
                foreach (DataRow row in goods.Rows)
                {
                    // The order of these column names must match the header array passed to
                    // TablePrintDocument below.
                    page.Rows.Add(new[] { "productName", "shortTitle", "productSellProperty", "skuOuterCode", "nums", "price" }.Select(c => DataConvert.ToString(row[c])).ToArray());
                }
                page.Foot.Add(txtMemo.Text);
                pages.Add(page);
            }
            preview.Document = new TablePrintDocument("发货清单", new[] { "商品名称", "简称", "销售属性", "商家编码", "数量", "单价" }, pages);
            // InvalidatePreview makes the control render the pages of the new document.
            preview.InvalidatePreview();
        }
    }
}
