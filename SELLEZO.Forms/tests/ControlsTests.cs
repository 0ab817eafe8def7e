/*
 * Tests the library's Windows Forms controls under Mono. Most tests put the control on a Form,
 * drive it through public members or through protected event methods reached by reflection, and
 * then check its properties. Painting is checked through pixels of bitmaps from Drawing.Paint,
 * compared with Near. Around lets a drawn line land a pixel off and still match. PasteBox and
 * TitledTip are small subclasses that expose protected members or messages the tests need.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static SELLEZO.Forms.Tests.Drawing;

namespace SELLEZO.Forms.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Looks at the 3×3 block around (x, y) with a summed RGB tolerance of 120, so anti-aliased
        /// or shifted lines still count. The point must lie at least one pixel inside the bitmap,
        /// or GetPixel throws.
        /// </summary>
        static bool Around(Bitmap bitmap, int x, int y, Color color)
        {
            return Enumerable.Range(-1, 3).Any(dx => Enumerable.Range(-1, 3).Any(dy => Near(bitmap.GetPixel(x + dx, y + dy), color, 120)));
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // Finds the protected Control method by name and by the exact type of e, so a
            // KeyEventArgs selects OnKeyDown(KeyEventArgs). The method is then invoked on the
            // control.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        [Fact]
        public void CalloutLineSetsItsBoundsFromThePointAndDrawsLineAndTip()
        {
            using (var form = new Form())
            {
                var below = new CalloutLine { Location = new Point(100, 100), Size = new Size(100, 20), BorderColor = Color.Red, BorderWidth = 2 };
                form.Controls.Add(below);
                below.SetPoint(new Point(30, 40));
                // For a point below and to the right, the control is expected to align right and
                // far, with size 60×42 at (120, 100).
                Assert.Equal(new object[] { HorizontalAlignment.Right, StringAlignment.Far, new Size(60, 42), new Point(120, 100) },
                    new object[] { below.HorizontalAlignment, below.Alignment, below.Size, below.Location });
                var bitmap = Paint(below);
                // The line runs from the top centre (30, 0) to the tip at the bottom right (57, 39).
                Assert.True(Around(bitmap, 44, 20, Color.Red));
                Assert.True(Around(bitmap, 57, 39, Color.Red));
                // The bottom left corner must stay empty, which shows the tip is drawn on the
                // right.
                Assert.False(Around(bitmap, 5, 39, Color.Red));

                var above = new CalloutLine { Location = new Point(100, 100), Size = new Size(100, 20) };
                form.Controls.Add(above);
                above.SetPoint(new Point(-30, -40));
                // A point above and to the left flips both alignments to Left and Near and moves
                // the control up to Y 82.
                Assert.Equal(new object[] { HorizontalAlignment.Left, StringAlignment.Near, new Size(60, 37), new Point(120, 82) },
                    new object[] { above.HorizontalAlignment, above.Alignment, above.Size, above.Location });
                // A point with X 0 is expected to centre the line and shrink the control to 5
                // pixels wide.
                above.SetPoint(new Point(0, 10));
                Assert.Equal(HorizontalAlignment.Center, above.HorizontalAlignment);
                Assert.Equal(5, above.Width);
            }
        }

        [Fact]
        public void CheckBoxPaintsItsBoxInTheStateColourBesideItsText()
        {
            using (var form = new Form())
            {
                var box = new CheckBox { Text = "Option", Size = new Size(120, 24), BoxBackColor = Color.Yellow, BoxCheckedBackColor = Color.Green, ForeColor = Color.Black };
                form.Controls.Add(box);
                // The same control is painted before and after Checked changes, and (3, 15) is
                // expected to lie inside the box both times.
                var unchecked_ = Paint(box);
                box.Checked = true;
                var checked_ = Paint(box);
                Assert.True(Near(unchecked_.GetPixel(3, 15), Color.Yellow));
                Assert.True(Near(checked_.GetPixel(3, 15), Color.Green));
                // Columns 22 to 81 right of the box must hold at least one dark pixel from the
                // black text.
                Assert.Contains(Enumerable.Range(22, 60).SelectMany(x => Enumerable.Range(0, 24).Select(y => checked_.GetPixel(x, y))), p => p.GetBrightness() < 0.3f);
            }
        }

        [Fact]
        public void FixedRowLengthLabelBreaksEveryRowLength()
        {
            var label = new FixedRowLengthLabel { RowLength = 4 };
            label.Text = "abcdefghij";
            // Ten characters at RowLength 4 break into rows of 4, 4 and 2 joined by CRLF, which
            // makes three rows.
            Assert.Equal("abcd\r\nefgh\r\nij", label.Text);
            Assert.Equal(3, label.RowCount);
            label.Text = "abcdefgh";
            // Eight characters end in a trailing CRLF, and the empty row after it still counts, so
            // RowCount stays 3. Null text counts as one row.
            Assert.Equal("abcd\r\nefgh\r\n", label.Text);
            Assert.Equal(3, label.RowCount);
            label.Text = null;
            Assert.Equal(1, label.RowCount);
        }

        [Fact]
        public void FixedRowWidthLabelWrapsAtTheWidthAndAgainWhenItChanges()
        {
            var label = new FixedRowWidthLabel();
            var text = "WWWWWWWWWWWW";
            // Three W's set the width limit, so twelve W's must wrap into more than two rows.
            label.MaxRowWidth = TextRenderer.MeasureText("WWW", label.Font).Width;
            label.Text = text;
            var rows = label.Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.True(rows.Length > 2);
            Assert.Equal(rows.Length, label.RowCount);
            // Joining the rows gives the text back, so wrapping only inserts line breaks and drops
            // no character.
            Assert.Equal(text, string.Concat(rows));
            // Each row but the last must fit within the width once its final character is removed.
            // A row may pass the limit only with the character that overflowed it.
            Assert.All(rows.Take(rows.Length - 1), r => Assert.True(TextRenderer.MeasureText(r.Substring(0, r.Length - 1), label.Font).Width <= label.MaxRowWidth));
            // Widening the limit is expected to rewrap from the original text and remove every
            // break.
            label.MaxRowWidth = 1000;
            Assert.Equal(text, label.Text);
            Assert.Equal(1, label.RowCount);
            label.Text = null;
            Assert.Equal("", label.Text);
        }

        [Fact]
        public void NumericUpDownLimitsConvertsAndCommitsTypedText()
        {
            using (var form = new Form())
            {
                var box = new NumericUpDown { DecimalPlaces = 2 };
                form.Controls.Add(box);
                box.SetLimit(50, 100, 0);
                box.SetLimit(150, 120, 10);
                // After both calls, the limits and value are 150, 10 and 150, and the box is not
                // marked as edited. Its text is grey (68, 68, 68).
                Assert.Equal(new object[] { 150m, 10m, 150m, false }, new object[] { box.Maximum, box.Minimum, box.Value, box.IsUpdate });
                Assert.Equal(Color.FromArgb(68, 68, 68), box.ObjectTextBox.ForeColor);
                box.Value = 1000;
                // 1000 is above Maximum and is clamped to 150.
                Assert.Equal(150m, box.Value);
                // A value that differs from the committed one marks the box as edited and turns
                // its text blue. It shows with two decimals as "25.40".
                box.Value = 25.4m;
                Assert.True(box.IsUpdate);
                Assert.Equal(Color.FromArgb(0, 116, 190), box.ObjectTextBox.ForeColor);
                Assert.Equal("25.40", box.ObjectTextBox.Text);

                // In inches, 25.4 mm shows as 1.000 and Increment becomes 0.0254. Typing 2.5 and
                // pressing Enter stores 2.5 × 25.4 = 63.5 as Value.
                box.Unit = NumericUpDown.DisplayUnit.Inch;
                Assert.Equal("1.000", box.ObjectTextBox.Text);
                Assert.Equal(0.0254m, box.Increment);
                box.ObjectTextBox.Text = "2.5";
                Raise(box.ObjectTextBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(63.5m, box.Value);
                Assert.Equal("2.500", box.ObjectTextBox.Text);

                box.Unit = NumericUpDown.DisplayUnit.Mm;
                // On validation, text that is not a number is rejected and the display returns to
                // the value in millimetres, 63.50.
                box.ObjectTextBox.Text = "abc";
                Raise(box.ObjectTextBox, "OnValidated", EventArgs.Empty);
                Assert.Equal("63.50", box.ObjectTextBox.Text);
                // Typed text is rounded to DecimalPlaces: 12.346 becomes 12.35.
                box.ObjectTextBox.Text = "12.346";
                Raise(box.ObjectTextBox, "OnValidated", EventArgs.Empty);
                Assert.Equal(12.35m, box.Value);

                // The one-argument SetLimit is expected to commit the current value, which clears
                // the edited state and turns the text grey again.
                box.SetLimit(12.35m);
                Assert.False(box.IsUpdate);
                Assert.Equal(Color.FromArgb(68, 68, 68), box.ObjectTextBox.ForeColor);
            }
        }

        /// <summary>
        /// A PTextBox that receives a paste message as Windows would send it. Mono's default window
        /// procedure ignores WM_PASTE, so here it pastes as a Windows edit control does.
        /// </summary>
        class PasteBox : PTextBox
        {
            public void SendPaste(string text)
            {
                // The text goes on the clipboard first because Paste reads it from there.
                Clipboard.SetText(text);
                // The message goes through WndProc, so PTextBox's own message handling sees the
                // paste before DefWndProc does.
                var message = Message.Create(Handle, 0x0302, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref message);
            }

            protected override void DefWndProc(ref Message m)
            {
                // Paste runs only if PTextBox passes the message on to DefWndProc.
                if (m.Msg == 0x0302) Paste();
                else base.DefWndProc(ref m);
            }
        }

        [Fact]
        public void TextBoxesColourEditedTextAndFilterPastes()
        {
            using (var form = new Form())
            {
                var box = new PlaceHolderTextBox();
                form.Controls.Add(box);
                object sender = null;
                // The sender is captured to show that TextChanged comes from the inner PTextBox,
                // not from the outer control.
                box.TextChanged += (s, e) => sender = s;
                box.CommitText = "abc";
                // EditText equal to CommitText leaves the box unedited. A different value turns
                // the inner text blue, and returning to "abc" turns it black again.
                Assert.False(box.IsUpdate);
                box.EditText = "abd";
                Assert.True(box.IsUpdate);
                Assert.IsType<PTextBox>(sender);
                var inner = (PTextBox)sender;
                Assert.Equal(Color.FromArgb(0, 116, 190), inner.ForeColor);
                box.EditText = "abc";
                Assert.Equal(Color.Black, inner.ForeColor);

                // With ImeMode Disable, a pasted text containing a space is expected to be dropped
                // whole, while "AB12" is accepted.
                var paste = new PasteBox { ImeMode = ImeMode.Disable };
                form.Controls.Add(paste);
                paste.SendPaste("AB 12");
                Assert.Equal("", paste.Text);
                paste.SendPaste("AB12");
                Assert.Equal("AB12", paste.Text);
            }
        }

        [Fact]
        public void ProgressBarPaintsTheValueShareInBarColor()
        {
            using (var form = new Form())
            {
                var bar = new ProgressBar { Size = new Size(200, 20), Minimum = 0, Maximum = 50, Value = 20, BarColor = Color.Magenta, BarBackColor = Color.Yellow };
                form.Controls.Add(bar);
                // Mono's own theme then draws its progress blocks over the bar, so the control's
                // painting is looked at on its own.
                var bitmap = new Bitmap(bar.Width, bar.Height);
                using (var g = Graphics.FromImage(bitmap))
                {
                    Raise(bar, "OnPaintBackground", new PaintEventArgs(g, bar.ClientRectangle));
                }
                // 200 × 20 / 50 = 80, so pixels 0 to 79 must be magenta and the other 120 yellow.
                // Integer division matches whole pixels.
                var width = bar.ClientSize.Width * 20 / 50;
                Assert.All(Enumerable.Range(0, width), x => Assert.True(Near(bitmap.GetPixel(x, 10), Color.Magenta, 10)));
                Assert.All(Enumerable.Range(width, bar.ClientSize.Width - width), x => Assert.True(Near(bitmap.GetPixel(x, 10), Color.Yellow, 10)));
            }
        }

        class TitledTip : ToolTip
        {
            /// <summary>
            /// These members are protected in the library's ToolTip, so the subclass exposes them
            /// to the test.
            /// </summary>
            public Control Shown => currentDisabledToolTipControl;
            public void RaisePopup(Control control) => ToolTip_Popup(this, new PopupEventArgs(control, control, false, Size.Empty));
        }

        [Fact]
        public void ToolTipKeepsTitlesAndShowsOverDisabledChildren()
        {
            using (var form = new Form { Size = new Size(300, 200) })
            using (var tip = new TitledTip())
            {
                var panel = new Panel { Dock = DockStyle.Fill };
                var button = new Button { Location = new Point(10, 10), Size = new Size(80, 30), Enabled = false };
                var other = new Label { Location = new Point(10, 60) };
                panel.Controls.Add(button);
                panel.Controls.Add(other);
                form.Controls.Add(panel);
                tip.SetToolTip(button, "OK", "Title");
                tip.SetToolTip(other, "A caption long enough", "T");
                // The short text is expected to be padded with eight spaces. The longer caption
                // comes back unchanged.
                Assert.Equal("OK" + new string(' ', 8), tip.GetToolTip(button));
                Assert.Equal("A caption long enough", tip.GetToolTip(other));
                tip.RaisePopup(button);
                Assert.Equal("Title", tip.ToolTipTitle);
                // A control with no tip is expected to show the default title "Hint".
                tip.RaisePopup(panel);
                Assert.Equal("Hint", tip.ToolTipTitle);

                form.Show();
                // (20, 20) in the panel lies inside the disabled button, which spans 10 to 90
                // across and 10 to 40 down. The tip therefore tracks that button until the mouse
                // leaves.
                tip.ToolTipBase_MouseMove(panel, new MouseEventArgs(MouseButtons.None, 0, 20, 20, 0));
                Assert.Same(button, tip.Shown);
                tip.ToolTipBase_MouseLeave(panel, EventArgs.Empty);
                Assert.Null(tip.Shown);

                // RemoveAll must clear both the texts and the stored titles.
                tip.RemoveAll();
                Assert.Equal("", tip.GetToolTip(button));
                tip.RaisePopup(button);
                Assert.Equal("Hint", tip.ToolTipTitle);
            }
        }

        [Fact]
        public void PlaceHolderTextBoxIsCreatedWithItsLayoutAndShowsEditText()
        {
            using (var box = new PlaceHolderTextBox())
            {
                box.EditText = "abc";
                Assert.Equal("abc", box.EditText);
                // The first child is expected to hold one TableLayoutPanel with Percent, Absolute
                // and Percent rows, and the edit control sits in the middle row.
                var inner = box.Controls[0].Controls.OfType<TableLayoutPanel>().Single();
                Assert.Equal(new[] { SizeType.Percent, SizeType.Absolute, SizeType.Percent }, inner.RowStyles.Cast<RowStyle>().Select(s => s.SizeType).ToArray());
                Assert.Equal(1, inner.GetRow(inner.Controls[0]));
                Assert.Equal("abc", inner.Controls[0].Text);
            }
        }
    }
}
