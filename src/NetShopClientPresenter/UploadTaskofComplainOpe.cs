/*
 * Runs one complaint upload as a task. BeginUploadData loads the bill_complain entity by
 * UploadEntityId, subscribes to the engine's ExcFinish event, and hands the entity, shop, content
 * type, operation and detail URL to EngineCanUse.Upload. When the engine finishes, the handler
 * clears InExc, detaches itself and raises UploadTaskFinish with TaskId and the outcome, unless
 * the engine reports a user cancellation. The caller sets the properties before BeginUploadData.
 * EngineCanUse must be set, or Stop and BeginUploadData throw.
 */
using System;
using DataUtil;
using NetShopEngine.Model;
using NetShopEngine;
namespace NetShopClientPresenter
{
    public class UploadTaskofComplainOpe : IUploadTask
    {
        public event UploadTaskFinishEventHandler UploadTaskFinish;

        /// <summary>
        ///要使用的浏览器对象
        /// </summary>
        public MyWebBrowser WB
        {
            get;
            set;
        }
        /// <summary>
        /// 上传任务实体
        /// </summary>
        public Entity UploadTaskEntity
        {
            get;
            set;
        }
        /// <summary>
        /// 内容类型
        /// </summary>
        public ContentTypeEnum ContentType
        {
            get;
            set;
        }
        /// <summary>
        /// 要使用的店铺
        /// </summary>
        public Entity Shop
        {
            get;
            set;
        }
        /// <summary>
        /// 要使用的店铺
        /// </summary>
        public int ShopId
        {
            get
            {
                // 0 when no shop is set; otherwise the shop entity's id field.
                if (Shop != null)
                {
                    return Shop.GetInt("id");
                }
                return 0;
            }
        }

        /// <summary>
        /// 上传任务id
        /// </summary>
        public int TaskId
        {
            get;
            set;
        }
        /// <summary>
        /// 详细界面URL
        /// </summary>
        public string DetailUrl
        {
            get;
            set;
        }
        /// <summary>
        /// 数据操作代码
        /// </summary>
        public string DataOperateCode
        {
            get;
            set;
        }
        /// <summary>
        /// 优先级
        /// </summary>
        public int Priority
        {
            get;
            set;
        }
        /// <summary>
        /// 使用的引擎
        /// </summary>
        public UploaderEngine EngineCanUse
        {
            get;
            set;
        }

        /// <summary>
        /// 正在执行吗?
        /// </summary>
        public bool InExc
        {
            get;
            set;
        }
        /// <summary>
        /// 上传的实体Id
        /// </summary>
        public int UploadEntityId
        {
            get;
            set;
        }
        /// <summary>
        /// 操作ID
        /// </summary>
        public int OperateId
        {
            get;
            set;
        }
        /// <summary>
        /// 要进行什么操作
        /// </summary>
        public DataOpeType DataOpeType
        {
            get;
            set;
        }
        /// <summary>
        /// 停止执行
        /// </summary>
        public void Stop()
        {
            // Asks the engine to stop and marks the task idle at once, without waiting for the
            // engine's finish event.
            EngineCanUse.Stop();
            InExc = false;
        }
        /// <summary>
        /// 开始上传数据
        /// </summary>
        public void BeginUploadData()
        {
            // A call made while a run is active is ignored, so a run gets one handler subscription
            // and one upload.
            if (InExc)
            {
                return;
            }
            // The handler is attached before Upload starts, so a finish raised during the upload
            // is not missed.
            EngineCanUse.ExcFinish += new ExcFinishEventHandler(EngineCanUse_ExcFinish);
            Entity billComplain = new Entity("bill_complain").FindByKey(this.UploadEntityId);
            EngineCanUse.Upload(this.Shop, this.ContentType, this.DataOpeType,      billComplain, this.DetailUrl, OperateId);
            InExc = true;
        }

        private void EngineCanUse_ExcFinish(BaseEngine engine, ExcFinishEventArgs e)
        {
            try
            {
                if (!e.IsSuc)
                {
                    //出错
                    InExc = false;
                    // Detaching with a new delegate works because delegates compare equal when
                    // their target and method match.
                    EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                    //触发上传任务执行结束事件
                    if (UploadTaskFinish != null)
                    {
                        UploadTaskFinish(this, new UploadTaskFinishEventArgs(this.TaskId, false, e.Ex));
                    }
                    return;
                }
                //判断是否用户取消，是:返回，否:继续执行
                if (e.IsSuc && e.ExcRs == "用户已取消操作")
                {
                    // A successful run whose result text is the cancel message ends quietly: the
                    // task goes idle and detaches, but UploadTaskFinish is not raised.
                    InExc = false;
                    EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                    return;
                }
                InExc = false;
                EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                //触发上传任务执行结束事件
                if (UploadTaskFinish != null)
                {
                    UploadTaskFinish(this, new UploadTaskFinishEventArgs(this.TaskId, true, null));
                }
            }
            catch (Exception ex)
            {
                // This catch also covers exceptions thrown by UploadTaskFinish subscribers above.
                // A subscriber that throws on success is therefore notified again with a failure.
                // That event carries e.Ex rather than the caught exception, which is then
                // rethrown.
                InExc = false;
                //触发上传任务执行结束事件
                EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                if (UploadTaskFinish != null)
                {
                    UploadTaskFinish(this, new UploadTaskFinishEventArgs(this.TaskId, false, e.Ex));
                }
                throw ex;
            }
        }
    }
}
