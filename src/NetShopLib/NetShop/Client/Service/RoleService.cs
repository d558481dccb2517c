using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonUtil;
using DataUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The roles of the signed-in user (sys_role): a role is a user name with a password and the
    /// functions (sys_function) it may use. Save collects roles; SaveData writes them.
    /// </summary>
    public class RoleService : BaseService
    {
        private readonly Dictionary<string, Entity> pending = new Dictionary<string, Entity>();

        public void Save(string userName, string pwd)
        {
            Pending(userName)["pwd"] = Hex(pwd);
        }

        /// <summary>
        /// functionIds: the ids of sys_function joined by commas.
        /// </summary>
        public void Save(string userName, string pwd, string functionIds)
        {
            Entity role = Pending(userName);
            role["pwd"] = Hex(pwd);
            role["functionIds"] = functionIds;
        }

        private Entity Pending(string userName)
        {
            Entity role;
            if (!pending.TryGetValue(userName, out role))
            {
                role = new Entity("sys_role");
                role["roleName"] = userName;
                pending[userName] = role;
            }
            return role;
        }

        private static string Hex(string pwd)
        {
            return Base16.Byte2Hex(Encoding.UTF8.GetBytes(pwd ?? ""));
        }

        /// <summary>
        /// Writes the collected roles in one transaction, a role of a name that exists over it;
        /// false when that fails.
        /// </summary>
        public bool SaveData()
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (Entity role in pending.Values)
                {
                    Entity e = new Entity("sys_role", helper).GetFirstByWhere("sszgUserName={0} and roleName={1}", UserName, role["roleName"]) ?? new Entity("sys_role", helper);
                    foreach (Field f in role.Fields) e[f.FieldName] = f.FieldValue;
                    e["sszgUserName"] = UserName;
                    if (e["id"] == null) e.Insert();
                    else e.UpdateByKey();
                }
                helper.Commit();
                pending.Clear();
                return true;
            }
            catch (Exception ex)
            {
                helper.Rollback();
                ExceptionLog.WriteLog(ex, "保存角色失败");
                return false;
            }
        }

        /// <summary>
        /// True when the user has a role of this name and password.
        /// </summary>
        public bool isSucPwd(string userName, string pwd)
        {
            return new Entity("sys_role").CountByWhere("sszgUserName={0} and roleName={1} and pwd={2}", UserName, userName, Hex(pwd)) > 0;
        }

        /// <summary>
        /// True when the user has no role of this name yet.
        /// </summary>
        public bool RoleNameIsNew(string roleName)
        {
            return new Entity("sys_role").CountByWhere("sszgUserName={0} and roleName={1}", UserName, roleName) == 0;
        }

        public DataTable GetRoles()
        {
            return DbUtil.FindDtBySql("select id, roleName, functionIds from sys_role where sszgUserName={0} order by id", UserName);
        }

        public DataTable GetFunctions()
        {
            return DbUtil.FindDtBySql("select id, name from sys_function order by id");
        }

        public Entity GetRoleEnt(string userName)
        {
            return new Entity("sys_role").GetFirstByWhere("sszgUserName={0} and roleName={1}", UserName, userName);
        }

        public void DelRole(int roleId)
        {
            new Entity("sys_role").DeleteByWhere("id={0} and sszgUserName={1}", roleId, UserName);
        }
    }
}
