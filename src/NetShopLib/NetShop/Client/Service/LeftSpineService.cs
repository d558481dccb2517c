using System.Data;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The shop list beside the data figures.
    /// </summary>
    public class LeftSpineService : BaseService
    {
        /// <summary>
        /// The user's shops, the local picture library among them.
        /// </summary>
        public DataTable GetShopDt()
        {
            return GetAllShopInfoContainsLocalShop();
        }
    }
}
