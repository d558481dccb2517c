/*
 * Shows facts about this computer and reads one registry value on request. The browser version and
 * processor data are read once, in the constructor, through the controller. The registry value is
 * read whenever the button is pressed, from the path and name in the two text boxes, and both can
 * be edited.
 */
using System;
using System.Windows.Forms;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// This computer's browser version, processors and a value of its registry.
    /// </summary>
    public class CheckBaseForm : Form
    {
        public CheckBaseForm()
        {
            CheckBaseController controller = new CheckBaseController();
            Text = "本机信息";
            Width = 520;
            Height = 260;
            StartPosition = FormStartPosition.CenterParent;
            // The counts start at 0 and the frequency list empty, so anything GetCpuInfo leaves
            // unset shows as 0 or blank.
            int cpuCount = 0, processors = 0;
            string[] mHz = new string[0];
            controller.GetCpuInfo(ref cpuCount, ref mHz, ref processors);
            Label info = new Label
            {
                Dock = DockStyle.Top,
                Height = 70,
                Text = "IE版本: " + controller.GetIEVersion() + Environment.NewLine
                    + "CPU个数: " + cpuCount + "  主频(MHz): " + string.Join(",", mHz) + Environment.NewLine
                    + "逻辑CPU个数: " + processors
            };
            TextBox txtPath = new TextBox { Dock = DockStyle.Top, Text = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings" };
            TextBox txtName = new TextBox { Dock = DockStyle.Top, Text = "MaxConnectionsPerServer" };
            Label value = new Label { Dock = DockStyle.Fill };
            Button btnRead = new Button { Text = "读取注册表", Dock = DockStyle.Top };
            btnRead.Click += (s, e) =>
            {
                // Convert.ToString turns a null value into an empty string; any exception while
                // reading shows its message instead.
                try { value.Text = "值: " + Convert.ToString(controller.GetRegValue(txtPath.Text, txtName.Text)); }
                catch (Exception ex) { value.Text = "读取失败: " + ex.Message; }
            };
            // Controls docked at the top stack in reverse order of adding, so the info comes
            // first, then path, name and button, and the value label fills the rest.
            Controls.Add(value);
            Controls.Add(btnRead);
            Controls.Add(txtName);
            Controls.Add(txtPath);
            Controls.Add(info);
        }
    }
}
