using System;
using System.Collections.Generic;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The batch description editor: the products' descriptions are shown once the view is loaded.
    /// </summary>
    public interface IEditDescriptionView
    {
        event EventHandler Load;

        void SetProductList(List<EditDescriptionDTO> list);
    }
}
