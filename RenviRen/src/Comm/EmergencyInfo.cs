/*
 * Records the state of one emergency call: the train, station, platform, call count and emergency
 * type, plus a lock time taken from the simulation clock. EmergencyType accepts any value while no
 * emergency is in progress. Once an emergency is in progress it accepts only None. Reset clears
 * the call and sets a longer lock. Disconnect drops the simulation reference, after which
 * IsTimeLocked always reports false.
 */
using System;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.Comm;

namespace RenviRen.Comm
{
    class EmergencyInfo
    {
        Sim simulation;

        public EmergencyInfo(Sim simulation)
        {
            this.simulation = simulation;
            // The first lock uses FutureMinutes(5, 10), while Reset uses the larger arguments (30,
            // 60).
            this.LockedUntil = simulation.FutureMinutes(5, 10);
        }

        public string TrainID { get; set; }
        public string Station { get; set; }
        public string Platform { get; set; }

        public string TrainGuid
        { get; set; }

        public int TimesCalled { get; set; }

        public bool DispatcherNotifiedOfEmergency { get; set; }

        public void Disconnect()
        {
            simulation = null;
        }
        public DateTime LockedUntil
        { get; set; }
        public bool IsTimeLocked
        {
            get
            {
                bool result = false;

                // Without a simulation, for example after Disconnect, no clock is available and
                // the call counts as unlocked whatever LockedUntil holds.
                if (simulation != null)
                {
                    if (LockedUntil > this.simulation.timer.Now)
                    { result = true; }
                }
                return result;
            }
        }

        public bool EMSCalled { get; set; }

        private CommConversation.ExternalEmergency emergencyType;

        public CommConversation.ExternalEmergency EmergencyType
        {
            get { return emergencyType; }
            // Trace: from None, setting Fire is stored. A later Medical is silently dropped, and a
            // later None is stored, which ends the emergency.
            set
            {
                if (!IsInProgress)
                {// Emergency has not been called yet.
                    emergencyType = value;
                }
                else if (value == CommConversation.ExternalEmergency.None)
                { // Emergency is called off.
                    emergencyType = value;
                }
                // If an emergency has already started, once started we cannot change it.
                // Must wait for then call was off first.
                // if fire was started later being medical, it must still be fire. Vise versa.
            }
        }

        public bool IsInProgress
        { get { return EmergencyType != CommConversation.ExternalEmergency.None; } }

        internal void Reset()
        {
            // This goes through the setter, which always accepts None, so Reset clears the type
            // whatever state it is in.
            EmergencyType = CommConversation.ExternalEmergency.None;
            Station = string.Empty;
            Platform = string.Empty;
            TrainGuid = string.Empty;
            TrainID = string.Empty;

            DispatcherNotifiedOfEmergency = false;

            TimesCalled = 0;
            // After Disconnect the old LockedUntil is kept unchanged.
            if (simulation != null)
            { this.LockedUntil = simulation.FutureMinutes(30, 60); }
        }

        internal void CancelPlan()
        {
            // Only the train GUID is cleared; the type, station and counters stay as they are.
            TrainGuid = string.Empty;
        }
    }
}
