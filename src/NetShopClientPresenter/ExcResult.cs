/*
 * Holds the outcome of a progress-tracked run: a success flag, an exception and a list of result
 * items, all set only in the constructor.
 */
using System;
using System.Collections.Generic;

namespace NetShopClientPresenter
{
    public class ExcResult
    {
        public ExcResult(bool excSuc, Exception ex, IList<object> resultList)
        {
            this.ExcSuc = excSuc;
            this.Ex = ex;
            this.ResultList = resultList;
        }
        public bool ExcSuc { get; private set; }

        public Exception Ex { get; private set; }

        public IList<object> ResultList { get; private set; }
    }
}
