using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using Signals_Basic.PlatformAnnounce;
using Signals_Basic.Properties;

namespace Signals_Basic
{
    /// <summary>
    /// The platform displays (CTA units): one page per announcement location, holding a
    /// PlatformUnit for each platform track of that location. A button per location chooses the
    /// page; Mirror chooses it from the punch card window.
    /// </summary>
    public class CTAForm : Form
    {
        private readonly Sim simulation;
        private readonly FlowLayoutPanel buttonsPanel = new FlowLayoutPanel();
        private readonly List<PlatformUnit> units = new List<PlatformUnit>();
        private bool loaded = false;

        public CTAForm(Sim simulation, Main parent)
        {
            this.simulation = simulation;
            Text = "CTA";
            Icon = parent.Icon;
            ClientSize = new Size(580, 400);
            buttonsPanel.Dock = DockStyle.Top;
            buttonsPanel.AutoSize = true;
            Controls.Add(buttonsPanel);
            // Location and size are restored independently, so a valid location with an invalid
            // size still places the window.
            if (Settings.Default.RememberWorkspace && Common.Helpers.Is.Valid(Settings.Default.CTAWindowLocation))
            {
                // Manual is required, or the default start position would override the restored
                // Location.
                StartPosition = FormStartPosition.Manual;
                Location = Settings.Default.CTAWindowLocation;
            }
            if (Settings.Default.RememberWorkspace && Common.Helpers.Is.Valid(Settings.Default.CTAWindowSize))
            {
                Size = Settings.Default.CTAWindowSize;
            }
        }

        public void LoadSync()
        {
            CreateUnits();
        }

        public void BeginLoad()
        {
            // BeginInvoke needs a window handle. With one, creation is queued onto the UI thread;
            // without one, it runs here on the calling thread.
            if (IsHandleCreated)
            {
                BeginInvoke(new MethodInvoker(CreateUnits));
            }
            else
            {
                CreateUnits();
            }
        }

        /// <summary>
        /// Runs once; later calls keep the pages already made.
        /// </summary>
        private void CreateUnits()
        {
            if (loaded)
            {
                return;
            }
            // The flag is set before building, so a queued second call returns at once.
            loaded = true;
            foreach (PlatformAnnounceSystem system in simulation.AnnouncementConsoles.Values)
            {
                FlowLayoutPanel page = new FlowLayoutPanel();
                page.Dock = DockStyle.Fill;
                page.AutoScroll = true;
                page.Visible = false;
                // Duplicates are filtered per location: a track listed twice in one location gets
                // one unit, but the same track under another location gets its own.
                List<Track> done = new List<Track>();
                foreach (Track track in system.Tracks)
                {
                    if (track == null || done.Contains(track))
                    {
                        continue;
                    }
                    done.Add(track);
                    PlatformUnit unit = new PlatformUnit();
                    unit.Track = track;
                    unit.TrackNumber = track.FriendlyName;
                    unit.SetTitle(system.Friendly, track.FriendlyName);
                    unit.Start();
                    units.Add(unit);
                    page.Controls.Add(unit);
                }
                Controls.Add(page);
                // The page is brought to the front so it docks last and fills only the space below
                // the top button panel.
                page.BringToFront();

                Button button = new Button();
                button.Name = system.Name;
                button.Text = system.Friendly;
                button.AutoSize = true;
                // Mirror casts this Tag back to Control to show or hide the page.
                button.Tag = page;
                button.Click += delegate (object sender, EventArgs e) { Mirror(((Button)sender).Name); };
                buttonsPanel.Controls.Add(button);
            }
            // With no locations, no button exists and no page is ever shown.
            if (buttonsPanel.Controls.Count > 0)
            {
                Mirror(buttonsPanel.Controls[0].Name);
            }
        }

        /// <summary>
        /// Shows the page of the given location; an unknown location changes nothing.
        /// </summary>
        internal void Mirror(string location)
        {
            if (!buttonsPanel.Controls.ContainsKey(location))
            {
                return;
            }
            // This leaves exactly one page visible and exactly one button highlighted.
            foreach (Control button in buttonsPanel.Controls)
            {
                bool selected = button.Name == location;
                ((Control)button.Tag).Visible = selected;
                button.BackColor = selected ? Main.SELECTEDBUTTONCOLOR : Main.UNSELECTEDBUTTONCOLOR;
            }
        }

        internal void Disconnect()
        {
            foreach (PlatformUnit unit in units)
            {
                unit.Unload();
            }
            // Because loaded stays true, CreateUnits will not rebuild the units after this.
            units.Clear();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (Settings.Default.RememberWorkspace)
            {
                Settings.Default.CTAWindowLocation = Location;
                Settings.Default.CTAWindowSize = Size;
            }
            // A user close only hides the window, keeping its displays running.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
