namespace NetShopEngine
{
    /// <summary>
    /// The factories that give each engine the operater of a platform.
    /// </summary>
    public static class BaseOperaterFactory
    {
        public static readonly GatherOperaterFactory GatherFactory = new GatherOperaterFactory();
    }
}
