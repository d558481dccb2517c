/*
 * Lists, deletes, restores and puts on sale QQbuy products, passing each request to
 * QQBuyProductListService and running the batch jobs inside the progress-bar framework of
 * ProductBaseController. ExcFactInProgessBar maps a string code to GetPrdInfo, DeleteItemData,
 * RecItemList or SaveOnSell, and puts the single result (a table or a failure count) into
 * resultList. The batch methods share one pattern: set MaxProgress, reset CurProgress, rewrite
 * CurOpereateInfo for each unit, call the service once per unit and count false results. Products
 * are linked as parent and child through a parentid column, and listing, deletion and restore each
 * follow that link.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.DTO;
using CommonUtil;
using NetShop.OperateUtil;
using NetShop.Client.Service;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// QQbuy商品列表控制器
    /// </summary>
    public class QQBuyProductListController : ProductBaseController
    {
        /// <summary>
        /// Created in the constructor and used by every method in this controller.
        /// </summary>
        private QQBuyProductListService qqBuyProductListService;

        /// <summary>
        /// 构造函数
        /// </summary>
        public QQBuyProductListController()
        {
            qqBuyProductListService = new QQBuyProductListService();
        }

        /// <summary>
        /// 查询产品信息
        /// </summary>
        /// <param name="productListQuery">商品条件定义</param>
        /// <returns>返回产品信息列表</returns>
        public DataTable GetPrdInfo(ProductListQuery productListQuery)
        {
            //获取产品数据
            DataTable dt = qqBuyProductListService.GetPrdInfo(productListQuery);
            // The loop walks this snapshot, so it covers only the rows the service returned and
            // not the parent rows imported into dt during the loop.
            DataTable copyDt = dt.Copy();
            // The key on id lets Rows.Contains find a parent by its id. Imported rows join the key
            // too, so a parent shared by several children is fetched only once.
            dt.PrimaryKey = new DataColumn[] { dt.Columns["id"] };
            foreach (DataRow dr in copyDt.Rows)
            {
                //parentid为父ID字段
                int parentId = CommonUtil.DataConvert.ToInt(dr["parentid"]);
                // Only a parent missing from the result is fetched. For example, rows {id 7,
                // parentid 5} and {id 8, parentid 5} without row 5 fetch id 5 once. Parents added
                // here are not in copyDt, so their own parents are never looked up.
                if (parentId > 0 && !dt.Rows.Contains(parentId))
                {
                    DataTable dtTemp = dt.Clone();
                    // The parent is loaded by an id filter and a fresh ProductListQuery instead of
                    // the caller's conditions, and its rows replace dtTemp.
                    dtTemp = qqBuyProductListService.GetPrdDataBySql("id=" + parentId, new ProductListQuery(), false);
                    foreach (DataRow drow in dtTemp.Rows)
                    {
                        dt.ImportRow(drow);
                    }
                }
            }
            return dt;
        }


        /// <summary>
        /// 在进度条中执行具体的功能
        /// </summary>
        /// <param name="excCode">功能代码</param>
        /// <param name="argArr">参数数组</param>
        /// <param name="resultList">返回的结果列表</param>
        protected override void ExcFactInProgessBar(string excCode,
                    object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // Each code is tested separately. An unknown code leaves resultList empty, and ex
            // stays null because nothing here catches exceptions.
            resultList = new List<object>();
            ex = null;
            if (excCode == "GetPrdInfo")
            {
                // The layout of argArr depends on the code; here [0] is the query.
                ProductListQuery productListQuery = argArr[0] as
                                ProductListQuery;
                DataTable productInfo = GetPrdInfo(productListQuery);
                resultList.Add(productInfo);
            }
            if (excCode == "DelItemInfo")
            {
                // Arguments: [0] the product ids, [1] the upload flag string, and [2] the state
                // that chooses which service delete call is used.
                List<int> prdIds = argArr[0] as List<int>;
                string isUpload = argArr[1] as string;
                NodeProductStateEnum nodeProductState = (NodeProductStateEnum)argArr[2];
                int delItemCount = DeleteItemData(prdIds, isUpload, nodeProductState);
                resultList.Add(delItemCount);
            }
            if (excCode == "RecItemList")
            {
                List<int> prdIds = argArr[0] as List<int>;
                int recItemCount = RecItemList(prdIds);
                resultList.Add(recItemCount);
            }
            if (excCode == "EnlistItem") //include 批量选项操作里的上架下架
            {
                List<int> prdIds = argArr[0] as List<int>;
                // [1] is passed unchanged to the service for every id and also names the operation
                // in the progress text.
                ListOperationEnum listoperation = (ListOperationEnum)argArr[1];
                int saveItemCount = SaveOnSell(prdIds, listoperation);
                resultList.Add(saveItemCount);
            }
        }

        /// <summary>
        /// 上架
        /// </summary>
        /// <param name="lstPrdIds">商品ID集合</param>
        /// <param name="listOperationEnum">商品操作类型</param>
        /// <returns>返回处理失败的商品数量</returns>
        private int SaveOnSell(List<int> lstPrdIds, ListOperationEnum listOperationEnum)
        {
            int errorNum = 0;  //上架出问题的商品数量
            int processingNum = 0;  //正在处理的商品数量
            int count = lstPrdIds.Count; //总共需要处理的商品数量
            // Progress advances one step per product id.
            this.MaxProgress = count;
            string listOperationStr = string.Empty;
            // None has no operation code, so a generic verb goes into the progress text.
            if (listOperationEnum.Equals(ListOperationEnum.None))
            {
                listOperationStr = "处理";
            }
            else
            {
                listOperationStr = ListOperationGetter.GetListOperationCode(listOperationEnum);
            }
            // The header is built once, and each item appends its position. For example, 3 ids
            // show the total 3 with lines for items 1, 2 and 3.
            string startStr = "共有" + count + "个商品需要" + listOperationStr + "," +Environment.NewLine;
            CurProgress = 0;
            bool result = true;
            foreach (int id in lstPrdIds)
            {
                processingNum++;
                CurOpereateInfo = startStr + "正在" + listOperationStr + "第" + processingNum
                   + "个商品";
                result = qqBuyProductListService.SaveOnSell(id, listOperationEnum);
                // A false return from the service counts as one failure. The method returns the
                // number of failures, not the number saved.
                if (!result) errorNum++;
                CurProgress += 1;
            }
            return errorNum;
        }

        /// <summary>
        /// 删除本地端商品信息
        /// </summary>
        /// <param name="lstPrdIds">本地端商品ID集合</param>
        /// <param name="isUpload">是否已经上传</param>
        private int DeleteItemData(List<int> lstPrdIds, string isUpload, NodeProductStateEnum nodeProductStateEnum)
        {
            // Groups the selection by top-level product: the key is the parent id and the value is
            // the list of selected children. A top-level product keys itself with an empty list
            // unless a child already made its group. Example: ids 5 (no parent), 7 and 8 (parent
            // 5) give {5: [7, 8]}, a single group, in whatever order the ids arrive.
            Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>();
            foreach (int prdId in lstPrdIds)
            {
                int parentid = qqBuyProductListService.GetItemParentid(prdId);
                if (parentid > 0)
                {
                    List<int> lstTemp = new List<int>();
                    lstTemp.Add(prdId);
                    if (dictionary.ContainsKey(parentid))
                    {
                        dictionary[parentid].Add(prdId);
                    }
                    else
                    {
                        dictionary.Add(parentid, lstTemp);
                    }
                }
                else
                {
                    if (!dictionary.ContainsKey(prdId))
                    {
                        dictionary.Add(prdId, new List<int>());
                    }
                }
            }
            int errorNum = 0;   //删除异常的商品数量
            int processingNum = 0;  //正在处理的商品数量
            // Progress and the returned failure count are per group, not per product, so the
            // example above makes one step.
            int count = dictionary.Count; //总共需要删除的组商品数量
            this.MaxProgress = count;
            string startStr = "共有" + count + "组商品需要删除," + Environment.NewLine;
            CurProgress = 0;
            bool result = true;
            foreach (KeyValuePair<int, List<int>> dicTemp in dictionary)
            {
                processingNum++;
                CurOpereateInfo = startStr + "正在删除第" + processingNum + "组商品";
                // Products in the 已上传 state go to DeleteItemListOver, which takes no isUpload
                // flag. Every other state goes to DeleteItemList with that flag.
                if (nodeProductStateEnum == NodeProductStateEnum.已上传)
                {
                    result = qqBuyProductListService.DeleteItemListOver(dicTemp);
                }
                else
                {
                    result = qqBuyProductListService.DeleteItemList(dicTemp, isUpload);
                }
                if (!result) errorNum++;
                CurProgress += 1;
            }
            return errorNum;
        }

        /// <summary> 批量恢复选择的商品项
        /// 批量恢复选择的商品项
        /// </summary>
        /// <param name="lstPrdIds">商品ID集合</param>
        private int RecItemList(List<int> lstPrdIds)
        {
            int errorNum = 0;   //处理异常的商品数量
            int processingNum = 0;  //正在处理的商品数量
            int count = lstPrdIds.Count; //总共需要恢复的商品数量
            // Progress steps once per selected id. Restoring a parent's children adds no steps.
            this.MaxProgress = count;
            string startStr = "共有" + count + "个商品需要还原," + Environment.NewLine;
            CurProgress = 0;
            bool result = true;
            foreach (int prdId in lstPrdIds)
            {
                processingNum++;
                CurOpereateInfo = startStr + "正在还原第" + processingNum + "个商品";
                // The entity is read from the formal table (isTmp false). An id with no entity is
                // passed over without a service call.
                var prdInfo = this.GetEntById(prdId, false);
                if (prdInfo != null)
                {
                    result = qqBuyProductListService.RecItemList(prdId);
                    // For a top-level product, its children in qq_item that belong to the current
                    // login user are also restored.
                    if (prdInfo.GetInt("parentid") <= 0)
                    {
                        var child = new Entity("qq_item").FindByWhere("parentid={0} and sszgusername={1}", prdInfo.GetInt("id"),LoginOnLine.CurLoginUser.UserName);
                        if (child != null && child.Count > 0)
                        {
                            foreach (var childItem in child)
                            {
                                result = qqBuyProductListService.RecItemList(childItem.GetInt("id"));
                            }
                        }
                    }
                }
                if (!result) errorNum++;
                CurProgress += 1;
            }
            return errorNum;
        }


        /// <summary>
        /// 从正式表或临时表中获取商品的实体
        /// </summary>
        /// <param name="prdId">商品ID</param>
        /// <param name="isTmp">是否为临时表获取</param>
        /// <returns>返回商品实体</returns>
        public Entity GetEntById(int prdId, bool isTmp)
        {
            // The service takes its arguments in the order (isTmp, prdId), the reverse of this
            // method's order.
            var entNew = qqBuyProductListService.GetPrdOrTmpInfo(isTmp, prdId);
            return entNew;
        }

        /// <summary>
        /// 获取已选择的商品信息
        /// </summary>
        /// <param name="lstPrdIds">已选择的商品ID集合</param>
        /// <param name="sysId">系统ID</param>
        /// <returns>返回商品信息</returns>
        public Dictionary<int, EntityCustom> GetSelectedPrdInfo(List<int> lstPrdIds, int sysId)
        {
            var productDictionary = qqBuyProductListService.GetSelectedPrdInfo(lstPrdIds, sysId);
            return productDictionary;
        }
    }
}
