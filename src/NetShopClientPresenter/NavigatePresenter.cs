/*
 * Writes one user configuration entry from a NavigateDTO through BaseService and then notifies the
 * view; OnCommit and OnCancel save identically and differ only in the callback, AfterCommit with
 * the DTO or AfterCancel.
 */
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;

namespace NetShopClientPresenter
{
    public class NavigatePresenter : BasePresenter
    {
        private INavigateView view;
        private BaseService service;

        public NavigatePresenter(INavigateView view)
        {
            this.view = view;
            this.service = new BaseService();
        }

        /// <summary>
        /// 处理界面提交(用户配置等信息)
        /// </summary>
        /// <param name="dto"></param>
        public void OnCommit(NavigateDTO dto)
        {
            // No error handling: a failed write throws and the view is not notified.
            service.SetUserConfig(dto.SectionGroup,dto.Section,dto.ConfigKey,dto.ConfigValue);
            this.view.AfterCommit(dto);
        }
        public void OnCancel(NavigateDTO dto)
        {
            service.SetUserConfig(dto.SectionGroup, dto.Section, dto.ConfigKey, dto.ConfigValue);
            this.view.AfterCancel();
        }
    }
}
