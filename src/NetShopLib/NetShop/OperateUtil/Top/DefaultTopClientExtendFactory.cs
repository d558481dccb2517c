using DataUtil;

namespace NetShop.OperateUtil.Top
{
    /// <summary>
    /// The sessions that the calls of a Taobao shop go with.
    /// </summary>
    public static class DefaultTopClientExtendFactory
    {
        /// <summary>
        /// The session of the shop: on the stand-in platform a shop signs in as its account.
        /// </summary>
        public static string GetSession(Entity shop, bool isRefresh, bool showLogin)
        {
            return shop.GetString("userName");
        }
    }
}
