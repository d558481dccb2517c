/*
 * Wraps a WebBrowser control with an address bar, a favourites list stored through the favourites
 * controller, and a shop choice with two download check boxes. Selecting a favourite copies its
 * title and address into the text boxes, and the buttons and a double-click then act on those
 * boxes. Each favourite change is saved through the controller and followed by a full reload of
 * the list. On closing, the chosen shop id and both check box states are passed to the presenter.
 */
using System;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The built-in browser with the user's favourites; downloads of a shop chosen here are
    /// queued when it closes.
    /// </summary>
    public class WebBrowserForm : Form, IWebBrowserNavigatorView
    {
        private readonly WebBrowserNavigatorPresenter presenter;
        private readonly WebBrowserFavoriteController favorites = new WebBrowserFavoriteController();
        private readonly TextBox txtUrl = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtTitle = new TextBox { Width = 160 };
        /// <summary>
        /// Script errors are suppressed, so faulty pages do not raise error dialogs.
        /// </summary>
        private readonly WebBrowser browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
        /// <summary>
        /// DisplayMember set to Text makes each Favorite item show its name and address.
        /// </summary>
        private readonly ListBox lstFavorites = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Text" };
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly CheckBox chkProduct = new CheckBox { Text = "关闭时下载商品", AutoSize = true };
        private readonly CheckBox chkOrder = new CheckBox { Text = "关闭时下载订单", AutoSize = true };

        /// <summary>
        /// Holds a favourite's entity. Text reads the name and url fields anew on each call, so an
        /// edited entity shows its new values once the list is rebuilt.
        /// </summary>
        private class Favorite
        {
            public Entity Entity;
            public string Text { get { return Entity.GetString("name") + "  " + Entity.GetString("url"); } }
        }

        public WebBrowserForm()
        {
            presenter = new WebBrowserNavigatorPresenter(this);
            Text = "浏览器";
            Width = 1000;
            Height = 640;
            StartPosition = FormStartPosition.CenterParent;
            Button btnGo = new Button { Text = "转到", Dock = DockStyle.Right };
            btnGo.Click += (s, e) => Navigate(txtUrl.Text);
            Panel address = new Panel { Dock = DockStyle.Top, Height = 26 };
            address.Controls.Add(txtUrl);
            address.Controls.Add(btnGo);
            FlowLayoutPanel favButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            favButtons.Controls.Add(new Label { Text = "标题", AutoSize = true });
            favButtons.Controls.Add(txtTitle);
            U.AddButton(favButtons, "收藏", () => AddFavorite());
            U.AddButton(favButtons, "修改", () => UpdateFavorite());
            U.AddButton(favButtons, "删除", () => DeleteFavorite());
            Panel side = new Panel { Dock = DockStyle.Right, Width = 320 };
            side.Controls.Add(lstFavorites);
            side.Controls.Add(favButtons);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, chkProduct, chkOrder });
            Controls.Add(browser);
            Controls.Add(side);
            Controls.Add(address);
            Controls.Add(bottom);
            lstFavorites.SelectedIndexChanged += (s, e) =>
            {
                Favorite f = lstFavorites.SelectedItem as Favorite;
                if (f == null) return;
                txtTitle.Text = f.Entity.GetString("name");
                txtUrl.Text = f.Entity.GetString("url");
            };
            // Double-clicking navigates to the address box, which the selection handler has
            // already filled with the favourite's url.
            lstFavorites.DoubleClick += (s, e) => Navigate(txtUrl.Text);
            Load += (s, e) =>
            {
                // The shop list and the favourites are loaded on Load rather than in the
                // constructor.
                U.Bind(cboShop, new BaseController().GetAllShopInfo(), "name", "id");
                LoadFavorites();
            };
            // The presenter receives the shop id and both check box states on every close, ticked
            // or not.
            FormClosing += (s, e) => presenter.OnFormClosing(new WebBrowserNavigatorDTO
            {
                ShopId = DataConvert.ToInt(cboShop.SelectedValue),
                DownloadProduct = chkProduct.Checked,
                DownloadOrder = chkOrder.Checked
            });
        }

        private void Navigate(string url)
        {
            // An empty or null address does nothing.
            if (string.IsNullOrEmpty(url)) return;
            // A navigation error is logged instead of being thrown, so the form stays open.
            try { browser.Navigate(url); }
            catch (Exception ex) { NetShopEngine.ExceptionLog.WriteLog(ex, "打开网页失败"); }
        }

        private void LoadFavorites()
        {
            lstFavorites.Items.Clear();
            // The list is rebuilt from the controller after every change, which drops the current
            // selection.
            foreach (Entity e in favorites.GetFavorites()) lstFavorites.Items.Add(new Favorite { Entity = e });
        }

        private void AddFavorite()
        {
            // Both title and address must be non-blank. The trimmed values are saved with an empty
            // string as the third argument.
            if (txtTitle.Text.Trim().Length == 0 || txtUrl.Text.Trim().Length == 0) return;
            favorites.AddFavorite(txtTitle.Text.Trim(), txtUrl.Text.Trim(), "");
            LoadFavorites();
        }

        private void UpdateFavorite()
        {
            Favorite f = lstFavorites.SelectedItem as Favorite;
            if (f == null) return;
            // The entity is edited in place and then passed back whole to be saved.
            f.Entity["name"] = txtTitle.Text.Trim();
            f.Entity["url"] = txtUrl.Text.Trim();
            favorites.UpdateFavorite(f.Entity);
            LoadFavorites();
        }

        private void DeleteFavorite()
        {
            Favorite f = lstFavorites.SelectedItem as Favorite;
            // With no favourite selected, null is passed to the controller.
            favorites.DeleteFavorite(f == null ? null : f.Entity);
            LoadFavorites();
        }
    }
}
