using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Makes or changes a Pinju product (or template): name, seller code, price, stock, shop
    /// categories and description; a new product can share the stock of another product.
    /// </summary>
    public class PinjuProductDetailForm : Form
    {
        private readonly PinjuProductDetailController controller = new PinjuProductDetailController();
        private readonly int shopId;
        private readonly int itemId;
        private readonly bool isTmp;
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtCode = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPrice = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtNums = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtKcItem = new TextBox { Dock = DockStyle.Fill };
        private readonly CheckedListBox lstShopSort = new CheckedListBox { Dock = DockStyle.Fill, Height = 80 };
        private readonly TextBox txtContent = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 120, ScrollBars = ScrollBars.Vertical };

        public PinjuProductDetailForm(int shopId, int itemId, bool isTmp)
        {
            this.shopId = shopId;
            this.itemId = itemId;
            this.isTmp = isTmp;
            Text = (itemId > 0 ? "编辑" : "新建") + (isTmp ? "品聚商品模板" : "品聚商品");
            Width = 560;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel panel = U.NewPanel();
            U.AddRow(panel, "商品名称", txtName);
            U.AddRow(panel, "商家编码", txtCode);
            U.AddRow(panel, "价格", txtPrice);
            U.AddRow(panel, "数量", txtNums);
            if (itemId <= 0) U.AddRow(panel, "共享库存的商品编号", txtKcItem);
            U.AddRow(panel, "店铺分类", lstShopSort);
            U.AddRow(panel, "描述", txtContent);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(U.NewButton("保存", Save));
            Controls.Add(panel);
            Controls.Add(buttons);
            Load += (s, e) => LoadProduct();
        }

        private void LoadProduct()
        {
            foreach (DataRow row in controller.GetShopSortDt(shopId).Rows)
            {
                lstShopSort.Items.Add(new ProductListForm.Item(DataConvert.ToInt(row["id"]), DataConvert.ToString(row["sortName"])));
            }
            if (itemId <= 0) return;
            Entity item = controller.GetPrdOrTmpInfo(isTmp, itemId);
            txtName.Text = item.GetString("name");
            txtCode.Text = item.GetString("code");
            txtPrice.Text = item.GetDecimal("price").ToString();
            txtNums.Text = item.GetInt("nums").ToString();
            string[] sortIds = (item.GetString("shopSortIds") ?? "").Split(',');
            for (int i = 0; i < lstShopSort.Items.Count; i++)
            {
                lstShopSort.SetItemChecked(i, sortIds.Contains(((ProductListForm.Item)lstShopSort.Items[i]).Id.ToString()));
            }
            txtContent.Text = controller.GetContent(isTmp, itemId);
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
            Dictionary<int, string> sorts = lstShopSort.CheckedItems.Cast<ProductListForm.Item>().ToDictionary(i => i.Id, i => i.Name);
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                if (itemId > 0)
                {
                    controller.Update(helper, isTmp, item, sorts, null);
                }
                else if (txtKcItem.Text.Trim().Length > 0)
                {
                    controller.InsertAndCreateKcItem(helper, isTmp, txtKcItem.Text.Trim(), item, sorts, new List<PictureInfo>());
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
