using System;
using System.Collections.Generic;
using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The groups of duplicate products that the product check stored (chk_sameName, with their
    /// products in chk_sameNameDetail): listing them, and removing the redundant products. Only
    /// the products still there (not in the recycle bin) count; a group with fewer than two is
    /// not listed.
    /// </summary>
    public class SameNameService : ProductListService
    {
        /// <summary>
        /// The groups of the user's shops whose name holds the text: id, sameType (0 same name, 1
        /// same seller code), name, code, shopId, shopName, prdCount. {0} is the user, {1} the text.
        /// </summary>
        protected const string GroupSql = @"select g.id, g.sameType, g.name, g.code, g.shopId, s.name as shopName,
            (select count(*) from chk_sameNameDetail d inner join sp_item i on i.id=d.productId and i.isDelete=0 where d.sameNameId=g.id) as prdCount
            from chk_sameName g inner join sys_shop s on s.id=g.shopId
            where s.sszgUserName={0} and ifnull(g.name,'')||' '||ifnull(g.code,'') like '%{1}%'
            and (select count(*) from chk_sameNameDetail d inner join sp_item i on i.id=d.productId and i.isDelete=0 where d.sameNameId=g.id)>1";

        /// <summary>
        /// The groups found by check checkType (0 the whole check, else a sample) whose name or
        /// code holds productName; selectType 0 only same names, 1 only same codes, else both.
        /// </summary>
        public void GetCheckSameNameInfo(string productName, int checkType, ref DataTable dt_data, int selectType)
        {
            dt_data = DbUtil.FindDtBySql(GroupSql + " and g.checkType={2} and ({3} not in (0,1) or g.sameType={3}) order by g.id",
                UserName, productName ?? "", checkType, selectType);
        }

        /// <summary>
        /// The products of the group: detail id, productId, name, code, shopId, state (as text),
        /// price, nums, crtDate and isSelect (1: chosen to keep).
        /// </summary>
        public void GetCheckSameNameInfoById(string id, ref DataTable dt_sameName)
        {
            dt_sameName = DbUtil.FindDtBySql(@"select d.id, d.productId, i.name, i.code, i.shopId, cast(i.state as text) as state, i.price, i.nums, i.crtDate, d.isSelect
                from chk_sameNameDetail d inner join sp_item i on i.id=d.productId and i.isDelete=0 where d.sameNameId={0} order by d.productId", DataConvert.ToInt(id));
        }

        /// <summary>
        /// The product to keep among rows of GetCheckSameNameInfoById: the one made first (the
        /// smaller id when made at the same time); 0 when there is none.
        /// </summary>
        public int GetFirstProduct(DataRow[] rows)
        {
            int first = 0;
            DateTime firstDate = DateTime.MaxValue;
            foreach (DataRow row in rows)
            {
                int id = DataConvert.ToInt(row["productId"]);
                DateTime date = DataConvert.ToDateTime(row["crtDate"]);
                if (id > 0 && (first == 0 || date < firstDate || (date == firstDate && id < first)))
                {
                    first = id;
                    firstDate = date;
                }
            }
            return first;
        }

        /// <summary>
        /// Moves the product into the recycle bin; isDel 1 also deletes it on its platform.
        /// </summary>
        public void DeleteProduct(int productId, int isDel)
        {
            if (!DeleteItemList(productId, isDel == 1 ? "1" : "0"))
            {
                throw new InvalidOperationException("商品" + productId + "删除失败");
            }
        }

        /// <summary>
        /// Moves the chosen products into the recycle bin (isUpload 1: also on their platform);
        /// redundancyProduct is the last of them afterwards, null when none was chosen.
        /// </summary>
        public void DelSameNameProductList(IEnumerable<CheckPicRsltDTO> list, int isUpload, ref Entity redundancyProduct)
        {
            redundancyProduct = null;
            foreach (CheckPicRsltDTO dto in list)
            {
                DeleteProduct(dto.ProductId, isUpload);
                redundancyProduct = GetItem(dto.ProductId);
            }
        }

        /// <summary>
        /// Chooses the product as the one to keep in each group it stands in.
        /// </summary>
        public void SetSameNameProduct(string prdId, ref Entity redundancyProduct)
        {
            int id = DataConvert.ToInt(prdId);
            DbUtil.ExecuteSql("update chk_sameNameDetail set isSelect=case when productId={0} then 1 else 0 end where sameNameId in (select sameNameId from chk_sameNameDetail where productId={0})", id);
            redundancyProduct = GetItem(id);
        }

        public void GetProductInfo(string itemId, ref Entity sp_item)
        {
            sp_item = GetItem(DataConvert.ToInt(itemId));
        }
    }
}
