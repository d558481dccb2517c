using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.Service;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// Downloads one product of a shop from its platform into the database: the product (a row
    /// of sp_item found again by its platform id, onLineKey, so a second download updates it), its
    /// description, properties, sell properties (SKUs) and pictures (saved in the program's pic
    /// folder), its shop categories (made by name when the shop has none of that name), and its
    /// platform category with the category's properties when they are not here yet.
    /// The platform's product ("items"): id, sellerId, name, code, price, nums, status (onsale,
    /// instock), isRmd, spSortId, shopSortNames (joined by commas), newOrOld, province, city,
    /// content, pictures (addresses), properties [{propertyId, name, value, isSellPro}], skus
    /// [{id, sellProInfos, price, nums, code}]. A category ("categories"): id, name, parentId, keys.
    /// </summary>
    public class ProductDownload
    {
        /// <summary>
        /// Downloads the shop's product of the platform id key; gives its id here.
        /// </summary>
        public int Download(Entity shop, string key)
        {
            int shopId = shop.GetInt("id");
            int sysId = shop.GetInt("sysId");
            string site = SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId));
            JObject o = PlatformApi.Get(site, "items", key);
            if (o == null || (string)o["sellerId"] != shop.GetString("sellerId"))
            {
                throw new InvalidOperationException("平台上没有这个商品: " + key);
            }
            int sortId = (int?)o["spSortId"] ?? 0;
            if (sortId > 0)
            {
                DownloadCategory(site, sysId, sortId);
            }
            List<byte[]> pictures = new List<byte[]>();
            foreach (JToken url in (JArray)o["pictures"] ?? new JArray())
            {
                pictures.Add(PlatformApi.SendBytes("GET", (string)url, null, null));
            }

            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity item = new Entity("sp_item", helper).GetFirstByWhere("shopId={0} and onLineKey={1} and isTmp=0", shopId, key);
                bool isNew = item == null;
                if (isNew)
                {
                    item = new Entity("sp_item", helper);
                    item["crtDate"] = DateTime.Now;
                }
                item["shopId"] = shopId;
                item["sysId"] = sysId;
                item["onLineKey"] = key;
                item["name"] = (string)o["name"];
                item["code"] = (string)o["code"];
                item["price"] = (decimal?)o["price"] ?? 0;
                item["nums"] = (int?)o["nums"] ?? 0;
                item["state"] = (int)((string)o["status"] == "onsale" ? ProductStateEnum.出售中 : (string)o["status"] == "instock" ? ProductStateEnum.仓库中 : ProductStateEnum.未上架);
                item["isRmd"] = ((string)o["isRmd"])?.ToLower();
                item["spSortId"] = sortId;
                item["newOrOld"] = (string)o["newOrOld"];
                item["province"] = (string)o["province"];
                item["city"] = (string)o["city"];
                item["isTmp"] = 0;
                item["isDelete"] = 0;
                item["sszgUserName"] = shop.GetString("sszgUserName");
                item["modifyDate"] = DateTime.Now;
                ProductBase.SetShopSorts(item, ShopSorts(helper, shopId, (string)o["shopSortNames"]));
                if (isNew)
                {
                    item.Insert();
                }
                int itemId = item.GetInt("id");

                ProductBase.SaveContent(helper, itemId, (string)o["content"]);
                new Entity("sp_property", helper).DeleteByWhere("itemId={0}", itemId);
                foreach (JObject p in (JArray)o["properties"] ?? new JArray())
                {
                    Entity e = new Entity("sp_property", helper);
                    e["itemId"] = itemId;
                    e["sysId"] = sysId;
                    e["propertyId"] = (int?)p["propertyId"] ?? 0;
                    e["name"] = (string)p["name"];
                    e["value"] = (string)p["value"];
                    e["isSellPro"] = DataConvert.ToBoolean((string)p["isSellPro"]) ? 1 : 0;
                    e.Insert();
                }
                new Entity("sp_sellProperty", helper).DeleteByWhere("itemId={0}", itemId);
                foreach (JObject s in (JArray)o["skus"] ?? new JArray())
                {
                    Entity e = new Entity("sp_sellProperty", helper);
                    e["itemId"] = itemId;
                    e["sysId"] = sysId;
                    e["sellProInfos"] = (string)s["sellProInfos"];
                    e["price"] = (decimal?)s["price"] ?? 0;
                    e["nums"] = (int?)s["nums"] ?? 0;
                    e["code"] = (string)s["code"];
                    e.Insert();
                }

                string folder = "pic\\" + shop.GetString("sszgUserName") + "\\" + shopId + "\\productMainPic\\" + itemId + "\\";
                Directory.CreateDirectory(AppConfig.CurrentDomainDirectory + folder);
                new Entity("sp_pictures", helper).DeleteByWhere("itemId={0}", itemId);
                for (int i = 0; i < pictures.Count; i++)
                {
                    File.WriteAllBytes(AppConfig.CurrentDomainDirectory + folder + (i + 1) + ".jpg", pictures[i]);
                    Entity e = new Entity("sp_pictures", helper);
                    e["itemId"] = itemId;
                    e["localPath"] = folder + (i + 1) + ".jpg";
                    e["picIndex"] = i;
                    e.Insert();
                }
                item["photo"] = pictures.Count == 0 ? null : folder + "1.jpg";
                item.UpdateByKey();
                helper.Commit();
                return itemId;
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Adds the platform category when it is not here, and downloads its properties when they
        /// were not downloaded before.
        /// </summary>
        private static void DownloadCategory(string site, int sysId, int sortId)
        {
            if (new Entity("sys_sysSort").FindByKey(sortId) == null)
            {
                JObject c = PlatformApi.Get(site, "categories", sortId);
                if (c == null)
                {
                    return;
                }
                Entity sort = new Entity("sys_sysSort");
                sort["id"] = sortId;
                sort["sysId"] = sysId;
                sort["name"] = (string)c["name"];
                sort["parentId"] = (int?)c["parentId"] ?? 0;
                sort["keys"] = (string)c["keys"];
                sort.Insert();
            }
            if (new Entity("sys_downloadPropertyInfo").CountByWhere("sortId={0} and downloadState=1", sortId) == 0)
            {
                new PropertyAndValueUpdater().ReDownProperty(sortId);
            }
        }

        /// <summary>
        /// The shop's categories of the names, made when missing: ids with names.
        /// </summary>
        private static Dictionary<int, string> ShopSorts(IDbHelper helper, int shopId, string names)
        {
            Dictionary<int, string> sorts = new Dictionary<int, string>();
            foreach (string name in (names ?? "").Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).Distinct())
            {
                Entity sort = new Entity("sys_shopSort", helper).GetFirstByWhere("shopId={0} and sortName={1}", shopId, name);
                if (sort == null)
                {
                    sort = new Entity("sys_shopSort", helper);
                    sort["shopId"] = shopId;
                    sort["sortName"] = name;
                    sort["parentId"] = 0;
                    sort.Insert();
                }
                sorts[sort.GetInt("id")] = name;
            }
            return sorts;
        }
    }
}
