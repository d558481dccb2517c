/*
 * Builds a Taobao 5.0 upload package: a CSV of product rows plus a folder of copied picture files
 * with a .tbi extension, placed beside the CSV and named after it without its extension.
 * ExportData runs as a BackgroundWorker DoWork handler. It loads the products, adds computed
 * columns and fills each row through the Handle* helpers. It then drops rows that threw, and
 * PrepareCSVData maps the remaining rows to the 45 header columns for WriteCSV. The shop defaults
 * loaded in the constructor are shared by the location fallback and HandleShipWay, and
 * DeleteTempFileAndFolder removes the folder and CSV when the export is cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;
using NetShop.Client.Model;
using NetShopEngine;
using System.Web;
using CommonUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using DataUtil;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 淘宝上传包5.0
    /// </summary>
    public class Taobao5CsvWriteController : CsvWriteController
    {
        /// <summary>
        /// Taken from the sender at the start of each ExportData call, then used for the
        /// cancellation checks and progress reports.
        /// </summary>
        BackgroundWorker bgWorker = null;
        /// <summary>
        /// Default values of the first listed shop; when null, no location, shipping-way, fee or
        /// template fallback is applied.
        /// </summary>
        ShopDefaultValueDTO defaultValueDTO = null;
        ShopService shopService;

        ExportCsvService service;

        /// <summary>
        /// When productIds is non-null it selects the products and shopIds is only used for the
        /// defaults; otherwise all products of these shops are exported.
        /// </summary>
        string[] shopIds;
        string[] productIds;
        string filePath = string.Empty;

        /// <summary>
        /// Reset to zero at the start of every export and increased once per row whose processing
        /// threw.
        /// </summary>
        int errorCount = 0;

        /// <summary>
        /// shopIds[0] is read unconditionally, so shopIds must be non-null and non-empty even when
        /// productIds is given. The path must contain a '.', because the picture folder path is
        /// derived by cutting at the last dot.
        /// </summary>
        public Taobao5CsvWriteController(string filePath, string[] shopIds, string[] productIds)
        {
            service = new ExportCsvService();

            shopService = new ShopService();


            this.shopIds = shopIds;
            this.productIds = productIds;
            this.filePath = filePath;

            defaultValueDTO = shopService.GetShopDefaultValue(CommonUtil.DataConvert.ToInt(shopIds[0]));
        }

        /// <summary>
        /// Runs on the worker thread. Each row's values are read into locals first and then
        /// overwritten in the row with their CSV-ready forms. An error in one row only drops that
        /// row, while an error anywhere else is logged and reported through the outer catch.
        /// </summary>
        public override void ExportData(object sender, DoWorkEventArgs e)
        {
            try
            {
                errorCount = 0;

                bgWorker = sender as BackgroundWorker;

                System.Data.DataTable dtProducts = null;
                if (productIds != null)
                {
                    // Ids are joined with commas, so {"5","9"} is passed as "5,9".
                    dtProducts = service.GetProductDtBySysAndPrdId((int)NetShopBusiness.ItemType.Taobao, string.Join(",", productIds));
                }
                else
                {
                    dtProducts = service.GetProductDtBySysAndShopId((int)NetShopBusiness.ItemType.Taobao, string.Join(",", shopIds));
                }

                // A null table ends the export silently, with no message and no file.
                if (dtProducts == null)
                {
                    return;
                }

                #region 扩展字段
                // These columns must exist before the loop assigns them, since PrepareCSVData
                // reads several of them by name.
                dtProducts.Columns.Add("productSortKeys");
                dtProducts.Columns.Add("keyInShop");
                dtProducts.Columns.Add("actualNewOrOld");
                dtProducts.Columns.Add("actualProvince");
                dtProducts.Columns.Add("actualCity");
                dtProducts.Columns.Add("actualSellType");
                dtProducts.Columns.Add("actualValidDate");
                dtProducts.Columns.Add("actualShipSlow");
                dtProducts.Columns.Add("actualShipFast");
                dtProducts.Columns.Add("actualShipEMS");
                dtProducts.Columns.Add("actualShipTpl");
                dtProducts.Columns.Add("actualIsTicket");
                dtProducts.Columns.Add("actualIsRepair");
                dtProducts.Columns.Add("actualIsRmd");
                dtProducts.Columns.Add("propertyValue");
                dtProducts.Columns.Add("sellProperty");
                dtProducts.Columns.Add("customProperty");
                dtProducts.Columns.Add("userInputPropIDs");
                dtProducts.Columns.Add("userInputPropValues");
                dtProducts.Columns.Add("actualOnSellDate");
                dtProducts.Columns.Add("sellerName");
                dtProducts.Columns.Add("foodSecurity");
                #endregion
                // Enum rows of this type map a stored condition value to an item name, which the
                // loop translates into the CSV condition code.
                string enumType = "xjcd";
                DataTable dtEnumItem = service.GetEnumDt(enumType, (int)NetShopBusiness.ItemType.Taobao);

                // Announces the total row count before any progress is reported against it.
                SendMessage("", dtProducts.Rows.Count, null);
                // Failed rows are only collected here and removed after the loop, because removing
                // them inside the indexed loop would shift later rows and skip one.
                List<DataRow> failedRows = new List<DataRow>();
                for (int index = 0; index < dtProducts.Rows.Count; index++)
                {
                    // Cancellation is checked before each row; the folder and CSV are deleted and
                    // the loop ends, and the later check after PrepareCSVData returns before
                    // anything is written.
                    if (bgWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        DeleteTempFileAndFolder();
                        break;
                    }
                    try
                    {
                        // Locals hold the stored values, so the comparisons below are not affected
                        // by the row being rewritten in place.
                        string itemId = dtProducts.Rows[index]["id"].ToString();
                        string spSortId = dtProducts.Rows[index]["spSortId"].ToString();

                        string newOrOld = dtProducts.Rows[index]["newOrOld"].ToString();
                        string product_location_state = dtProducts.Rows[index]["province"].ToString();
                        string product_location_city=dtProducts.Rows[index]["city"].ToString();
                        string sellType = dtProducts.Rows[index]["sellType"].ToString();
                        string spValidDay = dtProducts.Rows[index]["validDate"].ToString();
                        string shipWay = dtProducts.Rows[index]["shipWay"].ToString();
                        string isTicket = dtProducts.Rows[index]["isTicket"].ToString();
                        string isRepair = dtProducts.Rows[index]["isRepair"].ToString();
                        string isRmd = dtProducts.Rows[index]["isRmd"].ToString();
                        string useShipTpl = dtProducts.Rows[index]["useShipTpl"].ToString();
                        string shipTplId = dtProducts.Rows[index]["shipTplId"].ToString();
                        string onSell = dtProducts.Rows[index]["onSell"].ToString().Trim();
                        string onSellDate = dtProducts.Rows[index]["onSellDate"].ToString().Trim();
                        string onSellHour = dtProducts.Rows[index]["onSellHour"].ToString().Trim();
                        string onSellMin = dtProducts.Rows[index]["onSellMin"].ToString().Trim();

                        string newOrOldDesc = string.Empty;
                        #region 成色
                        // Every enum row whose trimmed value equals the stored one rewrites the
                        // cell: 全新 gives "1", 个人闲置 "2", 二手 "3" and any other name "1". When no
                        // enum row matches, the stored value is kept unchanged.
                        foreach (DataRow dr in dtEnumItem.Rows)
                        {
                            if (CommonUtil.DataConvert.ToString(dr["value"]).Trim() == newOrOld.Trim())
                            {
                                newOrOldDesc = CommonUtil.DataConvert.ToString(dr["enumitemname"]);
                                switch (newOrOldDesc)
                                {
                                    case "全新":
                                        dtProducts.Rows[index]["newOrOld"] = "1";
                                        break;
                                    case "二手":
                                        dtProducts.Rows[index]["newOrOld"] = "3";
                                        break;
                                    case "个人闲置":
                                        dtProducts.Rows[index]["newOrOld"] = "2";
                                        break;
                                    default:
                                        dtProducts.Rows[index]["newOrOld"] = "1";
                                        break;
                                }
                            }
                        }
                        #endregion

                        #region 食品专项
                        string foodSecurity = string.Empty;
                        // An empty string is stored when the product has no food safety data.
                        foodSecurity = HandleFoodSecurity(itemId);
                        dtProducts.Rows[index]["foodSecurity"] = foodSecurity;
                        #endregion

                        #region 卖家昵称
                        // The seller name comes from the "username" of the row's own shop; if no
                        // shop entity is found the column is left unset.
                        int shopId=CommonUtil.DataConvert.ToInt(dtProducts.Rows[index]["shopId"]);
                        DataUtil.Entity eb = service.GetShopEntityByShopId(shopId);
                        if (eb != null)
                        { 
                            dtProducts.Rows[index]["sellerName"] = eb.GetString("username");
                        }
                        #endregion
                        
                        //处理宝贝分类
                        if (!string.IsNullOrEmpty(spSortId))
                        {
                            // Both category strings are filled only when the product has a
                            // category id; an in-shop key of just "," is stored as empty.
                            string spSortKeys = service.GetSortKeyBySortId(spSortId, (int)NetShopBusiness.ItemType.Taobao);
                            dtProducts.Rows[index]["productSortKeys"] = spSortKeys;

                            string keyInShop = service.GetKeyInshopByPrdId(itemId, (int)NetShopBusiness.ItemType.Taobao);
                            dtProducts.Rows[index]["keyInShop"] = (keyInShop == "," ? "" : keyInShop);
                        }

                        // Publish state "0" and "1" both become "1", "1" also gets a start time,
                        // "2" stays "2", and any other value is written back unchanged.
                        if (onSell.Trim() == "0")
                        {
                            onSell = "1";    //立即发布
                        }
                        else if (onSell.Trim() == "1")
                        {
                            onSell = "1";    //定时发布
                            // The date part is normalised first and the hour and minute are
                            // appended unpadded; reparsing then pads them, so hour "9" and minute
                            // "5" end as 09:05:00.
                            string dateTimes = CommonUtil.DataConvert.ToDateTime(onSellDate).ToString("yyyy-MM-dd") + " " + onSellHour + ":" + onSellMin + ":00";
                            dateTimes = (CommonUtil.DataConvert.ToDateTime(dateTimes)).ToString("yyyy-MM-dd HH:mm:ss").Replace("/", "-");
                            dtProducts.Rows[index]["actualOnSellDate"] = dateTimes;
                        }
                        else if (onSell.Trim() == "2") //放入仓库
                        {
                            onSell = "2";
                        }
                        dtProducts.Rows[index]["onSell"] = onSell;

                        string actualShipSlow = string.Empty;
                        string actualShipFast = string.Empty;
                        string actualShipEMS = string.Empty;
                        string actualShipTpl = string.Empty;
                        // Shipping fees are read from the row's own columns; the returned code and
                        // the four out values replace the row's shipping data.
                        shipWay = HandleShipWay(dtProducts.Rows[index]["shipSlow"].ToString(), dtProducts.Rows[index]["shipFast"].ToString(), dtProducts.Rows[index]["shipEMS"].ToString(), shipWay, useShipTpl, shipTplId, out actualShipSlow, out actualShipFast, out actualShipEMS, out actualShipTpl);
                        
                        dtProducts.Rows[index]["actualShipSlow"] = actualShipSlow;
                        dtProducts.Rows[index]["actualShipFast"] = actualShipFast;
                        dtProducts.Rows[index]["actualShipEMS"] = actualShipEMS;
                        dtProducts.Rows[index]["actualShipTpl"] = actualShipTpl;
                        dtProducts.Rows[index]["shipWay"] = shipWay;

                        // Only an empty province or city is replaced by the shop default;
                        // non-empty ones are kept.
                        if (defaultValueDTO != null)
                        {
                            string province = dtProducts.Rows[index]["province"].ToString();
                            string city = dtProducts.Rows[index]["city"].ToString();
                            if (string.IsNullOrEmpty(province))
                            {
                                dtProducts.Rows[index]["province"] = defaultValueDTO.province;
                            }
                            if (string.IsNullOrEmpty(city))
                            {
                                dtProducts.Rows[index]["city"] = defaultValueDTO.city;
                            }
                        }
                        
                        dtProducts.Rows[index]["sellProperty"] = HandleSellProperty(itemId);

                        string propertyValue = "";
                        string userInputPropIDs = ",";
                        string userInputPropValues = "";

                        // The out values fully replace the initial values set just above.
                        HandleProperty(itemId, out propertyValue, out userInputPropIDs, out userInputPropValues);

                        dtProducts.Rows[index]["propertyValue"] = propertyValue;
                        dtProducts.Rows[index]["userInputPropIDs"] = userInputPropIDs;
                        dtProducts.Rows[index]["userInputPropValues"] = userInputPropValues;

                        #region 图片

                        // Besides returning the picture string, this copies the picture files into
                        // the package folder.
                        dtProducts.Rows[index]["photo"] = HandlePhoto(itemId);

                        #endregion
                        
                        dtProducts.Rows[index]["customProperty"] = HandleCustomPropertyName(itemId);
                    }
                    catch (Exception ex)
                    {
                        // The failed row is logged, counted and later removed from the table, so
                        // it is not written to the CSV. It also gets no progress report.
                        ExceptionLog.WriteLog("在导出商品“" + dtProducts.Rows[index]["name"] + "”时出错：" + ex.Message);
                        errorCount++;
                        failedRows.Add(dtProducts.Rows[index]);
                        continue;
                    }
                    // Reached only by rows that did not throw, so failed rows leave a gap in the
                    // reported positions.
                    bgWorker.ReportProgress(index + 1);
                }
                // After this, only rows processed without a caught error remain in the table.
                foreach (DataRow failedRow in failedRows)
                {
                    dtProducts.Rows.Remove(failedRow);
                }

                // With no rows left no CSV is written, yet the success message is still sent with
                // a count of 0.
                if (dtProducts.Rows.Count > 0)
                {
                    // PrepareCSVData returns null when it throws, and that null is passed on as
                    // the output data.
                    List<string[]> outputData = PrepareCSVData(dtProducts);
                    if (bgWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    WriteCSV(true,1 , filePath, outputData, 24);
                }

                // Reports how many rows were processed without a caught error, the rows left after
                // failed rows were removed.
                SendMessage("导出成功", -1, dtProducts.Rows.Count.ToString());
            }
            catch (Exception ex)
            {
                // Logs the error and reports its message together with a count of "0".
                ExceptionLog.WriteLog(ex);
                SendMessage(ex.Message, -1, "0");
            }
        }

        /// <summary>
        /// Emits the header first, then one array per row with the same length as the header, so
        /// each index below must stay aligned with the header position of the same name. On any
        /// exception it logs and returns null instead of a partial list.
        /// </summary>
        protected override List<string[]> PrepareCSVData(DataTable dtProducts)
        {
            try
            {
                List<string[]> outputCsv = new List<string[]>();
                // The 45 column names whose order fixes the index of every value written below.
                string[] header = { "宝贝名称", "宝贝类目", "店铺类目", "新旧程度", "省", "城市", "出售方式", "宝贝价格", "加价幅度", "宝贝数量", "有效期", "运费承担", "平邮", "EMS", "快递", "发票", "保修", "放入仓库", "橱窗推荐", "开始时间", "宝贝描述", "宝贝属性", "邮费模版ID", "会员打折", "修改时间", "上传状态", "图片状态", "返点比例", "新图片", "视频", "销售属性组合", "用户输入ID串", "用户输入名-值对", "商家编码", "销售属性别名", "代充类型", "数字ID", "本地ID", "宝贝分类", "账户名称", "宝贝状态", "食品专项", "库存计数", "物流体积", "物流重量" };
                int headerCount = header.Length;
                outputCsv.Add(header);

                for (int x = 0; x < dtProducts.Rows.Count; x++)
                {
                    DataRow row = dtProducts.Rows[x];
                    string[] line = new string[headerCount];
                    line[0] = ConvertCell(row["name"].ToString());
                    line[1] = row["productSortKeys"].ToString();
                    line[2] = ConvertCell(row["keyInShop"].ToString());
                    line[3] = row["newOrOld"].ToString().Trim();
                    line[4] = ConvertCell(row["province"].ToString());
                    line[5] = ConvertCell(row["city"].ToString());
                    // Sale type "b" is written as "1" and anything else, including empty, as "2".
                    line[6] = CommonUtil.DataConvert.ToString(row["sellType"]).Trim() == "b" ? "1" : "2";
                    line[7] = row["price"].ToString();
                    line[8] = row["priceRise"].ToString();
                    line[9] = row["nums"].ToString();
                    line[10] = row["validDate"].ToString().Trim();
                    line[11] = row["shipWay"].ToString().Trim();
                    line[12] = row["actualShipSlow"].ToString();
                    // EMS comes before express here because the header order is 平邮, EMS, 快递, the
                    // reverse of the row's column order.
                    line[13] = row["actualShipEMS"].ToString();
                    line[14] = row["actualShipFast"].ToString();
                    line[15] = row["isTicket"].ToString().Trim();
                    line[16] = row["isRepair"].ToString().Trim();
                    line[17] = row["onSell"].ToString();
                    if (row["isRmd"] == null)
                    {
                        line[18] = "0";
                    }
                    else
                    {
                        // The stored value is lowercased, read as a boolean and written out in its
                        // integer form.
                        line[18] = CommonUtil.DataConvert.ToInt(CommonUtil.DataConvert.ToBoolean(row["isRmd"].ToString().ToLower())).ToString();
                    }

                    line[19] = ConvertCell(row["actualOnSellDate"].ToString());
                    line[20] = ConvertToSaveCell(row["content"].ToString());
                    line[21] = ConvertCell(row["propertyValue"].ToString());
                    line[22] = row["actualShipTpl"].ToString();
                    // A true discount flag gives "1"; anything else gives "0".
                    line[23] = CommonUtil.DataConvert.ToBoolean(row["discount"]) ? "1" : "0";
                    // Columns 24 and 29 hold a literal pair of double quotes, not an empty value.
                    line[24] = "\"\"";
                    line[25] = "200";
                    line[26] = "";
                    line[27] = "0";
                    line[28] = ConvertCell(row["photo"].ToString());
                    line[29] = "\"\"";
                    line[30] = ConvertCell(row["sellProperty"].ToString());
                    line[31] = ConvertCell(row["userInputPropIDs"].ToString());
                    line[32] = ConvertCell(row["userInputPropValues"].ToString());
                    line[33] = ConvertCell(row["code"].ToString());
                    line[34] = ConvertCell(row["customProperty"].ToString());
                    line[35] = "0";
                    line[36] = row["onLineKey"].ToString();
                    line[37] = "0";
                    line[38] = "";
                    line[39] = CommonUtil.DataConvert.ToString(row["sellername"]);
                    line[40] = "0";
                    line[41] = ConvertCell(CommonUtil.DataConvert.ToString(row["foodSecurity"]));
                    line[42] = row["subStock"].ToString();
                    line[43] = row["size"].ToString();
                    line[44] = row["weight"].ToString();

                    outputCsv.Add(line);
                }
                return outputCsv;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// The folder path is the CSV path cut at its last dot plus a backslash, so "out\pkg.csv"
        /// gives "out\pkg\"; the folder is deleted recursively before the CSV itself.
        /// </summary>
        protected override void DeleteTempFileAndFolder()
        {
            string path = filePath.Substring(0, filePath.LastIndexOf(".")) + "\\";
            if (Directory.Exists(path))
            {
                Directory.Delete(path,true);
            }
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Maps the stored shipping way to the CSV code and fills the fee or template outputs, all
        /// of which default to "0". For example, way "1", an empty template flag, a shop default
        /// flag of false, an empty slow fee and a default slow fee of 10 give actualShipSlow "10"
        /// and a return value of "2".
        /// </summary>
        private string HandleShipWay(string shipSlow, string shipFast, string shipEMS,
            string shipWay, string useShipTpl, string shipTplId,
            out string actualShipSlow, out string actualShipFast,
            out string actualShipEMS, out string actualShipTpl)
        {
            actualShipSlow = "0";
            actualShipFast = "0";
            actualShipEMS = "0";
            actualShipTpl = "0";

            // An empty way first falls back to the shop default; if it is still empty, "" is
            // returned and all outputs stay "0".
            if (defaultValueDTO != null && string.IsNullOrEmpty(shipWay))//店铺默认运费模板
            {
                shipWay = CommonUtil.DataConvert.ToString(defaultValueDTO.shipWay);
            }

            if (string.IsNullOrEmpty(shipWay))
            {
                return "";
            }

            switch (shipWay.Trim())
            {
                case "1"://自定义运费
                    // An empty template flag falls back to the shop default before being read as a
                    // boolean.
                    if (defaultValueDTO != null && string.IsNullOrEmpty(useShipTpl))//店铺默认运费模板
                    {
                        useShipTpl = defaultValueDTO.useShipTpl;
                    }
                    bool useShipTplBool = CommonUtil.DataConvert.ToBoolean(useShipTpl);   //商品使用运费模版
                    if (useShipTplBool == false)       //不使用运费模版
                    {
                        // Product fees are copied as they are, and only the empty ones are
                        // replaced by the shop defaults converted through ToDecimal.
                        actualShipSlow = shipSlow; //平邮运费
                        actualShipFast = shipFast;   //快递运费
                        actualShipEMS = shipEMS;    //EMS运费
                        if (defaultValueDTO != null)
                        {
                            if (string.IsNullOrEmpty(shipSlow))
                            {
                                actualShipSlow = CommonUtil.DataConvert.ToDecimal(defaultValueDTO.shipSlow).ToString();
                            }
                            if (string.IsNullOrEmpty(shipFast))
                            {
                                actualShipFast = CommonUtil.DataConvert.ToDecimal(defaultValueDTO.shipFast).ToString();
                            }
                            if (string.IsNullOrEmpty(shipEMS))
                            {
                                actualShipEMS = CommonUtil.DataConvert.ToDecimal(defaultValueDTO.shipEMS).ToString();
                            }
                        }
                    }
                    else if (useShipTplBool == true)//使用运费模版
                    {
                        // The stored template id is turned into a template code, and only when
                        // that code is empty is the shop default template id looked up instead.
                        shipTplId = service.GetShipTplCodeById(shipTplId);
                        actualShipTpl = shipTplId;
                        if (defaultValueDTO != null)    //店铺默认运费模板
                        {
                            if (string.IsNullOrEmpty(shipTplId))
                            {
                                shipTplId = CommonUtil.DataConvert.ToString(defaultValueDTO.shipTplId);
                                shipTplId = service.GetShipTplCodeById(shipTplId);
                                actualShipTpl = shipTplId;
                            }
                        }
                    }
                    // Both branches of custom shipping return "2", while stored way "2" returns
                    // "1" and any other value is returned untrimmed.
                    shipWay = "2";
                    break;
                case "2":
                    shipWay = "1";
                    break;
                default:
                    break;
            }
            return shipWay;
        }

        /// <summary>
        /// 商品销售属性
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        private string HandleSellProperty(string itemId)
        {
            // Each sales-property row adds "price:nums:code:" followed by one name and ";" for
            // every '|'-separated "pid:valueId" pair, looked up by valueId. For example price 10,
            // nums 3, code A1 and "p1:v1|p2:v2" give "10:3:A1:" plus the names of v1 and v2, each
            // followed by ";". A pair without ':' throws, which makes ExportData drop the product.
            System.Data.DataTable dtSellPro = service.GetSellPropByPrdId(itemId, (int)NetShopBusiness.ItemType.Taobao);
            string sellProperty = "";
            for (int i = 0; i < dtSellPro.Rows.Count; i++)
            {
                string sellProInfos = dtSellPro.Rows[i]["sellProInfos"] == null ? "" : dtSellPro.Rows[i]["sellProInfos"].ToString();
                string price = dtSellPro.Rows[i]["price"] == null ? "" : dtSellPro.Rows[i]["price"].ToString();
                string nums = dtSellPro.Rows[i]["nums"] == null ? "" : dtSellPro.Rows[i]["nums"].ToString();
                string code = dtSellPro.Rows[i]["code"] == null ? "" : dtSellPro.Rows[i]["code"].ToString();
                sellProperty += price + ":" + nums + ":" + code + ":";

                if (!string.IsNullOrEmpty(sellProInfos))
                {
                    string[] eachSellPros = sellProInfos.Split('|');
                    foreach (string eachSellPro in eachSellPros)
                    {
                        string[] pidValue = eachSellPro.Split(':');
                        string propValueName = service.GetPropValueById(pidValue[1]);
                        sellProperty += propValueName + ";";
                    }
                }
            }

            return sellProperty;
        }

        /// <summary>
        /// Each non-empty field is appended as "key:value;", with dates formatted as yyyy-MM-dd,
        /// and trailing ';' is trimmed after each row. For example contact "X" and period "12" give
        /// "contact:X;period:12".
        /// </summary>
        private string HandleFoodSecurity(string itemId)
        {
            string foodSecurity = string.Empty;
            System.Data.DataTable dt = service.GetFoodSecurityByPrdId(itemId, (int)NetShopBusiness.ItemType.Taobao);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (!string.IsNullOrEmpty(dt.Rows[i]["contact"].ToString()))
                { 
                    foodSecurity += "contact:" + dt.Rows[i]["contact"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["designCode"].ToString()))
                {
                    foodSecurity += "design_code:" + dt.Rows[i]["designCode"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["factory"].ToString()))
                {
                    foodSecurity += "factory:" + dt.Rows[i]["factory"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["factorySite"].ToString()))
                {
                    foodSecurity += "factory_site:" + dt.Rows[i]["factorySite"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["foodAdditive"].ToString()))
                {
                    foodSecurity += "food_additive:" + dt.Rows[i]["foodAdditive"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["mix"].ToString()))
                {
                    foodSecurity += "mix:" + dt.Rows[i]["mix"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["period"].ToString()))
                {
                    foodSecurity += "period:" + dt.Rows[i]["period"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["planStorage"].ToString()))
                {
                    foodSecurity += "plan_storage:" + dt.Rows[i]["planStorage"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(dt.Rows[i]["prdLicenseNo"].ToString()))
                {
                    foodSecurity += "prd_license_no:" + dt.Rows[i]["prdLicenseNo"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(CommonUtil.DataConvert.ToString(dt.Rows[i]["productDateEnd"])))
                {
                    foodSecurity += "product_date_end:" + CommonUtil.DataConvert.ToDateTime(dt.Rows[i]["productDateEnd"]).ToString("yyyy-MM-dd") + ";";
                }
                if (!string.IsNullOrEmpty(CommonUtil.DataConvert.ToString(dt.Rows[i]["productDateStart"])))
                {
                    foodSecurity += "product_date_start:" + CommonUtil.DataConvert.ToDateTime(dt.Rows[i]["productDateStart"]).ToString("yyyy-MM-dd") + ";";
                }
                if (!string.IsNullOrEmpty(CommonUtil.DataConvert.ToString(dt.Rows[i]["stockDateEnd"])))
                {
                    foodSecurity += "stock_date_end:" + CommonUtil.DataConvert.ToDateTime(dt.Rows[i]["stockDateEnd"]).ToString("yyyy-MM-dd") + ";";
                }
                if (!string.IsNullOrEmpty(CommonUtil.DataConvert.ToString(dt.Rows[i]["stockDateStart"])))
                {
                    foodSecurity += "stock_date_start:" + CommonUtil.DataConvert.ToDateTime(dt.Rows[i]["stockDateStart"]).ToString("yyyy-MM-dd") + ";";
                }

                if (!string.IsNullOrEmpty(dt.Rows[i]["supplier"].ToString()))
                {
                    foodSecurity += "supplier:" + dt.Rows[i]["supplier"].ToString() + ";";
                }
                if (!string.IsNullOrEmpty(foodSecurity))
                {
                    foodSecurity = foodSecurity.TrimEnd(';');
                }
            }
            return foodSecurity;
        }

        /// <summary>
        /// 处理商品的基础属性
        /// </summary>
        /// <param name="itemId">商品ID</param>
        /// <param name="propertyValue">商品基础属性值列表</param>
        /// <param name="userInputPropIDs">商品基础属性用户输入ID列表</param>
        /// <param name="userInputPropValues">商品基础属性用户输入Value列表</param>
        private void HandleProperty(string itemId, out string propertyValue,
            out string userInputPropIDs, out string userInputPropValues)
        {
            // Splits the item's properties into three outputs. Select-type values go to
            // propertyValue, while input-type values (valueType 2 or 3) that are not sales
            // properties become user-input IDs and values. The result depends on input order,
            // because the ancestor lookup only finds entries already stored in hash.
            propertyValue = "";
            userInputPropIDs = string.Empty;
            userInputPropValues = "";

            IList<EntityCustom> properties = service.GetPropertyByPrdId(itemId);
            // Keyed by pid; the first entity with a given pid is kept and later duplicates are
            // ignored.
            Dictionary<string, EntityCustom> hash = new Dictionary<string, EntityCustom>();
            // Holds level-2-and-deeper input entries in order, so the merge test below compares
            // the two most recent ones.
            IList<EntityCustom> propValueList = new List<EntityCustom>();
            foreach (EntityCustom eb in properties)
            {
                // Entries with a null valueType or keys are skipped and not stored in hash.
                if (eb["valueType"] != null && eb["keys"] != null)
                {
                    string pid = eb["pid"].ToString();
                    string valueType = eb["valueType"].ToString();
                    string keys = eb["keys"].ToString();
                    string parentId = eb["parentId"].ToString();
                    string levels = eb["levels"].ToString();
                    string parentPropertyValue = eb["parentPropertyValue"] == null ? "" : eb["parentPropertyValue"].ToString();
                    if (valueType == "2" || valueType == "3")//输入型
                    {
                        if (CommonUtil.DataConvert.ToInt(eb["issellpro"]) == 1)
                        {
                            continue;
                        }

                        string userInputPropValueName = eb["value"].ToString();
                        if (CommonUtil.DataConvert.ToInt(levels) >= 2)//三级属性
                        {
                            string parentPropStr = "";
                            // For nested entries whose keys have no ':', the parent property value
                            // takes their place.
                            if (parentId != "0" && keys.IndexOf(":") == -1 && !string.IsNullOrEmpty(parentPropertyValue))
                            {
                                keys = parentPropertyValue;
                            }
                            IList<EntityCustom> allParents = service.GetPropertyAllTopLevelProperty(pid);
                            EntityCustom firstLevelParent = null;
                            // Ancestors are walked from the end of the list to the start, and only
                            // those already seen in this item are used.
                            for (int i = allParents.Count - 1; i >= 0; i--)
                            {
                                firstLevelParent = allParents[i];
                                string pPid = firstLevelParent.GetString("id");
                                if (hash.ContainsKey(pPid))
                                {
                                    EntityCustom parentEb = hash[pPid];
                                    if (parentEb.GetInt("valueType") == 0)
                                    {
                                        if (parentEb.GetInt("parentId") == 0)
                                        {
                                            // A select-type top-level ancestor supplies the keys,
                                            // and for levels above 2 its name is also added to the
                                            // prefix.
                                            keys = parentEb.GetString("keys");
                                            if (CommonUtil.DataConvert.ToInt(levels) > 2 ||
                                                (parentEb.GetString("name") == "其他" && parentEb.GetString("name") == "其它"))
                                            {
                                                parentPropStr += parentEb.GetString("name") + ";";
                                            }
                                        }
                                        else
                                        {
                                            // A nested select-type ancestor adds "pname;name;"
                                            // unless its name is 其他 or 其它.
                                            string name = parentEb.GetString("name");
                                            if (name != "其他" && name != "其它")
                                            {
                                                parentPropStr += parentEb.GetString("pname") + ";" + name + ";";
                                            }
                                        }
                                    }
                                }
                            }

                            // The test uses the entry's own original keys; only keys other than
                            // "20000" get the property name as a prefix.
                            if (eb["keys"].ToString() != "20000")
                            {
                                userInputPropValueName = eb.GetString("pname") + ";" + userInputPropValueName;
                            }

                            userInputPropValueName = parentPropStr + userInputPropValueName;
                            propValueList.Add(eb);
                        }

                        // When two consecutive nested input entries share a parentId, the trailing
                        // comma is removed and the value is appended after ';' within the same
                        // item, and no new ID is added.
                        if (CommonUtil.DataConvert.ToInt(levels) >= 2 && propValueList.Count >= 2 && propValueList[propValueList.Count - 1].GetInt("parentId") == propValueList[propValueList.Count - 2].GetInt("parentId"))
                        {
                            userInputPropValues = userInputPropValues.TrimEnd(',');
                            userInputPropValues = userInputPropValues + ";" + userInputPropValueName + ",";
                        }
                        else
                        {
                            // Only the part before the first ':' becomes the ID, so keys
                            // "20000:123" add "20000".
                            string[] keys4 = keys.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                            if (keys4.Length > 1)
                            {
                                keys = keys4[0];
                            }
                            if (!string.IsNullOrEmpty(keys))
                            {
                                userInputPropIDs = userInputPropIDs + keys + ",";
                            }
                            userInputPropValues = userInputPropValues + userInputPropValueName + ",";
                        }
                    }
                    else//单选多选
                    {
                        // Select-type values are separated by ';' rather than ','.
                        propertyValue += eb["value"].ToString() + ";";
                    }
                    if (!hash.ContainsKey(pid))
                    {
                        hash.Add(pid, eb);
                    }
                }
            }
            // Only commas are trimmed here, so any trailing ';' in propertyValue remains.
            propertyValue = propertyValue.Trim(',');
            userInputPropIDs = userInputPropIDs.TrimEnd(',');
            userInputPropValues = userInputPropValues.TrimEnd(',');
        }

        /// <summary>
        /// Each custom property that has keys or a parent property value becomes "keys:name;", and
        /// the outer ';' are trimmed at the end. For example keys "1627207:-1001" and name "Red"
        /// give "1627207:-1001:Red".
        /// </summary>
        private string HandleCustomPropertyName(string itemId)
        {
            IList<EntityCustom> customProps = service.GetCustomPropByPrdId(itemId);
            string customProperty = "";
            for (int i = 0; i < customProps.Count; i++)
            {
                string id = customProps[i]["id"].ToString();

                string propName = customProps[i]["name"] == null ? "" : customProps[i]["name"].ToString();
                if (customProps[i]["keys"] != null || customProps[i]["parentPropertyValue"] != null)
                {
                    string parentPropertyValue = customProps[i]["parentPropertyValue"] == null ? "" : customProps[i]["parentPropertyValue"].ToString();
                    // If keys is null, an empty string is used and parentPropertyValue takes its
                    // place.
                    string keys = customProps[i]["keys"] == null ? "" : customProps[i]["keys"].ToString();
                    // The parent property value replaces keys only when keys has no ':'.
                    if (keys.IndexOf(":") == -1 && !string.IsNullOrEmpty(parentPropertyValue))
                    {
                        keys = parentPropertyValue;
                    }
                    customProperty += keys + ":" + propName + ";";
                }
            }

            customProperty = customProperty.Trim(';');

            return customProperty;
        }

        /// <summary>
        /// 处理宝贝图片，包括自定义颜色图片
        /// </summary>
        /// <param name="itemId">宝贝ID</param>
        /// <returns>[颜色:顺序号:pid:valueId;]</returns>
        private string HandlePhoto(string itemId)
        {
            //宝贝图片
            string photo = "";
            // Running ordinal for the main pictures, increased once per picture added.
            int index = 0;
            // Returns the stored local paths of all pictures of the item.
            IList<EntityCustom> imageList = DbUtil.FindBySql("select localpath from sp_pictures where itemid={0}", itemId);
            foreach (EntityCustom itemimageEb in imageList)
            {
                string localPath = itemimageEb.GetString("localpath");
                int lastIndex = localPath.LastIndexOf("\\");
                // Paths without a backslash are skipped entirely, with no entry and no copy.
                if (lastIndex != -1)
                {
                    string fileName = localPath.Substring(lastIndex + 1);

                    string extension = Path.GetExtension(fileName);

                    if (fileName.LastIndexOf(".") != -1)
                    {
                        fileName = fileName.Substring(0, fileName.LastIndexOf("."));
                    }
                    // Entries use type 1 and the ordinal, so the first picture "img\abc.jpg" gives
                    // "abc:1:0:|;".
                    photo += fileName + ":1:" + index++ + ":|;";

                    // Stored paths are relative to the application's domain directory.
                    string oldFile = AppConfig.CurrentDomainDirectory + localPath;
                    //移动图片
                    string folderPath = filePath.Replace(Path.GetExtension(filePath), "");

                    Directory.CreateDirectory(folderPath);
                    string newFile = (folderPath.EndsWith("\\") ? folderPath : folderPath + "\\") + fileName + ".tbi";

                    // A missing source file still keeps its entry in the string; an existing
                    // target with the same name is overwritten.
                    if (File.Exists(oldFile))
                    {
                        File.Copy(oldFile, newFile, true);
                    }
                }
            }

            //自定义颜色图片
            IList<EntityCustom> colors = service.GetCustomColorByPrdId(itemId);
            string color = "";
            for (int i = 0; i < colors.Count; i++)
            {
                string id = colors[i]["id"].ToString();

                // For custom colour pictures the URL-decoded name is used as the local picture
                // path.
                string localPath = colors[i]["name"] == null ? "" : HttpUtility.UrlDecode(colors[i]["name"].ToString());
                
                string keys = colors[i]["keys"] == null ? "" : colors[i]["keys"].ToString();

                string parentPropertyValue = colors[i]["parentPropertyValue"] == null ? "" : colors[i]["parentPropertyValue"].ToString();

                // As with custom properties, keys without ':' are replaced by the parent property
                // value.
                if (keys.IndexOf(":") == -1 && !string.IsNullOrEmpty(parentPropertyValue))
                {
                    keys = parentPropertyValue;
                }

                int lastIndex = localPath.LastIndexOf("\\");
                if (lastIndex != -1)
                {
                    string fileName = localPath.Substring(lastIndex + 1);

                    string extension = Path.GetExtension(fileName);

                    if (fileName.LastIndexOf(".") != -1)
                    {
                        fileName = fileName.Substring(0, fileName.LastIndexOf("."));
                    }
                    // Colour entries use type 2, ordinal 0 and the property keys, for example
                    // "red:2:0:1627207:28320|;".
                    color += fileName + ":2:0:" + keys + "|;";

                    //移动图片
                    string folderPath = filePath.Substring(0, filePath.LastIndexOf(".")) + "\\";
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    string oldFile = AppConfig.CurrentDomainDirectory + localPath;
                    string newFile = (folderPath.EndsWith("\\") ? folderPath : folderPath + "\\") + fileName + ".tbi";

                    if (File.Exists(oldFile))
                    {
                        File.Copy(oldFile, newFile, true);
                    }
                }
            }

            // The folder is created even when the item has no pictures.
            string folderPath2 = filePath.Replace(Path.GetExtension(filePath), "");
            if (!Directory.Exists(folderPath2))
            {
                Directory.CreateDirectory(folderPath2);
            }

            // Main pictures come first, followed by the custom colour pictures.
            return photo + color;
        }
    }
}
