/*
 * Describes the motion limits of a vehicle type: maximum acceleration, service and emergency
 * deceleration, an acceleration corner, brake release times, a name and an id. Objects are built
 * from raw values, copied from a template, or merged from two vehicles. In the merged case each of
 * the three rates takes the lower of the pair, and the remaining values come from the first
 * argument.
 */
using System;

namespace RenviRen.Vehicles
{
    /// <summary>
    /// Accleration (metre / second / second)
    /// </summary>
    [Serializable]
    public class VehiclePhysics
    {
        public double MaxAcceleration
        {
            get { return maxAcceleration; }
            set { maxAcceleration = value; }
        }
        private double maxAcceleration;

        public double NormalDeceleration
        {
            get { return normalDeceleration; }
            set { normalDeceleration = value; }
        }
        private double normalDeceleration;

        public double MaxDeceleration
        {
            get { return maxDeceleration; }
            set { maxDeceleration = value; }
        }
        private double maxDeceleration;

        public double AccelerationCorner
        {
            get { return accelerationCorner; }
            set 
            {
                // The value must lie in (0, 1]. Anything else becomes 0.5, so 1.2 gives 0.5, 0
                // gives 0.5 and 0.8 is kept.
                if (value > 1 || value <= 0)
                {
                    accelerationCorner = 0.5;
                }
                else
                {
                    accelerationCorner = value;
                }
            }
        }
        private double accelerationCorner;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        private int id;

        public int TimeReleaseBrakes
        {
            get { return timeReleaseBrakes; }
            set { timeReleaseBrakes = value; }
        }
        private int timeReleaseBrakes;

        public int TimeReleaseEmergencyBrake
        {
            get { return timeReleaseEmergencyBrake; }
            set { timeReleaseEmergencyBrake = value; }
        }
        private int timeReleaseEmergencyBrake;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string name;

        public VehiclePhysics(string name, int ID, double MaxAcceleration, double NormalDeceleration, double MaxDeceleration, double AccelerationCorner, int TimeReleasesBrakes, int TimeReleasesEmergencyBrakes)
        {
            this.Name = name;
            this.ID = ID;
            this.MaxAcceleration = MaxAcceleration;
            this.NormalDeceleration = NormalDeceleration;
            this.MaxDeceleration = MaxDeceleration;
            // This writes the field directly and skips the setter's range check, so a value such
            // as 0 or 2 is stored exactly as given.
            this.accelerationCorner = AccelerationCorner;
            this.TimeReleaseBrakes = TimeReleasesBrakes;
            this.TimeReleaseEmergencyBrake = TimeReleasesEmergencyBrakes;
        }

        /// <summary>
        /// Combines two vehicles. The weaker acceleration, service deceleration and emergency
        /// deceleration are taken from the pair, but every other value comes from a alone. The
        /// name is a new GUID.
        /// </summary>
        public VehiclePhysics(VehiclePhysics a, VehiclePhysics b)
        {
            Name = System.Guid.NewGuid().ToString();    // Unique name
            ID = -1;                                    // No unique ID.
            // Example: with accelerations of 1.0 for a and 0.8 for b, the result is 0.8. The same
            // holds for both decelerations, so the pair is bounded by its weaker member.
            MaxAcceleration = Math.Min(a.MaxAcceleration, b.MaxAcceleration);
            NormalDeceleration = Math.Min(a.NormalDeceleration, b.NormalDeceleration);
            MaxDeceleration = Math.Min(a.MaxDeceleration, b.MaxDeceleration);
            // Only a supplies these three values, so swapping the arguments can change the result
            // even though the three minimums are symmetric.
            accelerationCorner = a.AccelerationCorner;
            TimeReleaseBrakes = a.TimeReleaseBrakes;
            TimeReleaseEmergencyBrake = a.TimeReleaseEmergencyBrake;
        }

        public VehiclePhysics(VehiclePhysics template)
        {
            // A copy keeps the template's name, whereas a merged vehicle gets a fresh GUID. Both
            // kinds of copy get the id -1.
            Name = template.Name;
            ID = -1;                                    // No unique ID.
            MaxAcceleration = template.MaxAcceleration;
            NormalDeceleration = template.NormalDeceleration;
            MaxDeceleration = template.MaxDeceleration;
            accelerationCorner = template.AccelerationCorner;
            TimeReleaseBrakes = template.TimeReleaseBrakes;
            TimeReleaseEmergencyBrake = template.TimeReleaseEmergencyBrake;
        }

        public override string ToString()
        {
            // For a merged vehicle this is the GUID string.
            return Name;
        }
    }
}
