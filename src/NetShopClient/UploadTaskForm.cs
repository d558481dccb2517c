/*
 * Lets the user choose shops and product operations, then lists the matching waiting records after
 * those handed in by the caller. Chosen rows are turned into upload tasks or cancelled. Every
 * controller action goes through PlatformFormUtil.Start with a code string. The grid is bound to
 * the records list and a selection is mapped back by row index, so the grid's rows and records
 * must stay in the same order. The handed-over list is kept across searches and shrinks as its
 * records are saved or cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopEngine;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The upload screen: the records waiting to be uploaded in the chosen shops (the product
    /// changes of the chosen operations, and the records handed over by another screen), made
    /// into upload tasks after the picture-move check and the check of the products, or
    /// cancelled.
    /// </summary>
    public class UploadTaskForm : Form
    {
        private readonly UploadTaskController controller = new UploadTaskController();
        private readonly CheckedListBox lstShops = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly CheckedListBox lstOperations = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        /// <summary>
        /// Columns are declared by hand and AutoGenerateColumns is off, so only the shop, data and
        /// operation names appear.
        /// </summary>
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoGenerateColumns = false };
        /// <summary>
        /// Records passed in by the caller; every search shows them first, ahead of the query's
        /// results.
        /// </summary>
        private readonly List<WaitUploadDataDTO> handedOver;
        private List<WaitUploadDataDTO> records = new List<WaitUploadDataDTO>();

        public UploadTaskForm(IEnumerable<WaitUploadDataDTO> lstWaitUploadData)
        {
            // ToList makes a separate list, so later RemoveAll calls leave the caller's collection
            // untouched.
            handedOver = lstWaitUploadData.ToList();
            Text = "上传";
            Width = 900;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "店铺", DataPropertyName = "ShopName", Width = 140 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "数据", DataPropertyName = "DataName", Width = 360 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "操作", DataPropertyName = "OperateName", Width = 120 });

            TableLayoutPanel left = new TableLayoutPanel { Dock = DockStyle.Left, Width = 200, RowCount = 4 };
            left.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            left.Controls.Add(lstShops);
            left.Controls.Add(new Label { Text = "商品操作", AutoSize = true });
            left.Controls.Add(lstOperations);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("查询", Search));
            bottom.Controls.Add(U.NewButton("创建上传任务", MakeTasks));
            bottom.Controls.Add(U.NewButton("取消上传", Cancel));
            Controls.Add(grid);
            Controls.Add(left);
            Controls.Add(bottom);
            Load += (s, e) => LoadChoices();
        }

        private void LoadChoices()
        {
            foreach (Entity shop in controller.GetShopList())
            {
                // Every shop and operation starts checked, so the first search covers all of them.
                lstShops.Items.Add(new ProductListForm.Item(shop.GetInt("id"), shop.GetString("name")), true);
            }
            foreach (DataOpeType ope in DataOpeTypeGetter.GetList(ContentTypeEnum.Product, OpeTypeEnum.Upload))
            {
                lstOperations.Items.Add(new OperationItem(ope), true);
            }
            // Until a search is run, only the handed-over records are listed.
            Show(handedOver);
        }

        private IList<Entity> ChosenShops()
        {
            // For each checked item, the shop entity is fetched again by its id from the
            // controller.
            return lstShops.CheckedItems.Cast<ProductListForm.Item>().Select(i => controller.GetShopEntityByShopId(i.Id)).ToList();
        }

        private IList<UplaodTypeDTO> ChosenTypes()
        {
            // A single product content type is sent, carrying the checked operations; with none
            // checked, its operation list is empty.
            return new List<UplaodTypeDTO>
            {
                new UplaodTypeDTO { ContentType = ContentTypeEnum.Product, ListDataOpeType = lstOperations.CheckedItems.Cast<OperationItem>().Select(i => i.Ope).ToList() }
            };
        }

        private void Show(List<WaitUploadDataDTO> list)
        {
            records = list;
            // Clearing DataSource first makes the grid rebind even when the same list instance is
            // set again.
            grid.DataSource = null;
            grid.DataSource = records;
        }

        private NetShop.Common.ExcResult Run(string code, string name, params object[] args)
        {
            return U.Start(this, controller, code, name, args);
        }

        private void Search()
        {
            // The arguments are the types, the shops and a null third slot. The query's records
            // are read below from the first slot of ResultList.
            NetShop.Common.ExcResult r = Run("getdata_search", "查询待上传数据", ChosenTypes(), ChosenShops(), null);
            if (!r.ExcSuc)
            {
                MessageBox.Show(this, "查询失败：" + r.Ex.Message, Text);
                return;
            }
            Show(handedOver.Concat((IList<WaitUploadDataDTO>)r.ResultList[0]).ToList());
        }

        private List<WaitUploadDataDTO> Selected()
        {
            // The grid row index is used directly as the list index, which relies on the grid
            // showing records in list order.
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => records[r.Index]).ToList();
        }

        private static bool IsProductChange(WaitUploadDataDTO r)
        {
            // Only these two operation codes count as product changes for the picture-move and
            // product checks.
            return r.DataOperateCode == "product_add" || r.DataOperateCode == "product_update";
        }

        /// <summary>
        /// The chosen records less those whose pictures must be moved first and the products that
        /// fail their check; a task is made of each of the rest (an Amazon shop's gathered).
        /// </summary>
        private void MakeTasks()
        {
            List<WaitUploadDataDTO> chosen = Selected();
            if (chosen.Count == 0) return;
            Dictionary<int, string> info;
            // The map from CheckPicMove is keyed by shop id and holds product ids; info receives
            // the messages to show.
            Dictionary<int, List<int>> toMove = controller.CheckPicMove(chosen, out info);
            if (toMove.Count > 0)
            {
                // Empty message entries are left out of the joined text.
                MessageBox.Show(this, string.Join(Environment.NewLine, info.Values.Where(v => v.Length > 0)), Text);
                // A record is dropped only when it is a product change whose product id is listed
                // under its own shop. A record for the same product in another shop stays.
                chosen.RemoveAll(r => IsProductChange(r) && toMove.ContainsKey(r.ShopId) && toMove[r.ShopId].Contains(r.UploadEntityId));
            }
            // Distinct ensures a product chosen in two shops is checked only once.
            List<int> checkIds = chosen.Where(IsProductChange).Select(r => r.UploadEntityId).Distinct().ToList();
            if (checkIds.Count > 0)
            {
                // The check action gets the ids plus an empty list and an empty dictionary. Its
                // first result is read as a map whose keys are the product ids that passed.
                NetShop.Common.ExcResult checkResult = Run("checkData", "检测商品", checkIds, new List<int>(), new Dictionary<int, string>());
                Dictionary<int, int> passed = (Dictionary<int, int>)checkResult.ResultList[0];
                // Failures are counted per record, so one failing product chosen in two shops
                // counts twice.
                int failed = chosen.Count(r => IsProductChange(r) && !passed.ContainsKey(r.UploadEntityId));
                // Any answer but Yes drops the failed product changes; Yes keeps them in the save.
                if (failed > 0 && MessageBox.Show(this, "有" + failed + "条商品数据未通过检测，仍然为它们创建上传任务吗？",
                    Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    chosen.RemoveAll(r => IsProductChange(r) && !passed.ContainsKey(r.UploadEntityId));
                }
            }
            // A new product's failed or stopped task is set back to waiting instead of making another.
            List<int> newItemIds = chosen.Where(r => r.DataOperateCode == "product_add").Select(r => r.UploadEntityId).ToList();
            // New-product records are replaced by what SelectUploadData returns for those ids
            // under the chosen types and shops. Every other chosen record is saved as it is.
            List<WaitUploadDataDTO> toSave = controller.SelectUploadData(ChosenTypes(), ChosenShops(), newItemIds).ToList();
            toSave.AddRange(chosen.Where(r => r.DataOperateCode != "product_add"));
            NetShop.Common.ExcResult r2 = Run("save", "创建上传任务", toSave);
            // Handed-over records that were chosen leave the list whether or not the save
            // succeeded, so the next search no longer lists them.
            handedOver.RemoveAll(r => chosen.Contains(r));
            MessageBox.Show(this, r2.ExcSuc ? "已创建上传任务，请在上传任务列表中开始上传" : r2.Ex.Message, Text);
            // The grid is reloaded from the current choices, which also refreshes the handed-over
            // part.
            Search();
        }

        private void Cancel()
        {
            List<WaitUploadDataDTO> chosen = Selected();
            if (chosen.Count == 0 || MessageBox.Show(this, "取消所选数据的上传？", Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            // Cancelled records are also taken off the handed-over list, so the search that
            // follows does not list them again.
            controller.OnDeleteData(chosen);
            handedOver.RemoveAll(r => chosen.Contains(r));
            Search();
        }

        /// <summary>
        /// Wraps an operation so the checked list displays its name, while the checked items still
        /// yield the operation itself.
        /// </summary>
        private class OperationItem
        {
            public OperationItem(DataOpeType ope)
            {
                Ope = ope;
            }

            public DataOpeType Ope { get; private set; }

            public override string ToString()
            {
                return Ope.Name;
            }
        }
    }
}
