/*
 * Connects the running simulation to multiplayer clients and maps single keys to window toggles.
 * Handlers on simulation events wrap train, panel, sound and communication updates into packets
 * and broadcast them through NetworkManagerServer, but only while a server object exists. An
 * incoming handshake is checked against the password setting, the ban list and the client version.
 * A completed join then sends either a full state snapshot or only the sim clock, depending on
 * client type, and announces the user in chat. Remote clicks are replayed on sim with the sender's
 * modifier keys and danger-label mode swapped in for the duration of the call, and key handling
 * picks one of three layouts by sim's language code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CrossPlatformHelper;

using Common;
using Common.Controls;
using Common.Debug;
using Common.FileChecker;
using Common.Helpers;
using Common.Multiplayer;
using Common.Multiplayer.Forms;
using Common.Network;
using Common.Network.EventArgs;
using Common.Network.Packets;
using Common.RssFeedList;
using Common.Scenario;
using Common.Zip;

using RenviRen;
using RenviRen.Simulation;

using Signals_Basic.Forms;
using Common.Wrappers;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// Contains data about a user's registration.
        /// </summary>
        public struct RegistrationData
        {
            /// <summary>
            /// All four registration fields are plain strings, the date and guid included, so any
            /// parsing or comparison is left to whatever code reads the struct.
            /// </summary>
            public string name;
            public string email;
            public string date;
            public string guid;
        }

        /// <summary>
        /// Each member has an explicit numeric value instead of the default 0, 1, 2 sequence, so
        /// casting an int to this enum yields a named member only for these exact numbers.
        /// </summary>
        enum KeyErrorCodes
        {
            NameMismatch = 1600631744,
            DateMismatch = 654082762,
            ProductMismatch = 1119636611,
            DecryptError = 465721950,
        }

        /// <summary>
        /// Broadcasts the current-trains list to every connected client. NetworkManagerServer is
        /// null when no server is running, and then the update is dropped without error; the other
        /// broadcast handlers below use the same null guard.
        /// </summary>
        void Multiplayer_onCurrentTrainsUpdate(System.Collections.Generic.List<Common.Multiplayer.MPTypes.TrainCurrent> data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new TrainsCurrentPacket(data));
            }
        }

        /// <summary>
        /// Forwards a sound change from the local SoundManager as one packet carrying the sound
        /// name, the update type, pan and volume, so clients can mirror the host's audio state.
        /// </summary>
        void soundManager_onUpdate(SoundManager sender, string name, SoundManager.SoundUpdateEventType type, double pan, double volume)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new SoundUpdatePacket(name, type, pan, volume));
            }
        }

        /// <summary>
        /// Runs when a client drops. It logs the address, lowers the central user count, and posts
        /// a leave notice to chat only when the client had supplied a name.
        /// </summary>
        void NetworkManagerServer_OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {
            // The log line uses the network address, not the username, so it is also written for
            // clients that never gave a name.
            networkConsole.Write(e.Address + " has left multiplayer.", Severity.Normal);

            string username = e.ClientName;

            // The central server's user count is lowered only when a serverCentral object exists,
            // the client had a non-empty name and PortForwardProblem is false. A nameless client
            // or a flagged port-forward problem leaves the count unchanged.
            if (serverCentral != null
                && !string.IsNullOrEmpty(username)
                 && !PortForwardProblem)
            {
                serverCentral.DecrementUserCount();
            }

            if (!string.IsNullOrEmpty(username))
            {
                // Loc.Get returns a localized text that is used as a format string with the
                // username as its only argument.
                string chatText = Loc.Get(4101u);
                string fullText = string.Format(chatText, username);
                // The leave notice goes to all clients with an empty sender name and is also added
                // to the host's own chat window, so both sides show the same line.
                NetworkManagerServer.SendToAll(new MessagePacket("", fullText));
                chatWindow.AddText("", fullText);
                // The chat window is only popped up when it is currently hidden and the
                // MPChatPopUp setting is on; an already visible window is left as it is.
                if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
                {
                    FlashWindow.ShowNoActivate(chatWindow);
                }

                // The flash (three times) depends on whether the send box has focus, so a host who
                // is typing in chat is not flashed.
                if (!chatWindow.sendBox.Focused)
                {
                    FlashWindow.Flash(chatWindow, 3);
                }
            }
        }

        /// <summary>
        /// Nothing happens on the raw connection; logging, user counting, setup data and the join
        /// notice are all done in NetworkManagerServer_OnHandshakeDone after the handshake
        /// completes.
        /// </summary>
        void NetworkManagerServer_OnClientConnected(object sender, ClientConnectedEventArgs e)
        {
        }

        /// <summary>
        /// Sends a single panel update to all clients, wrapped in a PanelUpdatePacket.
        /// </summary>
        void Multiplayer_onPanelDataUpdate(Common.Multiplayer.MPTypes.PanelUpdate data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new PanelUpdatePacket(data));
            }
        }

        /// <summary>
        /// Sends a whole batch of panel updates as one SuperPanelUpdatePacket, so the batch reaches
        /// clients in one send instead of one packet per entry.
        /// </summary>
        void Multiplayer_onSuperPanelDataUpdate(Common.Multiplayer.MPTypes.PanelUpdate[] dataarray)
        {
            if (networkManagerServer != null)
            {
                networkManagerServer.SendToAll(new SuperPanelUpdatePacket(dataarray));
            }
        }

        /// <summary>
        /// Broadcasts a communication entry to all clients as a CommunicationPacket while a server
        /// exists.
        /// </summary>
        void Multiplayer_onCommunicationDataUpdate(Common.Multiplayer.MPTypes.Communication data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new CommunicationPacket(data));
            }
        }

        /// <summary>
        /// Replays a click sent by a remote client on the host's simulation. The host's own SHIFT
        /// and CTRL states are saved, replaced by the packet's modifiers for the call, and restored
        /// afterwards, so a remote shift-click behaves as shift-click without leaving the host's
        /// keys changed.
        /// </summary>
        void NetworkManagerServer_OnHitPointEvent(object sender, HitPointEventArgs e)
        {
            // Saved before being overwritten below; the restore at the end of the method depends
            // on these copies.
            bool SHIFT = sim.SHIFT;
            bool CTRL = sim.CTRL;
            sim.SHIFT = e.Shift;
            sim.CTRL = e.Control;
            // Only Down is handled as a press; any other direction value is replayed as a
            // mouse-up.
            if (e.Direction == HitPointPacket.ButtonDirection.Down)
            {
                // When the packet carries a danger-label mode, the host's four lock flags are
                // temporarily replaced by that single mode for the click, then put back.
                if (e.LabelInfo != HitPointPacket.DangerLabels.None)
                {
                    //Obtain current DangerLabel lock states
                    bool tempPlacingDangerLabel = sim.PlacingDangerLabel;
                    bool tempRemovingDangerLabel = sim.RemovingDangerLabel;
                    bool tempPlacingDangerHook = sim.PlacingDangerHook;
                    bool tempRemovingDangerHook = sim.RemovingDangerHook;

                    //Reset DangerLabel states
                    sim.PlacingDangerLabel = false;
                    // All four flags are cleared first so that exactly one mode is active during
                    // the click. For example, if the host has PlacingDangerLabel on and the packet
                    // says RemovingDangerHook, only RemovingDangerHook is true while
                    // TriggerMouseDown runs.
                    sim.RemovingDangerLabel = false;
                    sim.PlacingDangerHook = false;
                    sim.RemovingDangerHook = false;

                    //Set appropriate locks
                    switch (e.LabelInfo)
                    {
                        // Each case sets just its own flag. A LabelInfo value that matches none of
                        // the four cases leaves all flags false for the click.
                        case HitPointPacket.DangerLabels.PlacingDangerHook:
                            sim.PlacingDangerHook = true;
                            break;
                        case HitPointPacket.DangerLabels.RemovingDangerHook:
                            sim.RemovingDangerHook = true;
                            break;
                        case HitPointPacket.DangerLabels.PlacingDangerLabel:
                            sim.PlacingDangerLabel = true;
                            break;
                        case HitPointPacket.DangerLabels.RemovingDangerLabel:
                            sim.RemovingDangerLabel = true;
                            break;
                    }

                    //Handle signal
                    sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);

                    //Resume from lock manipulation
                    sim.PlacingDangerLabel = tempPlacingDangerLabel;
                    // The host's saved lock states are restored here, so the remote action does
                    // not change the host's current danger-label mode.
                    sim.RemovingDangerLabel = tempRemovingDangerLabel;
                    sim.PlacingDangerHook = tempPlacingDangerHook;
                    sim.RemovingDangerHook = tempRemovingDangerHook;
                }
                else
                {
                    // With no label info, the host's own current lock flags stay in effect for the
                    // remote click. The event is built with a click count of 1 and a wheel delta
                    // of 0 at the packet's X and Y.
                    sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
                }
            }
            else
            {
                // The release path leaves the danger-label flags untouched, only the modifier keys
                // are swapped around it.
                sim.TriggerMouseUp(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
            }
            // Restores the host's modifier states saved at the start, after whichever branch ran.
            sim.SHIFT = SHIFT;
            sim.CTRL = CTRL;
        }

        /// <summary>
        /// Passes server log text straight into the network console at normal severity.
        /// </summary>
        void NetworkManagerServer_LogMessage(object sender, string text)
        {
            networkConsole.Write(text, Severity.Normal);
        }

        /// <summary>
        /// Runs after a client has passed the handshake. If either the server or sim is null, the
        /// method does nothing at all: no log, no count change, no setup data and no chat notice.
        /// </summary>
        void NetworkManagerServer_OnHandshakeDone(object sender, HandshakeDoneEventArgs e)
        {
            if (NetworkManagerServer != null)
            {
                if (sim != null)
                {
                    networkConsole.Write(e.Address + " has joined multiplayer.", Severity.Normal);

                    if (serverCentral != null && !PortForwardProblem)
                    {
                        // The central user count is raised here whenever serverCentral exists and
                        // PortForwardProblem is false, without the username check that the
                        // disconnect handler applies before lowering it.
                        serverCentral.IncrementUserCount();
                    }

                    // A Remote client receives one SetupDataPacket holding the full state it needs
                    // to start: the canvas image, the Multiplayer collections, the Telerail and
                    // CPZ states, the known train IDs and the timer's time, pause flag and speed.
                    if (e.ClientType == ClientTypes.Remote)
                    {
                        // Image.Clone makes a separate copy of the canvas, so the packet holds its
                        // own bitmap while the simulation keeps drawing on the original. The cast
                        // requires the canvas image to be a Bitmap.
                        Bitmap img = (Bitmap)(sim.panel.canvas).Image.Clone();
                        // SpeedMultiplier is narrowed to float for this packet, while the
                        // monitoring branch below passes it without the cast.
                        NetworkManagerServer.SendTo(e.Client, new SetupDataPacket(img, sim.Multiplayer.Engineering, sim.Multiplayer.CurrentTrains, sim.Multiplayer.UpcomingTrains, sim.Multiplayer.HitRects, sim.Multiplayer.DescriptorsAsList, sim.Multiplayer.DispatcherItemsAsList, sim.Multiplayer.DispatcherAdditionalItemsAsList, sim.GetTelerailState(), sim.GetCPZState(), sim.Multiplayer.KnownTrainIDs, sim.timer.Now, sim.timer.Paused, (float)sim.timer.SpeedMultiplier));
                    }
                    else if (e.ClientType == ClientTypes.Monitoring)
                    {
                        // A Monitoring client only gets the sim clock (time, speed, pause). Client
                        // types other than Remote and Monitoring get no initial data from this
                        // method.
                        NetworkManagerServer.SendTo(e.Client, new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
                    }
                    // Sets timeToPing to five seconds after this join; each later join moves it
                    // again, for example a join at time t sets it to t + 5 s.
                    timeToPing = DateTime.Now.AddSeconds(5);
                    // Clients without a username join silently: no chat message is sent or shown.
                    if (!string.IsNullOrEmpty(e.Username))
                    {
                        // Same pattern as the leave notice: a localized format string filled with
                        // the username, broadcast with an empty sender name and mirrored into the
                        // local chat.
                        string chatText = string.Format(Loc.Get(4100u), e.Username);
                        NetworkManagerServer.SendToAll(new MessagePacket("", chatText));
                        chatWindow.AddText("", chatText);
                        if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
                        {
                            FlashWindow.ShowNoActivate(chatWindow);
                        }

                        // This join branch checks focus on the whole chat window, while the leave
                        // handler checks the send box.
                        if (!chatWindow.Focused)
                        {
                            FlashWindow.Flash(chatWindow, 3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether to accept a handshake. The checks for password, ban and version run in
        /// that order and do not stop early, so when several fail, the reason from the last failing
        /// check is the one passed to Reject.
        /// </summary>
        void NetworkManagerServer_OnConfirmHandshake(object sender, ConfirmHandshakeEventArgs e)
        {
            bool accept = true;
            ConfirmHandshakeEventArgs.RejectReason reason = ConfirmHandshakeEventArgs.RejectReason.None;

            // An empty MPPassword setting means no password is required and any supplied password
            // is accepted. With the setting "abc", a client sending "abd" or an empty password is
            // rejected as WrongPassword.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.MPPassword) && Properties.Settings.Default.MPPassword != e.Password)
            {
                accept = false;
                reason = ConfirmHandshakeEventArgs.RejectReason.WrongPassword;
                networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: incorrect password.", Severity.Warning);
            }

            // The ban is matched by address, not by username, so renaming does not get a banned
            // address past this check.
            if (sim.Multiplayer.BannedUsers.ContainsAddress(e.Address))
            {
                accept = false;
                reason = ConfirmHandshakeEventArgs.RejectReason.UserIsBanned;
                networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: user is banned.", Severity.Warning);
            }

            // The Version constructor throws on a null or malformed string. For example "0.9.5"
            // parses with Major 0 and is rejected as OldVersion, "1.0" passes, and "abc" throws
            // and lands in the catch.
            Version version = null;
            try
            {
                version = new Version(e.ClientVersion);
                if(version.Major < 1)
                {
                    accept = false;
                    reason = ConfirmHandshakeEventArgs.RejectReason.OldVersion;
                }
            }
            catch
            {
                // An unparsable version sets accept to false without changing reason, so Reject
                // receives the reason from an earlier failed check, or None if the version was the
                // only problem.
                accept = false;
            }

            // Exactly one of Accept or Reject is called on each event, never both.
            if (accept)
            {
                e.Accept();
            }
            else
            {
                e.Reject(reason);
            }
        }

        /// <summary>
        /// Toggles tool windows from single keys. Nothing happens while sim.ShortCutsEnabled is
        /// false; otherwise the layout is chosen by sim's language code.
        /// </summary>
        void LanguageSpecificKeyBindingActions(Keys key)
        {
            if (sim.ShortCutsEnabled)
            {
                // Only the exact codes "de" and "nl" get their own layouts; any other value, null
                // included, falls to the default layout.
                switch (sim.Loc.Language)
                {
                    // German layout: the cheat window is on Z, future works on G, movement orders
                    // on R, the notebook on K and the RRC boxes on B. All keys in this case are
                    // distinct, so one key press toggles at most one window.
                    case "de":
                        {
                            #region Original Code

                            if (key == Keys.S)
                            {
                                // Every binding uses the same toggle: a visible window is hidden,
                                // a hidden one is shown and brought to the front. Pressing S twice
                                // therefore hides the timetable window again.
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

                            if (key == Keys.O)
                            {
                                if (PunchCardWindow.Visible == true)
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
                            if (key == Keys.G)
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

                            if (key == Keys.L)
                            {
                                if (MagnifierForm.Visible == true)
                                {
                                    MagnifierForm.Hide();
                                }
                                else
                                {
                                    MagnifierForm.Show();
                                    MagnifierForm.BringToFront();
                                }
                            }

                            // The V, C and X bindings toggle forms owned by sim rather than by
                            // this form, and they use the same letters in all three layouts.
                            if (key == Keys.V)
                            {
                                if (sim.hglCommForm.Visible == true)
                                {
                                    sim.hglCommForm.Hide();
                                }
                                else
                                {
                                    sim.hglCommForm.Show();
                                    sim.hglCommForm.BringToFront();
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

                            if (key == Keys.D)
                            {
                                if (DescriptorOverview.Visible == true)
                                {
                                    DescriptorOverview.Hide();
                                }
                                else
                                {
                                    DescriptorOverview.Show();
                                    DescriptorOverview.BringToFront();
                                }
                            }

                            if (key == Keys.I)
                            {
                                if (CTAForm.Visible == true)
                                {
                                    CTAForm.Hide();
                                }
                                else
                                {
                                    if (Properties.Settings.Default.CTAWindowEnabled)
                                    {
                                        CTAForm.Show();
                                        CTAForm.BringToFront();
                                    }
                                }
                            }

                            if (key == Keys.B)
                            {
                                if (RRCBoxes.Visible == true)
                                {
                                    RRCBoxes.Hide();
                                }
                                else
                                {
                                    RRCBoxes.Show();
                                    RRCBoxes.BringToFront();
                                }
                            }
                            #endregion
                            break;
                        }
                    // Dutch layout: the cheat window moves to T, future works to B and the RRC
                    // boxes to W, while movement orders stay on R and the notebook on K as in the
                    // German layout.
                    case "nl":
                        {
                            #region Original Code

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

                            if (key == Keys.O)
                            {
                                if (PunchCardWindow.Visible == true)
                                {
                                    PunchCardWindow.Hide();
                                }
                                else
                                {
                                    PunchCardWindow.Show();
                                    PunchCardWindow.BringToFront();
                                }
                            }
                            // T toggles the cheat window here and in the default layout, whereas
                            // the German layout uses Z.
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

                            // B toggles future works in this layout but the RRC boxes in the
                            // German layout, so the same key opens different windows depending on
                            // language.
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

                            if (key == Keys.L)
                            {
                                if (MagnifierForm.Visible == true)
                                {
                                    MagnifierForm.Hide();
                                }
                                else
                                {
                                    MagnifierForm.Show();
                                    MagnifierForm.BringToFront();
                                }
                            }

                            if (key == Keys.V)
                            {
                                if (sim.hglCommForm.Visible == true)
                                {
                                    sim.hglCommForm.Hide();
                                }
                                else
                                {
                                    sim.hglCommForm.Show();
                                    sim.hglCommForm.BringToFront();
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

                            if (key == Keys.D)
                            {
                                if (DescriptorOverview.Visible == true)
                                {
                                    DescriptorOverview.Hide();
                                }
                                else
                                {
                                    DescriptorOverview.Show();
                                    DescriptorOverview.BringToFront();
                                }
                            }

                            if (key == Keys.I)
                            {
                                if (CTAForm.Visible == true)
                                {
                                    CTAForm.Hide();
                                }
                                else
                                {
                                    if (Properties.Settings.Default.CTAWindowEnabled)
                                    {
                                        CTAForm.Show();
                                        CTAForm.BringToFront();
                                    }
                                }
                            }

                            // W is the RRC boxes key only in this layout.
                            if (key == Keys.W)
                            {
                                if (RRCBoxes.Visible == true)
                                {
                                    RRCBoxes.Hide();
                                }
                                else
                                {
                                    RRCBoxes.Show();
                                    RRCBoxes.BringToFront();
                                }
                            }
                            #endregion
                            break;
                        }
                    // Default layout for all other languages: the cheat window is on T, future
                    // works on E, movement orders on M, the notebook on N and the RRC boxes on R.
                    default:
                        {
                            #region Original Code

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

                            if (key == Keys.O)
                            {
                                if (PunchCardWindow.Visible == true)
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
                            // E for future works appears only in this layout; German uses G and
                            // Dutch uses B.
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
                            // M opens movement orders only here, because R is used by the RRC
                            // boxes in this layout.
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

                            // N for the notebook is specific to the default layout; the other two
                            // layouts use K.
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

                            if (key == Keys.L)
                            {
                                if (MagnifierForm.Visible == true)
                                {
                                    MagnifierForm.Hide();
                                }
                                else
                                {
                                    MagnifierForm.Show();
                                    MagnifierForm.BringToFront();
                                }
                            }

                            if (key == Keys.V)
                            {
                                if (sim.hglCommForm.Visible == true)
                                {
                                    sim.hglCommForm.Hide();
                                }
                                else
                                {
                                    sim.hglCommForm.Show();
                                    sim.hglCommForm.BringToFront();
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

                            if (key == Keys.D)
                            {
                                if (DescriptorOverview.Visible == true)
                                {
                                    DescriptorOverview.Hide();
                                }
                                else
                                {
                                    DescriptorOverview.Show();
                                    DescriptorOverview.BringToFront();
                                }
                            }

                            if (key == Keys.I)
                            {
                                if (CTAForm.Visible == true)
                                {
                                    CTAForm.Hide();
                                }
                                else
                                {
                                    if (Properties.Settings.Default.CTAWindowEnabled)
                                    {
                                        CTAForm.Show();
                                        CTAForm.BringToFront();
                                    }
                                }
                            }

                            // R toggles the RRC boxes here, while in the German and Dutch layouts
                            // R toggles movement orders.
                            if (key == Keys.R)
                            {
                                if (RRCBoxes.Visible == true)
                                {
                                    RRCBoxes.Hide();
                                }
                                else
                                {
                                    RRCBoxes.Show();
                                    RRCBoxes.BringToFront();
                                }
                            }

                            #endregion
                            break;
                        }
                }
            }
        }

        // A place to store GET requests from the web during runtime.
        private static RSSCache rssCache = new RSSCache();
    }
}
