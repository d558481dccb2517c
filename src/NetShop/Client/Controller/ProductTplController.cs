/*
 * Manages product templates. ExcFactInProgessBar overrides the base controller to send an
 * operation code either to the template listing or to batch deletion, and deletion updates the
 * progress fields. Copying products into the template library runs every item inside one database
 * transaction. Each product's data is read through ProductListService and written through
 * ProductTplService with the shared helper. Looking up selected templates goes straight to the
 * service.
 */
using System;
using NetShop.Client.DTO;
using DataUtil;
using System.Data;
using System.Collections.Generic;
using NetShop.Client.Service;

namespace NetShop.Client.Controller
{
    public class ProductTplController : BaseController
    {
        private ProductTplService productTplService;
        private ProductListService productListService;

        /// <summary>
        /// Each controller instance owns its own list service and template service.
        /// </summary>
        public ProductTplController()
        {
            productTplService = new ProductTplService();
            productListService = new ProductListService();
        }

        /// <summary>
        /// 在进度条中执行的相关操作
        /// </summary>
        /// <param name="excCode">操作名</param>
        /// <param name="argArr">参数列表</param>
        /// <param name="resultList">返回的结果值</param>
        /// <param name="ex">异常</param>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // The outputs are set first so that an unrecognised excCode returns an empty result
            // list and a null exception.
            resultList = new List<object>();
            ex = null;

            //设置当前操作信息
            CurOpereateInfo = ExcText;

            //绑定模板列表
            if (excCode == "GetBindingGrid")
            {
                // argArr[0] is cast with as, so an argument of another type arrives as null
                // instead of throwing here.
                ProductTplListDTO _ptlDTO = argArr[0] as ProductTplListDTO;
                DataTable _data = this.OnBindingGrid(_ptlDTO);
                resultList.Add(_data);
            }
            //删除模板
            else if (excCode == "DelTmp")
            {
                List<int> lstTmpIds = argArr[0] as List<int>;
                // The single result value is the failure count, not the deleted ids.
                int failCount = this.DelTmp(lstTmpIds);

                resultList.Add(failCount);
            }
        }

        /// <summary>
        /// 绑定模板列表
        /// </summary>
        /// <returns></returns>
        public DataTable OnBindingGrid(ProductTplListDTO tplListDTO)
        {
            DataTable dtData = productTplService.GetProductTplBySearch(tplListDTO);
            return dtData;
        }

        /// <summary>
        /// 删除商品模板
        /// </summary>
        /// <param name="lstTmpIds">模板ID集</param>
        /// <returns>删除失败的个数</returns>
        public int DelTmp(List<int> lstTmpIds)
        {
            int failCount = 0;
            int cunshu = 0;
            // A null list throws here before any progress state changes.
            int totalCount = lstTmpIds.Count;
            //设置最大值
            MaxProgress = totalCount;
            string zhonglei = "共有" + totalCount + "个商品模板需要删除," + Environment.NewLine;
            CurProgress = 0;
            bool flag = true;
            foreach (int tmpId in lstTmpIds)
            {
                cunshu++;
                // The progress text combines the total with the 1-based position. For three ids,
                // the second pass reports item 2.
                CurOpereateInfo = zhonglei + "正在删除第" + cunshu + "个商品模板";
                flag = productTplService.DelTmp(tmpId);
                if (!flag)
                {
                    failCount++;
                }
                // Progress advances whether or not the delete succeeded. With 3 ids and 2
                // failures, CurProgress ends at 3 and the method returns 2.
                CurProgress++;
            }
            return failCount;
        }

        /// <summary>
        /// 复制商品到模板库
        /// </summary>
        /// <param name="lstItemIds">商品ID集</param>
        /// <param name="sysid">平台ID</param>
        /// <returns>错误异常</returns>
        public Exception CopyProToTmp(List<int> lstItemIds, int sysid)
        {
            Exception ex = null; 
            // One helper carries the transaction. Only the template writes receive it; the product
            // reads go through ProductListService without it.
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
            try
            {
                // BeginTransaction sits inside the try, so a failure there also triggers Rollback
                // and is returned.
                dbHelper.BeginTransaction();
                //遍历集合逐一保存
                foreach (int _itemid in lstItemIds)
                {
                    Entity proEntity = productListService.GetPro(_itemid);
                    Entity proContent = productListService.GetProContent(_itemid);
                    IList<Entity> proProperty = productListService.GetProProperty(_itemid, sysid);
                    IList<Entity> proSellProperty = productListService.GetProSellProperty(_itemid, sysid);
                    IList<Entity> proShopSort = productListService.GetProShopSort(_itemid);
                    IList<Entity> proSysSort = productListService.GetProSysSort(_itemid, sysid);
                    IList<Entity> proCustomProperty = productListService.GetProCustomProperty(_itemid, sysid);
                    IList<Entity> proCustomPropertyValue = productListService.GetProCustomPropertyValue(_itemid, sysid);

                    // All eight parts of a product are written together for each item, and nothing
                    // is committed until every item has been copied.
                    productTplService.CopyProToTmp(dbHelper, proEntity, proContent, proProperty, proSellProperty, proShopSort, proSysSort, proCustomProperty, proCustomPropertyValue);
                }
                dbHelper.Commit();
            }
            catch (Exception exx)
            {
                // Any exception undoes the whole batch and is returned, not rethrown. A null
                // return means every item was copied; an empty list commits with no writes.
                dbHelper.Rollback();
                ex = exx;
            }

            return ex;
        }

        /// <summary>
        /// 获取选中的商品模板基本信息
        /// </summary>
        /// <param name="lstPrdTmpIds">模板ID集</param>
        /// <param name="sysId">平台ID</param>
        /// <returns>字典型</returns>
        public Dictionary<int, Entity> GetSelectedPrdTmpInfo(List<int> lstPrdTmpIds, int sysId)
        {
            // Returns the service's dictionary as it is.
            return productTplService.GetSelectedPrdTmpInfo(lstPrdTmpIds, sysId);
        }
    }
}
