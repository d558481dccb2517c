/*
 * Loads the chosen orders once at construction, skipping ids that find no row, and turns them into
 * courier labels or delivery notes on demand. Both kinds go through PerShop, which groups orders
 * by shop, hands each shop's orders and default sender address to a controller table builder, and
 * merges the tables; in combined mode Groups first splits a shop's orders by receiver. The merged
 * table goes to the grid and, through a print document, to the preview. Print prints the previewed
 * document and, when it holds labels, marks every loaded order as courier-bill printed. The copies
 * count is read from and written to user config.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The courier labels and delivery notes of the chosen orders, combined (one per receiver of a
    /// shop) or split (one per order), shown as a table and as a print preview. The sender is the
    /// shop's default delivery address.
    /// </summary>
    public class DeliveryAndLogisticsPrintForm : Form
    {
        private readonly DeliveryAndLogisticsPrintController controller = new DeliveryAndLogisticsPrintController();
        private readonly DeliveryTmpController deliveryTmpController = new DeliveryTmpController();
        private readonly OrderListController orderListController = new OrderListController();
        private readonly ComboBox cboTemplate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboDeliveryTmp = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly RadioButton rbCombine = new RadioButton { Text = "合并打印", AutoSize = true, Checked = true };
        private readonly RadioButton rbSplit = new RadioButton { Text = "分开打印", AutoSize = true };
        private readonly NumericUpDown numCopies = new NumericUpDown { Minimum = 1, Maximum = 4, Width = 45 };
        private readonly Label lblSender = new Label { Dock = DockStyle.Top, Height = 22 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly PrintPreviewControl preview = new PrintPreviewControl { Dock = DockStyle.Fill, Zoom = 0.5 };
        /// <summary>
        /// Only orders found at construction; the title's count can be smaller than the number of
        /// ids passed in.
        /// </summary>
        private readonly List<Entity> orders;

        public DeliveryAndLogisticsPrintForm(IEnumerable<int> orderIds)
        {
            // Ids for which FindByKey returns null are dropped here.
            orders = orderIds.Select(id => new Entity("bill_order").FindByKey(id)).Where(o => o != null).ToList();
            Text = "打印快递单和发货单（" + orders.Count + " 个订单）";
            Width = 1000;
            Height = 700;
            StartPosition = FormStartPosition.CenterParent;
            Button btnLabels = new Button { Text = "预览快递单", AutoSize = true };
            Button btnNotes = new Button { Text = "预览发货单", AutoSize = true };
            btnLabels.Click += (s, e) => ShowPreview(Labels());
            btnNotes.Click += (s, e) => ShowPreview(Notes());
            // Every change is written at once to the user config, including the change made when
            // OnFormLoad sets the saved value.
            numCopies.ValueChanged += (s, e) => controller.SetUserConfig("AppConfig", "Logistics", "PrintCopies", numCopies.Value.ToString());
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "快递单模板", AutoSize = true }, cboTemplate, rbCombine, rbSplit, btnLabels,
                new Label { Text = "发货单模板", AutoSize = true }, cboDeliveryTmp, new Label { Text = "联数", AutoSize = true }, numCopies, btnNotes, U.NewButton("打印", Print) });
            Controls.Add(U.NewSplit(this, Orientation.Horizontal, 200, grid, preview));
            Controls.Add(lblSender);
            Controls.Add(top);
            Load += (s, e) => OnFormLoad();
        }

        private void OnFormLoad()
        {
            cboTemplate.DisplayMember = "Name";
            cboTemplate.DataSource = controller.GetShowLogisticsTemplate();
            cboDeliveryTmp.DisplayMember = "Name";
            // Only system templates flagged IsShow are offered for delivery notes.
            cboDeliveryTmp.DataSource = deliveryTmpController.GetSystemTmpList(null).Where(t => t.IsShow).ToList();
            // Defaults to "1" when unset, then clamped into 1 to 4 because the control throws on
            // out-of-range values; a saved 7 becomes 4.
            numCopies.Value = Math.Max(1, Math.Min(4, DataConvert.ToInt(controller.GetUserConfig("AppConfig", "Logistics", "PrintCopies", "1"))));
            // One sender entry per distinct shop among the orders, joined by four spaces.
            lblSender.Text = string.Join("    ", orders.Select(o => o.GetInt("shopId")).Distinct().Select(shopId =>
            {
                DeliveryAddressDTO a = controller.GetDefaultDeliveryAddressDto(shopId);
                string shop = controller.GetShopEntityByShopId(shopId).GetString("name");
                return shop + " 发货人：" + (a == null ? "未设置发货地址" : a.Contact + " " + a.Address + a.StreetAddress);
            }));
        }

        /// <summary>
        /// The orders of a shop by receiver: the orders one combined label or note carries.
        /// </summary>
        private static Dictionary<string, List<Entity>> Groups(IEnumerable<Entity> shopOrders)
        {
            // The key joins receiver name, district, street address and mobile with "|", so orders
            // share a combined label or note only if all four match exactly; the same name and
            // address with another mobile gives a second group.
            return shopOrders.GroupBy(o => o.GetString("receiverName") + "|" + o.GetString("receiverDistrict") + "|" + o.GetString("receiverStreetAddress") + "|" + o.GetString("receiverMobile"))
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// The table built for each shop of the orders, one after the other.
        /// </summary>
        private DataTable PerShop(Func<int, List<Entity>, DeliveryAddressDTO, DataTable> build)
        {
            // The first shop's table becomes the result and later shops' tables are merged into
            // it; DataTable.Merge appends rows, but where a primary key exists rows with an equal
            // key are combined.
            DataTable all = null;
            foreach (IGrouping<int, Entity> shop in orders.GroupBy(o => o.GetInt("shopId")))
            {
                DataTable dt = build(shop.Key, shop.ToList(), controller.GetDefaultDeliveryAddressDto(shop.Key));
                if (all == null) all = dt;
                else all.Merge(dt);
            }
            // With no orders the loop never runs, and an empty table is returned instead of null.
            return all ?? new DataTable();
        }

        private PrintDocument Labels()
        {
            // No template chosen gives a message and a null document, which ShowPreview ignores.
            LogisticsTemplateDTO template = cboTemplate.SelectedItem as LogisticsTemplateDTO;
            if (template == null)
            {
                MessageBox.Show(this, "请先选择快递单模板");
                return null;
            }
            // The combine or split choice is read when the table is built, so changing it needs a
            // new preview.
            DataTable dt = PerShop((shopId, shopOrders, sender) => rbCombine.Checked
                ? controller.GetCombimeLogisticsPrintDatatable(Groups(shopOrders), template, sender)
                : controller.GetSplitLogisticsPrintDatatable(shopOrders, template, sender));
            grid.DataSource = dt;
            // The label document gets the table, the template's static items looked up by its
            // LogisticsId, and the template's width and height.
            return new LabelPrintDocument(dt, controller.GetTemplateStaticInfos(template.LogisticsId), template.Width, template.Height);
        }

        private PrintDocument Notes()
        {
            DeliveryTemplateDTO template = cboDeliveryTmp.SelectedItem as DeliveryTemplateDTO;
            if (template == null)
            {
                MessageBox.Show(this, "请先选择发货单模板");
                return null;
            }
            DataTable dt = PerShop((shopId, shopOrders, sender) =>
            {
                Entity shop = controller.GetShopEntityByShopId(shopId);
                return rbCombine.Checked
                    ? controller.GetCombineDeliveryPrintDatatable(Groups(shopOrders), shop, sender)
                    : controller.GetSplitDeliveryPrintDatatable(shopOrders, shop, sender);
            });
            grid.DataSource = dt;
            // The template's column keys are comma separated; empty entries are dropped, so
            // "rowNumber,,nums" gives two columns and a null value gives none.
            string[] columns = (template.ColumnNames ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return DeliveryNoteColumns.Document(dt, columns);
        }

        /// <summary>
        /// Prints what the preview shows; printed courier labels mark their orders courier-bill printed.
        /// </summary>
        private void Print()
        {
            // Orders are marked only when printing reports success and the preview holds labels;
            // printing delivery notes marks nothing. All loaded orders are marked, their ids
            // joined by commas.
            if (U.Print(this, preview.Document) && preview.Document is LabelPrintDocument)
            {
                orderListController.ModifyIsDeliveryPrint(string.Join(",", orders.Select(o => o.GetInt("id"))));
            }
        }

        private void ShowPreview(PrintDocument document)
        {
            // A null document, from a missing template, leaves the current preview as it is.
            if (document == null) return;
            preview.Document = document;
            preview.InvalidatePreview();
        }
    }
}
