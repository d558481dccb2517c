/*
 * Loads and saves complaint messages for IComplainMessageView. Saving catches and logs any service
 * exception and always calls AfterCommit. Loading stores the service's DTO in the dto field and
 * passes it to AfterLoad without catching errors.
 */
using System;
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;
using DataUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 投诉信息
    /// </summary>
    public class ComplainMessagePresenter : BasePresenter
    {
        private IComplainMessageView view;
        private ComplainMessageDTO dto;
        private ComplainMessageService service = new ComplainMessageService();
        public ComplainMessagePresenter(IComplainMessageView view)
        {
            this.view = view;
        }
        /// <summary>
        /// 操作：保存投诉留言信息，并上传数据
        /// </summary>
        /// <param name="complainDTO"></param>
        /// <param name="isUpload"></param>
        public void SaveComplainMessage(ComplainMessageDTO complainDTO, bool isUpload)
        {
            bool suc = true;
            Exception ex = null;
            try
            {
                suc = service.SaveComplainMessage(complainDTO, isUpload);
            }
            catch (Exception exc)
            {
                ex = exc;
                WriteLog(ex,"保存投诉留言信息失败");
            }
            // If SaveComplainMessage throws, suc keeps its initial true. The view then gets the
            // exception alongside true and must rely on the exception to detect failure.
            view.AfterCommit(ex, suc);
        }
        /// <summary>
        /// 获取投诉留言信息
        /// </summary>
        /// <param name="complainDTO"></param>
        public void getComplainMessage(ComplainMessageDTO complainDTO)
        {
            dto = service.getComplainMessage(complainDTO);
            view.AfterLoad(dto);
        }
    }
}
