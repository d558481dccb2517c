/*
 * Loads refund details and saves the refusal through RefusalRefundService, reporting results and
 * errors to IRefusalRefundView.
 */
using System;
using CommonUtil;
using NetShopClientService;
using NetShopClientDTO;
using NetShopClientIView;
namespace NetShopClientPresenter
{
    public class RefusalRefundPresenter : BasePresenter
    {
        /// <summary>
        /// 拒退款
        /// </summary>
        private IRefusalRefundView view;
        /// <summary>
        /// Starts empty; after a failed OnLoad the view receives this earlier value.
        /// </summary>
        private RefusalRefundDTO dto; 
        private RefusalRefundService service; 

        public RefusalRefundPresenter(IRefusalRefundView view)
        {
            this.view = view;
            this.service = new RefusalRefundService();
            this.dto = new RefusalRefundDTO();
        }
        public void OnLoad(RefusalRefundDTO refusalRefundDTO)
        { 
            Exception ex = null;
            try
            {
                this.dto = service.GetRefundMessage(refusalRefundDTO);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "获取投诉信息出现异常");
            }
            view.AfterLoad(this.dto, ex); 

        }
        /// <summary>
        /// 保存
        /// </summary>
        public void OnCommit(RefusalRefundDTO dto,bool isUpload)
        {
            // ok defaults to true, so a failed save reaches the view as true with a non-null
            // exception.
            bool ok = true;
            Exception ex = null;
            try
            {
                 ok = this.service.Save(dto, isUpload); 
            }
            catch (Exception exc)
            {
                ex = exc; 
                this.WriteLog(exc);
            }
              view.AfterCommit(ex, ok);
        }
        public void getSystemId(int shopId)
        {
           // There is no try here: service errors reach the caller and the view is not called.
           int sysId = service.getSystemId(shopId); view.AfterGetSystemId(sysId);
        }

    }
}
