/*
 * Creates a SelectShopAndTmpService when constructed; it exposes nothing beyond what
 * BaseController provides.
 */
using NetShop.Client.Service;
using DataUtil;
using CommonUtil;
using NetShop.OperateUtil;

namespace NetShop.Client.Controller
{
   public class SelectShopAndTmpController:BaseController
    {
       private SelectShopAndTmpService service;

       #region 构造函数
       public SelectShopAndTmpController()
        {
            service = new SelectShopAndTmpService();
        }
       #endregion
    }
}
