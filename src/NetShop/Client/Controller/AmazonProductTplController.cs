/*
 * Thin controller for the Amazon product template screen that hands grid searches, deletes and
 * lookups to a new AmazonProductTplService per call. Grid loading goes through the BaseController
 * progress-bar path: BeginExc calls the ExcFactInProgessBar override, which returns the DataTable
 * in resultList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.Service;
using CommonUtil;
using NetShop.OperateUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 亚马逊商品模板界面CONTROLLER
    /// </summary>
    public class AmazonProductTplController : BaseController
    {
        #region 必须重写的方法
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;

            // The progress text shown while the work runs is the ExcText the caller set before
            // BeginExc.
            this.CurOpereateInfo = this.ExcText;

            // The comparison is exact and case-sensitive, so ExcCode must be set to
            // "GetBindingGrid" as written; any other code leaves resultList empty.
            if (excCode == "GetBindingGrid")
            {
                // The `as` cast yields null when the first argument is not a ProductTplListDTO,
                // and that null is passed on to the search.
                ProductTplListDTO searchDTO = argArr[0] as ProductTplListDTO;
                DataTable dt = OnBindingGrid(searchDTO);
                resultList.Add(dt);
            }
        }
        #endregion 必须重写的方法

        #region 商品模板入口
        /// <summary>
        /// 绑定数据表
        /// </summary>
        public DataTable OnBindingGrid(ProductTplListDTO tplListDTO)
        {
            AmazonProductTplService service = new AmazonProductTplService();
            DataTable dt = service.GetProductTplBySearch(tplListDTO);
            return dt;
        }

        /// <summary>
        /// 删除模板
        /// </summary>
        public Exception DelTmp(string ids)
        {
            // Errors are returned rather than thrown: null means the delete finished, otherwise
            // the caught exception is logged and handed back.
            Exception ex = null;
            try
            {
                AmazonProductTplService service = new AmazonProductTplService();
                service.DelTmp(ids);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "删除模板出错");
            }

            return ex;
        }

        /// <summary>
        /// The ids are passed through unchanged together with sysId, and the service's dictionary
        /// is returned as is.
        /// </summary>
        public Dictionary<int, DataRow> GetSelectedPrdTmpInfo(List<int> lstPrdTmpIds, int sysId)
        {
            AmazonProductTplService srv = new AmazonProductTplService();
            return srv.GetSelectedPrdTmpInfo(lstPrdTmpIds, sysId);
        }
        #endregion
    }
}
