using System;
using System.Drawing;
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
    /// <summary>
    /// Debug window showing the properties of an object; given an array, it lists the items and
    /// shows the properties of the one selected.
    /// </summary>
    public class DebugViewer : Form
    {
        public DebugViewer(object shown, string title)
        {
            Text = title;
            ClientSize = new Size(300, 500);
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            Controls.Add(grid);

            object[] items = shown as object[];
            if (items == null)
            {
                grid.SelectedObject = shown;
                return;
            }
            ListBox list = new ListBox();
            list.Dock = DockStyle.Left;
            list.Width = 140;
            list.Items.AddRange(items);
            list.SelectedIndexChanged += delegate (object sender, EventArgs e) { grid.SelectedObject = list.SelectedItem; };
            Controls.Add(list);
            ClientSize = new Size(440, 500);
        }
    }
}
