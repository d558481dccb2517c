using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// What the product lists of the Amazon and QQ buy shops share: a page of rows (with the parent
    /// of each, parentid) chosen by the list's query or by a condition, the chosen rows, and the
    /// deletion of a product that is on its platform.
    /// </summary>
    internal static class PlatformProductList
    {
        /// <summary>
        /// The query's page of rows (with a parentid column) of shop, node, shop category and name.
        /// </summary>
        internal static DataTable FindRows(string rows, ProductListQuery q)
        {
            List<object> args = new List<object> { q.ShopId };
            string where = "shopId={0} and isTmp=0";
            switch (q.NodeState)
            {
                case NodeProductStateEnum.OnRecycleBin:
                    where += " and isDelete=1";
                    break;
                case NodeProductStateEnum.OnSale:
                    where += " and isDelete=0 and state=" + (int)ProductStateEnum.出售中;
                    break;
                case NodeProductStateEnum.InStock:
                    where += " and isDelete=0 and state=" + (int)ProductStateEnum.仓库中;
                    break;
                case NodeProductStateEnum.Published:
                    where += " and isDelete=0 and ifnull(onLineKey,'')<>''";
                    break;
                default:
                    where += " and isDelete=0";
                    break;
            }
            if (q.ShopSortId > 0)
            {
                where += " and (','||shopSortIds||',') like '%,{" + args.Count + "},%'";
                args.Add(q.ShopSortId);
            }
            if (!string.IsNullOrEmpty(q.Name))
            {
                where += " and name like '%{" + args.Count + "}%'";
                args.Add(q.Name);
            }
            return FindRows(rows, where, args.ToArray(), q, true);
        }

        internal static DataTable FindRows(string rows, string where, object[] args, ProductListQuery q, bool isPage)
        {
            string sql = rows + " where " + where;
            if (!isPage)
            {
                return DbUtil.FindDtBySql(sql + " order by id desc", args);
            }
            int pageSize = q.PageSize > 0 ? q.PageSize : 20;
            q.TotalCount = DbUtil.GetIntBySql("select count(*) from (" + sql + ")", args);
            q.PageCount = (q.TotalCount + pageSize - 1) / pageSize;
            List<object> all = new List<object>(args) { pageSize, (Math.Max(1, q.PageIndex) - 1) * pageSize };
            return DbUtil.FindDtBySql(sql + " order by id desc limit {" + args.Length + "} offset {" + (args.Length + 1) + "}", all.ToArray());
        }

        internal static Dictionary<int, EntityCustom> FindSelected(string rows, List<int> lstPrdIds, int sysId, ProductListService service)
        {
            Dictionary<int, EntityCustom> dic = new Dictionary<int, EntityCustom>();
            foreach (int id in lstPrdIds)
            {
                IList<EntityCustom> found = new EntityCustom().FindBySql(rows + " where id={0}", id);
                if (found.Count > 0)
                {
                    string onLineKey = found[0].GetString("onLineKey");
                    found[0]["url"] = string.IsNullOrEmpty(onLineKey) ? "" : service.GetUrl(sysId, onLineKey);
                    dic[id] = found[0];
                }
            }
            return dic;
        }

        /// <summary>
        /// Deletes the product on its platform (when it is there) and then here for good; false
        /// when either fails.
        /// </summary>
        internal static bool DeletePublished(int itemId, ProductListService service)
        {
            Entity item = service.GetItem(itemId);
            if (item == null)
            {
                return false;
            }
            try
            {
                string onLineKey = item.GetString("onLineKey");
                if (!string.IsNullOrEmpty(onLineKey))
                {
                    PlatformApi.Delete(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(item.GetInt("sysId"))), "items", onLineKey);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex);
                return false;
            }
            return service.DeleteItemListOverTree(itemId);
        }
    }
}
