namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for NetShop.OperateUtil.LoginOnLine.
    /// </summary>
    public static class LoginOnLine
    {
        public static NetShopEngine.LoginUser CurLoginUser
        {
            get { return NetShop.OperateUtil.LoginOnLine.CurLoginUser; }
        }
    }
}
