/*
 * Holds a counted value for a group item, keeps it within 0 to MAX_VALUE and notifies subscribers
 * through onGroupCounterChanged after every assignment.
 */
using System;
using System.Collections.Generic;

namespace RenviRen.UI.TileDrawing.GroupButtons
{
    public class GroupCounter : GroupItem
    {
        /// <summary>
        /// The no-op initial handler lets the setter raise the event without a null check.
        /// </summary>
        public event GroupCounterChanged onGroupCounterChanged = (GroupCounter a) => { return; };

        public const int MAX_VALUE = 99999;

        /// <summary>
        /// Log10(99999) is about 4.99996, which truncates to 4, and adding 1 gives 5.
        /// </summary>
        public static int NUM_DIGITS { get { return (int)Math.Log10(MAX_VALUE) + 1; } }

        private int value;
        public int Value
        {
            get
            {
                return value;
            }

            // Any value outside 0..99999 becomes 0, not the nearest bound, so 100000 stores 0, and
            // the event fires even when the stored value is unchanged.
            set
            {
                if (value < 0)
                {
                    this.value = 0;
                }
                else if(value>MAX_VALUE)
                {
                    this.value = 0;
                }
                else
                {
                    this.value = value;
                }
                onGroupCounterChanged(this);
            }
        }

        public GroupCounter(string Abbr, string ID, Dictionary<string, string> Descriptions)
            : base(Abbr, ID, Descriptions)
        {
        }
    }
}
