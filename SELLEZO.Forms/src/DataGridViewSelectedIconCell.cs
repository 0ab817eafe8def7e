/*
 * An image cell whose displayed image depends only on whether the cell is selected, never on its
 * Value. GetFormattedValue returns SelectedImage while the cell is selected and Image otherwise.
 * The cell's own image wins. When it is null, the owning DataGridViewSelectedIconColumn's matching
 * image is used instead, and the result is null if neither is set. The cell must belong to a grid,
 * since the column is looked up there.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    /// <summary>
    /// 選択時にIconを切り替える。
    /// </summary>
    public class DataGridViewSelectedIconCell : DataGridViewImageCell
    {
        /// <summary>
        /// イメージを取得または設定します。
        /// </summary>
        [Description("イメージです。")]
        [Category("表示")]
        public Image Image { get; set; }

        /// <summary>
        /// 選択時のイメージを取得または設定します。
        /// </summary>
        [Description("選択中のイメージです。")]
        [Category("表示")]
        public Image SelectedImage { get; set; }

        /// <summary>
        /// 現在のイメージを取得します。
        /// </summary>
        Image CurrentImage
        {
            get
            {
                // The column fallback applies only when the owning column is a
                // DataGridViewSelectedIconColumn. Its unselected image is the Image inherited from
                // the image column.
                var col = this.DataGridView.Columns[this.ColumnIndex] as DataGridViewSelectedIconColumn;
                if (this.Selected)
                {
                    return SelectedImage == null && col != null ? col.SelectedImage : SelectedImage;
                }
                else
                {
                    return Image == null && col != null ? col.Image : Image;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataGridViewSelectedIconCell() : base()
        {
        }

        public override object Clone()
        {
            // Both images are this subclass's own properties, so they are copied onto the clone.
            // The Image objects themselves are shared by reference, not duplicated.
            var cell = base.Clone() as DataGridViewSelectedIconCell;
            cell.Image = this.Image;
            cell.SelectedImage = this.SelectedImage;
            return cell;
        }

        /// <summary>
        /// 書式化した値を取得します。
        /// </summary>
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            return CurrentImage;
        }
    }
}
