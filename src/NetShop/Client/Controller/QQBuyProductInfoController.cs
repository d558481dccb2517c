/*
 * Prepares QQ item data for editing and saving. GetChildProperty builds HTML table rows for the
 * child properties of a chosen parent property value. GetEditItemViewEntity loads a stored item
 * with its seller sorts, pictures, properties and stock into a view DTO, filling missing stock
 * with per-shop defaults. GetQQItemTables and GetAddQQItemTables turn such a DTO back into entity
 * lists for the save and insert methods, which pass them to the service. The private builders only
 * map fields, except that GetItemPicList also transfers non-http pictures through ImageOperator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NetShop.Client.DTO;
using NetShop.Client.DTO.QQBuy;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil.Top;
using System.Data;
using CommonUtil;
namespace NetShop.Client.Controller
{
    public class QQBuyProductInfoController:BaseController
    {
        private QQBuyProductInfoService service;
        public QQBuyProductInfoController() {
            service = new QQBuyProductInfoService();
        }


        /// <summary>
        /// Returns an empty string when sortId is not positive, when no child property matches the
        /// parent id and value, or when the sort has no property values. Otherwise it returns one
        /// table row per child property, ordered by keys.
        /// </summary>
        public string GetChildProperty(int sortId, int parentPropertyId, string parentPropertyValue)
        {
            if (sortId <= 0)
            {
                return string.Empty;
            }
            StringBuilder result = new StringBuilder();
            DataTable dtAllSysProperty = this.GetSysPropertyBySortId(8, sortId.ToString());
            DataRow[] childPropertyList = null;
            if (dtAllSysProperty != null && dtAllSysProperty.Rows.Count > 0)
            {
                // Single quotes are doubled for the DataTable.Select filter, so "O'Neil" becomes
                // 'O''Neil'. A null value is matched as an empty string.
                childPropertyList = dtAllSysProperty.Select(string.Format("parentId={0} and parentPropertyValue='{1}'", parentPropertyId, (parentPropertyValue ?? string.Empty).Replace("'", "''")), "keys asc");
            }

            if (childPropertyList == null || childPropertyList.Length <= 0)
            {
                return string.Empty;
            }

            DataTable dtPropertyValue = this.GetPropertyValueDtBySortId(sortId);
            if (dtPropertyValue == null || dtPropertyValue.Rows.Count <= 0)
            {
                return string.Empty;
            }

            int propertyId = 0;
            string propertyName = string.Empty;
            bool allowNull = true;
            bool isKeyProperty = true;
            string falg = string.Empty;
            string falgClass = string.Empty;
            string classStr = string.Empty;
            int valueType = 0;
            bool hasChildProperty = false;
            bool hasChildPropertyStr = false;
            string value = string.Empty;
            DataRow[] arrDrPropertyValue = null;

            foreach (DataRow dr in childPropertyList)
            {
                propertyId = DataConvert.ToInt(dr["id"]);
                propertyName = dr["name"].ToString();
                allowNull = DataConvert.ToBoolean(dr["allowNull"]);
                // Because this is always true, every select built below carries
                // keyPropClass='true'.
                isKeyProperty = true; // 子属性都是必填，都是关键属性
                // Values of this property, sorted by name, feed whichever control the valueType
                // selects.
                arrDrPropertyValue = dtPropertyValue.Select("propertyId=" + propertyId, "name asc");
                // Required properties get an orange asterisk in front of the label and the
                // notAllowNull class on their control.
                if (allowNull)
                {
                    falg = string.Empty;
                    falgClass = string.Empty;
                    classStr = "class='textBox'";

                }
                else
                {
                    falg = "<span class='orange'>*</span>";
                    falgClass = "class='notAllowNull'";
                    classStr = "class='textBox notAllowNull'";
                }

                // Rows carry the childProp class and the parent id, and checkbox rows (valueType
                // 1) also get chkBoxGroup.
                result.Append("<tr class='childProp");
                valueType = DataConvert.ToInt(dr["valueType"]);
                if (valueType == 1)
                {
                    result.Append(" chkBoxGroup");
                }
                result.Append( "' parentId='" + parentPropertyId + "'>");
                result.Append("<td nowrap='nowrap'>" + falg + "<label for='prop_" + propertyId + "'>" + propertyName + ":</label></td>");
                // valueType 0 renders a select, 1 renders checkboxes and 2 renders a text box. Any
                // other value leaves only the label cell.
                switch (valueType)
                {
                    case 0:
                        hasChildPropertyStr = false;
                        // If any value has children of its own, the select gets an onchange
                        // handler that loads the next level.
                        for (int i = 0; i < arrDrPropertyValue.Length; i++)
                        {
                            if (System.Convert.ToBoolean(arrDrPropertyValue[i]["hasChildProperty"]))
                            {
                                hasChildPropertyStr = true;
                                break;
                            }
                        }

                        result.Append("<td><select id='prop_").Append(propertyId)
                            .Append("' name='cp_").Append(propertyId)
                            .Append("' ").Append(falgClass);
                        if (hasChildPropertyStr)
                        {
                            result.Append(" hasChildSelect='true' onchange='findChildProperty(this);' ");
                        }
                        if (isKeyProperty)
                        {
                            result.Append(" keyPropClass='true' ");
                        }
                        result.Append(">");

                        result.Append("<option value='' style='color:#999;'>请选择</option>");
                        bool isStandardProduct = false;
                        for (int i = 0; i < arrDrPropertyValue.Length; i++)
                        {
                            result.Append("<option value='" + arrDrPropertyValue[i]["value"].ToString() + "'");
                            if (System.Convert.ToBoolean(arrDrPropertyValue[i]["hasChildProperty"]))
                            {
                                result.Append(" class='hasChildProperty'");
                            }
                            // A DBNull isStandardProduct counts as false.
                            isStandardProduct = (arrDrPropertyValue[i]["isStandardProduct"] != DBNull.Value && System.Convert.ToBoolean(arrDrPropertyValue[i]["isStandardProduct"]));
                            if (isStandardProduct) { result.Append(" standardProduct='true' "); }
                            result.Append(">" + arrDrPropertyValue[i]["name"].ToString() + "</option>");
                        }

                        result.Append("</select></td>");
                        break;
                    case 1:
                        result.Append("<td class='tdPropValue'>");
                        for (int i = 0; i < arrDrPropertyValue.Length; i++)
                        {
                            hasChildProperty = System.Convert.ToBoolean(arrDrPropertyValue[i]["hasChildProperty"]);
                            value = arrDrPropertyValue[i]["value"].ToString();
                            // Each checkbox id joins the property id and value, for example
                            // prop_12_3, while all share the name cp_12, so several checked values
                            // post under one name.
                            result.Append("<div  style='WIDTH: 200px' class='chkboxWrap'><input type='checkbox' id='prop_" + propertyId + "_" + value + "' name='cp_" + propertyId + "' value='" + value + "' ");

                            if (hasChildProperty)
                            {
                                result.Append(" class='hasChildProperty' ");
                            }
                            result.Append(" />");

                            result.Append("<label for='prop_" + propertyId + "_" + value + "'>" + arrDrPropertyValue[i]["name"].ToString() + "</label></div>");
                        }

                        result.Append("</td>");
                        break;
                    case 2:
                        // The text box carries the property name in retName.
                        result.Append("<td class='tdPropValue'><input type='text' id='prop_" + propertyId + "' name='cp_" + propertyId + "' retName='" + propertyName + "' " + classStr + "/></td>");
                        break;
                }
                result.Append("</td></tr>");
            }

            return result.ToString();
        }


        private DataTable GetPropertyValueDtBySortId(int sortId)
        {
            return service.GetPropertyValueDtBySortId(sortId);
        }
          /// <summary>
        /// 获取QQ_StockInfo列表
        /// </summary>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public DataTable GetQQStockInfoList(int shopid)
        {
            return service.GetQQStockInfoList(shopid);
        }

        /// <summary>
        /// 加载商品详细信息
        /// </summary>
        /// <param name="qqItemId"></param>
        /// <returns></returns>
        public QQBuyItemEntityDTO GetEditItemViewEntity(int qqItemId)
        {
            Entity qqItem = service.GetQQItem(qqItemId);
            #region 数据为空则不再继续向下寻找
            if (qqItem == null)
            {
                return null;
            }
            #endregion

            QQBuyItemEntityDTO viewEntity = new QQBuyItemEntityDTO();
            viewEntity.QQItem = qqItem;

            #region 设置QQBuy卖家分类
            IList<Entity> listQQItemSellerSort = service.GetSellSortList(qqItemId);
            if (listQQItemSellerSort != null && listQQItemSellerSort.Count > 0)
            {
                viewEntity.ShopSortList = new List<Entity>();
                Entity entity = null;
                foreach (var item in listQQItemSellerSort)
                {
                    // Each stored Shopsortid is looked up in Sys_shopSort, and ids that are not
                    // found are skipped.
                    entity = new Entity("Sys_shopSort").FindByKey(item.GetInt("Shopsortid"));
                    if (entity != null)
                    {
                        viewEntity.ShopSortList.Add(entity);
                    }
                }
            }
            #endregion

            #region 设置商品描述
            viewEntity.ItemDetail = service.GetItemDetail(qqItemId);
            #endregion

            #region 设置商品店内图片列表
            IList<Entity> listPicture = service.GetItemPicList(qqItemId);
            if (listPicture != null && listPicture.Count > 0)
            {
                string[] itemPictures = new string[listPicture.Count];
                // Each slot uses Url if it is set, otherwise the application directory plus
                // Localurl, otherwise an empty string. Slots keep the list order. For example, an
                // empty Url with Localurl "img/1.jpg" gives CurrentDomainDirectory + "img/1.jpg".
                for (int i = 0, j = listPicture.Count; i < j; i++)
                {
                    if (string.IsNullOrEmpty(listPicture[i].GetString("Url")))
                    {
                        if (string.IsNullOrEmpty(listPicture[i].GetString("Localurl")))
                        {
                            itemPictures[i] = string.Empty;
                        }
                        else
                        {
                            itemPictures[i] = CommonUtil.AppConfig.CurrentDomainDirectory +  listPicture[i].GetString("Localurl") ;
                        }
                    }
                    else
                    {
                        itemPictures[i] = listPicture[i].GetString("Url");
                    }
                }
                viewEntity.ItemPictures = itemPictures;
            }
            #endregion

            #region 设置QQ_SellProperty特有属性
            viewEntity.SysSortId = qqItem.GetInt("Syssortid");
            #endregion

            #region 设置商品属性
            IList<Entity> listProperty = service.GetPropertyList(qqItemId);
            viewEntity.PropertyList = new List<PropertyItemDTO>();
            if (listProperty != null && listProperty.Count > 0)
            {
                PropertyItemDTO propertyItem = null;
                foreach (var item in listProperty)
                {
                    propertyItem = new PropertyItemDTO();
                    propertyItem.Name = item.GetString("Name");
                    propertyItem.PropertyId = item.GetInt("Propertyid");
                    propertyItem.Value = item.GetString("Value");
                    viewEntity.PropertyList.Add(propertyItem);
                }
            }
            #endregion

            #region 设置商品库存信息
            // These shop-level defaults, taken from user config with the fallbacks shown, apply to
            // every stock location that has no stored row for this item.
            string stockState = NetShop.OperateUtil.UserConfig.GetUserConfig("NetShopQQ", DataConvert.ToString(qqItem.GetInt("shopid")), "StockState", "STOCK_STATE_SELLING"); // 商品默认售卖状态
            string estimateDispatch = NetShop.OperateUtil.UserConfig.GetUserConfig("NetShopQQ", DataConvert.ToString(qqItem.GetInt("shopid")), "EstimateDispatch", "2-3"); // 商品默认库存预计发货时长
            IList<Entity> listStockInfo = service.GetStockInfoList(qqItem.GetInt("shopid"));
            if (listStockInfo != null && listStockInfo.Count > 0)
            {
                IList<Entity> listItemStock = service.GetItemStockList(qqItemId);
                Dictionary<int, Entity> dicItemStock = new Dictionary<int, Entity>();
                if (listItemStock != null && listItemStock.Count > 0)
                {
                    foreach (var tmpItemStock in listItemStock)
                    {
                        // Dictionary.Add throws if two stored rows share a Stockinfoid.
                        dicItemStock.Add(tmpItemStock.GetInt("Stockinfoid"), tmpItemStock);
                    }
                }
                viewEntity.StockInfoList = new List<StockInfoDTO>();
                StockInfoDTO dtoStockInfo = null;
                Entity entityItemStock = null;
                foreach (var item in listStockInfo)
                {
                    dtoStockInfo = new StockInfoDTO();
                    dtoStockInfo.StockInfoId = item.GetInt("Id");
                    dtoStockInfo.StockHouseId = item.GetInt("Storehouseid");
                    dtoStockInfo.Name = item.GetString("Storehousename");
                    dtoStockInfo.SaleState = stockState;
                    dtoStockInfo.EstimateDispatch = estimateDispatch;
                    dtoStockInfo.ItemStockId = qqItemId;
                    if (dicItemStock.ContainsKey(item.GetInt("Id")))
                    {
                        entityItemStock = dicItemStock[item.GetInt("Id")];
                        dtoStockInfo.SaleState = entityItemStock.GetString("Stocksalestate");
                        dtoStockInfo.Count = entityItemStock.GetInt("Stockcount");
                        dtoStockInfo.Price = entityItemStock.GetInt("Price");
                        dtoStockInfo.LocalCode = entityItemStock.GetString("Stocklocalcode");
                        dtoStockInfo.EstimateDispatch = entityItemStock.GetString("Stockestimatedispatch");
                        dtoStockInfo.Id = entityItemStock.GetInt("id");
                        // Locations with stored stock are inserted at the front and the others
                        // appended, so stored ones lead in reverse order. For locations A, B and C
                        // where A and C are stored, the list grows as [A], then [A,B], then
                        // [C,A,B].
                        viewEntity.StockInfoList.Insert(0, dtoStockInfo);
                    }
                    else
                    {
                        viewEntity.StockInfoList.Add(dtoStockInfo);
                    }
                }
            }
            #endregion

            #region 查询商品的QQSellProperty
            // The sell property is looked up with both the item id and its parent id.
            viewEntity.QQSellProperty = service.GetItemSellProperty(qqItem.GetInt("id"), qqItem.GetInt("parentid"));
            #endregion
            return viewEntity;
        }

        #region 加载商品表体
        /// <summary>
        /// 加载商品表体
        /// </summary>
        /// <param name="viewEntity"></param>
        /// <returns></returns>
        public QQItemTablesDTO GetQQItemTables(QQBuyItemEntityDTO viewEntity)
        {
            if (viewEntity == null)
            {
                return null;
            }
            if (viewEntity.QQItem == null)
            {
                return null;
            }
            QQItemTablesDTO qqItemTables = new QQItemTablesDTO();
            qqItemTables.Item = viewEntity.QQItem;

            int qqItemId = viewEntity.QQItem.GetInt("Id");
            int shopId = viewEntity.QQItem.GetInt("shopid");
            qqItemTables.ItemDetail = viewEntity.ItemDetail;

            //获取QQ_itemPic表信息
            qqItemTables.ItemPicList = GetItemPicList(viewEntity.ItemPictures, qqItemId,shopId);


            if (qqItemTables.ItemPicList != null && qqItemTables.ItemPicList.Count > 0)
            {
                for (int i = 0; i < qqItemTables.ItemPicList.Count; i++)
                {
                    if (qqItemTables.ItemPicList[i].GetInt("Pictype") == 0)
                    {
                        // Only the first entry with Pictype 0 sets Photo. If there is none, Photo
                        // keeps its current value.
                        qqItemTables.Item["Photo"] = qqItemTables.ItemPicList[i]["Localurl"];
                        break;
                    }

                }
            }


            qqItemTables.ItemSellerSortList = GetItemSellerSortList(viewEntity.ShopSortList);
            qqItemTables.ItemPropertyList = GetItemPropertyList(viewEntity.PropertyList);
            qqItemTables.ItemStockList = GetItemStockList(viewEntity.StockInfoList);
            qqItemTables.DicItemStockList = GetAddItemStockList(viewEntity.DicStockInfoList);
            return qqItemTables;
        }
        /// <summary>
        /// 加载商品表体
        /// </summary>
        /// <param name="viewEntity"></param>
        /// <returns></returns>
        public QQItemTablesDTO GetAddQQItemTables(QQBuyItemEntityDTO viewEntity)
        {
            if (viewEntity == null)
            {
                return null;
            }
            if (viewEntity.QQItem == null)
            {
                return null;
            }
            QQItemTablesDTO qqItemTables = new QQItemTablesDTO();
            qqItemTables.Item = viewEntity.QQItem;
            qqItemTables.ItemDetail = viewEntity.ItemDetail;

            //获取QQ_itemPic表信息
            qqItemTables.ItemPicList = GetAddItemPicList(viewEntity.ItemPictures);


            if (qqItemTables.ItemPicList != null && qqItemTables.ItemPicList.Count > 0)
            {
                for (int i = 0; i < qqItemTables.ItemPicList.Count; i++)
                {
                    if (qqItemTables.ItemPicList[i].GetInt("Pictype") == 0)
                    {
                        qqItemTables.Item["Photo"] = qqItemTables.ItemPicList[i]["Localurl"];
                        break;
                    }

                }
            }


            qqItemTables.ItemSellerSortList = GetItemSellerSortList(viewEntity.ShopSortList);
            qqItemTables.ItemPropertyList = GetItemPropertyList(viewEntity.PropertyList);
            qqItemTables.DicItemStockList = GetAddItemStockList(viewEntity.DicStockInfoList);
            return qqItemTables;
        }
        #endregion

        #region 保存宝贝
        /// <summary>
        /// 保存子宝贝
        /// </summary>
        /// <param name="qqItemTables"></param>
        /// <returns></returns>
        public bool SaveChildItem(QQItemTablesDTO qqItemTables)
        {
            return service.SaveChildItem(qqItemTables);
        }

        /// <summary>
        /// 根据子宝贝Id查找同一个父宝贝下的其他子宝贝列表
        /// </summary>
        /// <param name="childItemId"></param>
        /// <returns></returns>
        public IList<Entity> GetOtherChildItemsList(int childItemId)
        {
            return service.GetOtherChildItemsList(childItemId);
        }
        /// <summary>
        /// 保存与qqItemTables父宝贝下其他的子宝贝
        /// </summary>
        /// <param name="qqItemTables"></param>
        /// <param name="viewEntity"></param>
        public void SaveOtherChildItems(QQItemTablesDTO qqItemTables, SaveOtherChildItemsEntityDTO viewEntity)
        {
            service.SaveOtherChildItems(qqItemTables, viewEntity);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 生成QQ_itemPic表体
        /// </summary>
        /// <param name="itemPictures"></param>
        /// <returns></returns>
        private IList<Entity> GetItemPicList(string[] itemPictures, int itemId, int shopid)
        {
            IList<Entity> listItemPicture = new List<Entity>();
            //若商品图片变化了， 则开始保存商品图片数据
            string picUrl = string.Empty;
            ImageOperator imgOper = new ImageOperator();
            if (itemPictures != null && itemPictures.Length > 0)
            {
                Entity entityPic = null;
                for (int i = 0; i < itemPictures.Length; i++)
                {
                    picUrl = itemPictures[i];
                    entityPic = new Entity("Qq_itemPic");
                    entityPic["Picindex"] = i;
                    if (!string.IsNullOrEmpty(picUrl))
                    {
                    //根据Url是否是已存在的域名来判断是根据关联的图片分类和以及图片状态
                        if (picUrl.ToLower().StartsWith("http"))
                        {
                            entityPic["Pictype"] = 1;
                            entityPic["Url"] = picUrl;

                        }
                        //如果非已存在的域名的话，那么重新上传图片到ImageSpace
                        else
                        {
                            entityPic["Pictype"] = 0;
                            entityPic["Localurl"] = imgOper.TransPicture(picUrl, shopid, itemId, ImageType.MainPicture, TransPictureType.QQBuySyn);
                        }
                    }

                    //插入到混合数据集中
                    listItemPicture.Add(entityPic);
                }
            }
            return listItemPicture;
        }
        /// <summary>
        /// Same mapping as GetItemPicList, except that a non-http path is stored in Localurl
        /// unchanged.
        /// </summary>
        private IList<Entity> GetAddItemPicList(string[] itemPictures)
        {
            IList<Entity> listItemPicture = new List<Entity>();
            //若商品图片变化了， 则开始保存商品图片数据
            string picUrl = string.Empty;
            ImageOperator imgOper = new ImageOperator();
          
            if (itemPictures != null && itemPictures.Length > 0)
            {
                Entity entityPic = null;
                for (int i = 0; i < itemPictures.Length; i++)
                {
                    picUrl = itemPictures[i];
                    entityPic = new Entity("Qq_itemPic");
                    entityPic["Picindex"] = i;
                    if (!string.IsNullOrEmpty(picUrl))
                    {
                        //根据Url是否是已存在的域名来判断是根据关联的图片分类和以及图片状态
                        if (picUrl.ToLower().StartsWith("http"))
                        {
                            entityPic["Pictype"] = 1;
                            entityPic["Url"] = picUrl;

                        }
                        else
                        {
                            entityPic["Pictype"] = 0;
                            entityPic["Localurl"] = picUrl;
                        }
                    }

                    //插入到混合数据集中
                    listItemPicture.Add(entityPic);
                }
            }
            return listItemPicture;
        }
        /// <summary>
        /// 生成QQ_itemSellerSort表体
        /// </summary>
        /// <param name="listNewShopSort"></param>
        /// <returns></returns>
        private IList<Entity> GetItemSellerSortList(IList<Entity> listNewShopSort)
        {
            if (listNewShopSort == null || listNewShopSort.Count <= 0)
            {
                return null;
            }
            //若卖家自订类目变化了， 则开始保存卖家自订类目
            IList<Entity> listItemSellerSort = new List<Entity>();
            Entity entityListSellerSort = null;
            foreach (Entity shopSort in listNewShopSort)
            {
                entityListSellerSort = new Entity("Qq_itemSellerSort");
                entityListSellerSort["Shopsort"] = shopSort["Sortname"];
                entityListSellerSort["Shopsortid"] = shopSort["Id"];
                listItemSellerSort.Add(entityListSellerSort);
            }

            return listItemSellerSort;
        }

        /// <summary>
        /// 生成QQ_itemProperty表体
        /// </summary>
        /// <param name="listPropertyItem"></param>
        /// <returns></returns>
        private IList<Entity> GetItemPropertyList(List<PropertyItemDTO> listPropertyItem)
        {
            if (listPropertyItem == null || listPropertyItem.Count <= 0)
            {
                return null;
            }
            IList<Entity> listItemProperty = new List<Entity>();
            Entity entityPropertyList = null;
            Entity entitySysProperty = null;
            foreach (PropertyItemDTO propertyItem in listPropertyItem)
            {
                if (propertyItem.Name == "*价格*" && propertyItem.PropertyId == 0) { continue; }
                if (propertyItem.Name == "*目录*" && propertyItem.PropertyId == 0) { continue; }
                entityPropertyList = new Entity("Qq_itemProperty");
                entityPropertyList["Iskeyproperty"] = 0;
                entityPropertyList["Issellproperty"] = 0;
                entityPropertyList["Name"] = propertyItem.Name;
                entityPropertyList["Propertyid"] = propertyItem.PropertyId.Value;
                entityPropertyList["Value"] = propertyItem.Value;

                entitySysProperty = new Entity("Sys_sysProperty").FindByKey(propertyItem.PropertyId.Value);
                if (entitySysProperty != null)
                {
                    entityPropertyList["Propertykeys"] = entitySysProperty.GetString("keys");
                }
                listItemProperty.Add(entityPropertyList);
            }
            return listItemProperty;
        }

        /// <summary>
        /// 生成QQ_itemStock表体
        /// </summary>
        /// <param name="listStockInfo"></param>
        /// <returns></returns>
        private IList<Entity> GetItemStockList(IList<StockInfoDTO> listStockInfo)
        {
            if (listStockInfo == null || listStockInfo.Count <= 0)
            {
                return null;
            }
            IList<Entity> listItemStock = new List<Entity>();
            Entity entityStockSku = null;
            foreach (StockInfoDTO stockInfo in listStockInfo)
            {
                entityStockSku = new Entity("Qq_itemStock");
                entityStockSku["Id"] = stockInfo.Id;
                entityStockSku["Stockinfoid"] = stockInfo.StockInfoId;
                entityStockSku["Stockhouseid"] = stockInfo.StockHouseId;
                entityStockSku["Stocksalestate"] = stockInfo.SaleState;
                entityStockSku["Stockcount"] = stockInfo.Count;
                entityStockSku["Price"] = stockInfo.Price;
                entityStockSku["Stocklocalcode"] = stockInfo.LocalCode;
                entityStockSku["Stockestimatedispatch"] = stockInfo.EstimateDispatch; // 库存信息预计发货时长
                listItemStock.Add(entityStockSku);
            }
            return listItemStock;
        }

        /// <summary>
        /// 生成QQ_itemStock表体
        /// </summary>
        /// <param name="dicListStockInfo"></param>
        /// <returns></returns>
        private Dictionary<QQBuyItemSellPropertyDTO, IList<Entity>> GetAddItemStockList(Dictionary<QQBuyItemSellPropertyDTO, IList<StockInfoDTO>> dicListStockInfo)
        {
            if (dicListStockInfo == null || dicListStockInfo.Count <= 0)
            {
                return null;
            }
            Dictionary<QQBuyItemSellPropertyDTO, IList<Entity>> dicItemStock = new Dictionary<QQBuyItemSellPropertyDTO, IList<Entity>>();

            Entity entityStockSku = null;
            foreach (QQBuyItemSellPropertyDTO key in dicListStockInfo.Keys)
            {
                IList<Entity> listItemStock = new List<Entity>();
                IList<StockInfoDTO> listStockInfo = dicListStockInfo[key];
                foreach (StockInfoDTO stockInfo in listStockInfo)
                {
                    entityStockSku = new Entity("Qq_itemStock");
                    entityStockSku["Id"] = stockInfo.Id;
                    entityStockSku["Stockinfoid"] = stockInfo.StockInfoId;
                    entityStockSku["Stockhouseid"] = stockInfo.StockHouseId;
                    entityStockSku["Stocksalestate"] = stockInfo.SaleState;
                    entityStockSku["Stockcount"] = stockInfo.Count;
                    entityStockSku["Price"] = stockInfo.Price;
                    entityStockSku["Stocklocalcode"] = stockInfo.LocalCode;
                    entityStockSku["Stockestimatedispatch"] = stockInfo.EstimateDispatch; // 库存信息预计发货时长
                    listItemStock.Add(entityStockSku);
                }
                dicItemStock.Add(key, listItemStock);
            }


            return dicItemStock;
        }
        #endregion

        #region 卖家自定义的呢
        /// <summary>
        /// 保存商品卖家自订类目信息
        /// </summary>
        /// <param name="listShopSortId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public IList<Entity> OnSetSellerSort(IList<int> listShopSortId, int shopId)
        {
            IList<Entity> listShopSort = new List<Entity>();
            if (listShopSortId.Count > 0)
            {
                Entity entity = null;
                foreach (var id in listShopSortId)
                {
                    entity = service.GetShopSortById(id);
                    if (entity != null)
                    {
                        listShopSort.Add(entity);
                    }
                }
            }
            return listShopSort;
        }

        /// <summary>
        /// 新增qq商品
        /// </summary>
        /// <param name="qqItemTables"></param>
        /// <returns></returns>
        public List<int> InsertItem(QQItemTablesDTO qqItemTables, int shopId, int sortId)
        {
            return service.InsertItem(qqItemTables, shopId, sortId);
        }
        #endregion

    }
}
