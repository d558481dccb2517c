namespace NetShopEngine
{
    /// <summary>
    /// Raised by an engine when its run has ended, well or not.
    /// </summary>
    public delegate void ExcFinishEventHandler(BaseEngine engine, ExcFinishEventArgs e);
}
