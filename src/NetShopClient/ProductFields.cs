using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The name, seller code (or SKU), price and stock of a product, as the product screens show,
    /// check and save them.
    /// </summary>
    internal class ProductFields
    {
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtCode = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPrice = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtNums = new TextBox { Dock = DockStyle.Fill };

        public void AddRows(TableLayoutPanel panel, string codeLabel)
        {
            U.AddRow(panel, "商品名称", txtName);
            U.AddRow(panel, codeLabel, txtCode);
            U.AddRow(panel, "价格", txtPrice);
            U.AddRow(panel, "数量", txtNums);
        }

        public void Show(Entity item)
        {
            txtName.Text = item.GetString("name");
            txtCode.Text = item.GetString("code");
            txtPrice.Text = item.GetDecimal("price").ToString();
            txtNums.Text = item.GetInt("nums").ToString();
        }

        /// <summary>
        /// False, after telling so, when the name is empty.
        /// </summary>
        public bool Check(Form form)
        {
            if (txtName.Text.Trim().Length > 0) return true;
            MessageBox.Show(form, "请输入商品名称", form.Text);
            return false;
        }

        /// <summary>
        /// Puts the values into the sp_item entity.
        /// </summary>
        public void Fill(Entity item)
        {
            item["name"] = txtName.Text.Trim();
            item["code"] = txtCode.Text.Trim();
            item["price"] = DataConvert.ToDecimal(txtPrice.Text);
            item["nums"] = DataConvert.ToInt(txtNums.Text);
        }
    }
}
