/*
 * A label that, outside design mode, breaks its text into rows no wider than MaxRowWidth pixels
 * and counts the rows in RowCount. Widths are measured with TextRenderer in the label's font. The
 * unwrapped text is kept, so setting MaxRowWidth rewraps it from the original text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
	/// <summary>
	/// 固定長改行ラベル
	/// </summary>
	public class FixedRowWidthLabel : System.Windows.Forms.Label
	{
		private int _maxRowWidth;
		/// <summary>
		/// The text as it was last given, before any line breaks were added.
		/// </summary>
		private string baseText = string.Empty;

		/// <summary>
		/// 一行の最大幅を取得または設定します
		/// </summary>
		[Description("一行の最大幅です")][Category("表示")]
		public int MaxRowWidth
		{
			get
			{
				return _maxRowWidth;
			}
			set
			{
				_maxRowWidth = value;
				// Re-runs the Text setter on the kept text so the new width takes effect at once.
				Text = baseText;
			}
		}

		/// <summary>
		/// 改行数
		/// </summary>
		public int RowCount { get; private set; }

		/// <summary>
		/// コントロールのテキストを取得/設定します
		/// </summary>
		public override String Text
		{
			get { return base.Text; }

			set
			{
				baseText = value;
				if (this.DesignMode == true)
				{
					this.AutoSize = true;
					base.Text = value;
					return;
				}
				this.AutoSize = false;
				var sb = string.Empty;
				var startLength = 0;
				var newLineCount = 0;
				for (var i = 0; i < value?.Length; i++)
				{
					// The measured width covers the characters already on the row, not character i
					// itself. With MaxRowWidth 0, any character after the first on a row fails the
					// check, so each character gets its own row.
					if (TextRenderer.MeasureText(value.Substring(startLength, i - startLength), this.Font).Width <= MaxRowWidth)
					{
						sb += value[i].ToString();
						continue;
					}

					// Character i becomes the first character of the next row.
					startLength = i;
					sb += string.Format("\r\n{0}", value[i]);
					newLineCount += 1;
					continue;
				}
				RowCount = newLineCount + 1;
				base.Text = sb;
				this.AutoSize = true;
			}
		}
	}
}
