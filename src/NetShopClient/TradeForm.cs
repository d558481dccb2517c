/*
 * Builds one counting entry for each shop and state, and hands the list to the presenter, which is
 * given this form as its view. A pseudo-shop with id 0 comes first, and each shop starts with an
 * "all orders" entry whose state is -1. The grid fills only when the presenter calls
 * AfterInitializeCount with the counts, shown as a two-column table.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// The trade list: the number of orders of each shop in each state.
    /// </summary>
    public class TradeForm : Form, ITradeView
    {
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public TradeForm()
        {
            Text = "交易统计";
            Width = 520;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(grid);
            List<TradeDTO> entries = new List<TradeDTO>();
            // Id 0 stands for all shops. With two real shops and a state dictionary of five
            // entries, the loops below make 3 × (1 + 5) = 18 entries.
            List<KeyValuePair<int, string>> shops = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(0, "全部店铺") };
            foreach (DataRow shop in new BaseController().GetAllShopInfo().Rows) shops.Add(new KeyValuePair<int, string>(DataConvert.ToInt(shop["id"]), DataConvert.ToString(shop["name"])));
            foreach (KeyValuePair<int, string> shop in shops)
            {
                // State -1 marks the entry for every order of the shop, and it is placed ahead of
                // the per-state entries.
                entries.Add(new TradeDTO { ShopId = shop.Key, State = -1, Name = shop.Value + " 全部订单" });
                foreach (KeyValuePair<OrderStatusEnum, string> s in OrderStateDictionary.Instance) entries.Add(new TradeDTO { ShopId = shop.Key, State = (int)s.Key, Name = shop.Value + " " + s.Value });
            }
            new TradePresenter(this).OnInitializeCount(entries);
        }

        /// <summary>
        /// Rows follow the dictionary's enumeration order: each DTO's Name fills the first column
        /// and its count the second. Setting DataSource replaces any earlier table.
        /// </summary>
        public void AfterInitializeCount(Dictionary<TradeDTO, int> list)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("交易", typeof(string));
            dt.Columns.Add("订单数", typeof(int));
            foreach (KeyValuePair<TradeDTO, int> e in list) dt.Rows.Add(e.Key.Name, e.Value);
            grid.DataSource = dt;
        }
    }
}
