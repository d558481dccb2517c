/*
 * Imports a Taobao product-export CSV into the local product store by filling in the parent
 * parser's hooks, one row at a time, where each row is a dictionary from column name to cell text.
 * HandleProduct turns coded columns into a ProductItemDTO and falls back to the configured
 * defaults when they are enabled. HandlePhoto copies the listed .tbi picture files into a
 * per-user, per-shop, per-product folder and rewrites the sp_pictures rows. HandleSysSort and
 * HandleProperty attach the category, the basic properties and the sell-property combinations
 * through the CSV service. HandlePhoto and HandleProperty share two per-row dictionaries, so
 * custom picture properties are saved only when HandlePhoto has run for the same row before
 * HandleProperty. Many lookups that find nothing just skip the entry, and most errors are logged
 * rather than raised.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopClientService;
using NetShopEngine;
using NetShopCommon;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 淘宝CSV解析
    /// </summary>
    public class TaobaoCsvParseController : CsvParseController
    {
        #region 字段

        /// <summary>
        /// Maps the 新旧程度 codes 0, 1 and 2 to condition labels. Each label is then looked up as a
        /// system value under the xjcd code.
        /// </summary>
        private Dictionary<string, string> newOrOldConvert = new Dictionary<string, string>();
        /// <summary>
        /// Maps the 出售方式 code to its display name. An unmapped code leaves sellTypeName unset.
        /// </summary>
        private Dictionary<string, string> sellTypeConvert = new Dictionary<string, string>();
        /// <summary>
        /// Maps the 发票 flag 0/1 to 无/有 for ticketName. The 保修 map below works the same way for
        /// repairName.
        /// </summary>
        private Dictionary<string, string> ticketNameConvert = new Dictionary<string, string>();
        private Dictionary<string, string> repairNameConvert = new Dictionary<string, string>();
        /// <summary>
        /// HandlePhoto fills this with each copied custom picture's path, relative to the
        /// application folder, and the value string from its rule. HandleProperty reads it to save
        /// picture properties. It is cleared at the start of each HandlePhoto call, so it holds the
        /// pictures of the last row that call handled.
        /// </summary>
        private Dictionary<string, string> dicCustomPhotos = new Dictionary<string, string>();
        /// <summary>
        /// Maps a property name to alias text. It is filled from 销售属性别名 in HandleProperty and used
        /// later in the same call to replace value names in sell combinations. It is cleared at the
        /// start of each HandleProperty call whose row has a category.
        /// </summary>
        private Dictionary<string, string> _dicCustomProperty = new Dictionary<string, string>();
        /// <summary>
        /// Folder that holds the exported .tbi picture files. When it is empty, HandlePhoto only
        /// clears dicCustomPhotos and returns.
        /// </summary>
        private string picPath = string.Empty;
        /// <summary>
        /// This class's own copy of the cover-all flag. When it is true, HandleProperty deletes
        /// nothing first and runs both property passes, and HandlePhoto does not stop before
        /// copying.
        /// </summary>
        private bool checkAllNew = true;
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="realShopId">真实店铺ID</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="csvPath">csv文件路径</param>
        /// <param name="delimiter">分隔符</param>
        /// <param name="useDefaultValue">是否覆盖</param>
        /// <param name="checkAllNew">是否覆盖所有</param>
        public TaobaoCsvParseController(int realShopId, int shopId, string csvPath, char delimiter, string picPath, bool useDefaultValue, bool checkAllNew)
            : base(realShopId, shopId, csvPath, delimiter, useDefaultValue, checkAllNew, false)
        {
            // sysId 1 is written onto each DTO and passed to every csvService lookup in this class
            // that takes a system id.
            this.sysId = 1;
            this.picPath = picPath;
            // useDefaultValue is also handed to the base constructor; checkAllNew is stored in
            // this class's private field, which the base cannot see.
            this.useDefaultValue = useDefaultValue;
            this.checkAllNew = checkAllNew;
            // The code-to-label tables are filled once per instance. Their keys are the literal
            // codes found in the CSV cells.
            newOrOldConvert.Add("0", "全新");
            newOrOldConvert.Add("1", "二手");
            newOrOldConvert.Add("2", "个人闲置");
            sellTypeConvert.Add("b", "一口价");
            sellTypeConvert.Add("a", "拍卖");
            ticketNameConvert.Add("0", "无");
            ticketNameConvert.Add("1", "有");
            repairNameConvert.Add("0", "无");
            repairNameConvert.Add("1", "有");
        }

        #region 父类-保存商品
        /// <summary> 
        /// 保存商品
        /// </summary>
        /// <param name="productDTO">商品DTO值</param>
        /// <param name="record">商品Record</param>
        protected override void HandleProduct(ProductItemDTO productDTO, Dictionary<string, string> record)
        {
            // Everything runs in one try block. Any failure other than the platform check is
            // logged and swallowed, which leaves the DTO with whatever fields were set before the
            // failing step.
            try
            {
                // A row without 宝贝名称 means the file does not match this platform. The catch block
                // recognises this case by the exact message text, so the two strings must stay
                // identical.
                if (!record.ContainsKey("宝贝名称"))
                {
                    throw new  Exception("选择的CSV文件与平台不一致");
                }
                productDTO.name = record["宝贝名称"];
                //绑定属性值
                productDTO.shopId = this.shopId;
                productDTO.sysId = this.sysId;
                string shopSortIds = string.Empty;
                string shopSortNames = string.Empty;

                // A missing 店铺类目 column is passed as empty, which gives empty ids and names.
                HandleShopSort(record.ContainsKey("店铺类目") ? record["店铺类目"] : string.Empty, out shopSortIds, out shopSortNames);

                productDTO.shopSortIds = shopSortIds;
                productDTO.shopSortNames = shopSortNames;

                // Unknown or missing codes fall back to the 全新 label, so the system-value lookup
                // is always done with one of the three labels.
                string newOrOld = record.ContainsKey("新旧程度") ? record["新旧程度"] : string.Empty;
                if (newOrOldConvert.ContainsKey(newOrOld))
                {
                    newOrOld = this.csvService.GetSysValueByCodeAndValue(this.sysId, "xjcd", newOrOldConvert[newOrOld]);
                }
                else
                {
                    newOrOld = this.csvService.GetSysValueByCodeAndValue(this.sysId, "xjcd", "全新");
                }
                productDTO.newOrOld = newOrOld;

                // The province cell holds a code. With defaults enabled, an empty code is replaced
                // by the default's code.
                productDTO.province = record.ContainsKey("省") ? record["省"] : string.Empty;

                if ((this.useDefaultValue) && (string.IsNullOrEmpty(productDTO.province)) && (this.defaultValueDTO != null))
                {
                    productDTO.province = this.defaultValueDTO.province;
                }
                // The stored name is the address lookup's result, or the code itself when the
                // lookup returns null or empty. For example, an unknown code X gives provinceName
                // X.
                string provinceName = this.csvService.GetAddressByAddrCode(this.sysId, productDTO.province);
                productDTO.provinceName = string.IsNullOrEmpty(provinceName) ? productDTO.province : provinceName;
                productDTO.city = record.ContainsKey("城市") ? record["城市"] : string.Empty;
                if ((this.useDefaultValue) && (string.IsNullOrEmpty(productDTO.city)) && (this.defaultValueDTO != null))
                {
                    productDTO.city = this.defaultValueDTO.city;
                }
                // City follows the same rule: default when empty, then name by lookup with the
                // code as fallback.
                string cityName = this.csvService.GetAddressByAddrCode(this.sysId, productDTO.city);
                productDTO.cityName = string.IsNullOrEmpty(cityName) ? productDTO.city : cityName;
                productDTO.sellType = record.ContainsKey("出售方式") ? record["出售方式"] : string.Empty;
                // sellType keeps the raw code even when the code is unknown. Only the name depends
                // on the map.
                if (this.sellTypeConvert.ContainsKey(productDTO.sellType))
                {
                    productDTO.sellTypeName = this.sellTypeConvert[productDTO.sellType];
                }
                // Numeric columns are converted only when present. An absent column leaves the
                // DTO's existing value.
                if (record.ContainsKey("宝贝价格"))
                {
                    productDTO.price = (DataConvert.ToDecimal(record["宝贝价格"]));
                }
                if (record.ContainsKey("加价幅度"))
                {
                    productDTO.priceRise = (DataConvert.ToDecimal(record["加价幅度"]));
                }
                if (record.ContainsKey("宝贝数量"))
                {
                    productDTO.nums = (DataConvert.ToInt(record["宝贝数量"]));
                }
                if (record.ContainsKey("物流重量")) productDTO.weight = (DataConvert.ToDecimal(record["物流重量"]));
                // Empty volume, stock-count and after-sale cells are skipped rather than
                // converted, so they also keep the DTO's existing values.
                if (record.ContainsKey("物流体积")
                    && !string.IsNullOrEmpty(record["物流体积"]))
                    productDTO.size = record["物流体积"];
                if (record.ContainsKey("库存计数")
                    && !string.IsNullOrEmpty(record["库存计数"]))
                    productDTO.subStock = DataConvert.ToInt(record["库存计数"]);
                if (record.ContainsKey("售后说明")
                    && !string.IsNullOrEmpty(record["售后说明"]))
                    productDTO.afterSaleId = DataConvert.ToInt(record["售后说明"]);

                productDTO.validDate = record.ContainsKey("有效期") ? record["有效期"] : string.Empty;
                // A missing template column counts as 0, which sends buyer-paid items down the
                // per-method fee path.
                string templateId = record.ContainsKey("邮费模版ID") ? record["邮费模版ID"] : "0";
                string shipWay = record.ContainsKey("运费承担") ? record["运费承担"] : string.Empty;
                // 运费承担 1 means the buyer pays and 2 means the seller pays. Any other value,
                // including a missing column, copies the whole shipping setup from the defaults
                // when they are enabled.
                switch (shipWay)
                {
                    case "1":

                        // An unparsable template id leaves 0 here, so it is handled the same as no
                        // template.
                        int _templateId = 0;
                        int.TryParse(templateId, out _templateId);
                        // Without a template, the fees come from the 平邮, 快递 and EMS columns and
                        // are zero when a column is absent.
                        if (_templateId == 0)
                        {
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
                            // A fee that is null or not above zero is replaced by the default fee;
                            // for example, 快递 0 with a default of 12 becomes 12. Positive fees
                            // from the CSV are kept.
                            if ((this.useDefaultValue) && (this.defaultValueDTO != null))
                            {
                                if ((productDTO.shipSlow == null) || (productDTO.shipSlow.GetValueOrDefault() <= 0 && productDTO.shipSlow != null))
                                {
                                    productDTO.shipSlow = DataConvert.ToDecimal(this.defaultValueDTO.shipSlow);
                                }
                                if ((productDTO.shipFast == null) || (productDTO.shipFast.GetValueOrDefault() <= 0 && productDTO.shipFast != null))
                                {
                                    productDTO.shipFast = DataConvert.ToDecimal(this.defaultValueDTO.shipFast);
                                }
                                if ((productDTO.shipEMS == null) || (productDTO.shipEMS.GetValueOrDefault() <= 0 && productDTO.shipEMS != null))
                                {
                                    productDTO.shipEMS = DataConvert.ToDecimal(this.defaultValueDTO.shipEMS);
                                }
                            }
                        }
                        else if (_templateId > 0)
                        {
                            // The CSV carries a template key, and the service maps it to this
                            // shop's local template id. An empty result means no such template
                            // exists.
                            string tplId = this.csvService.GetShipTplIdByKey(shopId, templateId);
                            productDTO.shipWayName = "运费模板";
                            productDTO.useShipTpl = "true";
                            if (tplId == "")//模版不存在
                            {
                                productDTO.shipTplId = null;
                            }
                            else
                            {
                                productDTO.shipTplId = DataConvert.ToInt(tplId);
                            }
                            // The template and the per-method fees exclude each other. The fees
                            // are nulled here, and only the template id gets a fallback to the
                            // default.
                            productDTO.shipSlow = null;
                            productDTO.shipFast = null;
                            productDTO.shipEMS = null;
                            if ((this.useDefaultValue) && (this.defaultValueDTO != null))
                            {
                                // A missing or non-positive template id falls back to the default
                                // template id.
                                if ((productDTO.shipTplId == null) || (productDTO.shipTplId.GetValueOrDefault() <= 0 && productDTO.shipTplId != null))
                                {
                                    productDTO.shipTplId = this.defaultValueDTO.shipTplId;
                                }
                            }
                        }
                        // This is set after both template branches, so shipWay is 1 whichever
                        // branch ran.
                        productDTO.shipWay = "1";
                        break;

                    // Seller pays, so all template and fee fields are cleared.
                    case "2":
                        productDTO.shipWayName = "卖家承担";
                        productDTO.shipWay = "2";
                        productDTO.useShipTpl = null;
                        productDTO.shipTplId = null;
                        productDTO.shipSlow = null;
                        productDTO.shipFast = null;
                        productDTO.shipEMS = null;
                        break;

                    default:
                        // Without enabled defaults nothing is set here, and the DTO keeps its
                        // incoming shipping values.
                        if ((this.useDefaultValue) && (this.defaultValueDTO != null))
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
                // The raw 0/1 codes are stored as they are. The name fields are set only for known
                // codes.
                productDTO.isTicket = record.ContainsKey("发票") ? record["发票"] : string.Empty;
                string isTicket = productDTO.isTicket;
                if (this.ticketNameConvert.ContainsKey(isTicket))
                {
                    productDTO.ticketName = this.ticketNameConvert[isTicket];
                }
                productDTO.isRepair = record.ContainsKey("保修") ? record["保修"] : string.Empty;
                string isRepair = productDTO.isRepair;
                if (this.repairNameConvert.ContainsKey(isRepair))
                {
                    productDTO.repairName = this.repairNameConvert[isRepair];
                }
                productDTO.isAutoPub = record.ContainsKey("自动重发") ? record["自动重发"] : string.Empty;
                // 放入仓库 carries a special code. -2 puts the item in the warehouse (onSell 2) and
                // -1010 schedules it (onSell 1). Every other value, including 0 and a missing
                // column, sells it at once (onSell 0).
                string onSellTime = record.ContainsKey("放入仓库") ? record["放入仓库"] : string.Empty;
                if (onSellTime == "-2")//放入仓库
                {
                    productDTO.onSell = "2";
                }
                else if (onSellTime == "-1010")//定时
                {
                    productDTO.onSell = "1";
                    // Without a 开始时间 column, a scheduled item gets onSell 1 but no date, hour or
                    // minute.
                    if (record.ContainsKey("开始时间"))
                    {
                        string tempstart = record["开始时间"];
                        productDTO.onSellDate = (CommonUtil.DataConvert.ToDateTime(tempstart));
                        // The start time text is parsed again for each part, so the date, hour and
                        // minute all come from the same value.
                        productDTO.onSellHour = CommonUtil.DataConvert.ToDateTime(tempstart).Hour.ToString();
                        string tempEnd = CommonUtil.DataConvert.ToDateTime(tempstart).Minute.ToString();
                        // Minutes below 55 are rounded to the nearest ten: divide by 100, round to
                        // one decimal, multiply back. For example, 37 gives 0.37, then 0.4, then
                        // 40, and 12 gives 10. Minutes from 55 to 59 become 55.
                        if (CommonUtil.DataConvert.ToInt(tempEnd) < 55)
                        {
                            if (!tempEnd.EndsWith("0") || !tempEnd.EndsWith("5"))
                            {
                                double minutevalue = Math.Round(CommonUtil.DataConvert.ToDouble(tempEnd) / 100, 1) * 100;
                                tempEnd = minutevalue.ToString();
                            }
                        }
                        else
                        {
                            tempEnd = "55";
                        }
                        productDTO.onSellMin = tempEnd;
                    }
                }
                else if (onSellTime == "0")//立即出售
                {
                    productDTO.onSell = "0";
                }
                else
                {
                    productDTO.onSell = "0";
                }

                // The recommendation cell is converted to an int, then to a bool, and stored in
                // lower case as true or false. An absent column stores an empty string.
                if (record.ContainsKey("橱窗推荐"))
                {
                    int rmd = CommonUtil.DataConvert.ToInt(record["橱窗推荐"]);
                    bool rmdValue = CommonUtil.DataConvert.ToBoolean(rmd);
                    productDTO.isRmd = rmdValue.ToString().ToLower();
                }
                else
                {
                    productDTO.isRmd = string.Empty;
                }
                productDTO.content = record.ContainsKey("宝贝描述") ? record["宝贝描述"] : string.Empty;
                productDTO.code = record.ContainsKey("商家编码") ? record["商家编码"] : string.Empty;
                // The owner name is the trimmed name of the client user who is logged in.
                productDTO.sszgUserName = LoginOnLine.CurLoginUser.UserName.Trim();
                #region 添加额外的数据,在最后编辑完毕的时候更新到这些数据
                // The export's item number is kept as onlineKey on the DTO.
                productDTO.onlineKey = record.ContainsKey("宝贝编号") ? record["宝贝编号"] : string.Empty;

                #endregion 
            }
            catch (Exception ex)
            {
                // Only the platform-mismatch error is rethrown, as a new exception with the same
                // message, so it reaches the caller. All other errors are only logged.
                if (ex.Message == "选择的CSV文件与平台不一致")
                {
                    throw new Exception(ex.Message);
                }
                ExceptionLog.WriteLog(ex);
            }
        }
        #endregion

        #region 父类-保存图片

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="productId">商品Id</param>
        /// <param name="record">商品Record</param>
        protected override void HandlePhoto(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverPhoto)
        {
            //图片内容
            string photoInfo = record.ContainsKey("新图片") ? record["新图片"] : string.Empty;
            // The map is cleared before the early returns, so a row without pictures never hands
            // the previous row's custom pictures on to HandleProperty.
            dicCustomPhotos.Clear();

            // With no picture folder or no 新图片 value, nothing is copied and no database row
            // changes.
            if (string.IsNullOrEmpty(this.picPath))
            {
                return;
            }
            if (string.IsNullOrEmpty(photoInfo))
            {
                return;
            }
            try
            {
                //对图片规则进行分析
                MatchCollection picRuleColl = Regex.Matches(photoInfo, @"((\w|-|!|\.)*?:\d:\d\:\d+:\d+\|)|((\w|\s|-|!|\.)*?:\d:\d:\|?;?)");
                // The rule pattern above yields two kinds of entries. Those ending in two numbers
                // and a pipe, such as name:1:0:5:7|, are custom-property pictures; the others are
                // plain pictures. picList collects the plain pictures' paths in match order.
                List<string> picList = new List<string>();

                // If the folder itself is missing, no file is copied. photoModified is still set
                // below, and the existing picture rows are kept.
                if (Directory.Exists(picPath))
                {
                    //仅更新新图片且选择更新主图
                    if (!isCoverPhoto && !checkAllNew)
                    {
                        // Returning here also skips the photoModified update.
                        return;
                    }
                    // Destination folder for this product under the picture root, split by
                    // logged-in user and shop. It is the folder wiped before the first copy.
                    string fileNameFolder = picAddress + NetShopEngine.LoginUser.CurrentUser.UserName + @"\" + this.shopId + @"\productMainPic\" + productId + @"\";
                    // The product's picture folder is wiped before the first copy, so a re-import
                    // replaces every earlier local copy. Nothing is wiped if none of the source
                    // files exist.
                    bool folderCleared = false;
                    // Matches are handled in order. Each copied file gets a new GUID name with a
                    // .jpg extension whatever its source, so two rules naming the same source
                    // produce two copies.
                    foreach (Match ruleItem in picRuleColl)
                    {
                        //是否为自定义属性图片规则
                        bool isCustompic = Regex.IsMatch(ruleItem.Value, @"((\w|\s|-|!|\.)*?:\d:\d\:\d+:\d+\|)");
                        //图片名称
                        string realPic = ruleItem.Value;
                        //如果包含地址先过滤地址
                        if (Regex.IsMatch(ruleItem.Value, @"http[s]?://[^<>\s&\u0022]+\.(?:jpg|gif|bmp|png|jpeg)"))
                        {
                            // A rule that also contains an image URL has the URL removed first,
                            // along with any leading semicolons, so only the local name remains.
                            realPic = Regex.Replace(ruleItem.Value, @"http[s]?://[^<>\s&\u0022]+\.(?:jpg|gif|bmp|png|jpeg)", "");
                            realPic = realPic.TrimStart(';');
                        }
                        // The local file name is the text before the first colon plus .tbi; for
                        // example, test:1:0:| gives test.tbi in the picture folder.
                        realPic = realPic.Split(':')[0] + ".tbi";

                        //sample:test.tbi
                        //原图片路径
                        string orginalPicFileName = picPath + "\\" + realPic;
                        //图片类型值字符串
                        string pVStr = "";
                        // For custom pictures, the value string is what remains after removing the
                        // name with the literal :1:0: prefix and all pipes; for example,
                        // name:1:0:5:7| gives 5:7. A rule whose value comes out empty is skipped,
                        // file and all.
                        if (isCustompic)
                        {
                            pVStr = ruleItem.Value.Replace(ruleItem.Value.Split(':')[0] + ":1:0:", "").Replace("|", "");
                            if (string.IsNullOrEmpty(pVStr))
                            {
                                continue;
                            }
                        }
                        // Source files that do not exist are skipped without any message.
                        if (File.Exists(orginalPicFileName))
                        {
                            if (!folderCleared && Directory.Exists(fileNameFolder))
                            {
                                Directory.Delete(fileNameFolder, true);
                            }
                            folderCleared = true;
                            string newPicFileName = this.picAddress + NetShopEngine.LoginUser.CurrentUser.UserName + @"\" + this.shopId + @"\productMainPic\" + productId + "\\" + Guid.NewGuid() + ".jpg";
                            //图片所在文件夹绝对路径
                            fileNameFolder = Path.GetDirectoryName(newPicFileName);
                            // The folder may have just been deleted, so it is recreated before the
                            // copy.
                            if (!Directory.Exists(fileNameFolder))
                            {
                                Directory.CreateDirectory(fileNameFolder);
                            }
                            // Any exception from the copy ends the whole loop through the catch
                            // block, and files copied earlier stay in place.
                            File.Copy(orginalPicFileName, newPicFileName);
                            if (isCustompic)
                            {
                                // Stored paths are made relative by cutting the application
                                // start-up folder prefix. Custom pictures go to dicCustomPhotos
                                // keyed by that path.
                                this.dicCustomPhotos.Add(newPicFileName.Replace(Application.StartupPath + @"\", string.Empty), pVStr);
                            }
                            else
                            {
                                picList.Add(newPicFileName.Replace(Application.StartupPath + @"\", string.Empty));
                            }
                        }
                    }
                }
                string[] picPathList = picList.ToArray();
                // The item row is flagged photoModified even when nothing was copied, as long as
                // execution got past the checks above.
                var productEntity = new DataUtil.Entity("sp_item",helper).FindByKey(productId);
                if (productEntity != null)
                {
                    productEntity["photoModified"] = 1;
                    productEntity.UpdateByKey();
                }

                // Existing picture rows are replaced only when at least one plain picture was
                // copied. Otherwise the old rows remain.
                if (picPathList != null && picPathList.Length > 0)
                {
                    var picEntity = new DataUtil.Entity("sp_pictures",helper);
                    // Old rows for the item are deleted first. New rows are inserted with picIndex
                    // 0, 1, 2 and so on in match order, so the first plain picture copied gets
                    // index 0.
                    picEntity.DeleteByWhere("itemid={0}", productId);
                    for (int i = 0; i < picPathList.Length; i++)
                    {
                        var pic = new DataUtil.Entity("sp_pictures",helper);
                        pic["itemId"] = productId;
                        pic["localPath"] = picPathList[i];
                        pic["picIndex"] = i;
                        pic.Insert();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from regex, file or database work are logged and not rethrown, so a
                // failure keeps whatever was copied or written before it.
                ExceptionLog.WriteLog(ex);
            }
        }

        #endregion

        #region 父类-类目

        /// <summary>
        /// 系统类目
        /// </summary>
        /// <param name="id">商品Id</param>
        /// <param name="record">商品Record</param>
        protected override void HandleSysSort(int productId, Dictionary<string, string> record, IDbHelper helper)
        {
            // Without a 宝贝类目 column no category is attached. Otherwise the category text is passed
            // to AddNewSort with the product and shop ids.
            if(!record.ContainsKey("宝贝类目"))return;
            string categoryName = record["宝贝类目"];
            csvService.AddNewSort(helper, sysId, productId, shopId, categoryName);
        }

        #endregion

        #region 父类-属性

        /// <summary>
        /// 系统属性
        /// </summary>
        /// <param name="id">商品Id</param>
        /// <param name="record">商品Record</param>
        protected override void HandleProperty(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverProperty, bool isCoverSellPro)
        {
            // As in HandleSysSort, nothing happens without a 宝贝类目 column, not even clearing the
            // alias map.
            if(!record.ContainsKey("宝贝类目"))return;
            string categoryName = record["宝贝类目"];
            _dicCustomProperty.Clear();
            //查找categoryId
            string sortId = this.csvService.GetSortIdByKey(this.sysId, categoryName);
            DataTable propertyTable = csvService.GetPropertyBySortKey(categoryName, this.sysId);
            DataTable proValueTable = this.csvService.GetPropertyValueBySortKey(categoryName, this.sysId);
            // Both passes run by default. The flags matter only when checkAllNew is false: a true
            // flag deletes the item's existing rows of that kind before they are rebuilt, and a
            // false flag skips that pass completely.
            bool isCoverPro = true;
            bool isCoverSellPro2 = true;
            //只更新显示新的且不选择更新覆盖所有，才去判断是否覆盖销售属性和基本属性
            if (!this.checkAllNew)
            {
                //覆盖属性
                if (isCoverProperty)
                {
                    this.csvService.DeletePropertyByItemid(helper, productId);
                }
                else
                {
                    isCoverPro = false;
                }
                //覆盖销售属性
                if (isCoverSellPro)
                {
                    // Covering sell properties removes the item's sell-property rows together with
                    // its custom property values and custom properties.
                    this.csvService.DeleteSellPropertyByItemid(helper, productId);
                    this.csvService.DeleteCustomPropertyValueByItemid(helper, productId);
                    this.csvService.DeletecCustomPropertyByItemid(helper, productId);
                }
                else
                {
                    isCoverSellPro2 = false;
                }

            }

            #region 处理商品属性

            if (isCoverPro)
            {
                try
                {
                    //填写的属性名
                    string ps = record.ContainsKey("宝贝属性") ? record["宝贝属性"] : string.Empty;
                    DataRow[] rows;
                    // 宝贝属性 is a semicolon list of encoded values. Each item is looked up among
                    // this category's values; unmatched items, including the empty item after a
                    // trailing semicolon, are skipped. The first matching row supplies the
                    // property name, id and sell flag.
                    foreach (var pItem in ps.Split(';'))
                    {

                        rows = proValueTable.Select("keys='" + categoryName + "' and value='" + pItem + "'");
                        if ((rows == null || rows.Length == 0)) continue;
                        ProductPropertyDTO dtoProP = new ProductPropertyDTO();
                        dtoProP.itemId = productId;
                        dtoProP.sysId = this.sysId;
                        dtoProP.shopId = this.shopId;
                        dtoProP.name = rows[0]["name"].ToString();
                        dtoProP.value = pItem;
                        dtoProP.isSellPro = CommonUtil.DataConvert.ToInt(rows[0]["isSellPro"]);
                        dtoProP.propertyId = CommonUtil.DataConvert.ToInt(rows[0]["propertyId"]);
                        this.csvService.SaveProductProperties(helper, dtoProP);
                    }
                    //用户输入Id串
                    var userIdStr = record.ContainsKey("用户输入ID串") ? record["用户输入ID串"].TrimStart(',').TrimEnd(',') : string.Empty;
                    //用户输入的名-值对串
                    var userValStr = record.ContainsKey("用户输入名-值对") ? record["用户输入名-值对"].TrimStart(',').TrimEnd(',') : string.Empty;

                    // The id list and the value list are paired by position after trimming their
                    // outer commas; ids beyond the last value are ignored. An empty value yields
                    // no parts and is skipped.
                    var idArr = userIdStr.Split(',');
                    var valArr = userValStr.Split(',');
                    for (int i = 0; i < idArr.Length; i++)
                    {
                        if (i >= valArr.Length) { break; }
                        int id = CommonUtil.DataConvert.ToInt(idArr[i]);
                        var val = valArr[i];
                        string[] props = val.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        // A single part is free text for one input property. The row whose keys
                        // equal the id and whose valueType is 2 is found. If it has a parent, the
                        // parent value is saved first, and then the text itself is saved under the
                        // row's own id.
                        if (props.Length == 1)
                        {
                            var cateRows = propertyTable.Select("keys='" + id + "' and valueType=2");
                            if (cateRows == null || cateRows.Length == 0) { continue; }
                            id = CommonUtil.DataConvert.ToInt(cateRows[0]["id"]);
                            if (id == 0) { continue; }
                            string pid = cateRows[0]["parentId"].ToString();
                            ProductPropertyDTO dtoProP = new ProductPropertyDTO();
                            if (pid != "0")
                            {
                                dtoProP.itemId = productId;
                                dtoProP.sysId = this.sysId;
                                dtoProP.shopId = this.shopId;
                                dtoProP.name = CommonUtil.DataConvert.ToString(cateRows[0]["name"]);
                                dtoProP.value = CommonUtil.DataConvert.ToString(cateRows[0]["parentPropertyValue"]);
                                dtoProP.propertyId = CommonUtil.DataConvert.ToInt(pid);
                                dtoProP.isSellPro = CommonUtil.DataConvert.ToInt(cateRows[0]["isSellPro"]);

                                this.csvService.SaveProductProperties(helper, dtoProP);
                            }
                            dtoProP = new ProductPropertyDTO();
                            dtoProP.itemId = productId;
                            dtoProP.sysId = this.sysId;
                            dtoProP.shopId = this.shopId;
                            dtoProP.name = valArr[i];
                            dtoProP.value = valArr[i];
                            dtoProP.propertyId = id;
                            dtoProP.isSellPro = CommonUtil.DataConvert.ToInt(cateRows[0]["isSellPro"]);
                            this.csvService.SaveProductProperties(helper, dtoProP);
                        }
                        else if (props.Length > 1)
                        {
                            string parentId = string.Empty;
                            string parentVal = string.Empty;
                            string p_val = string.Empty;
                            string _pName = props[0].Trim();
                            //如果数聚库中有多个
                            var rowp = proValueTable.Select("name='" + _pName + "'");
                            // When several value rows share the name, the one whose property's
                            // keys equal this position's id becomes the chain's starting parent.
                            // If none matches, the start stays empty here.
                            if (rowp.Length > 1)
                            {
                                foreach (var item in rowp)
                                {
                                    var childIdStr = item["propertyId"].ToString();
                                    string pkey = string.Empty;

                                    var rs = propertyTable.Select("id=" + childIdStr);
                                    if (rs.Length > 0)
                                    {
                                        pkey = rs[0]["keys"].ToString();
                                    }

                                    //判断是否一致
                                    if (pkey == idArr[i])
                                    {
                                        parentId = item["propertyId"].ToString();
                                        parentVal = item["value"].ToString();
                                        break;
                                    }
                                }
                            }
                            else if (rowp.Length == 0)//不存在的，则查询类别
                            {
                                // No value has that name, so the first part is handled as free
                                // text, as in the single-part case. When the input property has a
                                // parent, the chain continues from that parent with the fixed
                                // parent value set here.
                                rowp = propertyTable.Select("keys='" + id + "' and valueType=2");
                                if (rowp == null || rowp.Length == 0) { continue; }
                                id = CommonUtil.DataConvert.ToInt(rowp[0]["id"]);
                                if (id == 0) { continue; }
                                parentId = rowp[0]["parentId"].ToString();
                                ProductPropertyDTO dtoProP = new ProductPropertyDTO();
                                if (parentId != "0")
                                {
                                    dtoProP.itemId = productId;
                                    dtoProP.sysId = this.sysId;
                                    dtoProP.shopId = this.shopId;
                                    dtoProP.name = CommonUtil.DataConvert.ToString(rowp[0]["name"]);
                                    dtoProP.value = CommonUtil.DataConvert.ToString(rowp[0]["parentPropertyValue"]);
                                    dtoProP.propertyId = CommonUtil.DataConvert.ToInt(parentId);
                                    dtoProP.isSellPro = CommonUtil.DataConvert.ToInt(rowp[0]["isSellPro"]);
                                    this.csvService.SaveProductProperties(helper, dtoProP);
                                    parentVal = "20000:-1";
                                }
                                dtoProP = new ProductPropertyDTO();
                                dtoProP.itemId = productId;
                                dtoProP.sysId = this.sysId;
                                dtoProP.shopId = this.shopId;
                                dtoProP.name = _pName;
                                dtoProP.value = _pName;
                                dtoProP.propertyId = id;
                                dtoProP.isSellPro = CommonUtil.DataConvert.ToInt(rowp[0]["isSellPro"]);
                                this.csvService.SaveProductProperties(helper, dtoProP);
                            }
                            // j walks the pairs 1-2, 3-4 and so on, and a trailing unpaired part
                            // is dropped; for example, four parts give only the pair at 1 and 2.
                            for (int j = 1; j < props.Length; j += 2)
                            {
                                if (j + 1 > props.Length - 1) { break; }
                                p_val = props[j].Trim();
                                _pName = props[j + 1].Trim();
                                // When no start was chosen above, the first value row with that
                                // name becomes the start on the first pair. This happens with
                                // exactly one such row, or with several rows whose keys all failed
                                // to match.
                                if (j == 1 && string.IsNullOrEmpty(parentId) && string.IsNullOrEmpty(parentVal))
                                {
                                    parentId = rowp[0]["propertyId"].ToString();
                                    parentVal = rowp[0]["value"].ToString().Trim();
                                }
                                // The child property is found by parent id, parent value and name.
                                // If it is missing, the pair is skipped and the chain's parent
                                // stays the same.
                                var rpId = propertyTable.Select("parentId=" + parentId + " and parentPropertyValue='" + parentVal + "' and name='" + p_val + "'");
                                if (rpId.Length != 0)
                                {
                                    var rId = proValueTable.Select("propertyId=" + rpId[0]["id"].ToString() + " and name='" + _pName + "'");
                                    // The value name is not a known value of the child property,
                                    // so it is saved as custom text. An 其他/其它 value that has a
                                    // child property is saved first when one exists. The text then
                                    // goes to a valueType 2 input property under the child, or to
                                    // the child itself when that has valueType 2.
                                    if (rId.Length == 0)
                                    {
                                        ProductPropertyDTO dtoProP2 = new ProductPropertyDTO();
                                        //判断是否是其他填写项的属性
                                        int otherId = CommonUtil.DataConvert.ToInt(rpId[0]["id"]);
                                        rId = proValueTable.Select("propertyId=" + otherId + " and hasChildProperty=1 and (name='其他' or name='其它')");
                                        if (rId.Length != 0)
                                        {
                                            dtoProP2.itemId = productId;
                                            dtoProP2.sysId = this.sysId;
                                            dtoProP2.shopId = this.shopId;
                                            dtoProP2.name = rId[0]["name"].ToString();
                                            dtoProP2.value = rId[0]["value"].ToString();
                                            dtoProP2.propertyId = otherId;
                                            dtoProP2.isSellPro = CommonUtil.DataConvert.ToInt(rpId[0]["isSellPro"]);
                                            this.csvService.SaveProductProperties(helper, dtoProP2);
                                        }
                                        var cateRows = propertyTable.Select("parentId=" + otherId + " and valueType=2");
                                        if (cateRows.Length == 0)
                                        {
                                            cateRows = propertyTable.Select("id=" + otherId + " and valueType=2");
                                        }
                                        if (cateRows.Length != 0)
                                        {
                                            dtoProP2.itemId = productId;
                                            dtoProP2.sysId = this.sysId;
                                            dtoProP2.shopId = this.shopId;
                                            dtoProP2.name = _pName;
                                            dtoProP2.value = _pName;
                                            dtoProP2.propertyId = CommonUtil.DataConvert.ToInt(cateRows[0]["id"]);
                                            dtoProP2.isSellPro = CommonUtil.DataConvert.ToInt(cateRows[0]["isSellPro"]);
                                            this.csvService.SaveProductProperties(helper, dtoProP2);
                                        }
                                    }
                                    else
                                    {
                                        // A known value becomes the parent for the next pair, so
                                        // the chain moves down one level per pair.
                                        parentId = rId[0]["propertyId"].ToString();
                                        parentVal = rId[0]["value"].ToString();
                                    }

                                }
                            }
                        }
                    }
                    #region 保存销售属性别名
                    var saleProAliases = record.ContainsKey("销售属性别名") ? record["销售属性别名"] : string.Empty; //销售属性别名：200609681:900493:葡萄紫:葡萄紫;200609681:900496:盖亚绿:盖亚绿
                    foreach (var s in saleProAliases.Split(';'))
                    {
                        // Each alias entry needs at least three non-empty colon parts. The first
                        // two form the property-value key and the third is the alias; for example,
                        // 200609681:900493:葡萄紫:葡萄紫 gives key 200609681:900493 and alias 葡萄紫.
                        string[] newsSellPro = s.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (newsSellPro.Length >= 3)
                        {
                            string key = newsSellPro[0] + ":" + newsSellPro[1];
                            string val = newsSellPro[2];
                            // The first input row of this category that matches by keys or parent
                            // value is saved as a sell property with the alias as its text. Its
                            // name is recorded with the alias for the sell combinations below, and
                            // a later entry for the same name overwrites the earlier one.
                            var rs = propertyTable.Select("sortId='" + sortId + "' and (keys='" + key + "' or parentPropertyValue='" + key + "') and valueType=2");
                            if (rs != null && rs.Length != 0)
                            {
                                ProductPropertyDTO dtoProP = new ProductPropertyDTO();
                                dtoProP.itemId = productId;
                                dtoProP.sysId = this.sysId;
                                dtoProP.shopId = this.shopId;
                                dtoProP.name = val;
                                dtoProP.value = val;
                                dtoProP.isSellPro = 1;
                                dtoProP.propertyId = CommonUtil.DataConvert.ToInt(rs[0]["id"]);
                                _dicCustomProperty[CommonUtil.DataConvert.ToString(rs[0]["name"])] = val;
                                this.csvService.SaveProductProperties(helper, dtoProP);
                            }
                        }
                    }
                    // Each custom picture copied by HandlePhoto is linked to the valueType 3
                    // property whose keys or parent value equal its value string, and the relative
                    // file path is saved as the property value. This runs only inside the
                    // basic-property pass.
                    foreach (var pFields in this.dicCustomPhotos)
                    {
                        string pname = pFields.Key;
                        string pvalue = pFields.Value;
                        var pRows = propertyTable.Select("sortId='" + sortId + "' and (keys='" + pvalue + "' or parentPropertyValue='" + pvalue + "') and valueType=3");
                        //添加自定义图片属性
                        if (pRows != null && pRows.Length != 0)
                        {
                            ProductPropertyDTO dtoProP = new ProductPropertyDTO();
                            dtoProP.itemId = productId;
                            dtoProP.sysId = this.sysId;
                            dtoProP.shopId = this.shopId;
                            dtoProP.name = pname;
                            dtoProP.value = pname;
                            dtoProP.isSellPro = 1;
                            dtoProP.propertyId = CommonUtil.DataConvert.ToInt(pRows[0]["id"]);
                            this.csvService.SaveProductProperties(helper, dtoProP);
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    ExceptionLog.WriteLog(ex);
                }
            }
            #endregion

            #region 处理销售属性
            // The sell-combination pass runs unless checkAllNew is false and isCoverSellPro is
            // also false.
            if (isCoverSellPro2)
            {
                string sellValStr = record.ContainsKey("销售属性组合") ? record["销售属性组合"] : string.Empty;
                // An empty 销售属性组合 ends the method here, so the item's total quantity is not
                // updated.
                if (string.IsNullOrEmpty(sellValStr))
                {
                    return;
                }
                // Each combination reads price:quantity:code: followed by one to four
                // property:value pairs, each ending in a semicolon. For example,
                // 99.5:10:ABC:1:2;3:4; gives price 99.5, quantity 10, code ABC and the pairs 1:2
                // and 3:4. Text that does not fit the pattern is not matched at all.
                string ptnFormatStr = @"(\d+\.?\d*?):(\d*):(.*?):(\d+:\d+);(\d+:\d+;)?(\d+:\d+;)?(\d+:\d+;)?";
                var sellVals = Regex.Matches(sellValStr, ptnFormatStr, RegexOptions.Compiled);
                try
                {
                    decimal totalNum = 0m;
                    foreach (Match sellPropItem in sellVals)
                    {
                        decimal price = DataConvert.ToDecimal(sellPropItem.Groups[1].Value);
                        int nums = DataConvert.ToInt(sellPropItem.Groups[2].Value);
                        string code = sellPropItem.Groups[3].Value;

                        StringBuilder sellProInfos = new StringBuilder();
                        DataRow[] pRows;
                        // Each pair is looked up among this category's values. A pair with no
                        // match adds nothing. A match adds
                        // propertyId:valueId:propertyName:valueName|, with the value name replaced
                        // by its alias when one was recorded.
                        pRows = proValueTable.Select("keys='" + categoryName + "' and value='" + sellPropItem.Groups[4].Value + "'");
                        if ((pRows != null && 0 < pRows.Length))
                        {
                            int propertyId = DataConvert.ToInt(pRows[0]["propertyId"]);
                            int proValId = DataConvert.ToInt(pRows[0]["id"]);
                            DataRow[] pars = propertyTable.Select("Id='" + propertyId + "'");
                            string proName = pars[0]["name"] != null ? pars[0]["name"].ToString() : string.Empty;
                            string proVal = pRows[0]["name"] != null ? pRows[0]["name"].ToString() : string.Empty;
                            if (this._dicCustomProperty.ContainsKey(proVal))
                            {
                                proVal = this._dicCustomProperty[proVal];
                            }

                            sellProInfos.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, proValId, proName, proVal));
                        }
                        // Groups 5 to 7 keep their trailing semicolon, which is trimmed before the
                        // same lookup as above.
                        if (!string.IsNullOrEmpty(sellPropItem.Groups[5].Value.Trim()))
                        {
                            pRows = proValueTable.Select("keys='" + categoryName + "' and value='" + sellPropItem.Groups[5].Value.TrimEnd(';') + "'");
                            if ((pRows != null && 0 < pRows.Length))
                            {
                                int propertyId = DataConvert.ToInt(pRows[0]["propertyId"]);
                                int proValId = DataConvert.ToInt(pRows[0]["id"]);
                                DataRow[] pars = propertyTable.Select("Id='" + propertyId + "'");
                                string proName = pars[0]["name"] != null ? pars[0]["name"].ToString() : string.Empty;
                                string proVal = pRows[0]["name"] != null ? pRows[0]["name"].ToString() : string.Empty;
                                if (this._dicCustomProperty.ContainsKey(proVal))
                                {
                                    proVal = this._dicCustomProperty[proVal];
                                }

                                sellProInfos.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, proValId, proName, proVal));
                            }
                        }
                        if (!string.IsNullOrEmpty(sellPropItem.Groups[6].Value.Trim()))
                        {
                            pRows = proValueTable.Select("keys='" + categoryName + "' and value='" + sellPropItem.Groups[6].Value.TrimEnd(';') + "'");
                            if ((pRows != null && 0 < pRows.Length))
                            {
                                int propertyId = DataConvert.ToInt(pRows[0]["propertyId"]);
                                int proValId = DataConvert.ToInt(pRows[0]["id"]);
                                DataRow[] pars = propertyTable.Select("Id='" + propertyId + "'");
                                string proName = pars[0]["name"] != null ? pars[0]["name"].ToString() : string.Empty;
                                string proVal = pRows[0]["name"] != null ? pRows[0]["name"].ToString() : string.Empty;
                                if (this._dicCustomProperty.ContainsKey(proVal))
                                {
                                    proVal = this._dicCustomProperty[proVal];
                                }

                                sellProInfos.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, proValId, proName, proVal));
                            }
                        }
                        if (!string.IsNullOrEmpty(sellPropItem.Groups[7].Value.Trim()))
                        {
                            pRows = proValueTable.Select("keys='" + categoryName + "' and value='" + sellPropItem.Groups[7].Value.TrimEnd(';') + "'");
                            if ((pRows != null && 0 < pRows.Length))
                            {
                                int propertyId = DataConvert.ToInt(pRows[0]["propertyId"]);
                                int proValId = DataConvert.ToInt(pRows[0]["id"]);
                                DataRow[] pars = propertyTable.Select("Id='" + propertyId + "'");
                                string proName = pars[0]["name"] != null ? pars[0]["name"].ToString() : string.Empty;
                                string proVal = pRows[0]["name"] != null ? pRows[0]["name"].ToString() : string.Empty;
                                if (this._dicCustomProperty.ContainsKey(proVal))
                                {
                                    proVal = this._dicCustomProperty[proVal];
                                }

                                sellProInfos.Append(string.Format("{0}:{1}:{2}:{3}|", propertyId, proValId, proName, proVal));
                            }
                        }
                        // The last pipe is removed, so two matched pairs give P1|P2 with no
                        // trailing separator.
                        if (sellProInfos.Length > 0)
                        {
                            sellProInfos.Remove(sellProInfos.Length - 1, 1);
                        }
                        ProductSellPropertyDTO sellProDTO = new ProductSellPropertyDTO();
                        sellProDTO.itemId = productId;
                        sellProDTO.sysId = this.sysId;
                        sellProDTO.shopId = this.shopId;
                        sellProDTO.sellProInfos = sellProInfos.ToString();
                        sellProDTO.price = price;
                        sellProDTO.nums = nums;
                        // Every matched combination is saved, even one whose pairs all failed to
                        // resolve, and its quantity counts toward the total.
                        totalNum += nums;
                        // A code of :: counts as no code.
                        if (!string.IsNullOrEmpty(code) && code != "::")
                        {
                            sellProDTO.code = code;
                        }
                        this.csvService.SaveProductSellProperties(helper, sellProDTO);
                    }
                    // The summed quantities become the item's total; for example, combinations of
                    // 10 and 5 give 15. The total is written even when no combination matched,
                    // which gives 0.
                    this.csvService.UploadItemTotalNums(helper, productId, totalNum);
                }
                catch (Exception ex)
                {
                    ExceptionLog.WriteLog(ex);
                }

            }
            #endregion
        }

        #endregion

        #region 店铺类目
        /// <summary>
        /// 处理店铺类目
        /// </summary>
        /// <param name="shopSortValue"></param>
        /// <returns></returns>
        private void HandleShopSort(string shopSortValue, out string shopSortIds, out string shopSortNames)
        {
            // Both outputs are set first, so every return leaves them defined.
            shopSortIds = string.Empty;
            shopSortNames = string.Empty;
            if (string.IsNullOrEmpty(shopSortValue))
            {
                return;
            }
            // Entries are resolved from last to first, so ids and names come out in reverse order.
            // Ids are wrapped in commas and names are joined by commas; for example, entries A,B
            // resolving to ids 7 and 3 give ,3,7, with B's name first. Unknown entries are
            // skipped, and if none resolve the ids are a single comma and the names are empty.
            string retId = ",";
            string sortNames = "";
            string[] entries = shopSortValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = entries.Length - 1; i >= 0; i--)
            {
                Entity shopSortEntity = csvService.GetShopSortIdByKey(entries[i], shopId);
                if(shopSortEntity != null)
                {
                    retId += shopSortEntity.GetString("id") + ",";
                    sortNames += shopSortEntity.GetString("sortName") + ",";
                }
            }
            shopSortIds = retId;
            shopSortNames = sortNames.TrimEnd(',');
        }
        #endregion
    }
}
