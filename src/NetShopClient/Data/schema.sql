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

-- shops, accounts and settings (issue 3)
alter table sys_shop add column userName nvarchar(100);
alter table sys_shop add column appKey nvarchar(100);
alter table sys_shop add column appSecret nvarchar(200);
alter table sys_shop add column awsSecret nvarchar(200);
alter table sys_shop add column remark nvarchar(500);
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
