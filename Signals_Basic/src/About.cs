/*
 * An About dialog built from the main form passed in. It picks credits text by the main form's
 * language and sets the title from the product name. It draws the version and registration details
 * as text into bitmaps shown in two picture boxes, and disposes those bitmaps when the form
 * closes. Background painting stretches the background image over the whole client area, and each
 * activation raises the main form in the z-order.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


using System.Diagnostics;
using Signals_Basic.Properties;
using System.Drawing.Drawing2D;

namespace Signals_Basic
{
    public partial class About : Form
    {
        /// <summary>
        /// Source of the localization agent, the key validation state and error code, and the
        /// registered name and email used when drawing.
        /// </summary>
        private Main parent;

        public About(Main parent)
        {
            this.parent = parent;
            // Must run before Populate and PopulateRegistrationData, which size their bitmaps from
            // the picture boxes that this call creates and sizes from resources.
            this.InitializeComponent();


            // set the background image
            this.BackgroundImage = ResourcesBraunschweig.BraunschweigAbout;

            // set app window icon
            this.Icon = ResourcesBraunschweig.braunschweig;


            // load the credits window
            if (parent.Loc.Language == "nl")
                this.credits1.RTFCreditText = Resources.credits_nl;
            else if (parent.Loc.Language == "de")
                this.credits1.RTFCreditText = Resources.credits_de;
            else
                this.credits1.RTFCreditText = Resources.credits_en;

            // The title comes from the ProductName in the executing assembly's file version info.
            this.Text = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;

            // add build info and registration info
            this.Populate();
            this.PopulateRegistrationData();
        }

        /// <summary>
        /// Clears to BackColor first, so transparent parts of the image show the form colour. The
        /// image is then drawn scaled to the full client width and height.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs p)
        {
            if (this.BackgroundImage != null)
            {
                p.Graphics.InterpolationMode = InterpolationMode.Low;
                p.Graphics.Clear(this.BackColor);
                p.Graphics.DrawImage(this.BackgroundImage, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            }
            else
                base.OnPaintBackground(p);
        }

        /// <summary>
        /// Chooses one of three texts. If the key is not validated and there is no error code, it
        /// draws the localized string wrapped in dashes. Any non-empty error code is drawn as-is,
        /// whatever the validation state. Otherwise it draws a localized heading at y=0, the name
        /// at y=20 and the email at y=33.
        /// </summary>
        private void PopulateRegistrationData()
        {

            // produce an image to display    
            Bitmap bitmap = new Bitmap(regInfo.Size.Width, regInfo.Size.Height);
            Font font = new Font(FontFamily.GenericSansSerif, 8);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                SolidBrush brush = new SolidBrush(Color.FromArgb(47, 47, 47));
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.SmoothingMode = SmoothingMode.HighQuality;

                if (!parent.keyValidated && string.IsNullOrEmpty(parent.keyErrorCode))
                    g.DrawString(" -- " + parent.Loc.Get(90019) + " --", font, brush, new PointF(0, 0));
                else if (!string.IsNullOrEmpty(parent.keyErrorCode))
                    g.DrawString(parent.keyErrorCode, font, brush, new PointF(0, 0));
                else
                {
                    g.DrawString(parent.Loc.Get(90018) + ":", font, brush, new PointF(0, 0));
                    g.DrawString(parent.RegName(), font, brush, new PointF(0, 20));
                    g.DrawString(parent.RegEmail(), font, brush, new PointF(0, 20 + 13));
                }
            }
            // The picture box now holds the bitmap, and About_FormClosed disposes it.
            regInfo.Image = bitmap;
        }

        private void Populate()
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // produce an image to display    
            Bitmap bitmap = new Bitmap(buildInfo.Size.Width, buildInfo.Size.Height);
            Font font = new Font(FontFamily.GenericSansSerif, 8);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                SolidBrush brush = new SolidBrush(Color.FromArgb(47, 47, 47));
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawString("Version " + myFileVersionInfo.FileVersion, font, brush, new PointF(0, 0));
                g.DrawString(myFileVersionInfo.LegalCopyright, font, brush, new PointF(0, 20));
                g.DrawString("All Rights Reserved", font, brush, new PointF(0, 40));

            }
            buildInfo.Image = bitmap;
        }

        /// <summary>
        /// Both images are always set by the constructor, so neither is null here.
        /// </summary>
        private void About_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.buildInfo.Image.Dispose();
            this.regInfo.Image.Dispose();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosed, which disposes both bitmaps. The button is also the
            // AcceptButton, so Enter does the same.
            Close();
        }

        private void About_Load(object sender, EventArgs e)
        {

        }

        private void About_Activated(object sender, EventArgs e)
        {
            parent.BringToFront();
        }


    }
}
