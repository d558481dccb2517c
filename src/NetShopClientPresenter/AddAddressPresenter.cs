/*
 * Connects an address-entry view to AddAddressService: loading fetches the shop list as a
 * DataTable and hands it to the view, and saving passes the filled DTO straight to the service,
 * with no error handling around either call.
 */
using System.Data;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;


namespace NetShopClientPresenter
{
    public class AddAddressPresenter
    {
        private IAddAddressView view;
        private AddAddressService service;
        public AddAddressPresenter(IAddAddressView view)
        {
            this.view = view;
            service = new AddAddressService();
        }
        public void OnLoad()
        {
            DataTable dtShop = service.GetShopList();
            view.AfterLoad(dtShop);
        }
        public void OnSave(AddAddressDTO dto)
        {
            service.Save(dto);
        }

    }
}
