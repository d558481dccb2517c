using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;

namespace NetShopClientService
{
    /// <summary>
    /// The presenters' order list service, with the lookups the presenters add.
    /// </summary>
    public class OrderListService : NetShop.Client.Service.OrderListService
    {
        /// <summary>
        /// The user's shops as a table.
        /// </summary>
        public new DataTable GetShopList()
        {
            return GetAllShopInfo();
        }

        public DataTable GetGridViewColumns(string controlName, string fileName)
        {
            int gridViewId = 0;
            return GetGridViewColumns(controlName, fileName, ref gridViewId);
        }

        public int GetCountByOrderListDTO(NetShopClientDTO.OrderListDTO orderlistdto)
        {
            return GetOrderByOrderListDTOCount(orderlistdto);
        }

        public int GetSysId(object shopid)
        {
            int sysId = 0;
            GetSysId(shopid, ref sysId);
            return sysId;
        }

        /// <summary>
        /// The number of the complaint about the order; null when there is none.
        /// </summary>
        public string GetComplaintNoByOrderCode(string orderCode)
        {
            return DbUtil.GetStringBySql("select complainCode from bill_complain where orderCode={0} order by id desc", orderCode);
        }

        public void newDownload(IList<NetShopClientDTO.DownloadTaskDTO> IDownloadTaskDTO)
        {
            base.newDownload(IDownloadTaskDTO.Cast<NetShop.Client.DTO.DownloadTaskDTO>().ToList());
        }
    }
}
