/*
 * Serves product screens by forwarding most calls to a ProductBase service, and resolves the local
 * HTML pages used to show category and sell-property forms. GetSortUrl, reached through the
 * progress-bar hook, and GetSellProUrl share one flow. Each reuses a page downloaded today when
 * its sys_sortHtml row marks it ready, or else downloads it from the property service and records
 * it. Either way it hands back a freshly named copy made by GetNewFileName. A static flag shared
 * by both makes the first call in the process mark every cached page row not ready. GetPictureInfo
 * turns picture entities into PictureInfo objects with absolute paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShopEngine;
using System.Windows.Forms;
using NetShop.OperateUtil;
using NetShop.OperateUtil.CommonService;
using CommonUtil;
using NetShop.OperateUtil.Util.LogingUp;
namespace NetShop.Client.Controller
{
    public class ProductBaseController : BaseController
    {
        /// <summary>
        /// Built once per controller; the forwarding methods below use this instance, while
        /// TranslateProductEntity creates its own MoveProductService.
        /// </summary>
        private ProductBase service;
        public ProductBaseController()
            : base()
        {
            service = new ProductBase();
        }

        /// <summary>
        /// 根据临时产品ID或产品ID获取该产品的产品ID、类目ID，如果该产品是临时产品，没有产品ID
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public Entity GetPrdOrTmpInfo(bool isTmp, int itemId)
        {
            // Pure forwarder; like most methods here it adds no checks, so ids reach the service
            // exactly as given.
            return service.GetPrdOrTmpInfo(isTmp, itemId);
        }

        /// <summary>
        /// 根据类目Id查单条System类目表的数据
        /// </summary>
        /// <param name="sortId"></param>
        /// <param name="sysId"></param>
        /// <returns></returns>
        public DataTable GetSysSortBySortId(int sortId, int sysId)
        {
            return service.GetSysSortBySortId(sortId, sysId);
        }

        /// <summary>
        /// 根据关键字查找天猫产品（适用于关联天猫产品时的查询）
        /// </summary>
        /// <param name="sortId"></param>
        /// <param name="keyWords"></param>
        /// <returns></returns>
        public DataTable GetTmallProductsByKeyWords(int sortId, string keyWords,int shopId)
        {
            return service.GetTmallProductsByKeyWords(sortId, keyWords, shopId);
        }

        /// <summary>
        /// 根据产品类型和产品id，获得该产品的详细描述
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public string GetContent(bool isTmp, int itemId)
        {
            return service.GetContent(isTmp, itemId);
        }

        /// <summary>
        /// 根据产品ID获得销售属性和关键属性的值
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public DataTable GetProperty(bool isTmp, int itemId, bool isSellProperty)
        {
            // The isSellProperty flag is forwarded as is; this method does not filter the returned
            // table.
            return service.GetProperty(isTmp, itemId, isSellProperty);
        }

        /// <summary>
        /// 根据cpitem的商家编码获取销售属性列表
        /// </summary>
        /// <param name="productNum"></param>
        /// <returns></returns>
        public List<string> GetCpItemProperty(string productNum)
        {
            return service.GetCpItemProperty(productNum);
        }

        /// <summary>
        /// 根据属性值名称和分类编号取属性值ID
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetPropertyName(string value, int sortId)
        {
            // Overloaded with GetPropertyName(int?) further down: this one looks up by text value
            // within a category, the other by property id.
            return service.GetPropertyName(value, sortId);
        }

        /// <summary>
        /// 如果关键字不是属性的value而是key的话，根据key获取其value
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="sortId"></param>
        /// <returns></returns>
        public string GetPropertyId(string keys, int sortId)
        {
            return service.GetPropertyId(keys, sortId);
        }

        /// <summary>
        /// 根据父属性的ID获取子属性的列表
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public string GetpropertyByParentId(int parentId, int sortId)
        {
            return service.GetpropertyByParentId(parentId, sortId);
        }

        /// <summary>
        /// 根据产品属性ID获得属性值
        /// </summary>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        public string GetPropertyName(int? propertyId)
        {
            // A null propertyId is passed to the service unchanged, as in GetPropertyKey and
            // GetPropertyType.
            return service.GetPropertyName(propertyId);
        }

        /// <summary>
        /// 根据AllProductNum的SortId和ShopId，判断商家编码是否存在并且分类与数据库中一致
        /// </summary>
        /// <param name="sortId"></param>
        /// <param name="code"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool ChecIfCodeExists(int sortId, string code, int shopId)
        {
            // The boolean comes straight from the service; no trimming or null check is applied to
            // code here.
            return service.ChecIfCodeExists(sortId, code, shopId);
        }

        /// <summary>
        /// 根据产品属性ID获得enum key
        /// </summary>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        public string GetPropertyKey(int? propertyId)
        {
            return service.GetPropertyKey(propertyId);
        }

        /// <summary>
        /// 根据商家Item获取内容
        /// </summary>
        /// <param name="cpItemId"></param>
        /// <returns></returns>
        public Entity GetCpItemById(int cpItemId)
        {
            return service.GetCpItemById(cpItemId);
        }


        /// <summary>
        /// 获得图片列表
        /// </summary>
        /// <param name="cpItemId"></param>
        /// <returns></returns>
        public List<PictureInfo> GetPicInfoList(int cpItemId)
        {
            return service.GetPicInfoList(cpItemId);
        }

        /// <summary>
        /// 获得商家图片列表
        /// </summary>
        /// <param name="cpItemId"></param>
        /// <returns></returns>
        public System.Collections.Generic.IList<Entity> GetCpItemPicByCpItemId(int cpItemId)
        {
            return service.GetCpItemPicByCpItemId(cpItemId);
        }

        /// <summary>
        /// 获得商家销售属性列表
        /// </summary>
        /// <param name="cpItemId"></param>
        /// <returns></returns>
        public System.Collections.Generic.IList<Entity> GetCpItemSellProByCpItemId(int cpItemId)
        {
            return service.GetCpItemSellProByCpItemId(cpItemId);
        }

        /// <summary>
        /// 通过店铺id查找该店铺下的所有品牌
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public DataTable GetbrandByShopId(int shopId)
        {
            return service.GetbrandByShopId(shopId);
        }

        /// <summary>
        /// 已知机型查子机型
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public DataTable GetProductByShopId(int shopId)
        {
            return service.GetProductByShopId(shopId);
        }

        /// <summary>
        /// 获取销售属性的具体内容(颜色和尺码)值
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public DataTable GetSellProperty(bool isTmp, int itemId)
        {
            return service.GetSellProperty(isTmp, itemId);
        }

        /// <summary>
        /// 获取属性的具体内容
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public DataTable GetCustomPropertyValue(bool isTmp, int itemId)
        {
            return service.GetCustomPropertyValue(isTmp, itemId);
        }

        /// <summary>
        /// 获取sortId
        /// </summary>
        /// <returns></returns>
        public int GetSortId(bool isTmp, int itemId, int sysId)
        {
            // The sortId returned is the service's value; no fallback is applied here for unknown
            // items.
            return service.GetSortId(isTmp, itemId, sysId);
        }

        /// <summary>
        /// 获取所有的商家编码
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllProductNum(int sortId, int shopId)
        {
            return service.GetAllProductNum(sortId, shopId);
        }

        /// <summary>
        /// 产品属性值获取属性类型（文本框，列表等）
        /// </summary>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        public int GetPropertyType(int? propertyId)
        {
            return service.GetPropertyType(propertyId);
        }

        /// <summary>
        ///（修改机型（修改产品套餐中的产品））初始化已保存的颜色分类
        /// </summary>
        public System.Collections.Generic.IList<Entity> GetOldProductColor(int spItemId)
        {
            return service.GetOldProductColor(spItemId);
        }

        /// <summary>
        ///（修改机型（修改产品套餐中的产品））初始化已保存的尺寸大小
        /// </summary>
        public System.Collections.Generic.IList<Entity> GetOldProductSize(int spItemId)
        {
            return service.GetOldProductSize(spItemId);
        }

        /// <summary>
        /// 重新获取颜色尺寸
        /// </summary>
        /// <param name="spItemId">套餐产品id</param>
        public System.Collections.Generic.IList<Entity> GetNewProductSize(int spItemId)
        {
            return service.GetNewProductSize(spItemId);
        }



        /// <summary>
        /// 保存修改颜色尺寸套餐
        /// </summary>
        /// <param name="colorEntityList">颜色分类信息</param>
        /// <param name="sizeEntityList">尺寸大小信息</param>
        /// <param name="spItemId">当前修改产品id</param>
        /// <returns></returns>
        public bool SaveChangeProductSellProperty(System.Collections.Generic.IList<Entity> colorEntityList,
                                                 System.Collections.Generic.IList<Entity> sizeEntityList, int spItemId)
        {
            // The color list, size list and spItemId go to the service in one call, and its
            // boolean is returned unchanged.
            return service.SaveChangeProductSellProperty(colorEntityList, sizeEntityList, spItemId);
        }

        /// <summary>
        /// 检查颜色是否有更改
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="colorName"></param>
        /// <returns></returns>
        public int GetColorValueId(int itemId, string colorName)
        {
            int colorValueId = service.GetColorValueId(itemId, colorName);
            return colorValueId;
        }

        /// <summary>
        /// 将商家的销售属性写入
        /// </summary>
        /// <param name="entityList"></param>
        public void SaveCpItemSellProperty(List<Entity> entityList)
        {
            service.SaveCpItemSellProperty(entityList);
        }

        /// <summary>
        /// 保存到商家产品表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public int SaveTmallItem(Entity entity)
        {
            // Returns the service's integer result unchanged.
            return service.SaveTmallItem(entity);
        }

        /// <summary>
        /// 保存图片到CPitem
        /// </summary>
        /// <param name="picList"></param>
        /// <param name="cpItemId"></param>
        /// <param name="shopId"></param>
        public void SaveCpItemPicList(List<PictureInfo> picList, int cpItemId, int shopId)
        {
            service.SaveCpItemPicList(picList, cpItemId, shopId);
        }

        /// <summary>
        /// 商家端获取临时模板
        /// </summary>
        /// <returns></returns>
        public DataTable GetTmpByShopId(int shopId)
        {
            return service.GetTmpByShopId(shopId);
        }

        /// <summary>
        /// 商家端支持搜索临时模板
        /// </summary>
        /// <param name="tmpName"></param>
        /// <returns></returns>
        public DataTable GetTmpByShopIdAndTmpName(int shopId, string tmpName)
        {
            return service.GetTmpByShopIdAndTmpName(shopId, tmpName);
        }

        /// <summary>
        /// 商家端只获取前若干条临时模板
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="topConut"></param>
        /// <param name="tmpId"></param>
        /// <returns></returns>
        public DataTable GetTmpByShopId(int shopId, string topConut, int tmpId)
        {
            // topConut is a string and goes to the service as is; this overload also takes tmpId,
            // unlike GetTmpByShopId(int).
            return service.GetTmpByShopId(shopId, topConut, tmpId);
        }

        /// <summary>
        /// 获取公共分类
        /// </summary>
        /// <returns></returns>
        public DataTable GetCommonSorts(int sysId)
        {
            return service.GetCommonSorts(sysId);
        }

        /// <summary>
        /// 插入/更新产品描述
        /// </summary>
        /// <param name="isTmp"></param>
        /// <param name="itemId"></param>
        /// <param name="entity"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public void InsertContent(bool isTmp, int itemId, Entity entity, string content)
        {
            // This variant takes no IDbHelper, unlike UpdateContent below, which runs through the
            // caller's helper.
            service.InsertContent(isTmp, itemId, entity, content);
        }

        /// <summary>
        /// 插入/更新产品描述
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="isTmp"></param>
        /// <param name="entity"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public void UpdateContent(IDbHelper dbHelper, bool isTmp, Entity entity, string content)
        {
            service.UpdateContent(dbHelper, isTmp, entity, content);
        }

        /// <summary>
        /// 插入/更新食品信息
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="isTmp"></param>
        /// <param name="entity"></param>
        /// <param name="itemid"></param>
        /// <returns></returns>
        public void UpdateFood(IDbHelper dbHelper, bool isTmp, Entity entity, int itemid)
        {
            // Forwards the caller's IDbHelper, so the write goes through whatever helper the
            // caller passes in.
            service.UpdateFood(dbHelper, isTmp, entity, itemid);
        }

        public Entity TranslateProductEntity(IDbHelper dbHelper, Entity product, int toShopId)
        {
            // A new MoveProductService is created on each call rather than reusing the service
            // field.
            MoveProductService moveProductService = new MoveProductService();
            return moveProductService.TranslateProductEntity(dbHelper, product, toShopId);
        }

        public void SaveItemOperation(IDbHelper dbHelper, int itemId, ListOperationEnum listOperationEnum)
        {
            // SaveItemOperation has two overloads, by item id and by Entity, each forwarding to
            // the matching service overload with the caller's IDbHelper.
            service.SaveItemOperation(dbHelper, itemId, listOperationEnum);
        }

        /// <summary>
        /// 保存亚马逊产品事件
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="itemId"></param>
        /// <param name="listOperationEnum"></param>
        /// <param name="dataPart">数据更新部分</param>
        public void SaveAmazonItemOperation(IDbHelper dbHelper, int itemId, ListOperationEnum listOperationEnum, string dataPart)
        {
            // dataPart is only passed on to the service; this method does not inspect it.
            service.SaveAmazonItemOperation(dbHelper, itemId, listOperationEnum, dataPart);
        }

        /// <summary>
        /// 保存qqBuy产品事件
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="itemId"></param>
        /// <param name="listOperationEnum"></param>
        public void SaveQQBuyItemOperation(IDbHelper dbHelper, int itemId, ListOperationEnum listOperationEnum)
        {
            // This overload calls the service's SaveQQBuyOperation, while the Entity overload
            // below calls SaveQQBuyItemOperation.
            service.SaveQQBuyOperation(dbHelper, itemId, listOperationEnum);
        }

        /// <summary>
        /// 保存qqbuy产品事件
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="sp_item"></param>
        /// <param name="listOperationEnum"></param>
        public void SaveQQBuyItemOperation(IDbHelper dbHelper, Entity sp_item, ListOperationEnum listOperationEnum)
        {
            service.SaveQQBuyItemOperation(dbHelper, sp_item, listOperationEnum);
        }

        /// <summary>
        /// 保存淘宝产品事件
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="sp_item"></param>
        /// <param name="listOperationEnum"></param>
        public void SaveItemOperation(IDbHelper dbHelper, Entity sp_item, ListOperationEnum listOperationEnum)
        {
            service.SaveItemOperation(dbHelper, sp_item, listOperationEnum);
        }

        public Entity GetEntSysSort(int sourceSysSortId, int targetSysId, out int targetSysSortId)
        {
            // targetSysSortId is set by the service through the out parameter, alongside the
            // returned entity.
            return service.GetEntSysSort(sourceSysSortId, targetSysId, out targetSysSortId);
        }

        /// <summary>
        /// 获取MD5码加密的防伪信息和编码对应的dic
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDicFPAndBX()
        {
            return service.GetDicFPAndBX();
        }

        /// <summary>
        /// 根据店铺获取售后模板
        /// </summary>
        /// <returns></returns>
        public DataTable GetAfterSaleTemplate(int shopId)
        {
            return service.GetAfterSaleTemplate(shopId);
        }

        /// <summary>
        /// 查询淘宝运费模板
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public DataTable GetShipTpl(int shopId)
        {
            return service.GetShipTpl(shopId);
        }

        /// <summary>
        /// 产品上传淘宝失败时获取错误原因语句
        /// </summary>
        /// <param name="prdId"></param>
        /// <returns></returns>
        public string GetUploadFailMsg(int prdId)
        {
            return service.GetUploadFailMsg(prdId);
        }

        /// <summary>
        /// 获取当前跨仓的数量
        /// </summary>
        /// <param name="kcItemId"></param>
        /// <returns></returns>
        public int GetKcItemCount(int kcItemId)
        {
            return service.GetKcItemCount(kcItemId);
        }

        /// <summary>
        /// Only "GetSortUrl" is handled. argArr[0] is converted with DataConvert.ToInt, and the
        /// resolved path or "about:blank" becomes the single result. Other codes return an empty
        /// list and a null exception.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "GetSortUrl")//获取类目页面
            {
                int sysSortId = DataConvert.ToInt(argArr[0]);
                string sortUrl = GetSortUrl(sysSortId);
                resultList.Add(sortUrl);
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance and by both GetSortUrl and GetSellProUrl for
        /// the life of the process. Whichever runs first with a positive id performs the one-time
        /// reset.
        /// </summary>
        private static bool hasInitialSortUpdateState = false;

        private string GetSortUrl(int sysSortId)
        {
            // Non-positive ids return "about:blank" before any database or file work, and before
            // the reset.
            if (sysSortId <= 0)
            {
                return "about:blank";
            }

            Entity entSortHtml = new Entity("sys_sortHtml");
            // The first call in the process sets updateState to 0 on every sys_sortHtml row, so no
            // page counts as ready until it is downloaded again in this run. The flag is set
            // before the update, so a failing update is not repeated.
            if (!hasInitialSortUpdateState)
            {
                hasInitialSortUpdateState = true;
                entSortHtml["updateState"] = 0;
                entSortHtml.UpdateByWhere("1=1");
            }

            string savePathPre = AppConfig.CurrentDomainDirectory + @"Html\Sort\";
            string sourceFile = null;
            // Category pages are cached under Html\Sort in the application directory, so id 50
            // gives "...\Html\Sort\50.html". htmlType 0 marks this page kind in sys_sortHtml.
            string saveFile = savePathPre + sysSortId + ".html";
            int htmlType = 0;
            entSortHtml = entSortHtml.GetFirstByWhere("sortId={0} and htmlType={1}", sysSortId, htmlType);
            // A cache hit needs all three of: updateState 1, a modifyTime from today (midnight or
            // later), and the file on disk. A page saved yesterday is downloaded again.
            if (entSortHtml != null && entSortHtml.GetInt("updateState") == 1
                && entSortHtml.GetDate("modifyTime") >= DateTime.Today && System.IO.File.Exists(saveFile))//如果在服务端已经下载处理好了
            {
                sourceFile = saveFile;
            }

            if (string.IsNullOrEmpty(sourceFile))//如果还没下载成功，再重新下载
            {
                // A download happens only if the category exists in sys_sysSort; otherwise
                // sourceFile stays null and the blank page path is returned.
                Entity entSysSort = new Entity("sys_sysSort").FindByKey(sysSortId);
                if (entSysSort != null)
                {
                    // For id 50 the request is PropertyServiceUrl + "?sortId=50&pageType=0";
                    // pageType matches htmlType.
                    string url = NetShop.OperateUtil.WebServiceFactory.PropertyServiceUrl + "?sortId=" + sysSortId + "&pageType=" + htmlType;
                    FileDownloader.DownloadFile(url, saveFile);
                    // Success is judged by the file existing afterwards; no result from
                    // DownloadFile is used.
                    if (System.IO.File.Exists(saveFile))
                    {
                        sourceFile = saveFile;
                        // A missing tracking row is inserted and an existing one is updated by
                        // key. Either way it is marked ready with the current time, so later calls
                        // today hit the cache.
                        if (entSortHtml == null)
                        {
                            entSortHtml = new Entity("sys_sortHtml");
                            entSortHtml["sortId"] = sysSortId;
                            entSortHtml["htmlType"] = htmlType;
                            entSortHtml["updateState"] = 1;
                            entSortHtml["modifyTime"] = DateTime.Now;
                            entSortHtml.Insert();
                        }
                        else
                        {
                            entSortHtml["updateState"] = 1;
                            entSortHtml["modifyTime"] = DateTime.Now;
                            entSortHtml.UpdateByKey();
                        }
                    }
                }
            }

            // A ready page is returned as a fresh copy from GetNewFileName. Otherwise the path of
            // blank.html in the same folder is returned, whether or not that file exists.
            if (!string.IsNullOrEmpty(sourceFile))
            {
                return GetNewFileName(sysSortId, sourceFile);
            }
            else
            {
                return savePathPre + "blank.html";
            }
        }

        /// <summary>
        /// 获取开填写页面的URL
        /// </summary>
        /// <param name="sysSortId"></param>
        /// <returns></returns>
        public string GetSellProUrl(int sysSortId)
        {
            // Same flow as GetSortUrl but for the sell-property page: htmlType and pageType are 1,
            // the file is "<id>_sell.html", and the same static reset flag is used.
            if (sysSortId <= 0)
            {
                return "about:blank";
            }

            Entity entSortHtml = new Entity("sys_sortHtml");
            if (!hasInitialSortUpdateState)
            {
                hasInitialSortUpdateState = true;
                entSortHtml["updateState"] = 0;
                entSortHtml.UpdateByWhere("1=1");
            }

            string savePathPre = AppConfig.CurrentDomainDirectory + @"Html\Sort\";
            string sourceFile = null;
            // For id 50 this is "...\Html\Sort\50_sell.html", kept apart from the category page
            // that GetSortUrl writes.
            string saveFile = savePathPre + sysSortId + "_sell.html";
            int htmlType = 1;
            entSortHtml = entSortHtml.GetFirstByWhere("sortId={0} and htmlType={1}", sysSortId, htmlType);
            if (entSortHtml != null && entSortHtml.GetInt("updateState") == 1
                && entSortHtml.GetDate("modifyTime") >= DateTime.Today && System.IO.File.Exists(saveFile))//如果在服务端已经下载处理好了
            {
                sourceFile = saveFile;
            }

            if (string.IsNullOrEmpty(sourceFile))//如果还没下载成功，再重新下载
            {
                Entity entSysSort = new Entity("sys_sysSort").FindByKey(sysSortId);
                if (entSysSort != null)
                {
                    // Request example: PropertyServiceUrl + "?sortId=50&pageType=1".
                    string url = NetShop.OperateUtil.WebServiceFactory.PropertyServiceUrl + "?sortId=" + sysSortId + "&pageType=" + htmlType;

                    FileDownloader.DownloadFile(url, saveFile);
                    if (System.IO.File.Exists(saveFile))
                    {
                        sourceFile = saveFile;
                        if (entSortHtml == null)
                        {
                            entSortHtml = new Entity("sys_sortHtml");
                            entSortHtml["sortId"] = sysSortId;
                            entSortHtml["htmlType"] = htmlType;
                            entSortHtml["updateState"] = 1;
                            entSortHtml["modifyTime"] = DateTime.Now;
                            entSortHtml.Insert();
                        }
                        else
                        {
                            entSortHtml["updateState"] = 1;
                            entSortHtml["modifyTime"] = DateTime.Now;
                            entSortHtml.UpdateByKey();
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(sourceFile))
            {
                return GetNewFileName(sysSortId, sourceFile);
            }
            else
            {
                return savePathPre + "blank.html";
            }
        }

        /// <summary>
        /// 获取不重复的文件名
        /// </summary>
        /// <param name="sortId"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetNewFileName(int sortId, string fileName)
        {
            // Starts from the original path. If anything below throws, the error is logged and
            // fileName is returned, unless the copy beside the source was already made.
            string sourceName = fileName;
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);

                // Copies are also placed in a subfolder named after the sort id, for example
                // "...\Html\Sort\50".
                string dirName = fileInfo.DirectoryName + "\\" + sortId;
                if (!System.IO.Directory.Exists(dirName))
                {
                    System.IO.Directory.CreateDirectory(dirName);
                }

                //如果目录的文件总数大于10就删除超过10秒的文件
                string[] subDirFiles = System.IO.Directory.GetFiles(dirName);
                // Cleanup runs only when the subfolder holds more than 10 files. Then every file
                // in it created 10 or more seconds ago is deleted.
                if (subDirFiles != null && subDirFiles.Length > 10)
                {
                    string deleteFileName = "";
                    System.IO.FileInfo deleteFileInfo = null;
                    DateTime compareTime = DateTime.Now.AddSeconds(-10);
                    for (int i = 0; i < subDirFiles.Length; i++)
                    {
                        deleteFileInfo = new System.IO.FileInfo(subDirFiles[i]);
                        if (deleteFileInfo.CreationTime <= compareTime)
                        {
                            // The same name is also removed from the parent Html\Sort folder,
                            // which clears the matching copy made there by an earlier call.
                            deleteFileName = fileInfo.DirectoryName + "\\" + deleteFileInfo.Name;
                            deleteFileInfo.Delete();

                            if (System.IO.File.Exists(deleteFileName))
                            {
                                System.IO.File.Delete(deleteFileName);
                            }
                        }
                    }
                }

                string saveName = fileInfo.Name;
                // The ".html" suffix is stripped only when it does not start at index 0, so
                // "50.html" becomes "50".
                if (saveName.LastIndexOf(".html") > 0)
                {
                    saveName = saveName.Substring(0, saveName.LastIndexOf(".html"));
                }
                Random random = new Random(10);
                // The new name is the stem plus the current HHmmss time plus random.Next(). At
                // 14:03:07, "50" becomes "50140307" followed by the number and ".html".
                saveName = saveName + DateTime.Now.ToString("HHmmss") + random.Next().ToString() + ".html";
                // Each copy overwrites any file of the same name, once in the subfolder and once
                // beside the source; the second copy's path is the one returned.
                System.IO.File.Copy(fileName, dirName + "\\" + saveName, true);

                sourceName = fileInfo.DirectoryName + "\\" + saveName;
                System.IO.File.Copy(fileName, sourceName, true);
            }
            catch (Exception ex)
            {
                CommonUtil.Log.WriteLog(ex);
            }

            if (System.IO.File.Exists(sourceName))
            {
                return sourceName;
            }

            return fileName;
        }

        public string CheckTaobaoSellProperty(decimal prdPrice, int itemId)
        {
            // prdPrice and itemId are forwarded, and the service's string is returned unchanged.
            return service.CheckTaobaoSellProperty(prdPrice, itemId);
        }

        public List<PictureInfo> GetPictureInfo(bool isTmp, int itemId)
        {
            // A null or empty list from the service yields an empty list, never null.
            IList<Entity> picList = service.GetLstEntPictures(isTmp, itemId);
            List<PictureInfo> dtoList = new List<PictureInfo>();
            if (picList != null && picList.Count > 0)
            {
                PictureInfo dto;
                foreach (Entity item in picList)
                {
                    dto = new PictureInfo();
                    dto.Id = item.GetInt("id");
                    // localPath is relative to the executable's folder; FullPath joins it to
                    // Application.StartupPath with a backslash.
                    dto.FullPath = Application.StartupPath + "\\" + item.GetString("localPath");
                    // keys is read as a long, unlike the int id and picIndex.
                    dto.PicKey = item.GetLong("keys");
                    dto.PicIndex = item.GetInt("picIndex");
                    dtoList.Add(dto);
                }
            }

            return dtoList;
        }

        public bool GetTaobaoShopType(int shopId)
        {
            // Returns the service's boolean for the shop unchanged.
            return service.GetTaobaoShopType(shopId);
        }

        /// <summary>
        /// 规范化的时候获取SysSort的keys
        /// </summary>
        /// <param name="sysSortId"></param>
        /// <returns></returns>
        public string GetSysSortKey(int sysSortId)
        {
            return service.GetSysSortKey(sysSortId);
        }

        /// <summary>
        /// 规范化的时候获取SysSort的
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="sysId"></param>
        /// <returns></returns>
        public int GetSortIdByKeys(int keys, int sysId)
        {
            return service.GetSortIdByKeys(keys, sysId);
        }
    }
}
