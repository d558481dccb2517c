/*
 * Reads and saves the column order of a grid. OnLoad returns the sortable columns and the chosen
 * ones for a control and file, and OnSave stores an array of columns for a grid view id.
 */
using System;
using NetShop.Client.Service;
using System.Data;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class SetColunmSortController:BaseController
    {
        SetColunmSortService service;

        public SetColunmSortController()
            : base()
        {
            service = new SetColunmSortService();
        }

        public void OnLoad(string controlName, string fileName, out DataTable dtSort, out DataTable dtSelectSort)
        {
            dtSort = service.GetSortColunms(controlName, fileName);
            dtSelectSort = service.GetSelectSortColunms(controlName,fileName);
        }

        /// <summary>
        /// Errors are not thrown: a failing save is logged and returned, so a null result means the
        /// save finished.
        /// </summary>
        public Exception OnSave(string[] str, int gridViewId)
        { 
           Exception ex=null;
            try
            {
                service.Save(str,gridViewId);              
            }
            catch (Exception exp)
            {
                ex = exp;
                WriteLog(exp, "保存失败");
            }
            return ex;
        }
    }
}
