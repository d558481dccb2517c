/*
 * Handles client login through a LoginService created with each controller. Load reads the
 * configured site and the saved login users. Two Login overloads turn any exception into a false
 * result, with the exception message as alertInfo and a log entry. The third overload calls the
 * service directly and lets exceptions propagate to the caller.
 */
using System;
using System.Text;

using DataUtil;
using System.Data;
using NetShop.Client.Service;
using NetShop.Client.DTO;
using CommonUtil;


namespace NetShop.Client.Controller
{
    public class LoginController : BaseController
    {
        private LoginService service;
        public LoginController()
        {
            service = new LoginService();
        }
        
        /// <summary>
        /// 查询登录的账号信息。
        /// </summary>
        /// <param name="dtUsers"></param>
        /// <param name="webSite"></param>
        public void Load(out DataTable dtUsers, out string webSite)
        {
            // The site comes from the Login section of the AppConfig configuration. The service
            // may return null for dtUsers, in which case no rows are converted.
            webSite = AppConfig.GetConfig("AppConfig", "Login", "Site");
            dtUsers = service.GetLoginUsers();
            if (dtUsers != null)
            {
                for (int i = 0; i < dtUsers.Rows.Count; i++)
                {
                    string pwd = dtUsers.Rows[i]["password"].ToString();
                    if (!String.IsNullOrEmpty(pwd))
                    {
                        // The stored value is hex text: Base16.Hex2Byte turns it into bytes, which
                        // are read as UTF-8 and written back into the same row. Empty values are
                        // left as they are.
                        dtUsers.Rows[i]["password"] = System.Text.Encoding.UTF8.GetString(Base16.Hex2Byte(dtUsers.Rows[i]["password"].ToString()));
                    }
                }
            }
        }

        public void Login(LoginDTO dto, out bool isSuccess, out string alertInfo)
        {
            isSuccess = false;
            alertInfo = null;
            try
            {
                // Whatever alertInfo the service set is replaced by the exception message if it
                // throws.
                isSuccess = service.Login(dto, out alertInfo);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                alertInfo = ex.Message;
                WriteLog(ex);
            }
        }


        /// <summary>
        /// The func of login, please use this for function refactoring
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="alertInfo"></param>
        public bool Login(LoginDTO dto, out string alertInfo)
        {
            bool isSuccess = false;
            alertInfo = null;
            try
            {
                // Unlike the void overload, this one asks IsLoginSuc on the service rather than
                // Login, and returns the result instead of using an out flag.
                isSuccess = service.IsLoginSuc(dto, out alertInfo);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                alertInfo = ex.Message;
                WriteLog(ex);
            }
            return isSuccess;
        }

       public void Login(LoginDTO dto)
        {
            service.Login(dto);
        }
    }
}
