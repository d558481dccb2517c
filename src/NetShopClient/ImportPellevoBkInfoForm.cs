/*
 * Imports a stock CSV in two steps: ImportPellevoBkInfoService reads the chosen file into three
 * tables, then the controller, given the operation code SaveBkInfo, saves them while ProgressForm
 * runs it. A read failure stops before anything is saved. The closing message takes the total from
 * the rows of the first two tables and the failure count from the first entry of the run's result
 * list.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.Service;

namespace NetShop.Client.View
{
    /// <summary>
    /// Imports a Pellevo maker's stock records (a CSV file with the columns 商家编码, 厂商编码, 仓库名称,
    /// 库存数量 and 待发数量); a seller code imported before is replaced.
    /// </summary>
    public class ImportPellevoBkInfoForm : Form
    {
        private readonly ImportPellevoBkInfoController controller = new ImportPellevoBkInfoController();
        private readonly TextBox txtFile = new TextBox { Dock = DockStyle.Fill };

        public ImportPellevoBkInfoForm()
        {
            Text = "导入备货信息";
            Width = 520;
            Height = 140;
            StartPosition = FormStartPosition.CenterParent;
            Button btnFile = new Button { Text = "浏览...", AutoSize = true };
            Button btnImport = new Button { Text = "导入", AutoSize = true };
            btnFile.Click += (s, e) => ChooseFile();
            btnImport.Click += (s, e) => Import();
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.Controls.Add(new Label { Text = "CSV文件", AutoSize = true }, 0, 0);
            panel.Controls.Add(txtFile, 1, 0);
            panel.Controls.Add(btnFile, 2, 0);
            Button btnClose = new Button { Text = "关闭", AutoSize = true, DialogResult = DialogResult.Cancel };
            CancelButton = btnClose;
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(btnImport);
            buttons.Controls.Add(btnClose);
            panel.Controls.Add(buttons, 1, 1);
            Controls.Add(panel);
        }

        private void ChooseFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "CSV文件|*.csv|所有文件|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) txtFile.Text = dialog.FileName;
            }
        }

        private void Import()
        {
            // Covers both an empty box and a path that no longer exists.
            if (!File.Exists(txtFile.Text))
            {
                MessageBox.Show(this, "请选择要导入的文件", Text);
                return;
            }
            DataTable withoutProduct, withProduct, imported;
            try
            {
                // The three out tables are only used when this call returns; any exception ends
                // the import with its message.
                new ImportPellevoBkInfoService().ReadBkInfoFile(txtFile.Text, out withoutProduct, out withProduct, out imported);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "不能读取文件：" + ex.Message, Text);
                return;
            }
            // The same controller instance serves every import, and its code, name and progress
            // text are set again before each run.
            controller.ExcCode = "SaveBkInfo";
            controller.ExcName = Text;
            controller.ExcText = "正在导入...";
            // The three tables are passed as the run's arguments in this order: without product,
            // with product, imported.
            NetShop.Common.ExcResult r = ProgressForm.Run(this, controller, new object[] { withoutProduct, withProduct, imported });
            // The third table is not counted; for example 30 rows without a product and 70 with
            // one give a total of 100.
            int total = withoutProduct.Rows.Count + withProduct.Rows.Count;
            MessageBox.Show(this, r.ExcSuc ? "共" + total + "条，导入失败" + r.ResultList[0] + "条" : "导入失败：" + (r.Ex == null ? "" : r.Ex.Message), Text);
        }
    }
}
