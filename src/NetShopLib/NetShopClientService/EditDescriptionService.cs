using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Reads and saves the descriptions of the batch description editor.
    /// </summary>
    public class EditDescriptionService : BaseService
    {
        /// <summary>
        /// The products with their descriptions, in the order of their ids.
        /// </summary>
        public List<EditDescriptionDTO> GetEditDescriptionDTOList(List<int> ids)
        {
            string idList = ids == null || ids.Count == 0 ? "0" : string.Join(",", ids);
            DataTable dt = DbUtil.FindDtBySql("select i.id, i.name, c.content from sp_item i left join sp_itemContent c on c.itemId=i.id where i.id in (" + idList + ") order by i.id");
            return dt.Rows.Cast<DataRow>().Select(r => new EditDescriptionDTO
            {
                Id = DataConvert.ToInt(r["id"]),
                Name = DataConvert.ToString(r["name"]),
                Description = r["content"] == DBNull.Value ? "" : DataConvert.ToString(r["content"])
            }).ToList();
        }

        /// <summary>
        /// Saves the DTO's Description as the product's description, inside the caller's
        /// transaction, and records the change for the sync.
        /// </summary>
        public void UpdateDescription(IDbHelper helper, EditDescriptionDTO editDescriptionDTO)
        {
            Entity item = new Entity("sp_item", helper).FindByKey(editDescriptionDTO.Id);
            if (item == null)
            {
                throw new ArgumentException("商品" + editDescriptionDTO.Id + "不存在");
            }
            ProductBase.SaveContent(helper, editDescriptionDTO.Id, editDescriptionDTO.Description);
            item["modifyDate"] = DateTime.Now;
            item.UpdateByKey();
            new ProductBase().SaveItemOperation(helper, editDescriptionDTO.Id, ListOperationEnum.Edit);
        }
    }
}
