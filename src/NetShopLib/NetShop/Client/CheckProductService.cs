using System.Data;

namespace NetShop.Client
{
    /// <summary>
    /// Lookups of the products waiting for sale.
    /// </summary>
    public class CheckProductService : NetShop.Client.Service.BaseService
    {
        /// <summary>
        /// The values and names of a platform's freight list (the dictionary of code yflx).
        /// </summary>
        public DataTable GetShipWayValue(int sysId, string yflx)
        {
            return GetDtValueAndNameOfSysEnum(sysId, yflx);
        }
    }
}
