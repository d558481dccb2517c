/*
 * Collects one shop (or every shop), a complaint type and a complaint state, and turns them into
 * complaint download tasks that the caller reads from Tasks after the dialog closes with OK. The
 * constructor binds a copy of the shop table to the shop list and starts the presenter's init.
 * AfterComplainInit fills the type and state lists through Bind, which puts a "全部" entry first in
 * each. Tasks then pairs every real shop that matches the choice with the chosen type and state.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Sets up complaint download tasks: the shop (or every shop), the complaints' type and state.
    /// </summary>
    public class DownloadComplainForm : Form, IDownloadComplainView
    {
        /// <summary>
        /// The caller's table, kept unbound and iterated by Tasks; the shop list is bound to a copy
        /// instead.
        /// </summary>
        private readonly DataTable shops;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cboState = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };

        /// <summary>
        /// shops: id and name, id 0 standing for every shop.
        /// </summary>
        public DownloadComplainForm(DataTable shops)
        {
            this.shops = shops;
            Text = "下载投诉";
            Width = 300;
            Height = 220;
            StartPosition = FormStartPosition.CenterParent;
            Button btnOk = new Button { Text = "新建下载任务", AutoSize = true };
            btnOk.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "投诉类型", AutoSize = true }, cboType,
                new Label { Text = "投诉状态", AutoSize = true }, cboState, btnOk });
            Controls.Add(panel);
            // A copy is bound, so the table the combo owns and the one Tasks walks are separate
            // objects.
            U.Bind(cboShop, shops.Copy(), "name", "id");
            new DownloadComplainPresenter(this).getComplainInit();
        }

        /// <summary>
        /// A complaint download task of each chosen shop.
        /// </summary>
        public IList<DownloadTaskDTO> Tasks
        {
            get
            {
                List<DownloadTaskDTO> tasks = new List<DownloadTaskDTO>();
                // 0 is the "every shop" choice.
                int chosen = DataConvert.ToInt(cboShop.SelectedValue);
                foreach (DataRow shop in shops.Rows)
                {
                    int shopId = DataConvert.ToInt(shop["id"]);
                    // Rows with id 0 never become tasks. Example: shops 0, 3 and 5 with choice 0
                    // give tasks for 3 and 5; choice 5 gives only the task for 5.
                    if (shopId > 0 && (chosen == 0 || chosen == shopId))
                    {
                        // A "全部" type or state gives "" here, since its value is "".
                        tasks.Add(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)NetShopEngine.ContentTypeEnum.Complain,
                            ComplainType = DataConvert.ToString(cboType.SelectedValue), ComplainState = DataConvert.ToString(cboState.SelectedValue) });
                    }
                }
                return tasks;
            }
        }

        public void AfterComplainInit(DataTable typeList, DataTable stateList)
        {
            Bind(cboType, typeList, true);
            Bind(cboState, stateList, false);
        }

        /// <summary>
        /// The list with a first entry "全部" of value ""; a type is chosen by its name.
        /// </summary>
        private static void Bind(ComboBox cbo, DataTable list, bool byName)
        {
            // ToTable builds a new table with only name and value (honouring any sort or filter on
            // the view), so the edits below and the added row leave the caller's table untouched.
            DataTable dt = list.DefaultView.ToTable(false, "name", "value");
            if (byName)
            {
                // For types, value is overwritten with name, so the selected value is the type's
                // name.
                foreach (DataRow row in dt.Rows) row["value"] = row["name"];
            }
            DataRow all = dt.NewRow();
            all["name"] = "全部";
            all["value"] = "";
            // Inserted at index 0 so "全部" is the first entry.
            dt.Rows.InsertAt(all, 0);
            U.Bind(cbo, dt, "name", "value");
        }
    }
}
