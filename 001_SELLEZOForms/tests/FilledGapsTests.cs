using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SELLEZO.Forms;
using Xunit;

namespace SELLEZO.Forms.Tests
{
    public class FilledGapsTests
    {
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
                grid.Sort(column, ListSortDirection.Ascending);
                Assert.Equal(new[] { 1, 2, 3 }, list.Select(i => i.Number));
                Assert.Equal(new object[] { 1, 2, 3 }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Number"].Value));
                grid.Sort(column, ListSortDirection.Descending);
                Assert.Equal(new[] { 3, 2, 1 }, list.Select(i => i.Number));
                Assert.Equal(ListSortDirection.Descending, ((IBindingList)list).SortDirection);
            }
        }

        [Fact]
        public void PlaceHolderTextBoxIsCreatedWithItsLayoutAndShowsEditText()
        {
            using (var box = new PlaceHolderTextBox())
            {
                box.EditText = "abc";
                Assert.Equal("abc", box.EditText);
                var inner = box.Controls[0].Controls.OfType<TableLayoutPanel>().Single();
                Assert.Equal(new[] { SizeType.Percent, SizeType.Absolute, SizeType.Percent }, inner.RowStyles.Cast<RowStyle>().Select(s => s.SizeType).ToArray());
                Assert.Equal(1, inner.GetRow(inner.Controls[0]));
                Assert.Equal("abc", inner.Controls[0].Text);
            }
        }

        static Bitmap PaintGridWithCurrentRow(bool showArrow)
        {
            using (var form = new Form())
            {
                var grid = new IndexedDataGridView { RowHeadersIsShowArrow = showArrow, RowHeaderAlignment = HorizontalAlignment.Right, Size = new Size(200, 100) };
                grid.Columns.Add("A", "A");
                grid.AllowUserToAddRows = false;
                grid.Rows.Add("x");
                grid.Rows.Add("y");
                form.Controls.Add(grid);
                grid.CreateControl();
                grid.CurrentCell = grid.Rows[0].Cells[0];
                var bitmap = new Bitmap(grid.Width, grid.Height);
                grid.DrawToBitmap(bitmap, new Rectangle(0, 0, grid.Width, grid.Height));
                var header = grid.GetCellDisplayRectangle(-1, 0, false);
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
            Assert.True(DarkPixels(PaintGridWithCurrentRow(true)) > 5);
            Assert.Equal(0, DarkPixels(PaintGridWithCurrentRow(false)));
        }
    }
}
