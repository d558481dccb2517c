/*
 * Mediates between a complaint view and ComplainService: each loading or saving call runs the
 * service inside a try block, logs a caught exception and reports the result together with that
 * exception to the view instead of throwing. The dto field starts as an empty ComplainDTO, is
 * replaced by the result of OnLoad(ComplainDTO), and is what OnLoad(int, int) hands to the view's
 * Initial. The remaining helpers return values directly without catching errors.
 */
using System;
using System.Data;
using System.Collections.Generic;
using NetShopClientIView;
using DataUtil;
using NetShopClientDTO;
using NetShopClientService;
using NetShopEngine;

namespace NetShopClientPresenter
{
    public class ComplainPresenter : BasePresenter
    {
        private IComplainView view;
        private ComplainDTO dto;
        private ComplainService service;

        public ComplainPresenter(IComplainView view)
        {
            this.view = view;
            this.service = new ComplainService();
            this.dto = new ComplainDTO();
        }

        public void OnLoad(int shopId, int orderId)
        {
            Exception ex = null;
            DataTable dt =null;
            try
            {                
                dt = service.GetComplainType(shopId, orderId);                
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取投诉原因出现异常");
            }
            this.view.Initial(dt, dto, ex);
        }

        /// <summary>
        /// 载入页面数据
        /// </summary>
        public void OnLoad(ComplainDTO dto)
        {
            Exception ex = null;
            try
            {
                this.dto = service.GetComplain(dto);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取投诉信息出现异常");
            }
            this.view.AfterLoad(dto, ex);
        }

        /// <summary>
        /// 保存页面数据
        /// </summary>
        public void OnCommit(ComplainDTO dto, bool isUpload)
        {
            // If Save throws, success keeps its starting value true and AfterCommit receives that
            // value alongside the exception.
            bool success = true;
            Exception ex = null;
            try
            {
                success = service.Save(dto, isUpload);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex);
            }
            this.view.AfterCommit(ex, success);
        }
        /// <summary>
        /// 显示交易商品
        /// </summary>
        /// <param name="dto"></param>
        public void OnDisplayProduct(ComplainDTO dto)
        {
            IList<EntityCustom> ecList = service.GetProduct(dto);
            this.view.DisplayProduct(ecList);        
        }

        public int GetSysComplainValue(int complainTypeId, int sysid)
        {
            return service.GetSysComplianValue(complainTypeId, sysid);
        }

        public int GetSysIdByShopId(int shopid)
        {
            // Looks up the sys_shop row by primary key; an unknown shop id yields 0 instead of an
            // exception, so shopid 42 with no row returns 0.
            Entity ettShop = new Entity("sys_shop").FindByKey(shopid);
            if (ettShop == null)
                return 0;
            return ettShop.GetInt("sysId");
        }
    }
}
