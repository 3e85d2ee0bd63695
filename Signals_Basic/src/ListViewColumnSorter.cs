using System;
using System.Collections;
using System.Windows.Forms;

namespace Signals_Basic
{
    /// <summary>
    /// Orders list view items by the text of their first column, ignoring case.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare(((ListViewItem)x).Text, ((ListViewItem)y).Text, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
