using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The product templates of the user's Amazon shops.
    /// </summary>
    public class AmazonProductTplService : ProductTplService
    {
        private const int AmazonSysId = (int)SysInfoEnum.AMAZON;

        /// <summary>
        /// The Amazon templates of the user's shops (or of one shop) whose name holds the search text.
        /// </summary>
        public new DataTable GetProductTplBySearch(ProductTplListDTO tplListDTO)
        {
            ProductTplListDTO dto = tplListDTO ?? new ProductTplListDTO();
            return DbUtil.FindDtBySql(@"select i.id, i.name, i.code, i.price, i.nums, s.name as shopName, i.shopId, i.modifyDate
                from sp_item i inner join sys_shop s on i.shopId=s.id
                where i.isTmp=1 and i.isDelete=0 and i.sysId={3} and s.isDelete=0 and s.sszgUserName={0} and ({1}=0 or i.shopId={1}) and ifnull(i.name,'') like '%{2}%'
                order by i.id desc", UserName, dto.ShopId, dto.TplName ?? "", AmazonSysId);
        }

        /// <summary>
        /// Deletes the templates of the ids (joined by commas); throws when one is not deleted.
        /// </summary>
        public void DelTmp(string ids)
        {
            foreach (string id in (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!DelTmp(CommonUtil.DataConvert.ToInt(id)))
                {
                    throw new InvalidOperationException("模板" + id + "删除失败");
                }
            }
        }

        /// <summary>
        /// The chosen templates of the platform by id, as rows.
        /// </summary>
        public new Dictionary<int, DataRow> GetSelectedPrdTmpInfo(List<int> lstPrdTmpIds, int sysId)
        {
            Dictionary<int, DataRow> dic = new Dictionary<int, DataRow>();
            foreach (int id in lstPrdTmpIds)
            {
                DataTable dt = DbUtil.FindDtBySql("select * from sp_item where id={0} and isTmp=1 and sysId={1}", id, sysId);
                if (dt.Rows.Count > 0)
                {
                    dic[id] = dt.Rows[0];
                }
            }
            return dic;
        }
    }
}
