/*
 * Reads and writes the signed-in user's shop rows and the rows that hang off a shop id. Adding and
 * updating a shop run the same name check and the same field copy, so a shop name must be
 * non-blank and unique among the user's shops not marked deleted. Deleting only sets isDelete, so
 * the row stays in the table but drops out of the name checks and the lookup by platform and
 * seller id. Default values are read from, and saved to, the first row found for the shop. Address
 * ids arrive as comma-joined text and are rebuilt from whole numbers before they go into SQL.
 */
using System;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The shops of the signed-in user (sys_shop), their default values, delivery addresses and
    /// the lookups of the shop form.
    /// </summary>
    public class ShopService : BaseService
    {
        #region lookups of the shop form
        /// <summary>
        /// Each of these four lookups filters on shopId alone and returns every column, ordered by
        /// id.
        /// </summary>
        public DataTable GetShipTpl(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_shipTpl where shopId={0} order by id", shopId);
        }

        public DataTable GetAfterSaleTemplate(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_afterSaleTpl where shopId={0} order by id", shopId);
        }

        public DataTable GetPrecedence(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_precedence where shopId={0} order by id", shopId);
        }

        public DataTable GetWareHouse(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_wareHouse where shopId={0} order by id", shopId);
        }
        #endregion

        /// <summary>
        /// Queues a product and/or an order download task for the shop.
        /// </summary>
        public void CreateDownloadTaskAfterNewShop(int shopId, bool dlProduct, bool dlOrder)
        {
            // The two flags act independently: both true queues two task rows, and both false
            // queues nothing.
            if (dlProduct) AddDownloadTask(shopId, ContentTypeEnum.Product);
            if (dlOrder) AddDownloadTask(shopId, ContentTypeEnum.OrderInfo);
        }

        private static void AddDownloadTask(int shopId, ContentTypeEnum contentType)
        {
            // A new task row starts in state 0, with only its shop, content kind and creation time
            // set.
            Entity task = new Entity("sys_downloadTask");
            task["shopId"] = shopId;
            task["contentType"] = (int)contentType;
            task["state"] = 0;
            task["createTime"] = DateTime.Now;
            task.Insert();
        }

        #region shops
        /// <summary>
        /// Adds the shop; gives the reason when it can't be added, else null.
        /// </summary>
        public string SaveShopInfo(ShopDTO shopDTO, out int shopId)
        {
            shopId = 0;
            // Passing 0 as the id means the "id<>0" clause excludes no real row, so any live shop
            // of the user with this name blocks the insert.
            string error = CheckShop(shopDTO, 0);
            if (error != null) return error;
            Entity shop = new Entity("sys_shop");
            Fill(shop, shopDTO);
            // The owner and the live flag are set only here, because Fill leaves them alone; an
            // update therefore never changes the owner or revives a deleted shop.
            shop["sszgUserName"] = UserName;
            shop["isDelete"] = 0;
            // The new key goes to both the out parameter and the DTO, so the caller can pass it
            // on, for example to CreateDownloadTaskAfterNewShop.
            shopId = shop.Insert();
            shopDTO.Id = shopId;
            return null;
        }

        /// <summary>
        /// Saves the shop's changes; gives the reason when they can't be saved, else null.
        /// </summary>
        public string UpdateShopInfo(ShopDTO shopDTO)
        {
            // Passing the shop's own id keeps it from clashing with itself. For example, shop 7
            // saved again as "A" counts rows named "A" with id<>7, which gives 0.
            string error = CheckShop(shopDTO, shopDTO.Id);
            if (error != null) return error;
            Entity shop = new Entity("sys_shop").FindByKey(shopDTO.Id);
            // The name check runs before this lookup, so a missing shop whose name clashes reports
            // the name error rather than this one.
            if (shop == null) return "店铺不存在";
            Fill(shop, shopDTO);
            shop.UpdateByKey();
            return null;
        }

        private string CheckShop(ShopDTO shopDTO, int shopId)
        {
            // Null, empty or all-space names are rejected. The name is trimmed before it is
            // compared, matching the trimmed value that Fill stores, so " A " and "A" count as the
            // same name.
            if (string.IsNullOrEmpty(shopDTO.Name) || shopDTO.Name.Trim().Length == 0) return "店铺名称不能为空";
            if (new Entity("sys_shop").CountByWhere("isDelete=0 and sszgUserName={0} and name={1} and id<>{2}", UserName, shopDTO.Name.Trim(), shopId) > 0)
            {
                return "店铺名称已存在";
            }
            return null;
        }

        /// <summary>
        /// Fill trims Name, so callers need a non-null Name. SaveShopInfo and UpdateShopInfo ensure
        /// this through CheckShop, and SaveLocalShop fills an empty name from the platform's name.
        /// </summary>
        private static void Fill(Entity shop, ShopDTO dto)
        {
            shop["sysId"] = dto.SysId;
            shop["name"] = dto.Name.Trim();
            shop["userName"] = dto.UserName;
            shop["sellerId"] = dto.SellerId;
            shop["appKey"] = dto.AppKey;
            shop["appSecret"] = dto.AppSecret;
            shop["awsSecret"] = dto.AwsSecret;
            shop["remark"] = dto.Remark;
        }

        public ShopDTO GetShopInfo(int shopId)
        {
            // There is no isDelete filter here, so a deleted shop still loads by its id; when no
            // row exists, ToDTO gives null.
            return ToDTO(new Entity("sys_shop").FindByKey(shopId));
        }

        /// <summary>
        /// The user's shop of the platform with the given shop number.
        /// </summary>
        public ShopDTO GetShopInfo(int sysId, string shopCode)
        {
            // The shop number is matched against sellerId, only among the current user's live
            // shops, and the first match wins.
            return ToDTO(new Entity("sys_shop").GetFirstByWhere("isDelete=0 and sszgUserName={0} and sysId={1} and sellerId={2}", UserName, sysId, shopCode));
        }

        private static ShopDTO ToDTO(Entity shop)
        {
            if (shop == null) return null;
            return new ShopDTO
            {
                Id = shop.GetInt("id"),
                SysId = shop.GetInt("sysId"),
                Name = shop.GetString("name"),
                UserName = shop.GetString("userName"),
                SellerId = shop.GetString("sellerId"),
                AppKey = shop.GetString("appKey"),
                AppSecret = shop.GetString("appSecret"),
                AwsSecret = shop.GetString("awsSecret"),
                Remark = shop.GetString("remark")
            };
        }

        /// <summary>
        /// Marks the shop deleted; it leaves every list of shops.
        /// </summary>
        public void DelShop(int shopId)
        {
            Entity shop = new Entity("sys_shop");
            shop["isDelete"] = 1;
            // The update filters by id alone and sets only the deleted mark.
            shop.UpdateByWhere("id={0}", shopId);
        }

        /// <summary>
        /// Adds the user's local picture library (the shop of platform 0); false when the user
        /// has one already.
        /// </summary>
        public bool SaveLocalShop(ShopDTO shopDto)
        {
            // This keeps at most one live local shop per user. CheckShop is not run, so the name
            // is not checked for clashes here.
            if (new Entity("sys_shop").CountByWhere("isDelete=0 and sszgUserName={0} and sysId={1}", UserName, LocalShopSysId) > 0) return false;
            shopDto.SysId = LocalShopSysId;
            if (string.IsNullOrEmpty(shopDto.Name)) shopDto.Name = GetSysNameByID(LocalShopSysId);
            Entity shop = new Entity("sys_shop");
            Fill(shop, shopDto);
            shop["sszgUserName"] = UserName;
            shop["isDelete"] = 0;
            shopDto.Id = shop.Insert();
            return true;
        }

        /// <summary>
        /// How many of the user's shops have this name.
        /// </summary>
        public int CheckShopNameIsExist(string shopName)
        {
            // This returns a count rather than a flag, and 0 means the name is free. No id is
            // excluded, so a shop being edited counts itself; a null name is looked up as empty.
            return new Entity("sys_shop").CountByWhere("isDelete=0 and sszgUserName={0} and name={1}", UserName, (shopName ?? "").Trim());
        }
        #endregion

        #region default values
        /// <summary>
        /// The shop's default values, or null when none are saved.
        /// </summary>
        public ShopDefaultValueDTO GetShopDefaultValue(int shopId)
        {
            // Nullable columns come back as null rather than 0, so a caller can tell a cost that
            // was never set from a cost of zero.
            Entity e = new Entity("sys_shopDefaultValue").GetFirstByWhere("shopId={0}", shopId);
            if (e == null) return null;
            return new ShopDefaultValueDTO
            {
                ShopId = shopId,
                province = e.GetString("province"),
                provinceName = e.GetString("provinceName"),
                city = e.GetString("city"),
                cityName = e.GetString("cityName"),
                shipWay = e.GetInt("shipWay"),
                shipWayName = e.GetString("shipWayName"),
                useShipTpl = e.GetString("useShipTpl"),
                shipTplId = e["shipTplId"] == null ? (int?)null : e.GetInt("shipTplId"),
                shipSlow = e["shipSlow"] == null ? (decimal?)null : e.GetDecimal("shipSlow"),
                shipFast = e["shipFast"] == null ? (decimal?)null : e.GetDecimal("shipFast"),
                shipEMS = e["shipEMS"] == null ? (decimal?)null : e.GetDecimal("shipEMS")
            };
        }

        public bool SaveShopDefaultValue(ShopDefaultValueDTO dto)
        {
            // This reuses the shop's first row, or makes a new entity when there is none. The
            // unset id then chooses insert over update below, and the method returns true whenever
            // it does not throw.
            Entity e = new Entity("sys_shopDefaultValue").GetFirstByWhere("shopId={0}", dto.ShopId) ?? new Entity("sys_shopDefaultValue");
            e["shopId"] = dto.ShopId;
            e["province"] = dto.province;
            e["provinceName"] = dto.provinceName;
            e["city"] = dto.city;
            e["cityName"] = dto.cityName;
            e["shipWay"] = dto.shipWay;
            e["shipWayName"] = dto.shipWayName;
            e["useShipTpl"] = dto.useShipTpl;
            e["shipTplId"] = dto.shipTplId;
            e["shipSlow"] = dto.shipSlow;
            e["shipFast"] = dto.shipFast;
            e["shipEMS"] = dto.shipEMS;
            if (e["id"] == null) e.Insert();
            else e.UpdateByKey();
            return true;
        }
        #endregion

        #region delivery addresses
        /// <summary>
        /// The shop's addresses, and in disDt the districts of its platform.
        /// </summary>
        public DataTable GetDeliveryAddress(int shopId, int sysId, out DataTable disDt)
        {
            // Districts are looked up by platform and not by shop, so the caller must pass the
            // shop's own sysId.
            disDt = DbUtil.FindDtBySql("select * from sys_sysDistrict where sysId={0} order by id", sysId);
            return DbUtil.FindDtBySql("select * from sys_deliveryAddress where shopId={0} order by id", shopId);
        }

        /// <summary>
        /// Sets or clears the default mark of the addresses (ids joined by commas).
        /// </summary>
        public void UpdateDeliveryAddress(string deliveryAddressIds, bool flag)
        {
            // Only the listed ids change; the shop's other addresses keep their mark, so setting
            // one as default does not clear another.
            DbUtil.ExecuteSql("update sys_deliveryAddress set isDefault={0} where id in (" + IdList(deliveryAddressIds) + ")", flag ? 1 : 0);
        }

        public void DeleteDeliverAddress(string deliveryAddressIds)
        {
            DbUtil.ExecuteSql("delete from sys_deliveryAddress where id in (" + IdList(deliveryAddressIds) + ")");
        }

        /// <summary>
        /// The whole numbers of a comma list, joined again ("0" when there are none).
        /// </summary>
        private static string IdList(string ids)
        {
            // Each piece is converted to a whole number so that only numbers are placed in the
            // SQL. For example, "3,,5" gives "3,5", and empty or null input gives "0", which keeps
            // the "in ()" clause valid.
            string list = string.Join(",", (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => DataConvert.ToInt(s)));
            return list.Length == 0 ? "0" : list;
        }
        #endregion
    }
}
