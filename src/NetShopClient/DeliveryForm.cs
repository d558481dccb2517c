/*
 * Works in one of two modes, chosen by the number of orders passed in. For one order it is the
 * view of DeliveryProductPresenter: the constructor calls OnLoad, the presenter answers through
 * AfterLoad, which stores dto and fills the grid and combos, and Send copies the inputs into that
 * dto for OnCommmit, whose outcome comes back through AfterCommit and UploadData. For several
 * orders LoadBatch fills the combos from the controller, takes the sender address of the first
 * order's shop and builds a table where only the seller message can be edited. Send then passes
 * the order codes and messages, with one shared logistics setting, to SaveDelivery.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Sends orders: one order through DeliveryProductPresenter (its products, courier, waybill
    /// number, expected arrival), several at once with one setting through
    /// OrderBatchPostPrdController, each with the waybill number filled in before.
    /// </summary>
    public class DeliveryForm : Form, IDeliveryProductView
    {
        private readonly OrderBatchPostPrdController controller = new OrderBatchPostPrdController();
        private readonly DeliveryProductPresenter presenter;
        private readonly ComboBox cboCompany = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly ComboBox cboArrive = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
        private readonly TextBox txtNo = new TextBox { Width = 140 };
        private readonly TextBox txtMessage = new TextBox { Width = 200 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "上传到网店", AutoSize = true, Checked = true };
        private readonly Label lblInfo = new Label { Dock = DockStyle.Top, Height = 44 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        /// <summary>
        /// Exactly one row selects single-order mode; dto is used only there, batch and
        /// deliveryAddressId only in batch mode.
        /// </summary>
        private readonly List<DataRow> orders;
        /// <summary>
        /// Set only by AfterLoad; single-order Send writes the user's inputs into it.
        /// </summary>
        private DeliveryProductDTO dto;
        private DataTable batch;
        private int deliveryAddressId;

        public DeliveryForm(List<DataRow> orders)
        {
            this.orders = orders;
            presenter = new DeliveryProductPresenter(this);
            Text = orders.Count == 1 ? "发货 " + orders[0]["orderCode"] : "批量发货 " + orders.Count + " 个订单";
            Width = 820;
            Height = 440;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSend = new Button { Text = "发货", AutoSize = true };
            btnSend.Click += (s, e) => Send();
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "物流公司", AutoSize = true }, cboCompany, cboType });
            // Waybill number, arrival time and seller message inputs exist only for one order; in
            // batch mode the numbers come from the orders and messages are edited in the grid.
            if (orders.Count == 1)
            {
                bottom.Controls.AddRange(new Control[] { new Label { Text = "运单号", AutoSize = true }, txtNo, new Label { Text = "预计送达", AutoSize = true }, cboArrive,
                    new Label { Text = "卖家留言", AutoSize = true }, txtMessage });
            }
            bottom.Controls.AddRange(new Control[] { chkUpload, btnSend });
            Controls.Add(grid);
            Controls.Add(lblInfo);
            Controls.Add(bottom);
            // One order is loaded by its id through the presenter, which reports back through
            // AfterLoad; several orders are loaded directly.
            if (orders.Count == 1) presenter.OnLoad(new DeliveryProductDTO { OrderId = DataConvert.ToInt(orders[0]["id"]) });
            else LoadBatch();
        }

        private void LoadBatch()
        {
            U.Bind(cboCompany, controller.GetSelfCreateLogistics(), "name", "id");
            DataTable types = new DataTable();
            types.Columns.Add("value", typeof(int));
            types.Columns.Add("name", typeof(string));
            // One row per entry of LogisticsTypeDictionary, its enum key stored as an int so
            // SelectedValue can be set from an int.
            foreach (KeyValuePair<LogisticsTypeEnum, string> t in LogisticsTypeDictionary.Instance) types.Rows.Add((int)t.Key, t.Value);
            U.Bind(cboType, types, "name", "value");
            cboType.SelectedValue = (int)LogisticsTypeEnum.Express;
            // The address of the first order's shop is used as the sender for every order in the
            // batch.
            Entity address = controller.GetBillDeliveryAddress(DataConvert.ToInt(orders[0]["shopId"]));
            // No address found gives 0, passed as the batch's DeliveryAddressId.
            deliveryAddressId = address == null ? 0 : address.GetInt("id");
            lblInfo.Text = "发货地址：" + controller.GetDetailAddressInfo(deliveryAddressId) + Environment.NewLine + "运单号请先在订单列表中“填写运单号”";
            batch = new DataTable();
            foreach (string c in new[] { "订单编号", "买家", "运单号", "卖家留言" }) batch.Columns.Add(c);
            foreach (DataRow o in orders) batch.Rows.Add(o["orderCode"], o["buyerNick"], o["logisticsNo"], o["sellerMessage"]);
            // The code, buyer and waybill columns are locked, leaving only the seller message,
            // column 3, editable.
            batch.Columns[0].ReadOnly = batch.Columns[1].ReadOnly = batch.Columns[2].ReadOnly = true;
            grid.DataSource = batch;
        }

        private void Send()
        {
            if (orders.Count == 1)
            {
                dto.ShipCompanyId = DataConvert.ToInt(cboCompany.SelectedValue);
                dto.LogisticsCompany = cboCompany.Text;
                dto.LogisticsType = DataConvert.ToInt(cboType.SelectedValue);
                dto.LogisticsNo = txtNo.Text.Trim();
                dto.ExpectedArriveTime = DataConvert.ToString(cboArrive.SelectedValue);
                dto.SellerMessage = txtMessage.Text;
                dto.IsUpload = chkUpload.Checked;
                presenter.OnCommmit(dto);
                return;
            }
            // EndEdit commits a message cell still in edit mode so its text is in batch before the
            // rows are read.
            grid.EndEdit();
            BatchLogisticsUclDTO logistics = new BatchLogisticsUclDTO
            {
                ShipCompanyId = DataConvert.ToInt(cboCompany.SelectedValue),
                LogisticsCompany = cboCompany.Text,
                LogisticsType = DataConvert.ToInt(cboType.SelectedValue),
                DeliveryAddressId = deliveryAddressId,
                IsUpload = chkUpload.Checked
            };
            string orderIds = null;
            try
            {
                // Two lists in row order, codes from column 0 and messages from column 3, so
                // position i of one belongs to position i of the other.
                controller.SaveDelivery(batch.Rows.Cast<DataRow>().Select(r => DataConvert.ToString(r[0])).ToList(),
                    batch.Rows.Cast<DataRow>().Select(r => DataConvert.ToString(r[3])).ToList(), logistics, ref orderIds);
            }
            catch (Exception ex)
            {
                controller.WriteLog(ex, "批量发货失败");
                MessageBox.Show(this, "发货失败：" + ex.Message);
                return;
            }
            // The count is the number of comma-separated ids returned; "12,15,18" reports 3
            // orders.
            MessageBox.Show(this, "已发货 " + orderIds.Split(',').Length + " 个订单" + (chkUpload.Checked ? "，并加入上传任务" : ""));
            Close();
        }

        public void AfterLoad(DeliveryProductDTO dto, DataTable dtProduct, DataTable dtArriveTime, DataTable dtCompany, DataTable dtLogisticsType)
        {
            this.dto = dto;
            lblInfo.Text = "收货人：" + dto.ReceiverInfo + Environment.NewLine + "发货地址：" + dto.DeliveryAddress;
            grid.DataSource = dtProduct;
            grid.ReadOnly = true;
            U.Bind(cboArrive, dtArriveTime, "name", "value");
            U.Bind(cboCompany, dtCompany, "name", "id");
            U.Bind(cboType, dtLogisticsType, "name", "value");
            // The company is selected only when the order already has a positive company id;
            // otherwise the combo keeps its selection from binding.
            if (dto.ShipCompanyId > 0) cboCompany.SelectedValue = dto.ShipCompanyId;
            cboType.SelectedValue = dto.LogisticsType;
            txtNo.Text = dto.LogisticsNo;
            txtMessage.Text = dto.SellerMessage;
        }

        public void UploadData(DeliveryProductDTO dto, string sectionGroup, string section, string key)
        {
            // Nothing is shown unless upload was chosen; answering Yes stores "true" under the
            // section and key the presenter passed in.
            if (!dto.IsUpload) return;
            if (MessageBox.Show(this, "发货信息已加入上传任务，请在上传任务中上传到网店。" + Environment.NewLine + "以后不再提示？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                presenter.SetUserConfig(sectionGroup, section, key, "true");
            }
        }

        /// <summary>
        /// On failure the form stays open so the user can change the inputs and send again.
        /// </summary>
        public void AfterCommit(Exception ex)
        {
            if (ex != null)
            {
                MessageBox.Show(this, "发货失败：" + ex.Message);
                return;
            }
            MessageBox.Show(this, "已发货");
            Close();
        }
    }
}
