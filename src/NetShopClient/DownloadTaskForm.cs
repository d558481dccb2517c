/*
 * Creates up to two download tasks for one shop: a product task and an order task. On Load the
 * shops are read into a table with id, name and sysId. Choosing a shop reloads every condition
 * list: category, product state and recommendation from the product controller, and order,
 * complaint and after-sales states from the order controller. Amazon shops get order states only.
 * Each condition list starts with "全部", which Value turns into null, meaning no condition. Save
 * checks the choices, builds the tasks and hands them to the task controller, closing the form
 * only when that returns no error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopEngine;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Makes download tasks for a shop: a product task and/or an order task, each with its
    /// conditions chosen from the lists of the product and order download controllers.
    /// </summary>
    public class DownloadTaskForm : Form
    {
        private readonly DownloadTaskController controller = new DownloadTaskController();
        private readonly DownloadProductController productController = new DownloadProductController();
        private readonly DownloadOrderController orderController = new DownloadOrderController();
        /// <summary>
        /// List() gives every condition combo the same drop-down style and width.
        /// </summary>
        private readonly ComboBox cboShop = List();
        private readonly CheckBox chkProduct = new CheckBox { Text = "下载商品", AutoSize = true, Checked = true };
        private readonly ComboBox cboShopSort = List();
        private readonly ComboBox cboProductState = List();
        private readonly ComboBox cboRecommend = List();
        private readonly CheckBox chkOrder = new CheckBox { Text = "下载订单", AutoSize = true, Checked = true };
        private readonly ComboBox cboOrderState = List();
        private readonly ComboBox cboComplainState = List();
        private readonly ComboBox cboSalesServiceState = List();

        public DownloadTaskForm()
        {
            Text = "新建下载任务";
            Width = 560;
            Height = 380;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            U.AddRow(fields, "店铺", cboShop);
            U.AddRow(fields, "", chkProduct);
            U.AddRow(fields, "店铺分类", cboShopSort);
            U.AddRow(fields, "宝贝状态", cboProductState);
            U.AddRow(fields, "橱窗推荐", cboRecommend);
            U.AddRow(fields, "", chkOrder);
            U.AddRow(fields, "订单状态", cboOrderState);
            U.AddRow(fields, "投诉状态", cboComplainState);
            U.AddRow(fields, "售后状态", cboSalesServiceState);
            Button save = new Button { Text = "保存", Dock = DockStyle.Bottom };
            save.Click += (s, e) => Save();
            Controls.Add(fields);
            Controls.Add(save);
            // Attached in the constructor, before Load binds the shops, so binding the shop list
            // can also load the condition lists.
            cboShop.SelectedIndexChanged += (s, e) => LoadLists();
            Load += (s, e) =>
            {
                DataTable shops = new DataTable();
                shops.Columns.Add("id", typeof(int));
                shops.Columns.Add("name");
                // sysId is kept in the table because LoadLists reads it from the selected row to
                // pick each platform's lists.
                shops.Columns.Add("sysId", typeof(int));
                foreach (Entity shop in controller.OnDisplayShop())
                {
                    shops.Rows.Add(shop.GetInt("id"), shop.GetString("name"), shop.GetInt("sysId"));
                }
                // The shop list has no "全部" entry, since each task belongs to one shop.
                Bind(cboShop, shops, "name", "id", false);
            };
        }

        private static ComboBox List()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        }

        /// <summary>
        /// Binds the list, with a first entry "全部" (no condition) when asked.
        /// </summary>
        private static void Bind(ComboBox combo, DataTable dt, string display, string value, bool withAll)
        {
            // A null table gets no "全部" row; Amazon shops pass null for complaint and after-sales
            // states.
            if (withAll && dt != null)
            {
                DataRow all = dt.NewRow();
                // Only the display column is set, so the value cell stays DBNull and
                // Convert.ToString gives "" for it.
                all[display] = "全部";
                dt.Rows.InsertAt(all, 0);
            }
            // DataSource is cleared first so the previous shop's list does not remain bound while
            // rebinding.
            combo.DataSource = null;
            U.Bind(combo, dt, display, value);
        }

        private int ShopId
        {
            get { return DataConvert.ToInt(cboShop.SelectedValue); }
        }

        private void LoadLists()
        {
            DataRowView shop = cboShop.SelectedItem as DataRowView;
            // Nothing selected yet, so there is no shop to load lists for.
            if (shop == null) return;
            // The platform id selects the product state list and the order-state source below.
            int sysId = DataConvert.ToInt(shop["sysId"]);
            Bind(cboShopSort, productController.OnInitialShopCategory(ShopId), "sortName", "id", true);
            Bind(cboProductState, productController.OnInitialProductStatus(sysId), "name", "value", true);
            Bind(cboRecommend, productController.OnInitialRecommend(), "name", "value", true);
            DataTable orderStates, complainStates, salesServiceStates;
            Exception ex;
            // Amazon shops load order states only; complaint and after-sales states are left null.
            if (sysId == (int)SysInfoEnum.AMAZON)
            {
                orderController.onLoadAmazon(out orderStates, out ex, sysId);
                complainStates = null;
                salesServiceStates = null;
            }
            else
            {
                orderController.onLoad(out orderStates, out complainStates, out salesServiceStates, out ex, sysId);
            }
            // An error is shown, but the lists are still bound with whatever tables came back.
            if (ex != null) MessageBox.Show(this, ex.Message, Text);
            Bind(cboOrderState, orderStates, "name", "value", true);
            Bind(cboComplainState, complainStates, "name", "value", true);
            Bind(cboSalesServiceState, salesServiceStates, "name", "value", true);
        }

        private static string Value(ComboBox combo)
        {
            string value = Convert.ToString(combo.SelectedValue);
            // "" (from "全部", or from no selection, since Convert.ToString of null is "") becomes
            // null, meaning no condition.
            return value.Length == 0 ? null : value;
        }

        private void Save()
        {
            // A shop and at least one of product or order must be chosen.
            if (ShopId == 0 || (!chkProduct.Checked && !chkOrder.Checked))
            {
                MessageBox.Show(this, "请选择店铺和下载内容", Text);
                return;
            }
            List<DownloadTaskDTO> tasks = new List<DownloadTaskDTO>();
            // The product task carries only the product conditions.
            if (chkProduct.Checked)
            {
                tasks.Add(new DownloadTaskDTO
                {
                    ShopId = ShopId,
                    ContentType = (int)ContentTypeEnum.Product,
                    ShopSortId = DataConvert.ToInt(cboShopSort.SelectedValue),
                    ProductState = Value(cboProductState),
                    IsRmd = Value(cboRecommend)
                });
            }
            // The order task also carries the complaint and after-sales states.
            if (chkOrder.Checked)
            {
                tasks.Add(new DownloadTaskDTO
                {
                    ShopId = ShopId,
                    ContentType = (int)ContentTypeEnum.OrderInfo,
                    OrderState = Value(cboOrderState),
                    ComplainState = Value(cboComplainState),
                    SalesServiceState = Value(cboSalesServiceState)
                });
            }
            // Errors come back as a return value instead of being thrown; null means saved.
            Exception ex = controller.SaveDownLoadTask(tasks);
            if (ex != null)
            {
                MessageBox.Show(this, "保存失败：" + ex.Message, Text);
                return;
            }
            // The count is 1 or 2, one per checked content.
            MessageBox.Show(this, "已新建" + tasks.Count + "个下载任务", Text);
            Close();
        }
    }
}
