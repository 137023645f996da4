/*
 * Orders ListView rows by one chosen column: column 0 leaves rows unordered, column 1 compares as
 * integers and any other column compares as text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CommunicationSettings
{
    class ListViewItemComparer3 : System.Collections.IComparer
    {
        private int col;
        private SortOrder order;
        public ListViewItemComparer3()
        {
            col = 0;
            order = SortOrder.Ascending;
        }
        public ListViewItemComparer3(int column, SortOrder order)
        {
            col = column;
            this.order = order;
        }
        public int Compare(object x, object y)
        {
            int returnVal = -1;
            // Returning 0 for every pair makes column 0 treat all rows as equal.
            if (col == 0)
            {
                returnVal = 0;
            }
            else if (col == 1)
            {
                // Numeric order puts "9" before "10", which a text compare would reverse;
                // int.Parse throws if either cell is not a whole number.
                returnVal = int.Parse(((ListViewItem)x).SubItems[col].Text) - int.Parse(((ListViewItem)y).SubItems[col].Text);
            }
            else
            {
                returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
            }
            // Descending order flips the sign of the ascending result.
            if (order == SortOrder.Descending)
                returnVal *= -1;
            return returnVal;
        }
    }
}
