using System.Collections.Generic;
using DataUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Amazon's category tree (browse nodes): the sys_sysSort rows of platform 5.
    /// </summary>
    public class AmazonProductCatalogService : BaseService
    {
        private const int AmazonSysId = (int)SysInfoEnum.AMAZON;

        /// <summary>
        /// The categories under parentId (0 for the top ones).
        /// </summary>
        public IList<Entity> GetAmazonCatalog(int parentId)
        {
            return new Entity("sys_sysSort").FindByWhere("sysId={0} and parentId={1} order by id", AmazonSysId, parentId);
        }

        /// <summary>
        /// The categories whose name holds the words, each with the name of its parent (parentName).
        /// </summary>
        public IList<EntityCustom> SearchAmazonCatalogByName(string catalogName)
        {
            return new EntityCustom().FindBySql(@"select s.id, s.name, s.parentId, s.keys, ifnull(p.name,'') as parentName
                from sys_sysSort s left join sys_sysSort p on p.id=s.parentId
                where s.sysId={0} and s.name like '%{1}%' order by s.id", AmazonSysId, catalogName ?? "");
        }

        /// <summary>
        /// The Amazon category, null when sortId is none.
        /// </summary>
        public Entity GetAmazonCatalogBySortId(int sortId)
        {
            return new Entity("sys_sysSort").GetFirstByWhere("id={0} and sysId={1}", sortId, AmazonSysId);
        }
    }
}
