using System;
using System.Data;
using System.IO;
using CommonUtil;
using DataUtil;
using NetShop.Common;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The stock records a Pellevo maker sends (pellevo_bkInfo): per seller code its maker's code,
    /// warehouse, stock and quantity waiting to be sent. They are read from the maker's CSV file,
    /// whose columns are 商家编码, 厂商编码, 仓库名称, 库存数量 and 待发数量.
    /// </summary>
    public class ImportPellevoBkInfoService : BaseService
    {
        public const string SkuCodeColumn = "商家编码";

        /// <summary>
        /// Reads the file and sorts its rows: those whose seller code was imported before
        /// (imported, to be replaced), those whose seller code is one of the user's products
        /// (withProduct) and the others (withoutProduct).
        /// </summary>
        public void ReadBkInfoFile(string fileName, out DataTable withoutProduct, out DataTable withProduct, out DataTable imported)
        {
            DataTable all = new DataTable();
            using (CsvReader reader = new CsvReader(new StreamReader(fileName, new TxtFileEncoding().GetEncoding(fileName)), true, ','))
            {
                reader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                foreach (string header in reader.GetFieldHeaders())
                {
                    all.Columns.Add(header.Trim());
                }
                if (!all.Columns.Contains(SkuCodeColumn))
                {
                    throw new MissingFieldCsvException("文件缺少“" + SkuCodeColumn + "”列");
                }
                while (reader.ReadNextRecord())
                {
                    DataRow row = all.NewRow();
                    for (int i = 0; i < all.Columns.Count; i++)
                    {
                        row[i] = reader[i].Trim();
                    }
                    all.Rows.Add(row);
                }
            }
            withoutProduct = all.Clone();
            withProduct = all.Clone();
            imported = all.Clone();
            foreach (DataRow row in all.Rows)
            {
                string code = row[SkuCodeColumn].ToString();
                if (new Entity("pellevo_bkInfo").CountByWhere("sszgUserName={0} and skuCode={1}", UserName, code) > 0)
                {
                    imported.ImportRow(row);
                }
                if (GetItemIdByCode(code) > 0)
                {
                    withProduct.ImportRow(row);
                }
                else
                {
                    withoutProduct.ImportRow(row);
                }
            }
        }

        /// <summary>
        /// Removes the records of the rows' seller codes.
        /// </summary>
        public void DelBkInfo(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                new Entity("pellevo_bkInfo").DeleteByWhere("sszgUserName={0} and skuCode={1}", UserName, row[SkuCodeColumn].ToString());
            }
        }

        /// <summary>
        /// Saves a row whose seller code is one of the user's products, with that product.
        /// </summary>
        public bool SaveBkInfo(DataRow row)
        {
            return Save(row, GetItemIdByCode(row[SkuCodeColumn].ToString()));
        }

        /// <summary>
        /// Saves a row whose seller code is none of the user's products: its quantities only.
        /// </summary>
        public bool SaveBkInfoWgqty(DataRow row)
        {
            return Save(row, 0);
        }

        private bool Save(DataRow row, int itemId)
        {
            try
            {
                Entity e = new Entity("pellevo_bkInfo");
                e["sszgUserName"] = UserName;
                e["skuCode"] = row[SkuCodeColumn].ToString();
                e["bmCode"] = Cell(row, "厂商编码");
                e["warehouseName"] = Cell(row, "仓库名称");
                e["warehouseNums"] = DataConvert.ToInt(Cell(row, "库存数量"));
                e["waitSendNums"] = DataConvert.ToInt(Cell(row, "待发数量"));
                e["itemId"] = itemId;
                e["importTime"] = DateTime.Now;
                e.Insert();
                return true;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex);
                return false;
            }
        }

        private static string Cell(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column].ToString() : string.Empty;
        }

        /// <summary>
        /// The user's product with that seller code (its own or one of its SKUs'), 0 when none.
        /// </summary>
        private static int GetItemIdByCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return 0;
            }
            return DbUtil.GetIntBySql(@"select i.id from sp_item i where i.sszgUserName={0} and i.isTmp=0 and i.isDelete=0
                and (i.code={1} or exists (select 1 from sp_sellProperty s where s.itemId=i.id and s.code={1})) order by i.id limit 1", UserName, code);
        }

        /// <summary>
        /// The maker's code and stock of the seller code as a delivery note prints them
        /// ("bmCode(stock)"), with its warehouse and stock; "" when the user has no record of it.
        /// </summary>
        public string GetBkInfoFromDt(string skuCode, ref string warehouseName, ref string warehouseNums)
        {
            Entity e = GetBkInfo(skuCode);
            if (e == null)
            {
                return string.Empty;
            }
            warehouseName = e.GetString("warehouseName");
            warehouseNums = e.GetString("warehouseNums");
            return e.GetString("bmCode") + "(" + warehouseNums + ")";
        }

        /// <summary>
        /// The quantity of the seller code waiting to be sent (0 when the user has no record of it).
        /// </summary>
        public int GetWaitSendNums(string skuCode)
        {
            Entity e = GetBkInfo(skuCode);
            return e == null ? 0 : e.GetInt("waitSendNums");
        }

        private static Entity GetBkInfo(string skuCode)
        {
            return new Entity("pellevo_bkInfo").GetFirstByWhere("sszgUserName={0} and skuCode={1} order by id desc", UserName, skuCode ?? "");
        }
    }
}
