using System;
using System.Collections.Generic;
using System.Linq;
using RenviRen.Simulation;
using System.Timers;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using static RenviRen.Serialization.SimLoadSave;
using Common.Helpers;
using System.Runtime.CompilerServices;
using RenviRen.Vehicles;
using RenviRen.Interlocking;

namespace RenviRen.GamePlay {
    /// <summary>
    /// Responsible for managing power cycles in between which all systems should be unavailable and certain parts require manual intervening.
    /// Moreso, retrieves failures and output states and distributes these.
    /// </summary>
    public class PowerCycleManager {
        private string id;
        public string ID {
            get {
                return id;
            }
            set {
                id = value;
            }
        }

        private string friendlyName;
        public string FriendlyName {
            get {
                return friendlyName;
            }
            set {
                friendlyName = value;
            }
        }

        /// <summary>
        /// DateTime.MaxValue means "not scheduled"; every time field here uses it as the idle
        /// value.
        /// </summary>
        private DateTime timeToCutPower = DateTime.MaxValue;
        /// <summary>
        /// Date when to cut power.
        /// </summary>
        public DateTime TimeToCutPower {
            get {
                return timeToCutPower;
            }
            set {
                timeToCutPower = value;
                StateChange();
            }
        }

        private void StateChange() {
            if (stateChange != null) {
                stateChange();
            }
        }

        private bool powerChangeInEffect;
        /// <summary>
        /// True when a state change (power cut, resume) is in effect. This occurs asynchronously so a flag is neccesary to determine such state, ensuring it is not retriggered if already underway.
        /// </summary>
        public bool PowerChangeInEffect {
            get {
                return powerChangeInEffect;
            }
            set {
                powerChangeInEffect = value;
                StateChange();
            }
        }
        /// <summary>
        /// False when power for the spawnable systems is cut
        /// </summary>
        private bool powered = true;
        public bool Powered {
            get {
                return powered;
            }
            set {
                // Going from unpowered to powered lights the switch reset button, which blocks
                // Available until it is cleared.
                if (powered != value) {
                    if (value && !powered) {
                        // This runs before powered is set, so the reset is raised while the
                        // manager still reads as unpowered.
                        SwitchReset = true;
                    }
                    powered = value;
                    DrawPowerLight(value);
                }
            }
        }
        /// <summary>
        /// True when the systems are available and false when not
        /// </summary>
        public bool Available {
            // Available is true only when no cut, resume or switch reset is pending and the reset
            // button is dark.
            get {
                //if time to cut power is set
                if (TimeToCutPower < DateTime.MaxValue) {
                    return false;
                }
                //if time to resume power is set
                if (TimeToResumePower < DateTime.MaxValue) {
                    return false;
                }
                //if reset switches is lit
                if (SwitchReset) {
                    return false;
                }
                if (TimeToResetSwitches < DateTime.MaxValue) {
                    return false;
                }
                //only then power manager is available
                return true;
            }
        }
        /// <summary>
        /// True for active switch reset
        /// </summary>
        private bool switchReset;
        public bool SwitchReset {
            get {
                return switchReset;
            }
            // Clearing a lit reset is refused unless every non-permissive signal shows stop; a
            // refused set changes nothing and raises no event.
            set {
                //update (unlight) only when all checks are true as in below
                if (SwitchReset) {
                    if (PowerReturnChecksAreTrue()) {
                        switchReset = value;
                        DrawSwitchReset(value);
                        // After a clear is accepted, route revocation is scheduled two simulation
                        // minutes later.
                        TimeToResetSwitches = simulation.timer.Now.AddMinutes(2);
                    }
                } else {
                    switchReset = value;
                    DrawSwitchReset(value);
                    StateChange();
                }
            }
        }

        private void DrawSwitchReset(bool value) {
            // The reset button is matched by ID; when none matches, nothing is drawn.
            var srb = simulation.switchResetButtons.Find(b => b.ID == ID);
            if (srb != null) {
                simulation.DrawSignalReset(value, srb.Location);
                srb.Lit = value;
                simulation.DrawBlooms(srb);
            }
        }

        private void DrawPowerLight(bool value) {
            var srb = simulation.switchResetButtons.Find(b => b.ID == ID);
            if (srb != null) {
                simulation.DrawPowerLight(value, srb.LightLocation);
            }
        }

        private DateTime timeToResumePower = DateTime.MaxValue;
        /// <summary>
        /// date when to resume power after a failure
        /// </summary>
        public DateTime TimeToResumePower {
            get {
                return timeToResumePower;
            }
            set {
                timeToResumePower = value;
                StateChange();
            }
        }

        private DateTime timeToResetSwitches = DateTime.MaxValue;
        public DateTime TimeToResetSwitches {
            get {
                return timeToResetSwitches;
            }
            set {
                timeToResetSwitches = value;
                StateChange();
            }
        }
        /// <summary>
        /// holds a track collection to manage
        /// </summary>
        List<Switch> switches;
        List<Track> tracks;
        List<Signal> signals;

        Sim simulation;

        public event PowerCycleManagerStateChange stateChange;

        /// <summary>
        /// Creates a power cycle manager and hooks it to the simulation timer
        /// </summary>
        /// <param name="simulation">taking reference of the simulator</param>
        /// <param name="ID">does the PCM have an ID?</param>
        public PowerCycleManager(Sim simulation, string ID) {
            this.simulation = simulation;
            tracks = new List<Track>();
            switches = new List<Switch>();
            signals = new List<Signal>();
            this.ID = ID;
            simulation.timer.OnTick += timer_OnTick;
        }

        /// <summary>
        /// Checks the ticker if time has passed for cutting power, re-establishing power or resetting switches
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_OnTick(object sender, EventArgs e) {
            // A cut fires on the first tick past its time and schedules power back 15 to 29
            // seconds later, since Random.Next excludes the upper bound.
            if (TimeToCutPower < simulation.timer.Now) {
                TriggerYardPowerFailure();
                TimeToResumePower = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(15, 30));
                // Cleared last so that this block does not fire again on the next tick.
                TimeToCutPower = DateTime.MaxValue;
            }

            if (TimeToResumePower < simulation.timer.Now) {
                // Cleared before resuming, so the StateChange raised inside the resume already
                // sees no pending resume.
                TimeToResumePower = DateTime.MaxValue;
                TriggerYardPowerResume();
            }

            //is the time for switch reset off
            if (TimeToResetSwitches < simulation.timer.Now) {
                TimeToResetSwitches = DateTime.MaxValue;
                //if poer is also on
                if (Powered) {
                    RevokeAllRevokableRoutes();
                    foreach (Track track in tracks) {
                        track.CheckLinkedSwitchesAfterDecascading();
                    }


                }
            }
        }

        /// <summary>
        /// Only routes from non-permissive signals whose first track is unoccupied are dropped, by
        /// clearing that track's cascade reference in the signal's direction.
        /// </summary>
        private void RevokeAllRevokableRoutes() {
            //make sure that only set or .. it should be, only set or cancelled routes remain
            foreach (Signal signal in signals) {
                //next check if route is not a permanent route
                if (!signal.IsPermissive) {
                    //next check if signal has a first track
                    if (signal.FirstTrack != null) {
                        //next check if track, of course, is not occupied
                        if (!signal.FirstTrack.Occupied) {
                            //next, having passed all that, revoke the route
                            if (signal.SignalDirection == Direction.Left) {
                                signal.FirstTrack.CascadeReferenceToLeft = null;
                            } else {
                                signal.FirstTrack.CascadeReferenceToRight = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// adds a switch to the switches list
        /// </summary>
        /// <param name="sw"></param>
        public void AddSwitch(Switch sw) {
            switches.Add(sw);
        }

        /// <summary>
        /// adds a track to the tracks list
        /// </summary>
        /// <param name="track"></param>
        public void AddTrack(Track track) {
            // Signals are collected only through AddTrack; tracks from AddBlock and AddStack add
            // no signals to the checks or revocation.
            tracks.Add(track);
            if (track.Signal(Direction.Left) != null) {
                signals.Add(track.Signal(Direction.Left));
            }
            if (track.Signal(Direction.Right) != null) {
                signals.Add(track.Signal(Direction.Right));
            }
        }

        /// <summary>
        /// Takes the tracks of the block to involve in a powercycle
        /// </summary>
        /// <param name="section"></param>
        public void AddBlock(Section section) {
            tracks.AddRange(section.Tracks);
        }

        /// <summary>
        /// takes the tracks of a spawnstack to involve
        /// </summary>
        /// <param name="stack"></param>
        public void AddStack(SpawnStack stack) {
            tracks.AddRange(stack);
        }

        /// <summary>
        /// checks if all signals are show stop and not permissive
        /// </summary>
        /// <returns></returns>
        private bool PowerReturnChecksAreTrue() {
            // An empty signal list counts as passing, so the reset can always be cleared.
            bool returnvalue = true;
            foreach (Signal signal in signals) {
                if (signal.SignalAspect != Signal.VisualAspect.Normal && !signal.IsPermissive) {
                    returnvalue = false;
                    break;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// manual or automatic, restores power to the signals and tracks after a power failure
        /// </summary>
        public void TriggerYardPowerResume() {
            //only executes when machine is off
            if (!Powered) {
                //indicates a power change
                PowerChangeInEffect = true;
                // Setting Powered here lights the switch reset button before signals and tracks
                // are resumed.
                Powered = true;
                foreach (Signal signal in signals) {
                    signal.TriggerPowerResumption();
                }
                foreach (Track track in tracks) {
                    track.TriggerPowerResumption();
                }
                simulation.panel.canvas.Invalidate();
                PowerChangeInEffect = false;
            }
        }

        /// <summary>
        /// Starts a power failure
        /// </summary>
        public void TriggerYardPowerFailure() {
            if (Powered) {
                //indicates a power change
                PowerChangeInEffect = true;
                //power failure
                Powered = false;
                //the signals..
                foreach (Signal signal in signals) {
                    signal.TriggerPowerFailure();
                }
                //the tracks must also turn off and unlit
                foreach (Track track in tracks) {
                    track.TriggerPowerFailure();
                }
                //routes cancelled at the startsignals
                foreach (Route route in simulation.routeList) {
                    // Only routes whose start signal belongs to this manager are deactivated.
                    if (signals.Contains(route.StartSignal)) {
                        route.Active = false;
                    }
                }
                PowerChangeInEffect = false;
            }
        }

        /// <summary>
        /// returns all the data for a powermanager
        /// </summary>
        /// <returns></returns>
        public PowerCycleManagerData Save() {
            return new PowerCycleManagerData() {
                id = ID,
                powerChangeInEffect = powerChangeInEffect,
                powered = powered,
                switchReset = switchReset,
                timeToCutPower = timeToCutPower,
                timeToResetSwitches = timeToResetSwitches,
                timeToResumePower = timeToResumePower
            };
        }

        /// <summary>
        /// rebuilds the powermanager from a given list
        /// </summary>
        /// <param name="list"></param>
        internal void Load(List<PowerCycleManagerData> list) {
            //this ID
            var load = list.Find(pcm => pcm.id == ID);
            // Load writes the fields directly, so no StateChange fires and nothing is redrawn. If
            // no entry has this ID, Find returns null and this line throws.
            powerChangeInEffect = load.powerChangeInEffect;
            //power off or on?
            powered = load.powered;
            switchReset = load.switchReset;
            timeToCutPower= load.timeToCutPower ;
            timeToResetSwitches = load.timeToResetSwitches;
            timeToResumePower = load.timeToResumePower;
        }
    }
}
