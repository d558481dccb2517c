namespace NetShopBusiness
{
    /// <summary>
    /// The platform of a product, by its id in sys_sysInfo.
    /// </summary>
    public enum ItemType
    {
        Taobao = 1
    }
}
