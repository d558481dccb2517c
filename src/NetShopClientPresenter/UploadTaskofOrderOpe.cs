/*
 * Runs one order-operation upload task on an upload engine and reports when it ends.
 * BeginUploadData subscribes to the engine's ExcFinish event, loads the bill_order entity named by
 * UploadEntityId and starts the upload. InExc marks the task as running so a second start is
 * ignored. When the engine finishes, the handler clears InExc, unsubscribes and raises
 * UploadTaskFinish with the task id and outcome, except on a user cancel, which ends quietly. Stop
 * halts the engine and clears InExc.
 */
using System;
using NetShopEngine;
using DataUtil;
using CommonUtil;

namespace NetShopClientPresenter
{
    public class UploadTaskofOrderOpe:IUploadTask
    {
        public MyWebBrowser WB { get; set; }
        public Entity UploadTaskEntity { get; set; }
        public ContentTypeEnum ContentType { get; set; }
        public Entity Shop { get; set; }
        /// <summary>
        /// Returns 0 when no shop is set.
        /// </summary>
        public int ShopId { get { if (Shop != null)return Shop.GetInt("id"); return 0; } }
        public int TaskId { get; set; }
        public string DetailUrl { get; set; }
        public string DataOperateCode { get; set; }//数据操作编码,如收货人信息修改,收货确认
        public int Priority { get; set; }
        public UploaderEngine EngineCanUse { get; set; }
        public bool InExc { get; set; }

        public int UploadEntityId { get; set; }
        public int OperateId { get; set; }

        public DataOpeType DataOpeType { get; set; }


        public void Stop()
        {
            EngineCanUse.Stop();
            this.InExc = false;
        }

        public void BeginUploadData()
        {
            // While a run is in progress, a second call does nothing, so the handler is not
            // subscribed twice.
            if (InExc)
            {
                return;
            }
            // The handler is subscribed before Upload starts, so a finish raised during the upload
            // still reaches this task.
            this.EngineCanUse.ExcFinish += new ExcFinishEventHandler(EngineCanUse_ExcFinish);
            Entity uploadEntity = new Entity("bill_order").FindByKey(UploadEntityId);
            this.EngineCanUse.Upload(this.Shop, ContentType, DataOpeType, uploadEntity, this.DetailUrl, OperateId);
            this.InExc = true;
        }

        private void EngineCanUse_ExcFinish(BaseEngine engine, ExcFinishEventArgs e)
        {
            try
            {
                if (!e.IsSuc)//执行失败
                {
                    this.InExc = false;
                    // Removing a new delegate with the same target and method detaches the handler
                    // added in BeginUploadData, so a later run can subscribe afresh.
                    this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                    if (this.UploadTaskFinish != null)
                    {
                        UploadTaskFinish(this, new UploadTaskFinishEventArgs(TaskId, false, e.Ex));
                    }
                    return;
                }
                else if (e.IsSuc && "用户已取消操作".Equals(e.ExcRs))
                {
                    // A success whose result text is "用户已取消操作" (the user cancelled the operation)
                    // ends the task without raising UploadTaskFinish.
                    this.InExc = false;
                    this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                }
                else
                {
                    this.InExc = false;
                    this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                    if (this.UploadTaskFinish != null)
                    {
                        // Only a genuine success reports true, and it carries no exception.
                        UploadTaskFinish(this, new UploadTaskFinishEventArgs(TaskId, true, null));
                    }
                }

            }
            catch (Exception ex)
            {
                // An error while handling the finish still frees the task and reports failure with
                // the engine's exception before rethrowing.
                this.InExc = false;
                this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                if (this.UploadTaskFinish != null)
                {
                    UploadTaskFinish(this, new UploadTaskFinishEventArgs(TaskId, false, e.Ex));
                }
                throw ex;
            }
        }

        /// <summary>
        /// Raised on failure and on success, but not on a user cancel. Each raise checks for null
        /// first, so having no subscribers is allowed.
        /// </summary>
        public event UploadTaskFinishEventHandler UploadTaskFinish;
    }
}
