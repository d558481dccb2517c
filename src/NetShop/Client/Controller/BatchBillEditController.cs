/*
 * Loads batch-edit data for a set of bills and saves each edited entity one by one through
 * BatchBillEditService when the base controller's progress-bar hook runs it. Save reports progress
 * for each bill. It logs any exception and collects the ids of bills whose save threw. Successes
 * and failures come back together in resultList instead of stopping at the first error.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.Service;
using DataUtil;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Controller
{
    public class BatchBillEditController : BaseController
    {
        private BatchBillEditService service;
        public BatchBillEditController()
        {
            service = new BatchBillEditService();
        }
        public IList<EntityCustom> GetBatchEditInfo(List<int> lstBillIds,BatchBillEditTypeEnum batchEditType)
        {
            return service.GetBatchBillEditInfo(lstBillIds, batchEditType);
        }
        protected override void ExcFactInProgessBar(string excCode, object[] argArr,out IList<object> resultList, out Exception ex)
        {
            ex = null;
            resultList = new List<object>();
            this.CurOpereateInfo = this.ExcText;
            // The edit type is resolved from the ExcCode property. argArr[0] is expected to hold
            // the IList<EntityCustom> to save.
            BatchBillEditTypeEnum batchEditType = BatchBillEditTypeGetter.GetBatchBillEditType(this.ExcCode);
            IList<EntityCustom> batchEditInfo=argArr[0] as IList<EntityCustom>;
            this.Save(batchEditInfo,batchEditType, out resultList, out ex);
        }
        /// <summary>
        /// resultList always gets two items: index 0 holds the saved entities and index 1 the
        /// failed bill ids, each read from the entity's "id" field. ex is set only when at least
        /// one save failed. For example, 5 bills with 2 failures give 3 results, 2 ids and an error
        /// counting 2.
        /// </summary>
        public void Save(IList<EntityCustom> lstBatchBillEditInfo, BatchBillEditTypeEnum batchEditType,out IList<object> resultList, out Exception ex)
        {
            ex = null;
            resultList = new List<object>();
            IList<EntityCustom> lstResult = new List<EntityCustom>();
            List<int> lstErrorBillIds = new List<int>();
            int index = 0;
            int count = lstBatchBillEditInfo.Count;
            this.MaxProgress = count;
            string info = "共有" + count + "个订单需要保存批量修改结果," + Environment.NewLine;
            foreach (EntityCustom batchBillEditInfo in lstBatchBillEditInfo)
            {
                index++;
                this.CurOpereateInfo = info + "正在保存第" + index + "个订单的批量修改结果";
                try
                {
                    EntityCustom enttityResult = this.service.Save(batchBillEditInfo, batchEditType);
                    lstResult.Add(enttityResult);
                }
                catch (Exception exTemp)
                {
                    ExceptionLog.WriteLog(exTemp);
                    lstErrorBillIds.Add(batchBillEditInfo.GetInt("id"));
                }
                // Incremented after failures too, so progress still reaches MaxProgress.
                this.CurProgress += 1;
            }
            resultList.Add(lstResult);
            resultList.Add(lstErrorBillIds);
            if (lstErrorBillIds.Count > 0)
            {
                ex = new Exception("共有" + lstErrorBillIds.Count + "个订单保存批量修改结果失败");
            }
        }
    }
}
