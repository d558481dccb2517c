namespace NetShopEngine
{
    /// <summary>
    /// The platform a product is sold on, by its id in sys_sysInfo.
    /// </summary>
    public enum SysId
    {
        SellOnTaobao = 1
    }
}
