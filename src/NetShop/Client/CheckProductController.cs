/*
 * Passes a sysId and yflx pair straight to a new CheckProductService on every call and returns its
 * DataTable; the field only holds the most recently created service.
 */
using System.Data;
using CommonUtil;
using NetShop.Client.Controller;

namespace NetShop.Client
{
    /// <summary>
    /// 类名：CheckProductController<br/>
    /// 描述：待售产品控制
    /// </summary>
    public class CheckProductController
    {
        /// <summary>
        /// 声明一个CheckProductService类的类属性实例
        /// </summary>
        private CheckProductService service;

        /// <summary>
        /// 获取物流设置
        /// </summary>
        /// <returns></returns>
        public DataTable GetShipWayValue(int sysId, string yflx)
        {
            this.service = new CheckProductService();
            return this.service.GetShipWayValue(sysId, yflx);
        }
    }
}
