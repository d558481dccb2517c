using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Adds delivery and return addresses to a shop's address library (sys_deliveryAddress).
    /// </summary>
    public class AddAddressService : BaseService
    {
        public void Save(DeliveryAddressDTO dto)
        {
            Entity e = new Entity("sys_deliveryAddress");
            e["shopId"] = dto.ShopId;
            e["addressType"] = dto.AddressType;
            e["contact"] = dto.Contact;
            e["province"] = dto.Province;
            e["city"] = dto.City;
            e["streetAddress"] = dto.StreetAddress;
            e["zip"] = dto.Zip;
            e["telephone"] = dto.Telephone;
            e["mobile"] = dto.Mobile;
            e["companyName"] = dto.CompanyName;
            e["isDefault"] = 0;
            dto.Id = e.Insert();
        }

        /// <summary>
        /// The user's shops without the local picture library.
        /// </summary>
        public DataTable GetShopList()
        {
            return GetAllShopInfo();
        }

        /// <summary>
        /// The platform of the shop.
        /// </summary>
        public int GetSysId(string shopId)
        {
            return DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", DataConvert.ToInt(shopId));
        }
    }
}
