using System.Data;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The lists of the order download form, by the platform's codes: order states, complaint
    /// states and after-sale states.
    /// </summary>
    public class DownloadOrderService : BaseService
    {
        public DataTable GetOrderStateDate(int sysId)
        {
            return GetDtValueAndNameOfSysEnum(sysId, "ddzt");
        }

        public DataTable GetComplainStateDate(int sysId)
        {
            return GetDtValueAndNameOfSysEnum(sysId, "tszt");
        }

        public DataTable GetSalesServiceStateDate(int sysId)
        {
            return GetDtValueAndNameOfSysEnum(sysId, "shzt");
        }

        /// <summary>
        /// Amazon's order states (its rows of the same list).
        /// </summary>
        public DataTable GetAmazonOrderStateData(int sysId)
        {
            return GetDtValueAndNameOfSysEnum(sysId, "ddzt");
        }
    }
}
