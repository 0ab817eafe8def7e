/*
 * Extends TextBox to do four things: show a faded placeholder when the box is empty and unfocused,
 * draw its own text at low alpha when disabled, color the text by whether it still matches
 * CommitText, and reject pastes of anything but ASCII letters and digits while ImeMode is Disable.
 * Painting happens in WndProc after the base control has painted, by filling the client area again
 * and drawing the string at the top-left corner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class PTextBox : TextBox
    {
        private const Int32 WM_PASTE = 0x0302;//クリップボードの内容と置き換えるメッセージ
        private const Int32 WM_PAINT = 0x0000F;//描画するメッセージ

        private string _placeHolder = string.Empty;
        private string _commitText = string.Empty;

        [System.ComponentModel.Description("未入力時に表示するテキストです。")]
        [System.ComponentModel.Category("表示")]
        [System.ComponentModel.Localizable(true)]
        public string PlaceHolder { get { return _placeHolder; } set { _placeHolder = value; Invalidate(); } }
        [System.ComponentModel.Browsable(false) ]
        public string CommitText { get { return _commitText; } set { _commitText = value; Text = value; } }

        /// <summary>
        /// Averages each ARGB channel of ForeColor and BackColor by halving both and adding them.
        /// Black text on opaque white gives A 127+127=254 and R, G, B 0+127=127, a mid gray.
        /// </summary>
        private Color NeutralColor => Color.FromArgb((this.ForeColor.A >> 1) + (this.BackColor.A >> 1), (this.ForeColor.R >> 1) + (this.BackColor.R >> 1), (this.ForeColor.G >> 1) + (this.BackColor.G >> 1), (this.ForeColor.B >> 1) + (this.BackColor.B >> 1));

        protected override void OnTextChanged(EventArgs e)
        {
            // ここでテキストの色をキャッチする
            base.OnTextChanged(e);
            SetForeColor();
        }

        public void SetForeColor()
        {
            // Text that matches CommitText is shown black and anything else blue, so uncommitted
            // edits stand out; OnTextChanged runs this on every text change.
            if (Text.Equals(CommitText)) ForeColor = Color.Black;
            else ForeColor = Color.FromArgb(0, 116, 190);
        }
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_PAINT:
                    base.WndProc(ref m);
                    if (Enabled == false)
                    {
                        using (Graphics gCtrl = CreateGraphics())
                        {
                            // Alpha 0x32 out of 0xFF makes the disabled text faint. The background
                            // is filled first so it covers what the base control drew.
                            Color alphaColor = Color.FromArgb(0x32, this.ForeColor);
                            using (Brush brushBackground = new SolidBrush(this.BackColor), brushText = new SolidBrush(alphaColor))
                            {
                                gCtrl.FillRectangle(brushBackground, ClientRectangle);
                                gCtrl.DrawString(Text, this.Font, brushText, 0, 0);
                            }
                        }
                        return;
                    }
                    if (ReadOnly == false && (!Focused && string.IsNullOrEmpty(PlaceHolder) == false && string.IsNullOrEmpty(Text)))
                    {
                        //プレイスホルダーを薄く表示する
                        using (Graphics gCtrl = CreateGraphics())
                        {
                            using (Brush brushBackground = new SolidBrush(this.BackColor), brushText = new SolidBrush(NeutralColor))
                            {
                                gCtrl.FillRectangle(brushBackground, ClientRectangle);
                                gCtrl.DrawString(PlaceHolder, this.Font, brushText, 0f, 0f);
                            }
                        }
                    }
                    break;
                case WM_PASTE:// クリップボードの内容と置き換えるメッセージを受信したとき
                    //入力方式が半角英数の場合
                    if (this.ImeMode == ImeMode.Disable)
                    {
                        // クリップボードのデータを取得
                        IDataObject d = Clipboard.GetDataObject();
                        // テキストデータがあり、値が半角英数でない場合
                        if (null != d && d.GetDataPresent(DataFormats.Text) && !System.Text.RegularExpressions.Regex.IsMatch(((string)d.GetData(DataFormats.Text)), @"^[0-9a-zA-Z]+$"))
                        {
                            // Returning without calling base.WndProc drops the paste. The pattern
                            // needs one or more characters, so "ab12" is pasted while "ab-12" or
                            // empty text is not; clipboard data with no text falls through to the
                            // default handling.
                            return;
                        }
                    }
                    // メッセージをデフォルト処理に戻す
                    base.WndProc(ref m);
                    break;
                default:
                    // メッセージをデフォルト処理に戻す
                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
