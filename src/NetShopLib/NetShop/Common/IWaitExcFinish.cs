using System;
using System.Collections.Generic;

namespace NetShop.Common
{
    /// <summary>
    /// The controllers' side of the shared wait screen: BeginExc runs an operation, the screen
    /// watches InExc and CurProgress, and EndExc leaves the outcome in ExcResult.
    /// </summary>
    public interface IWaitExcFinish
    {
        bool InExc { get; }
        ExcResult ExcResult { get; }
        int CurProgress { get; set; }
        string CurOpereateInfo { get; set; }
        int MaxProgress { get; set; }
        bool AutoChangeProgerss { get; set; }
        int TimerInterval { get; set; }
        string ExcCode { get; set; }
        string ExcName { get; set; }
        string ExcText { get; set; }
        void EndExc(bool excSuc, Exception ex, IList<object> resultList);
        void BeginExc(object args);
    }

    public class ExcResult
    {
        public ExcResult(bool excSuc, Exception ex, IList<object> resultList)
        {
            ExcSuc = excSuc;
            Ex = ex;
            ResultList = resultList;
        }

        public bool ExcSuc { get; private set; }
        public Exception Ex { get; private set; }
        public IList<object> ResultList { get; private set; }
    }
}
