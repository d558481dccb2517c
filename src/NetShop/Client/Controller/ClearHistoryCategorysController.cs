using System.Data;
using DataUtil;
using NetShop.Common.Logic;
using NetShop.Client.Service;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 清除历史产品类别等级 控制器类
    /// </summary>
    public class ClearHistoryCategorysController:BaseController
    {
        /// <summary>
        /// 业务层对象
        /// </summary>
        ClearHistoryCategorysService service;
        /// <summary>
        /// 清除历史产品类别等级 控制器构造函数
        /// </summary>
        public ClearHistoryCategorysController()
        {
            // Each controller holds its own service instance.
            service = new ClearHistoryCategorysService();
        }
        /// <summary>
        /// 获取销售系统分类信息数据
        /// </summary>
        /// <param name="sysId">销售ID</param>
        /// <param name="keyword">关键字</param>
        /// <returns></returns>
        public DataTable GetSysSortInfo(int sysId, string keyword)
        {
            // Passes both arguments through unchanged and returns the service's table as is.
            return service.GetSysSortInfo(sysId,keyword);
        }
    }
}
