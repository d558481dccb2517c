/*
 * Backs the delivery-address editing screen by passing each call to an AddAddressService that the
 * constructor creates once. The exception is the shop table from GetShopDt, which comes from a new
 * ShopBase built on every call. Nothing here catches exceptions, so service failures reach the
 * caller.
 */
using System.Data;

using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.Client.ViewContract;

namespace NetShop.Client.Controller
{
    public class AddAddressController : BaseController
    {
        /// <summary>
        /// Created in the constructor and reused by Save, GetShopList and GetSysId for the life of
        /// the controller.
        /// </summary>
        private AddAddressService service;
        public AddAddressController()
        {
            service = new AddAddressService();
        }

        /// <summary>
        /// 获取所有的有效的店铺的结果集
        /// </summary>
        /// <returns></returns>
        public DataTable GetShopDt()
        {
            // GetShopDt reads through ShopBase rather than the shared service, so its rows can
            // differ from those GetShopList returns.
            ShopBase shopBase = new ShopBase();
            return shopBase.GetAllShopInfoContainsLocalShop();
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="dto"></param>
        public void Save(DeliveryAddressDTO dto)
        {
            service.Save(dto);
        }

        /// <summary>
        /// 获取下拉列表内容
        /// </summary>
        /// <returns></returns>
        public DataTable GetShopList()
        {
            return service.GetShopList();
        }

        /// <summary>
        /// 获取电商平台类型
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public int GetSysId(string shopId)
        {
            return service.GetSysId(shopId);
        }
    }
}
