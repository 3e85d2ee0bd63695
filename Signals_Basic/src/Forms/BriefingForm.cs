/*
 * Shows a fixed-size briefing window. It has a read-only, borderless, vertically scrolling text
 * box built in code, plus labels for date, special date, visibility, sunrise, sunset and
 * temperature. Each label is filled by its own Set method and shows " -- " until then; the special
 * date and briefing text start empty. The background image is stretched over the client area, OK
 * closes the form with DialogResult.OK, and every activation brings the parent form to the front.
 */
using Common.Widgets;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
    public partial class BriefingForm : Form
    {
        /// <summary>
        /// Form brought forward on every activation; the constructor must receive a non-null form,
        /// or the Activated handler throws.
        /// </summary>
        private Form parentForm;

        public BriefingForm(Form parent)
        {
            InitializeComponent();
            this.parentForm = parent;

            float scalingFactor = 1F;
            using (Graphics g = this.CreateGraphics())
            {
                // Ratio of 96 to the screen's horizontal DPI: 1 at 96 DPI, about 0.667 at 144 DPI.
                scalingFactor = 96f / (float)g.DpiX;
            }
            briefingBox = new TransparentTextBox();
            briefingBox.Parent = this;
            briefingBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            briefingBox.BorderStyle = BorderStyle.None;
            briefingBox.ReadOnly = true;
            briefingBox.Font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular, GraphicsUnit.Pixel);
            briefingBox.ForeColor = Color.Black;
            briefingBox.Location = new Point(89, 45);
            briefingBox.Multiline = true;
            briefingBox.Name = "briefingBox";
            briefingBox.ScrollBars = ScrollBars.Vertical;
            // Only the size is divided by the factor: at 144 DPI, 570 by 221 becomes 855 by 331
            // (331.5 truncated), while the location stays at (89, 45).
            briefingBox.Size = new System.Drawing.Size((int)(570F/scalingFactor), (int)(221F/scalingFactor));
            briefingBox.TabIndex = 2;
            briefingBox.Visible = true;
            specialDate.Text = "";
            briefingBox.Text = "";
            visibility.Text = " -- ";
            rise.Text = " -- ";
            set.Text = " -- ";
            dateTime.Text = " -- ";
            temperatureLabel.Text = " -- ";
        }

        protected override void OnPaintBackground(PaintEventArgs p)
        {
            if (this.BackgroundImage != null)
            {
                p.Graphics.InterpolationMode = InterpolationMode.Low;
                // Clearing with BackColor first means transparent parts of the image show the
                // form's Silver back colour.
                p.Graphics.Clear(this.BackColor);
                p.Graphics.DrawImage(this.BackgroundImage, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            }
            else
                base.OnPaintBackground(p);
        }

        public void SetText(string text)
        {
            briefingBox.Text = text;
        }

        public void SetDateTime(string text)
        {
            dateTime.Text = text;
        }

        public void SetSpecialDate(string text)
        {
            specialDate.Text = text;
        }

        public void SetVisibility(string text)
        {
            visibility.Text = text;
        }
        
        public void SetSunRise(string text)
        {
            rise.Text = text;
        }

        public void SetSunSet(string text)
        {
            set.Text = text;
        }

        public void SetTemperature(string text)
        {
            temperatureLabel.Text = text;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // AcceptButton points at this button, so Enter also lands here, and a caller using
            // ShowDialog gets OK back.
            base.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void BriefingForm_Activated(object sender, EventArgs e)
        {
            parentForm.BringToFront();
        }

    }
}
