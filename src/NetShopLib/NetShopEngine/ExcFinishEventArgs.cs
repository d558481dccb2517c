using System;

namespace NetShopEngine
{
    /// <summary>
    /// The outcome of an engine's run: success, the error, and a result text.
    /// </summary>
    public class ExcFinishEventArgs : EventArgs
    {
        public ExcFinishEventArgs(bool isSuc, Exception ex, string excRs)
        {
            IsSuc = isSuc;
            Ex = ex;
            ExcRs = excRs;
        }

        public bool IsSuc { get; private set; }
        public Exception Ex { get; private set; }
        public string ExcRs { get; private set; }
    }
}
