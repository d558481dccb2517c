using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The product templates of the user's shops: sp_item rows with isTmp=1.
    /// </summary>
    public class ProductTplService : ProductBase
    {
        /// <summary>
        /// The templates of the user's shops (or of one shop) whose name holds the search text.
        /// </summary>
        public DataTable GetProductTplBySearch(ProductTplListDTO tplListDTO)
        {
            ProductTplListDTO dto = tplListDTO ?? new ProductTplListDTO();
            return DbUtil.FindDtBySql(@"select i.id, i.name, i.code, i.price, i.nums, s.name as shopName, i.shopId, i.modifyDate
                from sp_item i inner join sys_shop s on i.shopId=s.id
                where i.isTmp=1 and i.isDelete=0 and s.isDelete=0 and s.sszgUserName={0} and ({1}=0 or i.shopId={1}) and ifnull(i.name,'') like '%{2}%'
                order by i.id desc", UserName, dto.ShopId, dto.TplName ?? "");
        }

        /// <summary>
        /// Deletes a template with its parts; false when it is not a template or the delete fails.
        /// </summary>
        public bool DelTmp(int tmpId)
        {
            return TryInTransaction(helper =>
            {
                if (new Entity("sp_item", helper).CountByWhere("id={0} and isTmp=1", tmpId) == 0)
                {
                    return false;
                }
                DeleteItemRows(helper, tmpId);
                return true;
            });
        }

        /// <summary>
        /// Writes a template made of the product pro and its parts, inside the caller's
        /// transaction. The template keeps those of the product's shop categories that still exist.
        /// </summary>
        public void CopyProToTmp(IDbHelper dbHelper, Entity pro, Entity content, IList<Entity> property, IList<Entity> sellProperty, IList<Entity> shopSort,
            IList<Entity> sysSort, IList<Entity> customProperty, IList<Entity> customPropertyValue)
        {
            if (pro == null)
            {
                throw new ArgumentException("要复制的商品不存在");
            }
            Entity tpl = new Entity("sp_item", dbHelper);
            foreach (Field f in pro.Fields)
            {
                tpl[f.FieldName] = f.FieldValue;
            }
            tpl["id"] = null;
            tpl["isTmp"] = 1;
            tpl["isDelete"] = 0;
            tpl["state"] = 0;
            tpl["onLineKey"] = null;
            tpl["kcItemId"] = 0;
            tpl["parentId"] = 0;
            tpl["crtDate"] = DateTime.Now;
            tpl["modifyDate"] = DateTime.Now;
            SetShopSorts(tpl, (shopSort ?? new List<Entity>()).ToDictionary(e => e.GetInt("id"), e => e.GetString("sortName")));
            int tplId = tpl.Insert();
            if (content != null)
            {
                InsertCopies(dbHelper, "sp_itemContent", new[] { content }, tplId);
            }
            InsertCopies(dbHelper, "sp_property", property, tplId);
            InsertCopies(dbHelper, "sp_sellProperty", sellProperty, tplId);
            InsertCopies(dbHelper, "sp_sysSort", sysSort, tplId);
            InsertCopies(dbHelper, "sp_customProperty", customProperty, tplId);
            InsertCopies(dbHelper, "sp_customPropertyValue", customPropertyValue, tplId);
        }

        /// <summary>
        /// The chosen templates by id.
        /// </summary>
        public Dictionary<int, Entity> GetSelectedPrdTmpInfo(List<int> lstPrdTmpIds, int sysId)
        {
            Dictionary<int, Entity> dic = new Dictionary<int, Entity>();
            foreach (int id in lstPrdTmpIds)
            {
                Entity tpl = new Entity("sp_item").GetFirstByWhere("id={0} and isTmp=1 and sysId={1}", id, sysId);
                if (tpl != null)
                {
                    dic[id] = tpl;
                }
            }
            return dic;
        }
    }
}
