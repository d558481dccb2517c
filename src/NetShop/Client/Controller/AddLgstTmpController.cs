/*
 * Backs the add-logistics-template page by wrapping an add service and a template service. Errors
 * are caught, logged through WriteLog and handed back through an out parameter or the return
 * value. OnCommit saves the template first. It then reads the ids the add service exposes after
 * that save and writes them into the nested LogisticsTemplateDTO. OnLoad keeps the loaded DTO in a
 * field and returns the company table through an out parameter.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.DTO;
using System.Data;
namespace NetShop.Client.Controller
{
    public class AddLgstTmpController : BaseController
    {
        Service.AddLgstTmpService addLgstTmpService;
        Service.LogisticsTemplateService service;
        AddLgstTmpDTO addLgstTmpDTO;
        List<LogisticsTemplateDTO> lgstTmpDTOList;
        public AddLgstTmpController()
        {
            this.addLgstTmpService = new NetShop.Client.Service.AddLgstTmpService();
            this.service = new NetShop.Client.Service.LogisticsTemplateService();
            this.addLgstTmpDTO = new AddLgstTmpDTO();
        }
        public AddLgstTmpDTO OnCommit(AddLgstTmpDTO addLgstTmpDTO, out Exception ex)
        {
            int shipTmpId = 0;//运费模版id
            ex = null;

            AddLgstTmpDTO firstAddLgsTmpDTO = new AddLgstTmpDTO();
            // This assignment discards the fresh instance, so the method mutates and returns the
            // caller's own DTO, not a copy.
            firstAddLgsTmpDTO = addLgstTmpDTO;
            try
            {
                this.addLgstTmpService.Save(addLgstTmpDTO);
                // The id is read from the service only after Save, so these two steps must stay in
                // this order.
                shipTmpId = this.addLgstTmpService.shipTemplateIds;//获取运费模版id
                // A non-positive id leaves the DTO as passed in; a null LogisticsTemplateDTO would
                // throw here and come back through ex.
                if (shipTmpId > 0)
                {
                    firstAddLgsTmpDTO.LogisticsTemplateDTO.PrototypeId = this.addLgstTmpService.prototypeIds;//获取模板id
                    firstAddLgsTmpDTO.LogisticsTemplateDTO.LogisticsId = shipTmpId;
                    firstAddLgsTmpDTO.LogisticsTemplateDTO.IsBase = false;
                }
            }
            catch (Exception exception)
            {
                ex = exception;
                this.WriteLog(ex);
            }
            return firstAddLgsTmpDTO;

        }

        /// <summary>
        /// 添加页面的初始化
        /// </summary>
        /// <param name="addLgstTmpDTO"></param>
        /// <param name="logisticsCompanyDt"></param>
        /// <returns></returns>
        public Exception OnLoad(AddLgstTmpDTO addLgstTmpDTO, out DataTable logisticsCompanyDt)
        {
            Exception ex = null;
            logisticsCompanyDt = null;
            try
            {
                // The loaded DTO is stored in the field rather than returned; on failure
                // logisticsCompanyDt stays null.
                this.addLgstTmpDTO = this.addLgstTmpService.GetAddLgsTmp(addLgstTmpDTO);
                logisticsCompanyDt = this.addLgstTmpService.GetlogisticsCompany();       //下拉菜单绑定
            }
            catch (Exception exception)
            {
                ex = exception;
                this.WriteLog(exception, "获取留言信息出现异常");
            }
            return ex;
        }


        /// <summary>
        /// 获取物流公司
        /// </summary>
        /// <returns></returns>
        public DataTable GetLogisticsCompany()
        {
            // Unlike the other methods there is no try/catch, so service exceptions reach the
            // caller.
            return this.addLgstTmpService.GetlogisticsCompany();
        }
        /// <summary>
        /// 根据运费模版名获取具体的运送费用信息
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public List<LogisticsTemplateDTO> GetTmpName(out Exception ex)
        {
            List<LogisticsTemplateDTO> lgsTmpDTOList = null;
            ex = null;
            try
            {
                // On failure the list stays null and the exception is returned through ex.
                lgsTmpDTOList = this.service.GetLgstTmpDTO(true);
            }
            catch (Exception exception)
            {
                ex = exception;
                this.WriteLog(exception, "获取留言信息出现异常");
            }
            return lgsTmpDTOList;
        }

        public DataUtil.Entity GetShipCompanyEnt(int shipCompanyId)
        {
            return service.GetShipCompanyEnt(shipCompanyId);
        }

    }
}
