/*
 * Paints its own check box: a 16×16 rounded square at the left edge, vertically centered and
 * filled with one of two colors depending on Checked. A menu checkmark is added when checked, then
 * a border, then the text 5 pixels to the right of the box. OnPaint clears the whole control
 * first, replacing a Transparent BackColor with the parent's color. GetRoundRect builds the
 * square's outline once, and that outline is used for both the fill and the border. The appearance
 * properties are plain auto-properties, so a change shows only at the next repaint. BeginInit and
 * EndInit do nothing.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
	/// <summary>
	/// チェックボックスコントロール
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.CheckBox))]
	public class CheckBox : System.Windows.Forms.CheckBox, ISupportInitialize
	{
		#region Browsable Item

		/// <summary>
		/// チェックマークの色を取得または設定します。
		/// </summary>
		[Description("チェックマークの色です。")]
		[Category("表示")]
		[DefaultValue(typeof(Color), "White")]
		public Color CheckColor { get; set; } = Color.White;

		/// <summary>
		/// ボックスの枠色を取得または設定します。
		/// </summary>
		[Description("チェックボックスの枠色です。")]
		[Category("表示")]
		[DefaultValue(typeof(Color), "Silver")]
		public Color BoxBorderColor { get; set; } = Color.Silver;

		/// <summary>
		/// ボックスの枠サイズを取得または設定します。
		/// </summary>
		[Description("チェックボックスの枠線サイズです。")]
		[Category("表示")]
		[DefaultValue(0.7F)]
		public float BoxBorderWeight { get; set; } = 0.7F;

		/// <summary>
		/// 角の丸みサイズを取得または設定します。
		/// </summary>
		[Description("チェックボックスの角丸の大きさです。")]
		[Category("表示")]
		[DefaultValue(typeof(int), "2")]
		public int CornerSize { get; set; } = 2;

		/// <summary>
		/// ボックスの背景色を取得または設定します。
		/// </summary>
		[Description("チェックボックスの背景色です。")]
		[Category("表示")]
		[DefaultValue(typeof(Color), "White")]
		public Color BoxBackColor { get; set; } = Color.White;

		/// <summary>
		/// ボックスの背景色を取得または設定します。
		/// </summary>
		[Description("チェック状態時のチェックボックスの背景色です。")]
		[Category("表示")]
		[DefaultValue(typeof(Color), "0, 116, 190")]
		public Color BoxCheckedBackColor { get; set; } = Color.FromArgb(0, 116, 190);

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CheckBox() : base()
		{
		}

		/// <summary>
		/// 初期化中
		/// </summary>
		public void BeginInit()
		{
		}

		/// <summary>
		/// 初期化ん
		/// </summary>
		public void EndInit()
		{
		}

		/// <summary>
		/// 最新の背景色を取得します。
		/// </summary>
		protected Color _currentBackColor
		{
			// Graphics.Clear paints a solid color, so Transparent is replaced by the parent's
			// BackColor. Without a parent the color stays Transparent.
			get
			{
				if (this.BackColor == Color.Transparent)
				{
					return this.Parent?.BackColor ?? this.BackColor;
				}
				return this.BackColor;
			}
		}

		/// <summary>
		/// 最新の背景色を取得します。
		/// </summary>
		protected Color _currentBoxBackColor
		{
			get
			{
				return Checked ? BoxCheckedBackColor : BoxBackColor;
			}
		}

		/// <summary>
		/// 描画
		/// </summary>
		protected override void OnPaint(PaintEventArgs pevent)
		{
			// Clearing erases everything, so every part, including the text, is drawn again on
			// each paint.
			pevent.Graphics.Clear(_currentBackColor);
			var size = new Size(16, 16);
			// Integer division centers the box vertically. Example: a Height of 21 puts the box at
			// Y = 2.
			var location = new Point(0, (this.Height - size.Height) / 2);
			var rect = new Rectangle(location, size);
			// One path serves for both the fill and the border, and it is disposed at the end of
			// OnPaint.
			var gp = GetRoundRect(rect, CornerSize);
			using (var brush = new SolidBrush(_currentBoxBackColor))
			{
				pevent.Graphics.FillPath(brush, gp);
			}
			if (this.Checked == true)
			{
				// チェックボックスの色をチェックボックスの背景色と同じにすることで
				// 枠線が見えないようになり、実質、枠無し状態となる。
				ControlPaint.DrawMenuGlyph(pevent.Graphics, rect.X + 2, rect.Y, rect.Width - 2, rect.Height, MenuGlyph.Checkmark, this.CheckColor, _currentBoxBackColor);
			}
			// The border is drawn last so it sits on top of the fill and the checkmark.
			using (var pen = new Pen(BoxBorderColor, BoxBorderWeight) { LineJoin = LineJoin.Round })
			{
				pevent.Graphics.DrawPath(pen, gp);
			}
			using (var sb = new SolidBrush(this.ForeColor))
			{
				// The text starts at X = 21 (box width 16 plus 5) and is centered vertically by
				// FontHeight using integer division.
				pevent.Graphics.DrawString(this.Text, this.Font, sb, size.Width + 5, (this.Height - this.FontHeight) / 2);
			}
			gp.Dispose();
		}

		/// <summary>
		/// 角丸め四角形を描画
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="corner"></param>
		/// <returns></returns>
		protected virtual GraphicsPath GetRoundRect(Rectangle rect, int corner)
		{
			// Builds a closed clockwise outline from four quarter arcs in the corners joined by
			// straight edges. Each arc's bounding square is twice corner wide: corner 2 gives 4×4
			// arcs and edges inset by 2. With corner 0 no arcs are added and the edges form a
			// plain rectangle. The caller owns the returned path and must dispose it.
			var gp = new GraphicsPath();
			var _corner = corner << 1;
			gp.StartFigure();
			if (corner > 0)
			{
				gp.AddArc(rect.X, rect.Y, _corner, _corner, 180, 90);
			}
			gp.AddLine(rect.X + corner, rect.Y, rect.Right - corner, rect.Y);
			if (corner > 0)
			{
				gp.AddArc(rect.Right - _corner, rect.Y, _corner, _corner, 270, 90);
			}
			gp.AddLine(rect.Right, rect.Y + corner, rect.Right, rect.Bottom - corner);
			if (corner > 0)
			{
				gp.AddArc(rect.Right - _corner, rect.Bottom - _corner, _corner, _corner, 0, 90);
			}
			gp.AddLine(rect.Right - corner, rect.Bottom, rect.X + corner, rect.Bottom);
			if (corner > 0)
			{
				gp.AddArc(rect.X, rect.Bottom - _corner, _corner, _corner, 90, 90);
			}
			gp.AddLine(rect.X, rect.Bottom - corner, rect.X, rect.Y + corner);
			gp.CloseFigure();
			return gp;
		}
	}
}
