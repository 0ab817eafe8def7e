/*
 * A check box column whose new cells are created from a DataGridViewWithColorCheckBoxCell
 * template.
 */
using System.Windows.Forms;

namespace SELLEZO.Forms
{
    public class DataGridViewWithColorCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        public DataGridViewWithColorCheckBoxColumn() : base()
        {
            CellTemplate = new DataGridViewWithColorCheckBoxCell();
        }
    }
}
