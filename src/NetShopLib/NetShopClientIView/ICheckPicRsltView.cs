using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The shops with their numbers of products with broken pictures, and those products page by
    /// page.
    /// </summary>
    public interface ICheckPicRsltView
    {
        void GridViewShopBind(DataTable dtShop, DataTable dtPic);
        void GridViewDacilitatorBind(DataTable dt, int count);
    }
}
