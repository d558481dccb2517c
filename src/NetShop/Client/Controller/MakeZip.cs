/*
 * Downloads a URL to a local file, packs a chosen set of products into a .sszg package (an .sdf
 * database plus copies of their pictures), and runs batch order-remark and download-detail
 * operations with progress reporting. A download goes from DownloadFile to GetStreamReader for the
 * response, then to WriteDataToStoredFile, which copies bytes into a file that GetFileStream has
 * just recreated. An export runs inside a BackgroundWorker's DoWork handler: ExportData makes a
 * uniquely named temporary folder, copies table rows into a .sdf path inside it, copies picture
 * files beside it, zips the folder and deletes it. ExportData shares the fields service, tmpFolder
 * and zipFileName with DeleteTempFileAndFolder, which it calls whenever it sees a cancellation.
 * The progress-bar controllers pick a handler from a string code, process items one at a time,
 * collect the items that failed in resultList, and turn a non-empty failure list into a single
 * Exception returned through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using CommonUtil;
using DataUtil;
using System.Data;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using System.Threading;
using System.Data.SqlServerCe;
using System.IO.Compression;
using NetShop.OperateUtil;
using NetShop.Common;
using NetShopEngine;


namespace NetShop.Client.Controller
{
    /// <summary>
    /// Holds only static methods that keep their state in locals, so separate downloads share
    /// nothing through this class.
    /// </summary>
    public class FileDownloader
    {

        /// <summary>
        /// Logs errors and swallows them, so a caller sees no difference between success and
        /// failure. An existing target file is deleted only after a response stream has been
        /// obtained. If the copy fails partway, the bytes already written stay in the file.
        /// </summary>
        public static void DownloadFile(string url, string saveFileName)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(saveFileName))
            {
                return;
            }

            StreamReader sr = null;
            HttpWebResponse webResponse = null;

            try
            {
                // The response is handed back through the out parameter so that the finally block
                // below can close it even when the copy throws.
                sr = GetStreamReader(url,out webResponse);
                if (sr != null)
                {
                    // Nothing has been read through the reader yet, so its base stream is still at
                    // the start. Copying raw bytes from it keeps binary content unchanged and
                    // avoids any text decoding.
                    WriteDataToStoredFile(sr.BaseStream, saveFileName);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex);
            }
            finally
            {

                // Closing the reader also closes the response stream beneath it. The response
                // object itself is closed separately below.
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }

                if (webResponse != null)
                {
                    webResponse.Close();
                    webResponse = null;
                }
            }
        }

        #region 获取检测数据连接的StreamReader
        /// <summary>
        /// Returns null, with the out response set to null, when the request fails for any reason.
        /// This includes an HTTP error status, which GetResponse reports by throwing a
        /// WebException. The caller then writes nothing.
        /// </summary>
        private static StreamReader GetStreamReader(string strStreamURL, out HttpWebResponse httpWebResponse)
        {
            StreamReader sr = null;
            Stream resStream = null;
            HttpWebRequest webRequest = null;
            httpWebResponse = null;
            try
            {
                webRequest = (HttpWebRequest)UrlUtil.GetHttpWebRequest(strStreamURL);
                // The timeouts are in milliseconds. This one allows 150 s for obtaining the
                // response, while ReadWriteTimeout below allows 15 s for each read or write on the
                // stream during the copy.
                webRequest.Timeout = 150000;
                webRequest.ReadWriteTimeout = 15000;
                webRequest.Headers.Set("Pragma", "no-cache");
                httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                resStream = httpWebResponse.GetResponseStream();
                if (resStream != null)
                {
                    sr = new StreamReader(resStream);
                }
            }
            catch (Exception ex)
            {
                // A response obtained before the failure is closed here, because the caller only
                // closes a response it receives back.
                Log.WriteLog(ex);
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                    httpWebResponse = null;
                }
            }

            return sr;
        }
        #endregion

        #region 将文件保存到 指定位置
        /// <summary>
        /// Copies the stream in chunks of up to 1024 bytes until Read returns 0, which marks the
        /// end of the stream. Failures are logged, and the file is still closed in the finally
        /// block.
        /// </summary>
        private static void WriteDataToStoredFile(Stream baseStream, string fileName)
        {
            FileStream fs = null;
            try
            {
                fs = GetFileStream(fileName);

                byte[] bBuffer = new byte[1024];
                int iRead = -1;
                do
                {
                    // Read may return fewer bytes than the buffer holds, so only iRead bytes are
                    // written. For example, a 2500-byte body can arrive as 1024, 1024 and 452
                    // bytes, followed by 0, which ends the loop.
                    iRead = baseStream.Read(bBuffer, 0, bBuffer.Length);
                    if (iRead > 0)
                    {
                        fs.Write(bBuffer, 0, iRead);
                    }
                }
                while (iRead > 0);
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        #endregion

        #region 获取一个存储的位置的流
        /// <summary>
        /// Deletes any existing file, creates missing parent folders, and then opens a new empty
        /// file for writing. The caller owns the returned stream and must close it.
        /// </summary>
        private static FileStream GetFileStream(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);

            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }

            FileStream fs = fileInfo.Create();

            return fs;
        }
        #endregion
    }

    /// <summary>
    /// Exports the selected products into a .sszg package. The constructor only stores the ids and
    /// the chosen path. ExportData does all the work and fills the fields that
    /// DeleteTempFileAndFolder later reads, so cleanup acts only on the most recent export.
    /// </summary>
    public class SszgWriteController : CsvWriteController
    {
        #region 变量
        /// <summary>
        /// Passed to ExportCsvService as the password for the .sdf file path.
        /// </summary>
        readonly string SSZG_DB_PWD = "<db-password>";

        private BackgroundWorker bgWorker;

        private string filePath = string.Empty;

        /// <summary>
        /// Kept as a field so that DeleteTempFileAndFolder and the finally block in ExportData can
        /// dispose its source and destination connections. It stays null until ExportData
        /// constructs it, and while it is null DeleteTempFileAndFolder does nothing.
        /// </summary>
        ExportCsvService service;

        private string[] productIds;

        /// <summary>
        /// Set in ExportData to a path ending in a separator, such as "D:\out\tmp_&lt;32 hex
        /// digits&gt;\". It is empty before the first export.
        /// </summary>
        private string tmpFolder = string.Empty;

        /// <summary>
        /// Path of the package built by the last export. DeleteTempFileAndFolder deletes this file
        /// when a cancellation arrives after packing.
        /// </summary>
        private string zipFileName = string.Empty;
        #endregion

        #region 构造函数
        public SszgWriteController(string[] productIds, string filePath)
        {
            this.productIds = productIds;
            this.filePath = filePath;
        }

        /// <summary>
        /// This override yields no CSV rows. This controller's output is produced entirely in
        /// ExportData.
        /// </summary>
        protected override List<string[]> PrepareCSVData(DataTable dtProducts) 
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Keeps only the entries that parse as a long after trimming, and writes each back in
        /// canonical form. The list spliced into the IN (...) queries therefore holds only digits,
        /// minus signs and commas. For example, {" 12", "x", null, "007"} gives "12,7". If no entry
        /// parses, the result is an empty string.
        /// </summary>
        private static string JoinIds(string[] ids)
        {
            List<string> safeIds = new List<string>();
            foreach (string id in ids)
            {
                long value;
                if (id != null && long.TryParse(id.Trim(), out value))
                {
                    safeIds.Add(value.ToString());
                }
            }
            return string.Join(",", safeIds.ToArray());
        }

        #region 数据导出
        /// <summary>
        /// The sender must be a BackgroundWorker, because it is used later without a null check. An
        /// empty id array returns before any folder is created. Any exception is logged and
        /// reported through SendMessage with "0". The connections are disposed in the finally
        /// block, but the catch path does not remove the temporary folder or the package.
        /// </summary>
        public override void ExportData(object sender,DoWorkEventArgs e)
        {
            if (productIds.Length <= 0)
            {
                return;
            }

            string dbPassWord = this.SSZG_DB_PWD;
            int currentProgeress = 0;

            try
            {

                bgWorker = sender as BackgroundWorker;

                // Strips the file name to leave the folder with its trailing separator. For
                // example, "D:\out\a.sszg" gives "D:\out\", and the temporary folder becomes a
                // new, uniquely named "tmp_..." folder under "D:\out\".
                string fileFolder = filePath.Replace(Path.GetFileName(filePath), "");

                //文件临时目录
                tmpFolder = fileFolder;
                if (!tmpFolder.EndsWith("\\"))
                {
                    tmpFolder = tmpFolder + "\\";
                }

                // The "N" format gives 32 hex digits without hyphens, so each export gets its own
                // folder. The trailing separator lets later code append names directly.
                tmpFolder = tmpFolder + "tmp_" + Guid.NewGuid().ToString("N") + "\\";

                if (!Directory.Exists(tmpFolder))
                {
                    Directory.CreateDirectory(tmpFolder);
                }

                // The database file is named after the chosen file. "a.sszg" gives "tmp_...\a.sdf".
                string sdfFileNameNoExt = Path.GetFileNameWithoutExtension(filePath);

                string sdfFileName = tmpFolder + sdfFileNameNoExt + ".sdf";
                // Built after the folder exists, with the ids, the .sdf path inside the temporary
                // folder and the password. Because service is now set, a cancellation from this
                // point on reaches the folder deletion in DeleteTempFileAndFolder.
                service = new ExportCsvService(productIds, sdfFileName, dbPassWord);

                if (bgWorker.CancellationPending)
                {
                    e.Cancel = true;
                    this.DeleteTempFileAndFolder();
                    return;
                }

                

                string[] tableNameList ={"sp_item", "sp_itemContent", "sp_property", "sp_sellProperty", "sp_sysSort", "sp_customProperty", "sp_customPropertyValue", "sys_userConfig", "sys_shopShip","sp_pictures","amazon_sp_item","amazon_sp_itemWarranty","amazon_sp_itemWarnings","amazon_sp_itemKeyWords","sp_foodSecurity"};

                string sql = string.Empty;

                // There are 15 tables, so this is 17. SendMessage receives 17 before any copy
                // starts. The loop then reports i + 3, which runs from 3 for the first table to 17
                // for the last, and 17 is reported again after packing.
                currentProgeress = tableNameList.Length+2;

                this.SendMessage("", currentProgeress, null);

                BaseController baseController = new BaseController();

                // Writes a SysVersion value when none is stored yet, before the loop copies the
                // sys_userConfig rows with section 'System' and key 'SysVersion'.
                var sysVer = baseController.GetUserConfig("AppConfig", "System", "SysVersion");

                if (string.IsNullOrEmpty(sysVer))
                {
                    baseController.SetUserConfig("AppConfig", "System", "SysVersion", UpdateHelper.CurVersioin);
                }

                string field = "itemId";
                for (var i = 0; i < tableNameList.Length; i++)
                {
                    // This uses break rather than return, so execution falls through to the
                    // connection disposal and the next cancellation check. That check calls
                    // DeleteTempFileAndFolder again and then returns.
                    if (bgWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        this.DeleteTempFileAndFolder();
                        break;
                    }

                    // Only the first table, sp_item, is filtered on its own id column. The
                    // product-related tables are filtered on itemId. For ids {"12","7"} the first
                    // query is "SELECT * FROM [sp_item] WHERE id in(12,7)".
                    if(i == 0)
                    {
                        field = "id" ;
                    }else
                    {
                        field = "itemId";
                    }

                    // Two tables are not filtered by product. sys_userConfig contributes only its
                    // version row, and sys_shopShip is copied in full.
                    if (tableNameList[i].ToLower() == "sys_userconfig")
                    {
                        sql = string.Format("SELECT * FROM [{0}] WHERE sectionName='System' AND configKey='SysVersion'", tableNameList[i]);
                    }
                    else if (tableNameList[i].ToLower() == "sys_shopship")
                    {
                        sql = string.Format("SELECT * FROM [{0}]", tableNameList[i]);
                    }
                    else 
                    {
                        sql = string.Format("SELECT * FROM [{0}] WHERE {1} in({2})", tableNameList[i],field, JoinIds(productIds));
                    }
                    // Receives the query text and the table name, one table at a time in the order
                    // of the list above.
                    service.CopyTable(sql, tableNameList[i]);

                    bgWorker.ReportProgress(i + 3);
                }

                // The connections are released after the last table and before the folder holding
                // the .sdf path is packed and deleted. The finally block disposes them again.
                if (service.srcConnection != null)
                {
                    service.srcConnection.Dispose();
                }

                if (service.destConnection != null)
                {
                    service.destConnection.Dispose();
                }

                if (bgWorker.CancellationPending)
                {
                    e.Cancel = true;
                    this.DeleteTempFileAndFolder();
                    return;
                }

                //复制相关数据的图片
                var dtImg = new Entity("sp_pictures").FindByWhere("itemid in (" + JoinIds(productIds) + ")", "localpath");

                // Collects relative picture paths from two sources: the localpath column of
                // sp_pictures and those sp_property values that look like image file names.
                IList<String> picList = new List<String>();

                for (int i = 0; i < dtImg.Count; i++)
                {
                    if (dtImg[i]["localpath"] != null)
                    {
                        // One localpath value can hold several paths separated by '|', and empty
                        // pieces are dropped. For example, "img\a.jpg||img\b.jpg" adds two
                        // entries.
                        string[] imgPaths = dtImg[i]["localpath"].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string imgPath in imgPaths)
                        {
                            picList.Add(imgPath);
                        }
                    }
                }


                var dtPropertyPic = new Entity("sp_property").FindByWhere("itemId in (" + JoinIds(productIds) + ")", "value");

                for (int i = 0; i < dtPropertyPic.Count; i++)
                {
                    if (dtPropertyPic[i]["value"] != null)
                    {
                        string val = dtPropertyPic[i]["value"].ToString();

                        // The pattern matches when the value contains any character followed by
                        // jpg, png, jpeg, bmp or gif in lower case, as in "img/red.jpg". A
                        // matching value is taken whole as a path.
                        if (System.Text.RegularExpressions.Regex.IsMatch(val, ".(jpg|png|jpeg|bmp|gif)"))
                        {
                            picList.Add(val);
                        }
                    }
                }


                FileInfo fi = new FileInfo(filePath);
                // Holds the chosen file name up to its last dot, for example "a" for "a.sszg". It
                // names both the picture subfolder and the package. A name with no dot makes
                // Substring throw, and the catch block reports that.
                var fileExt = fi.Name.Substring(0, fi.Name.LastIndexOf("."));
                string localPicFolder=tmpFolder+fileExt;

                Directory.CreateDirectory(localPicFolder);

                string fileName;
                foreach (string fp in picList)
                {
                    // Paths are resolved against AppConfig.CurrentDomainDirectory. Missing files
                    // are skipped without a message.
                    fileName = Path.GetFileName(AppConfig.CurrentDomainDirectory + fp);

                    if (System.IO.File.Exists(AppConfig.CurrentDomainDirectory + fp))
                    {
                        // Files are copied flat by file name with overwrite on. Two pictures that
                        // share a name but come from different folders therefore leave only the
                        // one copied last.
                        System.IO.File.Copy(AppConfig.CurrentDomainDirectory + fp, localPicFolder+"\\"+fileName, true);
                    }
                }

                var tmpFolder2 = tmpFolder;

                // The package goes in the chosen folder and always gets the .sszg extension. For
                // example, "D:\out\a.zip" produces "D:\out\a.sszg".
                zipFileName = fileFolder + fileExt + ".sszg";

                string errorMsg = string.Empty;
                
                // Packs everything under tmp (the .sdf and the picture folder) into
                // "<folder><name>.sszg". The temporary folder is removed next either way, and a
                // non-empty error text is reported as a failure.
                NetShop.Common.Zip.PackFiles(zipFileName, tmpFolder2,out errorMsg);


                if (Directory.Exists(tmpFolder))
                {
                    Directory.Delete(tmpFolder,true);
                }

                if (!string.IsNullOrEmpty(errorMsg))
                {
                    this.SendMessage(errorMsg, -1, "0");
                    return;
                }

                // A cancellation that arrives after packing still undoes the export:
                // DeleteTempFileAndFolder also deletes the finished package.
                if (bgWorker.CancellationPending)
                {
                    this.DeleteTempFileAndFolder();
                    e.Cancel = true;
                    return;
                }

                bgWorker.ReportProgress(currentProgeress);

                // The count sent with the success message is the number of ids requested, not the
                // number of rows or pictures copied.
                this.SendMessage("导出成功", -1, this.productIds.Length.ToString());

            }
            catch (Exception ex)
            {
                // Only errors thrown in this method arrive here. Pack failures arrive as errorMsg
                // instead and are reported above with the same "0".
                ExceptionLog.WriteLog(ex);
                this.SendMessage(ex.Message, -1, "0");
            }
            finally
            {
                if (service != null)
                {
                    if (service.srcConnection != null)
                    {
                        service.srcConnection.Dispose();
                    }

                    if (service.destConnection != null)
                    {
                        service.destConnection.Dispose();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Disposes the connections first and then removes the temporary folder that contains the
        /// .sdf path, followed by the package file. Each step checks existence first, so repeated
        /// calls during one cancellation do no harm.
        /// </summary>
        protected override void DeleteTempFileAndFolder()
        {
            if(service == null)
            {
                return;
            }

            if (service.srcConnection != null)
            {
                service.srcConnection.Dispose();
            }

            if (service.destConnection != null)
            {
                service.destConnection.Dispose();
            }

            if (System.IO.Directory.Exists(tmpFolder))
            {
                System.IO.Directory.Delete(tmpFolder, true);
            }

            if (System.IO.File.Exists(zipFileName))
            {
                System.IO.File.Delete(zipFileName);
            }
        }
    }


    /// <summary>
    /// Creates an ImportCsvService for each controller instance and uses it to look up shops in a
    /// .sdf file.
    /// </summary>
    public class ImportExportController : BaseController
    {
        protected ImportCsvService csvService;
        
        public ImportExportController()
        {
            csvService = new ImportCsvService();
        }

        public System.Collections.Generic.IList<int> OnFindShopsInSDFFile(string dbFileName)
        {
            try
            {
                return csvService.FindShopsInSDFFile(dbFileName);
            }
            
            catch (Exception)
            {
                // Any exception becomes null without being logged. Callers must treat null as a
                // failure, which is distinct from an empty list.
                return null;
            }
        }
    }

    public class OrderBatchRemarkController : BaseController
    {
        private OrderBatchRemarkService service;

        public OrderBatchRemarkController()
        {
            service = new OrderBatchRemarkService();
        }

        /// <summary>
        /// Handles only the "OnCommit" code. Any other code leaves ex null and resultList empty.
        /// argArr[0] must be an OrderBatchRemarkDTO, and argArr[1] must be convertible to bool.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {

            resultList = new List<object>();
            ex = null;
            CurOpereateInfo = ExcText;
            if (excCode == "OnCommit")
            {
                List<int> dataIdList = new List<int>();
                OrderBatchRemarkDTO tmpDto = argArr[0] as OrderBatchRemarkDTO;
                bool isUpload = Convert.ToBoolean(argArr[1]);
                dataIdList = OnCommit(tmpDto, isUpload, out ex, out resultList);
                // The list of saved ids is appended as the last element, after any failed rows.
                // For example, three orders where one fails and two return ids 5 and 9 give
                // [failedRow, {5, 9}].
                resultList.Add(dataIdList);
            }
        }
        /// <summary>
        /// Processes the orders one row at a time and keeps going after a failure. A failed row
        /// goes into resultList, and a nonzero id is collected as a success. A row that returns id
        /// 0 counts as neither.
        /// </summary>
        public List<int> OnCommit(OrderBatchRemarkDTO dto, bool isUpload, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();

            List<int> dataIdList = new List<int>();

            if (dto.Orders.Count > 0)
            {
                int index = 0;
                int max = dto.Orders.Count;
                base.MaxProgress = max;

                string strMsg;
                strMsg = "共有" + max + "个订单需要保存," + Environment.NewLine;

                foreach (DataRow dr in dto.Orders)
                {
                    index++;
                    CurOpereateInfo = strMsg + "正在开始保存第" + index + "个订单";
                    try
                    {
                        // The same dto and upload flag are passed with every row.
                        int id = service.BatchRemark(dr, isUpload, dto);
                        if (id != 0)
                        {
                            dataIdList.Add(id);
                        }
                    }
                    catch (Exception exc)
                    {
                        ExceptionLog.WriteLog(exc);

                        resultList.Add(dr);
                    }
                    // Advances once per row, whether the row succeeded or failed, so the progress
                    // matches MaxProgress in steps.
                    CurProgress = CurProgress + 1;
                }
            }

            if (resultList.Count > 0)
            {
                // The exception is created, not thrown. Callers learn about partial failure by
                // checking ex and reading the failed rows from resultList.
                ex = new Exception("共有" + resultList.Count + "个订单没有保存成功");
            }

            return dataIdList;
        }
    }

    /// <summary>
    /// Only creates a DownloadShipTemplateService and holds it in a private field.
    /// </summary>
    public class DownloadShipTemplateController : BaseController
    {
        private DownloadShipTemplateService service;

        public DownloadShipTemplateController()
        {
            this.service = new DownloadShipTemplateService();
        }
    }

    /// <summary>
    /// Pass-through grid queries plus batch state changes on download details. The state changes
    /// run through ExcFactInProgessBar and follow the same progress and failure-collection pattern
    /// as the order controller.
    /// </summary>
    public class DownloadDetailController : BaseController
    {
        private DownloadDetailService service;
        
        public DownloadDetailController()
        {
            service = new DownloadDetailService();
        }

        /// <summary>
        /// Runs the same service query as OnChangePage. The DTO decides which rows come back.
        /// </summary>
        public DataTable OnBindingGrid(DownloadDetailDTO downloadDetailDTO)
        {
            DataTable resultTable = service.GetDownloadDetailByDownloadDetailDTO(downloadDetailDTO);
            return resultTable;
        }

        public Dictionary<int, int> OnChangePageCount(DownloadDetailDTO downloadDetailDTO)
        {
            Dictionary<int, int> countDic = service.GetCountByDownloadDetailDTO(downloadDetailDTO);
            return countDic;
        }

        public DataTable OnChangePage(DownloadDetailDTO downloadDetailDTO)
        {
            DataTable resultTable = service.GetDownloadDetailByDownloadDetailDTO(downloadDetailDTO);
            return resultTable;
        }

        /// <summary>
        /// Fills three tables from three separate service calls. Only the first call receives ids,
        /// and all three receive shopId.
        /// </summary>
        public void OnRefreshGrid(DownloadDetailDTO downloadDetailDTO, out DataTable dtDownloadTaskDetail, out DataTable dtStateChangeDetail, out DataTable dtStateChangeDetailoDel, string ids, string shopId)
        {
            dtDownloadTaskDetail = service.GetDownlloadDetail(downloadDetailDTO, ids, shopId);
            dtStateChangeDetail = service.GetDownloadStateChangeDetail(downloadDetailDTO, shopId);
            dtStateChangeDetailoDel = service.GetDownloadStateChangeDetailNeddDel(downloadDetailDTO, shopId);          
        }
             
        /// <summary>
        /// 在进度条中执行操作
        /// </summary>
        /// <param name="excCode">指定要执行操作的标识</param>
        /// <param name="argArr">下载任务明细参数DTO</param>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // Each handled code reads argArr[0] as a DownloadDetailDTO and lets its handler
            // replace both out values. An unknown code leaves ex null and resultList empty.
            ex = null;
            resultList = new List<object>();
            CurOpereateInfo = ExcText;
            if (excCode == "stop")
            {
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                StopDownloads(downloadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "begin")
            {
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                BeginDownloads(downloadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "restart")
            {
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                RestartDownloads(downloadDetailDTO, out ex, out resultList);
            }
            else if (excCode == "delete")
            {
                DownloadDetailDTO downloadDetailDTO = argArr[0] as DownloadDetailDTO;
                DeleteDownloads(downloadDetailDTO, out ex, out resultList);

            }
        }

        /// <summary>
        /// Only details that are Downloading or Wait are saved with the state AlreadyStop, and the
        /// others are ignored. For example, {1: Downloading, 2: Wait, 3: AlreadyStop} saves ids 1
        /// and 2 and sets MaxProgress to 2.
        /// </summary>
        private void StopDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            Dictionary<int, int> dicdid = new Dictionary<int, int>();
            List<int> lstDDId = new List<int>();
            foreach (int did in downloadDetailDTO.DicDownloadDetailIdAndDownloadState.Keys)
            {
                DownloadStateEnum state = downloadDetailDTO.DicDownloadDetailIdAndDownloadState[did];
                if (state == DownloadStateEnum.Downloading || state == DownloadStateEnum.Wait)
                {
                    dicdid.Add(did, DataConvert.ToInt(DownloadStateEnum.AlreadyStop));
                    lstDDId.Add(did);
                }
            }           

            if (dicdid.Count > 0)
            {
                int index = 0;
                int max = dicdid.Count;
                base.MaxProgress = max;

                string strMsg;
                strMsg = "共有" + max + "个下载明细需要停止," + Environment.NewLine;

                foreach (int did in dicdid.Keys)
                {
                    index++;
                    CurOpereateInfo = strMsg + "正在停止第" + index + "个下载明细";
                    try
                    {                       
                        service.SaveDownloadState(downloadDetailDTO, did, dicdid[did]);
                        
                    }
                    catch (Exception exc)
                    {
                        ExceptionLog.WriteLog(exc);

                        resultList.Add(did);
                    }
                    CurProgress = CurProgress + 1;
                }
                // Runs once after all saves, even when some failed, but only when at least one
                // detail qualified.
                service.UpdateTask(downloadDetailDTO);
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未停止成功");
            }
        }

        /// <summary>
        /// The reverse of StopDownloads: details that are AbortToDownload or AlreadyStop are saved
        /// as Wait, and the others are ignored.
        /// </summary>
        private void BeginDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            Dictionary<int, int> dicdid = new Dictionary<int, int>();
            List<int> lstDDId = new List<int>();
            foreach (int did in downloadDetailDTO.DicDownloadDetailIdAndDownloadState.Keys)
            {
                DownloadStateEnum state = downloadDetailDTO.DicDownloadDetailIdAndDownloadState[did];
                if (state == DownloadStateEnum.AbortToDownload || state == DownloadStateEnum.AlreadyStop)
                {
                    dicdid.Add(did, DataConvert.ToInt(DownloadStateEnum.Wait));
                    lstDDId.Add(did);
                }
            }
            if (dicdid.Count > 0)
            {
                int index = 0;
                int max = dicdid.Count;
                base.MaxProgress = max;

                string strMsg;
                strMsg = "共有" + max + "个下载明细需要开始," + Environment.NewLine;

                foreach (int did in dicdid.Keys)
                {
                    index++;
                    CurOpereateInfo = strMsg + "正在开始第" + index + "个下载明细";
                    try
                    {
                        service.SaveDownloadState(downloadDetailDTO, did, dicdid[did]);
                    }
                    catch (Exception exc)
                    {
                        ExceptionLog.WriteLog(exc);

                        resultList.Add(did);
                    }
                    CurProgress = CurProgress + 1;
                }
                service.UpdateTask(downloadDetailDTO);
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未开始成功");
            }
        }

        /// <summary>
        /// Takes its ids from LstDownloadDetailIds rather than from the state dictionary, and does
        /// not filter by state. Each id is restarted separately, and UpdateTask follows once when
        /// the list is not empty.
        /// </summary>
        private void RestartDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> ddids = downloadDetailDTO.LstDownloadDetailIds;
            if (ddids.Count > 0)
            {
                int index = 0;
                int max = ddids.Count;
                base.MaxProgress = max;

                string strMsg;
                strMsg = "共有" + max + "个下载明细需要重新下载," + Environment.NewLine;

                foreach (int did in ddids)
                {
                    index++;
                    CurOpereateInfo = strMsg + "正在重新下载第" + index + "个下载明细";
                    try
                    {
                        service.RestartDownload(downloadDetailDTO, did);
                    }
                    catch (Exception exc)
                    {
                        ExceptionLog.WriteLog(exc);

                        resultList.Add(did);
                    }
                    CurProgress = CurProgress + 1;
                }
                service.UpdateTask(downloadDetailDTO);
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未重新下载成功");
            }
        }

        /// <summary>
        /// Deletes every key of the state dictionary, whatever its state. The failed ids are
        /// collected in resultList.
        /// </summary>
        private void DeleteDownloads(DownloadDetailDTO downloadDetailDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> ddids = new List<int>();
            foreach (int did in downloadDetailDTO.DicDownloadDetailIdAndDownloadState.Keys)
            {
                ddids.Add(did);
            }
            if (ddids.Count > 0)
            {
                int index = 0;
                int max = ddids.Count;
                base.MaxProgress = max;

                string strMsg;
                strMsg = "共有" + max + "个下载明细需要删除," + Environment.NewLine;

                foreach (int did in ddids)
                {
                    index++;
                    CurOpereateInfo = strMsg + "正在删除第" + index + "个下载明细";
                    try
                    {
                        service.DeleteDownload(downloadDetailDTO, did);
                    }
                    catch (Exception exc)
                    {
                        ExceptionLog.WriteLog(exc);

                        resultList.Add(did);
                    }
                    CurProgress = CurProgress + 1;
                }
                service.UpdateTask(downloadDetailDTO);
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个下载明细未删除成功");
            }
        }

        /// <summary>
        /// 是否存在 下载商品详情任务
        /// </summary>
        /// <param name="downloadTaskId">下载任务ID</param>
        /// <returns>是否存在下载任务</returns>
        public bool SelectData(string downloadTaskId)
        {
           return service.SelectData(downloadTaskId);
        }

        public string GetItemIdBySkuId(string skuid, int shopid)
        {
            return service.GetItemIdBySkuId(skuid, shopid);
        }

    }
}
