using System;
using System.Collections.Generic;
using DataUtil;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen rating one order.
    /// </summary>
    public interface IAppraiseView
    {
        void DisplayAppraiseProduct(IList<Entity> result);
        void AfterCommit(Exception ex, bool suc);
    }
}
