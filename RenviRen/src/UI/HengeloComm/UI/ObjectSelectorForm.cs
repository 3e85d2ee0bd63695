using System.Collections.Generic;
using System.Windows.Forms;

namespace RenviRen.UI.HengeloComm.UI
{
    /// <summary>
    /// A small dialog that lists objects, each shown by the property named displayMember, and
    /// lets the user pick one: OK (or a double click) closes it with DialogResult.OK and the
    /// chosen object in SelectedItem; Cancel leaves SelectedItem at its default.
    /// </summary>
    public class ObjectSelectorForm<T> : Form
    {
        private readonly ListBox list = new ListBox();

        public ObjectSelectorForm(IEnumerable<T> items, string displayMember)
        {
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(300, 220);

            list.Dock = DockStyle.Fill;
            list.DisplayMember = displayMember;
            foreach (T item in items) list.Items.Add(item);
            if (list.Items.Count > 0) list.SelectedIndex = 0;
            list.DoubleClick += delegate { if (list.SelectedItem != null) DialogResult = DialogResult.OK; };

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);

            Controls.Add(list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public T SelectedItem
        {
            get { return list.SelectedItem == null ? default(T) : (T)list.SelectedItem; }
        }
    }
}
