using System;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// A product read from an import file, saved as a row of sp_item (id 0 for a new product, else
    /// the product it replaces) with its description.
    /// </summary>
    public class ProductItemDTO
    {
        public int id { get; set; }
        public int shopId { get; set; }
        public int sysId { get; set; }
        public int state { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        /// <summary>
        /// The product's number on its platform.
        /// </summary>
        public string onlineKey { get; set; }
        public string content { get; set; }
        /// <summary>
        /// The shop categories (sys_shopSort): ids wrapped in commas, names joined by commas.
        /// </summary>
        public string shopSortIds { get; set; }
        public string shopSortNames { get; set; }
        public string newOrOld { get; set; }
        public string province { get; set; }
        public string provinceName { get; set; }
        public string city { get; set; }
        public string cityName { get; set; }
        public string sellType { get; set; }
        public string sellTypeName { get; set; }
        public decimal price { get; set; }
        public decimal priceRise { get; set; }
        public int nums { get; set; }
        public int limitNums { get; set; }
        public decimal weight { get; set; }
        public string size { get; set; }
        public int? subStock { get; set; }
        public int? afterSaleId { get; set; }
        public string validDate { get; set; }
        public string shipWay { get; set; }
        public string shipWayName { get; set; }
        public string useShipTpl { get; set; }
        public int? shipTplId { get; set; }
        public decimal? shipSlow { get; set; }
        public decimal? shipFast { get; set; }
        public decimal? shipEMS { get; set; }
        public string isTicket { get; set; }
        public string ticketName { get; set; }
        public string isRepair { get; set; }
        public string repairName { get; set; }
        public string discount { get; set; }
        public string isAutoPub { get; set; }
        public string payType { get; set; }
        public string isReturn { get; set; }
        public string isRmd { get; set; }
        public string onSell { get; set; }
        public DateTime? onSellDate { get; set; }
        public string onSellHour { get; set; }
        public string onSellMin { get; set; }
        /// <summary>
        /// 1 when the pictures were changed since the last upload; 0 keeps the stored ones.
        /// </summary>
        public int photoModified { get; set; }
        public string sszgUserName { get; set; }

        /// <summary>
        /// The older name of sszgUserName.
        /// </summary>
        public string renrafenUserName
        {
            get { return sszgUserName; }
            set { sszgUserName = value; }
        }
    }
}
