/*
 * Creates courier bills through LogisiticsBillAddPresenter, with a LogisticsBillFields panel
 * holding the shop, courier and receiver inputs. On Load the presenter fills the panel's lists via
 * AfterOnLoad; the add button builds one DTO from the panel, and the order button builds one DTO
 * for each order picked in ChooseOrderBillForm. Each add reports through AfterAddNewBill, which
 * appends one line to the result box, so results from a batch stack up in order.
 */
using System;
using System.Data;
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// Adds courier bills: one for each order chosen (its receiver and courier), or one filled in
    /// by hand for a shop.
    /// </summary>
    public class LogisiticsBillAddForm : Form, ILogisiticsBillAddView
    {
        private readonly LogisiticsBillAddPresenter presenter;
        private readonly LogisticsBillFields fields = new LogisticsBillFields();
        private readonly TextBox txtResult = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public LogisiticsBillAddForm()
        {
            presenter = new LogisiticsBillAddPresenter(this);
            Text = "新建快递单";
            Width = 720;
            Height = 380;
            StartPosition = FormStartPosition.CenterParent;
            Button btnOrders = new Button { Text = "为订单添加…", AutoSize = true };
            Button btnAdd = new Button { Text = "添加", AutoSize = true };
            btnOrders.Click += (s, e) => AddForOrders();
            // Fill is given a DTO whose company name is already set, and the DTO it returns is
            // what gets added.
            btnAdd.Click += (s, e) => presenter.AddNewLogisticsBill(fields.Fill(new LogisiticsBillDetailDTO { LogisticsCompany = fields.CompanyName }));
            Controls.Add(txtResult);
            Controls.Add(fields.NewPanel(150, btnOrders, btnAdd));
            Load += (s, e) => presenter.OnLoad();
        }

        public void AfterOnLoad(DataSet ds, Exception ex)
        {
            fields.ShowLists(this, ds, ex, "（订单的快递公司）");
        }

        /// <summary>
        /// A bill for each order chosen, with the courier company chosen here (else the order's).
        /// </summary>
        private void AddForOrders()
        {
            using (ChooseOrderBillForm f = new ChooseOrderBillForm())
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                // Read once before the loop, so every order in this batch gets the same company;
                // with no company chosen (id 0 or less) the name is left null.
                int companyId = fields.CompanyId;
                foreach (int orderId in f.SelectedOrderIds)
                {
                    presenter.AddNewLogisticsBill(new LogisiticsBillDetailDTO
                    {
                        OrderId = orderId,
                        ShipCompanyId = companyId,
                        LogisticsCompany = companyId > 0 ? fields.CompanyName : null
                    });
                }
            }
        }

        public void AfterAddNewBill(bool addbill, string addbillErrorMsg)
        {
            // Appended, never replaced, so earlier results stay visible.
            txtResult.AppendText((addbill ? "已添加快递单" : "未添加：" + addbillErrorMsg) + Environment.NewLine);
        }
    }
}
