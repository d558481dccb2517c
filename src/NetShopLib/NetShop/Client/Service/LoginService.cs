using System;
using System.Data;
using System.Text;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Signs in at the sign-in service (the setting AppConfig/Login/Site) and keeps the logins used
    /// on this computer.
    /// </summary>
    public class LoginService : BaseService
    {
        /// <summary>
        /// The saved logins, the last used first; password holds the hex of its UTF-8 bytes.
        /// </summary>
        public DataTable GetLoginUsers()
        {
            return DbUtil.FindDtBySql("select userName, password from sys_loginUser order by lastLoginTime desc");
        }

        /// <summary>
        /// Asks the sign-in service whether the name and password are good.
        /// </summary>
        public bool IsLoginSuc(LoginDTO dto, out string alertInfo)
        {
            alertInfo = null;
            if (string.IsNullOrEmpty(dto.UserName) || dto.UserName.Trim().Length == 0)
            {
                alertInfo = "请输入用户名";
                return false;
            }
            if (string.IsNullOrEmpty(dto.Password))
            {
                alertInfo = "请输入密码";
                return false;
            }
            string site = AppConfig.GetConfig("AppConfig", "Login", "Site");
            JObject answer;
            try
            {
                answer = (JObject)PlatformApi.Send("POST", site.TrimEnd('/') + "/login", new { userName = dto.UserName.Trim(), password = dto.Password });
            }
            catch (PlatformException ex)
            {
                alertInfo = ex.Message;
                return false;
            }
            if (!(bool)answer["success"])
            {
                alertInfo = (string)answer["message"];
                return false;
            }
            dto.Sequence = (string)answer["sequence"];
            return true;
        }

        public bool Login(LoginDTO dto, out string alertInfo)
        {
            if (!IsLoginSuc(dto, out alertInfo)) return false;
            Login(dto);
            return true;
        }

        /// <summary>
        /// Makes the user the signed-in one and saves the login.
        /// </summary>
        public void Login(LoginDTO dto)
        {
            string userName = dto.UserName.Trim();
            LoginOnLine.CurLoginUser = new LoginUser { UserName = userName, Sequence = dto.Sequence };
            Entity login = new Entity("sys_loginUser").GetFirstByWhere("userName={0}", userName) ?? new Entity("sys_loginUser");
            login["userName"] = userName;
            login["password"] = dto.SavePassword ? Base16.Byte2Hex(Encoding.UTF8.GetBytes(dto.Password ?? "")) : "";
            login["lastLoginTime"] = DateTime.Now;
            if (login["id"] == null) login.Insert();
            else login.UpdateByKey();
        }

        /// <summary>
        /// Whether the user works for a Pellevo maker: he has its stock records (pellevo_bkInfo).
        /// </summary>
        public bool IsPellevoUser()
        {
            return new Entity("pellevo_bkInfo").CountByWhere("sszgUserName={0}", UserName) > 0;
        }
    }
}
