/*
 * Extends the WinForms ToolTip with a title per control and with tips for disabled controls.
 * SetToolTip(control, caption, title) registers the caption with the base component and stores the
 * title in ToolTipTitleList. The Popup handler copies that title, or "Hint", into ToolTipTitle
 * just before a tip appears. Disabled controls raise no mouse events, so a form hooks
 * ToolTipBase_MouseMove and ToolTipBase_MouseLeave to find the control under the cursor and show
 * or hide its tip by hand, tracking it in currentDisabledToolTipControl.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    /// <summary>
    /// ToolTipクラス
    /// 
    /// ToolTip1.SetToolTip(通知先フォーム, ツールチップ文言, ツールチップのタイトル);を使用する
    /// </summary>
    public class ToolTip : System.Windows.Forms.ToolTip
    {
        #region 定数
        /// <summary>
        /// デフォルトのタイトル
        /// </summary>
        protected const string DefaultTitle = "Hint";
        #endregion
        #region メンバ変数
        /// <summary>
        /// disabled ツールチップが表示された対象
        /// </summary>
        protected Control currentDisabledToolTipControl = null;

        /// <summary>
        /// ツールチップ表示情報
        /// </summary>
        protected Dictionary<Control, string> ToolTipTitleList = new Dictionary<Control, string>();
        #endregion
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ToolTip()
        {
            // Both constructors subscribe ToolTip_Popup, so titles apply however the component is
            // created; Dispose unsubscribes it.
            this.Popup += new PopupEventHandler(this.ToolTip_Popup);
        }

        /// <summary>
        /// Disposeされている
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ToolTipTitleList = null;

                this.Popup -= this.ToolTip_Popup;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="cont"></param>
        public ToolTip(System.ComponentModel.IContainer cont)
            : base(cont)
        {
            this.Popup += new PopupEventHandler(this.ToolTip_Popup);
        }

        #endregion
        #region パブリックメソッド
        /// <summary>
        /// すべてのツールチップを削除
        /// </summary>
        public new void RemoveAll()
        {
            base.RemoveAll();

            this.ToolTipTitleList.Clear();
        }

        /// <summary>
        /// ツールチップの各種情報を設定します。
        /// </summary>
        /// <param name="control">対象のコントロール</param>
        /// <param name="caption">キャプション</param>
        /// <param name="title">タイトル</param>
        public void SetToolTip(Control control, string caption, string title)
        {
            // キャプションがタイトルの２倍の文字数に満たなければ、
            // キャプションに空白を入れて表示を清書的にする。
            if (caption.Length < title.Length * 2)
            {
                // Example: title "Hint" has 4 characters, so caption "OK" is padded with spaces to
                // 8 characters.
                caption = caption.PadRight(title.Length * 2);
            }
            // ToolTipコンポーネントに認識させる
            base.SetToolTip(control, caption);

            // ツールチップのタイトルを保存する
            if (this.ToolTipTitleList.ContainsKey(control))
            {
                // 文字列設定されているのであれば上書き
                this.ToolTipTitleList[control] = title;
            }
            else
            {
                // 文字列設定してない場合は新規追加
                this.ToolTipTitleList.Add(control, title);
            }
        }
        #endregion
        #region プライベートメソッド
        /// <summary>
        /// ツールチップ表示イベント
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">PopupEventArgs</param>
        protected virtual void ToolTip_Popup(object sender, PopupEventArgs e)
        {
            // 表示対象のコントロール
            Control target = e.AssociatedControl;

            // 登録されたタイトルがなければデフォルトのタイトルを使う
            string title = DefaultTitle;
            // Controls registered only through the base SetToolTip have no entry here and get
            // DefaultTitle.
            if (this.ToolTipTitleList.ContainsKey(target))
            {
                title = this.ToolTipTitleList[target];
            }
            this.ToolTipTitle = title;
        }
        #endregion
        #region 追加メソッド
        /// <summary>
        /// ツールチップを表示する
        /// Refer to FormShowBase MouseMove Event.
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">no matter.</param>
        public void ToolTipBase_MouseMove(object sender, MouseEventArgs e)
        {
            // この一文で、マウスカーソルの下にあるコントロールが取得できる。
            // この取得したコントロールに登録しているツールチップをついでに表示してしまう。
            Control current = (sender as Control).GetChildAtPoint(e.Location);
            if (current != null)
            {
                // Checks the direct child under the mouse, then one level of that child's own
                // children; deeper descendants are not examined.
                this.SetToolTip(current);

                // 下位コントロールも調べてみる
                if (true == current.HasChildren)
                {
                    foreach (Control child in current.Controls)
                    {
                        // 現在のマウスカーソルがこのコントロールの内側にあるか
                        if (child.ClientRectangle.Contains(child.PointToClient(Cursor.Position)))
                        {
                            this.SetToolTip(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 引数で受け取ったコントロールのツールチップをを表示しようとする
        /// </summary>
        /// <param name="control">表示しようとするコントロール</param>
        protected void SetToolTip(Control control)
        {
            // 前回表示したコントロールと別のやつが来たらアウト
            if (control != this.currentDisabledToolTipControl)
            {
                // Moving to a different control, or to none, hides the tip that was shown by hand
                // before. Enabled controls get nothing more here, since the base component shows
                // their tips itself.
                this.HideDisabledToolTipControl();
            }

            // コントロールが無効化されていて前回の空欄が見て取れたら描画する。
            if (control != null && !control.Enabled && this.currentDisabledToolTipControl == null)
            {
                string toolString = this.GetToolTip(control);
                // The tip is shown at the control's center. Recording the control makes later
                // mouse moves over it skip Show until it is left, so the tip is not reopened on
                // every move.
                this.Show(toolString, control, control.Width / 2, control.Height / 2);

                this.currentDisabledToolTipControl = control;
            }
        }

        /// <summary>
        /// マウスカーソルがコンポーネントから外れた時発火
        /// Refer to FormShowBase MouseLeave Event.
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">no matter.</param>
        public void ToolTipBase_MouseLeave(object sender, System.EventArgs e)
        {
            this.HideDisabledToolTipControl();
        }

        /// <summary>
        /// コントロールが無効化された時に、ツールチップを消す
        /// </summary>
        protected void HideDisabledToolTipControl()
        {
            // Hide needs the control the tip was shown for; clearing the field lets SetToolTip
            // show a tip again.
            if (this.currentDisabledToolTipControl != null)
            {
                this.Hide(this.currentDisabledToolTipControl);
                this.currentDisabledToolTipControl = null;
            }
        }
        #endregion
    }
}
