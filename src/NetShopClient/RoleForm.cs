/*
 * Manages roles. A grid lists them, and the right-hand panel edits a role's name, password and
 * checked functions. On Load the function list is bound before the roles, so that selecting a role
 * row can tick its functions. Save passes the name, the password and a comma-joined list of
 * function ids to RoleController, then persists them through SaveData. Delete removes the current
 * row's role by its id. Both reload the grid afterwards.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The roles of the user: a name, a password and the functions it may use.
    /// </summary>
    public class RoleForm : Form
    {
        private readonly RoleController controller = new RoleController();
        private readonly DataGridView gridRoles = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly CheckedListBox lstFunctions = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPwd = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };

        public RoleForm()
        {
            Text = "角色管理";
            Width = 720;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Right, Width = 300, ColumnCount = 2 };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.Controls.Add(new Label { Text = "角色名", AutoSize = true }, 0, 0);
            panel.Controls.Add(txtName, 1, 0);
            panel.Controls.Add(new Label { Text = "密码", AutoSize = true }, 0, 1);
            panel.Controls.Add(txtPwd, 1, 1);
            panel.Controls.Add(new Label { Text = "功能", AutoSize = true }, 0, 2);
            panel.Controls.Add(lstFunctions, 1, 2);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            U.AddButton(buttons, "保存", () => Save());
            U.AddButton(buttons, "删除", () => Delete());
            U.AddButton(buttons, "验证密码", () => MessageBox.Show(this, controller.isSucPwd(txtName.Text, txtPwd.Text) ? "密码正确" : "用户名或密码错误"));
            panel.Controls.Add(buttons, 1, 3);
            Controls.Add(gridRoles);
            Controls.Add(panel);
            gridRoles.SelectionChanged += (s, e) => ShowRole();
            Load += (s, e) =>
            {
                U.Bind(lstFunctions, controller.GetFunctions(), "name", "id");
                LoadRoles();
            };
        }

        private void LoadRoles()
        {
            gridRoles.DataSource = controller.GetRoles();
        }

        private void ShowRole()
        {
            if (gridRoles.CurrentRow == null) return;
            txtName.Text = Convert.ToString(gridRoles.CurrentRow.Cells["roleName"].Value);
            // The password box is cleared on every row change. Saving without retyping it
            // therefore passes an empty password to controller.Save.
            txtPwd.Text = "";
            // functionIds is a comma-separated list. With "3,7", the items with ids 3 and 7 are
            // ticked and all others unticked. A null cell converts to an empty string, whose
            // single empty entry matches no id.
            string[] ids = Convert.ToString(gridRoles.CurrentRow.Cells["functionIds"].Value).Split(',');
            for (int i = 0; i < lstFunctions.Items.Count; i++)
            {
                // Each item is cast to DataRowView, and its id is compared as text with the split
                // entries.
                lstFunctions.SetItemChecked(i, ids.Contains(Convert.ToString(((DataRowView)lstFunctions.Items[i])["id"])));
            }
        }

        private void Save()
        {
            string name = txtName.Text.Trim();
            // A blank or whitespace-only name does nothing, with no message.
            if (name.Length == 0) return;
            // If the name already exists, the user is asked first. Yes saves over that role; No
            // leaves it unchanged.
            if (!controller.RoleNameIsNew(name)
                && MessageBox.Show(this, "角色“" + name + "”已存在，是否修改？", "保存", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            // Checked ids are joined with commas, the same format ShowRole splits.
            string functionIds = string.Join(",", lstFunctions.CheckedItems.Cast<DataRowView>().Select(r => Convert.ToString(r["id"])));
            controller.Save(name, txtPwd.Text, functionIds);
            // The message reflects the boolean returned by SaveData.
            MessageBox.Show(this, controller.SaveData() ? "保存成功" : "保存失败");
            LoadRoles();
        }

        private void Delete()
        {
            if (gridRoles.CurrentRow == null) return;
            // Deletes with no confirmation, using the id cell of the current row.
            controller.DelRole(Convert.ToInt32(gridRoles.CurrentRow.Cells["id"].Value));
            LoadRoles();
        }
    }
}
