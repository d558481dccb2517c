/*
 * A dialog that collects one address for a shop and hands it to AddAddressController.Save. The
 * shop list is bound only when the form loads. Choosing a shop asks the controller for that shop's
 * sysId and refills the province list for it. Choosing a province refills the city list from the
 * same controller call, keyed by the province text and the stored sysId. Saving builds a
 * DeliveryAddressDTO from the visible fields and closes the form.
 */
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Adds a delivery or return address to a shop's address library.
    /// </summary>
    public class AddAddressForm : Form
    {
        private readonly AddAddressController controller = new AddAddressController();
        private readonly ComboBox cboShop = U.NewList();
        private readonly ComboBox cboType = U.NewList();
        private readonly ComboBox cboProvince = U.NewList();
        private readonly ComboBox cboCity = U.NewList();
        private readonly TextBox txtContact = Box();
        private readonly TextBox txtStreet = Box();
        private readonly TextBox txtZip = Box();
        private readonly TextBox txtTelephone = Box();
        private readonly TextBox txtMobile = Box();
        private readonly TextBox txtCompany = Box();
        /// <summary>
        /// Set in ShopChanged from the chosen shop and passed to every address lookup. It stays
        /// zero until a shop is chosen, and the province handler reads it again on each change.
        /// </summary>
        private int sysId;

        public AddAddressForm()
        {
            Text = "添加地址";
            Width = 420;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            U.AddRow(panel, "店铺", cboShop, AnchorStyles.Left);
            U.AddRow(panel, "地址类型", cboType, AnchorStyles.Left);
            U.AddRow(panel, "联系人", txtContact, AnchorStyles.Left);
            U.AddRow(panel, "省份", cboProvince, AnchorStyles.Left);
            U.AddRow(panel, "城市", cboCity, AnchorStyles.Left);
            U.AddRow(panel, "街道地址", txtStreet, AnchorStyles.Left);
            U.AddRow(panel, "邮编", txtZip, AnchorStyles.Left);
            U.AddRow(panel, "电话", txtTelephone, AnchorStyles.Left);
            U.AddRow(panel, "手机", txtMobile, AnchorStyles.Left);
            U.AddRow(panel, "公司名称", txtCompany, AnchorStyles.Left);
            Button btnSave = new Button { Text = "保存" };
            btnSave.Click += (s, e) => Save();
            // Row 10 is the first row after the ten labelled rows above (rows 0 to 9). Column 1 is
            // the value column, so the button sits under the inputs.
            panel.Controls.Add(btnSave, 1, 10);
            Controls.Add(panel);
            cboType.Items.AddRange(new object[] { "发货地址", "退货地址" });
            // Save maps index 0 to DeliveryAddressDTO.Delivery and any other index to Return, so
            // the order of these two items matters.
            cboType.SelectedIndex = 0;
            cboShop.SelectedIndexChanged += (s, e) => ShopChanged();
            // ShopChanged passes an empty first argument to fill the provinces. Here the chosen
            // province's text is passed to get that province's cities.
            cboProvince.SelectedIndexChanged += (s, e) => U.Bind(cboCity, controller.GetAddrDt(cboProvince.Text, sysId), "district", "district");
            Load += (s, e) =>
            {
                U.Bind(cboShop, controller.GetShopDt(), "name", "id");
            };
        }

        private static TextBox Box()
        {
            return new TextBox { Dock = DockStyle.Fill };
        }

        private void ShopChanged()
        {
            // With no shop chosen, sysId and the province list are left as they were.
            if (cboShop.SelectedValue == null) return;
            sysId = controller.GetSysId(DataConvert.ToString(cboShop.SelectedValue));
            // With an empty first argument, the controller's table is bound as the province list.
            // Its change event then fills the cities.
            U.Bind(cboProvince, controller.GetAddrDt("", sysId), "district", "district");
        }

        private void Save()
        {
            // Without a chosen shop nothing is saved and the form stays open.
            if (cboShop.SelectedValue == null) return;
            controller.Save(new DeliveryAddressDTO
            {
                ShopId = DataConvert.ToInt(cboShop.SelectedValue),
                AddressType = cboType.SelectedIndex == 0 ? DeliveryAddressDTO.Delivery : DeliveryAddressDTO.Return,
                Contact = txtContact.Text,
                Province = cboProvince.Text,
                City = cboCity.Text,
                StreetAddress = txtStreet.Text,
                Zip = txtZip.Text,
                Telephone = txtTelephone.Text,
                Mobile = txtMobile.Text,
                CompanyName = txtCompany.Text
            });
            // The form closes only after controller.Save has returned.
            MessageBox.Show(this, "地址已保存");
            Close();
        }
    }
}
