/*
 * Serves the main window. It reads the user's shops from the upload task service, builds the shop
 * table for the main grid, and forwards an upload click to the view together with the data waiting
 * to be uploaded.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using NetShopClientService;
using DataUtil;
using NetShopClientIView;
using OperateUtil;

namespace NetShopClientPresenter
{
    public class MainPresenter : BasePresenter
    {
        private IMainView view;
        private MainService service;
        private SetColunmSortService setColunmSortService;
        public MainPresenter(IMainView view)
        {
            this.view = view;
            service = new MainService();
            setColunmSortService = new SetColunmSortService();
        }

        public IList<Entity> GetUserShops()
        {
            UploadTaskService userService = new UploadTaskService();
            IList<Entity> lstShop = userService.GetUserShops();
            return lstShop;
        }

        /// <summary>
        /// The user's shops as the main window's grid lists them: the columns the sort screen
        /// shows, in its order, and the platform by its name.
        /// </summary>
        public DataTable GetShopTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("编号", typeof(int));
            dt.Columns.Add("店铺", typeof(string));
            dt.Columns.Add("平台", typeof(string));
            foreach (Entity shop in GetUserShops())
            {
                // Each row holds the shop's id, its name, and the platform name looked up from its
                // sysId.
                dt.Rows.Add(shop.GetInt("id"), shop.GetString("name"), service.GetSysNameByID(shop.GetInt("sysId")));
            }
            // These are the columns chosen for the gridShops grid of MainForm on the sort screen;
            // their row order sets the column order.
            DataTable shown = setColunmSortService.GetSelectSortColunms("gridShops", "MainForm");
            // ToTable keeps only the named columns, in the listed order. Passing false keeps every
            // shop row, duplicates included.
            return dt.DefaultView.ToTable(false, shown.Rows.Cast<DataRow>().Select(r => DataConvert.ToString(r["columnName"])).ToArray());
        }

        public void OnClickUpload(IList<WaitUploadData> lstWaitUploadData)
        {
            view.AfterClickUpload(lstWaitUploadData);
        }

        
    }
}
