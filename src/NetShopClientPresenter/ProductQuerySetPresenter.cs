/*
 * Fills a tree of product search results inside a progress-bar operation. ExcFactInProgessBar
 * unpacks the arguments, and FillSearchResult walks the SearchResult tree depth first, loading
 * products for each node marked NeedSearch. GetSearchRs turns a node's key into a where clause and
 * runs it. The key chooses between online listings, local products, templates and rows with
 * isDelete=1; upload flags, an extra condition string and an optional system-sort filter narrow
 * the query further. After filling, RemoveChildWhereCountZero is called on the root and that same
 * tree is the only result.
 */
using System;
using System.Collections.Generic;
using DataUtil;
using NetShopClientService;
using OperateUtil;
using CommonUtil;
using NetShopClientIView;
using NetShopEngine;

namespace NetShopClientPresenter
{
    public class ProductQuerySetPresenter : BasePresenter
    {
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "getdata_search")
            {
                this.CurOpereateInfo = this.ExcText;
                // argArr order is search tree root, waitUpload, uploadFail, sortId, then extra
                // condition text. argArr[4] must not be null, since ToString is called on it.
                SearchResult rs = argArr[0] as SearchResult;
                bool waitUpload = DataConvert.ToBoolean(argArr[1]);
                bool uploadFail = DataConvert.ToBoolean(argArr[2]);
                int sortId = DataConvert.ToInt(argArr[3]);
                string otherCondition = argArr[4].ToString();
                FillSearchResult(rs, waitUpload, uploadFail,sortId,otherCondition);
                rs.RemoveChildWhereCountZero();
                resultList.Add(rs);
            }
        }

        private void FillSearchResult(SearchResult rs, bool waitUpload, bool uploadFail, int sortId, string otherCondition)
        {
            if (rs == null)
            {
                return;
            }
            // Nodes not marked NeedSearch keep their ListPrd, but their children are still
            // visited.
            if (rs.NeedSearch)
            {
                rs.ListPrd = GetSearchRs(rs.Key, waitUpload, uploadFail,sortId,otherCondition);
            }
            for (int i = 0; i < rs.Children.Count; i++)
            {
                FillSearchResult(rs.Children[i], waitUpload, uploadFail,sortId,otherCondition);
            }
        }

        private IList<Entity> GetSearchRs(string searchResultKey, bool waitUpload, bool uploadFail, int sortId,string otherCondition)
        {
            // A key without the search_ prefix gives null, which is stored as that node's ListPrd.
            if (searchResultKey == null || !searchResultKey.StartsWith("search_"))
            {
                return null;
            }
            searchResultKey = searchResultKey.Substring("search_".Length);
            // Example: search_online_2_5 splits into online, 2 and 5, which adds state=2 and
            // po.shopid=5 to the online query. search_prd_7 selects local products with
            // localSortId 7.
            string[] keys = searchResultKey.Split(new char[] { '_' });
            string strWhere = "";
            if (keys[0] == "online")
            {
                strWhere = "SELECT DISTINCT po.productId FROM prd_online AS po inner JOIN sys_shop AS s ON po.shopId = s.id WHERE (s.isDelete = 0) AND (po.isDelete = 0) ";
                if (keys.Length > 1)
                {
                    strWhere += " and state=" + DataConvert.ToInt(keys[1]);
                    if (keys.Length > 2)
                    {
                        strWhere += " and po.shopid=" + DataConvert.ToInt(keys[2]);
                    }
                }
                // waitUpload takes precedence: isUpload<=0 already includes the -1 rows that
                // uploadFail alone selects.
                if (waitUpload)
                {
                    strWhere += " and isUpload<=0";
                }
                else if (uploadFail)
                {
                    strWhere += " and isUpload=-1";
                }
                IList<EntityCustom> ids = DbUtil.FindBySql(strWhere, null);
                // With more than 50 matching ids, the id query is embedded as a subquery;
                // otherwise the ids are inlined as a comma list.
                if (ids.Count > 50)
                {
                    strWhere = "prd_product.id in(" + strWhere + ")";
                }
                else
                {
                    string idsStr = DbUtil.ConnectValuesWithComma(ids, "productid");
                    if (string.IsNullOrEmpty(idsStr))
                    {
                        // An empty id list becomes 0 so the IN clause stays valid.
                        idsStr = "0";
                    }
                    strWhere = "prd_product.id in(" + idsStr + ")";
                }
                
            }
            else
            {
                if (keys[0] == "prd")
                {
                    strWhere = @"prd_product.isDelete=0 
                        and isProductTpl=0 
                        and localSortId=" + DataConvert.ToInt(keys[1]) + @"
                        and isLocal=1";
                }
                else if (keys[0] == "tpl")
                {
                    strWhere = @"prd_product.isDelete=0 
                        and isProductTpl=1
                        and localSortId=" + DataConvert.ToInt(keys[1]);
                }
                else if (keys[0] == "rec")
                {
                    strWhere = @"isDelete=1";
                }
                // For these kinds, either upload filter appends 0=1, a condition that is never
                // true, so no rows are returned.
                if (waitUpload || uploadFail)
                {
                    strWhere += " and 0=1";
                }
            }
            
            // otherCondition is appended as raw SQL straight after the clause, so it must begin
            // with its own connector, such as and.
            strWhere+=otherCondition;

            // A positive sortId restricts results to products linked through prd_sysSort to any
            // system sort mapped from this local sort in sys_prdSortRel. An empty mapping becomes
            // 0.
            if (sortId > 0)
            {
                IList<EntityCustom> relList = DbUtil.FindBySql("select prdSysSortId from sys_prdSortRel where  prdSortId =" + sortId);
                string sortStr = DbUtil.ConnectValuesWithComma(relList, "prdSysSortId");
                if (string.IsNullOrEmpty(sortStr))
                {
                    sortStr = "0";
                }
                string selectColumn = @" prd_product.id, name, localSortId, isDelete,  newOrOld, province, city, photo, sellType, price, priceRise, nums, limitNums, validDate, shipWay, 
                                isUseShipTpl, shipSlow, shipFast, shipEMS, onSell, onSellDate, onSellHour, onSellMin, payType, isRmd, isReturn, isTicket, isRepair, 
                                isAutoPub, isProductTpl, crtDate, modifyDate, sszgUserName";
                // The clause built above is wrapped into a distinct select over the listed columns
                // joined to prd_sysSort, and each returned row is converted to a prd_product
                // entity.
                strWhere = "SELECT distinct " + selectColumn + " FROM prd_product inner join prd_sysSort pss on prd_product.id=pss.productId where " + strWhere + " and pss.sysSortId in (" + sortStr + ")";
                EntityCustom ecs = new EntityCustom();
                IList<EntityCustom> returnProduct = ecs.FindBySql(strWhere);
                IList<Entity> eps = new List<Entity>();
                foreach (EntityCustom ec in returnProduct)
                {
                    eps.Add(ec.ToEntity("prd_product"));
                }
                return eps;
            }
            // Without a sort filter, the clause is used directly as the where clause on
            // prd_product.
            Entity e = new Entity("prd_product");
            return e.FindByWhere(strWhere);


        }
    }
}
