using System.Windows.Forms;

namespace NetShop.Client.View
{
    /// <summary>
    /// Shows only the named columns of a bound grid, under their Chinese headers.
    /// </summary>
    internal static class GridHeaders
    {
        /// <summary>
        /// columns: column name, header, column name, header, ...
        /// </summary>
        public static void Apply(DataGridView grid, params string[] columns)
        {
            grid.DataBindingComplete += (s, e) =>
            {
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    int i = System.Array.IndexOf(columns, column.DataPropertyName);
                    column.Visible = i >= 0 && i % 2 == 0;
                    if (column.Visible) column.HeaderText = columns[i + 1];
                }
            };
        }
    }
}
