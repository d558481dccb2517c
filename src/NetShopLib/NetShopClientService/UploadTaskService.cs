using System.Collections.Generic;
using DataUtil;

namespace NetShopClientService
{
    public class UploadTaskService : BaseService
    {
        /// <summary>
        /// The signed-in user's shops.
        /// </summary>
        public IList<Entity> GetUserShops()
        {
            return GetShopList();
        }
    }
}
