using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using CommonUtil;
using NetShop.OperateUtil;
using NetShopEngine;
using DataUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetShop.Tests
{
    /// <summary>
    /// Each test gets a fresh database made from the program's schema, and a stand-in server of
    /// its own on a free loopback port, which every remote address of the settings points at.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        private static readonly string[] Sites = { "Taobao", "Paipai", "Amazon", "Pinju", "QQBuy", "Yupoo", "Zcm" };
        private static readonly string[] SvrUrls = { "PropertyService", "PhotoSpace", "DeletePicService", "ProductHelper", "PicMove" };
        protected readonly string Dir;
        protected readonly PlatformServer.Server Server;

        protected TestBase()
        {
            Dir = Path.Combine(Path.GetTempPath(), "netshop-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            AppConfig.SqlServerCe_Conn = Path.Combine(Dir, "NetShop.db3");
            SqliteDbHelper.CreateDatabase(AppConfig.SqlServerCe_Conn, Path.Combine(AppConfig.CurrentDomainDirectory, "Data", "schema.sql"));
            Server = new PlatformServer.Server(Path.Combine(Dir, "server"), FreePort());
            Server.Start();
            AppConfig.SetConfig("AppConfig", "Login", "Site", Server.BaseUrl + "account/");
            foreach (string site in Sites) AppConfig.SetConfig("AppConfig", "Remote", site, Server.BaseUrl + site.ToLower() + "/");
            foreach (string key in SvrUrls) AppConfig.SetConfig("AppConfig", "SvrUrl", key, Regex.Replace(AppConfig.GetConfig("AppConfig", "SvrUrl", key), "^(http://[^/:]+):\\d+", "${1}:" + Server.Port));
            LoginOnLine.CurLoginUser = new LoginUser { UserName = "tester" };
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings").Close();
        }

        /// <summary>
        /// A shop of the signed-in user, as a plain row.
        /// </summary>
        protected static int NewShop(int sysId, string name, string sellerId = null)
        {
            return Insert("sys_shop", "sysId", sysId, "name", name, "sellerId", sellerId, "sszgUserName", "tester", "isDelete", 0);
        }

        /// <summary>
        /// A shop of the seller, named after it.
        /// </summary>
        protected static int AddShop(int sysId, string sellerId = "seller1")
        {
            return NewShop(sysId, "店" + sellerId, sellerId);
        }

        /// <summary>
        /// A shop saved the way the shop screen saves it.
        /// </summary>
        protected static int SaveShop(NetShop.Client.DTO.ShopDTO dto)
        {
            string error;
            int shopId;
            new NetShop.Client.Controller.ShopController().SaveShop(dto, out error, out shopId);
            Assert.Null(error);
            return shopId;
        }

        protected static int Insert(string table, params object[] namesAndValues)
        {
            Entity e = new Entity(table);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                e[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            return e.Insert();
        }

        /// <summary>
        /// Runs the controller's job as the progress form runs it.
        /// </summary>
        protected static NetShop.Common.ExcResult Run(NetShop.Client.Controller.BaseController controller, string code, params object[] args)
        {
            controller.ExcCode = code;
            controller.BeginExc(args);
            return controller.ExcResult;
        }

        /// <summary>
        /// Runs the presenter's job as the progress form runs it.
        /// </summary>
        protected static NetShopClientPresenter.ExcResult Run(BasePresenter presenter, string code, params object[] args)
        {
            presenter.ExcCode = code;
            presenter.BeginExc(args);
            return presenter.ExcResult;
        }

        /// <summary>
        /// The browser form of an upload task, as the online presenter sees it.
        /// </summary>
        protected class UploadView : IUploadOnlineView
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public Action<bool> OnAuto;
            public bool IsSuc;
            public string ErrMsg;

            public void AfterUpload(bool isSuc, string errMsg)
            {
                IsSuc = isSuc;
                ErrMsg = errMsg;
                Done.Set();
            }

            public void AutoExcSateChange(bool autoExcState)
            {
                if (OnAuto != null) OnAuto(autoExcState);
            }
        }

        /// <summary>
        /// Runs a task through the online presenter, as the browser form does.
        /// </summary>
        protected static UploadView RunUpload(int taskId)
        {
            UploadView view = new UploadView();
            UploadOnlinePresenter presenter = new UploadOnlinePresenter(view);
            presenter.OnUploadOnline(new UploadOnlineDTO { TaskId = taskId });
            Assert.True(view.Done.WaitOne(10000));
            return view;
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public virtual void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(Dir, true); }
            catch (IOException) { }
        }
    }
}
