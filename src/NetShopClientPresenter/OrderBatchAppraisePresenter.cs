/*
 * Appraises a batch of orders with progress reporting. OnLoad gives the view the appraisal levels
 * and bad-appraisal reasons. ExcFactInProgessBar, an override of a BasePresenter hook, acts only
 * on the excCode "OnCommit": it unpacks the DTO and upload flag from the arguments and runs
 * OnCommit, which appraises each order row, advances the progress fields and collects failed rows.
 */
using System;
using System.Data;
using System.Collections.Generic;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;
using NetShopEngine;

namespace NetShopClientPresenter
{
    public class OrderBatchAppraisePresenter : BasePresenter
    {
        private IOrderBatchAppraiseView view;
        private OrderBatchAppraiseService service;

        public OrderBatchAppraisePresenter(IOrderBatchAppraiseView view)
        {
            this.view = view;
            this.service = new OrderBatchAppraiseService();
        }

        public void OnLoad()
        {
            DataTable dt= this.service.GetAppraiseLevel();
            DataTable dt2 = this.service.GetBadAppraiseReason();
            this.view.AfterOnLoad(dt, dt2);
        }

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            this.CurOpereateInfo = this.ExcText;
            if (excCode == "OnCommit")
            {
                List<int> lst = new List<int>();
                OrderBatchAppraiseDTO dto = argArr[0] as OrderBatchAppraiseDTO;
                // argArr must hold the DTO at index 0 and the upload flag at index 1;
                // Convert.ToBoolean accepts a bool or text such as "true".
                bool isUpload = Convert.ToBoolean(argArr[1]);

                lst=OnCommit(dto,isUpload,out ex, out resultList);
                
                // The list of non-zero results is appended after the failed rows, so it is the
                // last element of resultList.
                resultList.Add(lst);
            }
        }

        /// <summary>
        /// 保存页面数据
        /// </summary>
        public List<int> OnCommit(OrderBatchAppraiseDTO dto, bool isUpload, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> lst = new List<int>();
            // With no orders nothing is saved, MaxProgress is left unchanged, and an empty list
            // returns with ex null.
            if (dto.Orders.Count > 0)
            {
                int index = 0;
                int count = dto.Orders.Count;
                this.MaxProgress = count;
                string msg="共有" + count + "个订单需要保存," + Environment.NewLine;
                foreach (DataRow dr in dto.Orders)
                {
                    index++;
                    this.CurOpereateInfo = msg + "正在开始保存第" + index + "个订单";
                    try
                    {
                        // A zero result is not collected; a throwing row goes into resultList and
                        // the loop continues.
                        int res=service.BatchAppraise(dr, isUpload, dto);
                        
                       if (res!=0)
                       {
                           lst.Add(res);
                       }
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(dr);
                    }
                    this.CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                // Five orders with two throwing give an exception counting 2 and two rows in
                // resultList.
                ex = new Exception("共有"+resultList.Count+"个订单没有保存成功");
            }
            return lst;
        }
    }
    
}
