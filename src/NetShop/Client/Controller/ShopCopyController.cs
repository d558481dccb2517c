/*
 * Runs the shop-copy workflow of a desktop client: it lists shops and products, copies products
 * from a source shop into a target shop, maps their categories, checks them for completeness, and
 * creates or restarts upload tasks for the target shop. Long-running steps go through
 * ExcFactInProgessBar, which picks an operation by its string code, unpacks the argument array and
 * reports progress through the inherited MaxProgress, CurProgress and CurOpereateInfo. Product
 * moving runs on a background delegate call started by BeginMoveProduct. That call shares the
 * isStopMove flag and the result collections with the caller, and for some platform pairs it uses
 * a WebBrowser owned by the calling thread to turn description HTML into plain text. Most other
 * public methods pass straight through to ShopCopyService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NetShop.Client.Service;
using NetShopEngine;
using DataUtil;
using CommonUtil;
using NetShop.OperateUtil.CommonService;
using NetShop.OperateUtil;
using System.Data;
using NetShop.Client.DTO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;
namespace NetShop.Client.Controller
{
    /// <summary>
    /// Inherits the progress fields and the ExcFactInProgessBar hook from BaseController; the move
    /// state lives on the instance, so the result getters only see a move started on this same
    /// controller.
    /// </summary>
    public class ShopCopyController : BaseController
    {
        /// <summary>
        /// Created in the constructor and used for nearly all data access here, including shop
        /// lookup, task saving and category conversion.
        /// </summary>
        private ShopCopyService shopCopyService;
        private UploadTaskService uploadTaskService = new UploadTaskService();//上传服务
        private MoveProductService moveProductService;
       
        /// <summary>
        /// Hidden browser control, created by UseWebBrowser only when a move needs HTML flattening
        /// and disposed by MoveProductCallBack once the move ends; it is null before creation and
        /// after disposal.
        /// </summary>
        private WebBrowser wb;
        /// <summary>
        /// Detached body element created in the DocumentCompleted handler; FormatHtml waits for it
        /// and uses its InnerHtml and InnerText to strip tags. It is not cleared when wb is
        /// disposed, but FormatHtml checks wb first.
        /// </summary>
        private HtmlElement bodyHe;

        public bool IsStopMove
        {
            get { return isStopMove; }
        }
        /// <summary>
        /// Set false when a move starts, and true when it ends, when it is refused or when
        /// StopMoveProduct is called. MoveProduct checks it before each product, so callers can
        /// poll IsStopMove to learn that the background move has finished.
        /// </summary>
        private bool isStopMove;
        public Dictionary<int, string> DicPrdIdAndName
        {
            get { return dicPrdIdAndName; }
        }
        private Dictionary<int, string> dicPrdIdAndName;
        public IList<int> LstGetProductIds
        {
            get { return lstGetProductIds; }
        }
        /// <summary>
        /// Target product ids produced by the last MoveProduct run, in processing order; replaced
        /// with a new list at the start of each run, so reading it before IsStopMove turns true can
        /// show a partly filled list.
        /// </summary>
        private IList<int> lstGetProductIds;
        public Dictionary<int, ShopCopyDTO> DicTargetPrdIdAndShopCopyDTO
        {
            get { return dicTargetPrdIdAndShopCopyDTO; }
        }
        /// <summary>
        /// Keyed by target product id and filled by MoveProduct with the same ShopCopyDTO objects
        /// that were passed in, after their TargetPrdId has been set.
        /// </summary>
        private Dictionary<int, ShopCopyDTO> dicTargetPrdIdAndShopCopyDTO;
        //商品描述中需要转图片的正则表达式
        private readonly String PATTERN = "<\\s*img\\s+[^>]*";
        /// <summary>
        /// Applied to each text matched by PATTERN, which is an img tag from its opening bracket up
        /// to the closing one. It takes the first alt= or src= value in that tag, quoted or
        /// unquoted, and GetPhotoNums then looks for HOST in that text.
        /// </summary>
        private readonly String PATTERN_SRC = "(?(alt=(?(\")\"([^\"]*?)\"|\\s*[^\\s]*))alt=(?(\")\"([^\"]*?)\"|\\s*[^\\s]*)|src=(?(\")\"([^\"]*?)\"|\\s*[^\\s]*))";
        /// <summary>
        /// Host part of the photo-space URL; image references that contain it count as already
        /// hosted. It is computed at construction, so a malformed PhotoSpaceUrl makes the Uri
        /// constructor throw and the controller cannot be created.
        /// </summary>
        private readonly String HOST = new Uri(OperateUtil.WebServiceFactory.PhotoSpaceUrl).Host;


        public ShopCopyController()
        {
            shopCopyService = new ShopCopyService();
            moveProductService = new MoveProductService();
        }
        /// <summary>
        /// 检验传入的店铺是否都存在
        /// </summary>
        /// <param name="lstShopId">店铺Id列表</param>
        /// <returns></returns>
        public bool IsExistShops(List<int> lstShopId)
        {
            return shopCopyService.IsExistShops(lstShopId);
        }
        public IList<Entity> GetShopList()
        {
            return shopCopyService.GetShopList();
        }

        public bool IsShopHavePrd(int shopid)
        {
            return shopCopyService.IsShopHavePrd(shopid);
        }
        public IList<EntityCustom> GetPrdDownTask(int shopid)
        {
            return shopCopyService.GetPrdDownTask(shopid);
        }

        #region 文件下载
        /// <summary>
        /// 生成文件下载任务
        /// </summary>
        /// <param name="downloadTaskDTO"></param>
        /// <returns>任务id</returns>
        public int AddDownTask(DownloadTaskDTO downloadTaskDTO, int priority)
        {
            return shopCopyService.AddDownTask(downloadTaskDTO, priority);
        }
        /// <summary>
        /// 更新文件下载任务状态
        /// </summary>
        /// <param name="taskId"></param>
        public void UpdateDownTaskState(int taskId, int state)
        {
            shopCopyService.UpdateDownTaskState(taskId, state);
        }
        public Entity GetDownTaskByID(int taskId)
        {
            return shopCopyService.GetDownTaskMsgByID(taskId);
        }
        #endregion

        #region 上传任务
        /// <summary>
        /// 获取店铺类别
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public DataTable OnInitialShopCategory(int shopId)
        {
            // Looks up the shop entity first because the category query takes the entity, not the
            // id; a missing shop is handed on to the service as null.
            Entity entShop = shopCopyService.GetShopEntityByShopId(shopId);
            DataTable dtShopCategory = this.shopCopyService.GetShopCatagoryByShop(entShop);
            return dtShopCategory;
        }
        /// <summary>
        /// 获取商品基本信息
        /// </summary>
        /// <param name="sourceShopId"></param>
        /// <param name="targetShopId"></param>
        /// <returns></returns>
        public Dictionary<int, ShopCopyDTO> GetPrdInfoForCopy(int sourceShopId, int targetShopId)
        {
            // Maps the rows of the source-shop product query, which also takes the target shop id,
            // into DTOs keyed by SourcePrdId. Only the source id, name and category fields are
            // filled, so target ids and Result stay at their defaults until later steps such as
            // TranseferPrdSort, SetUploadTask and MoveProduct set them.
            Dictionary<int, ShopCopyDTO> dicSourceShopPrd = new Dictionary<int, ShopCopyDTO>();
            //查询出商品
            DataTable dtResult = this.shopCopyService.GetSourceProduct(sourceShopId, targetShopId);
            ShopCopyDTO shopCopyDTO;
            foreach (DataRow row in dtResult.Rows)
            {
                shopCopyDTO = new ShopCopyDTO();
                shopCopyDTO.SourcePrdId = DataConvert.ToInt(row["id"]);
                shopCopyDTO.SourcePrdName = DataConvert.ToString(row["name"]);
                shopCopyDTO.SourceShopSortIds = DataConvert.ToString(row["shopsortids"]);
                shopCopyDTO.SourceShopSortNames = DataConvert.ToString(row["shopsortnames"]);
                // Duplicate ids overwrite: a row with id 7 and category "A" followed by a row with
                // id 7 and category "B" leaves key 7 holding the DTO built from the second row.
                if (!dicSourceShopPrd.ContainsKey(shopCopyDTO.SourcePrdId))
                {
                    dicSourceShopPrd.Add(shopCopyDTO.SourcePrdId, shopCopyDTO);
                }
                else
                {
                    dicSourceShopPrd[shopCopyDTO.SourcePrdId] = shopCopyDTO;
                }
            }
            return dicSourceShopPrd;
        }

        /// <summary>
        /// Counts the images in a product's description that still point outside the photo space.
        /// Every img tag is checked, and a tag is counted when its first alt-or-src text lacks
        /// HOST; a missing product gives 0. Example: three img tags, one with src on HOST and two
        /// elsewhere, give 2. A tag with neither attribute yields an empty match, which never
        /// contains HOST, so it is counted too.
        /// </summary>
        private Int32 GetPhotoNums(Int32 prdid)
        {
            Int32 photoNums = 0;//此商品需转移的图片张数
            EntityCustom entProduct = shopCopyService.GetMoveProductInfo(prdid);
            if (entProduct == null)
            {
                return 0;
            }
            String content = entProduct.GetString("content");//商品描述

            //商品描述中的img标签
            MatchCollection matches = Regex.Matches(content, PATTERN, RegexOptions.IgnoreCase);//描述中含有img的匹配结果
            Match match;//匹配单个img
            foreach (Match m in matches)
            {
                //获取img标签中的alt或src
                match = Regex.Match(m.Groups[0].Value, PATTERN_SRC);
                // Only the first alt-or-src text is examined, so a tag whose alt attribute comes
                // before its src is judged by the alt text.
                if (!match.Groups[0].Value.Contains(HOST))
                {
                    photoNums++;
                }
            }
            return photoNums;
        }

        /// <summary>
        /// ExcFactInProgessBar  Function
        /// </summary>
        /// <param name="excCode">执行的方法代码</param>
        /// <param name="argArr">方法所带的参数</param>
        /// <param name="resultList">返回一个列表结果</param>
        /// <param name="ex">返回异常信息</param>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // Results start empty and ex starts null, so a branch that returns early on a null
            // argument reports no data and no error; an empty resultList therefore means the
            // operation did not run.
            resultList = new List<object>();
            ex = null;
            // Counts images for every product in the dictionary and writes the count into each
            // DTO's Result in place; that same dictionary becomes resultList[0]. Any exception
            // stops the loop, is logged and is returned through ex, leaving the later DTOs
            // unchanged.
            if (excCode == "GetPhotoNums")
            {
                try
                {
                    if (argArr[0] == null)
                    {
                        return;
                    }
                    Dictionary<int, ShopCopyDTO> dicShopCopyDTOs = argArr[0] as Dictionary<int, ShopCopyDTO>;
                    foreach (Int32 prdId in dicShopCopyDTOs.Keys)
                    {
                        Int32 photoNums = GetPhotoNums(prdId);
                        ShopCopyDTO shopCopy = dicShopCopyDTOs[prdId];
                        if (shopCopy != null)
                        {
                            // With 2 images this reads "有2张图片需要搬家".
                            shopCopy.Result = "有" + photoNums + "张图片需要搬家";
                        }
                    }
                    resultList.Add(dicShopCopyDTOs);
                }
                catch (Exception exc)
                {
                    ex = exc;
                    ExceptionLog.WriteLog(exc.Message);
                }
            }
            else if (excCode == "save")
            {
                // argArr[0] is the target shop id and argArr[1] the List of WaitUploadDataDTO.
                // SaveTasks returns the map of entity id to task id, or null when the shop is
                // missing; that map becomes resultList[0], and the failure summary from SaveTasks
                // flows out through ex.
                if (argArr[0] == null)
                {
                    return;
                }
                if (argArr[1] == null)
                {
                    return;
                }
                int targetShopId = DataConvert.ToInt(argArr[0]);
                //上传的数据列表
                IList<WaitUploadDataDTO> listWaitUploadDataDTO = argArr[1] as List<WaitUploadDataDTO>;
                resultList.Add(SaveTasks(targetShopId, listWaitUploadDataDTO, out ex));
            }
            else if (excCode == "GetPrdInfoForCopy")
            {
                // argArr[0] is the source shop id and argArr[1] the target shop id; resultList[0]
                // is the DTO dictionary built by GetPrdInfoForCopy.
                if (argArr[0] == null)
                {
                    return;
                }
                if (argArr[1] == null)
                {
                    return;
                }
                int sourceShopId = DataConvert.ToInt(argArr[0]);
                int targetShopId = DataConvert.ToInt(argArr[1]);
                Dictionary<int, ShopCopyDTO> dicTargetShopPrd =  GetPrdInfoForCopy(sourceShopId, targetShopId);
                resultList.Add(dicTargetShopPrd);
            }
            else if (excCode == "reUpload")
            {
                // ReUploadTask supplies its own resultList, which holds the ids of tasks that
                // failed to restart rather than a data result.
                if (argArr[0] == null)
                {
                    return;
                }
                Dictionary<int, ShopCopyDTO> dicShopCopyDTO = argArr[0] as Dictionary<int, ShopCopyDTO>;
                ReUploadTask(dicShopCopyDTO, out ex, out resultList);
            }
            else if (excCode == "TranseferPrdSort")
            {
                // argArr holds the source shop id, the target shop id and the DTO dictionary.
                // TranseferPrdSort updates those DTOs in place, and the same dictionary is
                // returned as resultList[0].
                if (argArr[0] == null)
                {
                    return;
                }
                if (argArr[1] == null)
                {
                    return;
                }
                if (argArr[2] == null)
                {
                    return; 
                }
                int sourceShopId = DataConvert.ToInt(argArr[0]); 
                int targetShopId = DataConvert.ToInt(argArr[1]);
                Dictionary<int, ShopCopyDTO> dicSourcePrdIdAndShopCopyDTO =argArr[2] as Dictionary<int, ShopCopyDTO>;
                TranseferPrdSort(sourceShopId,targetShopId,ref dicSourcePrdIdAndShopCopyDTO);
                resultList.Add(dicSourcePrdIdAndShopCopyDTO);
            }
            else if (excCode == "CheckPrdExist")
            {
                // resultList[0] is the list of ids that already exist, or null when the input list
                // is empty.
                if (argArr[0] == null)
                {
                    return;
                }
                IList<int> lstProductIds = argArr[0] as IList<int>;
                resultList.Add(CheckPrdExist(lstProductIds));

            }
            else if (excCode == "CheckSelectedProducts")
            {
                // argArr[0] is expected to be a non-null List<int>, since CheckSelectedProducts
                // reads its Count directly; that method replaces both resultList and ex with its
                // own.
                List<int> lstPrdId = argArr[0] as List<int>;
                CheckSelectedProducts(lstPrdId, out resultList, out ex);
                
            }
        }


        /// <summary>
        /// SetUploadTask
        /// </summary>
        /// <param name="dicTargetShopPrd"></param>
        public Dictionary<int, ShopCopyDTO> SetUploadTask(Dictionary<int, ShopCopyDTO> dicTargetShopPrd, int targetShopId)
        {
            // Links each product in dicTargetShopPrd to its existing product upload task in the
            // target shop and resets finished tasks (Failed or Success) back to WaitUpload so they
            // run again. It then queues an sp_listOperation row for each product that still has no
            // task, with all writes in one transaction. The same dictionary is returned, with
            // UploadTaskId and Result set on the matched DTOs; a missing target shop returns it
            // untouched.
            UploadTaskListController uploadTaskListController = new UploadTaskListController();
            Entity entTargetShop = GetShopEntityByShopId(targetShopId);
            if (entTargetShop == null)
            {
                return dicTargetShopPrd;
            }
            List<Entity> targetShopList = new List<Entity>();
            targetShopList.Add(entTargetShop);

            //组织绑定数据
            UploadTaskListDTO uploadTaskListDTO = new UploadTaskListDTO();
            // Filter for the grid query: this shop, content type 1 and tasks not yet uploaded.
            // OnBindingGrid fills dtUploadTaskList through its ref argument.
            uploadTaskListDTO.ShopId = DataConvert.ToString(targetShopId);
            uploadTaskListDTO.ContentType = DataConvert.ToString(1);
            uploadTaskListDTO.UploadState = NodeUploadStateEnum.未上传;
            DataTable dtUploadTaskList = null;
            uploadTaskListController.OnBindingGrid(uploadTaskListDTO, ref dtUploadTaskList);
            //需要上传的数据
            IList<WaitUploadDataDTO> listWaitUploadDataDTO = GetWaitUploadData(targetShopList);
            IDbHelper db = DbHelperFactory.GetDbHelper();
            try
            {
                // Every reset and insert below joins this transaction, so an exception anywhere
                // rolls all of them back. UploadTaskId and Result values already written to the
                // DTOs in memory stay changed.
                db.BeginTransaction();
                // For sysid 5, state lives at two levels: each task row has detail rows that name
                // products by targetId. A finished detail is reset to WaitUpload, and isInserted
                // then resets the parent task row too, so the task is picked up again. Example: a
                // task with details for products 3 (still waiting) and 4 (failed) resets detail 4
                // and the task, and leaves detail 3 as it is.
                if (entTargetShop.GetInt("sysid") == 5)//亚马逊卓越的要创建任务明细
                {
                    UploadDetailController uploadDetailController = new UploadDetailController();
                    foreach (DataRow dr in dtUploadTaskList.Rows)
                    {
                        bool isInserted = false;
                        UploadDetailDTO uploadDetailDTO = new UploadDetailDTO();
                        uploadDetailDTO.CurrentUploadTaskId = DataConvert.ToString(dr["id"]);
                        uploadDetailDTO.CurrentContentType = ContentTypeEnum.Product;
                        uploadDetailDTO.ShopId = targetShopId;
                        DataTable dtUploadDetail = uploadDetailController.OnBindingGrid(uploadDetailDTO);
                        if (dtUploadDetail != null)
                        {
                            foreach (DataRow transRow in dtUploadDetail.Rows)
                            {
                                int itemid = DataConvert.ToInt(transRow["targetId"]);
                                // Only products in dicTargetShopPrd are touched; details for other
                                // products keep their state and do not set isInserted.
                                if (dicTargetShopPrd.ContainsKey(itemid))
                                {
                                    dicTargetShopPrd[itemid].UploadTaskId = DataConvert.ToInt(transRow["uploadTaskId"]);
                                    dicTargetShopPrd[itemid].Result = DataConvert.ToString(transRow["uploadFailMsg"]);
                                    if ((DataConvert.ToInt(transRow["uploadState"]) == (int)UploadStateEnum.Failed) || (DataConvert.ToInt(transRow["uploadState"]) == (int)UploadStateEnum.Success))
                                    {
                                        //更新明细
                                        Entity tranprdDetail = new Entity("sys_uploadTaskDetailList", db).FindByKey(DataConvert.ToInt(transRow["id"]));
                                        tranprdDetail["uploadState"] = (int)UploadStateEnum.WaitUpload;
                                        tranprdDetail["modifyTime"] = DateTime.Now;
                                        tranprdDetail.UpdateByKey();
                                        isInserted = true;
                                    }
                                }
                            }
                        }
                        if (isInserted)
                        {
                            Entity tranprd = new Entity("sys_uploadTaskDetail", db).FindByKey(DataConvert.ToInt(dr["id"]));
                            //再更新
                            tranprd["uploadState"] = (int)UploadStateEnum.WaitUpload;
                            tranprd["modifyTime"] = DateTime.Now;
                            tranprd.UpdateByKey();
                        }
                    }
                }
                else
                {
                    // Other platforms match task rows directly by uploadEntityId and reset the
                    // task row itself when it has finished.
                    foreach (DataRow dr in dtUploadTaskList.Rows)
                    {
                        int itemid = DataConvert.ToInt(dr["uploadEntityId"]);
                        if (dicTargetShopPrd.ContainsKey(itemid))
                        {
                            dicTargetShopPrd[itemid].UploadTaskId = DataConvert.ToInt(dr["ID"]);
                            dicTargetShopPrd[itemid].Result = DataConvert.ToString(dr["uploadFailMsg"]);
                            if ((DataConvert.ToInt(dr["uploadState"]) == (int)UploadStateEnum.Failed) || (DataConvert.ToInt(dr["uploadState"]) == (int)UploadStateEnum.Success))
                            {
                                //更新
                                Entity tranprd = new Entity("sys_uploadTaskDetail", db).FindByKey(DataConvert.ToInt(dr["id"]));
                                tranprd["uploadState"] = (int)UploadStateEnum.WaitUpload;
                                tranprd["modifyTime"] = DateTime.Now;
                                tranprd.UpdateByKey();
                            }
                        }
                    }
                }
                // Runs after the matching loops, so UploadTaskId is already known. A product gets
                // a new sp_listOperation row only when no existing task was found (UploadTaskId
                // still 0 or less), and products missing from the wait-upload data get nothing.
                foreach (WaitUploadDataDTO data in listWaitUploadDataDTO)
                {
                    int itemid = data.UploadEntityId;
                    if (dicTargetShopPrd.ContainsKey(itemid) && dicTargetShopPrd[itemid].UploadTaskId <= 0)
                    {
                        //增加 上传列表数据
                        Entity shopItem = new Entity("sp_listOperation", db);
                        shopItem["shopId"] = targetShopId;
                        shopItem["itemId"] = itemid;
                        shopItem["operationType"] = 3;
                        shopItem["isUpload"] = (int)NodeIsUploadEnum.No;
                        shopItem["modifyTime"] = DateTime.Now;
                        shopItem.Insert();
                    }
                }
                db.Commit();
            }
            catch (Exception e)
            {
                // The failure is only logged; the caller still receives the dictionary and cannot
                // tell that the database writes were undone.
                db.Rollback();
                ExceptionLog.WriteLog(e.Message);
            }
            return dicTargetShopPrd;
        }
        /// <summary>
        /// 获取选择店铺的要创建的任务
        /// </summary>
        /// <param name="shopList"></param>
        /// <returns></returns>
        public IList<WaitUploadDataDTO> GetWaitUploadData(List<Entity> shopList)
        {
            // Builds one request for the product content type, using the operation types
            // registered for AddToUploadTask, and asks the upload service which items of the given
            // shops are waiting for an upload task; the third argument is passed as null.
            IList<UplaodTypeDTO> lstUplaodTypeDTO = new List<UplaodTypeDTO>();
            IList<DataOpeType> dataOpeTypeList = DataOpeTypeGetter.GetList(ContentTypeEnum.Product, OpeTypeEnum.AddToUploadTask);
            UplaodTypeDTO productUpload = new UplaodTypeDTO();
            productUpload.ContentType = ContentTypeEnum.Product;
            productUpload.ListDataOpeType = dataOpeTypeList;
            lstUplaodTypeDTO.Add(productUpload);

            IList<WaitUploadDataDTO> listWaitUploadDataDTO = uploadTaskService.SelectUploadData(lstUplaodTypeDTO, shopList, null);
            return listWaitUploadDataDTO;
        }
        /// <summary>
        /// 生成任务
        /// </summary>
        /// <param name="targetShopId">目标店铺Id</param>
        /// <param name="listWaitUploadDataDTO">生成任务依据</param>
        /// <param name="ex">异常</param>
        /// <returns>key 商品ID,value 任务ID</returns>
        private Dictionary<int, int> SaveTasks(int targetShopId, IList<WaitUploadDataDTO> listWaitUploadDataDTO, out Exception ex)
        {
            // Creates upload tasks from the waiting data and returns a map from UploadEntityId to
            // the new task id. For sysid 5, all product rows are gathered into one batch DTO that
            // is saved once after the loop under key 0, and rows of other content types are
            // skipped. Other platforms save each row in its own transaction, so one failure rolls
            // back only that row. A null return means the target shop was not found.
            ex = null;
            List<Object> failSaveList = new List<Object>();
            IDbHelper db = DbHelperFactory.GetDbHelper();
            int curCount = 0;
            int total = listWaitUploadDataDTO.Count;
            string message = "共有" + total + "条上传任务需要创建," + Environment.NewLine;
            Dictionary<int, int> dicTaskIdGPopBarramids = new Dictionary<int, int>();
            Entity entTargetShop = GetShopEntityByShopId(targetShopId);
            if (entTargetShop == null)
            {
                return null;
            }
            AmazonUploadTaskDTO amazonUploadTaskDTO = null;
            foreach (WaitUploadDataDTO rowData in listWaitUploadDataDTO)
            {
                // Checked per row, but the shop is the same for every row, so either every row
                // goes the batch path or every row is saved on its own.
                if (entTargetShop.GetInt("sysid") == 5)
                {
                    if (rowData.ContentType == (int)ContentTypeEnum.Product)
                    {
                        //亚马逊卓越的要进行批量创建任务
                        if (amazonUploadTaskDTO == null)
                        {
                            // The first product row creates the batch and supplies its ShopId and
                            // ContentType; DataName carries the current time formatted as
                            // yyyy-MM-dd HH:mm:ss. Later product rows are appended to the batch's
                            // task list.
                            amazonUploadTaskDTO = new AmazonUploadTaskDTO();
                            amazonUploadTaskDTO.ShopId = (int)rowData.ShopId;
                            amazonUploadTaskDTO.Type = "商品";
                            amazonUploadTaskDTO.ContentType = (int)rowData.ContentType;
                            amazonUploadTaskDTO.DataName = "卓越商品上传 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            amazonUploadTaskDTO.OperateName = "卓越商品上传";
                            List<WaitUploadDataDTO> temp = new List<WaitUploadDataDTO>();
                            temp.Add(rowData);
                            amazonUploadTaskDTO.amazonUploadTaskList = temp;
                        }
                        else if (amazonUploadTaskDTO.amazonUploadTaskList != null)
                        {
                            amazonUploadTaskDTO.amazonUploadTaskList.Add(rowData);
                        }
                        else
                        {
                            List<WaitUploadDataDTO> temp = new List<WaitUploadDataDTO>();
                            temp.Add(rowData);
                            amazonUploadTaskDTO.amazonUploadTaskList = temp;
                        }
                    }
                }
                else
                {
                    // Numbering continues from whatever CurProgress held before the call, because
                    // this method advances it without resetting it. Starting from 0 with three
                    // rows, the text reads 正在创建第1条, then 第2条, then 第3条.
                    curCount = this.CurProgress + 1;
                    this.CurOpereateInfo = message + "正在创建第" + curCount + "条上传任务";
                    try
                    {
                        db.BeginTransaction();
                        //保存数据
                        int taskId = shopCopyService.SaveTask(db, rowData);
                        // Two rows with the same UploadEntityId keep only the later task id in the
                        // map.
                        if (dicTaskIdGPopBarramids.ContainsKey(rowData.UploadEntityId))
                        {
                            dicTaskIdGPopBarramids[rowData.UploadEntityId] = taskId;
                        }
                        else
                        {
                            dicTaskIdGPopBarramids.Add(rowData.UploadEntityId, taskId);
                        }
                        db.Commit();
                    }
                    catch (Exception exc)
                    {
                        db.Rollback();
                        // A failed row is rolled back and collected, and progress still advances,
                        // so the bar reaches its end even when some rows fail.
                        failSaveList.Add(rowData);
                        ExceptionLog.WriteLog(exc);
                    }
                    this.CurProgress += 1;
                }

            }
            // The batch is saved without a BeginTransaction call and stored under key 0, which
            // does not stand for a product id.
            if (entTargetShop.GetInt("sysid") == 5)
            {
                int taskId = shopCopyService.SaveTask(db, amazonUploadTaskDTO);
                dicTaskIdGPopBarramids.Add(0, taskId);
            }
            // Only the failure count is reported; with 2 failed rows out of 10 the message reads
            // "共有2条上传任务未创建成功", while the successful rows stay saved.
            if (failSaveList.Count > 0)
            {
                ex = new Exception("共有" + failSaveList.Count + "条上传任务未创建成功");
            }
            return dicTaskIdGPopBarramids;
        }
        /// <summary>
        /// Used to marshal DisposeWebBrowser onto the thread that owns wb.
        /// </summary>
        private delegate void DisposeWebBrowserDelegate();
        /// <summary>
        /// Same signature as MoveProduct, so that method can be started with BeginInvoke and report
        /// back to MoveProductCallBack.
        /// </summary>
        private delegate void MoveProductDelegate(int sourceSysId, int targetSysId, int sourceShopId, int targetShopId, bool autoCreateShopSorts, Dictionary<int, ShopCopyDTO> dicSourcePrdIdAndShopCopyDTO);
        /// <summary>
        /// 重新上传
        /// </summary>
        /// <param name="dicTargetShopPrd"></param>
        /// <param name="ex"></param>
        /// <param name="resultList"></param>
        private void ReUploadTask(Dictionary<int, ShopCopyDTO> dicTargetShopPrd, out Exception ex, out IList<object> resultList)
        {
            // Restarts the upload task of every DTO in the dictionary by its UploadTaskId and sets
            // MaxProgress to their count. Each failure is logged and its task id added to
            // resultList, which ends up holding only failed ids. Example: three tasks with one
            // failure return that single id and ex "共有1个任务未开始成功". An empty dictionary leaves
            // progress untouched and returns nothing.
            ex = null;
            resultList = new List<object>();
            if (dicTargetShopPrd.Count > 0)
            {
                int curCount = 0;
                int total = dicTargetShopPrd.Count;
                MaxProgress = total;
                string message = "共有" + total + "个任务需要开始," + Environment.NewLine;
                foreach (int itemId in dicTargetShopPrd.Keys)
                {
                    curCount++;
                    this.CurOpereateInfo = message + "正在开始第" + curCount + "个任务";
                    try
                    {
                        //开始
                        shopCopyService.reUploadTask(dicTargetShopPrd[itemId].UploadTaskId);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(dicTargetShopPrd[itemId].UploadTaskId);
                    }
                    this.CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未开始成功");
            }
        }
        /// <summary>
        /// 刷新上传任务列表数据
        /// </summary>
        /// <param name="taskids"></param>
        /// <param name="targetSysid"></param>
        public Dictionary<int, int> OnRefreshGrid(List<int> taskids, int targetSysid)
        {
            
            // Adds up per-key counts over all the given tasks. For sysid 5 the counts come from
            // UploadDetailService at the detail level, and for other platforms from
            // ShopCopyService by task id. Example: {1:3, 2:1} and {2:2, 3:4} merge into {1:3, 2:3,
            // 3:4}. An empty task list returns null.
            UploadDetailService uploadDetailService = new UploadDetailService();
            Dictionary<int, int> uploadState = null;
            if (targetSysid == 5)
            {
                foreach (int taskid in taskids)
                {
                    UploadDetailDTO uploadDetailDTO = new UploadDetailDTO();
                    uploadDetailDTO.CurrentUploadTaskId = DataConvert.ToString(taskid);
                    Dictionary<int, int> tempuploadState = uploadDetailService.GetCountByUploadDetailDTO(uploadDetailDTO);
                    // While the total is still null or empty, the service's dictionary is adopted
                    // as the total; later results are then added key by key into that same
                    // dictionary.
                    if (uploadState == null || uploadState.Count == 0)
                    {
                        uploadState = tempuploadState;
                    }
                    else
                    {
                        foreach (int key in tempuploadState.Keys)
                        {
                            if (uploadState.ContainsKey(key))
                            {
                                uploadState[key] = uploadState[key] + tempuploadState[key];
                            }
                            else
                            {
                                uploadState.Add(key, tempuploadState[key]);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (int taskid in taskids)
                {
                    Dictionary<int, int> tempuploadState = shopCopyService.GetCountByUploadDetailDTO(null, taskid);
                    if (uploadState == null || uploadState.Count == 0)
                    {
                        uploadState = tempuploadState;
                    }
                    else
                    {
                        foreach (int key in tempuploadState.Keys)
                        {
                            if (uploadState.ContainsKey(key))
                            {
                                uploadState[key] = uploadState[key] + tempuploadState[key];
                            }
                            else
                            {
                                uploadState.Add(key, tempuploadState[key]);
                            }
                        }
                    }
                }
            }
            return uploadState;
        }

        /// <summary>
        /// 取得上传失败信息
        /// </summary>
        /// <param name="taskids"></param>
        /// <returns></returns>
        public Dictionary<int, string> SetUpLoadFailMsg(List<int> taskids, int targetSysid)
        {
            // Collects each task's failure messages keyed by product id. When several tasks report
            // the same product, their texts are joined with no separator, so "a" and "b" for
            // product 9 become "ab". An empty task list returns an empty dictionary, and the first
            // non-empty service result is adopted as the total, as in OnRefreshGrid.
            Dictionary<int, string> failMsg = new Dictionary<int, string>();
            foreach (int taskid in taskids)
            {   //取得失败信息
                Dictionary<int, string> tempFailMsg = shopCopyService.GetFailMsgByUploadDetailDTO(taskid, targetSysid);
                //合并失败的信息
                if (failMsg == null || failMsg.Count == 0)
                {
                    failMsg = tempFailMsg;
                }
                else
                {
                    foreach (int prdid in tempFailMsg.Keys)
                    {
                        if (failMsg.ContainsKey(prdid))
                        {
                            failMsg[prdid] = failMsg[prdid] + tempFailMsg[prdid];
                        }
                        else
                        {
                            failMsg.Add(prdid, tempFailMsg[prdid]);
                        }
                    }
                }
                
            }
            return failMsg;
        }
        #endregion

        #region 检测商品
        /// <summary>
        /// 获取检测完整信息非空字段
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public IList<EntityCustom> GetCheckCompleteInfo(int shopId)
        {
            return shopCopyService.GetCheckCompleteInfo(shopId);
        }
        public IList<EntityCustom> GetCheckCompleteInfo(int shopid, List<int> lstPrdId)
        {
            return shopCopyService.GetCheckCompleteInfo(shopid,lstPrdId);
            
        }
        #endregion

        #region 商品搬家
        /// <summary>
        /// 店铺商品搬家的实现
        /// </summary>
        /// <param name="sourceShopId"></param>
        /// <param name="targetShopId"></param>
        /// <param name="autoCreateShopSorts"></param>
        /// <param name="dicSourcePrdIdAndShopCopyDTO"></param>
        public void BeginMoveProduct(int sourceShopId, int targetShopId, bool autoCreateShopSorts, Dictionary<int, ShopCopyDTO> dicSourcePrdIdAndShopCopyDTO)
        {
            // Starts a product move and returns at once. It resets progress and the stop flag,
            // reads both shops' sysId, creates the browser if needed, then runs MoveProduct on a
            // thread-pool thread through BeginInvoke, with MoveProductCallBack as the completion
            // handler. Callers poll IsStopMove, CurProgress and the result properties. The browser
            // is created on the calling thread, which has to be an STA thread that pumps messages
            // for DocumentCompleted and the later Invoke calls to run.
            MaxProgress = dicSourcePrdIdAndShopCopyDTO.Keys.Count;
            CurProgress = 0;
            isStopMove = false;
            //把源店铺的Entity查出来
            Entity entFromShop = shopCopyService.GetShopEntityByShopId(sourceShopId);
            Entity entToShop = shopCopyService.GetShopEntityByShopId(targetShopId);
            // With either shop missing nothing runs; setting isStopMove true lets a poller see the
            // move as finished at once, with the result collections left from any earlier run.
            if (entFromShop == null || entToShop == null)
            {
                //为null＝不知道店铺是什么平台的，就不转了
                isStopMove = true;
                return;
            }
            int sourceSysId = entFromShop.GetInt("sysId");
            int targetSysId = entToShop.GetInt("sysId");
            //源店铺平台与目标店铺平台平台不同的活不要处理商品描述
            if (sourceSysId != targetSysId && targetSysId == 5)
            {
                UseWebBrowser();
            }
            MoveProductDelegate excDelegate = new MoveProductDelegate(MoveProduct);
            // The second-to-last argument is the completion callback, which disposes the browser;
            // the state object is passed as null.
            excDelegate.BeginInvoke(sourceSysId, targetSysId, sourceShopId, targetShopId, autoCreateShopSorts, dicSourcePrdIdAndShopCopyDTO, MoveProductCallBack, null);
        }
        /// <summary>
        /// 实现商品搬家
        /// </summary>
        /// <param name="sourceSysId">搬出店铺SysId</param>
        /// <param name="targetSysId">搬入店铺SysId</param>
        /// <param name="sourceShopId">搬出店铺ID</param>
        /// <param name="targetShopId">搬入店铺ID</param>
        /// <param name="autoCreateShopSorts">是否自动创建不存在的店铺商品类别</param>
        /// <param name="dicSourcePrdIdAndShopCopyDTO">搬家的源商品列表</param>
        private void MoveProduct(int sourceSysId, int targetSysId, int sourceShopId, int targetShopId, bool autoCreateShopSorts, Dictionary<int, ShopCopyDTO> dicSourcePrdIdAndShopCopyDTO)
        {
            // Runs on a worker thread. For each source product it loads the description and
            // flattens it when required. It then either creates the target product through
            // MoveProductService, using the DTO's TargetPrdSortId as its category, or keeps an
            // existing TargetPrdId. Every non-zero target id is written back into the DTO and
            // recorded in lstGetProductIds and dicTargetPrdIdAndShopCopyDTO. Finally isStopMove is
            // set true, which is the completion signal.
            string prdDesc = string.Empty;
            int prdId = 0;
            lstGetProductIds = new List<int>();
            Dictionary<int, int> dicTargetPrdIdAndPrdSortId = new Dictionary<int, int>();
            dicTargetPrdIdAndShopCopyDTO = new Dictionary<int, ShopCopyDTO>();
            int prdSortId = 0;
            foreach (KeyValuePair<int, ShopCopyDTO> keyValuePair in dicSourcePrdIdAndShopCopyDTO)
            {
                //请求停止
                if (isStopMove)
                {
                    // 结束循环
                    break;
                }
                try
                {
                    //得到商品描述
                    prdDesc = moveProductService.GetMoveProductDesc(keyValuePair.Key);
                    //格式化prHtml
                    prdDesc = FormatHtml(sourceSysId, targetSysId, prdDesc);
                    dicTargetPrdIdAndPrdSortId.Add(keyValuePair.Key, keyValuePair.Value.TargetPrdSortId);
                    // Shows the count including this product: with 10 products and CurProgress at
                    // 3 it reads "共10条商品,已转换4条，剩余6条".
                    this.CurOpereateInfo = string.Format("共{0}条商品,已转换{1}条，剩余{2}条", dicSourcePrdIdAndShopCopyDTO.Count, CurProgress + 1, dicSourcePrdIdAndShopCopyDTO.Count - CurProgress - 1);
                    prdId = keyValuePair.Value.TargetPrdId;
                    // A non-zero TargetPrdId skips the service call and is recorded as the result
                    // again.
                    if (prdId == 0)
                    {
                        if (dicTargetPrdIdAndPrdSortId.ContainsKey(keyValuePair.Key))
                        {
                            prdSortId = dicTargetPrdIdAndPrdSortId[keyValuePair.Key];
                        }
                        else
                        {
                            prdSortId = 0;
                        }
                        //商品搬家
                        prdId = moveProductService.MoveProduct(null, keyValuePair.Key, targetShopId, prdDesc, null, prdSortId, null);
                    }
                    //该商品如果搬家失败了就不添加
                    if (prdId != 0)
                    {
                        lstGetProductIds.Add(prdId);
                        keyValuePair.Value.TargetPrdId = prdId;
                        dicTargetPrdIdAndShopCopyDTO[prdId] = keyValuePair.Value;
                    }

                    // Progress only advances when no exception occurs, so after failures
                    // CurProgress can stay below MaxProgress; watch isStopMove rather than the
                    // counter for completion.
                    this.CurProgress += 1;
                }
                catch (Exception e)
                {
                    ExceptionLog.WriteLog(e);
                }
            }
            // Reached both when the loop finishes and when it breaks on a stop request, telling
            // pollers that the result collections will not change further.
            isStopMove = true;
        }
        /// <summary>
        /// 异步回调函数
        /// </summary>
        /// <param name="asyncResult"></param>
        private void MoveProductCallBack(IAsyncResult asyncResult)
        {
            // Runs on a thread-pool thread when MoveProduct ends. With no browser created there is
            // nothing to do; otherwise disposal is marshalled to the control's owning thread
            // through Invoke, which blocks until that thread handles it.
            if (wb == null)
            {
                return;
            }
            if (wb.InvokeRequired)
            {
                DisposeWebBrowserDelegate temp = new DisposeWebBrowserDelegate(DisposeWebBrowser);
                wb.Invoke(temp);
            }
            else
            {
                DisposeWebBrowser();
            }
        }
        /// <summary>
        /// 如果平台不同的话就需要把wb生成出来
        /// </summary>
        private void UseWebBrowser()
        {
            // Creates the browser only once and navigates to about:blank so that a document
            // exists; its DocumentCompleted handler then creates bodyHe, which FormatHtml waits
            // for.
            if (wb == null)
            {
                wb = new WebBrowser();
                wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(wb_DocumentCompleted);
                wb.Navigate("about:blank");
            }
        }

        void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The body element is never attached to the page and serves only as a scratch element
            // for HTML-to-text conversion; each DocumentCompleted replaces it.
            if (wb != null && wb.Document != null)
            {
                HtmlDocument hd = wb.Document;
                bodyHe = hd.CreateElement("body");
            }
        }
        /// <summary>
        /// 把UI进程中的webbrowser给dispose掉
        /// </summary>
        private void DisposeWebBrowser()
        {
            // Guarded so that a second call, or a call on a control already being disposed, does
            // nothing; wb is set to null so a later move creates a new browser.
            if (wb != null && wb.Disposing == false && wb.IsDisposed == false)
            {
                wb.Stop();
                wb.Dispose();
                wb = null;
            }
        }
        /// <summary>
        /// 格式化desc属性中的html
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        private string FormatHtml(int fromSysId,int toSysId, string desc)
        {
            // Returns desc unchanged unless a browser exists, the text is non-empty and the move
            // goes into a sysid 5 shop from another platform.
            if (wb == null || string.IsNullOrEmpty(desc) || fromSysId == toSysId
                || toSysId !=5)
            {
                return desc;
            }
            // Waits at most about ten seconds, in one-second steps, for DocumentCompleted to
            // create bodyHe; if it never appears, the description is returned as it is.
            for (int i = 0; i < 10; i++)
            {
                if (bodyHe == null)
                {
                    Thread.Sleep(1000);
                }
                else
                {
                    if (wb.InvokeRequired)
                    {
                        // On the worker thread, the whole call is re-run on the browser's thread,
                        // where InvokeRequired is false and the element can be used; the worker
                        // blocks until that call returns.
                        return (string)wb.Invoke(new Func<int, int, string, string>(FormatHtml), fromSysId, toSysId, desc);
                    }
                    // Setting InnerHtml makes the browser parse the markup, and InnerText then
                    // gives the text without tags, so "<p>Red <b>cap</b></p>" becomes "Red cap". A
                    // null InnerHtml after parsing returns the original text.
                    bodyHe.InnerHtml = desc;
                    if (bodyHe.InnerHtml == null)
                    {
                        return desc;
                    }
                    else
                    {
                        return bodyHe.InnerText;
                    }
                }
            }
            return desc;


        }
        /// <summary>
        /// 结束
        /// </summary>
        public void StopMoveProduct()
        {
            // Only requests a stop: MoveProduct checks the flag before each product, so the
            // product in progress still completes.
            this.isStopMove = true;
        }
        /// <summary>
        /// 通过任务Id获取下载任务状态及对应个数
        /// </summary>
        /// <param name="taskid">任务Id</param>
        /// <returns></returns>
        public Dictionary<int,int> GetDownloadStateAndCountsByTaskId(int taskid)
        {
            return shopCopyService.GetDownloadStateAndCountsByTaskId(taskid);
        }
        /// <summary>
        /// 移动商品类目
        /// </summary>
        /// <param name="sourceShopId"></param>
        /// <param name="targetShopId"></param>
        private void TranseferPrdSort(int sourceShopId, int targetShopId, ref Dictionary<int, ShopCopyDTO> dicSourcePrdIdAndShopCopyDTO)
        {
            // Maps each source product's category to a target-shop category through
            // ShopCopyService. The result is written into the DTO's SourcePrdSortId,
            // SourcePrdSortName and LstEntTargetPrdSort, so the DTOs change in place. If either
            // shop is missing, every DTO stays unchanged.
            Entity entFromShop = shopCopyService.GetShopEntityByShopId(sourceShopId);
            Entity entToShop = shopCopyService.GetShopEntityByShopId(targetShopId);
            if (entFromShop == null || entToShop == null)
            {
                return  ;
            }
            int sourceSysId = entFromShop.GetInt("sysId");
            int targetSysId = entToShop.GetInt("sysId");
            int curCount = 0;
            int total = dicSourcePrdIdAndShopCopyDTO.Count;
            MaxProgress = total;
            string message = "共有" + total + "个商品类目需要转换," + Environment.NewLine;
            // Both dictionaries are passed by ref into every service call, so whatever the service
            // stores in them is shared by the later products of the same run.
            Dictionary<int, string> dicTargetPrdId_PrdSortName = new Dictionary<int, string>();
            Dictionary<int, IList<Entity>> dicTargetSortIdShop_ListSortId = new Dictionary<int, IList<Entity>>();
            // These three values are reused across iterations. A product whose service call throws
            // keeps its old DTO values, and the error is only logged.
            int targetShopSortId=0;
            string targetSortName=string.Empty;
            IList<Entity> entTargetPrdSorts = null;
            
            foreach (ShopCopyDTO shopCopyDTO in dicSourcePrdIdAndShopCopyDTO.Values)
            {
                curCount++;
                CurOpereateInfo = message + "正在转换第" + curCount + "个商品类目";
                try
                {
                    shopCopyService.TranseferPrdSort(sourceSysId, targetSysId, shopCopyDTO.SourcePrdId, ref dicTargetPrdId_PrdSortName, ref dicTargetSortIdShop_ListSortId,ref targetShopSortId,ref targetSortName,ref entTargetPrdSorts);
                    shopCopyDTO.SourcePrdSortId = targetShopSortId;
                    shopCopyDTO.SourcePrdSortName = targetSortName;
                    shopCopyDTO.LstEntTargetPrdSort = entTargetPrdSorts;
                }
                catch (Exception e)
                {
                    ExceptionLog.WriteLog(e);
                }
                CurProgress += 1;
            }
        }

        /// <summary>
        /// 检测商品搬家搬入本地是否存在
        /// </summary>
        /// <param name="lstProductIds">搬家源商品Ids</param>
        /// <returns></returns>
        private IList<int> CheckPrdExist(IList<int> lstProductIds)
        {
            // Returns null, not an empty list, for a null or empty input. Otherwise it returns the
            // ids the service reports as existing, in input order; an id whose check throws is
            // logged and left out, as if it did not exist.
            if (lstProductIds == null || lstProductIds.Count <= 0)
            {
                return null;
            }
            else
            {
                int curCount = 0;
                int total = lstProductIds.Count;
                MaxProgress = total;
                string message = "共有" + lstProductIds.Count + "个商品需要检测是否存在," + Environment.NewLine;
                IList<int> lstIsExistPrdId = new List<int>();
                foreach (int prdID in lstProductIds)
                {
                    curCount++;
                    CurOpereateInfo = message + "正在检测第" + curCount + "个商品是否存在";
                    try
                    {
                        //验证
                        Boolean isExist = shopCopyService.CheckPrdExist(prdID);
                        if (isExist)
                        {
                            lstIsExistPrdId.Add(prdID);
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                    }
                    CurProgress += 1;
                }
                return lstIsExistPrdId;
            }
        }
        /// <summary>
        /// 检测选中的商品是否完整
        /// </summary>
        /// <param name="lstPrdId">商品Id集合</param>
        /// <param name="resultList"></param>
        /// <param name="ex"></param>
        public void CheckSelectedProducts(List<int> lstPrdId, out IList<object> resultList, out Exception ex)
        {
            // Checks the completeness of the given products and returns two items through
            // resultList: [0] controllerOne.isUnablePrdComplete and [1] a map from product id to
            // its check message. An empty id list skips all checks but still returns both items,
            // with the map empty. Each product whose check throws is counted and reported through
            // ex.
            ex = null;
            int exeptionPrdCount = 0;
            resultList = new List<object>();
            Dictionary<int, string> dicPrdIdAndPrdCompleteMsgs = new Dictionary<int, string>();
            CheckOneCompleteWayController controllerOne = new CheckOneCompleteWayController();
            if (lstPrdId.Count > 0)
            {
                int curCount = 0;
                int total = lstPrdId.Count;
                MaxProgress = total;
                string message = "共有" + total + "个商品需要检测," + Environment.NewLine;
                IList<Entity> lstEntProduct = new List<Entity>();//检测的商品表Entity集合
                IList<Entity> lstEntLanguageControl = new List<Entity>();
                IList<Entity> lstTransLanguage = new List<Entity>();

                Dictionary<int, Dictionary<int, string>> dicPrdIdAndRetails = new Dictionary<int, Dictionary<int, string>>();

                IList<Entity> lstPrdProperty = new List<Entity>();
                IList<Entity> lstShopSort = new List<Entity>();
                IList<Entity> lstShopSortProperty = new List<Entity>();
                IList<Entity> lstEntTransShopSortProperty = new List<Entity>();


                // Loads the related entities for the whole id list in one call, filling each list
                // through ref; the per-product lookups built below then avoid a query per product.
                controllerOne.GetEntitysForPrd(lstPrdId, ref lstEntProduct, ref   lstEntLanguageControl, ref dicPrdIdAndRetails, ref lstTransLanguage, ref  lstPrdProperty, ref lstShopSort, ref lstShopSortProperty, ref lstEntTransShopSortProperty);

                Dictionary<int, Entity> dicPrdIdAndEntPrdProperty = new Dictionary<int, Entity>();
                Dictionary<int, Entity> dicPrdIdAndEntShopSort = new Dictionary<int, Entity>();
                Dictionary<int, Entity> dicPrdIdAndEntShopSortProperty = new Dictionary<int, Entity>();
                Dictionary<int, Entity> dicPrdIdAndEntTransShopSortProperty = new Dictionary<int, Entity>();
                //商品独自属性
                foreach (Entity entPrdPrp in lstPrdProperty)
                {
                    // Each lookup keeps only the first entity found for an itemId; later entities
                    // for the same product are ignored.
                    if (dicPrdIdAndEntPrdProperty.ContainsKey(entPrdPrp.GetInt("itemId")) == false)
                    {
                        dicPrdIdAndEntPrdProperty.Add(entPrdPrp.GetInt("itemId"), entPrdPrp);
                    }
                }
                //商品所属类目
                foreach (Entity entShopSort in lstShopSort)
                {
                    if (dicPrdIdAndEntShopSort.ContainsKey(entShopSort.GetInt("itemId")) == false)
                    {
                        dicPrdIdAndEntShopSort.Add(entShopSort.GetInt("itemId"), entShopSort);
                    }
                }
                //商品类目属性
                foreach (Entity entShopSortPrp in lstShopSortProperty)
                {
                    if (dicPrdIdAndEntShopSortProperty.ContainsKey(entShopSortPrp.GetInt("itemId")) == false)
                    {
                        dicPrdIdAndEntShopSortProperty.Add(entShopSortPrp.GetInt("itemId"), entShopSortPrp);
                    }
                }
                //商品类目属性翻译[日文版]
                foreach (Entity entTransShopSortPrp in lstEntTransShopSortProperty)
                {
                    if (dicPrdIdAndEntTransShopSortProperty.ContainsKey(entTransShopSortPrp.GetInt("itemId")) == false)
                    {
                        dicPrdIdAndEntTransShopSortProperty.Add(entTransShopSortPrp.GetInt("itemId"), entTransShopSortPrp);
                    }
                }
                //检测
                foreach (Entity entProduct in lstEntProduct)
                {
                    // Progress counts loaded product entities, not requested ids, so when some ids
                    // load no entity CurProgress ends below MaxProgress.
                    curCount++;
                    CurOpereateInfo = message + "正在检测第" + curCount + "个商品";
                    try
                    {
                        int prdId = entProduct.GetInt("id");//商品Id
                        Entity entLanguageControl = null;
                        Entity entTransLanguage = null;
                        Entity entTransPrdProperty = null;
                        Entity entTransShopSortProperty = null;

                        // The looked-up entities are passed by position, not by name: the
                        // product-property entity goes in as entLanguageControl, the category
                        // entity as entTransLanguage, the category property as entTransPrdProperty
                        // and its translation as entTransShopSortProperty.
                        if (dicPrdIdAndEntPrdProperty.ContainsKey(prdId))
                        {
                            entLanguageControl = dicPrdIdAndEntPrdProperty[prdId];
                        }
                        if (dicPrdIdAndEntShopSort.ContainsKey(prdId))
                        {
                            entTransLanguage = dicPrdIdAndEntShopSort[prdId];
                        }
                        if (dicPrdIdAndEntShopSortProperty.ContainsKey(prdId))
                        {
                            entTransPrdProperty = dicPrdIdAndEntShopSortProperty[prdId];
                        }
                        if (dicPrdIdAndEntTransShopSortProperty.ContainsKey(prdId))
                        {
                            entTransShopSortProperty = dicPrdIdAndEntTransShopSortProperty[prdId];
                        }

                        // A product with no retail rows is checked with an empty SKU map rather
                        // than null.
                        Dictionary<int, string> dicSkuIdAriticleNumber = new Dictionary<int, string>();
                        if (dicPrdIdAndRetails.ContainsKey(entProduct.GetInt("id")))
                        {
                            dicSkuIdAriticleNumber = dicPrdIdAndRetails[entProduct.GetInt("id")];
                        }
                        string prdCompleteMsg = controllerOne.CheckPrdComplete(entProduct, lstEntLanguageControl, dicSkuIdAriticleNumber, lstTransLanguage, entLanguageControl, entTransLanguage, entTransPrdProperty, entTransShopSortProperty);
                        // A second entity with the same id makes Add throw; that product is then
                        // logged and counted as a failed check.
                        dicPrdIdAndPrdCompleteMsgs.Add(entProduct.GetInt("id"), prdCompleteMsg);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        exeptionPrdCount++;
                    }
                    CurProgress += 1;
                }
            }
            if (exeptionPrdCount > 0)
            {
                ex = new Exception("共有" + exeptionPrdCount + "个商品检测失败");
            }
            // Read after all checks, so it holds whatever CheckPrdComplete left on controllerOne.
            resultList.Add(controllerOne.isUnablePrdComplete);
            resultList.Add(dicPrdIdAndPrdCompleteMsgs);
        }

        /// <summary>
        /// 从数据库删除商品
        /// </summary>
        /// <param name="itemId"></param>
        public void DeletePrd(int itemId)
        {
            shopCopyService.DeletePrd(itemId);
        }
        #endregion
    }
}
