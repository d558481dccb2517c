using System;
using DataUtil;

namespace NetShopClientService
{
    /// <summary>
    /// The fix-ups of the data after an update of the program.
    /// </summary>
    public class DataUpdateService : BaseService
    {
        /// <summary>
        /// Before 1.51.04 the data had no owner: every row of a table with the column
        /// sszgUserName that has none is given the signed-in user. The fix-up is noted in
        /// sys_dataUpdateInfo.
        /// </summary>
        public void UpdateData15104()
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (string table in helper.GetDBTables())
                {
                    if (helper.GetField(table, "sszgUserName") == null) continue;
                    helper.ExecuteNonQuery("update [" + table + "] set sszgUserName={0} where sszgUserName is null or sszgUserName=''", UserName);
                }
                Entity info = new Entity("sys_dataUpdateInfo", helper);
                info["version"] = "1.51.04";
                info["updateTime"] = DateTime.Now;
                info.Insert();
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
