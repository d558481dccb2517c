/*
 * Connects the logistics-template add screen to its services: saving a template, loading one
 * together with the list of logistics companies, and listing the existing templates. Each public
 * method runs its service calls inside a try block and logs any exception through the base
 * presenter. It then always calls back into the view with the result and the exception, which is
 * null on success, so the view decides how to report a failure. OnLoad replaces the stored
 * template DTO, and GetTmpName keeps the fetched list in a field between calls.
 */
using System;
using System.Collections.Generic;
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;
using System.Data;

namespace NetShopClientPresenter
{
   public class AddLgstTmpPresenter : BasePresenter
    {
        private AddLgstTmpService addLgstTmpService;
        private AddLgstTmpDTO addLgstTmpDTO;        
        private IAddLgstTmpView addLgstTmpView;
        private LogisticsTemplateService service;
        /// <summary>
        /// Holds the list from the last GetTmpName call. A failed fetch leaves the earlier list in
        /// place, or null before any success, and that is what the view receives.
        /// </summary>
        private List<LogisticsTemplateDTO> lgstTmpDTOList;
        public AddLgstTmpPresenter(IAddLgstTmpView view)
        {
            this.addLgstTmpView = view;
            this.addLgstTmpService = new AddLgstTmpService();
            this.service = new LogisticsTemplateService();
            this.addLgstTmpDTO = new AddLgstTmpDTO();
        }

        /// <summary>
        /// 保存操作
        /// </summary>
        /// <param name="addLgstTmpDTO"></param>
        public void OnCommit(AddLgstTmpDTO addLgstTmpDTO)
        {
            int shipTemplateId = 0;
            Exception ex = null;

            try
            {
                this.addLgstTmpService.Save(addLgstTmpDTO);
                // The new template id is read from the service only after Save returns, since Save
                // is what sets it. A value of 0 or less leaves the nested template DTO unchanged.
                shipTemplateId = this.addLgstTmpService.shipTemplateIds;
                if (shipTemplateId > 0)
                {
                    // For a positive id the nested template DTO is pointed at the saved record.
                    // For example, an id of 42 sets logisticsId to 42, takes the service's
                    // prototype id and clears isBase, so the DTO handed back to the view describes
                    // the new, non-base template.
                    addLgstTmpDTO.logisticsTemplateDTO.prototypeId = this.addLgstTmpService.prototypeIds;
                    addLgstTmpDTO.logisticsTemplateDTO.logisticsId = shipTemplateId;
                    addLgstTmpDTO.logisticsTemplateDTO.isBase = false;
                }             
            }
            catch (Exception e)
            {
                ex = e;
                //把异常写入日志
                this.WriteLog(ex);
            }
            //通知view显示
            this.addLgstTmpView.AfterCommit(ex, addLgstTmpDTO);
        }

        /// <summary>
        /// 获取物流模板信息
        /// </summary>
        public void OnLoad(AddLgstTmpDTO addLgstTmpDTO)
        {
            Exception ex = null;
            DataTable dt = null;

            try
            {
                //获取模板信息与物流公司
                this.addLgstTmpDTO = this.addLgstTmpService.GetAddLgsTmp(addLgstTmpDTO);
                // Runs only if the template lookup succeeded. If either call throws, dt stays null
                // and the view still gets both callbacks, each with the exception.
                dt = addLgstTmpService.GetlogisticsCompany();
            }
            catch (Exception e)
            {
                ex = e;
                //把异常写入日志
                base.WriteLog(ex, "获取留言信息出现异常");
            }
            // AfterLoad always comes before Initial, and both run even when loading failed.
            this.addLgstTmpView.AfterLoad(addLgstTmpDTO, ex);
            addLgstTmpView.Initial( dt,addLgstTmpDTO, ex);
        }
        /// <summary>
        /// 获取模板信息
        /// </summary>
        public void GetTmpName()
        {
            Exception ex = null;

            try
            {
                //获取模板列表
                this.lgstTmpDTOList = service.GetLgstTmpDTO();
                
            }
            catch (Exception e)
            {
                ex = e;
                //把异常写入日志
                base.WriteLog(ex, "获取留言信息出现异常");
            }
            this.addLgstTmpView.GetTmpName(lgstTmpDTOList, ex);
        }       
    }
}
