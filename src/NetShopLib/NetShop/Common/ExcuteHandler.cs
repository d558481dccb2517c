namespace NetShop.Common
{
    /// <summary>
    /// Work run behind the wait bar of ExcuteUseProgessBar.
    /// </summary>
    public delegate object ExcuteHandler(params object[] parms);
}
