using NetShopEngine;
using DataUtil;
namespace NetShopClientPresenter
{
    /// <summary>
    /// Raised by an IUploadTask when it finishes; the sender is the task itself, so the handler can
    /// read its ids and Priority.
    /// </summary>
    public delegate void UploadTaskFinishEventHandler(IUploadTask uploadTask, UploadTaskFinishEventArgs e);
     
    /// <summary>
    /// 浏览器上传任务必须实现此接口
    /// </summary>
    public interface IUploadTask
    {
        /// <summary>
        /// 执行上传任务的浏览器控件
        /// </summary>
        MyWebBrowser WB { get; set; }
        /// <summary>
        /// 上传任务对应的上传数据实体，非必选项，用于取得商品等信息
        /// </summary>
        Entity UploadTaskEntity { get; set; }
        /// <summary>
        /// 操作类型
        /// </summary>
        ContentTypeEnum ContentType { get; set; }
        /// <summary>
        /// 店铺
        /// </summary>
        Entity Shop { get; set; }
        /// <summary>
        /// 店铺ID
        /// </summary>
        int ShopId { get; }
        /// <summary>
        /// 任务id
        /// </summary>
        int TaskId { get; set; }
        /// <summary>
        /// 操作相关的详细网址，必须properID参数，对于款式上传任务为款式相关页面详细的网址，
        /// </summary>
        string DetailUrl { get; set; }
        /// <summary>
        /// 操作类型对应的编码
        /// </summary>
        string DataOperateCode { get; set; }
        /// <summary>
        /// 操作类型对应的对象ID，如款式ID
        /// </summary>
        int UploadEntityId { get; set; }
        /// <summary>
        /// 操作记录ID
        /// </summary>
        int OperateId { get; set; }
        /// <summary>
        /// 此操作的上传优先权，可以通过此属性设置优先处理某些上传任务
        /// </summary>
        int Priority { get; set; }
        /// <summary>
        /// 执行此上传任务的上传引擎
        /// </summary>
        UploaderEngine EngineCanUse { get; set; }
        /// <summary>
        /// 当前是否正在执行
        /// </summary>
        bool InExc { get; set; }
        /// <summary>
        /// 该操作类型
        /// </summary>
        DataOpeType DataOpeType { get; set; }
        /// <summary>
        /// 停止工作
        /// </summary>
        void Stop();
        /// <summary>
        /// 开始上传任务,在上传引擎中按照一定的契约执行此方法，以保证多个任务按照具体的优先权，分配上传资源
        /// </summary>
        void BeginUploadData();
        /// <summary>
        /// 任务完成时的触发事件
        /// </summary>
        event UploadTaskFinishEventHandler UploadTaskFinish;
    }
}
