/*
 * Bridges the simulation engine and the main window. Sim, timer and comm events update status
 * labels, cursors and tool windows, or raise modal written-order dialogs whose outcome is written
 * back into the CommConversation as its success or fail state. When a multiplayer server is
 * active, crossing orders for a connected client are sent as packets instead of being shown
 * locally. Pause, resume and speed changes are broadcast to every client as a SimTimePacket.
 * FinalizeLoading runs once the sim has loaded: it wires the salary and notebook events, shows the
 * status labels, parents the tile panel and tool forms to this MDI window, restores the saved
 * workspace, starts background loads, closes the wait form and may start the briefing, which
 * pauses the sim and restarts it afterwards.
 */
namespace Signals_Basic
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Reflection;
    using System.Security.Principal;
    using System.Text;
    using System.Windows.Forms;

    using Common;
    using Common.Debug;
    using Common.Helpers;
    using Common.Multiplayer;
    using Common.Network;
    using Common.Network.Trainz;
    using Common.Network.Advertising;
    using Common.Network.Chat;
    using Common.Util;
    using Common.Wrappers;
    using Common.Zip;
    using Signals_Basic.Forms;
    using Signals_Basic.Seasonal_Weather;
    using Signals_Basic.Properties;

    using RenviRen;
    using RenviRen.Comm;
    using RenviRen.GamePlay;
    using RenviRen.GamePlay.WrittenOrders;
    using RenviRen.Interlocking;
    using RenviRen.Multiplayer;
    using RenviRen.Preferences;
    using RenviRen.Simulation;
    using RenviRen.Simulation.Derailments.Drivers;
    using RenviRen.Simulation.Derailments.Trains;
    using RenviRen.Simulation.Drivers;
    using RenviRen.Simulation.Trains;
    using RenviRen.Stations.Sidings;
    using RenviRen.Stations.Sidings.Machines;
    using RenviRen.Stations.Sidings.Machines.Relays;
    using RenviRen.Stations.Sidings.Machines.Ways;
    using RenviRen.TimeTable;
    using RenviRen.UI.Catenary;
    using RenviRen.UI.TileDrawing.Controls;
    using RenviRen.Vehicles;

    using Image = System.Drawing.Image;
    using Size = System.Drawing.Size;
    using System.Media;
    using RenviRen.UI.TileDrawing;
    using RenviRen.UI.TileDrawing.Tiles;
    using DisplayDrawing = RenviRen.UI.TileDrawing.Displays;
    using Common.Helpers.Measure;
    using Common.PlayNCreate;
    using Mp3Player = Common.Wrappers.Mp3Player;

    using Language = RenviRen.Localization.Language;
    using Language_Localization = RenviRen.Localization.Language_Localization;

    using Signals_Basic.Properties;
    using Signals_Basic.Seasonal_Weather;
    using Signals_Basic.UI;

    using RenviRen.Simulation.Drivers;
    using RenviRen.Vehicles;

    using Pen = System.Drawing.Pen;
    using Point = System.Drawing.Point;
    using Rectangle = System.Drawing.Rectangle;

    using HDB = Common.Debug.DebugBitmap;
    using Locale = RenviRen.Localization.Loc;
    using Loc = RenviRen.Localization.Loc;
    using RenviRen.UI.Lamps;

    using Common.Network.Packets;
    using Common.Hardware.ZNP801;
    #endregion

    public partial class Main : Form
    {
        #region Event Handlers

        /// <summary>
        /// Only function key 12 is acted on, and it toggles the timetable viewer; every other key
        /// number is ignored.
        /// </summary>
        private void sim_onFunctionKeyPressed(int fKey)
        {
            if ( fKey == 12 )
            {
                if ( TimeTableViewer.Visible )
                {
                    TimeTableViewer.Hide();
                }
                else
                {
                    // The viewer opens on the train last called by the sim. Clearing
                    // LastCalledTrainID afterwards means the next toggle passes an empty ID unless
                    // the sim has set a new one in the meantime.
                    TimeTableViewer.ShowWithTrainID( sim.LastCalledTrainID );

                    sim.LastCalledTrainID = string.Empty;
                    TimeTableViewer.Show();
                    TimeTableViewer.BringToFront();
                }
            }
        }

        /// <summary>
        /// Handles a crossing written order. It works out the travel direction, then either
        /// forwards the request to a connected multiplayer client or shows a local modal window.
        /// When the local window is used, its result sets conversation.State to successState or
        /// failState and stores the chosen crossings.
        /// </summary>
        private void sim_onWrittenOrderCrossing( CommConversation conversation, int successState, int failState, string multiPlayerID )
        {
            if (sim != null)
            {
                // A called train decides where the crossings are stored and which direction source
                // is used; without a train the order belongs to a red cap and its selected
                // destination.
                bool hasTrain = false;
                if ( conversation.CalledTrain != null )
                {
                    hasTrain = true;
                }

                Direction direction = Direction.None;

                if (hasTrain)
                {
                    direction = conversation.CalledTrain.CurrentDirection;
                }
                else
                {
                    // Without a train, the direction comes from the red cap, measured towards the
                    // selected destination.
                    direction = conversation.CalledRedCap.Direction( conversation.SelectedDestination );
                }

                NetworkManagerConnection connection = null;

                // Forwarding needs all three conditions: a server exists, it is active, and a
                // multiplayer ID was given. Otherwise the order is handled locally.
                if (NetworkManagerServer != null && NetworkManagerServer.IsActive && !string.IsNullOrEmpty( multiPlayerID ))
                {
                    // IsClientConnected also fills in the connection used by SendTo. If the ID is
                    // not connected, control falls through to the local dialog.
                    if (NetworkManagerServer.IsClientConnected( multiPlayerID, out connection ))
                    {
                        if (hasTrain)
                        {
                            // If there is a train, then we do not let the player choose eiter direction or destination
                            NetworkManagerServer.SendTo( connection, new WrittenOrderRequestPacket( conversation.CalledTrain.ID, "", sim.ThisBox, "", sim.timer.Now, (Common.Multiplayer.MPTypes.Direction)(byte)direction, hasTrain, successState, failState ) );
                        }
                        else
                        {
                            // Without a train, the destination is sent and the train ID is left
                            // empty, the reverse of the train case. The direction enum is
                            // converted to the multiplayer Direction through a byte cast.
                            NetworkManagerServer.SendTo(connection, new WrittenOrderRequestPacket("", "", sim.ThisBox, conversation.SelectedDestination, sim.timer.Now, (Common.Multiplayer.MPTypes.Direction)(byte)direction, hasTrain, successState, failState));
                        }
                        // Returning here skips the local dialog, so conversation.State is not
                        // changed by this method for a forwarded order.
                        return;
                    }
                }

                // The user setting picks between the classic and the modern look of the crossing
                // order window.
                WrittenOrderWindow.VisualType type =
                    Settings.Default.UseClassicCrossingWO
                        ? WrittenOrderWindow.VisualType.Classic
                        : WrittenOrderWindow.VisualType.Modern;

                using( WrittenOrderWindow crossingOrderWindow = new WrittenOrderWindow( sim, direction, type ) )
                {
                    // The order is handed to the window before it is shown, and its Crossings list
                    // is read back after the dialog closes.
                    RRCrossingWrittenOrder order = null;
                    if( hasTrain )
                    {
                        order = new RRCrossingWrittenOrder( conversation.CalledTrain.ID, "", sim.ThisBox, sim.timer.Now );
                    }
                    else
                    {
                        order = new RRCrossingWrittenOrder( new RRCrossingWrittenOrder( "", "", sim.ThisBox, sim.timer.Now ) );
                    }

                    crossingOrderWindow.Order = order;

                    // Any result other than OK, including closing the window, counts as failure.
                    if( crossingOrderWindow.ShowDialog() == DialogResult.OK )
                    {
                        conversation.State = successState;

                        if (hasTrain)
                        {
                            // With a train, the crossings are added to the conversation's own
                            // WOCrossings list.
                            conversation.WOCrossings.AddRange( order.Crossings );
                        }
                        else
                        {
                            // Without a train, the crossings are stored on the red cap, keyed by
                            // the selected destination.
                            conversation.CalledRedCap.Add( conversation.SelectedDestination, order.Crossings );
                        }
                    }
                    else
                    {
                        conversation.State = failState;
                    }
                }
            }
        }

        /// <summary>
        /// Handles an order to pass a signal at red. It reads conversation.CalledTrain.ID without a
        /// null check, so a called train is required. On OK, each chosen signal's description is
        /// recorded on the train and also joined into conversation.Tag.
        /// </summary>
        private void sim_onWrittenOrderPassRedSignal( CommConversation conversation, int successState, int failState, string multiPlayerID )
        {
            if ( sim != null )
            {
                // Both name arguments are built from sim.RandomName's First and Last parts.
                WrittenOrderGermany wo = new WrittenOrderGermany
                ( 
                    WrittenOrderGermany.OrderType.PassRedSignal, 
                    conversation.CalledTrain.ID, 
                    sim.timer.Now, 
                    sim.ThisBox, 
                    sim.RandomName.First + " " + sim.RandomName.Last, 
                    sim.RandomName.First + " " + sim.RandomName.Last 
                );

                using( WrittenOrderWindowGermany form = new WrittenOrderWindowGermany( wo, sim ) )
                {
                    // The form is positioned relative to this window by ScreenHelper before it is
                    // shown modally.
                    form.Location = ScreenHelper.CenterScreen( this, form );
                    if( form.ShowDialog() == DialogResult.OK )
                    {
                        conversation.State = successState;
                        string signals = "";
                        // Null entries are skipped. For example, descriptions "A1" and "B2" add
                        // two WOSignals entries, and the joined text becomes "A1, B2".
                        foreach( Signal signal in form.Order.SignalsToPassAtRed )
                        {
                            if( signal != null )
                            {
                                conversation.CalledTrain.WOSignals.Add( signal.Description );
                                if( signals.Length > 0 )
                                {
                                    signals += ", ";
                                }
                                signals += signal.Description;
                            }
                        }
                        // Tag ends up empty when no non-null signal was selected.
                        conversation.Tag = signals;
                    }
                    else
                    {
                        conversation.State = failState;
                    }
                }
            }
        }

        /// <summary>
        /// Shows route-setting feedback; the background colour encodes the outcome while the text
        /// colour stays at the system default.
        /// </summary>
        private void routeList_onRouteMessage(string message, UIReportType type)
        {
            routeFeedbackLabel.Text = message;
            routeFeedbackLabel.ForeColor = SystemColors.ControlText;
            routeFeedbackLabel.BackColor = GetReportTypeColor(type);
        }

        /// <summary>
        /// Success gives a light green and Failure a light red; any other report type keeps the
        /// default control colour.
        /// </summary>
        private Color GetReportTypeColor(UIReportType type)
        {
            Color output = SystemColors.Control;

            switch (type)
            {
                case UIReportType.Success:
                    output = Color.FromArgb(199, 247, 195);
                    break;

                case UIReportType.Failure:
                    output = Color.FromArgb(246, 202, 208);
                    break;
            }

            return output;
        }

        /// <summary>
        /// Shows the reminder in the feedback label, stamps messageBlinkTimeTarget with the current
        /// time and tries to play the given sound.
        /// </summary>
        private void sim_onCoworkerReminder(string text, string soundPath)
        {
            routeFeedbackLabel.Text = text;
            messageBlinkTimeTarget = DateTime.Now;
            TryPlaySound(soundPath);
        }

        /// <summary>
        /// The player is created lazily on first access, using the Volume setting read at that
        /// moment, and the same instance is reused afterwards.
        /// </summary>
        private Mp3Player CoworkerSounds
        {
            get
            {
                return coworkerSounds ?? (coworkerSounds = new Mp3Player(Settings.Default.Volume));
            }
        }

        /// <summary>
        /// A missing file is ignored. While the player is still busy the new sound is dropped, not
        /// queued and not interrupting.
        /// </summary>
        private void TryPlaySound(string soundPath)
        {
            if (File.Exists(soundPath) && !CoworkerSounds.IsBusy)
            {
                CoworkerSounds.Play(soundPath);
            }
        }

        #endregion

        /// <summary>
        /// The name has minute resolution, so two calls within the same minute return the same file
        /// name.
        /// </summary>
        private static string LogName()
        {
            return DateTime.Now.ToString("yyyyMMddHHmm") + ".txt";
        }

        /// <summary>
        /// Runs the briefing. The sim is paused while the modal briefing form is open, and the
        /// notebook is shown and the sim started only after that form closes.
        /// </summary>
        private void BriefPlayer()
        {
            // Pause
            sim.Pause();

            // Need to update?
            if (!sim.HasUpdatedAtLeastOnce)
            {
                // One update is forced if none has happened yet, so the sun times and temperature
                // read below come from updated state.
                sim.Update();
            }

            using (BriefingForm briefing = new BriefingForm(this))
            {
                // Build and set notes and additional data
                briefing.SetText(ComputeBriefing());
                // The date line is the long date plus any special-date suffix; sunrise and sunset
                // use the same formatter as the status bar, and visibility is copied from the
                // label text.
                briefing.SetDateTime(ComputeLongDate());
                briefing.SetSpecialDate(SpecialDateString());
                briefing.SetSunRise(DateHelper.FormatTime(sim.SunRiseTime));
                briefing.SetSunSet(DateHelper.FormatTime(sim.SunSetTime));
                briefing.SetVisibility(visibilityLabel.Text);
                briefing.SetTemperature(sim.CurrentTemperature.ToString("0.0") + " °C");

                // Pop the window
                Screen s = Screen.FromHandle(this.Handle);

                // Centres the form in the working area of the screen that holds this window. For
                // example, width 1920 and form 800 give (1120 / 2) = 560 plus the area's Left.
                // Math.Abs turns a negative gap into a positive offset: area 800 and form 1000
                // give 100, not -100.
                briefing.Left = Math.Abs((s.WorkingArea.Width - briefing.Width) / 2) + s.WorkingArea.Left;
                briefing.Top = Math.Abs((s.WorkingArea.Height - briefing.Height) / 2) + s.WorkingArea.Top;
                briefing.ShowDialog();

                // Play the show
                BriefingShown = true;
            }

            // The notebook is shown and the sim started only after the modal briefing has
            // returned.
            NoteBook.Show();
            sim.Start();
        }

        /// <summary>
        /// Builds the briefing text from the notebook notes.
        /// </summary>
        private string ComputeBriefing()
        {
            string[] notes = NoteBook.GetNotes();

            StringBuilder output = new StringBuilder();

            if (notes.Length > 0)
            {
                // Notes are listed newest first: the loop walks the array from its last element
                // down to index 0.
                for (int i = notes.Length - 1; i >= 0; i--)
                {
                    output.AppendLine(notes[i]);
                }
            }
            else
            {
                // With no notes, a localized greeting and a "no notes" line are used, each with
                // English fallback text.
                output.AppendLine(Loc.Get(0x57, "Good Day!"));
                output.AppendLine();
                output.AppendLine(Loc.Get(0x58, "I don't have any special scheduling notes for you."));
            }
            
            return output.ToString();
        }

        #region Sim Event Handlers

        /// <summary>
        /// Leaving label-removal mode puts the default cursor back on the catenary form, and on
        /// both observer windows when a tile panel exists.
        /// </summary>
        private void sim_removingDangerLabelDisabled()
        {
            CatenarySwitchesForm.Cursor = Cursors.Default;

            if (sim.tilePanel != null)
            {
                TileWatches.Cursor = Cursors.Default;
                FreeWatches.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Entering label-removal mode copies the tile panel's cursor onto both observer windows,
        /// so they match the panel.
        /// </summary>
        private void sim_removingDangerLabelActivated()
        {
            if (sim.panel != null)
            {
                CatenarySwitchesForm.Cursor = sim.panel.Cursor;
            }

            if (sim.tilePanel != null)
            {
                TileWatches.Cursor = sim.tilePanel.Cursor;
                FreeWatches.Cursor = sim.tilePanel.Cursor;
            }
            
            // The catenary switches form always ends with the sim's dedicated removal cursor.
            CatenarySwitchesForm.Cursor = sim.CatenaryDangerRemoveDE;
        }

        /// <summary>
        /// Mirrors the removal-disabled handler for label placing.
        /// </summary>
        private void sim_placingDangerLabelDisabled()
        {
            CatenarySwitchesForm.Cursor = Cursors.Default;

            if (sim.tilePanel != null)
            {
                TileWatches.Cursor = Cursors.Default;
                FreeWatches.Cursor = Cursors.Default;
            }
        }

        private void sim_placingDangerLabelActivated()
        {
            if (sim.panel != null)
            {
                CatenarySwitchesForm.Cursor = sim.panel.Cursor;
            }

            if( sim.tilePanel != null )
            {
                TileWatches.Cursor = sim.tilePanel.Cursor;
                FreeWatches.Cursor = sim.tilePanel.Cursor;
            }

            // Like the removal case, the catenary form ends with the sim's placing cursor.
            CatenarySwitchesForm.Cursor = sim.CatenaryDangerDE;
        }

        /// <summary>
        /// The hook handlers change only the two observer windows and leave the catenary form's
        /// cursor as it is.
        /// </summary>
        private void sim_removingDangerHookDisabled()
        {
            if( sim.tilePanel != null )
            {
                TileWatches.Cursor = Cursors.Default;
                FreeWatches.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Copies the tile panel cursor onto both observer windows while hook removal is active.
        /// </summary>
        private void sim_removingDangerHookActivated()
        {
            if( sim.tilePanel != null )
            {
                TileWatches.Cursor = sim.tilePanel.Cursor;
                FreeWatches.Cursor = sim.tilePanel.Cursor;
            }
        }

        private void sim_placingDangerHookDisabled()
        {
            if( sim.tilePanel != null )
            {
                TileWatches.Cursor = Cursors.Default;
                FreeWatches.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Copies the tile panel cursor onto both observer windows while hook placing is active.
        /// </summary>
        private void sim_placingDangerHookActivated()
        {
            if( sim.tilePanel != null )
            {
                TileWatches.Cursor = sim.tilePanel.Cursor;
                FreeWatches.Cursor = sim.tilePanel.Cursor;
            }
        }

        /// <summary>
        /// Weather and sun events each refresh only their own status bar label.
        /// </summary>
        private void sim_visibilityChange()
        {
            UpdateVisibilityText();
        }

        private void sim_temperatureChange()
        {
            UpdateTemperatureText();
        }

        private void sim_sunTransitionChange()
        {
            UpdateDateTimeText();
        }

        /// <summary>
        /// Final step of loading. The order matters: event subscriptions and label states are set
        /// first, the tile panel and tool forms are then parented and placed, and background loads
        /// are started before the wait form closes and the sim may be started or briefed.
        /// </summary>
        private void FinalizeLoading()
        {
            if (DevMode && LogMode)  console.Write( "Beginning to finalise loading...", Severity.Debug );
            
            wf.SetText( Loc.Get( 0x1BC8 ) );

            // Subscribing here keeps the salary label live; the current value is then applied once
            // by hand, since no change event has fired yet.
            sim.salary.salaryChange += new SalaryChange( salary_salaryChange );

            // A negative salary shows in red, zero or more in black, matching salary_salaryChange.
            if( sim.salary.CurrentSalary < 0 )
            {
                salaryLabel.ForeColor = Color.Red;
            }
            else
            {
                salaryLabel.ForeColor = Color.Black;
            }

            sim.commSystem.OnSendToNotebook += new OnSendItemToNotebook( hglCommForm_OnSendToNotebook );
            
            // The label text is the CURRENCY prefix followed by the raw integer salary.
            salaryLabel.Text = CURRENCY + sim.salary.CurrentSalary;

            SetSimSpeedLabel();
            UpdateVisibilityText();
            UpdateDateTimeText();

            visibilityLabel.Visible = true;
            temperatureLabel.Visible = true;
            riseSetLabel.Visible = true;
            riseLabel.Visible = true;
            setLabel.Visible = true;
            salaryLabel.Visible = true;
            spacer2.Visible = true;
            speedLabel.Visible = true;
            longDateLabel.Visible = true;
            timeLabel.Visible = true;
            routeFeedbackLabel.Visible = true;
            routeFeedbackLabel.Text = "";
            // The washroom bar takes its image from urineMeter and is shown only when breaks are
            // enabled.
            washroomBar.Image = urineMeter.GetImage();
            washroomBar.Visible = Settings.Default.BreaksEnable;
            MPStateLabel.Visible = false; // If they are using network mode then they wont be starting single user game.

            // When a scenario is loaded, the saving labels and menu items are hidden; otherwise
            // they are shown.
            if (sim.Scenario != null)
            {
                lastSavedLabel.Visible = false;
                lastSavedToolStripLabel.Visible = false;
                saveAsToolStripMenuItem.Visible = false;
                saveToolStripMenuItem.Visible = false;
            }
            else
            {
                lastSavedLabel.Visible = true;
                lastSavedToolStripLabel.Visible = true;
                saveAsToolStripMenuItem.Visible = true;
                saveToolStripMenuItem.Visible = true;
            }

            if (DevMode && LogMode) console.Write( "Configuring tile panel...", Severity.Debug );

            // The tile panel becomes an MDI child of this window before it is shown and
            // positioned.
            sim.tilePanel.MdiParent = this;
            sim.tilePanel.Visible = true;

            sim.tilePanel.Show();

            // Easy-click mode and expert hit testing are opposites, so the setting is inverted;
            // panning with CTRL is copied as is.
            sim.TileDisplayGrid.IsHitExpert = !Settings.Default.PanelEasyClickMode;
            sim.TileDisplayGrid.PanningRequiresCTRL = Settings.Default.PanelPanWithCTRL;

            if (DevMode && LogMode) console.Write( "Configuring group buttons form...", Severity.Debug );

            // The group button, number entry and ZNP801 forms are optional and are configured only
            // when the sim created them.
            if (sim.groupButtonForm != null) sim.groupButtonForm.MdiParent = this;

            if (DevMode && LogMode) console.Write( "Configuring number entry form...", Severity.Debug );

            if ( sim.numberEntryForm != null )
            {
                sim.numberEntryForm.MdiParent = this;
                sim.numberEntryForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                // The number entry form becomes a sizable MDI tool window and reports requests to
                // leave or rejoin the MDI frame.
                sim.numberEntryForm.onToggleMDI += new OnNumberEntryToggleMDI(numberEntryForm_onToggleMDI);
            }

            if (DevMode && LogMode) console.Write( "Configuring znp801 form...", Severity.Debug );

            if ( sim.zpn801Form != null )
            {
                sim.zpn801Form.MdiParent = this;
                sim.zpn801Form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                // The ZNP801 form starts as a fixed MDI tool window; zpn801Form_onToggleMDI
                // handles its toggle requests.
                sim.zpn801Form.onToggleMDI += new ToggleMDIRequested(zpn801Form_onToggleMDI);
            }
            
            // With workspace memory on, the saved panel location is used only if valid, otherwise
            // the origin. The size is applied only if valid and is left unchanged otherwise. With
            // memory off, the panel always starts at the origin.
            if ( Settings.Default.RememberWorkspace )
            {
                if ( Is.Valid ( Settings.Default.PanelLocation ) )
                {
                    sim.tilePanel.Location = Settings.Default.PanelLocation;
                }
                else
                {
                    sim.tilePanel.Left = 0;
                    sim.tilePanel.Top = 0;
                }
                if (Is.Valid(Settings.Default.PanelSize))
                {
                    sim.tilePanel.Size = Settings.Default.PanelSize;
                }
            }
            else
            {
                sim.tilePanel.Left = 0;
                sim.tilePanel.Top = 0;
            }

            if (DevMode && LogMode) console.Write( "Performing layout...", Severity.Debug );

            // Windows are laid out first, then panel preset 1 is selected.
            SimStartLayoutWindowsGermany();

            sim.SelectPanelPreset( 1 );

            // The zoom preset window is synced to the grid's current scale with its event
            // connection turned off, and the connection is turned back on afterwards.
            ZoomPresetWindow.ConnectEvent( false );
            ZoomPresetWindow.ForceZoom( sim.TileDisplayGrid.Scale );
            ZoomPresetWindow.ConnectEvent( true );
            if ( Settings.Default.RememberWorkspace )
            {
                if (DevMode && LogMode) console.Write( "Showing forms...", Severity.Debug );

                // The catenary switches form needs both the user setting and the sim's
                // CATENARYEXPERT setting, which is read as a bool.
                if (Settings.Default.CatenarySwitchVisible && (bool) sim.Settings["CATENARYEXPERT"])
                {
                    CatenarySwitchesForm.Show();
                }
                
                if ( Settings.Default.NeighbourDispatchersVisible )
                {
                    NeighbourDispatchers.Show();
                }

                if( Settings.Default.GenericPanelVisible )
                {
                    GenericPanel.Show();
                }

                if( Settings.Default.PanelObserverVisible )
                {
                    TileWatches.Show();
                }


                if( Settings.Default.PanelFreeObserverVisible )
                {
                    FreeWatches.Show();
                }

                // Upcoming trains and engineering works are hidden explicitly in multiplayer when
                // their setting is off; in single player their visibility is left unchanged.
                if( Settings.Default.UpcomingTrainsVisible )
                {
                    CheatWindow.Show(); // Upcoming Trains
                }
                else if (sim.Multiplayer.Enabled)
                {
                    CheatWindow.Visible = false;
                }

                if ( Settings.Default.PanelPresetFormVisible )
                {
                    ZoomPresetWindow.Show(); // Zoom preset
                }

                // Saved observer tile lists are imported into the current grid only when they are
                // non-empty strings.
                if ( !string.IsNullOrEmpty( Settings.Default.PanelObserverTiles ) )
                {
                    TileWatches.Import( sim.TileDisplayGrid, Settings.Default.PanelObserverTiles );
                }

                if ( !string.IsNullOrEmpty( Settings.Default.PanelFreeObserverTiles ) )
                {
                    FreeWatches.Import( sim.TileDisplayGrid, Settings.Default.PanelFreeObserverTiles );
                }

                if ( Settings.Default.RRCBoxesVisible )
                {
                    RRCBoxes.Show(); // RRC boxes window
                }

                if ( Settings.Default.SalaryViewerVisible )
                {
                    SalaryViewer.Show();
                }

                if ( Settings.Default.MovementOrdersVisible )
                {
                    MovementOrders.Show();
                }

                if ( Settings.Default.EngineeringWorksVisible )
                {
                    FutureWorks.Show();
                }
                else if ( sim.Multiplayer.Enabled )
                {
                    FutureWorks.Visible = false;
                }

                if ( Settings.Default.CatenaryOverviewVisible )
                {
                    CatenaryOverviewForm.Show();
                }
                
                
                if( Settings.Default.RRCBoxesVisible )
                {
                    // RRC boxes and the punch card window are loaded synchronously before they are
                    // shown.
                    RRCBoxes.LoadSync();
                    RRCBoxes.Show();
                }
                if( Settings.Default.PunchCardWindowVisible )
                {
                    PunchCardWindow.Load();
                    PunchCardWindow.Show();
                }
                if( Settings.Default.CrossingWindowVisible )
                {
                    CrossingWindow.Show();
                }
                // The CTA window is shown only when it is both visible in settings and enabled.
                if( Settings.Default.CTAWindowVisible && Settings.Default.CTAWindowEnabled )
                {
                    CTAForm.LoadSync();
                    CTAForm.Show(); // Station track access window
                }
                if ( Settings.Default.GenericPanelVisible )
                {
                    GenericPanel.Show(); // Generic out-station viewer. For allowing controls to be used in a very limited environment.
                }
                
            }

            if (DevMode && LogMode) console.Write( "Done showing forms...", Severity.Debug );

            wf.SetText( Loc.Get( 0x1BC9 ) );

            // Background loads then start: CTA only when enabled, while the punch card window and
            // RRC boxes always load.
            if( Settings.Default.CTAWindowEnabled )
            {
                CTAForm.BeginLoad();
            }
            PunchCardWindow.BeginLoad();

            wf.SetText( Loc.Get( 0x1BCA ) );

            RRCBoxes.BeginLoad();

            sim.OnGetUserAttention -= new RenviRen.Simulation.Sim.GetUserAttention( sim_OnGetUserAttention );

            // The expert-levels setting is stored as the inverse of the sim's HideExpertLevels.
            Settings.Default.ShowExpertLevelsExpert = !sim.HideExpertLevels;

            if (DevMode && LogMode) console.Write( "Preparing to let sim run...", Severity.Debug );

            // The sim timer is started here only when Loading is set.
            if( Loading )
            {
                sim.timer.Start();
            }

            // Closing the wait form is wrapped in a catch that ignores every exception.
            // Application.DoEvents lets pending window messages run. Setting wf to null also stops
            // sim_loadUpdate from moving its progress bar.
            try
            {
                if( wf != null )
                {
                    wf.ClearText();
                    wf.Close();
                    Application.DoEvents();
                }
                wf = null;
            }
            catch
            {
            }

            // The briefing runs only when Loading is not set and the briefing setting is on;
            // BriefPlayer then pauses and restarts the sim.
            if( !Loading && Settings.Default.ShowBriefingExpert )
            {
                BriefPlayer();
            }
        }

        /// <summary>
        /// Moves the ZNP801 form into or out of the MDI frame. Instead of reparenting the existing
        /// form, it unsubscribes, unloads and disposes it, then builds a new form over the same
        /// sim.znp801Controller in the opposite mode.
        /// </summary>
        private void zpn801Form_onToggleMDI( Form sender )
        {
            // A form that is currently an MDI child becomes a top-level window with this window's
            // icon and a fixed single border.
            if( sim.zpn801Form.MdiParent != null )
            {
                sim.zpn801Form.onToggleMDI -= zpn801Form_onToggleMDI;
                sim.zpn801Form.Unload();
                sim.zpn801Form.Dispose();
                sim.zpn801Form = null;
                sim.zpn801Form = new ZNP801Form( sim.znp801Controller );
                sim.zpn801Form.Icon = Icon;
                sim.zpn801Form.FormBorderStyle = FormBorderStyle.FixedSingle;
                sim.zpn801Form.onToggleMDI += zpn801Form_onToggleMDI;
                sim.zpn801Form.Show();
            }
            else
            {
                // A top-level form becomes an MDI child tool window again.
                sim.zpn801Form.onToggleMDI -= zpn801Form_onToggleMDI;
                sim.zpn801Form.Unload();
                sim.zpn801Form.Dispose();
                sim.zpn801Form = null;
                sim.zpn801Form = new ZNP801Form( sim.znp801Controller );
                sim.zpn801Form.MdiParent = this;
                sim.zpn801Form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                sim.zpn801Form.onToggleMDI += zpn801Form_onToggleMDI;
                sim.zpn801Form.Show();
            }
        }

        /// <summary>
        /// Refreshes the sunrise, sunset, long date with any special-date suffix, and the clock
        /// label from the sim's time.
        /// </summary>
        private void UpdateDateTimeText()
        {
            riseLabel.Text = DateHelper.FormatTime(sim.SunRiseTime);
            setLabel.Text = DateHelper.FormatTime(sim.SunSetTime);
            longDateLabel.Text = ComputeLongDate() + " " + SpecialDateString();
            timeLabel.Text = ComputeShortTime();
        }

        private string ComputeShortTime()
        {
            return sim.timer.Now.ToString("HH:mm:ss");
        }

        private string ComputeLongDate()
        {
            return DateHelper.FormatDateLong(sim.timer.Now);
        }

        /// <summary>
        /// Returns an empty string on ordinary days. On special dates it returns " (description -
        /// day)", where the day name is localized key 6000 plus the date's day value; for example,
        /// day 3 uses key 6003.
        /// </summary>
        private string SpecialDateString()
        {
            string output = "";
            if (sim.schedule.IsSpecialDate(sim.timer.Now))
            {
                SpecialDate date = sim.schedule.GetSpecialDate(sim.timer.Now);
                output = " (" + date.description + " - " + Loc.Get(6000 + (uint)date.day, "DayOfWeek") + ")";
            }
            return output;
        }

        private void UpdateTemperatureText()
        {
            temperatureLabel.Text = sim.CurrentTemperature.ToString("0.0") + " °C";
        }

        /// <summary>
        /// Shows the lowest visibility in four bands. Up to 100 shows " &lt; 100m" in red. Below
        /// 500 shows the value rounded down to tens in red, so 347.8 becomes 340. Above 1000 shows
        /// " &gt; 1000m" in normal colour. From 500 to 1000 shows the value rounded down to tens in
        /// normal colour, so 847.5 becomes 840.
        /// </summary>
        private void UpdateVisibilityText()
        {
            double lowestVisibility = sim.LowestVisibility();

            if( lowestVisibility <= 100 )
            {
                visibilityLabel.Text = " < 100m ";
                visibilityLabel.ForeColor = Color.FromArgb( 176, 23, 31 );
            }
            else if( lowestVisibility < 500 )
            {
                lowestVisibility = Math.Abs( lowestVisibility - ( lowestVisibility % 10 ) );
                visibilityLabel.Text = " " + (int)lowestVisibility + "m";
                visibilityLabel.ForeColor = Color.FromArgb( 176, 23, 31 );
            }
            else if( lowestVisibility > 1000 )
            {
                visibilityLabel.Text = " > 1000m";
                visibilityLabel.ForeColor = SystemColors.ControlText;
            }
            else
            { // Normal rounding above 500
                lowestVisibility = Math.Abs( lowestVisibility - ( lowestVisibility % 10 ) );
                visibilityLabel.Text = " " + (int)lowestVisibility + "m";
                visibilityLabel.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// End runs before the start screen is shown.
        /// </summary>
        private void sim_endSimulation()
        {
            End();
            ShowStartScreen();
        }

        /// <summary>
        /// On resume, the self-pause state is cleared, the feedback label is reset, and the current
        /// time, multiplier and paused flag are broadcast to all clients.
        /// </summary>
        private void timer_onResume( object sender )
        {
            ResumeFromSelfPause();

            routeFeedbackLabel.BackColor = SystemColors.Control;
            routeFeedbackLabel.Text = "";
            SetSimSpeedLabel();

            if( NetworkManagerServer != null )
            {
                NetworkManagerServer.SendToAll( new SimTimePacket( sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused ) );
            }
        }

        private void timer_onPause( object sender )
        {
            SetSimSpeedLabel();
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
            }
        }

        /// <summary>
        /// The broadcast is skipped when the previous multiplier was 0. The packet carries the new
        /// multiplier passed to this handler, not a value read back from the timer.
        /// </summary>
        private void timer_onMultiplierChange( object sender, double multiplier, double previous )
        {
            SetSimSpeedLabel();

            if (NetworkManagerServer != null && previous != 0d)
            {
                NetworkManagerServer.SendToAll(new SimTimePacket(sim.timer.Now, multiplier, sim.timer.Paused));
            }
        }

        private void sim_failureScheduled( DateTime time )
        {
        }

        /// <summary>
        /// Earthing maps to type 0 and possession to type 1; any other work type is added with an
        /// empty label and type 0.
        /// </summary>
        private void sim_workAdded(EngineeringWorkItem sender)
        {
            string label = string.Empty;
            int type = 0;

            if (sender.Type == EngineeringWorkType.Earthing)
            {
                label = Loc.Get(12, "Catenary Earthing");
                type = 0;
            }
            else if (sender.Type == EngineeringWorkType.Possession)
            {
                label = Loc.Get(11, "Track Possession");
                type = 1;
            }
            
            FutureWorks.Add(label, type, sender.StartTime, sender.EndTime, sender.Site.FriendlyName, sender.ID);
        }

        private void sim_greasingAdded( Greasing sender )
        {
        }

        /// <summary>
        /// Progress from the sim's load reaches the wait form only while it exists, which
        /// FinalizeLoading ends by setting wf to null.
        /// </summary>
        private void sim_loadUpdate( double value )
        {
            if( wf != null )
            {
                wf.SetPosition( value );
            }
        }

        /// <summary>
        /// Same colouring and text rule as in FinalizeLoading, applied on each change.
        /// </summary>
        private void salary_salaryChange( int newValue )
        {
            salaryLabel.ForeColor = newValue < 0 ? Color.Red : Color.Black;
            salaryLabel.Text = CURRENCY + newValue;
        }

        /// <summary>
        /// Text always reaches the notebook, but the notebook is brought up only once the briefing
        /// has been shown.
        /// </summary>
        private void hglCommForm_OnSendToNotebook( string text )
        {
            if ( BriefingShown )
            {
                NoteBook.Show();
            }
            NoteBook.Receive( text );
        }

        #endregion

        /// <summary>
        /// Each call opens a new non-modal debug viewer 300 pixels wide.
        /// </summary>
        private void sim_onViewDebug(object sender, string text)
        {
            DebugViewer viewer = new DebugViewer(sender, text);
            viewer.Width = 300;
            viewer.Show();
        }

        /// <summary>
        /// Sets the title from the executable's product name. If file validation fails, it shows an
        /// error and closes the form once OK is pressed. It then caches system data, shows the dev
        /// menu in DevMode and checks beta validity.
        /// </summary>
        private void Main_Load(object sender, EventArgs e)
        {
            // show the name of the simulation in the window title
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Text = versionInfo.ProductName;
            aboutToolStripMenuItem.Text = "About " + versionInfo.ProductName;

            if (!ValidFiles()) {
                if (MessageBox.Show(
                    Loc.Get(2020),
                    "",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                    )
                    == DialogResult.OK)
                {
                    Close();
                }
            }

            CacheSystemData();
            
            if ( DevMode )
            {
                devToolStripMenuItem.Visible = true;
            }

            // If this is a Beta level, we need to see if it is still valid based on time
            CheckBetaValidity();
        }

        /// <summary>
        /// Creates the advertising manager only once. It first makes sure the promos folder exists
        /// under the user directory, then passes it the promoinfo path, product name and current
        /// language, and subscribes to ad availability.
        /// </summary>
        private void EnableAdvertising()
        {
            if (AdvertisingManager == null)
            {
                string promoDir = Path.Combine(GetUserDir(), "promos");
                string promoInfo = Path.Combine(promoDir, "promoinfo");
                CreateDirectory(new DirectoryInfo(promoDir));

                AdvertisingManager = new AdManager(promoInfo, "http://www.promo-host.example/promos/getpromo.php", 
                                                   Application.ProductName, Loc.Language);
                AdvertisingManager.OnAdAvailable += AdvertisingManager_OnAdAvailable;
            }
        }

        /// <summary>
        /// Only raises the PromotionAvailable flag; acting on it is left to other code.
        /// </summary>
        private void AdvertisingManager_OnAdAvailable(AdManager sender)
        {
            PromotionAvailable = true;
        }

        /// <summary>
        /// Starts the URL through Process, so the shell's handler opens it; the Process object is
        /// disposed right after Start returns.
        /// </summary>
        private void OpenWebPage(string URL)
        {
            using (Process page = new Process())
            {
                page.StartInfo.FileName = URL;
                page.Start();
            }
        }
    }
}
