// Example for SELLEZO.Forms: a window that holds each control once with a few values.
// Usage: FormsExample [seconds after which the window closes itself]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SELLEZO.Forms;

namespace FormsExample
{
    /// <summary>
    /// Builds one form holding each control, prints their values to the console before the message
    /// loop starts, and then runs the loop until the form closes.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs its UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            var form = new Form { Text = "SELLEZO.Forms", ClientSize = new Size(560, 420) };
            // Under Mono a forced vertical scroll bar keeps the message queue busy and the other
            // controls would not be painted, so this grid shows its scroll bar only when needed.
            var grid = new EnclosedDataGridView { Location = new Point(10, 10), Size = new Size(540, 130), AllowUserToAddRows = false, RowHeaderText = "#", ForceDisplayScrollBar = ScrollBars.None };
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Axis", Width = 120 });
            // Each row added below gives its values in this column order: text, radio, icon,
            // check.
            grid.Columns.Add(new DataGridViewRadioButtonColumn { HeaderText = "Master", Width = 70 });
            // Both images are 16-pixel squares made by Square; the cell values below stay null, so
            // the icons come from these column properties.
            grid.Columns.Add(new DataGridViewSelectedIconColumn { HeaderText = "Icon", Width = 60, Image = Square(Color.Gray), SelectedImage = Square(Color.Orange) });
            grid.Columns.Add(new DataGridViewWithColorCheckBoxColumn { HeaderText = "Enabled", Width = 70 });
            // Only row X starts with its Master cell true.
            grid.Rows.Add("X", true, null, true);
            grid.Rows.Add("Y", false, null, false);
            grid.Rows.Add("Z", false, null, true);
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Mono's base cell painting reads the cell's own style, which it creates only on demand.
                row.Cells[1].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            // Indexes count from zero, so Master and Icon are highlighted and Axis is not.
            grid.HighlightColumnIndexes = new List<int> { 1, 2 };

            var number = new SELLEZO.Forms.NumericUpDown { Location = new Point(10, 160), DecimalPlaces = 2 };
            // The console line printed before the window opens shows the Value, Minimum and
            // Maximum that result from these three arguments.
            number.SetLimit(12.5m, 100m, 0m);
            var text = new PlaceHolderTextBox { Location = new Point(120, 160), Size = new Size(160, 26), PlaceHolder = "Name" };
            var check = new SELLEZO.Forms.CheckBox { Location = new Point(300, 160), Size = new Size(140, 26), Text = "Cyclic update", Checked = true };
            var progress = new SELLEZO.Forms.ProgressBar { Location = new Point(10, 210), Size = new Size(270, 20), Value = 40 };
            var target = new Label { Location = new Point(482, 272), Size = new Size(60, 20), Text = "Motor" };
            var callout = new CalloutLine { Location = new Point(400, 240), Size = new Size(100, 20) };
            // The CalloutLine line printed below reads the alignment, location and size after this
            // call.
            callout.SetPoint(new Point(30, 40));
            var byLength = new FixedRowLengthLabel { Location = new Point(10, 250), RowLength = 12 };
            // Text is set after RowLength; RowCount is printed below.
            byLength.Text = "Twelve characters per row in this label";
            var byWidth = new FixedRowWidthLabel { Location = new Point(200, 250), MaxRowWidth = 150 };
            byWidth.Text = "This label breaks its text where a row would pass 150 pixels";
            var tip = new SELLEZO.Forms.ToolTip();
            tip.SetToolTip(check, "Polls the controller", "Cyclic");
            // The tooltip is not in this list; it is tied to check through SetToolTip.
            form.Controls.AddRange(new Control[] { grid, number, text, check, progress, target, callout, byLength, byWidth });

            // Prints control values before the window runs, so they can be checked without the
            // window; here row X's Master cell gives True and row Y's Enabled cell gives False.
            Console.WriteLine("Grid: {0} rows, highlighted columns 1-2, radio {1}, check {2}", grid.RowCount, grid.Rows[0].Cells[1].Value, grid.Rows[1].Cells[3].Value);
            Console.WriteLine("NumericUpDown: {0} ({1}..{2}), CheckBox: {3}, ProgressBar: {4}%", number.Value, number.Minimum, number.Maximum, check.Checked, progress.Value);
            Console.WriteLine("CalloutLine: {0} {1} at {2}, size {3}", callout.HorizontalAlignment, callout.Alignment, callout.Location, callout.Size);
            Console.WriteLine("FixedRowLengthLabel: {0} rows, FixedRowWidthLabel: {1} rows, ToolTip: \"{2}\"", byLength.RowCount, byWidth.RowCount, tip.GetToolTip(check).Trim());
            // With an argument, the form closes itself after that many seconds. For example, 5
            // gives an Interval of 5000 ms. A value that is not a number makes int.Parse throw
            // before the window opens.
            if (args.Length > 0)
            {
                // This is the Windows Forms timer, so Tick runs on the UI thread, which is the
                // thread that may call form.Close.
                var close = new Timer { Interval = int.Parse(args[0]) * 1000 };
                close.Tick += (s, e) => form.Close();
                close.Start();
            }
            form.Shown += (s, e) => Console.WriteLine("Window shown.");
            // Application.Run blocks until the form closes, so "Window closed." appears only after
            // that.
            Application.Run(form);
            Console.WriteLine("Window closed.");
        }

        /// <summary>
        /// Returns a new 16×16 bitmap filled with one colour; nothing in this program disposes it.
        /// </summary>
        private static Image Square(Color color)
        {
            var image = new Bitmap(16, 16);
            // Only the Graphics is disposed when the block ends; the bitmap it drew on is
            // returned.
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(color);
            }
            return image;
        }
    }
}
