/*
 * Wraps a PTextBox in a TableLayoutPanel inside a Panel whose BackColor and Padding act as a
 * colored border, and forwards placeholder, text, color and length settings to the inner box. Its
 * TextChanged event is fed from the inner box, so handlers receive the PTextBox as sender.
 * IsUpdate compares the edited text with the committed text.
 */
using System.ComponentModel;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SELLEZO.Forms
{
    public class PlaceHolderTextBox : UserControl
    {
        private Color _foreColor = Color.Black;
        public Color _borderColor = Color.Gray;

        private PTextBox TextBox;
        private Panel BorderPanel;
        private TableLayoutPanel InnerPanel;

        private EventHandler _textChanged;
        /// <summary>
        /// Declared without new, this hides the UserControl TextChanged event and keeps its own
        /// delegate; only TextBox_TextChanged raises it.
        /// </summary>
        public event EventHandler TextChanged
        {
            add { _textChanged = this._textChanged + value; }
            remove { _textChanged = this._textChanged - value; }
        }

        [Description("未入力時に表示するテキストです。")]
        [Category("表示")]
        [Localizable(true)]
        public string PlaceHolder { get { return TextBox.PlaceHolder; } set { TextBox.PlaceHolder = value; Invalidate(); } }

        [Browsable(false)]
        public string CommitText { get { return TextBox.CommitText; } set { TextBox.CommitText = value; EditText = value; } }
        [Description("編集テキストです。")]
        [Category("表示")]
        public string EditText { get { return TextBox.Text; } set { TextBox.Text = value; TextBox.SetForeColor(); } }
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public string Text { get; set; }

        [Browsable(false) ]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public bool IsUpdate { get { if (EditText.Equals(CommitText)) { return false; } return true; } }

        public new Color ForeColor { get { return _foreColor; } set { _foreColor = value; base.ForeColor = value; TextBox.ForeColor = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public new Color BackColor { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public new BorderStyle BorderStyle { get; set; }

        [Description("コンポーネントの外枠色です。")]
        [Category("表示")]
        public Color BorderColor { get { return BorderPanel.BackColor; } set { BorderPanel.BackColor = value; } }

        [Description("文字長です。")]
        [Category("表示")]
        public int MaxLength { get {  return TextBox.MaxLength; } set { TextBox.MaxLength = value; } }

        /// <summary>
        /// コンポーネントの外枠サイズ
        /// </summary>
        [Description("コンポーネントの外枠サイズです。")]
        [Category("表示")]
        public int BorderWeight { get { return BorderPanel.Padding.All; } set { BorderPanel.Padding = new Padding(value); } }

        public PlaceHolderTextBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PlaceHolderTextBox));
            this.TextBox = new PTextBox();
            this.BorderPanel = new Panel();
            this.InnerPanel = new TableLayoutPanel();
            this.BorderPanel.SuspendLayout();
            this.InnerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // TextBox
            // 
            this.TextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextBox.CommitText = "";
            resources.ApplyResources(this.TextBox, "TextBox");
            this.TextBox.Name = "TextBox";
            this.TextBox.TextChanged += new EventHandler(this.TextBox_TextChanged);
            // 
            // BorderPanel
            // 
            this.BorderPanel.Controls.Add(this.InnerPanel);
            resources.ApplyResources(this.BorderPanel, "BorderPanel");
            this.BorderPanel.Name = "BorderPanel";
            // 
            // InnerPanel
            // 
            resources.ApplyResources(this.InnerPanel, "InnerPanel");
            this.InnerPanel.BackColor = Color.White;
            this.InnerPanel.Controls.Add(this.TextBox, 0, 1);
            this.InnerPanel.Name = "InnerPanel";
            // 
            // PlaceHolderTextBox
            // 
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.BorderPanel);
            resources.ApplyResources(this, "$this");
            this.Name = "PlaceHolderTextBox";
            this.BorderPanel.ResumeLayout(false);
            this.BorderPanel.PerformLayout();
            this.InnerPanel.ResumeLayout(false);
            this.InnerPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            _textChanged?.Invoke(sender, e);
        }
    }
}
