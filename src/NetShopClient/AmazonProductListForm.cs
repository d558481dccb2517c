/*
 * The Amazon product list, built on ProductListBaseForm, which supplies the grid, shop boxes,
 * paging and RunOnSelected; this class adds the Amazon actions. Most actions go through
 * PlatformFormUtil.Run, which names a controller operation and returns an ExcResult whose
 * ResultList carries the outcome. When it returns null, each caller stops. Editing opens
 * AmazonProductDetailForm in product mode, not template mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The products of an Amazon shop, each variation with its parent: make, change, delete,
    /// restore, paste into another shop, save as templates, check their pictures on Amazon and take
    /// their ASINs from Amazon.
    /// </summary>
    public class AmazonProductListForm : ProductListBaseForm
    {
        private readonly AmazonProductListController controller = new AmazonProductListController();

        /// <summary>
        /// Delete casts the selected index of these node names to NodeProductStateEnum, so their
        /// order must match that enum's order.
        /// </summary>
        public AmazonProductListForm() : base("亚马逊商品", 1100, 620, "全部", "出售中", "仓库中", "回收站", "已发布")
        {
            AddSearchRow(true, 0, null);
            bottom.Controls.Add(U.NewButton("删除", Delete));
            bottom.Controls.Add(U.NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            bottom.Controls.Add(U.NewButton("存为模板", SaveAsTemplate));
            AddPasteButtons(null);
            bottom.Controls.Add(U.NewButton("检查图片", CheckPictures));
            bottom.Controls.Add(U.NewButton("更新ASIN", UpdateAsin));
            // 5 is the same sysId the Amazon template form filters shops by.
            Load += (s, e) => U.LoadShops(controller, 5, cboShop, cboTargetShop);
        }

        protected override BaseController Controller
        {
            get { return controller; }
        }

        protected override Form NewDetailForm(int shopId, int itemId)
        {
            return new AmazonProductDetailForm(shopId, itemId, false);
        }

        private void Delete()
        {
            NodeProductStateEnum node = (NodeProductStateEnum)cboNode.SelectedIndex;
            // On the published node the delete goes to Amazon, so the prompt wording differs. The
            // "0" and the node are passed on to DelItemInfo.
            RunOnSelected("DelItemInfo", node == NodeProductStateEnum.PublishedList ? "从亚马逊删除" : "删除", "0", node);
        }

        private void SaveAsTemplate()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            NetShop.Common.ExcResult r = U.Run(this, controller, "SaveAsProduct", "存为模板", ids, ShopId);
            if (r == null) return;
            // An exception as the first entry of ResultList means failure. An empty list, or any
            // other first value, is reported as success.
            Exception ex = r.ResultList.Count > 0 ? r.ResultList[0] as Exception : null;
            MessageBox.Show(this, ex == null ? "已存为模板" : "存为模板失败：" + ex.Message, Text);
        }

        /// <summary>
        /// Asks Amazon for the pictures of the chosen products' ASINs (ten to a call) and keeps them.
        /// </summary>
        private void CheckPictures()
        {
            Dictionary<string, int> asins = new Dictionary<string, int>();
            foreach (DataGridViewRow row in grid.SelectedRows)
            {
                string asin = DataConvert.ToString(row.Cells["asin"].Value);
                // Rows without an ASIN are skipped. If two rows share an ASIN, the later row's id
                // replaces the earlier one.
                if (asin.Length > 0) asins[asin] = DataConvert.ToInt(row.Cells["id"].Value);
            }
            if (asins.Count == 0)
            {
                MessageBox.Show(this, "所选商品都还没有ASIN", Text);
                return;
            }
            // Groups by index divided by 10: indexes 0 to 9 form the first group and 10 to 19 the
            // second. So 23 ASINs give groups of 10, 10 and 3.
            List<List<string>> groups = asins.Keys.Select((a, i) => new { a, i }).GroupBy(x => x.i / 10).Select(g => g.Select(x => x.a).ToList()).ToList();
            NetShop.Common.ExcResult r = U.Run(this, controller, "CheckPicOfAmazon", "检查图片", groups, ShopId);
            if (r == null) return;
            // ResultList[0] maps each ASIN to a picture address. Each address is saved against the
            // row id collected above for that ASIN.
            Dictionary<string, string> urls = (Dictionary<string, string>)r.ResultList[0];
            foreach (KeyValuePair<string, string> pair in urls)
            {
                controller.SaveSpPic(asins[pair.Key], pair.Value);
            }
            // An ASIN missing from the result, or mapped to an empty address, is listed as having
            // no picture.
            string missing = string.Join(",", asins.Keys.Where(a => !urls.ContainsKey(a) || urls[a] == ""));
            MessageBox.Show(this, missing.Length == 0 ? "所选商品在亚马逊上都有图片" : "以下ASIN在亚马逊上没有图片：" + missing, Text);
        }

        private void UpdateAsin()
        {
            // ShopId 0 means no shop is chosen, so nothing is sent.
            if (ShopId == 0) return;
            NetShop.Common.ExcResult r = U.Run(this, controller, "UpdateASIN", "更新ASIN", controller.GetEntSpItemList(ShopId), ShopId);
            if (r == null) return;
            Dictionary<string, string> asins = (Dictionary<string, string>)r.ResultList[0];
            controller.UpdataASIN(asins, ShopId);
            MessageBox.Show(this, "已更新" + asins.Count + "个商品的ASIN", Text);
            // Reloads the current page so the grid shows the new ASINs.
            ShowPage(query.PageIndex);
        }
    }
}
