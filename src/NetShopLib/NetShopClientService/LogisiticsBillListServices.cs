/*
 * Lists, counts, fetches and deletes the courier bills of the signed-in user's shops. Each query
 * joins shared column and FROM strings with conditions whose {n} placeholders are numbered by
 * position in an argument list, where slot 0 is always the user name. A list call stores its DTO
 * so that a later count applies the same filters to every page.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// The courier bills of the user's shops by query, the newest first. The count follows the
    /// last query listed.
    /// </summary>
    public class LogisiticsBillListServices : BaseService
    {
        private const string ListColumns = "select b.id, b.shopId, s.name as shopName, b.bill_order_id, b.orderCode, b.receiverName, b.receiverDistrict, b.receiverStreetAddress,"
            + " b.receiverMobile, b.receiverPhone, b.shipCompanyId, b.logisticsCompany, b.logisticsNo, b.isPrint, b.createTime";

        /// <summary>
        /// Only shops that are not deleted and belong to the user ({0}) are included.
        /// </summary>
        private const string FromUserBills = " from bill_logistics b inner join sys_shop s on s.id=b.shopId where s.isDelete=0 and s.sszgUserName={0}";

        /// <summary>
        /// A count asked for before any list uses the filters of a new DTO.
        /// </summary>
        private LogisiticsBillListDTO lastQuery = new LogisiticsBillListDTO();

        public DataTable GetLogisticsListByBillListDTO(LogisiticsBillListDTO billListDTO)
        {
            lastQuery = billListDTO;
            // Slot 0 fills the {0} of FromUserBills.
            List<object> args = new List<object> { UserName };
            string sql = ListColumns + FromUserBills + Where(billListDTO, args) + " order by b.id desc";
            if (billListDTO.PageSize > 0)
            {
                // The placeholders follow the filter arguments: with the user and two filters,
                // args.Count is 3, giving limit {3} offset {4}. A PageSize of 0 or less returns
                // every row.
                sql += " limit {" + args.Count + "} offset {" + (args.Count + 1) + "}";
                args.Add(billListDTO.PageSize);
                // PageIndex counts from 1 and values below 1 are treated as 1: page 3 of 20 gives
                // offset 40.
                args.Add((System.Math.Max(billListDTO.PageIndex, 1) - 1) * billListDTO.PageSize);
            }
            return DbUtil.FindDtBySql(sql, args.ToArray());
        }

        /// <summary>
        /// The number of bills of the last query listed (every page).
        /// </summary>
        public int GetCountByBillListDTO()
        {
            List<object> args = new List<object> { UserName };
            // A new argument list with the same filters and no limit gives the total over all
            // pages.
            return DbUtil.GetIntBySql("select count(*)" + FromUserBills + Where(lastQuery, args), args.ToArray());
        }

        private static string Where(LogisiticsBillListDTO dto, List<object> args)
        {
            string where = "";
            if (dto.ShopId > 0) where += Condition(" and b.shopId={#}", dto.ShopId, args);
            if (dto.ShipCompanyId > 0) where += Condition(" and b.shipCompanyId={#}", dto.ShipCompanyId, args);
            // Text filters are trimmed and match anywhere in the value.
            if (!string.IsNullOrEmpty(dto.OrderCode)) where += Condition(" and b.orderCode like '%{#}%'", dto.OrderCode.Trim(), args);
            if (!string.IsNullOrEmpty(dto.ReceiverName)) where += Condition(" and b.receiverName like '%{#}%'", dto.ReceiverName.Trim(), args);
            if (!string.IsNullOrEmpty(dto.LogisticsNo)) where += Condition(" and b.logisticsNo like '%{#}%'", dto.LogisticsNo.Trim(), args);
            // A negative IsPrint means no filter on printing.
            if (dto.IsPrint >= 0) where += Condition(" and b.isPrint={#}", dto.IsPrint, args);
            if (dto.CreateTimeStart != null) where += Condition(" and b.createTime>={#}", dto.CreateTimeStart.Value, args);
            if (dto.CreateTimeEnd != null) where += Condition(" and b.createTime<={#}", dto.CreateTimeEnd.Value, args);
            return where;
        }

        private static string Condition(string condition, object value, List<object> args)
        {
            args.Add(value);
            // The value's index replaces #: with args [user], a shop filter becomes " and
            // b.shopId={1}".
            return condition.Replace("#", (args.Count - 1).ToString());
        }

        /// <summary>
        /// Deletes the user's bills of those ids.
        /// </summary>
        public void DeleteBills(string[] ids)
        {
            // Each id is converted by DataConvert.ToInt before joining; with no ids the list is
            // empty and nothing is deleted.
            string list = string.Join(",", ids.Select(DataConvert.ToInt));
            if (list.Length == 0) return;
            // Deletion is limited to bills of the user's shops.
            DbUtil.ExecuteSql("delete from bill_logistics where id in (" + list + ") and shopId in (select id from sys_shop where sszgUserName={0})", UserName);
        }

        /// <summary>
        /// The bill as the list shows it; null when it is gone.
        /// </summary>
        public Entity GetSpecificRowFromLogistics(int id)
        {
            // {1} is the id because {0} is the user; null when the bill is missing or not in the
            // user's shops.
            return DbUtil.FindBySql(ListColumns + FromUserBills + " and b.id={1}", UserName, id).FirstOrDefault();
        }
    }
}
