using System;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// A double-buffered list view. The owner-drawn lists sit unscrollable inside a scrolling
    /// panel, so their height is set to fit their rows through ComputeHeight.
    /// </summary>
    public class SuperListView : ListView
    {
        public SuperListView()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// Makes the list exactly as high as its header and rows: headerHeight + rows * rowHeight.
        /// </summary>
        public static void ComputeHeight(ListView list, int rowHeight, int headerHeight)
        {
            // Callers learn the row height from their draw handlers: until a row has been drawn
            // it is 0 and the list keeps its size, so that it is drawn at all.
            if (rowHeight > 0)
            {
                list.Height = FittingHeight(list, rowHeight, headerHeight);
            }
        }

        /// <summary>
        /// As ComputeHeight, but only ever shrinks the list: used after rows were taken away.
        /// </summary>
        public static void ComputeHeightSmaller(ListView list, int rowHeight, int headerHeight)
        {
            int height = FittingHeight(list, rowHeight, headerHeight);
            if (rowHeight > 0 && height < list.Height)
            {
                list.Height = height;
            }
        }

        private static int FittingHeight(ListView list, int rowHeight, int headerHeight)
        {
            return headerHeight + list.Items.Count * rowHeight;
        }
    }
}
