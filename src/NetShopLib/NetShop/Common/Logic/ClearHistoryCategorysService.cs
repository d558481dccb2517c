using System.Data;
using DataUtil;

namespace NetShop.Common.Logic
{
    /// <summary>
    /// The platform categories, looked up to clear them from the history of used categories.
    /// </summary>
    public class ClearHistoryCategorysService : NetShop.Client.Service.BaseService
    {
        /// <summary>
        /// The categories of the platform whose name holds the keyword (all of them for an empty one).
        /// </summary>
        public DataTable GetSysSortInfo(int sysId, string keyword)
        {
            return DbUtil.FindDtBySql("select id, name, parentId from sys_sysSort where sysId={0} and name like '%{1}%' order by id", sysId, keyword ?? "");
        }
    }
}
