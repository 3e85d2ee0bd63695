using System;
using System.Collections.Generic;
using System.Drawing;
using Common.Helpers;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Bridges;
using RenviRen.Infrastructure.Crossings;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles;

namespace RenviRen
{
	namespace Simulation
	{
		#region signal rendering and updates

		public partial class Sim
		{
            #region other events

            /// <summary>
            /// The bell sounds only when the occupied track has a spawn point bell, its section
            /// toward the spawn side exists, and that section's DirectionFlag equals the spawn
            /// direction. In a VCVL section, a proceeding end signal on the spawn side silences the
            /// bell.
            /// </summary>
            private void track_OnOccupy(object sender, EventArgs e)
            {
                Track track = sender as Track;
                if (track.HasSpawnPointBell == true)
                {
                    // The spawn direction is converted by Consist.Sig2Veh before the section
                    // lookup; the result may be null, which the next check handles by skipping the
                    // bell entirely.
                    Section section = track.Section(Consist.Sig2Veh(track.SpawnDirection));
                    var sectionProceedable = true;
                    if (section != null && section.DirectionFlag == track.SpawnDirection)
                    {
                        if (section.IsVCVLSection)
                        {
                            // With a Left spawn the left end track's LeftSignal is checked,
                            // otherwise the right end's RightSignal; a missing signal counts as
                            // not proceeding and leaves the bell enabled.
                            if (track.SpawnDirection == Direction.Left)
                            {
                                if (section.Left.LeftSignal != null && section.Left.LeftSignal.IsProceed)
                                {
                                    sectionProceedable = false;
                                }
                            }
                            else
                            {
                                if (section.Right.RightSignal != null && section.Right.RightSignal.IsProceed)
                                {
                                    sectionProceedable = false;
                                }
                            }
                        }

                        if (sectionProceedable == true)
                        {
                            // The bell is panned toward the left end track when its X is positive,
                            // otherwise toward the right end; e.g. Left at X=0 and Right at X=250
                            // pans by 250. When neither end has a positive X, the bell plays
                            // without a pan.
                            Track bellTrack =  null;
                            if (section.Left != null && section.Left.Location.X > 0)
                            {
                                bellTrack = section.Left;
                            }
                            else if (section.Right != null && section.Right.Location.X > 0)
                            {
                                bellTrack = section.Right;
                            }

                            if (bellTrack != null && bellTrack.Location.X > 0)
                            {
                                soundManager.Play("bell", PanLocation(bellTrack.Location.X));
                            }
                            else
                            {
                                soundManager.Play("bell");
                            }
                        }
                    }
                }
            }
            #endregion

            private void SharedLightOccChange(SharedLight sender, Track track)
            {
            }


            private void section_onSectionDirectionLeftChange(object sender, EventArgs e)
            {
            }

            private void section_onSectionDirectionRightChange(object sender, EventArgs e)
            {
            }

            private void section_onSectionEndTracksOccChange(Section section, Track track)
            {
            }

            private void section_onSectionDeoccupy(object sender, EventArgs e)
            {
            }

            private void section_onSectionOccupy(object sender, EventArgs e)
            {
            }

            /// <summary>
            /// The same image parameters are drawn at the primary track light location and at its
            /// mirror, each only when that location is Valid(), and blooms are redrawn after each
            /// draw so the glow sits over the new sprite.
            /// </summary>
            private void DrawSectionOccLights(Section section, params object[] @params)
            {
                if (section.TrackLightLocation.Valid())
                {
                    DrawWithErase(@params, section.TrackLightLocation, trackTree);
                    DrawBlooms(section);
                }

                if (section.TrackLightMirror.Valid())
                {
                    DrawWithErase(@params, section.TrackLightMirror, trackTree);
                    DrawBlooms(section);
                }
            }

            private void section_onMasterButtonChange(object sender, EventArgs e)
            {
            }

            private void section_onMasterSound(object sender, EventArgs e)
            {
            }


            /// <summary>
            /// The left section light is red when the section's DirectionFlag points Right, or when
            /// a full-block-checked VCVL section set to Left is occupied, or whenever
            /// MustHangOnVCVLSelector is true; otherwise it is Off. Example: DirectionFlag Left,
            /// FullBlockCheck true, VCVL and occupied gives red; the same section unoccupied gives
            /// Off.
            /// </summary>
            private void DrawSectionLightLeft(Section section)
            {
                if (section.DirectionFlag == Direction.Right)
                {
                    DrawWithErase(new[] { "SectionLight", "Red" }, section.LeftLightLocation, sectionLightTree);
                }
                else if ((section.FullBlockCheck && section.IsVCVLSection && section.DirectionFlag == Direction.Left && section.IsSectionOccupied) || (section.MustHangOnVCVLSelector == true))
                {
                    DrawWithErase(new[] { "SectionLight", "Red" }, section.LeftLightLocation, sectionLightTree);
                }
                else
                {
                    DrawWithErase(new[] { "SectionLight", "Off" }, section.LeftLightLocation, sectionLightTree);
                }
               
                DrawBlooms(section);
            }

            /// <summary>
            /// Mirror of DrawSectionLightLeft: red when the direction flag points Left, or for an
            /// occupied full-block-checked VCVL section set to Right, or when
            /// MustHangOnVCVLSelector is true; Off otherwise.
            /// </summary>
            private void DrawSectionLightRight(Section section)
            {
                if (section.DirectionFlag == Direction.Left)
                {
                    DrawWithErase(new[] { "SectionLight", "Red" }, section.RightLightLocation, sectionLightTree);
                    DrawBlooms(section);
                }
                else if ((section.FullBlockCheck && section.IsVCVLSection && section.DirectionFlag == Direction.Right && section.IsSectionOccupied) || (section.MustHangOnVCVLSelector == true))
                {
                    DrawWithErase(new[] { "SectionLight", "Red" }, section.RightLightLocation, sectionLightTree);
                }
                else
                {
                    DrawWithErase(new[] { "SectionLight", "Off" }, section.RightLightLocation, sectionLightTree);
                }
                
                DrawBlooms(section);
            }
            
            #region vpc, userbuttons

            #region sk

            /// <summary>
            /// Each switch key position handler plays a sound only when the key is not Silent,
            /// choosing the clip by appending StateInNeutralTerms to "SwitchKey" and panning by the
            /// key's X, then redraws the vertical knob with the position name and the key's
            /// DangerString.
            /// </summary>
            private void sk_vcvlSwitchKeyReverse(VCVLSwitchKey sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                DrawWithErase(new object[] { "VCVL", "Knob", "Vertical", "Reverse", sender.DangerString }, sender.Location, vcvlTree);
            }
            private void sk_vcvlSwitchKeyNormal(VCVLSwitchKey sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                DrawWithErase(new object[] { "VCVL", "Knob", "Vertical", "Normal", sender.DangerString }, sender.Location, vcvlTree);
            }
            private void sk_vcvlSwitchKeyNeutral(VCVLSwitchKey sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                DrawWithErase(new object[] { "VCVL", "Knob", "Vertical", "Neutral", sender.DangerString }, sender.Location, vcvlTree);
            }
            /// <summary>
            /// Redraws the knob at its current State with the new DangerString and no sound, so the
            /// danger marking follows the key without a position change.
            /// </summary>
            private void sk_vcvlSwitchKeyDangerChange(VCVLSwitchKey sender)
            {
                DrawWithErase(new object[] { "VCVL", "Knob", "Vertical", sender.State.ToString(), sender.DangerString }, sender.Location, vcvlTree);
            }
            #endregion
            #region ss
            /// <summary>
            /// Turning right redraws the horizontal knob and then tries to set a route from
            /// RightSignals.
            /// </summary>
            private void ss_vcvlSignalSelectorToRight(VCVLSignalSelector sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                DrawWithErase(new object[] { "VCVL", "Knob", "Horizontal", "Right", sender.DangerString }, sender.Location, vcvlTree);
                ProcessVCVLRouteSet(sender, sender.RightSignals);
            }
            private void ss_vcvlSignalSelectorDangerChange(VCVLSignalSelector sender)
            {
                DrawWithErase(new object[] { "VCVL", "Knob", "Horizontal", sender.State.ToString(), sender.DangerString }, sender.Location, vcvlTree);
            }
            /// <summary>
            /// Walks the list in order and acts only on the first signal for which FindVCVLRoute
            /// returns a route, then stops, so at most one route is set per turn; if no signal has
            /// one, nothing changes. The signal goes into the active signals before SetRoute is
            /// called. When the route has an automatic block section, selector and section are
            /// linked both ways so the neutral handler can release it later.
            /// </summary>
            private void ProcessVCVLRouteSet(VCVLSelector selector, List<Signal> list)
            {
                foreach (Signal s in list)
                {
                    Interlocking.Route signalRoute = routeList.FindVCVLRoute(s);
                    if (signalRoute != null)
                    {
                        // A route without an automatic block section whose last track is already
                        // occupied shows TurnedDownActivated; every other case, including any
                        // route with a block section, shows Activated.
                        if (signalRoute.AutomaticBlockSection == null && signalRoute.LastTrack.Occupied == true)
                        {
                            s.SignalAspect = Signal.VisualAspect.TurnedDownActivated;
                        }
                        else
                        {
                            s.SignalAspect = Signal.VisualAspect.Activated;
                        }

                        AddToActiveSignals(s);
                        Interlocking.Interlocking.SetRoute(this, signalRoute);
                        if (signalRoute.AutomaticBlockSection != null)
                        {
                            signalRoute.AutomaticBlockSection.SelectorPointingToMe = selector;
                            selector.LockedSection = signalRoute.AutomaticBlockSection;
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Releases only the first signal in the list that has an attached route. RevokeRoute
            /// is handed s.AttachedRoute before DetachRoute clears it, so this order must hold;
            /// RevokeTime is set to the normal duration before the revoke runs.
            /// </summary>
            private void ProcessVCVLRouteRevoke(List<Signal> list)
            {
                foreach (Signal s in list)
                {
                    if (s.AttachedRoute != null)
                    {
                        RemoveFromActiveSignals(s);
                        s.RevokeTime = s.RevokeDurationNormal;
                        Interlocking.Interlocking.RevokeRoute(this, s.AttachedRoute);
                        s.DetachRoute();
                        s.ToNormal();
                        break;
                    }
                }
            }


            /// <summary>
            /// Both signal lists are revoked because the selector may have been turned either way;
            /// each call releases at most one route. The locked section link is then cleared on
            /// both sides, and StatusChanged is called after the section's pointer is nulled so the
            /// section sees the released state.
            /// </summary>
            private void ss_vcvlSignalSelectorToNeutral(VCVLSignalSelector sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                DrawWithErase(new object[] { "VCVL", "Knob", "Horizontal", sender.State.ToString(), sender.DangerString }, sender.Location, vcvlTree);
                ProcessVCVLRouteRevoke(sender.RightSignals);
                ProcessVCVLRouteRevoke(sender.LeftSignals);

                if (sender.LockedSection != null)
                {
                    sender.LockedSection.SelectorPointingToMe = null;
                    sender.LockedSection.StatusChanged();
                    sender.LockedSection = null;
                }
            }

            private void ss_vcvlSignalSelectorToLeft(VCVLSignalSelector sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                DrawWithErase(new object[] { "VCVL", "Knob", "Horizontal", "Left", sender.DangerString }, sender.Location, vcvlTree);
                ProcessVCVLRouteSet(sender, sender.LeftSignals);
            }

            #endregion

            #region stopthru
            /// <summary>
            /// Both stop and thru presses play the unpanned generic button sound and record the
            /// button for the tutorial; the lamp itself is redrawn through the light change
            /// handlers.
            /// </summary>
            private void thrubutton_onThruPress(StopThru button)
            {
                soundManager.Play("genericbutton");
                SimTutorialInformation.MostRecentStopThruButtonPressed = button;
            }

            private void stopbutton_onStopPress(StopThru button)
            {
                soundManager.Play("genericbutton");
                SimTutorialInformation.MostRecentStopThruButtonPressed = button;
            }


            /// <summary>
            /// Stop and thru buttons share the "StopThru" sprite set, keyed only by whether the
            /// button is lit.
            /// </summary>
            private void thrubutton_onLightChange(StopThru button)
            {
                var onoff = (button.Lit == true) ? "On" : "Off";
                DrawWithErase(new object[] { "StopThru", onoff }, button.Location, stopThruTree);
                DrawBlooms(button);
            }

            private void stopbutton_onLightChange(StopThru button)
            {
                var onoff = (button.Lit == true) ? "On" : "Off";
                DrawWithErase(new object[] { "StopThru", onoff }, button.Location, stopThruTree);
                DrawBlooms(button);
            }

            #endregion

            #region smallbuttons
            /// <summary>
            /// The small knob sprite is chosen by orientation, defaulting to the left-hand image.
            /// Unlike ProcessVCVLRouteRevoke this loop does not stop at the first match: every
            /// signal with an attached route is set to Normal, given the normal revoke time,
            /// revoked and detached.
            /// </summary>
            private void ss_vcvlSmallSignalSelectorToNeutral(VCVLSmallSignalSelector sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                string s = "SmallKnobLeft";
                if (sender.Orientation == VCVLSmallSignalSelector.VCVLSmallSignalSelectorOrientation.Right)
                {
                    s = "SmallKnobRight";
                }

                DrawWithErase(new object[] { "VCVL", s, sender.State.ToString(), sender.DangerString }, sender.Location, vcvlTree);
                foreach (Signal signal in sender.Signals)
                {
                    if (signal.AttachedRoute != null)
                    {
                        signal.SignalAspect = Signal.VisualAspect.Normal;
                        signal.RevokeTime = signal.RevokeDurationNormal;
                        Interlocking.Interlocking.RevokeRoute(this, signal.AttachedRoute);
                        signal.DetachRoute();
                    }
                }

                if (sender.LockedSection != null)
                {
                    sender.LockedSection.SelectorPointingToMe = null;
                    sender.LockedSection.StatusChanged();
                    sender.LockedSection = null;
                }

                // After any neutral turn the automatic routing target time is pushed out through
                // FutureMilliseconds(10000, 15000).
                AutoRouteTimeTarget = FutureMilliseconds(10000, 15000);
            }

            private void ss_vcvlSmallSignalSelectorDangerChange(VCVLSmallSignalSelector sender)
            {
                string s = "SmallKnobLeft";
                if (sender.Orientation == VCVLSmallSignalSelector.VCVLSmallSignalSelectorOrientation.Right)
                {
                    s = "SmallKnobRight";
                }

                DrawWithErase(new object[] { "VCVL", s, sender.State.ToString(), sender.DangerString }, sender.Location, vcvlTree);
            }

            /// <summary>
            /// Does nothing when the signal has no route. The route is copied into a local before
            /// DetachRoute so RevokeRouteImmediate still receives it after the signal has let go;
            /// the signal then returns to normal and AutoRouteTimeTarget is pushed forward.
            /// </summary>
            private void KillAutoSignal(Signal signal)
            {
                if (signal.AttachedRoute != null)
                {
                    RemoveFromActiveSignals(signal);
                    var route = signal.AttachedRoute;
                    signal.DetachRoute();
                    Interlocking.Interlocking.RevokeRouteImmediate(this, route);
                    signal.ToNormal();
                    AutoRouteTimeTarget = FutureMilliseconds(10000, 15000);
                }
            }

            /// <summary>
            /// Requires Signals to hold at least one entry, as only Signals[0] is used. When that
            /// signal's route passes VCVLRoutesCouldBeSet, every auto signal is killed first so
            /// their routes are revoked immediately before the new route is set.
            /// </summary>
            private void ss_vcvlSmallSignalSelectorToActive(VCVLSmallSignalSelector sender)
            {
                if (sender.Silent == false) soundManager.Play("SwitchKey" + sender.StateInNeutralTerms, PanLocation(sender.Location.X));
                string s = "SmallKnobLeft";
                if (sender.Orientation == VCVLSmallSignalSelector.VCVLSmallSignalSelectorOrientation.Right)
                {
                    s = "SmallKnobRight";
                }

                DrawWithErase(new object[] { "VCVL", s, sender.State.ToString(), sender.DangerString }, sender.Location, vcvlTree);

                if (VCVLRoutesCouldBeSet(sender.Signals[0]))
                {
                    foreach (Signal autoSignal in sender.AutoSignals)
                    {
                        KillAutoSignal(autoSignal);
                    }

                    // The aspect is set to Activated before the route lookup and put back to
                    // Normal when FindVCVLRoute returns null, so a signal without a VCVL route
                    // does not stay activated.
                    sender.Signals[0].SignalAspect = Signal.VisualAspect.Activated;
                    var signalRoute = routeList.FindVCVLRoute(sender.Signals[0]);
                    if (signalRoute != null)
                    {
                        Interlocking.Interlocking.SetRoute(this, signalRoute);
                        if (signalRoute.AutomaticBlockSection != null)
                        {
                            signalRoute.AutomaticBlockSection.SelectorPointingToMe = sender;
                            sender.LockedSection = signalRoute.AutomaticBlockSection;
                        }
                    }
                    else
                    {
                        sender.Signals[0].SignalAspect = Signal.VisualAspect.Normal;
                    }
                    
                }

                // AutoRouteTimeTarget is pushed forward whether or not a route was set.
                AutoRouteTimeTarget = FutureMilliseconds(10000, 15000);
            }
            #endregion


            /// <summary>
            /// Uses FindRoute rather than FindVCVLRoute and CheckRoute's result bag; only an
            /// automatic block section problem blocks the route. A signal with no route at all
            /// returns true, so the caller then proceeds to its own VCVL lookup.
            /// </summary>
            private bool VCVLRoutesCouldBeSet(Signal s)
            {
                bool returnValue = true;
                var signalRoute = routeList.FindRoute(s);
                if (signalRoute != null)
                {
                    var resultBag = Interlocking.RouteList.CheckRoute(this, signalRoute);
                    if (resultBag.autoblocksectionProblem == true)
                    {
                        returnValue = false;
                    }
                }
                return returnValue;
            }

            #region glock
            /// <summary>
            /// Logical and lock state changes only redraw; the turn handlers below also play a
            /// panned sound when the G-lock's Sounds flag is set.
            /// </summary>
            private void glock_onLogicalStateChange(GLock glock, GLock.LogicalState before, GLock.LogicalState after)
            {
                DrawGLock(glock);
            }

            private void glock_onGLockTurnNormal(GLock glock)
            {
                if (glock.Sounds == true) soundManager.Play("SignalTurnedMiddle", PanLocation(glock.Location.X));
                DrawGLock(glock);
            }

            private void glock_onGLockTurnDown(GLock glock)
            {
                if (glock.Sounds == true) soundManager.Play("SignalTurnedDown", PanLocation(glock.Location.X));
                DrawGLock(glock);
            }

            private void glock_onGLockLockChange(GLock glock, bool before, bool after)
            {
                DrawGLock(glock);
            }
            /// <summary>
            /// The sprite key combines the physical state with the logical state, and the logical
            /// string is computed from flop, so a redraw can change while the G-lock state stays
            /// the same.
            /// </summary>
            private void DrawGLock(GLock glock)
            {
                var ps = glock.PhysicalStateString();
                var ls = glock.LogicalStateString(flop);
                DrawWithErase(new object[] { "FreeShunting", "GLock", ps, ls }, glock.Location, freeShuntTree);
                DrawBlooms(glock);
            }
            #endregion

            #region bridge
            /// <summary>
            /// With a danger label, the label is erased and redrawn first and the bridge sprite is
            /// then drawn with plain Draw; without a label the bridge alone goes through
            /// DrawWithErase. Blooms are redrawn in both cases.
            /// </summary>
            private void DrawBridge(Bridge bridge)
            {
                var ps = bridge.PhysicalStateString();
                var ls = bridge.LogicalStateString(flop);
                object[] @params = new object[] { "FreeShunting", "Bridge", ps, ls };
                if (bridge.HasDangerLabel() == true)
                {
                    DrawWithErase(new object[] { "Signal", bridge.labelOrientation.ToString() }, bridge.LabelLocation(dangerLabelTree), dangerLabelTree);
                    Draw(@params, bridge.Location, freeShuntTree);
                }
                else
                {
                    DrawWithErase(@params, bridge.Location, freeShuntTree);
                }
                DrawBlooms(bridge);
            }
            #endregion

            #region txrx

            /// <summary>
            /// Each TxRx direction has two indicators whose positions come from rmPanel strings
            /// converted with Convert.ToInt32; the begin handlers draw "On" at the same points
            /// where the matching end handlers draw "Off", so begin and end calls must pair up.
            /// </summary>
            private void TxRx_endSend()
            {
                FastDraw(new object[] { "Misc", "TxRx", "Off" }, new Point(Convert.ToInt32(rmPanel.GetString("Send0X")), Convert.ToInt32(rmPanel.GetString("Send0Y"))), miscTree);
                FastDraw(new object[] { "Misc", "TxRx", "Off" }, new Point(Convert.ToInt32(rmPanel.GetString("Send1X")), Convert.ToInt32(rmPanel.GetString("Send1Y"))), miscTree);
            }

            private void TxRx_endReceive()
            {
                FastDraw(new object[] { "Misc", "TxRx", "Off" }, new Point(Convert.ToInt32(rmPanel.GetString("Receive0X")), Convert.ToInt32(rmPanel.GetString("Receive0Y"))), miscTree);
                FastDraw(new object[] { "Misc", "TxRx", "Off" }, new Point(Convert.ToInt32(rmPanel.GetString("Receive1X")), Convert.ToInt32(rmPanel.GetString("Receive1Y"))), miscTree);
            }

            private void TxRx_beginSend()
            {
                FastDraw(new object[] { "Misc", "TxRx", "On" }, new Point(Convert.ToInt32(rmPanel.GetString("Send0X")), Convert.ToInt32(rmPanel.GetString("Send0Y"))), miscTree);
                FastDraw(new object[] { "Misc", "TxRx", "On" }, new Point(Convert.ToInt32(rmPanel.GetString("Send1X")), Convert.ToInt32(rmPanel.GetString("Send1Y"))), miscTree);
            }

            private void TxRx_beginReceive()
            {
                FastDraw(new object[] { "Misc", "TxRx", "On" }, new Point(Convert.ToInt32(rmPanel.GetString("Receive0X")), Convert.ToInt32(rmPanel.GetString("Receive0Y"))), miscTree);
                FastDraw(new object[] { "Misc", "TxRx", "On" }, new Point(Convert.ToInt32(rmPanel.GetString("Receive1X")), Convert.ToInt32(rmPanel.GetString("Receive1Y"))), miscTree);
            }
            #endregion



            #region platform-related

            /// <summary>
            /// The platform stop image is keyed only by On or Off, the sound depends on the
            /// button's own Sounds flag, and the button is recorded as the tutorial's most recent
            /// blue light on every change.
            /// </summary>
            private void platformbuttonChange(PlatformStopButton sender)
            {
                if (sender.Sounds == true) soundManager.Play("genericbutton", PanLocation(sender.Location.X));
                string onoff = sender.Lit == true ? "On" : "Off";
                DrawWithErase(new[] { onoff }, sender.Location, platformStopTree);
                DrawBlooms(sender);

                SimTutorialInformation.MostRecentBlueLight = sender;
            }

            /// <summary>
            /// Redraws the fourteen lights at indices 0 to 13, then the error light and reset
            /// button, and finally re-evaluates the shared buzzer, since a redraw can follow a
            /// change in errors.
            /// </summary>
            private void CrossingSubPanelDrawRequired(RRCrossingSubPanel sender)
            {
                for (int i = 0; i < 14; i++)
                {
                    DrawSubPanelCrossingLight(sender, i);
                }

                DrawSubPanelCrossingErrorLight(sender);

                DrawSubPanelCrossingButton(sender);

                RRCrossingSubPanelSoundCheck();
            }

            /// <summary>
            /// The reset button shows "On" while the sub-panel has no errors and "Off" while it has
            /// errors.
            /// </summary>
            private void DrawSubPanelCrossingButton(RRCrossingSubPanel sender)
            {
                var buttonState = "On";
                if (sender.Errors == true)
                {
                    buttonState = "Off";
                }
                Draw(new object[] { "Misc", "SwitchReset", buttonState }, sender.ButtonOrigin, miscTree);
            }

            /// <summary>
            /// Same sequence as the full redraw but for a single light index, used when only one
            /// light has changed.
            /// </summary>
            private void CrossingSubPanelDrawRequiredSpecific(RRCrossingSubPanel sender, int index)
            {
                DrawSubPanelCrossingLight(sender, index);
                DrawSubPanelCrossingErrorLight(sender);
                DrawSubPanelCrossingButton(sender);
                RRCrossingSubPanelSoundCheck();
            }


            private void DrawSubPanelCrossingErrorLight(RRCrossingSubPanel sender)
            {
                var state = "OffRed";
                if (sender.Errors == true)
                {
                    state = "OnRed";
                }

                // The error light sits 140 pixels right of LightOrigin, which is just after the
                // last regular light at index 13 (offset 130).
                Draw(new object[] { "Misc", "Crossing", state }, new Point(sender.LightOrigin.X + 140, sender.LightOrigin.Y), miscTree);
            }
            private void DrawSubPanelCrossingLight(RRCrossingSubPanel sender, int index)
            {
                var state = "Off";
                if (sender.State(index) == true)
                {
                    state = "On";
                }

                // Lights are spaced 10 pixels apart from LightOrigin; e.g. index 3 with
                // LightOrigin.X = 500 is drawn at X = 530.
                Draw(new object[] { "Misc", "Crossing", state }, new Point(sender.LightOrigin.X + (index * 10), sender.LightOrigin.Y), miscTree);
            }

            private void panel_onBuzzingEnabledChanged(RRCrossingSubPanel sender, RRCrossingSubPanel.BuzzChange change)
            {
                RRCrossingSubPanelSoundCheck();
            }

            /// <summary>
            /// The button sound is skipped while the same clip is still playing, so rapid presses
            /// do not stack; it is always panned to a fixed 300.
            /// </summary>
            private void crossingSubPanel_onButtonPressed()
            {
                if (soundManager.IsPlaying("genericbutton") == false)
                {
                    soundManager.Play("genericbutton", PanLocation(300));
                }
            }


            /// <summary>
            /// The buzzer is needed when any sub-panel has both Errors and HasBuzzing. The flag
            /// makes changes happen only on transitions: playing and not needed kills the loop,
            /// needed and not playing starts it, and otherwise nothing happens. Example: one panel
            /// with errors and buzzing starts the loop once, and later calls leave it running.
            /// </summary>
            private void RRCrossingSubPanelSoundCheck()
            {
                var buzzNeeded = false;
                for (int i = 0; i < CrossingSubPanels.Count; i++)
                {
                    if (CrossingSubPanels[i].Errors == true && CrossingSubPanels[i].HasBuzzing == true)
                    {
                        buzzNeeded = true;
                    }
                }

                if (CrossingSubPanelBuzzerPlaying == true && buzzNeeded == false)
                {

                    CrossingSubPanelBuzzerPlaying = false;
                    soundManager.Kill("VCVLcrossingbuzzer");
                }
                else if (buzzNeeded == true && CrossingSubPanelBuzzerPlaying == false)
                {
                    soundManager.PlayLoop("VCVLcrossingbuzzer");
                    CrossingSubPanelBuzzerPlaying = true;
                }
            }

            /// <summary>
            /// Sound requires both the global sounds setting and the dimmer's own Sounds flag; the
            /// image is keyed by the State name.
            /// </summary>
            private void dimmer_onDimmerChange(SignalDimmer sender)
            {
                if (sounds == true && sender.Sounds == true) { soundManager.Play("masterButton", PanLocation(sender.Location.X)); }
                DrawWithErase(new object[] { "Misc", "SignalDimmer", sender.State.ToString() }, sender.Location, miscTree);

            }

            /// <summary>
            /// The heater uses the same condition and the same "SignalDimmer" sprite set as the
            /// dimmer, keyed by its own State name.
            /// </summary>
            private void heater_onHeaterChange(SwitchHeater sender)
            {
                if (sounds == true && sender.Sounds == true) { soundManager.Play("masterButton", PanLocation(sender.Location.X)); }
                DrawWithErase(new object[] { "Misc", "SignalDimmer", sender.State.ToString() }, sender.Location, miscTree);

            }


            /// <summary>
            /// A sound needs global sounds on, SuppressSound off and SpecialLoad off; SpecialLoad
            /// is cleared after drawing, so it silences only the one change that follows a load.
            /// </summary>
            private void sk_onChange(object sender, System.EventArgs e)
            {
                var s = sender as SwitchKey;
                if (sounds == true && s.SuppressSound == false && s.SpecialLoad == false) soundManager.Play("SwitchKey" + s.StateInNeutralTerms, PanLocation(s.Location.X));
                DrawWithErase(new[] { "SwitchKey", s.State.ToString(), ((s.Danger == true) ? "Danger" : "NoDanger") }, s.Location, switchKeyTree);
                s.SpecialLoad = false;
            }

            /// <summary>
            /// Logical changes redraw only; the light state string is derived from flop, so it can
            /// differ between calls with the same switch position.
            /// </summary>
            private void freeShuntSwitch_onLogicalChange(FreeShunt sw, FreeShuntBlink blinkChange)
            {
                string ls = sw.GetLightState(flop);
                DrawWithErase(new object[] { "FreeShunting", sw.Position.ToString(), ls }, sw.Location, freeShuntTree);
            }

            /// <summary>
            /// Physical changes add an unpanned masterButton sound unless the switch is Silent,
            /// then redraw exactly like a logical change.
            /// </summary>
            private void freeShuntSwitch_onPhysicalChange(FreeShunt sw, FreeShuntBlink blinkChange)
            {
                if (sw.Silent == false)
                {
                    soundManager.Play("masterButton");
                }

                string ls = sw.GetLightState(flop);
                DrawWithErase(new object[] { "FreeShunting", sw.Position.ToString(), ls }, sw.Location, freeShuntTree);
            }
            private void InternalLock_LightChange(InternalLock sender)
            {
                DrawInternalLock(sender);
            }
            /// <summary>
            /// Returns the rectangle from DrawWithErase; the light change handler ignores it.
            /// </summary>
            private Rectangle DrawInternalLock(InternalLock iLock)
            {
                return DrawWithErase(new object[] { "InternalLock", iLock.GetLightState(flop) }, iLock.Location, miscTree);
            }


            #endregion
            #region announcebutton

            /// <summary>
            /// Incremented by one per direction track announce event; this file never reads or
            /// resets it.
            /// </summary>
            public int DirectionTrackOccupyAnnounceCount
            {
                get;
                set;
            }
            private void t_onDirectionTrackOccupyAnnounce(Track track)
            {
                DirectionTrackOccupyAnnounceCount = DirectionTrackOccupyAnnounceCount + 1;
            }

            /// <summary>
            /// The button shows "Active" for Lit and Announce and "Normal" otherwise. Entering Lit
            /// or Muted kills the button's looping sound, and entering Announce starts it panned at
            /// the button; both only when sounds are on. Other states change neither.
            /// </summary>
            private void announcebutton_onStateChange(object sender, System.EventArgs e)
            {
                AnnounceButton b = sender as AnnounceButton;
                Draw(new object[] { "AnnounceButton", (b.State == AnnounceButton.AnnounceButtonState.Lit || b.State == AnnounceButton.AnnounceButtonState.Announce) ? "Active" : "Normal" }, b.Location, announceTree);
                DrawBlooms(b);

                if (b.State == AnnounceButton.AnnounceButtonState.Lit || b.State == AnnounceButton.AnnounceButtonState.Muted)
                {
                    if (sounds == true)
                    {
                        soundManager.Kill(b.Sound);
                    }
                }

                if (b.State == AnnounceButton.AnnounceButtonState.Announce && sounds == true)
                {
                    soundManager.PlayLoop(b.Sound, PanLocation(b.Location.X));
                }
            }
            
            #endregion

            #region coopbutton
            
            /// <summary>
            /// The same parameters are drawn locally with FastDraw and forwarded to
            /// Multiplayer.Draw with the tree's Name, so the remote view shows the same coop button
            /// state.
            /// </summary>
            private void coopButtonChange(CoopButton button)
            {
                var buttonState = new object[] { "CoopButton", button.ButtonState.ToString() };
                FastDraw(buttonState, button.Location, coopButtonTree);
                Multiplayer.Draw(buttonState, button.Location, coopButtonTree.Name, false);
            }


            #endregion
            #endregion

            #region crossing box
            /// <summary>
            /// Any box state change only re-evaluates the shared crossing buzzer.
            /// </summary>
            private void box_stateChange(RRCrossingBox box)
            {
                RRCrossingBoxSoundCheck();
            }
            #endregion

            #region midfoot bridge
            private void MidFootBridge_OnChange(MidfootbridgeSignal sender)
            {
                var state = sender.Lit == true ? "On" : "Off";
                // The footbridge sprite is keyed only by whether the signal is lit.
                DrawWithErase(new object[] { "Misc", "MidFootBridge", state }, sender.Location, miscTree);
            }
            #endregion

            #region panel dimmer
            private void PanelDimmer_onChange(PanelDimmer sender, PanelDimmer.Position previous)
            {
                DrawPanelDimmer(sender);
            }

            private void DrawPanelDimmer(PanelDimmer sender)
            {
                DrawWithErase(new object[] { "Misc", "PanelDimmer", sender.State.ToString() }, sender.Location, miscTree);
            }
            #endregion

            /// <summary>
            /// Same transition pattern as the sub-panel check but driven by each box's
            /// BuzzerAudible and a separate "crossingbuzzer" clip and flag, so the two buzzers
            /// start and stop independently.
            /// </summary>
            private void RRCrossingBoxSoundCheck()
            {
                var buzzNeeded = false;
                for (int i = 0; i < crossingBoxes.Count; i++)
                {
                    if (crossingBoxes[i].BuzzerAudible == true)
                    {
                        buzzNeeded = true;
                    }
                }

                if (crossingBuzzerPlaying == true && buzzNeeded == false)
                {
                    soundManager.Kill("crossingbuzzer");
                    crossingBuzzerPlaying = false;

                }
                else if (buzzNeeded == true && crossingBuzzerPlaying == false)
                {
                    soundManager.PlayLoop("crossingbuzzer");
                    crossingBuzzerPlaying = true;
                }
            }


            /// <summary>
            /// The click plays only at a speed multiplier of 4 or below and when the expert
            /// announce setting is on; the setting is cast with (bool), so it must hold a boxed
            /// bool or the cast throws InvalidCastException.
            /// </summary>
            private void scrollNumberTick()
            {
                if (timer.SpeedMultiplier <= 4 && (bool)Settings["PLATFORMANNOUNCESOUNDEXPERT"] == true)
                {
                    soundManager.Play("platformAnnounceClick");
                }
            }

            #region drawing chunks

            #region magnifier stuff
            /// <summary>
            /// The rectangle is passed on only when PreventMagnifierUpdate is false and the field
            /// is non-null; otherwise the call has no effect.
            /// </summary>
            public void NotifyMagnifier(Rectangle rectangle)
            {
                if (it != null && PreventMagnifierUpdate == false) it.Invoke(rectangle);
            }
            #endregion


            /// <summary>
            /// Declared protected virtual, so a subclass can change how a time change is raised;
            /// nothing happens while the field is null.
            /// </summary>
            protected virtual void OnSimTimeChange(TimeChangeEventArgs e)
            {
                if (ii != null)
                {
                    // Invokes the delegates.
                    ii(this, e);
                }
            }

            /// <summary>
            /// Passes the caller's sender through rather than this Sim; nothing happens while the
            /// field is null.
            /// </summary>
            protected virtual void OnDebugView(object sender, string text)
            {
                if (ip != null)
                {
                    // Invokes the delegates.
                    ip(sender, text);
                }
            }
            #endregion

            #region Clear Placing Status

            /// <summary>
            /// Clears all four danger label and danger hook placing and removing modes at once, so
            /// no placement mode survives the call.
            /// </summary>
            private void ClearPlacingStatus()
            {
                RemovingDangerLabel = false;
                PlacingDangerLabel = false;
                RemovingDangerHook = false;
                PlacingDangerHook = false;
            }
            #endregion

            #region timetable viewer

            public event ShowTimeTableViewer onShowTimeTableViewer;

            /// <summary>
            /// The shortcut flag is set even when nobody subscribes to onShowTimeTableViewer, so it
            /// changes whether or not a viewer opens.
            /// </summary>
            public void ShowTimeTableViewerNow(string TrainID)
            {
                TemporarilyDisableTimeTableViewerShortcut = true;
                if (onShowTimeTableViewer != null)
                {
                    onShowTimeTableViewer(TrainID);
                }
            }

            public event TimetablePluginRestartRequested onTimetablePluginRestartRequested;
            /// <summary>
            /// Raises the restart request only when a handler is attached; otherwise the call has
            /// no effect.
            /// </summary>
            public void RestartTimetablePlugin()
            {
                if (onTimetablePluginRestartRequested != null)
                {
                    onTimetablePluginRestartRequested();
                }
            }
            #endregion

            #region Multiplayer chat

            public event OnMultiPlayerChat onMultiPlayerChat;

            /// <summary>
            /// Text is dropped unless multiplayer is enabled and a handler is attached.
            /// </summary>
            public void MultiPlayerChat(string text)
            {
                if (Multiplayer.Enabled && onMultiPlayerChat != null) onMultiPlayerChat(text);
            }

            /// <summary>
            /// Formats with string.Format before the enabled check, so a malformed format string
            /// throws FormatException even when multiplayer is off.
            /// </summary>
            public void MultiPlayerChat(string format, params object[] args)
            {
                MultiPlayerChat(string.Format(format, args));
            }

            #endregion
        }
        #endregion
	}
}
