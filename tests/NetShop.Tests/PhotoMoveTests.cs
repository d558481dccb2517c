using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using NetShop.OperateUtil.Sszg;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetShop.Tests
{
    public class PhotoMoveTests : ProductTestBase
    {
        /// <summary>
        /// Records what the presenter hands to its form; the progress and state calls are dropped
        /// because no test checks them.
        /// </summary>
        private class View : IPhotoMoveView
        {
            /// <summary>
            /// AddInfoItem takes a lock on this list, so calls made from more than one thread
            /// cannot interleave their adds.
            /// </summary>
            public readonly List<string> Infos = new List<string>();
            public DataTable Directories;
            public string MoveInfo;
            public int DirectoryId;
            public bool MoveEnabled;

            public void BindDirectory(DataTable dt) { Directories = dt; }
            public int GetDirectoryId() { return DirectoryId; }
            public void SetMoveInfo(string info) { MoveInfo = info; }
            public void AddInfoItem(string info) { lock (Infos) Infos.Add(info); }
            public void SetMaxProgress(int max) { }
            public void SetProgressBar(int value) { }
            public void SetStateInfo(string info) { }
            public void SetMoveEnable() { MoveEnabled = true; }
            public void SetSizeOfEnable() { }
        }

        /// <summary>
        /// Puts a picture of bytes size onto the stand-in site and gives its address.
        /// </summary>
        private string Picture(string site, string path, int size = 3)
        {
            // The body is size copies of 'x', so the stored picture is exactly size bytes (3 by
            // default); the address comes from the "url" field of the server's JSON reply.
            return (string)PlatformApi.Send("POST", Server.BaseUrl + site + "/files/" + path, new string('x', size))["url"];
        }

        /// <summary>
        /// A shop with its account, as the shop screen makes it.
        /// </summary>
        private static int Shop(int sysId, string name)
        {
            int id = NewShop(sysId, name);
            // The account name is the shop name plus "账号"; the Paipai test expects the base64 of
            // "拍拍店账号" in the moved picture's sign parameter.
            DbUtil.ExecuteSql("update sys_shop set userName={0} where id={1}", name + "账号", id);
            return id;
        }

        private static string Content(int itemId)
        {
            return DbUtil.GetStringBySql("select content from sp_itemContent where itemId={0}", itemId);
        }

        private static IList<Entity> Products(params int[] ids)
        {
            // Looks each id up in prd_product, keeping the given order, to build the product list
            // the presenter takes.
            return ids.Select(id => new Entity("prd_product").FindByKey(id)).ToList();
        }

        /// <summary>
        /// Runs a BackgroundWorker handler synchronously and wraps its result as if the worker had
        /// finished without error or cancellation, so the completion handler can be called straight
        /// after.
        /// </summary>
        private static RunWorkerCompletedEventArgs Run(DoWorkEventHandler work, BackgroundWorker worker = null)
        {
            DoWorkEventArgs e = new DoWorkEventArgs(null);
            // WorkerReportsProgress is set because BackgroundWorker.ReportProgress throws when it
            // is false.
            work(worker ?? new BackgroundWorker { WorkerReportsProgress = true }, e);
            return new RunWorkerCompletedEventArgs(e.Result, null, false);
        }

        [Fact]
        public void PhotoMovePresenter_MovesTheChosenProductsPicturesToThePictureSpace()
        {
            int shopId = NewShop(1, "淘宝店");
            string a = Picture("taobao", "p/a.jpg"), b = Picture("taobao", "p/b.jpg");
            int one = NewProduct(shopId, "一", content: "<img src=\"" + a + "\"><img src=\"" + b + "\">");
            int two = NewProduct(shopId, "二", content: "<p><img src='" + a + "'></p>");
            PlatformApi.Send("POST", WebServiceFactory.PhotoSpaceUrl + "store/directories", new { id = 7, name = "宝贝图片" });
            // Marks both products as uploaded first, so the check at the end shows the move reset
            // isUpload to 0.
            DbUtil.ExecuteSql("update sp_listOperation set isUpload=1 where itemId in ({0},{1})", one, two);
            View view = new View { DirectoryId = 7 };
            PhotoMovePresenter presenter = new PhotoMovePresenter(view, "seq", Products(one, two));

            presenter.Init();
            presenter.MoveCompleted(null, Run(presenter.MovePhoto));

            Assert.Equal("宝贝图片", view.Directories.Rows[0]["directoryName"]);
            string[] held = PlatformApi.Send("GET", WebServiceFactory.PhotoSpaceUrl + "files/?prefix=7/", null).Select(t => (string)t["path"]).ToArray();
            Assert.Equal(2, held.Length);
            string[] moved = held.Select(p => WebServiceFactory.PhotoSpaceUrl + "files/" + p).ToArray();
            // Product one's two images must both now point at files in album 7.
            Assert.Equal(2, moved.Count(u => Content(one).Contains(u)));
            Assert.Contains(Content(two), moved.Select(u => "<p><img src='" + u + "'></p>"));
            // Three pictures count as moved: two in product one and one in product two, even
            // though the space holds only two files.
            Assert.Contains("图片迁移完成,成功3张失败0张 你的剩余空间为50.00M。", view.Infos);
            Assert.Equal(2, new Entity("sp_listOperation").CountByWhere("itemId in ({0},{1}) and isUpload=0", one, two));
        }

        /// <summary>
        /// The picture move's controller of a shop, its products and target; it records what it says.
        /// </summary>
        private class Controller : ProductPhotoMoveController
        {
            public readonly List<MessageEventArgs> Messages = new List<MessageEventArgs>();
            /// <summary>
            /// Moving is how many products are between their loading message and their last
            /// message; MostMoving is its highest value.
            /// </summary>
            public int Moving, MostMoving;

            public Controller(int shopId, PhotoSpaceTypeEnum space, params int[] ids) : base("seq", ids.ToList())
            {
                ShopId = shopId;
                SpaceValue = ((int)space).ToString();
                DirId = "";
                PhotoMoveInited += (s, e) => { };
                MessageSend += (s, e) => { lock (Messages) Messages.Add(e); };
                // Called in the constructor so each test gets a controller that is ready to move.
                Init(null, null);
            }

            /// <summary>
            /// Counts the products on the move: from their first message to their last.
            /// </summary>
            protected override void SendMessage(string message, string succesCount, int itemId, bool moveReset, bool urgentErrOccor, string urgentErrInfo)
            {
                if (message == _Loading)
                {
                    // Increments under the same lock as the list, because several products may
                    // start at once.
                    lock (Messages) MostMoving = System.Math.Max(MostMoving, ++Moving);
                    // The pause keeps each product in flight long enough for concurrent ones to
                    // overlap, so MostMoving shows how many run together.
                    Thread.Sleep(300);
                }
                else if (itemId > 0 && !message.StartsWith(_TotalNumStart))
                {
                    lock (Messages) Moving--;
                }
                // Forwarded last, so the message still reaches MessageSend and the Messages list.
                base.SendMessage(message, succesCount, itemId, moveReset, urgentErrOccor, urgentErrInfo);
            }

            public MessageEventArgs Move(bool stop = false)
            {
                // Cancel is set before the work starts; the stop test expects no file moved and
                // MostMoving still 0.
                DoWorkEventArgs e = new DoWorkEventArgs(null) { Cancel = stop };
                MovePhoto(null, e);
                MoveCompleted(null, new RunWorkerCompletedEventArgs(e.Result, null, false));
                // The last message recorded is the end-of-move summary the tests check.
                return Messages.Last();
            }
        }

        private static List<string> Held(string site)
        {
            // An empty prefix lists every file on the site; each path is turned back into a full
            // address so it can be matched against descriptions.
            return PlatformApi.Send("GET", PlatformApi.SiteUrl(site) + "files/?prefix=", null).Select(t => PlatformApi.SiteUrl(site) + "files/" + (string)t["path"]).ToList();
        }

        [Fact]
        public void ProductPhotoMoveController_MovesTheDescriptionsPicturesIntoTheTaobaoSpaceAndQueuesTheChange()
        {
            int shopId = Shop(1, "淘宝店");
            string a = Picture("paipai", "a.jpg"), b = Picture("paipai", "b.jpg");
            int one = NewProduct(shopId, "一", content: "<img src=\"" + a + "\"><img src=\"" + b + "\">");
            // gone.jpg is never uploaded, so product two's only picture fails and the summary
            // reads one product moved and one failed.
            int two = NewProduct(shopId, "二", content: "<img src=\"" + Server.BaseUrl + "paipai/files/gone.jpg\">");

            MessageEventArgs end = new Controller(shopId, PhotoSpaceTypeEnum.Taobao, one, two).Move();

            Assert.Equal("图片搬家完成，搬家成功1件商品，失败1件；其中1张图片不存在或无法搬家。建议您清理这些图片", end.message);
            List<string> held = Held("Taobao");
            Assert.Equal(2, held.Count);
            // Splitting on the held addresses leaves only the markup, which proves both src values
            // were replaced and nothing else changed.
            Assert.Equal(new[] { "<img src=\"", "\"><img src=\"", "\">" }, Content(one).Split(held.ToArray(), System.StringSplitOptions.None));
            Assert.Equal(1, new Entity("sp_listOperation").CountByWhere("itemId={0} and operationType={1}", one, (int)ListOperationEnum.Update));
            // A product whose move failed gets no update queued.
            Assert.Equal(0, new Entity("sp_listOperation").CountByWhere("itemId={0} and operationType={1}", two, (int)ListOperationEnum.Update));
        }

        [Fact]
        public void ProductPhotoMoveController_MovesEachPictureToAnAlbumAndClearsTheInvalidOnesWhenAsked()
        {
            int shopId = Shop(2, "拍拍店");
            string a = Picture("taobao", "a.jpg", 2000);
            // One real 2000-byte picture, one missing from the site and one local file address;
            // the last two cannot be moved.
            int one = NewProduct(shopId, "一", content: "<p>x<img src=\"" + a + "\"><img src=\"" + Server.BaseUrl + "taobao/files/gone.jpg\"><img src=\"file:///no/such.jpg\"></p>");
            Controller controller = new Controller(shopId, PhotoSpaceTypeEnum.Paipai, one) { AutoClearFailPic = true };

            MessageEventArgs end = controller.Move();

            Assert.Equal("全部图片搬家完成，搬家成功1件，失败0件", end.message);
            string moved = Held("Paipai").Single();
            Assert.Equal("<p>x<img src=\"" + moved + "?sign=2_" + System.Uri.EscapeDataString(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("拍拍店账号"))) + "\"></p>", Content(one));
            // With AutoClearFailPic on, the two bad images are removed, and all three count in
            // "搬家和清除成功3张".
            Assert.Contains(controller.Messages, m => m.itemId == one && m.message == "搬家和清除成功3张");
        }

        [Fact]
        public void ProductPhotoMoveController_AFullTaobaoSpaceStopsTheMoveWithItsMessage()
        {
            int shopId = Shop(1, "淘宝店");
            string content = "<img src=\"" + Picture("paipai", "a.jpg") + "\">";
            int one = NewProduct(shopId, "一", content: content);
            // A capacity of 0 makes the Taobao space full before the move starts.
            PlatformApi.Post("Taobao", "capacity", new { maxSize = 0 });

            MessageEventArgs end = new Controller(shopId, PhotoSpaceTypeEnum.Taobao, one).Move();

            Assert.True(end.UrgentErrOccor);
            Assert.Equal("淘宝图片空间已满，请扩容图片空间或清理未被引用图片后，再进行搬家", end.UrgentErrInfo);
            // The urgent stop leaves the description untouched and uploads nothing.
            Assert.Equal(content, Content(one));
            Assert.Empty(Held("Taobao"));
        }

        [Fact]
        public void ProductPhotoMoveController_AFullYupooSpaceEndsTheMoveOfProductsSharingAPicture()
        {
            int shopId = Shop(1, "淘宝店");
            string content = "<img src=\"" + Picture("taobao", "a.jpg") + "\">";
            int[] ids = { NewProduct(shopId, "一", content: content), NewProduct(shopId, "二", content: content) };
            PlatformApi.Post("Yupoo", "capacity", new { maxSize = 0 });
            MessageEventArgs end = null;
            // Runs on a background thread so that, if the move hangs when two products share one
            // picture, the 30-second join fails the test instead of blocking the run.
            Thread move = new Thread(() => end = new Controller(shopId, PhotoSpaceTypeEnum.Yupoo, ids).Move()) { IsBackground = true };
            move.Start();

            Assert.True(move.Join(30000));
            Assert.True(end.UrgentErrOccor);
            Assert.StartsWith("当前又拍图片空间已满", end.UrgentErrInfo);
        }

        [Fact]
        public void ProductPhotoMoveController_MovesThreeProductsAtATimeAndStopsWhenAsked()
        {
            int shopId = Shop(1, "淘宝店");
            // Five products, each with its own picture.
            int[] ids = Enumerable.Range(1, 5).Select(i => NewProduct(shopId, "商品" + i, content: "<img src=\"" + Picture("taobao", i + ".jpg") + "\">")).ToArray();

            Controller stopped = new Controller(shopId, PhotoSpaceTypeEnum.Zcm, ids);
            stopped.Move(true);
            Assert.Empty(Held("Zcm"));
            Assert.Equal(0, stopped.MostMoving);

            Controller controller = new Controller(shopId, PhotoSpaceTypeEnum.Zcm, ids);
            Assert.Equal("全部图片搬家完成，搬家成功5件，失败0件", controller.Move().message);
            Assert.Equal(5, Held("Zcm").Count);
            // Five products move with at most three in flight at once.
            Assert.Equal(3, controller.MostMoving);
        }

        [Fact]
        public void PhotoMovePresenter_ThePictureSpaceUnreachableWhenTheMoveEnds_StillGivesTheButtonsBack()
        {
            int one = NewProduct(NewShop(1, "淘宝店"), "一", content: "<p>无图</p>");
            View view = new View();
            PhotoMovePresenter presenter = new PhotoMovePresenter(view, "seq", Products(one));
            RunWorkerCompletedEventArgs done = Run(presenter.MovePhoto);
            // After the work is done, the picture space address is set to port 1 on localhost,
            // where nothing answers, so the completion handler's call to the space fails.
            AppConfig.SetConfig("AppConfig", "SvrUrl", "PhotoSpace", "http://localhost:1/photo/");

            presenter.MoveCompleted(null, done);

            // The buttons must still be re-enabled after that failure.
            Assert.True(view.MoveEnabled);
        }

        [Fact]
        public void PhotoMovePresenter_EstimatesTheSpaceNeededAndWarnsWhenTooLittleRemains()
        {
            int shopId = NewShop(1, "淘宝店");
            // 1048576 bytes of capacity minus the 524288-byte file below leaves 524288 bytes,
            // shown as 0.50M.
            PlatformApi.Send("POST", WebServiceFactory.PhotoSpaceUrl + "store/capacity", new { maxSize = 1048576 });
            PlatformApi.Send("POST", WebServiceFactory.PhotoSpaceUrl + "files/old.jpg", new string('x', 524288));
            // The two pictures are 0.5M and 0.25M; the estimate in the message comes from the
            // presenter, not from summing these.
            int one = NewProduct(shopId, "一", content: "<img src=\"" + Picture("taobao", "a.jpg", 524288) + "\"><img src=\"" + Picture("taobao", "b.jpg", 262144) + "\">");
            View view = new View();
            PhotoMovePresenter presenter = new PhotoMovePresenter(view, "seq", Products(one));

            presenter.SizeOfCompleted(null, Run(presenter.SizeOfPhoto));

            Assert.Equal(new[] { "估算容量完成,总共需要1.25M容量空间,您的剩余空间为(0.50M)", "温馨提示：您的剩余空间不足，这将导致部分图片搬家失败，您可以扩充空间容量" }, view.Infos);
        }
    }
}
