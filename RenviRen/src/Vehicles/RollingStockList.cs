/*
 * Holds the vehicles of one train in storage order plus a reference direction that decides which
 * end is the front: with Right the first stored vehicle is First, with Left the last stored one
 * is. Train-level answers such as power, speed limit, length, weight and the loco-hauled or
 * trainset kind are derived from the vehicles, and length, weight and speed limit are cached after
 * their first computation. The copy and merge constructors clone each vehicle, while Split puts
 * the same vehicle objects into two new lists. The timing properties add a random amount to base
 * values chosen by the train's kind.
 */
using System;
using System.Collections.Generic;

namespace RenviRen.Vehicles
{
	[System.Serializable]
    public class RollingStockList
    {
        #region Fields
        private List<RollingStock> vehicles;
        /// <summary>
        /// Vehicles longer than this never count as locomotives in IsOnlyLocos, even with traction.
        /// </summary>
        const int TRAINSET_LENGTH = 25;    // 25 meters, limit for train calling to shunt for it
        const int HEAVY_FREIGHT_THRESHOLD = 1000;

        private int weight;
        private Direction referenceDirection;
        
        #endregion

        #region Constructors
        public RollingStockList()
		{
            vehicles = new List<RollingStock>();
        }

        /// <summary>
        /// Clones each vehicle and copies the reference direction; the cached length, weight and
        /// speed limit start uncomputed.
        /// </summary>
        public RollingStockList(RollingStockList template)
        {
            vehicles = new List<RollingStock>();
            for (int i = 0; i < template.vehicles.Count; i++)
            {
                vehicles.Add(new RollingStock(template[i]));
            }
            ReferenceDirection = template.ReferenceDirection;
        }

        /// <summary>
        /// The right list's vehicles are stored first, then the left list's, all cloned; the
        /// direction Fill sets each time is replaced by direction at the end.
        /// </summary>
        public RollingStockList(RollingStockList left, RollingStockList right, Direction direction)
        {
            vehicles = new List<RollingStock>();
            Fill(right);
            Fill(left);
            ReferenceDirection = direction;
         }

        /// <summary>
        /// Fills the list with cloned items
        /// </summary>
        /// <param name="list"></param>
        private void Fill(RollingStockList list)
        {
            for (int i = 0; i < list.vehicles.Count; i++)
            {
                this.Add(new RollingStock(list.vehicles[i]));
            }
            ReferenceDirection = list.ReferenceDirection;
         }
        #endregion

        /// <summary>
        /// int.MinValue marks the value as not yet computed; after the first read it stays fixed.
        /// </summary>
        private int maxTechAllowed = int.MinValue;
        public int MaxTechAllowed
        {
            get
            {
                if (maxTechAllowed == int.MinValue)
                {
                    maxTechAllowed = FindLowestSpeedInTrain();
                }
                return maxTechAllowed;
            }
        }

        /// <summary>
        /// Returns int.MaxValue for an empty list.
        /// </summary>
        public int FindLowestSpeedInTrain()
        {
            int value = int.MaxValue;
            foreach (RollingStock rStock in vehicles)
            {
                if (rStock.MaximumSpeed < value)
                    value = rStock.MaximumSpeed;
            }
            return value;
        }

        public bool HasTraction
        {
            get
            {
                return FindAllPowerInTrain() > 0;
            }
        }

        /// <summary>
        /// Counts only vehicles with both positive Power and HasTraction. Example: locos of 3000
        /// and 2000 with traction plus a car of power 0 sum to 5000.
        /// </summary>
        public int FindAllPowerInTrain()
        {
            int sum = 0;
            foreach (RollingStock rStock in vehicles)
            {
                if (rStock.Power > 0 && rStock.HasTraction == true)
                    sum += rStock.Power;
            }
            return sum;
        }

        /// <summary>
        /// Same test as HasTraction, inverted: true when no vehicle counts as powered, which
        /// includes an empty list.
        /// </summary>
        public bool IsCarsOnly
        {
            get
            {
                bool value = true;
                foreach (RollingStock rStock in vehicles)
                {
                    if (rStock.Power > 0 && rStock.HasTraction == true)
                    {
                        value = false;
                        break;
                    }
                }
                return value;
            }
        }


        /// <summary>
        /// -1 marks the length as not computed; the first read fills it from CalculateLength.
        /// </summary>
        Int32 length = -1;
        
        public Int32 Length
        {
            get
            {
                if (length == -1)
                {
                    length = CalculateLength();
                }
                return length;
            }
        }

        private Int32 CalculateLength()
        {
            Int32 length = 0;
            foreach (RollingStock rS in vehicles)
            {
                length += rS.Length;
            }
            return length;
        }

        public Int32 Weight
        {
            get
            {
                // Zero doubles as the not-computed marker, so an empty train recomputes every
                // time, and changing Loaded on a vehicle directly after the first read leaves a
                // stale value.
                if (weight == 0)
                {
                    weight = CalculateWeight();
                }
                return weight;
            }
        }
        /// <summary>
        /// Checks only PantographIsUp, so any vehicle with that flag set counts, whatever its
        /// HasPantograph says.
        /// </summary>
        public bool PantoGraphIsUp()
        {
            bool up = false;
            foreach (RollingStock rS in vehicles)
            {
                if (rS.PantographIsUp)
                {
                    up = true;
                    break;
                }
            }
            return up;
        }
        /// <summary>
        /// Only vehicles fitted with a pantograph are changed.
        /// </summary>
        public void RaisePantoGraphs()
        {
            foreach (RollingStock rS in vehicles)
            {
                if (rS.HasPantograph && rS.PantographIsUp == false)
                {
                    rS.PantographIsUp = true;
                }
            }
        }
        public void LowerPantoGraphs()
        {
            foreach (RollingStock rS in vehicles)
            {
                if (rS.HasPantograph == true && rS.PantographIsUp == true)
                {
                    rS.PantographIsUp = false;
                }
            }
        }

        /// <summary>
        /// True when at least one passenger car is loaded; an empty list gives false.
        /// </summary>
        public bool IsPassengerTrain()
        {
            bool value = false;
            foreach (RollingStock rS in vehicles)
            {
                if (rS.PassengerCar && rS.Loaded)
                {
                    value = true;
                    break;
                }
            }
            return value;
        }

        public bool IsEmptyPassengerTrain()
        {
            // True only when no vehicle is a loaded passenger car; an empty list gives true.
            bool retval = true;
            foreach (RollingStock rS in vehicles)
            {
                if (!(rS.PassengerCar && rS.Loaded))
                {
                }
                else
                {
                    retval = false;
                    break;
                }
            }
            return retval;

        }

        /// <summary>
        /// the freight train is consider heavy if its above HEAVY_FREIGHT_THRESHOLD 
        /// in this case HEAVY_FREIGHT_THRESHOLD = 1000
        /// </summary>
        public bool IsHeavyFreight
        {
            get
            {
                bool retVal = false;
                if (Weight >= HEAVY_FREIGHT_THRESHOLD)
                    retVal = true;

                return retVal;
            }
        }

        public void LoadPassengers()
        {
            foreach (RollingStock rS in vehicles)
            {
                if (rS.PassengerCar && !rS.Loaded)
                {
                    rS.Loaded = true;
                }
            }
            // Resetting to 0 makes the next Weight read recompute with the new Loaded flags.
            weight = 0;
        }

        public void UnLoadPassengers()
        {
            foreach (RollingStock rS in vehicles)
            {
                if (rS.PassengerCar && rS.Loaded)
                {
                    rS.Loaded = false;
                }
            }
            weight = 0;
        }

        private Int32 CalculateWeight()
        {
            Int32 weight = 0;
            foreach (RollingStock rS in vehicles)
            {
                if (rS.Loaded)
                    weight += rS.WeightLoaded;
                else
                    weight += rS.WeightUnloaded;
            }
            return weight;
        }

        /// <summary>
        /// A consist of only locos counts as loco hauled; otherwise it does when at least one end
        /// vehicle lacks traction and some vehicle gives power. Example: a loco and three coaches
        /// have an unpowered end and power, so true; a unit powered at both ends gives false, as do
        /// cars with no power. An empty list counts as only locos, so First and Last are never read
        /// while null.
        /// </summary>
        public bool IsLocoHauled
        {
            get
            {
                bool value = false;

                if (IsOnlyLocos)
                    value = true;
                else if (First.HasTraction == false || Last.HasTraction == false)
                {
                    if (FindAllPowerInTrain() > 0)
                        value = true;
                }
                return value;
            }
        }

        public bool IsTrainSet
        {
            get
            {
                return !IsLocoHauled;
            }
        }

        public bool IsFirstCarPilotCar
        {
            get
            {
            bool retVal = false;
                if (First != null && First.IsPilotCar == true)
                    retVal = true;
                return retVal;
            }
        }

        public bool IsLastCarPilotCar
        {
            get
            {
                bool retVal = false;
                if (Last != null && Last.IsPilotCar == true)
                    retVal = true;
                return retVal;
            }
        }

        /// <summary>
        /// True when some vehicle has a pantograph and the front vehicle is not a powered unit
        /// without one, unless that front vehicle is a pilot car. Example: an electric loco at the
        /// front gives true; a loco with traction and no pantograph at the front gives false even
        /// with a pantographed unit behind it.
        /// </summary>
        public bool IsElectricTrain
        {
            get
            {
                bool value = false;
                bool isElectricLocoPresent = false;

                // look if any unit has a pantograph
                foreach (RollingStock item in vehicles)
                {
                    if (item.HasPantograph == true)
                    {
                        isElectricLocoPresent = true;
                        break;
                    }
                }

                if (First != null)
                {
                        if (isElectricLocoPresent == true)
                        {
                            // do not take into account first unit
                            if (First.HasTraction == true && First.HasPantograph == false)
                            {
                                value = false;
                                if (First.IsPilotCar)
                                    value = true;
                            }
                            else
                            {
                                value = true;
                                // Note does not matter if pantograph is down or not
                            }
                        }
                    
                 }
                return value;
            }
        }

        public Direction ReferenceDirection
        {
            get { return referenceDirection; }
            set { referenceDirection = value; }
        }

        /// <summary>
        /// With Right the front is the first stored vehicle; with any other direction it is the
        /// last stored one. Null only when the list is empty.
        /// </summary>
        public RollingStock First
        {
            get
            {
                if (vehicles.Count > 0)
                {
                    if (ReferenceDirection == Direction.Right )
                        return vehicles[0];
                    else
                        return vehicles[vehicles.Count - 1];

                }
                return null;
            }
        }

        /// <summary>
        /// True only when the front vehicle has no traction, is not a pilot car and the train has
        /// some power. First is read without a null check, so the list must not be empty.
        /// </summary>
        public bool IsPropelled
        {
            get
            {
                bool value = true;

                if (First.HasTraction || First.IsPilotCar || IsCarsOnly)
                    value = false;

                return value;
            }
        }

        /// <summary>
        /// With Left the back is the first stored vehicle; with any other direction it is the last
        /// stored one.
        /// </summary>
        public RollingStock Last
        {
            get
            {
                if (vehicles.Count > 0)
                {
                    if (ReferenceDirection == Direction.Left)
                        return vehicles[0];
                    else
                        return vehicles[vehicles.Count - 1];
                }
                return null;
            }
        }

        /// <summary>
        /// Indexes in storage order, not from First.
        /// </summary>
        public RollingStock this[int index]
        {
            get
            {
                return vehicles[index];
            }
            set
            {
                vehicles[index] = value;
            }
        }

        public int CarCount
        {
            get
            {
                return vehicles.Count;
            }
        }


        private bool IsImmobilized()
        {
            bool value = false;
            foreach (RollingStock rStock in vehicles)
            {
                if (rStock.IsImmobilized)
                {
                    value = true;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Starts from 60 and adjusts by kind: several locos give 180, a single loco 35 in place of
        /// the base, loco hauled 80, and a trainset 60 plus 40 per 100 of length. Example: a
        /// trainset of length 250 gives 60 + (int)(2.5 × 40) = 160. Random.Next(20) then adds 0 to
        /// 19.
        /// </summary>
        public int TurnAroundTime
        {
            get
            {
                int value = 60;

                if (IsOnlyLocos && CarCount > 1)
                {
                    // The locos must be uncoupled and turned 
                    value = value + 120;
                }
                else if (IsOnlyLocos)
                    value = 35; 
                else if (IsLocoHauled)
                {
                    // The locos must be turned but no uncoupling
                    value = value + 20;
                }
                else
                {
                // the trainset should be driven to the other side
                   value = value + (int) ( (Length/100d) * 40);
                }

                Random rnd = new Random();
                return value + rnd.Next(20);  // random up to +20
            }
        }

        /// <summary>
        /// Ranges by kind: loco hauled 120 to 149, cars only 30 to 74, anything else 60 to 89.
        /// </summary>
        public int UncoupleTime
        {
            get
            {
                int value = 0;
                Random rnd = new Random();

                if (IsLocoHauled)
                    value = 120 + rnd.Next(30);
                else if (IsCarsOnly)  // in plattform typically
                    value = 30 + rnd.Next(45);
                else
                    value = 60 + rnd.Next(30);

                return value;
            }
        }

        /// <summary>
        /// At a platform: propelled loco hauled gives 60 to 89, other loco hauled 120 to 179, and
        /// anything else 60 to 119. Elsewhere the value has no random part: propelled loco hauled
        /// is 30 plus 20 per 100 of length, other loco hauled 120 plus 120 per 100, and anything
        /// else 300. Example: a loco-hauled train of length 200, not propelled and away from a
        /// platform, gives 120 + 240 = 360.
        /// </summary>
        public int CoupleTime(bool isAtPlatform)
        {
            int value = 0;
            Random rnd = new Random();
            
            if (isAtPlatform)
            {
                if (IsLocoHauled)
                {
                    if (IsPropelled)
                        value = 60 + rnd.Next(30);
                    else
                        value = (120 + rnd.Next(60));
                }
                else
                    value = 60 + rnd.Next(60);
            }
                
            else
            {
                if (IsLocoHauled)
                {
                    if (IsPropelled)
                        value = (int)(30 + 20 * ((double)Length / 100)); 
                    else
                        value = (int)(120 + 120 * ((double)Length / 100)); // only on parallel tracks
                }
                else
                    value = (60 + 240); // trainset on parallel tracks
            }

            return value;
        }

        /// <summary>
        /// True when every vehicle has traction and is no longer than TRAINSET_LENGTH; an empty
        /// list gives true.
        /// </summary>
        public bool IsOnlyLocos
        {
            get
            {
                bool value = true;
                foreach (RollingStock item in vehicles)
                {
                    if (item.HasTraction == false || item.Length > TRAINSET_LENGTH)
                    {
                        value = false;
                        break;
                    }
                }
                return value;
            }
        }

        public override string ToString()
        {
            string type = "Loco hauled";
            if (IsLocoHauled == false)
                type = "Train set(s)";

            return "{ " + type + ":" + vehicles.Count + " vehicles }";
        }

        /// <summary>
        /// The cached length, weight and speed limit are not reset here.
        /// </summary>
        internal void Add(RollingStock rollingStock)
        {
            vehicles.Add(rollingStock);
        }

        /// <summary>
        /// index counts from the front, and the front index + 1 vehicles go to one list, the rest
        /// to the other; index must lie from 0 to CarCount - 1 or GetRange throws. With Right,
        /// rightVehicles gets stored 0..index and leftVehicles the rest; with Left, leftVehicles
        /// gets the last index + 1 stored vehicles. Example: five vehicles, index 1, Right: right
        /// holds stored 0 and 1, left holds 2 to 4. Both lists share the same vehicle objects and
        /// keep the default reference direction.
        /// </summary>
        internal void Split(int index, out RollingStockList leftVehicles, out RollingStockList rightVehicles)
        {
            leftVehicles = new RollingStockList();
            rightVehicles = new RollingStockList();

            if (this.ReferenceDirection == Direction.Left)
            {
                leftVehicles.vehicles.AddRange(this.vehicles.GetRange(this.vehicles.Count - index - 1, index + 1));
                rightVehicles.vehicles.AddRange(this.vehicles.GetRange(0, this.vehicles.Count - index - 1));
            }
            else
            {
                rightVehicles.vehicles.AddRange(this.vehicles.GetRange(0, index + 1));
                leftVehicles.vehicles.AddRange(this.vehicles.GetRange(index + 1, this.vehicles.Count - index - 1));
            }
        }

        public void Reverse()
        {
            vehicles.Reverse();
        }

        /// <summary>
        /// Sums stored vehicles 0 through index, whatever ReferenceDirection is; index is capped at
        /// the last vehicle and a negative one gives 0. Example: lengths 20, 15 and 15 with index 5
        /// cap to 2 and give 50.
        /// </summary>
        internal int SubLength(int index)
        {
            index = System.Math.Min(index, this.CarCount - 1);
            int length = 0;
            for (int i = 0; i <= index ; i++)
            {
                length += vehicles[i].Length;
            }
            return length;
        }

        /// <summary>
        /// True when the front vehicle has a pantograph and the back one does not; the list must
        /// not be empty, and a single vehicle gives false because First and Last are then the same.
        /// </summary>
        public bool HasFrontPantographOnly
        {
            get
            {
                return First.HasPantograph == true && Last.HasPantograph == false;
             }
        }
    }
}
