using System;
using System.Threading;
using DataUtil;
using OperateUtil;

namespace NetShopEngine
{
    /// <summary>
    /// Sends a product or an order's operation to its shop's platform through an uploader, one
    /// run at a time on a worker thread. An engine works automatically unless turned to manual
    /// work; it takes over the manual work and the stop of the engine of the task before it. In
    /// manual work a run waits for the user, who ends it with Stop; a run stopped before it sends
    /// ends successfully with the result "用户已取消操作"; every run ends through ExcFinish.
    /// The browser of the online upload shows no page here: the uploader works over HTTP.
    /// </summary>
    public class UploaderEngine : BaseEngine
    {
        public const string CancelText = "用户已取消操作";

        private readonly BaseUploader uploader;
        private readonly object sync = new object();
        private bool autoExc = true;
        private bool stopped;

        /// <summary>
        /// last: the engine of the task before, or null.
        /// </summary>
        public UploaderEngine(BaseUploader uploader, UploaderEngine last)
        {
            this.uploader = uploader;
            if (last != null)
            {
                lock (last.sync)
                {
                    autoExc = last.autoExc;
                    stopped = last.stopped;
                }
            }
        }

        public event AutoExcChangedEventHandler AutoExcChanged;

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
            Thread worker = new Thread(() => Run(shop, contentType, dataOpeType, entity, detailUrl, operateId));
            worker.IsBackground = true;
            worker.Start();
        }

        private void Run(Entity shop, ContentTypeEnum contentType, DataOpeType dataOpeType, Entity entity, string detailUrl, int operateId)
        {
            ExcFinishEventArgs e;
            try
            {
                SetAutoExc(null);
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

        /// <summary>
        /// Sets the work (null keeps it) and tells it.
        /// </summary>
        private void SetAutoExc(bool? value)
        {
            bool last, current;
            lock (sync)
            {
                last = autoExc;
                current = autoExc = value ?? autoExc;
                Monitor.PulseAll(sync);
            }
            AutoExcChangedEventHandler handler = AutoExcChanged;
            if (handler != null) handler(this, last, current);
        }

        /// <summary>
        /// Turns to manual work: what it has not sent yet, and the runs of the engines that take over
        /// from this one, wait for the user.
        /// </summary>
        public void TranToManualOperate()
        {
            SetAutoExc(false);
        }

        /// <summary>
        /// Ends the run before it sends, and the runs of the engines that take over from this one.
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
