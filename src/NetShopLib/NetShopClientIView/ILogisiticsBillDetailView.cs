using System;
using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen showing and editing one courier bill.
    /// </summary>
    public interface ILogisiticsBillDetailView
    {
        /// <summary>
        /// The shops (first table) and courier companies (second table).
        /// </summary>
        void AfterOnLoad(DataSet ds, Exception ex);
        /// <summary>
        /// The bill (table "bill") and its goods (table "goods").
        /// </summary>
        void BindDetail(int billId, DataSet ds, Exception ex);
        void AfterEditLogisticsBill(Exception ex);
    }
}
