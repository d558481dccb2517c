using System.Collections.Generic;
using System.Data;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// One rating for several orders (rows of the order list with id).
    /// </summary>
    public class OrderBatchAppraiseDTO
    {
        public OrderBatchAppraiseDTO()
        {
            Orders = new List<DataRow>();
        }

        public List<DataRow> Orders { get; set; }
        /// <summary>
        /// The rating: a value of the dictionary "pjdj".
        /// </summary>
        public string AppraiseLevel { get; set; }
        /// <summary>
        /// The reason of a bad rating: a value of the dictionary "cpyy".
        /// </summary>
        public string BadReason { get; set; }
        public string Content { get; set; }
    }
}
