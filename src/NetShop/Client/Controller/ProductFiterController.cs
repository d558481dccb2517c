/*
 * Passes a sort table and a shop table by ref to ProductFiterService to be filled.
 */
using System.Data;
using NetShop.Client.Service;

namespace NetShop.Client.Controller
{
    public class ProductFiterController
    {
        ProductFiterService service = new ProductFiterService();
        public void getShopSort(ref DataTable dt_sort, ref DataTable dt_shop)
        {
            service.getShopSort(ref dt_sort, ref dt_shop);
        }
    }
}
