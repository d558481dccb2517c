namespace NetShopEngine
{
    /// <summary>
    /// The platform a file is written for, by its id in sys_sysInfo.
    /// </summary>
    public enum EnumSiteType
    {
        拍拍 = 2
    }
}
