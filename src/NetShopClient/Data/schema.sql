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
create table sys_shop (id integer primary key autoincrement, sysId int, name nvarchar(100), sellerId nvarchar(100), sszgUserName nvarchar(100), isDelete int default 0, userName nvarchar(100), appKey nvarchar(100), appSecret nvarchar(200), awsSecret nvarchar(200), remark nvarchar(500));
create table sys_shopSort (id integer primary key autoincrement, shopId int, sortName nvarchar(100), parentId int default 0);

-- dictionaries
create table sys_sysEnum (id integer primary key autoincrement, sysId int, code nvarchar(50), name nvarchar(100), value nvarchar(100));
create table sys_sysDistrict (id integer primary key autoincrement, sysId int, parentId int default 0, parent nvarchar(100), district nvarchar(100), code nvarchar(50));
create table sys_sysSort (id integer primary key autoincrement, sysId int, name nvarchar(200), parentId int default 0, keys nvarchar(100));
create table sys_sysProperty (id integer primary key autoincrement, sysId int, sortId int, name nvarchar(200), keys nvarchar(100), value ntext, parentId int default 0, valueType int default 0, isSellPro int default 0);
create table sys_downloadPropertyInfo (id integer primary key autoincrement, sortId int, sortType int default 0, downloadState int default 0, updateState int default 0, latestUpdateTime datetime);

-- shops, accounts and settings (issue 3)
create table sys_shopDefaultValue (id integer primary key autoincrement, shopId int, province nvarchar(50), provinceName nvarchar(100), city nvarchar(50), cityName nvarchar(100), shipWay int, shipWayName nvarchar(100), useShipTpl nvarchar(10), shipTplId int, shipSlow decimal(18,2), shipFast decimal(18,2), shipEMS decimal(18,2));
create table sys_deliveryAddress (id integer primary key autoincrement, shopId int, addressType int, contact nvarchar(50), province nvarchar(50), city nvarchar(50), streetAddress nvarchar(200), zip nvarchar(20), telephone nvarchar(50), mobile nvarchar(50), companyName nvarchar(100), isDefault int default 0);
create table sys_shipTpl (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_afterSaleTpl (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_precedence (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_wareHouse (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_tmallBrand (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(100));
create table sys_tmallProduct (id integer primary key autoincrement, shopId int, code nvarchar(50), name nvarchar(200), brandCode nvarchar(50));
create table sys_downloadTask (id integer primary key autoincrement, shopId int, contentType int, state int default 0, createTime datetime);
create table sys_uploadTaskDetail (id integer primary key autoincrement, shopId int, del int default 0);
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
create table sys_gridViewColumn (id integer primary key autoincrement, gridViewId int, columnName nvarchar(100), isSelect int default 1, sortIndex int default 0);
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
-- products (issue 4). A product of a shop is a row of sp_item; a template is a row with isTmp=1, a
-- product in the recycle bin one with isDelete=1. spSortId is its platform category, shopSortIds and
-- shopSortNames its shop categories (sys_shopSort, joined by commas). Its parts are rows keyed by itemId.
create table sp_item (id integer primary key autoincrement, shopId int, sysId int, name nvarchar(200), code nvarchar(100),
  spSortId int default 0, shopSortIds nvarchar(400), shopSortNames nvarchar(1000), price decimal(18,2) default 0, nums int default 0,
  state int default 0, isTmp int default 0, isDelete int default 0, onLineKey nvarchar(100), kcItemId int default 0, parentId int default 0,
  newOrOld nvarchar(20), province nvarchar(50), city nvarchar(50), photo nvarchar(400), sellType nvarchar(20), priceRise decimal(18,2),
  limitNums int, validDate nvarchar(20), shipWay nvarchar(20), useShipTpl nvarchar(20), shipSlow decimal(18,2), shipFast decimal(18,2),
  shipEMS decimal(18,2), onSell nvarchar(20), onSellDate datetime, onSellHour nvarchar(10), onSellMin nvarchar(10), payType nvarchar(20),
  isRmd nvarchar(10), isReturn nvarchar(10), isTicket nvarchar(10), isRepair nvarchar(10), isAutoPub nvarchar(10),
  sszgUserName nvarchar(100), crtDate datetime, modifyDate datetime);
create table sp_itemContent (id integer primary key autoincrement, itemId int, content ntext);
create table sp_property (id integer primary key autoincrement, itemId int, sysId int, propertyId int, name nvarchar(200), value nvarchar(400), isSellPro int default 0);
create table sp_sellProperty (id integer primary key autoincrement, itemId int, sysId int, sellProInfos nvarchar(400), price decimal(18,2), nums int, code nvarchar(100));
create table sp_sysSort (id integer primary key autoincrement, itemId int, sysId int, sysSortId int);
create table sp_customProperty (id integer primary key autoincrement, itemId int, sysId int, customPropertyName nvarchar(200));
create table sp_customPropertyValue (id integer primary key autoincrement, itemId int, sysId int, customPropertyName nvarchar(200), customPropertyValue nvarchar(400));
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

-- product checks (issue 6): the results of the checks, per user; checkType 0 a check of all products, 1 of chosen ones.
-- chk_sameName: groups (groupId) of products of a shop with the same name (isSameNameOrSameCode 0) or seller code (1).
create table chk_sameName (id integer primary key autoincrement, groupId int, productId int, shopId int, name nvarchar(200), code nvarchar(100),
  state int, isSameNameOrSameCode int, checkType int, sszgUserName nvarchar(100));
-- chk_productPic: each img tag of a description (picIndex from 1); pictureState 1 normal, 2 missing or unreachable, 3 no quoted src, 4 no src.
create table chk_productPic (id integer primary key autoincrement, productId int, productName nvarchar(200), picIndex int, pictureState int, sszgUserName nvarchar(100));
-- chk_productComplete: the required-field check of a product (id is the product's id); valid 0 when invalidReason names what is missing.
create table chk_productComplete (id int primary key, productName nvarchar(200), shopId int, valid int, invalidReason ntext, checkType int, sszgUserName nvarchar(100));
-- the kinds of check the check screen offers (the value is the kind the check runs)
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '全部检测', '0');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '重复商品', '3');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '描述图片', '2');
insert into sys_sysEnum (sysId, code, name, value) values (0, 'ProductCheckType', '必填项', '1');
-- the Amazon parts of a product that the required-field check looks for (the Amazon screens add their columns)
create table amazon_sp_item (id integer primary key autoincrement, itemId int);
create table amazon_sp_itemWarranty (id integer primary key autoincrement, itemId int);
create table amazon_sp_itemWarnings (id integer primary key autoincrement, itemId int);
create table amazon_sp_itemKeyWords (id integer primary key autoincrement, itemId int);
