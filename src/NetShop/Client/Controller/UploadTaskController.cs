/*
 * Builds and checks upload tasks for items and orders waiting to be sent to shops, and reports
 * progress through the BaseController members MaxProgress, CurProgress and CurOpereateInfo.
 * CheckPicMove groups added products by shop, reads their stored content and asks
 * CheckItemContentPic whether pictures must be moved, then builds a message for each such shop.
 * SelectUploadData keeps the service's waiting rows that the caller picked, one row per
 * operateId_dataOperateCode key. It returns only rows with no open task detail and resets the
 * state of the open tasks it finds. ExcFactInProgessBar dispatches the "getdata_search", "save"
 * and "checkData" codes. For "save", SaveTasks stores rows of shops whose sysId is not 5 one
 * transaction at a time, then hands the sysId 5 rows, grouped by shop and type, to the service in
 * a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataUtil;
using NetShop.OperateUtil;
using CommonUtil;
using NetShop.Client.Service;
using NetShopEngine;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 上传任务控制器
    /// </summary>
    public class UploadTaskController : BaseController
    {
        /// <summary>
        /// 上传任务服务
        /// </summary>
        private Service.UploadTaskService service;
        /// <summary>
        /// 图片正则表达式
        /// </summary>
        private readonly string PATTERN = @"<\s*img\s+[^>]*(src)+[^>]*|http[s]?://[^<>\s&\u0022]+\.(?:jpg|gif|bmp|png|jpeg)";
        /// <summary>
        /// 图片src属性正则表达式
        /// </summary>
        private readonly string PATTERN_SRC = @"\s+src\s*=\s*""[^""]*""|\s+src\s*=\s*[^\s]*";

        /// <summary>
        /// 构造方法
        /// </summary>
        public UploadTaskController() {
            // One service instance is made per controller and used by every method below, so its
            // state, if any, is shared across calls.
            this.service = new UploadTaskService();
        }

        /// <summary>
        /// 检查商品图片是否需要搬家
        /// </summary>
        /// <param name="listWaitUploadDataDTO"></param>
        /// <param name="dicShopIdToInfo">需要图片搬家的商品所在店铺名字</param>
        /// <returns>key：店铺ID，value：商品ID列表</returns>
        public Dictionary<int, List<int>> CheckPicMove(IList<WaitUploadDataDTO> listWaitUploadDataDTO, out Dictionary<int, string> dicShopIdToInfo)
        {
            // The out map is created before any work, so callers get an empty map, never null,
            // when nothing needs moving.
            dicShopIdToInfo = new Dictionary<int, string>();
            Dictionary<int, string> dicShopIdToName = null;
            Dictionary<int, int> dicShopIdToSysId = null;
            // The returned map holds only items that need their pictures moved, and the two out
            // maps give each shop's name and sysId as read from sys_shop.
            Dictionary<int, List<int>> dicShopIdToItemIDList = GetDicOfShopIdToItemIdList(listWaitUploadDataDTO, out dicShopIdToName, out dicShopIdToSysId);
            if (dicShopIdToItemIDList != null && dicShopIdToItemIDList.Count > 0) {
                int shopId = 0;
                int sysId = 0;
                foreach (KeyValuePair<int, List<int>> keyValPair in dicShopIdToItemIDList) {
                    shopId = keyValPair.Key;
                    if (keyValPair.Value.Count > 0) {
                        string shopName = string.Empty;
                        // A shop missing from the name map leaves shopName empty, which selects
                        // the message without the bracketed name.
                        if (dicShopIdToName.ContainsKey(shopId)) {
                            shopName = dicShopIdToName[shopId];
                        }
                        if (dicShopIdToSysId.ContainsKey(shopId)) {
                            sysId = dicShopIdToSysId[shopId];
                        }
                        string str = string.Empty;
                        // Only sysId 1 and 2 have message text; any other sysId leaves str empty,
                        // and the empty string is still stored for that shop.
                        if (sysId == 1) {
                            if (string.IsNullOrEmpty(shopName)) {
                                str = "检测到淘宝网店的商品中，存在需要搬家的图片，请进行图片搬家后，再上传数据";
                            }
                            else {
                                str = "检测到淘宝网店【" + shopName + "】的商品中，存在需要搬家的图片，请进行图片搬家后，再上传数据";
                            }
                        }
                        else if (sysId == 2) {
                            if (string.IsNullOrEmpty(shopName)) {
                                str = "检测到拍拍网店的商品中，存在需要搬家的图片，请进行图片搬家后，再上传数据";
                            }
                            else {
                                str = "检测到拍拍网店【" + shopName + "】的商品中，存在非拍拍相册的商品图片，请进行图片搬家后，再上传数据";
                            }
                        }
                        // The indexer is used, not Add; keys come from a dictionary and cannot
                        // repeat, so each shop gets exactly one message.
                        dicShopIdToInfo[shopId] = str;
                    }
                }
            }
            // The caller can match each key of this map to the message stored under the same key
            // in dicShopIdToInfo.
            return dicShopIdToItemIDList;
        }

        /// <summary>
        /// 获取网店对应的商品ID表
        /// </summary>
        /// <param name="listWaitUploadDataDTO"></param>
        /// <param name="dicShopIdToName">key：店铺ID，value：店铺名字</param>
        /// <param name="dicShopIdToSysId"></param>
        /// <returns>key：店铺ID，value：商品ID列表</returns>
        private Dictionary<int, List<int>> GetDicOfShopIdToItemIdList(IList<WaitUploadDataDTO> listWaitUploadDataDTO, out Dictionary<int, string> dicShopIdToName, out Dictionary<int, int> dicShopIdToSysId)
        {
            // Both out maps are created before the early returns, so every exit path leaves them
            // non-null.
            dicShopIdToName = new Dictionary<int, string>();
            dicShopIdToSysId = new Dictionary<int, int>();
            Dictionary<int, List<int>> dicShopIdToItemID = new Dictionary<int, List<int>>();
            // A null or empty input list returns an empty map, with no database query made.
            if (listWaitUploadDataDTO == null || listWaitUploadDataDTO.Count <= 0) {
                return dicShopIdToItemID;
            }

            int shopId = 0;
            int itemId = 0;
            IList<int> itemIdList = new List<int>();
            IList<int> shopIdList = new List<int>();
            Dictionary<int, int> itemIdToShopId = new Dictionary<int, int>();
            Dictionary<int, bool> itemIdToDataOperateCode = new Dictionary<int, bool>();

            for (int i = 0; i < listWaitUploadDataDTO.Count; i++) {
                // Only rows with code product_update or product_add are looked at; rows with any
                // other code are ignored completely.
                if (listWaitUploadDataDTO[i].DataOperateCode == "product_update" || listWaitUploadDataDTO[i].DataOperateCode == "product_add") {
                    itemId = listWaitUploadDataDTO[i].UploadEntityId;
                    shopId = listWaitUploadDataDTO[i].ShopId;
                    itemIdList.Add(itemId);
                    // If the same item appears twice, the later row's shop and flag overwrite the
                    // earlier ones, while itemIdList keeps the duplicate, which only repeats a
                    // value inside the IN list.
                    itemIdToShopId[itemId] = shopId;

                    // product_update maps to false and product_add to true; the check further down
                    // only accepts items flagged true, so updated products are never reported.
                    if (listWaitUploadDataDTO[i].DataOperateCode == "product_update") {
                        itemIdToDataOperateCode[itemId] = false;
                    }
                    else {
                        itemIdToDataOperateCode[itemId] = true;
                    }
                    // Shop IDs are kept distinct so each one appears once in the sys_shop query.
                    if (!shopIdList.Contains(shopId)) {
                        shopIdList.Add(shopId);
                    }
                }
            }

            if (itemIdList.Count <= 0) {
                return dicShopIdToItemID;
            }

            if (shopIdList.Count <= 0) {
                return dicShopIdToItemID;
            }

            //店铺列表
            string strShopIds = DbUtil.ConnectValuesWithComma(shopIdList);
            // The IN list is built from int values only, so the query text holds nothing but
            // numbers and commas.
            IList<Entity> shopList = new Entity("sys_shop").FindByWhere(" id in (" + strShopIds + ")");
            if (shopList == null || shopList.Count <= 0) {
                return dicShopIdToItemID;
            }
            // The whole shop entity is kept because NeedMovPhoto needs it, not just the ID.
            Dictionary<int, Entity> dicShopIdToShop = new Dictionary<int, Entity>();
            for (int i = 0; i < shopList.Count; i++) {
                shopId = shopList[i].GetInt("id");
                dicShopIdToShop[shopId] = shopList[i];
                dicShopIdToName[shopId] = shopList[i].GetString("Name");
                // These two writes fill the caller's name and sysId maps for every shop found,
                // even shops that end up with no flagged items.
                dicShopIdToSysId[shopId] = shopList[i].GetInt("sysId");
            }

            string strItemId = DbUtil.ConnectValuesWithComma(itemIdList);
            // Items with no row in sp_itemContent are never checked and so are never reported.
            IList<EntityCustom> listItemContent = DbUtil.FindBySql("select [content],[itemId] from sp_itemContent where itemId in (" + strItemId + ")");
            if (listItemContent == null || listItemContent.Count <= 0) {
                return dicShopIdToItemID;
            }

            Entity shop = null;
            string itemContent = string.Empty;
            for (int i = 0; i < listItemContent.Count; i++) {
                itemId = listItemContent[i].GetInt("itemId");
                itemContent = listItemContent[i].GetString("content");
                // Every itemId in this result was put in itemIdToShopId, because the query filters
                // on the same list of IDs.
                shopId = itemIdToShopId[itemId];

                // Items whose shop was not found in sys_shop are skipped.
                if (!dicShopIdToShop.ContainsKey(shopId)) {
                    continue;
                }

                shop = dicShopIdToShop[shopId];

                // Example: item 10 (product_add, shop 7) and item 11 (product_update, shop 7).
                // Only item 10 is checked, and if it needs moving the result is {7: [10]}.
                if (itemIdToDataOperateCode.ContainsKey(itemId) && itemIdToDataOperateCode[itemId] && NeedMovPhoto(itemContent, shop)) {
                    List<int> itemIdList2 = null;
                    // Lists are created only when their first item is added, so every list in the
                    // result has at least one ID.
                    if (!dicShopIdToItemID.ContainsKey(shopId)) {
                        dicShopIdToItemID[shopId] = new List<int>();
                    }
                    itemIdList2 = dicShopIdToItemID[shopId];
                    itemIdList2.Add(itemId);
                }
            }
            return dicShopIdToItemID;
        }

        private bool NeedMovPhoto(string itemContent, Entity shop)
        {
            // The decision is delegated to CheckItemContentPic.NeedMovePhoto, which receives the
            // item's content text and its shop entity.
            return CheckItemContentPic.NeedMovePhoto(itemContent, shop);
        }

        /// <summary>
        /// 取消上传商品
        /// </summary>
        /// <param name="lstWaitDeleteWaitUploadData">数据</param>
        public void OnDeleteData(List<WaitUploadDataDTO> lstWaitDeleteWaitUploadData)
        {
            // Any exception from the delete is logged and swallowed, so the caller is not told
            // whether the rows were removed.
            try {
                this.service.DeleteData(lstWaitDeleteWaitUploadData);
            }
            catch (Exception ex) {
                ExceptionLog.WriteLog(ex);
            }
        }

        /// <summary>
        /// 查询上传数据
        /// </summary>
        /// <param name="uplaodTypeDTO">上传类型</param>
        /// <param name="lstShop">选择的店铺列表</param>
        /// <returns></returns>
        public IList<WaitUploadDataDTO> SelectUploadData(IList<UplaodTypeDTO> uplaodTypeDTO, IList<Entity> lstShop, List<int> listItemIds)
        {
            // The third argument is an empty string, so selection depends only on the upload types
            // and shops.
            IList<WaitUploadDataDTO> lstWaitUploadData = this.service.SelectNewItemUploadData(uplaodTypeDTO, lstShop, "");

            Dictionary<int, WaitUploadDataDTO> dicOfItemIdToDTO = new Dictionary<int, WaitUploadDataDTO>();
            Dictionary<string, WaitUploadDataDTO> dicOfUploadTaskDTO = new Dictionary<string, WaitUploadDataDTO>();
            Dictionary<int, int> dicOfHaveItemId = new Dictionary<int, int>();
            IList<WaitUploadDataDTO> resultList = new List<WaitUploadDataDTO>();

            foreach (WaitUploadDataDTO dto in lstWaitUploadData)
            {
                // The first row for each UploadEntityId is kept and later rows with the same ID
                // are dropped.
                if (!dicOfItemIdToDTO.ContainsKey(DataConvert.ToInt(dto.UploadEntityId)))
                {
                    dicOfItemIdToDTO.Add(DataConvert.ToInt(dto.UploadEntityId), dto);
                }
            }

            // Caller IDs are made distinct so each selected item is looked at once.
            foreach (int id in listItemIds) {
                if (!dicOfHaveItemId.ContainsKey(id)) {
                    dicOfHaveItemId.Add(id, id);
                }
            }

            // Only items that are both chosen by the caller and returned by the service go on,
            // keyed by OperateId and DataOperateCode; for example OperateId 42 with code
            // product_add gives "42_product_add".
            foreach (int key in dicOfHaveItemId.Keys) {
                if (dicOfItemIdToDTO.ContainsKey(key)) {
                    string str = dicOfItemIdToDTO[key].OperateId.ToString() + "_" + dicOfItemIdToDTO[key].DataOperateCode.ToString();
                    // Items that share a key collapse to the first one met, so each returned row
                    // stands for one task key.
                    if (!dicOfUploadTaskDTO.ContainsKey(str)) {
                        dicOfUploadTaskDTO.Add(str, dicOfItemIdToDTO[key]);
                    }
                    // Removing while looping is allowed here because the loop walks
                    // dicOfHaveItemId, not the map being changed.
                    dicOfItemIdToDTO.Remove(key);
                }
            }

            Dictionary<string, int> dicOfItemIdToTask = new Dictionary<string, int>();
            IList<int> listTaskId = new List<int>();
            string strKey;
            // All non-deleted task detail rows are loaded, except those with uploadState 3.
            IList<EntityCustom> taskList = DbUtil.FindBySql("select id,operateId,dataOperateCode,uploadState from sys_uploadTaskDetail where del=0 and uploadState!=" + 3);
            foreach (EntityCustom e in taskList) {
                strKey = e.GetInt("operateId").ToString() + "_" + e.GetString("dataOperateCode").ToString();
                if (!dicOfItemIdToTask.ContainsKey(strKey)) {
                    // The first row for each key wins. State 1 is stored as 0 so it is never
                    // reset, and any other state stores the detail id for a reset.
                    if (e.GetInt("uploadState") != 1) {
                        dicOfItemIdToTask.Add(strKey, e.GetInt("id"));
                    }
                    else {
                        dicOfItemIdToTask.Add(strKey, 0);
                    }
                }
            }

            // A key with no open task is returned so a new task can be created; a key that already
            // has one is not returned, and its stored id, if above 0, is queued for reset.
            foreach (string key in dicOfUploadTaskDTO.Keys) {
                if (!dicOfItemIdToTask.ContainsKey(key)) {
                    resultList.Add(dicOfUploadTaskDTO[key]);
                }
                else {
                    if (dicOfItemIdToTask[key] > 0) {
                        listTaskId.Add(dicOfItemIdToTask[key]);
                    }
                    dicOfItemIdToTask.Remove(key);
                }
            }

            if (listTaskId != null && listTaskId.Count > 0) {
                // The state update runs only when at least one existing task was found to reset.
                this.service.UpdateTaskStateToWaitUpload(listTaskId);
            }
            return resultList;
        }

        /// <summary>
        /// Both outputs are set first, so an unknown excCode returns an empty result list and a
        /// null exception.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "getdata_search") {
                // ExcText from the base class is shown as the current operation text while the
                // search runs.
                CurOpereateInfo = ExcText;
                IList<UplaodTypeDTO> uplaodTypeDTO = argArr[0] as IList<UplaodTypeDTO>; ;
                IList<Entity> lstShop = argArr[1] as IList<Entity>;
                // Arguments are positional: [0] upload types, [1] shops, [2] item ID string; a
                // wrong type gives null through the as cast.
                string strItemId = argArr[2] as string;

                // This calls the service's SelectUploadData with the item ID string, not this
                // controller's own SelectUploadData.
                IList<WaitUploadDataDTO> lstWaitUploadDataDto = this.service.SelectUploadData(uplaodTypeDTO, lstShop, strItemId);
                resultList.Add(lstWaitUploadDataDto);
            }
            else if (excCode == "save") {
                IList<WaitUploadDataDTO> list;
                list = argArr[0] as List<WaitUploadDataDTO>;
                // SaveTasks fills resultList with the rows that failed and sets ex when there are
                // any.
                SaveTasks(list, out ex, out resultList);
            }
            else if (excCode == "checkData") {
                IList<int> itemIdList = argArr[0] as IList<int>;
                IList<int> amazoninItemIdList = argArr[1] as IList<int>;
                // argArr[0] holds the first set of item IDs, argArr[1] the second set, and
                // argArr[2] a per-item text map that CheckAmazonItemData passes on as
                // keyWordsValue.
                Dictionary<int, string> markedPhotoSpaceNameDic = argArr[2] as Dictionary<int, string>;

                Dictionary<int, int> shopDic = new Dictionary<int, int>();
                Dictionary<int, Entity> itemDic = new Dictionary<int, Entity>();
                Dictionary<int, string> itemContentDic = new Dictionary<int, string>();
                Dictionary<int, Dictionary<int, string>> dicPicIndexAndFullPath = new Dictionary<int, Dictionary<int, string>>();

                // Each data load is skipped for an empty ID list, and the empty dictionaries made
                // above make the matching check loop run zero times.
                if (itemIdList.Count > 0) {
                    this.service.GetItemData(itemIdList, out itemDic, out itemContentDic, out dicPicIndexAndFullPath, out shopDic);
                }

                Dictionary<int, int> amazonShopDic = new Dictionary<int, int>();
                Dictionary<int, Entity> amazonItemDic = new Dictionary<int, Entity>();
                Dictionary<int, Entity> amazonsp_itemDic = new Dictionary<int, Entity>();
                Dictionary<int, string> amazonItemContenDic = new Dictionary<int, string>();
                Dictionary<int, Entity> amazonItemWarrantyDic = new Dictionary<int, Entity>();
                Dictionary<int, Entity> amazonItemWarningsDic = new Dictionary<int, Entity>();
                Dictionary<int, Entity> amazonItemKeyWordsDic = new Dictionary<int, Entity>();
                Dictionary<int, Dictionary<int, string>> amazonDicPicIndexAndFullPath = new Dictionary<int, Dictionary<int, string>>();

                if (amazoninItemIdList.Count > 0) {
                    this.service.GetAmazonItemData(amazoninItemIdList, out amazonsp_itemDic, out amazonItemContenDic, 
                        out amazonItemDic, out amazonItemWarrantyDic, out amazonItemWarningsDic, out amazonItemKeyWordsDic, out amazonDicPicIndexAndFullPath, out amazonShopDic);
                }

                // The progress total counts both kinds of items, and both kinds are checked here.
                int classCount = itemDic.Count + amazonsp_itemDic.Count;
                // The two checks share one progress bar. With 3 items in the first set and 2 in
                // the second, MaxProgress is 5: the first pass moves CurProgress from 0 to 3, and
                // the second moves it from 3 to 5, labelled 4 and 5.
                Dictionary<int, int> resultMap = CheckItemData(classCount, itemDic, itemContentDic, dicPicIndexAndFullPath, shopDic);
                Dictionary<int, int> amazonResultMap = CheckAmazonItemData(itemDic.Count, classCount, markedPhotoSpaceNameDic, amazonsp_itemDic, amazonItemContenDic,
                    amazonItemDic, amazonItemWarrantyDic, amazonItemWarningsDic, amazonItemKeyWordsDic, amazonDicPicIndexAndFullPath, amazonShopDic);
                // On a key that appears in both results, the first check's entry is kept.
                foreach (KeyValuePair<int, int> pair in amazonResultMap) {
                    if (!resultMap.ContainsKey(pair.Key)) {
                        resultMap.Add(pair.Key, pair.Value);
                    }
                }
                // The map holds the IDs of items whose check returned an empty string, each stored
                // as both key and value.
                resultList.Add(resultMap);
            }
        }

        private Dictionary<int, int> CheckItemData(int count, Dictionary<int, Entity> itemDic, Dictionary<int, string> itemContentDic,
                Dictionary<int, Dictionary<int, string>> dicPicIndexAndFullPath,Dictionary<int, int> shopDic)
        {
            // An item is added to the map only when its checker returns an empty string; every
            // other item is left out.
            Dictionary<int, int> resultMap = new Dictionary<int, int>();
            int index = 0;
            // CurProgress is reset to 0 here, so this method must run before CheckAmazonItemData,
            // which continues from an offset.
            MaxProgress = count;
            string str = "共有需要检测 " + count + " 个新增或编辑商品," + Environment.NewLine;
            CurProgress = 0;
            foreach (int key in itemDic.Keys) {
                index++;
                CurOpereateInfo = str + "正在检测第 " + index + " 个商品";
                Entity item = itemDic[key];
                int shopId = item.GetInt("shopId");
                // sysId stays 0 when the item's shop is not in shopDic, and that 0 is then passed
                // to the checker factory.
                int sysId = 0;
                if (shopDic.ContainsKey(shopId)) {
                    sysId = shopDic[shopId];
                }
                string strItemContent = "";
                if (itemContentDic.ContainsKey(key)) {
                    strItemContent = itemContentDic[key];
                }

                // An empty picture map is passed when the item has none, so CheckAll always gets a
                // non-null map.
                Dictionary<int, string> dicOfPicIndexToFullPath = new Dictionary<int, string>();
                if (dicPicIndexAndFullPath.ContainsKey(key)) {
                    dicOfPicIndexToFullPath = dicPicIndexAndFullPath[key];
                }

                Common.ICheckProduct checkProduct = Common.CheckProductFactory.GetCheckProduct(sysId);
                // When the factory returns no checker for a sysId, the item is left out of the
                // result, but progress still advances.
                if (checkProduct != null) {
                    // A comma is passed as the separator argument.
                    string strResult = checkProduct.CheckAll(item, dicOfPicIndexToFullPath, strItemContent, ",");
                    if (string.IsNullOrEmpty(strResult)) {
                        if (!resultMap.ContainsKey(key)) {
                            resultMap.Add(key, key);
                        }
                    }
                }

                // Progress goes up once for every item, whether it passed or not.
                CurProgress += 1;
            }
            return resultMap;
        }

        private Dictionary<int, int> CheckAmazonItemData(int index, int count, Dictionary<int, string> amazonDic,
                Dictionary<int, Entity> amazonsp_itemDic, Dictionary<int, string> amazonItemContenDic, Dictionary<int, Entity> amazonItemDic,
                Dictionary<int, Entity> amazonItemWarrantyDic, Dictionary<int, Entity> amazonItemWarningsDic, Dictionary<int, Entity> amazonItemKeyWordsDic,
                Dictionary<int, Dictionary<int, string>> amazonDicPicIndexAndFullPath, Dictionary<int, int> amazonShopDic)
        {
            Dictionary<int, int> resultMap = new Dictionary<int, int>();
            // index is the number of items already handled by CheckItemData, so numbering
            // continues from there.
            MaxProgress = count;
            string str = "共有需要检测 " + count + " 个新增或编辑商品," + Environment.NewLine;
            // Progress starts at the offset instead of 0, so the bar does not jump back between
            // the two passes.
            CurProgress = index;
            foreach (int key in amazonsp_itemDic.Keys)
            {
                index++;
                CurOpereateInfo = str + "正在检测第 " + index + " 个商品";
                Entity amazonItem = amazonsp_itemDic[key];
                int shopId = amazonItem.GetInt("shopId");
                int sysId = 0;
                if (amazonShopDic.ContainsKey(shopId))
                {
                    sysId = amazonShopDic[shopId];
                }
                string strItemContent = "";
                if (amazonItemContenDic.ContainsKey(key))
                {
                    strItemContent = amazonItemContenDic[key];
                }

                Dictionary<int, string> dicOfPicIndexToFullPath = new Dictionary<int, string>();
                if (amazonDicPicIndexAndFullPath.ContainsKey(key))
                {
                    dicOfPicIndexToFullPath = amazonDicPicIndexAndFullPath[key];
                }
                
                string keyWordsValue = string.Empty;
                // The per-item text comes from the map passed in as argArr[2]; items without an
                // entry get an empty string.
                if (amazonDic.ContainsKey(key))
                {
                    keyWordsValue = amazonDic[key];
                }

                // Each related entity is looked up by the same item key and stays null when
                // absent, and CheckAll is then given null for it.
                Entity sp_amazonContainer = null;
                if (amazonItemDic.ContainsKey(key)) {
                    sp_amazonContainer= amazonItemDic[key];
                }

                Entity sp_amazonContainer_warranty = null;
                if (amazonItemWarrantyDic.ContainsKey(key)) {
                    sp_amazonContainer_warranty = amazonItemWarrantyDic[key];
                }

                Entity sp_amazonContainer_warnings = null;
                if (amazonItemWarningsDic.ContainsKey(key)) {
                    sp_amazonContainer_warnings = amazonItemWarningsDic[key];
                }

                Entity sp_amazonContainer_keywords = null;
                if (amazonItemKeyWordsDic.ContainsKey(key))
                {
                    sp_amazonContainer_keywords = amazonItemKeyWordsDic[key];
                }

                // A new checker is made for every item, with no factory and no sysId lookup,
                // unlike CheckItemData.
                Common.CheckProductOfAmazon checkProductOfAmazon = new Common.CheckProductOfAmazon();
                string strResult = checkProductOfAmazon.CheckAll(amazonItem, sp_amazonContainer, sp_amazonContainer_warranty,
                    sp_amazonContainer_warnings, sp_amazonContainer_keywords, dicOfPicIndexToFullPath, strItemContent, keyWordsValue, ",");
                // As in CheckItemData, only an empty result string counts as a pass.
                if (string.IsNullOrEmpty(strResult))
                {
                    if (!resultMap.ContainsKey(key))
                    {
                        resultMap.Add(key, key);
                    }
                }

                CurProgress += 1;
            }
            return resultMap;
        }

        private void SaveTasks(IList<WaitUploadDataDTO> listWaitUploadDataDTO, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            // One helper is shared by every per-row transaction and by the final grouped save.
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            int index = 0;
            int count = listWaitUploadDataDTO.Count;
            string str = "共有" + count + "条上传任务需要创建," + Environment.NewLine;
            BaseService baseService = new BaseService();
            // The shop list maps each shop ID to its sysId and name; the first entry for a
            // repeated ID wins.
            IList<Entity> shopList = baseService.GetShopList();
            Dictionary<int, int> dicShopIdToSysId = new Dictionary<int, int>();
            Dictionary<int, string> dicShopIdToName = new Dictionary<int, string>();
            foreach (Entity entity in shopList) {
                if (!dicShopIdToSysId.ContainsKey(entity.GetInt("id"))) {
                    dicShopIdToSysId.Add(entity.GetInt("id"), entity.GetInt("sysId"));
                    dicShopIdToName.Add(entity.GetInt("id"), entity.GetString("name"));
                }
            }

            //保存【卓越】的上传商品和订单发货
            Dictionary<int, IList<AmazonUploadTaskDTO>> amazonUploadTaskInfo = new Dictionary<int, IList<AmazonUploadTaskDTO>>();
            foreach (WaitUploadDataDTO uploadData in listWaitUploadDataDTO) {
                // Rows whose shop is not in the list are skipped silently: they are not saved, not
                // counted as failures and do not advance progress.
                if (!dicShopIdToSysId.ContainsKey(uploadData.ShopId)) {
                    continue;
                }

                //只有【卓越】店铺才做处理
                if (dicShopIdToSysId[uploadData.ShopId] == 5) {
                    // Each shop holds a list of task DTOs with at most one per Type, so later rows
                    // join the matching DTO instead of creating a new one.
                    if (amazonUploadTaskInfo.ContainsKey(uploadData.ShopId)) {
                        //卓越商品上传
                        if (uploadData.ContentType == 1) {
                            IList<AmazonUploadTaskDTO> amazonUploadTaskList = amazonUploadTaskInfo[uploadData.ShopId];
                            bool isHaveItemUploadTask = false;
                            foreach (AmazonUploadTaskDTO dto in amazonUploadTaskList) {
                                if (dto.Type == "商品") {
                                    isHaveItemUploadTask = true;
                                    IList<WaitUploadDataDTO> amazonItemUploadTaskList0 = dto.amazonUploadTaskList;
                                    if (amazonItemUploadTaskList0 != null) {
                                        amazonItemUploadTaskList0.Add(uploadData);
                                    }
                                    else {
                                        IList<WaitUploadDataDTO> amazonUploadDataList = new List<WaitUploadDataDTO>();
                                        amazonUploadDataList.Add(uploadData);
                                        dto.amazonUploadTaskList = amazonUploadDataList;
                                    }
                                }
                            }
                            if (!isHaveItemUploadTask) {
                                AmazonUploadTaskDTO amazonUploadTask = new AmazonUploadTaskDTO();
                                amazonUploadTask.ShopId = uploadData.ShopId;
                                if (uploadData.ContentType == 1) {
                                    amazonUploadTask.Type = "商品";
                                }
                                amazonUploadTask.ContentType = uploadData.ContentType;
                                // The timestamp is taken when the shop's product task is first
                                // created, not when later rows join it.
                                amazonUploadTask.DataName = "卓越商品上传 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                amazonUploadTask.OperateName = "卓越商品上传";
                                if (dicShopIdToName.ContainsKey(uploadData.ShopId)) {
                                    amazonUploadTask.ShopName = dicShopIdToName[uploadData.ShopId];
                                }
                                IList<WaitUploadDataDTO> amazonUploadDataList1 = new List<WaitUploadDataDTO>();
                                amazonUploadDataList1.Add(uploadData);
                                amazonUploadTask.amazonUploadTaskList = amazonUploadDataList1;
                                amazonUploadTaskList.Add(amazonUploadTask);
                            }
                        }
                        //订单发货
                        else if (uploadData.ContentType == 2) {
                            //订单处理
                            IList<AmazonUploadTaskDTO> amazonOrderHandleTaskList = amazonUploadTaskInfo[uploadData.ShopId];
                            bool isHaveOrderHandleTask = false;
                            foreach (AmazonUploadTaskDTO dto in amazonOrderHandleTaskList) {
                                if (dto.Type == "订单") {
                                    isHaveOrderHandleTask = true;
                                    IList<WaitUploadDataDTO> amazonOrderHandleTaskList0 = dto.amazonUploadTaskList;
                                    if (amazonOrderHandleTaskList0 != null) {
                                        amazonOrderHandleTaskList0.Add(uploadData);
                                    }
                                    else {
                                        IList<WaitUploadDataDTO> amazonOrderUploadDataList = new List<WaitUploadDataDTO>();
                                        amazonOrderUploadDataList.Add(uploadData);
                                        dto.amazonUploadTaskList = amazonOrderUploadDataList;
                                    }
                                }
                            }
                            if (!isHaveOrderHandleTask) {
                                AmazonUploadTaskDTO amazonOrderHandleTask = new AmazonUploadTaskDTO();
                                amazonOrderHandleTask.ShopId = uploadData.ShopId;
                                if (uploadData.ContentType == 2) {
                                    amazonOrderHandleTask.Type = "订单";
                                }
                                amazonOrderHandleTask.ContentType = uploadData.ContentType;
                                amazonOrderHandleTask.DataName = "订单发货";
                                amazonOrderHandleTask.OperateName = "发货";
                                if (dicShopIdToName.ContainsKey(uploadData.ShopId)) {
                                    amazonOrderHandleTask.ShopName = dicShopIdToName[uploadData.ShopId];
                                }
                                IList<WaitUploadDataDTO> amazonOrderUploadDataList1 = new List<WaitUploadDataDTO>();
                                amazonOrderUploadDataList1.Add(uploadData);
                                amazonOrderHandleTask.amazonUploadTaskList = amazonOrderUploadDataList1;
                                amazonOrderHandleTaskList.Add(amazonOrderHandleTask);
                            }
                        }
                    }
                    else {
                        // The first row for a shop creates its list; a ContentType other than 1 or
                        // 2 still creates a DTO, but with no Type or names set.
                        AmazonUploadTaskDTO amazonUploadTask = new AmazonUploadTaskDTO();
                        amazonUploadTask.ShopId = uploadData.ShopId;
                        amazonUploadTask.ContentType = uploadData.ContentType;
                        if (uploadData.ContentType == 1) {
                            amazonUploadTask.Type = "商品";
                            amazonUploadTask.DataName = "卓越商品上传 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            amazonUploadTask.OperateName = "卓越商品上传";
                        }
                        else if (uploadData.ContentType == 2) {
                            amazonUploadTask.Type = "订单";
                            amazonUploadTask.DataName = "订单发货";
                            amazonUploadTask.OperateName = "发货";
                        }
                       if (dicShopIdToName.ContainsKey(uploadData.ShopId)) {
                            amazonUploadTask.ShopName = dicShopIdToName[uploadData.ShopId];
                        }
                        IList<WaitUploadDataDTO> amazonUploadDataList1 = new List<WaitUploadDataDTO>();
                        amazonUploadDataList1.Add(uploadData);
                        amazonUploadTask.amazonUploadTaskList = amazonUploadDataList1;
                        IList<AmazonUploadTaskDTO> amazonUploadTaskList1 = new List<AmazonUploadTaskDTO>();
                        amazonUploadTaskList1.Add(amazonUploadTask);
                        amazonUploadTaskInfo.Add(uploadData.ShopId, amazonUploadTaskList1);
                    }
                }
                else {
                    // The label number comes from CurProgress, which only advances for rows saved
                    // one at a time, so grouped rows are not counted in the numbering.
                    index = CurProgress + 1;
                    CurOpereateInfo = str + "正在创建第" + index + "条上传任务";
                    try {
                        // Each row gets its own transaction, so a failing row is rolled back alone
                        // while earlier rows stay committed.
                        helper.BeginTransaction();                        
                        this.service.SaveTask(helper, uploadData);
                        helper.Commit();
                    }
                    catch (Exception e) {
                        helper.Rollback();
                        // A failed row is handed back to the caller through resultList, and its
                        // exception is logged.
                        resultList.Add(uploadData);
                        ExceptionLog.WriteLog(e);
                    }

                    CurProgress += 1;
                }
            }
            // The grouped rows are saved in one call with no try block around it, so an exception
            // here leaves SaveTasks; the call is also made when the dictionary is empty.
            this.service.SaveTask(helper, amazonUploadTaskInfo);
            if (resultList.Count > 0) {
                // The message gives the number of failed rows and reaches the caller through the
                // ex out parameter.
                ex = new Exception("共有" + resultList.Count + "条上传任务未创建成功");
            }
        }
    }
}
