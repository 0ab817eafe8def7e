/*
 * A label that, outside design mode, wraps its text by inserting a line break after every
 * RowLength characters and stores the resulting row count in RowCount. AutoSize is switched off
 * while the text is rebuilt and on again afterwards, so the label resizes to fit the wrapped text.
 * In design mode the text is stored as given and RowCount is not updated.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    /// <summary>
    /// 固定長改行ラベル
    /// </summary>
    public class FixedRowLengthLabel : System.Windows.Forms.Label
    {
        /// <summary>
        /// 一行の文字数を取得または設定します
        /// </summary>
        [Description("一行の文字数です")]
        [Category("表示")]
        [DefaultValue(16)]
        public int RowLength { get; set; } = 16;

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
                if (this.DesignMode == true)
                {
                    base.Text = value;
                    return;
                }
                this.AutoSize = false;
                var sb = string.Empty;
                var newLineCount = 0;
                // A null value skips the loop, which leaves the text empty and RowCount at 1.
                for (var i = 0; i < value?.Length; i++)
                {
                    sb += value[i].ToString();
                    // textIndex is the position within the current row. Example: RowLength 3 turns
                    // "abcdefg" into the rows "abc", "def" and "g", with RowCount 3. A length that
                    // is an exact multiple of RowLength gets a trailing break, so "abcdef" also
                    // gives RowCount 3.
                    var textIndex = i - (RowLength * newLineCount);
                    if (textIndex + 1 < RowLength) continue;
                    sb += "\r\n";
                    newLineCount += 1;
                }
                RowCount = newLineCount + 1;
                base.Text = sb;
                this.AutoSize = true;
            }
        }
    }
}
