/*
 * Carries out the batch actions of the product-organizing list: querying, saving custom
 * categories, soft or hard deletion, restoring, on-shelf and off-shelf changes, and pasting
 * products. Long-running actions enter through ExcFactInProgessBar, which uses a string code to
 * pick a handler and unpacks its arguments by position. Each handler sets MaxProgress, then
 * advances CurProgress and CurOpereateInfo once per product, and returns how many products failed.
 * Hard deletions can also gather the picture-space images referenced in the product description.
 * Those are removed afterwards with one HTTP POST whose failures are only logged.
 */
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.Client.ViewContract;
using NetShop.OperateUtil;
using NetShop.OperateUtil.CommonService;
using CommonUtil;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.IO;
using System.Text.RegularExpressions;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 商品整理——拼单界面
    /// </summary>
    public class PinjuProductListController : BaseController
    {
        /// <summary>
        /// Handles the product queries, category saves, deletions, restores and state changes.
        /// </summary>
        private ProductListService productListService;
        //商品Service
        private NetShop.OperateUtil.CommonService.MoveProductService moveProductService;

        /// <summary>
        /// Finds each img tag in a description, in any case, including bare forms such as
        /// &lt;img&gt; and &lt;img/&gt;.
        /// </summary>
        private string imgPatern = "(\\<img[^\\>]+\\>)|(<img(.|\\s)>)|(<img>)|(<img/>)";
        /// <summary>
        /// Captures the first quoted src value, single or double quotes, into the named group url.
        /// </summary>
        private string srcPatern = "<img[\\s\\S]*src=\\s*((\"(?<url>[^\"]*)\")|('(?<url>[^']*)'))";
        /// <summary>
        /// Used in GetContenPicture only as a filter: a tag is processed only if it has a src
        /// attribute, quoted or not.
        /// </summary>
        private string strRight = @"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>";
        /// <summary>
        /// Both services are created once per controller and shared by all the batch handlers.
        /// </summary>
        public PinjuProductListController()
        {
            productListService = new NetShop.Client.Service.ProductListService();
            moveProductService = new NetShop.OperateUtil.CommonService.MoveProductService();
        }

        /// <summary>
        /// Each code expects a fixed argument layout. For example, SaveItemSort takes (string type,
        /// List&lt;int&gt; ids, boxed int shopId, Dictionary&lt;int,string&gt;). A value passed
        /// with the wrong type becomes null through as, or throws at the (int) and enum casts. An
        /// unknown code leaves resultList empty. GetPrdInfo adds a DataTable. Every other code adds
        /// one boxed int, the count of failed products.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            //excCode为GetPrdInfo时，执行通过自定义条件查询商品信息操作
            if (excCode == "GetPrdInfo")
            {
                ProductListQuery productListQuery = argArr[0] as ProductListQuery;
                DataTable dt = GetPrdInfo(productListQuery);
                resultList.Add(dt as object);
            }
            //excCode为SaveItemSort时，执行将商品自定义分类类型保存到数据库的操作
            if (excCode == "SaveItemSort")
            {
                //保存商品类型
                string type = argArr[0] as string;
                List<int> lstPrdIds = argArr[1] as List<int>;
                int shopId = (int)argArr[2];
                Dictionary<int, string> dicShopSortIdAndName = argArr[3] as Dictionary<int, string>;

                //保存失败的数量
                int resultCount = SaveShopSort(type, lstPrdIds, shopId, dicShopSortIdAndName);
                resultList.Add(resultCount as object);
            }
            //excCode为DelItemInfo时，执行DeleteItemData（根据条件和ProductId列表进行删除）
            if (excCode == "DelItemInfo")
            {
                List<int> lstPrdIds = argArr[0] as List<int>;
                string isUpload = argArr[1] as string;
                // The enum value decides the deletion mode in DeleteItemData: hard deletion for
                // the deleted state, logical deletion for any other.
                NodeProductStateEnum nodeProductStateEnum = (NodeProductStateEnum)argArr[2];

                // Converted with DataConvert.ToBoolean and not cast, so the caller need not pass a
                // boxed bool.
                bool isDeleteContentPic = DataConvert.ToBoolean(argArr[3]);
                int resultCount = DeleteItemData(lstPrdIds, isUpload, nodeProductStateEnum, isDeleteContentPic);
                resultList.Add(resultCount as object);
            }
            //excCode为DelItemListOver，执行删除已删除状态商品
            if (excCode == "DelItemListOver")
            {
                int shopId = (int)argArr[0];
                bool isDeleteContentPic = DataConvert.ToBoolean(argArr[1]);
                int resultCount = DeleteItemListOverTree(shopId, isDeleteContentPic);
                resultList.Add(resultCount as object);
            }
            //excCode为RecItemList，执行还原商品功能
            if (excCode == "RecItemList")
            {
                List<int> lstPrdIds = argArr[0] as List<int>;
                int resultCount = RecItemList(lstPrdIds);
                resultList.Add(resultCount as object);
            }
            //excCode为EnlistItem，上下架&移动商品
            if (excCode == "EnlistItem")
            {
                List<int> lstPrdIds = argArr[0] as List<int>;
                ListOperationEnum listOperationEnum = (ListOperationEnum)argArr[1];
                int resultCount = SaveOnSell(lstPrdIds, listOperationEnum);
                resultList.Add(resultCount as object);
            }
            //excCode为PastProduct,执行粘贴商品
            if (excCode == "PastProduct")
            {
                IList<ProductCopyInfoDTO> listDTO = argArr[0] as IList<ProductCopyInfoDTO>;
                // Converted with DataConvert.ToInt and not cast, like the two flags that follow.
                int toShopId = DataConvert.ToInt(argArr[1]);
                bool isTmp = DataConvert.ToBoolean(argArr[2]);
                bool isPasttoTmp = DataConvert.ToBoolean(argArr[3]);
                int resultCount = PastProduct(listDTO, toShopId, isTmp, isPasttoTmp);
                resultList.Add(resultCount as object);
            }
        }
        /// <summary>
        /// 根据查询条件获取满足条件得商品
        /// </summary>
        /// <param name="productListQuery"></param>
        /// <returns></returns>
        private DataTable GetPrdInfo(ProductListQuery productListQuery)
        {
            return productListService.GetPrdInfo(productListQuery);
        }

        /// <summary>
        /// The chosen categories are joined once into comma lists and then saved for each product.
        /// Example: {3:"A",5:"B"} gives ids "3,5" and names "A,B". If key -1 appears, the ids
        /// become null and so do the names, as they also do for an empty dictionary. Returns the
        /// number of products whose save returned false.
        /// </summary>
        private int SaveShopSort(string type, List<int> lstPrdIds, int shopId, Dictionary<int, string> dicShopSortIdAndName)
        {
            //商品整理保存出错情况，默认失败数量为0
            int errCount = 0;
            int curNum = 0;
            //设置进度条最大值为选中商品数量
            int maxLen = lstPrdIds.Count;
            MaxProgress = maxLen;//商品数量为进度条最大值

            string progressInfo = "共有" + maxLen + "个商品的自定义分类需要保存," + System.Environment.NewLine;

            //设置进度条当前值为0
            CurProgress = 0;
            bool prdFlag = true;
            string SpShopSortId = null;
            string SpShopSortName = null;
            // Hitting -1 drops any ids already joined and stops, so -1 anywhere means no category
            // id is saved.
            foreach (int Id in dicShopSortIdAndName.Keys)
            {
                if (Id == -1)
                {
                    SpShopSortId = null;
                    break;
                }
                if (string.IsNullOrEmpty(SpShopSortId))
                {
                    SpShopSortId = Id.ToString();
                }
                else
                {
                    SpShopSortId += "," + Id.ToString();
                }
            }
            // Names are joined for every entry, -1 included. The check below then drops them when
            // there are no ids.
            foreach (string name in dicShopSortIdAndName.Values)
            {
                if (string.IsNullOrEmpty(SpShopSortName))
                {
                    SpShopSortName = name;
                }
                else
                {
                    SpShopSortName += "," + name;
                }
            }
            if (string.IsNullOrEmpty(SpShopSortId))
            {
                SpShopSortName = null;
            }
            foreach (int prdId in lstPrdIds)
            {
                curNum++;
                CurOpereateInfo = progressInfo + "正在保存第" + curNum + "个商品的自定义分类";
                // The joined strings and the original dictionary are both passed, so the service
                // gets the ids in both forms.
                prdFlag = productListService.SaveShopSort(type, prdId, shopId, SpShopSortId, SpShopSortName, dicShopSortIdAndName);

                if (!prdFlag)
                {
                    errCount++;
                }
                //进度条加1
                CurProgress++;
            }
            return errCount;
        }
        /// <summary>
        /// 删除选中商品
        /// </summary>
        /// <param name="lstPrdIds">选中商品集合</param>
        /// <param name="isUpload">是否上传</param>        
        /// <returns>错误个数</returns>
        private int DeleteItemData(List<int> lstPrdIds, string isUpload, NodeProductStateEnum nodeProductStateEnum, bool isDeleteContentPic)
        {
            IList<string> lisPic = new List<string>();
            //商品整理删除出错情况，默认失败数量为0
            int errCount = 0;
            int curNum = 0;
            //设置进度条最大值为选中商品数量
            int maxLen = lstPrdIds.Count;
            MaxProgress = maxLen;//商品数量为进度条最大值

            string progressInfo = "共有" + maxLen + "个商品需要删除," + System.Environment.NewLine;

            //设置进度条当前值为0
            CurProgress = 0;
            bool prdFlag = true;
            IList<string> lisTmp;
            foreach (int prdId in lstPrdIds)
            {
                //将进度条设置为正在删第几个商品
                curNum++;
                CurOpereateInfo = progressInfo + "正在删除第" + curNum + "个商品";
                // Hard-delete branch for products already in the deleted state.
                if (nodeProductStateEnum == NodeProductStateEnum.已删除)//【数据库操作：删除商品(彻底)：包括删掉所有相关的表】
                {
                    lisTmp = new List<string>();
                    if (isDeleteContentPic)
                    {
                        // The description is read before the delete, while the product row still
                        // exists.
                        GetContenPicture(prdId, ref lisTmp);
                    }
                    prdFlag = productListService.DeleteItemListOver(prdId);
                    // Pictures from a failed delete are discarded, so images that are still
                    // referenced are not removed.
                    if (prdFlag)
                    {
                        foreach (string strPic in lisTmp)
                        {
                            lisPic.Add(strPic);
                        }
                    }
                }
                else//【数据库操作：删除商品（逻辑删除，设置为已删除状态）】
                {
                    // Logical deletions add nothing to lisPic. In that mode the call after the
                    // loop gets an empty list and sends no request.
                    prdFlag = productListService.DeleteItemList(prdId, isUpload);
                }

                if (!prdFlag)
                {
                    errCount++;
                }
                //进度条加1
                CurProgress++;
            }
            if (isDeleteContentPic)
            {
                CurOpereateInfo = progressInfo + "正在删除图片空间的图片";
                DeletePictureByWebService(lisPic);
            }
            return errCount;
        }
        /// <summary>
        /// 获取内容中引用的图片空间的图片
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lisPic"></param>
        private void GetContenPicture(int id, ref IList<string> lisPic)
        {
            string strContent = productListService.GetContentByItemId(id);
            MatchCollection mc = Regex.Matches(strContent, imgPatern, RegexOptions.IgnoreCase);

            for (int i = 0; i < mc.Count; i++)
            {
                string strValue = mc[i].Groups[0].Value;
                MatchCollection match = Regex.Matches(strValue, strRight, RegexOptions.IgnoreCase);
                if (match.Count > 0)
                {
                    MatchCollection matchs = Regex.Matches(strValue, srcPatern, RegexOptions.IgnoreCase);
                    if (matchs.Count > 0)
                    {
                        // Only the first src match in the tag is used, HTML-decoded so entities
                        // such as &amp; become plain characters.
                        string strSrc = HttpUtility.HtmlDecode(matchs[0].Groups["url"].Value);
                        // Only the host part of the configured picture-space URL is compared, so
                        // scheme and path differences do not matter.
                        string urlPerfix = !string.IsNullOrEmpty(WebServiceFactory.PhotoSpaceUrl) ? new Uri(WebServiceFactory.PhotoSpaceUrl).Host : "";
                        if (strSrc.Contains(urlPerfix))
                        {
                            // Split always yields at least one element, so the last segment is the
                            // whole src when it has no '/'.
                            string[] arrtmp = strSrc.Split('/');
                            if (arrtmp.Length > 0)
                            {
                                lisPic.Add(arrtmp[arrtmp.Length - 1]);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 删除图片空间的图片
        /// </summary>
        /// <param name="listPic"></param>
        private void DeletePictureByWebService(IList<string> listPic)
        {
            // The endpoint comes from the SvrUrl section of the AppConfig settings under the key
            // DeletePicService.
            string service = CommonUtil.AppConfig.GetConfig("AppConfig", "SvrUrl", "DeletePicService");
            string picRealName = string.Empty;

            if (listPic.Count > 0)
            {
                foreach (string str in listPic)
                {
                    picRealName = picRealName + str + "|";
                }
                picRealName = picRealName.TrimEnd('|');
                #region 调用图片空间要删除商品的接口
                try
                {
                    string poststr = "seq=" + LoginOnLine.CurLoginUser.Sequence + "&picRealName=" + picRealName;
                    // The body is ASCII-encoded, so any non-ASCII character in a picture name is
                    // not sent as written.
                    byte[] postdata = System.Text.Encoding.ASCII.GetBytes(poststr);
                    System.Net.HttpWebRequest webRequest = CommonUtil.UrlUtil.GetHttpWebRequest(service);
                    webRequest.Method = "post";
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength has to be set before GetRequestStream, so the body is built in
                    // full first.
                    webRequest.ContentLength = postdata.Length;

                    using (Stream writeStream = webRequest.GetRequestStream())
                    {
                        writeStream.Write(postdata, 0, postdata.Length);
                    }

                    using (System.Net.WebResponse webResponse = webRequest.GetResponse())
                    {
                        Stream stream = webResponse.GetResponseStream();
                        StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                        string str = sr.ReadToEnd();
                        sr.Close();
                        stream.Close();
                        webResponse.Close();
                        //解析xml对象
                        System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                        // The reply must be XML, or LoadXml throws into the catch below.
                        xmlDocument.LoadXml(str);
                        System.Xml.XmlNode errorCode = xmlDocument.SelectSingleNode("//errorCode");
                        System.Xml.XmlNode errorMsg = xmlDocument.SelectSingleNode("//errorMsg");
                        int errorCodeValue = DataConvert.ToInt(errorCode.InnerText);
                    }
                }
                catch (Exception exception)
                {
                    CommonUtil.Log.WriteLog(exception.Message);
                }
                #endregion
            }
        }

        /// <summary>
        /// 删除所有已删除的商品
        /// </summary>
        /// <returns></returns>
        private int DeleteItemListOverTree(int shopId, bool isDeleteContentPic)
        {
            IList<string> lisPic = new List<string>();
            //商品整理删除出错情况，默认失败数量为0
            int errCount = 0;
            int curNum = 0;
            // The progress maximum comes from this list, so an empty shop gives 0 and no
            // deletions.
            IList<int> lsi = productListService.GetLstPrdIds(shopId);//取要删除的商品列表
            //设置进度条最大值为选中商品数量
            int maxLen = lsi.Count;
            MaxProgress = maxLen;//商品数量为进度条最大值

            string progressInfo = "共有" + maxLen + "个已删除商品需要彻底删除," + System.Environment.NewLine;

            //设置进度条当前值为0
            CurProgress = 0;
            bool prdFlag = true;

            IList<string> lisTmp;

            foreach (int prdId in lsi)
            {
                //将进度条设置为正在删第几个商品
                curNum++;
                CurOpereateInfo = progressInfo + "正在彻底删除第" + curNum + "个已删除商品";

                lisTmp = new List<string>();
                //【数据库操作：删除商品(彻底)：包括删掉所有相关的表】
                if (isDeleteContentPic)
                {
                    GetContenPicture(prdId, ref lisTmp);
                }
                // This calls the service's DeleteItemListOverTree, not the DeleteItemListOver used
                // by DeleteItemData.
                prdFlag = productListService.DeleteItemListOverTree(prdId);

                if (prdFlag)
                {
                    foreach (string strPic in lisTmp)
                    {
                        lisPic.Add(strPic);
                    }
                }
                else
                {
                    errCount++;
                }
                //进度条加1
                CurProgress++;
            }
            if (isDeleteContentPic)
            {
                CurOpereateInfo = progressInfo + "正在删除图片空间的图片";
                string service = CommonUtil.AppConfig.GetConfig("AppConfig", "SvrUrl", "DeletePicService");
                DeletePictureByWebService(lisPic);
            }

            return errCount;
        }
        /// <summary>
        /// 还原商品
        /// </summary>
        /// <param name="lstPrdIds">要还原的商品集合</param>
        /// <returns>还原失败个数</returns>
        private int RecItemList(List<int> lstPrdIds)
        {
            //商品整理还原操作失败数，初始为0
            int errCount = 0;
            //当前执行的条数，初始为0
            int curNum = 0;
            //设置进度条最大值为选中商品数量
            int maxLen = lstPrdIds.Count;
            MaxProgress = maxLen;//进度条最大值为商品数量
            string progressInfo = "共有" + maxLen + "个商品需要还原," + System.Environment.NewLine;
            //设置进度条当前值为0
            CurProgress = 0;
            bool prdFlag = true;
            foreach (int prdId in lstPrdIds)
            {
                //将进度条设置为正在还原第几个商品
                curNum++;
                CurOpereateInfo = progressInfo + "正在还原第" + curNum + "个商品";
                //【数据库操作：还原商品】
                prdFlag = productListService.RecItemList(prdId);

                if (!prdFlag)
                {
                    errCount++;
                }
                //进度条加1
                CurProgress++;
            }
            return errCount;
        }
        /// <summary>
        /// 上线商品（橱柜界面）
        /// </summary>
        /// <param name="lstPrdIds">选中的商品列表</param>
        /// <param name="listOperationEnum">橱柜界面操作类型，上架，入库，库中草稿，下架，出售中，正在出售，重新销售，草稿箱</param>
        /// <returns>操作失败个数</returns>
        private int SaveOnSell(List<int> lstPrdIds, ListOperationEnum listOperationEnum)
        {
            //上线商品操作失败数，初始为0
            int errCount = 0;
            //当前执行的条数，初始为0
            int curNum = 0;
            //设置进度条最大值为选中商品数量
            int maxLen = lstPrdIds.Count;
            MaxProgress = maxLen;//进度条最大值为商品数量
            string opType = string.Empty;
            // 其他 has no code of its own, so a generic label is used instead of
            // ListOperationGetter.
            if (listOperationEnum == ListOperationEnum.其他)
            {
                opType = "处理";
            }
            else
            {
                // For every other operation the label comes from ListOperationGetter.
                opType = ListOperationGetter.GetListOperationCode(listOperationEnum);
            }
            string progressInfo = "共有" + maxLen + "个商品需要" + opType + "," + System.Environment.NewLine;
            //设置进度条当前值为0
            CurProgress = 0;
            bool prdFlag = true;
            foreach (int prdId in lstPrdIds)
            {
                //将进度条设置为处理第几个商品
                curNum++;
                CurOpereateInfo = progressInfo + "正在" + opType + "第" + curNum + "个商品";
                //【数据库操作：保存商品的上下架状态】
                prdFlag = productListService.SaveOnSell(prdId, listOperationEnum);

                if (!prdFlag)
                {
                    errCount++;
                }
                //进度条加1
                CurProgress++;
            }
            return errCount;
        }
        #region 右键菜单功能
        /// <summary>
        /// 根据商品id集合获取选中商品的信息
        /// </summary>
        /// <param name="lstPrdIds"></param>
        /// <returns></returns>
        public Dictionary<int, DataUtil.Entity> GetSelectedPrdInfo(List<int> lstPrdIds, int sysId)
        {
            return productListService.GetSelectedPrdInfo(lstPrdIds, sysId);
        }
        /// <summary>
        /// 获取商品页面url
        /// </summary>
        /// <param name="sysId"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public string GetUrl(int sysId, string itemId)
        {
            return productListService.GetUrl(sysId, itemId);
        }
        /// <summary>
        /// 粘贴商品
        /// </summary>
        /// <param name="listDTO">要粘贴的商品信息集合</param>
        /// <param name="toShopId">要粘贴到的店铺</param>
        /// <param name="isTmp">是否是草稿箱</param>
        /// <param name="isPasttoTmp">是否是粘贴为模板</param>
        public int PastProduct(IList<ProductCopyInfoDTO> listDTO, int toShopId, bool isTmp, bool isPasttoTmp)
        {
            int errCount = 0;
            //当前执行的条数，初始为0
            int curNum = 0;
            //设置进度条最大值为选中商品数量
            int maxLen = listDTO.Count;
            MaxProgress = maxLen;//进度条最大值为商品数量
            string str = string.Empty;
            // isPasttoTmp changes only the label here; its real effect depends on
            // MoveProductService.
            if (isPasttoTmp)
            {
                str = "商品模板";
            }
            else
            {
                str = "商品";
            }
            string progressInfo = "共有" + maxLen + "个" + str + "需要粘贴," + System.Environment.NewLine;
            //设置进度条当前值为0
            CurProgress = 0;
            bool prdFlag = true;
            foreach (ProductCopyInfoDTO ent in listDTO)
            {
                //将进度条设置为粘贴第几个商品
                curNum++;
                CurOpereateInfo = progressInfo + "正在粘贴第" + curNum + "个" + str;
                //【数据库操作：粘贴商品】
                prdFlag = moveProductService.PastProduct(ent.SpItemId, toShopId, isTmp, isPasttoTmp);

                if (!prdFlag)
                {
                    errCount++;
                }
                //进度条加1
                CurProgress++;
            }
            return errCount;
        }
        #endregion
        /// <summary>
        /// 获得商品整理增加自定义属性列的内容
        /// </summary>
        /// <returns></returns>
        public DataTable GetSelectSortColunms(string controlName, string fileName, ref int gridViewId)
        {
            // gridViewId is passed by ref, so the service can hand back the grid id together with
            // the column table.
            return productListService.GetSelectSortColunms(controlName, fileName, ref gridViewId);
        }
        /// <summary>
        /// 根据商品的itemId更新商品描述
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="itemContent"></param>
        /// <returns></returns>
        public bool SaveItemContent(int itemId, string itemContent)
        {
            // Returns the service's result for the save unchanged.
            return productListService.SaveItemContent(itemId, itemContent);
        }
    }
}
