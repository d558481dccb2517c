/*
 * Declares the contract for an upload task. It exposes the task's browser, shop, ids and engine,
 * is started with BeginUploadData, can be stopped with Stop, and raises UploadTaskFinish with
 * itself as the sender.
 */
using DataUtil;
using NetShopEngine;

namespace NetShop.Client.Controller
{
    public interface IUploadTask
    {
        MyWebBrowser WB { get; set; }

        Entity UploadTaskEntity { get; set; }

        ContentTypeEnum ContentType { get; set; }

        Entity Shop { get; set; }

        int ShopId { get; }

        int TaskId { get; set; }

        string DetailUrl { get; set; }

        string DataOperateCode { get; set; }

        int UploadEntityId { get; set; }

        int OperateId { get; set; }
        /// <summary>
        /// 优先级
        /// </summary>
        int Priority { get; set; }

        UploaderEngine EngineCanUse { get; set; }
        /// <summary>
        /// 是否有线程使用此任务
        /// </summary>
        bool InExc { get; set; }

        DataOpeType DataOpeType { get; set; }

        void Stop();
        void BeginUploadData();
        /// <summary>
        /// The delegate passes the finishing task back to handlers, so one handler can serve many
        /// tasks.
        /// </summary>
        event UploadTaskFinishEventHandler UploadTaskFinish;
    }
}
