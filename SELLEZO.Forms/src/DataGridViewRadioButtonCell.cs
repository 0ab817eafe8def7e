/*
 * A grid cell that holds a bool and paints it as a radio button. Clicking the cell, or pressing
 * Space on it, checks it and unchecks every other radio cell in the grid that has the same
 * GroupName. Sizes and colors come from the owning DataGridViewRadioButtonColumn when there is
 * one, and from built-in defaults otherwise. The cell must therefore be attached to a grid before
 * it paints or handles input. Values are read through Checked, which turns anything that does not
 * parse as a bool into false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class DataGridViewRadioButtonCell : DataGridViewCell
    {
        /// <summary>
        /// Every cell starts in Group0, so by default all radio cells in the grid, across all rows
        /// and columns, form a single group.
        /// </summary>
        string _groupName = "Group0";

        [Browsable(true), DefaultValue("Group0")]
        public string GroupName { get { return _groupName; } set { _groupName = value; } }

        /// <summary>
        /// 外形の直径を取得します。
        /// </summary>
        float Diameter
        {
            get
            {
                // Each style getter reads the owning column at the moment it is called. A column
                // of another type yields the built-in default, which here is 16 for the outer
                // diameter.
                var col = this.DataGridView.Columns[this.ColumnIndex] as DataGridViewRadioButtonColumn;
                return ((col != null) ? col.Diameter : 16F);
            }
        }

        /// <summary>
        /// 内部の直径を取得します。
        /// </summary>
        float InnerDiameter
        {
            get
            {
                var col = this.DataGridView.Columns[this.ColumnIndex] as DataGridViewRadioButtonColumn;
                return ((col != null) ? col.InnerDiameter : 9F);
            }
        }

        /// <summary>
        /// 色を取得します。
        /// </summary>
        Color CheckColor
        {
            get
            {
                var col = this.DataGridView.Columns[this.ColumnIndex] as DataGridViewRadioButtonColumn;
                return ((col != null) ? col.CheckColor : Color.FromArgb(0, 116, 190));
            }
        }

        /// <summary>
        /// 枠色を取得します。
        /// </summary>
        Color DiameterBorderColor
        {
            get
            {
                var col = this.DataGridView.Columns[this.ColumnIndex] as DataGridViewRadioButtonColumn;
                return ((col != null) ? col.DiameterBorderColor : Color.Silver);
            }
        }

        /// <summary>
        /// 枠線サイズを取得します。
        /// </summary>
        float DiameterBorderWeight
        {
            get
            {
                var col = this.DataGridView.Columns[this.ColumnIndex] as DataGridViewRadioButtonColumn;
                return ((col != null) ? col.DiameterBorderWeight : 0.7F);
            }
        }

        /// <summary>
        /// 背景色を取得します。
        /// </summary>
        Color DiameterBackColor
        {
            get
            {
                var col = this.DataGridView.Columns[this.ColumnIndex] as DataGridViewRadioButtonColumn;
                return ((col != null) ? col.DiameterBackColor : Color.White);
            }
        }

        public override object Clone()
        {
            // The base clone does not know this subclass's field, so GroupName is copied by hand.
            var cell = base.Clone() as DataGridViewRadioButtonCell;
            cell.GroupName = this.GroupName;
            return cell;
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // The formatted value is the parsed bool, which matches FormattedValueType.
            return Checked(value);
        }

        bool Checked(object value)
        {
            try
            {
                // Only strings such as "True" or "false" parse. A null value throws on ToString
                // and, like any other value that does not parse, ends up false.
                return bool.Parse(value.ToString());
            }
            catch
            {
                return false;
            }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            // The background is filled only when that part is requested, using the selection color
            // for a selected cell.
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                using (Brush backBrush = new SolidBrush((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected ? cellStyle.SelectionBackColor : cellStyle.BackColor))
                {
                    graphics.FillRectangle(backBrush, cellBounds);
                }
            }
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }
            // If the cell is narrower or shorter than the diameter, only the background and border
            // are painted.
            if (cellBounds.Width < this.Diameter || cellBounds.Height < this.Diameter)
            {
                return;
            }
            // Centers the circle in the cell. Example: a 100×22 cell at (0, 0) with diameter 16
            // gives a square at (42, 3).
            var rect = new RectangleF(new PointF(cellBounds.Left + ((cellBounds.Width - this.Diameter) / 2.0F), cellBounds.Top + ((cellBounds.Height - this.Diameter) / 2.0F)), new SizeF(Diameter, Diameter));

            // 内部を描く
            using (var sb = new SolidBrush(DiameterBackColor))
            {
                graphics.FillEllipse(sb, rect);
            }

            // 枠を描く
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var pen = new Pen(DiameterBorderColor, DiameterBorderWeight) { LineJoin = LineJoin.Round })
            {
                graphics.DrawEllipse(pen, rect);
            }

            if (Checked(value))
            {
                using (var sb = new SolidBrush(CheckColor))
                {
                    // The dot is inset by half the size difference on each side. With diameter 16
                    // and inner diameter 9 the margin is 7, so in the example above the dot is 9
                    // wide at (45.5, 6.5).
                    var margin = Diameter - InnerDiameter;
                    graphics.FillEllipse(sb, new RectangleF(rect.Left + margin / 2F, rect.Top + margin / 2F, rect.Width - margin, rect.Height - margin));
                }
            }
            // Smoothing is set back to Default once the circles are drawn.
            graphics.SmoothingMode = SmoothingMode.Default;
        }

        protected override void OnKeyDown(KeyEventArgs e, int rowIndex)
        {
            base.OnKeyDown(e, rowIndex);
            // The column index is taken from the grid's current cell. A read-only cell ignores
            // Space.
            if (e.KeyCode == Keys.Space && !ReadOnly)
            {
                UpdateValues(this.DataGridView.CurrentCell.ColumnIndex, rowIndex);
            }
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);
            if (ReadOnly)
            {
                return;
            }
            // A click goes through the same group update as the Space key.
            UpdateValues(e.ColumnIndex, e.RowIndex);
        }

        private void UpdateValues(int columnIndex, int rowIndex)
        {
            // The target cell is looked up by its indexes. If it is not a radio cell, nothing
            // changes.
            var cell = this.DataGridView.Rows[rowIndex].Cells[columnIndex] as DataGridViewRadioButtonCell;
            if (cell == null)
            {
                return;
            }
            // Every cell of every row is scanned, so a group spans the whole grid rather than one
            // row or one column.
            foreach (DataGridViewRow row in this.DataGridView.Rows)
            {
                foreach (DataGridViewCell rcell in row.Cells)
                {
                    var rc = rcell as DataGridViewRadioButtonCell;
                    if (rc == null || rc.GroupName != cell.GroupName)
                    {
                        continue;
                    }
                    // Only the target cell becomes true; every other cell in its group becomes
                    // false.
                    bool value = (rcell == cell);
                    // Cells that already hold the wanted state are skipped, so each real change is
                    // written, announced and repainted exactly once.
                    if (Checked(rcell.Value) == value)
                    {
                        continue;
                    }
                    rcell.Value = value;
                    // The event carries the target cell's indexes, whichever cell in the group
                    // actually changed.
                    this.RaiseCellValueChanged(new DataGridViewCellEventArgs(columnIndex, rowIndex));
                    this.DataGridView.InvalidateCell(rcell);
                }
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                // New rows start unchecked.
                return false;
            }
        }

        public override Type ValueType
        {
            get
            {
                return typeof(bool);
            }
            // The setter ignores its value, so the value type always stays bool.
            set
            {
            }
        }

        public override Type FormattedValueType
        {
            get
            {
                return typeof(bool);
            }
        }
    }
}
