/*
 * Edits one text field, the remark or the seller message, for a list of orders; the combo box
 * chooses which field. Bind loads the orders for that field into info and copies them into a
 * three-column table that the grid shows. Save writes the third column back into info by row index
 * and runs the controller through a progress form. Save relies on table rows and info entries
 * matching position for position, as Bind creates them together.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.OperateUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Changes the remark or the seller's message of several orders at once.
    /// </summary>
    public class BatchBillEditForm : Form
    {
        private readonly BatchBillEditController controller = new BatchBillEditController();
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox txtValue = new TextBox { Width = 260 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        private readonly List<int> orderIds;
        private IList<EntityCustom> info;
        private DataTable table;

        public BatchBillEditForm(List<int> orderIds)
        {
            this.orderIds = orderIds;
            Text = "批量修改订单";
            Width = 700;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            cboType.Items.AddRange(new object[] { "备注", "卖家留言" });
            Button btnAll = new Button { Text = "全部设为", AutoSize = true };
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            // Only fills the table's third column with the text box value; nothing is stored until
            // 保存 runs Save.
            btnAll.Click += (s, e) => { foreach (DataRow r in table.Rows) r[2] = txtValue.Text; };
            btnSave.Click += (s, e) => Save();
            cboType.SelectedIndexChanged += (s, e) => Bind();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { cboType, btnAll, txtValue, btnSave });
            Controls.Add(grid);
            Controls.Add(top);
            // Setting the index raises SelectedIndexChanged, which runs Bind, so the grid holds
            // the remarks before the form is shown.
            cboType.SelectedIndex = 0;
        }

        private BatchBillEditTypeEnum EditType
        {
            get { return cboType.SelectedIndex == 0 ? BatchBillEditTypeEnum.Remark : BatchBillEditTypeEnum.SellerMessage; }
        }

        private string Column
        {
            // The entity field read in Bind and written in Save; it follows EditType, so loading
            // and saving always use the same field.
            get { return EditType == BatchBillEditTypeEnum.Remark ? "orderRemark" : "sellerMessage"; }
        }

        private void Bind()
        {
            info = controller.GetBatchEditInfo(orderIds, EditType);
            table = new DataTable();
            table.Columns.Add("订单编号", typeof(string));
            table.Columns.Add("买家", typeof(string));
            // The editable column is titled with the combo box text, so its header follows the
            // chosen field; the two columns before it are made read-only.
            table.Columns.Add(cboType.Text, typeof(string));
            table.Columns[0].ReadOnly = table.Columns[1].ReadOnly = true;
            foreach (EntityCustom e in info) table.Rows.Add(e.GetString("orderCode"), e.GetString("buyerNick"), e.GetString(Column));
            grid.DataSource = table;
        }

        private void Save()
        {
            // Commits a cell that is still being edited, so its text is in the table before it is
            // copied back.
            grid.EndEdit();
            for (int i = 0; i < info.Count; i++) info[i][Column] = DataConvert.ToString(table.Rows[i][2]);
            // ExcCode gets the enum name, for example "Remark", and info is the only argument
            // passed; the form closes only when the run reports success, otherwise the error
            // message is shown and edits stay.
            controller.ExcCode = EditType.ToString();
            controller.ExcName = "批量修改订单";
            NetShop.Common.ExcResult result = ProgressForm.Run(this, controller, new object[] { info });
            MessageBox.Show(this, result.ExcSuc ? "保存成功" : result.Ex.Message);
            if (result.ExcSuc) Close();
        }
    }
}
