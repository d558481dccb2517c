using System.Collections.Generic;
using DataUtil;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// A product copied from one shop to another, as the shop copy screens follow it: the source
    /// product and its categories, the category it takes on the target platform, the copy made in
    /// the target shop and the upload task that sends it.
    /// </summary>
    public class ShopCopyDTO
    {
        public int SourcePrdId { get; set; }

        public string SourcePrdName { get; set; }

        /// <summary>
        /// The source product's shop categories: ids and names joined by commas.
        /// </summary>
        public string SourceShopSortIds { get; set; }

        public string SourceShopSortNames { get; set; }

        /// <summary>
        /// A platform category of the product (the category mapping writes the target platform's
        /// matching category here) and its name.
        /// </summary>
        public int SourcePrdSortId { get; set; }

        public string SourcePrdSortName { get; set; }

        /// <summary>
        /// The target platform's categories that match the source category, to choose from.
        /// </summary>
        public IList<Entity> LstEntTargetPrdSort { get; set; }

        /// <summary>
        /// The platform category the copy takes (0: the one the copy finds itself).
        /// </summary>
        public int TargetPrdSortId { get; set; }

        /// <summary>
        /// The copy in the target shop (0 before it is made).
        /// </summary>
        public int TargetPrdId { get; set; }

        public int UploadTaskId { get; set; }

        /// <summary>
        /// What the screens say of the product: pictures to move, an upload's failure.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// The sell (or, from Paipai, stock) properties of the source: name and property id.
        /// </summary>
        public Dictionary<string, int> DicSellProNameAndProId { get; set; }
    }
}
