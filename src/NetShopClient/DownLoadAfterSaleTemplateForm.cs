/*
 * Lets the user pick a shop, download that shop's after-sale templates through the download
 * service, and see the templates stored for it. The grid is refreshed when the shop changes and
 * after every download attempt, whether it succeeded or failed, and shows only the code and name
 * columns.
 */
using System;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Downloads a shop's after-sale templates from its platform and lists them.
    /// </summary>
    public class DownLoadAfterSaleTemplateForm : Form
    {
        private readonly DownLoadAfterSaleTemplateController controller = new DownLoadAfterSaleTemplateController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };

        public DownLoadAfterSaleTemplateForm()
        {
            Text = "下载售后模板";
            Width = 480;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            Button btnDownload = new Button { Text = "下载", AutoSize = true };
            btnDownload.Click += (s, e) => Download();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, btnDownload });
            GridHeaders.Apply(grid, "code", "编号", "name", "售后模板");
            Controls.Add(grid);
            Controls.Add(top);
            // Shops are bound before the change handler is attached, so the first listing comes
            // from the explicit ShowTemplates call below.
            U.Bind(cboShop, controller.GetAllShopInfo(), "name", "id");
            cboShop.SelectedIndexChanged += (s, e) => ShowTemplates();
            ShowTemplates();
        }

        private int ShopId
        {
            get { return DataConvert.ToInt(cboShop.SelectedValue); }
        }

        private void Download()
        {
            // A shop id of zero or less is treated as no shop chosen, and nothing is downloaded.
            if (ShopId <= 0) return;
            try
            {
                int count = new NetShop.Client.Service.DownloadAfterSaleTemplateService().DownloadAfterSaleTemplate(ShopId);
                MessageBox.Show(this, "已下载 " + count + " 个售后模板");
            }
            catch (Exception ex)
            {
                controller.WriteLog(ex, "下载售后模板失败");
                MessageBox.Show(this, "下载售后模板失败：" + ex.Message);
            }
            ShowTemplates();
        }

        private void ShowTemplates()
        {
            // DefaultView.ToTable with false copies just the code and name columns and keeps
            // duplicate rows; without a shop the grid is cleared.
            grid.DataSource = ShopId > 0 ? new ShopController().OnGetAfterSaleTemplate(ShopId).DefaultView.ToTable(false, "code", "name") : null;
        }
    }
}
