/*
 * Declares a presenter with no members beyond those of the base presenter.
 */
using NetShopClientIView;
using NetShopClientService;
using DataUtil;

namespace NetShopClientPresenter
{
   public class ProductItemPresenter:BasePresenter
    {
     
        public ProductItemPresenter()
        {

        }

       
    }
}
