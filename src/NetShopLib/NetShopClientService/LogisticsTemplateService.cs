using System.Collections.Generic;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// The presenters' courier-bill template service, giving their DTOs.
    /// </summary>
    public class LogisticsTemplateService : NetShop.Client.Service.LogisticsTemplateService
    {
        /// <summary>
        /// Every template the user sees, without their fields.
        /// </summary>
        public List<LogisticsTemplateDTO> GetLgstTmpDTO()
        {
            return List<LogisticsTemplateDTO>(null);
        }

        /// <summary>
        /// The template with its fields, as the editor shows it (empty when it is gone).
        /// </summary>
        public List<LogisticsTemplateDTO> GetLgstTmpDTO(LogisticsTemplateDTO logisticsTemplateDTO)
        {
            List<LogisticsTemplateDTO> list = new List<LogisticsTemplateDTO>();
            LogisticsTemplateDTO dto = Load<LogisticsTemplateDTO>(logisticsTemplateDTO.LogisticsId);
            if (dto != null) list.Add(dto);
            return list;
        }

        public LogisticsTemplateDTO GetReductionData(LogisticsTemplateDTO logisticsTemplateDTO)
        {
            return Load<LogisticsTemplateDTO>(logisticsTemplateDTO.LogisticsId) ?? logisticsTemplateDTO;
        }
    }
}
