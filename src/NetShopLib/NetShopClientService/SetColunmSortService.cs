using System.Data;
using DataUtil;

namespace NetShopClientService
{
    /// <summary>
    /// Which columns a grid (sys_gridView, by control and form name) shows, in their order.
    /// </summary>
    public class SetColunmSortService : BaseService
    {
        public DataTable GetSelectSortColunms(string controlName, string fileName)
        {
            return DbUtil.FindDtBySql("select * from sys_gridViewColumn where isSelect=1 and gridViewId in (select id from sys_gridView where controlName={0} and fileName={1}) order by sortIndex", controlName, fileName);
        }
    }
}
