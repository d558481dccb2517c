/*
 * Reads and writes settings for the logged-in user (or a named user) in sys_userConfig, one row
 * per user, section group, section and key. It also answers shop, platform, district, category and
 * enum lookups, and the shop lookups cover only that user's undeleted shops. Overloads without an
 * IDbHelper get their own helper from DbHelperFactory, while those that take one run on the
 * caller's helper and so inside its transaction. Enum and district tables are turned into string
 * maps by ToDictionary. InTransaction and TryInTransaction run a unit of work that decides for
 * itself whether to commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Per-user settings and the shop, platform and dictionary lookups that every screen shares.
    /// The local picture library is the shop of platform 0.
    /// </summary>
    public class BaseService
    {
        /// <summary>
        /// Shop lists without "ContainsLocalShop" in their name leave out shops of this platform;
        /// the ContainsLocalShop lists keep them and sort by sysId before id.
        /// </summary>
        public const int LocalShopSysId = 0;

        /// <summary>
        /// Every user-scoped query filters sszgUserName on this value; a null user name becomes an
        /// empty string, so the queries always get a string.
        /// </summary>
        protected static string UserName
        {
            get { return LoginOnLine.CurLoginUser.UserName ?? ""; }
        }

        #region user settings
        /// <summary>
        /// These helper-less overloads read through a fresh helper from DbHelperFactory, not
        /// through any transaction the caller has open; they give null when no row matches.
        /// </summary>
        public string GetUserConfig(string sectionGroup, string section, string configKey)
        {
            return GetUserConfig(DbHelperFactory.GetDbHelper(), sectionGroup, section, configKey);
        }

        public string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue)
        {
            return GetUserConfig(DbHelperFactory.GetDbHelper(), sectionGroup, section, configKey, defaultConfigValue);
        }

        /// <summary>
        /// Reads the setting of the given userName instead of the logged-in user, falling back to
        /// defaultConfigValue only when no row exists.
        /// </summary>
        public string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue, string userName)
        {
            return ReadConfig(DbHelperFactory.GetDbHelper(), userName, sectionGroup, section, configKey) ?? defaultConfigValue;
        }

        public void SetUserConfig(string sectionGroup, string section, string configKey, string configValue)
        {
            SetUserConfig(DbHelperFactory.GetDbHelper(), sectionGroup, section, configKey, configValue);
        }

        public void SetUserConfig(string sectionGroup, string section, string configKey, string configValue, string userName)
        {
            WriteConfig(DbHelperFactory.GetDbHelper(), userName, sectionGroup, section, configKey, configValue);
        }

        /// <summary>
        /// Overloads that take an IDbHelper run on that helper, so a service can read and write
        /// settings as part of its own transaction.
        /// </summary>
        public string GetUserConfig(IDbHelper dbHelper, string sectionGroup, string section, string configKey)
        {
            return ReadConfig(dbHelper, UserName, sectionGroup, section, configKey);
        }

        public string GetUserConfig(IDbHelper dbHelper, string sectionGroup, string section, string configKey, string defaultConfigValue)
        {
            return ReadConfig(dbHelper, UserName, sectionGroup, section, configKey) ?? defaultConfigValue;
        }

        public void SetUserConfig(IDbHelper dbHelper, string sectionGroup, string section, string configKey, string configValue)
        {
            WriteConfig(dbHelper, UserName, sectionGroup, section, configKey, configValue);
        }

        /// <summary>
        /// These four columns identify one setting; ReadConfig and WriteConfig use the same filter,
        /// so a write updates exactly the row a later read finds.
        /// </summary>
        private const string ConfigWhere = "sszgUserName={0} and sectionGroup={1} and section={2} and configKey={3}";

        /// <summary>
        /// Takes the first matching row; null means no row, which is the only case where callers'
        /// defaults apply.
        /// </summary>
        private static string ReadConfig(IDbHelper dbHelper, string userName, string sectionGroup, string section, string configKey)
        {
            Entity e = new Entity("sys_userConfig", dbHelper).GetFirstByWhere(ConfigWhere, userName, sectionGroup, section, configKey);
            return e == null ? null : e.GetString("configValue");
        }

        /// <summary>
        /// Works as an upsert: a first Set of ("ui","grid","pageSize","50") inserts a row, and a
        /// second Set with "100" finds that row and changes only configValue.
        /// </summary>
        private static void WriteConfig(IDbHelper dbHelper, string userName, string sectionGroup, string section, string configKey, string configValue)
        {
            Entity e = new Entity("sys_userConfig", dbHelper).GetFirstByWhere(ConfigWhere, userName, sectionGroup, section, configKey);
            if (e == null)
            {
                e = new Entity("sys_userConfig", dbHelper);
                e["sszgUserName"] = userName;
                e["sectionGroup"] = sectionGroup;
                e["section"] = section;
                e["configKey"] = configKey;
                e["configValue"] = configValue;
                e.Insert();
            }
            else
            {
                e["configValue"] = configValue;
                e.UpdateByKey();
            }
        }
        #endregion

        #region platforms and shops
        public DataTable GetAllSysInfo()
        {
            return DbUtil.FindDtBySql("select * from sys_sysInfo order by id");
        }

        /// <summary>
        /// Gives the user's undeleted shops without the local picture library, ordered by id.
        /// </summary>
        public DataTable GetAllShopInfo()
        {
            return DbUtil.FindDtBySql("select * from sys_shop where isDelete=0 and sszgUserName={0} and sysId<>{1} order by id", UserName, LocalShopSysId);
        }

        /// <summary>
        /// Gives the same shops as GetAllShopInfo but with the local library, ordered by platform
        /// and then id.
        /// </summary>
        public DataTable GetAllShopInfoContainsLocalShop()
        {
            return DbUtil.FindDtBySql("select * from sys_shop where isDelete=0 and sszgUserName={0} order by sysId, id", UserName);
        }

        public IList<Entity> GetShopList()
        {
            return new Entity("sys_shop").FindByWhere("isDelete=0 and sszgUserName={0} and sysId<>{1} order by id", UserName, LocalShopSysId);
        }

        public IList<Entity> GetShopListContainsLocalShop()
        {
            return new Entity("sys_shop").FindByWhere("isDelete=0 and sszgUserName={0} order by sysId, id", UserName);
        }

        /// <summary>
        /// The shops that are not QQ buy shops (platform 8).
        /// </summary>
        public IList<Entity> GetNoQQShopList()
        {
            return new Entity("sys_shop").FindByWhere("isDelete=0 and sszgUserName={0} and sysId not in ({1},8) order by id", UserName, LocalShopSysId);
        }

        public DataTable GetShopSortDt(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_shopSort where shopId={0} order by id", shopId);
        }

        public Entity GetShopEntityByShopId(int shopId)
        {
            // FindByKey applies no user or isDelete filter, so it also returns deleted shops and
            // shops of other users.
            return new Entity("sys_shop").FindByKey(shopId);
        }

        public string GetSysNameByID(int sysId)
        {
            return DbUtil.GetStringBySql("select name from sys_sysInfo where id={0}", sysId);
        }
        #endregion

        #region dictionaries
        public DataTable GetEnumDt(int sysId)
        {
            return DbUtil.FindDtBySql("select * from sys_sysEnum where sysId={0} order by id", sysId);
        }

        public DataTable GetEnumDt(string code, int sysId)
        {
            return DbUtil.FindDtBySql("select * from sys_sysEnum where code={0} and sysId={1} order by id", code, sysId);
        }

        public DataTable GetDtValueAndNameOfSysEnum(int sysId, string code)
        {
            return DbUtil.FindDtBySql("select value, name from sys_sysEnum where code={0} and sysId={1} order by id", code, sysId);
        }

        public Dictionary<string, string> GetDicValueAndNameOfSysEnum(int sysId)
        {
            return ToDictionary(GetEnumDt(sysId), "value", "name");
        }

        public Dictionary<string, string> GetDicValueAndNameOfSysEnum(int sysId, string code)
        {
            return ToDictionary(GetEnumDt(code, sysId), "value", "name");
        }

        public DataTable GetAddrDt(string parent, int sysId)
        {
            // A null parent is queried as an empty string rather than passed as null.
            return DbUtil.FindDtBySql("select * from sys_sysDistrict where sysId={0} and parent={1} order by id", sysId, parent ?? "");
        }

        public Dictionary<string, string> GetDicIdAndAddrName(int sysId)
        {
            return ToDictionary(DbUtil.FindDtBySql("select id, district from sys_sysDistrict where sysId={0}", sysId), "id", "district");
        }

        public Dictionary<string, string> GetDicCodeAndAddrName(int sysId)
        {
            return ToDictionary(DbUtil.FindDtBySql("select code, district from sys_sysDistrict where sysId={0}", sysId), "code", "district");
        }

        /// <summary>
        /// Builds a map from one column to another, both turned into strings; an empty table gives
        /// an empty map.
        /// </summary>
        private static Dictionary<string, string> ToDictionary(DataTable dt, string keyColumn, string valueColumn)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (DataRow row in dt.Rows)
            {
                // Assigning through the indexer means a repeated key keeps the value from the last
                // row; GetEnumDt orders by id, so for enums the highest id wins, while the
                // district queries set no order.
                dic[DataConvert.ToString(row[keyColumn])] = DataConvert.ToString(row[valueColumn]);
            }
            return dic;
        }

        public Entity GetSortInfoBySortId(int sortId)
        {
            return new Entity("sys_sysSort").FindByKey(sortId);
        }

        public DataTable GetSysSortBySysId(int sysId)
        {
            return DbUtil.FindDtBySql("select * from sys_sysSort where sysId={0} order by id", sysId);
        }

        /// <summary>
        /// The properties of the given categories (ids joined by commas) of a platform.
        /// </summary>
        public DataTable GetSysPropertyBySortId(int sysId, string sortIds)
        {
            // Each comma-separated piece goes through DataConvert.ToInt before it is joined into
            // the SQL text, so only numbers reach the IN list; "12,,30" gives "12,30".
            string ids = string.Join(",", (sortIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => DataConvert.ToInt(s)));
            // With no ids left the list would read "in ()", which is invalid SQL; "0" keeps the
            // statement valid.
            if (ids.Length == 0) ids = "0";
            return DbUtil.FindDtBySql("select * from sys_sysProperty where sysId={0} and sortId in (" + ids + ") order by id", sysId);
        }
        #endregion

        #region transactions
        /// <summary>
        /// Runs the work in one transaction: committed when it gives true, else rolled back; a
        /// failure is rolled back and thrown on.
        /// </summary>
        protected static bool InTransaction(Func<IDbHelper, bool> work)
        {
            return InTransaction(work, false);
        }

        /// <summary>
        /// Runs the work in one transaction as InTransaction does, but a failure is rolled back,
        /// logged and gives false.
        /// </summary>
        internal static bool TryInTransaction(Func<IDbHelper, bool> work)
        {
            return InTransaction(work, true);
        }

        /// <summary>
        /// InTransaction and TryInTransaction both end here and differ only in logFailure.
        /// </summary>
        private static bool InTransaction(Func<IDbHelper, bool> work, bool logFailure)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                bool ok = work(helper);
                // The work's own result decides the outcome: true commits, and false rolls back
                // and is passed on as false.
                if (ok)
                {
                    helper.Commit();
                }
                else
                {
                    helper.Rollback();
                }
                return ok;
            }
            catch (Exception ex)
            {
                // The rollback runs before the exception is rethrown or logged, so none of the
                // work's writes stay; the bare throw keeps the original stack trace.
                helper.Rollback();
                if (!logFailure)
                {
                    throw;
                }
                // In logging mode the exception is swallowed, so the caller gets the same false as
                // when the work itself asked for a rollback.
                ExceptionLog.WriteLog(ex);
                return false;
            }
        }
        #endregion
    }
}
