/*
 * Handles a login view: OnLogin calls LoginService.Login and reports success and an error message
 * to the view, turning a thrown exception into a failed login carrying the exception message.
 * OnLoad gives the view the stored users and the last login site read from the application config.
 */
using System;
using System.Data;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;
using CommonUtil;

namespace NetShopClientPresenter
{
    public class LoginViewPresenter : BasePresenter
    {
        private ILoginView view;
        private LoginService service;

        public LoginViewPresenter(ILoginView view)
        {
            this.view = view;
            this.service = new LoginService();
        }

        /// <summary>
        /// 通过登录数据传输对象登录
        /// </summary>
        /// <param name="dto"></param>
        public void OnLogin(LoginDTO dto)
        {
            string errMsg = null;
            bool isSuccess = false;
            try
            {
                isSuccess = service.Login(dto, out errMsg);
            }
            catch (Exception e)
            {
                isSuccess = false;
                errMsg = e.Message;
                this.WriteLog(e);
            }
            this.view.AfterLogin(isSuccess, errMsg);
        }

        /// <summary>
        /// 从配置信息取得登录数据传输对象
        /// </summary>
        public void OnLoad()
        {
            DataTable usersDT = this.service.GetLoginUsers();
            string lastLoginUser = AppConfig.GetConfig("AppConfig", "Login", "Site");

            // A null table is passed through to the view unchanged.
            if (usersDT != null)
            {
                for (int i = 0; i < usersDT.Rows.Count; i++)
                {
                    // Each non-empty stored password is converted by Base16.Hex2Byte to bytes and
                    // read back as UTF-8 text before the view receives the table; empty values are
                    // left as they are.
                    string pwd = usersDT.Rows[i]["password"].ToString();
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        usersDT.Rows[i]["password"] = System.Text.Encoding.UTF8.GetString(Base16.Hex2Byte(usersDT.Rows[i]["password"].ToString()));
                    }
                }
            }

            this.view.AfterLoad(usersDT, lastLoginUser);
        }
    }
}
