/*
 * Imports shop orders from a delimited text file or an Excel workbook on a BackgroundWorker and
 * turns each row into one order with one product line. ImportCsvData picks the path by file
 * extension and reads rows into string dictionaries or DataRows. For each row it calls an order
 * handler and then a product handler, and ContainOrderAndProduct groups the results in the shared
 * orderList field by order code before the list goes to OrderDetailService.AddNewOrder. Text rows
 * with a 商品名称 column use HandleOrder and HandleOrderProduct; other text rows use the two Template
 * handlers, which read different column names. A fixed mismatch message thrown by a handler ends
 * the whole import, while other per-row failures are logged and counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NetShop.Client.Service;
using NetShop.Common;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// Every handler reads values by exact header text. The keys built in ImportCsvData are trimmed
    /// only at the end, so a header with a leading space or a different spelling does not match.
    /// </summary>
    public class TaobaoOrderCsvPaserController : CsvParseController
    {
        /// <summary>
        /// Created once in the constructor and used by ImportCsvData to save the grouped orders.
        /// </summary>
        private OrderDetailService orderDetailService;
        /// <summary>
        /// Holds the orders of the current import, one entry per distinct order code. ImportCsvData
        /// replaces it with a new list before each pass, and ContainOrderAndProduct is the only
        /// code that adds to it, so for each row the handlers must run before
        /// ContainOrderAndProduct.
        /// </summary>
        private List<OrderPropertyDTO> orderList = new List<OrderPropertyDTO>();
        /// <summary>
        /// Passes false as the last base argument and then sets filePath and useDefaultValue again.
        /// The shop id goes into autoDeleteTrade, which every order handler copies into
        /// orderDTO.shopId, and sysId is fixed at 1.
        /// </summary>
        public TaobaoOrderCsvPaserController(int realShopId, int shopId, string csvPath, char delimiter, string picPath, bool useDefaultValue, bool checkAllNew)
            : base(realShopId, shopId, csvPath, delimiter, useDefaultValue, checkAllNew, false)
        {
            this.filePath = csvPath;
            this.autoDeleteTrade = shopId;
            this.sysId = 1;
            this.useDefaultValue = useDefaultValue;
            orderDetailService = new OrderDetailService();
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example
        /// Kid's cup becomes Kid''s cup. A null input returns null, not an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Fills orderDTO from a record in the detail-row text layout. 订单编号 decides whether the
        /// file fits at all; 订单状态, 买家联系电话, 收货人姓名, 收货人详细地址 and 收货人手机，电话 are required, and the other
        /// columns fall back to an empty string, 0, null or are left untouched. Every record shares
        /// the file's headers, so a missing required column fails every row in the same way.
        /// </summary>
        protected override void HandleOrder(OrderPropertyDTO orderDTO, Dictionary<string, string> record)
        {
            try
            {
                // The message text itself is the signal. The catch below and ImportCsvData compare
                // it by exact string, so the wording must stay identical in all three places.
                if (!record.ContainsKey("订单编号"))
                {
                    throw new Exception("选择的CSV文件与平台不一致");
                }
                orderDTO.orderCode = record["订单编号"];
                orderDTO.shopId = autoDeleteTrade;
                orderDTO.billType = 0;
                // When the column is absent, tradeTime is left as the DTO holds it.
                if (record.ContainsKey("下单时间"))
                {
                    orderDTO.tradeTime = DataConvert.ToDateTime(record["下单时间"]);
                }
                if (record.ContainsKey("订单状态"))
                {
                    // Exact text match: 等待买家付款→0, 等待卖家发货→1, 等待买家收货→2, 交易成功→3, 交易关闭→4. Any other
                    // text, including an empty cell, gives 0, while the template handler matches
                    // substrings and defaults to 4.
                    switch (record["订单状态"])
                    {
                        case "等待买家付款": orderDTO.state = 0; break;
                        case "等待卖家发货": orderDTO.state = 1; break;
                        case "等待买家收货": orderDTO.state = 2; break;
                        case "交易成功": orderDTO.state = 3; break;
                        case "交易关闭": orderDTO.state = 4; break;
                        default: orderDTO.state = 0; break;
                    }
                }
                else
                {
                    throw new MissingFieldCsvException();
                }
                // Optional text columns such as this one become an empty string when absent. Only
                // the columns guarded by MissingFieldCsvException stop the row.
                orderDTO.buyerNick = record.ContainsKey("买家昵称")
                                                                             ? record["买家昵称"]
                                                                             : String.Empty;
                if (record.ContainsKey("买家联系电话"))
                {
                    orderDTO.buyerPhone = record["买家联系电话"];
                }
                else
                {
                    throw new MissingFieldCsvException();
                }
                orderDTO.buyerEmail = record.ContainsKey("买家电子邮箱")
                                                                             ? record["买家电子邮箱"]
                                                                             : String.Empty;
                orderDTO.buyerMessage = record.ContainsKey("买家留言")
                                                                             ? record["买家留言"]
                                                                             : String.Empty;
                // Amounts go through DataConvert.ToDecimal and are 0 when the column is absent.
                // The same 实收款 value also becomes the product line's totalPrice in
                // HandleOrderProduct.
                orderDTO.postFee = record.ContainsKey("运费")
                                                                             ? DataConvert.ToDecimal(record["运费"])
                                                                             : 0;

                orderDTO.payment = record.ContainsKey("实收款")
                                                                             ? DataConvert.ToDecimal(record["实收款"])
                                                                             : 0;

                orderDTO.tradeCode = record.ContainsKey("交易号")
                                                                             ? record["交易号"]
                                                                             : String.Empty;

                if (record.ContainsKey("收货人姓名"))
                {
                    orderDTO.receiverName = record["收货人姓名"];
                }
                else
                {
                    throw new MissingFieldCsvException();
                }
                if (record.ContainsKey("收货人详细地址"))
                {
                    orderDTO.receiverStreetAddress = record["收货人详细地址"];
                }
                else
                {
                    throw new MissingFieldCsvException();
                }

                orderDTO.logisticsCompany = record.ContainsKey("物流公司名称")
                                                                             ? record["物流公司名称"]
                                                                             : String.Empty;
                if (record.ContainsKey("运输方式"))
                {
                    // 卖家配送 shares code 0 with 无需运送, 亚马逊配送 maps to 8, and unknown text or an absent
                    // column also gives 0, so a 0 code does not tell these cases apart.
                    switch (record["运输方式"])
                    {
                        case "无需运送": orderDTO.shippingType = 0; break;
                        case "卖家包邮": orderDTO.shippingType = 1; break;
                        case "平邮": orderDTO.shippingType = 2; break;
                        case "快递": orderDTO.shippingType = 3; break;
                        case "EMS": orderDTO.shippingType = 4; break;
                        case "卖家配送": orderDTO.shippingType = 0; break;
                        case "亚马逊配送": orderDTO.shippingType = 8; break;
                        default: orderDTO.shippingType = 0; break;
                    }
                }
                else
                {
                    orderDTO.shippingType = 0;
                }
                // The 配送服务 text is stored in buyerIMAccount. Nothing is written when the column is
                // absent.
                if (record.ContainsKey("配送服务"))
                {
                    orderDTO.buyerIMAccount = record["配送服务"].ToString();
                }
                if (record.ContainsKey("支付方式"))
                {
                    // Payment codes are 支付宝 0, 财付通 1, 百付宝 2 and 货到付款 3. Unknown text also gives 0.
                    switch (record["支付方式"])
                    {
                        case "支付宝": orderDTO.payAcountType = 0; break;
                        case "财付通": orderDTO.payAcountType = 1; break;
                        case "百付宝": orderDTO.payAcountType = 2; break;
                        case "货到付款": orderDTO.payAcountType = 3; break;
                        default: orderDTO.payAcountType = 0; break;
                    }

                }
                else
                {
                    orderDTO.payAcountType = 0;//默认支付宝
                }
                orderDTO.logisticsNo = record.ContainsKey("运单号")
                                                                             ? record["运单号"]
                                                                             : String.Empty;
                // The header contains a full-width comma. A file whose header uses an ASCII comma
                // does not match, and the row fails with MissingFieldCsvException.
                if (record.ContainsKey("收货人手机，电话"))
                {
                    orderDTO.receiverPhone = record["收货人手机，电话"];
                }
                else
                {
                    throw new MissingFieldCsvException();
                }
                orderDTO.sellerMessage = record.ContainsKey("卖家发货留言")
                                                                             ? record["卖家发货留言"]
                                                                             : String.Empty;
                orderDTO.receiverDistrict = record.ContainsKey("收货人所在地区")
                                                                             ? record["收货人所在地区"].ToString()
                                                                             : String.Empty;
                // Only an absent column yields null. A present but empty cell is still passed to
                // DataConvert.ToInt.
                if (record.ContainsKey("收货人所在地区ID"))
                {
                    orderDTO.receiverDistrictID = CommonUtil.DataConvert.ToInt(record["收货人所在地区ID"].ToString());
                }
                else
                {
                    orderDTO.receiverDistrictID = null;
                }
                // If LoginUser.CurrentUser is null, the exception is logged by the catch below and
                // modifyTime is left unset.
                orderDTO.renrafenUserName = LoginUser.CurrentUser.UserName; ;
                orderDTO.modifyTime = DateTime.Now;
            }
            catch (Exception e)
            {
                // The MissingFieldCsvException thrown above reaches the caller. Every other
                // exception is logged and swallowed here. The order keeps whatever fields were set
                // before the failure and is still added to orderList.
                if (e.Message == "选择的CSV文件与平台不一致")
                {
                    // Passes on a new Exception with the same text; ImportCsvData compares only
                    // the message, not the type or stack.
                    throw new Exception(e.Message);
                }
                if (e is MissingFieldCsvException)
                {
                    throw;
                }
                NetShopEngine.ExceptionLog.WriteLog(e);
            }
        }

        /// <summary>
        /// Builds the single product line of a detail-row record and ties it to its order through
        /// orderCode, with bill_order_id set to 0. It throws nothing for missing optional columns.
        /// Apart from the mismatch text, every failure is logged and swallowed, and the line keeps
        /// the fields set before the failure.
        /// </summary>
        protected override void HandleOrderProduct(OrderProductPropertyDTO orderProductDTO, Dictionary<string, string> record)
        {
            try
            {
                orderProductDTO.bill_order_id = 0;
                // This is read with the indexer before any check, and a missing column would raise
                // KeyNotFoundException, which the catch logs. In ImportCsvData, HandleOrder runs
                // first and already rejects records without 订单编号.
                orderProductDTO.orderCode = record["订单编号"];
                // ImportCsvData calls this method only for records that contain 商品名称, so on that
                // path the check always passes.
                if (!record.ContainsKey("商品名称"))
                {
                    throw new Exception("选择的CSV文件与平台不一致");
                }
                orderProductDTO.productName = record["商品名称"];
                DataUtil.EntityCustom query = new DataUtil.EntityCustom();

                // Finds catalog items whose name contains the product name, with % on both sides
                // of the pattern, and takes the first row returned. There is no ORDER BY, so the
                // database decides which match comes first; a product named Cup also matches an
                // item named Cup Lid.
                DataTable dt = query.FindDtBySql(string.Format("select id,photo from sp_item where name like '%{0}%'", EscapeSqlLiteral(record["商品名称"])));
                if(dt.Rows.Count>0)
                {
                    orderProductDTO.productId = DataConvert.ToInt(dt.Rows[0]["id"].ToString());
                    // Looks up the picture with picIndex 0 for the matched item and stores its
                    // localPath as photo. When no picture row exists, photo stays unset.
                    DataTable dtPic = new EntityCustom().FindDtBySql("select localPath"
                                                                               + " from sp_pictures where itemId = "
                                                                               + orderProductDTO.productId.ToString() + " and picIndex=0");
                    if (dtPic.Rows.Count > 0)
                    {
                        orderProductDTO.photo = dtPic.Rows[0]["localPath"].ToString();
                    } 
                }
                else
                {
                    // With no catalog match, productId is null and photo stays unset, but the line
                    // is still returned to the caller and grouped.
                    orderProductDTO.productId =null;
                }

                if (record.ContainsKey("订单状态"))
                {
                    // Same exact-text mapping as HandleOrder. An absent column gives 0 here
                    // instead of throwing.
                    switch (record["订单状态"])
                    {
                        case "等待买家付款": orderProductDTO.productState = 0; break;
                        case "等待卖家发货": orderProductDTO.productState = 1; break;
                        case "等待买家收货": orderProductDTO.productState = 2; break;
                        case "交易成功": orderProductDTO.productState = 3; break;
                        case "交易关闭": orderProductDTO.productState = 4; break;
                        default: orderProductDTO.productState = 0; break;
                    }
                }
                else
                {
                    orderProductDTO.productState = 0;
                }

                // SKU code, invoice and property columns are optional text and become empty
                // strings when absent.
                orderProductDTO.skuOuterCode = record.ContainsKey("商家编码")
                                                                                     ? record["商家编码"]
                                                                                     : String.Empty;
                orderProductDTO.invoiceRequirement = record.ContainsKey("发票要求")
                                                                                     ? record["发票要求"]
                                                                                     : String.Empty;
                orderProductDTO.buyerSelectedInvoiceCategory = record.ContainsKey("发票类型")
                                                                                     ? record["发票类型"]
                                                                                     : String.Empty;
                orderProductDTO.invoiceTitle = record.ContainsKey("发票抬头")
                                                                                     ? record["发票抬头"]
                                                                                     : String.Empty;
                orderProductDTO.invoiceInformation = record.ContainsKey("发票信息")
                                                                                     ? record["发票信息"]
                                                                                     : String.Empty;
                // Price, quantity, adjustment and total each come from their own column and are 0
                // when the column is absent.
                orderProductDTO.price = record.ContainsKey("单价")
                                                                                     ? DataConvert.ToDecimal(record["单价"])
                                                                                     : 0;
                orderProductDTO.nums = record.ContainsKey("数量")
                                                                                     ? DataConvert.ToInt(record["数量"])
                                                                                     : 0;

                orderProductDTO.adjustFee = record.ContainsKey("调价")
                                                                                     ? DataConvert.ToDecimal(record["调价"])
                                                                                     : 0;

                orderProductDTO.totalPrice = record.ContainsKey("实收款")
                                                                                     ? DataConvert.ToDecimal(record["实收款"])
                                                                                     : 0;
                orderProductDTO.productSellProperty = record.ContainsKey("商品属性")
                                                                                     ? record["商品属性"]
                                                                                     : String.Empty;
                // The cur fields start as copies of the imported values, so a new line has
                // curTotalPrice equal to totalPrice and curAdjustFee equal to adjustFee.
                orderProductDTO.curTotalPrice = orderProductDTO.totalPrice;
                orderProductDTO.curAdjustFee = orderProductDTO.adjustFee;
                orderProductDTO.modifyTime =DateTime.Now;
            }
            catch (Exception e)
            {
                // Only the mismatch text is passed on. Any other failure, such as a database error
                // during the lookups, is logged, and the line keeps the fields set before it.
                if (e.Message == "选择的CSV文件与平台不一致")
                {
                    throw new Exception(e.Message);
                }
                NetShopEngine.ExceptionLog.WriteLog(e);
            }
        }
        /// <summary>
        /// Fills orderDTO from a record in the other text layout, chosen by ImportCsvData when 商品名称
        /// is absent. Its column names differ from HandleOrder's, and it also fills payAcount,
        /// totalFee, curPayment, payTime, receiverMobile and orderRemark. Required columns are
        /// 订单状态, 收货人姓名, 收货地址 and at least one of 联系电话 or 联系手机.
        /// </summary>
        private void HandlerOrderInTaobaoTemplate(OrderPropertyDTO orderDTO, Dictionary<string, string> record)
        {
            try
            {
                if (!record.ContainsKey("订单编号"))
                {
                    throw new Exception("选择的CSV文件与平台不一致");
                } 
                orderDTO.orderCode = record.ContainsKey("订单编号")? record["订单编号"]:string.Empty;           
                orderDTO.shopId = autoDeleteTrade;
                orderDTO.billType = 0;
                orderDTO.buyerNick = record.ContainsKey("买家会员名")? record["买家会员名"]:string.Empty;
                orderDTO.payAcount = record.ContainsKey("买家支付宝账号") ? record["买家支付宝账号"] : string.Empty;
                // totalFee comes from 买家应付货款, postFee from 买家应付邮费, payment from 总金额 and curPayment
                // from 买家实际支付金额. Each is 0 when its column is absent.
                orderDTO.totalFee = record.ContainsKey("买家应付货款") ? DataConvert.ToDecimal(record["买家应付货款"] ): 0;
                orderDTO.postFee = record.ContainsKey("买家应付邮费") ? DataConvert.ToDecimal(record["买家应付邮费"]): 0;
                orderDTO.payment = record.ContainsKey("总金额") ? DataConvert.ToDecimal(record["总金额"]) : 0;
                orderDTO.curPayment = record.ContainsKey("买家实际支付金额") ? DataConvert.ToDecimal(record["买家实际支付金额"] ): 0;
                if (record.ContainsKey("订单状态"))
                {
                    // Substring match, tried in this order, so the first phrase found wins; a cell
                    // like 交易成功 followed by extra text still maps to 3. Text with none of the
                    // phrases maps to 4, unlike the exact-match handlers, where it maps to 0.
                    if (record["订单状态"].Contains("等待买家付款"))
                    {
                       orderDTO.state = 0;
                    }
                    else if (record["订单状态"].Contains("等待卖家发货"))
                    {
                        orderDTO.state = 1;
                    }
                    else if (record["订单状态"].Contains("等待买家收货"))
                    {
                        orderDTO.state = 2;
                    }
                    else if (record["订单状态"].Contains("交易成功"))
                    {
                        orderDTO.state = 3;
                    }
                    else if (record["订单状态"].Contains("交易关闭"))
                    {
                        orderDTO.state = 4;
                    }
                    else
                    {
                        orderDTO.state = 4;
                    }
                }
                else
                {
                    throw new MissingFieldCsvException();
                }
                orderDTO.buyerMessage = record.ContainsKey("买家留言") ? record["买家留言"] : string.Empty;
                if (record.ContainsKey("收货人姓名"))
                {
                    orderDTO.receiverName = record["收货人姓名"];
                }
                else
                {
                    throw new MissingFieldCsvException();
                }
                if (record.ContainsKey("收货地址"))
                {
                    orderDTO.receiverStreetAddress = record["收货地址"];
                }
                else
                {
                    throw new MissingFieldCsvException();
                }
                // Same shipping codes as HandleOrder, read from 运送方式 instead of 运输方式.
                if (record.ContainsKey("运送方式"))
                {
                    switch (record["运送方式"])
                    {
                        case "无需运送": orderDTO.shippingType = 0; break;
                        case "卖家包邮": orderDTO.shippingType = 1; break;
                        case "平邮": orderDTO.shippingType = 2; break;
                        case "快递": orderDTO.shippingType = 3; break;
                        case "EMS": orderDTO.shippingType = 4; break;
                        case "卖家配送": orderDTO.shippingType = 0; break;
                        case "亚马逊配送": orderDTO.shippingType = 8; break;
                        default: orderDTO.shippingType = 0; break;
                    }
                }
                else
                {
                    orderDTO.shippingType = 0;
                }
                if (record.ContainsKey("配送服务"))
                {
                    orderDTO.buyerIMAccount = record["配送服务"].ToString();
                }
                if (record.ContainsKey("支付方式"))
                {
                    switch (record["支付方式"])
                    {
                        case "支付宝": orderDTO.payAcountType = 0; break;
                        case "财付通": orderDTO.payAcountType = 1; break;
                        case "百付宝": orderDTO.payAcountType = 2; break;
                        case "货到付款": orderDTO.payAcountType = 3; break;
                        default: orderDTO.payAcountType = 0; break;
                    }

                }
                else
                {
                    orderDTO.payAcountType = 0;//默认支付宝
                }
                // Either phone column meets the requirement, and the absent one becomes an empty
                // string. A file with only 联系手机 therefore gives an empty receiverPhone.
                if (!record.ContainsKey("联系电话") && !record.ContainsKey("联系手机"))
                {
                    throw new MissingFieldCsvException();
                }
                orderDTO.receiverPhone = record.ContainsKey("联系电话") ? record["联系电话"] : string.Empty;
                orderDTO.receiverMobile = record.ContainsKey("联系手机") ? record["联系手机"] : string.Empty;
                // When a time column is absent, tradeTime and payTime are left as the DTO holds
                // them.
                if (record.ContainsKey("订单创建时间"))
                {
                    orderDTO.tradeTime = DataConvert.ToDateTime(record["订单创建时间"]);
                }
                if (record.ContainsKey("订单付款时间"))
                {
                    orderDTO.payTime = DataConvert.ToDateTime(record["订单付款时间"]);
                }
                orderDTO.logisticsNo = record.ContainsKey("物流单号") ? record["物流单号"] : string.Empty;
                orderDTO.logisticsCompany = record.ContainsKey("物流公司") ? record["物流公司"] : string.Empty;
                orderDTO.orderRemark = record.ContainsKey("订单备注") ? record["订单备注"] : string.Empty;

                orderDTO.renrafenUserName = LoginUser.CurrentUser.UserName; ;
                orderDTO.modifyTime = DateTime.Now;
            }
            catch (Exception e)
            {
                if (e.Message == "选择的CSV文件与平台不一致")
                {
                    throw new Exception(e.Message);
                }
                // The mismatch text and missing required columns reach the caller. Other errors
                // are logged, and the partly filled order continues.
                if (e is MissingFieldCsvException)
                {
                    throw;
                }
                NetShopEngine.ExceptionLog.WriteLog(e);
            }
        }

        /// <summary>
        /// Builds the product line for the template layout, where one row describes a whole order:
        /// the quantity is the order's item total, and the prices come from order-level amounts.
        /// 订单编号, 宝贝标题, 订单状态, 宝贝总数量, 总金额, 买家实际支付金额 and 买家应付邮费 are read with the plain indexer. A
        /// missing one raises KeyNotFoundException, which the catch logs; the line keeps the fields
        /// set so far, and the row still counts as imported.
        /// </summary>
        private void HandlerOrderProductInTaobaoTemplate(OrderProductPropertyDTO orderProductDTO, Dictionary<string, string> record)
        {
            try
            {
                orderProductDTO.bill_order_id = 0;
                orderProductDTO.orderCode = record["订单编号"];
                orderProductDTO.productName = record["宝贝标题"];
                DataUtil.EntityCustom query = new DataUtil.EntityCustom();

                // Same catalog and picture lookup as HandleOrderProduct, keyed by 宝贝标题.
                DataTable dt = query.FindDtBySql(string.Format("select id,photo from sp_item where name like '%{0}%'", EscapeSqlLiteral(record["宝贝标题"])));
                if (dt.Rows.Count > 0)
                {
                    orderProductDTO.productId = DataConvert.ToInt(dt.Rows[0]["id"].ToString());
                    DataTable dtPic = new EntityCustom().FindDtBySql("select localPath"
                                                                               + " from sp_pictures where itemId = "
                                                                               + orderProductDTO.productId.ToString() + " and picIndex=0");
                    if (dtPic.Rows.Count > 0)
                    {
                        orderProductDTO.photo = dtPic.Rows[0]["localPath"].ToString();
                    }
                }
                else
                {
                    orderProductDTO.productId = null;
                }

                // There is no ContainsKey guard here, because HandlerOrderInTaobaoTemplate runs
                // first and already fails the row when 订单状态 is absent. The substring order and the
                // default of 4 match that handler.
                if (record["订单状态"].Contains("等待买家付款"))
                {
                    orderProductDTO.productState = 0;
                }
                else if (record["订单状态"].Contains("等待卖家发货"))
                {
                    orderProductDTO.productState = 1; 
                }
                else if (record["订单状态"].Contains("等待买家收货"))
                {
                    orderProductDTO.productState = 2;
                }
                else if (record["订单状态"].Contains("交易成功"))
                {
                    orderProductDTO.productState = 3; 
                }
                else if (record["订单状态"].Contains("交易关闭"))
                {
                    orderProductDTO.productState = 4; 
                }
                else
                {
                    orderProductDTO.productState = 4;
                }
                orderProductDTO.nums = DataConvert.ToInt(record["宝贝总数量"]);
                // The unit price is the total spread over the quantity: 总金额 90 with 宝贝总数量 3 gives
                // 30. A quantity of 0 skips the division and uses the total as the price, so 90
                // with 0 gives 90.
                orderProductDTO.price = orderProductDTO.nums!=0?DataConvert.ToDecimal(record["总金额"])/ orderProductDTO.nums:DataConvert.ToDecimal(record["总金额"]);
                orderProductDTO.adjustFee = 0;
                orderProductDTO.totalPrice = DataConvert.ToDecimal(record["总金额"]);
                // curTotalPrice takes 买家实际支付金额 and curAdjustFee takes 买家应付邮费. adjustFee is fixed
                // at 0 and totalPrice is 总金额.
                orderProductDTO.curTotalPrice = DataConvert.ToDecimal(record["买家实际支付金额"]);
                orderProductDTO.curAdjustFee = DataConvert.ToDecimal(record["买家应付邮费"]);
                orderProductDTO.skuOuterCode = record.ContainsKey("商家编码") ? record["商家编码"] : string.Empty;
                orderProductDTO.invoiceRequirement = record.ContainsKey("发票要求") ? record["发票要求"] : string.Empty;
                orderProductDTO.buyerSelectedInvoiceCategory = record.ContainsKey("发票类型") ? record["发票类型"] : string.Empty;
                orderProductDTO.invoiceTitle = record.ContainsKey("发票抬头") ? record["发票抬头"] : string.Empty;
                orderProductDTO.invoiceInformation = record.ContainsKey("发票信息") ? record["发票信息"] : string.Empty;
                orderProductDTO.productSellProperty = record.ContainsKey("商品属性") ? record["商品属性"] : string.Empty;
                orderProductDTO.modifyTime = DateTime.Now;
            }
            catch (Exception e)
            {
                if (e.Message == "选择的CSV文件与平台不一致")
                {
                    throw new Exception(e.Message);
                }
                NetShopEngine.ExceptionLog.WriteLog(e);
            }
        }
        /// <summary>
        /// Excel counterpart of HandleOrder, with the same columns, codes and required fields, read
        /// from a DataRow whose column names come from the sheet header. Cells are turned into text
        /// with ToString, so an empty cell read as DBNull becomes an empty string rather than a
        /// missing column. The mismatch message here names Excel, and the Excel loop in
        /// ImportCsvData matches that exact text.
        /// </summary>
        private void HandleExcellOrder(OrderPropertyDTO orderDTO, DataRow dr)
        {
            try
            {
                if (!dr.Table.Columns.Contains("订单编号"))
                {
                    throw new Exception("选择的Excel文件与平台不一致");
                }
                orderDTO.orderCode = dr["订单编号"].ToString();
                orderDTO.shopId = autoDeleteTrade;
                orderDTO.billType = 0;
                if (dr.Table.Columns.Contains("下单时间"))
                {
                    // The raw cell object, not its text, goes to DataConvert.ToDateTime, so a cell
                    // the provider already typed as a date is passed as that value.
                    orderDTO.tradeTime = DataConvert.ToDateTime(dr["下单时间"]);
                }
                if (dr.Table.Columns.Contains("订单状态"))
                {
                    switch (dr["订单状态"].ToString())
                    {
                        case "等待买家付款": orderDTO.state = 0; break;
                        case "等待卖家发货": orderDTO.state = 1; break;
                        case "等待买家收货": orderDTO.state = 2; break;
                        case "交易成功": orderDTO.state = 3; break;
                        case "交易关闭": orderDTO.state = 4; break;
                        default: orderDTO.state = 0; break;
                    }
                }
                else
                {
                    throw new MissingFieldCsvException("字段缺失");
                }
                orderDTO.buyerNick = dr.Table.Columns.Contains("买家昵称")
                                                                             ? dr["买家昵称"].ToString()
                                                                             : String.Empty;
                if (dr.Table.Columns.Contains("买家联系电话"))
                {
                    orderDTO.buyerPhone = dr["买家联系电话"].ToString();
                }
                else
                {
                    throw new MissingFieldCsvException("字段缺失");
                }
                orderDTO.buyerEmail = dr.Table.Columns.Contains("买家电子邮箱")
                                                                             ? dr["买家电子邮箱"].ToString()
                                                                             : String.Empty;
                orderDTO.buyerMessage = dr.Table.Columns.Contains("买家留言")
                                                                             ? dr["买家留言"].ToString()
                                                                             : String.Empty;
                orderDTO.postFee = dr.Table.Columns.Contains("运费")
                                                                             ? DataConvert.ToDecimal(dr["运费"].ToString())
                                                                             : 0;

                orderDTO.payment = dr.Table.Columns.Contains("实收款")
                                                                             ? DataConvert.ToDecimal(dr["实收款"].ToString())
                                                                             : 0;

                orderDTO.tradeCode = dr.Table.Columns.Contains("交易号")
                                                                             ? dr["交易号"].ToString()
                                                                             : String.Empty;

                if (dr.Table.Columns.Contains("收货人姓名"))
                {
                    orderDTO.receiverName = dr["收货人姓名"].ToString();
                }
                else
                {
                    throw new MissingFieldCsvException("字段缺失");
                }
                if (dr.Table.Columns.Contains("收货人详细地址"))
                {
                    orderDTO.receiverStreetAddress = dr["收货人详细地址"].ToString();
                }
                else
                {
                    throw new MissingFieldCsvException("字段缺失");
                }

                orderDTO.logisticsCompany = dr.Table.Columns.Contains("物流公司名称")
                                                                             ? dr["物流公司名称"].ToString()
                                                                             : String.Empty;
                if (dr.Table.Columns.Contains("运输方式"))
                {
                    switch (dr["运输方式"].ToString())
                    {
                        case "无需运送": orderDTO.shippingType = 0; break;
                        case "卖家包邮": orderDTO.shippingType = 1; break;
                        case "平邮": orderDTO.shippingType = 2; break;
                        case "快递": orderDTO.shippingType = 3; break;
                        case "EMS": orderDTO.shippingType = 4; break;
                        case "卖家配送": orderDTO.shippingType = 0; break;
                        case "亚马逊配送": orderDTO.shippingType = 8; break;
                        default: orderDTO.shippingType = 0; break;
                    }
                }
                else
                {
                    orderDTO.shippingType = 0;
                }
                if (dr.Table.Columns.Contains("配送服务"))
                {
                    orderDTO.buyerIMAccount = dr["配送服务"].ToString();
                }
                if (dr.Table.Columns.Contains("支付方式"))
                {
                    switch (dr["支付方式"].ToString())
                    {
                        case "支付宝": orderDTO.payAcountType = 0; break;
                        case "财付通": orderDTO.payAcountType = 1; break;
                        case "百付宝": orderDTO.payAcountType = 2; break;
                        case "货到付款": orderDTO.payAcountType = 3; break;
                        default: orderDTO.payAcountType = 0; break;
                    }

                }
                else
                {
                    orderDTO.payAcountType = 0;//默认支付宝
                }
                orderDTO.logisticsNo = dr.Table.Columns.Contains("运单号")
                                                                             ? dr["运单号"].ToString()
                                                                             : String.Empty;
                if (dr.Table.Columns.Contains("收货人手机，电话"))
                {
                    orderDTO.receiverPhone = dr["收货人手机，电话"].ToString();
                }
                else
                {
                    throw new MissingFieldCsvException("字段缺失");
                }
                orderDTO.sellerMessage = dr.Table.Columns.Contains("卖家发货留言")
                                                                             ? dr["卖家发货留言"].ToString()
                                                                             : String.Empty;
                orderDTO.receiverDistrict = dr.Table.Columns.Contains("收货人所在地区")
                                                                             ? dr["收货人所在地区"].ToString()
                                                                             : String.Empty;
                if (dr.Table.Columns.Contains("收货人所在地区ID"))
                {
                    orderDTO.receiverDistrictID = CommonUtil.DataConvert.ToInt(dr["收货人所在地区ID"].ToString());
                }
                else
                {
                    orderDTO.receiverDistrictID = null;
                }
                orderDTO.renrafenUserName = LoginUser.CurrentUser.UserName; ;
                orderDTO.modifyTime = DateTime.Now;
            }
            catch (Exception e)
            {
                if (e.Message == "选择的Excel文件与平台不一致")
                {
                    throw new Exception(e.Message);
                }
                // The Excel mismatch text and missing required columns reach the caller. Other
                // errors are logged here.
                if (e is MissingFieldCsvException)
                {
                    throw;
                }
                NetShopEngine.ExceptionLog.WriteLog(e);
            }
        }
        /// <summary>
        /// Excel counterpart of HandleOrderProduct, with the same catalog lookup and optional
        /// columns. It throws MissingFieldCsvException when 订单状态 is absent, but its catch rethrows
        /// only the Excel mismatch text. Any other exception is logged, and the line keeps its
        /// partial values.
        /// </summary>
        private void HandleExcellOrderProduct(OrderProductPropertyDTO orderProductDTO, DataRow dr)
        {
            try
            {
                orderProductDTO.bill_order_id = 0;
                if (!dr.Table.Columns.Contains("商品名称"))
                {
                    throw new Exception("选择的CSV文件与平台不一致");
                }
                // HandleExcellOrder runs first for each row and already rejects tables without
                // 订单编号, so this indexer always finds the column on that path.
                orderProductDTO.orderCode = dr["订单编号"].ToString();
                orderProductDTO.productName = dr["商品名称"].ToString();
                DataUtil.EntityCustom query = new DataUtil.EntityCustom();

                // Same LIKE lookup as the text path, using the cell's text.
                DataTable dt = query.FindDtBySql(string.Format("select id,photo from sp_item where name like '%{0}%'", EscapeSqlLiteral(dr["商品名称"].ToString())));
                if (dt.Rows.Count > 0)
                {
                    orderProductDTO.productId = DataConvert.ToInt(dt.Rows[0]["id"].ToString());
                    DataTable dtPic = new EntityCustom().FindDtBySql("select localPath"
                                                                               + " from sp_pictures where itemId = "
                                                                               + orderProductDTO.productId.ToString() + " and picIndex=0");
                    if (dtPic.Rows.Count > 0)
                    {
                        orderProductDTO.photo = dtPic.Rows[0]["localPath"].ToString();
                    }
                }
                else
                {
                    orderProductDTO.productId = null;
                }

                if (dr.Table.Columns.Contains("订单状态"))
                {
                    switch (dr["订单状态"].ToString())
                    {
                        case "等待买家付款": orderProductDTO.productState = 0; break;
                        case "等待卖家发货": orderProductDTO.productState = 1; break;
                        case "等待买家收货": orderProductDTO.productState = 2; break;
                        case "交易成功": orderProductDTO.productState = 3; break;
                        case "交易关闭": orderProductDTO.productState = 4; break;
                        default: orderProductDTO.productState = 0; break;
                    }
                }
                else
                {
                    throw new MissingFieldCsvException("字段缺失");
                }                

                orderProductDTO.price = dr.Table.Columns.Contains("单价")
                                                                                     ? DataConvert.ToDecimal(dr["单价"].ToString())
                                                                                     : 0;
                orderProductDTO.nums = dr.Table.Columns.Contains("数量")
                                                                                     ? DataConvert.ToInt(dr["数量"].ToString())
                                                                                     : 0;

                orderProductDTO.adjustFee = dr.Table.Columns.Contains("调价")
                                                                                     ? DataConvert.ToDecimal(dr["调价"].ToString())
                                                                                     : 0;

                orderProductDTO.totalPrice = dr.Table.Columns.Contains("实收款")
                                                                                     ? DataConvert.ToDecimal(dr["实收款"].ToString())
                                                                                     : 0;

                orderProductDTO.skuOuterCode = dr.Table.Columns.Contains("商家编码")
                                                                                     ? dr["商家编码"].ToString()
                                                                                     : String.Empty;
                orderProductDTO.invoiceRequirement = dr.Table.Columns.Contains("发票要求")
                                                                                     ? dr["发票要求"].ToString()
                                                                                     : String.Empty;
                orderProductDTO.buyerSelectedInvoiceCategory = dr.Table.Columns.Contains("发票类型")
                                                                                     ? dr["发票类型"].ToString()
                                                                                     : String.Empty;
                orderProductDTO.invoiceTitle = dr.Table.Columns.Contains("发票抬头")
                                                                                     ? dr["发票抬头"].ToString()
                                                                                     : String.Empty;
                orderProductDTO.invoiceInformation = dr.Table.Columns.Contains("发票信息")
                                                                                     ? dr["发票信息"].ToString()
                                                                                     : String.Empty;
                orderProductDTO.productSellProperty = dr.Table.Columns.Contains("商品属性")
                                                                                     ? dr["商品属性"].ToString()
                                                                                     : String.Empty;
                orderProductDTO.curTotalPrice = orderProductDTO.totalPrice;
                orderProductDTO.curAdjustFee = orderProductDTO.curAdjustFee;
                orderProductDTO.modifyTime = DateTime.Now;
            }
            catch (Exception e)
            {
                if (e.Message == "选择的Excel文件与平台不一致")
                {
                    throw new Exception(e.Message);
                }
                NetShopEngine.ExceptionLog.WriteLog(e);
            }
        }
        /// <summary>
        /// DoWork handler for the whole import. A file whose extension is exactly .csv, compared
        /// case-sensitively, is parsed as delimited text; any other extension is read as an Excel
        /// workbook. Both paths build one order and one product line per row, group them in
        /// orderList and hand the list to orderDetailService.AddNewOrder. A failure sets e.Result
        /// to 错误 and sends an error message, and cancellation sets e.Cancel.
        /// </summary>
        public override void ImportCsvData(object sender, DoWorkEventArgs e)
        {

            // The encoding is detected once and reused each time the file is reopened below.
            _fileEncoding = GetFileEncoding(this.filePath);            
            // order and orderProduct are replaced with new DTOs for every row. These first
            // instances are only read by the first progress message.
            OrderPropertyDTO order = new OrderPropertyDTO();
            OrderProductPropertyDTO orderProduct = new OrderProductPropertyDTO();
            DataTable dtExcell=null;
            // etc counts rows that failed during handling. The reported success count is the row
            // count minus etc.
            int etc = 0;
            IDbHelper dbHelper = null;
            worker = sender as BackgroundWorker;
            int items = 0;
            StreamReader sr=null;
            FileInfo f1 = new FileInfo(this.filePath);
            try
            {
                if (f1.Extension == ".csv")
                {
                    List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
                    // The loops below use worker.CancellationPending and ReportProgress, so the
                    // sender must be a BackgroundWorker; otherwise the general catch reports
                    // 导入时发生错误.
                    if (worker == null)
                    {
                        throw new Exception("导入时发生错误");
                    }
                    sr = new StreamReader(this.filePath, _fileEncoding);
                    // First attempt, using the configured delimiter and the first line as headers.
                    // ParseError makes a record with too few fields raise an error instead of
                    // filling blanks.
                    using (csv = new CsvReader(sr, true,delimiter))
                    {                        
                        csv.MissingFieldAction = MissingFieldAction.ParseError;
                        // Reading FieldCount forces the header line to be parsed. If that throws,
                        // the file is reopened, two lines are skipped when isTaoBao5 is set, and
                        // it is parsed again with the other delimiter: comma if the configured one
                        // was tab, tab otherwise.
                        try { if (csv.FieldCount <= 0) { } }
                        catch (Exception)
                        {
                            if (sr != null) { sr.Close(); sr.Dispose(); sr = null; }
                            sr = new StreamReader(this.filePath,_fileEncoding);
                            if (isTaoBao5) { sr.ReadLine(); sr.ReadLine(); }
                            if (csv != null)
                            {
                                csv.Dispose();
                            }
                            csv = new CsvReader(sr, true, delimiter == '\t' ? ',' : '\t');
                            var c = csv.FieldCount;
                        }
                        // A header that parses into at most one field means the delimiter did not
                        // split it, so the same reopen and swap is done. For example, a
                        // comma-separated file read with tab gives one header field and is reread
                        // with comma.
                        if (csv.FieldCount <= 1)
                        {
                            if (sr != null) 
                            { 
                                sr.Close(); 
                                sr.Dispose(); 
                                sr = null; 
                            }
                            sr = new StreamReader(this.filePath, _fileEncoding);
                            if (isTaoBao5) 
                            { 
                                sr.ReadLine(); 
                                sr.ReadLine(); 
                            }
                            if (csv != null) 
                            {
                                csv.Dispose(); 
                            }                            
                            csv = new CsvReader(sr, true, delimiter == '\t' ? ',' : '\t');   
                            var c = csv.FieldCount;
                        }
                        // Each record becomes a dictionary from trimmed header text to cell text.
                        // A later column whose trimmed header equals an earlier one overwrites it
                        // in the dictionary.
                        var headers = csv.GetFieldHeaders();
                        while (csv.ReadNextRecord())
                        {
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                break;
                            }
                            var record = new Dictionary<string, string>();
                            try
                            {
                                for (int i = 0; i < headers.Length; i++)
                                {
                                    record[headers[i].TrimEnd()] = csv[i];
                                }
                            }
                            catch (Exception)
                            {
                                // A row whose fields cannot be read is dropped here. It is not
                                // added to result or counted in items, so it never appears in the
                                // final totals.
                                continue;
                            }
                            result.Add(record);
                            items++;
                        }
                        SendMessage("", items);
                    }
                    // Fallback when the attempts above gave no rows, or a first row with only one
                    // column: the file is read once more with a comma delimiter. In this pass, a
                    // row that cannot be read ends the import with 请选择正确的csv格式导入 instead of being
                    // skipped.
                    if (result.Count == 0 || result[0].Count == 1)
                    {
                        result.Clear();
                        if (sr != null) 
                        {
                            sr.Close(); 
                            sr.Dispose(); 
                            sr = null;
                        }
                        sr = new StreamReader(this.filePath, _fileEncoding);
                        if (isTaoBao5)
                        {
                            sr.ReadLine(); 
                            sr.ReadLine();
                        }
                        if (csv != null)
                        {
                            csv.Dispose();
                        }                        
                        csv = new CsvReader(sr, true, ',');//仅在csv无分割的现象下验证并支持此方式导入
                        
                        using (csv)
                        {
                            csv.MissingFieldAction = MissingFieldAction.ParseError;
                            var c = csv.FieldCount;
                            var headers = csv.GetFieldHeaders();
                            while (csv.ReadNextRecord())
                            {
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    break;
                                }
                                var record = new Dictionary<string, string>();
                                try
                                {
                                    for (int i = 0; i < headers.Length; i++)
                                    {
                                        record[headers[i].TrimEnd()] = csv[i];
                                    }
                                }
                                catch (Exception)
                                {
                                    throw new Exception("请选择正确的csv格式导入");
                                }
                                result.Add(record);
                                items++;
                            }
                             SendMessage("", items);
                        }                        
                    }
                    // items restarts so that ReportProgress counts handled rows from 1, and
                    // orderList starts empty for this import.
                    items = 0;
                    orderList = new List<OrderPropertyDTO>();
                    foreach (var record in result)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        dbHelper = DbHelperFactory.GetDbHelper();
                        try
                        {
                            worker.ReportProgress(++items, "正在导入: " + order.orderCode + "...");
                            order = new OrderPropertyDTO();
                            orderProduct = new OrderProductPropertyDTO();
                            // The presence of 商品名称 picks the layout: detail-row handlers when
                            // present, template handlers when absent. The order handler runs
                            // first, so an exception it raises stops the row before its product
                            // handler and the grouping run.
                            if (record.ContainsKey("商品名称"))
                            {
                                this.HandleOrder(order, record);
                                this.HandleOrderProduct(orderProduct, record);
                                ContainOrderAndProduct(order, orderProduct);
                            }
                            else
                            {
                                this.HandlerOrderInTaobaoTemplate(order, record);
                                this.HandlerOrderProductInTaobaoTemplate(orderProduct, record);
                                ContainOrderAndProduct(order, orderProduct);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The mismatch text becomes KeyNotFoundException, so the outer catch
                            // ends the whole import with the platform-mismatch message. Any other
                            // exception, including MissingFieldCsvException for a required column,
                            // fails only this row: it is logged, counted in etc, and the row skips
                            // AddNewOrder.
                            if (ex.Message == "选择的CSV文件与平台不一致")
                            {
                                throw new KeyNotFoundException();
                            }
                            NetShopEngine.ExceptionLog.WriteLog("导入CSV时出错，部分字段可能缺失，" + ex.ToString());
                            etc++;
                            continue;
                        }
                        // AddNewOrder receives the whole accumulated orderList, not just the
                        // current order, after every row handled without an exception.
                        orderDetailService.AddNewOrder(dbHelper, orderList);
                    }
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                    }
                    // Reports the rows read and the rows counted as imported; 10 rows with 2
                    // failures report 10 and 8. The third argument repeats the success count as
                    // text.
                    this.SendMessage("总共有" + result.Count.ToString() + "条数据，成功导入了"
                                               + (result.Count - etc) + "条数据...",
                     -1, (result.Count - etc).ToString(), lstNewItemIds);
                }
                else
                {
                    // The workbook is read through ExcelOperation.ExcelToDataSet with 订单列表统计 as
                    // its second argument. The row count is reported before any row is handled.
                    dtExcell = NetShop.Common.ExcelOperation.ExcelToDataSet(this.filePath, "订单列表统计");
                    SendMessage("", dtExcell.Rows.Count);
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                    }
                    orderList = new List<OrderPropertyDTO>();
                    // Each row goes through HandleExcellOrder, HandleExcellOrderProduct and
                    // ContainOrderAndProduct, and a failing row is logged and counted in etc. The
                    // grouped list is saved once after the loop, with the dbHelper fetched for the
                    // last row.
                    foreach (DataRow dr in dtExcell.Rows)
                    {
                        try
                        {
                            worker.ReportProgress(++items, "正在导入: " + order.orderCode + "...");
                            dbHelper = DbHelperFactory.GetDbHelper();
                            order = new OrderPropertyDTO();
                            orderProduct = new OrderProductPropertyDTO();                            
                                this.HandleExcellOrder(order, dr);
                                this.HandleExcellOrderProduct(orderProduct, dr);
                                ContainOrderAndProduct(order, orderProduct);
                        }
                        catch (Exception ex)
                        {
                            // As in the text loop, the Excel mismatch text ends the whole import
                            // through KeyNotFoundException.
                            if (ex.Message == "选择的Excel文件与平台不一致")
                            {
                                throw new KeyNotFoundException();
                            }
                            NetShopEngine.ExceptionLog.WriteLog("导入Excel时出错，部分字段可能缺失，" + ex.ToString());
                            etc++;
                        }
                    }
                    orderDetailService.AddNewOrder(dbHelper, orderList);
                     
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                    }
                        this.SendMessage("总共有" + dtExcell.Rows.Count.ToString() + "条数据，成功导入了"
                              + (dtExcell.Rows.Count - etc) + "条数据...",
                           -1, (dtExcell.Rows.Count - etc).ToString(), lstNewItemIds);
                    
                }
            }
            catch (KeyNotFoundException)
            {
                // e.Result is handed to the worker's RunWorkerCompleted handler together with the
                // message sent here.
                e.Result = "错误";
                this.SendMessage("发生错误：选择文件与平台不一致，请重新选择文件或平台", -1);
            }
            catch (MissingFieldCsvException ex)
            {
                // Reached only when this exception escapes the row loops. The per-row catches
                // absorb the ones the handlers throw.
                NetShopEngine.ExceptionLog.WriteLog(ex);
                e.Result = "错误";
                this.SendMessage("发生错误：文件数据错误，字段缺失", -1);
            }
            catch (MalformedCsvException ex)
            {
                NetShopEngine.ExceptionLog.WriteLog(ex);
                e.Result = "错误";
                this.SendMessage("发生错误：不能解析文件,请选择与导入文件相匹配的平台", -1);
            }
            catch (Exception ex)
            {
                string msgError = ex.Message;
                // The provider's resource-not-found message is replaced with a prompt to choose a
                // proper CSV file. Every other message is shown and logged as it is.
                if (ex.Message.IndexOf("未能找到任何适合于指定的区域性或非特定区域性的资源") >= 0)
                {
                    msgError = "请选择正确的csv格式导入";
                }
                NetShopEngine.ExceptionLog.WriteLog(msgError);
                e.Result = "错误";
                this.SendMessage("发生错误：" + msgError, -1);
            }
            finally
            {
                // Closes the last reader opened. Earlier readers were closed and replaced when the
                // delimiter was swapped.
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
        }
        /// <summary>
        /// Opens an Excel 8.0 workbook through the Jet 4.0 OLE DB provider and loads every row of
        /// the sheet named Sheet0 into a DataSet. It returns the first table after ConvertDataTable
        /// has promoted a header row if one is needed.
        /// </summary>
        public DataTable ExcelToDataSet(string filename)
        {
            string strConn = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Extended Properties=Excel 8.0;" + "data source=" + filename;
            //创建连接对象
            OleDbConnection conn = new OleDbConnection(strConn);
            string strExcel = " SELECT * FROM [Sheet0$]";
            //创建数据适配器对象
            conn.Open();
            OleDbDataAdapter myCommand = new OleDbDataAdapter(strExcel, conn);
            DataSet ds = new DataSet();
            myCommand.Fill(ds);
            conn.Close();
            return ConvertDataTable(ds.Tables[0]);
        }
        /// <summary>
        /// If the first column is not already named 订单编号, the first data row is taken as the
        /// header: each column is renamed to that row's text at its own index, and the row is
        /// removed. For example, columns named X and Y with a first row of 订单编号 and 商品名称 become
        /// columns 订单编号 and 商品名称. A table with no rows or no columns is returned unchanged, and two
        /// equal header texts make the rename throw DuplicateNameException.
        /// </summary>
        private DataTable ConvertDataTable(DataTable dt)
        {
            if (dt.Rows.Count > 0 && dt.Columns.Count > 0)
            {
                if (dt.Columns[0].ColumnName !="订单编号")
                {
                    foreach (DataColumn dc in dt.Columns)
                    {
                        dc.ColumnName = dt.Rows[0][dt.Columns.IndexOf(dc)].ToString();
                    }
                    dt.Rows.RemoveAt(0);
                }
            }
            return dt;
        }
        /// <summary>
        /// 关联订单和产品到订单订购产品表中
        /// </summary>
        /// <param name="orderDTO"></param>
        /// <param name="orderPructucDTO"></param>
        private void ContainOrderAndProduct(OrderPropertyDTO orderDTO, OrderProductPropertyDTO orderPructucDTO)
        {

            // Groups by exact, case-sensitive order code, scanning orderList from the start. On a
            // match, the product is appended to the order already in the list and the new orderDTO
            // is dropped, so the order fields come from the first row seen for that code. Rows for
            // codes A, B and A give two orders, and A holds two products.
            bool blContain = false;
            foreach (var item in orderList)
            {
                if (orderDTO.orderCode.Equals(item.orderCode))
                {
                    item.orderProducts.Add(orderPructucDTO);
                    blContain = true;
                    break;
                }
            }
            // A new code gets its own one-item product list, and the order is appended to
            // orderList.
            if (!blContain)
            {
                List<OrderProductPropertyDTO> lstOrderProduct = new List<OrderProductPropertyDTO>();
                lstOrderProduct.Add(orderPructucDTO);
                orderDTO.orderProducts = lstOrderProduct;
                orderList.Add(orderDTO);
            }
        }

    }
}
