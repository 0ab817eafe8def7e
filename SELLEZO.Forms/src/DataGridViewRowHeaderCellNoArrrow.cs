using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    /// <summary>
    /// 現在行の矢印を表示しない行ヘッダセル
    /// </summary>
    public class DataGridViewRowHeaderCellNoArrrow : DataGridViewRowHeaderCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The current-row arrow belongs to the content background, so that part is left out.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentBackground);
        }
    }
}
