using System.Collections.Generic;
using DataUtil;

namespace NetShop.Common
{
    /// <summary>
    /// Checks that a product has what its platform requires before it can be listed.
    /// </summary>
    public interface ICheckProduct
    {
        /// <summary>
        /// What the product lacks, joined by split; empty when nothing. pictures: the product's
        /// pictures (index, path).
        /// </summary>
        string CheckAll(Entity item, Dictionary<int, string> pictures, string content, string split);
    }
}
