/*
 * Moves the images in product descriptions into a chosen photo space and rewrites each description
 * to point at the new copies, reporting progress through events. A caller sets the properties and
 * runs Init first, which loads the shop row and builds the shop sign that later checks use. A
 * BackgroundWorker then runs MovePhoto, which starts one background thread per item id, at most
 * three at a time, and each thread runs MoveItemContentPic. That method calls GetMovedNewUrl to
 * build the new description, optionally strips broken local images, reports the outcome and saves
 * any changed content. Threads share the moved-photo cache, a URL map of in-progress and finished
 * moves, the running counters and an urgent-error flag that stops further items. MovePhoto packs
 * the totals into a dash-separated result string, which MoveCompleted splits to build the final
 * summary before raising MoveFinish.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using System.Threading;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Drawing.Imaging;


using NetShop.Client.Service;
using CommonUtil;
using NetShop.OperateUtil.Sszg;
using DataUtil;
using NetShop.OperateUtil;
using NetShop.OperateUtil.Amazon;
using NetShopEngine;
using Sszg.ApiClient.TopPicMove;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 定义商品图片搬家类
    /// </summary>
    public class ProductPhotoMoveController : BaseController
    {
        /// <summary>
        /// PhotoMoveInited and MessageSend are raised without a null check, so a caller must
        /// subscribe to both before Init or MovePhoto run; MoveFinish is checked before it is
        /// raised.
        /// </summary>
        public delegate void PhotoMoveEventHandler(object sender, PhotoMoveInitEventArgs e);
        public delegate void MessageEventHandler(object sender, MessageEventArgs e);
        public delegate void MoveFinishEventHandler(object sender, FinishMoveArgs e);

        /// <summary>
        /// _Loading is sent as the message when an item starts moving, and _TotalNumStart prefixes
        /// every progress message of the form total/current.
        /// </summary>
        public static readonly string _Loading = "Loading";
        public static readonly string _TotalNumStart = "共";

        #region 多线程搬家时锁使用
        /// <summary>
        /// Both locks are static, so they are shared by all instances: _lockObj guards the
        /// running-thread counter and _lockObj2 guards dicSourceUrl.
        /// </summary>
        private static object _lockObj = new object();
        private static object _lockObj2 = new object();
        #endregion

        #region 事件定义
        /// <summary>
        /// 订阅图片搬家对象
        /// </summary>
        public event PhotoMoveEventHandler PhotoMoveInited;
        /// <summary>
        /// 消息订阅事件
        /// </summary>
        public event MessageEventHandler MessageSend;
        /// <summary>
        /// 搬家完成事件
        /// </summary>
        public event MoveFinishEventHandler MoveFinish;
        #endregion

        #region 属性定义

        /// <summary>
        /// 目录Id
        /// </summary>
        public string DirId { get; set; }
        /// <summary>
        /// 目录Path，外部用于导入竟图
        /// </summary>
        public string DirPath { get; set; }

        /// <summary>
        /// 店铺Id
        /// </summary>
        public int ShopId { get; set; }
        /// <summary>
        /// 空间类型值
        /// </summary>
        public string SpaceValue { get; set; }
        /// <summary>
        /// 是否清除失效图片
        /// </summary>
        public bool AutoClearFailPic { get; set; }
        #endregion

        #region 字段定义
        private string _loginSequence = string.Empty;
        /// <summary>
        /// Item ids to move; MovePhoto enumerates it and MoveCompleted uses its Count as the number
        /// of items, so it must not be null.
        /// </summary>
        private List<int> _itemIdList;
        /// <summary>
        /// Number of item threads counted as in flight; the dispatcher waits while it is three or
        /// more and waits again at the end until it drops to zero.
        /// </summary>
        private int _threadCount;
        private ProductPhotoMoveService _productPhotoMoveService;
        /// <summary>
        /// Maps a source URL to its new URL across item threads; an empty value means another
        /// thread is still downloading that URL, and a value equal to the key means that thread
        /// failed and left the link as it was.
        /// </summary>
        private Dictionary<string, string> dicSourceUrl = new Dictionary<string, string>();
        private ProductBase _productBaseService;
        /// <summary>
        /// Per-run list of source URL to new URL pairs, reset by MovePhoto, so an image that
        /// appears again reuses the earlier result instead of being uploaded a second time.
        /// </summary>
        private List<CommonUtil.Bean> _movedPhotos; //用于图片搬家瞬间不能引用图片管理上传的图片问题            
        private BackgroundWorker _bgWork;
        private Entity _shop;
        private string _shopSign;

        private UploadImageSpaceController _uploadImageSpaceController;
        //是否出现严重错误
        private bool _urgentErrOccor = false;
        /// <summary>
        /// The urgent flag and its text can be set by any item thread; once set, the dispatcher
        /// starts no more items, and both values end up in the worker result.
        /// </summary>
        private string _urgentErrInfo = string.Empty;
        /// <summary>
        /// The three counters are reset at the start of each run and summed from every item, then
        /// packed into the worker result in the order failures, not found, timed out.
        /// </summary>
        private int _allTimeOut = 0; //总超时次数
        private int _allNotFind = 0;  //总找不到次数
        private int _moveFailure = 0; //搬家失败商品数
        /// <summary>
        /// Kept so the per-image loop in GetMovedNewUrl can stop between pictures once the worker's
        /// Cancel flag is set.
        /// </summary>
        private DoWorkEventArgs _e;   //用于判断搬家是否取消
        #endregion

        /// <summary>
        /// Only stores the arguments and creates the services; nothing is loaded until Init and
        /// MovePhoto run.
        /// </summary>
        public ProductPhotoMoveController(string loginSequence, List<int> list)
        {
            _loginSequence = loginSequence;
            _itemIdList = list;
            _productPhotoMoveService = new ProductPhotoMoveService();
            _productBaseService = new ProductBase();
            _uploadImageSpaceController = new UploadImageSpaceController();
        }

        /// <summary>
        /// 图片搬家窗体初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Init(object sender, DoWorkEventArgs e)
        {
            string result = string.Empty;
            DataTable dtTable = null;

            // If the shop row is missing, _shop and _shopSign stay null and are passed on like
            // that to the picture checks and uploads.
            _shop = new Entity("sys_shop").FindByKey(this.ShopId);
            if (_shop != null)
            {
                // The sign is sysId, an underscore, then the Base64 of the UTF-8 user name; for
                // sysId 1 and user name "ab" it would be "1_YWI=".
                _shopSign = _shop.GetString("sysId") + "_" + Convert.ToBase64String(Encoding.UTF8.GetBytes(_shop.GetString("UserName")));
            }

            // The table is still null and the info still empty when the event is raised, so
            // subscribers get no directory data from Init.
            this.PhotoMoveInited(this, new PhotoMoveInitEventArgs(dtTable, result));
        }

        /// <summary>
        /// Casts the numeric SpaceValue to the space enum; Dream is returned only when the
        /// conversion throws.
        /// </summary>
        private PhotoSpaceTypeEnum GetSpaceType()
        {
            try
            {
                return (PhotoSpaceTypeEnum)CommonUtil.DataConvert.ToInt(this.SpaceValue);
            }
            catch
            {
                return PhotoSpaceTypeEnum.Dream;
            }
        }

        /// <summary>
        /// Read without taking the lock; the polling loops in MovePhoto read it once a second.
        /// </summary>
        private int ThreadCount
        {
            get
            {
                return _threadCount;
            }
        }

        /// <summary>
        /// Every change to the counter goes through _lockObj, so increments from the dispatcher and
        /// decrements from item threads are not lost.
        /// </summary>
        private void IntialThread()
        {
            lock (_lockObj)
            {
                _threadCount = 0;
            }
        }
        private void AddThread()
        {
            lock (_lockObj)
            {
                _threadCount++;
            }
        }

        private void RemoveThread()
        {
            lock (_lockObj)
            {
                _threadCount--;
            }
        }

        /// <summary>
        /// Overwrites any existing entry; it is used both to claim a URL with an empty marker and
        /// to publish the final URL.
        /// </summary>
        private void AddSouceUrl(string souceUrl, string url)
        {
            lock (_lockObj2)
            {
                dicSourceUrl[souceUrl] = url;
            }
        }

        /// <summary>
        /// A missing key is ignored, so it can be called whether or not this thread ever claimed
        /// the URL.
        /// </summary>
        private void RemoveShouceUrl(string souceUrl)
        {
            lock (_lockObj2)
            {
                if (dicSourceUrl.ContainsKey(souceUrl))
                {
                    dicSourceUrl.Remove(souceUrl);
                }
            }
        }

        /// <summary>
        /// On a miss, url comes back null, which the waiting code in GetMovedNewUrl uses to fall
        /// back to the source link.
        /// </summary>
        private bool TryGetSouceUrl(string souceUrl, out string url)
        {
            lock (_lockObj2)
            {
                return dicSourceUrl.TryGetValue(souceUrl, out url);
            }
        }


        /// <summary>
        /// 搬家图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MovePhoto(object sender, DoWorkEventArgs e)
        {

            // All per-run state is reset here, so the same controller can be run again.
            _movedPhotos = new List<CommonUtil.Bean>();
            _moveFailure = 0;
            _allTimeOut = 0;
            _allNotFind = 0;
            _e = e;
            // The worker is kept here, but the loops check e.Cancel rather than the worker's own
            // cancellation flag.
            _bgWork = sender as BackgroundWorker;

            _urgentErrOccor = false;
            _urgentErrInfo = string.Empty;
            //初始DbHelper
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper();

            try
            {
                // For the Taobao space the remaining capacity is checked first; when there is
                // none, the urgent flag is set and the method returns, and the finally block still
                // writes the result so MoveCompleted can report the message.
                if (this.GetSpaceType() == PhotoSpaceTypeEnum.Taobao)
                {
                    NetShop.OperateUtil.Top.TaobaoUploadPicture taobao = new NetShop.OperateUtil.Top.TaobaoUploadPicture();
                    bool remain = taobao.GetRemainingSpace(this.ShopId) ? true : false;

                    if (!remain)
                    {
                        _urgentErrOccor = true;
                        _urgentErrInfo = "淘宝图片空间已满，请扩容图片空间或清理未被引用图片后，再进行搬家";

                        return;
                    }
                }

                #region 使用多线程同时搬家多个商品
                // The counter goes back to zero before any threads start, so a count left over
                // from an earlier run cannot hold back the dispatcher.
                this.IntialThread();
                //搬家线程数
                int moveThreadCount = 3;
                //循环取出商品Id,使用单独的线程搬家图片
                foreach (int itemId in _itemIdList)
                {
                    //同时搬家商品数
                    while ((this.ThreadCount >= moveThreadCount) && (!e.Cancel) && (!_urgentErrOccor))
                    {
                        // Polls once a second while three items are in flight; the wait also ends
                        // on cancel or on an urgent error raised by a running item.
                        Thread.Sleep(1000);
                    }

                    // Cancel and the urgent error only stop new items from starting; threads
                    // already started run to their end.
                    if (e.Cancel)
                    {
                        break;
                    }
                    if (_urgentErrOccor)
                    {
                        break;
                    }

                    // Each item gets its own background thread, so open item threads do not keep
                    // the process alive.
                    Thread thread = new Thread(this.MoveItemContentPic);
                    thread.IsBackground = true;
                    this.AddThread();
                    thread.Start(itemId);
                }

                // Each started thread was counted by the loop above; this pause comes before the
                // wait loop reads ThreadCount.
                Thread.Sleep(2000);
                // Waits until every started item thread has decremented the counter; only Cancel
                // ends this wait early, and an urgent error does not.
                while (this.ThreadCount > 0 && (!e.Cancel))
                {
                    Thread.Sleep(1000);
                }
                #endregion
            }
            catch (Exception ex)
            {
                _urgentErrOccor = true;
                _urgentErrInfo = ex.Message;
                Log.WriteLog(ex);
            }
            finally
            {
                // The result is failures-notFind-timeouts-flag-info; for example 2 failed items, 5
                // missing images, 1 timeout and no urgent error give "2-5-1-false-".
                e.Result = _moveFailure.ToString() + "-" + _allNotFind + "-" + _allTimeOut+"-"+_urgentErrOccor.ToString().ToLower()+"-"+_urgentErrInfo;
            }

        }

        //搬家指定商品的图片(内容中的图片)
        private void MoveItemContentPic(object obj)
        {
             // The dispatcher counts the thread before starting it (counted here, the dispatcher
             // could start more than three first). The matching RemoveThread is in the finally
             // block, so the count goes back down even when the method returns early or throws.
            try
            {
                // The thread argument is the boxed item id passed to Thread.Start by the
                // dispatcher.
                int itemId = (int)obj;

                //图片总数
                int totalPhotoNums = 0;
                //找不到图片的数量
                int notFind = 0;
                //当前正在搬家等待响应的图片数
                int timeOut = 0;

                // When the item cannot be loaded, the method returns without a message and without
                // counting a failure, and the finally block still releases the thread slot.
                EntityCustom entityCustom = _productPhotoMoveService.GetMoveProductInfo(itemId);

                if (entityCustom == null)
                {
                    return;
                }

                // Tells the UI this item has started, using the id from the loaded row and the
                // shared urgent state as it stands now.
                this.SendMessage(ProductPhotoMoveController._Loading, null, entityCustom.GetInt("id"), false,_urgentErrOccor,_urgentErrInfo);

                // Counting and moving work on the HTML-decoded description, while this raw stored
                // value is kept for the change check before saving.
                string oldContent = entityCustom.GetString("content");
                PhotoSpaceTypeEnum spaceType = this.GetSpaceType();

                //搬家不包含另存尾巴的图片
                totalPhotoNums = CheckItemContentPic.GetPhotoNumWhichCanMove(HttpUtility.HtmlDecode(oldContent), spaceType, _shop, false);

                //只要oldDesc包括file://图片，直接跳过淘宝上传图片，直接搬家
                bool urgentErrOccor;
                string urgentErrInfo;
                // GetMovedNewUrl returns the rewritten description and this item's timeout and
                // not-found counts; an urgent error is copied into the shared fields, which stops
                // the dispatcher from starting more items.
                string newContent = GetMovedNewUrl(itemId, HttpUtility.HtmlDecode(oldContent), totalPhotoNums, out timeOut,out notFind,out urgentErrOccor,out urgentErrInfo);
                if (urgentErrOccor)
                {
                    _urgentErrInfo = urgentErrInfo;
                    _urgentErrOccor = true;
                }

                // On an urgent error, no per-item message is sent and the counters are not added,
                // but changed content is still saved below.
                if (!urgentErrOccor)
                {
                    bool removePic = false;

                    //清除无效图片,搬家错误就不清除失效图片
                    if (this.AutoClearFailPic)
                    {
                        // Cleanup only runs when the move had no urgent error; removePic records
                        // that it actually changed something, so the message can say so.
                        string tempDesc = RemoveUselessPictures(newContent);
                        if (tempDesc != newContent)
                        {
                            removePic = true;

                            newContent = tempDesc;
                        }
                    }

                    // These shared totals are updated by several item threads and end up in the
                    // worker result.
                    _allNotFind += notFind;
                    _allTimeOut += timeOut;

                    //成功
                    int successNum = totalPhotoNums - notFind - timeOut;

                    // successNum is total minus not found minus timed out; for 10 images with 2
                    // missing and 1 timed out, 7 are reported as moved.
                    string atStr = string.Empty;
                    if (successNum > 0)
                    {
                        atStr = "搬家";
                        if (removePic)
                        {
                            atStr += "和清除";
                        }

                        atStr += "成功" + successNum + "张";
                    }

                    // Any timeout marks the item for a retry (moveReset true) and counts it as a
                    // failed item, whether or not images were also missing.
                    if (timeOut > 0)
                    {
                        if (notFind > 0)
                        {
                            atStr += string.Format("，{0}张搬家超时,{1}张图片不存在或无法搬家，建议尝试重新搬家",
                                    timeOut, notFind);
                        }
                        else
                        {
                            atStr += string.Format("，{0}张图片搬家超时，建议尝试重新搬家", timeOut);
                        }

                        // When nothing succeeded, the text starts with the full-width comma of the
                        // timeout part; for 0 moved and 2 timeouts the leading comma is trimmed so
                        // the message starts with the count.
                        atStr = atStr.TrimStart('，');
                        SendMessage(atStr, null, itemId, true,_urgentErrOccor,_urgentErrInfo);
                        _moveFailure++;
                    }
                    else
                    {
                        // Missing images alone count the item as failed, but without the retry
                        // flag.
                        if (notFind > 0)
                        {
                            atStr += string.Format("，{0}张图片不存在或无法搬家", notFind);
                            atStr = atStr.TrimStart('，');
                            SendMessage(atStr, null, itemId, false,_urgentErrOccor,_urgentErrInfo);

                            _moveFailure++;
                        }
                        else if (successNum <= 0)
                        {
                            // No failures and nothing moved; the total picture count is sent as
                            // the success count.
                            SendMessage("没有需要搬家的图片", totalPhotoNums.ToString(), itemId, false,_urgentErrOccor,_urgentErrInfo);
                        }
                        else
                        {
                            SendMessage(atStr, totalPhotoNums.ToString(), itemId, false,_urgentErrOccor,_urgentErrInfo);
                        }
                    }
                }

                // Content is saved only when it changed; the content update and the operation
                // record share one transaction, and on failure both are rolled back and logged
                // without counting the item as failed.
                if (oldContent != newContent)
                {
                    //更新商品信息
                    IDbHelper dbHelper = DbHelperFactory.GetDbHelper();
                    try
                    {
                        dbHelper.BeginTransaction();

                        _productPhotoMoveService.UpdateProductContent(dbHelper, itemId, newContent);

                        //同步操作数据表
                        _productBaseService.SaveItemOperation(dbHelper, entityCustom.ToEntity("sp_item"), ListOperationEnum.Update);

                        dbHelper.Commit();
                    }
                    catch (Exception ex)
                    {
                        NetShopEngine.ExceptionLog.WriteLog(ex);
                        dbHelper.Rollback();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while logging is swallowed, so the finally block still releases the
                // thread slot.
                try
                {
                    Log.ErrorHandler("图片搬家失败", ex);
                }
                catch { }
            }
            finally
            {
                this.RemoveThread();
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Runs when the worker ends; the two size values stay zero here, so FinishMove always
        /// receives zeros.
        /// </summary>
        public void MoveCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            double dKb = 0;
            double hzKb = 0;

            // When the worker itself threw, only the error is logged and no summary message is
            // sent, but MoveFinish is still raised.
            if (e.Error != null)
            {
                NetShopEngine.ExceptionLog.WriteLog(e.Error);
            }
            else
            {
                try
                {
                    // Splits the string MovePhoto wrote; the first four parts are always present
                    // because the finally block there always writes them.
                    string[] result = e.Result.ToString().Split('-');
                    int moveFailNum = CommonUtil.DataConvert.ToInt(result[0]);
                    int notFind = CommonUtil.DataConvert.ToInt(result[1]);
                    int timeOut = CommonUtil.DataConvert.ToInt(result[2]);

                    // The flag part comes from bool.ToString lowered, so it is "true" or "false".
                    bool urgentErrOccor = CommonUtil.DataConvert.ToBoolean(result[3]);
                    string urgentErrInfo = string.Empty;
                    // The info part can be empty, as in "0-0-0-false-", which still splits into
                    // five parts.
                    if (result.Length > 4)
                    {
                        urgentErrInfo = result[4];
                    }


                    // Successful items are the list count minus failed items; with 10 ids and 3
                    // failures the message reports 7 succeeded and 3 failed, and the retry flag is
                    // set whenever there were timeouts.
                    if (timeOut > 0)
                    {
                        if (notFind > 0)
                        {
                            SendMessage(string.Format("图片搬家完成，搬家成功{0}件商品，失败{1}件；其中{2}张图片不存在或无法搬家，{3}张搬家时超时。建议您重新搬家",
                                _itemIdList.Count - moveFailNum, moveFailNum, notFind, timeOut), null, 0, true,urgentErrOccor,urgentErrInfo);
                        }
                        else
                        {
                            SendMessage(string.Format("图片搬家完成，搬家成功{0}件商品，失败{1}件；其中{2}张搬家时超时。建议您重新搬家",
                                 _itemIdList.Count - moveFailNum, moveFailNum, timeOut), null, 0, true,urgentErrOccor,urgentErrInfo);
                        }
                    }
                    else
                    {
                        if (notFind > 0)
                        {
                            SendMessage(string.Format("图片搬家完成，搬家成功{0}件商品，失败{1}件；其中{2}张图片不存在或无法搬家。建议您清理这些图片",
                                    _itemIdList.Count - moveFailNum,moveFailNum,notFind), null, 0, false,urgentErrOccor,urgentErrInfo);
                        }
                        else
                        {
                            // Reached only when there were no timeouts and no missing images, so
                            // the full list count is reported as successful.
                            SendMessage(string.Format("全部图片搬家完成，搬家成功{0}件，失败0件", _itemIdList.Count),null, 0, false,urgentErrOccor,urgentErrInfo);
                        }
                    }
                }
                catch (Exception exp)
                {
                    NetShopEngine.ExceptionLog.WriteLog(exp);
                }
            }

            // Called after success and error alike, so MoveFinish subscribers always learn that
            // the run is over.
            FinishMove(hzKb, dKb);
        }

        /// <summary>
        /// 向UI发送消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="succesCount"></param>
        protected virtual void SendMessage(string message, string succesCount,int  itemId,bool moveReset,bool urgentErrOccor,string urgentErrInfo)
        {
            // Called from the item threads as well as the completion handler, so subscribers run
            // on whichever thread sends the message.
            MessageSend(this, new MessageEventArgs(message, succesCount, itemId, moveReset) {UrgentErrOccor= urgentErrOccor,UrgentErrInfo =urgentErrInfo});
           
        }

        /// <summary>
        /// 相册搬家完成
        /// </summary>
        protected virtual void FinishMove(double maxSize, double remainSize)
        {
            // MoveFinish is optional; without a subscriber nothing happens.
            if (this.MoveFinish != null)
            {
                        FinishMoveArgs eve = new FinishMoveArgs();
                        eve.MaxSize = maxSize;
                        eve.RemainSize = remainSize;
                        this.MoveFinish(this, eve);                
            }
        }


        /// <summary>
        /// 获取搬家后新的图片url
        /// </summary>
        /// <param name="oldDesc"></param>
        /// <returns></returns>
        private string GetMovedNewUrl(int itemId, string oldDesc, int totalPhotoNums, out int timeOut, out int notFind,out bool urgentErrOccor,out string urgentErrInfo)
        {
            //图片超时数
            timeOut = 0;
            //找不到图片数
            notFind = 0;

            // All outputs start cleared, so a path that returns early reports zero timeouts, zero
            // missing images and no urgent error.
            urgentErrOccor = false;
            urgentErrInfo=string.Empty;

            string newDesc = string.Empty;

            PhotoSpaceTypeEnum spaceType = this.GetSpaceType();

            if (spaceType == PhotoSpaceTypeEnum.Taobao && oldDesc.IndexOf("file://", StringComparison.OrdinalIgnoreCase) < 0)
            {
                // When nothing in the whole description can be moved, the batch path is skipped
                // and the original description is returned with zero counts.
                bool isContain = CheckItemContentPic.CanMovePhoto(oldDesc, this.ShopId, PhotoSpaceTypeEnum.Taobao, _shopSign, false);

                if (isContain)
                {
                    bool isResid = true;

                    string dirId = this.DirId;

                    //线获取线程的session

                    string session = string.Empty;

                    // A session is fetched only for shops whose sysId is 1; other shops pass an
                    // empty session to the batch service.
                    Entity shop = new Entity("sys_shop").FindByKey(this.ShopId);
                    if (shop != null && shop.GetInt("sysId") == 1)
                    {
                        session = NetShop.OperateUtil.Top.DefaultTopClientExtendFactory.GetSession(shop, false, false);
                    }

                    // Resolves the target directory from the shop and the DirId property before
                    // submitting.
                    dirId = Product.TaobaoPhotoMove.GetDirId(ShopId, dirId);

                    //搬家淘宝
                    Entity updateItemEntity = new Entity("sp_item").FindByKey(itemId);
                    if (updateItemEntity != null)
                    {
                        //如果有了返回的上传图片返回定位Id，就不再提交应为你的图片已经传过了
                        int picUploadId = 0;
                        // A stored picUploadId means an earlier run already submitted this
                        // description, so that job is polled instead of being submitted again.
                        if (updateItemEntity.GetInt("picUploadId") > 0)
                        {
                            picUploadId = updateItemEntity.GetInt("picUploadId");
                        }
                        else
                        {
                            //需要提交
                            SavePicUploadInfoResponse spResponse = Product.TaobaoPhotoMove.SavePicUploadInfo(oldDesc, CommonUtil.DataConvert.ToLong(dirId), this.AutoClearFailPic, isResid,session);

                            // A positive id from the service is saved on the item row before
                            // polling starts, so an interrupted run can resume the same job.
                            if (spResponse != null && spResponse.IsOk)
                            {
                                if (CommonUtil.DataConvert.ToInt(spResponse.PicUploadId) > 0)
                                {
                                    updateItemEntity["picUploadId"] = spResponse.PicUploadId;
                                    updateItemEntity["modifyDate"] = DateTime.Now;
                                    updateItemEntity.UpdateByKey();

                                    picUploadId = CommonUtil.DataConvert.ToInt(spResponse.PicUploadId.ToString());
                                }
                            }
                            else
                            {
                                if (spResponse != null)
                                {
                                    // Codes "02" and "04" set the urgent flag, and "05" counts
                                    // every image as not found; for any other code neither is set,
                                    // picUploadId stays zero, no polling happens and the original
                                    // description is returned.
                                    if (spResponse.ErrorCode == "02" || spResponse.ErrorCode == "04")
                                    {
                                        urgentErrOccor = true;
                                    }
                                    else if (spResponse.ErrorCode == "05")
                                    {
                                        urgentErrOccor = false;

                                        notFind = totalPhotoNums;
                                    }
                                    urgentErrInfo = spResponse.ErrorMessage;
                                    Log.WriteLog(spResponse.ErrorMessage);
                                }

                            }
                        }

                        //开始上传
                        if (picUploadId > 0)
                        {
                            // Polls every two seconds. A success, or the error codes "04", "07"
                            // and "08", returns; any other non-null error polls again, and only a
                            // null response leaves the loop.
                            while (true)
                            {
                                Thread.Sleep(2000);

                                GetPicUploadInfoResponse gpResponse = Product.TaobaoPhotoMove.GetPicUploadInfo(picUploadId);
                                if (gpResponse != null && gpResponse.IsOk)
                                {

                                    //超时和找不到图片的得返回回来

                                    timeOut = gpResponse.TimeOut;
                                    // On success the service's own timeout, not-found and urgent
                                    // values replace the local ones.
                                    notFind = gpResponse.Notfind;
                                    urgentErrOccor = gpResponse.UrgentErrOccor;
                                    urgentErrInfo = gpResponse.UrgentErrInfo;

                                    // The batch path has no per-image progress, so total and
                                    // current are both the total count.
                                    SendMessage(_TotalNumStart+totalPhotoNums + "张/当前第" + totalPhotoNums + "张", null, itemId, false,_urgentErrOccor,_urgentErrInfo);

                                    // Clearing the id after a finished job makes the next run
                                    // submit a fresh job.
                                    updateItemEntity["picUploadId"] = 0;
                                    updateItemEntity["modifyDate"] = DateTime.Now;
                                    updateItemEntity.UpdateByKey();

                                    return gpResponse.NewDes;
                                }
                                else
                                {
                                    if (gpResponse != null)
                                    {
                                        urgentErrInfo = gpResponse.ErrorMessage;
                                        Log.WriteLog(gpResponse.ErrorMessage);

                                        // On "04" the id is cleared so a later run can submit
                                        // again, every image counts as timed out, and the original
                                        // description is kept.
                                        if (gpResponse.ErrorCode == "04")
                                        {
                                            //超时时要清空当前的Id,因为可能顺时网络故障中断，下次搬家还能搬
                                            updateItemEntity["picUploadId"] = 0;
                                            updateItemEntity["modifyDate"] = DateTime.Now;
                                            updateItemEntity.UpdateByKey();

                                            //超时
                                            timeOut = totalPhotoNums;
                                            return oldDesc;
                                        }
                                        else if (gpResponse.ErrorCode == "07")
                                        {
                                            // On "07" the urgent flag is set and the session is
                                            // fetched again when the error text names it, but the
                                            // description returned by the service is still used.
                                            urgentErrOccor = true;
                                            if (gpResponse.ErrorMessage.IndexOf("sesion失效") >= 0)
                                            {
                                                //删除并重加session
                                                NetShop.OperateUtil.Top.DefaultTopClientExtendFactory.GetSession(shop, false, false);
                                            }
                                            return gpResponse.NewDes;
                                           
                                        }
                                        else if (gpResponse.ErrorCode == "08")
                                        {
                                            // On "08" every image counts as timed out, yet the
                                            // service's description is still returned and no
                                            // urgent error is raised.
                                            urgentErrOccor = false; 
                                            timeOut = totalPhotoNums;
                                            //超时时要返回貌似成功的返回
                                            return gpResponse.NewDes;
                                        }

                                        continue;
                                    }
                                    // A null response counts every image as timed out and breaks
                                    // to the final return of the original description; the stored
                                    // picUploadId is left on the row, so a later run polls the
                                    // same job.
                                    urgentErrOccor = false;
                                    timeOut = totalPhotoNums;
                                    urgentErrInfo = "获取图片返回信息出错";
                                    Log.WriteLog("获取图片返回信息出错！");
                                    break;
                                }


                            }
                        }
                    }
                }
            }
            else
            {
                // Counts only URLs that pass the movability check, and feeds the "current" number
                // in progress messages.
                int i = 0; //用于判断是第几个url
                MatchCollection matchs = CheckItemContentPic.GetMatchPicPath(oldDesc);

                #region 对单个图片的url分析
                foreach (Match match in matchs)
                {
                    // Cancel is checked once per picture tag, so a tag already being processed
                    // finishes first.
                    if (this._e != null && this._e.Cancel)
                    {
                        break;
                    }

                    //取出商品对应的图片
                    string picTag = match.Groups[0].Value;

                    if (!string.IsNullOrEmpty(picTag))
                    {
                        // The dictionary maps each source URL found in the tag to the text that
                        // appears in the tag's markup, which is what gets replaced.
                        Dictionary<string, string> sourceUrlDic = CheckItemContentPic.GetSourceUrlDic(picTag);

                        if (sourceUrlDic.Count > 0)
                        {
                            //替换需要url
                            string newImgSrc = string.Empty;
                            string sourceUrl = string.Empty;
                            string imgSrc = string.Empty;

                            foreach (KeyValuePair<string, string> kvp in sourceUrlDic)
                            {
                                newImgSrc = string.Empty;

                                sourceUrl = kvp.Key;
                                imgSrc = kvp.Value;

                                // A new list is made for every URL, so it only remembers
                                // replacements chosen for this one URL.
                                var photos = new List<string>();

                                if (!string.IsNullOrEmpty(sourceUrl))
                                {
                                    //判断是否可以搬家，如果搬家不用搬家返回true
                                    if (!CheckItemContentPic.CanMovePhoto(sourceUrl, this.ShopId, spaceType, _shopSign, false))
                                    {
                                        // URLs that cannot be moved are left untouched: no
                                        // rewrite, no progress message and no entry in the shared
                                        // map.
                                        if (!photos.Contains(newImgSrc))
                                        {
                                            photos.Add(newImgSrc);
                                        }

                                        continue;
                                    }

                                    if (sourceUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //取出非域名外的tag
                                        Match m = Regex.Match(sourceUrl, "http[s]?://[^<>\\s&\\u0022]+\\.(?:jpg|gif|bmp|png|jpeg)", RegexOptions.IgnoreCase);
                                        if (m.Success)
                                        {
                                            sourceUrl = m.Value;
                                            imgSrc = sourceUrl;
                                        }
                                    }

                                    i++;

                                    //判断是否出现搬家重复
                                    string movingUrl;
                                    // An entry whose value differs from its key belongs to another
                                    // thread: an empty value means that thread is still
                                    // downloading, and a different URL means the move is already
                                    // done, so it is reused.
                                    if (TryGetSouceUrl(sourceUrl, out movingUrl) && movingUrl != sourceUrl/*非空*/)
                                    {
                                        // Each read takes the lock. If the other thread fails and
                                        // removes the key, the wait ends and the original link is kept.
                                        while (TryGetSouceUrl(sourceUrl, out movingUrl) && string.IsNullOrEmpty(movingUrl))
                                        {
                                            Thread.Sleep(1000);
                                        }

                                        // If the other thread removed its marker, TryGetValue
                                        // leaves movingUrl null and the original link is kept.
                                        newImgSrc = movingUrl ?? sourceUrl;
                                    }
                                    else
                                    {
                                        //防止搬家出现重复
                                        Bean urlBean = _movedPhotos.Find(delegate(CommonUtil.Bean url) { return url.Name == sourceUrl; });
                                        // A hit in this run's cache reuses the earlier result,
                                        // which is empty when a failed picture was cleared.
                                        if (urlBean != null)
                                        {
                                            newImgSrc = urlBean.Value;

                                            if (!photos.Contains(newImgSrc))
                                            {
                                                photos.Add(newImgSrc);
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // The empty marker makes other threads wait for this
                                                // download instead of starting their own copy of the
                                                // same URL.
                                                if (!TryGetSouceUrl(sourceUrl, out movingUrl))
                                                {
                                                    //设置sourceurl为空表示下载中
                                                    AddSouceUrl(sourceUrl, string.Empty);
                                                }

                                                bool movePhoto = false;
                                                string upLogin = string.Empty;

                                                string errorMsg = string.Empty;
                                                string localFileExtension = "";

                                                // Builds the upload file name from the URL; the
                                                // returned extension is not used further here.
                                                string fileName = GetFileName(sourceUrl, out localFileExtension);

                                                byte[] photo = null;
                                                // The first download runs without the retry flag,
                                                // and only a failure leads to a second attempt with
                                                // it set.
                                                movePhoto = GetDataByUrl(sourceUrl, out photo, out errorMsg, false);

                                                if (!movePhoto)
                                                {
                                                    movePhoto = GetDataByUrl(sourceUrl, out photo, out errorMsg, true);
                                                }

                                                if (movePhoto)
                                                {
                                                    #region 淘宝相册

                                                    if (spaceType == PhotoSpaceTypeEnum.Taobao)
                                                    {
                                                        movePhoto = Product.TaobaoPhotoMove.MovePhoto(ShopId, this.DirId, photo, fileName, _shopSign, ref timeOut, ref notFind, out newImgSrc, out urgentErrOccor,out urgentErrInfo);
                                                    }

                                                    #endregion

                                                    #region 拍拍相册

                                                    else if (spaceType == PhotoSpaceTypeEnum.Paipai)
                                                    {
                                                        //处理新上传图片过小问题
                                                        if (photo.Length < 1024)
                                                        {
                                                            if (photos.Count > 0)
                                                            {
                                                                newImgSrc = photos[0];
                                                            }
                                                            else
                                                            {
                                                                //不替换图片为空，这样避免图片拍拍已经无效
                                                                newImgSrc = "";
                                                            }
                                                        }

                                                        movePhoto = Product.PaipaiPhotoMove.MovePhoto(ShopId, DirId, photo, fileName, _shopSign, ref timeOut, ref notFind, out newImgSrc, out urgentErrOccor,out urgentErrInfo, out upLogin);

                                                        // The login returned by the upload replaces the
                                                        // DirId property, so later uploads in this run, on
                                                        // every thread, use that value.
                                                        DirId = upLogin;
                                                    }

                                                    #endregion

                                                    #region 又拍相册

                                                    else if (spaceType == PhotoSpaceTypeEnum.Yupoo)
                                                    {
                                                    movePhoto = Product.YupooPhotoMove.MovePhoto(DirId, photo, fileName, _shopSign, ref timeOut, ref notFind, out newImgSrc, out urgentErrOccor, out urgentErrInfo);
                                                    }
                                                    #endregion
                                                    #region 展厅相册

                                                    else if (spaceType == PhotoSpaceTypeEnum.Zcm)
                                                    {
                                                        // An empty return string means success; a non-empty
                                                        // one gets exactly one retry before the picture
                                                        // counts as failed.
                                                        string ret = Product.ZcmPhotoMove.MovePhoto(DirId +"/", fileName, photo, out newImgSrc);
                                                        if (!string.IsNullOrEmpty(ret))
                                                        {
                                                            ret = Product.ZcmPhotoMove.MovePhoto(DirId + "/", fileName, photo, out newImgSrc);
                                                        }
                                                        movePhoto = string.IsNullOrEmpty(ret);

                                                    }
                                                    #endregion
                                                }

                                                // urgentErrOccor is only set by the Taobao, Paipai
                                                // and Yupoo calls. The URL's empty in-progress
                                                // marker is removed before breaking, because the
                                                // cleanup below is skipped.
                                                if (urgentErrOccor)
                                                {
                                                    RemoveShouceUrl(sourceUrl);
                                                    break;
                                                }

                                                // A failed picture is either cleared, when
                                                // AutoClearFailPic is on, or kept at its source link
                                                // and counted as a timeout.
                                                if (this.AutoClearFailPic && (!movePhoto))
                                                {
                                                    //清空
                                                    newImgSrc = "";
                                                }
                                                else if (!movePhoto)
                                                {
                                                    timeOut++;
                                                    newImgSrc = sourceUrl;
                                                }

                                                // Successes and cleared failures are cached for
                                                // reuse, but uncleared failures are not, so a repeat
                                                // of that URL is tried again.
                                                if (movePhoto || this.AutoClearFailPic)
                                                {
                                                    _movedPhotos.Add(new CommonUtil.Bean { Name = sourceUrl, Value = newImgSrc });
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any exception while moving one picture counts it
                                                // as a timeout and keeps the original link, so the
                                                // other pictures still run.
                                                timeOut++;
                                                newImgSrc = sourceUrl;

                                                NetShopEngine.ExceptionLog.WriteLog(ex);
                                            }
                                        }
                                    }

                                    // The tag is rewritten first, then every identical copy of
                                    // that tag in the description; picTag is reassigned so another
                                    // URL in the same tag is replaced inside the already rewritten
                                    // text.
                                    if (sourceUrl != newImgSrc)
                                    {
                                        //转为历史图片名称
                                        string nnn = string.Empty;

                                        nnn = picTag.Replace(imgSrc, newImgSrc);

                                        oldDesc = oldDesc.Replace(picTag, nnn);


                                        //重新赋值匹配到的图片
                                        picTag = nnn;


                                        if (!photos.Contains(newImgSrc))
                                        {
                                            photos.Add(newImgSrc);
                                        }
                                    }

                                    // Publishes the outcome to other threads: an empty result
                                    // removes the entry so waiters fall back, and a failure stores
                                    // the source against itself, which the check above treats as
                                    // unclaimed, so another item tries again.
                                    if (string.IsNullOrEmpty(newImgSrc))
                                    {
                                        RemoveShouceUrl(sourceUrl);
                                    }
                                    else
                                    {
                                        AddSouceUrl(sourceUrl, newImgSrc);
                                    }
                                    // Sent once for each processed URL, including failures and
                                    // reused results.
                                    SendMessage(_TotalNumStart+ totalPhotoNums + "张/当前第" + i + "张", null, itemId, false,_urgentErrOccor,_urgentErrInfo);
                                }

                            }
                        }
                    }
                    // The break inside the upload handling only leaves the URL loop; this check
                    // also stops the loop over picture tags.
                    if (urgentErrOccor)
                    {
                        break;
                    }
                }
                #endregion
            }

            // Returns the description with every successful replacement applied, or the original
            // text when nothing changed.
            return oldDesc;
        }


        /// <summary>
        /// 清理产品无效的图片
        /// </summary>
        /// <param name="content"></param>
        private string RemoveUselessPictures(string content)
        {
            // Empty or null content is returned as is.
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            //<img src=”地址”>或者src=’地址’
            const string RegexString = @"(\<img[^\>]+\>)|(<img(.|\s)>)|(<img>)|(<img/>)";

            //查找文章中所有的img代码
            MatchCollection mc = Regex.Matches(content, RegexString, RegexOptions.IgnoreCase);

            // Each matched img tag is checked against the current content, which shrinks as broken
            // tags are removed; the match list itself is not rebuilt.
            for (int m = 0; m < mc.Count; m++)
            {
                string strImg = mc[m].Groups[0].Value;

                content = CheckAndRemovePicture(content, strImg);
            }

            return content;
        }


        private bool IsLoalPic(string url, out string file)
        {
            file = string.Empty;
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            bool local = false;

            if (url.IndexOf("file:///", StringComparison.OrdinalIgnoreCase) >= 0 || url.IndexOf("file:\\\\", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try
                {
                    Uri uri = new Uri(url);

                    file = uri.LocalPath;

                    local = true;
                }
                catch (Exception ec)
                {

                }
            }

            return local;
        }

        private string CheckAndRemovePicture(string content, string strImg)
        {
            // This pattern only tests whether the tag has a src attribute; a tag without one is
            // removed entirely.
            const string RegexString = @"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>";
            MatchCollection mc = Regex.Matches(strImg, RegexString, RegexOptions.IgnoreCase);

            if (mc.Count > 0)
            {
                #region 有src属性，则判断文件是否存在，不存在则将该图片从数据中删除掉
                Dictionary<string, string> sourceUrlDic = new Dictionary<string, string>();
                sourceUrlDic = CheckItemContentPic.GetSourceUrlDic(strImg);

                // A tag with src but no source URL found is removed; otherwise only local files
                // that cannot be found cause removal, and remote links are always kept.
                if (sourceUrlDic.Count == 0)
                {
                    content = content.Replace(strImg, "");
                }
                else
                {
                    foreach (KeyValuePair<string, string> kvp in sourceUrlDic)
                    {
                        string sourceUrl = kvp.Key;
                        string file = string.Empty;
                        bool local = IsLoalPic(sourceUrl, out file);

                        if (local == true)
                        {
                            if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
                            {
                                // Replace removes every identical copy of the tag, not just the
                                // current one.
                                content = content.Replace(strImg, "");
                            }
                        }
                    }
                }

                #endregion
            }
            else
            {
                #region 没有src属性的，删除掉该无效图片标记
                content = content.Replace(strImg, "");
                #endregion
            }
            return content;
        }

        /// <summary>
        /// The default extension is .jpg and is only replaced when the name already ends in a known
        /// image extension; for example "a.png" keeps ".png", "a.jpg?x" becomes "a.jpg", "a.webp"
        /// becomes "a.jpg", and a name with no dot gets a new GUID name.
        /// </summary>
        private string GetFileName(string sourceUrl, out string fileExtension)
        {
            fileExtension = ".jpg";

            string fileName = string.Empty;
            try
            {
                // If GetFileName throws on the URL, the name stays empty and a GUID name is used
                // below.
                fileName = System.IO.Path.GetFileName(sourceUrl);
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(fileName))
            {
                Guid g = System.Guid.NewGuid();

                fileName = g.ToString() + ".jpg";
            }
            else if (!fileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) && !fileName.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) && !fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase) && !fileName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) && !fileName.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
            {
                //先取后缀为.jpg的名字
                int index = fileName.IndexOf(".");
                if (index > 0)
                {
                    fileName = fileName.Substring(0, index) + ".jpg";
                }
                else
                {
                    fileName = System.Guid.NewGuid().ToString() + ".jpg";
                }
            }
            else
            {
                int lastPost = fileName.LastIndexOf(".");

                if (lastPost >= 0)
                {
                    fileExtension = fileName.Substring(lastPost);
                }
            }

            // Any question mark left in the name is turned into a space before the name is used
            // for the upload.
            fileName = fileName.Replace('?', ' ');

            return fileName;
        }


        /// <summary>
        /// Returns true only when the download gave back non-null bytes; an exception is logged,
        /// its message goes to errorMsg, and the result is false.
        /// </summary>
        private bool GetDataByUrl(string url, out byte[] data, out string errorMsg, bool isRetry)
        {
            bool result = false;
            errorMsg = "";
            data = null;

            try
            {
                data = Product.DownloadPic.DownloadPicToBytes(url, isRetry);

                if (data != null)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                errorMsg = ex.Message;

                Log.WriteLog(ex);
            }

            return result;
        }


        /// <summary>
        /// Builds an empty table with directoryId and directoryName text columns.
        /// </summary>
        private DataTable BuildDataContainer()
        {
            DataTable tableStructure = new DataTable();
            tableStructure.Columns.Add("directoryId");
            tableStructure.Columns.Add("directoryName");

            return tableStructure;
        }
    }

    /// <summary>
    /// Carries the data for the PhotoMoveInited event; Init passes a null table and an empty info
    /// string, and the constructor never sets proList, so it stays null.
    /// </summary>
    public class PhotoMoveInitEventArgs
    {
        public DataTable dtDir { set; get; }
        public string moveInfo { set; get; }
        public List<EntityCustom> proList { set; get; }

        public PhotoMoveInitEventArgs(DataTable dtDir, string moveInfo)
        {
            this.dtDir = dtDir;
            this.moveInfo = moveInfo;
        }
    }

    /// <summary>
    /// Carries the sizes for MoveFinish; MoveCompleted passes zero for both values, so subscribers
    /// can only use the event as a sign that the run has ended.
    /// </summary>
    public class FinishMoveArgs
    {
        public double MaxSize { set; get; }
        public double RemainSize { set; get; }
    }
}
