using System;
using DataUtil;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShopClientService
{
    /// <summary>
    /// Records how an upload task ended.
    /// </summary>
    public class UploadOnlineService : BaseService
    {
        /// <summary>
        /// Sets the task's state (3 sent, 4 failed) with the message of a failure; a product's
        /// change is then marked sent (isUpload 1) or failed (-1).
        /// </summary>
        public void SetUploadTaskState(int taskId, int uploadState, string uploadFailMsg)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity task = new Entity("sys_uploadTaskDetail", helper).FindByKey(taskId);
                task["uploadState"] = uploadState;
                task["uploadFailMsg"] = uploadFailMsg;
                task["modifyTime"] = DateTime.Now;
                task.UpdateByKey();
                if (task.GetInt("contentType") == (int)ContentTypeEnum.Product)
                {
                    helper.ExecuteNonQuery("update sp_listOperation set isUpload={0} where id={1}",
                        uploadState == (int)UploadStateEnum.Success ? 1 : -1, task.GetInt("operateId"));
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
