using NetShopEngine;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The user signed in on this program.
    /// </summary>
    public static class LoginOnLine
    {
        private static LoginUser curLoginUser = new LoginUser { UserName = "" };

        public static LoginUser CurLoginUser
        {
            get { return curLoginUser; }
            set { curLoginUser = value; }
        }
    }
}
