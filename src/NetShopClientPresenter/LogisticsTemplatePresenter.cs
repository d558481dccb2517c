/*
 * Manages logistics templates: it loads the template list and one template's data, saves edits,
 * deletes, saves a new template, restores earlier values and looks up the ship company name. Each
 * method calls a service inside try and logs failures. It then reports to ILogisticsTemplateView
 * with the exception, which is null on success. Results are kept in fields, so after a failed call
 * the view can receive the values of an earlier successful call.
 */
using System;
using System.Collections.Generic;
using CommonUtil;
using NetShopClientService;
using NetShopClientDTO;
using NetShopClientIView;

namespace NetShopClientPresenter
{
    public class LogisticsTemplatePresenter : BasePresenter
    {
        private AddLgstTmpService addLgstTmpService;
        /// <summary>
        /// Starts as an empty DTO and is replaced by each successful onReduction.
        /// </summary>
        private LogisticsTemplateDTO dto;
        private LogisticsTemplateService service;
        private ILogisticsTemplateView view;
        /// <summary>
        /// Shared by OnLoadTmp and OnLoad; each success overwrites it, and it stays null until one
        /// succeeds.
        /// </summary>
        private List<LogisticsTemplateDTO> lgstTmpDTO;

        public LogisticsTemplatePresenter(ILogisticsTemplateView view)
        {
            this.view = view;
            this.service = new LogisticsTemplateService();
            this.addLgstTmpService = new AddLgstTmpService();
            this.dto = new LogisticsTemplateDTO();
        }
        /// <summary>
        /// 自动加载模板
        /// </summary>
        public void OnLoadTmp()
        {
            Exception ex = null;
            try
            {
                lgstTmpDTO = service.GetLgstTmpDTO();
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "获取模板列表出现异常");
            }
            view.AfterLoadTmp(lgstTmpDTO, ex); 
        }
        /// <summary>
        /// 右侧控件自动加载数据
        /// </summary>
        public void OnLoad(LogisticsTemplateDTO logisticsTemplateDTO)
        {
            Exception ex = null;
            try
            {
                // Loads the templates for the given DTO through the GetLgstTmpDTO overload that
                // takes one.
                lgstTmpDTO = service.GetLgstTmpDTO(logisticsTemplateDTO);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "加载右边控件出现异常");
            }
            view.AfterLoad(lgstTmpDTO, ex); 
        }
        public void OnCommit(LogisticsTemplateDTO logisticsTemplateDTO,LogisticsTemplateDTO shipTemplate)
        {
            int ok = 0;
            Exception ex = null; 
            try
            {
                // shipTemplateID and prototypeId are read from the service after Save returns, as
                // results of this call.
                this.service.Save(logisticsTemplateDTO, shipTemplate);
                ok = service.shipTemplateID;
                // Only for a positive id is the caller's shipTemplate changed in place, to a
                // non-base template carrying that id; otherwise it goes back unchanged, and the
                // same object is passed to the view.
                if(ok>0)
                {
                    shipTemplate.prototypeId = this.service.prototypeId;
                    shipTemplate.logisticsId = ok;
                    shipTemplate.isBase = false;
                }
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "保存模板失败");
            }
            view.AfterCommit(ex, shipTemplate);
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void OnDelete(int ID)
        {
            Exception ex = null;
            try
            {
                service.Delete(ID);
            }
            catch (Exception exc)
            {
                ex = exc;

                this.WriteLog(ex, "删除模板失败");
            } 
            view.AfterDelete(ex);
        }

        /// <summary>
        /// Errors are logged and passed to the view.
        /// </summary>
        public void OnSaveTmp(AddLgstTmpDTO addLgstTmpDTO)
        {
            Exception ex = null;
            
            try
            {
               // Uses the separate AddLgstTmpService and logs the error without a message.
               this.addLgstTmpService.Save(addLgstTmpDTO);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(ex);
            } 
            view.AfterSaveTmp(ex);
        }
        /// <summary>
        /// 还原上次修改后的值
        /// </summary>
        /// <param name="logisticsTemplateDTO"></param>
        public void onReduction(LogisticsTemplateDTO logisticsTemplateDTO)
        {
            Exception ex = null;
            try
            {
                // On failure this.dto keeps its previous value, which the view then receives.
                this.dto = service.GetReductionData(logisticsTemplateDTO);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "获取留言信息出现异常");
            }
            view.AfterReduction(this.dto , ex);
        }

        public void onGetShipCompanyName(int shipCompanyId)
        {
            // A failed lookup leaves the name as an empty string.
            string shipCompanyName = "";
            Exception ex = null;
            try
            {
                shipCompanyName = this.service.ShipCompanyName(shipCompanyId);

            }
            catch (Exception exc)
            {

                ex = exc;
                this.WriteLog(exc, "获取所属物流公司出现异常！");
            }
            view .AfterGetShipCompanyName(ex, shipCompanyName);
        }
    }
}
