/*
 * Connects a refund-operation view to RefundOperationService: OnLoad and OnCommit wrap the
 * service, log a caught exception and report the result and exception to the view. The other
 * helpers call services directly to get the full delivery address for an id or the system id for a
 * shop; getSystemId hands its number to the view.
 */
using System;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;
using DataUtil;

namespace NetShopClientPresenter
{
    public class RefundOperationPresenter:BasePresenter
    {
        private IRefundOperationView view;
        private RefundOperationDTO dto;
        private RefundOperationService service;

        public RefundOperationPresenter(IRefundOperationView view)
        {
            this.view = view;
            this.service = new RefundOperationService();
            this.dto = new RefundOperationDTO();
        }

        /// <summary>
        /// 保存页面数据
        /// </summary>
        public void OnCommit(RefundOperationDTO dto, bool isUpload)
        {
            // If Save throws, success keeps its starting value true and reaches AfterCommit
            // together with the exception.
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
        /// 载入页面数据
        /// </summary>
        public void OnLoad(RefundOperationDTO refundOperationDTO)
        {
            Exception ex = null;
            try
            {
                // On failure the field keeps its previous value, at first the empty DTO made in
                // the constructor, and that is what the view receives.
                dto = service.GetRefundOperation(refundOperationDTO);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取投诉信息出现异常");
            }
            this.view.AfterLoad(dto, ex);
        }
        public string getAllAddress(int ID)
        {
            DeliveryAddressService svr = new DeliveryAddressService();
            return svr.GetDetailAddressInfo(ID);
        }
        public int GetSysIdByShopId(int shopid)
        {
            OrderDetailService od = new OrderDetailService();

            return od.GetSysIdByShopId(shopid);
        }
        public void getSystemId(int shopId)
        {
            int number = service.getSystemId(shopId);
            this.view.AfterGetSystemId(number);
            
        }
    }
}
