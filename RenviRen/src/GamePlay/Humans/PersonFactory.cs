/*
 * Builds a Pedestrian named from the simulation's RandomName; it has no crossing until the caller
 * assigns one, as PedestrianManager does.
 */
using System.Linq;

using Common.Helpers;

using RenviRen.Simulation;
 
using RenviRen.Vehicles;


namespace RenviRen.GamePlay.Humans
{
    public class PersonFactory
    {

        #region public methods

        /// <summary>
        /// Create pedestrian of random name
        /// </summary>
        /// <returns></returns>
        public static Pedestrian CreatePedestrian(Sim simulation)
        {
            StaffName name = simulation.RandomName;
            Pedestrian returnValue = new Pedestrian(name.First, name.Last);
            return returnValue;
        }
        #endregion
    }
}
