using System;
using CommonUtil;
using DataUtil;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Renames a product or changes its seller code. Neither may repeat another product of the
    /// same shop (templates and the recycle bin aside).
    /// </summary>
    public class ChangeNameService : ProductBase
    {
        private const string OthersOfShop = "id<>{0} and isTmp=0 and isDelete=0 and shopId=(select shopId from sp_item where id={0})";

        /// <summary>
        /// How many other products of the shop have that name.
        /// </summary>
        public int CheckName(string prd_id, string prd_name)
        {
            return new Entity("sp_item").CountByWhere(OthersOfShop + " and name={1}", DataConvert.ToInt(prd_id), (prd_name ?? "").Trim());
        }

        /// <summary>
        /// How many other products of the shop have that seller code.
        /// </summary>
        public int CheckSellerCode(string prd_id, string prd_sellerCode)
        {
            return new Entity("sp_item").CountByWhere(OthersOfShop + " and code={1}", DataConvert.ToInt(prd_id), (prd_sellerCode ?? "").Trim());
        }

        /// <summary>
        /// Renames product prd_id (id when prd_id is empty) and hands back its row; false when the
        /// name is empty or taken.
        /// </summary>
        public bool SaveProductName(string id, string prd_id, string prd_name, ref Entity ent)
        {
            if (string.IsNullOrEmpty(prd_name) || prd_name.Trim().Length == 0 || CheckName(ProductId(id, prd_id), prd_name) > 0)
            {
                return false;
            }
            return Save(ProductId(id, prd_id), "name", prd_name.Trim(), ref ent);
        }

        /// <summary>
        /// Changes the seller code of product prd_id (id when prd_id is empty) and hands back its
        /// row; false when the code is taken.
        /// </summary>
        public bool SaveProductSellerCode(string id, string prd_id, string prd_sellerCode, ref Entity ent)
        {
            if (!string.IsNullOrEmpty(prd_sellerCode) && CheckSellerCode(ProductId(id, prd_id), prd_sellerCode) > 0)
            {
                return false;
            }
            return Save(ProductId(id, prd_id), "code", (prd_sellerCode ?? "").Trim(), ref ent);
        }

        private static string ProductId(string id, string prd_id)
        {
            return string.IsNullOrEmpty(prd_id) ? id : prd_id;
        }

        private bool Save(string productId, string column, string value, ref Entity ent)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity item = new Entity("sp_item", helper).FindByKey(DataConvert.ToInt(productId));
                if (item == null)
                {
                    helper.Rollback();
                    return false;
                }
                item[column] = value;
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
                SaveItemOperation(helper, item.GetInt("id"), ListOperationEnum.Edit);
                helper.Commit();
                ent = item;
                return true;
            }
            catch (Exception ex)
            {
                helper.Rollback();
                Log.WriteLog(ex);
                return false;
            }
        }
    }
}
