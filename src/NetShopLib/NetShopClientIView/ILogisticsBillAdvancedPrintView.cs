using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The advanced courier-bill print screen.
    /// </summary>
    public interface ILogisticsBillAdvancedPrintView
    {
        void AfterGetLogisticsTemplate(DataSet ds, Exception ex);
        /// <summary>
        /// billId is the bill's id (type 1 added, 2 the order's bill), or the error (type 0).
        /// </summary>
        void AfterAddNewLogisticsBill(string billId, int type);
        void AfterEditLogisticsDetail(Exception ex);
        void AfterBindData(Entity et, Exception ex);
        void AfterLoadTmp(List<LogisticsTemplateDTO> lgstTmpDTOList, Exception ex);
        void AfterGetDeliveryAddress(DataTable dt, Exception ex);
    }
}
