/*
 * Event data for one finished step of an upload task: the task ID, whether it succeeded and any
 * exception. The constructor sets all three, and callers read them through properties with no
 * public setters.
 */
using System;
using NetShopClientService;
using OperateUtil;
using NetShopClientDTO;
using DataUtil;
using System.Windows.Forms;
using Config = OperateUtil.OperateConfig;
using OperateUtil.TaoBaoServiceRef;
using CommonUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 一个task的一步执行后产生的事件Args类
    /// </summary>
    public partial class UploadTaskFinishEventArgs : EventArgs
    {
        bool isSuc;
        public UploadTaskFinishEventArgs(int taskId, bool isSuc, Exception ex)
        {
            this.isSuc = isSuc;
            // ex may be null even on failure; UploadOnlinePresenter then records the failed state
            // with no message.
            this.ex = ex;
            this.TaskId = taskId;
        }
        /// <summary>
        /// The private setter leaves the constructor as the only place the ID is set.
        /// </summary>
        public int TaskId { get; private set; }
        public bool IsSuc
        {
            get
            {
                return isSuc;
            }
        }
        public Exception Ex
        {
            get
            {
                return ex;
            }
        }
    }
}
