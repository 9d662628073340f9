using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace MultiMonitor
{
    /// <summary>
    /// A details list whose cells may offer a drop-down list. A click on such a cell opens the
    /// list over it, and the chosen item becomes the cell's text.
    /// </summary>
    public class MyListView : ListView
    {
        // Keyed by "row,column"; row -1 stands for every row.
        private Dictionary<string, string[]> _comboCells = new Dictionary<string, string[]>();
        private ComboBox _combo = new ComboBox();
        private ListViewItem.ListViewSubItem _editCell;

        public MyListView()
        {
            _combo.DropDownStyle = ComboBoxStyle.DropDownList;
            _combo.Visible = false;
            _combo.SelectionChangeCommitted += new EventHandler(Combo_SelectionChangeCommitted);
            _combo.Leave += new EventHandler(Combo_Leave);
            Controls.Add(_combo);
        }

        /// <summary>Gives the cell (row -1: the column in every row) a drop-down list holding a
        /// copy of items.</summary>
        public void AddComboBoxCell(int row, int column, StringCollection items)
        {
            string[] copy = new string[items.Count];
            items.CopyTo(copy, 0);
            _comboCells[row + "," + column] = copy;
        }

        /// <summary>Hides an open drop-down list.</summary>
        public void SetComboHide()
        {
            _combo.Visible = false;
            _editCell = null;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
            {
                return;
            }
            int column = hit.Item.SubItems.IndexOf(hit.SubItem);
            string[] items;
            if (!_comboCells.TryGetValue(hit.Item.Index + "," + column, out items)
                && !_comboCells.TryGetValue("-1," + column, out items))
            {
                return;
            }

            // The first cell's bounds span the whole row, so its width is the column's.
            Rectangle r = hit.SubItem.Bounds;
            if (column == 0)
            {
                r.Width = Columns[0].Width;
            }
            _editCell = hit.SubItem;
            _combo.Items.Clear();
            _combo.Items.AddRange(items);
            _combo.SelectedItem = hit.SubItem.Text;
            _combo.Bounds = r;
            _combo.Visible = true;
            _combo.Focus();
            _combo.DroppedDown = true;
        }

        private void Combo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_editCell != null && _combo.SelectedItem != null)
            {
                _editCell.Text = _combo.SelectedItem.ToString();
            }
            SetComboHide();
        }

        private void Combo_Leave(object sender, EventArgs e)
        {
            SetComboHide();
        }
    }
}
