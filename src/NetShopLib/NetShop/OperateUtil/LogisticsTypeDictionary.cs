/*
 * Holds the shown name of each way an order is sent, in one shared dictionary filled once when the
 * class is first used.
 */
using System.Collections.Generic;

namespace NetShop.OperateUtil
{
    public class LogisticsTypeDictionary : Dictionary<LogisticsTypeEnum, string>
    {
        public static readonly LogisticsTypeDictionary Instance = new LogisticsTypeDictionary();

        /// <summary>
        /// Private, so Instance is the only one.
        /// </summary>
        private LogisticsTypeDictionary()
        {
            Add(LogisticsTypeEnum.None, "无需运送");
            Add(LogisticsTypeEnum.SellerFree, "卖家包邮");
            Add(LogisticsTypeEnum.Post, "平邮");
            Add(LogisticsTypeEnum.Express, "快递");
            Add(LogisticsTypeEnum.EMS, "EMS");
            Add(LogisticsTypeEnum.Amazon, "亚马逊配送");
        }
    }
}
