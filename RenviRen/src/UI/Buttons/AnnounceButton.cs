/*
 * Drives an announcement indicator from train movements. Occupying the button's track queues
 * Announcement entries. Simulation timer ticks, the trigger signal's aspect changes, clearing of
 * the trigger track and operator presses then move a four-step internal cycle, whose value is
 * mapped onto the visible AnnounceButtonState. The constructor attaches handlers to the track, the
 * trigger track, the optional trigger signal and the simulation timer, and Unload detaches the
 * same handlers, so an instance keeps reacting until Unload is called. Every visible change goes
 * through the State setter, which raises onStateChange only when the value really differs.
 */
using System;
using System.Drawing;
using Common.Helpers;
using RenviRen.Infrastructure;
using System.Collections.Generic;
using System.Diagnostics;
using RenviRen.Simulation;

namespace RenviRen.UI.Buttons
{
    public class AnnounceButton
    {
        public delegate void OnAnnounceButtonStateChange(object sender, EventArgs e);
        /// <summary>
        /// Private backing list for onStateChange. OnStatechange copies it into a local before the
        /// null check, so a handler removed in between cannot cause a null invocation.
        /// </summary>
        event OnAnnounceButtonStateChange kb;
        public event OnAnnounceButtonStateChange onStateChange
        {
            add{kb += value;}
            remove{kb -= value;}
        }
        public enum AnnounceButtonState
        {
            Normal,
            Announce,
            Lit,
            Muted
        }
        /// <summary>
        /// Internal cycle: Normal (queue idle), then Announcing (entries waiting), then
        /// Acknowledged (pressed or timed out), then Suppressed (signal cleared or timed out), then
        /// back to Normal or Announcing when OnStop runs. Suppressed and Normal both show as
        /// AnnounceButtonState.Normal. GetInternalState and LoadStateInternal rely on the default
        /// ordinals 0 to 3 in this order, so reordering these members changes stored values.
        /// </summary>
        enum InternalState
        {
            NormalState,
            AnnouncingState,
            AcknowledgedState,
            SuppressedState
        }
        Track track;
        Direction direction;
        Point location;
        AnnounceButtonState state;
        InternalState stateInternal;
        /// <summary>
        /// Optional signal. When it is null, no aspect handlers are attached and the 2-second
        /// deadline is never armed. Clearing of trackTrigger alone then reaches OnStop.
        /// </summary>
        public Signal trigger;
        /// <summary>
        /// Must not be null, because the constructor and Unload dereference it to attach and detach
        /// OnDeoccupy.
        /// </summary>
        public Track trackTrigger;

        Queue<Announcement> Announcements;
        /// <summary>
        /// Sim-time deadline checked on every timer tick. DateTime.MaxValue means no deadline is
        /// pending, since no tick time can be later than it.
        /// </summary>
        public DateTime targetTime = DateTime.MaxValue;
        Simulation.Sim simulation;
        SimTimer timer;
        /// <summary>
        /// Moves the cycle ahead of a train. From Acknowledged it goes to Suppressed, which shows
        /// Normal, and then forces Lit, so subscribers see two changes. From any other state,
        /// including Announcing and Suppressed, it jumps to Acknowledged and shows Lit. The queue
        /// and targetTime are left untouched.
        /// </summary>
        internal void PrespawnSetup()
        {
            if (StateInternal == AnnounceButton.InternalState.AcknowledgedState)
            {
                StateInternal = AnnounceButton.InternalState.SuppressedState;
                State = AnnounceButtonState.Lit;
            }
            else
            {
                StateInternal = AnnounceButton.InternalState.AcknowledgedState;
            }            
        }

        /// <summary>
        /// Assigning the current value does nothing, so re-entering a state neither re-arms
        /// targetTime nor raises onStateChange.
        /// </summary>
        InternalState StateInternal
        {
            get
            {
                return stateInternal;
            }
            set
            {
                if (stateInternal != value)
                {
                    stateInternal = value;
                    switch (value)
                    {
                        case InternalState.NormalState:
                            State = AnnounceButtonState.Normal;
                            break;
                        case InternalState.AnnouncingState:
                            // The deadline is armed only if the trigger already shows one of the
                            // three proceed aspects when announcing starts. Example: entering at
                            // sim time 10:00:00 with Proceed sets targetTime to 10:00:02, and
                            // timer_OnTick then acknowledges on its own. Otherwise targetTime
                            // keeps whatever value it had.
                            if (trigger != null && (trigger.SignalAspect == Signal.VisualAspect.Proceed ||
                                trigger.SignalAspect == Signal.VisualAspect.TurnedUpProceed ||
                                trigger.SignalAspect == Signal.VisualAspect.TurnedDownProceed
                                ))
                            {
                                targetTime = simulation.timer.Now.AddSeconds(2.0);
                                State = AnnounceButtonState.Announce;
                            }
                            else
                            {
                                State = AnnounceButtonState.Announce;    
                            }                            
                            break;
                        case InternalState.AcknowledgedState:
                            State = AnnounceButtonState.Lit;
                            break;
                        // Suppressed looks the same as idle, so a later move from Suppressed to
                        // NormalState raises no onStateChange.
                        case InternalState.SuppressedState:
                            State = AnnounceButtonState.Normal;
                            break;
                    }
                }
            }
        }

        public Point Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        public Direction Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
            }
        }

        public Track Track
        {
            get
            {
                return track;
            }
            set
            {
                track = value;
            }
        }

        public AnnounceButton(Point location, Direction direction, Track track,
            Signal trigger, Track trackTrigger, string sound)
        {
            Track = track;
            Direction = direction;
            Location = location;
            this.trackTrigger = trackTrigger;
            // track must be non-null. Its simulation supplies the clock read by the StateInternal
            // setter and the timer whose ticks drive the timeouts.
            simulation = track.simulation;
            // NormalState is already the field's default (ordinal 0), so this assignment changes
            // nothing and raises no event. That is why it can run before the queue exists.
            StateInternal = Buttons.AnnounceButton.InternalState.NormalState;
            Announcements = new Queue<Announcement>();
            Sound = sound;
            this.trigger = trigger;
            // These subscriptions keep the instance reachable from the tracks, signal and timer
            // until Unload removes them.
            trackTrigger.OnDeoccupy += new OnTrackOccupy(trackTrigger_OnDeoccupy);
            track.OnOccupy += new OnTrackOccupy(track_OnOccupy);
            if (trigger != null)
            {
                trigger.OnProceed += new OnProceed(trigger_OnProceed);
                trigger.OnTurnDownProceed += new OnTurnDownProceed(trigger_OnTurnDownProceed);
                trigger.OnTurnUpProceed += new OnTurnUpProceed(trigger_OnTurnUpProceed);
                trigger.OnNormal += new OnNormal(trigger_OnNormal);
                trigger.OnTurnDownNormal += new OnNormalDown(trigger_OnTurnDownNormal);
                trigger.OnTurnUpNormal += new OnNormalUp(trigger_OnTurnUpNormal);
            }
            timer = simulation.timer;
            timer.OnTick += new SimTimerTick(timer_OnTick);
        }
        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method. The list here must mirror the constructor's subscriptions one for one.
        /// </summary>
        public void Unload()
        {
            trackTrigger.OnDeoccupy -= new OnTrackOccupy(trackTrigger_OnDeoccupy);
            track.OnOccupy -= new OnTrackOccupy(track_OnOccupy);
            if (trigger != null)
            {
                trigger.OnProceed -= new OnProceed(trigger_OnProceed);
                trigger.OnTurnDownProceed -= new OnTurnDownProceed(trigger_OnTurnDownProceed);
                trigger.OnTurnUpProceed -= new OnTurnUpProceed(trigger_OnTurnUpProceed);
                trigger.OnNormal -= new OnNormal(trigger_OnNormal);
                trigger.OnTurnDownNormal -= new OnNormalDown(trigger_OnTurnDownNormal);
                trigger.OnTurnUpNormal -= new OnNormalUp(trigger_OnTurnUpNormal);
            }
            trigger = null;
            timer.OnTick -= new SimTimerTick(timer_OnTick);
            timer = null;
        }

        /// <summary>
        /// Runs when the trigger track clears and ends the current announcement unless the trigger
        /// still shows proceed. With the trigger_On*Normal handlers, this makes OnStop run when the
        /// later of "track clear" and "signal at normal" happens.
        /// </summary>
        void trackTrigger_OnDeoccupy(object sender, EventArgs e)
        {
            if (this.trigger == null || !this.trigger.IsProceed)
            {
                OnStop();
            }
        }

        /// <summary>
        /// Deals with 'train distance' countdown. When 'train distance' elapses, the 
        /// corresponding signal lamp is cleared.
        /// </summary>
        void timer_OnTick(object sender, EventArgs e)
        {
            // Two-stage timeout. The first expiry while Announcing acknowledges and re-arms the
            // deadline for 8 seconds, and the next expiry while Acknowledged suppresses. Example:
            // armed for 10:00:02, a tick at 10:00:03 gives Acknowledged with deadline 10:00:11,
            // and the first tick after 10:00:11 gives Suppressed. An expiry in any other state
            // only clears the deadline.
            if (targetTime < timer.Now)
            {
                targetTime = DateTime.MaxValue;
                if (StateInternal == InternalState.AnnouncingState)
                {
                    
                        targetTime = timer.Now.AddSeconds(8.0);
                        StateInternal = InternalState.AcknowledgedState;
                    
                }
                else if (StateInternal == InternalState.AcknowledgedState)
                {
                    StateInternal = InternalState.SuppressedState;                    
                }
            }
        }

        /// <summary>
        /// The three proceed aspects all take the same path.
        /// </summary>
        void trigger_OnTurnUpProceed(object sender, EventArgs e)
        {
            onProceed();
        }

        void trigger_OnTurnDownProceed(object sender, EventArgs e)
        {
            onProceed();
        }

        void trigger_OnProceed(object sender, EventArgs e)
        {
            onProceed();
        }

        /// <summary>
        /// A return to a normal aspect ends the announcement only once the trigger track is clear.
        /// If the track is still occupied, trackTrigger_OnDeoccupy does it later.
        /// </summary>
        void trigger_OnTurnUpNormal(object sender, EventArgs e)
        {
            if (!trackTrigger.Occupied)
            {
                OnStop();
            }
        }

        void trigger_OnTurnDownNormal(object sender, EventArgs e)
        {
            if (!trackTrigger.Occupied)
            {
                OnStop();
            }
        }

        void trigger_OnNormal(object sender, EventArgs e)
        {
            if (!trackTrigger.Occupied)
            {
                OnStop();
            }
        }


        /// <summary>
        /// Retires the head entry and chooses the next step, acting only in Suppressed or
        /// Announcing. Example: Suppressed with two entries dequeues one and re-enters Announcing,
        /// re-arming the deadline if the signal is at proceed. With one entry, it empties the queue
        /// and goes to Normal. From Announcing with entries left, the setter sees no change, so
        /// nothing is re-armed. An empty queue goes straight to Normal.
        /// </summary>
        void OnStop()
        {
            if(StateInternal == InternalState.SuppressedState ||
                StateInternal == InternalState.AnnouncingState)
            {
                if (announcements.Count > 0)
                {
                    announcements.Dequeue();
                }
                if(announcements.Count > 0)
                {
                    StateInternal = InternalState.AnnouncingState;
                }
                else
                {
                    StateInternal = InternalState.NormalState;
                }
            }            
        }

        /// <summary>
        /// A cleared signal suppresses an announcing or acknowledged button. A deadline still
        /// pending then expires in Suppressed with no effect.
        /// </summary>
        void onProceed()
        {
            if(StateInternal == InternalState.AcknowledgedState ||
                StateInternal == InternalState.AnnouncingState)
            {                
                StateInternal = InternalState.SuppressedState;
            }   
        }

        /// <summary>
        /// sender must be a Track, and occupations of tracks with HasStack set are ignored. An idle
        /// button queues an entry and starts announcing only for a train in its own direction, or
        /// for any train if the button is Neutral. A busy button queues every occupation regardless
        /// of direction, and OnStop later works through them.
        /// </summary>
        void track_OnOccupy(object sender, EventArgs e)
        {
            if(!(sender as Track).HasStack)
            {
                if(StateInternal == InternalState.NormalState)
                {
                    // Invoked when a train passes a Track circuit 
                    if (this.Direction == Direction.Neutral || this.Direction == ((Track)sender).BlockSection.DirectionFlag)
                    {
                        announcements.Enqueue(new Announcement());
                        if (StateInternal == InternalState.NormalState)
                        {
                            StateInternal = InternalState.AnnouncingState;
                        }
                    }
                }
                else
                {
                    announcements.Enqueue(new Announcement());
                }
            }
        }

        /// <summary>
        /// Queues an entry without the direction or HasStack checks. Only an idle button starts
        /// announcing; a busy one just gets a longer queue.
        /// </summary>
        internal void ManualAnnounce()
        {
            announcements.Enqueue(new Announcement());
            if (StateInternal == InternalState.NormalState)
            {
                StateInternal = InternalState.AnnouncingState;
            }
        }

        /// <summary>
        /// Acknowledgement has an effect only while Announcing. A deadline armed on entry is kept,
        /// so if it expires while Acknowledged the button goes straight to Suppressed instead of
        /// waiting another 8 seconds.
        /// </summary>
        public void Press()
        {
            if (StateInternal == InternalState.AnnouncingState)
            {
                StateInternal = InternalState.AcknowledgedState;
            }
        }

        /// <summary>
        /// Text of the queue from head to tail, with each entry's announced flag followed by two
        /// spaces. Two fresh entries give "False  False  ", and an empty queue gives " -- ".
        /// </summary>
        public string Queue
        {
            get
            {
                string result = "";
                if (announcements.Count > 0)
                {
                    Queue<Announcement>.Enumerator iterator = announcements.GetEnumerator();
                    while (iterator.MoveNext())
                    {
                        result = result + iterator.Current.announced + "  ";
                    }
                }
                else
                {
                    result = " -- ";
                }
                return result;
            }
        }

        /// <summary>
        /// Handlers run after the new value is stored, so they read the updated State.
        /// </summary>
        public AnnounceButtonState State
        {
            get
            {
                return state;
            }
            set
            {
                if (state != value)
                {
                    state = value;
                    OnStatechange(new EventArgs());
                }
            }
        }

        protected void OnStatechange(EventArgs e)
        {
            var handler = kb;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Casts with no range check. A value outside 0 to 3 is stored but matches no case, so the
        /// visible State is left as it was.
        /// </summary>
        internal void LoadStateInternal(int p)
        {
            this.StateInternal = (InternalState)p;
        }

        internal int GetInternalState()
        {
            return (int)StateInternal;
        }
        /// <summary>
        /// Replacing the queue changes what every handler in this class reads and writes from then
        /// on.
        /// </summary>
        public Queue<Announcement> announcements
        {
            get { return Announcements; }
            set { Announcements = value; }
        }

        public string Sound { get; set; }

        public override string ToString()
        {
 	        return track.ToString();
        }
    }
    /// <summary>
    /// Queue entry; the debugger shows its announced flag.
    /// </summary>
    [Serializable,DebuggerDisplay("{announced}")]
    public class Announcement
    {
        public bool announced = false;
    }
}
