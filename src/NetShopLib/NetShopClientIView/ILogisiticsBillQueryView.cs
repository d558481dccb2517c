using System;
using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The courier-bill query.
    /// </summary>
    public interface ILogisiticsBillQueryView
    {
        /// <summary>
        /// The shops (first table) and courier companies (second table).
        /// </summary>
        void AfterOnLoad(DataSet ds, Exception ex);
    }
}
