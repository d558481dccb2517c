/*
 * Gives the role and permission screens access to user saves, password checks, role-name checks,
 * role and function lists, a user's role entity and role deletion. Every call goes through one
 * RoleService created with the controller. Nothing is caught, so service exceptions reach the
 * caller.
 */
using System.Data;

using NetShop.Client.ViewContract;
using NetShop.Client.Service;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class RoleController:BaseController
    {
        /// <summary>
        /// Set by a field initializer, so it exists even though the class declares no constructor.
        /// </summary>
        RoleService roleService = new RoleService();


        public void Save(string userName, string pwd)
        {
            // Saves without a function list; the overload below also passes functionIds.
            roleService.Save(userName, pwd);
        }

        public void Save(string userName, string pwd, string functionIds)
        {
            // functionIds is one string that is passed on unchanged.
            roleService.Save(userName, pwd, functionIds);
        }

        public bool isSucPwd(string userName, string pwd)
        {
            // Returns the service's verdict on the name and password pair unchanged.
            return roleService.isSucPwd(userName, pwd);
        }

        /// <summary>
        /// 检查roleName是否已经存在
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool RoleNameIsNew(string roleName)
        {
            return roleService.RoleNameIsNew(roleName);
        }

        /// <summary>
        /// Takes no arguments, so it relies entirely on state held by the RoleService instance.
        /// </summary>
        public bool SaveData()
        {
            return roleService.SaveData();
        }


        public DataTable GetRoles()
        {
            DataTable dt = roleService.GetRoles();
             return dt;
        }


        public DataTable GetFunctions()
        {
            return roleService.GetFunctions();
        }
       
        #region 权限
     
        public Entity GetRoleEnt(string userName)
        {
            // Looks the role up by user name and not by role id.
            return roleService.GetRoleEnt(userName);
        }
        #endregion

        public void DelRole(int roleId)
        {
            // Deletes by numeric role id, while GetRoleEnt looks up by user name.
            roleService.DelRole(roleId);
        }
    }
}
