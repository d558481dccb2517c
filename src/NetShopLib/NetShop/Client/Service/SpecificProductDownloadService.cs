using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Downloads of chosen products or orders: a download task of a shop that takes just the
    /// records given (isSpecific=1). A user who has not paid for the service (the billing host's
    /// answer) may choose FreeCountPerDay records a day; the day's count is a user setting.
    /// </summary>
    public class SpecificProductDownloadService : BaseService
    {
        /// <summary>
        /// The records a user who has not paid may choose a day.
        /// </summary>
        public const int FreeCountPerDay = 10;

        /// <summary>
        /// Makes the task of the chosen records of the shop (products, or orders when isProduct is
        /// false; sysId is the shop's platform). False, and nothing made, when none is given or
        /// when they would pass an unpaid user's count of the day.
        /// </summary>
        public bool SaveSpecificProducts(List<DownloadTaskDetailDTO> lstSpecificProductDto, int shopId, int sysId, bool isProduct)
        {
            List<DownloadTaskDetailDTO> chosen = lstSpecificProductDto
                .Where(d => !string.IsNullOrWhiteSpace(d.DataKey))
                .GroupBy(d => d.DataKey.Trim()).Select(g => g.First()).ToList();
            if (chosen.Count == 0)
            {
                return false;
            }
            int todayUseCount = GetTodayUseCount();
            if (!IsPaid() && todayUseCount + chosen.Count > FreeCountPerDay)
            {
                return false;
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity task = new Entity("sys_downloadTask", helper);
                task["shopId"] = shopId;
                task["contentType"] = (int)(isProduct ? ContentTypeEnum.Product : ContentTypeEnum.OrderInfo);
                task["state"] = (int)DownloadStateEnum.WAIT;
                task["isDelete"] = 0;
                task["isSpecific"] = 1;
                task["createTime"] = DateTime.Now;
                task["modifyTime"] = DateTime.Now;
                int taskId = task.Insert();
                foreach (DownloadTaskDetailDTO dto in chosen)
                {
                    Entity detail = new Entity("sys_downloadTaskDetail", helper);
                    detail["taskId"] = taskId;
                    detail["dataKey"] = dto.DataKey.Trim();
                    detail["dataName"] = string.IsNullOrEmpty(dto.DataName) ? dto.DataKey.Trim() : dto.DataName;
                    detail["state"] = (int)DownloadStateEnum.Wait;
                    detail["createTime"] = DateTime.Now;
                    detail["modifyTime"] = DateTime.Now;
                    detail.Insert();
                }
                SetUserConfig(helper, "AppConfig", "SpecificDownload", Today, (todayUseCount + chosen.Count).ToString());
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            return true;
        }

        /// <summary>
        /// The terminal code (the sign-in's), the message on the service and the action offered,
        /// whether the user may choose without a count (has paid), and the records chosen today.
        /// </summary>
        public void GetPayMessage(out string serviceCode, out string lbMessageStr,
            out bool lbMessageShow, out string lklbActionStr, out bool lklbActionShow,
            out bool isNoLimit, out int todayUseCount)
        {
            serviceCode = LoginOnLine.CurLoginUser.Sequence;
            isNoLimit = IsPaid();
            todayUseCount = GetTodayUseCount();
            lbMessageShow = true;
            if (isNoLimit)
            {
                lbMessageStr = "您已开通指定商品下载服务，下载数量不限。今日已下载" + todayUseCount + "个";
                lklbActionStr = string.Empty;
                lklbActionShow = false;
            }
            else
            {
                lbMessageStr = "免费用户每天可下载指定商品" + FreeCountPerDay + "个，今日已下载" + todayUseCount + "个";
                lklbActionStr = "开通指定商品下载服务，下载数量不限";
                lklbActionShow = true;
            }
        }

        private static string Today
        {
            get { return DateTime.Today.ToString("yyyy-MM-dd"); }
        }

        private int GetTodayUseCount()
        {
            return DataConvert.ToInt(GetUserConfig("AppConfig", "SpecificDownload", Today, "0"));
        }

        /// <summary>
        /// Whether the billing host says the user has paid; not when it can't be asked.
        /// </summary>
        private static bool IsPaid()
        {
            try
            {
                string site = AppConfig.GetConfig("AppConfig", "Login", "Site");
                JObject answer = (JObject)PlatformApi.Send("GET", site.TrimEnd('/') + "/pay?userName=" + Uri.EscapeDataString(UserName), null);
                return answer != null && (bool?)answer["paid"] == true;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex, "查询付费信息失败");
                return false;
            }
        }
    }
}
