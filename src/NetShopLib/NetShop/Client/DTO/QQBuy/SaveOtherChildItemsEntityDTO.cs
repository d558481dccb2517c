using System.Collections.Generic;

namespace NetShop.Client.DTO.QQBuy
{
    /// <summary>
    /// The other products of a group that take the saved product's description, pictures, shop
    /// categories and properties.
    /// </summary>
    public class SaveOtherChildItemsEntityDTO
    {
        public List<int> ChildItemIds { get; set; }
    }
}
