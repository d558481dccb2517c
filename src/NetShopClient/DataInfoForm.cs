/*
 * Shows the download and upload task counts in a label and the shop table in a grid, both taken
 * from one DataInfoController.
 */
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// The user's shops and the figures of their download and upload tasks.
    /// </summary>
    public class DataInfoForm : Form
    {
        public DataInfoForm()
        {
            DataInfoController controller = new DataInfoController();
            Text = "数据信息";
            Width = 600;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            // The counts are read once, while the form is built, and the shop table is fetched
            // later, on Load. Neither is refreshed while the form is open.
            DataInfoDTO info = controller.GetDownAndUploadInfo();
            Label figures = new Label { Dock = DockStyle.Top, Height = 30, Text = "下载任务: " + info.DownloadTaskCount + "    上传任务: " + info.UploadTaskCount };
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            Controls.Add(grid);
            Controls.Add(figures);
            Load += (s, e) => grid.DataSource = controller.GetShopDt();
        }
    }
}
