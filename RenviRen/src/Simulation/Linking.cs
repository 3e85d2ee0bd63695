/*
 * Finds a switch in a list by comparing each switch's Description with a name, checking the
 * switches in list order.
 */
using System.Collections.Generic;
using RenviRen.Infrastructure;

namespace RenviRen.Simulation
{
    /// <summary>
    /// Module for implementing procedural code to link switches.
    /// </summary>
    public class Linking
    {

        /// <summary>
        /// Returns the first switch whose Description exactly equals name, or null when none match
        /// or the list is empty.
        /// </summary>
        public static Switch SwitchWithName(List<Switch> switches, string name)
        {
            Switch found = null;
            foreach (Switch s in switches)
            {
                if (s.Description == name)
                {
                    found = s;
                    break;
                }
            }
            return found;
        }
    }
}
