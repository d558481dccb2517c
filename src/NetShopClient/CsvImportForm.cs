/*
 * Imports a CSV file through one of four parse controllers on a BackgroundWorker run by CsvJob.
 * The form collects the file, the picture folder, the shop the file is read in, the target shop
 * and the delimiter. StartImport checks the file and the shop, NewController picks the controller
 * by the layout index, and its ImportCsvData runs as the job. Progress text from the worker is
 * shown on the message line, and the controller's messages go there too, without product counts.
 */
using System.IO;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Imports a CSV file of products (Taobao, Taobao assistant 5, Paipai) or of Taobao orders into a
    /// shop, with progress and cancel. Products are read in the chosen shop and end in the target
    /// shop (when it is another one, they are moved there).
    /// </summary>
    public class CsvImportForm : Form
    {
        /// <summary>
        /// The order matters because NewController chooses the controller by index into this list:
        /// 0 Taobao, 1 Taobao assistant 5, 2 Paipai, 3 orders.
        /// </summary>
        private static readonly string[] Layouts = { "淘宝商品", "淘宝助理5商品", "拍拍商品", "淘宝订单" };
        private readonly ComboBox cboLayout = U.NewList();
        private readonly TextBox txtFile = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPicPath = new TextBox { Dock = DockStyle.Fill };
        private readonly ComboBox cboShop = U.NewList();
        private readonly ComboBox cboRealShop = U.NewList();
        private readonly ComboBox cboDelimiter = U.NewList();
        private readonly CheckBox chkDefault = new CheckBox { Text = "空白项使用店铺默认值", AutoSize = true };
        private readonly CheckBox chkAllNew = new CheckBox { Text = "全部作为新商品导入", AutoSize = true, Checked = true };
        private readonly CsvJob job;

        public CsvImportForm()
        {
            Text = "导入CSV";
            Width = 560;
            Height = 380;
            StartPosition = FormStartPosition.CenterParent;
            job = new CsvJob(this, "导入", StartImport);
            cboLayout.Items.AddRange(Layouts);
            cboLayout.SelectedIndex = 0;
            cboDelimiter.Items.AddRange(new object[] { "逗号", "制表符" });
            cboDelimiter.SelectedIndex = 0;
            Button btnFile = new Button { Text = "浏览...", AutoSize = true };
            Button btnPic = new Button { Text = "浏览...", AutoSize = true };
            btnFile.Click += (s, e) => ChooseFile();
            btnPic.Click += (s, e) => ChoosePicPath();
            // Both lists hold the same shops, so copying the index makes the target follow the
            // import shop by default. The target can then be changed on its own.
            cboShop.SelectedIndexChanged += (s, e) => cboRealShop.SelectedIndex = cboShop.SelectedIndex;

            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            AddRow(panel, 0, "文件格式", cboLayout, null);
            AddRow(panel, 1, "CSV文件", txtFile, btnFile);
            AddRow(panel, 2, "图片文件夹", txtPicPath, btnPic);
            AddRow(panel, 3, "导入店铺", cboShop, null);
            AddRow(panel, 4, "目标店铺", cboRealShop, null);
            AddRow(panel, 5, "分隔符", cboDelimiter, null);
            panel.Controls.Add(chkDefault, 1, 6);
            panel.Controls.Add(chkAllNew, 1, 7);
            job.AddTo(panel, 8);
            Controls.Add(panel);
            Load += (s, e) =>
            {
                // The target list is bound first, so it already holds the shops whenever cboShop's
                // handler copies its index into it. Setting an index past the end of an empty list
                // would throw.
                Bind(cboRealShop);
                Bind(cboShop);
            };
        }

        private static void AddRow(TableLayoutPanel panel, int row, string label, Control control, Control button)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            panel.Controls.Add(control, 1, row);
            if (button != null)
            {
                panel.Controls.Add(button, 2, row);
            }
        }

        private static void Bind(ComboBox box)
        {
            U.Bind(box, new BaseController().GetAllShopInfoContainsLocalShop(), "name", "id");
        }

        private void ChooseFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "CSV文件|*.csv|所有文件|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                txtFile.Text = dialog.FileName;
                // Suggests the folder named after the file beside it, so D:\data\items.csv gives
                // D:\data\items\. This happens only when no folder is set yet and that folder
                // exists.
                string folder = Path.Combine(Path.GetDirectoryName(dialog.FileName), Path.GetFileNameWithoutExtension(dialog.FileName));
                if (txtPicPath.Text.Length == 0 && Directory.Exists(folder))
                {
                    txtPicPath.Text = folder + Path.DirectorySeparatorChar;
                }
            }
        }

        private void ChoosePicPath()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // As in ChooseFile, a chosen folder gets a trailing separator, while a typed
                    // folder is passed as typed, only trimmed.
                    txtPicPath.Text = dialog.SelectedPath + Path.DirectorySeparatorChar;
                }
            }
        }

        private CsvParseController NewController()
        {
            // Shop ids are read with DataConvert.ToInt. Every controller gets realShopId, the
            // target, before shopId, the import shop.
            int shopId = DataConvert.ToInt(cboShop.SelectedValue);
            int realShopId = DataConvert.ToInt(cboRealShop.SelectedValue);
            // Index 1 (制表符) means tab, and anything else, including no selection, means comma.
            char delimiter = cboDelimiter.SelectedIndex == 1 ? '\t' : ',';
            string picPath = txtPicPath.Text.Trim();
            switch (cboLayout.SelectedIndex)
            {
                case 1:
                    return new Taobao5CsvParseController(realShopId, shopId, txtFile.Text, delimiter, picPath, chkDefault.Checked, chkAllNew.Checked);
                case 2:
                    return new PaipaiCsvParseController(realShopId, shopId, txtFile.Text, delimiter, picPath, chkDefault.Checked, chkAllNew.Checked);
                case 3:
                    // Orders use their own controller, with the same arguments as the product
                    // ones.
                    return new TaobaoOrderCsvPaserController(realShopId, shopId, txtFile.Text, delimiter, picPath, chkDefault.Checked, chkAllNew.Checked);
                default:
                    return new TaobaoCsvParseController(realShopId, shopId, txtFile.Text, delimiter, picPath, chkDefault.Checked, chkAllNew.Checked);
            }
        }

        private void StartImport()
        {
            // Only the file's existence and the import shop are checked; the target shop is taken
            // as selected.
            if (!File.Exists(txtFile.Text) || cboShop.SelectedValue == null)
            {
                MessageBox.Show(this, "请选择要导入的文件和店铺", Text);
                return;
            }
            CsvParseController controller = NewController();
            controller.MessageSend += (s, e) => job.Show(e, false);
            // The checks and the controller are built on the UI thread, and only ImportCsvData
            // runs on the worker.
            job.Run(controller.ImportCsvData, true);
        }
    }
}
