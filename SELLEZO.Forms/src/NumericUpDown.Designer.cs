using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    partial class NumericUpDown
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.BorderPanel = new Panel();
            this.InnerPanel = new TableLayoutPanel();
            this.ObjectPanel = new Panel();
            this.ObjectTextBox = new TextBox();
            this.Object = new System.Windows.Forms.NumericUpDown();
            this.BorderPanel.SuspendLayout();
            this.InnerPanel.SuspendLayout();
            this.ObjectPanel.SuspendLayout();
            ((ISupportInitialize)(this.Object)).BeginInit();
            this.SuspendLayout();
            // 
            // BorderPanel
            // 
            this.BorderPanel.BackColor = Color.FromArgb(220, 221, 221);
            this.BorderPanel.Controls.Add(this.InnerPanel);
            this.BorderPanel.Dock = DockStyle.Fill;
            this.BorderPanel.Location = new Point(0, 0);
            this.BorderPanel.Margin = new Padding(0);
            this.BorderPanel.Name = "BorderPanel";
            this.BorderPanel.Padding = new Padding(1);
            this.BorderPanel.Size = new Size(90, 26);
            this.BorderPanel.TabIndex = 0;
            // 
            // InnerPanel
            // 
            this.InnerPanel.BackColor = Color.White;
            this.InnerPanel.ColumnCount = 1;
            this.InnerPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.InnerPanel.Controls.Add(this.ObjectPanel, 0, 1);
            this.InnerPanel.Dock = DockStyle.Fill;
            this.InnerPanel.Location = new Point(1, 1);
            this.InnerPanel.Name = "InnerPanel";
            this.InnerPanel.RowCount = 3;
            this.InnerPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.InnerPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.InnerPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.InnerPanel.Size = new Size(88, 24);
            this.InnerPanel.TabIndex = 0;
            // 
            // ObjectPanel
            // 
			this.ObjectPanel.Controls.Add(this.ObjectTextBox);
			this.ObjectPanel.Controls.Add(this.Object);
            this.ObjectPanel.Dock = DockStyle.Fill;
            this.ObjectPanel.Location = new Point(0, 2);
            this.ObjectPanel.Margin = new Padding(0);
            this.ObjectPanel.Name = "ObjectPanel";
            this.ObjectPanel.Size = new Size(88, 20);
            this.ObjectPanel.TabIndex = 0;
            // 
            // ObjectTextBox
            // 
            this.ObjectTextBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right)));
            this.ObjectTextBox.BorderStyle = BorderStyle.None;
            this.ObjectTextBox.ImeMode = ImeMode.Disable;
            this.ObjectTextBox.Location = new Point(-1, 2);
            this.ObjectTextBox.Margin = new Padding(0);
            this.ObjectTextBox.Name = "ObjectTextBox";
            this.ObjectTextBox.Size = new Size(69, 12);
            this.ObjectTextBox.TabIndex = 2;
            this.ObjectTextBox.TextAlign = HorizontalAlignment.Right;
            this.ObjectTextBox.KeyDown += new KeyEventHandler(this.TextRow_KeyDown);
            this.ObjectTextBox.Validated += new System.EventHandler(this.ObjectTextBox_Validated);
            // 
            // Object
            // 
            this.Object.AccessibleDescription = "";
            this.Object.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Right)));
            this.Object.BorderStyle = BorderStyle.None;
			this.Object.Location = new Point(70, 2);
			this.Object.Name = "Object";
            this.Object.Size = new Size(15, 15);
            this.Object.TabIndex = 1;
            this.Object.TextAlign = HorizontalAlignment.Right;
            this.Object.ValueChanged += new System.EventHandler(this.NumericUpDown_ValueChanged);
            // 
            // NumericUpDown
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = Color.White;
            this.Controls.Add(this.BorderPanel);
            this.Margin = new Padding(0);
            this.Name = "NumericUpDown";
            this.Size = new Size(90, 26);
            this.BorderPanel.ResumeLayout(false);
            this.InnerPanel.ResumeLayout(false);
            this.ObjectPanel.ResumeLayout(false);
            this.ObjectPanel.PerformLayout();
            ((ISupportInitialize)(this.Object)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private Panel BorderPanel;
        private TableLayoutPanel InnerPanel;
        private Panel ObjectPanel;
        public System.Windows.Forms.NumericUpDown Object;
        public TextBox ObjectTextBox;
    }
}
