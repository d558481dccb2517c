/*
 * Serves logistics templates to the UI by forwarding each call to LogisticsTemplateService. Every
 * call catches its exception, logs it and hands it back as a return value or out parameter instead
 * of throwing, so callers detect failure by checking for a non-null Exception.
 */
using CommonUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace NetShop.Client.Controller
{
    public class LogisticsTemplateController : BaseController
    {
        private AddLgstTmpService addLgstTmpService;
        private LogisticsTemplateDTO dto;
        private LogisticsTemplateService service;
        private List<LogisticsTemplateDTO> lgstTmpDTO;
        public LogisticsTemplateController()
        {
            this.service = new LogisticsTemplateService();
            this.addLgstTmpService = new AddLgstTmpService();
            this.dto = new LogisticsTemplateDTO();
        }
        /// <summary>
        /// On failure lgstTmpDTO stays null and the logged exception is returned. The show value is
        /// passed through unchanged, including null.
        /// </summary>
        public Exception OnLoadTmp(bool? show, out List<LogisticsTemplateDTO> lgstTmpDTO)
        {
            Exception result = null;
            lgstTmpDTO = null;
            try
            {
                lgstTmpDTO = this.service.GetLgstTmpDTO(show);
            }
            catch (Exception ex)
            {
                result = ex;
                this.WriteLog(ex, "获取模板列表出现异常");
            }
            return result;
        }
        /// <summary>
        /// Failures here are only logged, and the caller gets no signal.
        /// </summary>
        public void ReflashSelfTemplateBySys()
        {
            try
            {
                this.service.ReflashSelfTemplateBySys();
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
            }
        }
        /// <summary>
        /// Logs through the static Log.WriteLog with no message text, unlike the other methods
        /// here.
        /// </summary>
        public Exception OnSave(LogisticsTemplateDTO logisticsTemplateDTO)
        {
            Exception result = null;
            try
            {
                this.service.Save(logisticsTemplateDTO);
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex);
                result = ex;
            }
            return result;
        }
        public Exception OnDelete(int ID)
        {
            Exception result = null;
            try
            {
                this.service.Delete(ID);
            }
            catch (Exception ex)
            {
                result = ex;
                this.WriteLog(result, "删除模板失败");
            }
            return result;
        }
        /// <summary>
        /// On failure the DTO that was passed in is returned unchanged, and the exception is placed
        /// in ex.
        /// </summary>
        public LogisticsTemplateDTO OnReduction(LogisticsTemplateDTO logisticsTemplateDTO, out Exception ex)
        {
            ex = null;
            try
            {
                logisticsTemplateDTO = this.service.GetReductionData(logisticsTemplateDTO);
            }
            catch (Exception ex2)
            {
                ex = ex2;
                this.WriteLog(ex2, "获取留言信息出现异常");
            }
            return logisticsTemplateDTO;
        }
        /// <summary>
        /// Returns an empty string when the lookup throws.
        /// </summary>
        public string GetShipCompanyName(int shipCompanyId, out Exception ex)
        {
            string result = "";
            ex = null;
            try
            {
                result = this.service.ShipCompanyName(shipCompanyId);
            }
            catch (Exception ex2)
            {
                ex = ex2;
                this.WriteLog(ex2, "获取所属物流公司出现异常！");
            }
            return result;
        }
    }
}
