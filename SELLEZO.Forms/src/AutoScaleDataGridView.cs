/*
 * Extends DataGridView with DPI scaling of sizes, an optional always-visible vertical scroll bar,
 * and a clipboard capture of the whole grid. ApplyDpiScale treats AutoScaleDimensions as the DPI
 * the current sizes were laid out for, and afterwards resets it to the measured DPI. The scroll
 * bar is kept visible by showing it again from its own VisibleChanged handler, with a re-entry
 * flag as a guard. GetFullScreenShot moves the grid onto an enlarged temporary form so every
 * visible row and column can be drawn, then adds it back to the given parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class AutoScaleDataGridView : DataGridView
    {
        internal static class UnsafeNativeMethods
        {
            /// <summary>
            /// Used by SetWindowBounds to set the window rectangle through its handle; the last
            /// argument asks for a repaint.
            /// </summary>
            [DllImport("user32.dll", EntryPoint="MoveWindow")]
            internal static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bPepaint);
        }

        /// <summary>
        /// Set while ShowVerticalScrollBar shows the bar, so the VisibleChanged event raised by
        /// Show does not re-enter it.
        /// </summary>
        private bool disableInterrupt = false;
        /// <summary>
        /// DPI that the current row heights correspond to; starts at 96 and is replaced with the
        /// measured DPI at the end of ApplyDpiScale.
        /// </summary>
        public SizeF AutoScaleDimensions
        {
            get;
            set;
        } = new SizeF(96, 96);

        /// <summary>
        /// Header style seen by the previous header-style change event; null until the first one.
        /// </summary>
        private DataGridViewCellStyle _oldColumnHeadersDefaultCellStyle;

        /// <summary>
        /// 強制表示するスクロールバー
        /// </summary>
        [Browsable(true)]
        [Description("強制表示するスクロールバー種類")]
        [Category("表示")]
        public ScrollBars ForceDisplayScrollBar
        {
            get;
            set;
        } = ScrollBars.Vertical;

        public AutoScaleDataGridView()
        {
            ColumnHeadersDefaultCellStyleChanged += new EventHandler(AutoScaleDataGridView_ColumnHeadersDefaultCellStyleChanged);
            this.DoubleBuffered = true;
            AutoGenerateColumns = false;
            
            // Property initializers run before this body, so ForceDisplayScrollBar still holds its
            // Vertical default here.
            if(!DesignMode && ForceDisplayScrollBar == ScrollBars.Vertical)
            {
                VerticalScrollBar.Visible = true;
                VerticalScrollBar.VisibleChanged += new EventHandler(VerticalScrollBar_VisibleChanged);
                VerticalScrollBar.SetBounds(VerticalScrollBar.Location.X, VerticalScrollBar.Location.Y, VerticalScrollBar.Width, Height);
            }
        }

        /// <summary>
        /// Returns null when DataSource is not a BindingSource or the item is not a T; an index
        /// outside the list throws from the list.
        /// </summary>
        public T GetSourceItem<T>(int index) where T : class
        {
            return (DataSource as BindingSource)?.List[index] as T;
        }

        /// <summary>
        /// X軸方向のDPI
        /// </summary>
        public float DpiX
        {
            // Each read creates and disposes a temporary Form and Graphics to measure the DPI.
            get
            {
                using (var form = new System.Windows.Forms.Form())
                using (var g = form.CreateGraphics())
                {
                    return g.DpiX;
                }
            }
        }

        /// <summary>
        /// Y軸方向のDPI
        /// </summary>
        public float DpiY
        {
            get
            {
                using (var form = new System.Windows.Forms.Form())
                using (var g = form.CreateGraphics())
                {
                    return g.DpiY;
                }
            }
        }

        /// <summary>
        /// Rows scale by measured DpiY over AutoScaleDimensions.Height: 144 / 96 = 1.5 turns a
        /// 22-pixel row into 33, and casts truncate, so 22 × 1.25 = 27.5 gives 27. Widths and the
        /// header height use the factors from Common instead. Because AutoScaleDimensions then
        /// takes the measured DPI, a second call at the same DPI leaves row heights unchanged.
        /// </summary>
        public void ApplyDpiScale()
        {
            float heightCoef = DpiY / AutoScaleDimensions.Height;
            // Column
            foreach (DataGridViewColumn column in Columns)
            {
                column.Width = (int)(column.Width * Common.DpiScaleX);
            }
            // Row
            foreach (DataGridViewRow row in Rows)
            {
                row.Height = (int)(row.Height * heightCoef);
            }
            // Rows added later take their height from the template.
            RowTemplate.Height = (int)(RowTemplate.Height * heightCoef);
            RowHeadersWidth = (int)(RowHeadersWidth * Common.DpiScaleX);
            ColumnHeadersHeight = (int)(ColumnHeadersHeight * Common.DpiScaleY);
            AutoScaleDimensions = new SizeF(DpiX, DpiY);
        }

        /// <summary>
        /// 縦のスクロールバーを表示する
        /// </summary>
        private void ShowVerticalScrollBar()
        {
            if (!VerticalScrollBar.Visible && !disableInterrupt)
            {
                disableInterrupt = true;
                int width = VerticalScrollBar.Width;
                // Point(int) takes X from the low 16 bits and Y from the high 16 bits, so a client
                // width of 500 with a 17-pixel bar gives (483, 0).
                VerticalScrollBar.Location = new Point(ClientRectangle.Width - width);
                VerticalScrollBar.Size = new Size(width, ClientRectangle.Height);
                try
                {
                    VerticalScrollBar?.Show();
                }
                catch (Exception)
                {
                }
                finally
                {
                    disableInterrupt = false;
                }
            }
        }

        private void VerticalScrollBar_VisibleChanged(object sender, EventArgs e)
        {
            if(ForceDisplayScrollBar == ScrollBars.Vertical)
            {
                ShowVerticalScrollBar();
            }
        }

        /// <summary>
        /// Width is the row header plus the visible columns, and height is the column header plus
        /// the visible rows, e.g. 40 + 3 × 100 = 340 by 25 + 10 × 22 = 245.
        /// </summary>
        public void GetFullScreenShot(Control parent)
        {
            int width = RowHeadersWidth + Columns.GetColumnsWidth(DataGridViewElementStates.Visible);
            int height = ColumnHeadersHeight + Rows.GetRowsHeight(DataGridViewElementStates.Visible);
            using (Form tempForm = new Form())
            {
                Rectangle rect = new Rectangle(0, 0,
                    width + SystemInformation.VerticalScrollBarWidth + SystemInformation.FrameBorderSize.Width * 2 + SystemInformation.VerticalScrollBarWidth,
                    height + SystemInformation.ToolWindowCaptionHeight + SystemInformation.FrameBorderSize.Height * 2 + SystemInformation.HorizontalScrollBarHeight);
                SetWindowBounds(tempForm, rect);
                // Adding the grid here takes it out of its current parent. The finally block adds
                // it back, but only when parent is not null.
                tempForm.Controls.Add(this);
                try
                {
                    using (var bitmap = CaptureWindow(width, height))
                    {
                        if (bitmap != null)
                        {
                            Clipboard.SetImage(bitmap);
                        }
                    }
                }
                finally
                {
                    if (parent != null)
                        parent.Controls.Add(this);
                }
            }
        }

        private void SetWindowBounds(Form form, Rectangle rect)
        {
            int width = MaximumSize.Width;
            int height = MaximumSize.Height;
            if(form.MaximumSize.Width < rect.Width)
            {
                width = rect.Width;
            }
            if(form.MaximumSize.Height < rect.Height)
            {
                height = rect.Height;
            }
            form.MaximumSize = new System.Drawing.Size(width, height);
            UnsafeNativeMethods.MoveWindow(form.Handle, rect.X, rect.Y, rect.Width, rect.Height, true);
            UpdateBounds();
        }

        /// <summary>
        /// Draws only the area of the given size from the top-left corner; the caller owns and
        /// disposes the bitmap.
        /// </summary>
        Bitmap CaptureWindow(int width, int height)
        {
            Rectangle wndRect = new Rectangle(0, 0, width, height);
            Bitmap captDest = new Bitmap(width, height);
            DrawToBitmap(captDest, wndRect);
            return captDest;
        }

        private void AutoScaleDataGridView_ColumnHeadersDefaultCellStyleChanged(object sender, EventArgs e)
        {
            // When the font for the cells changed refresh the control
            DataGridViewCellStyle style = ColumnHeadersDefaultCellStyle;
            // Setting the font to null and then back makes the style report a change, so the
            // headers are laid out again with that font.
            if (_oldColumnHeadersDefaultCellStyle == null || _oldColumnHeadersDefaultCellStyle.Font != style.Font)
            {
                Font font = style.Font;
                style.Font = null;
                style.Font = font;
            }
            _oldColumnHeadersDefaultCellStyle = style;
        }

        /// <summary>
        /// Repaints the whole grid after each width change, so custom header and divider painting
        /// follows the new column edges.
        /// </summary>
        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            this.Refresh();
        }
    }
}
