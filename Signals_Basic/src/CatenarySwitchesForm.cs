/*
 * A tool window that shows one clickable picture per catenary connector of the simulation's
 * catenary system, filtered by area through a row of selector buttons. The constructor builds each
 * picture once, stores it under its group name and under ALL_CONNECTORS, then fills the scrolling
 * panel with the ALL list. Clicking a picture moves the connector or places or removes a danger
 * label. Connector status events redraw the matching picture. A timer flashes the buttons of areas
 * holding a danger label. With no connectors the switch panel is replaced by a centred gray
 * message.
 */
using Common.Helpers;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Simulation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Common.Widgets;
using RenviRen;

namespace Signals_Basic
{
    public class CatenarySwitchesForm : Form
    {
        private const String ALL_CONNECTORS = "ALL";
        private const int SWITCH_PADDING = 2; // padding between all four sides of switch
        private System.ComponentModel.IContainer components = null;
        private FlowLayoutPanel catenaryPanel;
        private FlowLayoutPanel buttonPanel;
        private ScrollableControlEx scrollableControlEx1;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CatenarySwitchesForm));
            this.catenaryPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.scrollableControlEx1 = new Common.Widgets.ScrollableControlEx();
            this.scrollableControlEx1.SuspendLayout();
            this.SuspendLayout();
            // 
            // catenaryPanel
            // 
            this.catenaryPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(171)))), ((int)(((byte)(167)))), ((int)(((byte)(111)))));
            resources.ApplyResources(this.catenaryPanel, "catenaryPanel");
            this.catenaryPanel.Name = "catenaryPanel";
            // 
            // buttonPanel
            // 
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(171)))), ((int)(((byte)(167)))), ((int)(((byte)(111)))));
            this.buttonPanel.Name = "buttonPanel";
            // 
            // scrollableControlEx1
            // 
            resources.ApplyResources(this.scrollableControlEx1, "scrollableControlEx1");
            this.scrollableControlEx1.Controls.Add(this.catenaryPanel);
            this.scrollableControlEx1.Name = "scrollableControlEx1";
            // 
            // CatenarySwitchesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(171)))), ((int)(((byte)(167)))), ((int)(((byte)(111)))));
            this.Controls.Add(this.scrollableControlEx1);
            this.Controls.Add(this.buttonPanel);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CatenarySwitchesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResizeBegin += new System.EventHandler(this.CatenarySwitchesForm_ResizeBegin);
            this.Shown += new System.EventHandler(this.CatenarySwitchesForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CatenarySwitchesForm_FormClosing);
            this.Resize += new System.EventHandler(this.CatenarySwitchesForm_Resize);
            this.ResizeEnd += new System.EventHandler(this.CatenarySwitchesForm_ResizeEnd);
            this.scrollableControlEx1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

    #region Properties
    /// <summary>
    /// Normal and bold copies of the form font, derived after InitializeComponent so they follow
    /// the resource-applied font.
    /// </summary>
    private readonly Font ButtonNormalFont;
    private readonly Font ButtonSelectedFont;
    /// <summary>
    /// Label fonts used by DrawLabel; they must exist before the constructor creates any connector
    /// picture.
    /// </summary>
    private readonly Font labelFontParallel;
    private readonly Font labelFontSerial;
    private Label UnsupportedLabel;
    private bool unsupported;
    private bool dangerLabel;
        /// <summary>
        /// True if Catenary Switches are unsupported in this simulation
        /// </summary>
    public bool Unsupported
    {
      // Reports true when the setter flagged it or when the simulation's CATENARYEXPERT setting is
      // true, so the getter can be true even though the setter never ran.
      get { return unsupported || (bool)simulation.Settings["CATENARYEXPERT"]; } 
      set {
        unsupported = value;
        // Setting false only stores the flag. Setting true disposes the switch panel and puts a
        // centred gray label in its place.
        if (unsupported)
        {
          catenaryPanel.Dispose();
          UnsupportedLabel = new Label();
          UnsupportedLabel.Parent = this;
          UnsupportedLabel.AutoSize = true;
          UnsupportedLabel.ForeColor = Color.Gray;
          UnsupportedLabel.Text = simulation.Loc.Get(2002, "Catenary Connectors Unavailable In This Simulation");
          DrawUnsupportedMessage();
        }
      }
    }

    public bool DangerLabel {
      get { return dangerLabel; }
      set { dangerLabel = value; }
    }

        private void DrawUnsupportedMessage()
        {
        if (UnsupportedLabel != null)
        {
            // Centres the label in the form's outer size, so ResizeEnd calls this again after the
            // user resizes; it does nothing until Unsupported has created the label.
            UnsupportedLabel.Left = (this.Width - UnsupportedLabel.Width) / 2;
            UnsupportedLabel.Top = (this.Height - UnsupportedLabel.Height) / 2;
        }

        }
    /// <summary>
    /// Flash phase shared by every area button, so all flashing buttons turn coral and gray
    /// together.
    /// </summary>
    private bool blink = false;

    /// <summary>
    /// Rectangle on each connector bitmap, in pixels, that DrawLabel centres the description text
    /// in.
    /// </summary>
    private Rectangle labelArea = new Rectangle(17, 102, 85, 20);

    private RenviRen.Infrastructure.Catenary.CatenarySystem system;
    private Sim simulation;
    private Main mainForm;
    private Timer blinkTimer;

    /// <summary>
    /// Taken from the first picture created; every picture gets the same ConnectorWidth and
    /// ConnectorHeight, so one size serves SetOptimumSize.
    /// </summary>
    private Size switchSize = Size.Empty;

        /// <summary>
        /// The list of connectors arranged by index (Area or ALL_CONNECTORS).
        /// This list is used to populate the catenaryPanel when selecting a button
        /// containing all of the connectors in an area - or all of the entire set of
        /// connectors when clicking the Asterisk (*) button.
        /// </summary>
    private Dictionary<String, List<Control>> IndexedConnectors = new Dictionary<string, List<Control>>();

        #endregion

        /// <summary>
        /// Order matters: the designer controls, fonts and system must all be ready before
        /// CreateUICatenarySwitch draws labels and subscribes to status events.
        /// </summary>
        public CatenarySwitchesForm(Sim simulation, Main mainForm)
        {
            InitializeComponent();
            this.mainForm = mainForm;
            this.simulation = simulation;

            ButtonNormalFont = new Font(this.Font, FontStyle.Regular);
            ButtonSelectedFont = new Font(this.Font, FontStyle.Bold);

            // position and size
            if (Properties.Settings.Default.RememberWorkspace)
            {
            // The saved location and size are applied only when they pass Is.Valid, otherwise the
            // designer defaults stay.
            if (Is.Valid(Properties.Settings.Default.CatenarySwitchesLocation))
                 this.Location = Properties.Settings.Default.CatenarySwitchesLocation;
            if (Is.Valid(Properties.Settings.Default.CatenarySwitchSize))
                this.Size = Properties.Settings.Default.CatenarySwitchSize;
            }
           // The timer starts before the system field is assigned, which is why the tick handler
           // checks it for null.
           blinkTimer = new Timer();
            blinkTimer.Interval = 400;
            blinkTimer.Tick += new EventHandler(blinkTimer_Tick);
            blinkTimer.Start();
            system = simulation.catenarySystem;
            // Label fonts are drawn into bitmaps of fixed pixel size, so point sizes are scaled
            // back to 96 DPI. At 144 DPI the factor is 0.667, and 10pt becomes 6.67pt, which still
            // renders about 13.3 pixels high.
            // The main form is measured: under Mono this form must get its handle only after it
            // has become an MDI child.
            float densityCorrection = 1.0f;
            using (Graphics g = mainForm.CreateGraphics())
                densityCorrection = 96f / g.DpiX;
            labelFontParallel = new Font(FontFamily.GenericSansSerif, 10f * densityCorrection);
            labelFontSerial = new Font(FontFamily.GenericSansSerif, 11f * densityCorrection, FontStyle.Bold);
            
            // With no connectors, no buttons or lists are built, and the form switches to the
            // unsupported message instead.
            if (system.Count > 0)
            {
                for (int i = 0; i < system.Count; i++)
                    CreateUICatenarySwitch(system[i]);
                CreateButtons();
                FillListFor(ALL_CONNECTORS);
            }
            else
                Unsupported = true;
        }
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            if (system != null)
                foreach (KeyValuePair<string, List<CatenaryConnector>> item in system.CatenaryConnectorsByArea)
                {
                    // The ALL entry, if the system reports one, is skipped; area buttons are found
                    // by their Name, which AddButton sets to the area key.
                    if (item.Key != ALL_CONNECTORS)
                    {
                        bool hasDangerLabels = false;
                        foreach (CatenaryConnector catenaryConnector in item.Value)
                            if (catenaryConnector.Danger)
                            {
                                hasDangerLabels = true;
                                break;
                            }

                        // A button already coral is toggled once more even with no danger left;
                        // for example, with blink true it stays coral and on the next tick turns
                        // gray, after which it is no longer matched and stops flashing.
                        if (hasDangerLabels || (buttonPanel.Controls[item.Key].BackColor == Color.LightCoral))
                            SetButtonColour(item.Key);

                    }
                }

            // Toggled after the loop so every area uses the same phase within one tick.
            blink = !blink;
        }

        private void SetButtonColour(string p)
        {
            // Coral when the phase is on, gray otherwise; p must be the Name of a button in
            // buttonPanel.
            if (blink)
                buttonPanel.Controls[p].BackColor = Color.LightCoral;
            else
                buttonPanel.Controls[p].BackColor = Color.LightGray;
        }

        private void CreateButtons()
        {
            // The ALL button is added first so it sits leftmost in the flow panel.
            AddButton(ALL_CONNECTORS); // All
            foreach (KeyValuePair<String, List<CatenaryConnector>> item in system.CatenaryConnectorsByArea)
            {
                AddButton(item.Key);
            }
        }
        private void FillListFor(String name)
        {
            catenaryPanel.SuspendLayout();
            // Clearing removes the pictures from the panel without disposing them; they stay in
            // IndexedConnectors and can be shown again for another button.
            catenaryPanel.Controls.Clear();
            // A control has one parent, so the same picture box moves between the area view and
            // the ALL view on each call; name must be a key built by CreateUICatenarySwitch.
            catenaryPanel.Controls.AddRange(IndexedConnectors[name].ToArray());
            catenaryPanel.ResumeLayout();
            // The panel height depends on how many pictures are shown, so it is recomputed after
            // each refill.
            SetOptimumSize();
        }

        /// <summary>
        /// Add a button with the given name to the buttonPanel.
        /// The ALL_CONNECTORS name is replaced by an image of an 
        /// Asterisk symbol (*).
        /// The button hase a click event to initialise FillListFor()
        /// with the Tag of the button used for indexing the item.
        /// </summary>
        /// <param name="name"></param>
        private void AddButton(String name)
        {
            Button selector = new Button();
            selector.Name = name;
            selector.AutoSize = true;
            selector.UseVisualStyleBackColor = false;
            selector.FlatStyle = FlatStyle.Flat;
            selector.BackColor = Color.LightGray;
            selector.Text = name;

            selector.Click += new EventHandler(selector_Click);
            selector.Font = ButtonNormalFont;
            selector.ForeColor = SystemColors.ControlText;
            // The check runs against the text just set from the name, so only the ALL button loses
            // its text and gets the asterisk image.
            if (selector.Text == ALL_CONNECTORS)
            {
                selector.Text = "";
                selector.Image = global::Signals_Basic.Properties.Resources.asterisk_green;
            }
            // The Tag keeps the real key, since the ALL button's text is emptied.
            selector.Tag = name;
            buttonPanel.Controls.Add(selector);
        }
        private void selector_Click(object sender, EventArgs e)
        {
            FillListFor((sender as Button).Tag as String);
        }
        public void Disconnect()
        {
            // Stops flashing and unsubscribes every connector handler so the system no longer
            // calls into this form; the ALL list holds every picture, so one pass covers them all.
            blinkTimer.Stop();
            blinkTimer.Dispose();
            if (IndexedConnectors.ContainsKey(ALL_CONNECTORS))
            {
                foreach (Control control in IndexedConnectors[ALL_CONNECTORS])
                {
                    if (control.Tag is CatenaryParallel)
                        (control.Tag as CatenaryParallel).onStatusChange -= new OnStateChange(connector_Change);
                    else
                        (control.Tag as CatenarySerial).onStatusChange -= new OnStateChange(connector_Change);
                }
            }
            // Clearing the simulation ends the form's use; any later click on a picture would fail
            // on the null reference.
            simulation = null;
        }
        private void SetOptimumSize()
        {
            int switchesPerRow, switchesPerColumn;
            // Each switch takes its size plus the margin on both sides. Example: client width 500,
            // switch width 120, padding 2 gives 500 / 124 = 4 per row.
            switchesPerRow = ClientSize.Width / (switchSize.Width + SWITCH_PADDING * 2);
            // At least one per row, so a very narrow window does not divide the count by zero.
            switchesPerRow = Math.Max(1, switchesPerRow);
            // Rows round up; 10 pictures at 4 per row give 3 rows, and the panel becomes 3 ×
            // (height + 4) pixels tall.
            switchesPerColumn = (int)Math.Ceiling((Double)catenaryPanel.Controls.Count / switchesPerRow);
            catenaryPanel.Size = new Size(ClientSize.Width, switchesPerColumn * (switchSize.Height + SWITCH_PADDING * 2));
        }

		/// <summary>
		/// Create an image and label depending on whether we are handling a serial or parallel connector.
		/// </summary>
		/// <param name="catenaryConnector"></param>
        private void CreateUICatenarySwitch(CatenaryConnector catenaryConnector)
        {
            PictureBox box = new PictureBox();
            // The margin matches the SWITCH_PADDING used in SetOptimumSize, keeping its row
            // calculation in step with the flow layout.
            box.Margin = new Padding(SWITCH_PADDING);
            box.Click += new EventHandler(control_Click);
            box.Width = system.ConnectorWidth;
            box.Height = system.ConnectorHeight;
            if (switchSize.IsEmpty)
                switchSize = new Size(box.Size.Width, box.Size.Height);

            if (catenaryConnector is CatenarySerial)
            {
                CatenarySerial Connector = catenaryConnector as CatenarySerial;

                Connector.onStatusChange += new OnStateChange(connector_Change);

                // A new Bitmap copy is drawn on, so the label goes onto this picture's own image
                // rather than the system's bitmap.
                box.Image = new Bitmap(system.GetConnectorBitmap(Connector));
				
                DrawLabel(box.Image, Connector);
				
                box.Tag = Connector;
            }
            else
            {
                CatenaryParallel Connector = catenaryConnector as CatenaryParallel;

                Connector.onStatusChange += new OnStateChange(connector_Change);

                box.Image = new Bitmap(system.GetConnectorBitmap(Connector));

                DrawLabel(box.Image, Connector);
				
                box.Tag = Connector;
            }

            // Each picture is listed twice, under its group and under ALL_CONNECTORS; lists keep
            // creation order, which becomes the display order.
            AddIndexControl(catenaryConnector.GroupName, box);
            AddIndexControl(ALL_CONNECTORS, box);
        }
		
		/// <summary>
		/// Add a PictureBox to the IndexedConnectors list, for use when initialising the catenaryPanel.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="control"></param>
        private void AddIndexControl(String index, Control control)
        {
            if (!IndexedConnectors.ContainsKey(index))
                IndexedConnectors.Add(index, new List<Control>());
            // The list for an index is created on its first use, so an area appears only if a
            // connector carries that group name.
            IndexedConnectors[index].Add(control);
        }
		
        private void DrawLabel(Image image, CatenaryConnector Connector)
        {
            // Draws straight onto the picture's bitmap; the graphics object is disposed at the
            // end.
            Graphics g = Graphics.FromImage(image);
            g.PageUnit = GraphicsUnit.Pixel;
			
            SizeF labelSize;
            Font usedFont;
            String text = Connector.Description;
            // Parallel connectors show the plain description in the regular font; serial ones are
            // framed with dashes and use the larger bold font.
            if (Connector is CatenaryParallel)
            {
                labelSize = g.MeasureString(text, labelFontParallel);
                usedFont = labelFontParallel;
            }
            else
            {
                text = "- " + Connector.Description + " -";
                labelSize = g.MeasureString(text, labelFontSerial);
                usedFont = labelFontSerial;
            }

            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            // The text is offset by half the gap between its size and the label area. Example:
            // text 60 pixels wide in the 85-pixel area starting at 17 gives (85 − 60) / 2 + 17 =
            // 29.5.
            g.DrawString(text, usedFont, Brushes.Black,
                new PointF(Math.Abs(labelSize.Width - labelArea.Width) / 2f + labelArea.Left, Math.Abs(labelSize.Height - labelArea.Height) / 2f + labelArea.Top));
            g.Dispose();
        }
		
		/// <summary>
		/// Callback from CatenaryConnector.onStatusChange. Find the corresponding PictureBox control
		/// in the IndexedConnectors list and redraw it again with an updated label.
		/// </summary>
		/// <param name="connector"></param>
		/// <param name="status"></param>
        private void connector_Change(CatenaryConnector connector, CatenaryConnector.Status status)
        {
            // The ALL list is searched because it holds every picture; the match is by reference
            // on the Tag set at creation.
            foreach (Control control in IndexedConnectors[ALL_CONNECTORS])
                if ((control.Tag as CatenaryConnector) == connector)
                {
                    // The old image is disposed before replacement, and any error from that is
                    // ignored so the redraw still happens.
                    try
                    {
                        (control as PictureBox).Image.Dispose();
                    }
                    catch { }
                    (control as PictureBox).Image = new Bitmap(system.GetConnectorBitmap(connector));
                    // A fresh bitmap from the system reflects the new status, and the label must
                    // be drawn again because the copy is unlabelled.
                    DrawLabel((control as PictureBox).Image, connector);
                    break;
                }
        }
		
        /// <summary>
        /// Event handler for clicked catenary picture box sender. 
        /// If simulation Danger status is set, then change status.
        /// Else if sender Tag is a CatenaryParallel then call Move.
        /// or if sender Tag is a CatenarySerial then call Move.
        /// </summary>
        private void control_Click(object sender, EventArgs e)
        {
            CatenaryConnector Connector = (sender as PictureBox).Tag as CatenaryConnector;
            // Placing and removing a danger label are one-shot modes: the flag is cleared after
            // this click whether or not the connector changed.
            if (simulation.PlacingDangerLabel)
            {
                if (!Connector.Danger)
                {
                    // A danger label is only placed on a connector whose state is Open; closed
                    // connectors are left unchanged.
                    if ((Connector is CatenaryParallel) && ((Connector as CatenaryParallel).State == CatenaryConnector.Status.Open))
                        Connector.Danger = true;
                    if ((Connector is CatenarySerial) && ((Connector as CatenarySerial).State == CatenaryConnector.Status.Open))
                        Connector.Danger = true;
                }
                simulation.PlacingDangerLabel = false;
            }
            else if (simulation.RemovingDangerLabel)
            {
                if (Connector.Danger == true)
                    Connector.Danger = false;
                simulation.RemovingDangerLabel = false;
            }
            else if (!Connector.Danger)
            {
                if ((sender as PictureBox).Tag is CatenaryParallel)
                {
                    CatenaryParallel connector = Connector as CatenaryParallel;
                    // The overview form is locked for the duration of the move and unlocked right
                    // after it.
                    mainForm.CatenaryOverviewForm.Locked = true;
                    // invoke the switch control
                    connector.Move();
                    mainForm.CatenaryOverviewForm.Locked = false;
                }
                if ((sender as PictureBox).Tag is CatenarySerial)
                {
                    CatenarySerial connector = Connector as CatenarySerial;
                    mainForm.CatenaryOverviewForm.Locked = true;
                    // invoke the switch control
                    connector.Move();
                    mainForm.CatenaryOverviewForm.Locked = false;
                }
            }
        }
        private void CatenarySwitchesForm_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // A user close hides the window and cancels the close so the same instance can be
            // shown again; other close reasons let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            // The size and location are stored in the settings object on every close attempt when
            // workspace memory is on.
            if (Properties.Settings.Default.RememberWorkspace)
            {
                Properties.Settings.Default.CatenarySwitchSize = this.Size;
                Properties.Settings.Default.CatenarySwitchesLocation = this.Location;
            }

        }

        private void CatenarySwitchesForm_Resize(object sender, EventArgs e)
        {
            // Recomputes the panel height on every resize step, so the row count follows the
            // current client width.
            SetOptimumSize();
        }

        private void CatenarySwitchesForm_ResizeBegin(object sender, EventArgs e)
        {
        }

        private void CatenarySwitchesForm_ResizeEnd(object sender, EventArgs e)
        {
            // Re-centres the unsupported message once the user finishes resizing.
            DrawUnsupportedMessage();
        }

        private void CatenarySwitchesForm_Shown(object sender, EventArgs e)
        {
        }

    }
}
