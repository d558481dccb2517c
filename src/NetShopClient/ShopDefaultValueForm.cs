/*
 * Edits one shop's default values in a dialog that ShopForm opens with its own controller, the
 * shop id and the platform id. The constructor lays out one labelled row per value and wires three
 * events: Load runs LoadValues, the province list's change refills the city list, and the Save
 * button runs Save. LoadValues fills the three lists first and only then applies the stored
 * ShopDefaultValueDTO, because a stored choice can only be selected once its list holds items.
 * Save builds a fresh DTO from the controls and closes the dialog only when the controller reports
 * success.
 */
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// A shop's default values: where its goods are, its freight way, template and fees.
    /// </summary>
    public class ShopDefaultValueForm : Form
    {
        /// <summary>
        /// Kept from the constructor: shopId keys the load, the save and the freight template list,
        /// and sysId keys the address and enum lists.
        /// </summary>
        private readonly ShopController controller;
        private readonly int shopId;
        private readonly int sysId;
        private readonly ComboBox cboProvince = U.NewList();
        private readonly ComboBox cboCity = U.NewList();
        private readonly ComboBox cboShipWay = U.NewList();
        private readonly CheckBox chkUseTpl = new CheckBox { Text = "使用运费模板", AutoSize = true };
        private readonly ComboBox cboShipTpl = U.NewList();
        private readonly TextBox txtSlow = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtFast = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtEms = new TextBox { Dock = DockStyle.Fill };

        public ShopDefaultValueForm(ShopController controller, int shopId, int sysId)
        {
            this.controller = controller;
            this.shopId = shopId;
            this.sysId = sysId;
            Text = "店铺默认值";
            Width = 420;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            // The first column sizes itself to the widest label, and the second takes all the
            // remaining width.
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            U.AddRow(panel, "所在省份", cboProvince, AnchorStyles.Left);
            U.AddRow(panel, "所在城市", cboCity, AnchorStyles.Left);
            U.AddRow(panel, "运费方式", cboShipWay, AnchorStyles.Left);
            // An empty label keeps the checkbox in the value column, under the other inputs.
            U.AddRow(panel, "", chkUseTpl, AnchorStyles.Left);
            U.AddRow(panel, "运费模板", cboShipTpl, AnchorStyles.Left);
            U.AddRow(panel, "平邮", txtSlow, AnchorStyles.Left);
            U.AddRow(panel, "快递", txtFast, AnchorStyles.Left);
            U.AddRow(panel, "EMS", txtEms, AnchorStyles.Left);
            Button btnSave = new Button { Text = "保存" };
            btnSave.Click += (s, e) => Save();
            // Placed after the eight U.AddRow calls, in the value column.
            panel.Controls.Add(btnSave, 1, 8);
            Controls.Add(panel);
            // Each change re-queries cities by the province's displayed text. Setting the province
            // in LoadValues can raise this event too, which refills the cities before the stored
            // city is selected.
            cboProvince.SelectedIndexChanged += (s, e) => U.Bind(cboCity, controller.GetAddrDt(cboProvince.Text, sysId), "district", "district");
            Load += (s, e) => LoadValues();
        }

        /// <summary>
        /// The order is fixed: province before city, because choosing a province replaces the city
        /// list. If no defaults are stored (a null DTO), the lists stay filled but nothing is
        /// selected from the store.
        /// </summary>
        private void LoadValues()
        {
            U.Bind(cboProvince, controller.GetAddrDt("", sysId), "district", "district");
            U.Bind(cboShipWay, controller.GetDtValueAndNameOfSysEnum(sysId, "yflx"), "name", "value");
            U.Bind(cboShipTpl, controller.OnGetShipTpl(shopId), "name", "id");
            ShopDefaultValueDTO dto = controller.OnLoadShopDefaultValue(shopId);
            if (dto == null) return;
            // A null province is passed as an empty string rather than null.
            cboProvince.SelectedValue = dto.province ?? "";
            cboCity.SelectedValue = dto.city ?? "";
            cboShipWay.SelectedValue = dto.shipWay.ToString();
            // Reads the text "true" or "false" that Save writes into useShipTpl.
            chkUseTpl.Checked = DataConvert.ToBoolean(dto.useShipTpl);
            // Without a stored template id, the template list keeps whatever selection it already
            // has.
            if (dto.shipTplId != null) cboShipTpl.SelectedValue = dto.shipTplId.Value;
            txtSlow.Text = DataConvert.ToString(dto.shipSlow);
            txtFast.Text = DataConvert.ToString(dto.shipFast);
            txtEms.Text = DataConvert.ToString(dto.shipEMS);
        }

        /// <summary>
        /// Gives null (no fee) for an empty or all-space box. For example, "   " gives null, while
        /// " 8 " is passed untrimmed to DataConvert.ToDecimal.
        /// </summary>
        private static decimal? Fee(TextBox box)
        {
            return box.Text.Trim().Length == 0 ? (decimal?)null : DataConvert.ToDecimal(box.Text);
        }

        private void Save()
        {
            // Each name is saved twice (province and provinceName, city and cityName) from the
            // same text, since both lists are bound with "district" as display and value column.
            // shipTplId is null when no template is selected, and useShipTpl is stored as text.
            ShopDefaultValueDTO dto = new ShopDefaultValueDTO
            {
                ShopId = shopId,
                province = cboProvince.Text,
                provinceName = cboProvince.Text,
                city = cboCity.Text,
                cityName = cboCity.Text,
                shipWay = DataConvert.ToInt(cboShipWay.SelectedValue),
                shipWayName = cboShipWay.Text,
                useShipTpl = chkUseTpl.Checked ? "true" : "false",
                shipTplId = cboShipTpl.SelectedValue == null ? (int?)null : DataConvert.ToInt(cboShipTpl.SelectedValue),
                shipSlow = Fee(txtSlow),
                shipFast = Fee(txtFast),
                shipEMS = Fee(txtEms)
            };
            // On a false result the dialog stays open with the user's input intact.
            if (controller.OnSaveShopDefaultValue(dto)) Close();
        }
    }
}
