/*
 * Runs one product upload as an IUploadTask. BeginUploadData subscribes to the engine's ExcFinish,
 * loads the prd_product row for UploadEntityId and starts UploadOnline, passing DetailUrl only for
 * the product_update operation code. The completion handler clears InExc, unsubscribes and raises
 * UploadTaskFinish with the task id and outcome, except for the user-cancel result, which ends
 * silently. Stop calls the engine's Stop and clears InExc.
 */
using System;
using System.Runtime.CompilerServices;
using DataUtil;
using NetShopEngine;
using CommonUtil;

namespace NetShopClientPresenter
{
    public class UploadTaskofProductOpe: IUploadTask
    {
        #region IUploadTask 成员

        public MyWebBrowser WB { get; set; }

        public Entity UploadTaskEntity { get; set; }

        public ContentTypeEnum ContentType { get; set; }

        public Entity Shop { get; set; }

        public int ShopId 
        {
            get
            {
                // Without a Shop entity the id is 0.
                if (Shop != null)
                {
                    return Shop.GetInt("id");
                }
                return 0;
            }
        }

        public int TaskId { get; set; }

        public string DetailUrl { get; set; }

        public string DataOperateCode { get; set; }

        public int Priority {get;set;}

        public UploaderEngine EngineCanUse { get; set; }

        public void Stop()
        {
            EngineCanUse.Stop();
            this.InExc = false;
        }

        /// <summary>
        /// Backing delegate for UploadTaskFinish; the accessors are synchronized, so adding and
        /// removing handlers from different threads do not interleave.
        /// </summary>
        private UploadTaskFinishEventHandler f;

        public void BeginUploadData()
        {
            // A running task ignores a second start, so the handler is not subscribed twice.
            if (InExc)
            {
                return;
            }

            // Subscribing before the product lookup lets the missing-product path report through
            // the same handler, which also unsubscribes.
            EngineCanUse.ExcFinish += new ExcFinishEventHandler(EngineCanUse_ExcFinish);
            Entity ettPrd = new Entity("prd_product").FindByKey(UploadEntityId);
            
            if (ettPrd == null)
            {
                // A product missing locally is reported as a failed run by calling the handler
                // directly: UploadTaskFinish fires with false and InExc stays false.
                EngineCanUse_ExcFinish(EngineCanUse, new ExcFinishEventArgs(false, new Exception("该商品已在本地删除"), "该商品已在本地删除"));
                return;
            }
            switch (DataOpeType.Code)
            {
                case "product_update":
                    EngineCanUse.UploadOnline(this.WB, Shop, ContentType, DataOpeType, ettPrd, this.DetailUrl, OperateId);
                    break;
                default:
                    EngineCanUse.UploadOnline(this.WB, Shop, ContentType, DataOpeType, ettPrd, OperateId);
                    break;
            }
            // Set only after UploadOnline returns without throwing.
            InExc = true;
        }

        public event UploadTaskFinishEventHandler UploadTaskFinish
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                f += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                f -= value;
            }
        }

        public bool InExc { get; set; }

        void EngineCanUse_ExcFinish(BaseEngine engine, ExcFinishEventArgs e)
        {
            try
            {
                // A failure raises the event with false and the engine's exception, a success
                // carrying the fixed user-cancelled text ends without raising it, and any other
                // success raises it with true. Each branch unsubscribes, so the next
                // BeginUploadData starts with a single handler.
                if (!e.IsSuc)
                {
                    this.InExc = false;
                    this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                    if (f != null)
                    {
                        f(this, new UploadTaskFinishEventArgs(TaskId,false,e.Ex));
                    }
                }
                else if(e.IsSuc && e.ExcRs=="用户已取消操作")
                {
                    this.InExc = false;
                    this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                }
                else
                {
                    this.InExc = false;
                    this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                    if (f != null)
                    {
                        f(this, new UploadTaskFinishEventArgs(TaskId,true, null));
                    }
                }
            }
            catch (Exception ex)
            {
                // When the handling above throws, the task is still reset and unsubscribed and
                // subscribers get a failure with the engine's exception before the exception is
                // rethrown.
                this.InExc = false;
                this.EngineCanUse.ExcFinish -= new ExcFinishEventHandler(EngineCanUse_ExcFinish);
                if (f != null)
                {
                    f(this, new UploadTaskFinishEventArgs(TaskId,false, e.Ex));
                }
                throw ex;
            }
        }
        #endregion

        #region IUploadTask 成员


        public int UploadEntityId { get; set; }

        public int OperateId { get; set; }

        #endregion

        #region IUploadTask 成员


        public DataOpeType DataOpeType { get; set; }

        #endregion
    }
}
