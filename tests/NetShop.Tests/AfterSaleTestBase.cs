using System.Collections.Generic;
using System.Threading;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using Xunit;

namespace NetShop.Tests
{
    /// <summary>
    /// Runs a queued upload task of the after-sale screens as the upload screens do.
    /// </summary>
    public abstract class AfterSaleTestBase : OrderTestBase
    {
        private class UploadView : IUploadOnlineView
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public bool IsSuc;
            public string ErrMsg;
            public void AfterUpload(bool isSuc, string errMsg) { IsSuc = isSuc; ErrMsg = errMsg; Done.Set(); }
            public void AutoExcSateChange(bool autoExcState) { }
        }

        /// <summary>
        /// Starts the task from the task list and sends it; gives the failure's message, null when
        /// it was sent.
        /// </summary>
        protected static string Upload(int taskId)
        {
            Assert.True(Run(new UploadTaskListController(), "begin", new Dictionary<int, UploadStateEnum> { { taskId, UploadStateEnum.RUNNING_WAIT } }).ExcSuc);
            UploadView view = new UploadView();
            new UploadOnlinePresenter(view).OnUploadOnline(new UploadOnlineDTO { TaskId = taskId });
            Assert.True(view.Done.WaitOne(10000));
            return view.IsSuc ? null : view.ErrMsg;
        }
    }
}
