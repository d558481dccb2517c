/*
 * Drives the product template list, with ExcFactInProgessBar dispatching "GetBindingGrid" to a
 * search and "DelTmp" to a batch delete. DelTmp deletes templates one at a time. It updates the
 * inherited MaxProgress, CurProgress and CurOpereateInfo so a progress display can follow. It
 * returns the number of failed deletions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NetShop.Client.DTO;
using System.Data;

namespace NetShop.Client.Controller
{
    public class PinjuProductTplController : BaseController
    {
        Service.ProductTplService productTplService;
        Service.ProductListService productListService;
        public PinjuProductTplController()
        {
            this.productTplService = new NetShop.Client.Service.ProductTplService();
            this.productListService = new NetShop.Client.Service.ProductListService();
        }
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            this.CurOpereateInfo = ExcText;

            if (excCode == "GetBindingGrid")
            {
                ProductTplListDTO tplListDTO = argArr[0] as ProductTplListDTO;

                DataTable dt = this.OnBindingGrid(tplListDTO);
                resultList.Add(dt);
            }
            else if (excCode == "DelTmp")
            {
                // argArr[0] must be a List<int>; otherwise as yields null and DelTmp throws on
                // lstTmpIds.Count.
                List<int> lstTmpIds = argArr[0] as List<int>;

                int count = this.DelTmp(lstTmpIds);
                resultList.Add(count);
            }
        }


        public DataTable OnBindingGrid(ProductTplListDTO tplListDTO)
        {

            DataTable dt = productTplService.GetProductTplBySearch(tplListDTO);

            return dt;
        }


        /// <summary>
        /// 删除商品模板
        /// </summary>
        /// <returns></returns>
        public int DelTmp(List<int> lstTmpIds)
        {

            int failCount = 0;
            int curTmpId = 0;
            int totalCount = lstTmpIds.Count;
            // For 4 ids MaxProgress is 4 and CurProgress climbs from 0 to 4, one step per attempt
            // whether or not it fails.
            this.MaxProgress = totalCount;

            string preOpInfo = "共有" + totalCount + "个商品模板需要删除," + Environment.NewLine;

            this.CurProgress = 0;

            bool ret = true;
            foreach (int id in lstTmpIds)
            {
                curTmpId++;
                // On the second id this reads 共有4个商品模板需要删除, a newline, then 正在删除第2个商品模板.
                this.CurOpereateInfo = preOpInfo + "正在删除第" + curTmpId + "个商品模板";
                // A false result is counted and the loop goes on; an exception from the service
                // ends it.
                ret = this.productTplService.DelTmp(id);
                if (!ret)
                {
                    failCount++;
                }
                this.CurProgress++;
            }

            // Returns failures, not successes: 0 means every deletion reported success.
            return failCount;
        }

        public Dictionary<int, DataUtil.Entity> GetSelectedPrdTmpInfo(List<int> lstPrdTmpIds, int sysId)
        {
            return this.productTplService.GetSelectedPrdTmpInfo(lstPrdTmpIds, sysId);
        }
    }
}
