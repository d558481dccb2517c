/*
 * Lets the user pick a shop, download its delivery and return addresses or its freight templates
 * through two services, and then shows the shop's stored addresses and templates in two grids
 * split one above the other. Each service returns a count, which is shown in a message. A failed
 * download is logged through the presenter and its message shown. After every download, and
 * whenever the shop changes, ShowShop reloads both grids. With no shop chosen, both downloading
 * and showing are skipped.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.Service;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopClientService;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Downloads a shop's delivery and return addresses and its freight templates from its
    /// platform, and shows what the shop then has.
    /// </summary>
    public class DownloadShipAddressForm : Form, IDownloadShipAddressView
    {
        private readonly DownloadShipAddressPresenter presenter;
        private readonly ShopController shopController = new ShopController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
        private readonly DataGridView gridAddresses = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly DataGridView gridTemplates = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };

        public DownloadShipAddressForm()
        {
            // Here the presenter is used only to log download errors.
            presenter = new DownloadShipAddressPresenter(this);
            Text = "下载地址和运费模板";
            Width = 860;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            Button btnAddress = new Button { Text = "下载发货/退货地址", AutoSize = true };
            Button btnTemplate = new Button { Text = "下载运费模板", AutoSize = true };
            // The lambda reads ShopId when clicked, so it downloads for the shop chosen at that
            // moment.
            btnAddress.Click += (s, e) => Download("地址", () => new DownloadShipAddressService().DownloadShipAddress(ShopId));
            btnTemplate.Click += (s, e) => Download("运费模板", () => new DownloadShipTemplateService().DownloadShipTemplate(ShopId));
            cboShop.SelectedIndexChanged += (s, e) => ShowShop();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, btnAddress, btnTemplate });
            Controls.Add(U.NewSplit(this, Orientation.Horizontal, 220, gridAddresses, gridTemplates));
            Controls.Add(top);
            Load += (s, e) =>
            {
                U.Bind(cboShop, shopController.GetAllShopInfo(), "name", "id");
            };
        }

        private int ShopId
        {
            get { return DataConvert.ToInt(cboShop.SelectedValue); }
        }

        /// <summary>
        /// what names the content in the messages; download returns the count, e.g. 3 shows "已下载 3
        /// 个地址".
        /// </summary>
        private void Download(string what, Func<int> download)
        {
            // 0 means no shop is chosen.
            if (ShopId == 0) return;
            try
            {
                MessageBox.Show(this, "已下载 " + download() + " 个" + what);
            }
            catch (Exception ex)
            {
                presenter.WriteLog(ex, "下载" + what + "出错");
                MessageBox.Show(this, "下载" + what + "出错：" + ex.Message);
            }
            // Runs after success and after failure alike, so the grids always match what is
            // stored.
            ShowShop();
        }

        private void ShowShop()
        {
            if (ShopId == 0) return;
            DataTable districts;
            // The shop's sysId is read from its entity for the address lookup; the districts table
            // that comes back is not used.
            gridAddresses.DataSource = shopController.GetDeliveryAddress(ShopId, shopController.GetShopEntityByShopId(ShopId).GetInt("sysId"), out districts);
            gridTemplates.DataSource = shopController.OnGetShipTpl(ShopId);
        }
    }
}
