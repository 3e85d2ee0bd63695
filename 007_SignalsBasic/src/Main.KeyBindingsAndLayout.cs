/*
 * Keyboard shortcuts, start-up window placement and multiplayer menu actions for the main
 * simulator form, which holds the tool windows as MDI children. A key press is checked against the
 * shortcut table for the current language, and each matching key shows or hides one tool window.
 * At simulation start, one of two layout routines turns the time, communication, location and
 * announcement forms into MDI children. Each is placed at a position saved in settings or, failing
 * that, next to the panel and to forms already placed, so placement order matters. The multiplayer
 * handlers save server settings from a dialog and open a status window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


using Common.Helpers;
using Common.Logging;
using Common.Network;
using Common.RailworksPaths;
using RenviRen.Simulation;
using RenviRen.UI.TileDrawing;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.Plugins;
using RenviRen.WorldLocations;
using Signals_Basic.Properties;

namespace Signals_Basic
{
    /// <summary>
    /// The main simulator form
    /// </summary>
    public partial class Main : Form
    {
        // Methods
        #region Methods

        /// <summary>
        /// Language specified this will handle the keypress event
        /// </summary>
        /// <param name="key"></param>
        /// <param name="alt"></param>
        /// <param name="ctrl"></param>
        private void LanguageSpecificKeyBindingActions(Keys key, bool alt, bool ctrl, bool shift)
        {
            if (sim.ShortCutsEnabled)
            {
                switch (sim.Loc.Language)
                {
                    case "de":
                        // This window is the only one checked for null before use, so J does
                        // nothing when it has not been created.
                        if (key == Keys.J && sim.zpn801Form != null)
                        {
                            // J works in three steps rather than a plain toggle. A hidden window
                            // is shown and raised. A visible window that lacks focus is only
                            // raised. Only a visible window that already has focus is hidden, so
                            // the first press on a buried window brings it forward instead of
                            // closing it.
                            if (sim.zpn801Form.Visible)
                            {
                                if (!sim.zpn801Form.Focused)
                                {
                                    sim.zpn801Form.BringToFront();
                                }
                                else
                                {
                                    sim.zpn801Form.Hide();
                                }
                            }
                            else
                            {
                                sim.zpn801Form.Show();
                                sim.zpn801Form.BringToFront();
                            }
                        }

                        if (key == Keys.G)
                        {
                            if (sim.groupButtonForm.Visible)
                            {
                                sim.groupButtonForm.Hide();
                            }
                            else
                            {
                                sim.groupButtonForm.Show();
                                sim.groupButtonForm.BringToFront();
                            }
                        }

                        // S toggles the window exposed by the timetable plugin's user interface.
                        if (key == Keys.S)
                        {
                            if (TimeTablePlugin.UserInterface.Visible)
                            {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else
                            {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }
                        if (key == Keys.O)
                        {
                            if (PunchCardWindow.Visible)
                            {
                                PunchCardWindow.Hide();
                            }
                            else
                            {
                                PunchCardWindow.Show();
                                PunchCardWindow.BringToFront();
                            }
                        }
                        if (key == Keys.Z)
                        {
                            if (CheatWindow.Visible)
                            {
                                CheatWindow.Hide();
                            }
                            else
                            {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }
                        if (key == Keys.Q)
                        {
                            if (FutureWorks.Visible)
                                FutureWorks.Hide();
                            else
                            {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }
                        if (key == Keys.R)
                        {
                            if (MovementOrders.Visible)
                                MovementOrders.Hide();
                            else
                            {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }
                        if (key == Keys.K)
                        {
                            if (NoteBook.Visible)
                                NoteBook.Hide();
                            else
                            {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }
                        if (key == Keys.C)
                        {
                            if (sim.hglLocationForm.Visible)
                            {
                                sim.hglLocationForm.Hide();
                            }
                            else
                            {
                                sim.hglLocationForm.Show();
                                sim.hglLocationForm.BringToFront();
                            }
                        }
                        if (key == Keys.X)
                        {
                            if (sim.transForm.Visible)
                            {
                                sim.transForm.Hide();
                            }
                            else
                            {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }
                        if (key == Keys.I)
                        {
                            if (CTAForm.Visible)
                            {
                                CTAForm.Hide();
                            }
                            else
                                if (Settings.Default.CTAWindowEnabled)
                                {
                                    CTAForm.Show();
                                    CTAForm.BringToFront();
                                }
                        }
                        break;

                    case "nl":
                        // The Dutch table repeats the German one except that the cheat window
                        // moves to T and the future works window to B.
                        if (key == Keys.J && sim.zpn801Form != null)
                        {
                            if (sim.zpn801Form.Visible)
                            {
                                if (!sim.zpn801Form.Focused)
                                {
                                    sim.zpn801Form.BringToFront();
                                }
                                else
                                {
                                    sim.zpn801Form.Hide();
                                }
                            }
                            else
                            {
                                sim.zpn801Form.Show();
                                sim.zpn801Form.BringToFront();
                            }
                        }

                        if (key == Keys.G)
                        {
                            if (sim.groupButtonForm.Visible)
                            {
                                sim.groupButtonForm.Hide();
                            }
                            else
                            {
                                sim.groupButtonForm.Show();
                                sim.groupButtonForm.BringToFront();
                            }
                        }

                        if (key == Keys.S)
                        {
                            if (TimeTablePlugin.UserInterface.Visible)
                            {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else
                            {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }
                        if (key == Keys.O)
                        {
                            if (PunchCardWindow.Visible)
                            {
                                PunchCardWindow.Hide();
                            }
                            else
                            {
                                PunchCardWindow.Show();
                                PunchCardWindow.BringToFront();
                            }
                        }
                        // T replaces the German Z for the cheat window in this table.
                        if (key == Keys.T)
                        {
                            if (CheatWindow.Visible)
                            {
                                CheatWindow.Hide();
                            }
                            else
                            {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }
                        // B opens the future works window here, where German uses Q.
                        if (key == Keys.B)
                        {
                            if (FutureWorks.Visible)
                                FutureWorks.Hide();
                            else
                            {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }
                        if (key == Keys.R)
                        {
                            if (MovementOrders.Visible)
                                MovementOrders.Hide();
                            else
                            {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }
                        if (key == Keys.K)
                        {
                            if (NoteBook.Visible)
                                NoteBook.Hide();
                            else
                            {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }
                        if (key == Keys.C)
                        {
                            if (sim.hglLocationForm.Visible)
                            {
                                sim.hglLocationForm.Hide();
                            }
                            else
                            {
                                sim.hglLocationForm.Show();
                                sim.hglLocationForm.BringToFront();
                            }
                        }
                        if (key == Keys.X)
                        {
                            if (sim.transForm.Visible)
                            {
                                sim.transForm.Hide();
                            }
                            else
                            {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }
                        if (key == Keys.I)
                        {
                            if (CTAForm.Visible)
                            {
                                CTAForm.Hide();
                            }
                            else
                                if (Settings.Default.CTAWindowEnabled)
                                {
                                    CTAForm.Show();
                                    CTAForm.BringToFront();
                                }
                        }
                        break;


                    default:
                        // The default language is english, so we should also keep the default keys then
                        if (key == Keys.J && sim.zpn801Form != null)
                        {
                            if (sim.zpn801Form.Visible)
                            {
                                if (!sim.zpn801Form.Focused)
                                {
                                    sim.zpn801Form.BringToFront();
                                }
                                else
                                {
                                    sim.zpn801Form.Hide();
                                }
                            }
                            else
                            {
                                sim.zpn801Form.Show();
                                sim.zpn801Form.BringToFront();
                            }
                        }

                        if (key == Keys.G)
                        {
                            if (sim.groupButtonForm.Visible)
                            {
                                sim.groupButtonForm.Hide();
                            }
                            else
                            {
                                sim.groupButtonForm.Show();
                                sim.groupButtonForm.BringToFront();
                            }
                        }

                        if (key == Keys.S)
                        {
                            if (TimeTablePlugin.UserInterface.Visible)
                            {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else
                            {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }
                        if (key == Keys.O)
                        {
                            if (PunchCardWindow.Visible)
                            {
                                PunchCardWindow.Hide();
                            }
                            else
                            {
                                PunchCardWindow.Show();
                                PunchCardWindow.BringToFront();
                            }
                        }
                        if (key == Keys.T)
                        {
                            if (CheatWindow.Visible)
                            {
                                CheatWindow.Hide();
                            }
                            else
                            {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }
                        if (key == Keys.E)
                        {
                            if (FutureWorks.Visible)
                                FutureWorks.Hide();
                            else
                            {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }
                        if (key == Keys.M)
                        {
                            if (MovementOrders.Visible)
                                MovementOrders.Hide();
                            else
                            {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }
                        if (key == Keys.N)
                        {
                            if (NoteBook.Visible)
                                NoteBook.Hide();
                            else
                            {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }
                        if (key == Keys.C)
                        {
                            if (sim.hglLocationForm.Visible)
                            {
                                sim.hglLocationForm.Hide();
                            }
                            else
                            {
                                sim.hglLocationForm.Show();
                                sim.hglLocationForm.BringToFront();
                            }
                        }
                        if (key == Keys.X)
                        {
                            if (sim.transForm.Visible)
                            {
                                sim.transForm.Hide();
                            }
                            else
                            {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }
                        if (key == Keys.I)
                        {
                            if (CTAForm.Visible)
                            {
                                CTAForm.Hide();
                            }
                            else
                                if (Settings.Default.CTAWindowEnabled)
                                {
                                    CTAForm.Show();
                                    CTAForm.BringToFront();
                                }
                        }
                        break;
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Determines whether [is key set] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="match">The match.</param>
        /// <returns>
        /// 	<c>true</c> if [is key set] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsKeySet(Keys key, Keys match)
        {
            // Returns true only when every bit set in match is also set in key. For example, key =
            // Keys.Control | Keys.J with match = Keys.Control gives true, because the Control bit
            // survives the mask. A match of Keys.None has no bits to test, so it always yields
            // true.
            return (key & match) == match;
        }

        /// <summary>
        /// Lays out the windows at sim start (German layout).
        /// </summary>
        private void SimStartLayoutWindowsGermany()
        {
            sim.timePanel.MdiParent = this;
            sim.hglCommForm.MdiParent = this;
            // The tile panel is auto-sized in both directions only while the start counter is
            // below 10000. At or above that, the panel keeps its current size.
            if (Settings.Default.SimStartCount < 10000)
            {
                AutosizeTilePanelWidth();
                AutosizeTilePanelHeight();
            }
            // The bounds are read after any auto-sizing, so the fallback positions below follow
            // the resized tile panel.
            Rectangle rect = sim.tilePanel.Bounds;
            // Initialize the time panel
            if (Settings.Default.RememberWorkspace && Common.Helpers.Is.Valid(Settings.Default.TimeFormLocation))
            {
                sim.timePanel.Location = Settings.Default.TimeFormLocation;
            }
            // Initialize the hgl location form
            sim.hglLocationForm.MdiParent = this;
            sim.hglLocationForm.Show();
            // Locate the "Nachrichten für den Triebfahrzeugführer" Window
            if (Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Settings.Default.LocationCommLocation))
                    sim.hglLocationForm.Location = Settings.Default.LocationCommLocation;
                else
                {
                    sim.hglLocationForm.Left = rect.Left;
                    sim.hglLocationForm.Top = rect.Bottom;
                }
            }
            else
            {
                sim.hglLocationForm.Left = rect.Left;
                sim.hglLocationForm.Top = rect.Bottom;
            }

            // Initialize the trans form
            sim.transForm.MdiParent = this;
            sim.transForm.Show();
            // Locate the Station Announcement Window
            if (Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Settings.Default.TransFormLocation))
                    sim.transForm.Location = Settings.Default.TransFormLocation;
                else
                {
                    sim.transForm.Left = rect.Left;
                    sim.transForm.Top = sim.hglLocationForm.Bounds.Bottom;
                }
                // The saved size and splitter distance are restored independently of the saved
                // location, and only when workspace memory is on. With it off, the designer size
                // and splitter are kept.
                if (Common.Helpers.Is.Valid(Settings.Default.TransFormSize))
                    sim.transForm.Size = Settings.Default.TransFormSize;
                if (Common.Helpers.Is.Valid(Settings.Default.TransFormSplitter))
                    sim.transForm.splitContainer1.SplitterDistance = Settings.Default.TransFormSplitter;
            }
            else
            {
                sim.transForm.Left = rect.Left;
                sim.transForm.Top = sim.hglLocationForm.Bounds.Bottom;
            }
            // The zoom preset window is shown without MDI parenting here. With memory on but no
            // valid saved point, it goes to the right of the location window at the panel's
            // bottom. With memory off, it goes to the panel's top-left corner.
            ZoomPresetWindow.Show();
            if (Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Settings.Default.PanelPresetFormLocation))
                {
                    ZoomPresetWindow.Location = Settings.Default.PanelPresetFormLocation;
                }
                else
                {
                    ZoomPresetWindow.Left = sim.hglLocationForm.Right;
                    ZoomPresetWindow.Top = rect.Bottom;
                }
            }
            else
            {
                ZoomPresetWindow.Left = rect.Left;
                ZoomPresetWindow.Top = rect.Top;
            }
        }

        /// <summary>
        /// Lays out the windows at sim start.
        /// </summary>
        private void SimStartLayoutWindows()
        {
            sim.timePanel.MdiParent = this;
            sim.timePanel.Show();
            // Bounds come from the main panel if it exists, else from the tile panel. If neither
            // exists, the empty rectangle yields zeros, and the fallbacks collapse to the top of
            // the client area.
            Rectangle rect = Rectangle.Empty;
            if (sim.panel != null)
            {
                rect = sim.panel.Bounds;
            }
            else if (sim.tilePanel != null)
            {
                rect = sim.tilePanel.Bounds;
            }
            // Initialize the time panel
            if (Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Settings.Default.TimeFormLocation))
                {
                    sim.timePanel.Location = Settings.Default.TimeFormLocation;
                }
                else
                {
                    sim.timePanel.Left = 0;
                    // Height plus Top is the panel's bottom edge. With Top 0 and Height 600, the
                    // time panel starts at y = 600 and x = 0.
                    sim.timePanel.Top = rect.Height + rect.Top;
                }
            }
            else
            {
                sim.timePanel.Left = 0;
                sim.timePanel.Top = rect.Height + rect.Top;
            }
            // Initialize the hgl comm form
            sim.hglCommForm.MdiParent = this;
            sim.hglCommForm.Show();
            // Locate the ETCS Window
            if (Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Settings.Default.CommFormLocation))
                    sim.hglCommForm.Location = Settings.Default.CommFormLocation;
                else
                {
                    // The communication form goes to the right of the time panel's current
                    // position. It uses the time panel's Left and Width even when those came from
                    // saved settings. With the time panel at Left 0 and Width 200, this form
                    // starts at x = 200.
                    sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
                    sim.hglCommForm.Top = rect.Height + rect.Top;
                }
            }
            else
            {
                sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
                sim.hglCommForm.Top = rect.Height + rect.Top;
            }

            // Initialize the hgl location form
            sim.hglLocationForm.MdiParent = this;
            sim.hglLocationForm.Show();
            // Locate the "Location" Window
            if (Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Settings.Default.LocationCommLocation))
                    sim.hglLocationForm.Location = Settings.Default.LocationCommLocation;
                else
                {
                    // The location window continues the row to the right of the communication form
                    // and shares its Top. With the form at Left 200 and Width 300, it starts at x
                    // = 500.
                    sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
                    sim.hglLocationForm.Top = sim.hglCommForm.Top;
                }
            }
            else
            {
                sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
                sim.hglLocationForm.Top = sim.hglCommForm.Top;
            }

            // Initialize the trans form
            sim.transForm.MdiParent = this;
            sim.transForm.Show();
            // Locate the Station Announcement Window
            if (Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Settings.Default.TransFormLocation))
                    sim.transForm.Location = Settings.Default.TransFormLocation;
                else
                {
                    sim.transForm.Left = 0;
                    // The announcement window drops one communication-form height below the panel
                    // bottom, at the left edge. With a panel bottom of 600 and a form height of
                    // 150, Top becomes 750.
                    sim.transForm.Top = rect.Height + rect.Top + sim.hglCommForm.Height;
                }
                // As in the German layout, the saved size and splitter distance apply only with
                // workspace memory on, each when its own stored value is valid.
                if (Common.Helpers.Is.Valid(Settings.Default.TransFormSize))
                    sim.transForm.Size = Settings.Default.TransFormSize;
                if (Common.Helpers.Is.Valid(Settings.Default.TransFormSplitter))
                    sim.transForm.splitContainer1.SplitterDistance = Settings.Default.TransFormSplitter;
            }
            else
            {
                sim.transForm.Left = 0;
                sim.transForm.Top = rect.Height + rect.Top + sim.hglCommForm.Height;
            }
        }

        #endregion

        #region MultiPlayerMode

        /// <summary>
        /// Gets or sets the network manager server.
        /// </summary>
        /// <value>The network manager server.</value>
        private NetworkManagerServer NetworkManagerServer
        {
            get { return networkManagerServer; }
            set { networkManagerServer = value; }
        }

        /// <summary>
        /// Handles the Click event of the beginToolStripMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void beginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Show up a dialog
            if (sim != null)
            {
                // The stored port is cast to ushort because the dialog takes a 16-bit port, while
                // the setting is written back from the dialog's Port property on OK.
                using (var mpServerForm = new Signals_Basic.Forms.MPServerForm(
                    Settings.Default.MPUsername,
                    Settings.Default.MPServername,
                    (ushort)Settings.Default.MPPort,
                    Settings.Default.MPPassword,
                    Settings.Default.MPMaxClients,
                    Settings.Default.MPCompression,
                    Settings.Default.MPChatting,
                    Settings.Default.MPChatPopUp,
                    IsCertifiedMultiPlayer))
                {
                    // Locate the form
                    Screen activeScreen = Screen.FromControl(this);
                    // Centres the dialog on the screen holding this form, offset by that screen's
                    // origin for multi-monitor setups. On a 1920-wide screen at X = 1920 with a
                    // 400-wide dialog, Left = (1920 - 400) / 2 + 1920 = 2680.
                    mpServerForm.Location = new Point(((activeScreen.Bounds.Width - mpServerForm.Width) / 2) + activeScreen.Bounds.X, ((activeScreen.Bounds.Height - mpServerForm.Height) / 2) + activeScreen.Bounds.Y);
                    if (mpServerForm.ShowDialog() == DialogResult.OK)
                    {
                        Settings.Default.MPUsername = mpServerForm.Username;
                        Settings.Default.MPPort = mpServerForm.Port;
                        Settings.Default.MPPassword = mpServerForm.Password;
                        Settings.Default.MPMaxClients = mpServerForm.MaxClients;
                        Settings.Default.MPCompression = mpServerForm.Compression;
                        Settings.Default.MPChatting = mpServerForm.Chatting;
                        Settings.Default.MPChatPopUp = mpServerForm.ChattingPopUp;
                        // The server code is read only from the dialog and is never passed into
                        // it, so each OK overwrites the stored code.
                        Settings.Default.MPServerCode = mpServerForm.ServerCode;
                        Settings.Default.MPServername = mpServerForm.ServerName;
                        Settings.Default.MPPublishToCentralServer = mpServerForm.PublishToCentral;
                        // Certified mode is stored as true only when the dialog asked for both
                        // publishing to the central server and certified running. Either one alone
                        // stores false.
                        if (mpServerForm.PublishToCentral && mpServerForm.RunAsCertified)
                        {
                            Settings.Default.MPRunAsCertified = true;
                        }
                        else
                        {
                            Settings.Default.MPRunAsCertified = false;
                        }
                        // Settings are persisted before multiplayer is initialised, so the chosen
                        // values are already saved when InitMultiplayer runs.
                        Settings.Default.Save();
                        InitMultiplayer();
                    }
                }
            }
            else
            {
                // Uses the same localized message and caption, entries 60 and 62, as the status
                // command when its preconditions fail.
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Handles the Click event of the statusToolStripMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void statusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowMultiPlayerStatus();
        }

        /// <summary>
        /// Gets the status form.
        /// </summary>
        /// <value>The status form.</value>
        private Signals_Basic.Forms.MultiPlayerStatusForm MPStatusForm
        {
            get
            {
                return mpStatusForm;
            }
        }

        /// <summary>
        /// Shows the multi player status.
        /// </summary>
        private void ShowMultiPlayerStatus()
        {
            if (sim != null && NetworkManagerServer != null && MPStatusForm != null)
            {
                MPStatusForm.Show();
                MPStatusForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion
    }
}
