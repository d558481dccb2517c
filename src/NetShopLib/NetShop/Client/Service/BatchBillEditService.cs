using System.Collections.Generic;
using System.Linq;
using DataUtil;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// A batch edit of orders: one column (the remark or the seller's message) changed on each.
    /// </summary>
    public class BatchBillEditService : BaseService
    {
        private static string Column(BatchBillEditTypeEnum batchEditType)
        {
            return batchEditType == BatchBillEditTypeEnum.Remark ? "orderRemark" : "sellerMessage";
        }

        /// <summary>
        /// The orders' id, code, buyer and the edited column.
        /// </summary>
        public IList<EntityCustom> GetBatchBillEditInfo(List<int> lstBillIds, BatchBillEditTypeEnum batchEditType)
        {
            string ids = lstBillIds.Count == 0 ? "0" : string.Join(",", lstBillIds);
            return DbUtil.FindBySql("select id, orderCode, buyerNick, " + Column(batchEditType) + " from bill_order where id in (" + ids + ") order by id");
        }

        /// <summary>
        /// Saves the edited column of the order; gives the order as it is now.
        /// </summary>
        public EntityCustom Save(EntityCustom batchBillEditInfo, BatchBillEditTypeEnum batchEditType)
        {
            string column = Column(batchEditType);
            int id = batchBillEditInfo.GetInt("id");
            DbUtil.ExecuteSql("update bill_order set " + column + "={0} where id={1}", batchBillEditInfo[column], id);
            return DbUtil.FindBySql("select id, orderCode, buyerNick, " + column + " from bill_order where id={0}", id).First();
        }
    }
}
