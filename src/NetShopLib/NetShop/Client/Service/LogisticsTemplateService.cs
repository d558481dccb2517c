using System;
using System.Collections.Generic;
using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The courier-bill templates (sys_shipTemplate) and their printed fields (sys_shipTemplateItem).
    /// A user sees his own templates and the system templates he has no copy of; changing a system
    /// template saves a copy of it for the user.
    /// </summary>
    public class LogisticsTemplateService : BaseService
    {
        private const string Columns = "id, name, fieldName, posX, posY, width, height, remark";

        /// <summary>
        /// The id of the template that the last Save wrote.
        /// </summary>
        public int shipTemplateID { get; private set; }

        /// <summary>
        /// The system template that the template of the last Save is a copy of.
        /// </summary>
        public int prototypeId { get; private set; }

        /// <summary>
        /// The templates the user sees, without their fields; show keeps only the shown (true) or
        /// the hidden (false) ones.
        /// </summary>
        public List<LogisticsTemplateDTO> GetLgstTmpDTO(bool? show)
        {
            return List<LogisticsTemplateDTO>(show);
        }

        protected List<T> List<T>(bool? show) where T : LogisticsTemplateDTO, new()
        {
            List<T> list = new List<T>();
            IList<Entity> rows = new Entity("sys_shipTemplate").FindByWhere("((isBase=0 and sszgUserName={0}) or (isBase=1 and id not in"
                + " (select prototypeId from sys_shipTemplate where isBase=0 and sszgUserName={0}))) and ({1}=-1 or isShow={1}) order by shipCompanyId, id",
                UserName, show == null ? -1 : (show.Value ? 1 : 0));
            foreach (Entity e in rows)
            {
                list.Add(ToDto<T>(e, null));
            }
            return list;
        }

        /// <summary>
        /// The template with its fields; null when there is none.
        /// </summary>
        protected T Load<T>(int id) where T : LogisticsTemplateDTO, new()
        {
            Entity e = new Entity("sys_shipTemplate").FindByKey(id);
            return e == null ? null : ToDto<T>(e, GetItems(id));
        }

        private static T ToDto<T>(Entity e, DataTable items) where T : LogisticsTemplateDTO, new()
        {
            return new T
            {
                LogisticsId = e.GetInt("id"),
                Name = e.GetString("name"),
                ShipCompanyId = e.GetInt("shipCompanyId"),
                PrototypeId = e.GetInt("prototypeId"),
                IsBase = e.GetInt("isBase") == 1,
                IsShow = e.GetInt("isShow") == 1,
                Width = e.GetInt("width"),
                Height = e.GetInt("height"),
                LabelShow = LabelShowOf(e),
                Items = items
            };
        }

        internal static LoginsiticsLabelShowDTO LabelShowOf(Entity e)
        {
            return new LoginsiticsLabelShowDTO
            {
                proNameIsShow = e.GetInt("proNameIsShow") == 1,
                proShortNameIsShow = e.GetInt("proShortNameIsShow") == 1,
                proCodeIsShow = e.GetInt("proCodeIsShow") == 1,
                ProSellPropertyIsShow = e.GetInt("proSellPropertyIsShow") == 1,
                proNumsIsShow = e.GetInt("proNumsIsShow") == 1
            };
        }

        /// <summary>
        /// The printed fields of the template, in the order they were added.
        /// </summary>
        public DataTable GetItems(int shipTemplateId)
        {
            return DbUtil.FindDtBySql("select " + Columns + " from sys_shipTemplateItem where shipTemplateId={0} order by id", shipTemplateId);
        }

        public Entity GetShipCompanyEnt(int shipCompanyId)
        {
            return new Entity("sys_shipCompany").FindByKey(shipCompanyId);
        }

        public string ShipCompanyName(int shipCompanyId)
        {
            return DbUtil.GetStringBySql("select name from sys_shipCompany where id={0}", shipCompanyId) ?? "";
        }

        public void Save(LogisticsTemplateDTO logisticsTemplateDTO)
        {
            Save(logisticsTemplateDTO, logisticsTemplateDTO);
        }

        /// <summary>
        /// Saves the values of logisticsTemplateDTO as the template shipTemplate. A system template
        /// (or one not saved yet) is saved as a new template of the user; shipTemplateID and
        /// prototypeId then tell which.
        /// </summary>
        public void Save(LogisticsTemplateDTO logisticsTemplateDTO, LogisticsTemplateDTO shipTemplate)
        {
            if (shipTemplate.IsBase || shipTemplate.LogisticsId <= 0)
            {
                Write(logisticsTemplateDTO, 0, shipTemplate.IsBase ? shipTemplate.LogisticsId : shipTemplate.PrototypeId);
            }
            else
            {
                Write(logisticsTemplateDTO, shipTemplate.LogisticsId, shipTemplate.PrototypeId);
            }
        }

        /// <summary>
        /// Writes the template (id 0: a new one of the user) with its fields; when the DTO carries no
        /// fields, a new template takes those of its prototype and a saved one keeps its own.
        /// </summary>
        protected void Write(LogisticsTemplateDTO dto, int id, int prototype)
        {
            shipTemplateID = 0;
            prototypeId = 0;
            if (string.IsNullOrEmpty(dto.Name) || dto.Name.Trim().Length == 0)
            {
                throw new Exception("请输入模板名称");
            }
            DataTable items = dto.Items ?? (id == 0 ? GetItems(prototype) : null);
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity e = new Entity("sys_shipTemplate", helper);
                if (id > 0)
                {
                    e["id"] = id;
                }
                else
                {
                    e["sszgUserName"] = UserName;
                    e["isBase"] = 0;
                    e["prototypeId"] = prototype;
                }
                e["name"] = dto.Name.Trim();
                e["shipCompanyId"] = dto.ShipCompanyId;
                e["isShow"] = dto.IsShow ? 1 : 0;
                e["width"] = dto.Width;
                e["height"] = dto.Height;
                LoginsiticsLabelShowDTO show = dto.LabelShow ?? new LoginsiticsLabelShowDTO();
                e["proNameIsShow"] = show.proNameIsShow ? 1 : 0;
                e["proShortNameIsShow"] = show.proShortNameIsShow ? 1 : 0;
                e["proCodeIsShow"] = show.proCodeIsShow ? 1 : 0;
                e["proSellPropertyIsShow"] = show.ProSellPropertyIsShow ? 1 : 0;
                e["proNumsIsShow"] = show.proNumsIsShow ? 1 : 0;
                e["modifyTime"] = DateTime.Now;
                if (id > 0)
                {
                    e.UpdateByKey();
                }
                else
                {
                    id = e.Insert();
                }
                if (items != null)
                {
                    WriteItems(helper, id, items);
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            shipTemplateID = id;
            prototypeId = prototype;
        }

        private static void WriteItems(IDbHelper helper, int shipTemplateId, DataTable items)
        {
            new Entity("sys_shipTemplateItem", helper).DeleteByWhere("shipTemplateId={0}", shipTemplateId);
            foreach (DataRow row in items.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                Entity item = new Entity("sys_shipTemplateItem", helper);
                item["shipTemplateId"] = shipTemplateId;
                item["name"] = DataConvert.ToString(row["name"]);
                item["fieldName"] = DataConvert.ToString(row["fieldName"]);
                item["posX"] = DataConvert.ToInt(row["posX"]);
                item["posY"] = DataConvert.ToInt(row["posY"]);
                item["width"] = DataConvert.ToInt(row["width"]);
                item["height"] = DataConvert.ToInt(row["height"]);
                item["remark"] = DataConvert.ToString(row["remark"]);
                item.Insert();
            }
        }

        /// <summary>
        /// Deletes one of the user's templates; a system template can't be deleted.
        /// </summary>
        public void Delete(int id)
        {
            Entity e = new Entity("sys_shipTemplate").FindByKey(id);
            if (e == null) return;
            if (e.GetInt("isBase") == 1)
            {
                throw new Exception("系统模板不能删除");
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                new Entity("sys_shipTemplateItem", helper).DeleteByWhere("shipTemplateId={0}", id);
                new Entity("sys_shipTemplate", helper).DeleteByWhere("id={0} and sszgUserName={1}", id, UserName);
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The template as it was last saved (the DTO itself when it is gone).
        /// </summary>
        public LogisticsTemplateDTO GetReductionData(LogisticsTemplateDTO logisticsTemplateDTO)
        {
            return Load<LogisticsTemplateDTO>(logisticsTemplateDTO.LogisticsId) ?? logisticsTemplateDTO;
        }

        /// <summary>
        /// Gives each of the user's copies the size and fields of its system template again; names,
        /// shown marks and goods text settings stay.
        /// </summary>
        public void ReflashSelfTemplateBySys()
        {
            foreach (Entity copy in new Entity("sys_shipTemplate").FindByWhere("isBase=0 and sszgUserName={0} and prototypeId>0", UserName))
            {
                Entity system = new Entity("sys_shipTemplate").FindByKey(copy.GetInt("prototypeId"));
                if (system == null) continue;
                DataTable items = GetItems(system.GetInt("id"));
                IDbHelper helper = DbHelperFactory.GetDbHelper();
                helper.BeginTransaction();
                try
                {
                    Entity e = new Entity("sys_shipTemplate", helper);
                    e["id"] = copy.GetInt("id");
                    e["width"] = system.GetInt("width");
                    e["height"] = system.GetInt("height");
                    e["modifyTime"] = DateTime.Now;
                    e.UpdateByKey();
                    WriteItems(helper, copy.GetInt("id"), items);
                    helper.Commit();
                }
                catch
                {
                    helper.Rollback();
                    throw;
                }
            }
        }
    }
}
