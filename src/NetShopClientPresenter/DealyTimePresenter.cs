/*
 * Drives the delay-time dialog. On load it fetches the complaint record and the table of delay-day
 * choices, then calls both AfterLoad and Initial on the view. On commit it saves through
 * DealyTimeService and reports via AfterCommit. Both operations catch and log service exceptions,
 * so the view is called in every case.
 */
using System;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;

namespace NetShopClientPresenter
{
    public class DealyTimePresenter : BasePresenter
    {
        private IDealyTimeView view;

        private DealyTimeDTO dto;

        private DealyTimeService service;
        public DealyTimePresenter(IDealyTimeView view)
        {
            this.view = view;
            service = new DealyTimeService();
            dto = new DealyTimeDTO();
        }
        /// <summary>
        /// 加载时进行的操作
        /// </summary>
        /// <param name="dto"></param>
        public void OnLoad(DealyTimeDTO dto)
        {
            Exception ex = null;
            System.Data.DataTable dt_Proce = null;
            try
            {
                //加载维权单信息
                this.dto = service.GetComplain(dto);

                //加载延迟天数
                dt_Proce = service.GetDealyTimeDate();

            }
            catch (Exception exc)
            {
                ex = exc;
                WriteLog(exc, "获取延迟天数出现异常");
            }
            // The view receives the dto parameter passed in, while the complaint loaded above is
            // kept in the field this.dto. After a failure, dt_Proce may still be null.
            this.view.AfterLoad(dto, ex);

            view.Initial(dt_Proce, dto, ex);
        }

        /// <summary>
        /// 操作：保存数据到本地订单表，并上传数据
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="isUpload"></param>
        public void OnCommit(DealyTimeDTO dto, bool isUpload)
        {
            bool suc = true;
            Exception ex = null;
            try
            {
                suc = service.Save(dto, isUpload);
            }
            catch (Exception exc)
            {
                ex = exc;
                WriteLog(ex,"保存延长收货时间信息失败");
            }
            // On a caught exception suc stays true, so the exception argument is the failure
            // signal.
            view.AfterCommit(ex, suc);
        }
    }
}
