/*
 * Describes one vehicle: its length, speed limit, loaded and unloaded weight, power, coupler and
 * flags for traction, pantograph, passenger use, immobilization and pilot car. Weight picks the
 * loaded or unloaded figure from the Loaded flag, and the copy constructor clones a vehicle so
 * each train owns its own instances.
 */
using System;

namespace RenviRen.Vehicles
{
    [Serializable]
    public class RollingStock
    {
        /// <summary>
        /// The weights start at the DEFAULT constants, 5000 unloaded and 15000 loaded, until a
        /// setter replaces them.
        /// </summary>
        private int weightUnloaded = DEFAULT_UNLOADED;
        private int weightLoaded = DEFAULT_LOADED;

        public const int DEFAULT_LOADED = 15000;
        public const int DEFAULT_UNLOADED = 5000;

        /// <summary>
        /// Starts as an empty string, not null, and the copy constructor carries it over unchanged.
        /// </summary>
        private string shuntRadioType = string.Empty;


        public enum CouplerType
        {
            NoCoupler = -1,
            General = 0,    // Default, either automatic or screw coupler
            UIC = 1,        // UIC "Euro" hook & buffer coupler
            AutomaticHigh = 2,  // The giant US coupler
            AutomaticLow = 3,   // Any of the British style automatic couplers
            AutomaticDB = 4,    // The K2 coupler by Dellner
        }

        private string description;
        private int length;
        private bool isSteamLoco;
        private int maximumSpeed;
        private bool passengerCar;
        private bool loaded;
        private bool hasTraction;
        private bool isPilotCar;
        private bool hasPantograph;
        private bool isImmobilized;
        private bool pantographIsUp;
        private CouplerType coupler;
        private int power;

        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }
        public int Length
        {
            get { return this.length; }
            set { this.length = value; }
        }
        public bool IsSteamLoco
        {
            get { return this.isSteamLoco; }
            set { this.isSteamLoco = value; }
        }
        public int MaximumSpeed
        {
            get { return this.maximumSpeed; }
            set { this.maximumSpeed = value; }
        }
        public int WeightUnloaded
        {
            get { return this.weightUnloaded; }
            set { this.weightUnloaded = value; }
        }
        public int WeightLoaded
        {
            get { return this.weightLoaded; }
            set { this.weightLoaded = value; }
        }
        public bool PassengerCar
        {
            get { return this.passengerCar; }
            set { this.passengerCar = value; }
        }
        public bool Loaded
        {
            get { return this.loaded; }
            set { this.loaded = value; }
        }
        public bool HasTraction
        {
            get { return this.hasTraction; }
            set { this.hasTraction = value; }
        }
        public bool IsPilotCar
        {
            get { return this.isPilotCar; }
            set { this.isPilotCar = value; }
        }
        public bool HasPantograph
        {
            get { return this.hasPantograph; }
            set { this.hasPantograph = value; }
        }
        public bool IsImmobilized
        {
            get { return this.isImmobilized; }
            set { this.isImmobilized = value; }
        }
        public bool PantographIsUp
        {
            get { return this.pantographIsUp; }
            set { this.pantographIsUp = value; }
        }
        public CouplerType Coupler
        {
            get { return this.coupler; }
            set { this.coupler = value; }
        }
        public int Power
        {
            get { return this.power; }
            set { this.power = value; }
        }
        /// <summary>
        /// Read fresh each time, never stored. Example: with the default weights a vehicle weighs
        /// 15000 when Loaded is true and 5000 otherwise.
        /// </summary>
        public int Weight
        {
            get
            {
                if (this.Loaded == true)
                    return WeightLoaded;

                return WeightUnloaded;
            }
        }

        public string ShuntRadioType
        {
            get { return shuntRadioType; }
            set { shuntRadioType = value; }
        }

        public RollingStock()
        {
        }


        /// <summary>
        /// Copies every setting but two: IsImmobilized is forced to false and PantographIsUp is not
        /// copied, so the clone is never immobilized and starts with its pantograph down.
        /// </summary>
        public RollingStock(RollingStock rollingStock)
        {
            this.Coupler = rollingStock.Coupler;
            this.Description = rollingStock.Description;
            this.HasPantograph = rollingStock.HasPantograph;
            this.HasTraction = rollingStock.HasTraction;
            this.IsImmobilized = false;
            // Reads the field directly, which gives the same value as the Loaded property.
            this.Loaded = rollingStock.loaded;
            this.Length = rollingStock.Length;
            this.MaximumSpeed = rollingStock.MaximumSpeed;
            this.WeightLoaded = rollingStock.WeightLoaded;
            this.WeightUnloaded = rollingStock.WeightUnloaded;
            this.Power = rollingStock.Power;
            this.PassengerCar = rollingStock.PassengerCar;
            this.IsSteamLoco = rollingStock.IsSteamLoco;
            this.ShuntRadioType = rollingStock.ShuntRadioType;

            this.IsPilotCar = rollingStock.IsPilotCar;
        }


        /// <summary>
        /// Example: a loaded vehicle described as X gives "{ X Loaded }", an unloaded one "{ X
        /// Unloaded }".
        /// </summary>
        public override string ToString()
        {
            return "{ " + Description + " " + (Loaded == true ? "Loaded" : "Unloaded") + " }";
        }
    }
}
