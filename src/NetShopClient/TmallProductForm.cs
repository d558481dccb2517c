/*
 * Uploads chosen products of a shop to Tmall. The shop list is filled on Load through U.LoadShops
 * with platform 1, and choosing a shop or pressing Query runs ProductListController's "GetPrdInfo"
 * for up to 1000 products. Upload sends the selected grid ids to TmallProductControl's
 * "UpLoadTmallProduct", shows the returned text and queries again. Both calls go through U.Run,
 * and a null result leaves the grid and text as they were.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.Controller.Tmall;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Uploads the chosen products of a Taobao (Tmall) shop to Tmall.
    /// </summary>
    public class TmallProductForm : Form
    {
        private readonly TmallProductControl controller = new TmallProductControl();
        private readonly ProductListController listController = new ProductListController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly DataGridView grid = U.NewGrid();
        private readonly TextBox txtResult = new TextBox { Dock = DockStyle.Bottom, Multiline = true, ReadOnly = true, Height = 100, ScrollBars = ScrollBars.Vertical };

        public TmallProductForm()
        {
            Text = "上传商品到天猫";
            Width = 900;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(U.NewButton("查询", ShowList));
            top.Controls.Add(U.NewButton("上传到天猫", Upload));
            Controls.Add(grid);
            Controls.Add(txtResult);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) => ShowList();
            Load += (s, e) => U.LoadShops(controller, 1, cboShop);
        }

        private void ShowList()
        {
            // No query runs while U.SelectedId reports 0 for the shop list.
            if (U.SelectedId(cboShop) == 0) return;
            // One query with PageSize 1000; the grid shows only the first result list.
            NetShop.Common.ExcResult r = U.Run(this, listController, "GetPrdInfo", "查询商品", new ProductListQuery { ShopId = U.SelectedId(cboShop), PageSize = 1000 });
            if (r != null) grid.DataSource = r.ResultList[0];
        }

        private void Upload()
        {
            List<int> ids = U.SelectedIds(grid);
            // With no selected rows nothing is uploaded.
            if (ids.Count == 0) return;
            NetShop.Common.ExcResult r = U.Run(this, controller, "UpLoadTmallProduct", "上传到天猫", ids);
            if (r == null) return;
            // The first result is shown as text. The list is then queried again so it reflects the
            // upload.
            txtResult.Text = (string)r.ResultList[0];
            ShowList();
        }
    }
}
