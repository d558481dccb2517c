namespace NetShop.OperateUtil
{
    /// <summary>
    /// The platforms whose CSV files the importers read, by their id in sys_sysInfo.
    /// </summary>
    public enum PlatfromType
    {
        TaoBao = 1,
        PaiPai = 2
    }
}
