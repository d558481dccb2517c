using System;
using System.Collections.Generic;
using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;

namespace NetShopClientService
{
    /// <summary>
    /// The presenters' side of the duplicate products: the groups page by page, a group with its
    /// pictures, and merging a duplicate into the product kept.
    /// </summary>
    public class CheckSameNameRsltService : SameNameService
    {
        /// <summary>
        /// One page of the groups whose name or code holds productName; total is the number of
        /// groups in all.
        /// </summary>
        public void GetCheckSameNameInfo(int pageIndex, int pageSize, string productName, ref int total, ref DataTable data)
        {
            total = DbUtil.GetIntBySql("select count(*) from (" + GroupSql + ")", UserName, productName ?? "");
            data = DbUtil.FindDtBySql(GroupSql + " order by g.id limit {2} offset {3}", UserName, productName ?? "", pageSize, (Math.Max(1, pageIndex) - 1) * pageSize);
        }

        /// <summary>
        /// The user's shops.
        /// </summary>
        public DataTable GetShopData()
        {
            return GetAllShopInfoContainsLocalShop();
        }

        /// <summary>
        /// The products of the group and their pictures (itemId, localPath, picIndex).
        /// </summary>
        public void GetCheckSameNameInfo(string id, ref DataTable dtProductList, ref DataTable dtHistoryImg)
        {
            GetCheckSameNameInfoById(id, ref dtProductList);
            dtHistoryImg = DbUtil.FindDtBySql(@"select p.itemId, p.localPath, p.picIndex from sp_pictures p
                where p.itemId in (select productId from chk_sameNameDetail where sameNameId={0}) order by p.itemId, p.picIndex", DataConvert.ToInt(id));
        }

        /// <summary>
        /// The rows (chk_sameNameDetail) of the groups that the product stands in.
        /// </summary>
        public IList<Entity> GetProductEntity(string prd_id)
        {
            return new Entity("chk_sameNameDetail").FindByWhere("sameNameId in (select sameNameId from chk_sameNameDetail where productId={0}) order by id", DataConvert.ToInt(prd_id));
        }

        /// <summary>
        /// Merges the duplicate into entProduct in one transaction: the kept product takes the
        /// seller code, description and pictures it lacks, the duplicate goes into the recycle bin
        /// and its rows among list leave the groups. entMergerData is the kept product afterwards.
        /// </summary>
        public void MergeData(IList<Entity> list, Entity entProduct, string redundancyProductId, ref Entity entMergerData)
        {
            int keepId = entProduct.GetInt("id");
            int dupId = DataConvert.ToInt(redundancyProductId);
            if (keepId == dupId)
            {
                throw new ArgumentException("不能把商品合并到它自己");
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity keep = new Entity("sp_item", helper).FindByKey(keepId);
                Entity dup = new Entity("sp_item", helper).FindByKey(dupId);
                if (keep == null || dup == null)
                {
                    throw new ArgumentException("要合并的商品不存在");
                }
                if (string.IsNullOrEmpty(keep.GetString("code")))
                {
                    keep["code"] = dup["code"];
                }
                Entity keepContent = new Entity("sp_itemContent", helper).GetFirstByWhere("itemId={0}", keepId);
                Entity dupContent = new Entity("sp_itemContent", helper).GetFirstByWhere("itemId={0}", dupId);
                if ((keepContent == null || string.IsNullOrEmpty(keepContent.GetString("content"))) && dupContent != null)
                {
                    SaveContent(helper, keepId, dupContent.GetString("content"));
                }
                if (new Entity("sp_pictures", helper).CountByWhere("itemId={0}", keepId) == 0)
                {
                    InsertCopies(helper, "sp_pictures", new Entity("sp_pictures", helper).FindByWhere("itemId={0} order by picIndex", dupId), keepId);
                }
                keep["modifyDate"] = DateTime.Now;
                keep.UpdateByKey();
                SaveItemOperation(helper, keepId, ListOperationEnum.Edit);
                dup["isDelete"] = 1;
                dup["modifyDate"] = DateTime.Now;
                dup.UpdateByKey();
                foreach (Entity row in list)
                {
                    if (row.GetInt("productId") == dupId)
                    {
                        new Entity("chk_sameNameDetail", helper).DeleteByKey(row.GetInt("id"));
                    }
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            entMergerData = GetItem(keepId);
        }
    }
}
