/*
 * Holds one engineering-works row's start and end times, type code, identifier and highlight flag,
 * and is stored as that row's tag in the list view.
 */
using System;


namespace Signals_Basic.Forms
{
    public class CustomListItem
    {
        public DateTime StartTime { get; set; }
        public Guid ID { get; set; }
        public bool Hilight { get; set; }
        public DateTime EndTime { get; set; }
        public int Type { get; set; }
        public CustomListItem(DateTime start, DateTime end, int type, Guid id)
        {
            this.StartTime = start;
            this.EndTime = end;
            this.Type = type;
            this.ID = id;
        }
    }
}
