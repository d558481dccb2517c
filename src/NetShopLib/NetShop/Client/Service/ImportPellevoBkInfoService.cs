using System;
using System.Data;
using System.IO;
using CommonUtil;
using DataUtil;
using NetShop.Common;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The stock records a Pellevo maker sends (pellevo_bkInfo): per seller code its maker's code,
    /// warehouse, stock and quantity waiting to be sent. They are read from the maker's CSV file,
    /// whose columns are 商家编码, 厂商编码, 仓库名称, 库存数量 and 待发数量.
    /// </summary>
    public class ImportPellevoBkInfoService : BaseService
    {
        /// <summary>
        /// The maker's code and stock of the seller code as a delivery note prints them
        /// ("bmCode(stock)"), with its warehouse and stock; "" when the user has no record of it.
        /// </summary>
        public string GetBkInfoFromDt(string skuCode, ref string warehouseName, ref string warehouseNums)
        {
            Entity e = GetBkInfo(skuCode);
            if (e == null)
            {
                return string.Empty;
            }
            warehouseName = e.GetString("warehouseName");
            warehouseNums = e.GetString("warehouseNums");
            return e.GetString("bmCode") + "(" + warehouseNums + ")";
        }

        /// <summary>
        /// The quantity of the seller code waiting to be sent (0 when the user has no record of it).
        /// </summary>
        public int GetWaitSendNums(string skuCode)
        {
            Entity e = GetBkInfo(skuCode);
            return e == null ? 0 : e.GetInt("waitSendNums");
        }

        private static Entity GetBkInfo(string skuCode)
        {
            return new Entity("pellevo_bkInfo").GetFirstByWhere("sszgUserName={0} and skuCode={1} order by id desc", UserName, skuCode ?? "");
        }
    }
}
