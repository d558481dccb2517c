/*
 * Saves a remark on a batch of orders while reporting progress. The base presenter's progress
 * machinery calls ExcFactInProgessBar with code "OnCommit" and the arguments [dto, isUpload].
 * OnCommit then saves each order row through the service, updating the shared MaxProgress,
 * CurProgress and CurOpereateInfo progress state. A failing row is logged and collected rather
 * than stopping the batch, and any failures produce one summary exception at the end.
 */
using System;
using System.Collections.Generic;
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;
using System.Data;
using DataUtil;
using NetShopEngine;
using CommonUtil;

namespace NetShopClientPresenter
{
    public class OrderBatchRemarkPresenter : BasePresenter
    {
        private IOrderBatchRemarkView view;
        private OrderBatchRemarkService service;
        public OrderBatchRemarkPresenter(IOrderBatchRemarkView view)
        {
            this.view = view;
            service = new OrderBatchRemarkService();
        }

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            // The progress text starts from ExcText before any order is processed.
            CurOpereateInfo = ExcText;
            if ("OnCommit".Equals(excCode))
            {              
                List<int> taskIdList = new List<int>();
                OrderBatchRemarkDTO dto = argArr[0] as OrderBatchRemarkDTO;
                // argArr must hold the DTO at index 0 and the upload flag at index 1. Any other
                // code leaves resultList empty and ex null.
                bool isUpload = Convert.ToBoolean(argArr[1]);

                taskIdList = OnCommit(dto, isUpload, out ex, out resultList);

                // resultList comes back holding the failed order rows followed by the task id list
                // as its last element. For example, 5 orders with 2 failures gives [row, row,
                // ids], where ids has at most 3 entries.
                resultList.Add(taskIdList);
            }
        }

        /// <summary>
        /// 保存批量备注信息
        /// </summary>
        public List<int> OnCommit(OrderBatchRemarkDTO dto, bool isUpload, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> taskIdList = new List<int>();
            // dto and dto.Orders are read directly, so neither may be null. An empty batch leaves
            // the progress maximum unchanged, returns no ids and sets no exception.
            if (dto.Orders.Count > 0)
            {
                int i = 0;
                int allCnt = dto.Orders.Count;
                
                MaxProgress = allCnt;

                string curOpereateInfoHead = "共有" + allCnt + "个订单需要保存," + Environment.NewLine;

                foreach (DataRow row in dto.Orders)
                {
                    i++;
                    CurOpereateInfo = curOpereateInfoHead + "正在开始保存第" + i + "个订单";
 

                    try
                    {
                        int taskId = service.BatchRemark(row, isUpload, dto);
                        // A task id of 0 adds nothing to the list.
                        if (taskId != 0)
                        {
                            taskIdList.Add(taskId);
                        }                        
                    }
                    catch (Exception exInner)
                    {
                        ExceptionLog.WriteLog(exInner);
                        resultList.Add(row);
                    }
                    // Progress advances for failed rows too, so it reaches allCnt by the end of
                    // the loop.
                    CurProgress++;
                }                

            }
            if (resultList.Count > 0)
            {
                // The message gives only the number of failures; the failed rows themselves are in
                // resultList.
                ex = new Exception("共有" + resultList.Count + "个订单没有保存成功");
            }
            return taskIdList;
        }
    }
}
