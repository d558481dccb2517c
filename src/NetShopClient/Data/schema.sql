-- The program's database (SQLite). Created by the program at start when the file is missing.

-- start: logins and per-user settings
create table sys_loginUser (id integer primary key autoincrement, userName nvarchar(100), password nvarchar(400), lastLoginTime datetime);
create table sys_userConfig (id integer primary key autoincrement, sszgUserName nvarchar(100), sectionGroup nvarchar(100), section nvarchar(100), configKey nvarchar(100), configValue ntext);

-- platforms and shops
create table sys_sysInfo (id int primary key, name nvarchar(50));
insert into sys_sysInfo (id, name) values (0, '本地图片库');
insert into sys_sysInfo (id, name) values (1, '淘宝');
insert into sys_sysInfo (id, name) values (2, '拍拍');
insert into sys_sysInfo (id, name) values (5, '亚马逊');
insert into sys_sysInfo (id, name) values (6, '品聚');
insert into sys_sysInfo (id, name) values (8, 'QQ网购');
create table sys_shop (id integer primary key autoincrement, sysId int, name nvarchar(100), sellerId nvarchar(100), sszgUserName nvarchar(100), isDelete int default 0);
create table sys_shopSort (id integer primary key autoincrement, shopId int, sortName nvarchar(100), parentId int default 0);

-- dictionaries
create table sys_sysEnum (id integer primary key autoincrement, sysId int, code nvarchar(50), name nvarchar(100), value nvarchar(100));
create table sys_sysDistrict (id integer primary key autoincrement, sysId int, parentId int default 0, parent nvarchar(100), district nvarchar(100), code nvarchar(50));
create table sys_sysSort (id integer primary key autoincrement, sysId int, name nvarchar(200), parentId int default 0, keys nvarchar(100));
create table sys_sysProperty (id integer primary key autoincrement, sysId int, sortId int, name nvarchar(200), keys nvarchar(100), value ntext);
create table sys_downloadPropertyInfo (id integer primary key autoincrement, sortId int, sortType int default 0, downloadState int default 0, updateState int default 0, latestUpdateTime datetime);

-- orders: list, detail, remarks, ratings, shipping, prices (issue 9)
create table bill_order (id integer primary key autoincrement, shopId int, orderCode nvarchar(50), state int default 0, tradeTime datetime, payTime datetime, consignTime datetime, receiveEndTime datetime, modifyTime datetime,
  buyerNick nvarchar(100), buyerMessage ntext, sellerMessage ntext, orderRemark ntext, closeReason nvarchar(200), payment decimal(18,2) default 0, postFee decimal(18,2) default 0, payAcountType int, shippingType int default 0,
  shipCompanyId int default 0, logisticsCompany nvarchar(100), logisticsNo nvarchar(50), deliveryAddressId int default 0, receiverName nvarchar(100), receiverDistrictId int, receiverDistrict nvarchar(200), receiverStreetAddress nvarchar(500),
  receiverZip nvarchar(20), receiverPhone nvarchar(50), receiverMobile nvarchar(50), isPrint int default 0, isDeliveryPrint int default 0, isInvoice int default 0, isAppraise int default 0);
create table bill_orderProduct (id integer primary key autoincrement, bill_order_id int, orderCode nvarchar(50), productGUID nvarchar(50), productName nvarchar(200), productSellProperty nvarchar(200), skuOuterCode nvarchar(100), photo nvarchar(500),
  price decimal(18,2) default 0, nums int default 0, adjustFee decimal(18,2) default 0, totalPrice decimal(18,2) default 0, curAdjustFee decimal(18,2) default 0, curTotalPrice decimal(18,2) default 0, productState int default 0, invoiceTitle nvarchar(200));
create table bill_refundment (id integer primary key autoincrement, bill_order_id int, orderCode nvarchar(50), refundCode nvarchar(50), refundState int, refundFee decimal(18,2) default 0, reason nvarchar(200), createTime datetime);
create table bill_complain (id integer primary key autoincrement, orderCode nvarchar(50), complainCode nvarchar(50));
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
-- shared with issue 3 (the same tables there): the upload and download queues, grids, sender's addresses
create table if not exists sys_uploadTaskDetail (id integer primary key autoincrement, shopId int, del int default 0);
alter table sys_uploadTaskDetail add column contentType int;
alter table sys_uploadTaskDetail add column dataOperateCode nvarchar(50);
alter table sys_uploadTaskDetail add column dataOperateValue int;
alter table sys_uploadTaskDetail add column operateId int;
alter table sys_uploadTaskDetail add column uploadEntityId int;
alter table sys_uploadTaskDetail add column dataName nvarchar(200);
alter table sys_uploadTaskDetail add column operateName nvarchar(100);
alter table sys_uploadTaskDetail add column uploadState int default 0;
alter table sys_uploadTaskDetail add column priority int default 0;
alter table sys_uploadTaskDetail add column createTime datetime;
create table if not exists sys_downloadTask (id integer primary key autoincrement, shopId int, contentType int, state int default 0, createTime datetime);
create table if not exists sys_deliveryAddress (id integer primary key autoincrement, shopId int, addressType int, contact nvarchar(50), province nvarchar(50), city nvarchar(50), streetAddress nvarchar(200), zip nvarchar(20), telephone nvarchar(50), mobile nvarchar(50), companyName nvarchar(100), isDefault int default 0);
create table if not exists sys_gridView (id integer primary key autoincrement, controlName nvarchar(100), fileName nvarchar(100));
create table if not exists sys_gridViewColumn (id integer primary key autoincrement, gridViewId int, columnName nvarchar(100), isSelect int default 1, sortIndex int default 0);
alter table sys_gridViewColumn add column headerText nvarchar(100);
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
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isPrint', '已打快递单', 1, 13 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isDeliveryPrint', '已打发货单', 0, 14 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isInvoice', '已开发票', 0, 15 from sys_gridView where controlName='gridOrders';
insert into sys_gridViewColumn (gridViewId, columnName, headerText, isSelect, sortIndex) select id, 'isAppraise', '已评价', 1, 16 from sys_gridView where controlName='gridOrders';
