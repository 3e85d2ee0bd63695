/*
 * Holds an ID, a name and a list of tracks; ToString returns the ID.
 */
using System.Collections.Generic;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;

namespace RenviRen.Simulation
{
    public class Group
    {
        protected string id;
        protected string name;

        public string ID { get { return id; } set { id = value; } }
        public string Name { get { return name; } set { name = value; } }
        /// <summary>
        /// Static, so every Group shares one Sim: setting Simulation on any instance changes it for
        /// all, and Disconnect clears it for all.
        /// </summary>
        protected static Sim simulation = null;

        public Sim Simulation
        { get { return simulation; } set { simulation = value; } }

        protected List<Track> tracks;


        public Group(string id, string name)
        {
            this.name = name;
            this.id = id;
            tracks = new List<Track>();
        }

        public override string ToString()
        {
            return ID;
        }

        public static void Disconnect()
        {
            simulation = null;
        }
    }
}
