/*
 * Turns rows of a marketplace CSV export, already split into column-name-to-value dictionaries,
 * into product data, local picture copies and stored property and stock records for one shop.
 * HandleProduct fills a ProductItemDTO from the columns, decoding a hex bitmask of shop
 * categories, shipping modes, scheduled listing times and flag columns. HandlePhoto copies up to
 * five image files found under picPath and rewrites the item's sp_pictures rows. HandleSysSort
 * stores the category id in the sortId field, which HandleProperty and NewCustomSellConvertAndSave
 * read, so for each record it must run before them. HandleProperty decodes the hex-encoded
 * attribute string against the category's property table, then saves stock variants from an XML
 * side file, taking the JSON stock list when it carries sale attributes and the older delimited
 * text otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NetShop.Client.DTO;
using NetShopEngine;
using CommonUtil;
using System.Text.RegularExpressions;
using System.Data;
using DataUtil;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Xml;

namespace NetShop.Client.Controller
{
    public class PaipaiCsvParseController : CsvParseController
    {
        private Dictionary<string, string> newOrOldConvert = new Dictionary<string, string>();
        /// <summary>
        /// Maps the 出售方式 column to the stored sell type: letter codes b and a and digit codes 1 and
        /// 2 become "1" and "2"; any other value leaves productDTO.sellType untouched.
        /// </summary>
        private Dictionary<string, string> sellTypeConvert = new Dictionary<string, string>();
        /// <summary>
        /// Display names for the sell type; "2" has no entry, so a row with code 2 gets sellType
        /// "2" but keeps whatever sellTypeName the DTO already had.
        /// </summary>
        private Dictionary<string, string> sellTypeNameConvert = new Dictionary<string, string>();
        /// <summary>
        /// Invoice flag to display name: empty, "0" and "2" all read as 无 and only "1" as 有;
        /// unlisted values leave ticketName unchanged.
        /// </summary>
        private Dictionary<string, string> ticketNameConvert = new Dictionary<string, string>();
        /// <summary>
        /// Same mapping for the warranty flag, feeding repairName.
        /// </summary>
        private Dictionary<string, string> repairNameConvert = new Dictionary<string, string>();
        private Dictionary<string, string> dicCustomPhotos = new Dictionary<string, string>();
        /// <summary>
        /// Base folder for picture files, description .htm files and stock XML files; it is joined
        /// by plain string concatenation, so it must end with a path separator for the joined paths
        /// to resolve.
        /// </summary>
        private string picPath = string.Empty;
        /// <summary>
        /// Category id set by HandleSysSort for the current record and read by HandleProperty and
        /// NewCustomSellConvertAndSave; it keeps the previous record's value when a row has no 商品类目
        /// column.
        /// </summary>
        private string sortId = string.Empty;
        /// <summary>
        /// When true, HandlePhoto replaces pictures regardless of its cover flag and HandleProperty
        /// writes both attribute and stock data without deleting existing rows first; when false
        /// the per-call cover flags decide.
        /// </summary>
        private bool checkAllNew = true;
        /// <summary>
        /// sysId 2 tags the DTOs and rows written below; the four lookup tables are filled here
        /// once and only read afterwards.
        /// </summary>
        public PaipaiCsvParseController(int realShopId, int shopId, string csvPath, char delimiter, string picPath,bool useDefaultValue,bool checkAllNew)
            : base(realShopId, shopId, csvPath, delimiter,useDefaultValue, checkAllNew,false)
        {
            this.sysId = 2;
            this.picPath = picPath;
            this.checkAllNew = checkAllNew;
            sellTypeConvert.Add("b", "1");
            sellTypeConvert.Add("a", "2");
            sellTypeConvert.Add("1", "1");
            sellTypeConvert.Add("2", "2");

            sellTypeNameConvert.Add("b", "一口价");
            sellTypeNameConvert.Add("a", "拍卖");
            sellTypeNameConvert.Add("1", "一口价");

            ticketNameConvert.Add("", "无");
            ticketNameConvert.Add("0", "无");
            ticketNameConvert.Add("2", "无");
            ticketNameConvert.Add("1", "有");

            repairNameConvert.Add("", "无");
            repairNameConvert.Add("0", "无");
            repairNameConvert.Add("2", "无");
            repairNameConvert.Add("1", "有");
        }

        /// <summary>
        /// 处理商品数据
        /// </summary>
        /// <param name="productDTO"></param>
        /// <param name="record"></param>
        protected override void HandleProduct(ProductItemDTO productDTO, Dictionary<string, string> record)
        {
            // Reads one CSV record into productDTO; absent columns mostly yield empty strings or
            // leave numeric fields unset. Only the platform-mismatch error escapes to the caller;
            // any other exception is logged and swallowed, leaving the DTO filled only up to the
            // failing step.
            try
            {
                // A missing 商品名称 column is taken as a file exported for another platform; the
                // catch below recognises this case by the exact message text, so the two strings
                // must stay identical.
                if (!record.ContainsKey("商品名称"))
                {
                    throw new Exception("选择的CSV文件与平台不一致");
                }
                productDTO.name = record["商品名称"];
                productDTO.shopId = this.shopId;
                productDTO.sysId = sysId;

                //类目单独处理
                string shopSortIds;
                string shopSortNames;
                // The shop category column holds a hex bitmask that HandleShopSort decodes into
                // comma-joined ids and names.
                string columnValue = record.ContainsKey("店铺类目") ? record["店铺类目"] : string.Empty;
                HandleShopSort(columnValue, out shopSortIds, out shopSortNames);
                productDTO.shopSortIds = shopSortIds;
                productDTO.shopSortNames = shopSortNames;

                string sellType = record.ContainsKey("出售方式") ? record["出售方式"] : string.Empty;
                if (sellTypeConvert.ContainsKey(sellType))
                {
                    productDTO.sellType = sellTypeConvert[sellType];
                }
                if (sellTypeNameConvert.ContainsKey(sellType))
                {
                    productDTO.sellTypeName = sellTypeNameConvert[sellType];
                }

                if (record.ContainsKey("商品数量")) {
                    productDTO.nums = DataConvert.ToInt(record["商品数量"]);
                }
                productDTO.validDate = (record.ContainsKey("有效期") ? record["有效期"] : string.Empty);
                productDTO.newOrOld = (record.ContainsKey("新旧程度") ? record["新旧程度"] : string.Empty);
                if (record.ContainsKey("价格"))
                {
                    productDTO.price = DataConvert.ToDecimal(record["价格"]);
                }
                if (record.ContainsKey("加价幅度"))
                {
                    productDTO.priceRise =  DataConvert.ToDecimal(record["加价幅度"]);
                }


                //省份处理
                string province = record.ContainsKey("省") ? record["省"] : string.Empty;
                // Defaults replace the province only when defaults are enabled, the column is
                // empty and a default DTO was loaded; otherwise the name is looked up for a code
                // and the raw column text is kept as the display name.
                if (useDefaultValue && string.IsNullOrEmpty(province) && defaultValueDTO != null)
                {
                    productDTO.province = defaultValueDTO.province.Trim();
                    productDTO.provinceName = defaultValueDTO.provinceName.Trim();
                }
                else
                {
                    string provinceCode = this.csvService.GetAddressCodeByAddressName(2, province, true);
                    productDTO.province = provinceCode;
                    productDTO.provinceName = record.ContainsKey("省") ? record["省"] : string.Empty;
                }

                //城市处理
                string ct = record.ContainsKey("市") ? record["市"] : string.Empty;
                // City follows the same default rule as the province, with the last lookup
                // argument false instead of true.
                if (useDefaultValue && string.IsNullOrEmpty(ct) && defaultValueDTO != null)
                {
                    productDTO.city = defaultValueDTO.city.Trim();
                    productDTO.cityName = defaultValueDTO.cityName.Trim();
                }
                else
                {
                    string city = this.csvService.GetAddressCodeByAddressName(2, ct, false);
                    productDTO.city = city;
                    productDTO.cityName = record.ContainsKey("市") ? record["市"] : string.Empty;
                }


                //运费处理
                //运费承担
                string shipWayKey = (record.ContainsKey("运费承担") ? record["运费承担"] : string.Empty);
                // A shipping code of 0 falls back to the default shipping way when defaults are
                // enabled; codes 1, 2 and above 2 then select seller-paid, buyer-paid fees or a
                // freight template, and codes below 1 set only shipWay.
                int shipWayCode = DataConvert.ToInt(shipWayKey);
                if (useDefaultValue && shipWayCode == 0 && defaultValueDTO != null) {
                    shipWayCode = defaultValueDTO.shipWay;
                }
                productDTO.shipWay = shipWayCode.ToString();
                // Seller pays: every fee and template field is cleared so no values from another
                // mode are stored.
                if (shipWayCode == 1)
                {
                    productDTO.shipWayName = "卖家承担运费";
                    productDTO.useShipTpl = null;
                    productDTO.shipTplId = null;
                    productDTO.shipSlow = null;
                    productDTO.shipFast = null;
                    productDTO.shipEMS = null;
                }
                else if (shipWayCode == 2)
                {
                    // Buyer pays: fees start at 0 and are overwritten from the 平邮, 快递 and EMS
                    // columns when those are present.
                    productDTO.shipWayName = "买家承担运费";
                    productDTO.useShipTpl = "2";
                    productDTO.shipTplId = null;
                    productDTO.shipSlow = 0;
                    productDTO.shipFast = 0;
                    productDTO.shipEMS = 0;
                    if (record.ContainsKey("平邮")) { 
                        productDTO.shipSlow = DataConvert.ToDecimal(record["平邮"]);
                    }
                    if (record.ContainsKey("快递")) { 
                        productDTO.shipFast = DataConvert.ToDecimal(record["快递"]);
                    }
                    if (record.ContainsKey("EMS")) { 
                        productDTO.shipEMS = DataConvert.ToDecimal(record["EMS"]);
                    }
                    
                    // With defaults on, any fee that is null or not positive is replaced by the
                    // default fee, e.g. a 快递 value of 0 becomes defaultValueDTO.shipFast.
                    if (useDefaultValue && defaultValueDTO != null)
                    {
                        if (productDTO.shipSlow == null || (productDTO.shipSlow <= 0 && productDTO.shipSlow != null))
                        {
                            productDTO.shipSlow = DataConvert.ToDecimal(defaultValueDTO.shipSlow);
                        }
                        if (productDTO.shipFast == null || (productDTO.shipFast <= 0 && productDTO.shipFast != null))
                        {
                            productDTO.shipFast = DataConvert.ToDecimal(defaultValueDTO.shipFast);
                        }
                        if (productDTO.shipEMS == null || (productDTO.shipEMS <= 0 && productDTO.shipEMS != null))
                        {
                            productDTO.shipEMS = DataConvert.ToDecimal(defaultValueDTO.shipEMS);
                        }
                    }
                }
                else if (shipWayCode > 2)
                {
                    // For template shipping the raw column text, not the parsed code, is the key
                    // used to find the shop's template id.
                    string shipTplKey = csvService.GetShipTplIdByKey(shopId, shipWayKey);
                    productDTO.shipWayName = "运费模板";
                    productDTO.useShipTpl = "1";
                    productDTO.shipTplId = DataConvert.ToInt(shipTplKey);
                    productDTO.shipSlow = null;
                    productDTO.shipFast = null;
                    productDTO.shipEMS = null;
                    // A template id that is null or not positive is replaced by the default
                    // template when defaults are enabled.
                    if (useDefaultValue && defaultValueDTO != null) { 
                        if(productDTO.shipTplId == null || productDTO.shipTplId <= 0)
                        {
                            productDTO.shipTplId = defaultValueDTO.shipTplId;
                        }
                    }
                }
                //上架选项
                string onSell = (record.ContainsKey("上架选项") ? record["上架选项"] : string.Empty);
                // Listing option "3" means scheduled listing: the date and hour come from 定时上架 and
                // the minute is snapped as below.
                if (onSell != "3")
                {
                    productDTO.onSell = onSell;
                }
                else if (record.ContainsKey("定时上架"))
                {
                    string onSellDate = record["定时上架"];
                    productDTO.onSellDate = DataConvert.ToDateTime(onSellDate);
                    productDTO.onSellHour = DataConvert.ToDateTime(onSellDate).Hour.ToString();
                    string onSellMin = DataConvert.ToDateTime(onSellDate).Minute.ToString();
                    // Minutes of 55 or more cap at 55; others not ending in 0 or 5 round to the
                    // nearest ten via hundredths, e.g. 23 → 0.23 → 0.2 → "20" and 7 → 0.07 → 0.1 →
                    // "10", while 45 stays "45".
                    if (DataConvert.ToInt(onSellMin) >= 55) {
                        onSellMin = "55";
                    }else{
                        if (!onSellMin.EndsWith("0") && !onSellMin.EndsWith("5")) {
                            onSellMin = Math.Round((double)(DataConvert.ToDouble(onSellMin) / 100), 1) * 100 + "";
                        }
                    }
                    productDTO.onSellMin = onSellMin;
                }
                productDTO.onSell = onSell;

                productDTO.limitNums = DataConvert.ToInt(record["购买限制"]);


                // Flag columns are parsed as integers, converted to booleans by DataConvert and
                // stored as lower-case "true" or "false"; a missing column stores an empty string
                // instead.
                if (record.ContainsKey("橱窗"))
                {
                    int isRmdCode = DataConvert.ToInt(record["橱窗"]);
                    bool isRmd = DataConvert.ToBoolean(isRmdCode);
                    productDTO.isRmd = isRmd.ToString().ToLower();
                }
                else
                {
                    productDTO.isRmd = string.Empty;
                }

                productDTO.isTicket = (record.ContainsKey("有发票") ? record["有发票"] : string.Empty);
                string isTicket = productDTO.isTicket;
                // Only mapped invoice values set ticketName; the raw flag stays in isTicket either
                // way.
                if (ticketNameConvert.ContainsKey(isTicket))
                {
                    productDTO.ticketName = ticketNameConvert[isTicket];
                }
                productDTO.isRepair = (record.ContainsKey("有保修") ? record["有保修"] : string.Empty);
                string isRepair = productDTO.isRepair;
                if (repairNameConvert.ContainsKey(isRepair))
                {
                    productDTO.repairName = repairNameConvert[isRepair];
                }

                if (record.ContainsKey("自动重发"))
                {
                    int autoPubCode = DataConvert.ToInt(record["自动重发"]);
                    bool isAutoPub = DataConvert.ToBoolean(autoPubCode);
                    productDTO.isAutoPub = isAutoPub.ToString().ToLower();
                }
                else
                {
                    productDTO.isAutoPub = string.Empty;
                }

                if (record.ContainsKey("付款方式"))
                {
                    int payTypeCode = DataConvert.ToInt(record["付款方式"]);
                    bool payType = DataConvert.ToBoolean(payTypeCode);
                    productDTO.payType = payType.ToString().ToLower();
                }
                else
                {
                    productDTO.payType = string.Empty;
                }

                if (record.ContainsKey("诚保"))
                {
                    int isReturnCode = DataConvert.ToInt(record["诚保"]);
                    bool isReturn = DataConvert.ToBoolean(isReturnCode);
                    productDTO.isReturn = isReturn.ToString().ToLower();
                }
                else
                {
                    productDTO.isReturn = string.Empty;
                }

                // The description text may name an .htm file whose contents replace it; see
                // HandleDescription.
                productDTO.content = record.ContainsKey("商品详情") ? HandleDescription(record["商品详情"]) : string.Empty;
                productDTO.code = (record.ContainsKey("商家编码") ? record["商家编码"] : string.Empty);
                // Stores the name of the user currently logged in on the client with the product.
                productDTO.renrafenUserName = OperateUtil.LoginOnLine.CurLoginUser.UserName.Trim();
            }
            catch (Exception ex)
            {
                // Rethrows only the mismatch error, matched by message text, so that it reaches
                // the caller; anything else is logged and the DTO keeps whatever fields were set
                // before the failure.
                if (ex.Message == "选择的CSV文件与平台不一致")
                {
                    throw new Exception(ex.Message);
                }
                else
                {
                    ExceptionLog.WriteLog(ex);
                }
            }
        }

        /// <summary>
        /// 处理商品详情
        /// </summary>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        private string HandleDescription(string fieldValue)
        {
            // Returns the field unchanged unless it looks like an .htm or .html path and a file is
            // found, in which case the file text decoded with code page 936 replaces it.
            string description = fieldValue;
            
            // The pattern is not anchored, so any value containing ".htm" somewhere matches,
            // including plain text that only mentions such a name; the File.Exists checks then
            // decide.
            string rule = @"([A-Za-z]:\\)??.*\.htm(l)?";
            bool flag = Regex.IsMatch(fieldValue, rule);
            if (flag)
            {
                // A path that does not exist as given is retried with picPath prefixed;
                // description keeps the original text when neither location exists.
                if (!File.Exists(fieldValue))
                {
                    fieldValue = picPath + fieldValue;
                }
                if (File.Exists(fieldValue))
                {
                    using (Stream s = File.OpenRead(fieldValue))
                    {
                        StreamReader sr = new StreamReader(s, Encoding.GetEncoding(936));
                        description = sr.ReadToEnd();
                    }
                }
            }
            return description;
        }

        /// <summary>
        /// 处理商品图片
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="record"></param>
        /// <param name="helper"></param>
        /// <param name="isCoverPhoto"></param>
        protected override void HandlePhoto(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverPhoto)
        {

            // Reads up to five image columns; images are processed only when picPath and the first
            // image column are both non-empty, so later columns are ignored if 图片 is blank.
            string picFileName = record.ContainsKey("图片") ? record["图片"] : string.Empty;
            string picFileName2 = record.ContainsKey("图片2") ? record["图片2"] : string.Empty;
            string picFileName3 = record.ContainsKey("图片3") ? record["图片3"] : string.Empty;
            string picFileName4 = record.ContainsKey("图片4") ? record["图片4"] : string.Empty;
            string picFileName5 = record.ContainsKey("图片5") ? record["图片5"] : string.Empty;

            List<string> fileNames = new List<string>();
            List<string> photoAddress = new List<string>();
            if (string.IsNullOrEmpty(picPath))
            {
                return;
            }
            if (string.IsNullOrEmpty(picFileName))
            {
                return;
            }
            string ph = null;
            try
            {
                //首先复制文件
                if (Directory.Exists(picPath))
                {
                    //如果允许覆盖，判断是否存在原始图片文件夹
                    if (isCoverPhoto || checkAllNew)
                    {
                        string mainPic = this.picAddress + NetShopEngine.LoginUser.CurrentUser.UserName + "\\" + this.shopId + "\\productMainPic\\" + productId + "\\";
                        if (Directory.Exists(mainPic) && new[] { picFileName, picFileName2, picFileName3, picFileName4, picFileName5 }.Any(f => !string.IsNullOrEmpty(f) && (File.Exists(f) || File.Exists(picPath + Path.GetFileName(f)))))
                        {
                            Directory.Delete(mainPic, true);
                        }
                    }
                    else
                    {
                        // Covering not allowed: the item's existing picture files and rows are
                        // kept untouched.
                        return;
                    }
                    fileNames.Add(picFileName);
                    if (!string.IsNullOrEmpty(picFileName2))
                    {
                        fileNames.Add(picFileName2);
                    }
                    if (!string.IsNullOrEmpty(picFileName3))
                    {
                        fileNames.Add(picFileName3);
                    }
                    if (!string.IsNullOrEmpty(picFileName4))
                    {
                        fileNames.Add(picFileName4);
                    }
                    if (!string.IsNullOrEmpty(picFileName5))
                    {
                        fileNames.Add(picFileName5);
                    }
                    // Each name is tried as given and then as its bare file name under picPath,
                    // e.g. a missing C:\old\a.jpg becomes picPath + "a.jpg". Found files are
                    // copied under a fresh GUID .jpg name so repeated imports do not clash, and
                    // the order of fileNames becomes the picIndex order.
                    foreach(var fileName in fileNames){
                        var file = fileName;
                        if (!File.Exists(file))
                        {
                            file = picPath + Path.GetFileName(file);
                        }
                        if (File.Exists(file))
                        {
                            var address = this.picAddress + NetShopEngine.LoginUser.CurrentUser.UserName + "\\" + this.shopId + "\\productMainPic\\" + productId + "\\" + Guid.NewGuid() + ".jpg";
                            // ph only gathers copied paths, so the block below runs solely when at
                            // least one copy succeeded.
                            ph = ph + address + "|";

                            //原始图片
                            if (!Directory.Exists(Path.GetDirectoryName(address)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(address));
                            }
                            File.Copy(file, address);
                            photoAddress.Add(address);
                        }
                    }

                }
                // After a successful copy the item is flagged photoModified and its sp_pictures
                // rows are fully replaced.
                if (ph != null)
                {
                    //更新图片修改为状态
                    var itemRow = new Entity("sp_item", helper).FindByKey(productId);
                    if (itemRow != null)
                    {
                        itemRow["photoModified"] = 1;
                        itemRow.UpdateByKey();
                    }

                    //先删除此商品之前的图片
                    if (photoAddress != null && photoAddress.Count > 0)
                    {
                        var itemSitePicRow = new Entity("sp_pictures", helper);
                        // Old rows are deleted before the new ones are inserted, so picIndex
                        // restarts at 0 and no rows from earlier imports remain.
                        itemSitePicRow.DeleteByWhere("itemid={0}", productId);


                        //然后保存本地图片文件地址到sp_pictures表
                        for (int i = 0; i < photoAddress.Count; i++)
                        {
                            var itemSitePic = new Entity("sp_pictures", helper);
                            itemSitePic["itemId"] = productId;
                            // Stores the path relative to the application start folder by
                            // stripping that prefix, e.g. <start>\pics\x.jpg becomes pics\x.jpg.
                            itemSitePic["localPath"] = photoAddress[i].Replace(Application.StartupPath + "\\", string.Empty).TrimEnd('|');
                            itemSitePic["picIndex"] = i;
                            itemSitePic.Insert();
                        }
                    }
                }
            }
            catch (Exception ex) {
                // A failure mid-way is only logged, so files already copied and rows already
                // written stay as they are.
                ExceptionLog.WriteLog(ex);
            }
        }

        /// <summary>
        /// 处理系统分类
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="record"></param>
        /// <param name="helper"></param>
        protected override void HandleSysSort(int productId, Dictionary<string, string> record, IDbHelper helper)
        {
            // Records without 商品类目 leave sortId from the previous record in place.
            if (!record.ContainsKey("商品类目"))
            {
                return;
            }
            var catName = record["商品类目"];
            // AddNewSort returns the category id for this name; it is kept in sortId for
            // HandleProperty and the stock import that follow.
            var id = csvService.AddNewSort(helper, this.sysId, productId, this.shopId, catName);
            sortId = id;
        }

        /// <summary>
        /// 处理类目属性
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="record"></param>
        /// <param name="helper"></param>
        /// <param name="isCoverProperty"></param>
        /// <param name="isCoverSellPro"></param>
        protected override void HandleProperty(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverProperty, bool isCoverSellPro)
        {
            // Skips the whole record, attributes and stock alike, when no product category is
            // given.
            if (!record.ContainsKey("商品类目"))
            {
                return;
            }
            
            var catName = record["商品类目"];

            // The category's property definitions; rows are filtered below by keys, parentId,
            // valueType and parentPropertyValue.
            DataTable sortProperty =  csvService.GetPropertyBySortId(sortId,sysId);

            // With checkAllNew set, both parts are written without deleting earlier data;
            // otherwise each cover flag either clears the item's existing rows first or skips that
            // part entirely.
            bool tempIsCoverProperty = true;
            bool tempIsCoverSellPro = true;
            if (!checkAllNew)
            {
                if (isCoverProperty)
                {
                    csvService.DeletePropertyByItemid(helper, productId);
                }
                else
                {
                    tempIsCoverProperty = false;
                }
                if (isCoverSellPro)
                {
                    csvService.DeleteSellPropertyByItemid(helper, productId);
                    csvService.DeleteCustomPropertyValueByItemid(helper, productId);
                    csvService.DeletecCustomPropertyByItemid(helper, productId);
                }
                else
                {
                    tempIsCoverSellPro = false;
                }
            }
            if (tempIsCoverProperty)
            {
                // The attribute text is '|'-separated records of '^'-separated key:value fields,
                // keys and numeric values written in hex.
                string paramValue = record.ContainsKey("属性") ? record["属性"] : string.Empty;//规格属性
                // Version-1 text lists multiple choices as comma lists; each list is folded into
                // one hex bitmask where choice n sets bit n-1, e.g. "1a:3,5" gives 2^2 + 2^4 = 20
                // = "14", so the field becomes "1a:14".
                if (paramValue.IndexOf("version=1,") > -1)
                {
                    Dictionary<string, string> paramDic = new Dictionary<string, string>();
                    paramValue = paramValue.Replace("version=1,", string.Empty);
                    string[] records = paramValue.Split('|');
                    foreach (string recordValue in records)
                    {
                        string[] fieldValues = recordValue.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string fieldValue in fieldValues)
                        {
                            string key = fieldValue.Split(new char[] { ':' })[0];
                            string value = fieldValue.Split(new char[] { ':' })[1];
                            string[] valueArray = value.Split(new char[] { ',' });
                            // Only fields with two or more choices are recorded; single-value
                            // fields are left alone, and recorded fields are swapped in by plain
                            // text replacement over the whole string.
                            if (valueArray.Length > 1)
                            {
                                int tempValue = 0;
                                string newTempValue = string.Empty;
                                foreach (string v in valueArray)
                                {
                                    int num = Convert.ToInt32(v, 16);
                                    int power = DataConvert.ToInt(Math.Pow(2, num - 1));
                                    tempValue = tempValue + power;
                                }
                                string hexValue = Convert.ToString(tempValue, 16);
                                newTempValue = key + ":" + hexValue;
                                paramDic[fieldValue] = newTempValue;
                            }
                        }
                    }
                    if (paramDic.Count > 0)
                    {
                        foreach (var key in paramDic)
                        {
                            paramValue = paramValue.Replace(key.Key, key.Value);
                        }
                    }
                }

                List<Bean> properties = new List<Bean>();
                Dictionary<string, string> dicProperty = new Dictionary<string, string>();
                Dictionary<string, int> dicExistProp = new Dictionary<string, int>();
                string[] records2 = paramValue.Split('|');

                try
                {
                    // isExistChildProp turns true once a record containing '^' has been processed
                    // and stays true, switching later lookups to child properties; defName carries
                    // the value read as hex, used to match parentPropertyValue.
                    bool isExistChildProp = false;
                    string defName = string.Empty;
                    foreach (string recordValue in records2)
                    {
                        string[] fieldValues = recordValue.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                        // v is the 1-based position of the field in its record; the second field
                        // is treated as a specification (child) property.
                        int v = 0;
                        foreach (string fieldValue in fieldValues)
                        {
                            v++;
                            string key = fieldValue.Split(new char[] { ':' })[0];//输入名
                            string value = fieldValue.Split(new char[] { ':' })[1];//输入的id
                            bool exit = false;
                            // The key is hex and converted to decimal text to match the keys
                            // column, e.g. "1a" becomes "26".
                            key = Convert.ToInt32(key, 16).ToString();
                            int isNumber = 0;

                            //校验值是否为整数
                            if (!Regex.IsMatch(value, @"^\d+(?:\.\d+){0,1}$"))
                            {
                                defName = "";
                            }
                            else
                            {
                                if (!int.TryParse(value, out isNumber))
                                {
                                    defName = "";
                                }
                                else
                                {
                                    try
                                    {
                                        defName = Convert.ToInt32(value, 16).ToString();
                                    }
                                    catch (Exception) { exit = true; defName = ""; }
                                }
                            }
                            // For the second field, or after a specification record, only child
                            // rows with a non-zero valueType are considered; results come ordered
                            // by parentId.
                            DataRow[] rows = sortProperty.Select("keys ='" + key + "'" + (v == 2 || isExistChildProp ? " and parentId <> 0 and valueType <> 0" : " "), "parentId asc");
                            DataRow[] rows_ = null;
                            // Two candidates are split by valueType: 2 in a specification context,
                            // anything else otherwise.
                            if (rows.Length == 2) 
                            {
                                if (v == 2 || isExistChildProp)//是否为规格属性
                                {
                                    rows = sortProperty.Select("keys ='" + key + "' and valueType=2");
                                }
                                else
                                {
                                    rows = sortProperty.Select("keys ='" + key + "' and valueType<>2");
                                }
                                
                            }
                            else if (rows.Length > 2)
                            {
                                // More than two candidates: prefer rows whose valueType is not 2;
                                // if none, match defName as the parent value; if some exist and
                                // the first row's parent name was already saved, narrow to
                                // children of that saved property id. The narrowed set replaces
                                // rows only when it is non-empty.
                                rows_ = sortProperty.Select(string.Format("keys ='{0}' and valueType<>2", key));
                                //是否有选择的属性  第一步优化数据
                                if (rows_.Length == 0)
                                {
                                    rows_ = sortProperty.Select(string.Format("keys ='{0}' and parentPropertyValue='{1}'", key, defName));
                                }
                                else if (rows.Length > 2 && dicExistProp.ContainsKey(rows[0]["parentName"].ToString()))
                                {
                                    rows_ = sortProperty.Select(string.Format("keys ='{0}' and parentId={1} {2}", key, dicExistProp[rows[0]["parentName"].ToString()], v == 2 || isExistChildProp ? " and parentId <> 0 and valueType <> 0" : " "));
                                }
                                //优化数据
                                if (rows_.Length > 0)
                                {
                                    rows = rows_;
                                }
                            }
                            if (rows != null && rows.Length > 0)
                            {
                                int valueType = (int)rows[0]["valueType"];
                                string id = rows[0]["id"].ToString();
                                //输入值
                                string propertyId = "";//子属性
                                // Values with non-hex characters, a failed parse or a valueType of
                                // 2 are saved verbatim against the matched row's id.
                                if (Regex.IsMatch(value, "[^0-9A-Fa-f]") || exit || valueType == 2)
                                {
                                    id = rows[0]["id"].ToString();
                                    var productPro = new ProductPropertyDTO();
                                    productPro.itemId = productId;
                                    productPro.sysId = sysId;
                                    productPro.shopId = shopId;
                                    productPro.name = rows[0]["name"] == null ? string.Empty : rows[0]["name"].ToString();
                                    productPro.value = value;
                                    productPro.propertyId = DataConvert.ToInt(rows[0]["id"]);
                                    productPro.isSellPro = DataConvert.ToInt(rows[0]["issellpro"]);
                                    csvService.SaveProductProperties(helper, productPro);
                                }
                                else
                                {
                                    //判断当前属性是否属性值
                                    bool isPropVal = csvService.PropertyHasChildProperty(id);
                                    int defValue = Convert.ToInt32(value, 16);
                                    // valueType 1 is a multi-choice bitmask: each set bit becomes
                                    // one saved property whose value is its 1-based position from
                                    // the right.
                                    if (valueType == 1)
                                    {
                                        // The expansion is skipped when "|key:" appears again
                                        // later in the text before the first '^'; with no '^' at
                                        // all the searched text is empty and the expansion always
                                        // runs.
                                        string tempText = paramValue.IndexOf("^") != -1 ? paramValue.Substring(0, paramValue.IndexOf("^")) : "";
                                        if (tempText.IndexOf("|" + fieldValue.Split(new char[] { ':' })[0] + ":", Math.Min(tempText.IndexOf(fieldValue) + fieldValue.Split(new char[] { ':' })[0].Length, tempText.Length)) == -1)
                                        {
                                            // E.g. a value of "14" is 20, binary "10100", so the
                                            // bits at indexes 0 and 2 save values "5" and "3",
                                            // reversing the comma folding above.
                                            string val = Convert.ToString(defValue, 2);
                                            char[] arrName = val.ToCharArray();
                                            for (int index = 0; index < arrName.Length; index++)
                                            {
                                                if (arrName[index] == '1')
                                                {
                                                    id = rows[0]["id"].ToString();
                                                    var productPro = new ProductPropertyDTO();
                                                    productPro.itemId = productId;
                                                    productPro.sysId = sysId;
                                                    productPro.shopId = shopId;
                                                    productPro.name = rows[0]["name"] == null ? string.Empty : rows[0]["name"].ToString();
                                                    productPro.value = (arrName.Length - index).ToString();
                                                    productPro.isSellPro = DataConvert.ToInt(rows[0]["issellpro"]);
                                                    if (isPropVal)
                                                    {
                                                        propertyId = csvService.GetPropertyFinalValue(sysId, sortId, (arrName.Length - index).ToString());
                                                        productPro.propertyId = DataConvert.ToInt(propertyId);
                                                    }
                                                    else
                                                    {
                                                        productPro.propertyId = DataConvert.ToInt(rows[0]["id"]);
                                                    }
                                                    //保存已存在的属性
                                                    if (!dicProperty.ContainsKey(productPro.propertyId.ToString()))
                                                    {
                                                        dicProperty.Add(productPro.propertyId.ToString(), productPro.value);
                                                    }
                                                    csvService.SaveProductProperties(helper, productPro);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A single-choice value is saved as its decimal number; a
                                        // property with children resolves its final id, using the
                                        // parent's saved value when the parent was seen earlier in
                                        // this attribute string.
                                        id = rows[0]["id"].ToString();
                                        var productPro = new ProductPropertyDTO();
                                        productPro.itemId = productId;
                                        productPro.sysId = sysId;
                                        productPro.shopId = shopId;
                                        productPro.name = rows[0]["name"] == null ? string.Empty : rows[0]["name"].ToString();
                                        productPro.value = defValue.ToString();
                                        productPro.isSellPro = DataConvert.ToInt(rows[0]["issellpro"]);
                                        if (isPropVal && valueType!=2)
                                        {
                                            if (dicProperty.ContainsKey(rows[0]["parentId"].ToString()))
                                            {
                                                propertyId = csvService.GetPropertyFinalValueByParentValue(sysId, sortId, defValue.ToString(), key, dicProperty[rows[0]["parentId"].ToString()]);
                                            }
                                            else
                                            {
                                                propertyId = csvService.GetPropertyFinalValue(sysId, sortId, defValue.ToString(), key);
                                            }
                                            productPro.propertyId = DataConvert.ToInt(propertyId);
                                        }
                                        else
                                        {
                                            productPro.propertyId = DataConvert.ToInt(rows[0]["id"]);
                                        }
                                        //保存已存在的属性
                                        if (!dicProperty.ContainsKey(productPro.propertyId.ToString()))
                                        {
                                            dicProperty.Add(productPro.propertyId.ToString(), productPro.value);
                                        }
                                        // dicExistProp maps a property name to its resolved id for
                                        // the parentName narrowing used in the
                                        // more-than-two-candidates case.
                                        if (!dicExistProp.ContainsKey(rows[0]["name"].ToString()))
                                        {
                                            dicExistProp.Add(rows[0]["name"].ToString(), productPro.propertyId);
                                        }
                                        csvService.SaveProductProperties(helper, productPro);
                                    }
                                }
                            }
                        }
                        // Applies from the next record onward, since the current record's fields
                        // were already matched.
                        if (recordValue.IndexOf('^') != -1)
                        {
                            isExistChildProp = true;//存在规格属性
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure ends attribute parsing for this record; properties saved before it
                    // remain.
                    ExceptionLog.WriteLog(ex);
                }
            }
            if (tempIsCoverSellPro)
            {
                // The 库存属性 column names an XML file under picPath whose root attributes hold the
                // stock data.
                string stock = record.ContainsKey("库存属性") ? record["库存属性"] : string.Empty;//库存属性
                string dbFileName = string.Empty;
                string prop = GetCustomProp(stock, out dbFileName);
                List<PaipaiNewStock> arrstock = JsonConvert.DeserializeObject<List<PaipaiNewStock>>(dbFileName);
                // The JSON list is used when its first entry has a saleAttr; otherwise the older
                // delimited StockProp text is parsed.
                if(arrstock != null && arrstock.Count>0 && !string.IsNullOrEmpty(arrstock[0].saleAttr)){
                    NewCustomSellConvertAndSave(arrstock, productId, helper);
                }else{
                    CustomSellConvertAndSave(prop, productId, helper);
                }
            }
        }
        
        /// <summary>
        /// Saves each JSON stock entry as an sp_sellProperty row, creating custom property and
        /// value rows for the item as needed, then updates the item's total stock. The item is
        /// flagged isPaipaiNewStock, and sortId from HandleSysSort selects the category properties
        /// matched against sale attributes.
        /// </summary>
        private void NewCustomSellConvertAndSave(List<PaipaiNewStock> stockList, int productId, IDbHelper helper)
        {
            if (stockList == null || stockList.Count <= 0 )
            {
                return;
            }
            var typs = new Entity("sys_sysProperty").FindDtByWhere("sortId={0}",sortId);
            var vals = new Entity("sys_sysPropertyValue").FindDtByWhere("sortId={0}",sortId);
            
            decimal totalNums = 0;

            var itemEntity = new Entity("sp_item").FindByKey(productId);
            if (itemEntity != null)
            {
                itemEntity["isPaipaiNewStock"] = 1;
                itemEntity.UpdateByKey();
            }

            foreach (PaipaiNewStock newStock in stockList)
            {
                string[] typvals = null;
                var typvalList = new List<SingleSaleAttr>();
                // saleAttr is '|'-separated pid:vid entries with an optional alias after '?', e.g.
                // "20:3?Navy" gives PId 20, VId 3, AliasName Navy; entries with no value after ':'
                // are dropped, which shifts the positions matched below.
                typvals = newStock.saleAttr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                if (typvals.Length > 0)
                {
                    foreach (string s in typvals)
                    {
                        string[] kvals = null;
                        string pid = string.Empty;
                        string vid = string.Empty;
                        string aliasname = string.Empty;
                        SingleSaleAttr single = new SingleSaleAttr();
                        kvals = s.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                        if (kvals.Length > 1)
                        {
                            pid = kvals[0];
                            if (kvals[1].IndexOf('?') > 0)
                            {
                                vid = kvals[1].Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries)[0];
                                aliasname = kvals[1].Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                            else
                            {
                                vid = kvals[1];
                                aliasname = string.Empty;
                            }
                            single.PId = pid;
                            single.VId = vid;
                            single.AliasName = aliasname;
                            typvalList.Add(single);
                        }
                    }
                }

                string attr = newStock.attr;
                // attr holds the '|'-separated name:value pairs of the same variant; the nth pair
                // is matched with the nth saleAttr entry through index.
                string[] pvs = attr.Split('|');
                List<string> cusProps = new List<string>();
                int index = 0;
                foreach (string item in pvs)
                {
                    //以冒号分开键值对，第一个为属性Key,第二个为属性值
                    string propName = item.Split(':')[0];
                    string propValue = item.Split(':')[1];
                    // An existing custom property of this name on the item is reused; otherwise
                    // one is built in memory and inserted only if a new value row needs it.
                    var cp = new Entity("sp_customProperty").GetFirstByWhere("customPropertyName={0} and itemId={1}", propName, productId);
                    if (cp == null)
                    {
                        cp = new Entity("sp_customProperty");
                        cp["itemid"] = productId;
                        cp["sysId"] = sysId;
                        cp["customPropertyName"] = propName;
                    }
                    int propId = cp.GetInt("id");

                    //检查是否已经存在此属性记录，不存在则插入
                    var cpv = new Entity("sp_customPropertyValue").GetFirstByWhere
                        ("customPropertyName={0} and customPropertyValue={1} and itemId={2}", propName, propValue, productId);
                    Entity valuenty = null;
                    int pvalId = 0;
                    // A value not yet stored for this item is prepared with the sale attribute
                    // ids; one already stored keeps its id and nothing new is written for it.
                    if (cpv == null)
                    {
                        valuenty = new Entity("sp_customPropertyValue");
                        valuenty["itemId"] = productId;
                        valuenty["sysId"] = sysId;
                        valuenty["customPropertyName"] = propName;
                        valuenty["customPropertyValue"] = propValue;
                        if (typvalList.Count > index)
                        {
                            SingleSaleAttr single = typvalList[index];
                            valuenty["customPropertyValueId"] = single.VId;
                            valuenty["customPropertyAliasName"] = single.AliasName;
                            // The value name is the text before the first '(', e.g. "Red(dark)"
                            // stores "Red".
                            Regex reg = new Regex(@"[^(]*", RegexOptions.IgnoreCase);
                            Match m = reg.Match(propValue);
                            if (m.Success)
                            {
                                valuenty["customPropertyValueName"] = m.Value;
                                single.VValue = m.Value;
                            }
                            else
                            {
                                valuenty["customPropertyValueName"] = propValue;
                            }
                            
                            DataRow[] typrow = null;
                            // When the category has a top-level property whose keys equal PId, an
                            // sp_property row marks it as a sale property with the VId and alias
                            // as its value.
                            typrow = typs.Select("keys ='" + single.PId + "' and parentid=0");
                            if (typrow.Length > 0)
                            {
                                var entityType = new Entity("sp_property");
                                entityType["isSellPro"] = 1;  //改属性是否用于销售属性
                                entityType["itemid"] = productId;
                                entityType["modifyTime"] = DateTime.Now;
                                entityType["Name"] = DataConvert.ToString(typrow[0]["name"]);
                                entityType["Propertyid"] = DataConvert.ToInt(typrow[0]["id"]); //类目属性Id,通过类目属性名和属性值来查询关联到类目属性记录，取ID
                                entityType["sysId"] = sysId;
                                entityType["Value"] = single.VId;
                                entityType["Aliasname"] = single.AliasName;
                                entityType.Insert();
                            }
                        }
                    }
                    else
                    {
                        pvalId = cpv.GetInt("id");
                    }
                    int newpvalId = 0;
                    if (valuenty != null)
                    {
                        // The property row is inserted on first use and its new id reused for the
                        // value row.
                        if (cp.GetInt("id") == 0)
                        {
                            propId = cp.Insert().GetInt("id");
                        }
                        valuenty["customPropertyId"] = propId;
                        newpvalId = valuenty.Insert().GetInt("id");
                    }
                    // Each pair becomes "propertyId:valueId:name:value", preferring a newly
                    // inserted value id over an existing one.
                    cusProps.Add(propId.ToString() + ":" + (newpvalId == 0 ? pvalId.ToString() : newpvalId.ToString())
                        + ":" + propName + ":" + propValue);
                    index++;
                }

                string sellProInfo = string.Join("|", cusProps.ToArray());
                
                string propPrice = newStock.price;
                string propNum = newStock.num;
                string stockCode = newStock.stockId;
                string desc = newStock.desc;
                var customSellEntity = new Entity("sp_sellProperty");
                customSellEntity["itemId"] = productId;
                customSellEntity["sysId"] = sysId;
                customSellEntity["sellProInfos"] = sellProInfo;
                // Prices in the JSON are in hundredths, e.g. "1999" is stored as 19.99.
                customSellEntity["price"] = DataConvert.ToDecimal((DataConvert.ToDouble(propPrice) / 100.0));
                customSellEntity["nums"] = DataConvert.ToInt(propNum);
                // Variant quantities are summed into totalNums, which becomes the item's total
                // after the loop.
                totalNums += customSellEntity.GetInt("nums");
                customSellEntity["code"] = stockCode;
                customSellEntity["remark"] = desc;
                customSellEntity["skuId"] = newStock.skuId;
                customSellEntity["saleAttr"] = newStock.saleAttr;
                customSellEntity.Insert();
            }
            csvService.UploadItemTotalNums(helper, productId, totalNums);
        }

        

        /// <summary>
        /// 拍拍自定义属性转换成统一存储格式后保存 出售方式为一口价价格取规格属性的价格
        /// </summary>
        /// <param name="strCustProp"></param>
        /// <param name="productId"></param>
        /// <param name="helper"></param>
        private void CustomSellConvertAndSave(string strCustProp, int productId, IDbHelper helper)
        {
            // Parses the older stock text: ';'-separated variants, each with an optional prefix up
            // to '#', then "name:value|name:value~code,price,num,remark", e.g.
            // "1#Color:Red|Size:L~A01,99.00,5,note" makes one variant of 5 at 99.00; empty text
            // saves nothing.
            if (string.IsNullOrEmpty(strCustProp))
            {
                return;
            }
            try
            {
                //记录商品总库存量
                decimal totalNums = 0;
                string bq = strCustProp;
                //分号切割出每个产品属性
                foreach (string g in bq.Split(';'))
                {
                    // IndexOf returns -1 when there is no '#', so Substring(0) keeps the whole
                    // group.
                    string g1 = g.Substring(g.IndexOf('#') + 1);
                    string p = g1.Split('~')[0];
                    string d = g1.Split('~')[1];
                    string[] pa = p.Split('|');
                    List<string> proArray = new List<string>();
                    foreach (string prot in pa)
                    {
                        string proName = prot.Split(':')[0]; //属性名称

                        string strVal = prot.Split(':')[1];//属性值
                        //获取Db中服务器上已有的id
                        NetShop.Client.DTO.ProductCustomPropertyDTO dicProp = null;
                        // A lookup result of 0 means the property or value is not stored for this
                        // item yet.
                        int id = csvService.GetPropertyId(proName, productId);
                        //如果为空说明服务器上不存在，需要新增一条记录
                        if (id == 0)
                        {
                            dicProp = new NetShop.Client.DTO.ProductCustomPropertyDTO();
                            dicProp.itemId = productId;
                            dicProp.sysId = sysId;
                            dicProp.customPropertyName = proName;
                        }

                        //如果为空说明服务器上不存在此属性对应值，需要新增一条记录
                        NetShop.Client.DTO.ProductCustomPropertyValueDTO dicPropLow = null;
                        int id2 = csvService.GetPropertyValueId(proName, strVal, productId);
                        //如果为空说明服务器上不存在，需要新增一条记录
                        if (id2 == 0)
                        {
                            dicPropLow = new NetShop.Client.DTO.ProductCustomPropertyValueDTO();
                            dicPropLow.itemId = productId;
                            dicPropLow.sysId = sysId;
                            dicPropLow.customPropertyName = proName;
                            dicPropLow.customPropertyValue = strVal;
                        }
                        int sellpValId = 0, dicpValId = 0;
                        // A new property and value are saved together; an existing property only
                        // gets the new value; when both exist nothing is saved and the looked-up
                        // ids are used.
                        if (dicProp != null && dicPropLow != null)
                        {
                            csvService.SaveProductCustomProperties(dicProp, dicPropLow,out sellpValId,out dicpValId);
                        }
                        else if (dicProp == null && dicPropLow != null)
                        {
                            csvService.SaveProductCustomProperties(id, dicPropLow, out sellpValId,out dicpValId);
                        }
                        // The out ids replace the looked-up ids when a save produced them, giving
                        // "propertyId:valueId:name:value" entries.
                        proArray.Add((sellpValId == 0 ? id.ToString() : sellpValId.ToString()) + ":" + (dicpValId == 0 ? id2.ToString() : dicpValId.ToString()) + ":" + proName + ":" + strVal);
                    }
                    string sellProInfo = string.Join("|", proArray.ToArray());
                    // Details are code, price, quantity and remark in that order; unlike the JSON
                    // path the price is stored as given, without dividing by 100.
                    string[] pd = d.Split(',');
                    string sellPropNum = pd[2];
                    string sellPropPrice = pd[1];
                    string code = pd[0];
                    string remark = pd[3];
                    var sellProperty = new ProductSellPropertyDTO();
                    sellProperty.itemId = productId;
                    sellProperty.sysId = sysId;
                    sellProperty.shopId = shopId;
                    sellProperty.sellProInfos = sellProInfo;
                    sellProperty.price = DataConvert.ToDecimal(sellPropPrice);
                    sellProperty.nums = DataConvert.ToInt(sellPropNum);
                    totalNums = totalNums + sellProperty.nums;
                    sellProperty.code = code;
                    sellProperty.remark = remark;
                    csvService.SaveProductSellProperties(helper, sellProperty);
                }
                csvService.UploadItemTotalNums(helper, productId, totalNums);
            }
            catch (Exception ex)
            {
                // Errors are logged; variants saved before the failure stay and the item total is
                // not updated.
                ExceptionLog.WriteLog(ex);
            }

        }
        
        /// <summary>
        /// Returns the StockProp attribute of the root element of picPath + cusFileName and passes
        /// StockJsonProp out; a missing file or an absent attribute leaves that value empty.
        /// </summary>
        private string GetCustomProp(string cusFileName, out string stockJsonProp)
        {
            string poStr = string.Empty;
            stockJsonProp = string.Empty;
            string fileUrl = picPath + cusFileName;
            try
            {
                
                if (File.Exists(fileUrl))
                {
                    //读取xml文件
                    XmlDocument xd = new XmlDocument();
                    // Setting XmlResolver to null stops the loader from fetching external
                    // resources the file refers to.
                    xd.XmlResolver = null;
                    xd.Load(fileUrl);
                    XmlElement xmlE = xd.DocumentElement;
                    XmlAttributeCollection attrs = xmlE.Attributes;
                    // Only attributes on the root element are read; child elements are ignored.
                    foreach (XmlAttribute attr in attrs)
                    {
                         
                        if (attr.Name.Equals("StockProp"))    //读取属性
                        {
                            poStr = attr.Value;
                        }else if(attr.Name.Equals("StockJsonProp")){//读取拍拍的stockProp值
                            stockJsonProp = attr.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A load failure is logged and both outputs stay empty.
                Log.WriteLog(ex);
            }
            return poStr;

        }


        /// <summary>
        /// Decodes a hex bitmask of shop category keys, the rightmost digit holding keys 1 to 4,
        /// and looks each key up for this shop. Ids come back wrapped in commas, e.g. ",7,9,", or
        /// just "," when nothing matches; names are comma-joined without a trailing comma, and
        /// empty input gives two empty strings.
        /// </summary>
        private void HandleShopSort(string shopSortValue, out string shopSortIds, out string shopSortNames)
        {
            shopSortIds = string.Empty;
            shopSortNames = string.Empty;
            if (string.IsNullOrEmpty(shopSortValue))
            {
                return;
            }
            string ids = ",";
            string names = "";
            char[] carray = shopSortValue.ToCharArray();
            
            for (int i = 0; i <= carray.Length - 1; i++)
            {
                if (carray[i] != '0')
                {
                    // Each hex digit's binary form has no leading zeros, so arrName.Length - j is
                    // the bit position counted from 1; e.g. "12" yields key 4*1+1 = 5 from '1' and
                    // 4*0+2 = 2 from '2'.
                    int num = Convert.ToInt32(carray[i].ToString(),16);
                    String val = Convert.ToString(num, 2); 
                    char[] arrName = val.ToCharArray();
                    for (int j = 0; j <= arrName.Length - 1; j++)
                    {
                        if (arrName[j] != '0')
                        {
                            int defValue = 4 * (carray.Length - 1 - i) + (arrName.Length - j);
                            var id = csvService.GetShopSortIdByKey(defValue.ToString(),this.shopId);
                            // Keys with no matching shop category are skipped without any message.
                            if (id != null)
                            {
                                ids = ids + id.GetString("id") + ",";
                                names = names + id.GetString("sortName").Trim() + ",";
                            }
                        }
                    }
                }
            }
            shopSortIds = ids;
            shopSortNames = names.TrimEnd(new char[]{','});
        }

        /// <summary>
        /// Shape of one entry in the StockJsonProp JSON list; every field arrives as a string and
        /// price is in hundredths.
        /// </summary>
        private class PaipaiNewStock
        {
            public string num { get; set; }
            public string price { set; get; }
            public string desc { set; get; }
            public string status { set; get; }
            public string saleAttr { set; get; }
            public string skuId { set; get; }
            public string stockId { set; get; }
            public string attr { set; get; }
            public string pic { set; get; }
            public string sellerUin { set; get; }
            public string itemId { set; get; }
            public string soldNum { set; get; }
        }
        /// <summary>
        /// One parsed saleAttr entry: property key, value id, optional alias and the value name
        /// taken from the attr text.
        /// </summary>
        private class SingleSaleAttr
        {
            public string PId { set; get; }
            public string VId { set; get; }
            public string AliasName { set; get; }
            public string VValue { set; get; }
        }
    }
}
