/*
 * Acts as the IProductFormView of ProductFormPresenter, which is created with this form. The
 * node-display methods receive tables of key, name and parentKey rows, which AddNodes turns into
 * tree nodes and keeps in nodeTables. Search rebuilds a SearchResult tree from those tables, runs
 * getdata_search over the user's shops, flattens the result by key, writes each node's count into
 * its text and refreshes the grid. Load therefore builds the tree before the first Search. Moving
 * or copying maps the grid's chosen rows back to shownProducts and sends them with the local
 * category picked in cboDesSort.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine.Model;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The product tree (online by sale state and shop, local categories, templates, recycle bin)
    /// with the number of products under each node; the products of a node, which can be moved or
    /// copied into a local category.
    /// </summary>
    public class ProductTreeForm : Form, IProductFormView
    {
        private readonly ProductFormPresenter presenter;
        private readonly ProductQuerySetPresenter searchPresenter = new ProductQuerySetPresenter();
        private readonly ProductOpeDesChoosePresenter opePresenter = new ProductOpeDesChoosePresenter();
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 300, HideSelection = false };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly CheckBox chkWaitUpload = new CheckBox { Text = "待上传", AutoSize = true };
        private readonly CheckBox chkUploadFail = new CheckBox { Text = "上传失败", AutoSize = true };
        private readonly ComboBox cboDesSort = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly CheckBox chkAsTpl = new CheckBox { Text = "作为模板", AutoSize = true };
        private readonly Label lblMessage = new Label { AutoSize = true };
        /// <summary>
        /// Holds the node tables in the order they arrived. Search walks them in that order and
        /// looks each parent up by key, so a parent row must come before its children.
        /// </summary>
        private readonly List<DataTable> nodeTables = new List<DataTable>();
        /// <summary>
        /// Filled by Collect under each result's Key. Lookups add "search_" to a tree node's Name.
        /// </summary>
        private readonly Dictionary<string, SearchResult> results = new Dictionary<string, SearchResult>();
        /// <summary>
        /// The entities behind the grid rows, which MoveOrCopy selects from.
        /// </summary>
        private IList<Entity> shownProducts = new List<Entity>();

        public ProductTreeForm()
        {
            presenter = new ProductFormPresenter(this);
            Text = "商品树";
            Width = 1000;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(chkWaitUpload);
            top.Controls.Add(chkUploadFail);
            top.Controls.Add(U.NewButton("查询", Search));
            top.Controls.Add(U.NewButton("帮助", presenter.OnDisplayProductHelper));
            top.Controls.Add(lblMessage);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(new Label { Text = "本地分类", AutoSize = true });
            bottom.Controls.Add(cboDesSort);
            bottom.Controls.Add(chkAsTpl);
            bottom.Controls.Add(U.NewButton("移动到分类", () => MoveOrCopy("product_move", "移动商品")));
            bottom.Controls.Add(U.NewButton("复制到分类", () => MoveOrCopy("product_copy", "复制商品")));
            Controls.Add(grid);
            Controls.Add(tree);
            Controls.Add(bottom);
            Controls.Add(top);
            tree.AfterSelect += (s, e) => ShowProducts();
            Load += (s, e) =>
            {
                presenter.OnInitializeProductForm();
                presenter.OnDisplayProductTreeView();
                Search();
            };
        }

        #region IProductFormView
        public void DisplayProductHelper(string url)
        {
            // The help address is only written into the label.
            lblMessage.Text = "帮助：" + url;
        }

        public void InitializeProductForm()
        {
            // Clearing all three keeps a repeated initialisation from duplicating nodes, tables or
            // local categories.
            tree.Nodes.Clear();
            nodeTables.Clear();
            cboDesSort.Items.Clear();
        }

        public void DisplayOnlineProductNode(ProductNode parentNode, DataTable dtNode)
        {
            AddNodes(dtNode);
        }

        public void DisplayLocalProductNode(ProductNode parentNode, DataTable dtNode)
        {
            AddNodes(dtNode);
            // Rows whose key starts with "prd_" become local categories. The text after the
            // four-character prefix is the id, so "prd_15" gives 15.
            foreach (DataRow row in dtNode.Rows.Cast<DataRow>().Where(r => ((string)r["key"]).StartsWith("prd_")))
            {
                cboDesSort.Items.Add(new ProductListForm.Item(DataConvert.ToInt(((string)row["key"]).Substring(4)), (string)row["name"]));
            }
            if (cboDesSort.Items.Count > 0) cboDesSort.SelectedIndex = 0;
        }

        public void DisplayTemplateProductNode(ProductNode parentNode, DataTable dtNode)
        {
            AddNodes(dtNode);
        }

        public void DisplayRecycleBinProductNode(ProductNode parentNode, DataTable dtNode)
        {
            AddNodes(dtNode);
        }

        public void DisplayProductTreeView(string message)
        {
            lblMessage.Text = message;
        }
        #endregion

        private void AddNodes(DataTable dtNode)
        {
            nodeTables.Add(dtNode);
            foreach (DataRow row in dtNode.Rows)
            {
                // Name holds the key for Find. Tag keeps the bare name, so Search can write "Shoes
                // (3)" each time instead of stacking counts.
                TreeNode node = new TreeNode((string)row["name"]) { Name = (string)row["key"], Tag = row["name"] };
                // Searches the whole tree by Name. A row whose parent has not been added yet goes
                // to the top level.
                TreeNode[] parents = tree.Nodes.Find((string)row["parentKey"], true);
                (parents.Length > 0 ? parents[0].Nodes : tree.Nodes).Add(node);
            }
        }

        /// <summary>
        /// Fills the tree's nodes with the user's products and shows their numbers.
        /// </summary>
        private void Search()
        {
            SearchResult root = new SearchResult("all", "全部", false);
            Dictionary<string, SearchResult> byKey = new Dictionary<string, SearchResult>();
            foreach (DataRow row in nodeTables.SelectMany(t => t.Rows.Cast<DataRow>()))
            {
                string key = (string)row["key"];
                // The flag is true for keys containing an underscore, such as prd_15, and for
                // "rec", and false for the rest.
                SearchResult node = new SearchResult(key, (string)row["name"], key.Contains("_") || key == "rec");
                string parentKey = (string)row["parentKey"];
                // An empty parentKey attaches the node to the root. Any other parentKey must
                // already be in byKey, or the indexer throws KeyNotFoundException.
                node.Parent = parentKey == "" ? root : byKey[parentKey];
                byKey[key] = node;
            }
            // Shop ids 3 and 8 give " and shopId in (3,8)". With no shops, DefaultIfEmpty yields
            // "0", so the filter reads "in (0)" rather than an empty list.
            string shopIds = string.Join(",", new BaseController().GetShopListContainsLocalShop().Select(s => s.GetInt("id")).DefaultIfEmpty(0));
            ExcResult r = U.Start(this, searchPresenter, "getdata_search", "查询商品", root, chkWaitUpload.Checked, chkUploadFail.Checked, 0, " and shopId in (" + shopIds + ")");
            // Cleared before the success check, so after a failure the counts in the node texts
            // stay as they were while a node selection shows an empty grid.
            results.Clear();
            if (!r.ExcSuc)
            {
                lblMessage.Text = "查询失败：" + r.Ex.Message;
                return;
            }
            // ResultList[0] is taken as the filled root. Collect flattens it depth first into
            // results.
            Collect((SearchResult)r.ResultList[0]);
            foreach (TreeNode node in AllNodes(tree.Nodes))
            {
                SearchResult found;
                // A node with no matching result shows 0.
                int count = results.TryGetValue("search_" + node.Name, out found) ? found.TotalCount : 0;
                node.Text = node.Tag + " (" + count + ")";
            }
            // Refreshes the grid for the node that is still selected, using the new results.
            ShowProducts();
        }

        private void Collect(SearchResult rs)
        {
            results[rs.Key] = rs;
            foreach (SearchResult child in rs.Children) Collect(child);
        }

        private static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                // Pre-order walk: each node comes before its subtree.
                foreach (TreeNode child in AllNodes(node.Nodes)) yield return child;
            }
        }

        private void ShowProducts()
        {
            SearchResult found = null;
            // found is assigned only when a node is selected and its key is found; otherwise the
            // list is empty.
            shownProducts = tree.SelectedNode != null && results.TryGetValue("search_" + tree.SelectedNode.Name, out found) ? found.TotalListPrd : new List<Entity>();
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("名称", typeof(string));
            dt.Columns.Add("价格", typeof(decimal));
            dt.Columns.Add("数量", typeof(int));
            // MoveOrCopy reads back the id column.
            foreach (Entity e in shownProducts) dt.Rows.Add(e.GetInt("id"), e.GetString("name"), e.GetDecimal("price"), e.GetInt("nums"));
            grid.DataSource = dt;
        }

        private void MoveOrCopy(string code, string name)
        {
            ProductListForm.Item sort = (ProductListForm.Item)cboDesSort.SelectedItem;
            List<int> ids = grid.SelectedRows.Cast<DataGridViewRow>().Select(row => DataConvert.ToInt(row.Cells["id"].Value)).ToList();
            // Picks from shownProducts the entities whose id is in a chosen row.
            IList<Entity> products = shownProducts.Where(e => ids.Contains(e.GetInt("id"))).ToList();
            if (sort == null || products.Count == 0) return;
            int isTpl = chkAsTpl.Checked ? 1 : 0;
            object[] args;
            if (code == "product_move")
            {
                // The local shop is the one with sysId 0. If there is none, the id is 0.
                int localShopId = new BaseController().GetShopListContainsLocalShop().Where(s => s.GetInt("sysId") == 0).Select(s => s.GetInt("id")).FirstOrDefault();
                string nodeKey = tree.SelectedNode == null ? "" : tree.SelectedNode.Name;
                // The category being left is read from the selected node key: "tpl_9" gives 9, and
                // "rec" or no selection gives 0.
                int oldSortId = nodeKey.StartsWith("prd_") || nodeKey.StartsWith("tpl_") ? DataConvert.ToInt(nodeKey.Substring(4)) : 0;
                args = new object[] { products, sort.Id, isTpl, localShopId, oldSortId, sort.Name };
            }
            else
            {
                args = new object[] { products, sort.Id, isTpl };
            }
            ExcResult r = U.Start(this, opePresenter, code, name, args);
            lblMessage.Text = r.ExcSuc ? name + "完成" : r.Ex.Message;
            // Searches again so both the counts and the grid reflect the move or copy.
            Search();
        }
    }
}
