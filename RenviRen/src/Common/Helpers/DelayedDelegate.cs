/*
 * Wraps a delegate and its arguments so it can be run later, either once a stored time is due
 * (Time) or once a condition delegate returns true (Condition). Call runs the target at most once.
 * For a delegate owned by a switch, the constructor aligns its time with the coupled switch's
 * pending entry in the simulation's delayedDelegates list, and Call then runs that partner
 * straight away. Save reduces delegates to method names and arguments to tagged keys or values.
 * Load rebuilds them by looking those keys up in a Sim and mapping the names back to a fixed set
 * of methods.
 */
using System;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.MovementOrders;

namespace Common.Helpers
{
    /// <summary>
    /// Delayed Delegate, used for Async calls in for example the interlocking
    /// class.
    /// </summary>
    public class DelayedDelegate
    {
        #region Enums
        /// <summary>
        /// Type of Delayed delegate, call when a certain time is reached 
        /// or call when a specific condition is met.
        /// </summary>
        public enum DelayedDelegateType
        {
            Time = 0,
            Condition = 1
        }
        #endregion

        #region Variables
        /// <summary>
        /// Set by Call even when the target throws, so a delegate runs at most once; it is saved
        /// and restored, so loaded delegates keep that state.
        /// </summary>
        bool completed = false;
        Delegate callSite = null;
        Delegate condition = null;
        /// <summary>
        /// Condition delegates get DateTime.MaxValue here, the latest time a DateTime can hold.
        /// </summary>
        DateTime callTime;
        /// <summary>
        /// Passed to DynamicInvoke as they stand, so their count, order and types must match the
        /// target's parameters.
        /// </summary>
        object[] args;
        DelayedDelegateType delayType;
        /// <summary>
        /// Passed to the condition delegate each time ConditionsMet is read.
        /// </summary>
        object[] conditionArgs;
        /// <summary>
        /// Set by the switch constructor and restored by Load. Call and Save use it to find the
        /// pending delegate of a coupled switch.
        /// </summary>
        public object obj = null; // dirty
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public DelayedDelegate() { }
     
        public Delegate CallSite { get { return callSite; } } // dirty

        /// <summary>
        /// Constructor when a time delay is used
        /// </summary>
        /// <param name="callSite">Method to call</param>
        /// <param name="args">Method's arguments</param>
        /// <param name="callTime">DateTime to call</param>
        public DelayedDelegate(Delegate callSite, object[] args, DateTime callTime)
        {
            // Plain time delegate: obj stays null, so Call never looks for a coupled partner.
            this.callTime = callTime;
            this.callSite = callSite;
            this.args = args;
            this.delayType = DelayedDelegateType.Time;
        }

        // dirty constructor
        public DelayedDelegate(Delegate callSite, object[] args, DateTime callTime, object obj)
        {
            // Owner-aware time constructor; obj is read as a Switch and its CoupledWith is used,
            // so obj must be a Switch.
            this.callSite = callSite;
            this.args = args;
            this.obj = obj;

            Switch sw = obj as Switch;
            bool hasLinked_ = false;
            if (sw.CoupledWith != null)
            {
                // Takes the first pending entry owned by the coupled switch and gives both entries
                // the later of the two times, so the pair fires together. Example: asking for t+5
                // s with the partner at t+8 s gives both t+8 s; with the partner at t+2 s, both
                // become t+5 s, so the partner is held back.
                for (int i = 0; i < Switch.simulation.delayedDelegates.Count; i++)
                {
                    DelayedDelegate d = Switch.simulation.delayedDelegates[i];
                    if (d.obj != null)
                    {
                        Switch sw_ = d.obj as Switch;
                        if (sw_ == sw.CoupledWith)
                        {
                            this.callTime = new DateTime(Math.Max(callTime.Ticks, d.callTime.Ticks));
                            d.callTime = this.callTime;
                            hasLinked_ = true;
                            break;
                        }
                    }
                }
                // No entry for the coupled switch was found, so the requested time is used
                // unchanged.
                if (!hasLinked_)
                    this.callTime = callTime;
            }
            else
                this.callTime = callTime;
            this.delayType = DelayedDelegateType.Time; 
        }

        /// <summary>
        /// Constructor when a condition is required to be met before call
        /// </summary>
        /// <param name="callSite">Method to call</param>
        /// <param name="args">Method's arguments</param>
        /// <param name="condition">Method that needs to be true</param>
        /// <param name="conditionArgs">Condition's arguments</param>
        public DelayedDelegate(Delegate callSite, object[] args, Delegate condition, object[] conditionArgs)
        {
            this.callSite = callSite;
            this.condition = condition;
            this.args = args;
            this.conditionArgs = conditionArgs;
            this.callTime = DateTime.MaxValue;
            this.delayType = DelayedDelegateType.Condition;
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Calls the Delegate with its stored arguments
        /// </summary>
        public void Call()
        {
            // The guard makes repeat calls do nothing. It also ends the coupled-switch recursion
            // below: when the partner's Call looks back for this entry, the entry is already
            // completed.
            if (!completed)
            {
                try
                {
                    this.callSite.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    // Marked completed before the wrapped rethrow, so a failing target is not run
                    // again, and the throw leaves Call before the partner is reached. If callSite
                    // is null, nothing is rethrown and Call carries on as if the target had run.
                    completed = true;
                    if (this.callSite != null)
                    {
                        throw new Exception("DelayedDelegate error caused by function '" + callSite.Method.Name + "'.", e);
                    }
                }
                completed = true;

                // dirty
                if (obj != null && obj is Switch)
                {
                    Switch sw = obj as Switch;
                    if (sw.CoupledWith != null)
                    {
                        // Runs the first entry in the list owned by the coupled switch, then
                        // stops; that entry's own guard skips it if it has already run.
                        for (int i = 0; i < Switch.simulation.delayedDelegates.Count; i++)
                        {
                            DelayedDelegate d = Switch.simulation.delayedDelegates[i];
                            if (d.obj != null)
                            {
                                Switch sw_ = d.obj as Switch;
                                if (sw_ == sw.CoupledWith)
                                {
                                    d.Call();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Get & set
        /// <summary>
        /// Get the type of delay
        /// </summary>
        public DelayedDelegateType DelayType { get { return delayType; } }
        /// <summary>
        /// Get and set the CallTime
        /// </summary>
        public DateTime CallTime { get { return callTime; } set { callTime = value; } }
        /// <summary>
        /// Are the condition's arguments met?
        /// </summary>
        public bool ConditionsMet
        {
            get
            {
                // The condition is invoked on every read and its result cast to bool, so it must
                // return bool. Time delegates have no condition and always read false.
                if (condition != null)
                    return (bool)condition.DynamicInvoke(conditionArgs);
                return false;
            }
        }
        #endregion

        #region Load/ save
        /// <summary>
        /// Stores the target by method name only, so Load(string, ...) must have a branch for that
        /// name or loading throws. A null delegate is stored as an empty string, which Load skips.
        /// </summary>
        internal void Save(SimLoadSave saveObj, Sim simulation)
        {
            SimLoadSave.DelegateObj obj = new SimLoadSave.DelegateObj();

            // The owning switch is kept by its Description with a "Switch" tag, and Load looks it
            // up again by that name.
            if (this.obj != null && this.obj is Switch)
            {
                obj.obj = new SimLoadSave.ObjMetaData();
                obj.obj.obj = (this.obj as Switch).Description;
                obj.obj.objType = "Switch";
            }

            obj.completed = completed;
            obj.callTime = callTime;
            obj.callSite = callSite != null ? callSite.Method.Name : "";
            obj.conditionSite = condition != null ? condition.Method.Name : "";
            // A null argument array leaves the saved array unset, and Load then leaves the
            // restored array as it was.
            Save(ref obj.callingArgs, args, simulation);
            Save(ref obj.conditionArgs, conditionArgs, simulation);
            saveObj.delegateObjs.Add(obj);
        }

        /// <summary>
        /// Writes one entry per argument at the same index, so positions still match the target's
        /// parameters after loading. References are kept as keys (switch Description, route and
        /// flank hash, consist Guid) and re-resolved on load. Bools and movement orders are kept as
        /// values, Switch.State as its int value, and Sim as a bare tag because Load passes in the
        /// current simulation. An argument of any other type gets no tag, and Load leaves null in
        /// its slot.
        /// </summary>
        private static void Save(ref SimLoadSave.ObjMetaData[] parameters, object[] toSave, Sim simulation)
        {
            if (toSave != null)
            {
                parameters = new SimLoadSave.ObjMetaData[toSave.Length];
                for (int i = 0; i < toSave.Length; i++)
                {
                    if (toSave[i] is Switch)
                    {
                        parameters[i].obj = (toSave[i] as Switch).Description;
                        parameters[i].objType = "Switch";
                    }
                    else if (toSave[i] is bool)
                    {
                        parameters[i].value = toSave[i];

                        parameters[i].objType = "bool";
                    }
                    else if (toSave[i] is Route)
                    {
                        parameters[i].obj = (toSave[i] as Route).hash;
                        parameters[i].objType = "Route";
                    }
                    else if (toSave[i] is Flank)
                    {
                        parameters[i].obj = (toSave[i] as Flank).Hash;
                        parameters[i].objType = "Flank";
                    }
                    else if (toSave[i] is Sim)
                    {
                        parameters[i].objType = "Sim";
                    }                   
                    else if (toSave[i] is Consist)
                    {
                        parameters[i].obj = (toSave[i] as Consist).Guid;
                        parameters[i].objType = "Consist";
                    }
                    else if (toSave[i] is MovementOrder)
                    {
                        parameters[i].value = toSave[i];
                        parameters[i].objType = "MovementOrder";
                    }
                    else if (toSave[i] is Switch.State)
                    {
                        parameters[i].value = (int)toSave[i];
                        parameters[i].objType = "Switch.State";
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds an argument array of the same length from the tag strings Save wrote. The key
        /// lookups run against the given Sim, so its switches, routes, flanks and consists must
        /// already be loaded; a missing or unknown tag leaves the slot null.
        /// </summary>
        private static void Load(ref SimLoadSave.ObjMetaData[] toLoad, ref object[] parameters, Sim simulation)
        {
            if (toLoad != null)
            {
                parameters = new object[toLoad.Length];
                for (int i = 0; i < toLoad.Length; i++)
                {
                    if (toLoad[i].objType == "Switch")
                    {
                        parameters[i] = simulation.SwitchByName(toLoad[i].obj);
                    }
                    else if (toLoad[i].objType == "bool")
                    {
                        parameters[i] = (bool)toLoad[i].value;
                    }
                    else if (toLoad[i].objType == "Route")
                    {
                        parameters[i] = simulation.routeList.WithHash(toLoad[i].obj, false);
                    }
                    else if (toLoad[i].objType == "Flank")
                    {
                        parameters[i] = simulation.flankList.WithHash(toLoad[i].obj);
                    }
                    else if (toLoad[i].objType == "Sim")
                    {
                        parameters[i] = simulation;
                    }
                    else if (toLoad[i].objType == "Consist")
                    {
                        parameters[i] = simulation.consistList.WithID(toLoad[i].obj);
                    }
                    else if (toLoad[i].objType == "MovementOrder")
                    {
                        parameters[i] = (MovementOrder)toLoad[i].value;
                    }
                    else if (toLoad[i].objType == "Switch.State")
                    {
                        parameters[i] = (Switch.State)toLoad[i].value;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the arguments and state first, then the owner switch, and only then the method
        /// names, because a DelayState target must be bound to that restored switch.
        /// </summary>
        internal void Load(SimLoadSave.DelegateObj data, Sim sim)
        {   
            Load(ref data.callingArgs, ref args, sim);
            Load(ref data.conditionArgs, ref conditionArgs, sim);

            completed = data.completed;
            callTime = data.callTime;

            object obj1 = null;

            // Only a Switch owner is restored; any other tag leaves obj null.
            if (data.obj.objType == "Switch")
            {
                obj1 = sim.SwitchByName(data.obj.obj);
            }
            this.obj = obj1;
            
            Load(data.callSite, ref callSite, obj1);
            Load(data.conditionSite, ref condition, obj1);
            // The delay type is not saved; it is inferred from whether a condition was restored.
            if (Object.ReferenceEquals(condition, null))
                this.delayType = DelayedDelegateType.Time;
            else
                this.delayType = DelayedDelegateType.Condition;

        }

        /// <summary>
        /// Maps a saved method name back to a delegate, for both call sites and conditions. Every
        /// name except DelayState binds to an Interlocking method. DelayState binds to the given
        /// switch's own method and is accepted only when obj is a Switch. A null or empty name
        /// leaves the delegate as it was, and any other name throws, so each method that can be
        /// scheduled needs a branch here matching its Method.Name.
        /// </summary>
        internal void Load(string dataCallSite, ref Delegate callSite, object obj)
        {
            if (!string.IsNullOrEmpty(dataCallSite))
            {
                if (dataCallSite == "ActivateFlank")
                {
                    Interlocking.ActivateFl act = Interlocking.ActivateFlank;
                    callSite = act;
                }
                else if (dataCallSite == "IncrRouteSwitch")
                {
                    Interlocking.IncrRouteSw act = Interlocking.IncrRouteSwitch;
                    callSite = act;
                }
                else if (dataCallSite == "FinalRouteCheckSet")
                {
                    Interlocking.FinalRouteChkSt act = Interlocking.FinalRouteCheckSet;
                    callSite = act;
                }
                else if (dataCallSite == "LockOppositeMovement")
                {
                    Interlocking.LockOppMovement act = Interlocking.LockOppositeMovement;
                    callSite = act;
                }
                else if (dataCallSite == "FinalLinkedSwitchesLocking")
                {
                    Interlocking.FinalLinkedSwitches act = Interlocking.FinalLinkedSwitchesLocking;
                    callSite = act;
                }
                else if (dataCallSite == "RevokeDelay")
                {
                    Interlocking.RevokeWithDelay act = Interlocking.RevokeDelay;
                    callSite = act;
                }
                else if (dataCallSite == "ThrowRouteSwitch")
                {
                    Interlocking.ThrowSw act = Interlocking.ThrowRouteSwitch;
                    callSite = act;
                }
                else if (dataCallSite == "RouteRevokeTimeUp")
                {
                    Interlocking.RouteTimeUp act = Interlocking.RouteRevokeTimeUp;
                    callSite = act;
                }
                else if (dataCallSite == "FinalSet")
                {
                    Interlocking.FinalSt act = Interlocking.FinalSet;
                    callSite = act;
                }
                else if (dataCallSite == "DelayState" && obj is Switch)
                {
                    Switch sw = obj as Switch;
                    SwitchDelay act = sw.DelayState;
                    callSite = act;
                    return;
                }
                else
                    throw new Exception("Unable to connect to function " + dataCallSite + ".");
            }
        }
        #endregion

    }
}
