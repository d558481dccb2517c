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
create table sys_sysProperty (id integer primary key autoincrement, sysId int, sortId int, name nvarchar(200), keys nvarchar(100), value ntext, parentId int default 0, valueType int default 0, isSellPro int default 0);
create table sys_downloadPropertyInfo (id integer primary key autoincrement, sortId int, sortType int default 0, downloadState int default 0, updateState int default 0, latestUpdateTime datetime);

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

-- platform product screens (issue 8)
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
-- sys_sysPropertyValue holds the values a property offers.
alter table sys_sysProperty add column allowNull int default 1;
alter table sys_sysProperty add column parentPropertyValue nvarchar(200);
create table sys_sysPropertyValue (id integer primary key autoincrement, sortId int, propertyId int, name nvarchar(200), value nvarchar(200), hasChildProperty int default 0, isStandardProduct int default 0);
insert into sys_sysSort (sysId, name, parentId, keys) values (8, '女装', 0, '8001');
insert into sys_sysProperty (sysId, sortId, name, keys, parentId, valueType, allowNull) select 8, id, '材质', '101', 0, 0, 0 from sys_sysSort where sysId=8 and keys='8001';
insert into sys_sysProperty (sysId, sortId, name, keys, parentId, valueType, allowNull, parentPropertyValue) select 8, p.sortId, '棉含量', '102', p.id, 0, 0, '1' from sys_sysProperty p where p.sysId=8 and p.keys='101';
insert into sys_sysPropertyValue (sortId, propertyId, name, value, hasChildProperty) select sortId, id, '棉', '1', 1 from sys_sysProperty where sysId=8 and keys='101';
insert into sys_sysPropertyValue (sortId, propertyId, name, value, hasChildProperty) select sortId, id, '涤纶', '2', 0 from sys_sysProperty where sysId=8 and keys='101';
insert into sys_sysPropertyValue (sortId, propertyId, name, value) select sortId, id, '95%以上', '1' from sys_sysProperty where sysId=8 and keys='102';
insert into sys_sysPropertyValue (sortId, propertyId, name, value) select sortId, id, '50%-95%', '2' from sys_sysProperty where sysId=8 and keys='102';
