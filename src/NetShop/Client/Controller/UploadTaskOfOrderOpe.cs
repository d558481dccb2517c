/*
 * Uploads one bill_order record through an UploaderEngine and reports the outcome with the
 * UploadTaskFinish event. The owner sets EngineCanUse, Shop, ContentType, DataOpeType, DetailUrl,
 * OperateId, UploadEntityId and TaskId before calling BeginUploadData. That method attaches a
 * handler to the engine's ExcFinish, loads the record by key and starts Upload. The handler
 * detaches itself and clears InExc on every path, then raises the finish event with TaskId and a
 * success flag. The one exception is the user-cancel result, which ends without an event.
 */
using System;
using NetShopEngine;
using DataUtil;
using NetShop.OperateUtil;

namespace NetShop.Client.Controller
{
    public class UploadTaskofOrderOpe:IUploadTask
    {
        /// <summary>
        /// 上传任务
        /// </summary>
        public event UploadTaskFinishEventHandler UploadTaskFinish;

        /// <summary>
        /// 执行上传任务需要用到的浏览器
        /// </summary>
        public MyWebBrowser WB { get; set; }

        public Entity UploadTaskEntity{get;set;}

        /// <summary>
        /// 批量下载任务的内容类别
        /// </summary>
        public ContentTypeEnum ContentType { get; set; }

        /// <summary>
        /// 上传任务需要用到的店铺信息
        /// </summary>
        public Entity Shop { get; set; }

        /// <summary>
        /// 上传任务需要用到的店铺Id
        /// </summary>
        public int ShopId
        {
            get
            {
                // Returns 0 when no shop is set; otherwise returns the shop's id column.
                if (Shop != null)
                    return Shop.GetInt("id");
                return 0;
            }
        }

        /// <summary>
        /// 上传任务Id
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// 上传任务需要用到的操作页面的地址
        /// </summary>
        public string DetailUrl { get; set; }

        /// <summary>
        /// 批量下载任务的操作代码
        /// </summary>
        public string DataOperateCode { get; set; }

        public int Priority { get; set; }

        public UploaderEngine EngineCanUse { get; set; }

        public bool InExc { get; set; }

        public int UploadEntityId { get; set; }

        public int OperateId { get; set; }

        public DataOpeType DataOpeType { get; set; }

        /// <summary>
        /// 停止执行上传任务
        /// </summary>
        public void Stop()
        {
            // Clearing InExc lets BeginUploadData start a run again.
            EngineCanUse.Stop();
            InExc = false;
        }

        /// <summary>
        /// 开始执行上传任务
        /// </summary>
        public void BeginUploadData()
        {
            // Repeat calls during a run are ignored, so the handler is attached only once per run.
            if (InExc) return;

            EngineCanUse.ExcFinish += new ExcFinishEventHandler(
                            EngineCanUse_ExcFinish);

            // The record is looked up by UploadEntityId right before the upload.
            Entity entity = new Entity("bill_order").FindByKey(UploadEntityId);

            EngineCanUse.Upload(Shop, ContentType, DataOpeType, entity,
                DetailUrl,OperateId);

            InExc = true;
        }

        private void EngineCanUse_ExcFinish(BaseEngine engine,
                        ExcFinishEventArgs e)
        {
            try
            {
                // On failure, the engine's exception is passed to listeners with a false flag.
                if (!e.IsSuc)
                {
                    InExc = false;
                    EngineCanUse.ExcFinish -= EngineCanUse_ExcFinish;
                    if (UploadTaskFinish != null)
                        UploadTaskFinish(this,
                            new UploadTaskFinishEventArgs(
                                TaskId, false, e.Ex));
                    return;
                }
                // A successful run whose result text is the cancel message raises no finish event.
                if (e.IsSuc && e.ExcRs == "用户已取消操作")
                {
                    InExc = false;
                    EngineCanUse.ExcFinish -= EngineCanUse_ExcFinish;
                    return;
                }
                // A normal success reports true with no exception.
                InExc = false;
                EngineCanUse.ExcFinish -= EngineCanUse_ExcFinish;
                if (UploadTaskFinish != null)
                    UploadTaskFinish(this,
                        new UploadTaskFinishEventArgs(
                            TaskId, true,null));
            }
            catch (Exception ex)
            {
                // If the handler itself throws, listeners get a failure with the engine's
                // exception, and then the caught exception is thrown again.
                InExc = false;
                EngineCanUse.ExcFinish -= EngineCanUse_ExcFinish;
                if (UploadTaskFinish != null)
                    UploadTaskFinish(this,
                        new UploadTaskFinishEventArgs(
                            TaskId, false, e.Ex));
                throw ex;
            }
        }
    }
}
