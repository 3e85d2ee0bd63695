/*
 * Maps a driver type to display text fetched from a LocalizationAgent by fixed message ids. One
 * method gives the type's name and the other gives the handover action.
 */
using System;
using RenviRen.Simulation;
using RenviRen.Infrastructure;

namespace RenviRen.Drivers
{
    public class Driver
    {
        public enum Type
        {
            Train,
            Shunt,
            Engineering,
            None,
        }
        /// <summary>
        /// Only Train, Shunt and Engineering have a name. None, or any other value, returns an
        /// empty string without calling Loc.
        /// </summary>
        public static string LocalisedType(Common.Helpers.LocalizationAgent Loc, Type type)
        {
            string result = "";
            switch (type)
            {
                case Type.Train:
                    result = Loc.Get(7000);
                    break;
                case Type.Shunt:
                    result = Loc.Get(7001);
                    break;
                case Type.Engineering:
                    result = Loc.Get(7002);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Unlike LocalisedType, None has its own message here. Only an unlisted value returns an
        /// empty string.
        /// </summary>
        public static string LocalisedHandoverAction(Common.Helpers.LocalizationAgent Loc, Type type)
        {
            string result = "";
            switch (type)
            {
                case Type.Train:
                    result = Loc.Get(3017);
                    break;
                case Type.Shunt:
                    result = Loc.Get(3016);
                    break;
                case Type.Engineering:
                    result = Loc.Get(3018);
                    break;
                case Type.None:
                    result = Loc.Get(3019);
                    break;
            }
            return result;
        }
    }
}
