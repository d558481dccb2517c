using System;
using System.Collections.Generic;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The courier-bill template screen: the template list, and the chosen template in the editor.
    /// </summary>
    public interface ILogisticsTemplateView
    {
        void AfterLoadTmp(List<LogisticsTemplateDTO> lgstTmpDTO, Exception ex);
        void AfterLoad(List<LogisticsTemplateDTO> lgstTmpDTO, Exception ex);
        void AfterCommit(Exception ex, LogisticsTemplateDTO shipTemplate);
        void AfterDelete(Exception ex);
        void AfterSaveTmp(Exception ex);
        void AfterReduction(LogisticsTemplateDTO dto, Exception ex);
        void AfterGetShipCompanyName(Exception ex, string shipCompanyName);
    }
}
