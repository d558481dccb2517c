using System.Data;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The seller's remark on an order (bill_order.orderRemark), queued for upload on demand.
    /// </summary>
    public class OrderRemarkService : BaseService
    {
        /// <summary>
        /// Fills the order's code, shop, buyer and remark into the DTO.
        /// </summary>
        public OrderRemarkDTO GetOrderRemark(OrderRemarkDTO dto)
        {
            Entity order = new Entity("bill_order").FindByKey(dto.OrderId);
            dto.OrderCode = order.GetString("orderCode");
            dto.ShopId = order.GetInt("shopId");
            dto.BuyerNick = order.GetString("buyerNick");
            dto.Remark = order.GetString("orderRemark");
            return dto;
        }

        public DataTable GetOrderProduct(OrderRemarkDTO dto)
        {
            return DbUtil.FindDtBySql("select id, productGUID, productName, productSellProperty, price, nums, curTotalPrice from bill_orderProduct where bill_order_id={0} order by id", dto.OrderId);
        }

        /// <summary>
        /// Saves the remark; an empty remark is not saved (false).
        /// </summary>
        public bool SaveOrderRemark(OrderRemarkDTO dto, bool isUpload)
        {
            if (string.IsNullOrEmpty(dto.Remark) || dto.Remark.Trim().Length == 0) return false;
            SaveRemark(dto.OrderId, dto.Remark, isUpload);
            return true;
        }

        /// <summary>
        /// Saves the remark on the order and, when asked, queues its upload; gives the upload
        /// task's id, else 0.
        /// </summary>
        protected int SaveRemark(int orderId, string remark, bool isUpload)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity order = new Entity("bill_order", helper).FindByKey(orderId);
                order["orderRemark"] = remark;
                order.UpdateByKey();
                int taskId = isUpload ? OrderUploadTask.Add(helper, order, OrderUploadTask.Remark, orderId) : 0;
                helper.Commit();
                return taskId;
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
