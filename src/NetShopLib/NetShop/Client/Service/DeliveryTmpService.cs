using System;
using System.Collections.Generic;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The delivery-note templates (sys_deliveryTemplate): the system ones, which can't be changed,
    /// and the user's own.
    /// </summary>
    public class DeliveryTmpService : BaseService
    {
        /// <summary>
        /// The user's own templates; show keeps only the shown (true) or hidden (false) ones.
        /// </summary>
        public List<DeliveryTemplateDTO> GetDeliveryTmpList(bool? show)
        {
            return List("isSystem=0 and sszgUserName={0} and ({1}=-1 or isShow={1})", UserName, Flag(show));
        }

        /// <summary>
        /// The system templates (true), the user's own (false) or both (null).
        /// </summary>
        public List<DeliveryTemplateDTO> GetSystemTmpList(bool? isSystemtmp)
        {
            return List("(isSystem=1 or sszgUserName={0}) and ({1}=-1 or isSystem={1})", UserName, Flag(isSystemtmp));
        }

        private static int Flag(bool? value)
        {
            return value == null ? -1 : (value.Value ? 1 : 0);
        }

        private static List<DeliveryTemplateDTO> List(string where, params object[] args)
        {
            List<DeliveryTemplateDTO> list = new List<DeliveryTemplateDTO>();
            foreach (Entity e in new Entity("sys_deliveryTemplate").FindByWhere(where + " order by isSystem desc, id", args))
            {
                list.Add(new DeliveryTemplateDTO
                {
                    Id = e.GetInt("id"),
                    Name = e.GetString("name"),
                    IsSystem = e.GetInt("isSystem") == 1,
                    IsShow = e.GetInt("isShow") == 1,
                    ColumnNames = e.GetString("columnNames")
                });
            }
            return list;
        }

        /// <summary>
        /// Adds the template (Id 0) as one of the user's, or changes one of his.
        /// </summary>
        public void Save(DeliveryTemplateDTO dto)
        {
            if (string.IsNullOrEmpty(dto.Name) || dto.Name.Trim().Length == 0)
            {
                throw new Exception("请输入模板名称");
            }
            Entity e = new Entity("sys_deliveryTemplate");
            e["name"] = dto.Name.Trim();
            e["isShow"] = dto.IsShow ? 1 : 0;
            e["columnNames"] = dto.ColumnNames;
            if (dto.Id > 0)
            {
                CheckNotSystem(dto.Id, "系统模板不能修改");
                e["id"] = dto.Id;
                e.UpdateByKey();
            }
            else
            {
                e["sszgUserName"] = UserName;
                e["isSystem"] = 0;
                dto.Id = e.Insert();
            }
        }

        public void Delete(int id)
        {
            CheckNotSystem(id, "系统模板不能删除");
            new Entity("sys_deliveryTemplate").DeleteByWhere("id={0} and sszgUserName={1}", id, UserName);
        }

        private static void CheckNotSystem(int id, string message)
        {
            if (new Entity("sys_deliveryTemplate").CountByWhere("id={0} and isSystem=1", id) > 0)
            {
                throw new Exception(message);
            }
        }

        /// <summary>
        /// The system or user's template of that name; null when there is none.
        /// </summary>
        public Entity IsExistName(string tmpName)
        {
            return new Entity("sys_deliveryTemplate").GetFirstByWhere("name={0} and (isSystem=1 or sszgUserName={1})", (tmpName ?? "").Trim(), UserName);
        }
    }
}
