using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Addresses as text: a district, or a sender's address of the shop's address library.
    /// </summary>
    public class DeliveryAddressService : BaseService
    {
        /// <summary>
        /// The district's name with the name of the area it lies in; false when there is none.
        /// </summary>
        public bool GetAddressInfo(int districtId, ref string addressStr)
        {
            Entity district = new Entity("sys_sysDistrict").FindByKey(districtId);
            if (district == null) return false;
            addressStr = (district.GetString("parent") + " " + district.GetString("district")).Trim();
            return true;
        }

        /// <summary>
        /// The sender's address: contact, place, post code and phone; "" when there is none.
        /// </summary>
        public string GetDetailAddressInfo(int deliveryAddressId)
        {
            Entity a = new Entity("sys_deliveryAddress").FindByKey(deliveryAddressId);
            if (a == null) return "";
            string phone = string.IsNullOrEmpty(a.GetString("mobile")) ? a.GetString("telephone") : a.GetString("mobile");
            return a.GetString("contact") + " " + a.GetString("province") + a.GetString("city") + a.GetString("streetAddress") + " " + a.GetString("zip") + " " + phone;
        }
    }
}
