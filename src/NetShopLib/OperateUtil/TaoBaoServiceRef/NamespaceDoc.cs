namespace OperateUtil.TaoBaoServiceRef
{
    /// <summary>
    /// The namespace of the Taobao service reference, which a presenter file names in a using
    /// line. The uploads go through OperateUtil.BaseUploader, so nothing of it is called.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
