using System;
using System.Linq;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The products whose description pictures are moved to a picture host.
    /// </summary>
    public class ProductPhotoMoveService : BaseService
    {
        /// <summary>
        /// The product row with its description (content), null when there is none.
        /// </summary>
        public EntityCustom GetMoveProductInfo(int itemId)
        {
            return new EntityCustom().FindBySql("select i.*, c.content from sp_item i left join sp_itemContent c on c.itemId=i.id where i.id={0}", itemId).FirstOrDefault();
        }

        /// <summary>
        /// Saves the product's new description, inside the caller's transaction.
        /// </summary>
        public void UpdateProductContent(IDbHelper dbHelper, int itemId, string content)
        {
            ProductBase.SaveContent(dbHelper, itemId, content);
            Entity item = new Entity("sp_item", dbHelper);
            item["modifyDate"] = DateTime.Now;
            item.UpdateByWhere("id={0}", itemId);
        }
    }
}
