/*
 * Runs batch edits of products for the client: it loads edit info, normalizes HTML content, and
 * saves results either row by row or as property values per platform. ExcFactInProgessBar is the
 * entry point for the progress-bar base class. It picks a branch from ExcCode and reads that
 * branch's inputs by position from argArr. Both save paths report through CurOpereateInfo and
 * CurProgress and carry on past a failing product. They return a list holding the successful
 * entities and then the failed product ids, and set an exception when any product failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DataUtil;
using NetShopEngine;
using NetShop.OperateUtil;
using System.Windows.Forms;

using NetShop.Client.Service;

using CommonUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    public class BatchEditController : ProductBaseController
    {
        private BatchEditService service;
        public BatchEditController()
        {
            service = new BatchEditService();
        }

        /// <summary>
        /// Calls the same service query as the GetBatchEditInfo branch below, but directly instead
        /// of through the progress bar.
        /// </summary>
        public IList<EntityCustom> GetBatchEditInfo(List<int> lstPrdIds, int sysId, BatchEditTypeEnum batchEditType)
        {
            return service.GetBatchEditInfo(lstPrdIds, sysId, batchEditType);
        }

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // resultList and ex are reset before branching, so a branch that fills nothing leaves
            // an empty list and no exception.
            ex = null;
            resultList = new List<object>();

            CurOpereateInfo = ExcText;

            if (ExcCode == "GetBatchEditInfo")//获取批量编辑的基本信息
            {
                // Layout of argArr for this branch: [0] is the product id list, [1] the platform
                // id and [2] the edit type. The one result is the entity list.
                List<int> lstPrdIds = argArr[0] as List<int>;
                int sysId = DataConvert.ToInt(argArr[1]);
                BatchEditTypeEnum batchEditType = (BatchEditTypeEnum)argArr[2];
                IList<EntityCustom> resultobj = service.GetBatchEditInfo(lstPrdIds, sysId, batchEditType);
                resultList.Add(resultobj);
            }
            else if (ExcCode == "wb_DocumentCompleted")
            {
                // Entities are updated in place and resultList stays empty here. Only rows whose
                // contentFormat field is null get a formatted copy of their content, so rows
                // already formatted are left alone.
                IList<EntityCustom> lstResult = argArr[0] as IList<EntityCustom>;
                HtmlElement he = argArr[1] as HtmlElement;
                for (int i = 0; i < lstResult.Count; i++)
                {
                    if (null == lstResult[i].GetField("contentFormat"))
                    {
                        lstResult[i].SetValue("contentFormat", FormatHtml(he, lstResult[i].GetString("content")));
                    }
                }
            }
            else
            {
                // Any other code maps to a batch edit type. Property edits take per-platform
                // dictionaries and a shop id; every other type takes a flat entity list and the
                // isSaveSell flag.
                BatchEditTypeEnum batchEditType = BatchEditTypeGetter.GetBatchEditType(ExcCode);
                if (batchEditType == BatchEditTypeEnum.PrdProperty)//-----批量保存商品属性信息-----------
                {
                    Dictionary<int, IList<int>> prdIdListDir = argArr[0] as Dictionary<int, IList<int>>;
                    Dictionary<int, IList<EditSortPropertyDTO>> proValuesDir = argArr[1] as Dictionary<int, IList<EditSortPropertyDTO>>;
                    int shopid = DataConvert.ToInt(argArr[2]);
                    BatchEditPrdProperty(prdIdListDir, proValuesDir, shopid, out ex, out resultList);

                } //-----批量保存商品属性信息-----------
                else
                {
                    IList<EntityCustom> lstSaveBatchEditInfo = argArr[0] as IList<EntityCustom>;
                    bool IsSaveSell = DataConvert.ToBoolean(argArr[1]);
                    Save(lstSaveBatchEditInfo, batchEditType, IsSaveSell, out resultList, out ex);
                }
            }
        }


        /// <summary>
        /// Normalizes markup by assigning it to the element's InnerHtml and reading it back, so the
        /// browser control rewrites it. The input comes back unchanged when there is no element,
        /// the text is null or empty, or the read-back is null.
        /// </summary>
        private string FormatHtml(HtmlElement he, string html)
        {
            if (null == he || String.IsNullOrEmpty(html))
            {
                return html;
            }
            he.InnerHtml = html;
            if (null == he.InnerHtml)
            {
                return html;
            }
            return he.InnerHtml;
        }

        /// <summary>
        /// Saves property values one product at a time, each in its own transaction on one shared
        /// helper, so a failure rolls back only that product. prdIdListDir maps platform id to
        /// product ids, and proValuesDir maps platform id to the values to apply.
        /// </summary>
        private void BatchEditPrdProperty(Dictionary<int, IList<int>> prdIdListDir, Dictionary<int, IList<EditSortPropertyDTO>> proValuesDir, int shopid, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            IList<EntityCustom> resultSucList = new List<EntityCustom>();
            List<int> resultFailList = new List<int>();

            IDbHelper j3 = DbHelperFactory.GetDbHelper();
            // With no property values the method returns an empty resultList and a null ex, before
            // any progress is reported.
            if (proValuesDir == null || proValuesDir.Count <= 0)
                return;
            // Example: {1:[10,11], 2:[20]} gives cnttotal 3 across 2 platforms. The total is used
            // only in the progress text.
            int cnttotal = 0;
            foreach (KeyValuePair<int, IList<int>> values in prdIdListDir)
            {
                cnttotal += values.Value.Count;
            }
            int sum = 0;
            int i = 0;
            int prdId = 0;
            string sysName = "";
            string extmsg = "共有" + prdIdListDir.Count + "个平台，累计" + cnttotal + "个商品的属性信息需要保存," + Environment.NewLine;
            foreach (KeyValuePair<int, IList<int>> value in prdIdListDir)
            {
                int sysId = value.Key;
                sysName = SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId));
                IList<int> ids = value.Value;
                IList<EditSortPropertyDTO> proValues;
                if (proValuesDir.ContainsKey(sysId))
                {
                    proValues = proValuesDir[sysId];
                }
                else
                {
                    proValues = null;  //值为空时则意味着参照商品不是这个平台的商品
                }
                int j;
                for (int k = 0; k < ids.Count; ++k)
                {
                    j = k + 1;
                    // sum is a running count across all platforms, taken from CurProgress, while j
                    // restarts at 1 for each platform. This method does not set MaxProgress.
                    sum = CurProgress + 1;
                    prdId = ids[k];
                    CurOpereateInfo = extmsg + "正在保存" + sysName + "第" + j + "个,累计第" + sum + "个商品的属性信息";
                    
                    try
                    {
                        j3.BeginTransaction();
                        EntityCustom resultObj = service.EditProductProperty(j3, prdId, shopid, proValues);
                        // Amazon products get a pending Amazon operation unless their sp_item row
                        // is in the AmazonReject state; if no row is found, state stays 0 for the
                        // comparison. Products on other platforms get a plain edit operation.
                        if (sysId == (int)SysInfoEnum.Amazon)
                        {
                            Entity entity_item = new Entity("sp_item", j3).FindByKey(prdId);
                            int state = 0;
                            if (null != entity_item)
                            {
                                 state = entity_item.GetInt("state");
                            }
                            if (state != (int)ProductStateEnum.AmazonReject)
                            {
                                SaveAmazonItemOperation(j3, prdId, ListOperationEnum.Edit, DataConvert.ToString((int)AmazonItemOpFlag.Pending));  //post the lastest infomation
                            }
                        }
                        else
                        {
                            SaveItemOperation(j3, prdId, ListOperationEnum.Edit);
                        }
                        resultSucList.Add(resultObj);
                        j3.Commit();
                    }
                    catch (Exception rt)
                    {
                        // Only this product's work is undone. Its id is recorded, and CurProgress
                        // still advances, so the count covers failed products too.
                        j3.Rollback();
                        resultFailList.Add(prdId);
                        ExceptionLog.WriteLog(rt);
                    }
                    CurProgress += 1;
                }
            }
            // The order of results is fixed: index 0 holds the successful entities and index 1 the
            // failed product ids.
            resultList.Add(resultSucList);
            resultList.Add(resultFailList);
            if (resultFailList.Count > 0)
            {
                ex = new Exception("共有" + resultFailList.Count + "个商品保存批量修改结果失败");
            }
        }



        /// <summary>
        /// 保存批量编辑的结果，其中isSaveSell表示布尔标记，为是否保存到系统中的交易列表中
        /// </summary>
        /// <param name="lstBatchEditInfo"></param>
        public void Save(IList<EntityCustom> lstBatchEditInfo, BatchEditTypeEnum batchEditType, bool isSaveSell, out IList<object> resultList, out Exception ex)
        {
            // Groups rows by their id field so that progress counts products, not rows. For
            // example, rows with ids 5, 5 and 7 make two groups and set MaxProgress to 2.
            Dictionary<int, List<EntityCustom>> dicBatchEditInfo = new Dictionary<int, List<EntityCustom>>();
            foreach (EntityCustom item in lstBatchEditInfo)
            {
                List<EntityCustom> lstCells = new List<EntityCustom>();
                if (dicBatchEditInfo.ContainsKey(item.GetInt("id")))
                {
                    dicBatchEditInfo[item.GetInt("id")].Add(item);
                }
                else
                {
                    lstCells.Add(item);
                    dicBatchEditInfo.Add(item.GetInt("id"), lstCells);
                }
            }
            ex = null;
            resultList = new List<object>();
            IList<EntityCustom> resultSucList = new List<EntityCustom>();
            List<int> resultFailList = new List<int>();
            int sum = 0;
            int total = dicBatchEditInfo.Count;
            MaxProgress = total;
            string extmsg = "共有" + total + "个商品需要保存批量修改结果," + Environment.NewLine;
            foreach (int productId in dicBatchEditInfo.Keys)
            {
                sum++;
                CurOpereateInfo = extmsg + "正在保存第" + sum + "个商品的批量修改结果";
                foreach (EntityCustom info in dicBatchEditInfo[productId])
                {
                    // Each row is saved on its own through the service. A failing row is logged
                    // and its product id recorded once, and the other rows of the same product are
                    // still tried.
                    try
                    {
                        EntityCustom resultObj = service.Save(info, batchEditType, isSaveSell);
                        // Contains keeps an equal result entity from being listed twice when
                        // several rows of one product return it.
                        if (!resultSucList.Contains(resultObj))
                        {
                            resultSucList.Add(resultObj);
                        }
                    }
                    catch (Exception tt)
                    {
                        ExceptionLog.WriteLog(tt);
                        if (!resultFailList.Contains(info.GetInt("id")))
                        {
                            resultFailList.Add(info.GetInt("id"));
                        }
                    }
                }
                CurProgress += 1;
            }
            resultList.Add(resultSucList);//保存成功的结果,界面呈现该部分结果
            resultList.Add(resultFailList);
            if (resultFailList.Count > 0)
            {
                ex = new Exception("共有" + resultFailList.Count + "个商品保存批量修改结果失败");
            }
        }
        //取售后问题分类
        public IList<Entity> GetAfterSale(int shopId)
        {
            return service.GetAfterSales(shopId);
        }

        /// <summary>
        /// Passes the after-sale id and shop id straight to the service and returns its entity.
        /// </summary>
        public Entity GetAfterSaleById(string afterSaleId,int shopId)
        {
            return service.GetAfterSaleById(afterSaleId, shopId);
        }
    }
}
