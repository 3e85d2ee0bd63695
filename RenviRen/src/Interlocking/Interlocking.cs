/*
 * Sets, clears and revokes train routes for the simulation, and reacts to trains entering them.
 * SetRoute links the route's tracks for cascading and next-track lookup, queues staggered switch
 * throws and flank activations on simulation.delayedDelegates, attaches the route to its start
 * signal, and queues FinalSet behind FinalRouteCheckSet. That check grants proceed once switches,
 * tracks, sections, timers and crossings allow it. Occupancy handlers installed by
 * ConnectOccupationDelegates drop the signal when a train enters the first track, or return the
 * route to wait mode when it enters a later track out of sequence. RevokeRoute queues RevokeDelay
 * after a computed delay to undo the links, counted by Sim.RevokationCount. Superroute helpers
 * chain several routes through the route network.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static RenviRen.GamePlay.Salary;
using RenviRen.Infrastructure;
using System.Windows.Forms;
using RenviRen.Interlocking.RouteSearching;
using Common.Helpers;
using RenviRen.UI.Buttons;
using RenviRen.Infrastructure.Crossings;
using Common.Debug;
using RenviRen.Vehicles;
using RenviRen.Simulation;

namespace RenviRen.Interlocking
{
    public partial class Interlocking
    {
        #region Revocations

        /// <summary>
        /// Signature of RevokeDelay, so it can be wrapped and queued on simulation.delayedDelegates
        /// with its arguments passed as an object array in the same order (simulation, route).
        /// </summary>
        internal delegate void RevokeWithDelay(Sim simulation, Route route);

        /// <summary>
        /// Signature of RouteRevokeTimeUp, the bool check that RevokeRoute and RevokeChainedRoute
        /// pair with the queued RevokeDelay, given the same argument array.
        /// </summary>
        internal delegate bool RouteTimeUp(Sim simulation, Route route);

        /// <summary>
        /// Checks whether the route revoke time is up.
        /// </summary>
        /// <param name="simulation">The simulation object.</param>
        /// <param name="route">The route.</param>
        internal static bool RouteRevokeTimeUp(Sim simulation, Route route)
        {
            // True once the simulation clock has reached route.RevokeTarget. The comparison is
            // inclusive, so a target set to timer.Now, as RevokeChainedRoute does, is already due
            // on the first check. A target 6000 ms after the request turns true as soon as Now has
            // advanced those 6000 ms.
            if (route.RevokeTarget <= simulation.timer.Now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Revokes a route that has been set before.
        /// </summary>
        /// <param name="simulation">The simulation object.</param>
        /// <param name="route">The route.</param>
        internal static void RevokeDelay(Sim simulation, Route route)
        {
            // Work happens only when the start signal has no route attached. While one is still
            // attached, the call returns without touching the route, and RevokationCount keeps the
            // increment made by the caller.
            if (route.StartSignal.AttachedRoute == null)
            {
                // The UI lock and MagnifierLockCount are raised here and lowered by the matching
                // calls at the end of this block, so the two pairs stay balanced for every path
                // through it.
                simulation.LockAuxiliaryUI();
                simulation.MagnifierLockCount += 1;

                // The route is marked inactive before its links are cleared.
                route.Active = false;
                // Only the first Track item is handled: isFirstTrack turns true on it and later
                // tracks are skipped, so only the links at the route's entry are cleared.
                bool isFirstTrack = false;
                for (int i = 0; i < route.Items.Length; i++)
                {
                    RouteItem item = route.Items[i];
                    if (item.AsObject is Track && !isFirstTrack)
                    {
                        isFirstTrack = true;
                        // If the signal's first track is occupied, the cascade references are left
                        // in place.
                        if (!route.StartSignal.FirstTrack.Occupied)
                        {
                            // A one-track route has the links between the signal's start track and
                            // its first track cleared in the direction the signal faces. For
                            // example, a left-facing signal clears
                            // StartTrack.CascadeReferenceToLeft and
                            // FirstTrack.CascadeReferenceFromRight.
                            if (route.NumberOfTracks == 1)
                            {
                                if (route.StartSignal.SignalDirection == Direction.Left)
                                {
                                    route.StartSignal.StartTrack.CascadeReferenceToLeft = null;
                                    route.StartSignal.FirstTrack.CascadeReferenceFromRight = null;
                                }
                                else
                                {
                                    route.StartSignal.StartTrack.CascadeReferenceToRight = null;
                                    route.StartSignal.FirstTrack.CascadeReferenceFromLeft = null;
                                }
                            }
                            else
                            {
                                // For longer routes only the forward reference of the route's
                                // first track is cleared: ToRight for a right-facing signal and
                                // ToLeft otherwise. The null checks skip references that are
                                // already empty.
                                if (route.StartSignal.SignalDirection == Direction.Right)
                                {
                                    if (item.AsTrack.CascadeReferenceToRight != null)
                                    {
                                        item.AsTrack.CascadeReferenceToRight = null;
                                    }
                                }
                                else
                                {
                                    if (item.AsTrack.CascadeReferenceToLeft != null)
                                    {
                                        item.AsTrack.CascadeReferenceToLeft = null;
                                    }
                                }
                            }
                        }
                    }
                }
                // If the route's last item is a track, the section on its far side gets
                // StatusChanged so it re-evaluates. sectionLeft is used for a left-facing signal
                // and sectionRight otherwise. An empty route skips this step.
                if (route.Items.Length > 0)
                {
                    if (route.ItemsArray[route.ItemsArray.Count - 1].AsObject is Track)
                    {
                        Track asTrack = route.ItemsArray[route.ItemsArray.Count - 1].AsTrack; Section section;
                        if (route.StartSignal.SignalDirection == Direction.Left)
                        {
                            section = asTrack.sectionLeft;
                        }
                        else
                        {
                            section = asTrack.sectionRight;
                        }
                        if (section != null)
                        {
                            section.StatusChanged();
                        }
                    }
                }

                // Balances the increment made by RevokeRoute, RevokeRouteImmediate or
                // RevokeChainedRoute before the revocation was scheduled.
                simulation.RevokationCount--;

                // Clearing WasProceed means a later RevokeRoute on this signal uses the short 6000
                // ms delay until the signal proceeds again. The start track's next-track link in
                // the signal's vehicle direction is cut.
                route.StartSignal.WasProceed = false;
                if (route.StartSignal.StartTrack != null)
                {
                    route.StartSignal.StartTrack.SetNext(null, Consist.Sig2Veh(route.StartSignal.SignalDirection));
                }

                // A chained route is handed to RevokeChainedRoute, which queues its own
                // RevokeDelay due at once instead of recursing here.
                if (route.ChainedTo != null)
                {
                    RevokeChainedRoute(simulation, route.ChainedTo);
                }


                simulation.MagnifierLockCount -= 1;
                // A redraw of the whole canvas bounds is requested after the magnifier lock is
                // released.
                simulation.NotifyMagnifier(simulation.panel.canvas.Bounds);
                simulation.UnlockAuxiliaryUI();
            }
        }

        /// <summary>
        /// Revokes a route that has been set before.
        /// </summary>
        /// <param name="simulation">The simulation object.</param>
        /// <param name="route">The route.</param>
        public static void RevokeRoute(Sim simulation, Route route)
        {
            // Proceed is withdrawn at once, so FinalRouteCheckSet returns false from now on, even
            // though RevokeDelay clears the route's links only later.
            route.StartSignal.EnabledForProceed = false;
            // revokeDelay is in ms. It is 6000 when the signal never showed proceed, or when
            // timeless revocation is allowed and the approach check passes. Otherwise it is
            // RevokeTime seconds times 1000; for example, RevokeTime 90 gives 90000 ms.
            int revokeDelay;
            if (route.StartSignal.WasProceed)
            {
                if (route.StartSignal.CanRevokeTimeless)
                {
                    //Train shouldn't be 2-3 tracks cleared before timeless cancellation.
                    if (CheckApproachToSignalIfOkForTimelessRevocation(route.StartSignal))
                    {
                        revokeDelay = 6000;
                    }
                    else
                    {
                        revokeDelay = 1000 * route.StartSignal.RevokeTime;
                    }
                }
                else
                {
                    revokeDelay = 1000 * route.StartSignal.RevokeTime;
                }
            }
            else
            {
                revokeDelay = 6000;
            }

            // The target time is stored on the route, RevokationCount is raised, and RevokeDelay
            // is queued with RouteRevokeTimeUp as its check. Both delegates receive the same
            // two-element array, which must match their (simulation, route) parameter order.
            route.RevokeTarget = simulation.timer.Now.AddMilliseconds(revokeDelay);
            simulation.RevokationCount++;
            object[] vars = { simulation, route };
            RevokeWithDelay revokeWithDelay = new RevokeWithDelay(RevokeDelay);
            RouteTimeUp routeRevokeTimeUp = new RouteTimeUp(RouteRevokeTimeUp);
            simulation.delayedDelegates.Add(new DelayedDelegate(revokeWithDelay, vars, routeRevokeTimeUp, vars));

            // Salary is updated with RouteRevoked only for a signal that showed proceed;
            // cancelling a route that is still waiting costs nothing here.
            if (route.StartSignal.WasProceed)
            {
                simulation.salary.Update(SalaryValues.RouteRevoked);
            }

            // OnRouteRevoked fires now, before the delayed RevokeDelay clears the route.
            route.OnRouteRevoked();

        }

        /// <summary>
        /// Returns true only when a 6 s revocation is allowed. The signal must have a start track,
        /// nothing may cascade into that track from the side the signal faces, the neighbouring
        /// track behind the signal must be free, and the start track itself must be free. The
        /// neighbour is looked up only when the section on that side exists. For example, a
        /// left-facing signal whose StartTrack.CascadeReferenceFromRight is set gets false.
        /// </summary>
        private static bool CheckApproachToSignalIfOkForTimelessRevocation(Signal signal)
        {
            bool result = true;
            Direction signalDirection = signal.SignalDirection;
            if (signal.StartTrack == null)
            {
                result = false;
                return result;
            }

            if (signalDirection == Direction.Left)
            {
                //If the signal is reverse to dispatch from the opposite line, a timeless revoked is denied
                if (signal.StartTrack.CascadeReferenceFromRight != null)
                {
                    result = false;
                }
                else
                {
                    if (signal.StartTrack.sectionRight != null)
                    {
                        Track next;
                        next = signal.StartTrack.Next(Vehicles.Direction.Right);
                        if (next != null)
                        {
                            if (next.Occupied)
                            {
                                result = false;
                            }
                        }
                    }
                }
            }
            else
            {
                //If the signal is reverse to dispatch from the opposite line, a timeless revoked is denied
                if (signal.StartTrack.CascadeReferenceFromLeft != null)
                {
                    result = false;
                }
                else
                {
                    if (signal.StartTrack.sectionLeft != null)
                    {
                        Track next;
                        next = signal.StartTrack.sectionLeft.NextTrack(signal.StartTrack, Vehicles.Direction.Left);
                        if (next != null)
                        {
                            if (next.Occupied)
                            {
                                result = false;
                            }
                        }
                    }
                }
            }
            // Checked last and for both directions, so an occupied start track overrides any
            // earlier true.
            if(signal.StartTrack.Occupied)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Revokes a route immediately that has been set before.
        /// </summary>
        /// <param name="simulation">The simulation object.</param>
        /// <param name="route">The route.</param>
        public static void RevokeRouteImmediate(Sim simulation, Route route)
        {
            // Same bookkeeping as RevokeRoute but with no delay. RevokeDelay runs inline, so
            // RevokationCount is raised and, if the signal has no attached route, lowered again
            // within this call. OnRouteRevoked fires after the route has been cleared, and no
            // salary update is made.
            route.StartSignal.EnabledForProceed = false;
            route.RevokeTarget = simulation.timer.Now;
            simulation.RevokationCount++;
            RevokeDelay(simulation, route);
            route.OnRouteRevoked();
        }

        /// <summary>
        /// Used for the route chained behind one being revoked. RevokeTarget is now, so the queued
        /// RevokeDelay's check passes at once. Unlike RevokeRoute, it leaves the start signal's
        /// EnabledForProceed unchanged.
        /// </summary>
        public static void RevokeChainedRoute(Sim simulation, Route route)
        {
            route.RevokeTarget = simulation.timer.Now;
            simulation.RevokationCount++;
            object[] vars = { simulation, route };
            RevokeWithDelay revokeWithDelay = new RevokeWithDelay(RevokeDelay);
            RouteTimeUp routeRevokeTimeUp = new RouteTimeUp(RouteRevokeTimeUp);
            simulation.delayedDelegates.Add(new DelayedDelegate(revokeWithDelay, vars, routeRevokeTimeUp, vars));
            // As in RevokeRoute, the salary is updated only for a start signal that showed
            // proceed.
            if (route.StartSignal.WasProceed)
            {
                simulation.salary.Update(SalaryValues.RouteRevoked);
            }

            route.OnRouteRevoked();
        }
        #endregion

        #region Set

        /// <summary>
        /// Signature of FinalLinkedSwitchesLocking, for queuing it with the (simulation, route)
        /// array.
        /// </summary>
        internal delegate void FinalLinkedSwitches(Sim simulation, Route route);

        /// <summary>
        /// Walks the route's tracks from the end back to the start. For each switch named in a
        /// track's linksToSwitches that is not itself part of the route, it queues IncrRouteSwitch
        /// to mark that switch LockedAsSwitchNotInRoute. Any exception ends the walk silently,
        /// leaving the remaining switches unmarked.
        /// </summary>
        public static void FinalLinkedSwitchesLocking(Sim simulation, Route route)
        {
            try
            {
                int timedelta = 50;
                for (int i = route.Items.Length - 1; i >= 0; i--)
                {
                    if (route.Items[i].AsObject is Track)
                    {
                        Track trackA = route.Items[i].AsTrack;
                        if (trackA.linksToSwitches != null)
                        {
                            foreach (string filename in trackA.linksToSwitches)
                            {
                                Switch sw = simulation.SwitchByName(filename);

                                if ((!route.ContainsSwitch(sw)))
                                {
                                    IncrRouteSw incrRSwitch = new IncrRouteSw(IncrRouteSwitch);
                                    object[] vars = { sw };
                                    DelayedDelegate delayedIncrRSwitch = new DelayedDelegate(incrRSwitch, vars, simulation.timer.Now + TimeSpan.FromMilliseconds(timedelta));
                                    simulation.delayedDelegates.Add(delayedIncrRSwitch);
                                }
                            }

                            // Random.Next(10) returns 0..9, so each track with links pushes later
                            // marks back 10..19 ms, for example 50, then 63, then 75 ms. All
                            // switches linked from one track share the same time.
                            timedelta = timedelta + 10 + simulation.RandomProvider.Next(10);
                        }
                    }
                }
            }
            catch(Exception)
            {}
        }

        /// <summary>
        /// Sets a train route according to route and train protecting settings.
        /// </summary>
        /// <param name="simulation">The simulation object.</param>
        /// <param name="route">The route.</param>
        public static void SetRoute(Sim simulation, Route route)
        {
            // LockAuxiliaryUI is paired with UnlockAuxiliaryUI at the end. A chained route
            // recursing into SetRoute takes and releases its own lock inside this pair.
            simulation.LockAuxiliaryUI();
            // For a delayed signal, TimeToProceed is set now, and FinalRouteCheckSet keeps
            // returning false until the clock passes it. For example, MilliSecondsToDelay 4000
            // holds proceed back for at least 4 s after this call.
            if (route.StartSignal.DelaySignalToProceed)
            {
                route.StartSignal.TimeToProceed = simulation.timer.Now.AddMilliseconds(route.StartSignal.MilliSecondsToDelay);
            }
            route.OnRouteCalled();

            // With the expert setting off there is no beep. With expert on and semi-expert on,
            // only routes flagged NeedsToBeep beep; with expert on and semi-expert off, every
            // route beeps. Both settings are unboxed as bool.
            if ((bool)simulation.Settings["ROUTESETAUDIBLEEXPERT"])
            {
                if ((bool)simulation.Settings["ROUTESETAUDIBLESEMIEXPERT"])
                {
                    if (route.NeedsToBeep)
                    {
                        simulation.soundManager.Play("genericbeep");
                    }
                }
                else
                {
                    simulation.soundManager.Play("genericbeep");
                }
            }

            // throwdelay accumulates the ms offset of each queued switch throw or flank
            // activation, so they start staggered. It also times FinalLinkedSwitchesLocking and
            // LockOppositeMovement further down.
            int throwdelay = 0;
            System.Random randomDelay = new Random();
            Track lastTrack = null;

            // For a one-track route that does not end at a via, lastTrack starts as the signal's
            // start track so the single route track is linked back to it; otherwise it starts as
            // null.
            if ((route.NumberOfTracks == 1) && (!route.EndsAtVia))
            {
                lastTrack = route.StartSignal.StartTrack;
            }
            // Cascade links are built from the route end backwards. With tracks A, B, C for a
            // left-facing signal, C first gets ToLeft null and, being LastTrack, CascadeForBlock
            // extends the cascade beyond it. Then C.FromRight = B and B.ToLeft = C, and finally
            // B.FromRight = A and A.ToLeft = B. The right-facing branch mirrors this with FromLeft
            // and ToRight.
            for (int i = route.Items.Length - 1; i >= 0; i--)
            {
                RouteItem item = route.Items[i];
                if (item.AsObject is Track)
                {
                    // RouteCount is assigned 1, not incremented.
                    item.AsTrack.RouteCount = 1;
                    if (route.StartSignal.SignalDirection == Direction.Left)
                    {
                        if ((route.NumberOfTracks == 1) && (!route.EndsAtVia))
                        {
                            item.AsTrack.CascadeReferenceFromRight = lastTrack;
                        }
                        else
                        {
                            if (lastTrack != null)
                            {
                                lastTrack.CascadeReferenceFromRight = item.AsTrack;
                            }
                            item.AsTrack.CascadeReferenceToLeft = lastTrack;
                            if (item.AsTrack == route.LastTrack)
                            {
                                CascadeForBlock(simulation, item.AsTrack, Direction.Left);
                            }
                        }
                    }
                    else
                    {
                        if ((route.NumberOfTracks == 1) && (!route.EndsAtVia))
                        {
                            item.AsTrack.CascadeReferenceFromLeft = lastTrack;
                        }
                        else
                        {
                            if (lastTrack != null)
                            {
                                lastTrack.CascadeReferenceFromLeft = item.AsTrack;
                            }
                            item.AsTrack.CascadeReferenceToRight = lastTrack;
                            if (item.AsTrack == route.LastTrack)
                            {
                                CascadeForBlock(simulation, item.AsTrack, Direction.Right);
                            }
                        }
                    }

                    lastTrack = item.AsTrack;
                    // A stack that restricts incoming movements in the signal's direction has
                    // RouteSettingAllowed cleared once a route runs through its track.
                    if ((item.AsTrack.HasStack) && (item.AsTrack.Stack(route.StartSignal.SignalDirection).RestrictIncoming))
                    {
                        item.AsTrack.Stack(route.StartSignal.SignalDirection).RouteSettingAllowed = false;
                    }
                }
            }
            //Set switches to the right position

            if ((route.EndButtonForRoute != null) || (route.Auto) || (route.ManualVCVL))
            {
                // Switches are commanded to positions only for routes with an end button, auto
                // routes, or routes flagged ManualVCVL. Otherwise the else branch below only marks
                // each switch with Route = 1.
                for (int i = route.Items.Length - 1; i >= 0; i--)
                {
                    RouteItem item = route.Items[i];
                    if (item.AsObject is Switch)
                    {
                        bool incrRouteCount = true;

                        // The array order must match ThrowSw: route, switch, required state,
                        // incrRouteCount true, lockForFlank false. Each throw waits the current
                        // throwdelay, which then grows by 100..139 ms, for example 0, 117 and 240
                        // ms.
                        object[] vars = { route, item.AsSwitch, item.RequiredState, incrRouteCount, false };
                        ThrowSw throwSw = new ThrowSw(ThrowRouteSwitch);
                        simulation.delayedDelegates.Add(new DelayedDelegate(throwSw, vars, simulation.timer.Now + TimeSpan.FromMilliseconds(throwdelay)));

                        throwdelay = throwdelay + 100 + randomDelay.Next(40);
                        if (item.AsSwitch.SwitchFlanks.Count > 0)
                        {
                            foreach (FlankProtection flank in item.AsSwitch.SwitchFlanks)
                            {
                                // Only flank entries tied to the position this route needs and
                                // marked MustBeLockedForRoute count. A flank switch not yet
                                // commanded to its position is thrown with lockForFlank true; one
                                // already commanded there is locked for flank straight away.
                                if ((flank.ThisPosition == item.RequiredState) && (flank.MustBeLockedForRoute))
                                {
                                    if (flank.FlankSwitch.CommandedState != flank.RequiredPosition)
                                    {
                                        object[] varsFl = { route, flank.FlankSwitch, flank.RequiredPosition, false, true };
                                        ThrowSw throwSwFl = new ThrowSw(ThrowRouteSwitch);
                                        DelayedDelegate dlayedDelegateFl = new DelayedDelegate(throwSwFl, varsFl, simulation.timer.Now + TimeSpan.FromMilliseconds(throwdelay));
                                        simulation.delayedDelegates.Add(dlayedDelegateFl);

                                        throwdelay = throwdelay + 100 + randomDelay.Next(40);
                                    }
                                    else
                                    {
                                        flank.FlankSwitch.LockedForFlank = true;
                                    }
                                }

                            }
                        }

                    }
                    else if (item.AsObject is Track)
                    {
                        // Each route track records the route. A track carrying flank protection
                        // adds its flank switches, queues ActivateFlank at the current offset, and
                        // pushes later steps back by 250..499 ms.
                        item.AsTrack.route = route;

                        if (item.Protection != null)
                        {
                            item.AsTrack.AddFlankwitch(item.Protection.Switches);
                            object[] vars = { route, item.Protection };
                            ActivateFl activateFlank = new ActivateFl(ActivateFlank);
                            DelayedDelegate delayedActivateFlank = new DelayedDelegate(activateFlank, vars, simulation.timer.Now + TimeSpan.FromMilliseconds(throwdelay));
                            simulation.delayedDelegates.Add(delayedActivateFlank);

                            throwdelay = throwdelay + 250 + randomDelay.Next(250);
                            item.AsTrack.Protections.Add(item.Protection);
                        }
                    }
                }
            }
            else
            {
                for (int i = route.Items.Length - 1; i >= 0; i--)
                {
                    RouteItem item = route.Items[i];
                    if (item.AsObject is Switch)
                    {
                        // Without a commanded position the switch still counts as in a route, and
                        // ThrowRouteSwitch only moves a switch whose Route is 0.
                        item.AsSwitch.Route = 1;
                    }
                }
            }

            {
                // FinalLinkedSwitchesLocking is scheduled 50 ms after the last staggered throw
                // offset.
                object[] vars = { simulation, route};
                FinalLinkedSwitches finalLinkedSwitches = new FinalLinkedSwitches(FinalLinkedSwitchesLocking);
                simulation.delayedDelegates.Add(new DelayedDelegate(finalLinkedSwitches, vars, simulation.timer.Now + TimeSpan.FromMilliseconds(throwdelay + 50)));
            }

            //Event connections
            ConnectOccupationDelegates(route, simulation);

            //Lock all contrary movements
            LockOppMovement l = new LockOppMovement(LockOppositeMovement);
            object[] oppositeVars = { simulation, route};
            // LockOppositeMovement is due at throwdelay - 500 plus 0..99 ms, which lies before the
            // last throw offset and can be in the past. With nothing thrown, throwdelay is 0,
            // giving 401..500 ms before now.
            simulation.delayedDelegates.Add(new DelayedDelegate(l, oppositeVars, simulation.timer.Now + TimeSpan.FromMilliseconds(throwdelay - 500 + randomDelay.Next(100))));
            // An automatic block section on the route takes the signal's direction.
            if (route.AutomaticBlockSection != null)
            {
                route.AutomaticBlockSection.DirectionFlag = route.StartSignal.SignalDirection;
            }
            // The route is attached to the start signal before wait mode. RevokeDelay later checks
            // AttachedRoute, and PushForwardUITrainID and TrackNonFirstOccupy read it.
            route.StartSignal.AttachRoute(route);
            // Wait mode, which queues the proceed check, is skipped only when the route ends at a
            // via end button. A route without an end button still enters it.
            bool putInWaitMode = true;
            if(route.EndButtonForRoute != null)
            {
                if(route.EndButtonForRoute.IsViaButton)
                {
                    putInWaitMode = false;
                }
            }
            if (putInWaitMode)
            {
                PutRouteInWaitMode(simulation, route);
            }

            //Foreach relevant track, set the direction of the next track (or set nexttrack reference to null if no route available).

            List<Track> firstTrackKeys = new List<Track>();
            // Collects the route's tracks in order and sets the signal's HeadedTowards from them;
            // the last non-empty HeadedTowardsLeft or HeadedTowardsRight along the route wins.
            foreach (RouteItem item in route.Items)
            {
                if (item.AsObject is Track)
                {
                    firstTrackKeys.Add(item.AsTrack);
                    if (route.StartSignal.SignalDirection == Direction.Left)
                    {
                        if (!string.IsNullOrEmpty(item.AsTrack.HeadedTowardsLeft))
                        {
                            route.StartSignal.HeadedTowards = item.AsTrack.HeadedTowardsLeft;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.AsTrack.HeadedTowardsRight))
                        {
                            route.StartSignal.HeadedTowards = item.AsTrack.HeadedTowardsRight;
                        }
                    }
                }
            }

            // Next-track links follow the route order. For tracks A, B, C, the signal's track
            // points to A, A to B and B to C, in the vehicle direction matching the signal; C's
            // own next link is not touched here.
            Vehicles.Direction cdir = (route.StartSignal.SignalDirection == Direction.Left) ? Vehicles.Direction.Left : Vehicles.Direction.Right;
            for (int trackCounter = 0; trackCounter < firstTrackKeys.Count - 1; trackCounter++)
            {
                firstTrackKeys[trackCounter].SetNext(firstTrackKeys[trackCounter + 1], cdir);
            }
            Track startTrack = simulation.TrackOfSignal(route.StartSignal);
            if ((startTrack != null) && (firstTrackKeys.Count > 0))
            {
                startTrack.SetNext(firstTrackKeys[0], cdir);
            }

            // A route from dark territory closes every crossing on its tracks straight away,
            // instead of waiting for FinalRouteCheckSet.
            if (route.IsFromDarkTerritory)
            {
                for (int i = 0; i < route.Items.Length; i++)
                {
                    if (route.Items[i].AsObject is Track)
                    {
                        foreach (RRCrossing crossing in route.Items[i].AsTrack.Crossings)
                        {
                            crossing.Close();
                        }
                    }
                }
            }

            // A chained route is made active with an Activated aspect and set recursively. The
            // links between its start track and first track are written after the recursive call,
            // using this route's direction.
            if (route.ChainedTo != null)
            {
                route.ChainedTo.Active = true;
                route.ChainedTo.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
                SetRoute(simulation, route.ChainedTo);
                if (route.StartSignal.SignalDirection == Direction.Left)
                {
                    route.ChainedTo.StartSignal.FirstTrack.CascadeReferenceFromRight = route.ChainedTo.StartSignal.StartTrack;
                    route.ChainedTo.StartSignal.StartTrack.CascadeReferenceToLeft = route.ChainedTo.StartSignal.FirstTrack;
                }
                else
                {
                    route.ChainedTo.StartSignal.FirstTrack.CascadeReferenceFromLeft = route.ChainedTo.StartSignal.StartTrack;
                    route.ChainedTo.StartSignal.StartTrack.CascadeReferenceToRight = route.ChainedTo.StartSignal.FirstTrack;
                }
            }

            // Stop-thru objects on route tracks that face the signal's direction take this start
            // signal as their relevant signal.
            for (int i = route.Items.Length - 1; i >= 0; i--)
            {
                RouteItem item = route.Items[i];
                if (item.AsObject is Track)
                {
                    Track track = item.AsTrack;
                    if (track.HasMultipleStopThruLeft && (route.StartSignal.SignalDirection == Direction.Left))
                    {
                        track.MultipleStopThruLeft.RelevantSignal = route.StartSignal;
                    }

                    if (track.HasMultipleStopThruRight && (route.StartSignal.SignalDirection == Direction.Right))
                    {
                        track.MultipleStopThruRight.RelevantSignal = route.StartSignal;
                    }
                }
            }

            // Expiry times of the switch locks on route tracks are cancelled.
            for (int i = route.Items.Length - 1; i >= 0; i--)
            {
                RouteItem item = route.Items[i];
                if (item.AsObject is Track)
                {
                    foreach (RenviRen.GamePlay.FreeShunting.GLock _switch in item.AsTrack.SwitchLocks)
                    {
                        _switch.CancelExpiryTimes();
                    }
                }
            }
            // Each route switch's RouteStatus rises by 1 here, and FinalSet adds 100 each time it
            // runs. After both, a switch in a single route has gained 101.
            for (int i = route.Items.Length - 1; i >= 0; i--)
            {
                RouteItem item = route.Items[i];
                if (item.AsObject is Switch)
                {
                    Switch sw = (Switch)item.AsObject;
                    sw.RouteStatus += 1;
                }
            }

            simulation.UnlockAuxiliaryUI();
            // TxRx.Send(3) is called only for routes not flagged Auto.
            if (!route.Auto)
            {
                simulation.TxRx.Send(3);
            }
        }

        /// <summary>
        /// Extends the cascade chain past the route's last track through the route network. Keys
        /// are walked with network.Next, starting from "T" + track.Description in the given
        /// direction, and each track met is linked to the previous one the same way SetRoute links
        /// route tracks. The walk ends on an empty key, a DESPAWN, BUFFER or DERAIL key, a
        /// same-direction non-permissive signal, a switch key, an unknown key type, or a signal key
        /// without a Signal object.
        /// </summary>
        public static void CascadeForBlock(Sim simulation, Infrastructure.Track track, Direction direction)
        {
            string cascadeItem = simulation.routeList.network.Next("T" + track.Description, direction);
            Track previousTrackInCascade = track;
            while (cascadeItem != string.Empty)
            {
                if (cascadeItem == "DESPAWN" || cascadeItem == "BUFFER" || cascadeItem == "DERAIL")
                {
                    cascadeItem = string.Empty;
                }
                else
                {
                    // The first character selects the item type; the key is never empty here
                    // because the while condition excludes that.
                    string type = cascadeItem.Substring(0, 1);
                    switch (type)
                    {
                        case "T":
                            RouteNetworkItem item = simulation.routeList.network.Get(cascadeItem);
                            Track nextTrack = item.SimObject as Track;
                            // A T key whose object is not a Track shows a message, but the walk
                            // still moves on to the next key.
                            if (nextTrack != null)
                            {
                                if (direction == Direction.Left)
                                {
                                    if (previousTrackInCascade != null)
                                    {
                                        previousTrackInCascade.CascadeReferenceToLeft = nextTrack;
                                    }

                                    nextTrack.CascadeReferenceFromRight = previousTrackInCascade;
                                    previousTrackInCascade = nextTrack;
                                }
                                else if (direction == Direction.Right)
                                {
                                    if (previousTrackInCascade != null)
                                    {
                                        previousTrackInCascade.CascadeReferenceToRight = nextTrack;
                                    }

                                    nextTrack.CascadeReferenceFromLeft = previousTrackInCascade;
                                    previousTrackInCascade = nextTrack;
                                }
                                else
                                {
                                    MessageBox.Show("oops. something went wrong with directionality in track: " + cascadeItem);
                                }
                            }
                            else
                            {
                                MessageBox.Show("oops. Encountered an unknown track in a possible automatic block. track: " + cascadeItem);
                            }
                            cascadeItem = simulation.routeList.network.Next(cascadeItem, direction);
                            break;

                        case "S":
                            RouteNetworkItem item2 = simulation.routeList.network.Get(cascadeItem);
                            Signal nextSignal = item2.SimObject as Signal;
                            if (nextSignal != null)
                            {
                                // Signals facing the other way, and permissive automatic signals
                                // facing the same way, are passed; a same-direction non-permissive
                                // signal ends the block.
                                if ((nextSignal.SignalDirection == direction) && (!nextSignal.IsAutomaticPermissive))
                                {
                                    cascadeItem = string.Empty;
                                }
                                else
                                {
                                    cascadeItem = simulation.routeList.network.Next(cascadeItem, direction);
                                }
                            }
                            else
                            {
                                MessageBox.Show("oops. Encountered an unknown signal in a possible automatic block. switch: " + cascadeItem);
                                cascadeItem = string.Empty;
                            }
                            break;

                        // E and X keys are stepped over without any linking.
                        case "E":
                            cascadeItem = simulation.routeList.network.Next(cascadeItem, direction);
                            break;

                        // Meeting a switch stops the walk with a message, so cascade links built
                        // here never run through a switch.
                        case "W":
                            MessageBox.Show("oops. encountered a switch in a possible automatic block. switch: " + cascadeItem);
                            cascadeItem = string.Empty;
                            break;

                        case "X":
                            cascadeItem = simulation.routeList.network.Next(cascadeItem, direction);
                            break;

                        default:
                            MessageBox.Show("oops. something odd in a possible automatic block. oddity: " + cascadeItem);
                            cascadeItem = string.Empty;
                            break;
                    }
                }
            }
        }

        #region Set helpers

        /// <summary>
        /// Signatures of FinalRouteCheckSet and FinalSet, which PutRouteInWaitMode queues as a
        /// check/action pair over the same arguments.
        /// </summary>
        internal delegate bool FinalRouteChkSt(Sim simulation, Route route);

        internal delegate void FinalSt(Sim simulation, Route route);

        /// <summary>
        /// Hooks every route track to the start signal and the simulation. Only the first Track
        /// item gets the first-occupy handler, which drops the signal. Every later track gets the
        /// non-first handler, which may put the route back into wait mode.
        /// </summary>
        internal static void ConnectOccupationDelegates(Route route, Sim simulation)
        {
            bool firstTrack = false;
            for (int i = 0; i < route.Items.Length; i++)
            {
                RouteItem item = route.Items[i];
                if (item.AsObject is Track)
                {
                    item.AsTrack.StartSignal = route.StartSignal;
                    item.AsTrack.simulation = simulation;
                    if (!firstTrack)
                    {
                        item.AsTrack.onFirstTrackOccupy = new OnFirstTrackOccupy(TrackFirstOccupy);
                        firstTrack = true;
                    }
                    else
                    {
                        item.AsTrack.onNonFirstTrackOccupy = new OnNonFirstTrackOccupy(TrackNonFirstOccupy);
                    }
                }
            }
        }

        /// <summary>
        /// Stops flowing to the route by setting all required switches and at the end sets the signal aspect.
        /// </summary>
        /// <param name="simulation"></param>
        /// <param name="route"></param>
        public static void PutRouteInWaitMode(Sim simulation, Route route)
        {
            // EnabledForProceed is set only for routes that do not end at a via. A via route also
            // gets no FinalSet queued, so its signal does not reach proceed through this method.
            if (!route.EndsAtVia)
            {
                route.StartSignal.EnabledForProceed = true;
            }
            // Each proceed aspect is turned back to its activated counterpart. The three ifs are
            // independent, but at most one can match, because no result is itself a proceed
            // aspect.
            if (route.StartSignal.SignalAspect == Signal.VisualAspect.Proceed)
            {
                route.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
            }
            if (route.StartSignal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
            {
                route.StartSignal.SignalAspect = Signal.VisualAspect.TurnedDownActivated;
            }
            if (route.StartSignal.SignalAspect == Signal.VisualAspect.TurnedUpProceed)
            {
                route.StartSignal.SignalAspect = Signal.VisualAspect.TurnedUpActivated;
            }
            if (!route.EndsAtVia)
            {
                // FinalSet is queued with FinalRouteCheckSet as its check, both over the same
                // (simulation, route) array.
                object[] vars = { simulation, route };
                FinalRouteChkSt finalRouteCheckSet = new FinalRouteChkSt(FinalRouteCheckSet);
                FinalSt finalSet = new FinalSt(FinalSet);
                DelayedDelegate delayedFinalSet = new DelayedDelegate(finalSet, vars, finalRouteCheckSet, vars);
                simulation.delayedDelegates.Add(delayedFinalSet);
            }
        }

        /// <summary>
        /// On every run, adds 100 to each route switch's RouteStatus. It then moves an activated
        /// aspect to its proceed counterpart, updates the salary with RouteSet and raises
        /// OnRouteSet. For any other aspect, such as Normal, the aspect, salary and event are left
        /// alone, but the RouteStatus increase still happens.
        /// </summary>
        internal static void FinalSet(Sim simulation, Route route)
        {
            for (int i = route.Items.Length - 1; i >= 0; i--)
            {
                RouteItem item = route.Items[i];
                if (item.AsObject is Switch)
                {
                    Switch sw = (Switch)item.AsObject;
                    sw.RouteStatus += 100;
                }
            }


            switch (route.StartSignal.SignalAspect)
            {
                case Signal.VisualAspect.Activated:
                    route.StartSignal.SignalAspect = Signal.VisualAspect.Proceed;
                    simulation.salary.Update(SalaryValues.RouteSet);
                    route.OnRouteSet();
                    break;

                case Signal.VisualAspect.TurnedDownActivated:
                    route.StartSignal.SignalAspect = Signal.VisualAspect.TurnedDownProceed;
                    simulation.salary.Update(SalaryValues.RouteSet);
                    route.OnRouteSet();
                    break;

                case Signal.VisualAspect.TurnedUpActivated:
                    route.StartSignal.SignalAspect = Signal.VisualAspect.TurnedUpProceed;
                    simulation.salary.Update(SalaryValues.RouteSet);
                    route.OnRouteSet();
                    break;
            }
        }

        /// <summary>
        /// Returns true only when every condition for clearing the signal holds. All items are
        /// inspected even after a failure, and the stop-button and crossing steps still run. These
        /// steps have side effects: they reset the start track's occupation time, mark crossings to
        /// close and route-lock crossings.
        /// </summary>
        internal static bool FinalRouteCheckSet(Sim simulation, Route route)
        {
            bool result = true;
            try
            {
                // A signal with EnabledForProceed false fails at once. RevokeRoute clears that
                // flag, so a revoked route cannot reach proceed.
                if (route.StartSignal.EnabledForProceed)
                {
                    RouteItem item;

                    //Determine if all switches are in the right position
                    for (int i = 0; i < route.Items.Length; i++)
                    {
                        item = route.Items[i];
                        // A switch passes only when its real-life position equals the required
                        // state and it is locked. Every required flank switch must also be in its
                        // required real-life position, though its lock is not checked here.
                        if (item.AsObject is Switch)
                        {
                            if (item.AsSwitch.SwitchStateRealLife == item.RequiredState)
                            {
                                if (!item.AsSwitch.Locked)
                                {
                                    result = false;
                                }
                            }
                            else
                            {
                                result = false;
                            }

                            if (item.AsSwitch.SwitchFlanks.Count > 0)
                            {
                                foreach (FlankProtection flank in item.AsSwitch.SwitchFlanks)
                                {
                                    if ((flank.ThisPosition == item.RequiredState) && (flank.MustBeLockedForRoute))
                                    {
                                        if (flank.FlankSwitch.SwitchStateRealLife != flank.RequiredPosition)
                                        {
                                            result = false;
                                        }
                                    }

                                }
                            }
                        }
                        if (item.AsObject is Track)
                        {
                            // Track and section occupancy is ignored while the aspect is
                            // TurnedDownActivated; with any other aspect the track must be free.
                            if (route.StartSignal.SignalAspect != Signal.VisualAspect.TurnedDownActivated)
                            {
                                if (item.AsTrack.Occupied)
                                {
                                    result = false;
                                }

                                // An asymmetrical section on either side of a track blocks the
                                // route when it is occupied and its asymmetry matches the signal
                                // direction. For example, an occupied AsymmetricalRight
                                // sectionLeft blocks a right-facing signal. A section with
                                // FullBlockCheck blocks whenever it is occupied, whatever the
                                // direction.
                                Direction dir = route.StartSignal.SignalDirection;

                                if (item.AsTrack.sectionLeft != null)
                                {
                                    if ((item.AsTrack.sectionLeft.SymmetryType == Section.Symmetry.AsymmetricalLeft) && (dir == Direction.Left))
                                    {
                                        if (item.AsTrack.sectionLeft.IsSectionOccupied)
                                        {
                                            result = false;
                                        }
                                    }
                                    if ((item.AsTrack.sectionLeft.SymmetryType == Section.Symmetry.AsymmetricalRight) && (dir == Direction.Right))
                                    {
                                        if (item.AsTrack.sectionLeft.IsSectionOccupied)
                                        {
                                            result = false;
                                        }
                                    }
                                    if (SectionIsNotEmptyButShouldBe(item.AsTrack.sectionLeft))
                                    {
                                        result = false;
                                    }
                                }
                                if (item.AsTrack.sectionRight != null)
                                {
                                    if ((item.AsTrack.sectionRight.SymmetryType == Section.Symmetry.AsymmetricalLeft) && (dir == Direction.Left))
                                    {
                                        if (item.AsTrack.sectionRight.IsSectionOccupied)
                                        {
                                            result = false;
                                        }
                                    }
                                    if ((item.AsTrack.sectionRight.SymmetryType == Section.Symmetry.AsymmetricalRight) && (dir == Direction.Right))
                                    {
                                        if (item.AsTrack.sectionRight.IsSectionOccupied)
                                        {
                                            result = false;
                                        }
                                    }
                                    if (SectionIsNotEmptyButShouldBe(item.AsTrack.sectionRight))
                                    {
                                        result = false;
                                    }
                                }
                            }
                        }
                        // A track's flank protection must report Ready.
                        if (item.Protection != null)
                        {
                            if (!item.Protection.Ready)
                            {
                                result = false;
                            }
                        }
                    }
                    // A delayed signal stays at false until TimeToProceed, set in SetRoute, has
                    // passed.
                    if (route.StartSignal.DelaySignalToProceed && (route.StartSignal.TimeToProceed > simulation.timer.Now))
                    {
                        result = false;
                    }
                    if (route.HasStopButtonPressed)
                    {
                        /*The stop button pressed timer restarts when the first deocc track of the previous block gets cleared, to prevent 
                         the signal from restricting within the block itself*/
                        if (PrevTrackOccupied(route))
                        {
                            route.StartSignal.StartTrack.ResetOccupationTime();
                        }
                        // Occupation time MaxValue counts as not yet expired. Otherwise the start
                        // track must have been occupied for at least StopButtonExpiryTime seconds:
                        // 12 s against an expiry of 20 gives false, and 25 s passes. Once it
                        // passes, open or opening crossings on the route that are not
                        // DontCloseAutomatically are asked to close.
                        TimeSpan timeSinceOccupation = route.StartSignal.StartTrack.TimeSinceOccupation;
                        if (timeSinceOccupation == TimeSpan.MaxValue || timeSinceOccupation.TotalSeconds < route.StopButtonExpiryTime)
                        {
                            result = false;
                        }
                        else
                        {
                            //Set, not lock, the crossings here, so that they will start to close
                            for (int i = 0; i < route.Items.Length; i++)
                            {
                                if (route.Items[i].AsObject is Track)
                                {
                                    Track track = route.Items[i].AsTrack;
                                    if (track.Crossings.Count > 0)
                                    {
                                        foreach (RRCrossing crossing in track.Crossings.ToArray())
                                        {
                                            if ((crossing.Status == RRCrossingGroup.RRCrossingMode.Open) ||
                                                (crossing.Status == RRCrossingGroup.RRCrossingMode.Opening))
                                            {
                                                if (!crossing.DontCloseAutomatically)
                                                {
                                                    crossing.ShouldBeClosedForRoute = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The crossing check runs with LockCrossing false, so each track's crossing
                    // loop stops at the first crossing it rejects.
                    if (!CrossingsOKForRoute(route, simulation, false))
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// True for a section that requires a full block check and is occupied. A null section
        /// would throw, so callers test for null first.
        /// </summary>
        internal static bool SectionIsNotEmptyButShouldBe(Section section)
        {
            return section.FullBlockCheck && section.IsSectionOccupied;
        }

        /// <summary>
        /// Returns false when a train is within announce distance and some crossing on the route is
        /// in that train's closing list while being either not down or not safe for the route.
        /// Along the way, a down crossing that is not yet route-locked and has a closure request
        /// gets route-locked. With no train in announce distance, nothing is inspected and the
        /// result is true.
        /// </summary>
        public static bool CrossingsOKForRoute(Route route, Sim simulation, bool LockCrossing)
        {
            bool result = true;
            List<RRCrossing> crossingsToClose = new List<RRCrossing>();
            if (TrainInAnnounceDistance(simulation, route, ref crossingsToClose))
            {
                for (int i = 0; i < route.Items.Length; i++)
                {
                    if (route.Items[i].AsObject is Track)
                    {
                        Track track = route.Items[i].AsTrack;
                        foreach (RRCrossing crossing in track.Crossings.ToArray())
                        {
                            if ((crossing.IsDown) && (!crossing.RouteLocked) && (crossing.TrainsThatRequestedClosure.Count > 0))
                            {
                                crossing.RouteLocked = true;
                            }
                            if ((!crossing.IsSafeForRoute) || (!crossing.IsDown))
                            {
                                if (crossingsToClose.Contains(crossing))
                                {
                                    result = false;
                                    if (!LockCrossing)
                                    {
                                        // The break leaves only the current track's crossing loop,
                                        // so later tracks are still checked. With LockCrossing
                                        // true, every crossing is visited.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when a train heading in the signal's direction is within announce distance of the
        /// queue from RRCrossingQueue, which fills crossingsToClose through
        /// RRCrossing.TrainInAnnounceDistance. It is also true when the start track is dark
        /// territory: then every crossing on the route is flagged
        /// ShouldBeClosedForRouteFromDarkTerritory and added to the list.
        /// </summary>
        private static bool TrainInAnnounceDistance(Sim simulation, Route route, ref List<RRCrossing> crossingsToClose)
        {
            bool result = false;
            ConsistQueue queue = RRCrossingQueue(simulation, route);
            if (queue.Count > 0)
            {
                List<Consist> trains = simulation.consistList.GetAnyTrainsGoing(Consist.Sig2Veh(route.StartSignal.SignalDirection));
                foreach (Consist train in trains)
                {
                    // The first train that reports announce distance ends the search; crossings
                    // already collected for it stay in the list.
                    if (RRCrossing.TrainInAnnounceDistance(queue, train, ref crossingsToClose))
                    {
                        result = true;
                        break;
                    }
                }
            }
            if(route.StartSignal.StartTrack != null)
            {
                if(route.StartSignal.StartTrack.IsDarkTerritory)
                {
                    for (int i = 0; i < route.Items.Length; i++)
                    {
                        if (route.Items[i].AsObject is Track)
                        {
                            Track track = route.Items[i].AsTrack;
                            foreach (RRCrossing crossing in track.Crossings.ToArray())
                            {
                                crossing.ShouldBeClosedForRouteFromDarkTerritory = true;
                                crossingsToClose.Add(crossing);
                            }
                        }
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// True when any route track has a stop-thru in the signal's direction whose deoccupation
        /// track is occupied; the first match ends the search.
        /// </summary>
        private static bool PrevTrackOccupied(Route route)
        {
            bool result = false;
            for (int i = 0; i < route.Items.Length; i++)
            {
                if (route.Items[i].AsObject is Track)
                {
                    Track track = route.Items[i].AsTrack;
                    if (route.StartSignal.SignalDirection == Direction.Left)
                    {
                        if (track.HasStopThruLeft && track.StopButtonLeft.HasDeoccRequirement && track.StopButtonLeft.DeoccTrack.Occupied)
                        {
                            result = true;
                            break;
                        }
                    }
                    else
                        if (track.HasStopThruRight && track.StopButtonRight.HasDeoccRequirement && track.StopButtonRight.DeoccTrack.Occupied)
                        {
                            result = true;
                            break;
                        }
                }
            }
            return result;
        }

        #region Lock Opposite Movement
        
        internal delegate void LockOppMovement(Sim simulation, Route route);

        /// <summary>
        /// Sets every route track's direction to the signal's direction. An exception on one item
        /// is caught and the loop moves on, so the remaining tracks are still set.
        /// </summary>
        internal static void LockOppositeMovement(Sim simulation, Route route)
        {
            for (int i = 0; i < route.Items.Length; i++)
            {
                try
                {
                    RouteItem item = route.Items[i];
                    if (item.AsObject is Track)
                    {
                        Track track = item.AsTrack;
                        track.direction = route.StartSignal.SignalDirection;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Throws a switch for the route.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="sw">The switch.</param>
        /// <param name="state">The required state.</param>
        /// <param name="incrRouteCount">Whether or not to increment route count.</param>
        /// <param name="lockForFlank">Whether or not to lock the switch for flank protection.</param>
        internal delegate void ThrowSw(Route route, Switch sw, Switch.State state, bool incrRouteCount, bool lockForFlank);

        /// <summary>
        /// Works in two passes for Normal or Reverse. First, the switch and its coupled partner
        /// start moving only when no route or occupancy holds them and they are not already there,
        /// and flanks are started via CheckForFlanksWithSwitch. Second, each unlocked one gets the
        /// commanded state, then Route is set to 1 and LockedForFlank is set as asked. Because the
        /// first pass runs before Route is set, a switch in its first route still moves. Other
        /// states do nothing; exceptions are caught.
        /// </summary>
        public static void ThrowRouteSwitch(Route route, Switch sw, Switch.State state, bool incrRouteCount, bool LockForFlank)
        {
            try
            {
                if (state == Switch.State.Normal)
                {
                    if ((sw.Route == 0) && (sw.Occupancy == 0))
                    {
                        if (sw.SwitchStateRealLife != Switch.State.Normal)
                        {
                            sw.SwitchStateRealLife = Switch.State.GoingToNormal;
                        }
                    }
                    if (sw.CoupledWith != null)
                    {
                        if ((sw.CoupledWith.Route == 0) && (sw.CoupledWith.Occupancy == 0))
                        {
                            if (sw.CoupledWith.SwitchStateRealLife != Switch.State.Normal)
                            {
                                sw.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
                            }
                        }
                    }

                    if (sw.SwitchFlanks.Count > 0)
                    {
                        CheckForFlanksWithSwitch(sw, state);
                    }
                }
                if (state == Switch.State.Reverse)
                {
                    if ((sw.Route == 0) && (sw.Occupancy == 0))
                    {
                        if (sw.SwitchStateRealLife != Switch.State.Reverse)
                        {
                            sw.SwitchStateRealLife = Switch.State.GoingToReverse;
                        }
                    }
                    if (sw.CoupledWith != null)
                    {
                        if ((sw.CoupledWith.Route == 0) && (sw.CoupledWith.Occupancy == 0))
                        {
                            if (sw.CoupledWith.SwitchStateRealLife != Switch.State.Reverse)
                            {
                                sw.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
                            }
                        }
                    }

                    if (sw.SwitchFlanks.Count > 0)
                    {
                        CheckForFlanksWithSwitch(sw, state);
                    }
                }

                if (state == Switch.State.Normal)
                {
                    if (!sw.Locked)
                    {
                        // Sound is suppressed when the switch was already commanded to this state,
                        // so re-commanding it is silent. The coupled switch is always commanded
                        // silently, and SuppressSound is reset to false after each assignment.
                        bool suppress = sw.CommandedState == Switch.State.Normal;
                        sw.SuppressSound = suppress;
                        sw.CommandedState = Switch.State.Normal;
                        sw.SuppressSound = false;

                        if (sw.CoupledWith != null)
                        {
                            if (!sw.CoupledWith.Locked)
                            {
                                sw.CoupledWith.SuppressSound = true;
                                sw.CoupledWith.CommandedState = Switch.State.Normal;
                                sw.CoupledWith.SuppressSound = false;
                            }
                        }
                    }
                    if (incrRouteCount)
                    {
                        sw.Route = 1;
                    }
                    if (LockForFlank)
                    {
                        sw.LockedForFlank = true;
                    }
                }

                if (state == Switch.State.Reverse)
                {
                    if (!sw.Locked)
                    {
                        bool suppress = Switch.State.Reverse == sw.CommandedState;
                        sw.SuppressSound = suppress;
                        sw.CommandedState = Switch.State.Reverse;
                        sw.SuppressSound = false;

                        if (sw.CoupledWith != null)
                        {
                            if (!sw.CoupledWith.Locked)
                            {
                                sw.CoupledWith.SuppressSound = true;
                                sw.CoupledWith.CommandedState = Switch.State.Reverse;
                                sw.CoupledWith.SuppressSound = false;
                            }
                        }
                    }
                    if (incrRouteCount)
                    {
                        sw.Route = 1;
                    }
                    if (LockForFlank)
                    {
                        sw.LockedForFlank = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For each flank entry tied to the requested state, an unlocked flank switch not commanded
        /// to its required position starts moving there. Its coupled partner moves too, if that
        /// partner is also unlocked. Only SwitchStateRealLife is set; the commanded state is not
        /// changed here.
        /// </summary>
        private static void CheckForFlanksWithSwitch(Switch sw, Switch.State state)
        {
            foreach (FlankProtection flank in sw.SwitchFlanks)
            {
                if (flank.ThisPosition == state)
                {
                    if ((!flank.FlankSwitch.Locked) && (flank.FlankSwitch.CommandedState != flank.RequiredPosition))
                    {
                        if ((flank.FlankSwitch.CoupledWith != null) && (!flank.FlankSwitch.CoupledWith.Locked))
                        {
                            if (flank.RequiredPosition == Switch.State.Normal)
                            {
                                flank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToNormal;
                                flank.FlankSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
                            }
                            if (flank.RequiredPosition == Switch.State.Reverse)
                            {
                                flank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToReverse;
                                flank.FlankSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
                            }
                        }
                        else
                        {
                            if (flank.RequiredPosition == Switch.State.Normal)
                            {
                                flank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToNormal;
                            }
                            if (flank.RequiredPosition == Switch.State.Reverse)
                            {
                                flank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToReverse;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the switch to white.
        /// </summary>
        /// <param name="sw">The switch.</param>
        internal delegate void IncrRouteSw(Switch sw);
        /// <summary>
        /// Only sets LockedAsSwitchNotInRoute. FinalLinkedSwitchesLocking queues it for switches
        /// linked from route tracks that lie outside the route.
        /// </summary>
        public static void IncrRouteSwitch(Switch sw)
        {
            sw.LockedAsSwitchNotInRoute = true;
        }

        /// <summary>
        /// Activates the flank.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="flank">The flank.</param>
        internal delegate void ActivateFl(Route route, Flank flank);

        /// <summary>
        /// Handles three kinds of flank item. A plain item, with neither Wish nor LiberalWish, is
        /// always thrown and locked for flank, even if it is already in place. A Wish item is
        /// thrown and locked only when it is unlocked and not already commanded to its state. A
        /// LiberalWish item is thrown under the same condition but not locked for flank. An item
        /// with both flags is treated as a Wish, and none of these throws sets the switch's Route.
        /// </summary>
        public static void ActivateFlank(Route route, Flank flank)
        {
            for (int i = 0; i < flank.Count; i++)
            {
                FlankItem item = flank[i];
                if ((!item.Wish) && (!item.LiberalWish))
                {
                    ThrowRouteSwitch(route, item.Item, item.RequiredState, false, true);
                }
                else
                {
                    if (item.Wish)
                    {
                        if ((!item.Item.Locked) && (item.Item.CommandedState != item.RequiredState))
                        {
                            ThrowRouteSwitch(route, item.Item, item.RequiredState, false, true);
                        }
                    }
                    else
                    {
                        if ((item.LiberalWish) && (!item.Item.Locked) && (item.Item.CommandedState != item.RequiredState))
                        {
                            ThrowRouteSwitch(route, item.Item, item.RequiredState, false, false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Try to find a route that is set from the given signal to the given endbutton.
        /// </summary>
        /// <param name="simulation">The simulation object.</param>
        /// <param name="endbutton">The endbutton to look for.</param>
        /// <returns>null if no possible route could be found, otherwise a route.</returns>
        public static Route FindRoute(Sim simulation, EndButton endbutton)
        {
            // Returns the first route, in activeSignals order, from an active signal to the end
            // button that passes three aspect checks. A candidate is skipped when its signal is
            // TurnedUpActivated but the route is not fleetable. It is also skipped when a red end
            // button is used without TurnedDownActivated, or a dark-territory button of
            // DarkTerritoryType is used without it. Each skip writes its reason to RouteStatus, so
            // when nothing passes, the last reason found remains. An end button not in
            // simulation.endbuttons gives null at once.
            Route route = null;
            int endButtonIndex = simulation.endbuttons.IndexOf(endbutton);
            if (endButtonIndex >= 0 && endButtonIndex < simulation.endbuttons.Count)
            {
                foreach (Signal signal in simulation.activeSignals)
                {
                    RouteCheck routeCheck;
                    Route nextRoute = simulation.routeList.FindRoute(signal, endbutton, out routeCheck);
                    if (nextRoute != null)
                    {
                        bool invalidRTB = false;
                        bool invalidBB = false;
                        bool invalidVCVL = false;

                        if ((nextRoute.StartSignal.SignalAspect == Signal.VisualAspect.TurnedUpActivated) && (!nextRoute.Fleetable))
                        {
                            invalidVCVL = true;
                            simulation.routeList.RouteStatus = RouteErrors.RouteNotFleetable;
                        }

                        if ((endbutton.ButtonType == EndButton.Type.Red) || (endbutton.ButtonType == EndButton.Type.RedDown) || (endbutton.ButtonType == EndButton.Type.RedUp))
                        {
                            if (nextRoute.StartSignal.SignalAspect != Signal.VisualAspect.TurnedDownActivated)
                            {
                                invalidRTB = true;
                                simulation.routeList.RouteStatus = RouteErrors.RouteMustBeROSToWrongLine;
                            }
                        }

                        if ((endbutton.DarkTerritory) && (endbutton.DarkTerritoryType) && (nextRoute.StartSignal.SignalAspect != Signal.VisualAspect.TurnedDownActivated))
                        {
                            invalidBB = true;
                            simulation.routeList.RouteStatus = RouteErrors.RouteMustBeROS;
                        }

                        if ((invalidRTB) || (invalidBB) || (invalidVCVL))
                        {
                            continue;
                        }
                        route = nextRoute;
                        if (simulation.Console != null)
                        {
                            simulation.Console.Write("Found Route: ", Severity.Info);
                            simulation.Console.Write(route.HoverText, Severity.Info);
                        }
                        break;
                    }
                    else
                    {
                        // The warning is written once for each active signal without a route to
                        // this button, even when a later signal has one.
                        if (simulation.Console != null)
                        {
                            simulation.Console.Write("No Settable Routes Found!", Severity.Warning);
                        }
                    }
                }
            }
            return route;
        }
        #endregion

        #endregion

        #region Occupy/deoccupy helpers   

        /// <summary>
        /// Resets the signal aspect when the first track of the route gets occupied.
        /// </summary>
        /// <param name="signal"></param>
        public static void TrackFirstOccupy(Signal signal)
        {
            // PushForwardUITrainID runs first, while the route is still attached to the signal.
            PushForwardUITrainID(signal);
            // TurnedDownProceed goes to Normal for a VCVL signal, otherwise to TurnedDown unless
            // CALLONROUTESNOTAUTORESET is true; both cases detach the route. TurnedUpProceed goes
            // to TurnedUp but keeps the route attached. Proceed goes to Normal and detaches. Every
            // change also clears EnabledForProceed and WasProceed, and other aspects are left
            // alone.
            if (signal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
            {
                if (signal.IsVCVL)
                {
                    signal.SignalAspect = Signal.VisualAspect.Normal;
                    signal.DetachRoute();
                    signal.EnabledForProceed = false;
                    signal.WasProceed = false;
                }
                else
                {
                    if (!(bool)signal.simulation.Settings["CALLONROUTESNOTAUTORESET"])
                    {
                        signal.SignalAspect = Signal.VisualAspect.TurnedDown;
                        signal.DetachRoute();
                        signal.EnabledForProceed = false;
                        signal.WasProceed = false;
                    }
                }
            }
            else
            {
                if (signal.SignalAspect == Signal.VisualAspect.TurnedUpProceed)
                {
                    signal.SignalAspect = Signal.VisualAspect.TurnedUp;
                    signal.EnabledForProceed = false;
                    signal.WasProceed = false;
                }
                else if (signal.SignalAspect == Signal.VisualAspect.Proceed)
                {
                    signal.SignalAspect = Signal.VisualAspect.Normal;
                    signal.DetachRoute();
                    signal.EnabledForProceed = false;
                    signal.WasProceed = false;
                }
            }
        }

        /// <summary>
        /// Moves the train label from the signal's start track to the route's last track and clears
        /// it on the start track. If the start track has no label, a generated "*" label is used: a
        /// virtual signal writes it only when the last track has none, and any other signal
        /// overwrites. Without an attached route nothing happens, and exceptions, such as from a
        /// null start or last track, are caught.
        /// </summary>
        internal static void PushForwardUITrainID(Signal signal)
        {
            try
            {
                if (signal.AttachedRoute != null)
                {
                    Track lastTrack = signal.AttachedRoute.LastTrack;
                    if (signal.StartTrack.UI_Train_ID == "")
                    {
                        if (signal.IsVirtual)
                        {
                            if (string.IsNullOrEmpty(lastTrack.UI_Train_ID))
                            {
                                lastTrack.UI_Train_ID = "*" + signal.simulation.GetErrorTrainNumber();
                            }
                        }
                        else
                        {
                            lastTrack.UI_Train_ID = "*" + signal.simulation.GetErrorTrainNumber();
                        }
                    }
                    else
                    {
                        lastTrack.UI_Train_ID = signal.StartTrack.UI_Train_ID;
                    }
                    signal.StartTrack.UI_Train_ID = "";
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Puts the route in wait mode when a train occupies a track half way the route. Effectively it puts the route back in wait mode, so trains will not pass the signal.
        /// </summary>
        /// <param name="simulation">The simulation object.</param>
        /// <param name="signal">The signal object.</param>
        /// <param name="track">The track object.</param>
        public static void TrackNonFirstOccupy(Sim simulation, Signal signal, Track track)
        {
            // Reacts only while a route is attached. Unless the aspect is TurnedDownProceed, a
            // train entering a later track out of sequence puts the route back into wait mode,
            // which lowers a proceed aspect and queues a fresh proceed check. A TurnedUpActivated
            // route is then re-enabled for proceed.
            if (signal.AttachedRoute != null)
            {
                if ((signal.SignalAspect != Signal.VisualAspect.TurnedDownProceed) && (OutOfSequence(simulation, signal, track)))
                {
                    PutRouteInWaitMode(simulation, signal.AttachedRoute);
                }

                if (signal.AttachedRoute.StartSignal.SignalAspect == Signal.VisualAspect.TurnedUpActivated)
                {
                    signal.AttachedRoute.StartSignal.EnabledForProceed = true;
                }
            }
        }

        /// <summary>
        /// Returns false only when a consist running with this signal's attached route has its head
        /// on the given track. The result is true when no consist runs with that route, and also
        /// when such consists exist but none has its head there. Only routes that start at this
        /// signal and equal its attached route are considered.
        /// </summary>
        private static bool OutOfSequence(Sim simulation, Signal signal, Track track)
        {
            bool result = true;
            bool trainComingWithThisRoute = false;
            foreach (Route route in simulation.routeList)
            {
                if (route.StartSignal == signal)
                {
                    if (route == route.StartSignal.AttachedRoute)
                    {
                        foreach (Consist consist in simulation.consistList)
                        {
                            if (consist.ConsistRoute == route)
                            {
                                trainComingWithThisRoute = true;
                                if (consist.Head == track)
                                {
                                    result = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!result)
                {
                    break;
                }
            }
            if (!trainComingWithThisRoute)
            {
                return true;
            }

            return result;
        }

        #endregion

        #region SuperRouting

        /// <summary>
        /// Try to find a superroute that is set from the given signal to the given endbutton.
        /// </summary>
        /// <param name="sim">The simulation object.</param>
        /// <param name="endbutton">The endbutton to look for.</param>
        /// <returns>null if no possible route could be found, otherwise a route.</returns>
        internal static SuperRoute FindSuperRouteThroughNetwork(Sim sim, EndButton endbutton)
        {
            // For each active signal, network paths to the end button are generated, cleaned and
            // split into legs. A path is kept when its first leg starts at the active signal and
            // its last leg ends at, or passes via, the requested button. Each leg is replaced by
            // the best route from FindRoutes and FindBestRoute, and FindBestSuperRoute picks and
            // checks the winner across all signals.
            List<SuperRoute> routes = new List<SuperRoute>();
            RouteNetwork network = sim.routeList.network;
            foreach (Signal signal in sim.activeSignals)
            {
                List<List<string>> superroutes = network.GenerateSuperRouteForSignal(signal.Description, endbutton.FriendlyName);
                network.CleanSuperRoutes(ref superroutes);
                List<SRoute> foundSuperRoutes = new List<SRoute>();
                foreach (List<string> superroute in superroutes)
                {
                    SRoute foundSuperRoute = new SRoute();
                    TempRoute currentRoute = null;
                    foreach (string route in superroute)
                    {
                        if (network.IsSignal(route))
                        {
                            // A new leg opens on any signal key when none is open, and a later
                            // same-direction signal replaces the start of an open leg.
                            if (currentRoute == null)
                            {
                                currentRoute = new TempRoute();
                            }
                            Signal startSignal = network.Get(route).SimObject as Signal;
                            if (startSignal.SignalDirection == signal.SignalDirection)
                            {
                                currentRoute.StartSignal = startSignal;
                            }
                        }
                        else if (network.IsEndButton(route))
                        {
                            EndButton endSignal = network.Get(route).SimObject as EndButton;
                            if (currentRoute != null)
                            {
                                if (!endSignal.IsViaButton)
                                {
                                    // An end button on the left closes a leg for a right-facing
                                    // signal, and one on the right closes a leg for a left-facing
                                    // signal; other non-via buttons are passed over.
                                    if (((endSignal.direction == EndButton.Direction.Left) && (signal.SignalDirection == Direction.Right)) ||
                                        ((endSignal.direction == EndButton.Direction.Right) && (signal.SignalDirection == Direction.Left)))
                                    {
                                        currentRoute.EndSignal = endSignal;
                                        foundSuperRoute.InternalRoutes.Add(currentRoute);
                                        currentRoute = null;
                                    }
                                }
                                else
                                {
                                    // A via button is stored on the open leg even when it is not
                                    // the requested one, and a later via overwrites it.
                                    currentRoute.Via = endSignal;
                                    if (endbutton == endSignal)
                                    {
                                        foundSuperRoute.InternalRoutes.Add(currentRoute);
                                        currentRoute = null;
                                    }
                                }
                            }
                        }
                    }
                    foundSuperRoutes.Add(foundSuperRoute);
                }
                List<SRoute> possibleSuperRoutesForPlayers = new List<SRoute>();
                if (foundSuperRoutes.Count > 0)
                {
                    for (int i = 0; i < foundSuperRoutes.Count; i++)
                    {
                        if (foundSuperRoutes[i].InternalRoutes.Count > 0)
                        {
                            Signal correctSignalStart = foundSuperRoutes[i].InternalRoutes[0].StartSignal;
                            EndButton correctSignalEnd = foundSuperRoutes[i].InternalRoutes[foundSuperRoutes[i].InternalRoutes.Count - 1].EndSignal;
                            EndButton correctSignalVia = foundSuperRoutes[i].InternalRoutes[foundSuperRoutes[i].InternalRoutes.Count - 1].Via;
                            if ((correctSignalStart == signal) && (correctSignalEnd == endbutton))
                            {
                                possibleSuperRoutesForPlayers.Add(foundSuperRoutes[i]);
                            }
                            else if ((correctSignalStart == signal) && (correctSignalVia == endbutton))
                            {
                                possibleSuperRoutesForPlayers.Add(foundSuperRoutes[i]);
                            }
                        }
                    }
                }
                foreach (SRoute foundSuperroute in possibleSuperRoutesForPlayers)
                {
                    SuperRoute routeToAdd = new SuperRoute("");
                    foreach (TempRoute tempRoute in foundSuperroute.InternalRoutes)
                    {
                        EndButton end = tempRoute.EndSignal;
                        // When the requested button is a via and this leg passes it, the leg's
                        // route is looked up to the via instead of to the leg's end.
                        if ((endbutton.IsViaButton) && (tempRoute.Via == endbutton))
                        {
                            end = tempRoute.Via;
                        }
                        List<Route> bestRoutes = sim.routeList.FindRoutes(tempRoute.StartSignal, end);
                        if (bestRoutes.Count == 0)
                        {
                            break;
                        }
                        Route bestRoute = sim.routeList.FindBestRoute(bestRoutes);
                        routeToAdd.Add(bestRoute);
                    }
                    routes.Add(routeToAdd);
                }
            }
            SuperRoute bestOne = FindBestSuperRoute(sim, routes);
            return bestOne;
        }

        /// <summary>
        /// Holds the legs of one candidate superroute; Contents joins each leg's ToString with
        /// three spaces for the debugger display.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Contents}")]
        private class SRoute
        {
            public string Contents
            {
                get
                {
                    StringBuilder s = new StringBuilder();
                    foreach (var item in InternalRoutes)
                    {
                        s.Append(item);
                        s.Append("   ");
                    }
                    return s.ToString();
                }
            }

            public List<TempRoute> InternalRoutes
            {
                get;
                set;
            }

            public SRoute()
            {
                InternalRoutes = new List<TempRoute>();
            }
        }

        /// <summary>
        /// One leg of a candidate: a start signal, an end button and an optional via. Priority is
        /// only read for display and Equals, and the search never assigns it.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{StartSignal} -> {EndSignal}  Prio: {Priority}")]
        private class TempRoute
        {
            public Signal StartSignal
            {
                get;
                set;
            }

            public EndButton EndSignal
            {
                get;
                set;
            }

            public int Priority
            {
                get;
                set;
            }

            public EndButton Via
            {
                get;
                set;
            }

            public override string ToString()
            {
                return String.Format("{0} -> {1}  Prio: {2}", this.StartSignal, this.EndSignal, this.Priority);
            }

            /// <summary>
            /// Equal when start, end, via and priority all match; null or a non-TempRoute gives
            /// false.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool result = false;
                TempRoute temp = obj as TempRoute;
                if (((temp != null) && (temp.StartSignal == this.StartSignal)) && ((temp.EndSignal == this.EndSignal) && (temp.Via == this.Via)) && (temp.Priority == this.Priority))
                {
                    result = true;
                }
                return result;
            }

            public TempRoute()
            {
            }
        }

        /// <summary>
        /// Picks the SuperRoute with the highest Priority, keeping the earliest on ties; for
        /// example, priorities 3, 7, 7 select the first 7. Only that one is passed to
        /// CheckSuperRoute, and if it fails, null is returned without trying lower candidates. An
        /// empty list gives null.
        /// </summary>
        public static SuperRoute FindBestSuperRoute(Sim sim, List<SuperRoute> superRoutes)
        {
            SuperRoute bestSuperRoute = null;
            int bestValue = int.MinValue;
            foreach (SuperRoute superRoute in superRoutes)
            {
                if (superRoute.Priority > bestValue)
                {
                    bestSuperRoute = superRoute;
                    bestValue = superRoute.Priority;
                }
            }

            if (bestSuperRoute != null)
            {
                if (!CheckSuperRoute(sim, bestSuperRoute))
                {
                    bestSuperRoute = null;
                }
            }
            return bestSuperRoute;
        }

        /// <summary>
        /// Searches the predefined superroutes instead of the network. The first one starting at an
        /// active signal and ending at the button is taken, and the search stops there even when
        /// CheckSuperRoute rejects it, which gives null.
        /// </summary>
        internal static SuperRoute FindSuperRoute(Sim sim, EndButton endbutton)
        {
            SuperRoute superRouteToSet = null;
            bool foundRoute = false;
            foreach (Signal signal in sim.activeSignals)
            {
                foreach (SuperRoute route in sim.routeList.SuperRoutes)
                {
                    if (route.StartSignal == signal && route.EndButtonForSuperRoute == endbutton)
                    {
                        if (CheckSuperRoute(sim, route))
                        {
                            superRouteToSet = route;
                        }
                        foundRoute = true;
                        break;
                    }
                }
                if (foundRoute)
                {
                    break;
                }
            }
            return superRouteToSet;
        }

        /// <summary>
        /// Checks each leg in order and stops at the first failure. A leg needs a start aspect of
        /// Activated or Normal and free track. Danger labels on its end button or start signal fail
        /// it unless SUPERROUTEEXPERT is set. Its CheckRoute flags must show switches fine,
        /// flanking available, and no opposite movement, block or in-use problem. The first leg,
        /// and any later leg whose start signal is inactive, must also lack opposite-signal and
        /// stop-thru problems. A later leg with an active start signal fails, and an empty
        /// superroute passes.
        /// </summary>
        internal static bool CheckSuperRoute(Sim sim, SuperRoute super)
        {
            bool superRouteOk = true;
            foreach (Route currentRoute in super)
            {
                RouteCheck info = RouteList.CheckRoute(sim, currentRoute);
                if ((currentRoute.StartSignal.SignalAspect != Signal.VisualAspect.Activated) && (currentRoute.StartSignal.SignalAspect != Signal.VisualAspect.Normal))
                {
                    superRouteOk = false;
                    break;
                }
                if (currentRoute.Occupied)
                {
                    superRouteOk = false;
                    // Only the occupied and danger-label failures record a RouteStatus reason; the
                    // other failures leave it unchanged.
                    sim.routeList.RouteStatus = RouteErrors.RouteTrackInSuperRouteOccupied;
                    break;
                }

                if (currentRoute.EndButtonForRoute.HasDangerLabel() && !(bool)sim.Settings["SUPERROUTEEXPERT"])
                {
                    superRouteOk = false;
                    sim.routeList.RouteStatus = RouteErrors.RouteDangerLabelFoundInSuperRoute;
                    break;
                }

                if (currentRoute.StartSignal.HasDangerLabel() && !(bool)sim.Settings["SUPERROUTEEXPERT"])
                {
                    superRouteOk = false;
                    sim.routeList.RouteStatus = RouteErrors.RouteDangerLabelFoundInSuperRoute;
                    break;
                }

                if ((info.switchesCheck) && (!info.oppositeMovement) && (info.flankingAvailable) && (!info.autoblocksectionProblem) && (!info.partOfRouteInUse))
                {
                    if ((super.IndexOf(currentRoute) == 0) || (!info.startSignalActive))
                    {
                        if (info.oppositeSignalProblem)
                        {
                            superRouteOk = false;
                            break;
                        }
                        if (info.stopthruProblem)
                        {
                            superRouteOk = false;
                            break;
                        }
                        continue;
                    }
                }
                superRouteOk = false;
                break;
            }
            return superRouteOk;
        }

        /// <summary>
        /// Sets the legs in order. Every leg after the first has its start signal put to Activated
        /// before SetRoute, while the first keeps its current aspect. When the last leg ends at a
        /// via, its start signal joins activeSignals, so FindRoute and the superroute searches can
        /// start from it.
        /// </summary>
        internal static void SetSuperRoute(Sim sim, SuperRoute potentialSuperRoute)
        {
            for (int i = 0; i < potentialSuperRoute.Count; i++)
            {
                Route route = potentialSuperRoute[i];
                if (potentialSuperRoute.IndexOf(route) != 0)
                {
                    route.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
                }
                SetRoute(sim, route);
                if ((i == potentialSuperRoute.Count - 1) && (route.EndsAtVia))
                {
                    sim.activeSignals.Add(route.StartSignal);
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the track queue for announce-distance checks: the signal's start track, then
        /// route tracks up to and including the first one carrying crossings. If no route track has
        /// a crossing, the queue is flushed before it is returned.
        /// </summary>
        internal static ConsistQueue RRCrossingQueue(Sim simulation, Route route)
        {
            bool crossingFoundFlag = false;
            ConsistQueue queue = new ConsistQueue();
            queue.Enqueue(route.StartSignal.StartTrack);
            for (int i = 0; i < route.Items.Length; i++)
            {
                if (route.Items[i].AsObject is Track)
                {
                    Track track = route.Items[i].AsTrack;
                    queue.Enqueue(track);
                    if (track.Crossings.Count > 0)
                    {
                        crossingFoundFlag = true;
                        break;
                    }
                }
            }

            if (!crossingFoundFlag)
            {
                queue.Flush();
            }
            return queue;
        }
    }
}
