using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The records waiting to be uploaded and the upload tasks made of them. A product's record is
    /// a change of it waiting for its platform (sp_listOperation, isUpload other than 1): the kind
    /// of change is the value of its upload operation. The operations on orders are queued as
    /// tasks by the order screens. A task is a row of sys_uploadTaskDetail; an Amazon shop's task
    /// gathers many records, each a row of sys_uploadTaskDetailList.
    /// </summary>
    public class UploadTaskService : BaseService
    {
        /// <summary>
        /// The waiting new products (product_add, if chosen) in the shops (the items in itemIds,
        /// "1,2", when given), those already queued in a task too.
        /// </summary>
        public IList<WaitUploadDataDTO> SelectNewItemUploadData(IList<UplaodTypeDTO> uploadTypes, IList<Entity> shops, string itemIds)
        {
            return Select(uploadTypes, shops, itemIds, true);
        }

        /// <summary>
        /// The waiting records of the chosen operations in the shops that no task is waiting to
        /// send or sending (of the items in itemIds, "1,2", when given).
        /// </summary>
        public IList<WaitUploadDataDTO> SelectUploadData(IList<UplaodTypeDTO> uploadTypes, IList<Entity> shops, string itemIds)
        {
            return Select(uploadTypes, shops, itemIds, false);
        }

        private static IList<WaitUploadDataDTO> Select(IList<UplaodTypeDTO> uploadTypes, IList<Entity> shops, string itemIds, bool newItems)
        {
            List<WaitUploadDataDTO> result = new List<WaitUploadDataDTO>();
            if (uploadTypes == null || shops == null || shops.Count == 0)
            {
                return result;
            }
            foreach (UplaodTypeDTO uploadType in uploadTypes)
            {
                if (uploadType.ContentType != ContentTypeEnum.Product || uploadType.ListDataOpeType == null)
                {
                    continue;
                }
                foreach (DataOpeType ope in uploadType.ListDataOpeType)
                {
                    if (newItems && ope.Code != "product_add")
                    {
                        continue;
                    }
                    List<object> args = new List<object> { ope.Value, ope.Code };
                    string sql = "select o.id, o.shopId, o.itemId, i.name, s.name as shopName from sp_listOperation o inner join sp_item i on i.id=o.itemId"
                        + " inner join sys_shop s on s.id=o.shopId where o.isUpload<>1 and i.isDelete=0 and o.operationType={0}"
                        + " and o.shopId in (" + InMarks(shops.Select(s => s.GetInt("id")), args) + ")";
                    if (!string.IsNullOrEmpty(itemIds))
                    {
                        sql += " and o.itemId in (" + InMarks(itemIds.Split(',').Select(DataConvert.ToInt), args) + ")";
                    }
                    if (!newItems)
                    {
                        sql += " and not exists (select 1 from sys_uploadTaskDetail t where t.del=0 and t.operateId=o.id and t.dataOperateCode={1} and t.uploadState in ("
                            + (int)UploadStateEnum.WaitUpload + "," + (int)UploadStateEnum.UPLOADWAIT + "))";
                    }
                    foreach (DataRow row in DbUtil.FindDtBySql(sql + " order by o.id", args.ToArray()).Rows)
                    {
                        result.Add(new WaitUploadDataDTO
                        {
                            ShopId = DataConvert.ToInt(row["shopId"]),
                            ShopName = DataConvert.ToString(row["shopName"]),
                            ContentType = (int)ContentTypeEnum.Product,
                            UploadEntityId = DataConvert.ToInt(row["itemId"]),
                            OperateId = DataConvert.ToInt(row["id"]),
                            DataOperateCode = ope.Code,
                            DataName = DataConvert.ToString(row["name"]),
                            OperateName = ope.Name
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// "{n},{n+1},..." for the values, which are added to args.
        /// </summary>
        internal static string InMarks(IEnumerable<int> values, List<object> args)
        {
            List<string> marks = new List<string>();
            foreach (int v in values)
            {
                marks.Add("{" + args.Count + "}");
                args.Add(v);
            }
            return marks.Count == 0 ? "null" : string.Join(",", marks);
        }

        /// <summary>
        /// Cancels the records: the changes of the products are no longer sent.
        /// </summary>
        public void DeleteData(List<WaitUploadDataDTO> lstWaitUploadData)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (WaitUploadDataDTO data in lstWaitUploadData)
                {
                    if (data.ContentType == (int)ContentTypeEnum.Product)
                    {
                        new Entity("sp_listOperation", helper).DeleteByKey(data.OperateId);
                    }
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
        /// Sets the tasks back to waiting to be started, without the message of a failure.
        /// </summary>
        public void UpdateTaskStateToWaitUpload(IList<int> taskIds)
        {
            List<object> args = new List<object> { (int)UploadStateEnum.WaitUpload, DateTime.Now };
            DbUtil.ExecuteSql("update sys_uploadTaskDetail set uploadState={0}, uploadFailMsg=null, modifyTime={1} where id in (" + InMarks(taskIds, args) + ")", args.ToArray());
        }

        /// <summary>
        /// The products (sp_item rows), their descriptions, their pictures (index, full path) and
        /// the platforms of their shops (shop id, sysId).
        /// </summary>
        public void GetItemData(IList<int> itemIds, out Dictionary<int, Entity> itemDic, out Dictionary<int, string> itemContentDic,
            out Dictionary<int, Dictionary<int, string>> dicPicIndexAndFullPath, out Dictionary<int, int> shopDic)
        {
            itemDic = PartsById("sp_item", "id", itemIds);
            itemContentDic = PartsById("sp_itemContent", "itemId", itemIds).ToDictionary(kv => kv.Key, kv => kv.Value.GetString("content"));
            dicPicIndexAndFullPath = Pictures(itemIds);
            shopDic = ShopSysIds(itemDic.Values);
        }

        /// <summary>
        /// As GetItemData for Amazon products, with their Amazon parts (the amazon_sp_item tables,
        /// one row a product).
        /// </summary>
        public void GetAmazonItemData(IList<int> itemIds, out Dictionary<int, Entity> amazonsp_itemDic, out Dictionary<int, string> amazonItemContenDic,
            out Dictionary<int, Entity> amazonItemDic, out Dictionary<int, Entity> amazonItemWarrantyDic, out Dictionary<int, Entity> amazonItemWarningsDic,
            out Dictionary<int, Entity> amazonItemKeyWordsDic, out Dictionary<int, Dictionary<int, string>> amazonDicPicIndexAndFullPath, out Dictionary<int, int> amazonShopDic)
        {
            GetItemData(itemIds, out amazonsp_itemDic, out amazonItemContenDic, out amazonDicPicIndexAndFullPath, out amazonShopDic);
            amazonItemDic = PartsById("amazon_sp_item", "itemId", itemIds);
            amazonItemWarrantyDic = PartsById("amazon_sp_itemWarranty", "itemId", itemIds);
            amazonItemWarningsDic = PartsById("amazon_sp_itemWarnings", "itemId", itemIds);
            amazonItemKeyWordsDic = PartsById("amazon_sp_itemKeyWords", "itemId", itemIds);
        }

        private static Dictionary<int, Entity> PartsById(string table, string idColumn, IList<int> ids)
        {
            List<object> args = new List<object>();
            Dictionary<int, Entity> dic = new Dictionary<int, Entity>();
            foreach (Entity e in new Entity(table).FindByWhere(idColumn + " in (" + InMarks(ids, args) + ") order by id", args.ToArray()))
            {
                dic[e.GetInt(idColumn)] = e;
            }
            return dic;
        }

        private static Dictionary<int, Dictionary<int, string>> Pictures(IList<int> itemIds)
        {
            List<object> args = new List<object>();
            Dictionary<int, Dictionary<int, string>> dic = new Dictionary<int, Dictionary<int, string>>();
            foreach (Entity pic in new Entity("sp_pictures").FindByWhere("itemId in (" + InMarks(itemIds, args) + ") order by picIndex", args.ToArray()))
            {
                int itemId = pic.GetInt("itemId");
                if (!dic.ContainsKey(itemId))
                {
                    dic.Add(itemId, new Dictionary<int, string>());
                }
                dic[itemId][pic.GetInt("picIndex")] = Application.StartupPath + "\\" + pic.GetString("localPath");
            }
            return dic;
        }

        private static Dictionary<int, int> ShopSysIds(IEnumerable<Entity> items)
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            foreach (int shopId in items.Select(i => i.GetInt("shopId")).Distinct())
            {
                Entity shop = new Entity("sys_shop").FindByKey(shopId);
                if (shop != null)
                {
                    dic.Add(shopId, shop.GetInt("sysId"));
                }
            }
            return dic;
        }

        /// <summary>
        /// Makes the task of a record, waiting to be started; gives its id.
        /// </summary>
        public int SaveTask(IDbHelper helper, WaitUploadDataDTO data)
        {
            Entity task = NewTask(helper, data.ShopId, data.ContentType, data.DataName, data.OperateName);
            task["dataOperateCode"] = data.DataOperateCode;
            task["dataOperateValue"] = DataOpeTypeGetter.GetDataOpeTypeByCode(data.DataOperateCode).Value;
            task["operateId"] = data.OperateId;
            task["uploadEntityId"] = data.UploadEntityId;
            return task.Insert();
        }

        /// <summary>
        /// Makes the tasks of the Amazon shops (shop id, its tasks), each with a detail for each of
        /// its records.
        /// </summary>
        public void SaveTask(IDbHelper helper, Dictionary<int, IList<AmazonUploadTaskDTO>> amazonUploadTaskInfo)
        {
            foreach (IList<AmazonUploadTaskDTO> tasks in amazonUploadTaskInfo.Values)
            {
                foreach (AmazonUploadTaskDTO dto in tasks)
                {
                    SaveTask(helper, dto);
                }
            }
        }

        /// <summary>
        /// Makes the task of an Amazon shop with a detail for each of its records; gives its id.
        /// </summary>
        public int SaveTask(IDbHelper helper, AmazonUploadTaskDTO dto)
        {
            Entity task = NewTask(helper, dto.ShopId, dto.ContentType, dto.DataName, dto.OperateName);
            task["uploadEntityId"] = 0;
            int taskId = task.Insert();
            foreach (WaitUploadDataDTO data in dto.amazonUploadTaskList)
            {
                Entity detail = new Entity("sys_uploadTaskDetailList", helper);
                detail["uploadTaskId"] = taskId;
                detail["shopId"] = data.ShopId;
                detail["contentType"] = data.ContentType;
                detail["dataOperateCode"] = data.DataOperateCode;
                detail["operateId"] = data.OperateId;
                detail["targetId"] = data.UploadEntityId;
                detail["dataName"] = data.DataName;
                detail["uploadState"] = (int)UploadStateEnum.未开始;
                detail["del"] = 0;
                detail["modifyTime"] = DateTime.Now;
                detail.Insert();
            }
            return taskId;
        }

        private static Entity NewTask(IDbHelper helper, int shopId, int contentType, string dataName, string operateName)
        {
            Entity task = new Entity("sys_uploadTaskDetail", helper);
            task["shopId"] = shopId;
            task["contentType"] = contentType;
            task["dataName"] = dataName;
            task["operateName"] = operateName;
            task["uploadState"] = (int)UploadStateEnum.WaitUpload;
            task["priority"] = 0;
            task["del"] = 0;
            task["createTime"] = DateTime.Now;
            task["modifyTime"] = DateTime.Now;
            return task;
        }
    }
}
