/*
 * An image column that adds a SelectedImage, which its DataGridViewSelectedIconCell cells fall
 * back on while selected. Its inherited Image serves as the fallback when a cell is not selected.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    /// <summary>
    /// 選択時にIconを切り替える。
    /// </summary>
    public class DataGridViewSelectedIconColumn : DataGridViewImageColumn
    {
        /// <summary>
        /// 選択時のイメージを取得または設定します。
        /// </summary>
        [Description("選択中のイメージです。")]
        [Category("表示")]
        public Image SelectedImage { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataGridViewSelectedIconColumn() : base()
        {
            // New cells use the selection-aware icon cell.
            this.CellTemplate = new DataGridViewSelectedIconCell();
        }

        public override object Clone()
        {
            var column = base.Clone() as DataGridViewSelectedIconColumn;
            // SelectedImage is copied because the base clone does not know it.
            column.SelectedImage = this.SelectedImage;
            return column;
        }
    }
}
