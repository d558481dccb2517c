/*
 * Runs one product upload as a queued task. BeginUploadData subscribes to the engine's ExcFinish
 * event, loads the sp_item row by UploadEntityId and starts UploadOnline. The handler then reports
 * the outcome with TaskId through UploadTaskFinish. InExc marks a running task, and every path
 * through the handler clears it and unsubscribes. WB, Shop, ContentType, DataOpeType, EngineCanUse
 * and the ids must be set before BeginUploadData is called.
 */
using NetShopEngine;
using System;
using System.Windows.Forms;
using DataUtil;
namespace NetShop.Client.Controller
{
    public class UploadTaskofProductOpe : IUploadTask
    {
        public event UploadTaskFinishEventHandler UploadTaskFinish;
        public MyWebBrowser WB
        {
            get;
            set;
        }
        public Entity UploadTaskEntity
        {
            get;
            set;
        }
        public ContentTypeEnum ContentType
        {
            get;
            set;
        }
        public Entity Shop
        {
            get;
            set;
        }
        /// <summary>
        /// Returns 0 when no shop is set.
        /// </summary>
        public int ShopId
        {
            get
            {
                if (this.Shop != null)
                {
                    return this.Shop.GetInt("id");
                }
                return 0;
            }
        }
        public int TaskId
        {
            get;
            set;
        }
        public string DetailUrl
        {
            get;
            set;
        }
        public string DataOperateCode
        {
            get;
            set;
        }
        public int Priority
        {
            get;
            set;
        }
        public UploaderEngine EngineCanUse
        {
            get;
            set;
        }
        /// <summary>
        /// Keeps BeginUploadData from starting the same task a second time while it is running.
        /// </summary>
        public bool InExc
        {
            get;
            set;
        }
        public int UploadEntityId
        {
            get;
            set;
        }
        public int OperateId
        {
            get;
            set;
        }
        public DataOpeType DataOpeType
        {
            get;
            set;
        }
        public void Stop()
        {
            this.EngineCanUse.Stop();
            this.InExc = false;
        }
        /// <summary>
        /// The handler is subscribed before the lookup so that the missing-item case can report
        /// through the same handler, which also unsubscribes it.
        /// </summary>
        public void BeginUploadData()
        {
            if (this.InExc)
            {
                return;
            }
            this.EngineCanUse.ExcFinish += new ExcFinishEventHandler(this.EngineCanUse_ExcFinish);
            Entity entity = new Entity("sp_item").FindByKey(this.UploadEntityId);
            if (entity == null)
            {
                // An item deleted locally is reported as a failed task without calling the engine.
                this.EngineCanUse_ExcFinish(this.EngineCanUse, new ExcFinishEventArgs(false, new Exception("该商品已在本地删除"), "该商品已在本地删除"));
                return;
            }
            string code = this.DataOpeType.Code;
            // Updates of an existing product also pass DetailUrl, and every other operation type
            // uses the overload without it.
            if (code != null && code == "product_update")
            {
                this.EngineCanUse.UploadOnline(this.WB, this.Shop, this.ContentType, this.DataOpeType, entity, this.DetailUrl, this.OperateId);
            }
            else
            {
                this.EngineCanUse.UploadOnline(this.WB, this.Shop, this.ContentType, this.DataOpeType, entity, this.OperateId);
            }
            this.InExc = true;
        }
        /// <summary>
        /// Failure raises UploadTaskFinish with the engine's exception, and success raises it with
        /// no exception. The exception is a success whose result text says the user cancelled,
        /// which raises no event.
        /// </summary>
        private void EngineCanUse_ExcFinish(BaseEngine engine, ExcFinishEventArgs e)
        {
            try
            {
                if (!e.IsSuc)
                {
                    this.InExc = false;
                    this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(this.EngineCanUse_ExcFinish);
                    if (this.UploadTaskFinish != null)
                    {
                        this.UploadTaskFinish(this, new UploadTaskFinishEventArgs(this.TaskId, false, e.Ex));
                    }
                }
                else
                {
                    if (e.IsSuc && e.ExcRs == "用户已取消操作")
                    {
                        this.InExc = false;
                        this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(this.EngineCanUse_ExcFinish);
                    }
                    else
                    {
                        this.InExc = false;
                        this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(this.EngineCanUse_ExcFinish);
                        if (this.UploadTaskFinish != null)
                        {
                            this.UploadTaskFinish(this, new UploadTaskFinishEventArgs(this.TaskId, true, null));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while reporting still clears the task state and raises a failure
                // event, and is then rethrown.
                this.InExc = false;
                this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(this.EngineCanUse_ExcFinish);
                if (this.UploadTaskFinish != null)
                {
                    this.UploadTaskFinish(this, new UploadTaskFinishEventArgs(this.TaskId, false, e.Ex));
                }
                throw ex;
            }
        }
    }
}
