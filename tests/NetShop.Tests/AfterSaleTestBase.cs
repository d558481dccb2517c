using System.Collections.Generic;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using Xunit;

namespace NetShop.Tests
{
    /// <summary>
    /// Runs a queued upload task of the after-sale screens as the upload screens do.
    /// </summary>
    public abstract class AfterSaleTestBase : OrderTestBase
    {
        /// <summary>
        /// Starts the task from the task list and sends it; gives the failure's message, null when
        /// it was sent.
        /// </summary>
        protected static string Upload(int taskId)
        {
            Assert.True(Run(new UploadTaskListController(), "begin", new Dictionary<int, UploadStateEnum> { { taskId, UploadStateEnum.RUNNING_WAIT } }).ExcSuc);
            UploadView view = RunUpload(taskId);
            return view.IsSuc ? null : view.ErrMsg;
        }
    }
}
