/*
 * A row control for one OptionalUpdate. Assigning UpdateData copies its name, localized type, date
 * and description into labels and sets the install checkbox. When the user toggles the checkbox,
 * the new value is written back to the update's Install and updateSlectionChanged is raised.
 */
using System;
using System.Windows.Forms;
using Common.Helpers;

namespace Signals_Basic.update
{
    public partial class OpUpdateControl : UserControl
    {
        /// <summary>
        /// Loc must be set before UpdateData, because that setter calls Populate, which uses Loc
        /// for the type label.
        /// </summary>
        public OpUpdateControl(OptionalUpdate UpdateData, LocalizationAgent Loc)
        {
            InitializeComponent();
            this.Loc = Loc;
            this.UpdateData = UpdateData;
        }

        #region Properties
        private OptionalUpdate updateData;

        private UpdateSelectionChanged ah;
        public event UpdateSelectionChanged updateSlectionChanged
        {
            // The add and remove accessors are synchronized on the instance and combine into the
            // private delegate ah.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { ah += value; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { ah -= value; }
        }

        public OptionalUpdate UpdateData
        {
            get { return updateData; }
            // Every assignment repopulates all the labels and the checkbox.
            set { updateData = value; Populate(); }
        }
        #endregion

        #region Utility routines

        private Common.Helpers.LocalizationAgent Loc;
        #endregion

        #region Methods

        private void Populate()
        {
            this.nameLabel.Text = this.UpdateData.Name;
            // The update type, cast to uint, is used as the localization key.
            this.typeLabel.Text = this.Loc.Get((uint)UpdateData.Type);
            this.dateLabel.Text = this.UpdateData.Published.ToLongDateString();
            this.descriptionLabel.Text = this.UpdateData.Description;
            // The handler is detached while Checked is set from data, so this write does not copy
            // back into Install or raise the event. Removing a handler that is not attached does
            // nothing.
            this.installCheck.CheckedChanged -= new EventHandler(installCheck_CheckedChanged);
            this.installCheck.Checked = this.UpdateData.Install;
            this.installCheck.CheckedChanged += new EventHandler(installCheck_CheckedChanged);
        }

        #endregion

        private void OpUpdateControl_Paint(object sender, PaintEventArgs e)
        {

        }

        private void installCheck_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateData.Install = this.installCheck.Checked;
            // ah is null when nothing has subscribed.
            if (ah != null)
                ah();
        }

        private void descriptionLabel_Click(object sender, EventArgs e)
        {

        }
    }
}
