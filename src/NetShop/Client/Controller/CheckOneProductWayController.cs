/*
 * Checks whether the images in one product's description still resolve, reporting progress and
 * saving a state for each image, and offers helpers that strip broken images from content or
 * download images to local files. MyProductCheck runs CheckProductById on a BackgroundWorker: it
 * loads the product through presenter, extracts image tags with GetMatchPic, classifies each one
 * in CheckPicInfo, and passes the states to presenter.SaveData, which can replace shopProduct.
 * Progress and completion go out through SenderMessage, which raises MessageSend with no null
 * check, so a handler has to be attached before a check starts. RemoveUselessPictures writes
 * cleaned content back to the prd_product row, and DownloadPicture uses DownLoadPicture and
 * GetNewFileName to pick a free local file name.
 */
using NetShop.Client.Controller;
using NetShop.Client.Service;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShop.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;


namespace NetShop.Client.Controller
{
    /// <summary>
    /// 单个商品检测
    /// </summary>
    public class CheckOneProductWayController
    {
        /// <summary>
        /// 产品Id
        /// </summary>
        private string prd_id;      

        /// <summary>
        /// 后台检测线程
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// 检测产品事件
        /// </summary>
        public event MessageEventHandler MessageSend;

        /// <summary>
        /// 检测产品委托
        /// </summary>
        public delegate void MessageEventHandler(object sender, NewEventArgs e);

        /// <summary>
        /// 商品
        /// </summary>
        public DataUtil.Entity shopProduct;

        /// <summary>
        /// 检测商品业务
        /// </summary>
        /// <param name="productCheck"></param>
        /// <param name="prd_id"></param>
        public void MyProductCheck(BackgroundWorker productCheck, string prd_id)
        {
            // The DoWork handler receives no argument, so the id is kept in a field for
            // ProductCheck_DoWork to read.
            this.prd_id = prd_id;
            this.backgroundWorker = productCheck;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            // DoWork runs on a thread-pool thread, so every progress message that CheckPicInfo
            // sends is raised off the UI thread, unlike the completion message.
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.ProductCheck_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProductCheck_RunWorkerCompleted);
            // The handlers have to be attached before this call, or the worker starts with nothing
            // to run and no completion message is sent.
            this.backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 检测商品结束后触发函数，发消息
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        protected void ProductCheck_RunWorkerCompleted(object o, RunWorkerCompletedEventArgs e)
        {
            // A check that threw ends with its error instead of the completion message. When the
            // worker was started from the UI thread, this runs back on that thread.
            ProductCheckDTO productCheckDTO = new ProductCheckDTO();
            // An exception thrown in CheckProductById surfaces here as e.Error, and its message is
            // added to the failure text.
            productCheckDTO.ProductMessage = e.Error == null ? "检测已完成" : "检测失败：" + e.Error.Message;
            productCheckDTO.Type = (int)(e.Error == null ? ProductCheckType.CheckBusinessSuccess : ProductCheckType.CheckBusinessStop);
            this.SenderMessage(productCheckDTO);
        }

        /// <summary>
        /// 检测商品业务函数，调用图片检测函数进行检测
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void ProductCheck_DoWork(object o, DoWorkEventArgs e)
        {
            // The boolean result is discarded, so the completion message reports only whether an
            // exception occurred, not whether saving succeeded.
            this.CheckProductById(this.prd_id);    
        }

        /// <summary>
        /// 检测商品图片失效
        /// </summary>
        /// <param name="prd_id"></param>
        /// <returns></returns>
        private bool CheckProductById(string prd_id)
        {
            Entity prd = null;
            Entity sp = null;
            // The presenter fills prd and sp through ref. prd supplies the description content,
            // and sp supplies the name and numeric id. Either may stay null.
            presenter.GetItemContentByID(prd_id, ref prd, ref sp);
            int pro_id;
            string prd_title;
            string content;
            bool isCheck = false;

            // Without sp nothing is checked or saved, and the method returns false.
            if (null != sp)
            {                
                content = string.Empty;
                // A missing prd leaves content empty, so no images match and only an empty result
                // list is saved.
                if (null != prd)
                {
                    content = prd.GetString("content");
                }

                prd_title = sp.GetString("name");
                pro_id = sp.GetInt("id");
    
                MatchCollection mc = GetMatchPic(content);
                //处理多张图片的情况
                IList<IList<ProductCheckPicUrlDTO>> picUrlListToDbList = new List<IList<ProductCheckPicUrlDTO>>();
                IList<ProductCheckPicUrlDTO> picUrlInfoList = new List<ProductCheckPicUrlDTO>();
                // The inner list is added before it is filled. CheckPicInfo appends to that same
                // object, so its entries reach SaveData through picUrlListToDbList.
                picUrlListToDbList.Add(picUrlInfoList);
                isCheck = CheckPicInfo(pro_id, prd_title, mc, ref picUrlInfoList);
                // This overwrites the result of CheckPicInfo, so the method returns whatever
                // SaveData reports.
                isCheck = presenter.SaveData(pro_id.ToString(), picUrlListToDbList, ref shopProduct); //保存数据
            }
            return isCheck;
        }

        /// <summary>
        /// 判断Img的Scr的url是否为本地地址
        /// </summary>
        /// <param name="url"></param>
        /// <param name="file">本地文件路径</param>
        /// <returns></returns>
        private bool IsLoalPic(string url, out string file)
        {
            file = string.Empty;
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            bool flag = false;
            if (url.IndexOf("file:///", StringComparison.OrdinalIgnoreCase) >= 0 || url.IndexOf("file:\\\\", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try
                {
                    // A string that Uri cannot parse throws, the exception is swallowed, and the
                    // method returns false with file empty.
                    Uri uri = new Uri(url);
                    file = uri.LocalPath;
                    flag = true;
                }
                catch { }
            }
            return flag;
        }

        /// <summary>
        /// 批量检测图片的状态
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="prd_name"></param>
        /// <param name="mc"></param>
        /// <param name="List"></param>
        private bool CheckPicInfo(int productId, string prd_name, MatchCollection mc, ref IList<ProductCheckPicUrlDTO> List)
        {
            int allCount = mc.Count;
            // With no image tags nothing is added to List, and the check counts as passed.
            if (allCount == 0)
            {
                return true;
            }
            var isHavePic = false;
            var isUnableNum = 0;
            for (int l = 0; l < mc.Count; l++)
            {
                //发消息
                ProductCheckDTO productCheckDTO = new ProductCheckDTO();
                //压入业务处理后的消息
                productCheckDTO.ProductMessage = prd_name;
                // The progress message goes out before image l is checked, so IsUnableNum counts
                // failures among earlier images only. For the third of five images with one broken
                // earlier, it sends index 3, count 5 and unable 1.
                productCheckDTO.ProductIndex = l + 1;
                productCheckDTO.ProductCount = allCount;
                productCheckDTO.IsUnableNum = isUnableNum;
                SenderMessage(productCheckDTO);


                ProductCheckPicUrlDTO productCheckPicUrlDTO = new ProductCheckPicUrlDTO();
                Match mt = mc[l];
                // Group 0 is the whole match, meaning the full image tag text that GetSourceUrlDic
                // parses.
                var imgpath = mt.Groups[0].Value;
                productCheckPicUrlDTO.ProductId = productId;
                productCheckPicUrlDTO.ProductName = prd_name;
                // An image with an empty tag, or one whose tag yields no source URLs, is counted
                // as unable but never added to List.
                if (string.IsNullOrEmpty(imgpath))
                {
                    isUnableNum++;
                    productCheckPicUrlDTO.PictureState = (int)PictureState.Unable;
                }
                else
                {
                    var dic = CheckItemContentPic.GetSourceUrlDic(imgpath);
                    if (dic.Count <= 0)
                    {
                        isUnableNum++;
                        productCheckPicUrlDTO.PictureState = (int)PictureState.Unable;
                    }
                    else
                    {
                        // Each URL in the dictionary overwrites PictureState, so the last URL
                        // decides the stored state. isUnableNum can rise more than once for one
                        // image, and an empty URL leaves the state at its default.
                        foreach (var _item in dic)
                        {
                            string url = _item.Key;
                            string item = _item.Value;

                            if (!string.IsNullOrEmpty(url))
                            {
                                if (url.IndexOf("file://") >= 0)
                                {
                                    try
                                    {
                                        string filename;
                                        // A local image is normal only if its URI parses and the
                                        // file exists on this machine.
                                        if (IsLoalPic(url, out filename) && System.IO.File.Exists(filename))
                                        {
                                            productCheckPicUrlDTO.PictureState = (int)PictureState.Normal;
                                        }
                                        else
                                        {
                                            isUnableNum++;
                                            productCheckPicUrlDTO.PictureState = (int)PictureState.Unable;
                                        }
                                    }
                                    catch
                                    {
                                        isUnableNum++;
                                        productCheckPicUrlDTO.PictureState = (int)PictureState.Unable;
                                    }
                                }
                                else
                                {
                                    HttpWebResponse hwr = null;
                                    HttpWebRequest request = null;
                                    try
                                    {
                                        request = UrlUtil.GetHttpWebRequest(url);
                                        request.Headers.Set("Pragma", "no-cache");
                                        // Expect100Continue is a process-wide ServicePointManager
                                        // setting, so it also applies to every other request the
                                        // process makes.
                                        System.Net.ServicePointManager.Expect100Continue = false;
                                        // Each remote image gets 5 seconds. The connection limit
                                        // is set on the service point shared by requests to the
                                        // same host.
                                        request.Timeout = 5000;
                                        request.ServicePoint.ConnectionLimit = 200;
                                        hwr = (HttpWebResponse)request.GetResponse();
                                        // Error status codes throw a WebException from GetResponse
                                        // and land in the catch. Any response that returns is
                                        // judged only by whether ResponseUri is absolute.
                                        if (hwr.ResponseUri.IsAbsoluteUri)
                                        {
                                            productCheckPicUrlDTO.PictureState = (int)PictureState.Normal;
                                        }
                                        else
                                        {
                                            isUnableNum++;
                                            productCheckPicUrlDTO.PictureState = (int)PictureState.Unable;
                                        }
                                    }
                                    catch
                                    {
                                        // Timeouts, DNS failures, error statuses and bad URLs all
                                        // mark the image unable.
                                        isUnableNum++;
                                        productCheckPicUrlDTO.PictureState = (int)PictureState.Unable;
                                    }
                                    finally
                                    {

                                        if (hwr != null)
                                        {
                                            // Closing the response releases its connection back to
                                            // the service point.
                                            hwr.Close();
                                        }
                                    }
                                }
                            }
                        }

                        // One DTO is added per image, however many URLs its tag held.
                        List.Add(productCheckPicUrlDTO); //压入单条产品校验信息
                        isHavePic = true;
                        
                    }

                }
            }
            // The result is true when at least one image had source URLs, even if all of them were
            // unreachable.
            return isHavePic;
        }

        /// <summary>
        /// 图片重复处理
        /// </summary>
        /// <param name="prdId">商品ID</param>
        /// <param name="content">商品内容</param>
        ///<param name="removeCount">移除图片的张数</param>
        /// <returns></returns> 
        public Entity RemoveUselessPictures(int prdId, string content, out int removeCount)
        {
            removeCount = 0;
            // The content is HTML-decoded once, and it is the decoded text that is saved back.
            content = System.Web.HttpUtility.HtmlDecode(content);
            // The matches come from the decoded text before any removal, so removing one image
            // does not shift the later matches.
            MatchCollection mc = CheckItemContentPic.GetMatchPicPath(content);//匹配
            for (int l = 0; l < mc.Count; l++)
            {
                Match mt = mc[l];
                var imgpath = mt.Groups[0].Value;
                bool check_res = false;
                // CheckPicture returns the content with this tag removed when any of its URLs
                // fails. removeCount counts tags, not URLs.
                content = CheckPicture(content, imgpath, out check_res);
                if(check_res)
                {
                    removeCount = removeCount + 1;
                }
            }
            //保存
            Entity entCheckReult = new Entity("prd_product").FindByKey(prdId);
            entCheckReult["content"] = content;
            entCheckReult["modifyDate"] = DateTime.Now;
            entCheckReult.UpdateByKey();
            return entCheckReult;
        }

        /// <summary>
        /// 检测商品控制器
        /// </summary>
        private CheckOneProductController presenter = new CheckOneProductController();
        /// <summary>
        /// 获取商品内容 图片信息
        /// </summary>
        /// <param name="content">商品内容</param>
        /// <returns></returns>
        public MatchCollection GetMatchPic(string content)
        {
            // Null content becomes empty before HtmlDecode, so a product with no description
            // simply yields no matches.
            if (string.IsNullOrEmpty(content))
            {
                content = string.Empty;
            }
            content = System.Web.HttpUtility.HtmlDecode(content);//对HTML编码的字符串进行解码
            return NetShop.OperateUtil.CheckItemContentPic.GetMatchPicPath(content);
        }

        /// <summary>
        /// 下载图片
        /// </summary>
        public bool DownloadPicture(ref string content, string strImg, string filePath, string fileName, bool isReplacePicture,ref int timeOut)
        {
            bool result = false;

            // An empty tag counts as success without downloading anything.
            if (string.IsNullOrEmpty(strImg))
            {
                return true;
            }
            var dic = CheckItemContentPic.GetSourceUrlDic(strImg);

            // result is reassigned for each URL, so the return value reflects only the last URL in
            // the dictionary.
            foreach (KeyValuePair<string, string> _item in dic)
            {
                string url = _item.Key; //url
                string item = _item.Value; //获取源图片url
                HttpWebResponse hwr = null;

                try
                {
                    string strFile = string.Empty;
                    // Exceptions not handled inside DownLoadPicture are logged here, and the loop
                    // continues with the next URL.
                    result = DownLoadPicture(url, filePath, fileName,ref timeOut, out strFile);
                    if (isReplacePicture)
                    {
                        if (result)
                        {
                            strFile = strFile.Replace('\\', '/');
                            strFile = "file:///" + strFile.Replace(" ", "%20");
                            // Every occurrence of the source URL text in content is replaced, not
                            // just the one inside this tag.
                            content = content.Replace(item, strFile); //替换显示路径
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog(ex);
                }
                finally
                {

                    if (hwr != null)
                    {
                        hwr.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 下载图片
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <param name="timeOut">超时标记</param>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        public bool DownLoadPicture(string url, string filePath, string fileName,ref int timeOut, out string fileFullName)
        {
            var isResult = true;
            WebResponse request = null;
            Stream ws = null;
            Stream wf = null;
            fileFullName = string.Empty;
            try
            {
                // Downloads allow 30 seconds both to connect and to read or write the stream,
                // longer than the 5 seconds used for status checks.
                var re = UrlUtil.GetHttpWebRequest(url); //捕获构造
                re.Timeout = 30000; //30秒
                re.ReadWriteTimeout = 30000;//写入超时
                re.Headers.Set("Pragma", "no-cache");
                request = re.GetResponse();
                // A text/ response writes no file, and the method returns false with
                // fileFullName empty.
                if (!request.ContentType.ToLower().StartsWith("text/")) //结果不是text图片
                {
                    // The file is created only after the response arrives and is not text, so text
                    // responses and failed requests leave no new file.
                    fileFullName = GetNewFileName(url, filePath, fileName);
                    wf = System.IO.File.Create(fileFullName);
                    byte[] bytes = new byte[1024];
                    int n = 0;
                    ws = request.GetResponseStream();
                    // Copies in 1024-byte chunks until Read returns 0 at the end of the stream.
                    do
                    {
                        n = ws.Read(bytes, 0, bytes.Length);
                        if (n > 0)
                        {
                            wf.Write(bytes, 0, n);
                        }
                    } while (n > 0);
                }
                else
                {
                    isResult = false;
                }
            }
            catch (Exception ex)
            {
                // A timeout is recognized by the exception text containing the timeout word.
                // timeOut is set to 1 but never reset here, so the caller starts it at 0.
                if (ex.ToString().Contains("超时"))
                {
                    timeOut = 1;
                }
                isResult = false;
            }
            finally
            {
                // The streams and the response are closed on every path, including after an
                // exception part-way through the copy.
                if (ws != null)
                {
                    ws.Close();
                    ws.Dispose();
                }
                if (wf != null)
                {
                    wf.Close();
                    wf.Dispose();
                }
                if (request != null)
                {
                    request.Close();
                    request = null;
                }
            }
            return isResult;
        }

        /// <summary>
        /// 获取新写入的文件名
        /// </summary>
        /// <param name="src"></param>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetNewFileName(string src, string filePath, string fileName)
        {
            // The target folder is created on demand, so callers can pass a folder that does not
            // exist yet.
            if (!Directory.Exists(filePath)) //不存在就创建
            {
                Directory.CreateDirectory(filePath);
            }
            // A trailing backslash is added so the folder and file name join correctly.
            if (!filePath.EndsWith("\\"))
            {
                filePath += "\\";
            }
            // The extension comes from the source URL, not the response content type.
            var ext = Path.GetExtension(src); //后缀名
            if (string.IsNullOrEmpty(ext))
            {
                ext = ".jpg";
            }
            else if (ext.StartsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                ext = ".jpg";
            }
            else if (ext.StartsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                ext = ".jpeg";
            }
            else if (ext.StartsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                ext = ".png";
            }
            else if (ext.StartsWith(".bmp", StringComparison.OrdinalIgnoreCase))
            {
                ext = ".bmp";
            }
            else if (ext.StartsWith(".gif", StringComparison.OrdinalIgnoreCase))
            {
                ext = ".gif";
            }
            else
            {
                ext = ".jpg";
            }
            var newFileName = filePath + fileName + ext;
            if (File.Exists(newFileName))
            {
                // Each collision appends "(1)" again and recurses. If "a.jpg" and "a(1).jpg" both
                // exist, the result is "a(1)(1).jpg".
                newFileName = GetNewFileName(src, filePath, fileName + "(1)");
            }
            return newFileName;
        }

        /// <summary>
        /// 图片判断
        /// </summary>
        /// <param name="content"></param>
        /// <param name="strImg"></param>
        /// <param name="isRemove"></param>
        /// <returns></returns>
        public string CheckPicture(string content, string strImg, out bool isRemove)
        {
            isRemove = false;
            // Every URL in the tag is checked, and isRemove becomes true once any of them fails.
            var dic = CheckItemContentPic.GetSourceUrlDic(strImg);
            foreach (var _item in dic)
            {
                string url = _item.Key;
                string item = _item.Value;
                if (!string.IsNullOrEmpty(url))
                {
                    //是否为本地图片
                    if (url.IndexOf("file://") >= 0)
                    {
                        try
                        {
                            string filename;
                            // A missing local file removes the whole tag. An unparseable local URI
                            // fails the test the same way, but an exception thrown during the
                            // check is swallowed and leaves the tag in place.
                            if (!(IsLoalPic(url, out filename) && File.Exists(filename)))
                            {
                                // Replace removes every identical copy of the tag from the content
                                // at once.
                                content = content.Replace(strImg, "");
                                isRemove = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        HttpWebResponse hwr = null;
                        try
                        {
                            HttpWebRequest request = UrlUtil.GetHttpWebRequest(url);
                            request.Headers.Set("Pragma", "no-cache");
                            System.Net.ServicePointManager.Expect100Continue = false;
                            request.Timeout = 5000;
                            request.ServicePoint.ConnectionLimit = 200;
                            hwr = (HttpWebResponse)request.GetResponse();
                            // As in CheckPicInfo, error statuses throw, so only a response with a
                            // non-absolute ResponseUri is removed here.
                            if (!hwr.ResponseUri.IsAbsoluteUri)
                            {
                                content = content.Replace(strImg, "");
                                isRemove = true;
                            }
                        }
                        catch
                        {
                            // Any request failure, including a timeout after 5 seconds, removes
                            // the tag.
                            content = content.Replace(strImg, "");
                            isRemove = true;
                        }
                        finally
                        {

                            if (hwr != null)
                            {
                                hwr.Close();
                            }
                        }
                    }
                }
            }
            return content;
        }
        /// <summary>
        /// 发消息
        /// </summary>
        /// <param name="productCheckDTO"></param>
        public void SenderMessage(ProductCheckDTO productCheckDTO)
        {
            // A null DTO is ignored. Handlers always receive null as the sender and read the data
            // from NewEventArgs.
            if (null != productCheckDTO)
            {
                MessageSend(null, new NewEventArgs(productCheckDTO));
            }
        }
    }
}
