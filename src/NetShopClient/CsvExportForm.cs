/*
 * Exports a shop's products to one of four file layouts on a BackgroundWorker run by CsvJob.
 * Picking a shop fills the grid with its first 1000 products. The start button calls StartExport,
 * which checks the inputs, picks a write controller by the layout index and hands its ExportData
 * to the job. The controller's messages reach the job's message line through MessageSend, while
 * the job's own progress text is not shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Exports the chosen products of a shop (or all of them) to a CSV file of
    /// Taobao, Taobao assistant 5 or Paipai, the pictures in a folder beside it, or into a package
    /// (a database file with the pictures, zipped), with progress and cancel.
    /// </summary>
    public class CsvExportForm : Form
    {
        private readonly ProductListController listController = new ProductListController();
        private readonly ComboBox cboLayout = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        private readonly CheckBox chkAll = new CheckBox { Text = "导出店铺的全部商品（否则导出选中的商品）", AutoSize = true, Checked = true };
        private readonly TextBox txtFile = new TextBox { Dock = DockStyle.Fill };
        private readonly CsvJob job;

        public CsvExportForm()
        {
            Text = "导出CSV";
            Width = 640;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            // The job is created here because it needs both the form and StartExport. AddTo then
            // places its progress, message and button rows from row 5.
            job = new CsvJob(this, "导出", StartExport);
            cboLayout.Items.AddRange(new object[] { "淘宝", "淘宝助理5", "拍拍", "数据包" });
            cboLayout.SelectedIndex = 0;
            Button btnFile = new Button { Text = "浏览...", AutoSize = true };
            btnFile.Click += (s, e) => ChooseFile();
            cboShop.SelectedIndexChanged += (s, e) => LoadProducts();

            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.Controls.Add(new Label { Text = "文件格式", AutoSize = true }, 0, 0);
            panel.Controls.Add(cboLayout, 1, 0);
            panel.Controls.Add(new Label { Text = "店铺", AutoSize = true }, 0, 1);
            panel.Controls.Add(cboShop, 1, 1);
            panel.Controls.Add(grid, 0, 2);
            panel.SetColumnSpan(grid, 3);
            panel.Controls.Add(chkAll, 1, 3);
            panel.Controls.Add(new Label { Text = "CSV文件", AutoSize = true }, 0, 4);
            panel.Controls.Add(txtFile, 1, 4);
            panel.Controls.Add(btnFile, 2, 4);
            job.AddTo(panel, 5);
            Controls.Add(panel);
            Load += (s, e) =>
            {
                U.Bind(cboShop, listController.GetAllShopInfoContainsLocalShop(), "name", "id");
            };
        }

        private int ShopId
        {
            get { return DataConvert.ToInt(cboShop.SelectedValue); }
        }

        private void LoadProducts()
        {
            // Returns unless SelectedValue is already an int, so no product query runs with a
            // value that is not a shop id.
            if (!(cboShop.SelectedValue is int)) return;
            // Only page 1, with up to 1000 products, is fetched. Selections and the package's
            // all-products case both work from these rows.
            ProductListQuery query = new ProductListQuery { ShopId = ShopId, PageIndex = 1, PageSize = 1000 };
            listController.ExcCode = "GetPrdInfo";
            listController.BeginExc(new object[] { query });
            // ExcResult is read right after BeginExc. On failure the grid is emptied rather than
            // keeping the previous shop's products.
            grid.DataSource = listController.ExcResult.ExcSuc ? listController.ExcResult.ResultList[0] : null;
        }

        private void ChooseFile()
        {
            // The filter does not follow the chosen layout. DefaultExt adds .csv only when the
            // typed name has no extension.
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "CSV文件|*.csv|数据包|*.sszg", DefaultExt = "csv" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) txtFile.Text = dialog.FileName;
            }
        }

        private void StartExport()
        {
            // The name must be non-blank and contain a dot, and ShopId must be non-zero.
            if (txtFile.Text.Trim().Length == 0 || !txtFile.Text.Contains(".") || ShopId == 0)
            {
                MessageBox.Show(this, "请选择店铺和要保存的CSV文件", Text);
                return;
            }
            string[] shopIds = { ShopId.ToString() };
            // With chkAll, null is passed for the product ids. Otherwise the ids of the selected
            // rows are passed, which may be an empty array.
            string[] productIds = chkAll.Checked ? null
                : grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToString(r.Cells["id"].Value)).ToArray();
            CsvWriteController controller;
            switch (cboLayout.SelectedIndex)
            {
                case 1:
                    controller = new Taobao5CsvWriteController(txtFile.Text, shopIds, productIds);
                    break;
                case 2:
                    controller = new PaipaiCsvWriteController(txtFile.Text, shopIds, productIds);
                    break;
                case 3:
                    // The package writer takes product ids rather than shop ids: every grid row
                    // with chkAll, the selected rows otherwise. It therefore covers at most the
                    // 1000 listed products.
                    IEnumerable<DataGridViewRow> rows = chkAll.Checked ? grid.Rows.Cast<DataGridViewRow>() : grid.SelectedRows.Cast<DataGridViewRow>();
                    controller = new SszgWriteController(rows.Select(r => DataConvert.ToString(r.Cells["id"].Value)).ToArray(), txtFile.Text);
                    break;
                default:
                    controller = new TaobaoCsvWriteController(txtFile.Text, shopIds, productIds);
                    break;
            }
            // Messages arrive from the worker thread, and Show posts them to the form with
            // BeginInvoke.
            controller.MessageSend += (s, e) => job.Show(e, true);
            job.Run(controller.ExportData, false);
        }
    }
}
