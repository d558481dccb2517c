/*
 * Exports the chosen products, or every product of the given shops, to a CSV sheet plus a folder
 * of side files named after the sheet. ExportData runs on a BackgroundWorker. It loads the product
 * table and adds helper columns. For each row it resolves category keys, shipping values,
 * addresses, sell and general properties, pictures and the description, writing XML, HTM and
 * picture files into the folder and storing their file names in the row. Rows that throw are
 * logged and dropped, and PrepareCSVData maps the rest onto a fixed 41-column layout for WriteCSV.
 * Shop defaults, loaded once in the constructor, fill gaps in the shipping data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using CommonUtil;
using System.Web.Services;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using NetShopEngine;
using Newtonsoft.Json;
using System.Xml;
using NetShop.Client.Service;
using NetShop.Client.DTO;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class PaipaiCsvWriteController : CsvWriteController
    {
        /// <summary>
        /// Set from the sender in ExportData and read there for cancellation and progress.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Defaults of the first shop in shopIds. HandleShipWay checks this for null before each
        /// use.
        /// </summary>
        private ShopDefaultValueDTO defaultValueDTO;
        private ShopService shopService;
        private ExportCsvService service;
        /// <summary>
        /// When non-null, ExportData exports exactly these products, and the shop list is only used
        /// for the defaults.
        /// </summary>
        private string[] shopIds;
        private string[] productIds;
        /// <summary>
        /// Path of the CSV file. The side folder is this path cut at its last dot plus a backslash,
        /// so the path must contain a dot.
        /// </summary>
        private string filePath = string.Empty;

        /// <summary>
        /// Incremented once for each row that throws in ExportData.
        /// </summary>
        private int errorCount;

        public PaipaiCsvWriteController(string filePath, string[] shopIds, string[] productIds)
        {
            service = new ExportCsvService();
            shopService = new ShopService();
            this.shopIds = shopIds;
            this.productIds = productIds;
            this.filePath = filePath;
            // shopIds must have at least one entry. Only the first shop's defaults are used, even
            // when several shops are exported.
            defaultValueDTO = shopService.GetShopDefaultValue(DataConvert.ToInt(shopIds[0]));
        }

        #region ExportData 导出数据
        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void ExportData(object sender, DoWorkEventArgs e)
        {
            try
            {
                // sender must be the running BackgroundWorker. Otherwise bgWorker is null, and
                // when there are rows the first cancellation check throws into the outer catch.
                bgWorker = sender as BackgroundWorker;
                DataTable dt = null;

                /** 判断是否选择产品，如选择，仅获取该产品，否则获取店铺全部库存
                 */

                
                if (productIds != null)
                {
                 
                    // The ids are joined with commas, so {"5","9"} becomes "5,9". The 2 is the
                    // system id also passed to the service lookups below.
                    dt = service.GetProductDtBySysAndPrdId(2, string.Join(",", productIds));
                }
                else
                {
              
                    dt = service.GetProductDtBySysAndShopId(2, string.Join(",", shopIds));//获取导出的产品主表数据
                }                

                
               

                // A null table ends the export without any message. An empty table still reaches
                // the success message, with a count of "0".
                if (dt == null)
                {                 
                    return;
                }

                // These columns are filled by name in the loop and read by PrepareCSVData, so they
                // must exist before the first row is handled.
                dt.Columns.Add("productSortKeys");
                dt.Columns.Add("keyInShop");
                dt.Columns.Add("actualShipWay");
                dt.Columns.Add("propertyValue");
                dt.Columns.Add("sellProperty");
                dt.Columns.Add("actualShipSlow");
                dt.Columns.Add("actualShipFast");
                dt.Columns.Add("actualShipEMS");
                dt.Columns.Add("photo1");
                dt.Columns.Add("photo2");
                dt.Columns.Add("photo3");
                dt.Columns.Add("photo4");
                dt.Columns.Add("photo5");
                dt.Columns.Add("actualShipTpl");
                
                // The total row count goes out before the loop, and each finished row then reports
                // its 1-based position through ReportProgress.
                SendMessage("", dt.Rows.Count, null);
                List<DataRow> failedRows = new List<DataRow>();
                // Failed rows are only collected during this index loop, because removing them
                // here would shift later indices and skip a row.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //如果取消操作则退出   商品数量可能比较大，加到循环里更合适些

                    

                    if (bgWorker.CancellationPending)
                    {
                        // Cancelling deletes the partial side folder and any existing CSV, then
                        // leaves the loop. The pending flag stays set, so the check after
                        // PrepareCSVData also stops the write.
                        e.Cancel = true;
                        DeleteTempFileAndFolder();
                        break;
                    }
                    try
                    {
                        string itemId = dt.Rows[i]["id"].ToString();
                        string spSortId = dt.Rows[i]["spSortId"].ToString();
                        string sellType = dt.Rows[i]["sellType"].ToString();
                        string shipWay = dt.Rows[i]["shipWay"].ToString();//配送方式
                        string useShipTpl = dt.Rows[i]["useShipTpl"].ToString();//是否使用邮费模板保存
                        string shipTplId = dt.Rows[i]["shipTplId"].ToString();//邮费模板ID
                        string productSortKeys = string.Empty;
                        string keyInShop = string.Empty; 
                        if (!string.IsNullOrEmpty(spSortId))
                        {
                            // A row without a sort id keeps an empty category key.
                            productSortKeys = service.GetSortKeyBySortId(spSortId, 2);
                        }
                        dt.Rows[i]["productSortKeys"] = productSortKeys;

                        keyInShop = service.GetKeyInshopByPrdId(itemId, 2);

                        // A missing or "0" shop key is replaced by the fixed value below.
                        if (string.IsNullOrEmpty(keyInShop) || keyInShop == "0")
                        {
                             keyInShop = "0010000000";
                        }
                        dt.Rows[i]["keyInShop"] = keyInShop;

                        string actualShipSlow;
                        string actualShipFast;
                        string actualShipEMS;
                        string actualShipTpl;
                       
                        // HandleShipWay may replace the ship way itself, for example with a
                        // postage template code. The returned value therefore overwrites the row's
                        // shipWay column.
                        shipWay = HandleShipWay(dt.Rows[i]["shipSlow"].ToString(), dt.Rows[i]["shipFast"].ToString(), dt.Rows[i]["shipEMS"].ToString(), shipWay, useShipTpl, shipTplId, out actualShipSlow, out actualShipFast, out actualShipEMS, out actualShipTpl);
                        dt.Rows[i]["actualShipSlow"] = actualShipSlow;
                        dt.Rows[i]["actualShipFast"] = actualShipFast;
                        dt.Rows[i]["actualShipEMS"] = actualShipEMS;
                        dt.Rows[i]["actualShipTpl"] = actualShipTpl;
                        dt.Rows[i]["shipWay"] = shipWay;                   
                        // Province and city codes are overwritten in place with the text looked up
                        // for system 2.
                        dt.Rows[i]["province"] = service.GetAddressByCodeAndSysId(dt.Rows[i]["province"].ToString(), 2);
                        dt.Rows[i]["city"] = service.GetAddressByCodeAndSysId(dt.Rows[i]["city"].ToString(), 2);
                        
                        // For example, "out\goods.csv" gives "out\goods\". A path without a dot
                        // makes Substring throw, which fails the row.
                        string folderName = filePath.Substring(0, filePath.LastIndexOf(".")) + "\\";  //目标文件夹路径→商品数据csv文件路径去掉.csv

                        // Writes an XML file into the folder and keeps only its file name in the
                        // row.
                        dt.Rows[i]["sellProperty"] = HandleNewSellProperty(itemId, folderName);//新的库存属性变化

                        dt.Rows[i]["propertyValue"] = HandleProperty(itemId);//属性变化

                        if (!Directory.Exists(folderName))
                        {
                            Directory.CreateDirectory(folderName);//上面分别是处理产品和商品详情略图用
                        }                       

                        // Only the first five pictures whose local path contains a backslash are
                        // listed and copied, in the order the query returns them.
                        IList<EntityCustom> pics = DbUtil.FindBySql("select localpath from sp_pictures where itemid={0}", itemId);
                        int j = 1;
                        foreach (EntityCustom p in pics)
                        {
                            string path = p.GetString("localpath");
                            int index = path.LastIndexOf("\\");
                            if (index != -1)
                            {
                                string fileName = path.Substring(index + 1);
                                string extension = Path.GetExtension(fileName);
                                // The base name is upper-cased and wrapped in braces, keeping the
                                // extension, so "pic\ab12.jpg" becomes "{AB12}.jpg". A name
                                // without a dot makes Substring throw and fails the row.
                                fileName = "{" + fileName.Substring(0, fileName.LastIndexOf(".")).ToUpper() + "}";
                                // Only five photo columns exist, so pictures after the fifth are
                                // not listed in the sheet or copied.
                                if (j > 5)
                                {
                                    break;
                                }
                                // j only advances for listed pictures, so photo1 to photo5 fill in
                                // order without gaps.
                                dt.Rows[i]["photo" + j++] = fileName + extension;
                                string curPath = AppConfig.CurrentDomainDirectory + path;
                                string destPath = (folderName.EndsWith("\\") ? folderName : folderName + "\\") + fileName + extension;

                                // The sheet names the picture even when its source file is
                                // missing. Existing files are copied, overwriting any file of the
                                // same name in the folder.
                                if (File.Exists(curPath))
                                {
                                    File.Copy(curPath, destPath, true);
                                }
                            }
                        }

                        if (!Directory.Exists(folderName))
                        {
                            Directory.CreateDirectory(folderName);
                        }
                        // The HTML description in the row is replaced by the name of the .htm file
                        // that now holds it.
                        dt.Rows[i]["content"] = HandleDesc(folderName, dt.Rows[i]["content"].ToString());//把描述输出到文件
                     
                    }
                    catch (Exception exx)
                    {
                        // The row is logged under its product name and kept until after the loop.
                        // It gets no progress report.
                        ExceptionLog.WriteLog("在导出商品“" + dt.Rows[i]["name"] + "”时出错：" + exx.Message);
                        errorCount += 1;
                        failedRows.Add(dt.Rows[i]);
                        continue;
                    }

                    bgWorker.ReportProgress(i + 1);
                }
                // Failed rows are removed, so they are not written with whatever columns were
                // filled before the failure.
                foreach (DataRow failedRow in failedRows)
                {
                    dt.Rows.Remove(failedRow);
                }
                // When every row failed or the table was empty, nothing is written, but the
                // success message still follows.
                if (dt.Rows.Count > 0)    //数据比较少时，修改导出功能，在写入清单之前，先判断表格数量       普通商品
                {

                    List<string[]> newData = PrepareCSVData(dt);
                    if (bgWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    WriteCSV(false, (int)EnumSiteType.拍拍, filePath, newData, 30);//把表格内容写入清单
                }
                // The reported count is the number of rows left after failed rows were removed.
                SendMessage("导出成功", -1, dt.Rows.Count.ToString());
            }
            catch (Exception ex)
            {
                // Any failure outside a single row, such as the initial query, ends the export
                // with its message and a count of "0".
                ExceptionLog.WriteLog(ex);
                SendMessage(ex.Message, -1, "0");
            }
        }
        #endregion
       

        #region PrepareCSVData     
        /// <summary>
        /// 格式化产品数据   
        /// </summary>
        /// <param name="dtProducts"></param>
        /// <returns></returns>
        protected override List<string[]> PrepareCSVData(DataTable dtProducts)
        {
            try
            {
                // The first entry is the header row. Each product then adds an array of the same
                // length, filled by position.
                List<string[]> data = new List<string[]>();

                string[] fixedTitle = new string[] { "id", "商品名称", "出售方式", "商品类目", "店铺类目", "商品数量", 
                    "商品重量", "有效期", "定时上架", "新旧程度", "价格", "加价幅度", "省", "市", "运费承担", "平邮", 
                    "快递", "EMS", "购买限制", "付款方式", "有发票", "有保修", "支持财付通", "自动重发", "错误原因", "图片", 
                    "图片2", "图片3", "图片4", "图片5", "商品详情", "上架选项", "皮肤风格", "属性", "诚保", "假一陪三", 
                    "橱窗", "库存属性", "产品ID", "商家编码","版本"};

                // There are 41 titles, so values indexes 0 to 40 must follow the order of
                // fixedTitle exactly.
                int length = fixedTitle.Length;

                data.Add(fixedTitle);

                for (int i = 0; i < dtProducts.Rows.Count; i++)
                {
                    DataRow row = dtProducts.Rows[i];

                    string[] values = new string[length];

                    // The "id" column carries onLineKey, not the local id used for the lookups in
                    // ExportData.
                    values[0] = row["onLineKey"].ToString();
                    values[1] = row["name"].ToString();
                    values[2] = row["sellType"].ToString();
                    values[3] = row["productSortKeys"].ToString();
                    values[4] = row["keyInShop"].ToString();
                    values[5] = row["nums"].ToString();
                    // Weight and columns 22, 32, 35 and 38 get fixed values for every row.
                    values[6] = "0";
                    values[7] = row["validDate"].ToString();

                    string onSellDate = "";
                    string date = row["onSellDate"].ToString().Trim();
                    string hour = row["onSellHour"].ToString().Trim();
                    string min = row["onSellMin"].ToString().Trim();
                    // The date is parsed and cut to its short date text, then joined with hour,
                    // minute and ":00". It is parsed again and printed with slashes turned into
                    // dashes, so the exact format follows the current culture.
                    onSellDate = DataConvert.ToDateTime(date).ToShortDateString() + " " + hour + ":" + min + ":00";
                    onSellDate = DataConvert.ToDateTime(onSellDate).ToString().Replace("/", "-");

                    values[8] = onSellDate;

                    values[9] = row["newOrOld"].ToString(); 
                    values[10] = row["price"].ToString();
                    values[11] = row["priceRise"].ToString();          
                    values[12] = row["province"].ToString(); 
                    values[13] = row["city"].ToString();           
                    values[14] = row["shipWay"].ToString();
                    values[15] = row["actualShipSlow"].ToString();
                    values[16] = row["actualShipFast"].ToString();
                    values[17] = row["actualShipEMS"].ToString();

                    values[18] = row["limitNums"].ToString();

                    // Flag columns are lowercased, turned into a boolean, then into a number by
                    // DataConvert. The null branch writes "0".
                    if (row["payType"] == null)
                    {
                        values[19] = "0";
                    }
                    else
                    {
                        values[19] = DataConvert.ToInt(DataConvert.ToBoolean(row["payType"].ToString().ToLower())).ToString();
                    }


                    values[20] = row["isTicket"].ToString();
                    values[21] = row["isRepair"].ToString();
                    values[22] = "1";


                    if (row["isAutoPub"] == null)
                    {
                        values[23] = "0";
                    }
                    else
                    {
                        values[23] = DataConvert.ToInt(DataConvert.ToBoolean(row["isAutoPub"].ToString().ToLower())).ToString();
                    }

                    values[24] = "";
                   

                    // Photo columns hold the brace-wrapped names set in ExportData, or empty text
                    // when the product had fewer pictures.
                    values[25] = row["photo1"].ToString();
                    values[26] = row["photo2"].ToString();
                    values[27] = row["photo3"].ToString();
                    values[28] = row["photo4"].ToString();
                    values[29] = row["photo5"].ToString();
                    // content now holds the .htm file name written by HandleDesc, not the
                    // description itself.
                    values[30] = row["content"].ToString();

                    values[31] = row["onSell"].ToString();
                    values[32] = "0";
                    values[33] = row["propertyValue"].ToString();
                   
                    if (row["isReturn"] == null)
                    {
                        values[34] = "0";
                    }
                    else
                    {
                        values[34] = DataConvert.ToInt(DataConvert.ToBoolean(row["isReturn"].ToString().ToLower())).ToString();
                    }

                    values[35] = "0";
                   
                    if (row["isRmd"] == null)
                    {
                        values[36] = "0";
                    }
                    else
                    {
                        values[36] = DataConvert.ToInt(DataConvert.ToBoolean(row["isRmd"].ToString().ToLower())).ToString();
                    }

                   
                    // sellProperty holds the XML file name written by HandleNewSellProperty.
                    values[37] = row["sellProperty"].ToString();
                    values[38] = "0";
                    values[39] = row["code"].ToString();
                    values[40] = "拍拍助理-商品管理 4.0 [54]";

                    data.Add(values);
                }
                return data;
            }
            catch (Exception ex)
            {
                // Any failure is logged and returns null instead of a partial list.
                ExceptionLog.WriteLog(ex);
                return null;
            }
        }
        #endregion
      
        #region DeleteTempFileAndFolder 删除临时文件和文件夹
        /// <summary>
        /// 删除临时文件和文件夹
        /// </summary>
        protected override void DeleteTempFileAndFolder()
        {
            // Uses the same folder rule as ExportData. The folder is deleted recursively and the
            // CSV removed, each only if it exists.
            string folderName = filePath.Substring(0, filePath.LastIndexOf(".")) + "\\";

            //删除图片和描述文件夹
            if (Directory.Exists(folderName))
            {
                Directory.Delete(folderName, true);
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        #endregion
               
        #region HandleDesc
        /// <summary>
        /// 处理商品详情，返回文件名
        /// </summary>
        /// <param name="path"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        private string HandleDesc(string path, string desc)
        {
            // Each call uses a new upper-case GUID name, so descriptions of different products
            // never share a file.
            string fileName = "{" + Guid.NewGuid().ToString().ToUpper() + "}.htm";

            // path must end with a separator, since the name is appended directly. The text is
            // written in code page 936, replacing any existing file.
            StreamWriter sw = new StreamWriter(path + fileName, false, Encoding.GetEncoding(936));
            try
            {
                sw.Write(desc);
                sw.Flush();
            }
            finally
            {
                if (sw != null)
                {
                    sw.Dispose();
                }
            }
            // Only the file name is returned, relative to the folder.
            return fileName;
        }
        #endregion
     

      
        #region 处理属性值为：“ 列名1:列名1的选项值1|列名1:列名1的选项值2|列名2：列名2的选项值3^列名2：列名2的选项值4 ”的格式
      
        #region HandleShipWay
        /// <summary>
        /// 处理配送方式，返回上架方式（使用邮费模板时为模板编码）
        /// </summary>
        /// <param name="shipSlow">平邮</param>
        /// <param name="shipFast">快递</param>
        /// <param name="shipEMS">EMS</param>
        /// <param name="shipWay"></param>
        /// <param name="useShipTpl"></param>
        /// <param name="shipTplId"></param>
        /// <param name="actualShipSlow"></param>
        /// <param name="actualShipFast"></param>
        /// <param name="actualShipEMS"></param>
        /// <param name="actualShipTpl"></param>
        /// <returns></returns>
        private string HandleShipWay(string shipSlow, string shipFast, string shipEMS, string shipWay, string useShipTpl, string shipTplId, out string actualShipSlow, out string actualShipFast, out string actualShipEMS, out string actualShipTpl)
        {
            // Any output a branch below does not set stays "0". Way "1" and unknown ways set none
            // of them, the fee branch leaves the template at "0", and the template branch leaves
            // all three fees at "0".
            actualShipSlow = "0";
            actualShipFast = "0";
            actualShipEMS = "0";
            actualShipTpl = "0";

            // An empty ship way falls back to the shop default. If it is still empty, "" is
            // returned and every output stays "0".
            if (defaultValueDTO != null && string.IsNullOrEmpty(shipWay))
            {
                shipWay = DataConvert.ToString(defaultValueDTO.shipWay);
            }
            if (string.IsNullOrEmpty(shipWay))
            {
                return "";
            }
            switch (shipWay.Trim())
            {
                case "1":
             
                    break;
                case "2":
                    // Only for way "2": an empty useShipTpl takes the shop default, and any value
                    // other than "1" means fixed fees.
                    if (defaultValueDTO != null && string.IsNullOrEmpty(useShipTpl))
                    {
                        useShipTpl = defaultValueDTO.useShipTpl;
                    }
                    bool flag1 =  useShipTpl.Trim() == "1" ? true : false;
                    if (!flag1)
                    {
                        // Fees come from the row, and each empty one is replaced by the default's
                        // value passed through DataConvert.ToDecimal. For example, an empty
                        // shipSlow with a default of 10 gives "10".
                        actualShipSlow = shipSlow;
                        actualShipFast = shipFast;
                        actualShipEMS = shipEMS;
                        if (defaultValueDTO != null)
                        {
                            if (string.IsNullOrEmpty(shipSlow))
                            {
                                actualShipSlow = DataConvert.ToDecimal(defaultValueDTO.shipSlow).ToString();
                            }
                            if (string.IsNullOrEmpty(shipFast))
                            {
                                actualShipFast = DataConvert.ToDecimal(defaultValueDTO.shipFast).ToString();
                            }
                            if (string.IsNullOrEmpty(shipEMS))
                            {
                                actualShipEMS = DataConvert.ToDecimal(defaultValueDTO.shipEMS).ToString();
                            }
                        }
                    }
                    else
                    {
                        // The template id is mapped to its code. A code that parses as a short
                        // becomes both the template output and the returned ship way; otherwise
                        // both become "3".
                        shipTplId = service.GetShipTplCodeById(shipTplId);
                        short value = 0;
                        bool flag = short.TryParse(shipTplId, out value);
                        if (!flag)
                        {
                            actualShipTpl = "3";
                            shipWay = "3";
                        }
                        else
                        {
                            actualShipTpl = shipTplId;//实际邮费模板
                            shipWay = shipTplId;//上架方式
                        }

                        // When the code is empty and defaults exist, the default template id is
                        // looked up instead, and its code is used as is, overriding the "3" set
                        // above.
                        if (defaultValueDTO != null && string.IsNullOrEmpty(shipTplId))
                        {
                            shipTplId = DataConvert.ToString(defaultValueDTO.shipTplId);
                            shipTplId = service.GetShipTplCodeById(shipTplId);

                            actualShipTpl = shipTplId;//实际邮费模板
                            shipWay = shipTplId;
                        }
                    }

                    break;
                default:
              
                    break;
            }
            // The value is returned untrimmed unless the template branch replaced it.
            return shipWay;
        }
        #endregion



        #region HandleSellProperty
        /// <summary>
        /// 处理销售属性
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="stockPicPath"></param>
        /// <param name="stockJsonProp"></param>
        /// <returns></returns>
        private string HandleSellProperty(string itemId, out string stockPicPath, out string stockJsonProp)
        {
            // Each stock row adds one ';'-separated segment to the returned string and one
            // ExportNewStock to the JSON list.
            DataTable dt = service.GetSellPropByPrdId(itemId, 2);

            string product = "";

            stockPicPath = string.Empty;

            stockJsonProp = string.Empty;
            List<ExportNewStock> stockList = new List<ExportNewStock>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The segment layout is "index#props~code,price,nums,remark", e.g. a first row of
                // "0#Color:Red~A1,12.500000,3,".
                product += i.ToString() + "#";

                string propInfos = dt.Rows[i]["sellProInfos"].ToString();
                string price = dt.Rows[i]["price"].ToString();
                string num = dt.Rows[i]["nums"].ToString();
                string outerId = dt.Rows[i]["code"].ToString();
                string remark = dt.Rows[i]["remark"].ToString();


                // A non-numeric or empty price throws here, and ExportData's per-row catch then
                // drops the whole product.
                double conPrice = Convert.ToDouble(price);

                // Six decimals are kept, so 12.5 becomes "12.500000".
                string newprice = conPrice.ToString("f6");

                price = newprice;

                string propStrs = "";
                if (!string.IsNullOrEmpty(propInfos))
                {
                    string[] propArr = propInfos.Split('|');

                    foreach (string item in propArr)
                    {
                        string[] itemArr = item.Split(':');

                        // Only four-part entries are kept, as their last two parts:
                        // "a:b:Color:Red" yields "Color:Red". The kept entries are joined with '|'
                        // and the trailing one is trimmed.
                        if (itemArr.Length == 4)
                        {
                            propStrs += itemArr[2] + ":" + itemArr[3] + "|";
                        }
                    }
                    propStrs = propStrs.Trim('|');
                }

                product += propStrs + "~" + outerId + "," + price + "," + num + "," + remark + ";";

                ExportNewStock stock = new ExportNewStock();
                stock.attr = propStrs;
                stock.desc = dt.Rows[i]["remark"].ToString();
                stock.num = dt.Rows[i]["nums"].ToString();
                // The JSON price is the stock price times 100, so 12.5 becomes "1250".
                stock.price = Convert.ToDouble(DataConvert.ToDecimal(dt.Rows[i]["price"]) * 100).ToString();
                stock.saleAttr = dt.Rows[i]["saleAttr"].ToString();
                stock.skuId = dt.Rows[i]["skuId"].ToString();
                stock.specAttr = "";
                stock.stockId = dt.Rows[i]["code"].ToString();

                stockList.Add(stock);
            }

            // The JSON uses the property names as declared in ExportNewStock, such as "saleAttr"
            // and "stockId".
            stockJsonProp = JsonConvert.SerializeObject(stockList);
            product = product.Trim(';');

            // Custom property values that have a picture file are listed as "name:value|<app
            // dir>\file", joined with ';' and the last ';' trimmed.
            IList<Entity> entity = new Entity("sp_customPropertyValue").FindByWhere("itemId = {0}", itemId);
            foreach (Entity entt in entity)
            {
                if (!string.IsNullOrEmpty(entt.GetString("picFile")))
                {
                    string picInfo = entt.GetString("customPropertyName") + ":" + entt.GetString("customPropertyValue") + "|" + AppConfig.CurrentDomainDirectory + "\\" + entt.GetString("picFile") + ";";
                    stockPicPath += picInfo;
                }
            }
            if (!string.IsNullOrEmpty(stockPicPath))
            {
                stockPicPath = stockPicPath.TrimEnd(';');
            }
            // The trailing ';' has been removed, and the string is empty when the product has no
            // stock rows.
            return product;
        }
        #endregion

        #region HandleSellProperty
        /// <summary>
        /// 处理销售属性，写入xml文件
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        private string HandleNewSellProperty(string itemId, string folderName)
        {

            // folderName must end with a separator, since the file name is appended directly.
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            string fileName = "{" + Guid.NewGuid().ToString().ToUpper() + "}.xml";
            string path = folderName + fileName;

            string stockPicPath = string.Empty;
            string stockJsonProp = string.Empty;
            string product = HandleSellProperty(itemId, out stockPicPath, out stockJsonProp);

            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xDoc.AppendChild(xDec);

            // A single Stock root carries the JSON list and the segment string as attributes.
            // XmlDocument escapes their special characters on save.
            XmlElement stockEle = xDoc.CreateElement("Stock");
            stockEle.SetAttribute("StockPicPath", string.Empty);
            stockEle.SetAttribute("StockJsonProp", stockJsonProp);
            stockEle.SetAttribute("StockProp", product);

            xDoc.AppendChild(stockEle);

            xDoc.Save(path);

            // Only the file name is returned, and ExportData stores it in sellProperty.
            return fileName;
        }
        #endregion

        #region HandleProperty
        /// <summary>
        /// 处理属性
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        private string HandleProperty(string itemId)
        {
            // Two '|'-separated lists of pid:value pairs are built: prop1Arrs from coded values
            // and propArrs from free text. They are joined with '^' at the end.
            string propArrs = "";
            string prop1Arrs = "";

            IList<Entity> propDts = service.GetPropertyByPrdId(itemId, 2);//获取产品属性子表数据

            // Holds checkbox property ids already handled, because all values of a checkbox
            // property are read in one query. Later rows with the same id are skipped.
            List<string> propNameIds = new List<string>();
            for (int i = 0; i < propDts.Count; i++)
            {
                bool imported = false;

                string propertyId = propDts[i]["propertyId"].ToString();

                #region 重复的属性不要
                for (int k = 0; k < propNameIds.Count; k++)
                {                 
                    if (propNameIds.Contains(propertyId))
                    {
                        imported = true;
                        break;
                    }
                }
                #endregion

                if (imported)
                {
                    continue;
                }
                
              
                string propertyName = propDts[i]["name"].ToString().Trim();//产品属性值 例：跑步鞋?
                string subPropertyValue = propDts[i]["value"].ToString();//例：防水 
                Entity pvalue = service.GetPropertyEntityById(propertyId);//属性对应的值实体

                #region 属性替换字符串拼接
                if (pvalue != null)
                {
                    string propName = pvalue.GetString("name").Trim();//品牌
                    string propKeys = pvalue.GetString("keys");//20158
                    string valueType = pvalue.GetString("valueType");//0

                    bool parentFlag = false;
                    parentFlag = !string.IsNullOrEmpty(pvalue.GetString("parentName"));

                    string pid = "";

                    if (!string.IsNullOrEmpty(propKeys))
                    {
                        // pid is the property key in hex, so keys "255" gives "ff". A non-numeric
                        // key throws, and the product row fails.
                        pid = Convert.ToString(Convert.ToInt32(propKeys), 16);
                    }

                    string pvid = "";

                    // For an input property with a parent name, an empty row name or a property
                    // named 其他 or 其它 only adds its raw text pair to propArrs, then moves on.
                    if (parentFlag)
                    {
                        if (valueType == ((int)EnumValueType.Input).ToString())
                        {
                            if (string.IsNullOrEmpty(propertyName) || propName == "其他" || propName == "其它")
                            {

                                propArrs += pid + ":" + subPropertyValue + "|";

                                if (System.Text.RegularExpressions.Regex.IsMatch(subPropertyValue, @"^\d+(?:\.\d+){0,1}$"))
                                {
                                    if (valueType != ((int)EnumValueType.Input).ToString())
                                    {

                                        prop1Arrs += pid + ":" + Convert.ToString(Convert.ToInt32(subPropertyValue), 16) + "|";


                                    }
                                 }

                                continue;
                            }
                        }
                    }
                

                    // Input properties put their raw text into propArrs and add pid:1 to prop1Arrs
                    // once per pid.
                    if (valueType == ((int)EnumValueType.Input).ToString())
                    {

                        propArrs += pid + ":" + subPropertyValue + "|";

                        if (prop1Arrs.IndexOf(pid + ":") == -1)
                        {
                            prop1Arrs += pid + ":" + 1 + "|";
                        }

                    }
                    else
                    {
                        // Checkbox values are 1-based bit positions summed into a mask. Values 1
                        // and 3 give 1 + 4 = 5, written as hex "5"; values 2 and 4 give 10,
                        // written "a".
                        if (valueType == ((int)(EnumValueType.Checkbox)).ToString())
                        {

                            imported = true;
                            propNameIds.Add(propertyId);

                            int value = 0;
                            IList<Entity> valueDts = service.GetPropertyByPrdIdAndPropertyId(itemId, propertyId);
                            foreach (Entity vItem in valueDts)
                            {
                                int valueIndex = DataConvert.ToInt(vItem.GetString("value"));
                                int bitValue = DataConvert.ToInt(Math.Pow(2, valueIndex - 1));

                                value = value + bitValue;
                            }

                            pvid = Convert.ToString(value, 16);
                        }
                        else
                        {
                            // When the text contains a digit run and any character outside
                            // U+FF00–U+FFFF, the first digit run is hex-encoded, so "12ml" becomes
                            // "c". Text with no digits, only such wide characters, or digits too
                            // large for int is kept as given.
                            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(subPropertyValue, @"\d+");

                            if (match.Length > 0 && System.Text.RegularExpressions.Regex.IsMatch(subPropertyValue, @"[^\uff00-\uffff]"))
                            {
                                pvid = match.Groups[0].ToString();

                                int result = 0; 

                                bool isInt = int.TryParse(pvid, out result);
                                if (isInt)
                                {
                                    pvid = Convert.ToString(Convert.ToInt32(pvid), 16);
                                }
                                else
                                {
                                    pvid = subPropertyValue;
                                }
                            }
                            else
                            {
                                pvid = subPropertyValue;
                            }
                        }
                        // Each non-input property adds exactly one pid:pvid pair to prop1Arrs.
                        prop1Arrs += pid + ":" + pvid + "|";
                    }
                }
                #endregion
            }

            // A fixed 9999:9999 pair always ends propArrs, so it is never empty after this.
            propArrs += "9999:9999|";

            prop1Arrs = prop1Arrs.Trim('|');
            propArrs = propArrs.Trim('|');
            // For example, prop1Arrs "ff:c|5:5|" and propArrs "9999:9999|" give
            // "ff:c|5:5^9999:9999".
            if (string.IsNullOrEmpty(prop1Arrs))
            {
                prop1Arrs = propArrs;
            }
            else if (!string.IsNullOrEmpty(propArrs))
            {
                prop1Arrs = prop1Arrs + "^" + propArrs;
            }

            //特殊字符替换
            prop1Arrs = prop1Arrs.Replace("’", "'");

            return prop1Arrs;
        }
        #endregion

        #endregion

       
      

        #region 拍拍库存类
        /// <summary>
        /// Serialized into the StockJsonProp attribute by HandleSellProperty. price holds the stock
        /// price times 100 as text, and specAttr is always empty.
        /// </summary>
        class ExportNewStock
        {
            public string saleAttr { get; set; }
            public string stockId { get; set; }
            public string price { get; set; }
            public string num { get; set; }
            public string desc { get; set; }
            public string attr { get; set; }
            public string specAttr { get; set; }
            public string skuId { get; set; }

        }
        #endregion
      
        /// <summary>
        /// 数据校验类型常量
        /// </summary>
        private enum EnumValueType
        {
            /// <summary>
            /// Compared as text against the stored valueType, so these numbers must match the
            /// stored codes.
            /// </summary>
            Select = 0,
            Checkbox = 1,
            Input = 2,
        }

    }
}
