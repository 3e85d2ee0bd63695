using System;
using System.Collections.Generic;
using Common.svgops.Elements;

namespace Signals_Basic
{
    public class TNVSection
    {
        public delegate void OnSectionDescriptorChange(RenviRen.Section section);
        event OnSectionDescriptorChange aa;
        public event OnSectionDescriptorChange descriptorChange
        {
            add { lock (this) { aa += value; } }
            remove { lock (this) { aa -= value; } }
        }
        RenviRen.Section abs;//The ABS section corresponding to this actual section.
        RenviRen.Direction normalDirection;//The normal direction for this section, computed based on limit group naming convention.
        List<Group> groups = null;
        /// <summary>
        /// Created on first use, so it is never null.
        /// </summary>
        private List<Group> Groups
        {
            get
            {
                if (groups == null)
                {
                    groups = new List<Group>();
                }
                return groups;
            }
        }
        /// <summary>
        /// The simulation ABS corresponding to this instance of a section.
        /// </summary>
        public RenviRen.Section ABS
        {
            get { return abs; }
            set { abs = value; }
        }
        public RenviRen.Direction NormalDirection
        {
            get { return normalDirection; }
            set { normalDirection = value; }
        }

        public TNVSection(RenviRen.Section section)
        {
            this.ABS = section;
            // The section's event keeps this instance reachable and forwarding until Disconnect is
            // called.
            ABS.onTrainEnterExit += new RenviRen.OnSectionTrainEnterExit(ABS_onTrainEnterExit);
        }

        ~TNVSection()
        {
        }

        public void Disconnect()
        {
            // Removal works with a new delegate because delegates compare equal by target and
            // method.
            ABS.onTrainEnterExit -= new RenviRen.OnSectionTrainEnterExit(ABS_onTrainEnterExit);            
        }

        void ABS_onTrainEnterExit()
        {
            if(aa != null)
            aa(ABS);
        }


        /// <summary>
        /// Used internally by SvgConvert to link groups to a Section.
        /// </summary>
        internal void Add(IEnumerable<Group> groups)
        {
            Groups.AddRange(groups);
            // Sorting before ComputeDirection matters because the direction is read from
            // Groups[0]. Each call re-sorts the whole list, including groups added earlier.
            Groups.Sort(Group.Comparer);
            ComputeDirection();
        }
        /// <summary>
        /// All a section's track segments each represented by an SVG Group.
        /// Ordered correctly so that group[0] is the alpha end.
        /// </summary>
        public List<Group> OrderedGroups
        {
            get
            {
                // A copy, so callers can reorder or change it without disturbing the sorted
                // internal list.
                return new List<Group>(Groups);
            }
        }


        RenviRen.Direction graphicalDirection;
        public RenviRen.Direction GraphicalDirection
        {
            get
            {
                return graphicalDirection;
            }
            set
            {
                graphicalDirection = value;
            }
        }
        /// <summary>
        /// Takes the normal direction from the first group's ID once the groups are sorted.
        /// Underscore-separated parts are read, empty parts dropped, and the third part from the
        /// end is used. For "A_L_7_2" that part is "L", giving Right. "R" gives Left. Any other
        /// value, or fewer than three parts, leaves NormalDirection unchanged.
        /// </summary>
        private void ComputeDirection()
        {
            if (Groups.Count > 0)
            {
                string[] splits = Groups[0].ID.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                if (splits.Length >= 3)
                {
                    string modifier = splits[splits.Length - 3].ToUpperInvariant();
                    if (modifier == "L")
                    {
                        NormalDirection = RenviRen.Direction.Right;
                    }
                    else if (modifier == "R")
                    {
                        NormalDirection = RenviRen.Direction.Left;
                    }
                }
            }
        }

        /// <summary>
        /// A list of all the groups that make up this section in no particular order.
        /// </summary>
        public IEnumerable<Group> GraphicsGroups
        {
            get
            {
                return Groups.AsReadOnly();
            }
        }
    }
}
