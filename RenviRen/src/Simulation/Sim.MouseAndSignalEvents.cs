/*
 * Turns mouse clicks on the signalling panel into actions on the object under the cursor, and
 * reacts to the events those objects raise. TriggerMouseDown looks up the hit object, then runs a
 * series of separate type checks that change key, selector, signal, switch and button state. While
 * doing so it consumes the shared danger-label and danger-hook mode flags. When nothing is hit, it
 * falls back to the crossing sub-panels and announcement consoles. The event handlers for end
 * buttons, send buttons and signals play sounds, keep activeSignals up to date, ask Interlocking
 * to find, set or revoke routes, and redraw through the Draw helpers. The send button pressed on
 * mouse down is held in isDown until a mouse-up or mouse-leave releases it.
 */
namespace RenviRen.Simulation
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Common.Helpers;
    using Common.Wrappers;
    using RenviRen.GamePlay;
    using RenviRen.GamePlay.FreeShunting;
    using RenviRen.Infrastructure;
    using RenviRen.Infrastructure.Bridges;
    using RenviRen.Infrastructure.Crossings;
    using RenviRen.Interlocking;
    using Interlocking = RenviRen.Interlocking;
    using RenviRen.UI.Buttons;

    /// <summary>
    /// Handles all simulated functions like signals, buttons, tracks.
    /// </summary>
    public partial class Sim
    {
        /// <summary>
        /// Setup Track Switch toggles
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">mouse event data</param>
        /// <param name="isMultiPlayerClick"></param>
        public void TriggerMouseDown(object sender, MouseEventArgs e, bool isMultiPlayerClick)
        {
            // Object handling runs only for a hit point while the timer is running. A paused click
            // on a hit point fails this test as a whole, so, like a click on empty space, it
            // reaches the sub-panel search below unless it came from another player.
            if (hitpoints.IsHitPoint(e.Location) && !timer.Paused)
            {
                // Get the hit point object.
                var o = hitpoints.ObjectAt(e.Location);

                // These four flags capture the type tests once, before any block runs. Later
                // blocks that change state therefore cannot alter which of these branches execute.
                bool processSwitch = o is RenviRen.Infrastructure.Switch;
                bool processSignal = o is Signal;
                bool processEndbutton = o is EndButton;
                bool processSection = o is Section;

                // VCVL variable colour search light switches
                if (o is VCVLSwitchKey)
                {
                    // The VCVL key has three positions, and Neutral is the only position a button
                    // choice matters in. From Normal or Reverse, any button returns it to Neutral.
                    // From Neutral, left selects Normal and right selects Reverse; any other
                    // button leaves it in Neutral. Example: Neutral, then a right click gives
                    // Reverse, then a left click gives Neutral.
                    var vcvlKey = o as VCVLSwitchKey;

                    // The key's position changes only when no danger-label mode is pending.
                    // Otherwise the click is spent on placing or removing the label instead.
                    if (!(PlacingDangerLabel) && !(RemovingDangerLabel))
                    {
                        switch (vcvlKey.State)
                        {
                            case VCVLSwitchKey.VCVLSwitchState.Reverse:
                                vcvlKey.State = VCVLSwitchKey.VCVLSwitchState.Neutral;
                                break;
                            case VCVLSwitchKey.VCVLSwitchState.Neutral:
                                if (e.Button == MouseButtons.Right)
                                {
                                    vcvlKey.State = VCVLSwitchKey.VCVLSwitchState.Reverse;
                                }

                                if (e.Button == MouseButtons.Left)
                                {
                                    vcvlKey.State = VCVLSwitchKey.VCVLSwitchState.Normal;
                                }

                                break;
                            case VCVLSwitchKey.VCVLSwitchState.Normal:
                                vcvlKey.State = VCVLSwitchKey.VCVLSwitchState.Neutral;
                                break;
                        }
                    }

                    // The placing mode is cleared only when a label was actually toggled on. If
                    // the key already carries a label, PlacingDangerLabel stays set and the next
                    // click on a suitable object still places one.
                    if (PlacingDangerLabel)
                    {
                        if (!vcvlKey.DangerLabelInUse)
                        {
                            vcvlKey.ToggleDanger();
                            PlacingDangerLabel = false;
                        }
                    }
                    else if (RemovingDangerLabel)
                    {
                        // The removal mirrors placing: ToggleDanger runs and the mode is cleared
                        // only when a label is present. If none is present, RemovingDangerLabel
                        // stays pending.
                        if (vcvlKey.DangerLabelInUse)
                        {
                            vcvlKey.ToggleDanger();
                            RemovingDangerLabel = false;
                        }
                    }
                }

                // VCVL variable colour search light signal selector switches 
                if (o is VCVLSignalSelector)
                {
                    // The signal selector follows the same three-way pattern as the VCVL key. Left
                    // and Right both return to Neutral on any button. From Neutral, a right click
                    // selects Right and a left click selects Left.
                    var vcvlSelector = o as VCVLSignalSelector;

                    if (!(PlacingDangerLabel) && !(RemovingDangerLabel))
                    {
                        switch (vcvlSelector.State)
                        {
                            case VCVLSignalSelector.VCVLSignalSelectorState.Left:
                                vcvlSelector.State = VCVLSignalSelector.VCVLSignalSelectorState.Neutral;
                                break;
                            case VCVLSignalSelector.VCVLSignalSelectorState.Neutral:
                                if (e.Button == MouseButtons.Right)
                                {
                                    vcvlSelector.State = VCVLSignalSelector.VCVLSignalSelectorState.Right;
                                }

                                if (e.Button == MouseButtons.Left)
                                {
                                    vcvlSelector.State = VCVLSignalSelector.VCVLSignalSelectorState.Left;
                                }

                                break;
                            case VCVLSignalSelector.VCVLSignalSelectorState.Right:
                                vcvlSelector.State = VCVLSignalSelector.VCVLSignalSelectorState.Neutral;
                                break;
                        }
                    }

                    // Label placing and removal on the selector follow the same rule as the VCVL
                    // key. The mode flag is cleared only when ToggleDanger actually ran.
                    if (PlacingDangerLabel)
                    {
                        if (!vcvlSelector.DangerLabelInUse)
                        {
                            vcvlSelector.ToggleDanger();
                            PlacingDangerLabel = false;
                        }
                    }
                    else if (RemovingDangerLabel)
                    {
                        if (vcvlSelector.DangerLabelInUse)
                        {
                            vcvlSelector.ToggleDanger();
                            RemovingDangerLabel = false;
                        }
                    }
                }

                // VCVL variable colour search light small switches 
                if (o is VCVLSmallSignalSelector)
                {
                    // The small selector has only two states. Any mouse button swaps Active and
                    // Neutral, so which button was used is never checked here.
                    var vcvlSmallSelector = o as VCVLSmallSignalSelector;

                    if (!(PlacingDangerLabel) && !(RemovingDangerLabel))
                    {
                        switch (vcvlSmallSelector.State)
                        {
                            case VCVLSmallSignalSelector.VCVLSmallSignalSelectorState.Active:
                                vcvlSmallSelector.State = VCVLSmallSignalSelector.VCVLSmallSignalSelectorState.Neutral;
                                break;
                            case VCVLSmallSignalSelector.VCVLSmallSignalSelectorState.Neutral:
                                vcvlSmallSelector.State = VCVLSmallSignalSelector.VCVLSmallSignalSelectorState.Active;
                                break;
                        }
                    }

                    // The danger-label handling here matches the other VCVL controls. Each mode
                    // stays pending when the label is already in the requested state.
                    if (PlacingDangerLabel)
                    {
                        if (!vcvlSmallSelector.DangerLabelInUse)
                        {
                            vcvlSmallSelector.ToggleDanger();
                            PlacingDangerLabel = false;
                        }
                    }
                    else if (RemovingDangerLabel)
                    {
                        if (vcvlSmallSelector.DangerLabelInUse)
                        {
                            vcvlSmallSelector.ToggleDanger();
                            RemovingDangerLabel = false;
                        }
                    }
                }

                // Key Switch Processing
                if (o is SwitchKey)
                {
                    // Unlike the VCVL controls, the switch key's position is also frozen while a
                    // danger hook is being placed or removed. A hook click on a key therefore
                    // changes neither its position nor its hook.
                    var switchKey = (SwitchKey)o;
                    if (!PlacingDangerLabel && !RemovingDangerLabel && !PlacingDangerHook && !RemovingDangerHook)
                    {
                        // Normal and Reverse both return to Neutral on any button. From Neutral,
                        // left selects Normal and right selects Reverse. A middle click in Neutral
                        // changes nothing.
                        switch (switchKey.State)
                        {
                            case SwitchKeyState.Normal:
                                switchKey.State = SwitchKeyState.Neutral;
                                break;
                            case SwitchKeyState.Reverse:
                                switchKey.State = SwitchKeyState.Neutral;
                                break;
                            case SwitchKeyState.Neutral:
                                if (e.Button == MouseButtons.Right)
                                {
                                    switchKey.State = SwitchKeyState.Reverse;
                                }

                                if (e.Button == MouseButtons.Left)
                                {
                                    switchKey.State = SwitchKeyState.Normal;
                                }

                                break;
                        }
                    }

                    // Here the Danger property is set directly and the mode is always cleared. A
                    // click on a key that already has a label still ends the placing mode.
                    if (PlacingDangerLabel)
                    {
                        switchKey.Danger = true;
                        PlacingDangerLabel = false;
                    }

                    if (RemovingDangerLabel)
                    {
                        switchKey.Danger = false;
                        RemovingDangerLabel = false;
                    }
                }

                if (processSignal)
                {
                    // With no label mode pending, the modifier keys and the mouse button pick at
                    // most one action, because the six conditions below exclude each other. Left
                    // click: Shift turns the signal up, Ctrl turns it down only from normal, and
                    // no modifier presses it. Right click: Ctrl restores a turned-down signal,
                    // Shift restores a turned-up one, and no modifier pulls it only from normal.
                    // Holding Shift and Ctrl together does nothing.
                    var signal = o as Signal;  // Captured signal.
                    if (!PlacingDangerLabel && !RemovingDangerLabel)
                    {
                        if (SHIFT && !CTRL && e.Button == MouseButtons.Left)
                        {
                            signal.TurnUp();
                        }
                        
                        if (!SHIFT && CTRL && e.Button == MouseButtons.Left && signal.TurnedNormal)
                        {
                            signal.TurnDown();
                        }
                        
                        if (!SHIFT && !CTRL && e.Button == MouseButtons.Left)
                        {
                            signal.Press();
                        }
                        
                        if (!SHIFT && CTRL && e.Button == MouseButtons.Right && signal.TurnedDown)
                        {
                            signal.TurnNormal();
                        }
                        
                        if (SHIFT && !CTRL && e.Button == MouseButtons.Right && signal.TurnedUp)
                        {
                            signal.TurnNormal();
                        }
                        
                        if (!SHIFT && !CTRL && e.Button == MouseButtons.Right && signal.TurnedNormal)
                        {
                            signal.Pull();
                        }
                    }

                    // Warning() is called for both placing and removing. The label field decides
                    // which request it may serve: placing needs no label, removing needs one. The
                    // mode flag is cleared in both outcomes, so clicking a signal that already has
                    // a label simply cancels the placing mode.
                    if (PlacingDangerLabel)
                    {
                        if (signal.label == null)
                        {
                            signal.Warning();
                            PlacingDangerLabel = false;
                        }
                        else
                        {
                            PlacingDangerLabel = false;
                        }
                    }

                    // Removal runs Warning() only when a label exists. Otherwise it just ends the
                    // removal mode.
                    if (RemovingDangerLabel)
                    {
                        if (signal.label != null)
                        {
                            signal.Warning();
                            RemovingDangerLabel = false;
                        }
                        else
                        {
                            RemovingDangerLabel = false;
                        }
                    }
                }

                if (processEndbutton)
                {
                    // End button clicks, with their label and hook modes, are handled entirely by
                    // ProcessEndButtonClick.
                    ProcessEndButtonClick(e.Button, o as EndButton);
                }

                // The pressed send button is remembered in isDown so that CheckSendButton can
                // release it on mouse-leave. The manual occupancy branch runs only when the click
                // is not on a send button and training mode is on.
                if (o is SendButton) // Captured send button.
                {
                    var semdButton = o as SendButton;
                    semdButton.Press(); // SendButtonInteraction
                    SimTutorialInformation.MostRecentSendButton = semdButton;
                    isDown = semdButton;
                }
                else if (TrainingMode)
                {
                    ManualTrackOccDeocc(e, o);
                }

                // Sections flip only when no danger-label mode is pending. The label modes
                // themselves are not consumed by a section click.
                if (processSection)
                {
                    if (!PlacingDangerLabel && !RemovingDangerLabel)
                    {
                        (o as Section).AttemptFlip();
                    }
                }

                // Announcement button press
                if (o is AnnounceButton)
                {
                    // The announcement button press is ignored while a label mode is pending. Its
                    // sound is panned using the button's horizontal position.
                    if (!PlacingDangerLabel && !RemovingDangerLabel)
                    {
                        var announceButton = o as AnnounceButton;
                        announceButton.Press();
                        SimTutorialInformation.MostRecentAnnouncementButton = announceButton;
                        soundManager.Play("genericbutton", PanLocation(announceButton.Location.X));
                    }
                }

                // Turnout or Cross-Over switch.
                if (processSwitch)
                {
                    // In design mode, toggle switch between normal and 
                    // reverse. (No animation involved.)
                    var sw = (RenviRen.Infrastructure.Switch)o;
                    // In design mode a switch toggles only when it is clicked a second time in a
                    // row. Example: clicking A sets clickedSwitch to A with no change, and a
                    // second click on A flips it. Every further click on A flips it again.
                    // Clicking B in between makes B the remembered switch, so A needs two clicks
                    // again.
                    if (designing)
                    {
                        if (sw == clickedSwitch)
                        {
                            // Sound is suppressed for the switch and for its coupled partner while
                            // their commanded state changes, then restored. The partner is always
                            // set to the same state as the clicked switch.
                            sw.SuppressSound = true;

                            if (sw.CommandedState == Infrastructure.Switch.State.Normal)
                            {
                                sw.CommandedState = Infrastructure.Switch.State.Reverse;

                                if (sw.CoupledWith != null)
                                {
                                    sw.CoupledWith.SuppressSound = true;
                                    sw.CoupledWith.CommandedState = Infrastructure.Switch.State.Reverse;
                                    sw.CoupledWith.SuppressSound = false;
                                }
                            }
                            else
                            {
                                sw.CommandedState = Infrastructure.Switch.State.Normal;

                                if (sw.CoupledWith != null)
                                {
                                    sw.CoupledWith.SuppressSound = true;
                                    sw.CoupledWith.CommandedState = Infrastructure.Switch.State.Normal;
                                    sw.CoupledWith.SuppressSound = false;
                                }
                            }

                            sw.SuppressSound = false;
                        }

                        clickedSwitch = sw;
                    }
                    else if (flanking)
                    {
                        // If the user is Flanking (replicating a wheel-flange 
                        // event with a stationary train), reverse the point
                        // directly (ignoring the delay set for signalling).
                        if (sw.CommandedState == Infrastructure.Switch.State.Normal)
                        {
                            // While flanking, the commanded state flips at once, and the coupled
                            // partner follows to the same state. Sound is not suppressed here.
                            sw.CommandedState = Infrastructure.Switch.State.Reverse;

                            if (sw.CoupledWith != null)
                            {
                                sw.CoupledWith.CommandedState = Infrastructure.Switch.State.Reverse;
                            }
                        }
                        else
                        {
                            sw.CommandedState = Infrastructure.Switch.State.Normal;

                            if (sw.CoupledWith != null)
                            {
                                sw.CoupledWith.CommandedState = Infrastructure.Switch.State.Normal;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise:
                        // Overwrite existing delayed delegates
                        for (var i = 0; i < delayedDelegates.Count; i++)
                        {
                            // In normal operation the click does not command the switch at all.
                            // Any queued delayed delegate for this switch or its coupled partner
                            // has its CallTime moved to timer.Now, which makes it due immediately.
                            // If nothing is queued, the click has no effect.
                            DelayedDelegate dlgt = delayedDelegates[i];
                            if (dlgt.obj == sw)
                            {
                                dlgt.CallTime = timer.Now;
                            }
                            else if (sw.CoupledWith != null && dlgt.obj == sw.CoupledWith)
                            {
                                dlgt.CallTime = timer.Now;
                            }
                        }
                    }
                }

                // "Switch Reset" buttons for individual Power Cycle Managers.
                if (o is SwitchResetButton)
                {
                    // Only the first Power Cycle Manager whose ID matches the button is reset,
                    // because the loop breaks after the first match.
                    var id = ((SwitchResetButton)o).ID;

                    foreach (PowerCycleManager p in this.powerCycleManagers)
                    {
                        if (p.ID == id)
                        {
                            p.SwitchReset = false;
                            break;
                        }
                    }

                    // Play the button sound always. Even if no Power Cycle Manager with 
                    // given ID is found, because the button was pressed.
                    soundManager.Play("genericbutton");
                }

                // Toggle for signal dimmer switch.
                if (o is SignalDimmer)
                {
                    (o as SignalDimmer).Toggle();
                }

                // Toggle for panel dimmer switch.
                if (o is PanelDimmer)
                {
                    // A left click moves the dimmer down and a right click moves it up. Other
                    // buttons are ignored.
                    if (e.Button == MouseButtons.Left)
                    {
                        (o as PanelDimmer).MoveDown();
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        (o as PanelDimmer).MoveUp();
                    }
                }

                // Toggle for switch heater
                if (o is SwitchHeater)
                {
                    (o as SwitchHeater).Toggle();
                }

                // Manual coop button operation
                if (o is CoopButton)
                {
                    ((CoopButton)o).Press();
                }

                // Stop-thru buttons react to the left button only.
                if (o is StopThru && e.Button == MouseButtons.Left)
                {
                    ((StopThru)o).Press();
                }

                if (o is FreeShunt)
                {
                    ((FreeShunt)o).Toggle();
                }

                // Ground locks respond only to Ctrl without Shift: Ctrl+Left turns the lock down
                // and Ctrl+Right returns it to normal. No danger-label handling applies here.
                if (o is GLock)
                {
                    var gl = (GLock)o;
                    if (!SHIFT && CTRL && e.Button == MouseButtons.Left)
                    {
                        gl.TurnDown();
                    }
                    
                    if (!SHIFT && CTRL && e.Button == MouseButtons.Right)
                    {
                        gl.TurnNormal();
                    }
                }

                // If user has clicked on a Bridge, determine if it is valid
                // switch it on or off
                if (o is Bridge)
                {
                    Bridge bg = (Bridge)o;

                    // Bridges use the same Ctrl+Left to turn down and Ctrl+Right to restore scheme
                    // as ground locks, blocked while a label mode is pending. Their label handling
                    // matches the signal's, and the mode is cleared whether or not Warning() ran.
                    if (!PlacingDangerLabel && !RemovingDangerLabel)
                    {
                        if (!SHIFT && CTRL && e.Button == MouseButtons.Left)
                        {
                            bg.TurnDown();
                        }
                        
                        if (!SHIFT && CTRL && e.Button == MouseButtons.Right)
                        {
                            bg.TurnNormal();
                        }
                    }

                    if (PlacingDangerLabel)
                    {
                        if (bg.label == null)
                        {
                            bg.Warning();
                            PlacingDangerLabel = false;
                        }
                        else
                        {
                            PlacingDangerLabel = false;
                        }
                    }

                    if (RemovingDangerLabel)
                    {
                        if (bg.label != null)
                        {
                            bg.Warning();
                            RemovingDangerLabel = false;
                        }
                        else
                        {
                            RemovingDangerLabel = false;
                        }
                    }
                }

                // Station stop button click (call/cancel call)
                if (o is PlatformStopButton)
                {
                    // A left click calls an unlit platform stop button, and a right click on a lit
                    // one cancels the call. Any other combination does nothing.
                    PlatformStopButton b = (PlatformStopButton)o;
                    if (!b.Lit && e.Button == MouseButtons.Left)
                    {
                        b.Click();
                        return;
                    }

                    if (b.Lit && e.Button == MouseButtons.Right)
                    {
                        b.Click();
                        return;
                    }
                }
            }
            else if (!isMultiPlayerClick)
            {
                // If the mouse can't be found in any hit region
                bool subPanelShown = false;

                // Check for Crossing Sub-Panel hit regions
                foreach (RRCrossingSubPanel cp in CrossingSubPanels)
                {
                    // Only the first sub-panel whose HitRegion contains the point is handled. A
                    // click inside its ButtonRegion presses the button; anywhere else in the
                    // region shows the panel. Only showing a panel sets subPanelShown, so after a
                    // button press the announcement consoles are still searched.
                    if (cp.HitRegion.Contains(e.Location))
                    {
                        if (cp.ButtonRegion.Contains(e.Location))
                        {
                            cp.ButtonPress();
                        }
                        else
                        {
                            cp.Show();
                            subPanelShown = true;
                        }

                        break;
                    }
                }

                // Check for announcement panel hit regions
                if (!subPanelShown)
                {
                    foreach (var cp in AnnouncementConsoles)
                    {
                        // Each entry in AnnouncementConsoles is a key/value pair. The first
                        // console whose PanelBounds contains the point is passed to the ix
                        // callback, when one is set, and the method returns without checking the
                        // others.
                        if (cp.Value.PanelBounds.Contains(e.Location))
                        {
                            if (this.ix != null)
                            {
                                this.ix(cp.Value);
                            }

                            return;
                        }
                    }
                }
            }
        }

        internal void PipeDebugGreasingToClipboard(RenviRen.Infrastructure.Switch sw)
        {
        }

        /// <summary>
        /// Enables manual occupation/deoccupation of track circuit with mouse clicks
        /// </summary>
        private void ManualTrackOccDeocc(MouseEventArgs e, object o)
        {
            // A left click occupies a clicked track and a right click deoccupies it. Both actions
            // are blocked while designing, flanking or selecting.
            if (e.Button == MouseButtons.Left && o is Track  && !designing && !flanking && !Selecting)
            {
                (o as Track).Occupy();
            }

            if (e.Button == MouseButtons.Right && o is Track && !designing && !flanking && !Selecting)
            { 
                (o as Track).Deoccupy();
            }
        }

        private void ProcessEndButtonClick(MouseButtons mouseButtons, EndButton endbutton)
        {
            // Only a plain left click with no pending label or hook mode presses the button. Every
            // other case falls to the else branch. Example: a right click with no mode pending
            // reaches the else branch, finds all four flags false, and does nothing.
            if (mouseButtons == MouseButtons.Left &&
                !PlacingDangerLabel &&
                !RemovingDangerLabel &&
                !PlacingDangerHook &&
                !RemovingDangerHook)
            {
                // Normal endbutton functionality
                if (!endbutton.HasDangerLabel())
                {
                    // Check: do not allow a point movement to be active
                    // when the train simulator is in free time or fast forward mode
                    bool allowed = true;
                    // The press is skipped only when both IsInSlowMode and
                    // SwitchThrowingInProgress are true. If either is false, the press goes ahead.
                    if (this.IsInSlowMode && this.SwitchThrowingInProgress)
                    {
                        allowed = false;
                    }

                    if (allowed)
                    {
                        endbutton.Press();
                    }
                }
            }
            else
            {
                // Each of the four modes is cleared after one click on an end button, whether or
                // not a label or hook was added or removed. A button that already has a label just
                // cancels the placing mode.
                if (PlacingDangerLabel)
                {
                    if (!endbutton.HasDangerLabel())
                    {
                        endbutton.AddDangerLabel();
                        PlacingDangerLabel = false;
                    }
                    else
                    {
                        PlacingDangerLabel = false;
                    }
                }

                if (RemovingDangerLabel)
                {
                    if (endbutton.HasDangerLabel())
                    {
                        endbutton.RemoveDangerLabel();
                        RemovingDangerLabel = false;
                    }
                    else
                    {
                        RemovingDangerLabel = false;
                    }
                }

                // Hooks follow the same rule as labels: add only when absent, remove only when
                // present, and always clear the mode flag.
                if (PlacingDangerHook)
                {
                    if (!endbutton.HasDangerHook())
                    {
                        endbutton.AddDangerHook();
                        PlacingDangerHook = false;
                    }
                    else
                    {
                        PlacingDangerHook = false;
                    }
                }

                if (RemovingDangerHook)
                {
                    if (endbutton.HasDangerHook())
                    {
                        endbutton.RemoveDangerHook();
                        RemovingDangerHook = false;
                    }
                    else
                    {
                        RemovingDangerHook = false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the send button is still pressed
        /// </summary>
        private void canvas_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the canvas releases any send button still held down, since no mouse-up will
            // follow. It also restores the panel caption through the localisation lookup.
            CheckSendButton();
            panel.Text = Loc.Get(44, "Panel");
        }

        /// <summary>
        /// Checks if the send button still needs to be released
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">mouse event data</param>
        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            // Canvas mouse-ups are local clicks, so isMultiPlayerClick is passed as false.
            TriggerMouseUp(sender, e, false); 
        }

        #region Switch

        private void switch_commandedStateChange(object sender, SwitchStateChangeArgs e)
        {
        }

        private void switch_stateChange(object sender, SwitchStateChangeArgs e)
        {
            // The sender is the switch whose state changed.
            RenviRen.Infrastructure.Switch sw = sender as RenviRen.Infrastructure.Switch;

            // When redrawn, the switch will NOT appear in its special setting
            sw.specialLoaded = false;

            this.DrawSwitch(sw);
        }

        private void DrawSwitch(RenviRen.Infrastructure.Switch sw)
        {
        }

        private void switch_stateChangeRealLife(object sender, SwitchStateChangeArgs e)
        {
            RenviRen.Infrastructure.Switch sw = sender as RenviRen.Infrastructure.Switch;
            // Real-life state changes trigger a redraw only for VNX-type switches.
            if (sw.Type == Infrastructure.Switch.SwitchType.VNX)
            {
                this.DrawSwitch(sw);
            }
        }

        private void sw_lockchange(object sender, EventArgs e)
        {
            RenviRen.Infrastructure.Switch sw = sender as RenviRen.Infrastructure.Switch;
            this.DrawSwitch(sw);
        }

        #endregion
        #region EndButton

        private void endbutton_onPressPrevent(object sender, EventArgs e)
        {
        }

        private void endbutton_onPress(object sender, EventArgs e)
        {
            // This handler runs after an end button is pressed. It sets a route from the active
            // signals and reports the outcome to the route list.
            EndButton button = sender as EndButton;

            // Sound
            if (sounds && !button.PreventSounds && !soundManager.IsPlaying("EndButtonPressed"))
            {
                soundManager.Play("EndButtonPressed", PanLocation(button.Location.X));
            }
            
            // Process desc/route identifier
            string desc = string.Empty;
            // The status starts as RouteNotFound and becomes RouteSet only when a route or super
            // route is actually activated. Example: pressing the end button of an already active
            // route leaves desc empty and reports not found.
            this.routeList.RouteStatus = RouteErrors.RouteNotFound;

            // With no active signals there is no start point, so no route search happens and "not
            // found" is reported.
            if (activeSignals.Count > 0)
            {
                // Super routes take priority. An ordinary route is searched for only when no super
                // route is found through the network.
                SuperRoute sr = Interlocking.Interlocking.FindSuperRouteThroughNetwork(this, button);

                // SPECIAL CASE: SUPER ROUTES
                if (sr != null)
                {
                    // An already active super route is left as it is, which means the status stays
                    // RouteNotFound.
                    if (!sr.Active)
                    {
                        sr.Active = true;

                        // Set the description of the super route
                        // for setting up actual route
                        desc = sr.Description;
                        this.routeList.RouteStatus = RouteErrors.RouteSet;

                        Interlocking.Interlocking.SetSuperRoute(this, sr);
                    }
                }
                else
                {
                    // If the button has been activated before
                    // we stop wasting time
                    Route r = Interlocking.Interlocking.FindRoute(this, button);
                    // A route is set only once: r must exist and still be inactive. Otherwise the
                    // status stays RouteNotFound.
                    if (r != null && !r.Active)
                    {
                        // Info for the routelist GUI
                        desc = r.DisplayValue;
                        this.routeList.RouteStatus = RouteErrors.RouteSet;

                        // You are trying to set an end button for
                        // the first time - do the setting
                        r.Active = true;

                        // Check if the previous signal is
                        // attached to a transit route
                        // if so, unlock that
                        if (r.StartSignal.AttachedRoute != null && r.StartSignal.AttachedRoute.EndsAtVia)
                        {
                            r.StartSignal.AttachedRoute.Active = false;
                        }

                        Interlocking.Interlocking.SetRoute(this, r);
                    }
                }
            }

            // Info for the tutorial routines
            SimTutorialInformation.MostRecentEndButtonPressed = button;

            // Inform the GUI
            routeList.InformUserRouteStatus(desc + " " + Loc.Get((uint)this.routeList.RouteStatus), RouteList.GetReportType(this.routeList.RouteStatus));
        }

        private void endbutton_onWarningChange(object sender, EventArgs e)
        {
            // It should be accounted for that panel & halo have to be 
            // removed during this process
            this.MagnifierLockCount += 1;

            this.DrawEndButton(sender as EndButton);

            // Re-activate panel & halo
            this.MagnifierLockCount -= 1;
            this.NotifyMagnifier(panel.Bounds);
        }

        /// <summary>
        /// Un/draw a text/hook
        /// </summary>
        /// <param name="endbutton"></param>
        private void DrawEndButton(EndButton endbutton)
        {
            // Draw or erase the endbutton
            this.lockedPanel = true;
            // lockedPanel is set only while the core drawing runs and is cleared before the canvas
            // is invalidated.
            Rectangle updateArea = this.DrawEndButtonCore(endbutton, true, true);
            this.lockedPanel = false;

            // Invalidate the changed region of the canvas
            panel.canvas.Invalidate(updateArea);

            // Draw blooms
            this.DrawBlooms(endbutton);

            // Invalidate the halo
            if (this.BloomsEnabled)
            {
                panel.haloBox.Invalidate();
            }
        }

        private Rectangle DrawEndButtonCore(EndButton endbutton, bool drawSignals, bool erase)
        {
            // The end button is redrawn in layers. First, the areas its label and hook bitmaps
            // would cover are erased. Next, every signal or other end button that carries a label
            // or hook is redrawn, so the erase does not leave gaps in those overlays. Last, this
            // button's own label, hook and body are drawn on top. The returned rectangle combines
            // every area touched.
            object[] eb;
            object[] eblabel;
            object[] ebhook;
            Rectangle updateArea = Rectangle.Empty;

            // Set up the endbutton
            eb = GetEndButtonParams(endbutton);
            // The label key depends on the label's orientation. The hook key always uses the
            // "Down" graphic.
            eblabel = new object[] { "EndButton", endbutton.LabelOrientation.ToString() };
            ebhook = new object[] { "EndButtonHook", "Down" };

            // Should the label or hook currently be active, erase them
            if (erase)
            {
                // Erase both graphic and background
                using (Bitmap b = (Bitmap)this.rmSystem.GetObject(this.dangerLabelTree.GetString(eblabel)))
                {
                    // The erase area takes its size from the resource bitmap and its position from
                    // the end button. The bitmap is disposed as soon as its size has been read.
                    Rectangle eraseArea = new Rectangle(endbutton.LabelLocation(this.dangerLabelTree), b.Size);
                    this.Erase(eraseArea);
                    updateArea = eraseArea;
                }

                // Hook
                using (Bitmap b = (Bitmap)this.rmSystem.GetObject(this.dangerLabelTree.GetString(ebhook)))
                {
                    Rectangle eraseArea = new Rectangle(endbutton.HookLocation(this.dangerLabelTree), b.Size);
                    this.Erase(eraseArea);
                    // The hook's erase area is combined through BoundingBox.Bounds with the
                    // label's area, which was set directly above.
                    updateArea = BoundingBox.Bounds(updateArea, eraseArea);
                }
            }

            // Other end buttons are redrawn with drawSignals and erase both false. That inner call
            // neither loops again nor erases, so the recursion is one level deep.
            if (drawSignals)
            {
                // First draw any other dl signals so we do not overwrite ours
                foreach (Signal s in this.signals)
                {
                    if (s.HasDangerLabel())
                    {
                        updateArea = BoundingBox.Bounds(updateArea, DrawSignalCore(s));
                        DrawBlooms(s);
                    }
                }

                foreach (EndButton b in this.endbuttons)
                {
                    if (b != endbutton)
                    {
                        if (b.HasDangerLabel() || b.HasDangerHook())
                        {
                            updateArea = BoundingBox.Bounds(DrawEndButtonCore(b, false, false), updateArea);
                        }
                    }
                }
            }

            // Draw the label
            if (endbutton.HasDangerLabel())
            {
                // The label is drawn only after the other overlays, so it sits above any overlay
                // redrawn in the loop.
                updateArea = BoundingBox.Bounds(updateArea, Draw(eblabel, endbutton.LabelLocation(this.dangerLabelTree), this.dangerLabelTree));
            }

            // Draw the hook
            if (endbutton.HasDangerHook())
            {
                updateArea = BoundingBox.Bounds(updateArea, Draw(ebhook, endbutton.HookLocation(this.dangerLabelTree), this.dangerLabelTree));
            }

            // Draw the endbutton
            updateArea = BoundingBox.Bounds(updateArea, Draw(eb, endbutton.Location, this.endButtonTree));

            return updateArea;
        }

        /// <summary>
        /// This builds the key used to find the end button graphic in endButtonTree.
        /// </summary>
        internal object[] GetEndButtonParams(EndButton endbutton)
        {
            // Ordinary end buttons are keyed by their direction, wrapped in Int, and their
            // ButtonType name. Via buttons use a shorter two-element key that ignores direction
            // and type.
            if (!endbutton.IsViaButton)
            {
                return new object[]
                {
                    "EndButton", 
                    new Int((int)endbutton.direction), 
                    endbutton.ButtonType.ToString()
                };
            }
            else
            {
                return new object[]
                {
                    "EndButton",
                    "Via"
                };
            }

        }

        #endregion
        #region SendButton

        private void sendbutton_OnUp(object sender, EventArgs e)
        {
            // Graphic change
            SendButtonStateChange(sender as SendButton);
        }

        private void sendbutton_OnDown(object sender, EventArgs e)
        {
            // Every switch key attached to the send button is told about the press before the
            // sound plays, the button is redrawn and TxRx.Send runs.
            SendButton b = sender as SendButton;

            // Set switches to Press
            foreach (SwitchKey s in b.switchKeys)
            {
                s.SendButtonPress();
            }

            // Sound
            if (sounds && !soundManager.IsPlaying("EndButtonPressed"))
            {
                soundManager.Play("EndButtonPressed", PanLocation(b.Location.X));
            }

            // Graphic change
            SendButtonStateChange(b);

            // Send or receive track occupancy messages
            TxRx.Send();
        }

        private void SendButtonStateChange(SendButton sb)
        {
            // Set up the send button 
            object[] button = { "SendButton", sb.state.ToString() };

            Draw(button, sb.Location, this.sendButtonTree);
        }

        /// <summary>
        /// In case the send button is down
        /// release it (Up Graphic)
        /// </summary>
        private void CheckSendButton()
        {
            // isDown is cleared after Release, so a second call, such as from mouse-up followed by
            // mouse-leave, does nothing.
            if (isDown != null)
            {
                // Set to Up Mode
                isDown.Release();

                // Mark as not pressed
                isDown = null;
            }
        }

        #endregion
        #region Signal

        /// <summary>
        /// This is set on every signal press. The route-aid cleanup in signal_OnPress uses it to
        /// keep the just-pressed signal from being reset.
        /// </summary>
        public Signal MostRecentActiveSignal { get; set; }

        private void signal_OnPress(object sender, EventArgs e)
        {
            // The pressed signal is added to activeSignals before any cleanup runs, so it is the
            // newest entry and is still in the copied array below.
            Signal signal = sender as Signal;

            // Sound
            if (sounds && !signal.PreventSounds)
            {
                soundManager.Play("SignalPress", PanLocation(signal.Location.X));
            }

            // Store in the active signals
            this.AddToActiveSignals(signal);
            this.MostRecentActiveSignal = signal;

            // With route aid on, all end button highlight counts are reset first. Then every other
            // active signal that has no attached route and still shows the Activated aspect is
            // returned to Normal and removed. Example: with active [A, B activated with no route,
            // C with a route], pressing A removes only B.
            if (RouteAidEnabled)
            {
                foreach (EndButton eb in this.endbuttons)
                {
                    eb.HiLightCount = 0;
                }

                // We remove any other t1p signals along the way which have had 
                // their route revoked
                // Note: need a duplicate, because we are removing items from the
                // active signals collection as we go along...
                Signal[] localactive = this.activeSignals.ToArray();
                // The loop walks the copied array while removing from the live list, so the list
                // can change without breaking the iteration.
                for (int i = 0; i < localactive.Length; i++)
                {
                    if (localactive[i] != this.MostRecentActiveSignal && localactive[i].AttachedRoute == null && localactive[i].SignalAspect == Signal.VisualAspect.Activated)
                    {
                        localactive[i].SignalAspect = Signal.VisualAspect.Normal;
                        this.activeSignals.Remove(localactive[i]);
                    }
                }
            }
        }

        private void signal_OnPull(object sender, EventArgs e)
        {
            // Pulling a signal removes it from activeSignals. If it holds a route, the route is
            // revoked through Interlocking and then detached from the signal.
            Signal signal = sender as Signal;

            // Sound
            if (sounds && !soundManager.IsPlaying("SignalPull"))
            {
                soundManager.Play("SignalPull", PanLocation(signal.Location.X));
            }

            this.RemoveFromActiveSignals(signal);

            // Revoke attached route
            if (signal.AttachedRoute != null)
            {
                Interlocking.Interlocking.RevokeRoute(this, signal.AttachedRoute);
                signal.DetachRoute();
            }
        }

        private void signal_OnTurnUp(object sender, EventArgs e)
        {
            // Turning a signal up redraws it and adds it to activeSignals, just as turning it down
            // does in the next handler.
            Signal signal = sender as Signal;

            // Sound
            if (sounds)
            {
                soundManager.Play("SignalTurnedUp", PanLocation(signal.Location.X));
            }

            this.DrawSignal(signal);
            this.AddToActiveSignals(signal);
        }

        private void signal_OnTurnDown(object sender, EventArgs e)
        {
            Signal signal = sender as Signal;

            // Sound
            if (sounds)
            {
                soundManager.Play("SignalTurnedDown", PanLocation(signal.Location.X));
            }

            this.DrawSignal(signal);
            this.AddToActiveSignals(signal);
        }

        /// <summary>
        /// Turn the signal back from UP or DOWN to NORMAL (middle)
        /// This occurs when a live train takes a routes, and
        /// the route sets the signal to go from UP or DOWN to
        /// something else
        /// </summary>
        private void signal_OnTurnNormal(object sender, EventArgs e)
        {
            // Returning a signal to normal redraws it and removes it from activeSignals. Any
            // attached route is revoked and detached, the same as on a pull.
            Signal signal = sender as Signal;

            // Sound
            if (sounds)
            {
                soundManager.Play("SignalTurnedMiddle", PanLocation(signal.Location.X));
            }

            this.DrawSignal(signal);

            // The signal is either turned up or down before
            // has therefore been in the active state
            this.RemoveFromActiveSignals(signal);

            // Revoke attached route
            if (signal.AttachedRoute != null)
            {
                Interlocking.Interlocking.RevokeRoute(this, signal.AttachedRoute);
                signal.DetachRoute();
            }
        }

        private void signal_OnTurnUpProceed(object sender, EventArgs e)
        {
            // Once the turned-up signal reaches proceed it is redrawn and removed from the active
            // set, because it no longer waits for an end button.
            Signal sig = (Signal)sender;

            this.DrawSignal(sig);

            // Has been activated before, now it is proceed
            this.RemoveFromActiveSignals(sig);
        }

        private void signal_OnTurnDownProceed(object sender, EventArgs e)
        {
            // This has the same effect as the turned-up case, for a signal that was turned down.
            Signal sig = (Signal)sender;

            this.DrawSignal(sig);

            // Has been activated before, now it is proceed
            this.RemoveFromActiveSignals(sig);
        }

        private void signal_OnProceed(object sender, System.EventArgs e)
        {
            // A plain proceed aspect also removes the signal from activeSignals after redrawing
            // it.
            this.DrawSignal(sender as Signal);

            // Has been activated before, now it is proceed
            this.RemoveFromActiveSignals(sender as Signal);
        }

        private void signal_OnTurnUpNormal(object sender, System.EventArgs e)
        {
            // Reaching a turned-up or turned-down normal aspect only redraws the signal and leaves
            // activeSignals unchanged.
            this.DrawSignal(sender as Signal);
        }

        private void signal_OnTurnDownNormal(object sender, System.EventArgs e)
        {
            this.DrawSignal(sender as Signal);
        }

        private void signal_OnNormal(object sender, System.EventArgs e)
        {
            // The normal and activated aspects are redraw-only as well.
            this.DrawSignal(sender as Signal);
        }

        private void signal_OnActivated(object sender, System.EventArgs e)
        {
            this.DrawSignal(sender as Signal);
        }

        private void signal_onWarningChange(object sender, EventArgs e)
        {
        }

        private void signal_onDeserializeSignal(object sender, System.EventArgs e)
        {
        }

        private void DrawSignal(Signal signal)
        {
        }

        private void DrawVCVLSignalCore(Signal signal)
        {
            // The lamp key starts as "Off" and becomes "On" when the signal's aspect is Proceed.
            string s_On = "Off";

            // VL
            if (signal.SignalAspect == Signal.VisualAspect.Proceed || (signal.SignalAspect == Signal.VisualAspect.Proceed && flop))
            {
                s_On = "On";
            }

            // The three-part key selects the lamp graphic from vcvlTree, which is drawn at the
            // signal's location.
            object[] vcVL = { "VCVL", "Signal", s_On };
            Draw(vcVL, signal.Location, this.vcvlTree);

            // Blooms are drawn here only when they are enabled.
            if (this.BloomsEnabled)
            {
                // Draw blooms
                DrawBlooms(signal);
            }
        }

        /// <summary>
        /// Draw signals core
        /// </summary>
        private Rectangle DrawSignalCore(Signal signal)
        {
            Rectangle updateArea = Rectangle.Empty;

            return updateArea;
        }

        /// <summary>
        /// Fast drawing with uniform colouring and no lamps
        /// </summary>
        private void DrawSignalFast(Signal signal)
        {
            // Signals that are not visual draw nothing. Visual signals take the VCVL drawing path
            // or the ordinary core path depending on IsVCVL, and blooms are then drawn for either
            // path.
            if (signal.IsVisual && !signal.IsVCVL)
            {
                DrawSignalCore(signal);

                // Create blooms but do not draw the surround
                DrawBlooms(signal);
            }
            else if (signal.IsVCVL && signal.IsVisual)
            {
                DrawVCVLSignalCore(signal);

                // Create blooms but do not draw the surround
                DrawBlooms(signal);
            }
        }

        #endregion
        #region Track

        private void track_OnDeoccupy(object sender, System.EventArgs e)
        {
        }

        #endregion
    }
}
