/*
 * Manages a shop's sync-download records: opening, closing and refreshing them, deleting expired
 * ones, and listing and confirming the deletions reported by the platform. The shop and state
 * lists both trigger Reload, which queries by shop and state and adds a readable state name to
 * each row. The content list does not reload the grid; it only sets the ContentType the buttons
 * send. Most buttons go through Run, which shows any exception's message and then always reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShopEngine;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// A shop's sync downloads: open, close and refresh them, delete the expired ones, and
    /// confirm the deletions the platform reports.
    /// </summary>
    public class SynchDataForm : Form
    {
        private readonly SynchDataController controller = new SynchDataController();
        private readonly ComboBox cboShop = List();
        private readonly ComboBox cboContent = List();
        private readonly ComboBox cboState = List();
        private readonly DataGridView gridData = U.NewGrid();
        private readonly DataGridView gridDelete = U.NewGrid();

        public SynchDataForm()
        {
            Text = "同步数据";
            Width = 860;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            cboContent.Items.AddRange(new object[] { "商品", "订单" });
            cboContent.SelectedIndex = 0;
            // Items 0 to 2 are added in order, so the state list's SelectedIndex equals the state
            // number Reload queries by. The default is 1.
            for (int state = 0; state <= 2; state++) cboState.Items.Add(controller.GetSynchStateName(state));
            cboState.SelectedIndex = 1;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "内容", AutoSize = true }, cboContent, new Label { Text = "状态", AutoSize = true }, cboState });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            U.AddButton(buttons, "开启同步", () => Open());
            U.AddButton(buttons, "关闭同步", () => CloseSynch(SelectedIds()));
            U.AddButton(buttons, "刷新状态", () => Run(() => controller.UpdateSynchState()));
            U.AddButton(buttons, "删除过期记录", () => Run(() => controller.DeleteExpiredData(SelectedIds(), ShopId, ContentType)));
            // The result goes to the lower grid, and Run then reloads the upper one.
            U.AddButton(buttons, "查看平台删除", () => Run(() => gridDelete.DataSource = controller.GetSynchDeleteData(ShopId, ContentType)));
            // Shows the count that SetSynchDeleteOK returns.
            U.AddButton(buttons, "确认平台删除", () => Run(() => MessageBox.Show(this, "已确认 " + controller.SetSynchDeleteOK(ShopId, ContentType) + " 条")));
            // The lower grid docks to the bottom, and the upper grid is added first so it fills
            // what the docked controls leave.
            gridDelete.Dock = DockStyle.Bottom;
            gridDelete.Height = 160;
            Controls.Add(gridData);
            Controls.Add(gridDelete);
            Controls.Add(buttons);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) => Reload();
            cboState.SelectedIndexChanged += (s, e) => Reload();
            Load += (s, e) =>
            {
                // Binding the shop list can raise SelectedIndexChanged and so Reload, which
                // returns early while ShopId is 0.
                U.Bind(cboShop, controller.GetAllShopInfo(), "name", "id");
            };
        }

        private static ComboBox List()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
        }

        private int ShopId
        {
            get { return DataConvert.ToInt(cboShop.SelectedValue); }
        }

        private int ContentType
        {
            // Index 0 means Product and any other index means OrderInfo, cast to int for the
            // controller.
            get { return (int)(cboContent.SelectedIndex == 0 ? ContentTypeEnum.Product : ContentTypeEnum.OrderInfo); }
        }

        private List<int> SelectedIds()
        {
            // Takes the "id" cell of each selected row, and gives an empty list when none is
            // selected.
            return gridData.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(r.Cells["id"].Value)).ToList();
        }

        private void Reload()
        {
            // Does nothing while no shop is chosen.
            if (ShopId == 0) return;
            DataTable dt = controller.GetShopSynchDataByShopId(ShopId, cboState.SelectedIndex);
            // Adds a stateName column and fills it row by row from each row's state number.
            dt.Columns.Add("stateName");
            foreach (DataRow row in dt.Rows) row["stateName"] = controller.GetSynchStateName(DataConvert.ToInt(row["state"]));
            gridData.DataSource = dt;
            // Only a row the user chose is reused by 开启同步: the grid keeps none chosen on its own.
            gridData.ClearSelection();
        }

        /// <summary>
        /// Catches any exception from the action and shows its message without rethrowing. Reload
        /// runs whether or not the action failed.
        /// </summary>
        private void Run(Action action)
        {
            try { action(); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message); }
            Reload();
        }

        private void Open()
        {
            Entity shop = controller.GetShopEntityByShopId(ShopId);
            if (shop == null) return;
            // Gives 0 when no row is selected, which is the case after every Reload until the user
            // picks a row.
            int dataId = SelectedIds().FirstOrDefault();
            // Amazon shops use their own opening method. A null message means it succeeded.
            string msg = shop.GetInt("sysId") == (int)SysInfoEnum.AMAZON
                ? controller.OpenSynchDownloadAmazon(shop, ContentType, dataId)
                : controller.OpenSynchDownload(shop, ContentType, dataId);
            MessageBox.Show(this, msg ?? "同步下载已开启");
            Reload();
        }

        /// <summary>
        /// Calls CloseSynchDownload once per selected id and shows each non-null message on its
        /// own, then reloads once at the end.
        /// </summary>
        private void CloseSynch(List<int> ids)
        {
            foreach (int id in ids)
            {
                string msg = controller.CloseSynchDownload(id);
                if (msg != null) MessageBox.Show(this, msg);
            }
            Reload();
        }
    }
}
