// Stand-in for TenTec.Windows.iGridLib.iGrid, the grid control of the commercial 10Tec iGrid.NET library.
// Only the members that 005's connections grid calls, over a WinForms DataGridView: columns by key, rows with
// cells by column key, a current row, selection colours. It has no group box, search window or grouping:
// their settings (GroupBox, UIStrings, AllowGrouping, SortType, DefaultCellValue, SelRowsBackColorNoFocus,
// RowSelectionInCellMode) are kept and have no effect.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib
{
    /// <summary>
    /// Wraps one DataGridView that fills the control: Rows and Cols hand out thin wrappers over its
    /// rows, cells and columns, and the colour and selection properties write straight through to
    /// its styles and selection mode. iGRow, iGCell and iGCol wrappers are made anew on each Add,
    /// enumeration, Cells lookup or CurRow read, so two lookups of one row give different objects.
    /// SortType and AllowGrouping live only in the iGCol that Cols.Add returned. DefaultCol is read
    /// when Cols.Add runs, so later changes leave existing columns alone, and AllowMoving switches
    /// column reordering for the whole view.
    /// </summary>
    public class iGrid : UserControl, ISupportInitialize
    {
        private readonly DataGridView view = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            MultiSelect = false,
            BackgroundColor = SystemColors.Window
        };

        public iGrid()
        {
            Controls.Add(view);
            Rows = new iGRowCollection(view);
            Cols = new iGColCollection(this, view);
        }

        public iGRowCollection Rows { get; }

        public iGColCollection Cols { get; }

        /// <summary>Settings given to each column that Cols.Add creates.</summary>
        public iGDefaultColumn DefaultCol { get; } = new iGDefaultColumn();

        public iGGroupBox GroupBox { get; } = new iGGroupBox();

        public iGUIStrings UIStrings { get; } = new iGUIStrings();

        public bool ReadOnly
        {
            get { return view.ReadOnly; }
            set { view.ReadOnly = value; }
        }

        /// <summary>A click selects the whole row.</summary>
        public bool RowMode
        {
            get { return view.SelectionMode == DataGridViewSelectionMode.FullRowSelect; }
            set { view.SelectionMode = value ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect; }
        }

        public iGRowSelectionInCellModeTypes RowSelectionInCellMode { get; set; }

        public Color SelCellsBackColor
        {
            get { return view.DefaultCellStyle.SelectionBackColor; }
            set { view.DefaultCellStyle.SelectionBackColor = value; }
        }

        public Color SelCellsForeColor
        {
            get { return view.DefaultCellStyle.SelectionForeColor; }
            set { view.DefaultCellStyle.SelectionForeColor = value; }
        }

        /// <summary>Selection colour while the grid has no focus.</summary>
        public Color SelRowsBackColorNoFocus { get; set; }

        /// <summary>The row of the current cell, or null.</summary>
        public iGRow CurRow => view.CurrentRow == null ? null : new iGRow(view.CurrentRow);

        public void BeginUpdate()
        {
            view.SuspendLayout();
        }

        public void EndUpdate()
        {
            view.ResumeLayout();
        }

        public void BeginInit()
        {
            ((ISupportInitialize)view).BeginInit();
        }

        public void EndInit()
        {
            ((ISupportInitialize)view).EndInit();
        }

        protected override void OnBackColorChanged(System.EventArgs e)
        {
            base.OnBackColorChanged(e);
            view.BackgroundColor = BackColor;
            view.DefaultCellStyle.BackColor = BackColor;
        }

        protected override void OnForeColorChanged(System.EventArgs e)
        {
            base.OnForeColorChanged(e);
            view.DefaultCellStyle.ForeColor = ForeColor;
        }
    }

    public class iGRowCollection : IEnumerable<iGRow>
    {
        private readonly DataGridView view;

        internal iGRowCollection(DataGridView view)
        {
            this.view = view;
        }

        public iGRow Add()
        {
            return new iGRow(view.Rows[view.Rows.Add()]);
        }

        public void Clear()
        {
            view.Rows.Clear();
        }

        public IEnumerator<iGRow> GetEnumerator()
        {
            foreach (DataGridViewRow row in view.Rows)
            {
                yield return new iGRow(row);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class iGColCollection
    {
        private readonly iGrid grid;
        private readonly DataGridView view;

        internal iGColCollection(iGrid grid, DataGridView view)
        {
            this.grid = grid;
            this.view = view;
        }

        /// <summary>Adds a column found by key in the rows' Cells.</summary>
        public iGCol Add(string key, string text)
        {
            var column = new DataGridViewColumn(new DataGridViewTextBoxCell())
            {
                Name = key,
                HeaderText = text,
                Resizable = grid.DefaultCol.AllowSizing ? DataGridViewTriState.True : DataGridViewTriState.False
            };
            view.AllowUserToOrderColumns = grid.DefaultCol.AllowMoving;
            view.Columns.Add(column);
            return new iGCol(column) { AllowGrouping = grid.DefaultCol.AllowGrouping };
        }

        public void Clear()
        {
            view.Columns.Clear();
        }
    }

    public class iGRow
    {
        private readonly DataGridViewRow row;

        internal iGRow(DataGridViewRow row)
        {
            this.row = row;
            Cells = new iGRowCellCollection(row);
            CellStyle = new iGRowCellStyle(row);
        }

        public object Tag
        {
            get { return row.Tag; }
            set { row.Tag = value; }
        }

        public iGRowCellCollection Cells { get; }

        public iGRowCellStyle CellStyle { get; }

        public bool Selected
        {
            get { return row.Selected; }
            set { row.Selected = value; }
        }
    }

    public class iGRowCellCollection
    {
        private readonly DataGridViewRow row;

        internal iGRowCellCollection(DataGridViewRow row)
        {
            this.row = row;
        }

        public iGCell this[string colKey] => new iGCell(row.Cells[colKey]);
    }

    public class iGCell
    {
        private readonly DataGridViewCell cell;

        internal iGCell(DataGridViewCell cell)
        {
            this.cell = cell;
        }

        public object Value
        {
            get { return cell.Value; }
            set { cell.Value = value; }
        }
    }

    public class iGRowCellStyle
    {
        private readonly DataGridViewRow row;

        internal iGRowCellStyle(DataGridViewRow row)
        {
            this.row = row;
        }

        public Color BackColor
        {
            get { return row.DefaultCellStyle.BackColor; }
            set { row.DefaultCellStyle.BackColor = value; }
        }
    }

    public class iGCol
    {
        private readonly DataGridViewColumn column;

        internal iGCol(DataGridViewColumn column)
        {
            this.column = column;
            CellStyle = new iGColCellStyle(column);
        }

        public iGColCellStyle CellStyle { get; }

        public iGSortType SortType { get; set; }

        public bool AllowGrouping { get; set; }

        public int Width
        {
            get { return column.Width; }
            set { column.Width = value; }
        }
    }

    public class iGColCellStyle
    {
        private readonly DataGridViewColumn column;
        private iGCellType type;

        internal iGColCellStyle(DataGridViewColumn column)
        {
            this.column = column;
        }

        /// <summary>Check makes the column's cells check boxes (set before rows are added).</summary>
        public iGCellType Type
        {
            get { return type; }
            set
            {
                type = value;
                column.CellTemplate = value == iGCellType.Check ? (DataGridViewCell)new DataGridViewCheckBoxCell() : new DataGridViewTextBoxCell();
            }
        }

        public iGContentAlignment TextAlign
        {
            get { return (iGContentAlignment)column.DefaultCellStyle.Alignment; }
            set { column.DefaultCellStyle.Alignment = (DataGridViewContentAlignment)value; }
        }

        /// <summary>The grid draws no cell images: a check box sits where the image would.</summary>
        public iGContentAlignment ImageAlign
        {
            get { return TextAlign; }
            set { TextAlign = value; }
        }
    }

    public class iGDefaultColumn
    {
        public bool AllowGrouping { get; set; }

        public bool AllowSizing { get; set; } = true;

        public bool AllowMoving { get; set; }

        public object DefaultCellValue { get; set; }
    }

    public class iGGroupBox
    {
        public bool Visible { get; set; }
    }

    public class iGUIStrings
    {
        public string GroupBoxHintText { get; set; }

        public string SearchWindowLabelNext { get; set; }

        public string SearchWindowLabelPrev { get; set; }
    }

    public enum iGCellType
    {
        Text,
        Check
    }

    /// <summary>Same values as DataGridViewContentAlignment.</summary>
    public enum iGContentAlignment
    {
        MiddleLeft = DataGridViewContentAlignment.MiddleLeft,
        MiddleCenter = DataGridViewContentAlignment.MiddleCenter
    }

    public enum iGSortType
    {
        Alphabetic,
        AlphaNatural,
        Natural
    }

    public enum iGRowSelectionInCellModeTypes
    {
        CurRowCurrentBandCell
    }
}
