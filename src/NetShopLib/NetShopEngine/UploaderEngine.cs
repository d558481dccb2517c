using System;
using System.Threading;
using DataUtil;
using OperateUtil;

namespace NetShopEngine
{
    /// <summary>
    /// Sends a product or an order's operation to its shop's platform through an uploader, one
    /// run at a time on a worker thread. A run starts in automatic work; turned to manual work
    /// before it sends, it waits for the user, who ends it with Stop. A stopped run ends
    /// successfully with the result "用户已取消操作"; every run ends through ExcFinish.
    /// The browser of the online upload shows no page here: the uploader works over HTTP.
    /// </summary>
    public class UploaderEngine : BaseEngine
    {
        public const string CancelText = "用户已取消操作";

        private readonly BaseUploader uploader;
        private readonly object sync = new object();
        private bool autoExc;
        private bool stopped;

        public UploaderEngine(BaseUploader uploader)
        {
            this.uploader = uploader;
        }

        public event AutoExcChangedEventHandler AutoExcChanged;

        /// <summary>
        /// True from the start of a run until its end is told.
        /// </summary>
        public bool InExc { get; private set; }

        public void UploadOnline(MyWebBrowser wb, Entity shop, ContentTypeEnum contentType, DataOpeType dataOpeType, Entity entity, int operateId)
        {
            Upload(shop, contentType, dataOpeType, entity, null, operateId);
        }

        /// <summary>
        /// detailUrl: the page of the item on its platform, given for an update.
        /// </summary>
        public void UploadOnline(MyWebBrowser wb, Entity shop, ContentTypeEnum contentType, DataOpeType dataOpeType, Entity entity, string detailUrl, int operateId)
        {
            Upload(shop, contentType, dataOpeType, entity, detailUrl, operateId);
        }

        /// <summary>
        /// Starts a run that sends the entity (a product row or an order row) with the operation.
        /// </summary>
        public void Upload(Entity shop, ContentTypeEnum contentType, DataOpeType dataOpeType, Entity entity, string detailUrl, int operateId)
        {
            lock (sync)
            {
                InExc = true;
                autoExc = false;
                stopped = false;
            }
            Thread worker = new Thread(() => Run(shop, contentType, dataOpeType, entity, detailUrl, operateId));
            worker.IsBackground = true;
            worker.Start();
        }

        private void Run(Entity shop, ContentTypeEnum contentType, DataOpeType dataOpeType, Entity entity, string detailUrl, int operateId)
        {
            ExcFinishEventArgs e;
            try
            {
                SetAutoExc(true);
                if (WaitForAutoExc())
                {
                    uploader.Upload(shop, contentType, dataOpeType, entity, detailUrl, operateId);
                    e = new ExcFinishEventArgs(true, null, "上传成功");
                }
                else
                {
                    e = new ExcFinishEventArgs(true, null, CancelText);
                }
            }
            catch (Exception ex)
            {
                e = new ExcFinishEventArgs(false, ex, ex.Message);
            }
            InExc = false;
            OnExcFinish(e);
        }

        /// <summary>
        /// Waits while the run is in manual work; false when it was stopped.
        /// </summary>
        private bool WaitForAutoExc()
        {
            lock (sync)
            {
                while (!autoExc && !stopped)
                {
                    Monitor.Wait(sync);
                }
                return !stopped;
            }
        }

        private void SetAutoExc(bool value)
        {
            bool last;
            lock (sync)
            {
                last = autoExc;
                autoExc = value;
                Monitor.PulseAll(sync);
            }
            AutoExcChangedEventHandler handler = AutoExcChanged;
            if (handler != null) handler(this, last, value);
        }

        /// <summary>
        /// Turns the run to manual work: what it has not sent yet waits for the user.
        /// </summary>
        public void TranToManualOperate()
        {
            SetAutoExc(false);
        }

        /// <summary>
        /// Ends the run before it sends.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                stopped = true;
                Monitor.PulseAll(sync);
            }
        }
    }
}
