using System.Collections.Generic;
using System.Data;
using DataUtil;

namespace NetShopClientIView
{
    /// <summary>
    /// The products with broken pictures of a shop page by page, the checked pictures of one of
    /// them, and their deletion.
    /// </summary>
    public interface ICheckPicInfoRsltView
    {
        void BindShop(DataTable dt);
        void GridViewBind(int count, DataTable dt);
        void AfterGetProductInfo(IList<Entity> enlist);
        void AfterGetProductInfo(Entity ent, IList<Entity> enlist, string prd_id, int index);
        void AfterDelDetail(bool result, int index);
    }
}
