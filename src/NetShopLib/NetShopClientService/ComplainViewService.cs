using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// The complaints about the orders of the user's shops: the list by shop and order code, page
    /// by page; deleting them; the seller's operations on one; complaint downloads.
    /// </summary>
    public class ComplainViewService : BaseService
    {
        public void getComplainData(ComplainViewDTO dto, ref DataTable dt, ref int count)
        {
            doComplainViewData(dto, ref dt, ref count);
        }

        public DataTable getShopData()
        {
            return GetAllShopInfo();
        }

        /// <summary>
        /// The page of the complaints (with shopName, complainStateName and messageCount) and the
        /// number of all that the query takes.
        /// </summary>
        public void doComplainViewData(ComplainViewDTO dto, ref DataTable dt, ref int count)
        {
            List<object> args = new List<object> { UserName };
            string where = " from bill_complain c inner join sys_shop s on s.id=c.shopId where s.isDelete=0 and s.sszgUserName={0}";
            if (dto.ShopId > 0)
            {
                where += " and c.shopId={" + args.Count + "}";
                args.Add(dto.ShopId);
            }
            if (!string.IsNullOrEmpty(dto.OrderCode))
            {
                where += " and c.orderCode like '%{" + args.Count + "}%'";
                args.Add(dto.OrderCode.Trim());
            }
            count = DbUtil.GetIntBySql("select count(*)" + where, args.ToArray());
            string sql = "select c.id, c.shopId, s.name as shopName, c.orderCode, c.complainCode, c.complainType,"
                + " ifnull((select e.name from sys_sysEnum e where e.sysId=0 and e.code='tszt' and e.value=c.complainState), c.complainState) as complainStateName,"
                + " c.complainState, c.buyerNick, c.content, c.createTime, (select count(*) from bill_complainMessage m where m.complainId=c.id) as messageCount"
                + where + " order by c.id desc";
            if (dto.PageSize > 0)
            {
                sql += " limit {" + args.Count + "} offset {" + (args.Count + 1) + "}";
                args.Add(dto.PageSize);
                args.Add((System.Math.Max(dto.PageIndex, 1) - 1) * dto.PageSize);
            }
            dt = DbUtil.FindDtBySql(sql, args.ToArray());
        }

        /// <summary>
        /// The products of the user's order of the code.
        /// </summary>
        public DataTable GetOrderProduct(string orderCode)
        {
            return DbUtil.FindDtBySql("select p.productName, p.productSellProperty, p.price, p.nums, p.curTotalPrice from bill_orderProduct p inner join bill_order o on o.id=p.bill_order_id"
                + " inner join sys_shop s on s.id=o.shopId where o.orderCode={0} and s.sszgUserName={1} order by p.id", orderCode, UserName);
        }

        /// <summary>
        /// Deletes the complaints of the ids ("1,2") with their messages; says how many.
        /// </summary>
        public string delComplainData(string ids)
        {
            List<int> idList = (ids ?? "").Split(',').Select(DataConvert.ToInt).Where(i => i > 0).ToList();
            if (idList.Count == 0)
            {
                return "请选择要删除的投诉";
            }
            string idText = DbUtil.ConnectValuesWithComma(idList);
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                helper.ExecuteNonQuery("delete from bill_complainMessage where complainId in (" + idText + ")");
                int count = helper.ExecuteNonQuery("delete from bill_complain where id in (" + idText + ")");
                helper.Commit();
                return "成功删除" + count + "条投诉";
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// newVisible: the complaint is still open, so the seller can answer it; callHistoryVisible:
        /// it has messages to look back on.
        /// </summary>
        public void getDoComplainOperation(int complainId, ref bool newVisible, ref bool callHistoryVisible)
        {
            Entity complain = new Entity("bill_complain").FindByKey(complainId);
            if (complain == null)
            {
                return;
            }
            newVisible = complain.GetString("complainState") == ComplainService.Complaining;
            callHistoryVisible = new Entity("bill_complainMessage").CountByWhere("complainId={0}", complainId) > 0;
        }

        /// <summary>
        /// The seller's answer to the complaint, as a new message.
        /// </summary>
        public bool newComplainOperation(ComplainViewDTO dto, bool isUpload)
        {
            return new ComplainMessageService().AddMessage(dto.ComplainId, dto.Content, isUpload);
        }

        /// <summary>
        /// Deletes the complaint's messages that were not queued for upload.
        /// </summary>
        public void delComplainOperation(int complainId)
        {
            DbUtil.ExecuteSql("delete from bill_complainMessage where complainId={0} and isUpload=0", complainId);
        }

        /// <summary>
        /// Saves the download tasks with their conditions, as the download task screen does.
        /// </summary>
        public void newDownload(IList<DownloadTaskDTO> list)
        {
            new NetShop.Client.Service.DownloadTaskService().SaveDownLoadTask(list.Cast<NetShop.Client.DTO.DownloadTaskDTO>().ToList());
        }
    }
}
