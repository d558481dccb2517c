using System.Data;
using CommonUtil;
using DataUtil;

namespace NetShopClientService
{
    /// <summary>
    /// The nodes of the product tree. Each table has the columns key, name and parentKey; the row
    /// with an empty parentKey is the top node of its part. Keys are those the product search
    /// reads: online_{state}_{shopId}, prd_{category}, tpl_{category}, rec.
    /// </summary>
    public class ProductFormService : BaseService
    {
        /// <summary>
        /// The page that helps with putting products on sale.
        /// </summary>
        public string GetProductHelperUrl()
        {
            return AppConfig.GetConfig("AppConfig", "SvrUrl", "ProductHelper");
        }

        /// <summary>
        /// 网上商品: a node per sale state (未上架, 出售中, 仓库中), under each a node per shop of a platform.
        /// </summary>
        public DataTable GetOnlineProductNode()
        {
            DataTable dt = NewNodeTable();
            dt.Rows.Add("online", "网上商品", "");
            string[] states = { "未上架", "出售中", "仓库中" };
            for (int state = 0; state < states.Length; state++)
            {
                dt.Rows.Add("online_" + state, states[state], "online");
                foreach (Entity shop in GetShopList())
                {
                    dt.Rows.Add("online_" + state + "_" + shop.GetInt("id"), shop.GetString("name"), "online_" + state);
                }
            }
            return dt;
        }

        /// <summary>
        /// 本地商品: the categories of the local shop, and 未分类.
        /// </summary>
        public DataTable GetLocalProductNode()
        {
            DataTable dt = NewNodeTable();
            dt.Rows.Add("local", "本地商品", "");
            dt.Rows.Add("prd_0", "未分类", "local");
            DataTable sorts = DbUtil.FindDtBySql(@"select ss.id, ss.sortName, ss.parentId from sys_shopSort ss inner join sys_shop s on ss.shopId=s.id
                where s.isDelete=0 and s.sszgUserName={0} and s.sysId={1} order by ss.id", UserName, LocalShopSysId);
            foreach (DataRow row in sorts.Rows)
            {
                int parentId = DataConvert.ToInt(row["parentId"]);
                dt.Rows.Add("prd_" + row["id"], row["sortName"], parentId > 0 ? "prd_" + parentId : "local");
            }
            return dt;
        }

        /// <summary>
        /// 商品模板: the categories of all the user's shops (named shop/category), and 未分类.
        /// </summary>
        public DataTable GetTemplateProductNode()
        {
            DataTable dt = NewNodeTable();
            dt.Rows.Add("template", "商品模板", "");
            dt.Rows.Add("tpl_0", "未分类", "template");
            DataTable sorts = DbUtil.FindDtBySql(@"select ss.id, ss.sortName, s.name as shopName from sys_shopSort ss inner join sys_shop s on ss.shopId=s.id
                where s.isDelete=0 and s.sszgUserName={0} order by s.id, ss.id", UserName);
            foreach (DataRow row in sorts.Rows)
            {
                dt.Rows.Add("tpl_" + row["id"], row["shopName"] + "/" + row["sortName"], "template");
            }
            return dt;
        }

        /// <summary>
        /// 回收站: one node.
        /// </summary>
        public DataTable GetRecycleProductNode()
        {
            DataTable dt = NewNodeTable();
            dt.Rows.Add("rec", "回收站", "");
            return dt;
        }

        private static DataTable NewNodeTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("key", typeof(string));
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("parentKey", typeof(string));
            return dt;
        }
    }
}
