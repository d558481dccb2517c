/*
 * Maintains the shops: a grid of shops on the left, the fields and action buttons of the shop
 * being edited on the right, and tabs below listing that shop's addresses, templates, payment
 * order and warehouses. The shopId field holds the edited shop, with 0 meaning a new shop not yet
 * saved. ShowShop sets it, and save, delete, default values and downloads all read it. Choosing a
 * grid row loads that shop through the controller and ShowShop, and LoadShops refreshes the grid
 * and platform list after changes. Each button calls one ShopController method and reports the
 * result in a message box.
 */
using System;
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
    /// The shops: add, change and delete a shop, get its interface keys, its default values, its
    /// address library and the lists downloaded for it.
    /// </summary>
    public class ShopForm : Form
    {
        /// <summary>
        /// This one controller is also handed to ShopDefaultValueForm and ProgressForm.Run, so
        /// download settings set on it are seen there.
        /// </summary>
        private readonly ShopController controller = new ShopController();
        private readonly DataGridView gridShops = U.NewGrid();
        private readonly ComboBox cboSys = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtAccount = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtSellerId = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtAppKey = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtAppSecret = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtAwsSecret = new TextBox { Dock = DockStyle.Fill };
        /// <summary>
        /// The three checkboxes matter only when a new shop is saved: SaveShop passes them to
        /// CreateDownloadTaskAfterNewShop.
        /// </summary>
        private readonly CheckBox chkDlProduct = new CheckBox { Text = "下载商品", AutoSize = true, Checked = true };
        private readonly CheckBox chkDlOrder = new CheckBox { Text = "下载订单", AutoSize = true, Checked = true };
        private readonly CheckBox chkAutoOrder = new CheckBox { Text = "自动下载订单", AutoSize = true };
        private readonly DataGridView gridAddress = U.NewGrid();
        private readonly DataGridView gridShipTpl = U.NewGrid();
        private readonly DataGridView gridAfterSale = U.NewGrid();
        private readonly DataGridView gridPrecedence = U.NewGrid();
        private readonly DataGridView gridWareHouse = U.NewGrid();
        /// <summary>
        /// Zero means the fields describe a new shop, so saving inserts instead of updating.
        /// </summary>
        private int shopId;

        public ShopForm()
        {
            Text = "店铺管理";
            Width = 1000;
            Height = 680;
            StartPosition = FormStartPosition.CenterParent;

            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            U.AddRow(fields, "平台", cboSys, AnchorStyles.Left);
            U.AddRow(fields, "店铺名称", txtName, AnchorStyles.Left);
            U.AddRow(fields, "网店账号", txtAccount, AnchorStyles.Left);
            U.AddRow(fields, "店铺编号", txtSellerId, AnchorStyles.Left);
            U.AddRow(fields, "AppKey", txtAppKey, AnchorStyles.Left);
            U.AddRow(fields, "AppSecret", txtAppSecret, AnchorStyles.Left);
            U.AddRow(fields, "AwsSecret", txtAwsSecret, AnchorStyles.Left);
            FlowLayoutPanel checks = new FlowLayoutPanel { AutoSize = true };
            checks.Controls.AddRange(new Control[] { chkDlProduct, chkDlOrder, chkAutoOrder });
            U.AddRow(fields, "新店铺", checks, AnchorStyles.Left);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            // A blank DTO has Id 0, so the form switches to new-shop mode on platform 1.
            U.AddButton(buttons, "新建", () => ShowShop(new ShopDTO { SysId = 1 }));
            U.AddButton(buttons, "保存", () => SaveShop());
            U.AddButton(buttons, "删除", () => DeleteShop());
            // Checks only the typed name; nothing is saved.
            U.AddButton(buttons, "检查名称", () => MessageBox.Show(this, controller.CheckShopNameIsExists(txtName.Text) ? "店铺名称已存在" : "店铺名称可以使用"));
            U.AddButton(buttons, "自动获取接口", () => AutoGetApi());
            U.AddButton(buttons, "创建本地图片库", () => CreateLocalShop());
            U.AddButton(buttons, "默认值", () => EditDefaultValue());
            // The first argument becomes controller.ExcCode; the second is the name shown in
            // progress and result messages.
            U.AddButton(buttons, "下载天猫品牌", () => DownloadTmall("DoanloadBrand", "下载天猫品牌"));
            U.AddButton(buttons, "下载天猫产品", () => DownloadTmall("DoanloadProduct", "下载天猫产品"));
            Panel right = new Panel { Dock = DockStyle.Fill };
            // The fill panel is added before the bottom-docked buttons because WinForms docks from
            // the last-added control back, so the buttons claim their strip first.
            right.Controls.Add(fields);
            right.Controls.Add(buttons);

            FlowLayoutPanel addressButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            U.AddButton(addressButtons, "设为默认", () => MarkAddresses(true));
            U.AddButton(addressButtons, "取消默认", () => MarkAddresses(false));
            U.AddButton(addressButtons, "删除地址", () => DeleteAddresses());
            TabControl tabs = new TabControl { Dock = DockStyle.Bottom, Height = 240 };
            TabPage addressPage = new TabPage("地址库");
            addressPage.Controls.Add(gridAddress);
            addressPage.Controls.Add(addressButtons);
            tabs.TabPages.Add(addressPage);
            AddPage(tabs, "运费模板", gridShipTpl);
            AddPage(tabs, "售后模板", gridAfterSale);
            AddPage(tabs, "付款优先顺序", gridPrecedence);
            AddPage(tabs, "发货地", gridWareHouse);

            // FixedPanel.Panel2 keeps the right panel's width when the window is resized.
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel2 };
            split.Panel1.Controls.Add(gridShops);
            split.Panel2.Controls.Add(right);
            // As with the right panel, the fill control is added before the bottom-docked tabs.
            Controls.Add(split);
            Controls.Add(tabs);

            gridShops.SelectionChanged += (s, e) =>
            {
                // CurrentRow is null when the grid is empty or has just been cleared.
                if (gridShops.CurrentRow == null) return;
                ShopDTO dto = controller.OnGetShopInfo(DataConvert.ToInt(gridShops.CurrentRow.Cells["id"].Value));
                if (dto != null) ShowShop(dto);
            };
            Load += (s, e) =>
            {
                // Set in Load, once the split has its real width. For example, a width of 984
                // gives a distance of 564, leaving 420 pixels for the fields.
                split.SplitterDistance = split.Width - 420;
                LoadShops();
            };
        }

        private static void AddPage(TabControl tabs, string text, Control grid)
        {
            TabPage page = new TabPage(text);
            page.Controls.Add(grid);
            tabs.TabPages.Add(page);
        }

        /// <summary>
        /// Fills the platform list and the shop grid from one controller call. The grid gets a copy
        /// of only five columns, and an empty shop list opens a blank new shop. Rebinding the grid
        /// can raise SelectionChanged, which then shows the current row's shop.
        /// </summary>
        private void LoadShops()
        {
            DataTable sysInfo, shops;
            controller.LoadAllShopContainsLocalShop(out sysInfo, out shops);
            U.Bind(cboSys, sysInfo, "name", "id");
            // ToTable(false, ...) copies the listed columns and keeps duplicate rows.
            gridShops.DataSource = shops.DefaultView.ToTable(false, "id", "name", "sysId", "userName", "sellerId");
            // With no shops at all, the form opens ready to add the first one.
            if (shops.Rows.Count == 0) ShowShop(new ShopDTO { SysId = 1 });
        }

        /// <summary>
        /// Sets shopId before querying because every tab list is fetched by it. A new shop (id 0)
        /// queries each list with 0. The districts table returned with the addresses is not used
        /// here.
        /// </summary>
        private void ShowShop(ShopDTO dto)
        {
            shopId = dto.Id;
            cboSys.SelectedValue = dto.SysId;
            txtName.Text = dto.Name;
            txtAccount.Text = dto.UserName;
            txtSellerId.Text = dto.SellerId;
            txtAppKey.Text = dto.AppKey;
            txtAppSecret.Text = dto.AppSecret;
            txtAwsSecret.Text = dto.AwsSecret;
            DataTable districts;
            // The addresses are fetched by shop and by the DTO's platform, not by the platform
            // list's current choice.
            gridAddress.DataSource = controller.GetDeliveryAddress(shopId, dto.SysId, out districts);
            gridShipTpl.DataSource = controller.OnGetShipTpl(shopId);
            gridAfterSale.DataSource = controller.OnGetAfterSaleTemplate(shopId);
            gridPrecedence.DataSource = controller.OnGetPrecedence(shopId);
            gridWareHouse.DataSource = controller.OnGetWareHouse(shopId);
        }

        /// <summary>
        /// Reads the current choice in the platform list, which can differ from the saved shop's
        /// platform until the shop is saved.
        /// </summary>
        private int SysId
        {
            get { return DataConvert.ToInt(cboSys.SelectedValue); }
        }

        /// <summary>
        /// Rebuilds the shop from the fields and shopId. SaveShop sends it, and the address actions
        /// use it to redisplay without reloading.
        /// </summary>
        private ShopDTO Dto()
        {
            return new ShopDTO
            {
                Id = shopId,
                SysId = SysId,
                Name = txtName.Text,
                UserName = txtAccount.Text,
                SellerId = txtSellerId.Text,
                AppKey = txtAppKey.Text,
                AppSecret = txtAppSecret.Text,
                AwsSecret = txtAwsSecret.Text
            };
        }

        /// <summary>
        /// A null error means success. A new shop is inserted and then gets download tasks for its
        /// new id from the three checkboxes, and an existing shop is updated. The grid reloads only
        /// after a successful save.
        /// </summary>
        private void SaveShop()
        {
            string error;
            if (shopId == 0)
            {
                int newId;
                controller.SaveShop(Dto(), out error, out newId);
                if (error == null)
                {
                    controller.CreateDownloadTaskAfterNewShop(newId, SysId, chkDlProduct.Checked, chkDlOrder.Checked, chkAutoOrder.Checked);
                }
            }
            else
            {
                controller.OnUpdateShop(Dto(), out error);
            }
            MessageBox.Show(this, error ?? "保存成功");
            if (error == null) LoadShops();
        }

        private void DeleteShop()
        {
            // An unsaved shop has nothing to delete. Otherwise the user must confirm, with the
            // shop name in the question.
            if (shopId == 0) return;
            if (MessageBox.Show(this, "确定删除店铺“" + txtName.Text + "”？", "删除", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            controller.DelShop(shopId);
            LoadShops();
        }

        private void AutoGetApi()
        {
            // Platform 5 uses the Amazon lookup and every other platform the Taobao one, both
            // keyed by the account text.
            ShopDTO dto = SysId == 5 ? controller.AutoGetAmazonApi(txtAccount.Text) : controller.AutoGetTaobaoApi(txtAccount.Text);
            // A non-empty Remark is treated as a failure message, and the key fields are left
            // untouched.
            if (!string.IsNullOrEmpty(dto.Remark))
            {
                MessageBox.Show(this, dto.Remark);
                return;
            }
            txtAppKey.Text = dto.AppKey;
            txtAppSecret.Text = dto.AppSecret;
            txtAwsSecret.Text = dto.AwsSecret;
        }

        private void CreateLocalShop()
        {
            // Called with an empty DTO. True means it was created and false that it already
            // existed; either way the grid reloads so it is listed.
            bool created = controller.CreatLocalNetShop(new ShopDTO());
            MessageBox.Show(this, created ? "本地图片库已创建" : "本地图片库已存在");
            LoadShops();
        }

        private void EditDefaultValue()
        {
            // Needs a saved shop. The platform passed is the list's current choice, not
            // necessarily the saved one.
            if (shopId == 0) return;
            using (ShopDefaultValueForm form = new ShopDefaultValueForm(controller, shopId, SysId)) form.ShowDialog(this);
        }

        /// <summary>
        /// Sets the four task properties on the shared controller before ProgressForm.Run, which
        /// gets the controller and the shop id as its argument array. On failure the message shows
        /// result.Ex.Message.
        /// </summary>
        private void DownloadTmall(string excCode, string name)
        {
            if (shopId == 0) return;
            controller.ExcCode = excCode;
            controller.ExcName = name;
            controller.ExcText = "正在" + name;
            controller.AutoChangeProgerss = true;
            NetShop.Common.ExcResult result = ProgressForm.Run(this, controller, new object[] { shopId });
            MessageBox.Show(this, result.ExcSuc ? name + "完成" : name + "失败：" + result.Ex.Message);
        }

        private string SelectedAddressIds()
        {
            // Joins the "id" cells of the selected rows, so rows 3 and 7 give "3,7" and no
            // selection gives "".
            return string.Join(",", gridAddress.SelectedRows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells["id"].Value)));
        }

        private void MarkAddresses(bool flag)
        {
            controller.UpdateDeliveryAddress(SelectedAddressIds(), flag);
            // ShowShop(Dto()) refreshes the address grid and the other tabs from the current
            // fields, without re-reading the shop itself.
            ShowShop(Dto());
        }

        private void DeleteAddresses()
        {
            controller.DeleteDeliverAddress(SelectedAddressIds());
            ShowShop(Dto());
        }
    }
}
