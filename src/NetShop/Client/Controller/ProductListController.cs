/*
 * Backs the product list screen. Most public methods pass straight through to ProductListService,
 * while the overridden ExcFactInProgessBar runs batch jobs chosen by a string code, unpacking
 * positional arguments from an object array and putting each result in resultList. The batch jobs
 * (saving custom sorts, moving to or removing from the recycle bin, restoring, changing sale
 * status, pasting) loop over item ids, call a service once per item, count failures and update the
 * base class progress state MaxProgress, CurProgress and CurOpereateInfo. The delete jobs can also
 * gather picture file names from item content and send them to a picture deletion web service in
 * one request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.Common;
using NetShop.OperateUtil;
using NetShop.OperateUtil.CommonService;
using System.Web;
using System.Xml;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
namespace NetShop.Client.Controller
{
    public class ProductListController : BaseController
    {
        private ProductListService productListService;
        /// <summary>
        /// Used only by PastProduct; every other service call goes to productListService.
        /// </summary>
        private MoveProductService moveProductService;
        public ProductListController()
        {
            this.productListService = new ProductListService();
            moveProductService = new MoveProductService();
        }
        public int GetkcItemId(int itemid)
        {
            return productListService.GetkcItemId(itemid);
        }

        public IList<Entity> GetAssociatedPrds(int itemid, string code)
        {
            return productListService.GetAssociatedPrds(itemid,code);
        }
        public Entity GetItem(int itemid)
        {
            return productListService.GetItem(itemid);
        }
        public void UpdateItemsKcInfo(IDbHelper dbHelper, Entity curItem, Entity newRelativeItem)
        {
            productListService.UpdateItemsKcInfo(dbHelper, curItem, newRelativeItem);
        }
        public IList<EntityCustom> SearchAssociatedPrds(int currentItemId, int currentSortId,int currentSysId,int currentShopId,int selectedShopId, string searchName, string searchCode)
        {
            return productListService.SearchAssociatedPrds(currentItemId, currentSortId,currentSysId,currentShopId,selectedShopId, searchName, searchCode);
        }
        /// <summary>
        /// 当前店铺下有效商品的数量
        /// </summary>
        /// <returns></returns>
        public DataTable OnGetGoodsCountInfo(int shopId,int sysId)
        {
            return productListService.GetGoodsCountInfo(shopId, sysId);
        }
        #region "各方法实现"
        /// <summary>
        /// Each excCode is tested by its own if, but the codes differ, so at most one branch runs;
        /// an unknown code leaves resultList empty. ex is always left null: exceptions thrown
        /// inside a branch, such as an InvalidCastException from unboxing a wrongly typed argument,
        /// propagate to the caller instead. Every job except UpdateProperty adds exactly one value.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "GetPrdInfo")
            {
                // Expects argArr[0] to be a ProductListQuery; the single result is the DataTable.
                ProductListQuery productListQuery = argArr[0] as ProductListQuery;
                DataTable dt = GetPrdInfo(productListQuery);
                resultList.Add(dt);
            }
            if (excCode == "SaveItemSort")
            {
                // Argument order: sort type string, item id list, boxed int shop id, then a
                // dictionary of sort id to name; the result is the failure count.
                string type = argArr[0] as string;
                List<int> lstPrdIds = argArr[1] as List<int>;
                int shopId = (int)argArr[2];
                Dictionary<int, string> dicShopSortIdAndName = argArr[3] as Dictionary<int, string>;
                int failCount = SaveShopSort(type, lstPrdIds, shopId, dicShopSortIdAndName);
                resultList.Add(failCount);
            }
            if (excCode == "DelItemInfo")
            {
                // Argument order: item ids, isUpload string, a NodeProductStateEnum that picks
                // permanent deletion versus recycle bin, and the picture deletion flag.
                List<int> lstPrdIds = argArr[0] as List<int>;
                string isUpload = argArr[1] as string;
                NodeProductStateEnum nodeProductStateEnum = (NodeProductStateEnum)argArr[2];
                bool isDeleteContentPic = DataConvert.ToBoolean(argArr[3]);
                int failCount = DeleteItemData(lstPrdIds, isUpload, nodeProductStateEnum, isDeleteContentPic);
                resultList.Add(failCount);
            }
            if (excCode == "DelItemListOver")
            {
                // Only the shop id and picture flag are passed; the ids to delete are fetched from
                // the service inside DeleteItemListOverTree.
                int shopId = (int)argArr[0];
                bool isDeleteContentPic = DataConvert.ToBoolean(argArr[1]);
                int failCount = DeleteItemListOverTree(shopId, isDeleteContentPic);
                resultList.Add(failCount);
            }
            if (excCode == "RecItemList")
            {
                List<int> lstPrdIds = argArr[0] as List<int>;
                int failCount = RecItemList(lstPrdIds);
                resultList.Add(failCount);
            }
            if (excCode == "EnlistItem")
            {
                List<int> lstPrdIds = argArr[0] as List<int>;
                ListOperationEnum listOperationEnum = (ListOperationEnum)argArr[1];

                int failCount = SaveOnSell(lstPrdIds, listOperationEnum);
                resultList.Add(failCount);
            }
            if (excCode == "PastProduct")
            {
                // Argument order: copy DTO list, target shop id, isTmp, then isPasttoTmp; the last
                // one also decides whether the progress text says template or product.
                IList<ProductCopyInfoDTO> listDTO = argArr[0] as IList<ProductCopyInfoDTO>;
                int toShopId = DataConvert.ToInt(argArr[1]);
                bool isTmp = DataConvert.ToBoolean(argArr[2]);
                bool isPasttoTmp= DataConvert.ToBoolean(argArr[3]);
                int failCount = PastProduct(listDTO, toShopId, isTmp,isPasttoTmp);
                resultList.Add(failCount);
            }

            if (excCode == "UpdateProperty")
            {
                int sysid = (int)argArr[0];
                // Re-downloads properties for the given sysid; nothing is added to resultList, so
                // callers get an empty list for this code.
                PropertyAndValueUpdater updater = new PropertyAndValueUpdater();
                updater.ReDownProperty(sysid);

            }
        }

        
      
        /// <summary>
        /// 获取商品列表 中的价格，重量和库存列表
        /// </summary>
        /// <returns></returns>
        private DataTable GetPrdInfo(ProductListQuery productListQuery)
        {
            return productListService.GetPrdInfo(productListQuery);
        }
        /// <summary>
        /// 保存自定义分类
        /// </summary>
        private int SaveShopSort(string type, List<int> lstPrdIds, int shopId, Dictionary<int, string> dicShopSortIdAndName)
        {
            //返回失败数量
            int failCount = 0;
            //循环数
            int curFor = 0;
            int itemCount = lstPrdIds.Count;

            // MaxProgress is the item count, and CurProgress advances once per item whether or not
            // the save succeeded, so the bar always reaches the end; e.g. 5 ids with 2 failures
            // finish at CurProgress 5 and return 2. The other batch methods below follow the same
            // pattern.
            MaxProgress = itemCount;
            string headInfo = "共有" + itemCount + "个商品的自定义分类需要保存," + Environment.NewLine;
            CurProgress = 0;
            bool isSuc = true;

            string sortIds = null;
            // A key of -1 clears any ids gathered so far and stops the loop, so sortIds ends null;
            // e.g. {3: "A", -1: "none"} yields null. An empty dictionary also yields null.
            foreach (int key in dicShopSortIdAndName.Keys)
            {
                if (key == -1)
                {
                    sortIds = null;
                    break;
                }
                else
                {
                    if (string.IsNullOrEmpty(sortIds))
                    {
                        sortIds = key.ToString();
                    }
                    else
                    {
                        sortIds = sortIds + "," + key.ToString(); ;
                    }
                }
            }
            string sortNames = null;
            // Dictionary returns Values in the same order as Keys, so names line up position by
            // position with the ids built above.
            foreach (string name in dicShopSortIdAndName.Values)
            {
                if (string.IsNullOrEmpty(sortNames))
                {
                    sortNames = name;
                }
                else
                {
                    sortNames = sortNames + "," + name;
                }

            }
            // Names are dropped whenever no ids were built, including the -1 case where the name
            // loop still ran over every entry.
            if (string.IsNullOrEmpty(sortIds))
            {
                sortNames = null;
            }

            foreach (int itemId in lstPrdIds)
            {
                curFor = curFor + 1;
                CurOpereateInfo = headInfo + "正在保存第" + curFor + "个商品的自定义分类";
                isSuc = productListService.SaveShopSort(type, itemId, shopId, sortIds,sortNames, dicShopSortIdAndName);
                if (!isSuc)
                {
                    failCount = failCount + 1;
                }
                CurProgress = CurProgress + 1;
            }

            return failCount;
        }
		/// <summary>
        /// 将商品丢入回收站
        /// </summary>
        private int DeleteItemData(List<int> lstPrdIds, string isUpload, NodeProductStateEnum nodeProductStateEnum, bool isDeleteContentPic)
        {
            IList<string> saveImageList = new List<string>();
			//返回失败数量
            int failCount = 0;
            //循环数
            int curFor = 0;
            int itemCount = lstPrdIds.Count;

            MaxProgress = itemCount;
            string headInfo = "共有" + itemCount + "个商品需要删除," + Environment.NewLine;
            CurProgress = 0;
            bool isSuc = true;
            foreach (int itemId in lstPrdIds)
            {
                curFor = curFor + 1;
                CurOpereateInfo = headInfo + "正在删除第" + curFor + "个商品";
                if (nodeProductStateEnum == NodeProductStateEnum.OnRecycleBin)
                {
                    //彻底删除
                    IList<string> tmpPicList = new List<string>();
                    if (isDeleteContentPic)
                    {
                        // Content is read before the delete call; its names join the batch list
                        // only if the delete succeeds, so pictures of items that failed to delete
                        // are not sent for removal.
                        GetContenPicture(itemId, ref tmpPicList);
                    }
                    isSuc = productListService.DeleteItemListOver(itemId);
                    if (isSuc)
                    {
                        foreach (string pic in tmpPicList)
                        {
                            saveImageList.Add(pic);
                        }
                    }
                }
                else
                {
                    //丢入回收站
                    isSuc = productListService.DeleteItemList(itemId, isUpload);
                }
                if (!isSuc)
                {
                    failCount = failCount + 1;
                }
                CurProgress = CurProgress + 1;
            }
            // All collected names go in one request after the loop rather than one per item.
            if (isDeleteContentPic)
            {
                CurOpereateInfo = headInfo + "正在删除图片空间的图片";
                DeletePictureByWebService(saveImageList);
            }
            return failCount;
        }
        /// <summary>
        /// Matches whole img tags, including a bare &lt;img&gt; or &lt;img/&gt;.
        /// </summary>
        string imgPatern = "(\\<img[^\\>]+\\>)|(<img(.|\\s)>)|(<img>)|(<img/>)";
        /// <summary>
        /// Extracts a quoted src value, in double or single quotes, into the url group; an unquoted
        /// src does not match.
        /// </summary>
        string srcPatern = @"<img[\s\S]*src=\s*((""(?<url>[^""]*)"")|('(?<url>[^']*)'))";

        /// <summary>
        /// Accepts an img tag that has a src attribute, quoted or not; used as a filter before
        /// srcPatern.
        /// </summary>
        string strRight = "<img\\b[^<>]*?\\bsrc[\\s\\t\\r\\n]*=[\\s\\t\\r\\n]*[\"']?[\\s\\t\\r\\n]*(?<imgUrl>[^\\s\\t\\r\\n\"'<>]*)[^<>]*?/?[\\s\\t\\r\\n]*>";
        /// <summary>
        /// Appends to lisPic the file names of images in the item's content whose url contains the
        /// photo space host. Each img tag must pass strRight and then srcPatern; the url is
        /// HTML-decoded and its last '/' segment kept, e.g. .../pics/abc.jpg gives abc.jpg. The
        /// content string must not be null, since Regex.Matches throws on null input.
        /// </summary>
        private void GetContenPicture(int id, ref IList<string> lisPic)
        {
            string strContent = productListService.GetContentByItemId(id);
            MatchCollection mc = Regex.Matches(strContent, imgPatern, RegexOptions.IgnoreCase);
            for (int i = 0; i < mc.Count; i++)
            {
                string imgstr = mc[i].Groups[0].Value;
                string content;

                MatchCollection imgcontentmatch = Regex.Matches(imgstr, strRight, RegexOptions.IgnoreCase);
                if (imgcontentmatch.Count > 0)
                {
                    //非正规的img的格式，进行过滤，并进行正则表达式的替换
                    MatchCollection smc = Regex.Matches(imgstr, srcPatern,
                            RegexOptions.IgnoreCase);
                    if (smc.Count > 0)
                    {
                        content = HttpUtility.HtmlDecode(smc[0].Groups["url"].Value);
                        string siteHost = !string.IsNullOrEmpty(NetShop.OperateUtil.WebServiceFactory.PhotoSpaceUrl) ? new Uri(NetShop.OperateUtil.WebServiceFactory.PhotoSpaceUrl).Host : "";
                        if (content.Contains(siteHost))
                        {
                            // A url ending in '/' yields an empty last segment, which is still
                            // added.
                            string[] pn = content.Split('/');
                            if (pn.Length > 0)
                            {
                                lisPic.Add(pn[pn.Length - 1]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the names with '|', e.g. abc.jpg and d.png become abc.jpg|d.png, and posts them as
        /// a form body to the configured DeletePicService url. Does nothing when the list is empty.
        /// Any exception from the request, the XML parsing or a missing errorCode node is caught
        /// and only its message logged, so a failed picture deletion never changes the callers'
        /// failure counts.
        /// </summary>
        private void DeletePictureByWebService(IList<string> listPic)
        {
            string webserviceUrl = AppConfig.GetConfig("AppConfig", "SvrUrl", "DeletePicService");
            string picNames = string.Empty;
            if (listPic.Count > 0)
            {
                foreach (string pic in listPic)
                {
                    picNames = picNames + pic + "|";
                }
                picNames = picNames.TrimEnd('|');

                try
                {
                    string rawData = null;
                    string respJson = string.Empty;
                    // Form body with two fields: the logged-in user's Sequence and the '|'-joined
                    // names.
                    rawData = "seq=" + LoginOnLine.CurLoginUser.Sequence + "&picRealName=" + picNames;
                    //根据编码方式将讲参数转化成二进制数据
                    Byte[] byteRequest = Encoding.ASCII.GetBytes(rawData);

                    HttpWebRequest request = UrlUtil.GetHttpWebRequest(webserviceUrl);
                    request.Method = "post";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = byteRequest.Length;
                    // The body must be written and its stream closed before GetResponse sends the
                    // request.
                    using (Stream tStream = request.GetRequestStream())
                    {
                        tStream.Write(byteRequest, 0, byteRequest.Length);
                    }
                    using (WebResponse response = request.GetResponse())
                    {
                        Stream rStream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(rStream, Encoding.UTF8);
                        respJson = reader.ReadToEnd();
                        reader.Close();
                        rStream.Close();
                        response.Close();
                        XmlDocument xml = new XmlDocument();
                        // With XmlResolver set to null the parser does not fetch external
                        // resources, such as DTDs, referenced by the response.
                        xml.XmlResolver = null;
                        // The response is read as UTF-8 and must be XML containing an errorCode
                        // element.
                        xml.LoadXml(respJson);
                        XmlNode errorCodeNode = xml.SelectSingleNode("//errorCode");
                        XmlNode errorMsgNode = xml.SelectSingleNode("//errorMsg");
                        int errorCode = DataConvert.ToInt(errorCodeNode.InnerText);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog(ex.Message);
                }
            }
        }

        /// <summary>
        /// 彻底删除,批量删除回收站中的选定的所有商品
        /// </summary>
        private int DeleteItemListOverTree(int shopId, bool isDeleteContentPic)
        {
            IList<string> saveImageList = new List<string>();
            //返回失败数量
            int failCount = 0;
            //循环数
            int curFor = 0;
            IList<int> itemList = productListService.GetLstPrdIds(shopId);
            // The count is taken after fetching, so progress reflects the service's list; an empty
            // list skips the loop and returns 0.
            int itemCount = itemList.Count;
            MaxProgress = itemCount;
            string headInfo = "共有" + itemCount + "个已删除商品需要彻底删除," + Environment.NewLine;
            CurProgress = 0;
            bool isSuc = true;
            foreach (int itemId in itemList)
            {
                curFor = curFor + 1;
                CurOpereateInfo = headInfo + "正在彻底删除第" + curFor + "个已删除商品";
                IList<string> tmpPicList = new List<string>();
                if (isDeleteContentPic)
                {
                    GetContenPicture(itemId,ref tmpPicList);
                }
                isSuc = productListService.DeleteItemListOverTree(itemId);
                if (isSuc)
                {
                    foreach (string pic in tmpPicList)
                    {
                        saveImageList.Add(pic);
                    }
                }
                else
                {
                    failCount = failCount + 1;
                }
                CurProgress = CurProgress + 1;
            }
            if (isDeleteContentPic)
            {
                CurOpereateInfo = headInfo + "正在删除图片空间的图片";
                string webserviceUrl = AppConfig.GetConfig("AppConfig", "SvrUrl", "DeletePicService");

                DeletePictureByWebService(saveImageList);
            }
            return failCount;
        }

        /// <summary>
        /// 将商品从回收站还原
        /// </summary>
        private int RecItemList(List<int> lstPrdIds)
        {
            //返回失败数量
            int failCount = 0;
            //循环数
            int curFor = 0;
            int itemCount = lstPrdIds.Count;

            MaxProgress = itemCount;
            string headInfo = "共有" + itemCount + "个商品需要还原," + Environment.NewLine;
            CurProgress = 0;
            bool isSuc = true;
            foreach (int itemId in lstPrdIds)
            {
                curFor = curFor + 1;
                CurOpereateInfo = headInfo + "正在还原第" + curFor + "个商品";
                isSuc = productListService.RecItemList(itemId);
                if (!isSuc)
                {
					failCount = failCount + 1;
                }
                CurProgress = CurProgress + 1;
            }
            return failCount;
        }

        /// <summary>
        /// 批量处理 上架、下架、放入草藾中 的选定的所有商品
        /// </summary>
        private int SaveOnSell(List<int> lstPrdIds, ListOperationEnum listOperationEnum)
        {
            //返回失败数量
            int failCount = 0;
            //循环数
            int curFor = 0;
            int itemCount = lstPrdIds.Count;

            MaxProgress = itemCount;
            string operationStr = string.Empty;
            // operationStr only feeds the progress text; 不处理 gets the generic label 处理, every
            // other value the code from ListOperationGetter. The service still receives the enum
            // itself, including 不处理.
            if (listOperationEnum == ListOperationEnum.不处理)
            {
                operationStr = "处理";
            }
            else
            {
                operationStr = ListOperationGetter.GetListOperationCode(listOperationEnum);
            }
            string headInfo = "共有" + itemCount + "个商品需要" + operationStr + "," + Environment.NewLine;
            CurProgress = 0;
            bool isSuc = true;
            foreach (int itemId in lstPrdIds)
            {
                curFor = curFor + 1;
                CurOpereateInfo = headInfo + "正在" + operationStr + "第" + curFor + "个商品";
                isSuc = productListService.SaveOnSell(itemId, listOperationEnum);
                if (!isSuc)
                {
					failCount = failCount + 1;
                }
                CurProgress = CurProgress + 1;
            }
            return failCount;
        }

        /// <summary>
        /// 获取选中的这批商品的（itemId，spItemId，shopId，性质，Url，ListingCurrency）
        /// </summary>
        public Dictionary<int, Entity> GetSelectedPrdInfo(List<int> lstPrdIds, int sysId)
        {
            return productListService.GetSelectedPrdInfo(lstPrdIds, sysId);
        }

        public string GetUrl(int sysId, string itemId)
        {
            return productListService.GetUrl(sysId, itemId);
        }

        /// <summary>
        /// 粘贴商品
        /// </summary>
        public int PastProduct(IList<ProductCopyInfoDTO> listDTO, int toShopId, bool isTmp,bool isPasttoTmp)
        {
            //返回失败数量
            int failCount = 0;
            //循环数
            int curFor = 0;
            int itemCount = listDTO.Count;

            MaxProgress = itemCount;
            string ItemType = string.Empty;
            if (isPasttoTmp)
            {
                ItemType = "商品模板";
            }
            else
            {
                ItemType = "商品";
            }
            string headInfo = "共有" + itemCount + "个" + ItemType + "需要粘贴," + Environment.NewLine;
            CurProgress = 0;
            bool isSuc = true;
            foreach (ProductCopyInfoDTO dto in listDTO)
            {
                curFor = curFor + 1;
                CurOpereateInfo = headInfo + "正在粘贴第" + curFor + "个" + ItemType;

                isSuc = moveProductService.PastProduct(dto.SpItemId, toShopId, isTmp,isPasttoTmp);
                if (!isSuc)
                {
                    failCount = failCount + 1;
                }
                CurProgress = CurProgress + 1;
            }
            return failCount;
        }
        
        /// <summary>
        /// gridViewId is passed by ref, so a value set by the service reaches the caller.
        /// </summary>
        public DataTable GetSelectSortColunms(string controlName, string fileName, ref int gridViewId)
        {
            return productListService.GetSelectSortColunms(controlName, fileName, ref gridViewId);
        }

        public bool SaveItemContent(int itemId, string itemContent)
        {
            return productListService.SaveItemContent(itemId, itemContent);
        }
        /// <summary>
        /// 子产品编号
        /// </summary>
        /// <param name="parentid"></param>
        /// <returns></returns>
        public IList<string> GetChildItemID(int parentid)
        {
            IList<string> result = new List<string>();

            IList<int> list = productListService.GetChildItemID(parentid);
            if (list != null)
            {
                foreach (int id in list)
                {
                    result.Add(id.ToString());
                }
            }
            return result;
        }
        /// <summary>
        /// 获取产品食品安全许可信息
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemid"></param>
        /// <returns></returns>
        public Entity GetFoodSecurity(bool isTmp, int itemid)
        {
            return productListService.GetFoodSecurity(isTmp, itemid);
        }
        /// <summary>
        /// 如果上架和下架,采集层关联价格模板获取数据(上架使用)
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="listOperationEnum"></param>
        /// <returns></returns>
        public IList<Entity> GetQQItemIdsList(int parentId, ListOperationEnum listOperationEnum)
        {
            return productListService.GetQQItemIdsList(parentId,listOperationEnum);
        }
        /// <summary>
        /// 采集层获取关联价格模板数据
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public IList<Entity> GetQQItemIdsList(int parentId)
        {
            return productListService.GetQQItemIdsList(parentId);
        }
        #endregion


       
    }
}
