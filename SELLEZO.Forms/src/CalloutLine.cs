/*
 * Draws a leader line from one edge of a label to a round dot, and can resize and move the label
 * so the dot sits at a given offset from its current edge. Each of the five appearance properties
 * repaints when set. OnPaint lets the base label draw first, then DrawBorder draws the line and
 * dot scaled by Common.DpiScaleX and Common.DpiScaleY. SetPoint picks both directions from the
 * signs of the offset, and it reads AnchorLocation only after Alignment is updated, because the
 * anchor edge depends on it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
	/// <summary>
	/// 拡張コントロールクラス
	/// </summary>
	public class CalloutLine : System.Windows.Forms.Label
	{
		/// <summary>
		/// Horizontal side of the dot. With Center the dot sits straight above or below the line's
		/// plain end, which always stays at the horizontal center.
		/// </summary>
		private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Center;
		/// <summary>
		/// This field starts at the enum's first value, Near (dot at the top), which matches the
		/// DefaultValue attribute.
		/// </summary>
		private StringAlignment _alignment;
		private int _borderWidth = 1;
		private Color _borderColor = Color.FromArgb(120, 120, 120);
		/// <summary>
		/// Width and height of the dot in the units DrawBorder scales by the DPI factors. SetPoint
		/// and DrawBorder both use half of each to inset the dot from the edges.
		/// </summary>
		private SizeF _pointSize = new SizeF(5.0F, 5.0F);

		/// <summary>
		/// 引き出し線の左右方向です
		/// </summary>
		[Description("引き出し線の左右方向です")][DefaultValue(typeof(HorizontalAlignment), "Center")][Category("表示")]
		public HorizontalAlignment HorizontalAlignment
		{
			get { return _horizontalAlignment; }
			set { _horizontalAlignment = value; Refresh(); }
		}

		/// <summary>
		/// 引き出し線の上下方向です。Near=上, Far=下
		/// </summary>
		[Description("引き出し線の上下方向です。Near=上, Far=下")][DefaultValue(typeof(StringAlignment), "Near")][Category("表示")]
		public StringAlignment Alignment
		{
			get { return _alignment; }
			set { _alignment = value; Refresh(); }
		}

		/// <summary>
		/// 引き出し線の太さです
		/// </summary>
		[Description("引き出し線の太さです")][DefaultValue(1)][Category("表示")]
		public int BorderWidth
		{
			get { return _borderWidth; }
			set { _borderWidth = value; Refresh(); }
		}

		/// <summary>
		/// 引き出し線の色です
		/// </summary>
		[Description("引き出し線の色です")][DefaultValue(typeof(Color), "120, 120, 120")][Category("表示")]
		public Color BorderColor
		{
			get { return _borderColor; }
			set { _borderColor = value; Refresh(); }
		}

		/// <summary>
		/// 引き出し線の先端のサイズです
		/// </summary>
		[Description("引き出し線の先端のサイズです")][DefaultValue(typeof(SizeF), "5, 5")][Category("表示")]
		public SizeF PointSize
		{
			get { return _pointSize; }
			set { _pointSize = value; Refresh(); }
		}

		/// <summary>
		/// Point in parent coordinates at the control's horizontal center, on the edge where the
		/// line's plain end lies: the top edge for Far and the bottom edge otherwise. SetPoint
		/// keeps this point fixed while it resizes the control.
		/// </summary>
		private PointF AnchorLocation
		{
			get
			{
				switch (this.Alignment)
				{
					case StringAlignment.Far:
						return new PointF(Location.X + (Width / 2.0F), Location.Y);
					default:
						return new PointF(Location.X + (Width / 2.0F), Location.Y + Height);
				}
			}
		}

		/// <summary>
		/// 引き出し線を表示
		/// </summary>
		/// <param name="e">イベントデータ</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The base label paints its background and text first, so the line and dot are drawn
			// over them.
			base.OnPaint(e);
			var g = e.Graphics;
			// アンチエイリアスを有効にする
			g.SmoothingMode = SmoothingMode.AntiAlias;
			//枠線
			DrawBorder(g);
		}

		/// <summary>
		/// 指定した点に引き出し線を表示するように設定
		/// </summary>
		/// <param name="point">引き出し先の座標</param>
		public void SetPoint(Point point)
		{
			// The sign of each offset picks the direction. An X of 0 gives Center, a positive X
			// gives Right and a negative X gives Left. A Y above 0 gives Far (downward), and a Y
			// of 0 or below gives Near (upward). Both setters repaint.
			HorizontalAlignment = point.X == 0 ? HorizontalAlignment.Center : 0 < point.X ? HorizontalAlignment.Right : HorizontalAlignment.Left;
			Alignment = 0 < point.Y ? StringAlignment.Far : StringAlignment.Near;
			// This is read after Alignment is set, because the anchor edge depends on it. It is
			// also read before Size and Location change, so it reflects the old bounds.
			var anchor = AnchorLocation;
			// The width is twice the X offset, so the control stays centered on the anchor while
			// the dot reaches the offset on one side. For X = 0 the width is one dot. Example: X =
			// 30 at a scale of 1 gives a width of 60.
			var x = point.X == 0 ? this.PointSize.Width * Common.DpiScaleX : (Math.Abs(point.X) << 1) * Common.DpiScaleX;
			// Shift of the new top edge from the anchor. Going down there is no shift, because the
			// control hangs from the anchor. Going up the shift is Y plus half a dot, which lifts
			// the control above the anchor. Example: Y = -30 with a dot height of 5 gives -27.5.
			var y = Alignment == StringAlignment.Far ? 0 : (point.Y + (this.PointSize.Height / 2.0F)) * Common.DpiScaleY;
			// The height is the Y distance plus half a dot when going down, or minus half a dot
			// when going up. Example: Y = 40 gives 42.5, so the dot's center, inset half a dot
			// from the bottom, is 40 below the anchor. Y = -30 gives 27.5.
			this.Size = new Size((int)x, (int)((Math.Abs(point.Y) + (Alignment == StringAlignment.Far ? this.PointSize.Height : -this.PointSize.Height) / 2.0F) * Common.DpiScaleY));
			// Centers the new width on the anchor's X and moves the top edge by the shift computed
			// above.
			this.Location = new Point((int)(anchor.X - (this.Size.Width / 2.0F)), (int)(anchor.Y + y));
		}

		/// <summary>
		///  線
		/// </summary>
		/// <param name="g"> 描画に使用する Graphics </param >
		protected virtual void DrawBorder(Graphics g, DashStyle dashStyle = DashStyle.Solid)
		{
			// 線を引く
			if (this.BorderWidth > 0)
			{
				// Zero or negative widths draw neither the line nor the dot. The transform is
				// saved so the DPI scale applied next can be undone after drawing, and the saved
				// matrix is disposed once it has been put back.
				var origMatrix = g.Transform;
				//Transformを元に戻しておく
				g.ScaleTransform(Common.DpiScaleX, Common.DpiScaleY);
				// The client area in pixels, brought back to the units that the transform scales.
				var clientRectangle = new Rectangle(0, 0, (int)(ClientRectangle.Width / Common.DpiScaleX), (int)(ClientRectangle.Height / Common.DpiScaleY));
				// One brush fills the dot and also backs the pen, so the line and dot share
				// BorderColor. The pen width is BorderWidth in scaled units.
				using (var sb = new SolidBrush(this.BorderColor))
				using (var pen = new Pen(sb, this.BorderWidth)
				{
					DashStyle = dashStyle,
					Color = this.BorderColor
				})
				{
					// The plain end of the line is always at the horizontal center; only its Y is
					// changed below.
					var pointLocationPoint = new Point(clientRectangle.Width >> 1, clientRectangle.Top);
					var pointEndPoint = new Point(clientRectangle.Width >> 1, clientRectangle.Bottom);
					// The dot is inset half its width from the left or right edge so it is not
					// clipped.
					switch (HorizontalAlignment)
					{
						case HorizontalAlignment.Center:
							pointLocationPoint.X = clientRectangle.Width >> 1;
							break;
						case HorizontalAlignment.Left:
							pointLocationPoint.X = (int)(clientRectangle.Left + (PointSize.Width / 2.0F));
							break;
						case HorizontalAlignment.Right:
							pointLocationPoint.X = (int)(clientRectangle.Right - (PointSize.Width / 2.0F));
							break;
					}
					// For Near the dot goes half its height inside the top edge and the plain end
					// goes to the bottom. For Far the dot goes half its height inside the bottom
					// edge and the plain end goes to the top.
					switch (Alignment)
					{
						case StringAlignment.Near:
							pointLocationPoint.Y = (int)(clientRectangle.Top + (PointSize.Height / 2.0F));
							pointEndPoint.Y = clientRectangle.Bottom;
							break;
						case StringAlignment.Far:
							pointLocationPoint.Y = (int)(clientRectangle.Bottom - (PointSize.Height / 2.0F));
							pointEndPoint.Y = clientRectangle.Top;
							break;
					}
					// The line is drawn before the dot, so the dot covers the line's end.
					g.DrawLine(pen, pointEndPoint, pointLocationPoint);
					g.FillEllipse(sb, pointLocationPoint.X - (PointSize.Width / 2.0F), pointLocationPoint.Y - (PointSize.Height / 2.0F), PointSize.Width, PointSize.Height);
				}
				// Puts back the saved transform so the DPI scale does not carry over to later
				// drawing on this Graphics.
				g.Transform = origMatrix;
				origMatrix.Dispose();
			}
		}
	}
}
