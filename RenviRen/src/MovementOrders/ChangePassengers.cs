using System;
using Common.Helpers;

namespace RenviRen.MovementOrders
{
    /// <summary>
    /// Changes the passengers of the train at its stop: the passengers on board leave it and new
    /// ones board it.
    /// </summary>
    [Serializable()]
    public class ChangePassengers : MovementOrder
    {
        public enum PassengerAction
        {
            NewPassengersBoard
        }

        public PassengerAction Action { get; set; }

        public ChangePassengers(int ID, string Train_ID, int PredecessorID, int DB_ID, string Track, string Station, PassengerAction Action)
            : base(Kind.ChangePassengers, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.Action = Action;
        }

        public ChangePassengers(ChangePassengers order)
            : base(Kind.ChangePassengers, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.Action = order.Action;
        }

        /// <summary>
        /// The action's text in the language of loc, its name where loc has none.
        /// </summary>
        public static string LocalisedAction(LocalizationAgent loc, PassengerAction action)
        {
            return loc.Get(0, action.ToString());
        }
    }
}
