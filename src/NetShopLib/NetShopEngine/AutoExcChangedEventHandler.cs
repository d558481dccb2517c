namespace NetShopEngine
{
    /// <summary>
    /// Raised by an engine when it turns from automatic to manual work or back.
    /// </summary>
    public delegate void AutoExcChangedEventHandler(BaseEngine engine, bool lastAutoExc, bool currentAutoExc);
}
