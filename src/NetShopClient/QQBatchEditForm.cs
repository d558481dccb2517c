/*
 * Edits the chosen products of one shop together for one kind of change. Choosing a type runs
 * LoadInfo, which fetches the products through the controller. LoadInfo turns the first product's
 * field names into string columns of a grid, and in property mode it lists the properties of the
 * first product's category. Save then takes one of two paths. One sends a single property value
 * for all ids. The other copies every grid cell back into infos by row index and runs the
 * controller job named after the edit type. After either path the products are reloaded. infos and
 * the grid's DataTable must stay in the same row order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Changes the chosen QQ buy products together: their names, prices or descriptions one by one
    /// in the grid, or one category property value for all of them.
    /// </summary>
    public class QQBatchEditForm : Form
    {
        private readonly QQBatchEditController controller = new QQBatchEditController();
        private readonly int shopId;
        private readonly List<int> ids;
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly ComboBox cboProperty = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtValue = new TextBox { Width = 120 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        /// <summary>
        /// Row i of the grid's DataTable holds infos[i]. Save copies cells back by that index.
        /// </summary>
        private IList<EntityCustom> infos = new List<EntityCustom>();

        public QQBatchEditForm(int shopId, List<int> ids)
        {
            this.shopId = shopId;
            this.ids = ids;
            Text = "QQ网购商品批量编辑";
            Width = 760;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            cboType.Items.AddRange(new object[]
            {
                new ProductListForm.Item((int)QQBatchEditTypeEnum.Title, "标题"), new ProductListForm.Item((int)QQBatchEditTypeEnum.Price, "价格"),
                new ProductListForm.Item((int)QQBatchEditTypeEnum.Description, "描述"), new ProductListForm.Item((int)QQBatchEditTypeEnum.Property, "类目属性")
            });
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "修改", AutoSize = true });
            top.Controls.Add(cboType);
            top.Controls.Add(new Label { Text = "属性", AutoSize = true });
            top.Controls.Add(cboProperty);
            top.Controls.Add(new Label { Text = "值", AutoSize = true });
            top.Controls.Add(txtValue);
            top.Controls.Add(U.NewButton("保存", Save));
            Controls.Add(grid);
            Controls.Add(top);
            cboType.SelectedIndexChanged += (s, e) => LoadInfo();
            // Setting the index from -1 to 0 raises SelectedIndexChanged, which performs the first
            // LoadInfo.
            Load += (s, e) => cboType.SelectedIndex = 0;
        }

        private QQBatchEditTypeEnum EditType
        {
            // The item ids are the enum values cast to int in the constructor, so casting back
            // gives the edit type.
            get { return (QQBatchEditTypeEnum)U.SelectedId(cboType); }
        }

        private void LoadInfo()
        {
            NetShop.Common.ExcResult r = U.Run(this, controller, "GetBatchEditInfo", "读取商品", ids, EditType);
            // A null result leaves the grid and infos as they were.
            if (r == null) return;
            infos = (IList<EntityCustom>)r.ResultList[0];
            DataTable dt = new DataTable();
            // Columns come from the first product's fields. With no products the table has no
            // columns and no rows. Every value is stored as a string through GetString.
            string[] columns = infos.Count == 0 ? new string[0] : infos[0].Fields.Select(f => f.FieldName).ToArray();
            foreach (string c in columns) dt.Columns.Add(c, typeof(string));
            foreach (EntityCustom info in infos) dt.Rows.Add(columns.Select(c => (object)info.GetString(c)).ToArray());
            grid.DataSource = dt;
            // The id column is never editable. In property mode the whole grid is read-only,
            // because the value is entered in cboProperty and txtValue instead.
            foreach (DataGridViewColumn c in grid.Columns) c.ReadOnly = c.Name == "id" || EditType == QQBatchEditTypeEnum.Property;
            cboProperty.Items.Clear();
            if (EditType == QQBatchEditTypeEnum.Property && infos.Count > 0)
            {
                // Properties are listed only for the first product's spSortId, and Save uses that
                // same category for all ids.
                foreach (DataRow p in controller.GetSysPropertyBySortId(8, infos[0].GetString("spSortId")).Rows)
                {
                    cboProperty.Items.Add(new ProductListForm.Item(DataConvert.ToInt(p["id"]), DataConvert.ToString(p["name"])));
                }
            }
        }

        private void Save()
        {
            // Nothing is saved until products have loaded.
            if (infos.Count == 0) return;
            NetShop.Common.ExcResult r;
            if (EditType == QQBatchEditTypeEnum.Property)
            {
                if (cboProperty.SelectedItem == null) return;
                ProductListForm.Item p = (ProductListForm.Item)cboProperty.SelectedItem;
                EditSortPropertyDTO value = new EditSortPropertyDTO { SortId = infos[0].GetInt("spSortId"), PropertyId = p.Id, Name = p.Name, Value = txtValue.Text.Trim() };
                // The ids and the single property value are both keyed by 8, and the job receives
                // the shop id as its last argument.
                r = ProgressRun("Property", new Dictionary<int, IList<int>> { { 8, ids } }, new Dictionary<int, IList<EditSortPropertyDTO>> { { 8, new List<EditSortPropertyDTO> { value } } }, shopId);
            }
            else
            {
                // Ending the edit and the binding's current edit pushes a cell still being typed
                // into the DataTable. Without this the last change would be lost.
                grid.EndEdit();
                BindingContext[grid.DataSource].EndCurrentEdit();
                DataTable dt = (DataTable)grid.DataSource;
                for (int i = 0; i < infos.Count; i++)
                {
                    // Every column, id included, is written back into infos[i] from row i.
                    foreach (DataColumn c in dt.Columns) infos[i].SetValue(c.ColumnName, dt.Rows[i][c]);
                }
                if (EditType == QQBatchEditTypeEnum.Description)
                {
                    // No browser engine here to tidy the description: the element is null and the
                    // text is kept as written.
                    ProgressRun("wb_DocumentCompleted", infos, null);
                }
                // The job code is the enum name, e.g. "Title" for a name change, so the controller
                // picks its job from the edit type.
                r = ProgressRun(EditType.ToString(), infos);
            }
            // r.Ex is read only when ExcSuc is false.
            MessageBox.Show(this, r.ExcSuc ? "保存成功" : "保存失败：" + r.Ex.Message, Text);
            // Reloading shows the products as they are stored after the save.
            LoadInfo();
        }

        private NetShop.Common.ExcResult ProgressRun(string code, params object[] args)
        {
            // ExcCode selects the controller job. ExcName and ExcText become the wait dialog's
            // title and its fallback text.
            controller.ExcCode = code;
            controller.ExcName = "批量编辑";
            controller.ExcText = "正在保存批量编辑...";
            return ProgressForm.Run(this, controller, args);
        }
    }
}
