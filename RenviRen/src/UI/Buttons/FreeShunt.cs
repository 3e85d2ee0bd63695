using System;
using System.Collections.Generic;
using System.Drawing;

using RenviRen.GamePlay.FreeShunting;
using RenviRen.Serialization;

namespace RenviRen.UI.Buttons
{
    /// <summary>
    /// Delegate for a physical change event
    /// </summary>
    /// <param name="freeShunt">The object that triggered the delegate</param>
    public delegate void FreeShuntPhysicalChange(FreeShunt freeShunt, FreeShuntBlink change);

    /// <summary>
    /// Delegate for a logical change event
    /// </summary>
    /// <param name="freeShunt">The object that triggered the delegate</param>
    public delegate void FreeShuntLogicalChange(FreeShunt freeShunt, FreeShuntBlink change);

    /// <summary>
    /// Represents a T-Standard two-way switch.
    /// </summary>
    public class FreeShunt
    {
        /// <summary>
        /// The state of an internal light. You can ask for available light states with the FreeShunt.GetLightState() function.
        /// </summary>
        public enum LightState { Dark, White, Red };

        /// <summary>
        /// Represents the physical position of a free shunt button.
        /// </summary>
        public enum PhysicalState { Down, Up };

        /// <summary>
        /// The physical position starts Up, so a new button begins with its lever released.
        /// </summary>
        private System.Drawing.Point location;
        private FreeShunt.PhysicalState position = PhysicalState.Up;
        private string id;
        private bool silent;
        private SendButton sendbutton;
        private FreeShuntingRegion region;

        /// <summary>
        /// Gets the logical state of the free shunt button.
        /// </summary>
        public FreeShuntingRegion.LogicalState State
        {
            get
            {
                // With no region attached the button reports Default rather than throwing, which
                // lets it be queried before a region is assigned.
                if (Region != null)
                {
                    return Region.State;
                }
                return FreeShuntingRegion.LogicalState.Default;
            }
        }

        #region State of the light

        /// <summary>
        /// Enumerates the available states of the internal free shunt light.
        /// </summary>
        /// <param name="blink">
        /// The blink phase. When set to true, a blinking light is reported as dark, otherwise as white.
        /// </param>
        /// <returns>Returns the correct light state accordingly</returns>
        internal string GetLightState(bool blink)
        {
            // Dark is the fallback when the logical state matches none of the branches below.
            FreeShunt.LightState ret = FreeShunt.LightState.Dark;

            if (Region != null)
            {
                // A locked region overrides every other state and shows red, whatever the lever
                // position or blink phase.
                if (Region.Locked)
                {
                    return LightState.Red.ToString();
                }
            }

            #region Logical State [Given]
            // When Given, both positions blink, so the lever position does not change the light
            // here.
            if (State == FreeShuntingRegion.LogicalState.Given)
            {
                switch (Position)
                {
                    case FreeShunt.PhysicalState.Up:
                        if (Region.IsAnyAntiDependentRegionsActive)
                        {
                            ret = Blinking(blink);
                        }
                        else
                        {
                            ret = Blinking(blink);
                        }
                        break;
                    case FreeShunt.PhysicalState.Down:
                        ret = Blinking(blink);
                        break;
                }
            }
            #endregion Logical State [Given]

            #region Logical State [Taken]
            else if (State == FreeShuntingRegion.LogicalState.Taken)
            {
                switch (Position)
                {
                    case FreeShunt.PhysicalState.Up:
                        ret = Blinking(blink);
                        break;
                    case FreeShunt.PhysicalState.Down:
                        // Taken with the lever down is the only combination that shows a steady
                        // white.
                        ret = FreeShunt.LightState.White;
                        break;
                }
            }
            #endregion Logical State [Taken]

            #region Logical State [Default]
            else if (State == FreeShuntingRegion.LogicalState.Default)
            {
                switch (Position)
                {
                    case FreeShunt.PhysicalState.Up:
                        // Default with the lever up is the resting state and stays dark.
                        ret = FreeShunt.LightState.Dark;
                        break;
                    case FreeShunt.PhysicalState.Down:
                        // Region is dereferenced here without a null check; this branch is reached
                        // only when a region is set, because Default is also returned when none is
                        // attached.
                        if (Region.DependencyRegions.Count > 0)
                        {
                            // With dependencies, the light blinks only while none of the dependent
                            // regions is active, and is dark once one is.
                            if (!Region.IsDependentRegionsActive)
                            {
                                ret = Blinking(blink);
                            }
                            else
                            {
                                ret = FreeShunt.LightState.Dark;
                            }
                        }
                        else
                        {
                            ret = Blinking(blink);
                        }
                        break;
                }
            }
            #endregion Logical State [Default]

            return ret.ToString();
        }

        /// <summary>
        /// Maps the shared blink phase to a lamp colour: phase false gives White, phase true gives
        /// Dark, so every blinking lamp flashes in step.
        /// </summary>
        private FreeShunt.LightState Blinking(bool blink)
        {
            if (!blink)
                return FreeShunt.LightState.White;
            else
                return FreeShunt.LightState.Dark;
        }

        #endregion State of the light

        /// <summary>
        /// Gets a boolean indicating if the light is currently in the blinking state.
        /// </summary>
        public bool IsBlinking
        {
            get
            {
                return this.ComputeBlinking(State, this.Position);
            }
        }

        /// <summary>
        /// Decides blinking from a given logical state rather than the current one, so the previous
        /// state can be evaluated after a region change.
        /// </summary>
        private bool ComputeBlinking(FreeShuntingRegion.LogicalState logicalState, FreeShunt.PhysicalState physicalState)
        {
            bool ret = false;
            if (logicalState ==  FreeShuntingRegion.LogicalState.Given)
            {
                if (physicalState == FreeShunt.PhysicalState.Down || physicalState == FreeShunt.PhysicalState.Up)
                {
                    ret = true;
                }
                else if (Region.IsAnyAntiDependentRegionsActive)
                {
                    ret = true;
                }
            }
            // Taken blinks only with the lever up; down is steady.
            if (logicalState == FreeShuntingRegion.LogicalState.Taken)
                if (physicalState == FreeShunt.PhysicalState.Up)
                {
                    ret = true;
                }
            // In Default, every path with the lever down returns true, so blinking here depends
            // only on the lever being down.
            if (logicalState == FreeShuntingRegion.LogicalState.Default)
            {
                if (physicalState == FreeShunt.PhysicalState.Down)
                {
                    if (Region.DependencyRegions.Count > 0 && !Region.IsDependentRegionsActive)
                    {
                        ret = true;
                    }
                    else if (Region.DependencyRegions.Count == 0)
                    {
                        ret = true;
                    } 
                    else if (Region.DependencyRegions.Count > 0 && Region.IsDependentRegionsActive)
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Gets or sets the location of the freeshunt button type in world space coordinates.
        /// </summary>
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

        /// <summary>
        /// Holds a request made with the lever that waits for the send button to be pressed; it is
        /// saved and loaded as an int.
        /// </summary>
        private FreeShunt.StoredState SendButtonState { get; set; }

        /// <summary>
        /// Gets or sets the physical state of the free shunt button.
        /// </summary>
        public PhysicalState Position
        {
            get
            {
                return position;
            }
            set
            {
                // Setting the same position again does nothing and raises no event.
                if (position != value)
                {
                    // Captured before the position changes so the event can report the transition
                    // between old and new blink states.
                    bool wasBlinking = this.IsBlinking;

                    // While any anti-dependent region is active, moving the lever changes only the
                    // position and does not touch the region. This dereferences the region field
                    // directly, so a region must be attached before the position is changed.
                    if (!region.IsAnyAntiDependentRegionsActive)
                    {
                        // With a send button, the lever only records a pending Give or Return; the
                        // region acts when the send button goes down.
                        if (HasSendButton)
                        {
                            if (value == PhysicalState.Down)
                            {
                                if (Region.CanGive)
                                {
                                    SendButtonState = StoredState.Give;
                                }
                            }
                            else // We're switching it BACK. (from down => to up)
                            {
                                if (Region.IsGiven && !Region.IsTaken)
                                {
                                    SendButtonState = StoredState.Return;
                                }
                            }
                        }
                        else // This button has no send button.
                        {
                            if (value == PhysicalState.Down)
                            {
                                if (Region.CanGive)
                                {
                                    Region.Give();
                                }
                            }
                            else
                            {
                                if (Region.IsGiven && !Region.IsTaken)
                                {
                                    // The order is reset, unlock required switches, then relock
                                    // dependent switches only when all dependent regions are
                                    // given.
                                    Region.Reset();
                                    Region.UnlockRequiredSwitches();
                                    if (Region.AllDependentRegionsGiven)
                                    {
                                        Region.RelockDependentSwitches();
                                    }
                                }
                                else if (!Region.IsActive)
                                {
                                    Region.UnlockRequiredSwitches();
                                    if (Region.AllDependentRegionsGiven)
                                    {
                                        Region.RelockDependentSwitches();
                                    }
                                }
                            }
                        }
                    }

                    // The position is stored after the region calls, so IsBlinking below reflects
                    // both the new position and any region change.
                    position = value;

                    PhysicalStateChange(GetBlinkChange(wasBlinking, this.IsBlinking));
                }
            }
        }

        /// <summary>
        /// Compares the blink state before and after a change: true/true gives Blinking, true/false
        /// Stopped, false/true Starting, false/false Solid. The second argument is ignored and
        /// IsBlinking is re-read.
        /// </summary>
        private FreeShuntBlink GetBlinkChange(bool wasBlinking, bool isBlinking)
        {
            if (wasBlinking && this.IsBlinking)
            {
                return FreeShuntBlink.Blinking;
            }
            else if (wasBlinking && !this.IsBlinking)
            {
                return FreeShuntBlink.Stopped;
            }
            else if (!wasBlinking && this.IsBlinking)
            {
                return FreeShuntBlink.Starting;
            }
            else
            {
                return FreeShuntBlink.Solid;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the free shunt button. Is modified by the system in constructor.
        /// </summary>
        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean denoting if the object will not trigger any events when changed.
        /// </summary>
        public bool Silent
        {
            get
            {
                return silent;
            }
            set
            {
                silent = value;
            }
        }

        /// <summary>
        /// Event that triggers when the physical state of a free shunt button changes.
        /// </summary>
        public event FreeShuntPhysicalChange onPhysicalChange;

        /// <summary>
        /// Event that triggers when the logical state of a free shunt button changes.
        /// </summary>
        public event FreeShuntLogicalChange onLogicalChange;

        /// <summary>
        /// Gets or sets the button that serves the function of releasing the free shunt button with a RCC or TSD.
        /// </summary>
        public SendButton SendButton { get { return sendbutton; } set { sendbutton = value; } }

        /// <summary>
        /// Gets a boolean denoting whether or not this switch has a Send button attached.
        /// </summary>
        public bool HasSendButton { get { return sendbutton != null; } }

        /// <summary>
        /// Gets or sets the logical region that this free shunt button has.
        /// </summary>
        public FreeShuntingRegion Region
        {
            get
            {
                return region;
            }
            set
            {
                // Keeps exactly one subscription to the current region's state events: unsubscribe
                // from the old region before switching, and subscribe only when the new value is
                // not null.
                if (region == null)
                {
                    region = value;
                    if (region != null)
                    {
                        region.onStateChange += new OnFreeShuntRegionStateChange(region_onStateChange);
                    }
                }
                else if (value != null)
                {
                    region.onStateChange -= new OnFreeShuntRegionStateChange(region_onStateChange);
                    region = value;
                    region.onStateChange += new OnFreeShuntRegionStateChange(region_onStateChange);
                }
                else
                {
                    region.onStateChange -= new OnFreeShuntRegionStateChange(region_onStateChange);
                    region = value;
                }
            }
        }

        void region_onStateChange(FreeShuntingRegion region, bool wasLocked, FreeShuntingRegion.LogicalState previous)
        {
            // Evaluates blinking under the previous logical state and the current lever position
            // so listeners see the transition the region caused.
            LogicalStateChange(GetBlinkChange(ComputeBlinking(previous, this.Position), this.IsBlinking));
        }

        /// <summary>
        /// Initiates a new free shunt button.
        /// </summary>
        /// <param name="id">The id of the free shunt button.</param>
        /// <param name="location">The location of the switch type in world space coordinates.</param>
        /// <param name="sendbutton">The send button that releases the free shunt button, or null.</param>
        public FreeShunt(string id, Point location, SendButton sendbutton)
        {
            this.ID = id;
            this.Location = location;
            this.SendButton = sendbutton;

            if (sendbutton != null)
            {
                sendbutton.OnDown += new SendButtonDown(sendbutton_OnDown);
            }
        }

        void sendbutton_OnDown(object sender, EventArgs e)
        {
            // Any pending request is cleared after one send-button press, whether or not the
            // region accepted it.
            switch (SendButtonState)
            {
                case StoredState.Give:
                    if (Region.CanGive)
                    {
                        Region.Give();
                    }
                    SendButtonState = StoredState.None;
                    break;
                case StoredState.Return:
                    // The anti-dependency check is repeated at press time because the conditions
                    // may have changed since the lever was moved.
                    if (!region.IsAnyAntiDependentRegionsActive)
                    {
                        if (Region.IsGiven && !Region.IsTaken)
                        {
                            Region.Reset();
                            Region.UnlockRequiredSwitches();
                            if (Region.AllDependentRegionsGiven)
                            {
                                Region.RelockDependentSwitches();
                            }
                        }
                    }
                    SendButtonState = StoredState.None;
                    break;
            }
        }
        
        /// <summary>
        /// Notifies the button that the system has finished looking for other buttons.
        /// </summary>
        public void Init()
        {
            // Silent is toggled around the call, but PhysicalStateChange does not read it, so
            // handlers still receive the initial Solid or Blinking state.
            this.Silent = true;
            PhysicalStateChange(GetBlinkChange(IsBlinking, IsBlinking));
            this.Silent = false;
        }

        /// <summary>
        /// Detaches from the region's state events by going through the Region setter with null.
        /// </summary>
        public void Disconnect()
        {
            this.Region = null;
        }

        /// <summary>
        /// Internal function to call PhysicalStateChanged delegates.
        /// </summary>
        private void PhysicalStateChange(FreeShuntBlink change)
        {
            if (onPhysicalChange != null)
            {
                onPhysicalChange(this, change);
            }
        }

        /// <summary>
        /// Internal function to call LogicalStateChanged events.
        /// </summary>
        private void LogicalStateChange(FreeShuntBlink change)
        {
            if (onLogicalChange != null)
            {
                onLogicalChange(this, change);
            }
        }

        /// <summary>
        /// Toggle the switch freeshunt between up and down.
        /// </summary>
        internal void Toggle()
        {
            if (Position == PhysicalState.Down)
                Position = PhysicalState.Up;
            else
                Position = PhysicalState.Down;
        }

        internal void Load(List<SimLoadSave.FreeShuntSwitchData> list)
        {
            // Find returns null when no saved entry has this ID, so the next line assumes an entry
            // exists for every button.
            SimLoadSave.FreeShuntSwitchData data = list.Find(delegate(SimLoadSave.FreeShuntSwitchData d) { return d.ID == this.ID; });
            // Writes the fields directly so that loading does not act on the region or raise
            // events.
            position = data.physicalState;
            silent = data.silent;
            SendButtonState = (FreeShunt.StoredState) data.sendbuttonstate;
        }

        internal void Save(List<SimLoadSave.FreeShuntSwitchData> list)
        {
            SimLoadSave.FreeShuntSwitchData data = new SimLoadSave.FreeShuntSwitchData();
            data.ID = ID;
            data.physicalState = position;
            data.silent = silent;
            data.sendbuttonstate = (int) SendButtonState;
            list.Add(data);
        }


        /// <summary>
        /// The numeric values are stored in save data, so they must stay stable.
        /// </summary>
        private enum StoredState
        {
            None = 0,
            Give = 1,
            Return = 2
        }
    }
}
