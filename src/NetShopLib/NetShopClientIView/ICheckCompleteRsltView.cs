using System.Collections.Generic;
using DataUtil;

namespace NetShopClientIView
{
    /// <summary>
    /// The stored incomplete products, page by page.
    /// </summary>
    public interface ICheckCompleteRsltView
    {
        void AfterGridViewBing(IList<EntityCustom> drList, int totalPage);
        void AfterDelCompleteById(bool result);
    }
}
