using System.Collections.Generic;
using System.Data;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// One remark for several orders (rows of the order list with id).
    /// </summary>
    public class OrderBatchRemarkDTO
    {
        public OrderBatchRemarkDTO()
        {
            Orders = new List<DataRow>();
        }

        public List<DataRow> Orders { get; set; }
        public string Remark { get; set; }
    }
}
