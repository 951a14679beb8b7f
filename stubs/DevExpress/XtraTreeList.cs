// Stand-in for the DevExpress tree list that src/ uses: a list view in details view, one row a
// node and one column a TreeListColumn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;

namespace DevExpress.XtraTreeList.Data
{
    public enum UnboundColumnType
    {
        Object
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; }
        public bool AllowFocus { get; set; }
    }

    public class TreeListColumn : Component
    {
        private readonly TreeListOptionsColumn optionsColumn = new TreeListOptionsColumn();

        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }

        public TreeListOptionsColumn OptionsColumn
        {
            get { return optionsColumn; }
        }
    }
}

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// Unlike DevExpress, these view options are stored but never read.
    /// </summary>
    public class TreeListOptionsView
    {
        public bool ShowIndicator { get; set; }
        public bool ShowRoot { get; set; }
    }

    /// <summary>
    /// The visible columns are laid out, in VisibleIndex order, when initialisation ends. A node's
    /// values follow the order of Columns.
    /// </summary>
    public class TreeList : ListView, ISupportInitialize
    {
        private readonly ItemCollection<TreeListColumn> columns = new ItemCollection<TreeListColumn>(null);
        private readonly TreeListOptionsView optionsView = new TreeListOptionsView();

        public TreeList()
        {
            View = View.Details;
            FullRowSelect = true;
            HeaderStyle = ColumnHeaderStyle.Nonclickable;
        }

        public new ItemCollection<TreeListColumn> Columns
        {
            get { return columns; }
        }

        public TreeListOptionsView OptionsView
        {
            get { return optionsView; }
        }

        private List<TreeListColumn> VisibleColumns
        {
            get
            {
                List<TreeListColumn> shown = new List<TreeListColumn>();
                foreach (TreeListColumn column in columns)
                {
                    if (column.Visible)
                    {
                        shown.Add(column);
                    }
                }
                shown.Sort((a, b) => a.VisibleIndex.CompareTo(b.VisibleIndex));
                return shown;
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            base.Columns.Clear();
            List<TreeListColumn> shown = VisibleColumns;
            foreach (TreeListColumn column in shown)
            {
                base.Columns.Add(column.Caption, (ClientSize.Width - 4) / shown.Count);
            }
        }

        public void BeginUnboundLoad()
        {
            BeginUpdate();
        }

        public void EndUnboundLoad()
        {
            EndUpdate();
            AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        /// <summary>
        /// Unlike DevExpress, where parentId names the parent node and -1 makes a root node, this
        /// stub ignores parentId, so every node is a flat top-level row, and it returns nothing
        /// rather than the new node.
        /// </summary>
        public void AppendNode(object[] values, int parentId)
        {
            ListViewItem row = null;
            foreach (TreeListColumn column in VisibleColumns)
            {
                int index = columns.IndexOf(column);
                string text = index < values.Length ? Convert.ToString(values[index]) : string.Empty;
                if (row == null)
                {
                    row = new ListViewItem(text);
                }
                else
                {
                    row.SubItems.Add(text);
                }
            }
            if (row != null)
            {
                Items.Add(row);
            }
        }
    }
}
