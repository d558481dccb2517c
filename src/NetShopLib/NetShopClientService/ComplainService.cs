using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.Service;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Filing a complaint about an order. The types are those of platform 0 ("tslx"); each
    /// platform has its own value for the types it takes (its rows of the same name). A complaint
    /// filed here stays editable until the platform has given it a code.
    /// </summary>
    public class ComplainService : BaseService
    {
        public const string Complaining = "COMPLAINING";

        /// <summary>
        /// The types (value, name) that the shop's platform takes.
        /// </summary>
        public DataTable GetComplainType(int shopId, int orderId)
        {
            return DbUtil.FindDtBySql("select c.value, c.name from sys_sysEnum c where c.sysId=0 and c.code='tslx' and exists (select 1 from sys_sysEnum p"
                + " inner join sys_shop s on s.sysId=p.sysId where s.id={0} and p.code='tslx' and p.name=c.name) order by c.id", shopId);
        }

        /// <summary>
        /// Fills the order's code and buyer, and the order's complaint that the platform has no
        /// code for yet (ComplainId 0 when there is none).
        /// </summary>
        public ComplainDTO GetComplain(ComplainDTO dto)
        {
            Entity order = new Entity("bill_order").FindByKey(dto.OrderId);
            dto.ShopId = order.GetInt("shopId");
            dto.OrderCode = order.GetString("orderCode");
            dto.BuyerNick = order.GetString("buyerNick");
            Entity complain = new Entity("bill_complain").GetFirstByWhere("bill_order_id={0} and ifnull(complainCode,'')='' order by id desc", dto.OrderId);
            if (complain != null)
            {
                dto.ComplainId = complain.GetInt("id");
                dto.ComplainType = complain.GetString("complainType");
                dto.ComplainTypeId = DbUtil.GetIntBySql("select value from sys_sysEnum where sysId=0 and code='tslx' and name={0}", dto.ComplainType);
                dto.SysComplainValue = complain.GetInt("complainTypeValue");
                dto.Content = complain.GetString("content");
                dto.ComplainState = complain.GetString("complainState");
            }
            return dto;
        }

        /// <summary>
        /// Saves the complaint and, when asked, queues its upload; false without a type or a
        /// content.
        /// </summary>
        public bool Save(ComplainDTO dto, bool isUpload)
        {
            if (dto.ComplainTypeId <= 0 || string.IsNullOrEmpty(dto.Content) || dto.Content.Trim().Length == 0)
            {
                return false;
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity complain = dto.ComplainId > 0 ? new Entity("bill_complain", helper).FindByKey(dto.ComplainId) : null;
                if (complain == null)
                {
                    Entity order = new Entity("bill_order", helper).FindByKey(dto.OrderId);
                    complain = new Entity("bill_complain", helper);
                    complain["shopId"] = order.GetInt("shopId");
                    complain["bill_order_id"] = dto.OrderId;
                    complain["orderCode"] = order.GetString("orderCode");
                    complain["buyerNick"] = order.GetString("buyerNick");
                    complain["complainState"] = Complaining;
                    complain["createTime"] = DateTime.Now;
                }
                complain["complainType"] = helper.ExecuteScalar("select name from sys_sysEnum where sysId=0 and code='tslx' and value={0}", dto.ComplainTypeId.ToString());
                complain["complainTypeValue"] = dto.SysComplainValue;
                complain["content"] = dto.Content.Trim();
                if (complain["id"] == null)
                {
                    dto.ComplainId = complain.Insert();
                }
                else
                {
                    complain.UpdateByKey();
                }
                if (isUpload)
                {
                    OrderUploadTask.AddComplain(helper, complain, OrderUploadTask.Complain, dto.ComplainId);
                }
                helper.Commit();
                return true;
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The order's products.
        /// </summary>
        public IList<EntityCustom> GetProduct(ComplainDTO dto)
        {
            return new EntityCustom().FindBySql("select id, productName, productSellProperty, price, nums, curTotalPrice from bill_orderProduct where bill_order_id={0} order by id", dto.OrderId);
        }

        /// <summary>
        /// The platform's value of the type; 0 when the platform does not take it.
        /// </summary>
        public int GetSysComplianValue(int complainTypeId, int sysid)
        {
            return DbUtil.GetIntBySql("select p.value from sys_sysEnum p inner join sys_sysEnum c on c.name=p.name and c.code=p.code"
                + " where c.sysId=0 and c.code='tslx' and c.value={0} and p.sysId={1}", complainTypeId.ToString(), sysid);
        }
    }
}
