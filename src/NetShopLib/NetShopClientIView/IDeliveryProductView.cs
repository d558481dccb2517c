using System;
using System.Data;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen sending one order.
    /// </summary>
    public interface IDeliveryProductView
    {
        void AfterLoad(DeliveryProductDTO dto, DataTable dtProduct, DataTable dtArriveTime, DataTable dtCompany, DataTable dtLogisticsType);
        /// <summary>
        /// Tells the user where the sending's upload goes on; the user setting sectionGroup /
        /// section / key keeps whether to tell again.
        /// </summary>
        void UploadData(DeliveryProductDTO dto, string sectionGroup, string section, string key);
        void AfterCommit(Exception ex);
    }
}
