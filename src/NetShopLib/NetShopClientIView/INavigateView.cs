/*
 * Tells the guide window a chosen setting was committed, or cancelled.
 */
using NetShopClientDTO;

namespace NetShopClientIView
{
    public interface INavigateView
    {
        void AfterCommit(NavigateDTO dto);
        void AfterCancel();
    }
}
