/*
 * Handles three jobs for the main window: toggling tool windows with single-key shortcuts,
 * arranging the simulation's MDI child windows when a simulation starts, and starting or
 * inspecting a multiplayer server. The shortcut handler reads sim.ShortCutsEnabled and
 * sim.Loc.Language to choose a key map, and each key shows a hidden window or hides a visible one.
 * Both layout methods make the child windows children of this form and then either restore
 * positions saved in Properties.Settings.Default (when RememberWorkspace is set and the stored
 * value passes Is.Valid) or place each window from the visualisation panel's bounds and from
 * windows placed before it. The multiplayer menu handlers need a non-null sim; the server dialog
 * writes its results back into the settings and saves them before calling InitMultiplayer.
 */
using System;
using System.Windows.Forms;

using Common.Zip;
using System.Drawing;
using System.Drawing.Imaging;
using Common.Network;
using Common.Helpers;

using Signals_Basic.Forms;

namespace Signals_Basic
{
    /// <summary>
    /// Hauptfenster des Fahrdienstleiter, steuert u.a. den Simulationsablauf
    /// </summary>
    public partial class Main : Form
    {
        /// <summary>
        /// Maps one pressed key to a show/hide toggle of a tool window and does nothing while
        /// shortcuts are disabled. J, H, G, S, C and X do the same thing in every language. The
        /// other four windows change keys: "de" uses Z/Q/R/K, "nl" uses T/B/R/K and any other
        /// language uses T/E/M/N for CheatWindow/FutureWorks/MovementOrders/NoteBook. Every test is
        /// a separate if rather than else-if, but key is a single value, so at most one branch
        /// runs.
        /// </summary>
        private void LanguageSpecificKeyBindingActions(Keys key)
        {
            // With shortcuts off, no key reaches any window, so letters typed elsewhere don't open
            // or close windows.
            if (sim.ShortCutsEnabled)
            {
                // The comparison is an exact, case-sensitive string match, so any language code
                // other than "de" or "nl" (for example "DE" or "en") uses the default key map.
                switch (sim.Loc.Language)
                {
                    case "de":
                        // J has three states: if the window is hidden it is shown and raised; if
                        // it is visible but not focused it is only raised; only a press while it
                        // is visible and focused hides it. The null check lets J do nothing when
                        // no zpn801Form exists.
                        if (key == Keys.J)
                        {
                            if (sim.zpn801Form != null)
                            {
                                if (sim.zpn801Form.Visible == true)
                                {
                                    if (sim.zpn801Form.Focused == false)
                                    {
                                        // Raising a visible but unfocused window keeps a press on
                                        // J from hiding a window the user probably wanted to
                                        // reach.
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
                        }
                        // Unlike J, H ignores focus and hides the number entry window whenever it
                        // is visible. The null check makes the key a no-op while the form doesn't
                        // exist.
                        if (key == Keys.H)
                        {
                            if (sim.numberEntryForm != null)
                            {
                                if (sim.numberEntryForm.Visible == true)
                                {
                                    sim.numberEntryForm.Hide();
                                }
                                else
                                {
                                    sim.numberEntryForm.Show();
                                    sim.numberEntryForm.BringToFront();
                                }
                            }
                        }
                        // G has no null check, so this branch relies on groupButtonForm being
                        // created whenever shortcuts are enabled.
                        if (key == Keys.G)
                        {
                            if (sim.groupButtonForm.Visible == true)
                            {
                                sim.groupButtonForm.Hide();
                            }
                            else
                            {
                                sim.groupButtonForm.Show();
                                // BringToFront after Show ensures a window that was hidden behind
                                // other MDI children comes up on top.
                                sim.groupButtonForm.BringToFront();
                            }
                        }
                        // Toggles the timetable plugin's window, which is reached through
                        // TimeTablePlugin rather than through sim.
                        if (key == Keys.S)
                        {
                            if (TimeTablePlugin.UserInterface.Visible == true)
                            {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else
                            {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }
                        // In the German map the cheat window is on Z; the other maps put it on T.
                        if (key == Keys.Z)
                        {
                            if (CheatWindow.Visible == true)
                            {
                                CheatWindow.Hide();
                            }
                            else
                            {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }
                        // In the German map Q toggles FutureWorks; the other maps use B and E.
                        if (key == Keys.Q)
                        {
                            if (FutureWorks.Visible == true)
                            {
                                FutureWorks.Hide();
                            }
                            else
                            {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }
                        // R toggles MovementOrders in the German and Dutch maps; the default map
                        // uses M.
                        if (key == Keys.R)
                        {
                            if (MovementOrders.Visible == true)
                            {
                                MovementOrders.Hide();
                            }
                            else
                            {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }
                        // K toggles NoteBook in the German and Dutch maps; the default map uses N.
                        if (key == Keys.K)
                        {
                            if (NoteBook.Visible == true)
                            {
                                NoteBook.Hide();
                            }
                            else
                            {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }
                        // C toggles the location communication window in every map; like G, it has
                        // no null check on the form.
                        if (key == Keys.C)
                        {
                            if (sim.hglLocationForm.Visible == true)
                            {
                                sim.hglLocationForm.Hide();
                            }
                            else
                            {
                                sim.hglLocationForm.Show();
                                sim.hglLocationForm.BringToFront();
                            }
                        }
                        // X toggles transForm in every map, again without a null check.
                        if (key == Keys.X)
                        {
                            if (sim.transForm.Visible == true)
                            {
                                sim.transForm.Hide();
                            }
                            else
                            {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }
                        break;
                    // The Dutch map matches the German one except that CheatWindow moves to T and
                    // FutureWorks to B.
                    case "nl":
                        if (key == Keys.J)
                        {
                            if (sim.zpn801Form != null)
                            {
                                if (sim.zpn801Form.Visible == true)
                                {
                                    // The condition order is reversed from the German branch but
                                    // gives the same result: focused hides, unfocused raises,
                                    // hidden shows.
                                    if (sim.zpn801Form.Focused == true)
                                    {
                                        sim.zpn801Form.Hide();
                                    }
                                    else
                                    {
                                        sim.zpn801Form.BringToFront();
                                    }
                                }
                                else
                                {
                                    sim.zpn801Form.Show();
                                    sim.zpn801Form.BringToFront();
                                }
                            }
                        }
                        if (key == Keys.H)
                        {
                            if (sim.numberEntryForm != null)
                            {
                                if (sim.numberEntryForm.Visible == true)
                                {
                                    sim.numberEntryForm.Hide();
                                }
                                else
                                {
                                    sim.numberEntryForm.Show();
                                    sim.numberEntryForm.BringToFront();
                                }
                            }
                        }
                        if (key == Keys.G)
                        {
                            if (sim.groupButtonForm.Visible == true)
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
                            if (TimeTablePlugin.UserInterface.Visible == true)
                            {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else
                            {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }
                        // T replaces the German Z for the cheat window.
                        if (key == Keys.T)
                        {
                            if (CheatWindow.Visible == true)
                            {
                                CheatWindow.Hide();
                            }
                            else
                            {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }
                        // B replaces the German Q for FutureWorks.
                        if (key == Keys.B)
                        {
                            if (FutureWorks.Visible == true)
                            {
                                FutureWorks.Hide();
                            }
                            else
                            {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }
                        if (key == Keys.R)
                        {
                            if (MovementOrders.Visible == true)
                            {
                                MovementOrders.Hide();
                            }
                            else
                            {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }
                        if (key == Keys.K)
                        {
                            if (NoteBook.Visible == true)
                            {
                                NoteBook.Hide();
                            }
                            else
                            {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }
                        if (key == Keys.C)
                        {
                            if (sim.hglLocationForm.Visible == true)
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
                            if (sim.transForm.Visible == true)
                            {
                                sim.transForm.Hide();
                            }
                            else
                            {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }
                        break;
                    // Every language without its own case lands here, so this map also covers an
                    // empty or unexpected Loc.Language.
                    default:
                        if (key == Keys.J)
                        {
                            if (sim.zpn801Form != null)
                            {
                                if (sim.zpn801Form.Visible == true)
                                {
                                    if (sim.zpn801Form.Focused == false)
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
                        }
                        if (key == Keys.H)
                        {
                            if (sim.numberEntryForm != null)
                            {
                                if (sim.numberEntryForm.Visible == true)
                                {
                                    sim.numberEntryForm.Hide();
                                }
                                else
                                {
                                    sim.numberEntryForm.Show();
                                    sim.numberEntryForm.BringToFront();
                                }
                            }
                        }
                        if (key == Keys.G)
                        {
                            if (sim.groupButtonForm.Visible == true)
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
                            if (TimeTablePlugin.UserInterface.Visible == true)
                            {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else
                            {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }
                        if (key == Keys.T)
                        {
                            if (CheatWindow.Visible == true)
                            {
                                CheatWindow.Hide();
                            }
                            else
                            {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }
                        // E toggles FutureWorks only in this default map.
                        if (key == Keys.E)
                        {
                            if (FutureWorks.Visible == true)
                            {
                                FutureWorks.Hide();
                            }
                            else
                            {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }
                        // M toggles MovementOrders here, where the German and Dutch maps use R.
                        if (key == Keys.M)
                        {
                            if (MovementOrders.Visible == true)
                            {
                                MovementOrders.Hide();
                            }
                            else
                            {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }
                        // N toggles NoteBook here, where the German and Dutch maps use K.
                        if (key == Keys.N)
                        {
                            if (NoteBook.Visible == true)
                            {
                                NoteBook.Hide();
                            }
                            else
                            {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }
                        if (key == Keys.C)
                        {
                            if (sim.hglLocationForm.Visible == true)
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
                            if (sim.transForm.Visible == true)
                            {
                                sim.transForm.Hide();
                            }
                            else
                            {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This start-up layout makes the time panel and the hgl comm window MDI children without
        /// showing or placing them, apart from an optional restored time panel position. It shows
        /// hglLocationForm directly below the tile panel and transForm directly below
        /// hglLocationForm unless remembered positions are available.
        /// </summary>
        private void SimStartLayoutWindowsGermany()
        {
            sim.timePanel.MdiParent = this;
            sim.hglCommForm.MdiParent = this;

            // The tile panel is sized to fit only while the start counter is below 10000; from
            // 10000 onward it keeps whatever size it already has.
            if (Properties.Settings.Default.SimStartCount < 10000)
            {
                AutosizeTilePanelWidth();
                AutosizeTilePanelHeight();
            }

            // Bounds is read after the autosize calls so the fallback positions below use the
            // panel's new size. Rectangle is a struct, so this is a snapshot that later panel
            // changes don't affect.
            Rectangle visualisation = sim.tilePanel.Bounds;

            // Unlike the other windows, the time panel gets no fallback position here: without a
            // valid stored location it keeps its current Location.
            if (Properties.Settings.Default.RememberWorkspace && Is.Valid(Properties.Settings.Default.TimeFormLocation))
            {
                sim.timePanel.Location = Properties.Settings.Default.TimeFormLocation;
            }

            sim.hglLocationForm.MdiParent = this;
            sim.hglLocationForm.Show();
            // The fallback placement appears twice: once for a remembered workspace whose stored
            // location is invalid, and once for a workspace that isn't remembered.
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.LocationCommLocation))
                {
                    sim.hglLocationForm.Location = Properties.Settings.Default.LocationCommLocation;
                }
                else
                {
                    // The window is aligned to the tile panel's left edge and placed directly
                    // under it; for tile bounds X=0, Y=24, Height=500 it lands at Left 0, Top 524.
                    sim.hglLocationForm.Left = visualisation.Left;
                    sim.hglLocationForm.Top = visualisation.Bottom;
                }
            }
            else
            {
                sim.hglLocationForm.Left = visualisation.Left;
                sim.hglLocationForm.Top = visualisation.Bottom;
            }

            sim.transForm.MdiParent = this;
            sim.transForm.Show();
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.TransFormLocation))
                {
                    sim.transForm.Location = Properties.Settings.Default.TransFormLocation;
                }
                else
                {
                    sim.transForm.Left = visualisation.Left;
                    // This uses the location window's bottom edge, so hglLocationForm must be
                    // placed before this line; for a location window at Top 524 and Height 150,
                    // transForm gets Top 674.
                    sim.transForm.Top = sim.hglLocationForm.Bounds.Bottom;
                }

                // Size and splitter are restored whenever RememberWorkspace is set, independent of
                // whether the stored location was valid.
                if (Is.Valid(Properties.Settings.Default.TransFormSize))
                {
                    sim.transForm.Size = Properties.Settings.Default.TransFormSize;
                }

                if (Is.Valid(Properties.Settings.Default.TransFormSplitter))
                {
                    // The splitter distance is restored after the size so that it applies to the
                    // restored window dimensions.
                    sim.transForm.splitContainer1.SplitterDistance = Properties.Settings.Default.TransFormSplitter;
                }
            }
            else
            {
                // When the workspace isn't remembered, only the position is set, and transForm
                // keeps its existing size and splitter.
                sim.transForm.Left = visualisation.Left;
                sim.transForm.Top = sim.hglLocationForm.Bounds.Bottom;
            }
        }

        /// <summary>
        /// The general start-up layout puts the time panel, the hgl comm window and the location
        /// window side by side directly under the visualisation, left to right, and places
        /// transForm under that row starting at the left edge. Each fallback position depends on
        /// windows placed earlier, so the order of the four blocks matters. Any window with a valid
        /// remembered location ignores the fallback.
        /// </summary>
        private void SimStartLayoutWindows()
        {
            sim.timePanel.MdiParent = this;
            sim.timePanel.Show();
            // If neither panel exists, the rectangle stays empty and all fallback rows start at
            // Top 0 instead of under a panel.
            Rectangle visualisation = Rectangle.Empty;
            // sim.panel is preferred, and sim.tilePanel is used only when sim.panel is null.
            if (sim.panel != null)
            {
                visualisation = sim.panel.Bounds;
            }
            else if (sim.tilePanel != null)
            {
                visualisation = sim.tilePanel.Bounds;
            }
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.TimeFormLocation))
                {
                    sim.timePanel.Location = Properties.Settings.Default.TimeFormLocation;
                }
                else
                {
                    sim.timePanel.Left = 0;
                    // Height + Top is the visualisation's bottom edge; a panel at Top 0 with
                    // Height 600 puts the time panel at Top 600.
                    sim.timePanel.Top = visualisation.Height + visualisation.Top;
                }
            }
            else
            {
                sim.timePanel.Left = 0;
                sim.timePanel.Top = visualisation.Height + visualisation.Top;
            }

            sim.hglCommForm.MdiParent = this;
            sim.hglCommForm.Show();
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.CommFormLocation))
                {
                    sim.hglCommForm.Location = Properties.Settings.Default.CommFormLocation;
                }
                else
                {
                    // The comm window starts where the time panel ends, using the time panel's
                    // current Left and Width (which may have been restored); Left 0 and Width 200
                    // give Left 200.
                    sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
                    // The top comes from the visualisation, not the time panel, so the comm window
                    // sits in the default row even when the time panel was restored elsewhere.
                    sim.hglCommForm.Top = visualisation.Height + visualisation.Top;
                }
            }
            else
            {
                sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
                sim.hglCommForm.Top = visualisation.Height + visualisation.Top;
            }

            sim.hglLocationForm.MdiParent = this;
            sim.hglLocationForm.Show();
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.LocationCommLocation))
                {
                    sim.hglLocationForm.Location = Properties.Settings.Default.LocationCommLocation;
                }
                else
                {
                    // The location window continues the row to the right of the comm window; a
                    // comm window at Left 200 with Width 300 puts it at Left 500, sharing the comm
                    // window's Top.
                    sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
                    sim.hglLocationForm.Top = sim.hglCommForm.Top;
                }
            }
            else
            {
                sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
                sim.hglLocationForm.Top = sim.hglCommForm.Top;
            }

            sim.transForm.MdiParent = this;
            sim.transForm.Show();
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.TransFormLocation))
                {
                    sim.transForm.Location = Properties.Settings.Default.TransFormLocation;
                }
                else
                {
                    sim.transForm.Left = 0;
                    // transForm starts under the row, measured by the comm window's height only; a
                    // visualisation bottom of 600 and a comm height of 150 give Top 750. A taller
                    // time panel or location window in the same row is not considered.
                    sim.transForm.Top = visualisation.Height + visualisation.Top + sim.hglCommForm.Height;
                }

                // As in the German layout, size and splitter are restored for any remembered
                // workspace, even if the location fell back to the computed position.
                if (Is.Valid(Properties.Settings.Default.TransFormSize))
                {
                    sim.transForm.Size = Properties.Settings.Default.TransFormSize;
                }

                if (Is.Valid(Properties.Settings.Default.TransFormSplitter))
                {
                    sim.transForm.splitContainer1.SplitterDistance = Properties.Settings.Default.TransFormSplitter;
                }
            }
            else
            {
                // The same computed position as the invalid-location case, without restoring size
                // or splitter.
                sim.transForm.Left = 0;
                sim.transForm.Top = visualisation.Height + visualisation.Top + sim.hglCommForm.Height;
            }
        }

        //###################################################################################
        // MULTIPLAYER
        //###################################################################################

        #region Network Methods

        /// <summary>
        /// Networkmanager for Server
        /// </summary>
        private NetworkManagerServer NetworkManagerServer
        {
            // Wraps the networkManagerServer field; ShowMultiPlayerStatus treats a null value as
            // "no server running".
            get { return networkManagerServer; }
            set { networkManagerServer = value; }
        }

        /// <summary>
        /// RUN SERVER - Handles Multiplayer operations for Server
        /// </summary>
        private void beginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without a running simulation, no dialog opens and the localized notice below is
            // shown instead.
            if (sim != null)
            {
                // The dialog is pre-filled from the stored multiplayer settings plus this form's
                // certified flag. The using block disposes it after ShowDialog returns, because a
                // form shown modally is hidden, not disposed, when it closes.
                using (MPServerForm mpSettingsForm = new MPServerForm(Properties.Settings.Default.MPUsername,
                                                                      Properties.Settings.Default.MPServername,
                                                                      (ushort)Properties.Settings.Default.MPPort,
                                                                      Properties.Settings.Default.MPPassword,
                                                                      Properties.Settings.Default.MPMaxClients,
                                                                      Properties.Settings.Default.MPCompression,
                                                                      Properties.Settings.Default.MPChatting,
                                                                      Properties.Settings.Default.MPChatPopUp,
                                                                      this.IsCertifiedMultiPlayer))
                {
                    System.Windows.Forms.Screen scr = System.Windows.Forms.Screen.FromControl(this);
                    // Centres the dialog on the monitor that shows this window; with screen bounds
                    // X=1920, Width=1920 and a dialog 400 wide, Left is (1920-400)/2+1920 = 2680.
                    mpSettingsForm.Location = new Point((scr.Bounds.Width - mpSettingsForm.Width) / 2 + scr.Bounds.X, (scr.Bounds.Height - mpSettingsForm.Height) / 2 + scr.Bounds.Y);

                    // Cancelling leaves every setting untouched and starts nothing; only OK
                    // persists values and starts the server.
                    if (mpSettingsForm.ShowDialog() == DialogResult.OK)
                    {
                        Properties.Settings.Default.MPUsername = mpSettingsForm.Username;
                        Properties.Settings.Default.MPPort = mpSettingsForm.Port;
                        Properties.Settings.Default.MPPassword = mpSettingsForm.Password;
                        Properties.Settings.Default.MPMaxClients = mpSettingsForm.MaxClients;
                        Properties.Settings.Default.MPCompression = mpSettingsForm.Compression;
                        Properties.Settings.Default.MPChatting = mpSettingsForm.Chatting;
                        Properties.Settings.Default.MPChatPopUp = mpSettingsForm.ChattingPopUp;
                        // ServerCode is read back from the dialog although it isn't one of the
                        // constructor's inputs.
                        Properties.Settings.Default.MPServerCode = mpSettingsForm.ServerCode;
                        Properties.Settings.Default.MPServername = mpSettingsForm.ServerName;

                        Properties.Settings.Default.MPPublishToCentralServer = mpSettingsForm.PublishToCentral;

                        // test which option is set, to determine certified status and save in settings
                        if (mpSettingsForm.PublishToCentral && mpSettingsForm.RunAsCertified)
                        {
                            Properties.Settings.Default.MPRunAsCertified = true;
                        }
                        else
                        {
                            Properties.Settings.Default.MPRunAsCertified = false;
                        }


                        // The settings are saved to disk before InitMultiplayer runs, so the
                        // entered values persist whatever happens during initialisation.
                        Properties.Settings.Default.Save();

                        InitMultiplayer();
                    }
                }
            }
            else
            {
                // Message text and caption come from localization entries 60 and 62;
                // ShowMultiPlayerStatus reuses the same pair.
                MessageBox.Show(localization.Get(60u),
                                localization.Get(62u),
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
        }

        private void statusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item does nothing but delegate, so the status window can also be opened
            // from code.
            ShowMultiPlayerStatus();
        }

        /// <summary>
        /// Read-only access to the mpStatusForm field; this file never assigns it.
        /// </summary>
        private MultiPlayerStatusForm MPStatusForm
        {
            get { return mpStatusForm; }
        }

        /// <summary>
        /// Shows the multiplayer status window of the running server
        /// </summary>
        private void ShowMultiPlayerStatus()
        {
            // The status window opens only when a simulation, a server manager and the status form
            // all exist; if any is null the user gets the same notice as the start menu.
            if (sim != null && NetworkManagerServer != null && MPStatusForm != null)
            {
                // Show followed by BringToFront also brings an already-visible status window that
                // is covered by other windows to the front.
                MPStatusForm.Show();
                MPStatusForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                                localization.Get(62u),
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
        }

        #endregion Network Methods
    }
}
