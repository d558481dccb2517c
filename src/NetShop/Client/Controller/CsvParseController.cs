/*
 * Reads a product CSV file on a BackgroundWorker, turns each data row into a dictionary keyed by
 * header name, and runs every row through overridable hooks that fill a product, store it, and
 * then attach photos, a system sort and properties. Parsing starts with the configured delimiter
 * and switches between tab and comma if the header cannot be read or comes out as a single column.
 * If no rows, or only single-column rows, come out, the file is parsed once more with a comma. For
 * items already in the shop, per-user settings gathered by GetCoverContent into FieldList decide
 * which stored values replace the CSV values. Progress goes through ReportProgress, and start,
 * result and error messages go to the caller through the MessageSend event raised by SendMessage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using NetShop.Common;
using System.IO;
using System.Data;
using System.ComponentModel;
using NetShopEngine;
using DataUtil;
using NetShop.OperateUtil;
using CommonUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.OperateUtil.CommonService;
using System.Windows;

namespace NetShop.Client.Controller
{
    public partial class CsvParseController
    {
        /// <summary>
        /// Signature for MessageSend handlers; CsvEventArgs carries message text, a progress
        /// maximum, a success count and the new item ids.
        /// </summary>
        public delegate void MessageEventHandler(object sender, NetShop.Client.Controller.CsvEventArgs e);
        /// <summary>
        /// Raised directly by SendMessage with no null check, so a handler must be attached before
        /// ImportCsvData runs.
        /// </summary>
        public event MessageEventHandler MessageSend;

        /// <summary>
        /// Path reopened each time the parser switches delimiter, so the file must stay readable
        /// for the whole import.
        /// </summary>
        protected string csvPath = string.Empty;
        /// <summary>
        /// First delimiter tried; the fallbacks use its tab/comma opposite and, last, a plain
        /// comma.
        /// </summary>
        protected char delimiter = ',';

        /// <summary>
        /// Product names longer than this are cut to this length, and only for the progress text.
        /// </summary>
        protected readonly int mMaxProdNameLength = 25;
        /// <summary>
        /// When true every row is treated as new; when false each row is first looked up among
        /// existing items of realShopId.
        /// </summary>
        protected bool mCheckAllNew = true;
        /// <summary>
        /// Names of fields whose cover setting is false; for a matched existing item, each listed
        /// field keeps its stored value instead of the CSV value.
        /// </summary>
        protected List<string> FieldList = new List<string>();

        protected MoveProductService moveProductService;
        /// <summary>
        /// Ids of stored items (moved ids when the shop differs), handed to the caller in the final
        /// SendMessage.
        /// </summary>
        protected IList<int> lstNewItemIds = new List<int>();
        /// <summary>
        /// Taken from the DoWork sender; used for cancellation checks and progress reports.
        /// </summary>
        protected BackgroundWorker backgroundWorker;
        /// <summary>
        /// Reassigned whenever the parser reopens the file with another delimiter.
        /// </summary>
        protected CsvReader csvReader;
        /// <summary>
        /// Set in the constructor to the pic folder under the application startup path.
        /// </summary>
        protected string picAddress = string.Empty;
        /// <summary>
        /// When true, two lines are skipped before the header every time the file is opened.
        /// </summary>
        protected bool isTaoBao5;
        protected DataTable enumItemTable;
        protected DataTable addrTable;
        protected DataTable sysSysSortTable;
        protected ProductDetailService productDetailService;
        protected ShopService shopService;
        protected ImportCsvService csvService;

        /// <summary>
        /// Shop defaults loaded once for shopId in the constructor and passed to every
        /// AddNewProduct call.
        /// </summary>
        protected ShopDefaultValueDTO defaultValueDTO;

        protected int sysId;
        protected int shopId;
        /// <summary>
        /// Shop that items finally belong to; when it differs from shopId, each imported item is
        /// moved there and its old shop data is deleted.
        /// </summary>
        protected int realShopId;
        protected bool useDefaultValue;

        #region 构造函数
        /// <summary>
        /// Builds its own service instances and loads the shop defaults at once, so construction
        /// already reads shop data for shopId.
        /// </summary>
        public CsvParseController(int realShopId,int shopId, string csvPath, char delimiter, bool useDefaultValue, bool checkAllNew, bool isTaoBao5)
        {
            this.realShopId = realShopId;
            this.shopId = shopId;
            this.csvPath = csvPath;
            this.delimiter = delimiter;
            this.useDefaultValue = useDefaultValue;
            this.mCheckAllNew = checkAllNew;
            this.isTaoBao5 = isTaoBao5;
            this.productDetailService = new ProductDetailService();
            this.shopService = new ShopService();
            this.csvService = new ImportCsvService();
            this.moveProductService = new MoveProductService();
            this.picAddress = Application.StartupPath + "\\pic\\";
            defaultValueDTO = shopService.GetShopDefaultValue(shopId);
        }
        #endregion

        /// <summary>
        /// Looks up the shop id of an item through ImportCsvService.
        /// </summary>
        public int OnGetShopId(int itemId)
        {
            return csvService.GetShopId(itemId);
        }
        /// <summary>
        /// Reads fourteen per-user cover switches from the config section of the platform and adds
        /// the name of each switch that is false to FieldList. With no saved settings, code, name
        /// and content default to false and the others default to true, so FieldList gets code,
        /// name and content, and a matched item keeps its stored code, name and content.
        /// </summary>
        protected void GetCoverContent(int sysid)
        {
            string product = string.Empty;
            // Only PaiPai reads its own section; TaoBao and any other or unset sysId (0 when
            // HandleProduct leaves it) read the TaoBao section.
            switch (sysid)
            {
                case (int)OperateUtil.PlatfromType.TaoBao:
                    product = "TaoBao";
                    break;
                case (int)OperateUtil.PlatfromType.PaiPai:
                    product = "PaiPai";
                    break;
                default:
                    product = "TaoBao";
                    break;
            }
            bool code = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "code", "false", LoginUser.CurrentUser.UserName));
            bool name = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "name", "false", LoginUser.CurrentUser.UserName));
            bool content = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "content", "false", LoginUser.CurrentUser.UserName));
            bool property = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "property", "true", LoginUser.CurrentUser.UserName));
            bool picture = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "picture", "true", LoginUser.CurrentUser.UserName));
            bool sellProperty = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "sellProperty", "true", LoginUser.CurrentUser.UserName));
            bool price = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "price", "true", LoginUser.CurrentUser.UserName));
            bool nums = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "nums", "true", LoginUser.CurrentUser.UserName));
            bool isRepair = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "isRepair", "true", LoginUser.CurrentUser.UserName));
            bool newOrOld = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "newOrOld", "true", LoginUser.CurrentUser.UserName));
            bool isTicket = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "isTicket", "true", LoginUser.CurrentUser.UserName));
            bool payType = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "payType", "true", LoginUser.CurrentUser.UserName));
            bool shipWay = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "shipWay", "true", LoginUser.CurrentUser.UserName));
            bool isRmd = DataConvert.ToBoolean(UserConfig.GetUserConfig(product, "ImportCover", "isRmd", "true", LoginUser.CurrentUser.UserName));
            if (!code)
            {
                FieldList.Add("code");
            }            
            if (!name)
            {
                FieldList.Add("name");
            }            
            if (!content)
            {
                FieldList.Add("content");
            }            
            if (!property)
            {
                FieldList.Add("property");
            }            
            if (!picture)
            {
                FieldList.Add("picture");
            }
           
            if (!sellProperty)
            {
                FieldList.Add("sellProperty");
            }           
            if (!price)
            {
                FieldList.Add("price");
            }           
            if (!nums)
            {
                FieldList.Add("nums");
            }            
            if (!isRepair)
            {
                FieldList.Add("isRepair");
            }           
            if (!newOrOld)
            {
                FieldList.Add("newOrOld");
            }           
            if (!isTicket)
            {
               FieldList.Add("isTicket");
            }           
            if (!payType)
            {
                FieldList.Add("payType");
            }
           
            if (!shipWay)
            {
                FieldList.Add("shipWay");
            }         
            if (!isRmd)
            {
                FieldList.Add("isRmd");
            }
        }

        #region 导入CSV
        /// <summary>
        /// DoWork handler: parses every row into memory first, then stores the rows one at a time.
        /// Errors end with e.Result set to "错误" and a message through SendMessage, and are not
        /// rethrown to the worker.
        /// </summary>
        public virtual void ImportCsvData(object sender, DoWorkEventArgs e)
        {            
            // Encoding is detected once here and reused on every reopen of the file.
            _fileEncoding = GetFileEncoding(csvPath);

            int insertCount = 0;
            IDbHelper helpers = null;
            // Must be run as a BackgroundWorker handler; any other sender throws below and ends in
            // the general catch as an error message.
            backgroundWorker = sender as BackgroundWorker;

            List<Dictionary<string, string>> lstsingleRecord = new List<Dictionary<string, string>>();
            
            int importCount = 0;
            StreamReader reader = null;
           
            try
            {
                if (backgroundWorker == null)
                {
                    throw new Exception("导入时发生错误");
                }
               
                reader = new StreamReader(this.csvPath, _fileEncoding);
                if (isTaoBao5)
                {
                    reader.ReadLine();
                    reader.ReadLine();
                }
                // The first attempt uses the configured delimiter, and MissingFieldAction makes
                // short rows yield empty strings instead of throwing.
                using (csvReader = new CsvReader(reader, true, this.delimiter))
                {
                    csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                    try
                    {
                        // Reading FieldCount forces the header row to be parsed, so a header that
                        // cannot be parsed with this delimiter fails here and triggers the reopen
                        // below.
                        int fieldCount = csvReader.FieldCount;
                    }
                    catch (System.Exception ex)
                    {
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                            reader = null;
                        }
                        reader = new StreamReader(this.csvPath, _fileEncoding);
                        if (isTaoBao5)
                        {
                            reader.ReadLine();
                            reader.ReadLine();
                        }
                        if (csvReader != null)
                        {
                            csvReader.Dispose();
                        }
                        // Reopens with the opposite delimiter: a tab becomes a comma, and any
                        // other value becomes a tab. For example, ',' becomes '\t'.
                        csvReader = new CsvReader(reader, true, this.delimiter == '\t' ? ',' : '\t') { MissingFieldAction = MissingFieldAction.ReplaceByEmpty };
                        int fieldCount = csvReader.FieldCount;
                    }
                    // A header that parses into one field means the delimiter did not split it, so
                    // the file is reopened with the opposite delimiter. This is worked out from
                    // this.delimiter again, so it repeats the same choice as the catch above.
                    if (csvReader.FieldCount <= 1)
                    {
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                            reader = null;
                        }
                        
                        reader = new StreamReader(this.csvPath, _fileEncoding);
                        if (isTaoBao5)
                        {
                            reader.ReadLine();
                            reader.ReadLine();
                        }
                        
                        if (csvReader != null)
                        {
                            csvReader.Dispose();
                        }
                        csvReader = new CsvReader(reader, true, this.delimiter == '\t' ? ',' : '\t') { MissingFieldAction = MissingFieldAction.ReplaceByEmpty };
                        int fieldCount = csvReader.FieldCount;
                    }
                    // The reader was created with hasHeaders true, so the first row gives the keys
                    // and is not returned as a record.
                    string[] headers = csvReader.GetFieldHeaders();

                    // Cancellation ends the read loop early; rows already read stay in the list
                    // and the store loop below stops at once.
                    while (csvReader.ReadNextRecord())
                    {
                        if (backgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        Dictionary<string, string> singleRecord = new Dictionary<string, string>();
                        try
                        {
                            // If two headers share a name, the later column overwrites the earlier
                            // one in the dictionary; a row that throws while being read is
                            // skipped.
                            for (int i = 0; i < headers.Length; i++)
                            {
                                singleRecord[headers[i]] = csvReader[i];
                            }
                        }
                        catch (System.Exception ex)
                        {
                            continue;
                        }
                        
                        lstsingleRecord.Add(singleRecord);
                        importCount++;
                    }
                    // Passes the number of parsed rows as maxProgress before any row is stored.
                    SendMessage("", importCount, null, null);
                }
                // No rows, or a first row with a single key, means the split did not work, so all
                // rows are dropped and the file is parsed again with a comma.
                if (lstsingleRecord.Count == 0 || lstsingleRecord[0].Count == 1)
                {
                    lstsingleRecord.Clear();
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
                    }
                    
                    reader = new StreamReader(this.csvPath, _fileEncoding);
                    if (isTaoBao5)
                    {
                        reader.ReadLine();
                        reader.ReadLine();
                    }
                   
                    if (csvReader != null)
                    {
                        csvReader.Dispose();
                    }
                    // In this last pass a row that cannot be read stops the whole import with a
                    // format error, instead of being skipped.
                    using (csvReader = new CsvReader(reader, true, ','))
                    {
                        csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                        int fieldCount = csvReader.FieldCount;
                        string[] headers = csvReader.GetFieldHeaders();

                        while (csvReader.ReadNextRecord())
                        {
                            if (backgroundWorker.CancellationPending)
                            {
                                e.Cancel = true;
                                break;
                            }
                            Dictionary<string, string> singleRecord = new Dictionary<string, string>();
                            try
                            {
                                for (int i = 0; i < headers.Length; i++)
                                {
                                    singleRecord[headers[i]] = csvReader[i];
                                }
                                //使用了该逗号进行分割
                            }
                            catch (System.Exception ex)
                            {
                                throw new Exception("请选择正确的csv格式导入");
                            }
                            lstsingleRecord.Add(singleRecord);
                            importCount++;
                        }
                        SendMessage("", importCount, null, null);
                    }
                }
                // From here importCount counts stored rows and drives ReportProgress.
                importCount = 0;

                foreach (Dictionary<string, string> singleRecord in lstsingleRecord)
                {                    
                    if (backgroundWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    ProductItemDTO productDTO = new ProductItemDTO();
                    
                    // Each row gets its own helper from the factory, which is passed to
                    // AddNewProduct and every later hook for that row.
                    helpers = DataUtil.DbHelperFactory.GetDbHelper();

                    int itemId = 0;
                    int newProductId = 0;
                    try
                    {
                        // HandleProduct fills the DTO from the row first, because GetCoverContent
                        // needs the sysId it sets.
                        HandleProduct(productDTO, singleRecord);
                        GetCoverContent(productDTO.sysId);

                        // Captured from the CSV values before any override, so the lookup below
                        // and the progress text use the file's name, code and key.
                        string prodName = productDTO.name;
                        string prodCode = productDTO.code;
                        string onlineKey = productDTO.onlineKey;
                        bool changeProperty = true;
                        bool changeSellProperty = true;
                        bool changePicture = true;
                        
                        // The lookup is by online key, code and name within realShopId. On a match
                        // the stored id and state go into the DTO, and each field in FieldList
                        // takes the stored value.
                        if (!mCheckAllNew)
                        {
                            DataUtil.Entity itemEnt = productDetailService.GetItemEnt(onlineKey,prodCode, prodName, realShopId);
                            if (itemEnt != null)
                            {
                                productDTO.id = itemEnt.GetInt("id");
                                productDTO.state = itemEnt.GetInt("state");
                                // The stored content is read once per matched item, whether or not
                                // "content" is in FieldList.
                                string content = new ProductListService().GetContent(false, itemEnt.GetInt("id"));
                                foreach (string field in FieldList)
                                {
                                    switch (field)
                                    {
                                        case "code":
                                            productDTO.code = itemEnt.GetString("code");
                                            break;
                                        case "name":
                                            productDTO.name = itemEnt.GetString("name");
                                            break;
                                        case "content":
                                            productDTO.content = content;
                                            break;
                                        // Property, picture and sell property are not held in the
                                        // DTO; they become flags for the hooks, and a kept picture
                                        // also sets photoModified to 0.
                                        case "property":
                                            changeProperty = false;
                                            break;
                                        case "picture":
                                            productDTO.photoModified = 0;
                                            changePicture = false;
                                            break;
                                        case "sellProperty":
                                            changeSellProperty = false;
                                            break;
                                        case "price":
                                            productDTO.price = DataConvert.ToDecimal(itemEnt["price"]);
                                            break;
                                        case "nums":
                                            productDTO.nums = itemEnt.GetInt("nums");
                                            break;
                                        case "isRepair":
                                            productDTO.isRepair = itemEnt.GetString("isRepair");
                                            productDTO.repairName = itemEnt.GetString("repairName");
                                            break;
                                        case "newOrOld":
                                            productDTO.newOrOld = itemEnt.GetString("newOrOld");
                                            break;
                                        case "isTicket":
                                            productDTO.isTicket = itemEnt.GetString("isTicket");
                                            productDTO.ticketName = itemEnt.GetString("ticketName");
                                            break;
                                        case "payType":
                                            productDTO.payType = itemEnt.GetString("payType");
                                            productDTO.sellTypeName = itemEnt.GetString("sellTypeName");
                                            break;
                                        case "shipWay":
                                            productDTO.shipWay = itemEnt.GetString("shipWay");
                                            productDTO.shipWayName = itemEnt.GetString("shipWayName");
                                            productDTO.useShipTpl = itemEnt.GetString("useShipTpl");
                                            productDTO.shipTplId = itemEnt.GetInt("shipTplId");
                                            productDTO.shipSlow = DataConvert.ToDecimal(itemEnt.GetString("shipSlow"));
                                            productDTO.shipFast = DataConvert.ToDecimal(itemEnt.GetString("shipFast"));
                                            productDTO.shipEMS = DataConvert.ToDecimal(itemEnt.GetString("shipEMS"));
                                            break;
                                        case "isRmd":
                                            productDTO.isRmd = itemEnt.GetString("isRmd");
                                            break;
                                    }
                                }
                            }
                        }

                        // For example, a 30-character name shows only its first 25 characters in
                        // the progress text; the DTO name is left as it is.
                        if (!string.IsNullOrEmpty(prodName))
                        {
                            prodName = (prodName.Length > mMaxProdNameLength ? prodName.Substring(0
                                , mMaxProdNameLength) : prodName);
                        }
                       
                        // itemId comes from this call, so the hooks below can only run once the
                        // product row exists.
                        bool flag = productDetailService.AddNewProduct(helpers, defaultValueDTO, productDTO, out itemId);
                        
                        // A refused row is counted in insertCount, skips the hooks and the move,
                        // and adds nothing to progress.
                        if (!flag)
                        {
                            insertCount++;
                            continue;
                        }
                        
                        // Order matters: photos, sort and properties all attach to itemId, which
                        // exists only after AddNewProduct. changePicture and changeProperty say
                        // whether the file's values replace stored ones.
                        HandlePhoto(itemId, singleRecord, helpers, changePicture);
                        HandleSysSort(itemId, singleRecord, helpers);
                        HandleProperty(itemId, singleRecord,helpers, changeProperty, changeSellProperty);

                        // When the real shop differs, the item is copied with its content to
                        // realShopId, the import-shop copy is deleted, and the new id is recorded
                        // instead.
                        if (realShopId != shopId)
                        {
                            newProductId = moveProductService.MoveProduct(helpers, itemId, realShopId, productDTO.content, "0");
                            csvService.DeleteOldShopData(helpers, itemId);
                            lstNewItemIds.Add(newProductId);
                        }
                        else
                        {
                            lstNewItemIds.Add(itemId);
                        }

                        
                        
                        backgroundWorker.ReportProgress(++importCount, "正在导入: " + prodName + "...");
                    }
                    catch (System.Exception ex)
                    {
                        // Only this message stops the whole import, as a platform mismatch through
                        // the KeyNotFoundException handler; any other error is logged and the loop
                        // moves on to the next row.
                        if (ex.Message == "选择的CSV文件与平台不一致")
                        {
                            throw new KeyNotFoundException();
                        }
                        ExceptionLog.WriteLog("导入CSV时出错，部分字段可能缺失，" + ex.ToString());
                    }
                }
                // Checked again after the loop, so a cancel asked for during the last row is still
                // reported.
                if (backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                }
                // The success count is the number of parsed rows minus the rows AddNewProduct
                // refused, and it is sent as a string with the collected ids.
                SendMessage("成功导入了" + (lstsingleRecord.Count - insertCount) + "条数据..."
                    , -1, (lstsingleRecord.Count - insertCount).ToString(), lstNewItemIds);
            }
            catch (KeyNotFoundException ex)
            {
                // The "错误" result lets the completion handler tell failure apart from a normal
                // finish.
                e.Result = "错误";
                SendMessage("发生错误：选择的文件与平台格式不一致，请重新选择文件或平台", -1, null, null);
            }
            catch (MissingFieldCsvException ex)
            {
                ExceptionLog.WriteLog(ex);
                e.Result = "错误";
                SendMessage("发生错误：文件数据错误 ,字段缺失", -1, null, null);
            }
            catch (MalformedCsvException ex)
            {
                ExceptionLog.WriteLog(ex);
                e.Result = "错误";
                SendMessage("发生错误：不能解析文件,请选择与导入文件相匹配的平台", -1, null, null);
            }
            catch (System.Exception ex)
            {
                string message = ex.Message;
                // A resource-lookup failure with this text is shown to the user as a wrong CSV
                // format instead of the raw message.
                if (ex.Message.IndexOf("未能找到任何适合于指定的区域性或非特定区域性的资源") >= 0)
                {
                    message = "请选择正确的csv格式导入";
                }
                ExceptionLog.WriteLog(message);
                e.Result = "错误";
                SendMessage("发生错误：" + message, -1, null, null);
            }
            finally
            {
                // Closes whichever reader was opened last; earlier ones are closed on each reopen.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// 判断文件的编码类型
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected Encoding GetFileEncoding(string fileName)
        {
                // The detected encoding is turned into its BodyName and looked up again. An empty
                // or null path, or an empty name, falls back to Encoding.Default.
                string codeName =string.Empty;
                if (!string.IsNullOrEmpty(fileName))
                {
                    TxtFileEncoding obj = new TxtFileEncoding();
                    System.Text.Encoding encode = obj.GetEncoding(fileName);
                    codeName = encode.BodyName.ToString();
                }
                if (!string.IsNullOrEmpty(codeName))
                {
                    return System.Text.Encoding.GetEncoding(codeName);
                }
                else
                {
                    return System.Text.Encoding.Default;
                }     
        }

        /// <summary>
        /// Subclass hook for order rows; the base does nothing.
        /// </summary>
        protected virtual void HandleOrder(OrderPropertyDTO orderDTO, Dictionary<string, string> record)
        {
        }

        protected virtual void HandleOrderProduct(OrderProductPropertyDTO orderProductDTO, Dictionary<string, string> record)
        {
        }

        /// <summary>
        /// Subclass hook that maps row values into the DTO; the base leaves the DTO at its
        /// defaults, so sysId stays 0.
        /// </summary>
        protected virtual void HandleProduct(ProductItemDTO productDTO, Dictionary<string, string> record)
        {
        }

        /// <summary>
        /// Subclass hook for photos; isCoverPhoto is false when the matched item keeps its stored
        /// picture.
        /// </summary>
        protected virtual void HandlePhoto(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverPhoto)
        {
        }

        /// <summary>
        /// Subclass hook that links the stored item to a system sort from the row.
        /// </summary>
        protected virtual void HandleSysSort(int productId, Dictionary<string, string> record, IDbHelper helper)
        {
        }

        /// <summary>
        /// Subclass hook for properties; the two flags are false when the matched item keeps its
        /// stored properties or sell properties.
        /// </summary>
        protected virtual void HandleProperty(int productId, Dictionary<string, string> record, IDbHelper helper, bool isCoverProperty, bool isCoverSellPro)
        {
        }  

        /// <summary>
        /// Default encoding before an import starts; ImportCsvData replaces it with the detected
        /// one.
        /// </summary>
        protected Encoding _fileEncoding = System.Text.Encoding.Default;

        #region ems new private property, method
        /// <summary>
        /// In the shown calls maxProgress is the parsed row count at the start and -1 for final and
        /// error messages, where successCount and the id list are set only on success.
        /// </summary>
        protected virtual void SendMessage(string message, int maxProgress, string successCount, IList<int> lstNewItemIds)
        {
            MessageSend(this, new CsvEventArgs(message,maxProgress,successCount, lstNewItemIds));
        }
        #endregion

        #endregion
    }
}
