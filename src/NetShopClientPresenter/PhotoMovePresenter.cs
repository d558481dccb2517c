/*
 * Moves images referenced in product descriptions into the user's photo space and estimates the
 * space that needs. Init lists the photo-space directories and capacity. MovePhoto and SizeOfPhoto
 * are BackgroundWorker DoWork handlers, and MoveCompleted and SizeOfCompleted their
 * RunWorkerCompleted handlers. MovePhoto sets shared fields (index, movedPhotos, moveFailure,
 * bgWork, entity) that GetMovedNewUrl reads as the Regex.Replace callback, so that callback only
 * works within a MovePhoto run. Each DoWork handler passes its result as a string that its
 * completion handler parses before the UI is re-enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NetShopEngine;
using NetShopClientService;
using OperateUtil;
using NetShopClientDTO;
using DataUtil;
using CommonUtil;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using Config = OperateUtil.OperateConfig;
using NetShopClientIView;
using System.Xml;
using System.ComponentModel;
using System.Net;
using System.Web;

namespace NetShopClientPresenter
{
    public class PhotoMovePresenter
    {

        private IPhotoMoveView view;
        /// <summary>
        /// Products to process; each entity is read for its content, name and id.
        /// </summary>
        private IList<Entity> list;
        private string loginSequence;
        /// <summary>
        /// Cache of source URL to new URL for one run, so an image repeated across descriptions is
        /// uploaded once.
        /// </summary>
        private List<Bean> movedPhotos;
        /// <summary>
        /// Counts handled images for progress, 0-based, and is reported as index+1.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Failures in the current run, returned in the result string as the part after '-'.
        /// </summary>
        private int moveFailure = 0;
        private BackgroundWorker bgWork;
        /// <summary>
        /// The product being rewritten, read by GetMovedNewUrl only for the progress text.
        /// </summary>
        private Entity entity;
        
        private readonly string PATTERN = @"http[s]?://[^<>\s&\u0022]+\.(?:jpg|gif|bmp|png|jpeg)";
        /// <summary>
        /// Host of the photo space; any image URL containing it is treated as already moved.
        /// </summary>
        private readonly string HOST = new Uri(OperateUtil.WebServiceFactory.PhotoSpaceUrl).Host;

        public PhotoMovePresenter(IPhotoMoveView view, string loginSequence, IList<Entity> list)
        {
            this.view = view;
            this.loginSequence = loginSequence;
            this.list = list;
        }

        public void Init() {
            try {
                OperateUtil.PhotoSpaceService.PhotoService optService = WebServiceFactory.PhotoService;
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver stops the parser from fetching external DTDs or entities
                // while loading service XML.
                doc.XmlResolver = null;
                string list = optService.GetUserDirectory(loginSequence);
                doc.LoadXml(list);
                // Each directory element in the response must have directoryId and directoryName
                // children, or the lookup throws and the catch below shows the retry message.
                XmlNodeList directories = doc.SelectNodes("//directory");
                DataTable dt = BuildDataContainer();
                foreach (XmlNode directoryNode in directories)
                {
                    string directoryId = directoryNode.SelectSingleNode("directoryId").InnerText;
                    string directoryName = directoryNode.SelectSingleNode("directoryName").InnerText;
                    dt.Rows.Add(new object[] { directoryId, directoryName });
                }
                // The DataTable rows are accepted before binding so the view sees them as
                // unchanged rows.
                dt.AcceptChanges();
                view.BindDirectory(dt);
                string remainInfo = optService.GetRemainPicSpace(loginSequence);
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(remainInfo);
                XmlNode maxPicturesSizeNode = doc.SelectSingleNode("//maxPicturesSize");//KB
                XmlNode remainPicturesSizeNode = doc.SelectSingleNode("//remainPicturesSize");//KB
                double maxCapacity = DataConvert.ToDouble(maxPicturesSizeNode.InnerText);
                double RemainSpace = DataConvert.ToDouble(remainPicturesSizeNode.InnerText);
                // Sizes arrive in KB and are divided by 1024 for MB: a maximum of 512000 KB shows
                // as 500.00M.
                view.SetMoveInfo(string.Format("你将迁移{0}个商品的图片，当前图片空间的容量{1:f2}M，剩余容量{2:f2}M"
                    , this.list.Count, maxCapacity / 1024.0, RemainSpace / 1024.0));
            }
            catch(Exception e)
            {
                // Any failure from the service or the XML lands here, leaving the view with only
                // the retry message.
                ExceptionLog.WriteLog(e);
                view.SetMoveInfo("获取图片空间信息失败,请关闭窗口重新打开再试!");
            }
        }

        public void MovePhoto(object sender, DoWorkEventArgs e)
        {
            // Shared state is reset at the start of each run, so the cache and counters never
            // carry over between runs.
            index = 0;
            movedPhotos = new List<Bean>();
            moveFailure = 0;//初始化
            // Kept in a field because GetMovedNewUrl reports progress through it during
            // Regex.Replace.
            bgWork = sender as BackgroundWorker;
            view.AddInfoItem("正在计算需要搬家的图片数量......");
            // The count sets the progress maximum before any upload, using the same pattern and
            // host test as the rewrite.
            int photonums = GetPhotoNums();
            view.SetMaxProgress(photonums);
            view.AddInfoItem("当前共需要搬家" + photonums + "张图片");
            for (int i = 0; i < list.Count; i++)
            {
                // Checked once per product before its content is touched; returning here leaves
                // e.Result unset.
                if (e.Cancel)
                {
                    return;//判断是否停止线程
                }
                entity = list[i];
                string content = entity.GetString("content");
                MatchEvaluator matchEvaluator = new MatchEvaluator(GetMovedNewUrl);
                // Regex.Replace calls GetMovedNewUrl for every match in order and puts its
                // returned URL in place; failed or skipped images return their source URL.
                content = Regex.Replace(content, PATTERN, matchEvaluator, RegexOptions.IgnoreCase);
                entity["content"] = content;
                // Saved one product at a time, so products finished before a cancel or error keep
                // their new URLs.
                entity.UpdateByKey();
               IList<Entity> listOnline = new Entity("prd_online").FindByWhere("productId=" + DataConvert.ToInt(entity.GetString("id")));//搬家后重置上架记录的上传状态
               foreach (Entity item in listOnline)
               {
                   item["isUpload"] = 0;
                   item.UpdateByKey();
               }
            }
            // Packs the counts as "total-failures": 12 counted images with 2 failures give "12-2",
            // which MoveCompleted splits on '-'.
            e.Result = photonums.ToString() + "-" + moveFailure;
        }

        private string GetMovedNewUrl(Match match) {
            OperateUtil.PhotoSpaceService.PhotoService optService = WebServiceFactory.PhotoService;
            string result = null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string sourceUrl = HttpUtility.HtmlDecode(match.Groups[0].Value);
            // An invalid URL counts as a failure and stays in the text with no upload.
            if (!DataDetect.IsValidUrl(sourceUrl,true))
            {
                moveFailure++;
                return sourceUrl;
            }
            // Images already on the photo-space host are left alone, count as no failure and
            // report no progress.
            if (sourceUrl.Contains(HOST))
            {
                return sourceUrl;
            }
            // Looks up the cache by exact source URL; a hit reuses the stored new URL with no
            // service call.
            Bean bean = movedPhotos.Find((item) => {
                if (item.Name != sourceUrl)
                {
                    return false;
                }
                return true;
            });
            if (bean != null)
            {
                result = bean.Value;
            }
            else
            {
                try
                {
                    // The directory is read from the view for each upload, so it follows what the
                    // view returns at that moment.
                    int directoryId = view.GetDirectoryId();
                    // AddNetPicture answers with XML carrying isSuccess and, on success,
                    // newPicUrl.
                    doc.LoadXml(optService.AddNetPicture(loginSequence, directoryId, sourceUrl, null));
                    bool isSuccess = DataConvert.ToBoolean(doc.SelectSingleNode("//isSuccess").InnerText);
                    if (isSuccess)
                    {
                        result = doc.SelectSingleNode("//newPicUrl").InnerText;
                        // Only successes are cached, so a failed URL is tried again, and counted
                        // again, each time it reappears.
                        movedPhotos.Add(new Bean { Name = sourceUrl, Value = result });
                    }
                    else
                    {
                        result = sourceUrl;
                        moveFailure++;
                    }
                }
                catch (Exception err)
                {
                    // A service or XML error counts as a failure and keeps the source URL, so the
                    // description is never left with an empty link.
                    moveFailure++;
                    result = sourceUrl;
                    ExceptionLog.WriteLog(err);
                }
            }
            // Progress is reported for every valid off-host image, cache hits included: the third
            // such image reports 3 and the text 第3张.
            string remark = string.Format("正在迁移({0})商品描述中的第{1}张图片", entity.GetString("name"), (index+1));
            bgWork.ReportProgress(index+1, remark);
            index++;
            return result;
        }

        public void MoveCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker exception is only logged; the UI reset below still runs.
            if (e.Error != null)
            {
                ExceptionLog.WriteLog(e.Error);
            }
            else
            {
                try
                {
                    // Parses the "total-failures" string from MovePhoto: "12-2" gives failure 2
                    // and total 12.
                    int failure = DataConvert.ToInt(e.Result.ToString().Split('-')[1]);
                    int totalPhotosNum = DataConvert.ToInt(e.Result.ToString().Split('-')[0]);
                    OperateUtil.PhotoSpaceService.PhotoService optService = WebServiceFactory.PhotoService;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    string maxSpace = optService.GetRemainPicSpace(loginSequence);
                    doc.LoadXml(maxSpace);
                    XmlNode maxPicturesSizeNode = doc.SelectSingleNode("//maxPicturesSize");//KB
                    XmlNode remainPicturesSizeNode = doc.SelectSingleNode("//remainPicturesSize");//KB
                    double maxCapacity = DataConvert.ToDouble(maxPicturesSizeNode.InnerText);
                    double RemainSpace = DataConvert.ToDouble(remainPicturesSizeNode.InnerText);
                    // The success count is clamped at 0 so it is never shown as negative; with
                    // "12-2" it reads 成功10张失败2张.
                    view.AddInfoItem(string.Format("图片迁移完成,成功{0}张失败{1}张 你的剩余空间为{2:f2}M。", (totalPhotosNum - failure) <0? 0:(totalPhotosNum - failure), failure, RemainSpace / 1024.0));
                    view.SetMoveInfo(string.Format("你已迁移{0}个商品的图片，当前图片空间的容量{1:f2}M，剩余容量{2:f2}M"
                        , list.Count, maxCapacity / 1024.0, RemainSpace / 1024.0));
                    // With failures and at most 0.05 MB left, such as 40 KB which is about 0.04
                    // MB, the hint points at space; failures with more room point at the network.
                    if (failure > 0 && RemainSpace / 1024.0 <= 0.05) {
                        view.AddInfoItem("部分图片搬家失败的原因可能是您的甩手掌柜图片空间容量不足，您可以扩充空间容量");
                    }
                    else if (failure > 0) { 
                        view.AddInfoItem("部分图片搬家失败的原因可能是网络延迟导致的，您可以再次尝试图片搬家");
                    }
                    view.AddInfoItem("\r\n");
                }
                catch (Exception err)
                {
                    ExceptionLog.WriteLog(err);
                }
            }
            // The buttons, progress bar and state text are reset on every path, whether the run
            // succeeded, failed or threw.
            view.SetMoveEnable();
            view.SetSizeOfEnable();
            view.SetProgressBar(0);
            view.SetStateInfo("操作结束");
        }

        /// <summary>
        /// Counts every match whose raw text lacks HOST in all descriptions; an image used twice
        /// counts twice, matching the once-per-occurrence progress reports.
        /// </summary>
        public int GetPhotoNums()
        {
            int allNum = 0;
            foreach (Entity item in list)
            {
                string content = item.GetString("content");
                MatchCollection mc = Regex.Matches(content, PATTERN, RegexOptions.IgnoreCase);
                foreach (Match match in mc)
                {
                    if (!match.Groups[0].Value.Contains(HOST))
                    {
                        allNum++;
                    }
                }
            }
            return allNum;
        }

        /// <summary>
        /// Two columns in the same order Init adds row values: ID, then name.
        /// </summary>
        private DataTable BuildDataContainer() {
            DataTable data = new DataTable{
                Columns = { "directoryId", "directoryName" }
            };
            return data;
        }

        public void SizeOfPhoto(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            double all = 0;
            // Uses the same count as MovePhoto, so progress covers each off-host image occurrence.
            int totalPhotosNum = GetPhotoNums();
            view.SetMaxProgress((int)totalPhotosNum);
            int currentIndex = 0;
            for (int i = 0; i < list.Count; i++)
            {
                Entity item = list[i];
                string content = item.GetString("content");
                MatchCollection mc = Regex.Matches(content, PATTERN, RegexOptions.IgnoreCase);
                for (int j = 0; j < mc.Count; j++)
                {
                    Match match = mc[j];
                    string sourceUrl = HttpUtility.HtmlDecode(match.Groups[0].Value); 
                    if (!sourceUrl.Contains(HOST))
                    {
                        WebResponse response = null;
                        try
                        {
                            // Checked before each off-host image; returning here leaves e.Result
                            // unset, and the finally still closes any open response.
                            if (e.Cancel)
                            {
                                return;
                            }
                            // Incremented before the request so a failure message names the image
                            // that failed.
                            ++currentIndex;
                            var request = (HttpWebRequest)WebRequest.Create(sourceUrl);
                            // A five-second limit keeps one slow server from holding up the whole
                            // estimate.
                            request.Timeout = 5000;
                            request.UseDefaultCredentials = false;
                            response = request.GetResponse();
                            // The size comes from the Content-Length the server reports, not from
                            // downloading the body.
                            long picSize = response.ContentLength;
                            all += Convert.ToDouble(picSize);
                            string remark = string.Format("正在估算({0})商品描述第{1}张图片大小", item.GetString("name"), currentIndex);
                            bgWorker.ReportProgress(currentIndex, remark);
                        }
                        catch (Exception err)
                        {
                            // A failed request is logged and reported in the view, adds nothing to
                            // the total, and the loop moves on.
                            ExceptionLog.WriteLog(err);
                            view.AddInfoItem(string.Format("估算({0})商品描述第{1}张图片大小失败", item.GetString("name"), currentIndex));
                        }
                        finally
                        {
                            if (response != null)
                            {
                                response.Close();
                            }
                        }
                    }
                }
            }
            // The total is in bytes and passed as a string for SizeOfCompleted to parse.
            e.Result = all.ToString();
        }

        public void SizeOfCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ExceptionLog.WriteLog(e.Error);
            }
            else 
            {
                try
                {
                    OperateUtil.PhotoSpaceService.PhotoService optService = WebServiceFactory.PhotoService;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(optService.GetRemainPicSpace(loginSequence));
                    XmlNode maxPicturesSizeNode = doc.SelectSingleNode("//maxPicturesSize");//KB
                    XmlNode remainPicturesSizeNode = doc.SelectSingleNode("//remainPicturesSize");//KB
                    decimal maxCapacity = 0;
                    // TryParse leaves the value at 0 when the text does not parse, so bad values
                    // give zero instead of an exception.
                    decimal.TryParse(maxPicturesSizeNode.InnerText, out maxCapacity);
                    decimal RemainSpace = 0;
                    decimal.TryParse(remainPicturesSizeNode.InnerText, out RemainSpace);
                    decimal allSize = 0;
                    decimal.TryParse(e.Result.ToString(), out allSize);
                    // The used space is in KB and allSize in bytes: the sum is in bytes.
                    decimal totalNeedSize = (maxCapacity - RemainSpace) * 1024 + allSize;
                    // With max 102400 KB, remaining 51200 KB and 10485760 bytes to move,
                    // totalNeedSize is 51200*1024+10485760 = 62914560 bytes, shown as 60.00M, with
                    // 50.00M remaining.
                    view.AddInfoItem(string.Format("估算容量完成,总共需要{0:f2}M容量空间,您的剩余空间为({1:f2}M)",totalNeedSize / (1024.00M * 1024.00M), RemainSpace / 1024.00M));
                    // Compares remaining MB with needed MB; in the example 50 is below 60, so the
                    // space warning is added.
                    if (RemainSpace / 1024 < (totalNeedSize / (1024.00M * 1024.00M)))
                    {
                        view.AddInfoItem("温馨提示：您的剩余空间不足，这将导致部分图片搬家失败，您可以扩充空间容量");
                    }
                }
                catch (Exception err)
                {
                    ExceptionLog.WriteLog(err);
                }
            }
            // As in MoveCompleted, the controls are restored on every path.
            view.SetMoveEnable();
            view.SetSizeOfEnable();
            view.SetProgressBar(0);
            view.SetStateInfo("操作结束");
        }
    }
}
