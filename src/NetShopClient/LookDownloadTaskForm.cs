/*
 * Builds a read-only view of a download task's conditions entirely in the constructor. It looks up
 * the shop's platform id and name and the task's conditions, then shows each stored value by its
 * name from a lookup table: order rows for order tasks, product rows otherwise. Any value without
 * a matching name shows as 全部.
 */
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.View
{
    /// <summary>
    /// The conditions a download task was made with, opened from the task list.
    /// </summary>
    public class LookDownloadTaskForm : Form
    {
        private readonly LookDownloadTaskController controller = new LookDownloadTaskController();

        public LookDownloadTaskForm(int taskId, int shopId, ContentTypeEnum contentType)
        {
            Text = "查看下载任务";
            Width = 420;
            Height = 260;
            StartPosition = FormStartPosition.CenterParent;
            int sysId;
            string shopName;
            // sysId selects the platform's lookup tables below.
            controller.GetSysID(shopId, out sysId, out shopName);
            // A missing condition becomes an empty DTO, so the reads below still work.
            DownloadTaskDTO dto = controller.GetConditionByTaskId(taskId, contentType) ?? new DownloadTaskDTO();
            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            AddRow(fields, "店铺", shopName + " (" + controller.GetSysNameBySysId(sysId) + ")");
            // Any content type other than OrderInfo is shown as a product task.
            if (contentType == ContentTypeEnum.OrderInfo)
            {
                AddRow(fields, "下载内容", "订单");
                AddRow(fields, "订单状态", Name(controller.GetEnumDt("ddzt", sysId), "value", dto.OrderState, "name"));
                AddRow(fields, "投诉状态", Name(controller.GetEnumDt("tszt", sysId), "value", dto.ComplainState, "name"));
                AddRow(fields, "售后状态", Name(controller.GetEnumDt("shzt", sysId), "value", dto.SalesServiceState, "name"));
            }
            else
            {
                AddRow(fields, "下载内容", "商品");
                // The sort id is compared as text against the id column, so id 12 matches the row
                // whose id converts to "12".
                AddRow(fields, "店铺分类", Name(controller.GetShopSortDt(shopId), "id", dto.ShopSortId.ToString(), "sortName"));
                AddRow(fields, "宝贝状态", Name(controller.GetEnumDt("bbzt", sysId), "value", dto.ProductState, "name"));
                // This table is looked up with system id 0, not the shop's platform.
                AddRow(fields, "橱窗推荐", Name(controller.GetEnumDt("tjbb", 0), "value", dto.IsRmd, "name"));
            }
            Controls.Add(fields);
        }

        /// <summary>
        /// The shown name of the list's row of the value; null when there is none.
        /// </summary>
        private static string Name(DataTable list, string valueColumn, string value, string nameColumn)
        {
            // The first row whose value converts to exactly the same string wins.
            foreach (DataRow row in list.Rows)
            {
                if (DataConvert.ToString(row[valueColumn]) == value) return DataConvert.ToString(row[nameColumn]);
            }
            // AddRow shows a null name as 全部.
            return null;
        }

        private static void AddRow(TableLayoutPanel panel, string label, string value)
        {
            // A two-column table, so each AddRow fills one row with a label and a value.
            panel.Controls.Add(new Label { Text = label, AutoSize = true });
            panel.Controls.Add(new TextBox { Text = string.IsNullOrEmpty(value) ? "全部" : value, ReadOnly = true, Width = 240 });
        }
    }
}
