using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace Common.Helpers
{
    /// <summary>
    /// Sorts list view items by one column: as numbers when both cells are numbers, as times when
    /// both are times or dates, else as text (ignoring case).
    /// </summary>
    public class SmartListViewSorter : IComparer
    {
        public int SortColumn { get; set; }

        public SortOrder Order { get; set; } = SortOrder.None;

        public int Compare(object x, object y)
        {
            // With no order every pair compares equal.
            if (Order == SortOrder.None) return 0;
            string a = Cell((ListViewItem)x), b = Cell((ListViewItem)y);
            int result;
            double na, nb;
            DateTime da, db;
            // Both cells must parse, with the current culture's separators; numbers are tried
            // first so "9" sorts before "10".
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.CurrentCulture, out na)
                && double.TryParse(b, NumberStyles.Float, CultureInfo.CurrentCulture, out nb))
            {
                result = na.CompareTo(nb);
            }
            else if (DateTime.TryParse(a, CultureInfo.CurrentCulture, DateTimeStyles.None, out da)
                && DateTime.TryParse(b, CultureInfo.CurrentCulture, DateTimeStyles.None, out db))
            {
                result = da.CompareTo(db);
            }
            else
            {
                result = string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
            }
            return Order == SortOrder.Descending ? -result : result;
        }

        private string Cell(ListViewItem item)
        {
            // An item with fewer subitems than the column compares as empty text.
            return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : string.Empty;
        }
    }
}
