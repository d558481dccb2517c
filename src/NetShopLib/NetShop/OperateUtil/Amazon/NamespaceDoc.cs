namespace NetShop.OperateUtil.Amazon
{
    /// <summary>
    /// The namespace of the Amazon operations, which the picture move's controller names in a using
    /// line; nothing of it is called there.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
