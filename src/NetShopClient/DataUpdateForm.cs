/*
 * Runs DataUpdatePresenter.OnUpdate when the button is clicked and shows the outcome in the label.
 */
using System;
using System.Windows.Forms;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// Runs the data fix-up that the previous version of the program calls for.
    /// </summary>
    public class DataUpdateForm : Form, IDataUpdateView
    {
        public DataUpdateForm()
        {
            // The presenter is a local variable that the click handler captures and keeps alive.
            DataUpdatePresenter presenter = new DataUpdatePresenter(this);
            Text = "数据更新";
            Width = 360;
            Height = 140;
            StartPosition = FormStartPosition.CenterParent;
            Label info = new Label { Dock = DockStyle.Fill, Text = "按上一版本的要求更新本地数据，每个版本只更新一次。" };
            Button btnUpdate = new Button { Text = "更新数据", Dock = DockStyle.Bottom };
            btnUpdate.Click += (s, e) =>
            {
                try
                {
                    // The update runs on the UI thread. Any exception is logged through the
                    // presenter and its message is shown, and the button stays usable for another
                    // try.
                    presenter.OnUpdate();
                    info.Text = "数据更新完成";
                }
                catch (Exception ex)
                {
                    presenter.WriteLog(ex, "数据更新失败");
                    info.Text = "数据更新失败: " + ex.Message;
                }
            };
            Controls.Add(info);
            Controls.Add(btnUpdate);
        }
    }
}
