/*
 * A dialog for choosing one Amazon category, either by walking a tree or from a name search. The
 * tree loads each level from AmazonProductCatalogController only when a node is expanded. Tree
 * nodes and search hits both carry a ProductListForm.Item (an id and a display name). Choosing one
 * stores it in SelectedSort and shows the name and keys the controller returns for its id. OK
 * returns DialogResult.OK with the last choice.
 */
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Chooses an Amazon category: from the tree, or from those whose name holds the search words.
    /// </summary>
    public class AmazonProductCatalogForm : Form
    {
        private readonly AmazonProductCatalogController controller = new AmazonProductCatalogController();
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly TextBox txtSearch = new TextBox { Width = 160 };
        private readonly ListBox lstFound = new ListBox { Dock = DockStyle.Bottom, Height = 120 };
        private readonly Label lblChosen = new Label { AutoSize = true };

        public AmazonProductCatalogForm()
        {
            Text = "亚马逊类目";
            Width = 480;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(txtSearch);
            top.Controls.Add(U.NewButton("搜索", Search));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(lblChosen);
            bottom.Controls.Add(U.NewButton("确定", () => { DialogResult = DialogResult.OK; Close(); }));
            Controls.Add(tree);
            Controls.Add(lstFound);
            Controls.Add(bottom);
            Controls.Add(top);
            tree.BeforeExpand += (s, e) => LoadChildren(e.Node);
            // Tree selections and list selections both go to Choose, which ignores a null item.
            tree.AfterSelect += (s, e) => Choose((ProductListForm.Item)e.Node.Tag);
            lstFound.SelectedIndexChanged += (s, e) => Choose((ProductListForm.Item)lstFound.SelectedItem);
            // Parent id 0 loads the top level of the tree.
            Load += (s, e) => AddChildren(tree.Nodes, 0);
        }

        /// <summary>
        /// The chosen category: its id and name.
        /// </summary>
        internal ProductListForm.Item SelectedSort { get; private set; }

        private void Choose(ProductListForm.Item sort)
        {
            if (sort == null) return;
            SelectedSort = sort;
            Entity catalog = controller.GetAmazonCatalogBySortId(sort.Id);
            // Shows the name and keys of the catalog entry the controller returns for the chosen
            // id.
            lblChosen.Text = "已选：" + catalog.GetString("name") + " (" + catalog.GetString("keys") + ")";
        }

        private void AddChildren(TreeNodeCollection nodes, int parentId)
        {
            foreach (Entity sort in controller.GetAmazonCatalog(parentId))
            {
                TreeNode node = nodes.Add(sort.GetString("name"));
                node.Tag = new ProductListForm.Item(sort.GetInt("id"), sort.GetString("name"));
                // An untagged "..." placeholder gives each node an expand sign. Having no tag is
                // how LoadChildren tells it apart from real children.
                node.Nodes.Add("...");
            }
        }

        private void LoadChildren(TreeNode node)
        {
            // Loads children only once. A first expansion finds one untagged "..." child, clears
            // it and adds the real children. Later expansions see tagged children, or more than
            // one child, and return.
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null) return;
            node.Nodes.Clear();
            AddChildren(node.Nodes, ((ProductListForm.Item)node.Tag).Id);
        }

        private void Search()
        {
            lstFound.Items.Clear();
            foreach (EntityCustom sort in controller.SearchAmazonCatalogByName(txtSearch.Text.Trim()))
            {
                string parent = sort.GetString("parentName");
                // A parent name is put in front of the name when there is one, e.g. parent "A" and
                // name "B" show as "A > B". An empty parent name shows just "B".
                lstFound.Items.Add(new ProductListForm.Item(sort.GetInt("id"), (parent.Length > 0 ? parent + " > " : "") + sort.GetString("name")));
            }
        }
    }
}
