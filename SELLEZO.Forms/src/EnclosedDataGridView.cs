/*
 * Highlights a set of columns by colouring their header cells and framing the group with coloured
 * dividers on its left and right and thick lines across the header top and under the last row.
 * Assigning HighlightColumnIndexes sorts the list and sets header colours and divider widths. Cell
 * painting then draws the frame over cells that IndexedDataGridView has already painted.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class EnclosedDataGridView : IndexedDataGridView
    {
        /// <summary>
        /// 囲み線色大きさ
        /// </summary>
        public int EnclosedWidth { get; set; } = 1;

        /// <summary>
        /// 囲ってハイライトする列の対象インデックスs
        /// </summary>
        private List<int> _highlightColumnIndexes = new List<int>();
        [Browsable(true)]
        [Description("ハイライトする列のインデックス一覧")]
        [Category("表示")]
        public List<int> HighlightColumnIndexes
        {
            // Returns the list itself, so the caller can change it without the header styles being
            // recomputed.
            get { return _highlightColumnIndexes; }
            set
            {
                // The assigned list is kept by reference and sorted in place by InitHeaderStyle,
                // so the caller's list gets reordered. Styles are recomputed only on assignment,
                // so columns added or colours changed later take effect only after the list is
                // assigned again.
                _highlightColumnIndexes = value;
                InitHeaderStyle();
                Invalidate();
            }
        }
        /// <summary>
        /// ハイライト背景色
        /// </summary>
        [Browsable(true)]
        [Description("ハイライト列の背景色")]
        [Category("表示")]
        public Color HighlightBackColor { get; set; } = Color.FromArgb(0, 116, 190);
        /// <summary>
        /// ハイライト文字色
        /// </summary>
        [Browsable(true)]
        [Description("ハイライト列の文字色")]
        [Category("表示")]
        public Color HighlightForeColor { get; set; } = Color.White;
        public EnclosedDataGridView() : base()
        {
        }

        /// <summary>
        /// ハイライトする列のstyleの設定
        /// </summary>
        private void InitHeaderStyle()
        {
            // 初期化
            foreach (DataGridViewColumn column in this.Columns)
            {
                // Every column is reset first, so columns removed from the list lose their divider
                // and colours.
                column.DividerWidth = 0;
                var style = column.HeaderCell.Style;
                style.BackColor = style.SelectionBackColor = style.ForeColor = style.SelectionForeColor = Color.Empty;
            }
            // After sorting, the first and last entries mark the left and right edges, e.g. {3, 1,
            // 2} becomes {1, 2, 3}.
            HighlightColumnIndexes.Sort();
            // Nothing is styled when the list is empty or its largest index is not below
            // Columns.Count, though the dividers and header colours are still reset.
            if (0 < HighlightColumnIndexes.Count
                && HighlightColumnIndexes[HighlightColumnIndexes.Count - 1] < Columns.Count)
            {
                // A column's divider sits on its right side, so the left edge uses the divider of
                // the column before the first one. When index 0 comes first there is no such
                // column. For {1, 2, 3}, columns 0 and 3 get dividers of EnclosedWidth.
                if (0 < HighlightColumnIndexes[0])
                {
                    Columns[HighlightColumnIndexes[0] - 1].DividerWidth = EnclosedWidth;
                }
                Columns[HighlightColumnIndexes[HighlightColumnIndexes.Count - 1]].DividerWidth = EnclosedWidth;
                foreach (var index in HighlightColumnIndexes)
                {
                    Columns[index].HeaderCell.Style.BackColor = HighlightBackColor;
                    Columns[index].HeaderCell.Style.SelectionBackColor = HighlightBackColor;
                    Columns[index].HeaderCell.Style.ForeColor = HighlightForeColor;
                    Columns[index].HeaderCell.Style.SelectionForeColor = HighlightForeColor;
                }
            }
        }

        /// <summary>
        /// セルをペイント
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            // The base class paints the cell and the row numbers first, and the frame is drawn on
            // top.
            base.OnCellPainting(e);
            if (DrawEnclosedColumn(e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// ハイライト列の囲み線を描画
        /// </summary>
        /// <param name="e"></param>
        /// <returns>描画したらtrue</returns>
        private bool DrawEnclosedColumn(DataGridViewCellPaintingEventArgs e)
        {
            // Row-header cells (column -1) return false and keep the base handling. Every column
            // cell returns true and is marked handled.
            if (0 <= e.ColumnIndex)
            {
                Rectangle cellBounds = e.CellBounds;
                int sepalationWidth = Columns[e.ColumnIndex].DividerWidth;
                // Excludes the divider, so the right edge of the bounds is where the divider fill
                // starts.
                cellBounds.Width -= sepalationWidth;
                // 境界色の描画
                foreach (var column in HighlightColumnIndexes)
                {
                    if (e.ColumnIndex == column)
                    {
                        var top = -1;
                        // Row -1 is the column header and gets a line at its top. The last data
                        // row gets a line at its bottom, and other rows get none.
                        if (e.RowIndex == -1)
                        {
                            top = e.CellBounds.Top;
                        }
                        else if (e.RowIndex == RowCount - 1)
                        {
                            top = e.CellBounds.Bottom;
                        }
                        if (0 <= top)
                        {
                            // The 5-pixel pen is centred on the line, and the clip set by the base
                            // class keeps it inside the cell.
                            using (var pen = new Pen(HighlightBackColor, 5.0f))
                            {
                                e.Graphics.DrawLine(pen, e.CellBounds.X, top, e.CellBounds.Right - 1, top);
                            }
                        }
                    }
                }
                // The fill also covers one pixel to the left of the divider: for X 100, width 80
                // and a divider of 1, it starts at X 178 and is 2 wide.
                if (0 < sepalationWidth)
                {
                    cellBounds = new Rectangle(cellBounds.Right - 1, cellBounds.Top,
                        sepalationWidth + 1, cellBounds.Height);
                    using (var brush = new SolidBrush(HighlightBackColor))
                    {
                        e.Graphics.FillRectangle(brush, cellBounds);
                    }
                }
                return true;
            }
            return false;
        }
    }
}
