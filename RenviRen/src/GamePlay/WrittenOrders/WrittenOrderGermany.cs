/*
 * Holds the fields of a written order of one of three kinds: the train, issue date and station,
 * engineer and dispatcher names. For red-signal orders it also keeps a list of signals, which it
 * creates on first access.
 */
using System.Collections.Generic;

namespace RenviRen.GamePlay.WrittenOrders
{
    using System;

    using RenviRen.Infrastructure;

    public class WrittenOrderGermany
    {
        public enum OrderType
        {
            PassNoSignal,
            PassRedSignals,
            RRCrossings
        }

        public string TrainID { get; set; }

        // Date the written order was issued
        public DateTime IssueDate { get; set; }

        public string EngineerName { get; set; }

        public string DispatcherName { get; set; }

        // Station where the written order was issued
        public string IssueStation { get; set; }

        public OrderType Type { get; set; }

        private List<Signal> signalsToPassAtRed;

        public List<Signal> SignalsToPassAtRed
        {
            get
            {
                // Never returns null. There is no setter, so callers fill the list returned here.
                return this.signalsToPassAtRed ?? (this.signalsToPassAtRed = new List<Signal>());
            }
        }

        public WrittenOrderGermany(OrderType Type, string TrainID, DateTime IssueDate, string IssueStation, string EngineerName, string DispatcherName)
        {
            this.TrainID = TrainID;
            this.IssueDate = IssueDate;
            this.IssueStation = IssueStation;
            this.EngineerName = EngineerName;
            this.DispatcherName = DispatcherName;
            this.Type = Type;
        }
    }
}
