/*
 * Defines the timetable assignment order, which adds a new number, a template ID, a reference
 * time, a direction filter and a TNVUpdate flag to the MovementOrder fields. Its constructor fixes
 * Kind.TimeTableAssignment and reorders the location and chain arguments for the base.
 */
using System;

namespace RenviRen.MovementOrders
{
    /// <summary>
    /// Gives the train a new number (RenumberID) and the stops of the platform template
    /// TemplateID, timed from ReferenceTime.
    /// </summary>
    [Serializable()]
    public class TimeTableAssignmentOrder : MovementOrder
    {
        public string RenumberID { get; set; }
        public int TemplateID { get; set; }
        public DateTime ReferenceTime { get; set; }
        public string FilterDirection { get; set; }
        public bool TNVUpdate { get; set; }

        /// <summary>
        /// DB_ID comes last, after the assignment fields, while MovementOrder takes it last after
        /// the ID.
        /// </summary>
        public TimeTableAssignmentOrder(int ID, string Train_ID, int PredecessorID, string Track, string Station,
            string RenumberID, int TemplateID, DateTime ReferenceTime, string FilterDirection, bool TNVUpdate, int DB_ID)
            : base(Kind.TimeTableAssignment, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.RenumberID = RenumberID;
            this.TemplateID = TemplateID;
            this.ReferenceTime = ReferenceTime;
            this.FilterDirection = FilterDirection;
            this.TNVUpdate = TNVUpdate;
        }

        /// <summary>
        /// Chains to the full constructor, so every field is copied, but the copy gets a new Guid.
        /// </summary>
        public TimeTableAssignmentOrder(TimeTableAssignmentOrder order)
            : this(order.ID, order.Train_ID, order.PredecessorID, order.Track, order.Station, order.RenumberID,
                  order.TemplateID, order.ReferenceTime, order.FilterDirection, order.TNVUpdate, order.DB_ID)
        {
        }
    }
}
