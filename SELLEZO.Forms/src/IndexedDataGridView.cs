/*
 * Shows a computed row number in each row-header cell and a fixed label in the top-left corner
 * cell. OnCellPainting paints each cell in full, clipped to its bounds, then draws the text over
 * the header cells and marks them handled.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class IndexedDataGridView : AutoScaleDataGridView
    {
        /// <summary>
        /// RowHeader矢印表示有無
        /// </summary>
        private bool _isShowRowHeaderArrow = true;
        [Browsable(true)]
        [Description("行ヘッダ選択時の三角マーク表示有無")]
        [Category("表示")]
        public bool RowHeadersIsShowArrow
        {
            get { return _isShowRowHeaderArrow; }
            set
            {
                // Only the template's header cell is replaced, so the change applies to rows
                // created from the template afterwards.
                _isShowRowHeaderArrow = value;
                if(value)
                {
                    RowTemplate.HeaderCell = new DataGridViewRowHeaderCell();
                }
                else
                {
                    RowTemplate.HeaderCell = new DataGridViewRowHeaderCellNoArrrow();
                }
            }
        }
        [Browsable(true)]
        [Description("行ヘッダ開始インデックス")]
        [Category("表示")]
        public int RowHeaderStartIndex { get; set; } = 1;
        [Browsable(true)]
        [Description("行ヘッダテキスト")]
        [Localizable(true)]
        [Category("表示")]
        public string RowHeaderText { get; set; } = "#";
        [Browsable(true)]
        [Description("行ヘッダ加算値")]
        [Category("表示")]
        public int RowHeaderIncrease { get; set; } = 1;
        [Browsable(true)]
        [Description("行ヘッダ表示位置")]
        [Category("表示")]
        public HorizontalAlignment RowHeaderAlignment { get; set; } = HorizontalAlignment.Right;

        public IndexedDataGridView() : base()
        {
        }

        /// <summary>
        /// セルをペイント
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);

            // Restricts painting to this cell so nothing spills into neighbouring cells.
            e.Graphics.SetClip(e.CellBounds);
            e.Paint(e.CellBounds, DataGridViewPaintParts.All);
            e.Graphics.SetClip(e.CellBounds);
            if(DrawIndexColumn(e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Indexのある行ヘッダを描画
        /// </summary>
        /// <param name="e"></param>
        /// <returns>描画したらtrue</returns>
        private bool DrawIndexColumn(DataGridViewCellPaintingEventArgs e)
        {
            // Returns false for column cells and when row headers are hidden.
            if (RowHeadersVisible && e.ColumnIndex < 0)
            {
                // The number is start plus increase times the row index, e.g. start 1, increase 10
                // and row 3 give "31".
                string line = (RowHeaderStartIndex + RowHeaderIncrease * e.RowIndex).ToString();
                TextFormatFlags flags = (RowHeaderAlignment == HorizontalAlignment.Left ? TextFormatFlags.Left :
                    (RowHeaderAlignment == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.HorizontalCenter)) | TextFormatFlags.VerticalCenter;
                // Row -1 is the top-left corner cell, which shows RowHeaderText centred whatever
                // RowHeaderAlignment says.
                if (e.RowIndex < 0)
                {
                    line = RowHeaderText;
                    flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                }
                // indexを描画
                Rectangle cellBounds = e.CellBounds;
                // Leaves 2 pixels of padding on each side of the text.
                cellBounds.Inflate(-2, -2);
                TextRenderer.DrawText(e.Graphics, line, e.CellStyle.Font, cellBounds,
                    e.CellStyle.ForeColor, flags);
                return true;
            }
            return false;
        }
    }
}
