namespace OperateUtil
{
    /// <summary>
    /// The operations' settings, as the presenters name them (using Config = ...); no member of it
    /// is called.
    /// </summary>
    public static class OperateConfig
    {
    }
}
