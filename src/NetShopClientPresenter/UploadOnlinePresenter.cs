using System.Text;
using NetShopEngine;
using NetShopClientService;
using OperateUtil;
using NetShopClientDTO;
using DataUtil;
using CommonUtil;
using System.Windows.Forms;
using System.Data;
using Config = OperateUtil.OperateConfig;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 上架宝贝的Presenter
    /// </summary>
    public class UploadOnlinePresenter : BasePresenter
    {
        private NetShopClientIView.IUploadOnlineView view;
        private UploadOnlineService service;
        private UploaderEngine engineCanUse;

        /// <summary>
        /// UploadOnlinePresenter 的构造函数
        /// </summary>
        /// <param name="view"></param>
        public UploadOnlinePresenter(NetShopClientIView.IUploadOnlineView view)
        {
            this.view = view;
            this.service = new UploadOnlineService();
        }

        /// <summary>
        /// 通过实体创建一个UploadTask
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="wb"></param>
        /// <returns></returns>
        private IUploadTask CreateUploadTaskByEntity(int taskId, MyWebBrowser wb)
        {
            // The task id is used as the key of sys_uploadTaskDetail, so the row must exist before
            // an upload can be built.
            DataUtil.Entity entUploadTaskDetail = new DataUtil.Entity("sys_uploadTaskDetail").FindByKey(taskId);
            ContentTypeEnum ctEnum = ContentTypeGetter.GetContentType(entUploadTaskDetail.GetInt("contentType"));
            DataUtil.Entity entShop = ShopGetter.GetShopById(entUploadTaskDetail.GetInt("shopId"));
            SysInfoEnum sysInfoEnum = SysInfoGetter.GetSysInfo(entShop.GetInt("sysId"));
            // A content type outside product, order and complaint returns null here and the next
            // assignment throws.
            IUploadTask uploadTask = UploadTaskFactory.GetUploadTask(ctEnum, sysInfoEnum);
            uploadTask.WB = wb;
            uploadTask.TaskId = entUploadTaskDetail.GetInt("id");
            uploadTask.Priority = entUploadTaskDetail.GetInt("priority");
            uploadTask.Shop = entShop;
            uploadTask.ContentType = ctEnum;
            // The engine is left null here and attached by OnUploadOnline after the task is built,
            // because the engine needs the task's shop id.
            uploadTask.EngineCanUse = null;
            uploadTask.InExc = false;
            uploadTask.DetailUrl = entUploadTaskDetail.GetString("detailUrl");
            uploadTask.DataOperateCode = entUploadTaskDetail.GetString("dataOperateCode");
            uploadTask.DataOpeType = DataOpeTypeGetter.GetDataOpeType(ctEnum, OpeTypeEnum.Upload, entUploadTaskDetail.GetInt("dataOperateValue"));
            uploadTask.OperateId = entUploadTaskDetail.GetInt("operateId");
            uploadTask.UploadEntityId = entUploadTaskDetail.GetInt("uploadEntityId");
            uploadTask.UploadTaskEntity = entUploadTaskDetail;
            return uploadTask;
        }

        /// <summary>
        /// 按照shopID获取uploader
        /// </summary>
        /// <param name="shopId"></param>
        private OperateUtil.BaseUploader GetUploader(int shopId)
        {
            return OperateUtil.UploaderFactory.GetUploaderByShopId(shopId);
        }

        /// <summary>
        /// 按照ShopId获取UploadEngine
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        private UploaderEngine GetUploaderEngine(int shopId)
        {
            return new UploaderEngine(GetUploader(shopId), engineCanUse);
        }

        /// <summary>
        /// 在线任务切换为手动任务
        /// </summary>
        public void OnManualOpe()
        {
            // Switching to manual reaches the latest engine, whose next task's engine takes it over;
            // before any upload the call is a no-op.
            if (engineCanUse != null)
            {
                engineCanUse.TranToManualOperate();
            }
        }

        /// <summary>
        /// 停止自动上传任务
        /// </summary>
        public void OnStopUpload()
        {
            if (engineCanUse != null)
            {
                engineCanUse.Stop();
            }
        }

        /// <summary>
        /// 上架宝贝
        /// </summary>
        /// <param name="dto"></param>
        public void OnUploadOnline(UploadOnlineDTO dto)
        {
            IUploadTask uploadTask = this.CreateUploadTaskByEntity(dto.TaskId, dto.WB);
            // Each upload replaces the stored engine, which takes over the manual work and the stop
            // of the one before, so OnManualOpe and OnStopUpload reach the tasks after them.
            this.engineCanUse = this.GetUploaderEngine(uploadTask.ShopId);
            uploadTask.EngineCanUse = engineCanUse;
            // Handlers are attached to fresh task and engine objects on every call, so repeated
            // uploads do not stack handlers on one instance.
            uploadTask.UploadTaskFinish += new UploadTaskFinishEventHandler(uploadTask_UploadTaskFinish);
            this.engineCanUse.AutoExcChanged += new AutoExcChangedEventHandler(engineCanUse_AutoExcChanged);
            this.engineCanUse.ExcFinish += new ExcFinishEventHandler(engineCanUse_ExcFinish);
            // Handlers must be attached before starting so that a fast finish or state change is
            // not missed.
            uploadTask.BeginUploadData();
        }

        /// <summary>
        /// 更改工作方式
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="lastAutoExc"></param>
        /// <param name="currentAutoExc"></param>
        void engineCanUse_AutoExcChanged(BaseEngine engine, bool lastAutoExc, bool currentAutoExc)
        {
            this.view.AutoExcSateChange(currentAutoExc);
        }

        /// <summary>
        /// 上架宝贝完成
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="e"></param>
        void engineCanUse_ExcFinish(BaseEngine engine, ExcFinishEventArgs e)
        {
            // The view is always put back to non-automatic mode when execution ends, whatever the
            // result.
            this.view.AutoExcSateChange(false);
            // Only a successful result carrying the user-cancelled message reports a failed upload
            // to the view; other finishes rely on UploadTaskFinish.
            if (e.IsSuc && e.ExcRs == "用户已取消操作")
            {
                this.view.AfterUpload(false, null);
            }
        }

        /// <summary>
        /// 上传任务每一步之后执行
        /// </summary>
        /// <param name="uploadTask"></param>
        /// <param name="e"></param>
        void uploadTask_UploadTaskFinish(IUploadTask uploadTask, UploadTaskFinishEventArgs e)
        {
            if (e.IsSuc)
            {
                this.UploadDataSuc(uploadTask);
            }
            else
            {
                this.UploadDataFail(uploadTask, e);
            }
        }

        /// <summary>
        ///上架宝贝成功
        /// </summary>
        /// <param name="uploadTask"></param>
        private void UploadDataSuc(IUploadTask uploadTask)
        {
            // State 3 is written for a successful upload and state 4 for a failed one; the row is
            // saved before the view is told.
            service.SetUploadTaskState(uploadTask.TaskId, 3, null);
            this.view.AfterUpload(true, null);
        }

        /// <summary>
        ///上架宝贝失败
        /// </summary>
        /// <param name="uploadTask"></param>
        /// <param name="e"></param>
        private void UploadDataFail(IUploadTask uploadTask, UploadTaskFinishEventArgs e)
        {
            string failMsg = null;
            // A failure without an exception stores and shows a null message.
            if (e.Ex != null)
            {
                failMsg = e.Ex.Message;
            }
            service.SetUploadTaskState(uploadTask.TaskId, 4, failMsg);
            this.view.AfterUpload(false, failMsg);
        }


    }
}
