/*
 * Loads and saves column choices for a grid identified by control name and file name. OnLoad hands
 * the view two tables from the service, the GetSortColunms result first and the
 * GetSelectSortColunms result second. OnSave passes the view's string array to the service, logs
 * any failure and reports it back.
 */
using System;
using NetShopClientIView;
using NetShopClientService;
using System.Data;

namespace NetShopClientPresenter
{
    public class SetColunmSortPresenter : BasePresenter
    {
        private ISetColunmSortView view;
        private SetColunmSortService service;
        public SetColunmSortPresenter(ISetColunmSortView view)
        {
            this.view = view;
            this.service = new SetColunmSortService();
        }

        public void OnLoad(string controlName, string fileName)
        {
            DataTable select_dt = null;
            DataTable unselect_dt = null;
            select_dt = this.service.GetSortColunms(controlName, fileName);
            // GetSelectSortColunms is the same call MainPresenter.GetShopTable uses to decide
            // which columns the shop grid shows.
            unselect_dt = this.service.GetSelectSortColunms(controlName, fileName);
            this.view.AfterOnLoad(select_dt, unselect_dt);
        }
        public void OnSave(string[] str)
        {
            Exception ex = null;
            try
            {
                service.Save(str);
            }
            catch (Exception e)
            {
                ex = e;
                base.WriteLog(e, "保存失败");
            }
            view.AfterOnSave(ex);
        }
    }
}
