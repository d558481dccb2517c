using System;

namespace NetShopClientDTO
{
    /// <summary>
    /// A query of the courier-bill list. ShopId and ShipCompanyId 0 mean every one, IsPrint -1
    /// printed or not, PageSize 0 every row; PageIndex counts from 1. Texts match a part.
    /// </summary>
    public class LogisiticsBillListDTO
    {
        public LogisiticsBillListDTO()
        {
            IsPrint = -1;
        }

        public int ShopId { get; set; }
        public int ShipCompanyId { get; set; }
        public string OrderCode { get; set; }
        public string ReceiverName { get; set; }
        public string LogisticsNo { get; set; }
        public int IsPrint { get; set; }
        public DateTime? CreateTimeStart { get; set; }
        public DateTime? CreateTimeEnd { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
