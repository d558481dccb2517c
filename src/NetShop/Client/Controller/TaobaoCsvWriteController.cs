/*
 * Exports selected Taobao products to a Taobao import CSV plus a sibling folder of picture files,
 * running as a BackgroundWorker DoWork handler. ExportData loads product rows by product ids, or
 * by shop ids when those are null, and adds working columns. It then rewrites each row through the
 * helper methods, which read the service and the shop defaults loaded in the constructor. Rows
 * that throw are logged, counted and dropped. PrepareCSVData maps the remaining rows onto a fixed
 * 48-column layout and WriteCSV writes them out. HandlePhoto copies pictures into the folder that
 * DeleteTempFileAndFolder removes on cancel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using NetShop.Client.DTO;
using CommonUtil;
using NetShop.Client.Service;
using DataUtil;
using NetShopEngine;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 类名：TaobaoCsvWriteController<br/>
    /// </summary>
    public class TaobaoCsvWriteController : CsvWriteController
    {
        /// <summary>
        /// 在UI线程类定义的一个后台工作的类，用于控制后台工作是否被异常断开
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWorker;

        /// <summary>
        /// Defaults of the first shop in shopIds; when null, no province, city, shipping or
        /// template fallbacks are applied anywhere in the export.
        /// </summary>
        private ShopDefaultValueDTO defaultValueDTO;

        /// <summary>
        /// Target CSV path. The picture folder is derived from it by dropping the extension, so it
        /// must contain a dot.
        /// </summary>
        private string filePath = string.Empty;

        private NetShop.Client.Service.ShopService shopService;

        /// <summary>
        /// 声明一个ExportCsvService类的类属性实例
        /// </summary>
        private ExportCsvService service;
        private string[] shopIds;
        private string[] productIds;
        /// <summary>
        /// Reset to zero at the start of each export and incremented once for each row that throws.
        /// </summary>
        private int errorCount;

        /// <summary>
        /// Passed to WriteCSV as its field count; PrepareCSVData itself builds rows of 48 cells.
        /// </summary>
        private const int fieldCount = 24;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="shopIds"></param>
        /// <param name="productIds"></param>
        public TaobaoCsvWriteController(string filePath, string[] shopIds, string[] productIds)
        {
            this.service = new ExportCsvService();
            this.shopService = new ShopService();
            this.shopIds = shopIds;
            this.productIds = productIds;
            this.filePath = filePath;

            // Defaults are read once, from shopIds[0] only, so shopIds must hold at least one
            // entry even when exporting by product ids. Every other shop in the list shares these
            // defaults.
            defaultValueDTO = this.shopService.GetShopDefaultValue(DataConvert.ToInt(shopIds[0]));
        }

        /// <summary>
        /// 获取商品数据并写入Csv文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void ExportData(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                this.errorCount = 0;
                // The sender is expected to be the BackgroundWorker running this method; its
                // CancellationPending and ReportProgress are used throughout.
                this.bgWorker = sender as System.ComponentModel.BackgroundWorker;

                DataTable dtProducts = null;
                // 根据选择的商品查询商品
                if (productIds != null)
                {
                    // Explicit product ids take precedence; shop ids are used only when productIds
                    // is null, not when it is empty.
                    dtProducts = this.service.GetProductDtBySysAndPrdId((int)SysId.SellOnTaobao, string.Join(",", productIds));
                }
                else
                {
                    dtProducts = this.service.GetProductDtBySysAndShopId((int)SysId.SellOnTaobao, string.Join(",", shopIds));
                }

                if (dtProducts == null)
                {
                    // A null table ends the export without either closing SendMessage call below.
                    return;
                }
                #region DataTable 附加列
                // Working columns are added before the loop so each row can hold its derived
                // values. PrepareCSVData reads productSortKeys, keyInShop, the actualShip columns,
                // propertyValue, sellProperty, customProperty, the userInput columns and
                // actualOnSellDate from them.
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
                #endregion

                // 遍历每一个商品, 并补充必要的字段否则淘宝CSV导入文件会报错
                string xjcdKey = "xjcd";

                //附加枚举的文字列
                DataTable dtXjcd = this.service.GetEnumDt(xjcdKey, (int)SysId.SellOnTaobao);
                // The total row count is sent before processing starts; the closing message passes
                // -1 in the same position.
                this.SendMessage(string.Empty, dtProducts.Rows.Count, null);
                // Failed rows are collected and removed only after the loop, because removing them
                // inside the indexed loop would shift later rows and skip one.
                List<DataRow> failedRows = new List<DataRow>();
                for (int i = 0; i < dtProducts.Rows.Count; i++)
                {
                    // Cancellation is checked once per row, before work on that row starts. A
                    // cancelled run deletes the picture folder and the CSV, then leaves the loop.
                    if (this.bgWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        this.DeleteTempFileAndFolder();
                        break;
                    }
                    try
                    {
                        string prdId = dtProducts.Rows[i]["id"].ToString();
                        string spSortId = dtProducts.Rows[i]["spSortId"].ToString();
                        string newOrOldKey = dtProducts.Rows[i]["newOrOld"].ToString();
                        string province = dtProducts.Rows[i]["province"].ToString();
                        string city = dtProducts.Rows[i]["city"].ToString();
                        string sellType = dtProducts.Rows[i]["sellType"].ToString();
                        string validDate = dtProducts.Rows[i]["validDate"].ToString();
                        string shipWay = dtProducts.Rows[i]["shipWay"].ToString();
                        string isTicket = dtProducts.Rows[i]["isTicket"].ToString();
                        string isRepair = dtProducts.Rows[i]["isRepair"].ToString();
                        string isRmd = dtProducts.Rows[i]["isRmd"].ToString();
                        string useShipTpl = dtProducts.Rows[i]["useShipTpl"].ToString();
                        string shipTplId = dtProducts.Rows[i]["shipTplId"].ToString();
                        string onSell = dtProducts.Rows[i]["onSell"].ToString().Trim();
                        string onSellDate = dtProducts.Rows[i]["onSellDate"].ToString().Trim();
                        string onSellHour = dtProducts.Rows[i]["onSellHour"].ToString().Trim();
                        string onSellMin = dtProducts.Rows[i]["onSellMin"].ToString().Trim();
                        string newOrOld = string.Empty;
                        #region xjcd枚举值的替换
                        // Each xjcd row whose value equals the row's newOrOld key rewrites
                        // newOrOld to a code based on the enum item name: "全新" gives "0", "二手"
                        // gives "1", "个人闲置" gives "2", and any other name gives "0". With no
                        // matching row, the original key stays in the cell.
                        foreach (DataRow dr in dtXjcd.Rows)
                        {
                            if (DataConvert.ToString(dr["value"]).Trim() == newOrOldKey.Trim())
                            {
                                newOrOld = DataConvert.ToString(dr["enumitemname"]);
                                switch (newOrOld)
                                {
                                    case "全新":
                                        dtProducts.Rows[i]["newOrOld"] = "0";
                                        break;
                                    case "二手":
                                        dtProducts.Rows[i]["newOrOld"] = "1";
                                        break;
                                    case "个人闲置":
                                        dtProducts.Rows[i]["newOrOld"] = "2";
                                        break;
                                    default:
                                        dtProducts.Rows[i]["newOrOld"] = "0";
                                        break;
                                }
                            }
                        }
                        #endregion xjcd枚举值的替换

                        #region 商品类目
                        // Category paths are looked up only when the product has a spSortId;
                        // otherwise productSortKeys and keyInShop stay empty.
                        if (!string.IsNullOrEmpty(spSortId))
                        {
                            //根据类目Id查询商品类目根ID路径
                            string sortKey = this.service.GetSortKeyBySortId(spSortId, (int)SysId.SellOnTaobao);
                            dtProducts.Rows[i]["productSortKeys"] = sortKey;

                            // 获取宝贝类目
                            string keyInShop = this.service.GetKeyInshopByPrdId(prdId, (int)SysId.SellOnTaobao);
                            // A result of just "," is stored as empty; any other value is stored
                            // as is, with its leading and trailing commas.
                            dtProducts.Rows[i]["keyInShop"] = keyInShop == "," ? "" : keyInShop; // 格式如: ,5888566,5156180,
                        }
                        #endregion

                        #region 上架操作
                        // onSell codes are mapped to export values: "0" stays "0", "1" becomes
                        // "-1010" and also fills actualOnSellDate, and "2" becomes "-2". Any other
                        // value is written back unchanged.
                        if (onSell == "0")
                        {
                            onSell = "0";  // 立即上架
                        }
                        else if (onSell == "1")
                        {
                            onSell = "-1010"; // 定时上架
                            // The date part is normalized to yyyy-MM-dd and the raw hour and
                            // minute are appended. The whole string is then parsed again, so for
                            // example hour "9" and minute "5" end up as 09:05:00.
                            string strOnSellDate = CommonUtil.DataConvert.ToDateTime(onSellDate).ToString("yyyy-MM-dd") + " " + onSellHour + ":" + onSellMin + ":00";
                            strOnSellDate = DataConvert.ToDateTime(strOnSellDate).ToString("yyyy-MM-dd HH:mm:ss").Replace("/", "-");
                            dtProducts.Rows[i]["actualOnSellDate"] = strOnSellDate;
                        }
                        else if (onSell == "2")
                        {
                            onSell = "-2";  // 暂不上架
                        }
                        dtProducts.Rows[i]["onSell"] = onSell;
                        #endregion
                        string actualShipSlow = string.Empty;
                        string actualShipFast = string.Empty;
                        string actualShipEMS = string.Empty;
                        string actualShipTpl = string.Empty;

                        // The ship columns are always overwritten. HandleShipWay returns "0" for
                        // each amount and for the template when nothing applies, and the possibly
                        // defaulted shipWay replaces the original.
                        shipWay = this.HandleShipWay(
                            dtProducts.Rows[i]["shipSlow"].ToString(),
                            dtProducts.Rows[i]["shipFast"].ToString(),
                            dtProducts.Rows[i]["shipEMS"].ToString(),
                            shipWay,
                            useShipTpl,
                            shipTplId,
                            out actualShipSlow, out actualShipFast, out actualShipEMS, out actualShipTpl);
                        dtProducts.Rows[i]["actualShipSlow"] = actualShipSlow;
                        dtProducts.Rows[i]["actualShipFast"] = actualShipFast;
                        dtProducts.Rows[i]["actualShipEMS"] = actualShipEMS;
                        dtProducts.Rows[i]["actualShipTpl"] = actualShipTpl;
                        dtProducts.Rows[i]["shipWay"] = shipWay;

                        #region 默认值
                        // Only an empty province or city is filled from the shop defaults; values
                        // set on the product are kept.
                        if (this.defaultValueDTO != null)
                        {
                            string sProvince = dtProducts.Rows[i]["province"].ToString();
                            string sCity = dtProducts.Rows[i]["city"].ToString();
                            if (string.IsNullOrEmpty(sProvince))
                            {
                                dtProducts.Rows[i]["province"] = defaultValueDTO.province;
                            }
                            if (string.IsNullOrEmpty(sCity))
                            {
                                dtProducts.Rows[i]["city"] = defaultValueDTO.city;
                            }
                        }
                        #endregion

                        #region 销售属性
                        dtProducts.Rows[i]["sellProperty"] = this.HandleSellProperty(prdId);
                        #endregion

                        #region 属性
                        string propertyValue = "";
                        string userInputPropIDs = ",";
                        string userInputPropValues = "";
                        // The initial values of these locals are replaced, because HandleProperty
                        // assigns all three outs itself.
                        this.HandleProperty(prdId, out propertyValue, out userInputPropIDs, out userInputPropValues);
                        dtProducts.Rows[i]["propertyValue"] = propertyValue;
                        dtProducts.Rows[i]["userInputPropIDs"] = userInputPropIDs;
                        dtProducts.Rows[i]["userInputPropValues"] = userInputPropValues;
                        #endregion
                        // HandlePhoto runs here, so picture files are copied while rows are still
                        // being processed, before the CSV is written.
                        dtProducts.Rows[i]["photo"] = this.HandlePhoto(prdId);

                        #region 自定义属性名称
                        dtProducts.Rows[i]["customProperty"] = this.HandleCustomPropertyName(prdId);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Any exception while rewriting a row, including one from the service
                        // lookups, only skips that row. The row is logged by name, counted, queued
                        // for removal, and gets no progress report.
                        ExceptionLog.WriteLog(string.Format("在导出商品“{0}”时出错：{1}", dtProducts.Rows[i]["name"], ex.Message));
                        this.errorCount++;
                        failedRows.Add(dtProducts.Rows[i]);
                        continue;
                    }
                    // Progress is reported with the 1-based row index, so the last successful row
                    // of N rows reports N.
                    this.bgWorker.ReportProgress(i + 1);
                }
                foreach (DataRow failedRow in failedRows)
                {
                    dtProducts.Rows.Remove(failedRow);
                }
                if (dtProducts.Rows.Count > 0)
                {
                    List<string[]> data = this.PrepareCSVData(dtProducts);
                    // The loop only breaks on cancellation, so this second check is what stops a
                    // cancelled export from writing the CSV after the data has been prepared.
                    if (this.bgWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    this.WriteCSV(false, (int)SysId.SellOnTaobao, this.filePath, data, fieldCount);
                }
                // The success count is the number of rows left after failed rows were removed.
                this.SendMessage("导出成功", -1, dtProducts.Rows.Count.ToString());
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row handling, such as in the product query or the
                // enum lookup, is logged and reported with a success count of "0".
                ExceptionLog.WriteLog(ex);
                this.SendMessage(ex.Message, -1, "0");
            }
        }

        /// <summary>
        /// 准备格式转换
        /// </summary>
        /// <param name="dtProducts"></param>
        /// <returns></returns>
        protected override List<string[]> PrepareCSVData(DataTable dtProducts)
        {
            try
            {
                List<string[]> result = new List<string[]>();
                // 淘宝CSV文件必要字段
                string[] title = { "宝贝名称", "宝贝类目", "店铺类目", "新旧程度", "省", "城市", "出售方式", "宝贝价格",
                    "加价幅度", "宝贝数量", "有效期", "运费承担","平邮", "EMS", "快递", "付款方式", "支付宝",  "发票", "保修", "自动重发", "放入仓库",
                    "橱窗推荐", "开始时间", "心情故事", "宝贝描述", "宝贝图片", "宝贝属性", "团购价", "最小团购件数",
                    "邮费模版ID", "会员打折", "修改时间", "上传状态", "图片状态", "返点比例", "新图片", "视频", "销售属性组合",
                    "用户输入ID串","用户输入名-值对", "商家编码", "销售属性别名", "代充类型",  "宝贝编号", "数字ID", "库存计数", "物流体积","物流重量"};
                // Every data row gets exactly as many cells as the title has (48), and each index
                // below must line up with the same position in the title. Index 13 is EMS and
                // index 14 is express, matching the title order.
                int columnCount = title.Length;
                result.Add(title);

                for (int i = 0; i < dtProducts.Rows.Count; i++)
                {
                    DataRow dr = dtProducts.Rows[i];
                    string[] data = new string[columnCount];
                    // 宝贝名称
                    data[0] = this.ConvertCell(dr["name"].ToString());
                    // 宝贝类目
                    data[1] = dr["productSortKeys"].ToString();
                    // 店铺类目
                    data[2] = this.ConvertCell(dr["keyInShop"].ToString());
                    // 新旧程度
                    data[3] = dr["newOrOld"].ToString().Trim();
                    // 省
                    data[4] = this.ConvertCell(dr["province"].ToString());
                    // 城市
                    data[5] = this.ConvertCell(dr["city"].ToString());
                    // 出售方式
                    data[6] = dr["sellType"].ToString().Trim();
                    // 宝贝价格
                    data[7] = dr["price"].ToString();
                    // 加价幅度
                    data[8] = dr["priceRise"].ToString();
                    // 宝贝数量
                    data[9] = dr["nums"].ToString();
                    // 有效期
                    data[10] = dr["validDate"].ToString().Trim();
                    // 运费承担
                    data[11] = dr["shipWay"].ToString().Trim();
                    // 平邮
                    data[12] = dr["actualShipSlow"].ToString();
                    // EMS
                    data[13] = dr["actualShipEMS"].ToString();
                    // 快递
                    data[14] = dr["actualShipFast"].ToString();
                    // 付款方式
                    data[15] = "";
                    // 支付宝
                    data[16] = "";
                    // 发票
                    data[17] = dr["isTicket"].ToString().Trim();
                    // 保修
                    data[18] = dr["isRepair"].ToString().Trim();
                    // 自动重发
                    data[19] = string.IsNullOrEmpty(dr["isAutoPub"].ToString().Trim()) ? "0" : dr["isAutoPub"].ToString().Trim();
                    // 放入仓库
                    data[20] = dr["onSell"].ToString();
                    // 橱窗推荐
                    if (dr["isRmd"] == null)
                    {
                        data[21] = "0";
                    }
                    else
                    {
                        // The isRmd text is lower-cased, converted to a boolean and then to an
                        // int, so this cell holds a number rather than the stored text.
                        data[21] = DataConvert.ToInt(DataConvert.ToBoolean(dr["isRmd"].ToString().ToLower())).ToString();
                    }

                    // 开始时间
                    data[22] = this.ConvertCell(dr["actualOnSellDate"].ToString());
                    data[23] = ""; // 心情故事
                    // 描述
                    data[24] = this.ConvertToSaveCell(dr["content"].ToString());
                    // The 宝贝图片 column is left empty; picture references go in the 新图片 column at
                    // index 35 instead.
                    data[25] = "";
                    // 宝贝属性
                    data[26] = this.ConvertCell(dr["propertyValue"].ToString());
                    data[27] = ""; // 团购价
                    data[28] = ""; // 最小团购件数
                    // 邮费模版ID
                    data[29] = dr["actualShipTpl"].ToString();
                    data[30] = "0"; // 会员打折
                    // This cell and index 36 hold a pair of quote characters as literal text,
                    // unlike the empty strings used for the other unused columns.
                    data[31] = "\"\""; // 修改时间
                    data[32] = "200"; // 上传状态
                    data[33] = ""; // 图片状态
                    data[34] = "0"; // 返点比例
                    // 新图片
                    data[35] = this.ConvertCell(dr["photo"].ToString());
                    data[36] = "\"\"";
                    // 销售属性
                    data[37] = this.ConvertCell(dr["sellProperty"].ToString());
                    // 用户输入ID串
                    data[38] = this.ConvertCell(dr["userInputPropIDs"].ToString());
                    // 用户输入名-值对
                    data[39] = this.ConvertCell(dr["userInputPropValues"].ToString());
                    // 商家编码
                    data[40] = this.ConvertCell(dr["code"].ToString());
                    // 销售属性别名
                    data[41] = this.ConvertCell(dr["customProperty"].ToString());
                    // 代充类型
                    data[42] = "0";
                    // 宝贝编号
                    data[43] = dr["onLineKey"].ToString();
                    // 数字ID
                    data[44] = dr["onLineKey"].ToString();
                    // 库存计数
                    data[45] = dr["subStock"].ToString();
                    // 物流体积
                    data[46] = dr["size"].ToString();
                    // 物流重量
                    data[47] = dr["weight"].ToString();
                    result.Add(data);

                }
                return result;
            }
            catch (Exception ex)
            {
                // A failure anywhere drops the whole result and returns null rather than a partial
                // list.
                ExceptionLog.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 删除临时文件和文件夹
        /// </summary>
        protected override void DeleteTempFileAndFolder()
        {
            // 先删除
            string folderPath = this.filePath.Substring(0, this.filePath.LastIndexOf(".")) + "\\";
            // The folder is filePath up to its last dot plus a backslash, the same folder
            // HandlePhoto fills with color pictures. filePath must contain a dot or the Substring
            // call throws. The folder and the CSV are each removed only if present.
            if (System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.Delete(folderPath, true);
            }
            if (System.IO.File.Exists(this.filePath))
            {
                System.IO.File.Delete(this.filePath);
            }
        }

        #region 物流
        /// <summary>
        /// Resolves the freight payer code and, for code "1", either the three shipping amounts or
        /// the template code. Example: shipWay is empty, the default shipWay is 1, the use-template
        /// value converts to false, and shipSlow is empty. Then actualShipSlow becomes the default
        /// shipSlow as a decimal string, while non-empty product amounts are kept.
        /// </summary>
        private string HandleShipWay(string shipSlow, string shipFast, string shipEMS, string shipWay,
            string useShipTpl, string shipTplId,
            out string actualShipSlow, out string actualShipFast, out string actualShipEMS, out string actualShipTpl)
        {
            // All four outputs start as "0", which is what callers get for an empty shipWay or any
            // code other than "1".
            actualShipSlow = "0";
            actualShipFast = "0";
            actualShipEMS = "0";

            actualShipTpl = "0";

            // 处理默认运费
            if (this.defaultValueDTO != null && string.IsNullOrEmpty(shipWay))
            {
                shipWay = DataConvert.ToString(this.defaultValueDTO.shipWay);
            }
            if (string.IsNullOrEmpty(shipWay))
            {
                // When neither the product nor the defaults give a payer code, an empty string is
                // returned and the outputs stay "0".
                return "";
            }
            // Only code "1" fills amounts or a template; any other code is returned as given, with
            // every output at "0".
            switch (shipWay.Trim())
            {
                case "1":
                    // An empty use-template flag falls back to the shop default before it is
                    // converted.
                    if (this.defaultValueDTO != null && string.IsNullOrEmpty(useShipTpl))
                    {
                        useShipTpl = this.defaultValueDTO.useShipTpl;
                    }
                    bool isUseShipTpl = DataConvert.ToBoolean(useShipTpl);
                    if (!isUseShipTpl)
                    {
                        // 4.4.5 运费承担方式 平邮（包快递、线下物流、其他物流） 快递  Ems
                        actualShipSlow = shipSlow;
                        actualShipFast = shipFast;
                        actualShipEMS = shipEMS;
                        // 使用默认值中的运费
                        if (this.defaultValueDTO != null)
                        {
                            if (string.IsNullOrEmpty(shipSlow))
                            {
                                actualShipSlow = DataConvert.ToDecimal(this.defaultValueDTO.shipSlow).ToString();
                            }
                            if (string.IsNullOrEmpty(shipFast))
                            {
                                actualShipFast = DataConvert.ToDecimal(this.defaultValueDTO.shipFast).ToString();
                            }
                            if (string.IsNullOrEmpty(shipEMS))
                            {
                                actualShipEMS = DataConvert.ToDecimal(this.defaultValueDTO.shipEMS).ToString();
                            }
                        }
                    }
                    else
                    // 使用邮费模板
                    {
                        // The stored template id is turned into a template code. When that lookup
                        // yields nothing, the default template id is looked up the same way and
                        // its code is used.
                        shipTplId = this.service.GetShipTplCodeById(shipTplId);
                        actualShipTpl = shipTplId;

                        if (this.defaultValueDTO != null && string.IsNullOrEmpty(shipTplId))
                        {
                            shipTplId = DataConvert.ToString(this.defaultValueDTO.shipTplId);
                            shipTplId = this.service.GetShipTplCodeById(shipTplId);
                            actualShipTpl = shipTplId;
                        }

                    }
                    break;
            }
            return shipWay;
        }
        #endregion

        #region 销售属性
        /// <summary>
        /// Builds one segment per sell-property row: price:nums:code: followed by the looked-up
        /// value for each '|'-separated entry in sellProInfos, each value ending in ';'. Segments
        /// are joined with no separator. Example: a row with price 10, nums 5, code X and infos
        /// "a:b|c:d" yields "10:5:X:" plus the values for b and d, each followed by ';'.
        /// </summary>
        private string HandleSellProperty(string itemId)
        {
            DataTable dtSellProperty = this.service.GetSellPropByPrdId(itemId, (int)SysId.SellOnTaobao);
            string sellProperty = "";
            for (int j = 0; j < dtSellProperty.Rows.Count; j++)
            {
                /*
                sellProInfos        1631725:228793919;|1631725:85865429;|1631725:10773641;|1631725:63627444;
                price               499
                nums                2000
                code                abcd

                销售属性组合串  *
                颜色:尺寸:价格:数量:商家编码:商品附属信息(此项淘宝已改为忽略)
                */
                string sellProInfos = dtSellProperty.Rows[j]["sellProInfos"] == null ? "" : dtSellProperty.Rows[j]["sellProInfos"].ToString();
                string price = dtSellProperty.Rows[j]["price"] == null ? "" : dtSellProperty.Rows[j]["price"].ToString();
                string nums = dtSellProperty.Rows[j]["nums"] == null ? "" : dtSellProperty.Rows[j]["nums"].ToString();
                string code = dtSellProperty.Rows[j]["code"] == null ? "" : dtSellProperty.Rows[j]["code"].ToString();

                sellProperty += price + ":" + nums + ":" + code + ":";
                // 销售属性
                if (!string.IsNullOrEmpty(sellProInfos))
                {
                    foreach (string str in sellProInfos.Split('|'))
                    {
                        string[] sp = str.Split(':');
                        // Each entry must contain a ':'. The part after the first ':', up to any
                        // next ':', is the id passed to the lookup; an entry without ':' throws,
                        // which fails the whole product row.
                        string propValue = this.service.GetPropValueById(sp[1]);
                        sellProperty += propValue + ";";
                    }
                }
            }
            return sellProperty;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 转换宝贝属性
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="propertyValue"></param>
        /// <param name="userInputPropIDs"></param>
        /// <param name="userInputPropValues"></param>
        private void HandleProperty(string itemId, out string propertyValue, out string userInputPropIDs, out string userInputPropValues)
        {
            propertyValue = "";
            userInputPropIDs = ",";
            userInputPropValues = "";

            // Splits a product's properties into three CSV strings. Properties whose valueType is
            // neither TyPropVal nor TyMutePropVal add value; to propertyValue. The others add
            // their key to userInputPropIDs and a text value to userInputPropValues, and at level
            // 2 or deeper the text is prefixed with the names of parents already seen.
            // dictParentId holds only properties processed earlier, keyed by pid, so a parent is
            // found only when it precedes its child in the list.
            IList<EntityCustom> lstProperty = this.service.GetPropertyByPrdId(itemId);

            Dictionary<string, EntityCustom> dictParentId = new Dictionary<string, EntityCustom>();
            IList<EntityCustom> listMaxTwoLevelProperty = new List<EntityCustom>();

            // Entries missing valueType or keys are skipped entirely and are not recorded as
            // parents either.
            foreach (EntityCustom ec in lstProperty)
            {
                // 确保当前平台的属性数据存在
                if (ec["valueType"] != null && ec["keys"] != null)
                {
                    string pid = ec["pid"].ToString();
                    string valueType = ec["valueType"].ToString();
                    string keys = ec["keys"].ToString();
                    string parentId = ec["parentId"].ToString();
                    string levels = ec["levels"].ToString();
                    string parentPropertyValue = ec["parentPropertyValue"] == null ? "" : ec["parentPropertyValue"].ToString();

                    // 普通属性
                    if (valueType != ((int)ProValTyp.TyPropVal).ToString()
                        && valueType != ((int)ProValTyp.TyMutePropVal).ToString())
                    {
                        propertyValue += ec["value"].ToString() + ";";
                    }
                    // enum属性和布尔属性
                    else
                    {
                        string value = ec["value"].ToString();

                        // 所有有父节点的属性，当子节点大于等于2级才做处理
                        if (DataConvert.ToInt(levels) >= 2)
                        {
                            // tmpParentPropertyValue collects parent names for the current
                            // property only and is rebuilt for each property at level 2 or deeper.
                            string tmpParentPropertyValue = "";
                            // A child whose own keys have no ':' borrows its parent's property
                            // value as keys, provided one is given.
                            if (parentId != "0" && keys.IndexOf(":") == -1 && !string.IsNullOrEmpty(parentPropertyValue))
                            {
                                keys = parentPropertyValue;
                            }

                            // The top-level chain is walked from its end back to its start. Only
                            // ids already in dictParentId whose valueType is 0 contribute, and a
                            // root (parentId 0) also replaces keys with its own keys.
                            IList<EntityCustom> lstMaxTopLevelCustom = this.service.GetPropertyAllTopLevelProperty(pid);

                            EntityCustom parentCustom = null;
                            // 所有顶级属性都添加到字典中，用于快速搜索
                            for (int j = lstMaxTopLevelCustom.Count - 1; j >= 0; j--)
                            {

                                parentCustom = lstMaxTopLevelCustom[j];
                                string id = parentCustom.GetString("id");
                                if (dictParentId.ContainsKey(id))
                                {
                                    EntityCustom ecTopLevel = dictParentId[id];
                                    if (ecTopLevel.GetInt("valueType") == 0)
                                    {
                                        // 顶级节点
                                        if (ecTopLevel.GetInt("parentId") == 0)
                                        {
                                            keys = ecTopLevel.GetString("keys");
                                            // A root name is added unless it is "其他" or "其它" at
                                            // exactly level 2; deeper than level 2 it is always
                                            // added.
                                            if (((DataConvert.ToInt(levels) > 2)
                                                || (ecTopLevel.GetString("name") != "其他" && ecTopLevel.GetString("name") != "其它")))
                                            {
                                                tmpParentPropertyValue += ecTopLevel.GetString("name") + ";";
                                            }
                                        }
                                        else
                                        // 其它父节点
                                        {
                                            string tempName = ecTopLevel.GetString("name");
                                            if (tempName != "其他" && tempName != "其它")
                                            {
                                                // A non-root parent adds its pname and name, but
                                                // adds nothing when its name is "其他" or "其它".
                                                tmpParentPropertyValue += ecTopLevel.GetString("pname") + ";" + tempName + ";";
                                            }
                                        }
                                    }
                                }
                            }

                            // Unless the property's original keys are "20000", its own pname is
                            // put before its value, and the collected parent names then go in
                            // front. Example: parent text "A;" with pname "B" and value "C" gives
                            // "A;B;C".
                            if (ec["keys"].ToString() != "20000")
                            {
                                value = ec.GetString("pname") + ";" + value;
                            }
                            value = tmpParentPropertyValue + value;
                            listMaxTwoLevelProperty.Add(ec);
                        }

                        // 无法知道层次的情况下，如果父节点相等，父节点keys也相等，相邻的两个放到一起 
                        if (DataConvert.ToInt(levels) >= 2 && listMaxTwoLevelProperty.Count >= 2
                            && listMaxTwoLevelProperty[listMaxTwoLevelProperty.Count - 1].GetInt("parentId") == listMaxTwoLevelProperty[listMaxTwoLevelProperty.Count - 2].GetInt("parentId"))
                        {
                            // When the last two deep properties share a parentId, this value is
                            // merged into the previous entry: the trailing comma is dropped and
                            // ";value," is appended, so no new id is added. Example: "X," followed
                            // by "Y" gives "X;Y,".
                            userInputPropValues = userInputPropValues.TrimEnd(',');
                            userInputPropValues += ";" + value + ",";
                        }
                        else
                        {
                            // Only the part of keys before the first ':' is kept as the id, and
                            // keys without ':' are used whole. An empty key adds a value with no
                            // id.
                            string[] tmp = keys.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (tmp.Length > 1)
                            {
                                keys = tmp[0];
                            }

                            if (!string.IsNullOrEmpty(keys))
                            {
                                userInputPropIDs += keys + ",";
                            }
                            userInputPropValues += value + ",";
                        }
                    }
                    // The first entry for a pid wins; later duplicates are not recorded, so
                    // children see the earliest parent.
                    if (!dictParentId.ContainsKey(pid))
                    {
                        dictParentId.Add(pid, ec);
                    }
                }
            }
            propertyValue = propertyValue.Trim(',');
            // Both user-input strings end up with exactly one leading comma and no trailing one.
            // Example: ids ",11,22," become ",11,22" and values "A,B," become ",A,B"; with nothing
            // added, both are ",".
            userInputPropIDs = userInputPropIDs.TrimEnd(',');
            userInputPropValues = userInputPropValues.TrimEnd(',');

            if (!userInputPropIDs.StartsWith(","))
            {
                userInputPropIDs = "," + userInputPropIDs;
            }
            if (!userInputPropValues.StartsWith(","))
            {
                userInputPropValues = "," + userInputPropValues;
            }
        }
        #endregion

        #region 自定义属性名称
        /// <summary>
        /// Joins the product's custom property names as keys:name pairs separated by ';'. Entries
        /// with neither keys nor parentPropertyValue are skipped, and keys without ':' are replaced
        /// by a non-empty parentPropertyValue. Example: keys "10:20" with name "Red" gives
        /// "10:20:Red", and two such entries are joined as "10:20:Red;30:40:Blue".
        /// </summary>
        private string HandleCustomPropertyName(string itemId)
        {
            IList<EntityCustom> lstItemCat = this.service.GetCustomPropByPrdId(itemId);
            string result = "";
            for (int i = 0; i < lstItemCat.Count; i++)
            {
                string pid = lstItemCat[i]["id"].ToString();
                string name = lstItemCat[i]["name"] == null ? "" : lstItemCat[i]["name"].ToString();
                if (lstItemCat[i]["keys"] != null || lstItemCat[i]["parentPropertyValue"] != null)
                {
                    string parentPropertyValue = lstItemCat[i]["parentPropertyValue"] == null ? "" : lstItemCat[i]["parentPropertyValue"].ToString();
                    string keys = lstItemCat[i]["keys"] == null ? "" : lstItemCat[i]["keys"].ToString();
                    if (keys.IndexOf(":") == -1 && !string.IsNullOrEmpty(parentPropertyValue))
                    {
                        keys = parentPropertyValue;
                    }
                    result += keys + ":" + name + ";";
                }
            }
            // Trim removes semicolons from both ends, so the separator after the last pair is
            // dropped.
            result = result.Trim(';');
            return result;
        }
        #endregion

        #region 图片
        /// <summary>
        /// Returns the picture string for the CSV and copies the product's picture files beside it
        /// as .tbi files. Item pictures contribute name:0:n:|;, with n counting 0, 1, 2 over
        /// pictures whose path contains a backslash. Color pictures contribute name:1:0:keys|;. All
        /// item entries come before the color entries.
        /// </summary>
        private string HandlePhoto(string itemId)
        {
            string photo = "";
            int j = 0;
            // 宝贝图像
            IList<EntityCustom> lltBlob = DbUtil.FindBySql("select localpath from sp_pictures where itemid={0}", itemId);
            foreach (EntityCustom entity in lltBlob)
            {
                string filename = entity.GetString("localpath");
                // A path without a backslash is skipped entirely: it adds no entry, does not
                // advance the counter and copies nothing.
                int index = filename.LastIndexOf("\\");
                if (index != -1)
                {
                    string fileName = filename.Substring(index + 1);
                    System.IO.Path.GetExtension(fileName);
                    if (fileName.LastIndexOf(".") != -1)
                    {
                        fileName = fileName.Substring(0, fileName.LastIndexOf("."));
                    }
                    // Example: localpath "img\abc.jpg" as the first picture gives the file name
                    // "abc" and the entry "abc:0:0:|;", and the file is copied as abc.tbi.
                    photo += fileName + ":0:" + j++ + ":|;";
                    
                    // 复制文件到指定文件夹下
                    // 文件夹名称
                    string folderName = System.IO.Path.GetExtension(this.filePath);
                    // The folder is filePath with its extension text removed by Replace, which
                    // removes every occurrence of that text. Example: "out\items.csv" gives the
                    // folder "out\items".
                    string tempFolderPath = this.filePath.Replace(folderName, "");
                    System.IO.Directory.CreateDirectory(tempFolderPath);

                    // 文件路径
                    string fileFullPath = CommonUtil.AppConfig.CurrentDomainDirectory + filename;

                    // 目标路径
                    string newFullPath = (tempFolderPath.EndsWith("\\") ? tempFolderPath : tempFolderPath + "\\") + fileName + ".tbi";
                    // Copying happens only when the source file exists under the application
                    // directory, and it overwrites any existing .tbi. A missing file still leaves
                    // its entry in the string.
                    if (System.IO.File.Exists(fileFullPath))
                    {
                        System.IO.File.Copy(fileFullPath, newFullPath, true);
                    }
                }
            }

            // 颜色图像
            IList<EntityCustom> lstColor = this.service.GetCustomColorByPrdId(itemId);
            string propColor = "";
            for (int i = 0; i < lstColor.Count; i++)
            {
                string id = lstColor[i]["id"].ToString();
                // Color names are URL-decoded before use, so the decoded text supplies both the
                // path and the file name.
                string name = lstColor[i]["name"] == null ? "" : HttpUtility.UrlDecode(lstColor[i]["name"].ToString());
                string keys = lstColor[i]["keys"] == null ? "" : lstColor[i]["keys"].ToString();
                string parentPropertyValue = lstColor[i]["parentPropertyValue"] == null ? "" : lstColor[i]["parentPropertyValue"].ToString();
                if (keys.IndexOf(":") == -1 && !string.IsNullOrEmpty(parentPropertyValue))
                {
                    keys = parentPropertyValue;
                }

                int index = name.LastIndexOf("\\");
                if (index != -1)
                {
                    string fileName = name.Substring(index + 1);
                    System.IO.Path.GetExtension(fileName);
                    if (fileName.LastIndexOf(".") != -1)
                    {
                        fileName = fileName.Substring(0, fileName.LastIndexOf("."));
                    }
                    propColor += fileName + ":1:0:" + keys + "|;";

                    // 复制文件到指定文件夹下
                    // 文件夹名称
                    string tempFolderPath = this.filePath.Substring(0, this.filePath.LastIndexOf(".")) + "\\";
                    if (!System.IO.Directory.Exists(tempFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(tempFolderPath);
                    }
                    // 文件路径
                    string fileFullPath = CommonUtil.AppConfig.CurrentDomainDirectory + name;
                    // 目标路径
                    string newFullPath = (tempFolderPath.EndsWith("\\") ? tempFolderPath : tempFolderPath + "\\") + fileName + ".tbi";
                    if (System.IO.File.Exists(fileFullPath))
                    {
                        System.IO.File.Copy(fileFullPath, newFullPath, true);
                    }
                }
            }


            // 复制文件到指定文件夹下
            // 文件夹名称
            string folderName1 = System.IO.Path.GetExtension(this.filePath);
            // The folder is created even when the product has no pictures.
            string tempFolderPath1 = this.filePath.Replace(folderName1, "");
            if (!System.IO.Directory.Exists(tempFolderPath1))
            {
                System.IO.Directory.CreateDirectory(tempFolderPath1);
            }
            return photo + propColor;
        }
        #endregion
    }
}
