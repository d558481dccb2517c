using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Closes the trade of an order or of some of its products; only an order the buyer has not
    /// paid yet can be closed. The order closes when none of its products is left open.
    /// </summary>
    public class CloseOrderProductService : OrderOperationService
    {
        /// <summary>
        /// Fills the order's code, buyer and payment into the DTO.
        /// </summary>
        public CloseOrderProductDTO GetOrderTraderProduct(CloseOrderProductDTO dto)
        {
            Entity order = new Entity("bill_order").FindByKey(dto.OrderId);
            dto.OrderCode = order.GetString("orderCode");
            dto.BuyerNick = order.GetString("buyerNick");
            dto.Payment = order.GetDecimal("payment");
            return dto;
        }

        /// <summary>
        /// The order's products still open, and all of them.
        /// </summary>
        public void GetOrderProduct(CloseOrderProductDTO dto, out DataTable orderTraderProduct, out DataTable orderProduct)
        {
            const string sql = "select id, productName, productSellProperty, price, nums, curTotalPrice, productState from bill_orderProduct where bill_order_id={0}";
            orderTraderProduct = DbUtil.FindDtBySql(sql + " and productState<>{1} order by id", dto.OrderId, (int)OrderProductStatusEnum.Closed);
            orderProduct = DbUtil.FindDtBySql(sql + " order by id", dto.OrderId);
        }

        /// <summary>
        /// The reasons for closing (dictionary "gbyy").
        /// </summary>
        public DataTable GetCloseReason()
        {
            return GetDtValueAndNameOfSysEnum(0, "gbyy");
        }

        /// <summary>
        /// Closes the products of the ids, or all of them, with the reason and, when asked, queues
        /// the closing's upload; false when the order is not waiting for payment.
        /// </summary>
        public bool SaveCloseOrderProduct(CloseOrderProductDTO dto, List<int> listOrderProductID, bool isAll, bool isUpload)
        {
            return ChangeOrder(dto.OrderId, OrderStatusEnum.WaitBuyerPay, OrderUploadTask.Close, isUpload, (helper, order) =>
            {
                string products = isAll ? "" : " and id in (" + (listOrderProductID.Count == 0 ? "0" : string.Join(",", listOrderProductID)) + ")";
                helper.ExecuteNonQuery("update bill_orderProduct set productState={0} where bill_order_id={1}" + products, (int)OrderProductStatusEnum.Closed, dto.OrderId);
                int open = new Entity("bill_orderProduct", helper).CountByWhere("bill_order_id={0} and productState<>{1}", dto.OrderId, (int)OrderProductStatusEnum.Closed);
                order["closeReason"] = dto.Reason;
                if (open == 0) order["state"] = (int)OrderStatusEnum.Closed;
            });
        }
    }
}
