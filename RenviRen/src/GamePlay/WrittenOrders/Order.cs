/*
 * Holds the data for a written order handed to a train: the base order carries the kind of order,
 * train, destination station, issuing station and date, and the railroad-crossing order adds a
 * list of crossing-group entries. Each entry pairs a crossing group with a display name, prints as
 * that name, and can turn itself into save data that names the group. The copy constructors copy
 * every field. The crossing order also builds its own list, so adding or removing entries on a
 * copy leaves the original's list as it was.
 */
namespace RenviRen.GamePlay.WrittenOrders
{
    using System;
    using System.Collections.Generic;

    using RenviRen.Infrastructure.Crossings;
    using RenviRen.Serialization;

    public class WrittenOrder
    {
        /// <summary>
        /// RRCrossing is the only kind of order so far, and RRCrossingWrittenOrder passes it to the
        /// base constructor.
        /// </summary>
        public enum Type
        {
            RRCrossing
        }

        public WrittenOrder(Type OrderType, string TrainID, string Station, string IssuingStation, DateTime Date)
        {
            this.orderType = OrderType;
            this.trainID = TrainID;
            this.station = Station;
            this.issuingStation = IssuingStation;
            this.date = Date;
        }

        /// <summary>
        /// Copies through the property setters. The strings and the DateTime are immutable, so the
        /// copy and the original share no state that can change.
        /// </summary>
        public WrittenOrder(WrittenOrder order)
        {
            this.OrderType = order.OrderType;
            this.TrainID = order.TrainID;
            this.Station = order.Station;
            this.IssuingStation = order.IssuingStation;
            this.Date = order.Date;
        }

        private string trainID;
        public string TrainID
        {
            get
            {
                return this.trainID;
            }

            set
            {
                this.trainID = value;
            }
        }

        private DateTime date;
        public DateTime Date
        {
            get
            {
                return this.date;
            }

            set
            {
                this.date = value;
            }
        }

        private Type orderType;
        public Type OrderType
        {
            get
            {
                return this.orderType;
            }

            set
            {
                this.orderType = value;
            }
        }

        private string station;
        public string Station
        {
            get
            {
                return this.station;
            }

            set
            {
                this.station = value;
            }
        }

        private string issuingStation;
        public string IssuingStation
        {
            get
            {
                return this.issuingStation;
            }

            set
            {
                this.issuingStation = value;
            }
        }
    }

    public class RRCrossingWrittenOrder : WrittenOrder
    {
        public struct RRCGroupWO
        {
            public RRCrossingGroup group;
            public string displayName;

            public RRCGroupWO(RRCrossingGroup group, string milePost)
            {
                this.group = group;
                // The mile post's dots become commas, so "12.5" is shown as "12,5".
                // RedCap.LoadLists passes a saved display name back in here; it has no dots left,
                // so it comes through unchanged.
                this.displayName = milePost.Replace('.', ',');
            }

            public override string ToString()
            {
                return this.displayName;
            }

            /// <summary>
            /// Only the group's Name is stored, and RedCap.LoadLists uses it to find the group
            /// again. An entry whose group is null fails here.
            /// </summary>
            public SimLoadSave.RRCGroupWOData Save()
            {
                return new SimLoadSave.RRCGroupWOData()
                {
                    displayName = this.displayName,
                    group = this.group.Name
                };
            }
        }

        private List<RRCGroupWO> crossings;
        public List<RRCGroupWO> Crossings
        {
            get
            {
                return this.crossings;
            }

            set
            {
                this.crossings = value;
            }
        }

        public RRCrossingWrittenOrder(string TrainID, string Station, string IssuingStation, DateTime Date)
            : base(WrittenOrder.Type.RRCrossing, TrainID, Station, IssuingStation, Date)
        {
            this.Crossings = new List<RRCGroupWO>();
        }

        public RRCrossingWrittenOrder(RRCrossingWrittenOrder order)
            : base(order)
        {
            // The new list holds copies of the struct entries, but the RRCrossingGroup references
            // inside them still point to the same groups as the original's.
            this.Crossings = new List<RRCGroupWO>(order.Crossings);
        }

        public override string ToString()
        {
            // With Station "A" and entries "1,2" and "3", this gives "A 1,2 3". With no entries it
            // gives "A ", including the trailing space.
            return this.Station + " " + this.CrossingsString;
        }

        private string CrossingsString
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < this.Crossings.Count; i++)
                {
                    builder.Append(this.Crossings[i].displayName);
                    // The separator goes only between entries, so there is no trailing space and
                    // an empty list gives an empty string.
                    if (i < Crossings.Count - 1)
                    {
                        builder.Append(' ');
                    }
                }
                return builder.ToString();
            }
        }
    }
}
