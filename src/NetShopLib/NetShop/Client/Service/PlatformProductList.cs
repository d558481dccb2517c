using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// What the product lists share: a page of rows chosen by the list's query (on the Amazon and
    /// QQ buy lists also by a condition, with the parent of each row, parentid), the chosen rows,
    /// and, on the Amazon and QQ buy lists, the deletion of a product that is on its platform.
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
            return FindSelected(lstPrdIds, sysId, service, id => new EntityCustom().FindBySql(rows + " where id={0}", id).FirstOrDefault());
        }

        /// <summary>
        /// The products of the ids that find gives (null: none), by id, each with the url of its
        /// page on the platform ("" before it is uploaded).
        /// </summary>
        internal static Dictionary<int, T> FindSelected<T>(List<int> lstPrdIds, int sysId, ProductListService service, Func<int, T> find) where T : Entity
        {
            Dictionary<int, T> dic = new Dictionary<int, T>();
            foreach (int id in lstPrdIds)
            {
                T item = find(id);
                if (item != null)
                {
                    string onLineKey = item.GetString("onLineKey");
                    item["url"] = string.IsNullOrEmpty(onLineKey) ? "" : service.GetUrl(sysId, onLineKey);
                    dic[id] = item;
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
