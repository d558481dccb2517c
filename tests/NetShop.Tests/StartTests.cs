/*
 * Checks the client's start-up paths. It covers signing in through LoginController and reading the
 * saved login back, per-user settings through BaseController, and how BeginExc turns a job's
 * outcome into an ExcResult. Each test runs on the fresh database and test server that TestBase
 * builds for it, so rows and platform data made in one test are not seen by the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using NetShop.OperateUtil;
using NetShopEngine;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using Xunit;

namespace NetShop.Tests
{
    public class StartTests : TestBase
    {
        [Fact]
        public void Login_GoodNameAndPassword_SignsInAndSavesTheLogin()
        {
            LoginController controller = new LoginController();
            bool isSuccess;
            string alertInfo;
            // SavePassword set to true is what makes the saved login row keep the password, which
            // the Load call below reads back.
            controller.Login(new LoginDTO { UserName = "alice", Password = "秘密pw", SavePassword = true }, out isSuccess, out alertInfo);

            Assert.True(isSuccess, alertInfo);
            Assert.Equal("alice", LoginOnLine.CurLoginUser.UserName);
            DataTable users;
            string site;
            // A new controller reads the saved logins and the login site that TestBase wrote into
            // the settings.
            new LoginController().Load(out users, out site);
            Assert.Equal(Server.BaseUrl + "account/", site);
            // Single fails if the login was saved twice or not at all.
            DataRow row = users.Rows.Cast<DataRow>().Single(r => (string)r["userName"] == "alice");
            Assert.Equal("秘密pw", row["password"]);
        }

        [Fact]
        public void Login_EmptyPassword_IsRefusedWithTheServiceMessage()
        {
            bool isSuccess;
            string alertInfo;
            new LoginController().Login(new LoginDTO { UserName = "alice", Password = "" }, out isSuccess, out alertInfo);

            Assert.False(isSuccess);
            Assert.Equal("请输入密码", alertInfo);
            // A refused login must not write any row to sys_loginUser.
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sys_loginUser"));
        }

        [Fact]
        public void SetUserConfig_SavesPerUser_AndAnEmptyPartLeavesTheOldValue()
        {
            BaseController controller = new BaseController();
            controller.SetUserConfig("Grid", "Order", "Columns", "a,b");
            Assert.Equal("a,b", controller.GetUserConfig("Grid", "Order", "Columns"));

            // An empty value is not stored, so the earlier value survives.
            controller.SetUserConfig("Grid", "Order", "Columns", "");
            Assert.Equal("a,b", controller.GetUserConfig("Grid", "Order", "Columns"));

            // Switching the current user shows the setting is kept per user: the other user gets
            // the default passed as the fourth argument.
            LoginOnLine.CurLoginUser = new LoginUser { UserName = "other" };
            Assert.Equal("none", controller.GetUserConfig("Grid", "Order", "Columns", "none"));
        }

        [Fact]
        public void BeginExc_UpdateProperty_EndsInSuccessWithThePlatformsProperties()
        {
            // The sort is marked for property download and the platform holds one property for it,
            // so UpdateProperty should fetch that property into sys_sysProperty.
            int sortId = Insert("sys_sysSort", "sysId", 1, "name", "女装");
            Insert("sys_downloadPropertyInfo", "sortId", sortId, "downloadState", 1);
            PlatformApi.Post("Taobao", "properties", new { sortId = sortId, name = "颜色", keys = "1627207" });

            BaseController controller = new BaseController();
            NetShop.Common.ExcResult r = Run(controller, "UpdateProperty");

            // InExc is cleared once the job ends, whichever way it ends.
            Assert.False(controller.InExc);
            Assert.True(r.ExcSuc);
            Assert.Equal("颜色", DbUtil.GetStringBySql("select name from sys_sysProperty where sortId={0}", sortId));
        }

        [Fact]
        public void BeginExc_ThrownException_EndsInFailure()
        {
            int sortId = Insert("sys_sysSort", "sysId", 1);
            Insert("sys_downloadPropertyInfo", "sortId", sortId, "downloadState", 1);
            // Disposing the server makes the remote call inside the job throw. BeginExc must catch
            // the exception and report it in ExcResult rather than let it escape.
            Server.Dispose();

            BaseController controller = new BaseController();
            NetShop.Common.ExcResult r = Run(controller, "UpdateProperty");

            Assert.False(controller.InExc);
            Assert.False(r.ExcSuc);
            Assert.NotNull(r.Ex);
        }

        /// <summary>
        /// Replaces the job body so that it hands back a result list and an error without throwing.
        /// This shows that an error passed out through ex alone also marks the run as failed.
        /// </summary>
        private class FailingController : BaseController
        {
            protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
            {
                resultList = new List<object> { excCode };
                ex = new InvalidOperationException("failed");
            }
        }

        [Fact]
        public void BeginExc_FailureThroughEx_EndsInFailureWithTheResults()
        {
            NetShop.Common.ExcResult r = Run(new FailingController(), "Job");

            Assert.False(r.ExcSuc);
            Assert.Equal("failed", r.Ex.Message);
            // The result list is still kept on failure; here the override put the job code into
            // it.
            Assert.Equal("Job", r.ResultList[0]);
        }
    }
}
