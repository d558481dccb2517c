using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// Adds a delivery or return address to a shop's address library.
    /// </summary>
    public class AddAddressForm : Form
    {
        private readonly AddAddressController controller = new AddAddressController();
        private readonly ComboBox cboShop = List();
        private readonly ComboBox cboType = List();
        private readonly ComboBox cboProvince = List();
        private readonly ComboBox cboCity = List();
        private readonly TextBox txtContact = Box();
        private readonly TextBox txtStreet = Box();
        private readonly TextBox txtZip = Box();
        private readonly TextBox txtTelephone = Box();
        private readonly TextBox txtMobile = Box();
        private readonly TextBox txtCompany = Box();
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
            AddRow(panel, "店铺", cboShop);
            AddRow(panel, "地址类型", cboType);
            AddRow(panel, "联系人", txtContact);
            AddRow(panel, "省份", cboProvince);
            AddRow(panel, "城市", cboCity);
            AddRow(panel, "街道地址", txtStreet);
            AddRow(panel, "邮编", txtZip);
            AddRow(panel, "电话", txtTelephone);
            AddRow(panel, "手机", txtMobile);
            AddRow(panel, "公司名称", txtCompany);
            Button btnSave = new Button { Text = "保存" };
            btnSave.Click += (s, e) => Save();
            panel.Controls.Add(btnSave, 1, 10);
            Controls.Add(panel);
            cboType.Items.AddRange(new object[] { "发货地址", "退货地址" });
            cboType.SelectedIndex = 0;
            cboShop.SelectedIndexChanged += (s, e) => ShopChanged();
            cboProvince.SelectedIndexChanged += (s, e) => Bind(cboCity, controller.GetAddrDt(cboProvince.Text, sysId));
            Load += (s, e) =>
            {
                cboShop.DisplayMember = "name";
                cboShop.ValueMember = "id";
                cboShop.DataSource = controller.GetShopDt();
            };
        }

        private static ComboBox List()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        }

        private static TextBox Box()
        {
            return new TextBox { Dock = DockStyle.Fill };
        }

        private static void AddRow(TableLayoutPanel panel, string label, Control control)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            panel.Controls.Add(control);
        }

        private static void Bind(ComboBox box, DataTable districts)
        {
            box.DisplayMember = "district";
            box.ValueMember = "district";
            box.DataSource = districts;
        }

        private void ShopChanged()
        {
            if (cboShop.SelectedValue == null) return;
            sysId = controller.GetSysId(DataConvert.ToString(cboShop.SelectedValue));
            Bind(cboProvince, controller.GetAddrDt("", sysId));
        }

        private void Save()
        {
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
            MessageBox.Show(this, "地址已保存");
            Close();
        }
    }
}
