using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Changes what the buyer pays for an order not paid yet: each product's adjustment
    /// (curAdjustFee) and the postage.
    /// </summary>
    public class EditOrderPriceService : OrderOperationService
    {
        /// <summary>
        /// Fills the order's code, buyer, postage and payment into the DTO.
        /// </summary>
        public EditOrderPriceDTO GetOrderPrice(EditOrderPriceDTO dto)
        {
            Entity order = new Entity("bill_order").FindByKey(dto.OrderId);
            dto.OrderCode = order.GetString("orderCode");
            dto.BuyerNick = order.GetString("buyerNick");
            dto.PostFee = order.GetDecimal("postFee");
            dto.Payment = order.GetDecimal("payment");
            return dto;
        }

        /// <summary>
        /// The order's products: id, productName, price, nums, curAdjustFee (to edit), curTotalPrice.
        /// </summary>
        public DataTable GetOrderProduct(EditOrderPriceDTO dto)
        {
            return DbUtil.FindDtBySql("select id, productName, price, nums, curAdjustFee, curTotalPrice from bill_orderProduct where bill_order_id={0} order by id", dto.OrderId);
        }

        /// <summary>
        /// Saves each product's adjustment (its total: price × number + adjustment) and the
        /// postage; the payment becomes the products' totals and the postage. Queues the upload
        /// when asked. False when the order is no longer waiting for payment.
        /// </summary>
        public bool SaveOrderPrice(EditOrderPriceDTO dto, DataTable dt, bool isUpload)
        {
            decimal sum = 0;
            bool ok = ChangeOrder(dto.OrderId, OrderStatusEnum.WaitBuyerPay, OrderUploadTask.Price, isUpload, (helper, order) =>
            {
                foreach (DataRow row in dt.Rows)
                {
                    decimal adjust = DataConvert.ToDecimal(row["curAdjustFee"]);
                    decimal total = DataConvert.ToDecimal(row["price"]) * DataConvert.ToInt(row["nums"]) + adjust;
                    helper.ExecuteNonQuery("update bill_orderProduct set curAdjustFee={0}, curTotalPrice={1} where id={2} and bill_order_id={3}",
                        adjust, total, DataConvert.ToInt(row["id"]), dto.OrderId);
                    sum += total;
                }
                order["postFee"] = dto.PostFee;
                order["payment"] = sum + dto.PostFee;
            });
            if (ok) dto.Payment = sum + dto.PostFee;
            return ok;
        }
    }
}
