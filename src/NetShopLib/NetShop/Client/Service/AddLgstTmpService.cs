using System;
using System.Data;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Adds a courier-bill template of the user: a copy, under a name of his, of the system template
    /// of a courier company.
    /// </summary>
    public class AddLgstTmpService : LogisticsTemplateService
    {
        /// <summary>
        /// The id of the template the last Save added (0: none).
        /// </summary>
        public int shipTemplateIds;

        /// <summary>
        /// The system template the last added one copies.
        /// </summary>
        public int prototypeIds;

        /// <summary>
        /// Adds the template: the size and fields of its prototype (the DTO's PrototypeId, else the
        /// system template of its courier company), its own name and shown mark.
        /// </summary>
        public void Save(AddLgstTmpDTO addLgstTmpDTO)
        {
            shipTemplateIds = 0;
            prototypeIds = 0;
            LogisticsTemplateDTO dto = addLgstTmpDTO.LogisticsTemplateDTO;
            int id = dto.PrototypeId > 0 ? dto.PrototypeId : GetSystemTemplateId(dto.ShipCompanyId);
            LogisticsTemplateDTO prototype = Load<LogisticsTemplateDTO>(id);
            if (prototype == null)
            {
                throw new Exception("该快递公司没有系统模板");
            }
            LogisticsTemplateDTO added = new LogisticsTemplateDTO
            {
                Name = dto.Name,
                ShipCompanyId = prototype.ShipCompanyId,
                IsShow = dto.IsShow,
                Width = prototype.Width,
                Height = prototype.Height,
                LabelShow = prototype.LabelShow,
                Items = prototype.Items
            };
            Write(added, 0, prototype.IsBase ? prototype.LogisticsId : prototype.PrototypeId);
            shipTemplateIds = shipTemplateID;
            prototypeIds = prototypeId;
        }

        /// <summary>
        /// The add page: the DTO with the prototype, size and courier company of the system
        /// template of its courier company.
        /// </summary>
        public AddLgstTmpDTO GetAddLgsTmp(AddLgstTmpDTO addLgstTmpDTO)
        {
            LogisticsTemplateDTO dto = addLgstTmpDTO.LogisticsTemplateDTO;
            LogisticsTemplateDTO prototype = Load<LogisticsTemplateDTO>(GetSystemTemplateId(dto.ShipCompanyId));
            if (prototype != null)
            {
                dto.PrototypeId = prototype.LogisticsId;
                dto.Width = prototype.Width;
                dto.Height = prototype.Height;
            }
            return addLgstTmpDTO;
        }

        /// <summary>
        /// The courier companies (id, name).
        /// </summary>
        public DataTable GetlogisticsCompany()
        {
            return DbUtil.FindDtBySql("select id, name from sys_shipCompany order by id");
        }

        private static int GetSystemTemplateId(int shipCompanyId)
        {
            return DbUtil.GetIntBySql("select id from sys_shipTemplate where isBase=1 and shipCompanyId={0} order by id", shipCompanyId);
        }
    }
}
