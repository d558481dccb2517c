/*
 * Shared base for the client presenters. It forwards logging to the engine's exception log and
 * reads and writes user configuration through a BaseService. It also runs one job at a time
 * through BeginExc, which takes a single object argument so it can be started on a worker thread.
 * A caller sets ExcCode, and optionally ExcText and the progress fields, then calls BeginExc.
 * BeginExc sets InExc, runs the overridable ExcFactInProgessBar, then calls EndExc to store an
 * ExcResult and clear InExc. A caller can poll InExc and read ExcResult once it turns false.
 */
using System;
using System.Collections.Generic;
using NetShopClientService;

namespace NetShopClientPresenter
{
    public class BasePresenter : IWaitExcFinish
    {
        /// <summary>
        /// Created in the constructor and used by every configuration overload below.
        /// </summary>
        private BaseService service;

        public BasePresenter()
        {
            service = new BaseService();
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="ex"></param>
        public void WriteLog(Exception ex)
        {
            NetShopEngine.ExceptionLog.WriteLog(ex);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="errInfo"></param>
        public void WriteLog(string errInfo)
        {
            NetShopEngine.ExceptionLog.WriteLog(errInfo);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="errorHead"></param>
        public void WriteLog(Exception ex, string errorHead)
        {
            NetShopEngine.ExceptionLog.WriteLog(ex, errorHead);
        }

        //得到用户配置
        public string GetUserConfig(string sectionGroup, string section, string configKey)
        {
            // The Get overloads apply no checks and return whatever the service returns; any use
            // of the default value or user name is left to the service.
            return service.GetUserConfig(sectionGroup, section, configKey);
        }

        //得到用户配置
        public string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue)
        {
            return service.GetUserConfig(sectionGroup, section, configKey, defaultConfigValue);
        }

        //得到用户配置
        public string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue, string sszgUserName)
        {
            return service.GetUserConfig(sectionGroup, section, configKey, defaultConfigValue, sszgUserName);
        }

        //设置用户配置
        public void SetUserConfig(string sectionGroup, string section, string configKey, string configValue)
        {
            // Any null or empty argument makes the call return silently without writing, including
            // an empty value. These overloads therefore cannot store an empty string:
            // SetUserConfig("g","s","k","") does nothing.
            if (string.IsNullOrEmpty(sectionGroup) || string.IsNullOrEmpty(section) || string.IsNullOrEmpty(configKey) || string.IsNullOrEmpty(configValue)) return;
            service.SetUserConfig(sectionGroup, section, configKey, configValue);
        }

        //设置用户配置
        public void SetUserConfig(string sectionGroup, string section, string configKey, string configValue, string sszgUserName)
        {
            // Same silent guard, and the user name must also be non-empty. A blank user name skips
            // the write; it does not fall back to the overload without a user.
            if (string.IsNullOrEmpty(sectionGroup) || string.IsNullOrEmpty(section) || string.IsNullOrEmpty(configKey) || string.IsNullOrEmpty(configValue) || string.IsNullOrEmpty(sszgUserName)) return;
            service.SetUserConfig(sectionGroup, section, configKey, configValue, sszgUserName);
        }

        //得到用户配置
        public string GetUserConfig(DataUtil.IDbHelper dbHelper, string sectionGroup, string section, string configKey)
        {
            return service.GetUserConfig(dbHelper, sectionGroup, section, configKey);
        }

        //得到用户配置
        public string GetUserConfig(DataUtil.IDbHelper dbHelper, string sectionGroup, string section, string configKey, string defaultConfigValue)
        {
            return service.GetUserConfig(dbHelper, sectionGroup, section, configKey, defaultConfigValue);
        }

        //设置用户配置
        public void SetUserConfig(DataUtil.IDbHelper dbHelper, string sectionGroup, string section, string configKey, string configValue)
        {
            // The guard covers only the four strings; dbHelper is passed to the service unchecked.
            if (string.IsNullOrEmpty(sectionGroup) || string.IsNullOrEmpty(section) || string.IsNullOrEmpty(configKey) || string.IsNullOrEmpty(configValue)) return;
            service.SetUserConfig(dbHelper, sectionGroup, section, configKey, configValue);
        }

        #region 文件导入的后台线程

        /// <summary>
        /// 是否执行中
        /// </summary>
        public bool InExc
        {
            // Set true at the start of BeginExc and false in EndExc. The private setter leaves
            // only this class able to change it.
            get;
            private set;
        }
        /// <summary>
        /// 导入文件成功或者失败的返回信息
        /// </summary>
        public ExcResult ExcResult
        {
            // Replaced by EndExc at the end of each job. It is null until the first job finishes
            // and still holds the previous result while a new job runs, because BeginExc does not
            // clear it.
            get;
            private set;
        }

        /// <summary>
        /// 当前进度
        /// </summary>
        public int CurProgress
        {
            // CurProgress, CurOpereateInfo, MaxProgress, AutoChangeProgerss and TimerInterval are
            // publicly settable and not read by this class. They carry progress state between the
            // running job and whatever displays it.
            get;
            set;
        }
        /// <summary>
        /// 当前操作信息
        /// </summary>
        public string CurOpereateInfo
        {
            get;
            set;
        }
        /// <summary>
        /// 文件导入总进度
        /// </summary>
        public int MaxProgress
        {
            get;
            set;
        }
        /// <summary>
        /// 是否自动改变系统进度条
        /// </summary>
        public bool AutoChangeProgerss
        {
            get;
            set;
        }
        /// <summary>
        /// 计时间隔
        /// </summary>
        public int TimerInterval
        {
            get;
            set;
        }
        /// <summary>
        /// 查询订单任务执行代码
        /// </summary>
        public string ExcCode
        {
            // Passed unchanged, in its original case, to ExcFactInProgessBar by BeginExc.
            get;
            set;
        }
        /// <summary>
        /// 任务名称
        /// </summary>
        public string ExcName
        {
            get;
            set;
        }
        /// <summary>
        /// 任务说明
        /// </summary>
        public string ExcText
        {
            get;
            set;
        }

        /// <summary>
        /// 结束文件导入
        /// </summary>
        public void EndExc(bool excSuc, Exception ex, IList<object> resultList)
        {
            // ExcResult is assigned before InExc is cleared, so in program order the result is in
            // place before the job reports itself finished.
            ExcResult = new ExcResult(excSuc, ex, resultList);
            //表示导入结束
            InExc = false;
        }
        /// <summary>
        /// 订单明细 批量获取剩余资料后台线程
        /// </summary>
        public void BeginExc(object args)
        {
            //设置进度条
            InExc = true;

            //导入内容
            string fileTypeCode = ExcCode;
            if (fileTypeCode != null) fileTypeCode = fileTypeCode.ToLower();
            // args must be an object[] to reach the job. Any other type, or null, gives a null
            // argArr. An override that indexes it then throws, and the catch below turns that into
            // a failed result.
            object[] argArr = args as object[];
            IList<object> resultList = null;
            Exception ex = null;
            try
            {
                // A job reports failure either by setting its out exception or by throwing. Both
                // paths end in EndExc(false, ...), and only a null exception counts as success.
                this.ExcFactInProgessBar(this.ExcCode, argArr, out resultList, out ex);
                if (ex == null)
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
                // Because resultList is an out argument, it holds whatever the override assigned
                // before throwing, or null if nothing was assigned.
                EndExc(false, exc, resultList);
            }
        }

        /// <summary>
        /// The default job does nothing and reports success with an empty list. Subclasses override
        /// it and dispatch on excCode.
        /// </summary>
        protected virtual void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;           
        }

        #endregion
    }
}
