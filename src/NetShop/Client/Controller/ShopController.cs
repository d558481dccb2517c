/*
 * Serves the shop settings screens by passing most calls straight to one ShopService, and adds
 * three pieces of its own logic. CreateDownloadTaskAfterNewShop creates a new shop's download
 * tasks and then rewrites the per-platform auto-download user config. AutoGetTaobaoApi and
 * AutoGetAmazonApi fill the shared _shopDTO through a GatherEngine. Each sets _inGetAppKey, starts
 * the engine, then runs a progress-bar wait that polls the flag. The engine's ExcFinish handler
 * stores the key fields or an error Remark and clears the flag in its finally block.
 * ExcFactInProgessBar runs brand or product downloads for one shop under the progress bar.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DataUtil;
using System.Data;
using NetShop.Client.DTO;
using CommonUtil;
using NetShop.OperateUtil;
using NetShop.Client.Service;
using NetShopEngine;
using System.Threading;
using NetShop.Common;
using System.Drawing;
using System.IO;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 店铺控制器
    /// </summary>
    public class ShopController : BaseController
    {
        /// <summary>
        /// 正在获取AppKey
        /// </summary>
        private bool _inGetAppKey = false;

        /// <summary>
        /// 店铺定义
        /// </summary>
        private ShopDTO _shopDTO;
        /// <summary>
        /// 店铺服务对象
        /// </summary>
        private ShopService service;

        /// <summary>
        ///构造函数
        /// </summary>
        public ShopController()
        {
            // The single service instance that every method here delegates to.
            service = new ShopService();
        }

        /// <summary>
        /// 获取运费模板设置数据
        /// </summary>
        /// <returns>返回运费模板设置数据</returns>
        public DataTable OnGetShipTpl(int shopId)
        {
            return service.GetShipTpl(shopId);
        }

        /// <summary>
        /// 获取售后模板设置数据
        /// </summary>
        /// <returns>返回售后模板设置数据</returns>
        public DataTable OnGetAfterSaleTemplate(int shopId)
        {
            return service.GetAfterSaleTemplate(shopId);
        }

        /// <summary>
        /// 获取付款优先顺序设置数据
        /// </summary>
        /// <returns>返回付款优先顺序设置数据</returns>
        public DataTable OnGetPrecedence(int shopId)
        {
            return service.GetPrecedence(shopId);
        }

        /// <summary>
        /// 获取发货地设置数据
        /// </summary>
        /// <returns>返回发货地设置数据</returns>
        public DataTable OnGetWareHouse(int shopId)
        {
            return service.GetWareHouse(shopId);
        }

        /// <summary>
        /// 加载店铺设置页面所需数据
        /// </summary>
        /// <param name="dtSysInfo">系统数据</param>
        /// <param name="dtShops">店铺数据</param>
        public void Load(out DataTable dtSysInfo, out DataTable dtShops)
        {
            dtSysInfo = service.GetAllSysInfo();
            dtShops = service.GetAllShopInfo();
        }

        /// <summary>
        /// 加载包含本地店铺的所有店铺
        /// </summary>
        /// <param name="dtSysInfo">系统数据</param>
        /// <param name="dtShops">店铺数据</param>
        public void LoadAllShopContainsLocalShop(out DataTable dtSysInfo, out DataTable dtShops)
        {
            dtSysInfo = service.GetAllSysInfo();
            dtShops = service.GetAllShopInfoContainsLocalShop();
        }

        /// <summary>
        /// 创建新店铺后，创建该店铺的下载任务
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="sysId">系统ID</param>
        /// <param name="dlProduct">是否创建产品下载任务</param>
        /// <param name="dlOrder">是否创建订单下载任务</param>
        /// <param name="autoDownloadOrder">是否自动下载店铺订单</param>
        public void CreateDownloadTaskAfterNewShop(int shopId, int sysId,
                    bool dlProduct, bool dlOrder, bool autoDownloadOrder)
        {
            // Tasks are created first. The rest only edits the AutoDownloadOrder settings under
            // the platform key chosen below.
            service.CreateDownloadTaskAfterNewShop(shopId, dlProduct,
                        dlOrder);
            #region 如果是采用后台任务，则继续启动自动下载新订单
            // The first key is the default for any sysId that neither chain below matches, such as
            // 3 or 7. The second chain tests only 5 and 6, so it never overrides a key set for 1,
            // 2 or 8.
            string skey = "taobao";
            if (sysId == 1) skey = "taobao";
            else if (sysId == 2) skey = "paipai";
            else if (sysId == 8) skey = "qqbuy";
            
            if(sysId == 5)
            {
                skey = "amazon";
            }
            else if (sysId == 6)
            {
                skey = "pinju";
            }
            // Shops holds a comma-separated list of shop ids. The value "-1" is expanded below
            // into an explicit list.
            string shops = service.GetUserConfig(skey, "AutoDownloadOrder",
                            "Shops");
            // "-1" becomes every listed shop id except the new shop and ids of 0 or below. For
            // example, ids 3, 4 and 9 with new shop 9 give "3,4".
            if (shops == "-1")
            {
                shops = "";
                IList<Entity> eList = GetShopList();
                int shopIdTemp = 0;
                for (int i = 0; i < eList.Count; i++)
                {
                    shopIdTemp = eList[i].GetInt("id");
                    if (shopIdTemp == shopId) continue;
                    if (shopIdTemp <= 0) continue;
                    if (string.IsNullOrEmpty(shops))
                        shops = shopIdTemp.ToString();
                    else shops += "," + shopIdTemp.ToString();
                }
            }
            // When auto-download is requested and AutoDownload is on (a missing value reads as
            // "true"), the new shop is appended, so "3,4" becomes "3,4,9". When AutoDownload is
            // off, it is switched on and the list is reset to the new shop alone.
            if (autoDownloadOrder)
            {
                string auto = service.GetUserConfig(skey,
                                "AutoDownloadOrder", "AutoDownload", "true");
                if (CommonUtil.DataConvert.ToBoolean(auto))
                {
                    if (string.IsNullOrEmpty(shops)) shops = shopId.ToString();
                    else shops += "," + shopId.ToString();
                }
                else
                {
                    service.SetUserConfig(skey,
                        "AutoDownloadOrder", "AutoDownload", "true");
                    shops = shopId.ToString();
                }
            }
            else
            {
                string auto = service.GetUserConfig(skey,
                                "AutoDownloadOrder", "AutoDownload", "false");
                // Without auto-download the new shop is not added. An empty list also switches
                // AutoDownload off.
                if (string.IsNullOrEmpty(shops))
                {
                    service.SetUserConfig(skey,
                        "AutoDownloadOrder", "AutoDownload", "false");
                }
            }
            // Shops is written back on every path, so a stored "-1" is replaced by its expanded
            // list even when the new shop is not added.
            service.SetUserConfig(skey,
                        "AutoDownloadOrder", "Shops", shops);
            #endregion
        }

        /// <summary>
        /// 创建新店铺
        /// </summary>
        /// <param name="shopDTO">店铺定义</param>
        /// <param name="errorMsg">错误信息</param>
        /// <param name="shopId">返回新建立的店铺ID</param>
        public void SaveShop(ShopDTO shopDTO, out string errorMsg,
            out int shopId)
        {
            shopId = 0;
            // errorMsg is the service's return value, and shopId is whatever the service assigns
            // to its out parameter.
            errorMsg = service.SaveShopInfo(shopDTO, out shopId);
        }

        /// <summary>
        /// 更新店铺信息
        /// </summary>
        /// <param name="shopDTO">店铺定义</param>
        /// <param name="errorMsg">错误信息</param>
        public void OnUpdateShop(ShopDTO shopDTO, out string errorMsg)
        {
            errorMsg = service.UpdateShopInfo(shopDTO);
        }

        /// <summary>
        ///  获取店铺信息
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns>返回店铺信息</returns>
        public ShopDTO OnGetShopInfo(int shopId)
        {
            return service.GetShopInfo(shopId);
        }

        /// <summary>
        /// 获取店铺信息
        /// </summary>
        /// <param name="sysId">平台</param>
        /// <param name="shopCode">店铺编号</param>
        /// <returns>返回店铺信息</returns>
        public ShopDTO OnGetShopInfo(int sysId, string shopCode)
        {
            return service.GetShopInfo(sysId, shopCode);
        }

        /// <summary>
        ///  加载店铺默认值明细基本信息
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns>返回店铺默认值明细基本信息</returns>
        public ShopDefaultValueDTO OnLoadShopDefaultValue(int shopId)
        {
            return service.GetShopDefaultValue(shopId);
        }

        /// <summary>
        /// 获取地址库信息
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="sysId">系统的标识</param>
        /// <param name="disDt"></param>
        /// <returns></returns>
        public DataTable GetDeliveryAddress(int shopid, int sysId, out DataTable disDt)
        {
            // disDt is filled by the service alongside the returned table.
            return service.GetDeliveryAddress(shopid, sysId, out disDt);
        }

        /// <summary>
        /// 更改地址库标志
        /// </summary>
        /// <param name="deliveryAddressIds"></param>
        /// <param name="flag"></param>
        public void UpdateDeliveryAddress(string deliveryAddressIds, bool flag)
        {
            service.UpdateDeliveryAddress(deliveryAddressIds, flag);
        }

        /// <summary>
        /// 保存店铺默认值明细基本信息
        /// </summary>
        /// <param name="shopDefaultValueDTO">商铺默认数据类</param>
        /// <returns>返回保存是否成功</returns>
        public bool OnSaveShopDefaultValue(ShopDefaultValueDTO shopDefaultValueDTO)
        {
            return service.SaveShopDefaultValue(shopDefaultValueDTO);
        }

        /// <summary>
        /// 删除地址库信息
        /// </summary>
        /// <param name="deliveryAddressIds"></param>
        public void DeleteDeliverAddress(string deliveryAddressIds)
        {
            service.DeleteDeliverAddress(deliveryAddressIds);
        }

        /// <summary>
        /// 删除店铺
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        public void DelShop(int shopId)
        {
            service.DelShop(shopId);
        }

        /// <summary>
        /// 使用亚马逊引擎获取接口信息
        /// </summary>
        public ShopDTO AutoGetAmazonApi(string shopAcount)
        {
            // The flag is set before the engine starts, so the wait below cannot finish before the
            // completion handler runs. The handler writes its results into this new _shopDTO,
            // which is returned after the wait.
            _inGetAppKey = true;
            _shopDTO = new ShopDTO();
            _shopDTO.UserName = shopAcount;
            _shopDTO.SysId = 1;
            _shopDTO.Name = "亚马逊中国";
            // Starts the gather. Results arrive through engine_ExcFinish_Amazon.
            GetAmazonAppKeyUseEngine(shopAcount);
            
            // Blocks in the progress bar until the handler clears _inGetAppKey. _shopDTO then
            // holds AppKey, AppSecret and AwsSecret, or a Remark describing the failure.
            ExcuteUseProgessBar.Excute("自动获取亚马逊接口信息", 1000,
                                        WaitExcFinish);
            return _shopDTO;
        }
        
        /// <summary>
        /// 使用淘宝引擎获取接口信息
        /// </summary>
        public ShopDTO AutoGetTaobaoApi(string shopAcount)
        {
            _inGetAppKey = true;
            _shopDTO = new ShopDTO();
            _shopDTO.UserName = shopAcount;
            _shopDTO.SysId = 1;
            _shopDTO.Name = "淘宝";
            // Starts the gather. Results arrive through engine_ExcFinish.
            GetTaobaoAppKeyUseEngine(shopAcount);
            
            // Blocks until engine_ExcFinish clears the flag. _shopDTO then holds AppKey and
            // AppSecret, or a failure Remark.
            ExcuteUseProgessBar.Excute("自动获取淘宝接口信息",1000,
                                        WaitExcFinish);
            return _shopDTO;
        }

        /// <summary>
        /// 等待异步操作执行完成
        /// </summary>
        private object WaitExcFinish(params object[] parms)
        {
            // Matches the params object[] to object shape passed to ExcuteUseProgessBar.Excute,
            // and returns null.
            WaitExcFinish();
            return null;
        }

        private void WaitExcFinish()
        {
            // Polls every 500 ms. It returns only after a completion handler sets the flag to
            // false in its finally block.
            while (_inGetAppKey)
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// 使用淘宝引擎获取接口信息
        /// </summary>
        private void GetTaobaoAppKeyUseEngine(string shopAcount)
        {
            // Each call builds a new engine from the gather operator for SysInfoEnum.TAOBAO and
            // attaches engine_ExcFinish to it.
            GatherEngine engine = new GatherEngine(
                    BaseOperaterFactory.GatherFactory.GetBaseOperater(
                        SysInfoEnum.TAOBAO));

            engine.ExcFinish += new ExcFinishEventHandler(
                        engine_ExcFinish);

            // The operation code selects the automatic API fetch.
            DataOpeType dataOpeType = DataOpeTypeGetter.GetDataOpeTypeByCode(
                        "autoget_api");
            // Each condition below pairs a field name and label with a value taken from the
            // account, a file, the config or a fixed code.
            GatherConditionDictionary gatherCondDict = new GatherConditionDictionary();

            GatherCondition gatherCond = new GatherCondition(
                        ContentTypeEnum.API, "Acount", "网店账号",
                         1, 0, null);
            gatherCond.ConditionValue = shopAcount;
            gatherCondDict.Add(gatherCond);

            //自动设置触点应用名称为"账号+管理系统"

            gatherCond = new GatherCondition(
                        ContentTypeEnum.API, "AppName", "应用名称",
                         1, 0, null);
            gatherCond.ConditionValue = shopAcount + "管理系统";
            gatherCondDict.Add(gatherCond);


            //自动设置触点应用图片文件名及路径
            gatherCond = new GatherCondition(
                        ContentTypeEnum.API, "AppFile", "应用图片文件",
                         1, 3, null);
            // GetAppFile returns an empty string when the template image is absent, so this value
            // can be empty.
            gatherCond.ConditionValue = GetAppFile(shopAcount);
            gatherCondDict.Add(gatherCond);

            //自动设置应用回调地址
            gatherCond = new GatherCondition(
                        ContentTypeEnum.API, "AppReUrl", "应用回调地址",
                         1, 0, null);
            // The callback address is read from the RebackUrl setting in the application config.
            gatherCond.ConditionValue= AppConfig.GetConfig("AppConfig",
                                    "Url", "RebackUrl");
            gatherCondDict.Add(gatherCond);
            
            //自动设置应用一级分类
            gatherCond = new GatherCondition(
                        ContentTypeEnum.API, "AppTopSort", "应用一级分类",
                         1, 0, null);
            gatherCond.ConditionValue = "50018578";
            gatherCondDict.Add(gatherCond);

            //自动设置应用二级分类
            gatherCond = new GatherCondition(
                        ContentTypeEnum.API, "AppSecSort", "应用二级分类",
                         1, 0, null);
            gatherCond.ConditionValue = "50018644";
            gatherCondDict.Add(gatherCond);

            // Completion is reported only through ExcFinish, which is what ends the caller's wait
            // loop.
            engine.GatherBySys(
                            SysInfoEnum.TAOBAO,
                            shopAcount, 
                           ContentTypeEnum.API,
                            dataOpeType, gatherCondDict, false);
        }


        /// <summary>
        /// 获取图片文件
        /// </summary>
        /// <returns>图片文件</returns>
        private string GetAppFile(string shopAcount)
        {
            // The template image must sit in the application directory; without it the method
            // returns an empty string.
            string appFile = AppConfig.CurrentDomainDirectory + "AppFile.jpg";
            if (File.Exists(appFile))
            {
                // Stamped copies go into a temp subfolder, which is created on first use.
                string newFile = AppConfig.CurrentDomainDirectory + "temp\\";
                if (!Directory.Exists(newFile))
                    Directory.CreateDirectory(newFile);
                // A GUID file name keeps each call's copy separate from earlier ones.
                newFile = newFile + Guid.NewGuid().ToString() + ".jpg";

                string rs = null;
                // Draws the account name onto a copy of the template and writes it to newFile. rs
                // receives the routine's message text.
                bool isSuc = NetShop.Common.WaterRemark.DrawTextWaterReMark(appFile,shopAcount, 
                            false,false, false, false,
                            0, "宋体", 9, Color.Black, 0, 0,
                            0, newFile, true, out rs);
                // Falls back to the unmarked template when drawing fails or leaves no file behind.
                if (isSuc && File.Exists(newFile))
                    return newFile;
                return appFile;
            }
            return "";
        }

        /// <summary>
        ///执行完成
        /// </summary>
        /// <param name="engine">执行引擎</param>
        /// <param name="e">事件参数</param>
        private void engine_ExcFinish(BaseEngine engine,
                    ExcFinishEventArgs e)
        {
            try
            {
                // On success, the first row of the first gathered table is read: column 0 is
                // AppKey and column 1 is AppSecret. A missing table, row or column leaves those
                // fields unchanged.
                if (e.IsSuc)
                {
                    if (engine as GatherEngine != null)
                    {
                        GatherEngine gatherEngine = engine as GatherEngine;
                        DataSet ds = gatherEngine.GatherData;
                        if (ds.Tables.Count > 0)
                        {
                            DataTable dt = ds.Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                if (dt.Columns.Count > 0)
                                    _shopDTO.AppKey = dt.Rows[0][0].ToString();
                                if (dt.Columns.Count > 1)
                                    _shopDTO.AppSecret = dt.Rows[0][1].ToString();
                            }
                        }
                    }
                }
                else
                {
                    // On failure, the message goes into Remark, with the engine's exception text
                    // appended when there is one.
                    string msg = "自动获取淘宝接口失败";
                    if (e.Ex != null)
                    {
                        Log.WriteLog(e.Ex);
                        msg += e.Ex.Message;
                    }
                    _shopDTO.Remark = msg;
                }
            }
            catch (Exception ex)
            {
                // Errors raised while reading the result also end up in Remark, so the caller
                // always gets the DTO back.
                Log.WriteLog(ex);
                string msg = "自动获取淘宝接口失败，" + ex.Message;
                _shopDTO.Remark = msg;
            }
            finally
            {
                // Cleared in finally so that WaitExcFinish stops polling whatever happened above.
                _inGetAppKey = false;
            }
        }

        /// <summary>
        /// 使用亚马逊引擎获取接口信息
        /// </summary>
        private void GetAmazonAppKeyUseEngine(string shopAcount)
        {
            // Same pattern as the TAOBAO fetch, but the engine gets an empty condition dictionary
            // and only the account.
            GatherEngine engine = new GatherEngine(
                    BaseOperaterFactory.GatherFactory.GetBaseOperater(
                        SysInfoEnum.AMAZON));

            engine.ExcFinish += new ExcFinishEventHandler(
                        engine_ExcFinish_Amazon);

            DataOpeType dataOpeType = DataOpeTypeGetter.GetDataOpeTypeByCode(
                        "autoget_api");
            GatherConditionDictionary gatherCondDict = new GatherConditionDictionary();

            engine.GatherBySys(
                            SysInfoEnum.AMAZON,
                            shopAcount, 
                           ContentTypeEnum.API,
                            dataOpeType, gatherCondDict, false);
        }

        /// <summary>
        ///执行完成
        /// </summary>
        /// <param name="engine">执行引擎</param>
        /// <param name="e">事件参数</param>
        private void engine_ExcFinish_Amazon(BaseEngine engine,
                    ExcFinishEventArgs e)
        {
            try
            {
                // Same first-row layout as engine_ExcFinish, plus column 2 for AwsSecret.
                if (e.IsSuc)
                {
                    if (engine as GatherEngine != null)
                    {
                        GatherEngine gatherEngine = engine as GatherEngine;
                        DataSet ds = gatherEngine.GatherData;
                        if (ds.Tables.Count > 0)
                        {
                            DataTable dt = ds.Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                if (dt.Columns.Count > 0)
                                    _shopDTO.AppKey = dt.Rows[0][0].ToString();
                                if (dt.Columns.Count > 1)
                                    _shopDTO.AppSecret = dt.Rows[0][1].ToString();
                                if (dt.Columns.Count > 2)
                                    _shopDTO.AwsSecret = dt.Rows[0][2].ToString();
                            }
                        }
                    }
                }
                else
                {
                    string msg = "自动获取亚马逊接口失败";
                    if (e.Ex != null)
                    {
                        Log.WriteLog(e.Ex);
                        msg += e.Ex.Message;
                    }
                    _shopDTO.Remark = msg;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex);
                string msg = "自动获取亚马逊接口失败，" + ex.Message;
                _shopDTO.Remark = msg;
            }
            finally
            {
                // Must be cleared on every path, or the wait loop keeps polling.
                _inGetAppKey = false;
            }
        }

        /// <summary>
        /// 创造内网店铺
        /// </summary>
        /// <param name="shopDto">内网店铺Dto</param>
        /// <returns></returns>
        public bool CreatLocalNetShop(ShopDTO shopDto)
        {
            bool flag = service.SaveLocalShop(shopDto);

            return flag;
        }

        /// <summary>
        /// 检查店铺是否存在
        /// </summary>
        /// <param name="shopName">店铺名称</param>
        /// <returns></returns>
        public bool CheckShopNameIsExists(string shopName)
        {
            int result = service.CheckShopNameIsExist(shopName);

            // Any positive result from the service means the name is taken; zero or below means it
            // is free.
            if (result <= 0) 
                return false;
            else 
                return true;

        }

        /// <summary>
        /// 在进度条中执行具体的功能
        /// </summary>
        /// <param name="excCode">功能代码</param>
        /// <param name="argArr">参数数组</param>
        /// <param name="resultList">返回的结果列表</param>
        protected override void ExcFactInProgessBar(string excCode,
                    object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // A new downloader is made on every call, and both codes read the shop id from
            // argArr[0].
            NetShop.OperateUtil.Top.DownloadOfTianmaoInfos download = new NetShop.OperateUtil.Top.DownloadOfTianmaoInfos();
            resultList = new List<object>();
            ex = null;
            // The progress text is set once from ExcText.
            CurOpereateInfo = ExcText;
            // Codes are matched with their exact spelling, "DoanloadBrand" and "DoanloadProduct".
            // Any other code returns an empty list.
            if (excCode == "DoanloadBrand")
            {
                int shopId = CommonUtil.DataConvert.ToInt(argArr[0]);
                bool returnResult =
                    download.DoanloadOfBrandAndSave(shopId);
                // Only the boolean outcome goes into the result list, and ex stays null.
                resultList.Add(returnResult);
                return;
            }
            if(excCode=="DoanloadProduct")
            {
                int shopId = CommonUtil.DataConvert.ToInt(argArr[0]);;
                bool returnResult =
                    download.DownloadProduct(shopId);
                resultList.Add(returnResult);
            }
        }

        
    }


}
