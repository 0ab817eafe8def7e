/*
 * Replaces the stock progress bar drawing with two flat fills: BarBackColor over the whole client
 * area, and BarColor over a width proportional to Value.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class ProgressBar : System.Windows.Forms.ProgressBar
    {
        [Description("プログレスバーの背景色です。")]
        [Category("表示")]
        [DefaultValue(typeof(Color), "220, 221, 221")]
        public Color BarBackColor { get; set; } = Color.FromArgb(220, 221, 221);

        [Description("プログレスバーの前景色です。")]
        [Category("表示")]
        [DefaultValue(typeof(Color), "101, 172, 216")]
        public Color BarColor { get; set; } = Color.FromArgb(101, 172, 216);

        public ProgressBar() : base()
        {
            // With UserPaint the control does all its own drawing, and AllPaintingInWmPaint with
            // double buffering keeps the two fills from flickering; the drawing lives in
            // OnPaintBackground.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //背景色を設定するブラシオブジェクトを作成
            using (Brush backgroundBrush = new SolidBrush(this.BarBackColor))
            {
                //プログレスバーの色を設定するブラシオブジェクトを作成
                using (Brush barBrush = new SolidBrush(this.BarColor))
                {
                    //背景全体の領域をブラシオブジェクで塗りつぶす
                    e.Graphics.FillRectangle(backgroundBrush, this.ClientRectangle);

                    //プログレスバーの全体の幅に対する値の割合を求める
                    int barWidth = (int)((double)this.ClientSize.Width * (this.Value - this.Minimum) / (this.Maximum - this.Minimum));
                    // Example: width 200, Minimum 0, Maximum 100 and Value 25 give 200*25/100 = 50
                    // pixels of bar, starting at the left edge and using the full height.
                    Rectangle barRectangle = new Rectangle(0, 0, barWidth, this.ClientSize.Height);

                    //バー領域を指定した色で塗りつぶす
                    e.Graphics.FillRectangle(barBrush, barRectangle);
                }
            }
        }
    }
}
