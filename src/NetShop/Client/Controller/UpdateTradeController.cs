/*
 * Refreshes order states for one shop over a date range. It picks the routine from the shop's
 * sysId in sys_shop: 1 and 2 use OrderStateDownload, 5 uses UpdateAmazonTradeState, and any other
 * value does nothing. ExcFactInProgessBar handles "UpdateTrade" and returns an update failure
 * through ex instead of throwing.
 */
using System;
using System.Collections.Generic;
using NetShop.Synch.Amazon;
using NetShop.OperateUtil;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class UpdateTradeController : BaseController
    {

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "UpdateTrade")
            {
                // Direct casts require an int and two DateTimes in this order; a wrong type throws
                // InvalidCastException outside the try, so it is not captured in ex.
                int shopId = (int)argArr[0];
                DateTime startDate = (DateTime)argArr[1];
                DateTime endDate = (DateTime)argArr[2];
                try
                {
                    this.UpdateTradeState(shopId, startDate, endDate);
                }
                catch (Exception exception)
                {
                    ex = exception;
                }
            }
        }

        public void UpdateTradeState(int shopId, DateTime startDate, DateTime endDate)
        {
            Entity entity = new Entity("sys_shop").GetFirstByWhere("id ={0}", shopId);
            // GetInt("sysId") is read again for each branch; only values 1, 2 and 5 trigger an
            // update.
            if (entity.GetInt("sysId") == 1)
            {
                OrderStateDownload taobao = new OrderStateDownload();
                taobao.UpdateTaoBaoOrder(shopId, startDate, endDate);
            }
            else if (entity.GetInt("sysId") == 2)
            {
                OrderStateDownload paipai = new OrderStateDownload();
                paipai.UpdatePaipaiOrder(shopId, startDate, endDate);
            }
            else if (entity.GetInt("sysId") == 5)
            {
                UpdateAmazonTradeState amaszon = new UpdateAmazonTradeState();
                amaszon.UpdateAmazonOrder(shopId, startDate, endDate);
            }
        }      
    }
}
