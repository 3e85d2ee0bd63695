/*
 * A dialog that pairs one source string with one network endpoint. The constructor fills the
 * source list and the endpoint list view. Both selection handlers re-run ValidateItems, so OK is
 * enabled only while each list has a selection. Clicking OK builds a NetworkEndpointMapping from
 * the pair and stores it in AddedMapping. Cancel just closes and leaves AddedMapping as it was.
 */
using System;
using System.Windows.Forms;
using Common.Network;

namespace Signals_Basic.Forms
{
	public partial class AddNetworkMapping : Form
	{
        NetworkEndpointMapping addedMapping;
        public NetworkEndpointMapping AddedMapping
        {
            get { return addedMapping; }
            set { addedMapping = value; }
        }
		public AddNetworkMapping(string[] sources, NetworkEndPointManager NetworkEndPoints)
		{
			InitializeComponent();
            Populate(sources, NetworkEndPoints);
		}
        /// <summary>
        /// Each row's Tag holds its endpoint object, so OKButton_Click can recover it without
        /// parsing the alias, address or port text.
        /// </summary>
        void Populate(string[] sources, NetworkEndPointManager NetworkEndPoints)
        {
            imgSrcList.Items.AddRange(sources);
            foreach (NetworkEndPoint endpoint in NetworkEndPoints.Endpoints)
            {
                ListViewItem item = new ListViewItem(endpoint.Alias);
                item.SubItems.Add(endpoint.Address.ToString());
                item.SubItems.Add(endpoint.Port.ToString());
                item.Tag = endpoint;
                networkList.Items.Add(item);
            }
        }
        private void imgSrcList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateItems();
        }

        private void networkList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateItems();
        }
        /// <summary>
        /// OKButton_Click relies on this gate, since it reads SelectedItem and SelectedItems[0]
        /// without checking them.
        /// </summary>
        void ValidateItems()
        {
            bool valid = true;
            if (imgSrcList.SelectedItem == null)
            {
                valid = false;
            }
            if (networkList.SelectedItems.Count == 0)
            {
                valid = false;
            }
            OKButton.Enabled = valid;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Only the first selected row is used.
            this.AddedMapping = new NetworkEndpointMapping(imgSrcList.SelectedItem.ToString(), (NetworkEndPoint)networkList.SelectedItems[0].Tag);
            this.Close();
        }
	}
}
