/*
 * Runs background work for the product list in ExcFactInProgessBar, overridden from BasePresenter,
 * which dispatches on an operation code. One code loads a page of products and the other refreshes
 * downloaded property info for categories. GetSortsWhereNeedUpdateProperty finds which categories
 * of a product still need their properties updated, resetting the update flags on its first call
 * in the process. Paging runs a count query first to compute the page count, then fetches the
 * requested page and converts each row to a prd_product entity.
 */
using System.Collections.Generic;
using NetShopClientIView;
using System;
using DataUtil;
using OperateUtil;
using CommonUtil;
using NetShopEngine;

namespace NetShopClientPresenter
{
    public class ProductListPresenter : BasePresenter
    {
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // Codes other than the two handled leave an empty result list and a null exception.
            resultList = new List<object>();
            ex = null;
            if (excCode == "getdata_prdlist")
            {
                this.CurOpereateInfo = this.ExcText;
                // argArr must hold data SQL, count SQL, page index and page size in that order.
                // Results are added as entity list, total count and page count, and callers read
                // them by that position.
                string dataSql = argArr[0] as string;
                string countSql = argArr[1] as string;
                int pageindex = DataConvert.ToInt(argArr[2]);
                int pageSize = DataConvert.ToInt(argArr[3]);
                int totalCount = 0;
                int pageCount = 0;
                IList<Entity> eps = GetPrdList(dataSql, countSql, pageindex, pageSize, out totalCount, out pageCount);
                resultList.Add(eps);
                resultList.Add(totalCount);
                resultList.Add(pageCount);
            }
            else if (excCode == "update_propertyinfo")
            {
                this.CurOpereateInfo = this.ExcText;
                // Rows need the sortid and latestUpdateTime columns, the same ones
                // GetSortsWhereNeedUpdateProperty selects. The time is passed on as text in
                // yyyy-MM-dd HH:mm:ss form.
                IList<EntityCustom> ecs = argArr[0] as IList<EntityCustom>;
                if (ecs != null && ecs.Count > 0)
                {
                    PropertyAndValueDownload pc = new PropertyAndValueDownload();
                    for (int i = 0; i < ecs.Count; i++)
                    {

                        pc.UpdatePropertyBySysSortId(ecs[i].GetInt("sortid"), ecs[i].GetDate("latestUpdateTime").ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
            }

        }

        /// <summary>
        /// Static, so the reset of every sys_downloadPropertyInfo row to updateState 0 happens once
        /// per process: each downloaded category is offered for update once per run.
        /// </summary>
        private static bool hasInitialUpdateState = false;

        public IList<EntityCustom> GetSortsWhereNeedUpdateProperty(string productId)
        {
            if (!hasInitialUpdateState)
            {
                // The flag is set before the reset runs, so a reset that throws is not retried on
                // later calls.
                hasInitialUpdateState = true;
                Entity info = new Entity("sys_downloadPropertyInfo");
                info["updateState"] = 0;
                info.UpdateByWhere("1=1");
            }
            // Returns only categories linked to this product through prd_syssort that are
            // downloaded (downloadState=1), not yet updated (updateState=0) and of sorttype 0.
            string sql = @"select p.sortid,p.latestUpdateTime from sys_downloadPropertyInfo p,prd_syssort s
                        where p.sortid=s.sysSortId and s.productid=" + DataConvert.ToInt(productId) + @" and p.downloadState=1 and p.updateState=0 and p.sorttype=0";
            return DbUtil.FindBySql(sql);
        }


        private IList<Entity> GetPrdList(string sql, string countSql, int pageindex, int pageSize, out int totalCount, out int pageCount)
        {

            // The total count comes from a separate count query, run before the page itself is
            // fetched.
            pageCount = GetPageCount(countSql, pageSize, out totalCount);

            IList<Entity> olist = new List<Entity>();
            IList<EntityCustom> list = new EntityCustom("prd_product").FindBySql(sql, pageindex, pageSize);
            foreach (EntityCustom ec in list)
            {
                olist.Add(ec.ToEntity("prd_product"));
            }
            return olist;
        }
        private int GetPageCount(string countSql, int pageSize, out int totalCount)
        {

            totalCount = DbUtil.GetIntBySql(countSql);
            // Ceiling division. For 45 rows at 20 per page, 45/20 is 2, and the remainder of 5
            // adds 1, giving 3 pages; 40 rows gives exactly 2. A pageSize of 0 throws
            // DivideByZeroException.
            if (totalCount % pageSize != 0)
            {
                return (totalCount / pageSize) + 1;
            }
            return totalCount / pageSize;
        }
        
    }


}
