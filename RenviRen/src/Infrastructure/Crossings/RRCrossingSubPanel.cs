/*
 * Keeps a set of level-crossing groups keyed by integer slot, each with a buzzing flag, and turns
 * the groups' defect and repair events into redraw requests and flag changes. SetCrossing
 * registers a group and hooks its events. The handlers look the slot up again through IndexOf,
 * request a redraw of that slot, and set or clear its flag. Errors, HasBuzzing and ButtonPress
 * scan only slots 0 to 13, so groups stored under other keys never count toward them. Show, Hide
 * and Init only raise events and leave the drawing to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RenviRen.Infrastructure.Crossings
{
    public class RRCrossingSubPanel
    {

        #region Events, Delegates

        public delegate void BuzzingEnabledChanged(RRCrossingSubPanel sender, BuzzChange change);
        public event BuzzingEnabledChanged onBuzzingEnabledChanged;

        public delegate void HideSubPanel();
        public event HideSubPanel onHideSubPanel;

        public delegate void ShowSubPanel();
        public event ShowSubPanel onShowSubPanel;

        public delegate void DrawRequired(RRCrossingSubPanel sender);
        public event DrawRequired onDrawRequired;

        public delegate void DrawRequiredSpecific(RRCrossingSubPanel sender, int index);
        public event DrawRequiredSpecific onDrawRequiredSpecific;

        public delegate void ButtonPressed();
        public event ButtonPressed onButtonPressed;

        public delegate void ButtonReleased();

        public enum BuzzChange
        {
            Start,
            Stop
        }

        #endregion

        /// <summary>
        /// Created on first use, so callers always get a non-null dictionary; its keys match the
        /// keys of Buzzings because SetCrossing adds to both together.
        /// </summary>
        private Dictionary<Int32, RRCrossingGroup> Crossings
        {
            get
            {
                if (this.crossings == null)
                    this.crossings = new Dictionary<int, RRCrossingGroup>();

                return crossings;
            }
        }

        private Dictionary<Int32, Boolean> Buzzings
        {
            get
            {
                if (this.buzzings == null)
                    this.buzzings = new Dictionary<int, Boolean>();

                return buzzings;
            }
        }

        public Point ZoomLocation { get; private set; }
        public Rectangle HitRegion { get; set; }
        public Rectangle ButtonRegion { get; set; }
        public Point LightOrigin { get; private set; }
        public Point ButtonOrigin { get; private set; }

        public string Description { get; private set; }

        private Dictionary<Int32, RRCrossingGroup> crossings;
        private Dictionary<Int32, Boolean> buzzings;

        public RRCrossingSubPanel(string description, Point ZoomLocation, Rectangle HitRegion, Point LightOrigin, Point ButtonOrigin)
        {
            this.Description = description;
            this.ZoomLocation = ZoomLocation;
            this.HitRegion = HitRegion;
            this.LightOrigin = LightOrigin;
            this.ButtonOrigin = ButtonOrigin;
        }

        public void SetCrossing(Int32 index, RRCrossingGroup group)
        {
            // A duplicate slot throws without replacing the existing group, so that group's
            // handlers stay attached and no second subscription is made.
            if (!this.Crossings.ContainsKey(index))
            {
                this.Crossings.Add(index, group);
                // A new slot starts silent; only a defect event turns its flag on.
                this.Buzzings.Add(index, false);
                group.crossingDefective += new RRCrossingGroupDefective(OnCrossingDefective);
                group.crossingRepaired += new RRCrossingGroupRepaired(group_crossingRepaired);
            }
            else
                throw new ArgumentException("Crossing '" + group + "' already exists in RRCrossingSubPanel!");
        }

        void group_crossingRepaired(RRCrossingGroup crossingGroup)
        {
            // IndexOf yields -1 for a group that is not in this panel, which skips the redraw; the
            // ContainsKey check then skips the flag unless some group was stored under key -1.
            int groupIndex = IndexOf(crossingGroup);
            if (onDrawRequiredSpecific != null && groupIndex >= 0) onDrawRequiredSpecific(this, groupIndex);

            if (this.Buzzings.ContainsKey(groupIndex))
                this.Buzzings[groupIndex] = false;
        }

        private void OnCrossingDefective(RRCrossingGroup crossingGroup)
        {
            int groupIndex = IndexOf(crossingGroup);
            if (onDrawRequiredSpecific != null && groupIndex >= 0) onDrawRequiredSpecific(this, groupIndex);

            // Setting the flag here is what later makes HasBuzzing true and gives ButtonPress a
            // slot to silence.
            if (this.Buzzings.ContainsKey(groupIndex))
                this.Buzzings[groupIndex] = true;
        }

        public void Show()
        {
            if (onShowSubPanel != null) onShowSubPanel();
       }

        public void Hide()
        {
            if (onHideSubPanel != null) onHideSubPanel();
        }

        internal void Init()
        {
            if (onDrawRequired != null) onDrawRequired(this);
        }

        /// <summary>
        /// Scans the slots linearly, compares each stored group with ==, and returns the key of the
        /// first match, or -1 when nothing matches.
        /// </summary>
        public int IndexOf(RRCrossingGroup group)
        {
            Int32 index = -1;
            foreach (var sign in this.Crossings)
            {
                if (sign.Value == group)
                {
                    index = sign.Key;
                    break;
                }
            }

            return index;
        }

        public RRCrossingGroup this[int index]
        {
            get
            {
                // An undefined slot yields null instead of throwing, so callers must check the
                // result.
                RRCrossingGroup group = null;
                if (Defined(index))
                    group = this.Crossings[index];
                return group;
            }
        }

        internal Boolean Defined(Int32 index)
        {
            return this.Crossings.ContainsKey(index);
        }

        /// <summary>
        /// A slot counts as active when its group is in alarm or its mode is ClosedCrashed; an
        /// undefined slot reports false.
        /// </summary>
        internal Boolean State(Int32 index)
        {
            Boolean state = false;
            if (Defined(index))
            {
                if (this.Crossings[index].AlarmStatus == RRCrossingGroup.RRCrossingAlarm.Alarm) 
                    state = true;
                if (this.Crossings[index].Status == RRCrossingGroup.RRCrossingMode.ClosedCrashed)
                    state = true;
            }

            return state;
        }

        internal Boolean Errors 
        {
            get 
            {
                Boolean error = false;
                // Unlike State, this checks only AlarmStatus, so a ClosedCrashed group with no
                // alarm does not count as an error.
                for (Int32 index = 0; index < 14; index++)
                {
                    if (Defined(index))
                        if (this.Crossings[index].AlarmStatus == RRCrossingGroup.RRCrossingAlarm.Alarm)
                        {
                            error = true;
                            break;
                        }
                }

                return error;
            }
        }

        internal Boolean HasBuzzing 
        {
            get
            {
                Boolean has = false;
                for (Int32 index = 0; index < 14; index++)
                {
                    if (Defined(index))
                    {
                        // Defined also guarantees the key exists in Buzzings, since both
                        // dictionaries gain keys only in SetCrossing.
                        if (this.Buzzings[index])
                        {
                            has = true;
                            break;
                        }
                    }
                }

                return has;
            }
        }

        internal void ButtonPress()
        {
            // Each press silences one slot. With flags set at slots 2 and 5, the first press
            // clears slot 2 and raises Stop once, and a second press clears slot 5.
            for (Int32 index = 0; index < 14; index++)
            {
                if (Defined(index))
                {
                    if (this.Buzzings[index])
                    {
                        this.Buzzings[index] = false;
                        if (onBuzzingEnabledChanged != null) onBuzzingEnabledChanged(this, BuzzChange.Stop);
                        break;
                    }
                }
            }

            // This is raised on every press, whether or not a flag was cleared.
            if (onButtonPressed != null) onButtonPressed();
        }
    }
}
