/*
 * Backs an Amazon product list screen. It reads, deletes, restores, pastes and copies products
 * through AmazonProductListService and MoveProductService, and queries the Amazon Marketplace Web
 * Service Products API for ASINs and small images. Long batch jobs enter through
 * ExcFactInProgessBar, which picks the job by a code string, unpacks its arguments from an object
 * array and puts the job's result into resultList. Each batch loop sets MaxProgress to its item
 * count and zeroes CurProgress, then rewrites CurOpereateInfo for each item and increments
 * CurProgress after it, so a progress bar driven by the base controller can follow along. Both
 * Amazon helpers build their credentials from the sys_Shop row owned by the logged-in user.
 */
using CommonUtil;
using NetShop.Client;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShop.OperateUtil.CommonService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
namespace NetShop.Client.Controller
{
    public class AmazonProductListController : BaseController
    {
        private AmazonProductListService amazonProductListService;
        private MoveProductService moveProductService;
        /// <summary>
        /// Shared by DoCompetitivePricingForSKU and DoneMatchingProduc to send the Amazon requests.
        /// </summary>
        private NetShop.Amazon.AmazonGetProductData amazonGetProductData = new NetShop.Amazon.AmazonGetProductData();
        public AmazonProductListController()
        {
            this.amazonProductListService = new AmazonProductListService();
            this.moveProductService = new MoveProductService();
        }
        /// <summary>
        /// Returns the queried rows plus any parent rows they point to that the query left out. It
        /// loops over a copy because rows are imported into the original during the loop, and it
        /// keys the original on id so that Rows.Contains can look up a parent by id. Example: rows
        /// 5 and 6 both have parentid 3 and row 3 is absent. Row 5 triggers a fetch and import of
        /// row 3, and row 6 then finds 3 already present and fetches nothing.
        /// </summary>
        public DataTable GetPrdInfo(ProductListQuery productListQuery)
        {
            DataTable dataTable = this.amazonProductListService.GetPrdInfo(productListQuery);
            DataTable dataTable2 = dataTable.Copy();
            dataTable.CaseSensitive = true;
            dataTable.PrimaryKey = new DataColumn[]
			{
				dataTable.Columns["id"]
			};
            foreach (DataRow dataRow in dataTable2.Rows)
            {
                // A parentid of zero or below marks a top-level row that needs no parent.
                int num = DataConvert.ToInt(dataRow["parentid"]);
                if (num > 0 && !dataTable.Rows.Contains(num))
                {
                    DataTable dataTable3 = dataTable.Clone();
                    // Fetches the parent by its id, passing an empty query object.
                    dataTable3 = this.amazonProductListService.GetPrdDataBySql("id=" + num, new ProductListQuery(), false);
                    foreach (DataRow dataRow2 in dataTable3.Rows)
                    {
                        dataTable.ImportRow(dataRow2);
                    }
                }
            }
            return dataTable;
        }
        public Dictionary<int, DataUtil.EntityCustom> GetSelectedPrdInfo(List<int> lstPrdIds, int sysId)
        {
            return this.amazonProductListService.GetSelectedPrdInfo(lstPrdIds, sysId);
        }
        /// <summary>
        /// Dispatches a batch job by excCode, and the layout of argArr depends on the code. Each
        /// recognised code adds one item to resultList, and an unknown code leaves the list empty
        /// with ex null. Only SaveAsProduct reports an exception through ex, and it also adds that
        /// same exception, or null, to resultList.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "GetPrdInfo")
            {
                ProductListQuery productListQuery = argArr[0] as ProductListQuery;
                DataTable value = this.GetPrdInfo(productListQuery);
                resultList.Add(value);
            }
            if (excCode == "DelItemInfo")
            {
                List<int> list = argArr[0] as List<int>;
                string isUpload = argArr[1] as string;
                // This is an unboxing cast, so argArr[2] must hold a boxed value of this enum or
                // of its underlying type, and null throws.
                NodeProductStateEnum nodeProductStateEnum = (NodeProductStateEnum)argArr[2];
                int value2 = this.DeleteItemData(list, isUpload, nodeProductStateEnum);
                resultList.Add(value2);
            }
            if (excCode == "SaveAsProduct")
            {
                // If either argument is missing, the job ends with an empty resultList and ex
                // null.
                if (argArr[0] == null || argArr[1] == null)
                {
                    return;
                }
                List<int> lstItemIds = argArr[0] as List<int>;
                // Unlike the DataConvert calls in other branches, this unboxing cast requires
                // argArr[1] to be a boxed int.
                int shopId = (int)argArr[1];
                ex = this.CopyProToTmp(lstItemIds, shopId);
                resultList.Add(ex);
            }
            if (excCode == "RecItemList")
            {
                List<int> list2 = argArr[0] as List<int>;
                int value3 = this.RecItemList(list2);
                resultList.Add(value3);
            }
            if (excCode == "PastProduct")
            {
                IList<ProductCopyInfoDTO> listDTO = argArr[0] as IList<ProductCopyInfoDTO>;
                int toShopId = DataConvert.ToInt(argArr[1]);
                bool isTmp = DataConvert.ToBoolean(argArr[2]);
                bool isPasttoTmp = DataConvert.ToBoolean(argArr[3]);
                int value4 = this.PastProduct(listDTO, toShopId, isTmp, isPasttoTmp);
                resultList.Add(value4);
            }
            if (excCode == "CheckPicOfAmazon")
            {
                List<List<string>> codeListSum = argArr[0] as List<List<string>>;
                int shopId2 = DataConvert.ToInt(argArr[1]);
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                // The out parameter replaces the dictionary created above, so the instance added
                // to resultList is the one the method filled.
                this.CheckPicOfAmazon(codeListSum, shopId2, out dictionary);
                resultList.Add(dictionary);
            }
            if (excCode == "UpdateASIN")
            {
                IList<DataUtil.Entity> entSpItemList = argArr[0] as IList<DataUtil.Entity>;
                int shopId3 = DataConvert.ToInt(argArr[1]);
                Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
                this.GetResultData(entSpItemList, shopId3, out dictionary2);
                resultList.Add(dictionary2);
            }
        }
        /// <summary>
        /// Looks up each item's ASIN one code at a time and collects code-to-ASIN pairs for the
        /// caller to save. An item is left out of the dictionary when none of its results carries a
        /// marketplace ASIN. Two items with the same code make Dictionary.Add throw
        /// ArgumentException, which ends the whole job.
        /// </summary>
        private void GetResultData(IList<DataUtil.Entity> entSpItemList, int shopId, out Dictionary<string, string> dicCodeAndASIN)
        {
            dicCodeAndASIN = new Dictionary<string, string>();
            int num = 0;
            int count = entSpItemList.Count;
            this.MaxProgress = count;
            string text = "共有" + count + "个商品需要更新," + Environment.NewLine;
            this.CurProgress = 0;
            for (int i = 0; i < entSpItemList.Count; i++)
            {
                num++;
                this.CurOpereateInfo = text + "正在更新第" + num + "个商品";
                List<MarketplaceWebServiceProducts.Model.GetCompetitivePricingForSKUResult> list = this.DoCompetitivePricingForSKU(entSpItemList[i].GetString("code"), shopId);
                using (List<MarketplaceWebServiceProducts.Model.GetCompetitivePricingForSKUResult>.Enumerator enumerator = list.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        MarketplaceWebServiceProducts.Model.GetCompetitivePricingForSKUResult current = enumerator.Current;
                        if (current.IsSetProduct())
                        {
                            MarketplaceWebServiceProducts.Model.Product product = current.Product;
                            if (product.IsSetIdentifiers() && product.Identifiers.IsSetMarketplaceASIN())
                            {
                                dicCodeAndASIN.Add(entSpItemList[i].GetString("code"), product.Identifiers.MarketplaceASIN.ASIN);
                                // Stops at the first result that has an ASIN, so each code gets at
                                // most one entry.
                                break;
                            }
                        }
                    }
                }
                this.CurProgress++;
            }
        }
        /// <summary>
        /// Sends a competitive-pricing-by-seller-SKU request that holds only this one code for the
        /// given shop. The shop row must have isDelete=0 and belong to the current user, and the
        /// token built from it supplies the marketplace and seller ids.
        /// </summary>
        private List<MarketplaceWebServiceProducts.Model.GetCompetitivePricingForSKUResult> DoCompetitivePricingForSKU(string code, int shopId)
        {
            // Single quotes in the user name are doubled so it stays inside the SQL string
            // literal, and a null user name becomes empty.
            DataUtil.Entity firstByWhere = new DataUtil.Entity("sys_Shop").GetFirstByWhere(string.Format("isDelete=0 and sszgUserName = '{0}' and id = {1}", (LoginOnLine.CurLoginUser.UserName ?? string.Empty).Replace("'", "''"), shopId));
            NetShop.Amazon.AmazonToken amazonToken = NetShop.Synch.AmazonTokenBuilderFactory.BuilderAmazonToken(firstByWhere);
            MarketplaceWebServiceProducts.Model.GetCompetitivePricingForSKURequest getCompetitivePricingForSKURequest = new MarketplaceWebServiceProducts.Model.GetCompetitivePricingForSKURequest();
            getCompetitivePricingForSKURequest.MarketplaceId = amazonToken.MarketplaceId;
            getCompetitivePricingForSKURequest.SellerId = amazonToken.MerchantId;
            List<string> list = new List<string>();
            list.Add(code);
            MarketplaceWebServiceProducts.Model.SellerSKUListType sellerSKUListType = new MarketplaceWebServiceProducts.Model.SellerSKUListType();
            sellerSKUListType.SellerSKU = list;
            getCompetitivePricingForSKURequest.SellerSKUList = sellerSKUListType;
            List<MarketplaceWebServiceProducts.Model.GetCompetitivePricingForSKUResult> result = null;
            result = this.amazonGetProductData.GetCompetitivePricingForSKU(getCompetitivePricingForSKURequest, amazonToken);
            return result;
        }
        /// <summary>
        /// Sends each inner list of codeListSum as one ASIN batch and maps every returned ASIN to
        /// its small image URL, or to an empty string when the product has none. Progress counts
        /// batches, not ASINs. A null or empty response skips its batch and results without an ASIN
        /// are dropped. An ASIN returned twice, in one batch or across batches, makes
        /// Dictionary.Add throw.
        /// </summary>
        private void CheckPicOfAmazon(List<List<string>> codeListSum, int shopId, out Dictionary<string, string> dicasinAndUrl)
        {
            dicasinAndUrl = new Dictionary<string, string>();
            int num = 0;
            int count = codeListSum.Count;
            this.MaxProgress = count;
            string text = "共有" + count + "组商品需要检测," + Environment.NewLine;
            this.CurProgress = 0;
            for (int i = 0; i < codeListSum.Count; i++)
            {
                num++;
                this.CurOpereateInfo = text + "正在检测第" + num + "组商品";
                List<string> codeList = codeListSum[i];
                List<MarketplaceWebServiceProducts.Model.GetMatchingProductResult> list = this.DoneMatchingProduc(codeList, shopId);
                if (list != null && list.Count > 0)
                {
                    foreach (MarketplaceWebServiceProducts.Model.GetMatchingProductResult current in list)
                    {
                        string url = string.Empty;
                        string key = string.Empty;
                        if (current.IsSetProduct())
                        {
                            MarketplaceWebServiceProducts.Model.Product product = current.Product;
                            if (product.IsSetAttributeSets() && product.AttributeSets.IsSetItemAttributes() && product.AttributeSets.ItemAttributes.SmallImage != null)
                            {
                                url = product.AttributeSets.ItemAttributes.SmallImage.URL;
                                // This specific image URL is blanked so the caller treats it the
                                // same as a product with no image.
                                if (url == "http://g-ec4.images-amazon.com/images/G/28/x-site/icons/no-img-sm._V192562228_.gif")
                                {
                                    url = "";
                                }
                            }
                            if (product.IsSetIdentifiers() && product.Identifiers.IsSetMarketplaceASIN())
                            {
                                key = product.Identifiers.MarketplaceASIN.ASIN;
                            }
                            if (!string.IsNullOrEmpty(key))
                            {
                                dicasinAndUrl.Add(key, url);
                            }
                        }
                    }
                }
                this.CurProgress++;
            }
        }
        /// <summary>
        /// Builds a GetMatchingProduct request that uses the codes as its ASIN list, with the same
        /// shop and token lookup as DoCompetitivePricingForSKU.
        /// </summary>
        private List<MarketplaceWebServiceProducts.Model.GetMatchingProductResult> DoneMatchingProduc(List<string> codeList, int shopId)
        {
            DataUtil.Entity firstByWhere = new DataUtil.Entity("sys_Shop").GetFirstByWhere(string.Format("isDelete=0 and sszgUserName = '{0}' and id = {1}", (LoginOnLine.CurLoginUser.UserName ?? string.Empty).Replace("'", "''"), shopId));
            NetShop.Amazon.AmazonToken amazonToken = NetShop.Synch.AmazonTokenBuilderFactory.BuilderAmazonToken(firstByWhere);
            MarketplaceWebServiceProducts.Model.GetMatchingProductRequest getMatchingProductRequest = new MarketplaceWebServiceProducts.Model.GetMatchingProductRequest();
            getMatchingProductRequest.MarketplaceId = amazonToken.MarketplaceId;
            getMatchingProductRequest.SellerId = amazonToken.MerchantId;
            MarketplaceWebServiceProducts.Model.ASINListType aSINListType = new MarketplaceWebServiceProducts.Model.ASINListType();
            aSINListType.ASIN = codeList;
            getMatchingProductRequest.ASINList = aSINListType;
            List<MarketplaceWebServiceProducts.Model.GetMatchingProductResult> result = null;
            result = this.amazonGetProductData.GetMatchingProduct(getMatchingProductRequest, amazonToken, true);
            return result;
        }
        /// <summary>
        /// Pastes each entry's SpItemId into toShopId and returns how many pastes returned false.
        /// For example, five entries with two failures return 2. Besides being passed on with
        /// isTmp, isPasttoTmp switches the progress label between a product template and a product.
        /// </summary>
        public int PastProduct(IList<ProductCopyInfoDTO> listDTO, int toShopId, bool isTmp, bool isPasttoTmp)
        {
            int num = 0;
            int num2 = 0;
            int count = listDTO.Count;
            this.MaxProgress = count;
            string str = string.Empty;
            if (isPasttoTmp)
            {
                str = "商品模板";
            }
            else
            {
                str = "商品";
            }
            string text = "共有" + count + "个" + str + "需要粘贴," + Environment.NewLine;
            this.CurProgress = 0;
            bool flag = true;
            foreach (ProductCopyInfoDTO current in listDTO)
            {
                num2++;
                this.CurOpereateInfo = text + "正在粘贴第" + num2 + "个" + str;
                flag = this.moveProductService.PastProduct(current.SpItemId, toShopId, isTmp, isPasttoTmp);
                if (!flag)
                {
                    num++;
                }
                this.CurProgress++;
            }
            return num;
        }
        /// <summary>
        /// Deletes each id and returns the number of failed deletions. Items in the published list
        /// go through DeleteItemListOver, and all others go through DeleteItemList with isUpload.
        /// </summary>
        private int DeleteItemData(List<int> lstPrdIds, string isUpload, NodeProductStateEnum nodeProductStateEnum)
        {
            int num = 0;
            int num2 = 0;
            int count = lstPrdIds.Count;
            this.MaxProgress = count;
            string text = "共有" + count + "个商品需要删除," + Environment.NewLine;
            this.CurProgress = 0;
            bool flag = true;
            foreach (int current in lstPrdIds)
            {
                num2++;
                this.CurOpereateInfo = text + "正在删除第" + num2 + "个商品";
                if (nodeProductStateEnum == NodeProductStateEnum.PublishedList)
                {
                    flag = this.amazonProductListService.DeleteItemListOver(current);
                }
                else
                {
                    flag = this.amazonProductListService.DeleteItemList(current, isUpload);
                }
                if (!flag)
                {
                    num++;
                }
                this.CurProgress++;
            }
            return num;
        }
        /// <summary>
        /// Restores each id and returns the number of ids counted as failed. The item is read as a
        /// product, not a template. When it is top-level (parentid zero or less), every sp_item row
        /// that has it as parent and belongs to the current user is restored too. The failure check
        /// uses the result of the last restore call made for that id, which is the last child's
        /// when there are children.
        /// </summary>
        private int RecItemList(List<int> lstPrdIds)
        {
            int num = 0;
            int num2 = 0;
            int count = lstPrdIds.Count;
            this.MaxProgress = count;
            string text = "共有" + count + "个商品需要还原," + Environment.NewLine;
            this.CurProgress = 0;
            bool flag = true;
            foreach (int current in lstPrdIds)
            {
                num2++;
                this.CurOpereateInfo = text + "正在还原第" + num2 + "个商品";
                DataUtil.Entity entById = this.GetEntById(current, false);
                if (entById != null)
                {
                    flag = this.amazonProductListService.RecItemList(current);
                    if (entById.GetInt("parentid") <= 0)
                    {
                        // The {0} and {1} placeholders are filled from the object array, which
                        // limits the children to this parent and the logged-in user.
                        IList<DataUtil.Entity> list = new DataUtil.Entity("sp_item").FindByWhere("parentid={0} and sszgusername={1}", new object[]
						{
							entById.GetInt("id"),
							LoginOnLine.CurLoginUser.UserName
						});
                        if (list != null && list.Count > 0)
                        {
                            foreach (DataUtil.Entity current2 in list)
                            {
                                flag = this.amazonProductListService.RecItemList(current2.GetInt("id"));
                            }
                        }
                    }
                }
                if (!flag)
                {
                    num++;
                }
                this.CurProgress++;
            }
            return num;
        }
        public DataTable GetSelectSortColunms(string controlName, string fileName, ref int gridViewId)
        {
            return this.amazonProductListService.GetSelectSortColunms(controlName, fileName, ref gridViewId);
        }
        /// <summary>
        /// Copies each item into a template for shopId, in list order. The first exception stops
        /// the loop and is returned, and later ids are not copied. A null return means every copy
        /// finished.
        /// </summary>
        public Exception CopyProToTmp(List<int> lstItemIds, int shopId)
        {
            Exception ex = null;
            try
            {
                foreach (int current in lstItemIds)
                {
                    this.amazonProductListService.CopyProToTmp(current, shopId, false, true);
                }
            }
            catch (Exception ex2)
            {
                ex = ex2;
            }
            return ex;
        }
        /// <summary>
        /// isTmp chooses between the template record and the product record, and the service takes
        /// the two arguments in the reverse order.
        /// </summary>
        public DataUtil.Entity GetEntById(int prdId, bool isTmp)
        {
            return this.amazonProductListService.GetPrdOrTmpInfo(isTmp, prdId);
        }
        public DataUtil.Entity GetEntBySKu(string skuStr)
        {
            return this.amazonProductListService.GetEntBySKU(skuStr);
        }
        public void SaveSpPic(int itemId, string url)
        {
            this.amazonProductListService.SaveSpPic(itemId, url);
        }
        public IList<DataUtil.Entity> GetEntSpItemList(int shopId)
        {
            return this.amazonProductListService.GetEntSpItemList(shopId);
        }
        public void UpdataASIN(Dictionary<string, string> dicCodeAndASIN, int shopId)
        {
            this.amazonProductListService.UpdataASIN(dicCodeAndASIN, shopId);
        }
    }
}
