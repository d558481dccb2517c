using System.Collections.Generic;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// What the courier labels and delivery notes of orders print: sender addresses, courier
    /// companies, the orders' products and the products' short names. A product's online key for
    /// its short name is its name, as the short names (sys_itemShortName) are kept.
    /// </summary>
    public class DeliveryAndLogisticsPrintService : LogisiticsBillPrintService
    {
        /// <summary>
        /// The address of that id; null when there is none.
        /// </summary>
        public DeliveryAddressDTO GetDeliveryAddressDto(int deliveryaddressId)
        {
            return ToDto(new Entity("sys_deliveryAddress").FindByKey(deliveryaddressId));
        }

        /// <summary>
        /// The shop's default delivery address (its first one when none is marked); null when the
        /// shop has none.
        /// </summary>
        public DeliveryAddressDTO GetDefaultDeliveryAddressDto(int shopId)
        {
            return ToDto(new Entity("sys_deliveryAddress").GetFirstByWhere("shopId={0} and addressType={1} order by isDefault desc, id", shopId, DeliveryAddressDTO.Delivery));
        }

        private static DeliveryAddressDTO ToDto(Entity e)
        {
            if (e == null) return null;
            return new DeliveryAddressDTO
            {
                Id = e.GetInt("id"),
                ShopId = e.GetInt("shopId"),
                AddressType = e.GetInt("addressType"),
                Contact = e.GetString("contact"),
                Province = e.GetString("province"),
                City = e.GetString("city"),
                StreetAddress = e.GetString("streetAddress"),
                Zip = e.GetString("zip"),
                Telephone = e.GetString("telephone"),
                Mobile = e.GetString("mobile"),
                CompanyName = e.GetString("companyName"),
                Address = e.GetString("province") + e.GetString("city"),
                DeliveryName = e.GetString("contact")
            };
        }

        /// <summary>
        /// The courier company of a platform's logistics company (sys_logisticsCompany).
        /// </summary>
        public int GetLogisticsCompanyIdBy(int sysShipCompanyId)
        {
            return DbUtil.GetIntBySql("select shipCompanyId from sys_logisticsCompany where id={0}", sysShipCompanyId);
        }

        /// <summary>
        /// The platform's logistics company for the courier company; null when it has none.
        /// </summary>
        public Entity GetSysLogisticsCompanyBy(int shipCompanyId, int sysId)
        {
            return new Entity("sys_logisticsCompany").GetFirstByWhere("shipCompanyId={0} and sysId={1} order by id", shipCompanyId, sysId);
        }

        /// <summary>
        /// The products of the order, each with its online key (productOnlineKey).
        /// </summary>
        public IList<Entity> GetBillOrderProducts(int orderId)
        {
            List<Entity> list = new List<Entity>();
            foreach (EntityCustom e in DbUtil.FindBySql("select p.*, p.productName as productOnlineKey from bill_orderProduct p where p.bill_order_id={0} order by p.id", orderId))
            {
                list.Add(e);
            }
            return list;
        }

        /// <summary>
        /// The short name of the product in the user's shops (the latest given); "" when it has none.
        /// </summary>
        public string GetShortTitleByOnlineKey(string onlineKey)
        {
            return DbUtil.GetStringBySql("select n.shortName" + FromUserShortNames + " and n.itemName={1} order by n.id desc", UserName, onlineKey) ?? "";
        }

        /// <summary>
        /// One short name per product of the user's shops (onlineKey, itemShortName), the latest given.
        /// </summary>
        public IList<Entity> GetAllShortName()
        {
            List<Entity> list = new List<Entity>();
            foreach (EntityCustom e in DbUtil.FindBySql("select n.itemName as onlineKey, n.shortName as itemShortName" + FromUserShortNames
                + " and n.id in (select max(m.id) from sys_itemShortName m inner join sys_shop t on t.id=m.shopId where t.sszgUserName={0} group by m.itemName) order by n.id", UserName))
            {
                list.Add(e);
            }
            return list;
        }

        private const string FromUserShortNames = " from sys_itemShortName n inner join sys_shop s on s.id=n.shopId where s.isDelete=0 and s.sszgUserName={0}";
    }
}
