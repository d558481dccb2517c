/*
 * The main window shows the shop table from the presenter and builds the menu through AddEntry,
 * grouped by name. Each entry opens its screen as a modal dialog, disposes it afterwards and then
 * rereads the shops. The 上传 item calls the presenter with an empty list. AfterClickUpload opens
 * the upload task screen modally for the list it receives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using NetShopClientIView;
using NetShopClientPresenter;
using OperateUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The main window: the user's shops, and a menu entry for each screen.
    /// </summary>
    public class MainForm : Form, IMainView
    {
        private readonly MainPresenter presenter;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly DataGridView gridShops = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();

        public MainForm()
        {
            presenter = new MainPresenter(this);
            // The title reads the current login user, so a user must be logged in before this form
            // is built.
            Text = "NetShop - " + NetShop.OperateUtil.LoginOnLine.CurLoginUser.UserName;
            Width = 900;
            Height = 600;
            StartPosition = FormStartPosition.CenterScreen;
            MainMenuStrip = menu;
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(status);
            // The grid is added first, so the status strip and the menu, added later, dock to
            // their edges first and the grid fills the rest.
            Controls.Add(gridShops);
            Controls.Add(statusStrip);
            Controls.Add(menu);
            // Groups appear in the order they are first used, and entries follow call order within
            // a group; for example, 下载售后模板 lands in 店铺 after 同步数据.
            AddEntry("系统", "使用向导", () => new NavigateForm());
            AddEntry("店铺", "店铺管理", () => new ShopForm());
            AddEntry("店铺", "添加地址", () => new AddAddressForm());
            AddEntry("店铺", "店铺分类", () => new ChooseShopSortForm());
            AddEntry("店铺", "选择店铺", () => new SelectShopAndTmpForm());
            AddEntry("店铺", "同步数据", () => new SynchDataForm());
            AddEntry("系统", "角色管理", () => new RoleForm());
            AddEntry("系统", "数据信息", () => new DataInfoForm());
            AddEntry("系统", "店铺列表列顺序", () => new SetColunmSortForm("gridShops", "MainForm"));
            AddEntry("系统", "历史类目", () => new ClearHistoryCategorysForm());
            AddEntry("系统", "运费方式", () => new CheckProductForm());
            AddEntry("系统", "本机信息", () => new CheckBaseForm());
            AddEntry("系统", "电脑体检", () => new CheckComputerWayForm());
            AddEntry("系统", "浏览器", () => new WebBrowserForm());
            AddEntry("系统", "数据迁移", () => new DataMoveForm());
            AddEntry("系统", "数据更新", () => new DataUpdateForm());
            AddEntry("商品", "商品列表", () => new ProductListForm());
            AddEntry("商品", "商品模板", () => new ProductTplForm());
            AddEntry("商品", "商品树", () => new ProductTreeForm());
            AddEntry("商品", "同名商品", () => new SameNameForm());
            AddEntry("订单", "订单列表", () => new OrderListForm());
            AddEntry("订单", "商品简称", () => new OrderItemShortNameForm());
            AddEntry("订单", "交易统计", () => new TradeForm());
            AddEntry("订单", "投诉管理", () => new ComplainViewForm());
            AddEntry("店铺", "下载售后模板", () => new DownLoadAfterSaleTemplateForm());
            AddEntry("导入导出", "导入CSV", () => new CsvImportForm());
            AddEntry("导入导出", "导出CSV", () => new CsvExportForm());
            AddEntry("导入导出", "导入备货信息", () => new ImportPellevoBkInfoForm());
            AddEntry("导入导出", "数据包店铺", () => new PackageShopsForm());
            AddEntry("任务", "上传任务列表", () => new UploadTaskListForm());
            AddEntry("下载", "新建下载任务", () => new DownloadTaskForm());
            AddEntry("下载", "下载任务", () => new DownloadTaskListForm());
            AddEntry("下载", "指定商品下载", () => new SpecificProductDownloadForm());
            AddEntry("检测", "商品体检", () => new ProductCheckForm());
            AddEntry("检测", "单个商品检测", () => new CheckOneProductForm());
            AddEntry("检测", "图片检测结果", () => new CheckPicRsltForm());
            AddEntry("检测", "必填项检测结果", () => new CheckCompleteRsltForm());
            AddEntry("商品", "亚马逊商品", () => new AmazonProductListForm());
            AddEntry("商品", "亚马逊商品模板", () => new AmazonProductTplForm());
            AddEntry("商品", "亚马逊类目", () => new AmazonProductCatalogForm());
            AddEntry("商品", "品聚商品", () => new PinjuProductListForm());
            AddEntry("商品", "品聚商品模板", () => new PinjuProductTplForm());
            AddEntry("商品", "QQ网购商品", () => new QQBuyProductListForm());
            AddEntry("商品", "上传到天猫", () => new TmallProductForm());
            AddEntry("店铺", "店铺复制", () => new ShopCopyForm());
            AddEntry("商品", "商品搬家", () => new MoveProductForm());
            AddEntry("物流", "快递单模板", () => new LogisticsTemplateForm());
            AddEntry("物流", "发货单模板", () => new DeliveryTmpForm());
            AddEntry("物流", "快递单", () => new LogisiticsBillListForm());
            AddEntry("物流", "下载地址和运费模板", () => new DownloadShipAddressForm());
            // A top-level item with its own click, added after every group, and it passes an empty
            // list.
            menu.Items.Add(new ToolStripMenuItem("上传", null, (s, e) => presenter.OnClickUpload(new List<WaitUploadData>())));
            // The shop list is first read when the form loads.
            Load += (s, e) => RefreshShops();
        }

        /// <summary>
        /// Adds a menu entry that opens a screen; the shop list is read again when it closes.
        /// </summary>
        public void AddEntry(string group, string text, Func<Form> open)
        {
            // The group is found by its text; the first use creates it, and later calls reuse it.
            ToolStripMenuItem groupItem = null;
            foreach (ToolStripItem item in menu.Items)
            {
                if (item.Text == group) groupItem = (ToolStripMenuItem)item;
            }
            if (groupItem == null)
            {
                groupItem = new ToolStripMenuItem(group);
                menu.Items.Add(groupItem);
            }
            groupItem.DropDownItems.Add(text, null, (s, e) =>
            {
                // A form shown with ShowDialog is not disposed on close, so using disposes it; the
                // shops are reread however the dialog closed.
                using (Form f = open()) f.ShowDialog(this);
                RefreshShops();
            });
        }

        public void RefreshShops()
        {
            DataTable dt = presenter.GetShopTable();
            gridShops.DataSource = dt;
            // The status shows the number of shop rows just read.
            status.Text = "店铺: " + dt.Rows.Count;
        }

        public void AfterClickUpload(IList<WaitUploadData> lstWaitUploadData)
        {
            // Shown modally and disposed when it closes.
            using (UploadTaskForm f = new UploadTaskForm(lstWaitUploadData)) f.ShowDialog(this);
        }
    }
}
