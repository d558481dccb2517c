/*
 * Loads and saves refund messages. OnCommit saves through the service with the upload flag and
 * gives the view both the exception and the success flag. OnLoad fetches message details into a
 * field and reports back to the view. getSystemId looks up a shop's system id. Exceptions in
 * commit and load are logged and passed to the view, not thrown.
 */
using System;
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;
namespace NetShopClientPresenter
{
   public class RefundMessagePresenter:BasePresenter
    {
        private IRefundMessageView view;
        /// <summary>
        /// Replaced by each successful OnLoad.
        /// </summary>
        private RefundMessageDTO dto;
        //实例化service对象
        private RefundMessageService service;
        public RefundMessagePresenter(IRefundMessageView view)
        {
            this.view = view;
            service = new RefundMessageService();
            dto = new RefundMessageDTO();
        }
        /// <summary>
        /// 保存操作
        /// </summary>
        /// <param name="dto"></param>
        public void OnCommit(RefundMessageDTO dto,bool isUpload)
        {
            //是否保存成功
            bool success = true;
            //绑定异常对象
            Exception ex = null;
   
            // If Save throws, success keeps its initial value of true, and the view receives it
            // together with the exception.
            try
            {
                //保存
                success = service.Save(dto,isUpload);
            }
            catch (Exception e)
            {
                ex = e;
                //把异常写入日志
                base.WriteLog(ex);
            }
            //通知view显示
            this.view.AfterCommit(ex, success);
        }

        /// <summary>
        /// 获取留言信息
        /// </summary>
        public void OnLoad(RefundMessageDTO dto)
        {
            Exception ex = null;
            try
            {
                //获取留言相关信息   
                this.dto = service.GetRefundMessage(dto);
            }
            catch (Exception e)
            {
                ex = e;
                //把异常写入日志
                base.WriteLog(ex,"获取留言信息出现异常");
            }
            this.view.AfterLoad(dto, ex);
        }


        ///  <summary>
        ///   获取系统id
        ///  </summary>
        ///  <param name="shopId"></param>
        public void getSystemId(int shopId)
        {
            // There is no try block here, so a lookup failure reaches the caller.
            int systemId = service.getSystemId(shopId);
            view.AfterGetSystemId(systemId);
        }
    }
}
