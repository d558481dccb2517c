using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Makes download tasks: a task of a shop (sys_downloadTask) with the conditions of its kind,
    /// a product task's in sys_downloadPrdCondition, an order task's in sys_downloadOrderCondition.
    /// A new task waits for the download engine.
    /// </summary>
    public class DownloadTaskService : BaseService
    {
        /// <summary>
        /// The user's shops on the platforms.
        /// </summary>
        public IList<Entity> GetUserShops()
        {
            return GetShopList();
        }

        /// <summary>
        /// The task with the conditions of the kind given; null when there is no such task.
        /// </summary>
        public DownloadTaskDTO GetConditionByTaskId(int taskId, ContentTypeEnum type)
        {
            Entity task = new Entity("sys_downloadTask").FindByKey(taskId);
            if (task == null)
            {
                return null;
            }
            DownloadTaskDTO dto = new DownloadTaskDTO { Id = taskId, ShopId = task.GetInt("shopId"), ContentType = task.GetInt("contentType") };
            if (type == ContentTypeEnum.OrderInfo)
            {
                Entity c = new Entity("sys_downloadOrderCondition").GetFirstByWhere("taskId={0}", taskId);
                if (c != null)
                {
                    dto.OrderState = c.GetString("orderState");
                    dto.ComplainState = c.GetString("complainState");
                    dto.SalesServiceState = c.GetString("refundState");
                }
            }
            else
            {
                Entity c = new Entity("sys_downloadPrdCondition").GetFirstByWhere("taskId={0}", taskId);
                if (c != null)
                {
                    dto.ShopSortId = c.GetInt("shopSortId");
                    dto.ProductState = c.GetString("prdState");
                    dto.IsRmd = c.GetString("isRmd");
                }
            }
            return dto;
        }

        /// <summary>
        /// Saves the tasks with their conditions, all or none; each gets its id.
        /// </summary>
        public void SaveDownLoadTask(IList<DownloadTaskDTO> downloadTaskDTO)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (DownloadTaskDTO dto in downloadTaskDTO)
                {
                    Entity task = new Entity("sys_downloadTask", helper);
                    task["shopId"] = dto.ShopId;
                    task["contentType"] = dto.ContentType;
                    task["state"] = (int)DownloadStateEnum.INIT;
                    task["isDelete"] = 0;
                    task["isSpecific"] = 0;
                    task["createTime"] = DateTime.Now;
                    task["modifyTime"] = DateTime.Now;
                    dto.Id = task.Insert();
                    Entity c;
                    if (dto.ContentType == (int)ContentTypeEnum.OrderInfo)
                    {
                        c = new Entity("sys_downloadOrderCondition", helper);
                        c["orderState"] = dto.OrderState;
                        c["complainState"] = dto.ComplainState;
                        c["refundState"] = dto.SalesServiceState;
                    }
                    else if (dto.ContentType == (int)ContentTypeEnum.Complain)
                    {
                        c = new Entity("sys_downloadComplainCondition", helper);
                        c["complainType"] = dto.ComplainType;
                        c["complainState"] = dto.ComplainState;
                    }
                    else
                    {
                        c = new Entity("sys_downloadPrdCondition", helper);
                        c["shopSortId"] = dto.ShopSortId;
                        c["prdState"] = dto.ProductState;
                        c["isRmd"] = dto.IsRmd;
                    }
                    c["taskId"] = dto.Id;
                    c.Insert();
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The order states of the platform, valued by its codes.
        /// </summary>
        public DataTable GetOrderStateData(int sysId)
        {
            return GetEnumDt("ddzt", sysId);
        }

        /// <summary>
        /// The dictionary rows of the code, of every platform.
        /// </summary>
        public DataTable GetEnumDt(string code)
        {
            return DbUtil.FindDtBySql("select * from sys_sysEnum where code={0} order by sysId, id", code);
        }
    }
}
