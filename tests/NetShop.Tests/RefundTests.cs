/*
 * Exercises the after-sale refund flow against the test database. Refunds seeded through AddRefund
 * are shown through the detail presenter, and remarks and messages are saved as local rows in
 * bill_refundOperation. Agree, refuse and message commits then change refundState. When a commit
 * is made with upload, it also creates upload tasks and changes the refund record that Server.Load
 * reads back. The two nested views record whatever the presenters push to them, so each test can
 * assert on the bound tables, DTOs and commit results.
 */
using System;
using System.Data;
using System.Linq;
using DataUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShop.OperateUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetShop.Tests
{
    public class RefundTests : AfterSaleTestBase
    {
        /// <summary>
        /// Records each binding call of the refund detail presenter in a public field so assertions
        /// can read what was bound. It does no work of its own, so a field stays null when its
        /// method was never called.
        /// </summary>
        private class DetailView : IRefundDetailView
        {
            public DataTable Products;
            public DataSet Remark;
            public DataRowView Info;
            public string Url;
            public void BindRefundProducts(DataTable dt) { Products = dt; }
            public void BindRefundRemark(DataSet ds) { Remark = ds; }
            public void SetRefundmentInfo(DataRowView row) { Info = row; }
            public void AfterGetUrl(string url) { Url = url; }
        }

        /// <summary>
        /// One recorder serves three view interfaces. All three AfterLoad overloads store into the
        /// same Dto field, so tests cast it back to the DTO type they loaded. AfterCommit keeps
        /// only the exception and success flag of the latest commit, overwriting earlier ones,
        /// which lets a test commit twice and check the second result.
        /// </summary>
        private class OperationView : IRefundOperationView, IRefusalRefundView, IRefundMessageView
        {
            public object Dto;
            public Exception Ex;
            public bool Suc;
            public int SysId;
            public void AfterCommit(Exception ex, bool suc) { Ex = ex; Suc = suc; }
            public void AfterLoad(RefundOperationDTO dto, Exception ex) { Dto = dto; Ex = ex; }
            public void AfterLoad(RefusalRefundDTO dto, Exception ex) { Dto = dto; Ex = ex; }
            public void AfterLoad(RefundMessageDTO dto, Exception ex) { Dto = dto; Ex = ex; }
            public void AfterGetSystemId(int sysId) { SysId = sysId; }
        }

        /// <summary>
        /// A refund of the order's first product (连衣裙).
        /// </summary>
        private static int AddRefund(int orderId, string orderCode, string refundCode, int goodsStatus)
        {
            // The fixed fee of 60 and refundState 0 are what later tests expect as the loaded fee
            // and as the unchanged state after a failed commit. goodsStatus is passed through
            // because it changes the agree path: with 1 the commit needs a return address, with 0
            // it does not.
            int id = Insert("bill_refundment", "bill_order_id", orderId, "orderCode", orderCode, "refundCode", refundCode, "refundState", 0, "refundFee", 60m, "reason", "尺码不合适", "goodsStatus", goodsStatus);
            // Links only the order's product row named 连衣裙 to the refund code. The detail test
            // expects exactly one product, so the order's other product rows must stay unlinked.
            DbUtil.ExecuteSql("update bill_orderProduct set refundCode={0} where bill_order_id={1} and productName='连衣裙'", refundCode, orderId);
            return id;
        }

        private static Entity Refund(int id)
        {
            // Reads the refund row by key on each call so that state assertions see what the last
            // commit wrote.
            return new Entity("bill_refundment").FindByKey(id);
        }

        private static int Pending(int refundmentId)
        {
            // Counts operations of the refund that are saved locally but not yet uploaded
            // (isUpload=0). This count tells an operation that was only saved from one that was
            // sent with upload.
            return new Entity("bill_refundOperation").CountByWhere("refundmentId={0} and isUpload=0", refundmentId);
        }

        [Fact]
        public void RefundDetail_ShowsTheRefundWithItsProductsAndNames()
        {
            int a = AddOrder(AddShop(1), "T1", 2);
            int r = AddRefund(a, "T1", "R1", 2);
            DetailView view = new DetailView();
            RefundDetailPresenter presenter = new RefundDetailPresenter(view);

            // BindNotUploadRefundRemark must run before SetRefundmentDetail, because the row
            // passed in is taken from the "refundment" table of the data set this call binds into
            // view.Remark.
            presenter.BindRefundProductsByRefundmentId(r);
            presenter.BindNotUploadRefundRemark(r);
            presenter.SetRefundmentDetail(view.Remark.Tables["refundment"].DefaultView[0]);
            presenter.GetUrl(a, "g1");

            DataRow p = view.Products.Rows.Cast<DataRow>().Single();
            // Exactly one product is expected, and its state is turned into a display name. No
            // image is seeded, so firstImg must come back as DBNull.
            Assert.Equal(new object[] { "连衣裙", "等待买家收货", DBNull.Value }, new[] { p["productName"], p["statename"], p["firstImg"] });
            // goodsStatus 2 and refundState 0 must be turned into their display names. The buyer
            // is expected as buyerT1, which goes with the order T1 seeded by AddOrder.
            Assert.Equal(new object[] { "R1", "买家已退货", "买家已申请退款，等待卖家同意", "buyerT1" },
                new[] { view.Info["refundCode"], view.Info["goodsStatusName"], view.Info["refundStateName"], view.Info["buyer"] });
            // Only the end of the URL is fixed: the item code g1 comes after the store items path.
            // The rest of the address is not checked.
            Assert.EndsWith("/taobao/store/items/g1", view.Url);
        }

        [Fact]
        public void Remark_SavedOnceAndEdited_StaysOneLocalOperation_TwoBreakTheRule()
        {
            int a = AddOrder(AddShop(1), "T1", 2);
            int r = AddRefund(a, "T1", "R1", 0);
            DetailView view = new DetailView();
            RefundDetailPresenter presenter = new RefundDetailPresenter(view);

            // Each edit must follow a fresh BindNotUploadRefundRemark, since EditOrSendRemark
            // works on the data set last bound into view.Remark. The second edit then finds the
            // pending operation and updates it instead of adding a row.
            presenter.BindNotUploadRefundRemark(r);
            presenter.EditOrSendRemark(view.Remark, "先联系买家");
            presenter.BindNotUploadRefundRemark(r);
            presenter.EditOrSendRemark(view.Remark, "买家同意换货");

            // Single() fails if either edit added a second row. The rule under test is one pending
            // local operation per refund, holding the latest remark and the refund code.
            Entity op = new Entity("bill_refundOperation").GetAll().Single();
            Assert.Equal(new object[] { "买家同意换货", "R1", 0 }, new object[] { op.GetString("remark"), op.GetString("refundCode"), op.GetInt("isUpload") });
            // Adds a second pending operation by hand. This breaks the one-pending-row rule, so
            // after rebinding, the next edit throws the data-integrity message.
            Insert("bill_refundOperation", "refundmentId", r, "isUpload", 0);
            presenter.BindNotUploadRefundRemark(r);
            Exception ex = Assert.Throws<Exception>(() => presenter.EditOrSendRemark(view.Remark, "再改"));
            Assert.Equal("数据异常,请检查对应的退款操作数据完整性", ex.Message);
            OperationView agree = new OperationView();
            // Agreeing fails with the same message. The refund stays at state 0 and no
            // refund_agree upload task is made, so a broken operation set blocks both the remark
            // path and the agree path.
            new RefundOperationPresenter(agree).OnCommit(new RefundOperationDTO { RefundmentId = r }, true);
            Assert.Equal(ex.Message, agree.Ex.Message);
            Assert.Equal(0, Refund(r).GetInt("refundState"));
            Assert.Equal(0, UploadTasks("refund_agree"));
        }

        [Fact]
        public void Agree_WithUpload_SendsTheLocalOperationWithItsRemark_AndTheRefundSucceeds()
        {
            int shopId = AddShop(1);
            // The platform side holds refund R1 for seller1 waiting for the seller to agree, so
            // the upload below has a record to change to SUCCESS.
            PlatformApi.Post("Taobao", "refunds", new { id = "R1", sellerId = "seller1", tid = "T1", status = "WAIT_SELLER_AGREE" });
            int a = AddOrder(shopId, "T1", 2);
            int r = AddRefund(a, "T1", "R1", 0);
            DetailView detail = new DetailView();
            new RefundDetailPresenter(detail).BindNotUploadRefundRemark(r);
            // The remark is saved first, so the later agree reuses this pending operation. That is
            // why a single operation row afterwards carries both refund_agree and 已核实.
            new RefundDetailPresenter(detail).EditOrSendRemark(detail.Remark, "已核实");
            OperationView view = new OperationView();
            RefundOperationPresenter presenter = new RefundOperationPresenter(view);

            presenter.OnLoad(new RefundOperationDTO { RefundmentId = r });
            // getSystemId reports the platform id of the shop through AfterGetSystemId. For a shop
            // made with AddShop(1) the expected value is 1.
            presenter.getSystemId(shopId);
            RefundOperationDTO dto = (RefundOperationDTO)view.Dto;
            Assert.Equal(new object[] { "R1", 60m, 1 }, new object[] { dto.RefundCode, dto.RefundFee, view.SysId });
            // Committing with upload=true is expected to set refundState to 5, mark the operation
            // as uploaded (isUpload 1) and change the remote refund status.
            presenter.OnCommit(dto, true);

            Assert.Null(view.Ex);
            Assert.True(view.Suc);
            Assert.Equal(5, Refund(r).GetInt("refundState"));
            Entity op = new Entity("bill_refundOperation").GetAll().Single();
            Assert.Equal(new object[] { "refund_agree", "已核实", 1 }, new object[] { op.GetString("operateCode"), op.GetString("remark"), op.GetInt("isUpload") });
            // Looks up the upload task of contentType 2 for refund_agree tied to this operation's
            // id. Upload of that task must give null.
            Assert.Null(Upload(DbUtil.GetIntBySql("select id from sys_uploadTaskDetail where contentType=2 and dataOperateCode='refund_agree' and operateId={0}", op.GetInt("id"))));
            Assert.Equal("SUCCESS", (string)Server.Load("taobao", "refunds").Single()["status"]);
            // A repeat commit on the same DTO reports failure, so a refund that has already been
            // agreed cannot be agreed a second time.
            presenter.OnCommit(dto, true);
            Assert.False(view.Suc);
        }

        [Fact]
        public void Agree_GoodsWithTheBuyer_NeedsAReturnAddress_ThenWaitsForTheGoods()
        {
            int shopId = AddShop(1);
            // goodsStatus 1 is the case where agreeing needs a return address, which is stored for
            // the same shop below.
            int r = AddRefund(AddOrder(shopId, "T1", 2), "T1", "R1", 1);
            int addressId = Insert("sys_deliveryAddress", "shopId", shopId, "contact", "李四", "province", "浙江省", "city", "杭州市");
            OperationView view = new OperationView();
            RefundOperationPresenter presenter = new RefundOperationPresenter(view);
            presenter.OnLoad(new RefundOperationDTO { RefundmentId = r });
            RefundOperationDTO dto = (RefundOperationDTO)view.Dto;

            // Without DeliveryAddressId the commit fails, and Pending shows that no operation row
            // was written.
            presenter.OnCommit(dto, false);
            Assert.False(view.Suc);
            Assert.Equal(0, Pending(r));
            // The address id is taken from the Addresses table that OnLoad put into the DTO, which
            // holds the address inserted above.
            dto.DeliveryAddressId = (int)dto.Addresses.Rows[0]["id"];
            // With upload=false the agree is saved locally only. The test expects state 1, one
            // pending operation carrying the address id, and no refund_agree upload task.
            presenter.OnCommit(dto, false);

            Assert.True(view.Suc);
            Assert.Equal(1, Refund(r).GetInt("refundState"));
            Assert.Equal(addressId, new Entity("bill_refundOperation").GetAll().Single().GetInt("deliveryAddressId"));
            // getAllAddress puts the contact first and then province and city joined without a
            // space. Only the start of the text is checked.
            Assert.StartsWith("李四 浙江省杭州市", presenter.getAllAddress(addressId));
            Assert.Equal(1, Pending(r));
            Assert.Equal(0, UploadTasks("refund_agree"));
        }

        [Fact]
        public void Refuse_WithAReason_IsUploaded_WithoutAReasonNothingIsSaved()
        {
            PlatformApi.Post("Taobao", "refunds", new { id = "R1", sellerId = "seller1", tid = "T1", status = "WAIT_SELLER_AGREE" });
            int a = AddOrder(AddShop(1), "T1", 2);
            int r = AddRefund(a, "T1", "R1", 0);
            OperationView view = new OperationView();
            RefusalRefundPresenter presenter = new RefusalRefundPresenter(view);
            presenter.OnLoad(new RefusalRefundDTO { RefundmentId = r });
            RefusalRefundDTO dto = (RefusalRefundDTO)view.Dto;

            // A reason of only spaces counts as empty. The commit reports failure without an
            // exception, leaves the state at 0 and saves no operation.
            dto.RefuseReason = "  ";
            presenter.OnCommit(dto, true);
            Assert.Null(view.Ex);
            Assert.False(view.Suc);
            Assert.Equal(0, Refund(r).GetInt("refundState"));
            Assert.Equal(0, new Entity("bill_refundOperation").CountByWhere("1=1"));

            dto.RefuseReason = "商品已使用，不支持退款";
            // With a reason and upload, the state becomes 3, the reason is stored on the
            // operation, and the remote refund becomes SELLER_REFUSE_BUYER with the same reason
            // text.
            presenter.OnCommit(dto, true);
            Assert.True(view.Suc);
            Assert.Equal(3, Refund(r).GetInt("refundState"));
            Assert.Equal("商品已使用，不支持退款", new Entity("bill_refundOperation").GetAll().Single().GetString("refuseReason"));
            Assert.Null(Upload(DbUtil.GetIntBySql("select id from sys_uploadTaskDetail where dataOperateCode='refund_refuse'")));
            JObject online = Server.Load("taobao", "refunds").Single();
            Assert.Equal(new[] { "SELLER_REFUSE_BUYER", "商品已使用，不支持退款" }, new[] { (string)online["status"], (string)online["refuseReason"] });
        }

        [Fact]
        public void Message_SavedLocally_ThenSentWithUpload_IsListedAsSent()
        {
            int a = AddOrder(AddShop(1), "T1", 2);
            int r = AddRefund(a, "T1", "R1", 0);
            OperationView view = new OperationView();
            RefundMessagePresenter presenter = new RefundMessagePresenter(view);

            // An empty message is refused even when upload is asked for.
            presenter.OnCommit(new RefundMessageDTO { RefundmentId = r, Message = "" }, true);
            Assert.False(view.Suc);
            // Saved locally only. OnLoad then gives the pending message back in dto.Message, while
            // the Messages table of sent messages is still empty.
            presenter.OnCommit(new RefundMessageDTO { RefundmentId = r, Message = "请提供照片" }, false);
            presenter.OnLoad(new RefundMessageDTO { RefundmentId = r });
            RefundMessageDTO dto = (RefundMessageDTO)view.Dto;
            Assert.Equal("请提供照片", dto.Message);
            Assert.Equal(0, dto.Messages.Rows.Count);
            // Committing the loaded DTO with upload moves the message to the sent list. It leaves
            // no pending operation, creates one refund_message upload task and does not change
            // refundState.
            presenter.OnCommit(dto, true);
            presenter.OnLoad(new RefundMessageDTO { RefundmentId = r });

            Assert.Equal(new object[] { "请提供照片" }, ((RefundMessageDTO)view.Dto).Messages.Rows.Cast<DataRow>().Select(m => m["message"]));
            Assert.Equal(0, Pending(r));
            Assert.Equal(1, UploadTasks("refund_message"));
            Assert.Equal(0, Refund(r).GetInt("refundState"));
        }

        [Fact]
        public void OrderDownload_TakesTheOrdersRefundsWithTheirProducts()
        {
            int shopId = AddShop(1);
            // Order T7 has two items, while the refund below names only 连衣裙. The download must
            // therefore link that one product to the refund.
            PlatformApi.Post("Taobao", "orders", new { id = "T7", sellerId = "seller1", status = "WAIT_BUYER_CONFIRM_GOODS", buyerNick = "小王",
                items = new[] { new { productName = "连衣裙", price = 30m, nums = 1 }, new { productName = "腰带", price = 20m, nums = 1 } } });
            PlatformApi.Post("Taobao", "refunds", new { id = "R7", sellerId = "seller1", tid = "T7", status = "WAIT_SELLER_AGREE", goodsStatus = "BUYER_RECEIVED",
                refundFee = 30m, reason = "颜色不对", items = new[] { "连衣裙" } });
            // SaveDownLoadTask gives null when the task is saved. Content type 2 is the kind of
            // task that the runner turns into the local refund rows checked below.
            Assert.Null(new NetShop.Client.Controller.DownloadTaskController().SaveDownLoadTask(new[] { new NetShop.Client.DTO.DownloadTaskDTO { ShopId = shopId, ContentType = 2 } }));

            // Runs the waiting download tasks before the assertions read the tables.
            DownloadTaskRunner.RunWaitingTasks();

            Entity refund = new Entity("bill_refundment").GetAll().Single();
            // The download maps WAIT_SELLER_AGREE to refundState 0 and BUYER_RECEIVED to
            // goodsStatus 1. It copies the fee of 30 and the reason, and keys the refund to order
            // code T7.
            Assert.Equal(new object[] { "T7", 0, 1, 30m, "颜色不对" },
                new object[] { refund.GetString("orderCode"), refund.GetInt("refundState"), refund.GetInt("goodsStatus"), refund.GetDecimal("refundFee"), refund.GetString("reason") });
            DetailView view = new DetailView();
            new RefundDetailPresenter(view).BindRefundProductsByRefundmentId(refund.GetInt("id"));
            Assert.Equal(new object[] { "连衣裙" }, view.Products.Rows.Cast<DataRow>().Select(p => p["productName"]));
        }
    }
}
