using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShop.OperateUtil.CommonService;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Copying a shop's products into another shop: the shops, a download of the source shop's
    /// products, the products to copy and their categories on the target platform, the check of
    /// the copies and the upload tasks that send them.
    /// </summary>
    public class ShopCopyService : BaseService
    {
        private readonly MoveProductService moveProductService = new MoveProductService();

        #region shops and the download of the source shop
        /// <summary>
        /// Whether every shop is one of the user's (not deleted).
        /// </summary>
        public bool IsExistShops(List<int> lstShopId)
        {
            List<object> args = new List<object> { UserName };
            return DbUtil.GetIntBySql("select count(*) from sys_shop where isDelete=0 and sszgUserName={0} and id in (" + UploadTaskService.InMarks(lstShopId, args) + ")",
                args.ToArray()) == lstShopId.Distinct().Count();
        }

        /// <summary>
        /// Whether the shop has products here (not templates, not in the recycle bin).
        /// </summary>
        public bool IsShopHavePrd(int shopId)
        {
            return new Entity("sp_item").CountByWhere("shopId={0} and isTmp=0 and isDelete=0", shopId) > 0;
        }

        /// <summary>
        /// The shop's product download tasks (not in the recycle bin), the newest first.
        /// </summary>
        public IList<EntityCustom> GetPrdDownTask(int shopId)
        {
            return DbUtil.FindBySql("select * from sys_downloadTask where shopId={0} and contentType={1} and isDelete=0 order by id desc", shopId, (int)ContentTypeEnum.Product);
        }

        /// <summary>
        /// Makes the download task with its conditions and gives its id. The download engine takes
        /// the tasks in the order they were made, whatever their priority.
        /// </summary>
        public int AddDownTask(DownloadTaskDTO downloadTaskDTO, int priority)
        {
            new DownloadTaskService().SaveDownLoadTask(new List<DownloadTaskDTO> { downloadTaskDTO });
            return downloadTaskDTO.Id;
        }

        /// <summary>
        /// Sets the download task's state (a DownloadStateEnum).
        /// </summary>
        public void UpdateDownTaskState(int taskId, int state)
        {
            DbUtil.ExecuteSql("update sys_downloadTask set state={0}, modifyTime={1} where id={2}", state, DateTime.Now, taskId);
        }

        public Entity GetDownTaskMsgByID(int taskId)
        {
            return new Entity("sys_downloadTask").FindByKey(taskId);
        }

        /// <summary>
        /// How many records of the download task are in each state (state, count).
        /// </summary>
        public Dictionary<int, int> GetDownloadStateAndCountsByTaskId(int taskId)
        {
            return Counts(DbUtil.FindDtBySql("select state, count(*) as n from sys_downloadTaskDetail where taskId={0} group by state", taskId));
        }

        private static Dictionary<int, int> Counts(DataTable dt)
        {
            Dictionary<int, int> counts = new Dictionary<int, int>();
            foreach (DataRow row in dt.Rows)
            {
                counts[DataConvert.ToInt(row[0])] = DataConvert.ToInt(row[1]);
            }
            return counts;
        }
        #endregion

        #region the products to copy
        public DataTable GetShopCatagoryByShop(Entity shop)
        {
            return moveProductService.GetShopCatagoryByShop(shop);
        }

        /// <summary>
        /// The source shop's products that the target shop does not have yet (no product of the
        /// same name): id, name, shopsortids, shopsortnames.
        /// </summary>
        public DataTable GetSourceProduct(int sourceShopId, int targetShopId)
        {
            return DbUtil.FindDtBySql(@"select s.id, s.name, s.shopSortIds as shopsortids, s.shopSortNames as shopsortnames from sp_item s
                where s.shopId={0} and s.isTmp=0 and s.isDelete=0
                and not exists (select 1 from sp_item t where t.shopId={1} and t.name=s.name and t.isTmp=0 and t.isDelete=0) order by s.id", sourceShopId, targetShopId);
        }

        /// <summary>
        /// The product with its description (content).
        /// </summary>
        public EntityCustom GetMoveProductInfo(int prdId)
        {
            return new ProductPhotoMoveService().GetMoveProductInfo(prdId);
        }

        /// <summary>
        /// The category of the target platform for the product: the source product's platform
        /// category, or on another platform its match, with the target platform's categories that
        /// match it (entTargetPrdSorts). The matches already found are kept by source category in
        /// the two maps and used again.
        /// </summary>
        public void TranseferPrdSort(int sourceSysId, int targetSysId, int sourcePrdId, ref Dictionary<int, string> dicTargetPrdId_PrdSortName,
            ref Dictionary<int, IList<Entity>> dicTargetSortIdShop_ListSortId, ref int targetShopSortId, ref string targetSortName, ref IList<Entity> entTargetPrdSorts)
        {
            int sortId = new ProductBase().GetSortId(false, sourcePrdId, sourceSysId);
            if (!dicTargetSortIdShop_ListSortId.ContainsKey(sortId))
            {
                IList<Entity> sorts = sourceSysId == targetSysId
                    ? new Entity("sys_sysSort").FindByWhere("id={0}", sortId)
                    : new Entity("sys_sysSort").FindByWhere(@"sysId={0} and id in (select r.prdSysSortId from sys_prdSortRel r
                        where r.prdSortId in (select prdSortId from sys_prdSortRel where prdSysSortId={1})) order by id", targetSysId, sortId);
                dicTargetSortIdShop_ListSortId[sortId] = sorts;
                dicTargetPrdId_PrdSortName[sortId] = sorts.Count == 0 ? "" : sorts[0].GetString("name");
            }
            entTargetPrdSorts = dicTargetSortIdShop_ListSortId[sortId];
            targetShopSortId = entTargetPrdSorts.Count == 0 ? 0 : entTargetPrdSorts[0].GetInt("id");
            targetSortName = dicTargetPrdId_PrdSortName[sortId];
        }
        #endregion

        #region the copies and their upload tasks
        /// <summary>
        /// Whether the product is here (not in the recycle bin).
        /// </summary>
        public bool CheckPrdExist(int prdId)
        {
            return new Entity("sp_item").CountByWhere("id={0} and isDelete=0", prdId) > 0;
        }

        /// <summary>
        /// Removes the product with all its parts.
        /// </summary>
        public void DeletePrd(int itemId)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                ProductBase.DeleteItemRows(helper, itemId);
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The required-field check results (chk_productComplete) of the shop's products: id and
        /// itemId (the product), productName, valid, invalidReason.
        /// </summary>
        public IList<EntityCustom> GetCheckCompleteInfo(int shopId)
        {
            return DbUtil.FindBySql("select id, id as itemId, productName, valid, invalidReason from chk_productComplete where shopId={0} and sszgUserName={1} order by id", shopId, UserName);
        }

        /// <summary>
        /// The same for the chosen products of the shop.
        /// </summary>
        public IList<EntityCustom> GetCheckCompleteInfo(int shopId, List<int> lstPrdId)
        {
            List<object> args = new List<object> { shopId, UserName };
            return DbUtil.FindBySql("select id, id as itemId, productName, valid, invalidReason from chk_productComplete where shopId={0} and sszgUserName={1} and id in ("
                + UploadTaskService.InMarks(lstPrdId, args) + ") order by id", args.ToArray());
        }

        public int SaveTask(IDbHelper helper, WaitUploadDataDTO data)
        {
            return new UploadTaskService().SaveTask(helper, data);
        }

        public int SaveTask(IDbHelper helper, AmazonUploadTaskDTO data)
        {
            return new UploadTaskService().SaveTask(helper, data);
        }

        /// <summary>
        /// Starts the upload task again: it waits for its turn to be sent.
        /// </summary>
        public void reUploadTask(int uploadTaskId)
        {
            new UploadTaskListService().BeginTask(uploadTaskId);
        }

        /// <summary>
        /// The state of a task that sends one record (state, 1); the details' states of an Amazon
        /// task are UploadDetailService's.
        /// </summary>
        public Dictionary<int, int> GetCountByUploadDetailDTO(UploadDetailDTO dto, int taskId)
        {
            return Counts(DbUtil.FindDtBySql("select uploadState, count(*) as n from sys_uploadTaskDetail where id={0} and del=0 group by uploadState", taskId));
        }

        /// <summary>
        /// The failures of the task by product: of its details for an Amazon shop (sysId 5), else
        /// of the task itself.
        /// </summary>
        public Dictionary<int, string> GetFailMsgByUploadDetailDTO(int taskId, int targetSysId)
        {
            DataTable dt = targetSysId == (int)SysInfoEnum.AMAZON
                ? DbUtil.FindDtBySql("select targetId, uploadFailMsg from sys_uploadTaskDetailList where uploadTaskId={0} and del=0 and uploadState={1}", taskId, (int)UploadStateEnum.Failed)
                : DbUtil.FindDtBySql("select uploadEntityId, uploadFailMsg from sys_uploadTaskDetail where id={0} and del=0 and uploadState={1}", taskId, (int)UploadStateEnum.Failed);
            Dictionary<int, string> msgs = new Dictionary<int, string>();
            foreach (DataRow row in dt.Rows)
            {
                msgs[DataConvert.ToInt(row[0])] = DataConvert.ToString(row[1]);
            }
            return msgs;
        }
        #endregion
    }
}
