/*
 * Signs the user in through LoginController: on Load the controller supplies a table of saved
 * users (userName and password columns) and the site text, choosing a user fills in that user's
 * saved password, and the login button passes the name, password and remember choice to Login. The
 * users table is kept so ShowPassword can reach the row at the chosen item's position, which
 * matches because items are added in row order. On success the dialog ends with OK; otherwise the
 * controller's alert text is shown and the form stays open.
 */
using System;
using System.Data;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// Sign-in: the saved logins, the password, and the sign-in site.
    /// </summary>
    public class LoginForm : Form
    {
        private readonly LoginController controller = new LoginController();
        private readonly ComboBox cboUser = new ComboBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPassword = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
        private readonly CheckBox chkSave = new CheckBox { Text = "记住密码", AutoSize = true };
        private readonly Label lblSite = new Label { AutoSize = true };
        private DataTable users;

        public LoginForm()
        {
            Text = "登录";
            Width = 380;
            Height = 220;
            StartPosition = FormStartPosition.CenterScreen;
            Button btnLogin = new Button { Text = "登录" };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            btnLogin.Click += (s, e) => DoLogin();
            // Enter runs the login; Esc presses the cancel button, whose DialogResult ends the
            // dialog.
            AcceptButton = btnLogin;
            CancelButton = btnCancel;
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(10) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.Controls.Add(new Label { Text = "用户名", AutoSize = true }, 0, 0);
            panel.Controls.Add(cboUser, 1, 0);
            panel.Controls.Add(new Label { Text = "密码", AutoSize = true }, 0, 1);
            panel.Controls.Add(txtPassword, 1, 1);
            panel.Controls.Add(chkSave, 1, 2);
            panel.Controls.Add(lblSite, 1, 3);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(btnLogin);
            buttons.Controls.Add(btnCancel);
            panel.Controls.Add(buttons, 1, 4);
            Controls.Add(panel);
            cboUser.SelectedIndexChanged += (s, e) => ShowPassword();
            // Users are loaded on Load, not in the constructor, so setting SelectedIndex there
            // already fires ShowPassword for the first user.
            Load += (s, e) => LoadUsers();
        }

        private void LoadUsers()
        {
            string site;
            controller.Load(out users, out site);
            lblSite.Text = site;
            // With no user table the combo box stays empty and the user types a name.
            if (users == null) return;
            foreach (DataRow row in users.Rows) cboUser.Items.Add(row["userName"].ToString());
            if (cboUser.Items.Count > 0) cboUser.SelectedIndex = 0;
        }

        private void ShowPassword()
        {
            string pwd = users.Rows[cboUser.SelectedIndex]["password"].ToString();
            txtPassword.Text = pwd;
            // An empty saved password clears the box and unticks remember; any non-empty one ticks
            // it.
            chkSave.Checked = pwd.Length > 0;
        }

        private void DoLogin()
        {
            // cboUser.Text is used, so a name typed that is not in the list is sent too.
            LoginDTO dto = new LoginDTO { UserName = cboUser.Text, Password = txtPassword.Text, SavePassword = chkSave.Checked };
            bool isSuccess;
            string alertInfo;
            // Login runs on the UI thread, so the wait cursor shows until it returns.
            Cursor = Cursors.WaitCursor;
            controller.Login(dto, out isSuccess, out alertInfo);
            Cursor = Cursors.Default;
            if (isSuccess)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show(this, alertInfo, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
