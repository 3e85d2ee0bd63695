/*
 * Schedules a switch movement as a timed occurrence: Execute first sets the commanded state of the
 * switch and of any coupled switch, then starts their real-life movement. Only the Normal and
 * Reverse states lead to any action.
 */
using System;

using RenviRen.Infrastructure;

namespace RenviRen.GamePlay.FreeShunting
{
    public class SwitchOccurrence : Occurrence
    {
        private Switch sw;
        private Switch.State state;

        public Switch Switch
        {
            get { return sw; }
            set { sw = value; }
        }
        public Switch.State State
        {
            get { return state; }
            set { state = value; }
        }

        public SwitchOccurrence(Switch sw, Switch.State state, int timeoffset, int randomoffset, Random random)
            : base(timeoffset, randomoffset, random)
        {
            
            Switch = sw;
            State = state;
        }
        /// <summary>
        /// Copies the reference to the same Switch, so both occurrences act on one switch object.
        /// </summary>
        public SwitchOccurrence(SwitchOccurrence toCopy) : base(toCopy)
        {
            Switch = toCopy.Switch;
            State = toCopy.State;
        }

        public override void Execute()
        {
            MoveSwitch();
            MoveSwitchRealLife();
        }

        /// <summary>
        /// Starts a real-life transition only for an unoccupied switch that is not already in the
        /// requested state. The coupled switch moves under the same rule, and in the Normal case
        /// its route must also be NotSet. These checks look at occupancy, route and the current
        /// real-life state, not at Locked.
        /// </summary>
        private void MoveSwitchRealLife()
        {
            if (State == Switch.State.Normal)
            {
                if (Switch.Occupancy == Track.OccupancyValue.NotOccupied && Switch.SwitchStateRealLife != Switch.State.Normal)
                {
                    Switch.SwitchStateRealLife = Switch.State.GoingToNormal;
                }

                if (Switch.CoupledWith != null && Switch.CoupledWith.Route == Track.RouteValue.NotSet && Switch.CoupledWith.Occupancy == Track.OccupancyValue.NotOccupied && Switch.CoupledWith.SwitchStateRealLife != Switch.State.Normal)
                {
                    Switch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
                }
            }
            if (State == Switch.State.Reverse)
            {
                if (Switch.Occupancy == Track.OccupancyValue.NotOccupied && Switch.SwitchStateRealLife != Switch.State.Reverse)
                {
                    Switch.SwitchStateRealLife = Switch.State.GoingToReverse;
                }

                if (Switch.CoupledWith != null && Switch.CoupledWith.Occupancy == Track.OccupancyValue.NotOccupied && Switch.CoupledWith.SwitchStateRealLife != Switch.State.Reverse)
                {
                    Switch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
                }
            }
        }
        /// <summary>
        /// A locked switch ignores the command entirely, and a locked partner is left alone while
        /// the main switch still moves.
        /// </summary>
        private void MoveSwitch()
        {
            if (!Switch.Locked)
            {
                if (State == Switch.State.Normal)
                {
                    Switch.CommandedState = Switch.State.Normal;

                    if (Switch.CoupledWith != null && !Switch.CoupledWith.Locked)
                    {
                        // SuppressSound is set only around the partner's command and cleared right
                        // afterward, so the flag does not stay on for later commands.
                        Switch.CoupledWith.SuppressSound = true;

                        Switch.CoupledWith.CommandedState = Switch.State.Normal;

                        Switch.CoupledWith.SuppressSound = false;
                    }
                }
                if (State == Switch.State.Reverse)
                {
                    Switch.CommandedState = Switch.State.Reverse;

                    if (Switch.CoupledWith != null && !Switch.CoupledWith.Locked)
                    {
                        Switch.CoupledWith.SuppressSound = true;

                        Switch.CoupledWith.CommandedState = Switch.State.Reverse;

                        Switch.CoupledWith.SuppressSound = false;
                    }
                }
            }
        }

    }
}
