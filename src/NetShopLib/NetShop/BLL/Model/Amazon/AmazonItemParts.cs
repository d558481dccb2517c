using DataUtil;

namespace NetShop.BLL.Model.Amazon
{
    /// <summary>
    /// The Amazon parts of a product: one row of each table per product (itemId), in the order the
    /// Amazon product form names them: the Amazon item (ASIN, brand, ...), warranty, warnings and
    /// search key words.
    /// </summary>
    public static class AmazonItemParts
    {
        public const string Item = "amazon_sp_item";
        public const string Warranty = "amazon_sp_itemWarranty";
        public const string Warnings = "amazon_sp_itemWarnings";
        public const string KeyWords = "amazon_sp_itemKeyWords";

        public static readonly string[] Tables = { Item, Warranty, Warnings, KeyWords };

        /// <summary>
        /// The product's row of the part, null when it has none.
        /// </summary>
        public static Entity Load(string table, int itemId)
        {
            return new Entity(table).GetFirstByWhere("itemId={0}", itemId);
        }

        /// <summary>
        /// Writes the values of part as the product's row of the table, inside the caller's
        /// transaction; a null part leaves the row as it is.
        /// </summary>
        public static void Save(IDbHelper dbHelper, string table, int itemId, Entity part)
        {
            if (part == null)
            {
                return;
            }
            Entity row = new Entity(table, dbHelper).GetFirstByWhere("itemId={0}", itemId) ?? new Entity(table, dbHelper);
            foreach (Field f in part.Fields)
            {
                if (!string.Equals(f.FieldName, "id", System.StringComparison.OrdinalIgnoreCase))
                {
                    row[f.FieldName] = f.FieldValue;
                }
            }
            row["itemId"] = itemId;
            row.InsertOrUpdateByKey();
        }
    }
}
