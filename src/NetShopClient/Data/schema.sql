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
