/*
 * A bordered numeric input that holds its value in millimetres in a standard NumericUpDown named
 * Object and shows it in ObjectTextBox either in millimetres or converted to inches. User text
 * goes back into Object on Validated or on Enter: it is parsed, converted from inches if needed,
 * rounded and clamped. Each change of Object raises this control's ValueChanged and rewrites the
 * text and its colour. SetLimit sets the range and can store the value as the committed one, and
 * IsUpdate and the blue text colour show when the current value differs from it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    [ToolboxBitmapAttribute(typeof(System.Windows.Forms.NumericUpDown))]
    public partial class NumericUpDown : UserControl, ISupportInitialize, IDisposable
    {
        /// <summary>
        /// inchからmmへ変換する係数
        /// </summary>
        private static readonly decimal InchCoef = 25.4m;

        /// <summary>
        /// 最後に更新した値
        /// </summary>
        private decimal commitValue; 
        /// <summary>
        /// 表示フォーマット
        /// </summary>
        private DisplayUnit _unit;
        /// <summary>
        /// 数値の単位
        /// </summary>
        public enum DisplayUnit
        {
            /// <summary>
            /// Shown with DecimalPlaces digits; each step changes the last digit by one.
            /// </summary>
            Mm,
            /// <summary>
            /// Shown as Value / 25.4 with one more decimal digit than Mm.
            /// </summary>
            Inch
        }
        /// <summary>
        /// 値が変更されたときに発生するイベントです。
        /// </summary>
        public event EventHandler ValueChanged;

        #region プロパティ

        public override Color BackColor {
            get { return base.BackColor; }
            set
            {
                // InitializeComponent sets BackColor only after creating InnerPanel and Object, so
                // this setter can already reach them.
                base.BackColor = value;
                InnerPanel.BackColor = value;
                Object.BackColor = value;
            }
        }

        [Description("編集値です。")]
        [Category("表示")]
        public decimal Value
        {
            get { return this.Object.Value; }
            // Goes through SetValue, so out-of-range values are clamped instead of throwing.
            set { this.SetValue(value); }
        }

        [Description("エディット コントロールに入力できる最大文字数を指定します。")]
        [Category("表示")]
        public int MaxLength
        {
            get { return this.ObjectTextBox.MaxLength; }
            set { this.ObjectTextBox.MaxLength = value; }
        }

        [Description("表示単位です。")]
        [Category("表示")]
        public DisplayUnit Unit {
            get { return _unit; }
            set
            {
                // An unchanged unit does nothing; otherwise the step is recomputed before the text
                // is rewritten.
                if(!_unit.Equals(value))
                {
                    _unit = value;
                    UpdateIncrement();
                    UpdateText();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public new string Text
        {
            // Hides the base Text with a string stored on its own, not tied to ObjectTextBox.
            get;
            set;
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public bool IsUpdate
        {
            // Compares against the value committed by SetLimit; commitValue is 0 until then.
            get { return !Value.Equals(commitValue); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public new BorderStyle BorderStyle
        {
            // There is no setter; the frame comes from BorderPanel's colour and padding.
            get { return BorderStyle.None; }
        }
        [Description("コンポーネントの外枠色です。")]
        [Category("表示")]
        public Color BorderColor
        {
            get { return BorderPanel.BackColor; }
            set { BorderPanel.BackColor = value; }
        }
        [Description("コンポーネントの外枠サイズです。")]
        [Category("表示")]
        public int BorderWeight
        {
            get { return BorderPanel.Padding.All; }
            // BorderPanel's colour shows through its padding around InnerPanel, so the padding
            // sets the frame thickness.
            set { BorderPanel.Padding = new Padding(value); }
        }
        [Description("表示する小数点以下の桁数を示します。")]
        [Category("表示")]
        public int DecimalPlaces
        {
            get { return this.Object.DecimalPlaces; }
            set { this.Object.DecimalPlaces = value; }
        }

        [Description("ボタンをクリックするごとに増減する量を示します。")]
        [Category("表示")]
        public decimal Increment
        {
            get { return this.Object.Increment; }
            set { this.Object.Increment = value; }
        }
        /// <summary>
        /// Read-only; the range changes only through SetLimit.
        /// </summary>
        public decimal Maximum { get { return this.Object.Maximum; } }
        public decimal Minimum { get { return this.Object.Minimum; } }

        /// <summary>
        /// 編集値と違う場合の色表示有無
        /// </summary>
        [Description("編集値と違う場合の色表示有無です。")]
        [Category("表示")]
        public bool IsShowEditColor { get; set; } = true;

        #endregion

        public NumericUpDown()
        {
            // Runs first because the handler and ApplyDpi use controls it creates.
            InitializeComponent();
            this.Object.EnabledChanged += new EventHandler(OnEnabledChanged);

            ApplyDpi();
        }

        /// <summary>
        /// コンポーネントのDPIを適用
        /// </summary>
        public void ApplyDpi()
        {
            // The middle row holds ObjectPanel and is 20 pixels scaled by Common.DpiScaleY, e.g.
            // 30 at a factor of 1.5; the two 50% rows centre it vertically.
            InnerPanel.RowStyles.Clear();
            InnerPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            InnerPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20 * Common.DpiScaleY));
            InnerPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
        }

        /// <summary>
        /// Empty, as is EndInit; both exist to satisfy ISupportInitialize.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Initialize()
        {
            // Restores the committed value, clamped to the current range.
            this.Value = commitValue;
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            // Handles the inner control's event but checks this control's Enabled; while disabled,
            // both inner controls take this control's background colour.
            if (!Enabled)
            {
                this.Object.BackColor = BackColor;
                this.ObjectTextBox.BackColor = BackColor;
            }
        }

        public void SetValue(decimal value)
        {
            // Clamps into Object's range, e.g. with 0 to 100, 150 becomes 100 and -5 becomes 0.
            this.Object.Value = Math.Min(Object.Maximum, Math.Max(Object.Minimum, value));
        }

        /// <summary>
        /// 上下限値を設定し、値を修正します。
        /// </summary>
        /// <param name="value">修正値</param>
        /// <param name="maximum">上限値</param>
        /// <param name="minimum">下限値</param>
        /// <param name="isCommit">修正値をcommitするとき</param>
        public void SetLimit(decimal value, decimal maximum = decimal.MaxValue, decimal minimum = decimal.MinValue, bool isCommit = true)
        {
            // The decimal.MaxValue and decimal.MinValue defaults mean the current limit is kept.
            if(maximum == decimal.MaxValue)
            {
                maximum = Object.Maximum;
            }
            if(minimum == decimal.MinValue)
            {
                minimum = Object.Minimum;
            }
            // A reversed pair is swapped, so SetLimit(5, 0, 10) uses the range 0 to 10.
            if (maximum < minimum)
            {
                decimal tmp = minimum;
                minimum = maximum;
                maximum = tmp;
            }
            // The range is widened to include value, e.g. 120 with 0 to 100 gives 0 to 120, so the
            // check below holds.
            minimum = Math.Min(value, minimum);
            maximum = Math.Max(maximum, value);
            if (minimum <= value && value <= maximum)
            {
                if (isCommit)
                {
                    // Committed before Object changes, so the ValueChanged handler already sees
                    // IsUpdate as false.
                    commitValue = value;
                }
                // Object throws when Value is set outside its range, so the range is opened first,
                // the value assigned, and then the new limits applied, which already contain it.
                Object.Maximum = decimal.MaxValue;
                Object.Minimum = decimal.MinValue;
                Object.Value = value;
                Object.Maximum = maximum;
                Object.Minimum = minimum;
                // Also called directly, because Object raises ValueChanged only when its value
                // actually changes.
                UpdateText();
                UpdateForeColor();
            }
        }

        private void NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            ValueChanged?.Invoke(sender, e);
            UpdateText();
            UpdateForeColor();
        }

        /// <summary>
        /// Incrementを単位に合わせて修正する
        /// </summary>
        private void UpdateIncrement()
        {
            switch (Unit)
            {
                case DisplayUnit.Mm:
                    // Gives one unit of the last shown digit, e.g. 0.01 mm for 2 places. Math.Pow
                    // returns a double, and NumberStyles.Float lets the parse accept exponent text
                    // such as "1E-05".
                    Object.Increment = decimal.Parse(Math.Pow(10, -Object.DecimalPlaces).ToString(), NumberStyles.Float);
                    break;
                case DisplayUnit.Inch:
                    // One unit of the extra inch digit, in millimetres: for 2 places, 0.001 in ×
                    // 25.4 = 0.0254 mm.
                    Object.Increment = decimal.Parse(Math.Pow(10, -Object.DecimalPlaces - 1).ToString(), NumberStyles.Float) * InchCoef;
                    break;
            }
        }

        /// <summary>
        /// TextBoxにValueを反映
        /// </summary>
        private void UpdateText()
        {
            switch (Unit)
            {
                case DisplayUnit.Mm:
                    // Builds a format such as "{0:F2}" for 2 places, so 12.3456 is rounded and
                    // shown as "12.35".
                    ObjectTextBox.Text = String.Format(string.Format("{{0:F{0}}}", Object.DecimalPlaces),
                        Math.Round(Object.Value, Object.DecimalPlaces));
                    break;
                case DisplayUnit.Inch:
                    // With 2 places, a value of 25.4 mm is shown as "1.000".
                    ObjectTextBox.Text = String.Format(string.Format("{{0:F{0}}}", Object.DecimalPlaces + 1), 
                        (Object.Value / InchCoef));
                    break;
            }
        }
        
        /// <summary>
        /// TextBoxの色更新
        /// </summary>
        private void UpdateForeColor()
        {
            // Blue while the value differs from the committed one and IsShowEditColor is on; dark
            // grey otherwise.
            if(IsUpdate && IsShowEditColor)
            {
                ObjectTextBox.ForeColor = Color.FromArgb(0, 116, 190);
            }
            else
            {
                ObjectTextBox.ForeColor = Color.FromArgb(68, 68, 68);
            }
        }

        #region TextBoxの処理

        private void ObjectTextBox_Validated(object sender, EventArgs e)
        {
            TextBoxValidated();
        }

        private void TextBoxValidated()
        {
            // The text is parsed into Value and then rewritten from it, so unparsable or
            // out-of-range input is replaced by the formatted current value.
            UpdateValue();
            UpdateText();
            UpdateForeColor();
        }

        /// <summary>
        /// Textboxからvalueに反映する
        /// </summary>
        private void UpdateValue()
        {
            decimal result;
            // Unparsable text leaves Value unchanged. Inch input is converted to millimetres and
            // rounded, so "1.5" with 2 places gives 38.1, and the Value setter then clamps it.
            if (decimal.TryParse(ObjectTextBox.Text, out result))
            {
                switch (Unit)
                {
                    case DisplayUnit.Mm:
                        result = Math.Round(result, Object.DecimalPlaces);
                        break;
                    case DisplayUnit.Inch:
                        result = Math.Round(result * InchCoef, Object.DecimalPlaces);
                        break;
                }
                Value = result;
            }
        }

        private void TextRow_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the typed text without waiting for focus to leave.
            if (e.KeyCode == Keys.Enter)
            {
                TextBoxValidated();
            }
        }

        #endregion 
    }
}
