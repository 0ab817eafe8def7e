/*
 * Paints a checkbox cell with a fixed look. After the standard rendering, a 16x16 box over the
 * cell's centre is filled blue with a white check mark when the value reads as true, or white
 * otherwise, and then outlined in silver.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class DataGridViewWithColorCheckBoxCell : DataGridViewCheckBoxCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The standard cell is painted first, then a 16x16 box is drawn centred over it.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            var size = new Size(16, 16);
            // Integer division centres the box. For example, a 60-pixel-wide cell gives an offset
            // of (60 − 16) / 2 = 22, and a 61-pixel cell also gives 22.
            var point = new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2, cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            var rect = new Rectangle(point, size);
            bool isChecked;
            // A null value, or any value whose text is not "True"/"False", is treated as
            // unchecked.
            bool.TryParse(value == null ? "False" : value.ToString(), out isChecked);
            if (isChecked)
            {
                using (var sb = new SolidBrush(Color.FromArgb(0, 116, 190)))
                {
                    graphics.FillRectangle(sb, rect);
                    // The glyph's background matches the fill, so only the check mark shows. It is
                    // shifted 2 px right and narrowed to match.
                    ControlPaint.DrawMenuGlyph(graphics, rect.X + 2, rect.Y, rect.Width - 2, rect.Height, MenuGlyph.Checkmark, Color.White, Color.FromArgb(0, 116, 190));
                }
            }
            else
            {
                using (var sb = new SolidBrush(Color.White))
                {
                    graphics.FillRectangle(sb, rect);
                }
            }
            // The outline is drawn last so that it sits on top of either fill.
            using (var pen = new Pen(Color.Silver, 0.7F) { LineJoin = LineJoin.Round })
            {
                graphics.DrawRectangle(pen, rect);
            }
        }
    }
}
