/*
 * Turns the rows of one platform's CSV export into local product data. Each row arrives as a
 * dictionary keyed by the Chinese column headers. HandleProduct fills a ProductItemDTO through
 * lookup tables and csvService, while HandlePhoto, HandleSysSort and HandleProperty write
 * pictures, categories, properties and SKUs for a product id that already exists. HandlePhoto and
 * HandleProperty share state: HandlePhoto fills dicCustomPhotos, and HandleProperty reads it, so
 * for a given row pictures must be handled before properties for property pictures to be saved.
 * Most failures are written to ExceptionLog and swallowed, so a row can be partly imported; the
 * file-format mismatch is the one error passed on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using System.IO;
using System.Windows.Forms;
using System.Data;
using NetShopEngine;
using NetShop.Common;
using NetShop.OperateUtil;
using System.Text.RegularExpressions;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 淘宝5V1.0
    /// </summary>
    public class Taobao5CsvParseController : CsvParseController
    {
        #region 全局变量

        /// <summary>
        /// Folder that holds the source image files named in the picture column; when it is empty,
        /// HandlePhoto does nothing.
        /// </summary>
        private string picPath = string.Empty;
        /// <summary>
        /// When true, HandlePhoto copies pictures even if isCoverPhoto is false, and HandleProperty
        /// deletes nothing first and always writes both the ordinary properties and the SKUs.
        /// </summary>
        private bool checkAllNew = true;
        private string csvPath = string.Empty;
        private char delimiter = ',';
        /// <summary>
        /// Maps the CSV condition codes to display names; HandleProduct then resolves each name to
        /// a system value through csvService under the code "xjcd".
        /// </summary>
        private Dictionary<string, string> newOrOldConvert = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by the letters HandleProduct assigns to sellType, so both possible values always
        /// find a name.
        /// </summary>
        private Dictionary<string, string> sellTypeConvert = new Dictionary<string, string>();
        private Dictionary<string, string> ticketNameConvert = new Dictionary<string, string>();
        private Dictionary<string, string> repairNameConvert = new Dictionary<string, string>();
        /// <summary>
        /// Turns the 0/1 member-discount flag into the strings "false"/"true"; the result replaces
        /// productDTO.discount in place.
        /// </summary>
        private Dictionary<string, string> disCountConvert = new Dictionary<string, string>();
        NetShop.OperateUtil.CommonService.MoveProductService moveProductService;
        /// <summary>
        /// Maps a copied property picture's path, relative to the application startup folder, to
        /// the property info parsed from the picture entry. Cleared at the start of every
        /// HandlePhoto call and read later by HandleProperty.
        /// </summary>
        Dictionary<string, string> dicCustomPhotos = new Dictionary<string, string>();
        /// <summary>
        /// Maps a property row name to the alias text from the alias column. Cleared at the start
        /// of each HandleProperty call, filled in the alias step, and read in the SKU step so that
        /// SKU strings show the alias.
        /// </summary>
        private Dictionary<string, string> _dicCustomProperty = new Dictionary<string, string>();
        readonly int maxDisplayLength = 25;
        private System.ComponentModel.BackgroundWorker bgWorker;
        NetShop.Common.CsvReader reader;
        #endregion

        #region 构造函数

        /// <summary>
        /// Hands the shared settings to the base class with a final flag of true, keeps the picture
        /// folder and the two flags for this class's own methods, and fills the small code-to-name
        /// tables used by HandleProduct.
        /// </summary>
        public Taobao5CsvParseController(
            int realShopId,
            int shopId,
            string csvPath,
            char delimiter,
            string picPath,
            bool useDefaultValue,
            bool checkAllNew)
            : base(realShopId, shopId, csvPath, delimiter, useDefaultValue, checkAllNew, true)
        {
            // Fixed to 1 and passed as the first argument to every csvService lookup made in this
            // class.
            sysId = 1;

            this.picPath = picPath;
            this.useDefaultValue = useDefaultValue;
            this.checkAllNew = checkAllNew;

            // Only these three codes are known; HandleProduct treats any other value, including an
            // empty one, as new.
            newOrOldConvert.Add("1", "全新");
            newOrOldConvert.Add("3", "二手");
            newOrOldConvert.Add("2", "个人闲置");

            sellTypeConvert.Add("b", "一口价");
            sellTypeConvert.Add("a", "拍卖");

            ticketNameConvert.Add("0", "无");
            ticketNameConvert.Add("1", "有");

            repairNameConvert.Add("0", "无");
            repairNameConvert.Add("1", "有");

            disCountConvert.Add("0", "false");
            disCountConvert.Add("1", "true");
        }

        #endregion

        #region 方法

        /// <summary>
        /// Copies one CSV record into productDTO. A missing column mostly yields an empty string or
        /// leaves the DTO field untouched. Defaults from defaultValueDTO apply only when
        /// useDefaultValue is set and a default object exists.
        /// </summary>
        protected override void HandleProduct(ProductItemDTO productDTO, Dictionary<string, string> record)
        {
            try
            {
                // The product-name column acts as the format marker: a file without it is
                // rejected. The catch block below recognises this exception by its exact message,
                // so that message text must stay identical in both places.
                if (!record.ContainsKey("宝贝名称"))
                {
                    throw new Exception("选择的CSV文件与平台不一致");
                }

                productDTO.name = record["宝贝名称"];
                productDTO.shopId = this.shopId;
                productDTO.sysId = this.sysId;

                string shopSortIds = string.Empty;
                string shopSortNames = string.Empty;
                // Resolves the comma-separated category keys into an id list and a name list; see
                // HandleShopSort for the format.
                this.HandleShopSort(record.ContainsKey("店铺类目") ? record["店铺类目"] : string.Empty, out shopSortIds, out shopSortNames);

                productDTO.shopSortIds = shopSortIds;
                productDTO.shopSortNames = shopSortNames;

                // Example: "3" becomes "二手" and is then looked up under "xjcd". An empty value or
                // an unknown code such as "9" gets the system value for "全新".
                string newOld = record.ContainsKey("新旧程度") ? record["新旧程度"] : string.Empty;
                if (this.newOrOldConvert.ContainsKey(newOld))
                {
                    newOld = this.csvService.GetSysValueByCodeAndValue(this.sysId, "xjcd", this.newOrOldConvert[newOld]);
                }
                else
                {
                    newOld = csvService.GetSysValueByCodeAndValue(this.sysId, "xjcd", "全新");
                }
                productDTO.newOrOld = newOld;

                productDTO.province = record.ContainsKey("省") ? record["省"] : string.Empty;
                // The default province is used only when the cell is empty. If the address lookup
                // returns nothing, the code itself is used as the display name.
                if (this.useDefaultValue && string.IsNullOrEmpty(productDTO.province) && this.defaultValueDTO != null)
                {
                    productDTO.province = this.defaultValueDTO.province;
                }
                string provinceName = this.csvService.GetAddressByAddrCode(this.sysId, productDTO.province);
                productDTO.provinceName = string.IsNullOrEmpty(provinceName) ? productDTO.province : provinceName;

                productDTO.city = record.ContainsKey("城市") ? record["城市"] : string.Empty;
                if (this.useDefaultValue && string.IsNullOrEmpty(productDTO.city) && this.defaultValueDTO != null)
                {
                    productDTO.city = this.defaultValueDTO.city;
                }
                // Same fallback as for the province: if the city code does not resolve, the code
                // is shown as the name.
                string cityName = this.csvService.GetAddressByAddrCode(this.sysId, productDTO.city);
                productDTO.cityName = string.IsNullOrEmpty(cityName) ? productDTO.city : cityName;

                // Only "2" means auction ("a"). Every other value, including a missing column,
                // means fixed price ("b").
                string saleType = record.ContainsKey("出售方式") ? record["出售方式"] : string.Empty;
                if (saleType == "2")
                {
                    productDTO.sellType = "a";
                }
                else
                {
                    productDTO.sellType = "b";
                }
                if (this.sellTypeConvert.ContainsKey(productDTO.sellType))
                {
                    productDTO.sellTypeName = this.sellTypeConvert[productDTO.sellType];
                }

                //价格
                if (record.ContainsKey("宝贝价格"))
                {
                    // Each numeric column is converted only when present; an absent column leaves
                    // whatever value the DTO already held.
                    productDTO.price = CommonUtil.DataConvert.ToDecimal(record["宝贝价格"]);
                }

                //加价幅度
                if (record.ContainsKey("加价幅度"))
                {
                    productDTO.priceRise = CommonUtil.DataConvert.ToDecimal(record["加价幅度"]);
                }

                //数量
                if (record.ContainsKey("宝贝数量"))
                {
                    productDTO.nums = CommonUtil.DataConvert.ToInt(record["宝贝数量"]);
                }

                //重量
                if (record.ContainsKey("物流重量"))
                {
                    productDTO.weight = CommonUtil.DataConvert.ToDecimal(record["物流重量"]);
                }
                //体积
                if (record.ContainsKey("物流体积") && !string.IsNullOrEmpty("物流体积"))
                {
                    productDTO.size = record["物流体积"];
                }

                //库存计数
                if (record.ContainsKey("库存计数") && !string.IsNullOrEmpty(record["库存计数"]))
                {
                    productDTO.subStock = CommonUtil.DataConvert.ToInt(record["库存计数"]);
                }

                //售后说明
                if (record.ContainsKey("售后说明") && !string.IsNullOrEmpty(record["售后说明"]))
                {
                    productDTO.afterSaleId = CommonUtil.DataConvert.ToInt(record["售后说明"]);
                }

                //有效期
                productDTO.validDate = record.ContainsKey("有效期") ? record["有效期"] : string.Empty;



                // The template key defaults to "0" when the column is missing, which steers the
                // buyer-pays case to the explicit-fee branch.
                string shipTplKey = record.ContainsKey("邮费模版ID") ? record["邮费模版ID"] : "0";
                string shipWay = record.ContainsKey("运费承担") ? record["运费承担"] : string.Empty;
                // The CSV and internal codes are swapped: CSV "2" (buyer pays) becomes shipWay
                // "1", and CSV "1" (seller pays) becomes shipWay "2". Any other value copies the
                // defaults only when they are enabled; otherwise the shipping fields are left as
                // they were.
                switch (shipWay)
                {
                    case "2":
                        int shipTplKeyTemp = 0;
                        // TryParse leaves 0 for text that is not a number, so "abc" is treated as
                        // no template. A negative key matches neither branch, and only shipWay is
                        // set.
                        int.TryParse(shipTplKey, out shipTplKeyTemp);
                        if (shipTplKeyTemp == 0)
                        {
                            // Buyer pays with explicit fees: the fees start at 0 and are
                            // overwritten by any fee columns that are present.
                            productDTO.shipWayName = "买家承担";
                            productDTO.useShipTpl = "false";
                            productDTO.shipTplId = null;
                            productDTO.shipSlow = 0;
                            productDTO.shipFast = 0;
                            productDTO.shipEMS = 0;

                            if (record.ContainsKey("平邮"))
                            {
                                productDTO.shipSlow = DataConvert.ToDecimal(record["平邮"]);
                            }
                            if (record.ContainsKey("快递"))
                            {
                                productDTO.shipFast = DataConvert.ToDecimal(record["快递"]);
                            }
                            if (record.ContainsKey("EMS"))
                            {
                                productDTO.shipEMS = DataConvert.ToDecimal(record["EMS"]);
                            }

                            // Any fee that is null, zero or negative is replaced by the default.
                            // Example: a 平邮 cell of "0" with a default of 10 gives shipSlow 10.
                            if (this.useDefaultValue && this.defaultValueDTO != null)
                            {
                                if (productDTO.shipSlow == null || ((productDTO.shipSlow <= 0) && (productDTO.shipSlow != null)))
                                {
                                    productDTO.shipSlow = DataConvert.ToDecimal(this.defaultValueDTO.shipSlow);
                                }
                                if (productDTO.shipFast == null || ((productDTO.shipFast <= 0) && (productDTO.shipFast != null)))
                                {
                                    productDTO.shipFast = DataConvert.ToDecimal(this.defaultValueDTO.shipFast);
                                }
                                if (productDTO.shipEMS == null || ((productDTO.shipEMS <= 0) && (productDTO.shipEMS != null)))
                                {
                                    productDTO.shipEMS = DataConvert.ToDecimal(this.defaultValueDTO.shipEMS);
                                }
                            }
                        }
                        else if (shipTplKeyTemp > 0)
                        {
                            // The CSV template key is mapped to this shop's local template id. An
                            // empty result gives a null id, which is then replaced by the default
                            // template when defaults are enabled.
                            string shipTplId = this.csvService.GetShipTplIdByKey(this.shopId, shipTplKey);
                            productDTO.shipWayName = "运费模板";
                            productDTO.useShipTpl = "true";
                            if (shipTplId == "")
                            {
                                productDTO.shipTplId = null;
                            }
                            else
                            {
                                productDTO.shipTplId = DataConvert.ToInt(shipTplId);
                            }
                            // Per-method fees are cleared because the template decides them.
                            productDTO.shipSlow = null;
                            productDTO.shipFast = null;
                            productDTO.shipEMS = null;

                            if (this.useDefaultValue && defaultValueDTO != null)
                            {
                                if (productDTO.shipTplId == null || ((productDTO.shipTplId <= 0) && (productDTO.shipTplId != null)))
                                {
                                    productDTO.shipTplId = this.defaultValueDTO.shipTplId;
                                }
                            }
                        }
                        // Set for every buyer-pays row, whichever inner branch ran, including a
                        // negative template key.
                        productDTO.shipWay = "1";
                        break;
                    case "1":
                        // Seller pays: all template and fee fields are cleared so that no stale
                        // values remain.
                        productDTO.shipWayName = "卖家承担";
                        productDTO.shipWay = "2";
                        productDTO.useShipTpl = null;
                        productDTO.shipTplId = null;
                        productDTO.shipSlow = null;
                        productDTO.shipFast = null;
                        productDTO.shipEMS = null;
                        break;
                    default:
                        if (this.useDefaultValue && this.defaultValueDTO != null)
                        {
                            productDTO.shipWayName = this.defaultValueDTO.shipWayName;
                            productDTO.shipWay = DataConvert.ToString(this.defaultValueDTO.shipWay);
                            productDTO.useShipTpl = this.defaultValueDTO.useShipTpl;
                            productDTO.shipTplId = this.defaultValueDTO.shipTplId;
                            productDTO.shipSlow = DataConvert.ToDecimal(this.defaultValueDTO.shipSlow);
                            productDTO.shipFast = DataConvert.ToDecimal(this.defaultValueDTO.shipFast);
                            productDTO.shipEMS = DataConvert.ToDecimal(this.defaultValueDTO.shipEMS);
                        }
                        break;
                }


                // isTicket keeps the raw code; ticketName is set only for "0" or "1" and otherwise
                // stays as it was.
                productDTO.isTicket = record.ContainsKey("发票") ? record["发票"] : string.Empty;
                string ticketKey = productDTO.isTicket;
                if (this.ticketNameConvert.ContainsKey(ticketKey))
                {
                    productDTO.ticketName = this.ticketNameConvert[ticketKey];
                }

                productDTO.isRepair = record.ContainsKey("保修") ? record["保修"] : string.Empty;
                string repairKey = productDTO.isRepair;
                if (this.repairNameConvert.ContainsKey(repairKey))
                {
                    productDTO.repairName = this.repairNameConvert[repairKey];
                }

                // Example: "1" becomes "true" and "0" becomes "false"; any other text is kept
                // unchanged in discount.
                productDTO.discount = record.ContainsKey("会员打折") ? record["会员打折"] : string.Empty;
                string discountKey = productDTO.discount;
                if (this.disCountConvert.ContainsKey(discountKey))
                {
                    productDTO.discount = this.disCountConvert[discountKey];
                }

                productDTO.isAutoPub = record.ContainsKey("自动重发") ? record["自动重发"] : string.Empty;

                // Warehouse code "2" gives onSell "2". Code "1" gives onSell "0" plus a scheduled
                // start time. Anything else gives onSell "0" with no time.
                string warehouseKey = record.ContainsKey("放入仓库") ? record["放入仓库"] : string.Empty;
                if (warehouseKey == "2")
                {
                    productDTO.onSell = "2";
                }
                else if (warehouseKey == "1")
                {
                    productDTO.onSell = "0";

                    //开始时间
                    if (record.ContainsKey("开始时间"))
                    {
                        // The start time is parsed once for the date, once for the hour and once
                        // for the minute.
                        string time = record["开始时间"];
                        productDTO.onSellDate = DataConvert.ToDateTime(time);
                        productDTO.onSellHour = DataConvert.ToDateTime(time).Hour.ToString();

                        //解析分钟
                        string min = DataConvert.ToDateTime(time).Minute.ToString();
                        // Minutes below 55 that do not end in 0 or 5 are rounded to the nearest
                        // ten through a divide-round-multiply step: 37 → 0.37 → 0.4 → 40, and 12 →
                        // 10. Minutes ending in 0 or 5, such as 25, are kept. Minutes 55–59 become
                        // "55", so the result never reaches 60.
                        if (DataConvert.ToInt(min) < 55)
                        {
                            if (!min.EndsWith("0") &&
                        !min.EndsWith("5"))
                            {
                                double n = Math.Round(DataConvert.ToDouble(min) / 100.00, 1) * 100;
                                min = n.ToString();
                            }
                        }
                        else
                        {
                            min = "55";
                        }
                        productDTO.onSellMin = min;

                    }
                }
                else
                {
                    productDTO.onSell = "0";
                }

                //橱窗推荐
                if (record.ContainsKey("橱窗推荐"))
                {
                    // The cell is read as a number and turned into a boolean, then written in
                    // lowercase. A missing column gives an empty string.
                    int rmd = DataConvert.ToInt(record["橱窗推荐"]);
                    bool r = DataConvert.ToBoolean(rmd);
                    productDTO.isRmd = r.ToString().ToLower();
                }
                else
                {
                    productDTO.isRmd = string.Empty;
                }

                productDTO.content = record.ContainsKey("宝贝描述") ? record["宝贝描述"] : string.Empty;
                productDTO.code = record.ContainsKey("商家编码") ? record["商家编码"] : string.Empty;

                // Records the name of the currently logged-in user, trimmed, on every product.
                productDTO.renrafenUserName = NetShop.OperateUtil.LoginOnLine.CurLoginUser.UserName.Trim();
                // The numeric-ID column is kept as onlineKey, or an empty string when it is
                // absent.
                productDTO.onlineKey = record.ContainsKey("数字ID") ? record["数字ID"] : string.Empty;
            }
            catch (Exception exc)
            {
                // Only the format mismatch reaches the caller, as a new exception with the same
                // message. All other errors are logged, and the partly filled DTO is kept.
                if (exc.Message == "选择的CSV文件与平台不一致")
                { 
                    throw new Exception(exc.Message);
                }
                ExceptionLog.WriteLog(exc);
            }
        }

        /// <summary>
        /// Copies the local files named in the picture column into this product's picture folder.
        /// Ordinary pictures are recorded in sp_pictures with their order. Property pictures go
        /// into dicCustomPhotos for HandleProperty.
        /// </summary>
        protected override void HandlePhoto(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverPhoto)
        {
            string photoValue = record.ContainsKey("新图片") ? record["新图片"] : string.Empty;
            string path = picPath;
            // The dictionary is cleared before the early returns, so property pictures from the
            // previous row never reach HandleProperty.
            dicCustomPhotos.Clear();

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (string.IsNullOrEmpty(photoValue))
            {
                return;
            }

            try
            {
                // Picks out two kinds of entry: "name:d:d:digits:digits|", which is used for
                // property pictures, and "name:d:d:" optionally followed by "|" or ";", which is
                // used for ordinary pictures.
                MatchCollection matches = Regex.Matches(photoValue, @"((\w|-|!|\.)*?:\d:\d\:\d+:\d+\|)|((\w|\s|-|!|\.)*?:\d:\d:\|?;?)");

                List<string> picPathList = new List<string>();
                if (Directory.Exists(path))
                {
                    // Without cover or check-all-new the method returns before anything happens,
                    // including the photoModified update. If the folder does not exist, the method
                    // skips copying but still marks the item.
                    if (!isCoverPhoto && !checkAllNew)
                        return;
                    // Destination folder: picAddress, then user name, shop id, "productMainPic"
                    // and product id, ending in a backslash so a file name can be appended.
                    string prodPicPath = this.picAddress + NetShopEngine.LoginUser.CurrentUser.UserName + @"\" + this.shopId + @"\productMainPic\" + productId + @"\";
                    // The product's picture folder is emptied before the first copy, so a re-import
                    // replaces the copies instead of adding more. Nothing is emptied if none of the
                    // source files exist.
                    bool folderCleared = false;

                    bool isAddImg;
                    foreach (Match match in matches)
                    {
                        // The classification pattern also allows whitespace in the name, which the
                        // extraction pattern above does not allow for this form.
                        isAddImg = Regex.IsMatch(match.Value, @"((\w|\s|-|!|\.)*?:\d:\d\:\d+:\d+\|)");
                        string filename = match.Value;
                        // A URL embedded in the entry is removed, along with any ";" left at the
                        // front, before the file name is taken.
                        if (Regex.IsMatch(match.Value, @"http[s]?://[^<>\s&\u0022]+\.(?:jpg|gif|bmp|png|jpeg)"))
                        {
                            filename = Regex.Replace(match.Value, @"http[s]?://[^<>\s&\u0022]+\.(?:jpg|gif|bmp|png|jpeg)", "");
                            filename = filename.TrimStart(';');
                        }
                        // The source file is the text before the first ":" plus ".tbi". Example:
                        // "abc:1:0:|" gives "abc.tbi" inside picPath.
                        filename = (filename.Split(':'))[0] + ".tbi";
                        string picFile = path + @"\" + filename;

                        string info = "";
                        if (isAddImg)
                        {
                            // The info is what remains after removing "<name>:2:0:" and every "|".
                            // Example: "abc:2:0:11:22|" gives "11:22". A property entry left with
                            // nothing is skipped.
                            info = match.Value.Replace(match.Value.Split(':')[0] + @":2:0:", "").Replace(@"|", "");
                            if (string.IsNullOrEmpty(info))
                                continue;
                        }

                        // Entries whose source file is missing are skipped silently, and they do
                        // not trigger the folder clearing.
                        if (File.Exists(picFile))
                        {
                            if (!folderCleared && Directory.Exists(prodPicPath))
                            {
                                Directory.Delete(prodPicPath, true);
                            }
                            folderCleared = true;
                            // Each copy gets a new GUID name with a ".jpg" extension, whatever the
                            // source format, so copies never collide inside the folder.
                            string prodPicFile = prodPicPath + Guid.NewGuid().ToString() + @".jpg";
                            string fileDir = Path.GetDirectoryName(prodPicFile);
                            if (!Directory.Exists(fileDir))
                            {
                                Directory.CreateDirectory(fileDir);
                            }
                            File.Copy(picFile, prodPicFile);

                            if (isAddImg)
                            {
                                // Property pictures are kept out of picPathList and so are not
                                // written to sp_pictures.
                                dicCustomPhotos.Add(prodPicFile.Replace(Application.StartupPath + @"\", string.Empty), info);
                                continue;
                            }
                            // Main pictures keep the order of the CSV entries; the list index
                            // later becomes picIndex.
                            picPathList.Add(prodPicFile.Replace(Application.StartupPath + @"\", string.Empty));
                        }
                    }
                }

                string[] photos = picPathList.ToArray();

                // The item is flagged as having modified photos even when no picture was copied.
                Entity entity = new Entity("sp_item", helper).FindByKey(productId);
                if (entity != null)
                {
                    entity["photoModified"] = 1;
                    entity.UpdateByKey();
                }

                // Existing sp_pictures rows are replaced only when at least one main picture was
                // copied; otherwise the old rows stay.
                if (photos != null && photos.Length > 0)
                {
                    Entity eitem = new Entity("sp_pictures", helper);
                    eitem.DeleteByWhere("itemid={0}", productId);

                    // Example: three copied pictures are inserted with picIndex 0, 1 and 2 in CSV
                    // order.
                    for (int i = 0; i < photos.Length; i++)
                    {
                        Entity ee = new Entity("sp_pictures", helper);
                        ee["itemId"] = productId;
                        ee["localPath"] = photos[i];
                        ee["picIndex"] = i;
                        ee.Insert();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex);
            }
        }

        /// <summary>
        /// Stores the food-safety data whenever that column is non-empty, even when the category
        /// column is missing, and then links the product to its category key.
        /// </summary>
        protected override void HandleSysSort(int productId, Dictionary<string, string> record, IDbHelper helper)
        {
            //食品专项
            string foodSecurity = record.ContainsKey("食品专项") ? record["食品专项"] : string.Empty;
            if (!string.IsNullOrEmpty(foodSecurity))
            {
                this.csvService.AddFoodSecurity(helper, this.sysId, productId, this.shopId, foodSecurity);
            }


            if (!record.ContainsKey("宝贝类目"))
            {
                return;
            }

            string newSort = record["宝贝类目"];//类目id
            this.csvService.AddNewSort(helper, this.sysId, productId, this.shopId, newSort);
        }


        /// <summary>
        /// Writes the product's property data from one record in this order: category property
        /// values, user-entered properties, sales-property aliases, property pictures and finally
        /// the SKUs. The SKU step depends on the aliases recorded earlier in the same call.
        /// </summary>
        protected override void HandleProperty(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverProperty, bool isCoverSellPro)
        {
            if (!record.ContainsKey("宝贝类目"))
            {
                return;
            }
            string newSort = record["宝贝类目"];//类目id
            this._dicCustomProperty.Clear();
            // sortId only narrows the alias and picture lookups. The two tables below are fetched
            // once per call and then queried in memory with DataTable.Select.
            string sortId = this.csvService.GetSortIdByKey(sysId, newSort);

            //商品类目属性
            DataTable sortProperty = csvService.GetPropertyBySortKey(newSort, sysId);

            //商品属性值
            DataTable sortPropertyValue = csvService.GetPropertyValueBySortKey(newSort, sysId);
            // flag1 controls the ordinary property block and flag2 the SKU block. When checkAllNew
            // is set, both stay true and nothing is deleted first. Otherwise each cover flag
            // either deletes the old rows and rewrites them, or skips that block.
            bool flag1 = true;
            bool flag2 = true;
            if (!checkAllNew)
            {
                if (isCoverProperty)
                {
                    this.csvService.DeletePropertyByItemid(helper, productId);
                }
                else
                {
                    flag1 = false;
                }
                if (isCoverSellPro)
                {
                    csvService.DeleteSellPropertyByItemid(helper, productId);
                    csvService.DeleteCustomPropertyValueByItemid(helper, productId);
                    csvService.DeletecCustomPropertyByItemid(helper, productId);
                }
                else
                {
                    flag2 = false;
                }
            }

            if (flag1)
            {
                try
                {
                    //添加产品商品属性
                    string property = record.ContainsKey("宝贝属性") ? record["宝贝属性"] : string.Empty;//商品属性
                    // The property column holds ";"-separated values. Each one is matched exactly
                    // against this category's value rows, and unmatched values are skipped
                    // silently.
                    foreach (string item in property.Split(';'))
                    {
                        // Quotes inside the values are doubled so the filter string stays valid.
                        DataRow[] rows = sortPropertyValue.Select("keys='" + EscapeFilterValue(newSort) + "' and value='" + EscapeFilterValue(item) + "'");
                        if (rows != null && rows.Length > 0)
                        {
                            ProductPropertyDTO propertyDTO = new ProductPropertyDTO();

                            propertyDTO.itemId = productId;
                            propertyDTO.sysId = sysId;
                            propertyDTO.shopId = this.shopId;

                            propertyDTO.name = rows[0]["name"].ToString();
                            propertyDTO.value = item;
                            propertyDTO.isSellPro = CommonUtil.DataConvert.ToInt(rows[0]["isSellPro"]);
                            propertyDTO.propertyId = CommonUtil.DataConvert.ToInt(rows[0]["propertyId"]);
                            csvService.SaveProductProperties(helper, propertyDTO);
                        }
                    }

                    //自定义输入的属性名和属性值对
                    string inputPropertyId = record.ContainsKey("用户输入ID串") ? record["用户输入ID串"].TrimStart(',').TrimEnd(',') : string.Empty;//用户输入ID串
                    string inputPropertyAndValue = record.ContainsKey("用户输入名-值对") ? record["用户输入名-值对"].TrimStart(',').TrimEnd(',') : string.Empty;//用户输入名-值对
                    string[] inputIds = inputPropertyId.Split(new char[] { ',' }, StringSplitOptions.None);    //用户自定义属性--值ID
                    string[] inputAndValues = inputPropertyAndValue.Split(new char[] { ',' }, StringSplitOptions.None);    //用户自定义属性--名-值串

                    for (int i = 0; i < inputIds.Length; i++)
                    {
                        if (i >= inputAndValues.Length)
                            continue;

                        int id = DataConvert.ToInt(inputIds[i]);    //当前属性id

                        string nameAndValueAndAlias = inputAndValues[i];    //当前属性名-值串

                        // An entry with one piece is a free-text value for the property whose keys
                        // equal the id. With more pieces, the first is a value name and the rest
                        // are name/value pairs for child properties.
                        string[] splitVals = nameAndValueAndAlias.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);  //当前属性名-值间串
                        if (splitVals.Length == 1)  //属性名不存在
                        {
                            // Only free-text properties (valueType 2) are looked up; after this,
                            // id holds the local property row id instead of the CSV id.
                            DataRow[] propertyRows = sortProperty.Select("keys='" + id + "' and valueType=2");

                            if (propertyRows == null || propertyRows.Length == 0)
                                continue;

                            id = DataConvert.ToInt(propertyRows[0]["id"]);
                            if (id == 0)
                                continue;
                            string parentProId = propertyRows[0]["parentId"].ToString();
                            ProductPropertyDTO propertyDTO = new ProductPropertyDTO();
                            // A property with a parent first saves the parent's value, taken from
                            // parentPropertyValue, and then the free text itself.
                            if (parentProId != "0")
                            {
                                propertyDTO.itemId = productId;
                                propertyDTO.sysId = sysId;
                                propertyDTO.shopId = this.shopId;

                                propertyDTO.name = CommonUtil.DataConvert.ToString(propertyRows[0]["name"]);
                                propertyDTO.value = CommonUtil.DataConvert.ToString(propertyRows[0]["parentPropertyValue"]);
                                propertyDTO.propertyId = CommonUtil.DataConvert.ToInt(parentProId);

                                propertyDTO.isSellPro = CommonUtil.DataConvert.ToInt(propertyRows[0]["isSellPro"]);
                                csvService.SaveProductProperties(helper, propertyDTO);
                            }
                            propertyDTO = new ProductPropertyDTO();
                            propertyDTO.itemId = productId;
                            propertyDTO.sysId = sysId;
                            propertyDTO.shopId = shopId;
                            // The whole entry is stored as both name and value.
                            propertyDTO.name = inputAndValues[i];
                            propertyDTO.value = inputAndValues[i];
                            propertyDTO.propertyId = id;
                            propertyDTO.isSellPro = CommonUtil.DataConvert.ToInt(propertyRows[0]["isSellPro"]);
                            csvService.SaveProductProperties(helper, propertyDTO);

                        }
                        else if (splitVals.Length > 1)
                        {
                            string parentId = string.Empty;
                            string parentValue = string.Empty;
                            string name = string.Empty;
                            string value = splitVals[0].Trim();
                            // When several value rows share the name, the one whose property keys
                            // equal this position's input id wins. If none matches, the parent
                            // stays empty and the first-pair fallback below applies.
                            DataRow[] propertyRows = sortPropertyValue.Select("name='" + EscapeFilterValue(value) + "'");
                            if (propertyRows.Length > 1)
                            {
                                foreach (DataRow row in propertyRows)
                                {
                                    string tempValue = row["propertyId"].ToString();
                                    DataRow[] findRow = sortProperty.Select("id=" + tempValue);
                                    if (findRow.Length > 0 && findRow[0]["keys"].ToString() == inputIds[i])
                                    {
                                        parentId = row["propertyId"].ToString();
                                        parentValue = row["value"].ToString();
                                        break;
                                    }
                                }
                            }
                            else if (propertyRows.Length == 0)
                            {
                                // When the value name is unknown, it is saved as free text as in
                                // the single-piece case. When a parent exists, parentValue is set
                                // to a fixed string that the child lookups below then use.
                                propertyRows = sortProperty.Select("keys='" + id + "' and valueType=2");
                                if (propertyRows == null || propertyRows.Length == 0)
                                {
                                    continue;
                                }
                                id = DataConvert.ToInt(propertyRows[0]["id"]);
                                if (id == 0)
                                    continue;

                                parentId = propertyRows[0]["parentId"].ToString();
                                ProductPropertyDTO propertyDTO = new ProductPropertyDTO();
                                if (parentId != "0")
                                {
                                    propertyDTO.itemId = productId;
                                    propertyDTO.sysId = sysId;
                                    propertyDTO.shopId = this.shopId;

                                    propertyDTO.name = CommonUtil.DataConvert.ToString(propertyRows[0]["name"]);
                                    propertyDTO.value = CommonUtil.DataConvert.ToString(propertyRows[0]["parentPropertyValue"]);
                                    propertyDTO.propertyId = CommonUtil.DataConvert.ToInt(parentId);
                                    propertyDTO.isSellPro = CommonUtil.DataConvert.ToInt(propertyRows[0]["isSellPro"]);
                                    csvService.SaveProductProperties(helper, propertyDTO);
                                    parentValue = "20000:-1";
                                }

                                propertyDTO = new ProductPropertyDTO();
                                propertyDTO.itemId = productId;
                                propertyDTO.sysId = sysId;
                                propertyDTO.shopId = this.shopId;
                                propertyDTO.name = value;
                                propertyDTO.value = value;
                                propertyDTO.propertyId = id;

                                propertyDTO.isSellPro = CommonUtil.DataConvert.ToInt(propertyRows[0]["isSellPro"]);
                                csvService.SaveProductProperties(helper, propertyDTO);

                            }

                            // Walks the remaining pieces in name/value pairs at x = 1, 3, 5 and so
                            // on. A trailing name with no value is ignored. Example: four pieces
                            // use 1 and 2, then stop at x = 3 because index 4 does not exist.
                            for (int x = 1; x < splitVals.Length; x += 2)
                            {
                                if ((x + 1) > (splitVals.Length - 1))
                                {
                                    break;
                                }
                                name = splitVals[x].Trim();
                                value = splitVals[x + 1].Trim();
                                // If no parent was chosen, the first pair falls back to the first
                                // value row matched by name.
                                if (x == 1 && string.IsNullOrEmpty(parentId) && string.IsNullOrEmpty(parentValue))
                                {
                                    parentId = propertyRows[0]["propertyId"].ToString();
                                    parentValue = propertyRows[0]["value"].ToString().Trim();
                                }
                                // Finds the child property with this name under the current parent
                                // property and parent value.
                                propertyRows = sortProperty.Select("parentId=" + parentId + " and parentPropertyValue='" + EscapeFilterValue(parentValue) + "' and name='" + EscapeFilterValue(name) + "'");
                                if (propertyRows.Length > 0)
                                {
                                    DataRow[] rows = sortPropertyValue.Select("propertyId=" + propertyRows[0]["id"].ToString() + " and name='" + EscapeFilterValue(value) + "'");

                                    // A value missing from the list is saved through the
                                    // property's "other" option, when one with children exists,
                                    // and then as free text on a free-text child property or on
                                    // the property itself.
                                    if (rows.Length == 0)
                                    {
                                        ProductPropertyDTO propertyDTO = new ProductPropertyDTO();
                                        int proId = DataConvert.ToInt(propertyRows[0]["id"]);
                                        rows = sortPropertyValue.Select("propertyId=" + proId + " and hasChildProperty=1 and (name='其他' or name='其它')");
                                        if (rows.Length > 0)
                                        {
                                            propertyDTO.itemId = productId;
                                            propertyDTO.sysId = sysId;
                                            propertyDTO.shopId = this.shopId;

                                            propertyDTO.name = rows[0]["name"].ToString();
                                            propertyDTO.value = rows[0]["value"].ToString();
                                            propertyDTO.propertyId = proId;
                                            propertyDTO.isSellPro = CommonUtil.DataConvert.ToInt(propertyRows[0]["isSellPro"]);
                                            csvService.SaveProductProperties(helper, propertyDTO);
                                        }

                                        propertyRows = sortProperty.Select("parentId=" + proId + " and valueType=2");
                                        if (propertyRows.Length == 0)
                                        {
                                            propertyRows = sortProperty.Select("id=" + proId + " and valueType=2");
                                        }

                                        if (propertyRows.Length != 0)
                                        {
                                            propertyDTO.itemId = productId;
                                            propertyDTO.sysId = sysId;
                                            propertyDTO.shopId = this.shopId;
                                            propertyDTO.name = value;
                                            propertyDTO.value = value;
                                            propertyDTO.propertyId = CommonUtil.DataConvert.ToInt(propertyRows[0]["id"]);
                                            propertyDTO.isSellPro = CommonUtil.DataConvert.ToInt(propertyRows[0]["isSellPro"]);
                                            csvService.SaveProductProperties(helper, propertyDTO);
                                        }
                                    }
                                    else
                                    {
                                        // A known value becomes the parent for the next pair, so
                                        // successive pairs walk down the property tree.
                                        parentId = rows[0]["propertyId"].ToString();
                                        parentValue = rows[0]["value"].ToString();
                                    }
                                }

                            }
                        }
                    }


                    //处理属性别名
                    string pidvidAlias = record.ContainsKey("销售属性别名") ? record["销售属性别名"] : string.Empty;//属性别名
                    // Alias entries look like "pid:vid:name" and are separated by ";". Empty
                    // pieces are dropped, so "1::x" has only two pieces and is skipped. Pieces
                    // after the third are ignored.
                    foreach (string pidMiddle in pidvidAlias.Split(';'))
                    {
                        string[] splitPidVidVal = pidMiddle.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (splitPidVidVal.Length >= 3)
                        {
                            string pidVid = splitPidVidVal[0] + ":" + splitPidVidVal[1];//销售属性pid:vid
                            string propName = splitPidVidVal[2];//名称
                            DataRow[] rows = sortProperty.Select("sortId='" + EscapeFilterValue(sortId) + "' and (keys='" + EscapeFilterValue(pidVid) + "' or parentPropertyValue='" + EscapeFilterValue(pidVid) + "') and valueType=2");
                            if (rows == null || rows.Length <= 0)
                            {
                                continue;
                            }
                            ProductPropertyDTO propertyDTO = new ProductPropertyDTO();
                            propertyDTO.itemId = productId;
                            propertyDTO.sysId = sysId;
                            propertyDTO.shopId = this.shopId;

                            propertyDTO.name = propName;
                            propertyDTO.value = propName;
                            propertyDTO.isSellPro = 1;
                            propertyDTO.propertyId = DataConvert.ToInt(rows[0]["id"]);
                            // Keyed by the matched property row's name; the SKU step checks value
                            // names against these keys.
                            this._dicCustomProperty[DataConvert.ToString(rows[0]["name"])] = propName;
                            csvService.SaveProductProperties(helper, propertyDTO);
                        }
                    }
                    //处理属性图片
                    foreach (KeyValuePair<string, string> pair in dicCustomPhotos)
                    {
                        string prodPicFullName = pair.Key;
                        string info = pair.Value;
                        DataRow[] rows = sortProperty.Select("sortId='" + EscapeFilterValue(sortId) + "' and (keys='" + EscapeFilterValue(info) + "' or parentPropertyValue='" + EscapeFilterValue(info) + "') and valueType=3");
                        if (rows == null || rows.Length <= 0)
                        {
                            continue;
                        }
                        ProductPropertyDTO propertyDTO = new ProductPropertyDTO();
                        propertyDTO.itemId = productId;
                        propertyDTO.sysId = sysId;
                        propertyDTO.shopId = this.shopId;

                        propertyDTO.name = prodPicFullName;
                        propertyDTO.value = prodPicFullName;
                        propertyDTO.isSellPro = 1;
                        propertyDTO.propertyId = DataConvert.ToInt(rows[0]["id"]);
                        csvService.SaveProductProperties(helper, propertyDTO);
                    }
                }
                catch (Exception ex)
                {
                    // A failure anywhere above is logged and ends the ordinary property block, but
                    // the SKU block still runs.
                    ExceptionLog.WriteLog(ex);
                }
            }

            if (flag2)
            {
                //商品销售属性
                string oldSkuStr = record.ContainsKey("销售属性组合") ? record["销售属性组合"] : string.Empty;//销售属性组合
                // With no SKU column, the method returns and the item's total quantity is not
                // updated.
                if (string.IsNullOrEmpty(oldSkuStr))
                {
                    return;
                }
                // Groups: price, quantity (may be empty), merchant code, one required "pid:vid"
                // and up to three more "pid:vid;". Example: "12.5:3:C1:11:22;33:44;" gives price
                // 12.5, quantity 3, code "C1", group 4 "11:22" and group 5 "33:44;".
                string pattern = @"(\d+\.?\d*?):(\d*):(.*?):(\d+:\d+);(\d+:\d+;)?(\d+:\d+;)?(\d+:\d+;)?";
                MatchCollection mc = Regex.Matches(oldSkuStr, pattern, RegexOptions.Compiled);
                try
                {
                    // The sum of all SKU quantities, saved as the item total once every SKU has
                    // been written.
                    decimal skuTotalCount = 0;
                    foreach (Match m in mc)
                    {
                        //销售属性组合SKU
                        decimal price = DataConvert.ToDecimal(m.Groups[1].Value);//价格
                        int nums = DataConvert.ToInt(m.Groups[2].Value);//数量
                        string code = m.Groups[3].Value;//商家编码

                        StringBuilder sellProInfo = new StringBuilder();

                        //得到对应的属性值
                        DataRow[] mrows = sortPropertyValue.Select("keys='" + EscapeFilterValue(newSort) + "' and value='" + EscapeFilterValue(m.Groups[4].Value) + "'");
                        if (mrows != null && 0 < mrows.Length)
                        {
                            int propertyId = DataConvert.ToInt(mrows[0]["propertyId"]);
                            int valId = DataConvert.ToInt(mrows[0]["id"]);

                            DataRow[] rows = sortProperty.Select("Id='" + propertyId + "'");
                            string propertyName = rows[0]["name"] == null ? string.Empty : rows[0]["name"].ToString();
                            string proValue = mrows[0]["name"] == null ? string.Empty : mrows[0]["name"].ToString();

                            // When the alias step stored an entry under this value name, the alias
                            // replaces the value text.
                            if (this._dicCustomProperty.ContainsKey(proValue))
                            {
                                proValue = this._dicCustomProperty[proValue];
                            }
                            // Each part has the form "propertyId:valueId:propertyName:valueName|",
                            // for example "5:9:Color:Red|".
                            sellProInfo.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, valId, propertyName, proValue));
                        }

                        //得到对应的属性值
                        if (!string.IsNullOrEmpty(m.Groups[5].Value.Trim()))
                        {
                            mrows = sortPropertyValue.Select("keys='" + EscapeFilterValue(newSort) + "' and value='" + EscapeFilterValue(m.Groups[5].Value.TrimEnd(';')) + "'");
                            if (mrows != null && 0 < mrows.Length)
                            {
                                int propertyId = DataConvert.ToInt(mrows[0]["propertyId"]);
                                int valId = DataConvert.ToInt(mrows[0]["id"]);
                                DataRow[] rows = sortProperty.Select("Id='" + propertyId + "'");
                                string propertyName = rows[0]["name"] == null ? string.Empty : rows[0]["name"].ToString();
                                string proValue = mrows[0]["name"] == null ? string.Empty : mrows[0]["name"].ToString();


                                if (this._dicCustomProperty.ContainsKey(proValue))
                                {
                                    proValue = this._dicCustomProperty[proValue];
                                }
                                sellProInfo.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, valId, propertyName, proValue));
                            }
                        }

                        if (!string.IsNullOrEmpty(m.Groups[6].Value.Trim()))
                        {
                            mrows = sortPropertyValue.Select("keys='" + EscapeFilterValue(newSort) + "' and value='" + EscapeFilterValue(m.Groups[6].Value.TrimEnd(';')) + "'");
                            if (mrows != null && 0 < mrows.Length)
                            {
                                int propertyId = DataConvert.ToInt(mrows[0]["propertyId"]);
                                int valId = DataConvert.ToInt(mrows[0]["id"]);
                                DataRow[] rows = sortProperty.Select("Id='" + propertyId + "'");
                                string propertyName = rows[0]["name"] == null ? string.Empty : rows[0]["name"].ToString();
                                string proValue = mrows[0]["name"] == null ? string.Empty : mrows[0]["name"].ToString();

                                if (this._dicCustomProperty.ContainsKey(proValue))
                                {
                                    proValue = this._dicCustomProperty[proValue];
                                }
                                sellProInfo.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, valId, propertyName, proValue));
                            }
                        }

                        if (!string.IsNullOrEmpty(m.Groups[7].Value.Trim()))
                        {
                            mrows = sortPropertyValue.Select("keys='" + EscapeFilterValue(newSort) + "' and value='" + EscapeFilterValue(m.Groups[7].Value.TrimEnd(';')) + "'");
                            if (mrows != null && 0 < mrows.Length)
                            {
                                int propertyId = DataConvert.ToInt(mrows[0]["propertyId"]);
                                int valId = DataConvert.ToInt(mrows[0]["id"]);
                                DataRow[] rows = sortProperty.Select("Id='" + propertyId + "'");
                                string propertyName = rows[0]["name"] == null ? string.Empty : rows[0]["name"].ToString();
                                string proValue = mrows[0]["name"] == null ? string.Empty : mrows[0]["name"].ToString();

                                if (this._dicCustomProperty.ContainsKey(proValue))
                                {
                                    proValue = this._dicCustomProperty[proValue];
                                }
                                sellProInfo.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, valId, propertyName, proValue));
                            }
                        }
                        // The trailing "|" is dropped, so the parts are separated but not closed.
                        if (sellProInfo.Length > 0)
                        {
                            sellProInfo.Remove(sellProInfo.Length - 1, 1);
                        }

                        ProductSellPropertyDTO sellProDTO = new ProductSellPropertyDTO();
                        sellProDTO.itemId = productId;
                        sellProDTO.sysId = sysId;
                        sellProDTO.shopId = shopId;
                        sellProDTO.sellProInfos = sellProInfo.ToString();
                        sellProDTO.price = price;
                        sellProDTO.nums = nums;
                        skuTotalCount += nums;
                        // The merchant code is kept unless it is empty or exactly "::".
                        if (!string.IsNullOrEmpty(code) && code != "::")
                        {
                            sellProDTO.code = code;
                        }
                        csvService.SaveProductSellProperties(helper, sellProDTO);
                    }

                    //商品总数
                    csvService.UploadItemTotalNums(helper, productId, skuTotalCount);

                }
                catch (Exception ex)
                {
                    ExceptionLog.WriteLog(ex);
                }
            }
        }

        /// <summary>
        /// 处理店铺内分类
        /// </summary>
        /// <param name="shopSortValue"></param>
        /// <param name="shopSortIds"></param>
        /// <param name="shopSortNames"></param>
        private void HandleShopSort(string shopSortValue,out string shopSortIds,out string shopSortNames)
        {
            shopSortIds = string.Empty;
            shopSortNames = string.Empty;
            if (string.IsNullOrEmpty(shopSortValue))
            {
                return;
            }

            string sortIds = ",";
            string sortValues = "";
            var values = shopSortValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = values.Length - 1; i >= 0; i--)
            {
                Entity entity = csvService.GetShopSortIdByKey(values[i], this.shopId);
                if (entity != null)
                {
                    sortIds += entity.GetString("id") + ",";
                    sortValues += entity.GetString("sortName") + ",";
                }
            }
            shopSortIds = sortIds;
            shopSortNames = sortValues.TrimEnd(',');
        }

        /// <summary>
        /// 转义筛选表达式中的字符串值
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // Single quotes are doubled, as DataTable filter expressions require; null becomes an
            // empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }
        #endregion

    }
}
