using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using DataUtil;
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
            Text = "NetShop - " + NetShop.OperateUtil.LoginOnLine.CurLoginUser.UserName;
            Width = 900;
            Height = 600;
            StartPosition = FormStartPosition.CenterScreen;
            MainMenuStrip = menu;
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(status);
            Controls.Add(gridShops);
            Controls.Add(statusStrip);
            Controls.Add(menu);
            AddEntry("系统", "使用向导", () => new NavigateForm());
            AddEntry("商品", "商品列表", () => new ProductListForm());
            AddEntry("商品", "商品模板", () => new ProductTplForm());
            AddEntry("商品", "商品树", () => new ProductTreeForm());
            AddEntry("商品", "亚马逊商品", () => new AmazonProductListForm());
            AddEntry("商品", "亚马逊商品模板", () => new AmazonProductTplForm());
            AddEntry("商品", "亚马逊类目", () => new AmazonProductCatalogForm());
            AddEntry("商品", "品聚商品", () => new PinjuProductListForm());
            AddEntry("商品", "品聚商品模板", () => new PinjuProductTplForm());
            AddEntry("商品", "QQ网购商品", () => new QQBuyProductListForm());
            AddEntry("商品", "上传到天猫", () => new TmallProductForm());
            menu.Items.Add(new ToolStripMenuItem("上传", null, (s, e) => presenter.OnClickUpload(new List<WaitUploadData>())));
            Load += (s, e) => RefreshShops();
        }

        /// <summary>
        /// Adds a menu entry that opens a screen; the shop list is read again when it closes.
        /// </summary>
        public void AddEntry(string group, string text, Func<Form> open)
        {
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
                using (Form f = open()) f.ShowDialog(this);
                RefreshShops();
            });
        }

        public void RefreshShops()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("编号", typeof(int));
            dt.Columns.Add("店铺", typeof(string));
            dt.Columns.Add("平台", typeof(string));
            foreach (Entity shop in presenter.GetUserShops())
            {
                dt.Rows.Add(shop.GetInt("id"), shop.GetString("name"), shop.GetString("sysId"));
            }
            gridShops.DataSource = dt;
            status.Text = "店铺: " + dt.Rows.Count;
        }

        public void AfterClickUpload(IList<WaitUploadData> lstWaitUploadData)
        {
            status.Text = "待上传: " + lstWaitUploadData.Count;
        }
    }
}
