using System.Data;
using System.Data.OleDb;

namespace NetShop.Common
{
    /// <summary>
    /// Reads a sheet of an Excel file through OleDb (the Jet provider of Windows; Mono has no
    /// such provider, so here opening the file fails and the caller reports the error).
    /// </summary>
    public static class ExcelOperation
    {
        /// <summary>
        /// The rows of the sheet, its first row naming the columns.
        /// </summary>
        public static DataTable ExcelToDataSet(string path, string sheetName)
        {
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties='Excel 8.0;HDR=YES';Data Source=" + path))
            {
                conn.Open();
                DataTable dt = new DataTable(sheetName);
                using (OleDbDataAdapter adapter = new OleDbDataAdapter("select * from [" + sheetName + "$]", conn))
                {
                    adapter.Fill(dt);
                }
                return dt;
            }
        }
    }
}
