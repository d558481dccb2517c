using System;
using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Rates orders: one bill_appraise row per product of the order, and the order marked rated.
    /// </summary>
    public class OrderBatchAppraiseService : BaseService
    {
        /// <summary>
        /// The ratings of the platform (dictionary "pjdj").
        /// </summary>
        public DataTable GetAppraiseLevel(int sysId)
        {
            return GetDtValueAndNameOfSysEnum(sysId, "pjdj");
        }

        /// <summary>
        /// The reasons of a bad rating of the platform (dictionary "cpyy").
        /// </summary>
        public DataTable GetBadAppraiseReason(int sysId)
        {
            return GetDtValueAndNameOfSysEnum(sysId, "cpyy");
        }

        /// <summary>
        /// Rates the order of the row; gives the upload task's id, else 0.
        /// </summary>
        public int BatchAppraise(DataRow row, bool isUpload, OrderBatchAppraiseDTO dto)
        {
            return Appraise(DataConvert.ToInt(row["id"]), dto.AppraiseLevel, dto.BadReason, dto.Content, isUpload);
        }

        /// <summary>
        /// Rates every product of the order and, when asked, queues the rating's upload; gives
        /// the upload task's id, else 0.
        /// </summary>
        protected int Appraise(int orderId, string appraiseLevel, string badReason, string content, bool isUpload)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity order = new Entity("bill_order", helper).FindByKey(orderId);
                DateTime now = DateTime.Now;
                foreach (Entity product in new Entity("bill_orderProduct", helper).FindByWhere("bill_order_id={0}", orderId))
                {
                    Entity appraise = new Entity("bill_appraise", helper);
                    appraise["bill_order_id"] = orderId;
                    appraise["bill_orderProduct_id"] = product.GetInt("id");
                    appraise["orderCode"] = order.GetString("orderCode");
                    appraise["appraiseLevel"] = appraiseLevel;
                    appraise["badReason"] = badReason;
                    appraise["content"] = content;
                    appraise["appraiseTime"] = now;
                    appraise.Insert();
                }
                helper.ExecuteNonQuery("update bill_order set isAppraise=1 where id={0}", orderId);
                int taskId = isUpload ? OrderUploadTask.Add(helper, order, OrderUploadTask.Appraise, orderId) : 0;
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
