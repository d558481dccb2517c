using System.Collections.Generic;
using NetShopClientService;
using DataUtil;
using NetShopClientIView;
using OperateUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// Presenter for the main form.
    /// </summary>
    public class MainPresenter : BasePresenter
    {
        private IMainView view;
        private MainService service;
        public MainPresenter(IMainView view)
        {
            this.view = view;
            service = new MainService();
        }

        public IList<Entity> GetUserShops()
        {
            UploadTaskService userService = new UploadTaskService();
            IList<Entity> lstShop = userService.GetUserShops();
            return lstShop;
        }

        /// <summary>
        /// The pending upload list is passed to the view unchanged.
        /// </summary>
        public void OnClickUpload(IList<WaitUploadData> lstWaitUploadData)
        {
            view.AfterClickUpload(lstWaitUploadData);
        }

        
    }
}
