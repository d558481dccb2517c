/*
 * Runs product batch-edit work inside a progress-bar operation. ExcFactInProgessBar branches on
 * ExcCode to load edit info, rewrite rich-text content through a browser element, save property
 * edits grouped by the int keys passed in, or save other edit types grouped by product id. Both
 * save paths return resultList holding the saved entities first and the failed ids second, and set
 * ex to a summary exception when any item failed. Progress text and counters (CurOpereateInfo,
 * CurProgress, MaxProgress) come from the base controller and are updated as each item finishes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using NetShop.OperateUtil;
using NetShop.Client.Service;
using NetShop.Client.DTO;
using NetShopEngine;
using DataUtil;
using CommonUtil;
namespace NetShop.Client.Controller
{
    public class QQBatchEditController : ProductBaseController
    {
        /// <summary>
        /// Created in the constructor; every load and save in this controller goes through it.
        /// </summary>
        private QQBatchEditService service;

        public QQBatchEditController()
        {
            service = new QQBatchEditService();
        }

        /// <summary>
        /// 获取批量修改信息
        /// </summary>
        /// <param name="lstPrdIds"></param>
        /// <param name="batchEditType"></param>
        /// <returns></returns>
        public IList<EntityCustom> GetBatchEditInfo(List<int> lstPrdIds, QQBatchEditTypeEnum batchEditType)
        {
            return service.GetBatchEditInfo(lstPrdIds, batchEditType);
        }

        /// <param name="excCode"></param>
        /// <param name="argArr"></param>
        /// <param name="resultList"></param>
        /// <param name="ex"></param>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            ex = null;
            resultList = new List<object>();

            // Shows the task's own text before any branch starts its work.
            CurOpereateInfo = ExcText;
            if (ExcCode == "GetBatchEditInfo")
            {
                // argArr layout for this branch: [0] the product id list, [1] the edit type.
                List<int> lstId = argArr[0] as List<int>;
                QQBatchEditTypeEnum batchEditType = (QQBatchEditTypeEnum)argArr[1];
                IList<EntityCustom> lstRs = service.GetBatchEditInfo(lstId, batchEditType);
                resultList.Add(lstRs);
            }
            else if (ExcCode == "wb_DocumentCompleted")
            {
                // argArr layout here: [0] the edit list, [1] the HtmlElement used to reformat
                // content.
                IList<EntityCustom> curEditList = argArr[0] as IList<EntityCustom>;
                HtmlElement he = argArr[1] as HtmlElement;
                for (int i = 0; i < curEditList.Count; i++)
                {
                    // Entries that already carry a contentFormat field are left untouched, so only
                    // entries without one are formatted.
                    if (curEditList[i].GetField("contentFormat") != null)
                    {
                        continue;
                    }
                    curEditList[i].SetValue("contentFormat", FormatHtml(he, curEditList[i].GetString("content")));
                }
                // Returns with an empty resultList and a null ex.
                return;
            }
            else
            {
                // Any other code is mapped to an edit type; Property edits take a different
                // argument layout from every other type.
                QQBatchEditTypeEnum batchEditType1 = QQBatchEditTypeGetter.GetBatchEditType(ExcCode);
                if (batchEditType1 == QQBatchEditTypeEnum.Property)
                {
                    // argArr layout for Property: [0] int key to product ids, [1] the same key to
                    // property values, [2] the shop id.
                    Dictionary<int, IList<int>> qqProDirDIc = argArr[0] as Dictionary<int, IList<int>>;
                    Dictionary<int, IList<EditSortPropertyDTO>> proValuesDir = argArr[1] as Dictionary<int, IList<EditSortPropertyDTO>>;


                    int shopid = DataConvert.ToInt(argArr[2]);
                    BatchEditPrdProperty(qqProDirDIc, proValuesDir, shopid,out ex, out resultList);

                }
                else
                {
                    IList<EntityCustom> curEditList = argArr[0] as IList<EntityCustom>;
                    Save(curEditList, batchEditType1, out resultList, out ex);
                }

            }
        }
        
        /// <summary>
        /// 重写富文本格式
        /// </summary>
        /// <param name="he"></param>
        /// <param name="html"></param>
        /// <returns></returns>
        private string FormatHtml(HtmlElement he, string html)
        {
            // Returns the input unchanged when there is no element or nothing to format.
            if (he == null || String.IsNullOrEmpty(html))
            {
                return html;
            }
            // Assigning InnerHtml lets the browser parse the markup, and reading it back gives the
            // browser's own serialization of it.
            he.InnerHtml = html;
            
            if(he.InnerHtml==null)
            {
                return html;
            }
            return he.InnerHtml;
        }
        
        /// <summary>
        /// 批量修改商品属性
        /// </summary>
        /// <param name="prdIdListDir"></param>
        /// <param name="proValuesDir"></param>
        /// <param name="shopid"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void BatchEditPrdProperty(Dictionary<int, IList<int>> prdIdListDir, Dictionary<int, IList<EditSortPropertyDTO>> proValuesDir, int shopid, out Exception ex
            ,out IList<object> resultList)
        {
        

            ex = null;
            resultList = new List<object>();
            IList<EntityCustom> seccesslist = new List<EntityCustom>();
            List<int> failedlist = new List<int>();
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            // With no property values, returns at once with an empty resultList and a null ex,
            // before any product is touched.
            if (proValuesDir == null || proValuesDir.Count <= 0)
            {
              return;
            }


            // Total product count across all keys, used only in the header text; for example, keys
            // holding 3 and 2 ids give 5.
            int maxProgress = 0;
            foreach (KeyValuePair<int, IList<int>> item in prdIdListDir)
            {
                maxProgress += item.Value.Count;
            }
            int curSuccessProgress = 0;
            string allHeader = "共有" + prdIdListDir.Count + "个平台，累计" + maxProgress + "个商品的属性信息需要保存," + Environment.NewLine;
            string sysname = null, curNum = null;
            int curPrdid = 0, curId;
            IList<int> curPrdidIdList = null;
            IList<EditSortPropertyDTO> curlstEditSortPro = null;

            foreach (KeyValuePair<int, IList<int>> item in prdIdListDir)
            {
                curPrdid = item.Key;
                // The dictionary key is resolved to a system name for the progress text.
                sysname = SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(curPrdid));                
                curPrdidIdList = item.Value;
                // A key with no entry in proValuesDir passes null property values to
                // EditProductProperty.
                if (proValuesDir.ContainsKey(curPrdid))
                {
                    curlstEditSortPro = proValuesDir[curPrdid];
                }
                else
                {
                    curlstEditSortPro = null;
                }
                

                for (int i = 0; i < curPrdidIdList.Count; i++)
                {
                    curNum = i + 1 + "";
                    // CurProgress rises after every product, success or not, so this is the
                    // 1-based running position across all keys.
                    curSuccessProgress = CurProgress + 1;
                    curId = curPrdidIdList[i];
                    CurOpereateInfo = allHeader + "正在保存" + sysname + "第" + curNum + "个,累计第" + curSuccessProgress + "个商品的属性信息";
                    EntityCustom curEntity;
                    try
                    {
                        // Each product gets its own transaction, so the property edit and the list
                        // operation are written together, and one failure does not undo the
                        // others.
                        dbHelper.BeginTransaction();
                     
                        curEntity = service.EditProductProperty(dbHelper, curId, shopid, curlstEditSortPro);
                        SaveQQBuyItemOperation(dbHelper, curId, ListOperationEnum.Out);
                        seccesslist.Add(curEntity);
                        dbHelper.Commit();
                    }
                    catch (Exception oneError)
                    {
                        // On failure this product is rolled back, its id recorded and the error
                        // logged, and the loop goes on with the next product.
                        dbHelper.Rollback();
                        failedlist.Add(curId);
                        ExceptionLog.WriteLog(oneError);
                    }

                    CurProgress = CurProgress + 1;
                }
            }
            // Order matters to callers: saved entities first, failed ids second.
            resultList.Add(seccesslist);
            resultList.Add(failedlist);
            if (failedlist.Count > 0)
            {
                ex = new Exception("共有" + failedlist.Count + "个商品保存批量修改结果失败");
            }
        }


        public void Save(IList<EntityCustom> lstBatchEditInfo, QQBatchEditTypeEnum batchEditType,
            out IList<object> resultList, out Exception ex)
        {
            // Groups entries by their "id" field; for example, entries with ids 5, 5 and 7 give
            // {5: [a, b], 7: [c]}, and MaxProgress becomes 2.
            Dictionary<int, List<EntityCustom>> dir = new Dictionary<int, List<EntityCustom>>();
            foreach (EntityCustom en in lstBatchEditInfo)
            {
                List<EntityCustom> temp = new List<EntityCustom>();
                if (dir.ContainsKey(en.GetInt("id")))
                {
                    dir[en.GetInt("id")].Add(en);
                }
                else
                {
                    temp.Add(en);
                    dir.Add(en.GetInt("id"), temp);
                }
            }
            ex = null;
            resultList = new List<object>();

            IList<EntityCustom> lstSavedBatchEditInfo = new List<EntityCustom>();
            List<int> lstExceptionId = new List<int>();
            int curAll = 0;
            EntityCustom curEntity;
            int maxProgress = dir.Count;
            MaxProgress = maxProgress;
            string allHeader = "共有" + maxProgress + "个商品需要保存批量修改结果," + Environment.NewLine;

            foreach (int curId in dir.Keys)
            {
                curAll += 1;
                CurOpereateInfo = allHeader + "正在保存第" + curAll + "个商品的批量修改结果";
                // Every entry for the same product is saved separately through the service.
                foreach (EntityCustom currentPrdItemView in dir[curId])
                {
                    try
                    {
                        curEntity = service.Save(currentPrdItemView, batchEditType);
                        // Keeps the same returned entity, as judged by Contains, from being listed
                        // twice when several entries for one product are saved.
                        if (!lstSavedBatchEditInfo.Contains(curEntity))
                        {
                            lstSavedBatchEditInfo.Add(curEntity);
                        }
                    }
                    catch (Exception oneErr)
                    {
                        ExceptionLog.WriteLog(oneErr);
                        // A product id is recorded once, even if several of its entries fail.
                        if (!lstExceptionId.Contains(currentPrdItemView.GetInt("id")))
                        {
                            lstExceptionId.Add(currentPrdItemView.GetInt("id"));
                        }
                    }
                }
                // Progress advances once per product id, not once per entry, matching MaxProgress.
                CurProgress = CurProgress + 1;
            }
            resultList.Add(lstSavedBatchEditInfo);
            resultList.Add(lstExceptionId);
            // The summary counts distinct failed product ids.
            if (lstExceptionId.Count > 0)
            {
                ex = new Exception("共有" + lstExceptionId.Count + "个商品保存批量修改结果失败");
            }
        }
    }
}
