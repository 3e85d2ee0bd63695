/*
 * Keeps the player's running salary as a list of timestamped entries. Callers pass a SalaryValues
 * reason, and Update looks up its amount in a table that FillTable builds from the int constants.
 * The enum values are only keys; the amount is the constant of the same name, so key RouteRevoked
 * (46) maps to -50. Each Update appends a SalaryItem carrying the new total, changes CurrentSalary
 * (which raises salaryChange) and raises onSalaryLog. Save and Load move the item list and the
 * total to and from SimLoadSave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenviRen.Simulation;
using RenviRen.Serialization;

namespace RenviRen.GamePlay
{
    public class Salary
    {
        #region Enums

        /// <summary>
        /// The values are lookup keys for salaryValueTable, not amounts; Update logs the member
        /// name through ToString.
        /// </summary>
        public enum SalaryValues
        {
            RouteSet = 45,
            RouteRevoked = 46,
            AnsweringPhone = 47,
            ApprovedEngWorks = 48,
            DirectionNotTurned = 49,
            RouteRevokedCausingEBrake = 50,
            RouteSetNormalThruEngWorks = 51,

            ThrowingSwitchAfterRequest = 52,
            TrainAcceptedAltTrack = 53,
            TrainCollisionEWorks = 54,
            TrainExitsWrongTrack = 55,
            TrainStoppedAndCalls = 56,
            TrainCausedIncident = 57,
            TrainExitingRightTrack = 58,
            TrainStopsAtCorrectPlatform = 59,
            TrainStopsAtCorrectStation = 63,
            TrainPassesThroughCorrectStation = 11163,
            TrainStopsOnTime = 71,
            EngineeringWorksRefused = 77,
            SignalsTooBright = 78,
            SignalsTooDark = 79,

            EngineeringWorksCatenaryMistake = 81,
            PoweringEarthedCatenary = 82,
            RouteSetForUnReadyTrain = 86,

            SwitchHeatersOff = 98,
            UpdateTNV = 99,

            PlatformNumberCorrect = 100,
            DispatcherHasBathroomAccident = 101,
            TrainDoesNotFitAtPlatform = 107,
            DispatcherWasVeryRude = 108,
            DispatcherThrowsSwitchUnderTrain = 109,
            VerifiedTrainID = 110
        }
        #endregion

        /// <summary>
        /// Amounts that Update adds to the total: positive values raise it and negative values
        /// lower it.
        /// </summary>
        public const int RouteSet = 5;
        public const int RouteRevoked = -50;
        public const int RouteRevokedCausingEBrake = -500;

        public const int ThrowingSwitchAfterRequest = 10;
        public const int TrainExitsWrongTrack = -250;
        public const int TrainAcceptedAltTrack = 30;
        public const int AnsweringPhone = 1;
        public const int TrainStoppedAndCalls = -11;
        public const int DirectionNotTurned = -25;
        public const int ApprovedEngWorks = 250;
        public const int RouteSetNormalThruEngWorks = -100;
        public const int TrainCollisionEWorks = -1500;
        public const int TrainCausedIncident = -1500;
        public const int TrainExitingRightTrack = 25;
        public const int TrainStopsAtCorrectPlatform = 5;
        public const int TrainStopsAtCorrectStation = 5;

        public const int TrainStopsOnTime = 15;

        public const int SignalsTooBright = -5;
        public const int SignalsTooDark = -10;

        public const int EngineeringWorksCatenaryMistake = -600;
        public const int PoweringEarthedCatenary = -50;

        public const int RouteSetForUnReadyTrain = -200;

        public const int TrainPassesThroughCorrectStation = 5;

        public const int SwitchHeatersOff = -50;

        /// <summary>
        /// The amount for the UpdateTNV key; the constant and key names differ, so FillTable pairs
        /// them explicitly.
        /// </summary>
        public const int UpdateTrainDescriptors = -5;
        public const int PlatformNumberCorrect = 15;

        public const int DispatcherHasBathroomAccident = -500;
        public const int TrainDoesNotFitAtPlatform = -250;
        public const int DispatcherWasVeryRude = -300;
        public const int DispatcherThrowsSwitchUnderTrain = -2000;
        public const int VerifiedTrainID = 15;

        #region Variables
        /// <summary>
        /// Keys are boxed SalaryValues and values are boxed ints, filled once by FillTable and only
        /// read afterwards.
        /// </summary>
        Hashtable salaryValueTable;
        /// <summary>
        /// Entries in the order Update added them, or the list restored by Load; Last, the indexer
        /// and Count read it.
        /// </summary>
        List<SalaryItem> updates;

        int currentSalary;

        Sim simulation;
        public Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }
        #endregion

        #region Events
        public event SalaryChange salaryChange;

        public event SalaryLog onSalaryLog;
        #endregion

        #region Get & set
        /// <summary>
        /// Throws when no update has been recorded yet, because index -1 is out of range.
        /// </summary>
        public SalaryItem Last { get { return updates[updates.Count - 1]; } }

        public SalaryItem this[int index] { get { return updates[index]; } }

        public int Count { get { return updates.Count; } }

        public int CurrentSalary
        {
            get
            {
                return currentSalary;
            }
            set
            {
                // Every assignment raises salaryChange, even when the value is unchanged,
                // including the += in Update and the restore in Load.
                currentSalary = value;
                if (salaryChange != null)
                    salaryChange(currentSalary);
            }
        }
        #endregion

        #region Constructor & Destructor
        public Salary(Sim simulation)
        {
            this.simulation = simulation;
            salaryValueTable = new Hashtable();
            updates = new List<SalaryItem>();

            FillTable();
        }

        ~Salary()
        {
            simulation = null;
            salaryValueTable.Clear();
            salaryValueTable = null;
            updates = null;
        }
        
        /// <summary>
        /// Hashtable.Add throws on a duplicate key, so this runs only once, from the constructor.
        /// Update unboxes whatever the lookup returns, so a reason needs an entry here before it
        /// can be passed to Update.
        /// </summary>
        private void FillTable()
        {
            salaryValueTable.Add(SalaryValues.RouteSet, RouteSet);
            salaryValueTable.Add(SalaryValues.RouteRevoked, RouteRevoked);
            salaryValueTable.Add(SalaryValues.AnsweringPhone, AnsweringPhone);
            salaryValueTable.Add(SalaryValues.ApprovedEngWorks, ApprovedEngWorks);
            salaryValueTable.Add(SalaryValues.DirectionNotTurned, DirectionNotTurned);
            salaryValueTable.Add(SalaryValues.RouteRevokedCausingEBrake, RouteRevokedCausingEBrake);
            salaryValueTable.Add(SalaryValues.RouteSetNormalThruEngWorks, RouteSetNormalThruEngWorks);
            salaryValueTable.Add(SalaryValues.ThrowingSwitchAfterRequest, ThrowingSwitchAfterRequest);
            salaryValueTable.Add(SalaryValues.TrainAcceptedAltTrack, TrainAcceptedAltTrack);
            salaryValueTable.Add(SalaryValues.TrainCollisionEWorks, TrainCollisionEWorks);
            salaryValueTable.Add(SalaryValues.TrainExitsWrongTrack, TrainExitsWrongTrack);
            salaryValueTable.Add(SalaryValues.TrainStoppedAndCalls, TrainStoppedAndCalls);
            salaryValueTable.Add(SalaryValues.TrainCausedIncident, TrainCausedIncident);
            salaryValueTable.Add(SalaryValues.TrainExitingRightTrack, TrainExitingRightTrack);
            salaryValueTable.Add(SalaryValues.TrainStopsAtCorrectPlatform, TrainStopsAtCorrectPlatform);
            salaryValueTable.Add(SalaryValues.TrainStopsAtCorrectStation, TrainStopsAtCorrectStation);
            salaryValueTable.Add(SalaryValues.TrainStopsOnTime, TrainStopsOnTime);
            salaryValueTable.Add(SalaryValues.SignalsTooBright, SignalsTooBright);
            salaryValueTable.Add(SalaryValues.SignalsTooDark, SignalsTooDark);
            salaryValueTable.Add(SalaryValues.EngineeringWorksCatenaryMistake, EngineeringWorksCatenaryMistake);
            salaryValueTable.Add(SalaryValues.PoweringEarthedCatenary, PoweringEarthedCatenary);
            salaryValueTable.Add(SalaryValues.RouteSetForUnReadyTrain, RouteSetForUnReadyTrain);
            salaryValueTable.Add(SalaryValues.TrainPassesThroughCorrectStation, TrainPassesThroughCorrectStation);
            salaryValueTable.Add(SalaryValues.SwitchHeatersOff, SwitchHeatersOff);
            salaryValueTable.Add(SalaryValues.UpdateTNV, UpdateTrainDescriptors);
            salaryValueTable.Add(SalaryValues.PlatformNumberCorrect, PlatformNumberCorrect);
            salaryValueTable.Add(SalaryValues.DispatcherHasBathroomAccident, DispatcherHasBathroomAccident);
            salaryValueTable.Add(SalaryValues.TrainDoesNotFitAtPlatform, TrainDoesNotFitAtPlatform);
            salaryValueTable.Add(SalaryValues.DispatcherWasVeryRude, DispatcherWasVeryRude);
            salaryValueTable.Add(SalaryValues.DispatcherThrowsSwitchUnderTrain, DispatcherThrowsSwitchUnderTrain);
            salaryValueTable.Add(SalaryValues.VerifiedTrainID, VerifiedTrainID);
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Example: with CurrentSalary at 100, Update(RouteRevoked) looks up -50 and appends an
        /// item with amount -50 and total 50. It then sets CurrentSalary to 50, raising
        /// salaryChange(50), and finally raises onSalaryLog("RouteRevoked", -50).
        /// </summary>
        public void Update(SalaryValues value)
        {
            int amount = (int)salaryValueTable[value];
            // The item's total is computed before CurrentSalary changes, so it equals the value
            // set on the next line. Simulation must be set, because its timer supplies the
            // timestamp.
            updates.Add(new SalaryItem(this.Simulation.timer.Now, value, (int)salaryValueTable[value], this.CurrentSalary + amount));
            this.CurrentSalary += amount;
            if (onSalaryLog != null)
                onSalaryLog(value.ToString(), amount);
        }
        #endregion

        #region Load/ save
        /// <summary>
        /// Hands over the list reference rather than a copy, so updates made later also appear
        /// through saveObj.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            saveObj.salaryUpdates = updates;
            saveObj.CurrentSalary = CurrentSalary;
        }

        /// <summary>
        /// Replaces the list with the saved one and sets the total through the property, so
        /// salaryChange fires with the loaded value; the total is not recomputed from the items.
        /// </summary>
        internal void Load(SimLoadSave saveObj)
        {
            updates = saveObj.salaryUpdates;
            CurrentSalary = saveObj.CurrentSalary;
        }
	    #endregion
    }

    /// <summary>
    /// One ledger line: when it happened, why, the amount, and the total after it.
    /// </summary>
    [Serializable]
    public class SalaryItem
    {
        /// <summary>
        /// Each public field backs the matching property; as Update builds items, currentTotal
        /// includes this entry's amount.
        /// </summary>
        public int currentTotal;
        public int amount;
        public Salary.SalaryValues reason;
        public DateTime time;

        public int CurrentTotal
        {
            get
            {
                return currentTotal;
            }
            set
            {
                currentTotal = value;
            }
        }
        public int Amount
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
            }
        }
        public Salary.SalaryValues Reason
        {
            get
            {
                return reason;
            }
            set
            {
                reason = value;
            }
        }
        public DateTime Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }

        public SalaryItem(DateTime time, Salary.SalaryValues reason, int amount, int currentTotal)
        {
            this.time = time;
            this.reason = reason;
            this.amount = amount;
            this.currentTotal = currentTotal;
        }
    }
}
