/*
 * Builds the DataTables that feed two print jobs: logistics labels and delivery slips. For labels,
 * the combine and split entry points add one row per order group or per order. AssignRowData fills
 * each row using the template's show flags from LableGetShow, and then the template's three static
 * print texts are stamped on every row. For slips, AssDeliveryDataRow adds one row per ordered
 * product, sharing one slip number and the order totals across the group, and GetDeliveyPrintData
 * repeats all rows once per configured copy. Most lookups go through the service created in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataUtil;
using NetShop.Common;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using CommonUtil;
using NetShop.OperateUtil;
using System.Data;
namespace NetShop.Client.Controller
{
    public class DeliveryAndLogisticsPrintController : BaseController
    {
        /// <summary>
        /// Created once in the constructor and used by every lookup in this class.
        /// </summary>
        private DeliveryAndLogisticsPrintService service;
        /// <summary>
        /// Assigned a new instance on every AssDeliveryDataRow call and null before the first one;
        /// only that method uses it.
        /// </summary>
        private LoginService loginService;
        /// <summary>
        /// Like loginService, recreated on every AssDeliveryDataRow call and used for shop and
        /// stock lookups there.
        /// </summary>
        private ImportPellevoBkInfoService importPellevoBkInfoService;

        /// <summary>
        /// Only service is built here; the other two service fields stay null until a delivery slip
        /// table is built.
        /// </summary>
        public DeliveryAndLogisticsPrintController()
        {
            service = new DeliveryAndLogisticsPrintService();
        }

        /// <summary>
        /// 根据发货地址ID获取发货地址DTO
        /// </summary>
        /// <param name="deliveryaddressId"></param>
        /// <returns></returns>
        public DeliveryAddressDTO GetDeliveryAddressDto(int deliveryaddressId)
        {
            return service.GetDeliveryAddressDto(deliveryaddressId);
        }

        /// <summary>
        /// 获取店铺的默认发货地址DTO
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public DeliveryAddressDTO GetDefaultDeliveryAddressDto(int shopId)
        {
            return service.GetDefaultDeliveryAddressDto(shopId);
        }

        /// <summary>
        /// 获取显示的物流模板
        /// </summary>
        /// <returns></returns>
        public List<LogisticsTemplateDTO> GetShowLogisticsTemplate()
        {
            LogisticsTemplateService logisticsTemplateService = new LogisticsTemplateService();
            return logisticsTemplateService.GetLgstTmpDTO(true);
        }

        /// <summary>
        /// 获取对应的配送方式ID
        /// </summary>
        /// <param name="sysShipCompanyId"></param>
        /// <returns></returns>
        public int GetLogisticsCompanyIdBy(int sysShipCompanyId)
        {
            return service.GetLogisticsCompanyIdBy(sysShipCompanyId);
        }

        /// <summary>
        /// 获取基础配送公司
        /// </summary>
        /// <param name="shipCompanyId"></param>
        /// <param name="sysId"></param>
        /// <returns></returns>
        public Entity GetSysLogisticsCompanyBy(int shipCompanyId, int sysId)
        {
            return service.GetSysLogisticsCompanyBy(shipCompanyId, sysId);
        }

        /// <summary>
        /// 获取对应快递模板的显示数据
        /// </summary>
        /// <param name="shipTemplateId"></param>
        /// <returns></returns>
        public LoginsiticsLabelShowDTO LableGetShow(int shipTemplateId)
        {
            return service.LableGetShow(shipTemplateId);
        }

        /// <summary>
        /// 获取该订单下的所有商品
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public IList<Entity> GetBillOrderProducts(int orderId)
        {
            return service.GetBillOrderProducts(orderId);
        }

        /// <summary>
        /// 获取模板打印静态信息
        /// </summary>
        /// <param name="shipTemplateId">物流模板ID</param>
        /// <returns></returns>
        public DataTable GetTemplateStaticInfos(int shipTemplateId)
        {
            return service.GetTemplateStaticInfos(shipTemplateId);
        }

        /// <summary>
        /// 获取组合物流单打印数据源
        /// </summary>
        /// <param name="group2Orders"></param>
        /// <param name="selectedLogisticsTemplateDTO"></param>
        /// <param name="deliveryAddressDto"></param>
        /// <returns></returns>
        public DataTable GetCombimeLogisticsPrintDatatable(
            Dictionary<string, List<Entity>> group2Orders,
            LogisticsTemplateDTO selectedLogisticsTemplateDTO,
            DeliveryAddressDTO deliveryAddressDto)
        {
            // Each key of group2Orders becomes one label row, so the orders grouped under one key
            // print on a single label. Row order follows the dictionary's key enumeration.
            DataTable logistintPrintData = GetLogisticsPrintDatatable();

            //获取 选择本模版中需要显示的字段 及是否要显示
            LoginsiticsLabelShowDTO showDTO = this.LableGetShow(selectedLogisticsTemplateDTO.LogisticsId);

            foreach (string key in group2Orders.Keys)
            {
                // Rows.Add() appends an empty row first, and AssignRowData fills it in place; only
                // the first order of the group supplies the receiver, buyer and memo fields.
                DataRow row = logistintPrintData.Rows.Add();
                AssignRowData(row, group2Orders[key], showDTO, deliveryAddressDto);
            }
            // Static texts are applied after all rows exist because GetLogisticsPrintData writes
            // into every row already in the table.
            logistintPrintData = GetLogisticsPrintData(logistintPrintData, selectedLogisticsTemplateDTO.LogisticsId);
            return logistintPrintData;
        }

        /// <summary>
        /// 获取分开物流单打印数据源
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="selectedLogisticsTemplateDTO"></param>
        /// <param name="deliveryAddressDto"></param>
        /// <returns></returns>
        public DataTable GetSplitLogisticsPrintDatatable(
            IList<Entity> orders,
            LogisticsTemplateDTO selectedLogisticsTemplateDTO,
            DeliveryAddressDTO deliveryAddressDto)
        {
            DataTable logistintPrintData = GetLogisticsPrintDatatable();
            //获取 选择本模版中需要显示的字段 及是否要显示
            LoginsiticsLabelShowDTO showDTO = this.LableGetShow(selectedLogisticsTemplateDTO.LogisticsId);

            // Each order is wrapped in a one-element list so AssignRowData treats it as a group of
            // one, giving one label per order.
            foreach (Entity order in orders)
            {
                DataRow row = logistintPrintData.Rows.Add();
                List<Entity> bos = new List<Entity>();
                bos.Add(order);
                AssignRowData(row, bos, showDTO, deliveryAddressDto);
            }
            logistintPrintData = GetLogisticsPrintData(logistintPrintData, selectedLogisticsTemplateDTO.LogisticsId);
            return logistintPrintData;
        }


        /// <summary>
        /// Reads the template's static rows and copies the remark of each of the three direct-print
        /// rows into staticInfo1 to staticInfo3 on every label row. A name that is absent leaves
        /// its column empty, and if a name repeats, the last row's remark wins. A null static table
        /// leaves the data as it was.
        /// </summary>
        private DataTable GetLogisticsPrintData(DataTable logistintPrintData, int selectedLogisticId)
        {
            DataTable staticInfosTable = GetTemplateStaticInfos(selectedLogisticId);
            if (staticInfosTable != null)
            {
                string staticInfo1 = string.Empty;
                string staticInfo2 = string.Empty;
                string staticInfo3 = string.Empty;
                foreach (DataRow row in staticInfosTable.Rows)
                {
                    if (row["name"].ToString() == "直接打印1")
                    {
                        staticInfo1 = row["remark"].ToString();
                    }
                    else if (row["name"].ToString() == "直接打印2")
                    {
                        staticInfo2 = row["remark"].ToString();
                    }
                    else if (row["name"].ToString() == "直接打印3")
                    {
                        staticInfo3 = row["remark"].ToString();
                    }
                }
                foreach (DataRow row in logistintPrintData.Rows)
                {
                    row["staticInfo1"] = staticInfo1;
                    row["staticInfo2"] = staticInfo2;
                    row["staticInfo3"] = staticInfo3;
                }
            }
            return logistintPrintData;
        }

        /// <summary>
        /// Column names must match the keys written in AssignRowData and GetLogisticsPrintData,
        /// since DataRow's string indexer throws ArgumentException for an unknown column.
        /// Columns.Add(string) gives each column the string type, and a new row holds DBNull in
        /// every column.
        /// </summary>
        private DataTable GetLogisticsPrintDatatable()
        {
            DataTable logistintPrintData = new DataTable()
            {
                Columns ={"receiverName",
		                "receiverAddress",
		                "receiverCompanyName",
		                "receiverPhone",
		                "receiverMobile",
		                "receiverZip",
		                "receiverCity",
		                "buyerAccount",
		                "buyerCustom1",
		                "buyerCustom2",
		                "buyerCustom3",
		                "senderName",
		                "senderPhone",
		                "senderMobile",
		                "senderCompanyName",
		                "senderAddress",
		                "senderZip",
		                "startCity",
		                "sendDate",
		                "senderSingner",
		                "salerCustom1",
		                "salerCustom2",
		                "salerCustom3",
		                "staticInfo1",
		                "staticInfo2",
		                "staticInfo3",
		                "salerMemo",
		                "buyerMemo",
                        "notepad",
                        "billId",
                        "billNo",
                        "itemInfo",
                        "receiverProCityCounty",
                        "receiverCityCounty",
                        "receiverProvince",
                        "receiverCounty"}
            };
            return logistintPrintData;
        }


        private void AssignRowData(DataRow logisticsPrintRow, IList<Entity> orderEntites, LoginsiticsLabelShowDTO showDTO, DeliveryAddressDTO deliveryAddressDto)
        {
            // Receiver, buyer and memo fields come from the first order only; orderEntites must be
            // non-empty, or indexing [0] throws.
            Entity orderEntity = orderEntites[0];
            DbUtil.FindDtBySql("select * from bill_order");
            DbUtil.FindDtBySql("select * from sys_sysDistrict");
     
            //图形占位符
            logisticsPrintRow["billId"] = orderEntity.GetString("id");

            logisticsPrintRow["receiverName"] = orderEntity.GetString("receiverName");
            // District text and street text are joined with no separator.
            logisticsPrintRow["receiverAddress"] = orderEntity.GetString("receiverDistrict") + orderEntity.GetString("receiverStreetAddress");
            logisticsPrintRow["receiverPhone"] = orderEntity.GetString("receiverPhone");
            logisticsPrintRow["receiverMobile"] = orderEntity.GetString("receiverMobile");
            logisticsPrintRow["receiverZip"] = orderEntity.GetString("receiverZip");
            logisticsPrintRow["receiverCompanyName"] = ""; //暂时没有存储

            //行政区
            string receiverDistrict = orderEntity.GetString("receiverDistrict"); //行政区
            // Three lookups by receiverDistrictId read the district row's parent name, its own
            // district name and its parentId. The province is then the parent name of that parent
            // row. When district_parentId comes back empty, no fourth lookup runs and
            // receiverProvince stays empty.
            string district_parent = DbUtil.GetStringBySql("select parent from sys_sysDistrict where id=" + orderEntity.GetInt("receiverDistrictId"));
            string district_district = DbUtil.GetStringBySql("select district from sys_sysDistrict where id=" + orderEntity.GetInt("receiverDistrictId"));
            string district_parentId = DbUtil.GetStringBySql("select parentId from sys_sysDistrict where id=" + orderEntity.GetInt("receiverDistrictId"));
            string district_provice = "";
            if (!string.IsNullOrEmpty(district_parentId))
            {
                district_provice =  DbUtil.GetStringBySql("select parent from sys_sysDistrict where id=" + DataConvert.ToInt(district_parentId));
            }
            // With no parent name, the order's own receiverDistrict text is used as the city and
            // also prefixes receiverCityCounty; with parent "A" and district "B" the city is "A"
            // and receiverCityCounty is "AB".
            if (string.IsNullOrEmpty(district_parent))
            {
                district_parent = receiverDistrict;
            }
            logisticsPrintRow["receiverCity"] = district_parent;//市
            logisticsPrintRow["receiverProCityCounty"] = receiverDistrict;//省市县
            logisticsPrintRow["receiverCityCounty"] = district_parent + district_district;//市+县
            logisticsPrintRow["receiverCounty"] = district_district; //县
            logisticsPrintRow["receiverProvince"] = district_provice;

            logisticsPrintRow["buyerAccount"] = orderEntity.GetString("buyerAccount");
            //买家 自定义信息
            logisticsPrintRow["buyerCustom1"] = logisticsPrintRow["buyerCustom1"] + orderEntity.GetString("buyerCustom1"); 
            // The fresh row holds DBNull here, and object-plus-string concatenation turns DBNull
            // into an empty string, so each custom column ends up holding just the order's value.
            logisticsPrintRow["buyerCustom2"] = logisticsPrintRow["buyerCustom2"] + orderEntity.GetString("buyerCustom2");
            logisticsPrintRow["buyerCustom3"] = logisticsPrintRow["buyerCustom3"] + orderEntity.GetString("buyerCustom3");

            //发货地址信息
            if (deliveryAddressDto != null)
            {
                // Sender fields come from the chosen delivery address; without one, the else
                // branch writes empty strings to the same columns.
                logisticsPrintRow["senderName"] = deliveryAddressDto.Contact;
                logisticsPrintRow["senderPhone"] = deliveryAddressDto.Telephone;
                logisticsPrintRow["senderMobile"] = deliveryAddressDto.Mobile;
                logisticsPrintRow["senderCompanyName"] = deliveryAddressDto.CompanyName;
                logisticsPrintRow["senderAddress"] = deliveryAddressDto.Address + deliveryAddressDto.StreetAddress;
                logisticsPrintRow["senderZip"] = deliveryAddressDto.Zip;
                // startCity falls back to the whole Address text when City is empty.
                string startCity = deliveryAddressDto.City;
                if (string.IsNullOrEmpty(startCity))
                {
                    startCity = deliveryAddressDto.Address;
                }
                logisticsPrintRow["startCity"] = startCity;
                logisticsPrintRow["senderSingner"] = deliveryAddressDto.DeliveryName;
                
                //发货人 自定义信息
                logisticsPrintRow["salerCustom1"] = deliveryAddressDto.Custom1;//发货人自定义信息1
                logisticsPrintRow["salerCustom2"] = deliveryAddressDto.Custom2;//发货人自定义信息2
                logisticsPrintRow["salerCustom3"] = deliveryAddressDto.Custom3;//发货人自定义信息3
            }
            else
            {
                logisticsPrintRow["senderName"] = string.Empty;
                logisticsPrintRow["senderPhone"] = string.Empty;
                logisticsPrintRow["senderMobile"] = string.Empty;
                logisticsPrintRow["senderCompanyName"] = string.Empty;
                logisticsPrintRow["senderAddress"] = string.Empty;
                logisticsPrintRow["senderZip"] = string.Empty;
                logisticsPrintRow["startCity"] = string.Empty;
                logisticsPrintRow["senderSingner"] = string.Empty;

                //发货人 自定义信息
                logisticsPrintRow["salerCustom1"] = string.Empty;//发货人自定义信息1
                logisticsPrintRow["salerCustom2"] = string.Empty;//发货人自定义信息2
                logisticsPrintRow["salerCustom3"] = string.Empty;//发货人自定义信息3
            }
            // sendDate is the day of printing, formatted yyyy-MM-dd, not a date taken from the
            // order.
            logisticsPrintRow["sendDate"] = DateTime.Now.ToString("yyyy-MM-dd"); //发货时间
            //物流备注
            logisticsPrintRow["buyerMemo"] = orderEntity.GetString("buyerMessage");
            logisticsPrintRow["salerMemo"] = orderEntity.GetString("sellerMessage");
            // notepad takes the order's buyerMemo field, while the buyerMemo column takes
            // buyerMessage and salerMemo takes sellerMessage.
            logisticsPrintRow["notepad"] = orderEntity.GetString("buyerMemo");

            // nums totals the product quantities over every order in the group, but only when the
            // template shows quantities.
            int nums = 0;
            string orderCodes = string.Empty;
            foreach (Entity orderEntity2 in orderEntites)
            {
                // Every order code gets a trailing comma, which is trimmed before billNo is
                // written; codes A and B give "A,B".
                orderCodes += orderEntity2.GetString("orderCode") + ",";
                //物流商品
                IList<Entity> orderProductEntities = GetBillOrderProducts(orderEntity2.GetInt("id"));
                if (orderProductEntities != null)
                {
                    foreach (Entity itemEntity in orderProductEntities)
                    {
                        //商品名称
                        if (showDTO.proNameIsShow)
                        {
                            // Each enabled part adds a slash-terminated segment to itemInfo;
                            // itemInfo starts as DBNull, which concatenates as an empty string.
                            logisticsPrintRow["itemInfo"] += DataConvert.ToString(itemEntity["productname"]) + "/" ;
                        }

                        //商品简称
                        if (showDTO.proShortNameIsShow)
                        {
                            string onlineKey = itemEntity.GetString("productOnlineKey");
                            string shortname = service.GetShortTitleByOnlineKey(onlineKey);
                            // The short name is looked up per product through the service and
                            // followed by the count, so short name X with nums 2 adds "X(2件)/".
                            logisticsPrintRow["itemInfo"] += shortname + "(" + itemEntity["nums"] + "件)/";
                        }

                        //条码编号
                        if (showDTO.proCodeIsShow)
                        {
                            // skuOuterCode falls back to outerCode when it is empty.
                            string skuCode = itemEntity.GetString("skuOuterCode");
                            if (string.IsNullOrEmpty(skuCode))
                            {
                                skuCode = itemEntity.GetString("outerCode");
                            }
                            logisticsPrintRow["itemInfo"] += skuCode + "/";
                        }

                        //商品属性
                        if (showDTO.ProSellPropertyIsShow)
                        {
                            logisticsPrintRow["itemInfo"] += DataConvert.ToString(itemEntity["productsellproperty"]) + "/";
                        }

                        //商品数量
                        if (showDTO.proNumsIsShow)
                        {
                            nums += DataConvert.ToInt(itemEntity["nums"]);
                        }
                        // Trim('/') removes slashes at both ends of the whole accumulated
                        // itemInfo, and then a newline closes this product's line. With name N and
                        // code C shown, the line reads "N/C". With no parts enabled, each product
                        // adds only a newline.
                        logisticsPrintRow["itemInfo"] = logisticsPrintRow["itemInfo"].ToString().Trim('/') + Environment.NewLine;
                    }
                }
            }

            // Any non-empty group makes orderCodes non-empty, because each order adds at least a
            // comma.
            if (!string.IsNullOrEmpty(orderCodes))
            {   //单据编号
                logisticsPrintRow["billNo"] = orderCodes.Trim(',');
            }

            //合计数量
            if (showDTO.proNumsIsShow && nums > 0)
            {
                // The total line follows the last product's newline and is added only when
                // quantities are shown and their sum is above zero.
                logisticsPrintRow["itemInfo"] += "总计：" + nums.ToString() + "件";
            }

        }

        /// <summary>
        /// 获取合并打印发货单的数据源
        /// </summary>
        /// <param name="group2Orders"></param>
        /// <param name="shop"></param>
        /// <param name="deliveryAddressDto"></param>
        /// <returns></returns>
        public DataTable GetCombineDeliveryPrintDatatable(Dictionary<string, List<Entity>> group2Orders, Entity shop, DeliveryAddressDTO deliveryAddressDto)
        {
            DataTable deliveryPrintData = GetDeliveryPrintDatatable();

            foreach (string key in group2Orders.Keys)
            {
                // Each group adds one row per product of its orders, and the whole group shares
                // one slip number.
                AssDeliveryDataRow(deliveryPrintData, group2Orders[key], shop, deliveryAddressDto);
            }
            return GetDeliveyPrintData(deliveryPrintData);
        }

       

        /// <summary>
        /// 获取拆分打印发货单的数据源
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="shop"></param>
        /// <param name="deliveryAddressDto"></param>
        /// <returns></returns>
        public DataTable GetSplitDeliveryPrintDatatable(IList<Entity> entities, Entity shop, DeliveryAddressDTO deliveryAddressDto)
        {
            DataTable deliveryPrintData = GetDeliveryPrintDatatable();

            List<Entity> orderEntityList = new List<Entity>();

            foreach (Entity orderEntity in entities)
            {
                // One list is reused, cleared and refilled with a single order before each call,
                // so every order gets its own slip number and totals.
                orderEntityList.Clear();
                orderEntityList.Add(orderEntity);
                AssDeliveryDataRow(deliveryPrintData, orderEntityList, shop, deliveryAddressDto);
            }
            return GetDeliveyPrintData(deliveryPrintData);
        }

        private DataTable GetDeliveryPrintDatatable()
        {
            DataTable deliveryPrintData = new DataTable()
            {
                Columns ={"rowNumber","saleCheckCode","title","createTime","customer",
                        "buyerPhone","buyerAddress","receiverName","buyerMemo","ordernos","nums","price",
                        "itemName","adjustFee",
                        "saleName","saleAccount","shopName",
                        "salePhone","shipCompany","logisticNo",
                        "saleAddress","saleMemo","memo",
                        "itemSkuCode","amount","copy","memoBox","postFee","totalFee","orderId","shortTitle",
                        "invoiceRequirement","buyerSelectedInvoiceCategory","invoiceTitle","totalAmount","tradeTime",
                        "publish","payTime","pricing","prePrice","servicePayment","invoiceName","invoiceRequest",
                        "invoiceType","bmCodeAndNums","waitForNums","shippingType","sysName","payAcountType"
                }
            };
            return deliveryPrintData;
        }

        /// <summary>
        /// PrintCopies from user config, defaulting to 1, sets the number of copies. Copy 1 is
        /// always produced, and copies 2 to 4 are added as the setting reaches them, so 0 gives one
        /// copy and 7 gives four. Each copy is a full Copy() with its copy number and memoBox title
        /// set. Merge appends the rows because the table has no primary key, so 3 rows with
        /// PrintCopies 2 give 6 rows, copy 1 first.
        /// </summary>
        private DataTable GetDeliveyPrintData(DataTable deliveryPrintData)
        {
            int printCopyies = DataConvert.ToInt(UserConfig.GetUserConfig("AppConfig", "Logistics", "PrintCopies", "1"));

            DataTable deliveryPrintData1 = deliveryPrintData.Copy();
            foreach (DataRow row in deliveryPrintData1.Rows)
            {
                row["copy"] = 1;
                row["memoBox"] = UserConfig.GetUserConfig("AppConfig", "Logistics", "CopyTitle1", "第①联");
            }

            if (printCopyies >= 2)
            {
                DataTable deliveryPrintData2 = deliveryPrintData.Copy();
                foreach (DataRow row in deliveryPrintData2.Rows)
                {
                    row["copy"] = 2;
                    row["memoBox"] = UserConfig.GetUserConfig("AppConfig", "Logistics", "CopyTitle2", "第②联");
                }
                deliveryPrintData1.Merge(deliveryPrintData2);
            }

            if (printCopyies >= 3)
            {
                DataTable deliveryPrintData3 = deliveryPrintData.Copy();
                foreach (DataRow row in deliveryPrintData3.Rows)
                {
                    row["copy"] = 3;
                    row["memoBox"] = UserConfig.GetUserConfig("AppConfig", "Logistics", "CopyTitle3", "第③联");
                }
                deliveryPrintData1.Merge(deliveryPrintData3);
            }

            if (printCopyies >= 4)
            {
                DataTable deliveryPrintData4 = deliveryPrintData.Copy();
                foreach (DataRow row in deliveryPrintData4.Rows)
                {
                    row["copy"] = 4;
                    row["memoBox"] = UserConfig.GetUserConfig("AppConfig", "Logistics", "CopyTitle4", "第④联");
                }
                deliveryPrintData1.Merge(deliveryPrintData4);
            }
            return deliveryPrintData1;
        }

        private void AssDeliveryDataRow(DataTable deliveryPrintDataDt, IList<Entity> orderEntites, Entity shop, DeliveryAddressDTO deliveryAddressDto)
        {
            // Both services are recreated on each call and kept in the fields.
            importPellevoBkInfoService = new ImportPellevoBkInfoService();
            loginService = new LoginService();

            //取订单中的deliveryPrintNo来判断是否已经生成过发货单号,没有的话就生成发货单号
            string saleCheckCode = orderEntites[0].GetString("deliveryPrintNo");
            // The first order's stored deliveryPrintNo is reused, and a new code is generated only
            // when it is empty; the one code then applies to every order in the group.
            if (string.IsNullOrEmpty(saleCheckCode))
            {
                saleCheckCode = CodeGenerator.GetNextCode(CodeRuleEnum.DeliveryPrintNo);
            }
            string ordernos = string.Empty;
            string buyerMemo = string.Empty;
            string sellerMemo = string.Empty;
            decimal totalAmount = 0;
            decimal totalFee = 0;
            decimal postFee = 0;
            decimal prePrice = 0;
            decimal servicePayment = 0;
            // Totals are summed over all orders in the group and repeated on every product row.
            // totalFee is the payment total minus the post fee total: payments 100 and 50 with
            // post fees 10 and 0 give totalAmount 150, postFee 10 and totalFee 140.
            foreach (Entity orderEntity in orderEntites)
            {
                ordernos += orderEntity.GetString("orderCode") + ",";
                buyerMemo += orderEntity.GetString("buyermessage") + ",";
                sellerMemo += orderEntity.GetString("sellerMessage") + ",";
                totalAmount += DataConvert.ToDecimal(orderEntity.GetString("payment"));
                postFee += DataConvert.ToDecimal(orderEntity.GetString("postFee"));
                servicePayment += DataConvert.ToDecimal(orderEntity.GetString("servicePayment"));
                prePrice += DataConvert.ToDecimal(orderEntity.GetString("discountFee"));
            }
            totalFee = totalAmount - postFee;
            // Trimming commas and spaces at both ends drops the trailing separator only; messages
            // "a", "" and "b" give "a,,b".
            ordernos = ordernos.Trim(',', ' ');
            buyerMemo = buyerMemo.Trim(',', ' ');
            sellerMemo = sellerMemo.Trim(',', ' ');
            // Short names are loaded once per group into a map keyed by productOnlineKey.
            Dictionary<string, string> shortnameDic = GetShortNameDic();
            foreach (Entity orderEntity in orderEntites)
            {
                // The shop is looked up per order to get the sysId that picks the platform name
                // and shipping text below.
                Entity shopEntity = importPellevoBkInfoService.GetShopEntityByShopId(orderEntity.GetInt("shopId"));
                int sysId = shopEntity.GetInt("sysId");
                // Here the slip number is set only on the in-memory order entity.
                orderEntity["deliveryPrintNo"] = saleCheckCode;
                //订单商品
                IList<Entity> orderProductEntities = GetBillOrderProducts(orderEntity.GetInt("id"));
                if (orderProductEntities != null)
                {
                    // rowNumber restarts at 1 for each order, not once per group.
                    int rowNumber = 0;
                    foreach (Entity itemEntity in orderProductEntities)
                    {
                        rowNumber++;
                        // One slip row per ordered product, with the order-level fields repeated
                        // on each row.
                        DataRow deliveryPrintRow = deliveryPrintDataDt.Rows.Add();
                        deliveryPrintRow["rowNumber"] = rowNumber;
                        deliveryPrintRow["orderId"] = "";
                        deliveryPrintRow["saleCheckCode"] = saleCheckCode;
                        deliveryPrintRow["title"] = "发货单";
                        deliveryPrintRow["createTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        deliveryPrintRow["customer"] = orderEntity.GetString("buyerNick");
                        deliveryPrintRow["buyerPhone"] = orderEntity.GetString("receiverMobile") + "  " + orderEntity.GetString("receiverPhone");
                        deliveryPrintRow["buyerAddress"] = orderEntity["receiverDistrict"] + " " + orderEntity["receiverStreetAddress"];
                        deliveryPrintRow["receiverName"] = orderEntity["receiverName"];
                        deliveryPrintRow["buyerMemo"] = buyerMemo;
                        deliveryPrintRow["ordernos"] = ordernos;
                        deliveryPrintRow["payTime"] = orderEntity.GetString("payTime");
                        int payAcountType = orderEntity.GetInt("payAcountType");

                        // payAcountType values 0 to 5 map to fixed payment-method labels; any
                        // other value leaves the column DBNull.
                        switch (payAcountType)
                        {
                            case 0:
                                deliveryPrintRow["payAcountType"] = "支付宝";
                                break;
                            case 1:
                                deliveryPrintRow["payAcountType"] = "财付通";
                                break;
                            case 2:
                                deliveryPrintRow["payAcountType"] = "百付宝";
                                break;
                            case 3:
                                deliveryPrintRow["payAcountType"] = "货到付款";
                                break;
                            case 4:
                                deliveryPrintRow["payAcountType"] = "在线支付";
                                break;
                            case 5:
                                deliveryPrintRow["payAcountType"] = "便利店支付";
                                break;
                        }
                            if (deliveryAddressDto != null)
                            {
                                deliveryPrintRow["saleName"] = deliveryAddressDto.Contact;
                                deliveryPrintRow["salePhone"] = deliveryAddressDto.Mobile + " " + deliveryAddressDto.Telephone;
                                deliveryPrintRow["saleAddress"] = deliveryAddressDto.Address + deliveryAddressDto.StreetAddress;
                            }
                            else
                            {
                                deliveryPrintRow["saleName"] = string.Empty;
                                deliveryPrintRow["salePhone"] = string.Empty;
                                deliveryPrintRow["saleAddress"] = string.Empty;
                            }
                            deliveryPrintRow["saleAccount"] = shop.GetString("userName");
                            deliveryPrintRow["shopName"] = shop.GetString("name");
                            deliveryPrintRow["shipCompany"] = orderEntity["logisticsCompany"];
                            deliveryPrintRow["logisticNo"] = orderEntity["logisticsNo"];
                            deliveryPrintRow["saleMemo"] = sellerMemo;
                            deliveryPrintRow["nums"] = itemEntity["nums"];
                            deliveryPrintRow["price"] = itemEntity["price"];
                            if (string.IsNullOrEmpty(itemEntity.GetString("productSellProperty")))
                            {
                                deliveryPrintRow["itemName"] = itemEntity.GetString("productName");
                            }
                            else
                            {
                                deliveryPrintRow["itemName"] = itemEntity.GetString("productName") + "(" + itemEntity.GetString("productSellProperty") + ")";
                            }

                            deliveryPrintRow["invoiceRequirement"] = itemEntity.GetString("invoiceRequirement");
                            deliveryPrintRow["buyerSelectedInvoiceCategory"] = itemEntity.GetString("buyerSelectedInvoiceCategory");
                            deliveryPrintRow["invoiceTitle"] = itemEntity.GetString("invoiceTitle");
                            deliveryPrintRow["adjustFee"] = itemEntity["adjustFee"];
                            string skuCode = itemEntity.GetString("skuOuterCode");
                            if (string.IsNullOrEmpty(skuCode))
                            {
                                skuCode = itemEntity.GetString("outerCode");
                            }
                            deliveryPrintRow["itemSkuCode"] = skuCode;
                            deliveryPrintRow["amount"] = DataConvert.ToDecimal(itemEntity.GetString("totalPrice"));
                            // Only products whose productOnlineKey has an entry in shortnameDic
                            // get a short title, followed by their sell property in parentheses.
                            if (shortnameDic.ContainsKey(itemEntity.GetString("productOnlineKey")))
                            {
                                deliveryPrintRow["shortTitle"] = shortnameDic[itemEntity.GetString("productOnlineKey")] + "(" + itemEntity.GetString("productSellProperty") + ")";
                            }
                            else
                            {
                                deliveryPrintRow["shortTitle"] = "";
                            }
                            // copy and memoBox start empty and are filled per copy in
                            // GetDeliveyPrintData.
                            deliveryPrintRow["copy"] = "";
                            deliveryPrintRow["memo"] = UserConfig.GetUserConfig("AppConfig", "Logistics", "Memo", "");

                            deliveryPrintRow["memoBox"] = "";
                            deliveryPrintRow["postFee"] = postFee;
                            deliveryPrintRow["totalFee"] = totalFee;
                            deliveryPrintRow["totalAmount"] = totalAmount;
                            deliveryPrintRow["tradeTime"] = orderEntity.GetDate("tradeTime").ToString("yyyy-MM-dd HH:mm:ss");
                            deliveryPrintRow["publish"] = itemEntity.GetString("publish");
                            deliveryPrintRow["pricing"] = DataConvert.ToDecimal(itemEntity.GetString("pricing"));
                            deliveryPrintRow["prePrice"] = prePrice;
                            deliveryPrintRow["servicePayment"] = servicePayment;
                            deliveryPrintRow["invoiceName"] = orderEntity.GetString("invoiceName");
                            deliveryPrintRow["invoiceName"] = itemEntity.GetString("invoiceTitle");
                            deliveryPrintRow["invoiceRequest"] = itemEntity.GetString("invoiceRequirement");
                            deliveryPrintRow["invoiceType"] = itemEntity.GetString("buyerSelectedInvoiceCategory");
                            // For users for whom IsPellevoUser returns true, stock info is looked
                            // up by the SKU code. publish falls back to warehouseName when empty,
                            // and pricing falls back to warehouseNums when it is zero.
                            if (loginService.IsPellevoUser())
                            {
                                string warehouseName = string.Empty;
                                string warehouseNums = string.Empty;
                                string BkInfo = importPellevoBkInfoService.GetBkInfoFromDt(skuCode, ref warehouseName, ref warehouseNums);
                                deliveryPrintRow["bmCodeAndNums"] = BkInfo; //为厂商提供的数据
                                deliveryPrintRow["waitForNums"] = importPellevoBkInfoService.GetWaitSendNums(skuCode);
                                if (string.IsNullOrEmpty(itemEntity.GetString("publish")))
                                {
                                    deliveryPrintRow["publish"] = warehouseName;
                                }
                                if (DataConvert.ToDecimal(itemEntity.GetString("pricing")) == 0)
                                {
                                    deliveryPrintRow["pricing"] = DataConvert.ToDecimal(warehouseNums);
                                }
                            }
                            // sysId picks the platform name. For sysId 1, shippingType codes "0"
                            // to "4" map to labels and any other code stays empty. sysId 5 shows
                            // buyerIMAccount there, and sysId 2 leaves shippingType unset.
                            if (sysId == 1)
                            {   //淘宝
                                deliveryPrintRow["sysName"] = "淘宝/天猫平台";
                                deliveryPrintRow["shippingType"] = "";
                                if (orderEntity.GetString("shippingType") == "0")
                                {
                                    deliveryPrintRow["shippingType"] = "无需物流";
                                }
                                else if (orderEntity.GetString("shippingType") == "1")
                                {
                                    deliveryPrintRow["shippingType"] = "卖家包邮";
                                }
                                else if (orderEntity.GetString("shippingType") == "2")
                                {
                                    deliveryPrintRow["shippingType"] = "平邮";
                                }
                                else if (orderEntity.GetString("shippingType") == "3")
                                {
                                    deliveryPrintRow["shippingType"] = "快递";
                                }
                                else if (orderEntity.GetString("shippingType") == "4")
                                {
                                    deliveryPrintRow["shippingType"] = "EMS";
                                }
                            }
                            else if (sysId == 5)
                            {
                                deliveryPrintRow["sysName"] = "亚马逊中国平台";
                                deliveryPrintRow["shippingType"] = orderEntity.GetString("buyerIMAccount");
                            }
                            else if (sysId == 2)
                            {
                                deliveryPrintRow["sysName"] = "拍拍/QQ网购平台";
                            }

                    }
                }
            }
        }

        /// <summary>
        /// A null or empty list gives an empty map, and entries with an empty onlineKey are
        /// skipped. Dictionary.Add throws ArgumentException if two entries share an onlineKey.
        /// </summary>
        private Dictionary<string, string> GetShortNameDic()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            //获取所有的商品简称
            IList<Entity> shortTitle = GetAllShortName();
            if (shortTitle == null || shortTitle.Count <=0)
            {
                return dic;
            }
            foreach (Entity e in shortTitle)
            {
                string onlineKey = e.GetString("onlineKey");
                string shortName = e.GetString("itemShortName");
                if (!string.IsNullOrEmpty(onlineKey))
                { dic.Add(onlineKey, shortName); }
            }
            return dic;
        }

        /// <summary>
        /// 获取所有有简称的商品
        /// </summary>
        /// <returns></returns>
        public IList<Entity> GetAllShortName()
        {
            return service.GetAllShortName();
        }
    }
}
