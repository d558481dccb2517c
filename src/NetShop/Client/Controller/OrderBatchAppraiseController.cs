/*
 * Loads appraisal choices and saves a batch of order appraisals. OnLoad returns two lookup tables
 * for a system id. The progress-bar hook, given the code "OnCommit", unpacks a DTO and an upload
 * flag and runs OnCommit. OnCommit sends each order row to the service and advances the progress
 * count as it goes. Rows that throw are collected and summarised in one exception, and non-zero
 * service results are returned.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.Service;
using System.Data;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Controller
{
    public class OrderBatchAppraiseController:BaseController
    {
        private OrderBatchAppraiseService service;
        public OrderBatchAppraiseController()
            : base()
        {
            service = new OrderBatchAppraiseService();
        }

        public void OnLoad(int sysId, out DataTable dt1, out DataTable dt2)
        {
            dt1 = service.GetAppraiseLevel(sysId);
            dt2 = service.GetBadAppraiseReason(sysId);
        }

        /// <summary>
        /// Only "OnCommit" does work here; any other code returns an empty list and a null
        /// exception. argArr[0] must be the DTO and argArr[1] must be convertible to bool.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            CurOpereateInfo = ExcText;
            if (excCode == "OnCommit")//发送前确定
            {
                List<int> lst1 = new List<int>();
                OrderBatchAppraiseDTO dto = argArr[0] as OrderBatchAppraiseDTO;
                bool isUpload = Convert.ToBoolean(argArr[1]);
                // OnCommit replaces resultList with its list of failed rows, so the id list is
                // appended after them. For example, with three orders where the second throws, the
                // result is [row2, ids].
                lst1 = OnCommit(dto, isUpload, out ex, out resultList);
                resultList.Add(lst1);
            }
        }
   
            /// <summary>
        /// 提交保存时 出发的事件
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="isUpload">是否需要上传</param>
        public List<int> OnCommit(OrderBatchAppraiseDTO dto, bool isUpload, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> ints = new List<int>();
            if (dto.Orders.Count > 0)
            {
                int curCount = 0;
                int totalCount = dto.Orders.Count;
                MaxProgress = totalCount;
                string movingInfo = "共有" + totalCount + "个订单需要保存," + Environment.NewLine;
                foreach (DataRow row in dto.Orders)
                {
                    curCount++;
                    CurOpereateInfo = movingInfo  + "正在开始保存第" + curCount + "个订单";
                    try
                    {
                            int ret = service.BatchAppraise(row, isUpload, dto);
                        // A service result of 0 is dropped; any other value is returned to the
                        // caller.
                        if (ret != 0)
                        {
                            ints.Add(ret);
                        }
                    }
                    catch (Exception exp)
                    {
                        ExceptionLog.WriteLog(exp);
                        resultList.Add(row);
                    }


                    // This advances for every row, failed or not, so three orders end at 3, which
                    // equals MaxProgress.
                    CurProgress++;
                }
            }


            // With no orders, or with no row throwing, ex stays null and an empty or partial id
            // list is returned.
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count  + "个订单没有保存成功");
            }

            return ints;
        }
    }
}
