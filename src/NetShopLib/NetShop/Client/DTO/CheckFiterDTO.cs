using System.Collections.Generic;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// The products of one shop chosen for a check.
    /// </summary>
    public class CheckFiterDTO
    {
        public int ShopId { get; set; }
        public IList<int> ListIds { get; set; }
    }
}
