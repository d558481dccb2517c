/*
 * Handles the commit of the add-specific-product failure dialog. When "don't show again" is
 * chosen, it stores "true" under AppConfig, section Navigate, key address in the user config, and
 * then always tells the view the commit is done.
 */
using NetShopClientIView;
using NetShopClientService;
using NetShopClientDTO;

namespace NetShopClientPresenter
{
    public class AddSpecificProductFailPresenter : BasePresenter
    {
        private IAddSpecificProductFailView view;
        private BaseService servise;
        public AddSpecificProductFailPresenter(IAddSpecificProductFailView view)
        {
            this.view = view;
            this.servise = new BaseService();
        }
        
        public void OnCommit(AddSpecificProductFailDTO dto)
        {
            if (dto.NotShowAgain)
            {
                servise.SetUserConfig("AppConfig", "Navigate", "address", "true");
            }
            this.view.AfterCommit();
        }
    }
}
