/*
 * Hosts one punch-card panel per announcement console of the simulation, each reached through a
 * button in a flow panel along the top of the form. CreateConsoleControls builds every panel and
 * button once and stores the panel in the button's Tag. HidePanel and ShowPanel then switch panels
 * by button index and keep CurrentlyViewed pointing at the visible one. Switches come from button
 * clicks, from the simulation's console-selected event and from Mirror; the first two also pass
 * the choice to the main form's CTA window when the expert mirror setting allows. Disconnect
 * detaches the panels and the simulation event, and a close by the user only hides the form.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using RenviRen.Simulation;
using RenviRen.Gameplay.PunchCards;
using Signals_Basic.PlatformAnnounce.PunchCards;

using Common.Helpers;
using Signals_Basic.Properties;


namespace Signals_Basic.Forms
{
    public partial class PCAnnounceForm : Form
    {
        private Sim simulation;
        private Main parentForm;
        private BackgroundWorker loader;

        /// <summary>
        /// Set on the first CreateConsoleControls call so the panels and buttons are built only
        /// once; Disconnect also checks it before walking the panels.
        /// </summary>
        private bool loaded = false;

        #region button colors
        /// <summary>
        /// Regular and bold copies of the form font: HidePanel gives a button the regular one and
        /// ShowPanel the bold one, which marks the selected console.
        /// </summary>
        private readonly Font ButtonNormalFont;
        private readonly Font ButtonSelectedFont;
        #endregion

        public PCAnnounceForm(Sim simulation, Main parent)
        {
            InitializeComponent();
            this.simulation = simulation;
            parentForm = parent;

            ButtonNormalFont = new Font(this.Font, FontStyle.Regular);
            ButtonSelectedFont = new Font(this.Font, FontStyle.Bold);

            // The width is fixed at 580, and 534 pixels are left below the button row, where every
            // console panel is placed with its Top set to the row's height.
            ClientSize = new Size(580, buttonsPanel.Height + 534);

            // A saved location is restored only when workspace memory is on and Is.Valid accepts
            // the stored point.
            if (Settings.Default.RememberWorkspace && Is.Valid(Settings.Default.PunchCardWindowLocation))
            {
                Location = Settings.Default.PunchCardWindowLocation;
            }

            loader = new BackgroundWorker();
            loader.DoWork += new DoWorkEventHandler(loader_DoWork);

            simulation.onPlatformAnnounceSystemSelected += new PlatformAnnounceSystemSelected(simulation_onPlatformAnnounceSystemSelected);
            this.MouseWheel += new MouseEventHandler(PCAnnounceForm_MouseWheel);
        }

        /// <summary>
        /// Forwards wheel events to the punch-card stack under the pointer. Stack locations are
        /// relative to their console panel, which sits buttonsPanel.Height below the form's top, so
        /// that height is added to Y. For example, with a 30-pixel button row and mainStack at (10,
        /// 20), the rectangle starts at (10, 50), and a wheel at (15, 60) reaches mainStack as the
        /// point (5, 10). The main stack is tested before the spare stack.
        /// </summary>
        void PCAnnounceForm_MouseWheel(object sender, MouseEventArgs e)
        {
            if (CurrentlyViewed != null)
            {
                Point mainLocation = CurrentlyViewed.mainStack.Location;
                Rectangle mainStackRectangle = new Rectangle(mainLocation.X, CurrentlyViewed.mainStack.Location.Y + buttonsPanel.Height, 
                    CurrentlyViewed.mainStack.ClientSize.Width, CurrentlyViewed.mainStack.ClientSize.Height);

                Point spareLocation = CurrentlyViewed.spareStack.Location;
                Rectangle spareStackRectangle = new Rectangle(spareLocation.X, CurrentlyViewed.spareStack.Location.Y + buttonsPanel.Height,
                    CurrentlyViewed.spareStack.ClientSize.Width, CurrentlyViewed.spareStack.ClientSize.Height);

                if (mainStackRectangle.Contains(e.Location))
                {
                    CurrentlyViewed.mainStack.MoveMouseWheel(new Point((e.X - mainStackRectangle.Left), (e.Y - mainStackRectangle.Top)), e.Delta);
                }
                else if (spareStackRectangle.Contains(e.Location))
                {
                    CurrentlyViewed.spareStack.MoveMouseWheel(new Point((e.X - spareStackRectangle.Left), (e.Y - spareStackRectangle.Top)), e.Delta);
                }
            }
        }

        void simulation_onPlatformAnnounceSystemSelected(RenviRen.GamePlay.AnnounceSystems.PlatformAnnounceSystem system)
        {
            // A selection is ignored while the form is hidden. The button is found by the
            // console's Name, which CreateButton copied from the system.
            if (this.Visible)
            {
                for (int i = 0; i < buttonsPanel.Controls.Count; i++)
                {
                    HidePanel(i);
                }
                ShowPanel(buttonsPanel.Controls.IndexOf(buttonsPanel.Controls[system.Name]));

                if (Settings.Default.PlatformAnnounceMirrorExpert && Settings.Default.CTAWindowEnabled)
                {
                    parentForm.CTAForm.Mirror(system.Name);
                }
            }
        }

        #region Loader

        private void loader_DoWork(object sender, DoWorkEventArgs e)
        {
            CreateConsoleControls();
            ShowPanel(0);
        }

        public void BeginLoad()
        {
            Load();
        }

        /// <summary>
        /// Builds the controls if needed, then hides every panel and shows the first, so after
        /// loading the first console is selected.
        /// </summary>
        public void Load()
        {
            CreateConsoleControls();
            for (int i = 0; i < buttonsPanel.Controls.Count; i++)
            {
                HidePanel(i);
            }
            ShowPanel(0);
        }

        /// <summary>
        /// For each console in simulation.AnnouncementConsoles, makes a PCPanelAndStacks and a
        /// button bound to it. Button order in buttonsPanel follows the dictionary's enumeration
        /// order, so a button's index also picks its panel.
        /// </summary>
        private void CreateConsoleControls()
        {
            if (!loaded)
            {
                loaded = true;

                Dictionary<string, RenviRen.GamePlay.AnnounceSystems.PlatformAnnounceSystem>.Enumerator enumer =
                    simulation.AnnouncementConsoles.GetEnumerator();

                while (enumer.MoveNext())
                {
                    PCPanelAndStacks panel = new PCPanelAndStacks();
                    panel.punchCardPanel1.AnnounceSystem = enumer.Current.Value;
                    panel.punchCardPanel1.simulation = simulation;
                    panel.punchCardPanel1.refocus += new Refocus(punchCardPanel1_refocus);
                    IEnumerable<PunchCard> cards = simulation.GeneratePunchCards(enumer.Current.Value);

                    // Cards are sorted against the current simulation time before numbers are
                    // assigned, so the sorting numbers follow the sorted order.
                    panel.mainStack.AddRange(cards);
                    panel.mainStack.Sort(simulation.timer.Now);
                    panel.mainStack.AssignSortingNumbers();

                    // Panels sit under the button row and start hidden; only ShowPanel makes one
                    // visible.
                    panel.Top = buttonsPanel.Height;
                    panel.Left = 0;

                    panel.Parent = this;
                    panel.Visible = false;
                    panel.Connect();

                    panel.CheckButtonEnables();

                    // Dictionary's Enumerator is a struct; passing it by ref lets CreateButton
                    // read Current from this same enumerator rather than from a copy.
                    buttonsPanel.Controls.Add(CreateButton(ref enumer, panel));
                }
            }
        }

        /// <summary>
        /// The panel now shown. ShowPanel sets it, and HidePanel clears it when that panel is
        /// hidden. It is null while no panel is visible, and wheel events are then ignored.
        /// </summary>
        public PCPanelAndStacks CurrentlyViewed
        {
            get;
            set;
        }

        /// <summary>
        /// The button's Name is the console's Name, which Mirror and the selection handler use as a
        /// lookup key. Its Text is the console's Friendly name, and its Tag holds the panel it
        /// shows.
        /// </summary>
        private Button CreateButton(ref Dictionary<string, RenviRen.GamePlay.AnnounceSystems.PlatformAnnounceSystem>.Enumerator enumer, PCPanelAndStacks panel)
        {
            Button aButton = new Button();
            aButton.Parent = buttonsPanel;
            aButton.Name = enumer.Current.Value.Name;
            aButton.Tag = panel;
            aButton.UseVisualStyleBackColor = false;
            aButton.FlatStyle = FlatStyle.Flat;
            aButton.BackColor = Color.LightGray;
            aButton.AutoSize = true;
            aButton.Text = enumer.Current.Value.Friendly;
            aButton.Click += new EventHandler(button_Click);
            aButton.ForeColor = SystemColors.ControlText;
            aButton.Font = ButtonNormalFont;
            return aButton;
        }
        #endregion

        /// <summary>
        /// Raised by each panel's refocus event; moves focus to the button whose panel is visible.
        /// </summary>
        void punchCardPanel1_refocus()
        {
            foreach (Control c in buttonsPanel.Controls)
            {
                if ((c.Tag as PCPanelAndStacks).Visible)
                {
                    c.Focus();
                }
            }
        }

        #region Button Events
        /// <summary>
        /// Every panel is hidden first so that only the clicked one stays visible; its index is the
        /// button's position in buttonsPanel.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            int i;

            //turn off all the other panels
            for (i = 0; i < buttonsPanel.Controls.Count; i++)
            {
                HidePanel(i);
            }

            int index = buttonsPanel.Controls.IndexOf((Button)sender);

            ShowPanel(index);

            // Only when the expert mirror setting and the CTA window are both on is the main
            // form's CTA window given the button's Name, which is the console name.
            if (Settings.Default.PlatformAnnounceMirrorExpert && Settings.Default.CTAWindowEnabled)
            {
                parentForm.CTAForm.Mirror(((Button)sender).Name);
            }
        }

        /// <summary>
        /// Does nothing when the button row is empty or the button's Tag holds no panel. Styles
        /// change only if the panel was visible, so hiding every index in a loop leaves already
        /// hidden panels untouched. index must be below the button count.
        /// </summary>
        private void HidePanel(int index)
        {
            if (buttonsPanel.Controls.Count > 0)
            {
                PCPanelAndStacks panel = buttonsPanel.Controls[index].Tag as PCPanelAndStacks;
                if (panel != null)
                {
                    if (panel.Visible)
                    {
                        panel.Visible = false;
                        if (CurrentlyViewed == panel)
                        {
                            CurrentlyViewed = null;
                        }

                        buttonsPanel.Controls[index].ForeColor = Color.Black;
                        buttonsPanel.Controls[index].BackColor = Main.UNSELECTEDBUTTONCOLOR;
                        buttonsPanel.Controls[index].Font = ButtonNormalFont;
                    }
                }
            }
        }
        /// <summary>
        /// The reverse of HidePanel: makes the panel visible, sets CurrentlyViewed and styles the
        /// button bold with the selected color. A panel that is already visible is left as it is.
        /// </summary>
        private void ShowPanel(int index)
        {
            if (buttonsPanel.Controls.Count > 0)
            {

                PCPanelAndStacks panel = buttonsPanel.Controls[index].Tag as PCPanelAndStacks;
                if (panel != null)
                {
                    if (!panel.Visible)
                    {
                        panel.Visible = true;
                        CurrentlyViewed = panel;
                        
                        buttonsPanel.Controls[index].ForeColor = Color.Black;
                        buttonsPanel.Controls[index].BackColor = Main.SELECTEDBUTTONCOLOR;
                        buttonsPanel.Controls[index].Font = ButtonSelectedFont;
                    }
                }
            }
        }
        #endregion

        #region Unloading
        /// <summary>
        /// Panels are disconnected only if they were built, but the simulation handler is removed
        /// either way. Removing a new delegate works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        internal void Disconnect()
        {
            if (loaded)
            {
                for (int i = 0; i < buttonsPanel.Controls.Count; i++)
                {
                    PCPanelAndStacks panel = buttonsPanel.Controls[i].Tag as PCPanelAndStacks;
                    if (panel != null)
                    {
                        panel.Disconnect();
                    }
                }
            }
            simulation.onPlatformAnnounceSystemSelected -= new PlatformAnnounceSystemSelected(simulation_onPlatformAnnounceSystemSelected);
        }
        #endregion

        /// <summary>
        /// Saves the location and size when workspace memory is on. A close by the user is
        /// cancelled and the form hidden, so its panels and their state are kept for the next time
        /// it is shown. Any other close reason proceeds and disposes the loader, and any error from
        /// that is swallowed.
        /// </summary>
        private void PCAnnounceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Settings.Default.RememberWorkspace)
            {
                Settings.Default.PunchCardWindowLocation = Location;
                Settings.Default.PunchCardWindowSize = Size;
            }
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            if (!e.Cancel)
            {
                try
                {
                    loader.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shows the console whose button Name equals location and hides the others; an unknown
        /// name leaves the form unchanged. Unlike button_Click, it does not pass the choice on to
        /// the CTA window.
        /// </summary>
        internal void Mirror(string location)
        {
            if (buttonsPanel.Controls.ContainsKey(location))
            {
                int i;

                //turn off all the other panels
                for (i = 0; i < buttonsPanel.Controls.Count; i++)
                {
                    HidePanel(i);
                }

                int index = buttonsPanel.Controls.IndexOf(buttonsPanel.Controls[location]);

                ShowPanel(index);
            }
        }
    }
}
