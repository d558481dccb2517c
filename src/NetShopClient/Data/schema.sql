-- The program's database (SQLite). Created by the program at start when the file is missing.

-- start: logins and per-user settings
create table sys_loginUser (id integer primary key autoincrement, userName nvarchar(100), password nvarchar(400), lastLoginTime datetime);
create table sys_userConfig (id integer primary key autoincrement, sszgUserName nvarchar(100), sectionGroup nvarchar(100), section nvarchar(100), configKey nvarchar(100), configValue ntext, sectionName nvarchar(100) as (section));

-- platforms and shops
create table sys_sysInfo (id int primary key, name nvarchar(50));
insert into sys_sysInfo (id, name) values (0, '本地图片库');
insert into sys_sysInfo (id, name) values (1, '淘宝');
insert into sys_sysInfo (id, name) values (2, '拍拍');
insert into sys_sysInfo (id, name) values (5, '亚马逊');
insert into sys_sysInfo (id, name) values (6, '品聚');
insert into sys_sysInfo (id, name) values (8, 'QQ网购');
create table sys_shop (id integer primary key autoincrement, sysId int, name nvarchar(100), sellerId nvarchar(100), sszgUserName nvarchar(100), isDelete int default 0, userName nvarchar(100), appKey nvarchar(100), appSecret nvarchar(200), awsSecret nvarchar(200), remark nvarchar(500));
create table sys_shopSort (id integer primary key autoincrement, shopId int, sortName nvarchar(100), parentId int default 0, keys nvarchar(50));

-- dictionaries
create table sys_sysEnum (id integer primary key autoincrement, sysId int, code nvarchar(50), name nvarchar(100), value nvarchar(100));
create table sys_sysDistrict (id integer primary key autoincrement, sysId int, parentId int default 0, parent nvarchar(100), district nvarchar(100), code nvarchar(50));
create table sys_sysSort (id integer primary key autoincrement, sysId int, name nvarchar(200), parentId int default 0, keys nvarchar(100));
create table sys_sysProperty (id integer primary key autoincrement, sysId int, sortId int, name nvarchar(200), keys nvarchar(100), value ntext, parentId int default 0, valueType int default 0, isSellPro int default 0, parentPropertyValue nvarchar(200), allowNull int default 1);
create table sys_downloadPropertyInfo (id integer primary key autoincrement, sortId int, sortType int default 0, downloadState int default 0, updateState int default 0, latestUpdateTime datetime);

-- shops, accounts and settings
create table sys_shopDefaultValue (id integer primary key autoincrement, shopId int, province nvarchar(50), provinceName nvarchar(100), city nvarchar(50), cityName nvarchar(100), shipWay int, shipWayName nvarchar(100), useShipTpl nvarchar(10), shipTplId int, shipSlow decimal(18,2), shipFast decimal(18,2), shipEMS decimal(18,2));
create table sys_deliveryAddress (id integer primary key autoincrement, shopId int, addressType int, contact nvarchar(50), province nvarchar(50), city nvarchar(50), streetAddress nvarchar(200), zip nvarchar(20), telephone nvarchar(50), mobile nvarchar(50), companyName nvarchar(100), isDefault int default 0);
create table sys_shipTpl (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_afterSaleTpl (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_precedence (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_wareHouse (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_tmallBrand (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_tmallProduct (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(200), brandCode nvarchar(50));
create table sys_downloadTask (id integer primary key autoincrement, shopId int, contentType int, state int default 0, createTime datetime, isDelete int default 0, isSpecific int default 0, msg nvarchar(500), modifyTime datetime);
create table sys_uploadTaskDetail (id integer primary key autoincrement, shopId int, del int default 0, contentType int, dataOperateCode nvarchar(50), dataOperateValue int, operateId int, uploadEntityId int, dataName nvarchar(200), operateName nvarchar(100), uploadState int default 0, priority int default 0, createTime datetime, detailUrl nvarchar(500), uploadFailMsg ntext, modifyTime datetime);
create table sys_synchData (id integer primary key autoincrement, shopId int, contentType int, state int default 0, synchKey nvarchar(50), openTime datetime, closeTime datetime);
create table sys_role (id integer primary key autoincrement, roleName nvarchar(50), pwd nvarchar(200), functionIds nvarchar(500), sszgUserName nvarchar(100));
create table sys_function (id int primary key, name nvarchar(50));
insert into sys_function (id, name) values (1, '店铺管理');
insert into sys_function (id, name) values (2, '商品管理');
insert into sys_function (id, name) values (3, '订单管理');
insert into sys_function (id, name) values (4, '下载');
insert into sys_function (id, name) values (5, '上传');
insert into sys_function (id, name) values (6, '系统设置');
create table sys_gridView (id integer primary key autoincrement, controlName nvarchar(100), fileName nvarchar(100));
create table sys_gridViewColumn (id integer primary key autoincrement, gridViewId int, columnName nvarchar(100), isSelect int default 1, sortIndex int default 0, headerText nvarchar(100));
insert into sys_gridView (id, controlName, fileName) values (1, 'gridShops', 'MainForm');
insert into sys_gridViewColumn (gridViewId, columnName, isSelect, sortIndex) values (1, '编号', 1, 0);
insert into sys_gridViewColumn (gridViewId, columnName, isSelect, sortIndex) values (1, '店铺', 1, 1);
insert into sys_gridViewColumn (gridViewId, columnName, isSelect, sortIndex) values (1, '平台', 1, 2);
create table sys_favorite (id integer primary key autoincrement, name nvarchar(200), url nvarchar(1000), pic nvarchar(500), parentId int default 0, remark nvarchar(500), favoriteType int, sortIndex int, createDate datetime, modifyDate datetime, sszgUserName nvarchar(100));
create table sys_dataUpdateInfo (id integer primary key autoincrement, version nvarchar(20), updateTime datetime);
insert into sys_sysEnum (sysId, code, name, value) select id, 'yflx', '卖家承担运费', '1' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'yflx', '买家承担运费', '2' from sys_sysInfo where id>0;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '', '浙江省', '330000' from sys_sysInfo;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '浙江省', '杭州市', '330100' from sys_sysInfo;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '浙江省', '宁波市', '330200' from sys_sysInfo;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '', '上海', '310000' from sys_sysInfo;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '上海', '上海市', '310100' from sys_sysInfo;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '', '广东省', '440000' from sys_sysInfo;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '广东省', '广州市', '440100' from sys_sysInfo;
insert into sys_sysDistrict (sysId, parent, district, code) select id, '广东省', '深圳市', '440300' from sys_sysInfo;
-- products. A product of a shop is a row of sp_item; a template is a row with isTmp=1, a
-- product in the recycle bin one with isDelete=1. spSortId is its platform category, shopSortIds and
-- shopSortNames its shop categories (sys_shopSort, joined by commas). Its parts are rows keyed by itemId.
create table sp_item (id integer primary key autoincrement, shopId int, sysId int, name nvarchar(200), code nvarchar(100),
  spSortId int default 0, shopSortIds nvarchar(400), shopSortNames nvarchar(1000), price decimal(18,2) default 0, nums int default 0,
  state int default 0, isTmp int default 0, isDelete int default 0, onLineKey nvarchar(100), kcItemId int default 0, parentId int default 0,
  newOrOld nvarchar(20), province nvarchar(50), city nvarchar(50), photo nvarchar(400), sellType nvarchar(20), priceRise decimal(18,2),
  limitNums int, validDate nvarchar(20), shipWay nvarchar(20), useShipTpl nvarchar(20), shipSlow decimal(18,2), shipFast decimal(18,2),
  shipEMS decimal(18,2), onSell nvarchar(20), onSellDate datetime, onSellHour nvarchar(10), onSellMin nvarchar(10), payType nvarchar(20),
  isRmd nvarchar(10), isReturn nvarchar(10), isTicket nvarchar(10), isRepair nvarchar(10), isAutoPub nvarchar(10),
  sszgUserName nvarchar(100), crtDate datetime, modifyDate datetime, afterSaleId nvarchar(50), shipTplId int default 0, provinceName nvarchar(100), cityName nvarchar(100), sellTypeName nvarchar(50), shipWayName nvarchar(50), ticketName nvarchar(20), repairName nvarchar(20), discount nvarchar(10), weight decimal(18,2), size nvarchar(50), subStock int, photoModified int default 0, isPaipaiNewStock int default 0, picUploadId int default 0);
create table sp_itemContent (id integer primary key autoincrement, itemId int, content ntext);
create table sp_property (id integer primary key autoincrement, itemId int, sysId int, propertyId int, name nvarchar(200), value nvarchar(400), isSellPro int default 0, aliasName nvarchar(200), modifyTime datetime);
create table sp_sellProperty (id integer primary key autoincrement, itemId int, sysId int, sellProInfos nvarchar(400), price decimal(18,2), nums int, code nvarchar(100), remark nvarchar(400), skuId nvarchar(50), saleAttr nvarchar(400));
create table sp_sysSort (id integer primary key autoincrement, itemId int, sysId int, sysSortId int);
create table sp_customProperty (id integer primary key autoincrement, itemId int, sysId int, customPropertyName nvarchar(200));
create table sp_customPropertyValue (id integer primary key autoincrement, itemId int, sysId int, customPropertyName nvarchar(200), customPropertyValue nvarchar(400), customPropertyId int, customPropertyValueId nvarchar(50), customPropertyAliasName nvarchar(200), customPropertyValueName nvarchar(200));
create table sp_pictures (id integer primary key autoincrement, itemId int, localPath nvarchar(400), keys bigint default 0, picIndex int default 0);
create table sp_foodSecurity (id integer primary key autoincrement, itemId int, sysId int, prdLicenseNo nvarchar(100), designCode nvarchar(100),
  factory nvarchar(200), factorySite nvarchar(200), contact nvarchar(100), mix nvarchar(400), planStorage nvarchar(200), period nvarchar(50),
  foodAdditive nvarchar(200), supplier nvarchar(200), productDateStart datetime, productDateEnd datetime, stockDateStart datetime, stockDateEnd datetime);
-- changes waiting for the sync: operationType is a ListOperationEnum, isUpload 0 waiting, 1 sent, -1 failed
create table sp_listOperation (id integer primary key autoincrement, shopId int, itemId int, operationType int, isUpload int default 0, dataPart nvarchar(50), modifyTime datetime);
-- the category property pages cached under Html\Sort (htmlType 0 category page, 1 sell-property page)
create table sys_sortHtml (id integer primary key autoincrement, sortId int, htmlType int, updateState int default 0, modifyTime datetime);
-- groups of matching categories of the platforms (prdSortId is the group)
create table sys_prdSortRel (id integer primary key autoincrement, prdSortId int, prdSysSortId int);
-- the merchant's own products, their pictures and sell properties
create table cp_item (id integer primary key autoincrement, shopId int, sortId int, code nvarchar(100), name nvarchar(200), price decimal(18,2));
create table cp_itemPic (id integer primary key autoincrement, cpItemId int, shopId int, localPath nvarchar(400), keys bigint default 0, picIndex int default 0);
create table cp_itemSellPro (id integer primary key autoincrement, cpItemId int, name nvarchar(200), value nvarchar(400));
-- the presenters' names for the same products: prd_product (a product with its description; its local
-- category is its first shop category, isLocal a product of the local shop), prd_online (the products of
-- the platforms' shops; isUpload -1 when a change failed, 0 while one waits, else 1) and prd_sysSort.
create view prd_product as
select i.id, i.name, i.code, i.shopId, i.isDelete, i.isTmp as isProductTpl, case when i.sysId=0 then 1 else 0 end as isLocal,
  cast(case when ifnull(i.shopSortIds,'')='' then 0 when instr(i.shopSortIds,',')>0 then substr(i.shopSortIds,1,instr(i.shopSortIds,',')-1) else i.shopSortIds end as int) as localSortId,
  i.newOrOld, i.province, i.city, i.photo, i.sellType, i.price, i.priceRise, i.nums, i.limitNums, i.validDate, i.shipWay, i.useShipTpl as isUseShipTpl,
  i.shipSlow, i.shipFast, i.shipEMS, i.onSell, i.onSellDate, i.onSellHour, i.onSellMin, i.payType, i.isRmd, i.isReturn, i.isTicket, i.isRepair,
  i.isAutoPub, c.content, i.crtDate, i.modifyDate, i.sszgUserName
from sp_item i left join sp_itemContent c on c.itemId=i.id;
create trigger prd_product_update instead of update on prd_product
begin
  update sp_item set name=new.name, modifyDate=new.modifyDate where id=old.id;
  update sp_itemContent set content=new.content where itemId=old.id;
  insert into sp_itemContent (itemId, content) select old.id, new.content where not exists (select 1 from sp_itemContent where itemId=old.id);
end;
create view prd_online as
select i.id, i.id as productId, i.shopId, i.state, i.isDelete,
  case when exists (select 1 from sp_listOperation o where o.itemId=i.id and o.isUpload=-1) then -1
       when exists (select 1 from sp_listOperation o where o.itemId=i.id and o.isUpload=0) then 0 else 1 end as isUpload
from sp_item i where i.isTmp=0 and i.sysId<>0;
create trigger prd_online_update instead of update on prd_online when new.isUpload=0 and old.isUpload<>0
begin
  insert into sp_listOperation (shopId, itemId, operationType, isUpload, modifyTime) values (old.shopId, old.id, 4, 0, datetime('now', 'localtime'));
end;
create view prd_sysSort as
select id as productId, spSortId as sysSortId from sp_item where spSortId>0
union select itemId, sysSortId from sp_sysSort;

-- batch edit, the description editor and duplicate products
-- the presenters' name for the sell properties of a product
create view prd_sellproperty as select id, itemId as productid, price from sp_sellProperty;
-- the groups of duplicate products that the product check finds (sameType 0 same name, 1 same
-- seller code; checkType 0 the whole check, else a sample) and their products (isSelect 1: the
-- product chosen to keep)
create table chk_sameName (id integer primary key autoincrement, checkType int default 0, sameType int default 0, shopId int, name nvarchar(200), code nvarchar(100), crtDate datetime);
create table chk_sameNameDetail (id integer primary key autoincrement, sameNameId int, productId int, isSelect int default 0);
-- orders: list, detail, remarks, ratings, shipping, prices
create table bill_order (id integer primary key autoincrement, shopId int, orderCode nvarchar(50), state int default 0, tradeTime datetime, payTime datetime, consignTime datetime, receiveEndTime datetime, modifyTime datetime,
  buyerNick nvarchar(100), buyerMessage ntext, sellerMessage ntext, orderRemark ntext, closeReason nvarchar(200), payment decimal(18,2) default 0, postFee decimal(18,2) default 0, payAcountType int, shippingType int default 0,
  shipCompanyId int default 0, logisticsCompany nvarchar(100), logisticsNo nvarchar(50), deliveryAddressId int default 0, receiverName nvarchar(100), receiverDistrictId int, receiverDistrict nvarchar(200), receiverStreetAddress nvarchar(500),
  receiverZip nvarchar(20), receiverPhone nvarchar(50), receiverMobile nvarchar(50), isPrint int default 0, isDeliveryPrint int default 0, isInvoice int default 0, isAppraise int default 0, billType int default 0, buyerPhone nvarchar(50), buyerEmail nvarchar(100), buyerIMAccount nvarchar(100), tradeCode nvarchar(50), payAcount nvarchar(100), totalFee decimal(18,2) default 0, curPayment decimal(18,2) default 0);
create table bill_orderProduct (id integer primary key autoincrement, bill_order_id int, orderCode nvarchar(50), productGUID nvarchar(50), productName nvarchar(200), productSellProperty nvarchar(200), skuOuterCode nvarchar(100), photo nvarchar(500),
  price decimal(18,2) default 0, nums int default 0, adjustFee decimal(18,2) default 0, totalPrice decimal(18,2) default 0, curAdjustFee decimal(18,2) default 0, curTotalPrice decimal(18,2) default 0, productState int default 0, invoiceTitle nvarchar(200), productId int, invoiceRequirement nvarchar(50), buyerSelectedInvoiceCategory nvarchar(50), invoiceInformation nvarchar(200), modifyTime datetime, refundCode nvarchar(50));
create table bill_refundment (id integer primary key autoincrement, bill_order_id int, orderCode nvarchar(50), refundCode nvarchar(50), refundState int, refundFee decimal(18,2) default 0, reason nvarchar(200), createTime datetime, goodsStatus int default 0, buyerNick nvarchar(100));
create table bill_complain (id integer primary key autoincrement, orderCode nvarchar(50), complainCode nvarchar(50), shopId int, bill_order_id int, complainType nvarchar(50), complainTypeValue int default 0, complainState nvarchar(50), content ntext, buyerNick nvarchar(100), createTime datetime);
create table bill_appraise (id integer primary key autoincrement, bill_order_id int, bill_orderProduct_id int, orderCode nvarchar(50), appraiseLevel nvarchar(20), badReason nvarchar(50), content ntext, appraiseTime datetime);
create table bill_sendGoodsOperation (id integer primary key autoincrement, shipCompanyId int, logisticsCompany nvarchar(100), logisticsType int, deliveryAddressId int, expectedArriveTime nvarchar(20), operator nvarchar(100), operateTime datetime);
create table bill_sendGoodsRelOrder (id integer primary key autoincrement, bill_sendGoodsOperation_id int, bill_order_id int, orderCode nvarchar(50), orderState int, logisticsNo nvarchar(50), receiverName nvarchar(100), receiverAddress nvarchar(700), receiverPhone nvarchar(50));
create table sys_itemShortName (id integer primary key autoincrement, shopId int, itemName nvarchar(200), shortName nvarchar(100));
create table sys_shipCompany (id integer primary key autoincrement, name nvarchar(100), logisticsNoRule nvarchar(200), lastMailNo nvarchar(50));
create table sys_logisticsCompany (id integer primary key autoincrement, sysId int, shipCompanyId int, name nvarchar(100));
insert into sys_shipCompany (name, logisticsNoRule) values ('顺丰速运', '^\d{12}$');
insert into sys_shipCompany (name, logisticsNoRule) values ('EMS', '^[A-Z]{2}\d{9}[A-Z]{2}$');
insert into sys_shipCompany (name, logisticsNoRule) values ('申通快递', '^\d{12,13}$');
insert into sys_shipCompany (name, logisticsNoRule) values ('圆通速递', '^[A-Za-z0-9]{10,12}$');
insert into sys_logisticsCompany (sysId, shipCompanyId, name) select i.id, c.id, c.name from sys_sysInfo i, sys_shipCompany c where i.id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'pjdj', '好评', 'good' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'pjdj', '中评', 'neutral' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'pjdj', '差评', 'bad' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'cpyy', '商品与描述不符', '1' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'cpyy', '恶意拍下不付款', '2' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'cpyy', '服务态度差', '3' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) values (0, 'gbyy', '买家不想买了', '1');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'gbyy', '信息填写错误，重新拍', '2');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'gbyy', '卖家缺货', '3');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'gbyy', '其他原因', '4');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ycts', '3天', '3');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ycts', '5天', '5');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ycts', '7天', '7');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ycts', '10天', '10');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'yjsd', '1天', '1');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'yjsd', '2天', '2');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'yjsd', '3天', '3');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'yjsd', '5天', '5');
-- the order list grid
insert into sys_gridView (controlName, fileName) values ('gridOrders', 'OrderListForm');
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'shopName', '店铺', 1, 0 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'orderCode', '订单编号', 1, 1 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'buyerNick', '买家', 1, 2 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'stateName', '状态', 1, 3 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'payment', '实收款', 1, 4 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'postFee', '运费', 1, 5 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'tradeTime', '下单时间', 1, 6 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'receiverName', '收货人', 1, 7 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'logisticsCompany', '物流公司', 1, 8 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'logisticsNo', '运单号', 1, 9 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'orderRemark', '备注', 1, 10 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'sellerMessage', '卖家留言', 0, 11 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'receiveEndTime', '确认收货截止', 1, 12 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isDeliveryPrint', '已打快递单', 1, 13 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isPrint', '已打印', 0, 14 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isInvoice', '已开发票', 0, 15 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isAppraise', '已评价', 1, 16 from sys_gridView where controlName='gridOrders';
-- CSV and file import and export of products and orders
-- the columns of a product and its parts that the platforms' files carry
-- platform keys: of a shop category, of the parent's value that opens a child property; the values
-- of the category properties (value is the platform's key of the value, "pid:vid" on Taobao)
create table sys_sysPropertyValue (id integer primary key autoincrement, sysId int, sortId int, propertyId int, name nvarchar(200), value nvarchar(200), hasChildProperty int default 0, isStandardProduct int default 0);
insert into sys_sysEnum (sysId, code, name, value) values (1, 'xjcd', '全新', 'new');
insert into sys_sysEnum (sysId, code, name, value) values (1, 'xjcd', '二手', 'second');
insert into sys_sysEnum (sysId, code, name, value) values (1, 'xjcd', '个人闲置', 'unused');
-- the stock records of a Pellevo maker, by seller code (itemId 0 when no product has that code)
create table pellevo_bkInfo (id integer primary key autoincrement, sszgUserName nvarchar(100), skuCode nvarchar(100), bmCode nvarchar(100), warehouseName nvarchar(100),
  warehouseNums int default 0, waitSendNums int default 0, itemId int default 0, importTime datetime);

-- upload tasks. A task is a row of sys_uploadTaskDetail: uploadState is an UploadStateEnum (1 made,
-- 2 started, 3 sent, 4 failed with uploadFailMsg, 5 stopped), dataOperateCode/dataOperateValue its operation,
-- uploadEntityId the product (sp_item) or order (bill_order), operateId the change (sp_listOperation) or the
-- operation on the order. A task of an Amazon shop gathers many records, each a row of sys_uploadTaskDetailList
-- (targetId the product or order).
create table sys_uploadTaskDetailList (id integer primary key autoincrement, uploadTaskId int, shopId int, contentType int, dataOperateCode nvarchar(50),
  operateId int, targetId int, dataName nvarchar(200), uploadState int default 0, uploadFailMsg ntext, del int default 0, modifyTime datetime);
-- download tasks. A task of a shop (sys_downloadTask) takes the shop's products or orders that
-- its conditions let through (sys_downloadPrdCondition, sys_downloadOrderCondition; codes of the platform),
-- or the chosen ones (isSpecific=1); each record it takes is a detail with a state of its own. isDelete=1:
-- in the recycle bin. States: DownloadStateEnum, shown names "xzzt". sys_downloadMsg: what the engine did.
create table sys_downloadPrdCondition (id integer primary key autoincrement, taskId int, shopSortId int default 0, prdState nvarchar(20), isRmd nvarchar(10));
create table sys_downloadOrderCondition (id integer primary key autoincrement, taskId int, orderState nvarchar(50), complainState nvarchar(50), refundState nvarchar(50));
create table sys_downloadTaskDetail (id integer primary key autoincrement, taskId int, dataKey nvarchar(100), dataName nvarchar(200), dataId int default 0, state int, msg nvarchar(500), createTime datetime, modifyTime datetime);
create table sys_downloadMsg (id integer primary key autoincrement, sszgUserName nvarchar(100), taskId int, msg nvarchar(500), createTime datetime);
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '新建', '0');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '等待', '1');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '正在下载', '2');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '正在停止', '3');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '已停止', '4');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '已暂停', '5');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '已完成', '6');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '等待下载', '10');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '正在下载', '11');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '下载成功', '12');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '已停止', '13');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'xzzt', '下载失败', '14');
-- the download forms' lists: product states (bbzt), shop-window recommendation (tjbb), order states (ddzt),
-- complaint states (tszt) and after-sale states (shzt), valued by the platforms' codes
insert into sys_sysEnum (sysId, code, name, value) select id, 'bbzt', '出售中', 'onsale' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'bbzt', '仓库中', 'instock' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) values (0, 'tjbb', '橱窗推荐', 'true');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'tjbb', '未推荐', 'false');
insert into sys_sysEnum (sysId, code, name, value) select id, 'ddzt', '等待买家付款', 'WAIT_BUYER_PAY' from sys_sysInfo where id in (1, 6, 8);
insert into sys_sysEnum (sysId, code, name, value) select id, 'ddzt', '等待卖家发货', 'WAIT_SELLER_SEND_GOODS' from sys_sysInfo where id in (1, 6, 8);
insert into sys_sysEnum (sysId, code, name, value) select id, 'ddzt', '等待买家确认收货', 'WAIT_BUYER_CONFIRM_GOODS' from sys_sysInfo where id in (1, 6, 8);
insert into sys_sysEnum (sysId, code, name, value) select id, 'ddzt', '交易成功', 'TRADE_FINISHED' from sys_sysInfo where id in (1, 6, 8);
insert into sys_sysEnum (sysId, code, name, value) select id, 'ddzt', '交易关闭', 'TRADE_CLOSED' from sys_sysInfo where id in (1, 6, 8);
insert into sys_sysEnum (sysId, code, name, value) values (2, 'ddzt', '等待买家付款', 'DS_WAIT_BUYER_PAY');
insert into sys_sysEnum (sysId, code, name, value) values (2, 'ddzt', '等待卖家发货', 'DS_WAIT_SELLER_DELIVERY');
insert into sys_sysEnum (sysId, code, name, value) values (2, 'ddzt', '等待买家确认收货', 'DS_WAIT_BUYER_RECEIVE');
insert into sys_sysEnum (sysId, code, name, value) values (2, 'ddzt', '交易成功', 'DS_DEAL_END_NORMAL');
insert into sys_sysEnum (sysId, code, name, value) values (2, 'ddzt', '交易关闭', 'DS_DEAL_CANCELLED');
insert into sys_sysEnum (sysId, code, name, value) values (5, 'ddzt', '等待付款', 'Pending');
insert into sys_sysEnum (sysId, code, name, value) values (5, 'ddzt', '未发货', 'Unshipped');
insert into sys_sysEnum (sysId, code, name, value) values (5, 'ddzt', '部分发货', 'PartiallyShipped');
insert into sys_sysEnum (sysId, code, name, value) values (5, 'ddzt', '已发货', 'Shipped');
insert into sys_sysEnum (sysId, code, name, value) values (5, 'ddzt', '已取消', 'Canceled');
insert into sys_sysEnum (sysId, code, name, value) select id, 'tszt', '投诉中', 'COMPLAINING' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'tszt', '投诉已处理', 'COMPLAIN_FINISHED' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'shzt', '退款中', 'REFUNDING' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'shzt', '退款成功', 'REFUND_SUCCESS' from sys_sysInfo where id>0;
insert into sys_sysEnum (sysId, code, name, value) select id, 'shzt', '退款关闭', 'REFUND_CLOSED' from sys_sysInfo where id>0;
-- the downloaded orders go into the order tables (bill_order, bill_orderProduct)

-- product checks: the results of the checks, per user; checkType 0 a check of all products, 1 of chosen ones
-- (the duplicates go into chk_sameName and chk_sameNameDetail).
-- chk_productPic: each img tag of a description (picIndex from 1); pictureState 1 normal, 2 missing or unreachable, 3 no quoted src, 4 no src.
create table chk_productPic (id integer primary key autoincrement, productId int, productName nvarchar(200), picIndex int, pictureState int, sszgUserName nvarchar(100));
-- chk_productComplete: the required-field check of a product (id is the product's id); valid 0 when invalidReason names what is missing.
create table chk_productComplete (id int primary key, productName nvarchar(200), shopId int, valid int, invalidReason ntext, checkType int, sszgUserName nvarchar(100));
-- the kinds of check the check screen offers (the value is the kind the check runs)
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '全部检测', '0');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '重复商品', '3');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '描述图片', '2');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '必填项', '1');
-- platform product screens
-- Amazon: a product's Amazon parts, one row of each per product (itemId); its Amazon categories
-- (browse nodes) are sys_sysSort rows of platform 5, the first in sp_item.spSortId, all in sp_sysSort.
create table amazon_sp_item (id integer primary key autoincrement, itemId int, asin nvarchar(20), brand nvarchar(100), manufacturer nvarchar(100), picUrl nvarchar(400));
create table amazon_sp_itemWarranty (id integer primary key autoincrement, itemId int, warranty ntext);
create table amazon_sp_itemWarnings (id integer primary key autoincrement, itemId int, warnings ntext);
create table amazon_sp_itemKeyWords (id integer primary key autoincrement, itemId int, keyWords nvarchar(1000));
insert into sys_sysSort (sysId, name, parentId, keys) values (5, '图书', 0, 'books');
insert into sys_sysSort (sysId, name, parentId, keys) select 5, '小说', id, 'fiction' from sys_sysSort where sysId=5 and keys='books';
insert into sys_sysSort (sysId, name, parentId, keys) select 5, '计算机与互联网', id, 'computers' from sys_sysSort where sysId=5 and keys='books';
insert into sys_sysSort (sysId, name, parentId, keys) values (5, '手机', 0, 'wireless');
insert into sys_sysSort (sysId, name, parentId, keys) select 5, '手机配件', id, 'wireless-accessories' from sys_sysSort where sysId=5 and keys='wireless';
-- QQ buy: its products are sp_item rows of platform 8 (a group: the head and its children, parentId),
-- seen through qq_item; their pictures, shop categories, properties and stock per warehouse are
-- rows keyed by itemId (prices in fen); qq_stockInfo holds the warehouses of a shop (from the platform).
create view qq_item as select i.*, i.spSortId as sysSortId from sp_item i where i.sysId=8;
create table qq_itemPic (id integer primary key autoincrement, itemId int, picIndex int, picType int default 0, url nvarchar(400), localUrl nvarchar(400));
create table qq_itemSellerSort (id integer primary key autoincrement, itemId int, shopSort nvarchar(100), shopSortId int);
create table qq_itemProperty (id integer primary key autoincrement, itemId int, isKeyProperty int default 0, isSellProperty int default 0, name nvarchar(200), propertyId int, value nvarchar(400), propertyKeys nvarchar(100));
create table qq_itemStock (id integer primary key autoincrement, itemId int, stockInfoId int, stockHouseId int, stockSaleState nvarchar(50), stockCount int default 0, price int default 0, stockLocalCode nvarchar(100), stockEstimateDispatch nvarchar(20));
create table qq_stockInfo (id integer primary key autoincrement, shopId int, storeHouseId int, storeHouseName nvarchar(100));
-- a category property shows only when its parent property (parentId) has the value parentPropertyValue;
insert into sys_sysSort (sysId, name, parentId, keys) values (8, '女装', 0, '8001');
insert into sys_sysProperty (sysId, sortId, name, keys, parentId, valueType, allowNull) select 8, id, '材质', '101', 0, 0, 0 from sys_sysSort where sysId=8 and keys='8001';
insert into sys_sysProperty (sysId, sortId, name, keys, parentId, valueType, allowNull, parentPropertyValue) select 8, p.sortId, '棉含量', '102', p.id, 0, 0, '1' from sys_sysProperty p where p.sysId=8 and p.keys='101';
insert into sys_sysPropertyValue (sortId, propertyId, name, value, hasChildProperty) select sortId, id, '棉', '1', 1 from sys_sysProperty where sysId=8 and keys='101';
insert into sys_sysPropertyValue (sortId, propertyId, name, value, hasChildProperty) select sortId, id, '涤纶', '2', 0 from sys_sysProperty where sysId=8 and keys='101';
insert into sys_sysPropertyValue (sortId, propertyId, name, value) select sortId, id, '95%以上', '1' from sys_sysProperty where sysId=8 and keys='102';
insert into sys_sysPropertyValue (sortId, propertyId, name, value) select sortId, id, '50%-95%', '2' from sys_sysProperty where sysId=8 and keys='102';
-- after-sales: complaints and refunds
-- a complaint about an order: complainType the name of its type (dictionary "tslx" of platform 0)
-- and complainTypeValue the platform's value of it, complainState by the platform's code ("tszt");
-- complainCode is empty until the platform has it. Its messages: sender 卖家 or the buyer's nick,
-- isUpload 1 once queued for upload.
create table bill_complainMessage (id integer primary key autoincrement, complainId int, sender nvarchar(100), content ntext, createTime datetime, isUpload int default 0);
insert into sys_sysEnum (sysId, code, name, value) values (0, 'tslx', '违背承诺', '1');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'tslx', '恶意骚扰', '2');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'tslx', '恶意评价', '3');
insert into sys_sysEnum (sysId, code, name, value) select id, 'tslx', '违背承诺', id * 100 + 1 from sys_sysInfo where id in (1, 2);
insert into sys_sysEnum (sysId, code, name, value) select id, 'tslx', '恶意骚扰', id * 100 + 2 from sys_sysInfo where id in (1, 2);
insert into sys_sysEnum (sysId, code, name, value) select id, 'tslx', '恶意评价', id * 100 + 3 from sys_sysInfo where id = 1;
insert into sys_sysEnum (sysId, code, name, value) values (0, 'tszt', '投诉中', 'COMPLAINING');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'tszt', '投诉已处理', 'COMPLAIN_FINISHED');
-- a refund of an order: goodsStatus 0 the buyer has not received the goods, 1 received, 2 sent
-- back; its products are those of the order with its refundCode. The seller's operations on it:
-- operateCode the upload code of an answer (refund_agree, refund_refuse, refund_message; empty for
-- a remark only), isUpload 0 while it is only here (at most one such row per refund), 1 once sent.
create table bill_refundOperation (id integer primary key autoincrement, refundmentId int, orderCode nvarchar(50), refundCode nvarchar(50), operateCode nvarchar(50), remark ntext,
  message ntext, refuseReason nvarchar(200), deliveryAddressId int default 0, isUpload int default 0, operateTime datetime);
-- the conditions of a complaint download task (sys_downloadTask of content type 3): the type's name
-- and the state's code, empty for all
create table sys_downloadComplainCondition (id integer primary key autoincrement, taskId int, complainType nvarchar(50), complainState nvarchar(50));

-- logistics: courier-bill and delivery-note templates, courier bills, printing
-- courier-bill templates: a system template (isBase=1, of no user) per courier company and the users'
-- own copies (prototypeId: the system template copied); sizes and positions in millimetres. An item
-- prints the label-table column fieldName; the items 直接打印1..3 print their remark.
create table sys_shipTemplate (id integer primary key autoincrement, sszgUserName nvarchar(100), name nvarchar(100), shipCompanyId int, isBase int default 0, prototypeId int default 0, isShow int default 1,
  width int, height int, proNameIsShow int default 1, proShortNameIsShow int default 0, proCodeIsShow int default 0, proSellPropertyIsShow int default 1, proNumsIsShow int default 1, modifyTime datetime);
create table sys_shipTemplateItem (id integer primary key autoincrement, shipTemplateId int, name nvarchar(50), fieldName nvarchar(50), posX int, posY int, width int, height int, remark nvarchar(200));
insert into sys_shipTemplate (name, shipCompanyId, isBase, width, height) select name, id, 1, 230, 127 from sys_shipCompany order by id;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '寄件人姓名', 'senderName', 20, 20, 40, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '寄件人电话', 'senderPhone', 20, 28, 45, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '寄件人手机', 'senderMobile', 65, 28, 45, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '寄件人公司', 'senderCompanyName', 20, 36, 90, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '寄件人地址', 'senderAddress', 20, 44, 90, 12, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '始发地', 'startCity', 20, 58, 40, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '收件人姓名', 'receiverName', 120, 20, 40, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '收件人电话', 'receiverPhone', 120, 28, 45, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '收件人手机', 'receiverMobile', 165, 28, 45, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '收件人地址', 'receiverAddress', 120, 36, 100, 12, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '收件人邮编', 'receiverZip', 120, 50, 30, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '目的地', 'receiverCity', 165, 50, 45, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '商品信息', 'itemInfo', 20, 68, 95, 40, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '发货日期', 'sendDate', 120, 70, 40, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '直接打印1', 'staticInfo1', 120, 80, 90, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '直接打印2', 'staticInfo2', 120, 88, 90, 6, '' from sys_shipTemplate where isBase=1;
insert into sys_shipTemplateItem (shipTemplateId, name, fieldName, posX, posY, width, height, remark) select id, '直接打印3', 'staticInfo3', 120, 96, 90, 6, '' from sys_shipTemplate where isBase=1;
-- delivery-note templates: the columns of the delivery-note table that a note prints
create table sys_deliveryTemplate (id integer primary key autoincrement, sszgUserName nvarchar(100), name nvarchar(100), isSystem int default 0, isShow int default 1, columnNames nvarchar(1000));
insert into sys_deliveryTemplate (name, isSystem, columnNames) values ('标准发货单', 1, 'rowNumber,itemName,itemSkuCode,nums,price,amount');
insert into sys_deliveryTemplate (name, isSystem, columnNames) values ('简洁发货单', 1, 'rowNumber,itemName,nums');
-- courier bills: the waybill of an order (bill_order_id 0: a parcel without one) of a shop
create table bill_logistics (id integer primary key autoincrement, shopId int, bill_order_id int default 0, orderCode nvarchar(50), shipCompanyId int default 0, logisticsCompany nvarchar(100), logisticsNo nvarchar(50),
  shipTemplateId int default 0, deliveryAddressId int default 0, receiverName nvarchar(100), receiverDistrict nvarchar(200), receiverStreetAddress nvarchar(500), receiverZip nvarchar(20), receiverPhone nvarchar(50),
  receiverMobile nvarchar(50), remark nvarchar(500), isPrint int default 0, createTime datetime);
-- the numbers the program gives out, per kind (ruleType, a CodeRuleEnum) and day
create table sys_codeRule (id integer primary key autoincrement, ruleType int, codeDate nvarchar(8), lastNo int default 0);
-- the courier-bill list grid
insert into sys_gridView (controlName, fileName) values ('gridBills', 'LogisiticsBillListForm');
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'shopName', '店铺', 1, 0 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'orderCode', '订单编号', 1, 1 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'receiverName', '收货人', 1, 2 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'receiverDistrict', '地区', 1, 3 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'receiverStreetAddress', '地址', 1, 4 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'receiverMobile', '手机', 1, 5 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'logisticsCompany', '物流公司', 1, 6 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'logisticsNo', '运单号', 1, 7 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isPrint', '已打印', 1, 8 from sys_gridView where controlName='gridBills';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'createTime', '创建时间', 0, 9 from sys_gridView where controlName='gridBills';

-- the product package (MakeZip.cs) copies the shops' shipping settings whole
create table sys_shopShip (id integer primary key autoincrement, shopId int);
