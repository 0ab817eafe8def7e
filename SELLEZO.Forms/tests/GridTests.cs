/*
 * Tests the library's grid classes, its grid cells and SortableBindingList. OnForm gives each grid
 * a fixed 400×200 size, no new-row line and a created handle on a form, so cell rectangles and
 * painting work. Painting checks read pixels at points inside GetCellDisplayRectangle results.
 * ExpectText renders a reference text and compares its set of dark pixels with the grid's by
 * intersection over union. Behaviour is triggered through public members, or through protected
 * methods exposed by ClickableGrid or called by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static SELLEZO.Forms.Tests.Drawing;

namespace SELLEZO.Forms.Tests
{
    public class GridTests
    {
        /// <summary>An EnclosedDataGridView that a test can click like the grid does.</summary>
        public class ClickableGrid : EnclosedDataGridView
        {
            /// <summary>
            /// OnCellClick is protected, so this stands in for a mouse click without any mouse
            /// input.
            /// </summary>
            public void ClickCell(int column, int row) => OnCellClick(new DataGridViewCellEventArgs(column, row));
        }

        static T OnForm<T>(T grid, Form form, params DataGridViewColumn[] columns) where T : DataGridView
        {
            grid.Size = new Size(400, 200);
            // With no new-row line, row indices and counts match the rows the test adds.
            grid.AllowUserToAddRows = false;
            grid.Columns.AddRange(columns);
            form.Controls.Add(grid);
            grid.CreateControl();
            return grid;
        }

        /// <summary>
        /// Halves use integer division, so a 60-wide cell at X 0 has its centre at X 30.
        /// </summary>
        static Point Center(Rectangle r) => new Point(r.X + r.Width / 2, r.Y + r.Height / 2);

        /// <summary>The dark pixels of a rectangle, as points relative to it.</summary>
        static HashSet<Point> Ink(Bitmap bitmap, Rectangle r)
        {
            // Pixels with brightness below 0.4 count as ink. Points are stored relative to the
            // rectangle, so two images at different places can be compared.
            var ink = new HashSet<Point>();
            for (int x = 0; x < r.Width; x++)
                for (int y = 0; y < r.Height; y++)
                    if (bitmap.GetPixel(r.X + x, r.Y + y).GetBrightness() < 0.4f) ink.Add(new Point(x, y));
            return ink;
        }

        class Named
        {
            public string Name { get; set; }
        }

        [Fact]
        public void AutoScaleDataGridViewScalesSizesFindsItemsAndTakesAScreenShot()
        {
            using (var form = new Form())
            using (var panel = new Panel())
            {
                form.Controls.Add(panel);
                // At a screen DPI of 96 and AutoScaleDimensions of 48, heights are expected to
                // double (22 → 44). Widths scale by Common.DpiScaleX.
                var grid = new AutoScaleDataGridView { AutoScaleDimensions = new SizeF(48, 48), RowHeadersWidth = 40, ColumnHeadersHeight = 30 };
                grid.RowTemplate.Height = 22;
                OnForm(grid, form, new DataGridViewTextBoxColumn { Width = 100, DataPropertyName = "Name" });
                var list = new List<Named> { new Named { Name = "a" }, new Named { Name = "b" } };
                grid.DataSource = new BindingSource { DataSource = list };
                // The bound rows are only created when DataSource is set, so row 0's height is set
                // afterwards.
                grid.Rows[0].Height = 22;
                grid.ApplyDpiScale();
                Assert.Equal(96f, grid.DpiY);
                Assert.Equal(44, grid.Rows[0].Height);
                Assert.Equal(44, grid.RowTemplate.Height);
                Assert.Equal((int)(100 * Common.DpiScaleX), grid.Columns[0].Width);
                Assert.Equal((int)(40 * Common.DpiScaleX), grid.RowHeadersWidth);
                Assert.Equal((int)(30 * Common.DpiScaleY), grid.ColumnHeadersHeight);
                // AutoScaleDimensions becomes 96, so the second ApplyDpiScale must leave the
                // height at 44 instead of doubling it again.
                Assert.Equal(new SizeF(96, 96), grid.AutoScaleDimensions);
                grid.ApplyDpiScale();
                Assert.Equal(44, grid.Rows[0].Height);

                // The bound list item of row 1 is expected, and null comes back when it is not of
                // the requested type.
                Assert.Same(list[1], grid.GetSourceItem<Named>(1));
                Assert.Null(grid.GetSourceItem<Form>(1));

                // The grid must end up parented to the panel that was passed in.
                grid.GetFullScreenShot(panel);
                Assert.Same(panel, grid.Parent);
            }
        }

        [Theory]
        [InlineData(HorizontalAlignment.Right, TextFormatFlags.Right)]
        [InlineData(HorizontalAlignment.Left, TextFormatFlags.Left)]
        public void IndexedDataGridViewNumbersTheRowHeaders(HorizontalAlignment alignment, TextFormatFlags flags)
        {
            using (var form = new Form())
            {
                // Starting at 0 and rising by 10, row 3's header reads 0 + 3 × 10 = 30, and the
                // header corner shows "No".
                var grid = OnForm(new IndexedDataGridView { RowHeaderStartIndex = 0, RowHeaderIncrease = 10, RowHeaderAlignment = alignment, RowHeaderText = "No", RowHeadersWidth = 60 },
                    form, new DataGridViewTextBoxColumn());
                for (int i = 0; i < 4; i++) grid.Rows.Add("");
                var bitmap = Paint(grid);
                ExpectText(bitmap, grid.GetCellDisplayRectangle(-1, 3, false), "30", grid.RowHeadersDefaultCellStyle.Font, flags);
                ExpectText(bitmap, grid.GetCellDisplayRectangle(-1, -1, false), "No", grid.ColumnHeadersDefaultCellStyle.Font, TextFormatFlags.HorizontalCenter);
            }
        }

        static void ExpectText(Bitmap bitmap, Rectangle cell, string text, Font font, TextFormatFlags flags)
        {
            // Trims 3 pixels from each side to keep cell borders and grid lines out of the
            // comparison.
            cell.Inflate(-3, -3);
            using (var expected = new Bitmap(cell.Width, cell.Height))
            {
                using (var g = Graphics.FromImage(expected))
                {
                    g.Clear(Color.White);
                    // The text is drawn vertically centred with the given horizontal flags, in a
                    // rectangle one pixel larger than the bitmap on every side.
                    TextRenderer.DrawText(g, text, font, new Rectangle(-1, -1, cell.Width + 2, cell.Height + 2), Color.Black, flags | TextFormatFlags.VerticalCenter);
                }
                // Anti-aliasing may differ by a pixel here and there, so most of the ink must match.
                var want = Ink(expected, new Rectangle(Point.Empty, expected.Size));
                var got = Ink(bitmap, cell);
                // Requires more than 10 ink pixels, so a reference that renders nothing cannot
                // pass.
                Assert.True(want.Count > 10);
                // Example: 90 shared ink points out of 100 in the union give 0.9, which passes. A
                // shift by a whole glyph would fall below 0.85.
                Assert.InRange(want.Intersect(got).Count() / (double)want.Union(got).Count(), 0.85, 1.0);
            }
        }

        [Fact]
        public void EnclosedDataGridViewOutlinesTheHighlightedColumns()
        {
            using (var form = new Form())
            {
                var grid = OnForm(new EnclosedDataGridView { EnclosedWidth = 2 }, form,
                    Enumerable.Range(0, 4).Select(i => (DataGridViewColumn)new DataGridViewTextBoxColumn { Width = 60 }).ToArray());
                grid.Rows.Add("", "", "", "");
                // The order of the indexes does not matter. Columns 0 and 2, left of the block and
                // its last column, get a 2-pixel divider, and the headers of columns 1 and 2 take
                // the highlight colours.
                grid.HighlightColumnIndexes = new List<int> { 2, 1 };
                Assert.Equal(new[] { 2, 0, 2, 0 }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.DividerWidth));
                Assert.Equal(new[] { Color.Empty, grid.HighlightBackColor, grid.HighlightBackColor, Color.Empty }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderCell.Style.BackColor));
                Assert.Equal(grid.HighlightForeColor, grid.Columns[1].HeaderCell.Style.ForeColor);
                var bitmap = Paint(grid);
                var left = grid.GetCellDisplayRectangle(0, 0, false);
                var right = grid.GetCellDisplayRectangle(2, 0, false);
                // The right edges of columns 0 and 2 form the outline's sides, while the middle of
                // column 2 stays uncoloured.
                Assert.True(Near(bitmap.GetPixel(left.Right - 1, Center(left).Y), grid.HighlightBackColor));
                Assert.True(Near(bitmap.GetPixel(right.Right - 1, Center(right).Y), grid.HighlightBackColor));
                Assert.False(Near(bitmap.GetPixel(Center(right).X, Center(right).Y), grid.HighlightBackColor));
                var header = grid.GetCellDisplayRectangle(1, -1, false);
                Assert.True(Near(bitmap.GetPixel(header.X + 3, header.Bottom - 3), grid.HighlightBackColor));

                // Index 4 is past the last column, and the test expects no outline at all. The
                // earlier header colours must also be cleared.
                grid.HighlightColumnIndexes = new List<int> { 3, 4 };
                Assert.All(grid.Columns.Cast<DataGridViewColumn>(), c => Assert.Equal(0, c.DividerWidth));
                Assert.Equal(Color.Empty, grid.Columns[3].HeaderCell.Style.BackColor);
                Assert.Equal(Color.Empty, grid.Columns[1].HeaderCell.Style.BackColor);
            }
        }

        [Fact]
        public void RadioButtonCellsSelectOnePerGroup()
        {
            using (var form = new Form())
            {
                var grid = OnForm(new ClickableGrid(), form,
                    new DataGridViewRadioButtonColumn { Width = 40, CheckColor = Color.Red },
                    new DataGridViewRadioButtonColumn { Width = 40 });
                for (int i = 0; i < 3; i++) grid.Rows.Add(false, false);
                // Mono's base cell painting reads the cell's own style, which it creates only on demand.
                foreach (DataGridViewRow row in grid.Rows) foreach (DataGridViewCell cell in row.Cells) cell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                // Giving column 1 its own group keeps column 0's cells in a separate group.
                foreach (DataGridViewRow row in grid.Rows) ((DataGridViewRadioButtonCell)row.Cells[1]).GroupName = "Other";
                grid.Rows[2].Cells[1].Value = true;
                // Clicking row 1 of column 0 checks only that cell in the column, and row 2 in the
                // other group stays checked.
                grid.ClickCell(0, 1);
                Assert.Equal(new object[] { false, true, false }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                Assert.Equal(true, grid.Rows[2].Cells[1].Value);

                grid.CurrentCell = grid.Rows[0].Cells[0];
                // DataGridViewCell.OnKeyDown is protected and takes the key and the row index.
                // Space is expected to check row 0 and clear row 1.
                typeof(DataGridViewCell).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid.Rows[0].Cells[0], new object[] { new KeyEventArgs(Keys.Space), 0 });
                Assert.Equal(new object[] { true, false, false }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                // A read-only cell must ignore both the click and Space.
                grid.Rows[2].Cells[0].ReadOnly = true;
                grid.ClickCell(0, 2);
                Assert.Equal(false, grid.Rows[2].Cells[0].Value);
                grid.CurrentCell = grid.Rows[2].Cells[0];
                typeof(DataGridViewCell).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid.Rows[2].Cells[0], new object[] { new KeyEventArgs(Keys.Space), 2 });
                Assert.Equal(false, grid.Rows[2].Cells[0].Value);

                var bitmap = Paint(grid);
                // The checked cell's centre must show its column's CheckColor, red, and the
                // unchecked cell's must not.
                Assert.True(Near(bitmap.GetPixel(Center(grid.GetCellDisplayRectangle(0, 0, false)).X, Center(grid.GetCellDisplayRectangle(0, 0, false)).Y), Color.Red));
                Assert.False(Near(bitmap.GetPixel(Center(grid.GetCellDisplayRectangle(0, 1, false)).X, Center(grid.GetCellDisplayRectangle(0, 1, false)).Y), Color.Red));

                // Two columns of one group: the clicked cell alone is checked.
                foreach (DataGridViewRow row in grid.Rows) ((DataGridViewRadioButtonCell)row.Cells[1]).GroupName = "Group0";
                // With both columns in one group, the click clears row 0 of column 0 and row 2 of
                // column 1. Row-major, only row 1's second cell stays true.
                grid.ClickCell(1, 1);
                Assert.Equal(new object[] { false, false, false, true, false, false }, grid.Rows.Cast<DataGridViewRow>().SelectMany(r => new[] { r.Cells[0].Value, r.Cells[1].Value }));
            }
        }

        [Fact]
        public void SelectedIconCellShowsTheImageOfItsState()
        {
            using (var form = new Form())
            using (Image image = new Bitmap(4, 4), selected = new Bitmap(4, 4), own = new Bitmap(4, 4))
            {
                var grid = OnForm(new DataGridView(), form, new DataGridViewSelectedIconColumn { Image = image, SelectedImage = selected }, new DataGridViewTextBoxColumn());
                grid.Rows.Add(null, "x");
                grid.Rows.Add(null, "y");
                var cell = (DataGridViewSelectedIconCell)grid.Rows[1].Cells[0];
                // Clearing the selection first leaves the cell unselected, so it shows Image
                // before Selected is set.
                grid.ClearSelection();
                Assert.Same(image, cell.FormattedValue);
                cell.Selected = true;
                Assert.Same(selected, cell.FormattedValue);
                // An image set on the cell itself replaces the column's SelectedImage.
                cell.SelectedImage = own;
                Assert.Same(own, cell.FormattedValue);
            }
        }

        [Fact]
        public void ColorCheckBoxCellPaintsTheColouredBoxWhenTrue()
        {
            using (var form = new Form())
            {
                var grid = OnForm(new DataGridView(), form, new DataGridViewWithColorCheckBoxColumn { Width = 40 });
                grid.Rows.Add(true);
                grid.Rows.Add(false);
                grid.Rows.Add();
                grid.ClearSelection();
                var bitmap = Paint(grid);
                var blue = Color.FromArgb(0, 116, 190);
                // Corner is 6 pixels left of and 6 below the cell centre, where a checked box is
                // expected to be blue.
                Point Corner(int row) { var c = Center(grid.GetCellDisplayRectangle(0, row, false)); return new Point(c.X - 6, c.Y + 6); }
                Assert.True(Near(bitmap.GetPixel(Corner(0).X, Corner(0).Y), blue, 10));
                // The 12×12 area above and right of the corner must hold white pixels, as the mark
                // drawn on the blue box.
                Assert.Contains(Enumerable.Range(0, 12).SelectMany(x => Enumerable.Range(0, 12).Select(y => bitmap.GetPixel(Corner(0).X + x, Corner(0).Y - 12 + y))), p => Near(p, Color.White, 30));
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(Corner(1).X, Corner(1).Y).ToArgb());
                // The false row and the row with no value must both stay plain white at that
                // corner.
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(Corner(2).X, Corner(2).Y).ToArgb());
            }
        }

        public class Item
        {
            public int Number { get; set; }
            public string Text { get; set; }
        }

        [Fact]
        public void SortableBindingListSortsABoundGridAscendingThenDescending()
        {
            var list = new SortableBindingList<Item>
            {
                new Item { Number = 2, Text = "b" },
                new Item { Number = 3, Text = "c" },
                new Item { Number = 1, Text = "a" },
            };
            using (var grid = new DataGridView { AutoGenerateColumns = true, AllowUserToAddRows = false })
            using (var form = new Form())
            {
                form.Controls.Add(grid);
                grid.DataSource = list;
                var column = grid.Columns["Number"];
                // Sorting a grid bound to an IBindingList calls the list's ApplySortCore, so the
                // list itself is reordered, from 2, 3, 1 to 1, 2, 3.
                grid.Sort(column, ListSortDirection.Ascending);
                Assert.Equal(new[] { 1, 2, 3 }, list.Select(i => i.Number));
                // The grid rows follow the new order after the Reset that the sort raises.
                Assert.Equal(new object[] { 1, 2, 3 }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Number"].Value));
                grid.Sort(column, ListSortDirection.Descending);
                Assert.Equal(new[] { 3, 2, 1 }, list.Select(i => i.Number));
                Assert.Equal(ListSortDirection.Descending, ((IBindingList)list).SortDirection);
            }
        }

        static Bitmap PaintGridWithCurrentRow(bool showArrow)
        {
            using (var form = new Form())
            {
                // With right alignment the row number is drawn on the right, away from the
                // 16-pixel strip cut out below.
                var grid = new IndexedDataGridView { RowHeadersIsShowArrow = showArrow, RowHeaderAlignment = HorizontalAlignment.Right, Size = new Size(200, 100) };
                grid.Columns.Add("A", "A");
                grid.AllowUserToAddRows = false;
                grid.Rows.Add("x");
                grid.Rows.Add("y");
                form.Controls.Add(grid);
                grid.CreateControl();
                // Row 0 becomes the current row, so its header is where any current-row arrow is
                // drawn.
                grid.CurrentCell = grid.Rows[0].Cells[0];
                var bitmap = new Bitmap(grid.Width, grid.Height);
                grid.DrawToBitmap(bitmap, new Rectangle(0, 0, grid.Width, grid.Height));
                var header = grid.GetCellDisplayRectangle(-1, 0, false);
                // Only the leftmost 16 pixels of row 0's header are kept and counted.
                return bitmap.Clone(new Rectangle(header.X, header.Y, 16, header.Height), bitmap.PixelFormat);
            }
        }

        static int DarkPixels(Bitmap bitmap)
        {
            int count = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) count++;
            return count;
        }

        [Fact]
        public void RowHeaderWithoutArrowPaintsNoArrowInTheCurrentRow()
        {
            // With the arrow shown, more than 5 pixels must be dark. Without it, none may be.
            Assert.True(DarkPixels(PaintGridWithCurrentRow(true)) > 5);
            Assert.Equal(0, DarkPixels(PaintGridWithCurrentRow(false)));
        }
    }
}
