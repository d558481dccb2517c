namespace NetShopEngine
{
    /// <summary>
    /// A signed-in user; CurrentUser is the one of NetShop.OperateUtil.LoginOnLine.
    /// </summary>
    public class LoginUser
    {
        public string UserName { get; set; }
        public string Sequence { get; set; }

        public static LoginUser CurrentUser
        {
            get { return NetShop.OperateUtil.LoginOnLine.CurLoginUser; }
        }
    }
}
