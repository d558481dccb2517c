using System.Data;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// What one picture-check thread gets: its number and the page of products it shares.
    /// </summary>
    public class ProductCheckDataDTO
    {
        public int engIndex;
        public DataTable dt_product;
    }
}
