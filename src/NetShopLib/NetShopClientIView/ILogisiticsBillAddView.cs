using System;
using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen adding courier bills.
    /// </summary>
    public interface ILogisiticsBillAddView
    {
        /// <summary>
        /// The shops (first table) and courier companies (second table).
        /// </summary>
        void AfterOnLoad(DataSet ds, Exception ex);
        void AfterAddNewBill(bool addbill, string addbillErrorMsg);
    }
}
