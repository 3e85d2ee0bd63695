/*
 * A tool window listing the simulation's bridges in an owner-drawn list view. Column clicks drive
 * a SmartListViewSorter that flips direction on repeated clicks. A map from each Bridge to its
 * list item is available through a lazily created index. List groups are found or created by
 * location name. When the user closes the window it is hidden, not disposed, so the same instance
 * can be shown again.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Infrastructure.Bridges;

namespace Signals_Basic.Forms
{
    public partial class BridgeOverview : Form
    {
        private Sim simulation;

        private Dictionary<Bridge, ListViewItem> index;
        /// <summary>
        /// Creates the dictionary on first access, so callers never get null even though the field
        /// starts as null.
        /// </summary>
        public Dictionary<Bridge, ListViewItem> Index
        {
            get
            {
                if (index == null)
                {
                    index = new Dictionary<Bridge, ListViewItem>();
                }
                return index;
            }
        }

        private SmartListViewSorter columnSorter;

        public BridgeOverview(Main parent, Sim simulation)
        {
            InitializeComponent();
            this.simulation = simulation;
            columnSorter = new SmartListViewSorter();
            // The sorter and image list are attached before GetBridges fills the list.
            bridgeList.ListViewItemSorter = columnSorter;
            bridgeList.SmallImageList = this.images;
            ConfigSettings();
            Connect();
            GetBridges();

        }
        private void ConfigSettings()
        {
        }

        private void GetBridges()
        {

            // Painting is suspended while every bridge group is walked, then resumed once in
            // EndUpdate.
            bridgeList.BeginUpdate();

            foreach (BridgeGroup bridgeGroup in this.simulation.Bridges)
            {
                AddBridge(bridgeGroup);
            }

            bridgeList.EndUpdate();
        }

        /// <summary>
        /// Walks each bridge in one group, creating a list item per bridge.
        /// </summary>
        private void AddBridge(BridgeGroup group)
        {
            foreach (Bridge b in group.Bridges)
            {
                ListViewItem li = new ListViewItem();

            }

        }

        /// <summary>
        /// Searches existing groups by Name with ordinal string equality. If none matches, it adds
        /// a new group whose header and Name are both locationName, so a second call with "North"
        /// returns the group the first call created.
        /// </summary>
        private ListViewGroup GetOrCreateListViewGroup(string locationName)
        {
            ListViewGroup grp = null;
            foreach (ListViewGroup item in this.bridgeList.Groups)
            {
                if (item.Name == locationName)
                {
                    grp = item;
                    break;
                }
            }

            if (grp == null)
            {
                grp = new ListViewGroup(locationName);
                grp.Name = locationName;
                this.bridgeList.Groups.Add(grp);
            }

            return grp;
        }


        private void Connect()
        {
            foreach (BridgeGroup bridgeGroup in this.simulation.Bridges)
            {
            }
        }

        internal void Disconnect()
        {
        }

        /// <summary>
        /// Clicking the sorted column again toggles ascending and descending. Clicking another
        /// column switches to it in ascending order. For example, clicking column 1 twice gives
        /// ascending then descending, and then clicking column 2 gives ascending on column 2.
        /// </summary>
        private void bridgeList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine whether the column is the same as the last column clicked.
            if (e.Column == columnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (columnSorter.Order == System.Windows.Forms.SortOrder.Ascending)
                {
                    columnSorter.Order = System.Windows.Forms.SortOrder.Descending;
                }
                else
                {
                    columnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                columnSorter.SortColumn = e.Column;
                columnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            this.bridgeList.Sort();
        }

        /// <summary>
        /// Only a user close is cancelled and turned into Hide. Closes for any other reason, such
        /// as application exit, proceed normally.
        /// </summary>
        private void BridgeOverview_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
