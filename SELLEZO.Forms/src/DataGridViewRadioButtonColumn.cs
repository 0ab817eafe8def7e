/*
 * Holds the size and color settings that DataGridViewRadioButtonCell reads from its owning column
 * each time it paints. It also makes that cell type the column's template. Clone copies the
 * settings, because they are this subclass's own auto-properties.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class DataGridViewRadioButtonColumn : DataGridViewColumn
    {
        /// <summary>
        /// 外形の直径を取得または設定します。
        /// </summary>
        [Description("外形のサイズです。")]
        [Category("表示")]
        [DefaultValue(16)]
        public float Diameter { get; set; } = 16F;

        /// <summary>
        /// 内部の直径を取得または設定します。
        /// </summary>
        [Description("チェックのサイズです。")]
        [Category("表示")]
        [DefaultValue(9)]
        public float InnerDiameter { get; set; } = 9F;

        /// <summary>
        /// 色を取得または設定します。
        /// </summary>
        [Description("ラジオボタンの色です。")]
        [Category("表示")]
        [DefaultValue(typeof(Color), "0, 116, 190")]
        public Color CheckColor { get; set; } = Color.FromArgb(0, 116, 190);

        /// <summary>
        /// 色を取得または設定します。
        /// </summary>
        [Description("ラジオボタンの枠色です。")]
        [Category("表示")]
        [DefaultValue(typeof(Color), "Silver")]
        public Color DiameterBorderColor { get; set; } = Color.Silver;

        /// <summary>
        /// 色を取得または設定します。
        /// </summary>
        [Description("ラジオボタンの枠線サイズです。")]
        [Category("表示")]
        [DefaultValue(0.7F)]
        public float DiameterBorderWeight { get; set; } = 0.7F;

        /// <summary>
        /// 色を取得または設定します。
        /// </summary>
        [Description("ラジオボタンの背景色です。")]
        [Category("表示")]
        [DefaultValue(typeof(Color), "White")]
        public Color DiameterBackColor { get; set; } = Color.White;

        public DataGridViewRadioButtonColumn()
        {
            // New cells in this column are radio cells.
            this.CellTemplate = new DataGridViewRadioButtonCell();
        }

        public override object Clone()
        {
            var column = base.Clone() as DataGridViewRadioButtonColumn;
            column.Diameter = this.Diameter;
            column.InnerDiameter = this.InnerDiameter;
            column.CheckColor = this.CheckColor;
            column.DiameterBorderColor = this.DiameterBorderColor;
            column.DiameterBorderWeight = this.DiameterBorderWeight;
            column.DiameterBackColor = this.DiameterBackColor;
            return column;
        }

        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // IsAssignableFrom is tested on the value's type, so only a
                // DataGridViewRadioButtonCell or one of its base types passes. A subclass of the
                // radio cell, or null, is dropped without an error and the template is left
                // unchanged.
                if (value != null && value.GetType().IsAssignableFrom(typeof(DataGridViewRadioButtonCell)))
                {
                    base.CellTemplate = value;
                }
            }
        }
    }
}
