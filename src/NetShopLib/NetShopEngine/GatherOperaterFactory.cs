namespace NetShopEngine
{
    /// <summary>
    /// Gives the gather engine the operater of a platform.
    /// </summary>
    public class GatherOperaterFactory
    {
        public BaseOperater GetBaseOperater(SysInfoEnum sysInfo)
        {
            return new GatherOperater(sysInfo);
        }
    }
}
