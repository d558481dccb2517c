using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen filing a complaint about an order.
    /// </summary>
    public interface IComplainView
    {
        void Initial(DataTable dtComplainType, ComplainDTO dto, Exception ex);
        void AfterLoad(ComplainDTO dto, Exception ex);
        void AfterCommit(Exception ex, bool suc);
        void DisplayProduct(IList<EntityCustom> products);
    }
}
