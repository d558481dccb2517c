using System.Data;
using NetShopEngine.Model;

namespace NetShopClientIView
{
    /// <summary>
    /// The product tree: online, local, template and recycle-bin nodes. Each node table has the
    /// columns key, name and parentKey.
    /// </summary>
    public interface IProductFormView
    {
        void DisplayProductHelper(string url);
        void InitializeProductForm();
        void DisplayOnlineProductNode(ProductNode parentNode, DataTable dtNode);
        void DisplayLocalProductNode(ProductNode parentNode, DataTable dtNode);
        void DisplayTemplateProductNode(ProductNode parentNode, DataTable dtNode);
        void DisplayRecycleBinProductNode(ProductNode parentNode, DataTable dtNode);
        /// <summary>
        /// Shows a message about the tree, e.g. that it could not be loaded.
        /// </summary>
        void DisplayProductTreeView(string message);
    }
}
