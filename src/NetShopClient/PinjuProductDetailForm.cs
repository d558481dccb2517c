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
        private readonly ProductFields fields = new ProductFields();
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
            fields.AddRows(panel, "商家编码");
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
            Entity item = itemId <= 0 ? null : controller.GetPrdOrTmpInfo(isTmp, itemId);
            U.ShowShopSorts(lstShopSort, controller.GetShopSortDt(shopId), item == null ? null : item.GetString("shopSortIds"));
            if (item == null) return;
            fields.Show(item);
            txtContent.Text = controller.GetContent(isTmp, itemId);
        }

        private void Save()
        {
            if (!fields.Check(this)) return;
            Entity item = new Entity("sp_item");
            if (itemId > 0) item["id"] = itemId;
            item["shopId"] = shopId;
            fields.Fill(item);
            Dictionary<int, string> sorts = U.CheckedSorts(lstShopSort);
            U.SaveInTransactionAndClose(this, controller, helper =>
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
            });
        }
    }
}
