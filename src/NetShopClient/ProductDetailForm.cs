using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// Makes or changes a product (or a template) of a shop: its name, seller code, price, stock,
    /// platform and shop categories and description; shows where the category's property page is.
    /// </summary>
    public class ProductDetailForm : Form
    {
        private readonly ProductDetailController controller = new ProductDetailController();
        private readonly int shopId;
        private readonly int itemId;
        private readonly bool isTmp;
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtCode = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPrice = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtNums = new TextBox { Dock = DockStyle.Fill };
        private readonly ComboBox cboSysSort = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckedListBox lstShopSort = new CheckedListBox { Dock = DockStyle.Fill, Height = 80 };
        private readonly TextBox txtContent = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 120, ScrollBars = ScrollBars.Vertical };
        private readonly TextBox txtPage = new TextBox { Dock = DockStyle.Fill, ReadOnly = true };

        public ProductDetailForm(int shopId, int itemId, bool isTmp)
        {
            this.shopId = shopId;
            this.itemId = itemId;
            this.isTmp = isTmp;
            Text = (itemId > 0 ? "编辑" : "新建") + (isTmp ? "商品模板" : "商品");
            Width = 560;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoScroll = true };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(panel, "商品名称", txtName);
            AddRow(panel, "商家编码", txtCode);
            AddRow(panel, "价格", txtPrice);
            AddRow(panel, "数量", txtNums);
            AddRow(panel, "类目", cboSysSort);
            AddRow(panel, "店铺分类", lstShopSort);
            AddRow(panel, "描述", txtContent);
            Button btnPage = new Button { Text = "类目属性页", AutoSize = true };
            btnPage.Click += (s, e) => ShowSortPage();
            panel.Controls.Add(btnPage);
            panel.Controls.Add(txtPage);
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            btnSave.Click += (s, e) => Save();
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(btnSave);
            Controls.Add(panel);
            Controls.Add(buttons);
            Load += (s, e) => LoadProduct();
        }

        private static void AddRow(TableLayoutPanel panel, string label, Control control)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true });
            panel.Controls.Add(control);
        }

        private void LoadProduct()
        {
            Entity shop = controller.GetShopEntityByShopId(shopId);
            cboSysSort.Items.Add(new ProductListForm.Item(0, "(无)"));
            foreach (DataRow row in controller.GetSysSortBySysId(shop.GetInt("sysId")).Rows)
            {
                cboSysSort.Items.Add(new ProductListForm.Item(DataConvert.ToInt(row["id"]), DataConvert.ToString(row["name"])));
            }
            foreach (DataRow row in controller.GetShopSortDt(shopId).Rows)
            {
                lstShopSort.Items.Add(new ProductListForm.Item(DataConvert.ToInt(row["id"]), DataConvert.ToString(row["sortName"])));
            }
            cboSysSort.SelectedIndex = 0;
            if (itemId <= 0) return;

            Entity item = controller.GetPrdOrTmpInfo(isTmp, itemId);
            txtName.Text = item.GetString("name");
            txtCode.Text = item.GetString("code");
            txtPrice.Text = item.GetDecimal("price").ToString();
            txtNums.Text = item.GetInt("nums").ToString();
            cboSysSort.SelectedItem = cboSysSort.Items.Cast<ProductListForm.Item>().FirstOrDefault(i => i.Id == item.GetInt("spSortId")) ?? cboSysSort.Items[0];
            string[] sortIds = (item.GetString("shopSortIds") ?? "").Split(',');
            for (int i = 0; i < lstShopSort.Items.Count; i++)
            {
                lstShopSort.SetItemChecked(i, sortIds.Contains(((ProductListForm.Item)lstShopSort.Items[i]).Id.ToString()));
            }
            txtContent.Text = controller.GetContent(isTmp, itemId);
        }

        private void ShowSortPage()
        {
            controller.ExcCode = "GetSortUrl";
            controller.ExcName = "类目属性页";
            controller.ExcText = "正在获取类目属性页...";
            NetShop.Common.ExcResult r = ProgressForm.Run(this, controller, new object[] { ((ProductListForm.Item)cboSysSort.SelectedItem).Id });
            txtPage.Text = r.ExcSuc ? (string)r.ResultList[0] : r.Ex.Message;
        }

        private void Save()
        {
            if (txtName.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "请输入商品名称", Text);
                return;
            }
            Entity item = new Entity("sp_item");
            if (itemId > 0) item["id"] = itemId;
            item["shopId"] = shopId;
            item["name"] = txtName.Text.Trim();
            item["code"] = txtCode.Text.Trim();
            item["price"] = DataConvert.ToDecimal(txtPrice.Text);
            item["nums"] = DataConvert.ToInt(txtNums.Text);
            item["spSortId"] = ((ProductListForm.Item)cboSysSort.SelectedItem).Id;
            Dictionary<int, string> sorts = lstShopSort.CheckedItems.Cast<ProductListForm.Item>().ToDictionary(i => i.Id, i => i.Name);

            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                if (itemId > 0)
                {
                    controller.Update(helper, isTmp, item, sorts, null);
                }
                else
                {
                    controller.Insert(helper, isTmp, item, sorts, new List<PictureInfo>());
                }
                controller.UpdateContent(helper, isTmp, item, txtContent.Text);
                helper.Commit();
            }
            catch (Exception ex)
            {
                helper.Rollback();
                controller.WriteLog(ex);
                MessageBox.Show(this, "保存失败：" + ex.Message, Text);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
