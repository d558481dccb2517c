using System;
using System.Collections.Generic;
using DataUtil;

namespace NetShop.DAL.QQ
{
    /// <summary>
    /// The QQ buy parts of a product, rows keyed by itemId: its pictures, shop categories,
    /// properties and stock per warehouse.
    /// </summary>
    public static class QQItemDal
    {
        public const string Pictures = "qq_itemPic";
        public const string SellerSorts = "qq_itemSellerSort";
        public const string Properties = "qq_itemProperty";
        public const string Stocks = "qq_itemStock";

        public static readonly string[] Tables = { Pictures, SellerSorts, Properties, Stocks };

        public static IList<Entity> GetRows(string table, int itemId)
        {
            return new Entity(table).FindByWhere("itemId={0} order by id", itemId);
        }

        /// <summary>
        /// Replaces the product's rows of the table by rows, inside the caller's transaction; null
        /// rows leave them as they are. A row keeps its id when it has one.
        /// </summary>
        public static void ReplaceRows(IDbHelper dbHelper, string table, int itemId, IEnumerable<Entity> rows)
        {
            if (rows == null)
            {
                return;
            }
            new Entity(table, dbHelper).DeleteByWhere("itemId={0}", itemId);
            foreach (Entity row in rows)
            {
                Entity e = new Entity(table, dbHelper);
                foreach (Field f in row.Fields)
                {
                    e[f.FieldName] = f.FieldValue;
                }
                e["itemId"] = itemId;
                e.Insert();
            }
        }

        /// <summary>
        /// The same rows for another product: new rows without their ids.
        /// </summary>
        public static IList<Entity> CopyOf(IEnumerable<Entity> rows)
        {
            List<Entity> copies = new List<Entity>();
            foreach (Entity row in rows ?? new Entity[0])
            {
                Entity e = new Entity(row.TableName);
                foreach (Field f in row.Fields)
                {
                    if (!string.Equals(f.FieldName, "id", StringComparison.OrdinalIgnoreCase))
                    {
                        e[f.FieldName] = f.FieldValue;
                    }
                }
                copies.Add(e);
            }
            return copies;
        }
    }
}
