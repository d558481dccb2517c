/*
 * Base class for the client controllers: it wraps a BaseService for logging, user configuration,
 * system, shop, enum and address lookups, and runs long operations for a progress bar. The run
 * works in a fixed order: the caller sets ExcCode, ExcText and the other progress properties, then
 * calls BeginExc. BeginExc sets InExc, runs the virtual ExcFactInProgessBar, and always ends in
 * EndExc, which stores an ExcResult and clears InExc. Subclasses override ExcFactInProgessBar and
 * pick their work by matching the exact ExcCode string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopEngine;
using NetShop.Common;
using DataUtil;
using CommonUtil;

namespace NetShop.Client.Controller
{
    public class BaseController : IWaitExcFinish
    {
        /// <summary>
        /// A single BaseService is created per controller and shared by every lookup and
        /// configuration method below.
        /// </summary>
        private BaseService baseService;

        /// <summary>
        /// Read by the "UpdateProperty" loop before each property; setting it to true stops that
        /// loop before the next re-download.
        /// </summary>
        public bool isBreak;

        public BaseController()
        {
            baseService = new BaseService();
        }

        #region 记入日志
        //记入日志
        public void WriteLog(Exception ex)
        {
            ExceptionLog.WriteLog(ex);
        }
        //记入日志
        public void WriteLog(string errInfo)
        {
            ExceptionLog.WriteLog(errInfo);
        }

        public void WriteLog(System.Exception ex, string errorHead)
        {
            ExceptionLog.WriteLog(ex, errorHead);
        }

        #endregion

        #region 系统配置
        public string GetUserConfig(string sectionGroup, string section, string configKey)
        {
            // Passed straight to BaseService; the overloads differ only in the default value and
            // user name they forward.
            return baseService.GetUserConfig(sectionGroup, section, configKey);
        }

        public string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue)
        {
            return baseService.GetUserConfig(sectionGroup, section, configKey, defaultConfigValue);
        }

        public string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue, string renrafenUserName)
        {
            return baseService.GetUserConfig(sectionGroup, section, configKey, defaultConfigValue, renrafenUserName);
        }

        public void SetUserConfig(string sectionGroup, string section, string configKey, string configValue)
        {
            // If any argument is null or empty the call returns without saving anything, so an
            // empty string can never be stored as a value through this overload.
            if (string.IsNullOrEmpty(sectionGroup)
                || string.IsNullOrEmpty(section)
                || string.IsNullOrEmpty(configKey)
                || string.IsNullOrEmpty(configValue))
            {
                return;
            }
            baseService.SetUserConfig(sectionGroup, section, configKey, configValue);
        }

        public void SetUserConfig(string sectionGroup, string section, string configKey, string configValue, string renrafenUserName)
        {
            // Same guard as the four-argument overload, but renrafenUserName must also be
            // non-empty or nothing is saved.
            if (string.IsNullOrEmpty(sectionGroup)
                || string.IsNullOrEmpty(section)
                || string.IsNullOrEmpty(configKey)
                || string.IsNullOrEmpty(configValue)
                || string.IsNullOrEmpty(renrafenUserName))
            {
                return;
            }
            baseService.SetUserConfig(sectionGroup, section, configKey, configValue, renrafenUserName);
        }

        /// <summary>
        /// 获取用户配置信息
        /// </summary>
        /// <param name="sectionGroup">组名</param>
        /// <param name="section">配置段名</param>
        /// <param name="configKey">key</param>
        /// <param name="dbHelper">数据库连接</param>
        /// <returns>string value</returns>
        public string GetUserConfig(IDbHelper dbHelper, string sectionGroup, string section, string configKey)
        {
            return baseService.GetUserConfig(dbHelper, sectionGroup, section, configKey);
        }

        /// <summary>
        /// 重载方法：获取用户配置信息
        /// </summary>
        /// <param name="sectionGroup">组名</param>
        /// <param name="section">配置段名</param>
        /// <param name="configKey">key</param>
        /// <param name="defaultConfigValue">缺省配置</param>
        /// <param name="dbHelper">数据库连接</param>
        /// <returns>string value</returns>
        public string GetUserConfig(IDbHelper dbHelper, string sectionGroup, string section, string configKey, string defaultConfigValue)
        {
            return baseService.GetUserConfig(dbHelper, sectionGroup, section, configKey, defaultConfigValue);
        }

        /// <summary>
        /// 保存用户配置信息
        /// </summary>
        /// <param name="sectionGroup">组名</param>
        /// <param name="section">配置段名</param>
        /// <param name="configKey">key</param>
        /// <param name="configValue">value</param>
        /// <param name="dbHelper">数据库连接</param>
        public void SetUserConfig(IDbHelper dbHelper, string sectionGroup, string section, string configKey, string configValue)
        {
            // The string arguments get the same empty check, but dbHelper is passed on without
            // one.
            if (string.IsNullOrEmpty(sectionGroup)
                || string.IsNullOrEmpty(section)
                || string.IsNullOrEmpty(configKey)
                || string.IsNullOrEmpty(configValue))
            {
                return;
            }
            baseService.SetUserConfig(dbHelper, sectionGroup, section, configKey, configValue);
        }
        #endregion

        #region 获取系统信息
        /// <summary>
        /// 获取所有系统信息
        /// </summary>
        public DataTable GetAllSysInfo()
        {
            return baseService.GetAllSysInfo();
        }

        /// <summary>
        /// 获取所有店铺信息
        /// </summary>
        public DataTable GetAllShopInfo()
        {
            return baseService.GetAllShopInfo();
        }

        /// <summary>
        /// 获取所有店铺信息【含本地图片库】
        /// </summary>
        public DataTable GetAllShopInfoContainsLocalShop()
        {
            return baseService.GetAllShopInfoContainsLocalShop();
        }
        #endregion

        #region 进度条
        /// <summary>
        /// 是否正在执行
        /// </summary>
        public bool InExc { get; private set; }
        /// <summary>
        /// 执行结果
        /// </summary>
        public ExcResult ExcResult { get; private set; }

        /// <summary>
        /// 当前进度条位置
        /// </summary>
        public int CurProgress { get; set; }

        /// <summary>
        /// 当前执行的操作情况
        /// </summary>
        public string CurOpereateInfo { get; set; }

        /// <summary>
        /// 最大进度条位置
        /// </summary>
        public int MaxProgress { get; set; }

        /// <summary>
        /// 定时器自动修改进度条，在没有获取到进度条精准值的情况下使用
        /// 一般情况下可以为true
        /// </summary>
        public bool AutoChangeProgerss { get; set; }

        /// <summary>
        /// 定时器间隔
        /// </summary>
        public int TimerInterval { get; set; }

        /// <summary>
        /// 执行异步操作时使用的标识
        /// </summary>
        public string ExcCode { get; set; }
        
        /// <summary>
        /// 执行异步操作时使用的名称
        /// </summary>
        public string ExcName { get; set; }
        
        /// <summary>
        /// 执行异步操作时使用的提示语
        /// </summary>
        public string ExcText { get; set; }

        /// <summary>
        /// 执行完异步操作后进度条关闭时调用
        /// </summary>
        public void EndExc(bool excSuc, Exception ex, IList<object> resultList)
        {
            // ExcResult and InExc have private setters, so this is the only place in the class
            // that sets a result or marks a run as finished.
            this.ExcResult = new ExcResult(excSuc, ex, resultList);
            this.InExc = false;
        }

        /// <summary>
        /// 开始执行进度条动作
        /// </summary>
        public void BeginExc(object args)
        {
            // InExc stays true until EndExc runs, which happens on every path below, including
            // when the override throws.
            InExc = true;

            string excCode = ExcCode;
            if (null != excCode) excCode = excCode.ToLower();

            // The args object must be an object[]; anything else makes argArr null, and the
            // overrides shown here then fail when they index it.
            object[] argArr = args as object[];
            IList<object> resultList = null;

            Exception ex = null;

            try
            {
                // ExcCode is passed with its original case, which is what the exact string checks
                // in the overrides compare against.
                ExcFactInProgessBar(ExcCode, argArr, out resultList, out ex);

                // An override can report failure by setting ex instead of throwing; a non-null ex
                // makes the run count as unsuccessful, with whatever resultList it returned.
                if (null == ex)
                {
                    EndExc(true, ex, resultList);
                }
                else
                {
                    EndExc(false, ex, resultList);
                }
            }
            catch (Exception exc)
            {
                // A thrown exception also ends the run as failed; because resultList is an out
                // argument, it holds whatever the override assigned before throwing, or null if it
                // assigned nothing.
                EndExc(false, exc, resultList);
            }

        }

        /// <summary>
        /// 执行进度条动作
        /// </summary>
        protected virtual void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            // The base version only handles "UpdateProperty"; any other code returns an empty list
            // and no error.
            resultList = new List<object>();
            ex = null;

            if (excCode == "UpdateProperty")
            {
                PropertyAndValueUpdater updater = new PropertyAndValueUpdater();

                IList<Entity> entPropertyList = updater.GetentPropertyInfoList();
                // A null or empty property list skips the loop, so the run still ends as
                // successful with an empty result.
                if (entPropertyList != null && entPropertyList.Count > 0)
                {
                    foreach (Entity property in entPropertyList)
                    {
                        if (this.isBreak)
                        {
                            break;
                        }
                        // Each property is re-downloaded by its "sortId" value; properties already
                        // done before isBreak is set are not rolled back.
                        updater.ReDownProperty(property.GetInt("sortId"));
                    }

                }
            }


        }

        #endregion

        /// <summary>
        /// 得到会话用户下的店铺列表
        /// Seller_id为非空
        /// </summary>
        public IList<Entity> GetShopList() 
        {
            return baseService.GetShopList();
        }

        /// <summary>
        /// 得到会话用户下的店铺列表【含本地图片库】
        /// Seller_id为非空
        /// </summary>
        public IList<Entity> GetShopListContainsLocalShop()
        {
            return baseService.GetShopListContainsLocalShop();
        }
        
        /// <summary>
        /// 得到会话用户下的无QQ图片库的店铺列表
        /// Seller_id为空
        /// </summary>
        public IList<Entity> GetNoQQShopList()
        {
            return baseService.GetNoQQShopList();
        }

        /// <summary>
        /// 根据SHOP_ID 获取商品分类表
        /// </summary>
        public DataTable GetShopSortDt(int shopId) 
        {
            return baseService.GetShopSortDt(shopId);
        }

        /// <summary>
        /// 通过shopId获取shopEntity
        /// </summary>
        public Entity GetShopEntityByShopId(int shopId) 
        {
            return baseService.GetShopEntityByShopId(shopId);
        }

        /// <summary>
        /// 通过shopId获取shopEntity
        /// </summary>
        public Entity GetShopInfoByShopId(int shopId)
        {
            // Returns exactly what GetShopEntityByShopId returns; the two names lead to the same
            // lookup.
            return GetShopEntityByShopId(shopId);
        }


        /// <summary>
        /// 根据系统编号获取对应的系统名称
        /// </summary>
        public string GetSysNameBySysId(int sysId)
        {
            return baseService.GetSysNameByID(sysId);
        }

        /// <summary>
        /// 获取对应系统下的枚举表
        /// </summary>
        public DataTable GetEnumDt(int sysId)
        {
            return baseService.GetEnumDt(sysId);
        }

        /// <summary>
        /// 获取指定code下的枚举表
        /// </summary>
        public DataTable GetEnumDt(string code, int sysId)
        {
            return baseService.GetEnumDt(code, sysId);
        }

        /// <summary>
        /// 获取对应系统的地址表
        /// </summary>
        public DataTable GetAddrDt(string parent, int sysId)
        {
            return baseService.GetAddrDt(parent, sysId);
        }

        /// <summary>
        /// 根据编号获取固定分类对应的基本属性
        /// </summary>
        public Entity GetSortInfoBySortId(int sortId)
        {
            return baseService.GetSortInfoBySortId(sortId);
        }

        /// <summary>
        /// 获取Value和Name的对应的枚举表字典
        /// </summary>
        public Dictionary<string, string> GetDicValueAndNameOfSysEnum(int sysId) 
        {
            return baseService.GetDicValueAndNameOfSysEnum(sysId);
        }

        /// <summary>
        /// 重载：获取Value和Name的对应的枚举表字典
        /// </summary>
        public Dictionary<string, string> GetDicValueAndNameOfSysEnum(int sysId, string code)
        {
            return baseService.GetDicValueAndNameOfSysEnum(sysId, code);
        }

        /// <summary>
        /// 获取Id和Name的地址表字典
        /// </summary>
        public Dictionary<string, string> GetDicIdAndAddrName(int sysId)
        {
            return baseService.GetDicIdAndAddrName(sysId);
        }

        /// <summary>
        /// 获取Code和Name的地址表字典
        /// </summary>
        public Dictionary<string, string> GetDicCodeAndAddrName(int sysId)
        {
            return baseService.GetDicCodeAndAddrName(sysId);
        }

        /// <summary>
        /// 根据系统编号查询自定义系统分类信息
        /// </summary>
        public DataTable GetSysSortBySysId(int sysId)
        {
            return baseService.GetSysSortBySysId(sysId);
        }


        /// <summary>
        /// 根据系统编号和自定义分类编号查询自定义分类属性信息
        /// </summary>
        /// <param name="sysid">系统编号</param>
        /// <param name="sortid">自定义分类串</param>
        public DataTable GetSysPropertyBySortId(int sysid, string sortid)
        {
            return baseService.GetSysPropertyBySortId(sysid, sortid);
        }

        public DataTable GetDtValueAndNameOfSysEnum(int sysId, string code)
        {
            return baseService.GetDtValueAndNameOfSysEnum(sysId, code);
        }

        public void SetToolTip(string text, IWin32Window From, int X, int Y)
        {
            // A new balloon ToolTip is created on every call and shown at X, Y relative to the
            // given window for 3000 ms.
            ToolTip tp = new ToolTip();
            tp.IsBalloon = true;
            tp.Show(text, From, X, Y, 3000);
        }

        public void SetToolTip(Control Control, string text)
        {
            // Attaches a balloon tooltip to the control with a new ToolTip each call, so repeated
            // calls create separate ToolTip instances.
            ToolTip tp = new ToolTip();
            tp.IsBalloon = true;
            tp.SetToolTip(Control, text);
        }
    }
}
