/*
 * Event data pairing a clicked object of any type with an add flag.
 */
namespace RenviRen.Simulation {
    using System;

    public class SimObjectDesignClickArgs : EventArgs {
        public object obj;
        public bool add;

        public SimObjectDesignClickArgs(object obj, bool add) {
            this.obj = obj;
            this.add = add;
        }
    }
}
