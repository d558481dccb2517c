/*
 * Manages delivery templates for the UI: listing them, listing the system templates, saving,
 * deleting and checking for a duplicate name. Every call goes through one DeliveryTmpService.
 * Load, save and delete return the caught exception, or null on success, instead of throwing. The
 * other two let exceptions through.
 */
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.Client.ViewContract;
using System;
using System.Collections.Generic;
using DataUtil;
using CommonUtil;

namespace NetShop.Client.Controller
{
    public class DeliveryTmpController : BaseController
    {
        private DeliveryTmpService service;
        public DeliveryTmpController()
        {
            service = new DeliveryTmpService();
        }

        /// <summary>
        /// 获取列表结果集
        /// </summary>
        /// <param name="show"></param>
        /// <param name="deliveryTemplateDTOList"></param>
        /// <returns></returns>
        public Exception OnLoadTmp(bool? show, out List<DeliveryTemplateDTO> deliveryTemplateDTOList)
        {
            // The list is set to null before the try, so the caller gets a null list whenever the
            // returned exception is non-null.
            Exception ex = null;
            deliveryTemplateDTOList = null;
            try
            {
                // show is a nullable filter handed unchanged to the service.
                deliveryTemplateDTOList = service.GetDeliveryTmpList(show);
            }
            catch (Exception e)
            {
                ex = e;
                WriteLog(ex, "获取模板列表出现异常");
            }
            return ex;
        }

        /// <summary>
        /// 获取系统模板列表
        /// </summary>
        /// <param name="isSystemtmp"></param>
        /// <returns></returns>
        public List<DeliveryTemplateDTO> GetSystemTmpList(bool? isSystemtmp)
        {
            // Not wrapped in a try/catch, so service errors reach the caller.
            return service.GetSystemTmpList(isSystemtmp);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="deliveryTemplateDTO"></param>
        /// <returns></returns>
        public Exception OnSave(DeliveryTemplateDTO deliveryTemplateDTO)
        {
            Exception ex = null;
            try
            {
                service.Save(deliveryTemplateDTO);
            }
            catch (Exception e)
            {
                // Logs through Log.WriteLog and not the controller's WriteLog, so no context
                // message is attached.
                Log.WriteLog(e);
                ex = e;
            }
            return ex;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public Exception OnDelete(int ID)
        {
            Exception ex = null;
            try
            {
                // Deletes by template ID. The result is reported only as the returned exception,
                // null meaning success.
                service.Delete(ID);
            }
            catch (Exception e)
            {
                Log.WriteLog(e);
                ex = e;
            }
            return ex;
        }

        /// <summary>
        /// 判断是否存在名称
        /// </summary>
        /// <param name="tmpName"></param>
        /// <returns></returns>
        public Entity isHasTmpName(string tmpName)
        {
            // Returns the entity from IsExistName unchanged. The caller decides what a null or
            // non-null result means.
            return service.IsExistName(tmpName);
        }
    }
}
