using System.Collections.Generic;
using DataUtil;

namespace NetShopClientService
{
    /// <summary>
    /// The stored results of the required-field check, page by page.
    /// </summary>
    public class CheckCompleteRsltService : NetShop.Client.Service.CompleteService
    {
        /// <summary>
        /// One page of the user's incomplete products, of either kind of check; totalPage: the
        /// number of pages.
        /// </summary>
        public void GetCheckCompleteInfo(int pageIndex, int pageSize, out int totalPage, out IList<EntityCustom> list)
        {
            int count = DbUtil.GetIntBySql("select count(*) from (" + ResultSql + ")", UserName);
            totalPage = (count + pageSize - 1) / pageSize;
            list = DbUtil.FindBySql(ResultSql + " order by c.id limit {1} offset {2}", UserName, pageSize, (pageIndex - 1) * pageSize);
        }
    }
}
