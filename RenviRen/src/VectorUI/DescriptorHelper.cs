/*
 * Ties a track section to the graphic groups that draw it. The constructor subscribes to the
 * section's train enter/exit event and re-raises it as descriptorChange carrying the section,
 * until Disconnect removes the handler. Add merges groups into one list kept sorted by
 * Group.Comparer and derives NormalDirection from the first group's ID. OrderedGroups hands out a
 * copy, while GraphicsGroups exposes the live list.
 */
using System;
using System.Collections.Generic;
using RenviRen.Infrastructure;
using Group = Common.VectorUI.Group;

namespace RenviRen.VectorUI
{
    public class DescriptorHelper
    {
        public delegate void OnSectionDescriptorChange(Section section);

        public event OnSectionDescriptorChange descriptorChange;

        private Section abs;
        public Section ABS
        {
            get { return abs; }
            set { abs = value; }
        }

        private Direction normalDirection;
        public Direction NormalDirection
        {
            get { return normalDirection; }
            set { normalDirection = value; }
        }

        private List<Group> groups;

        /// <summary>
        /// Created on first access, so the list exists even before any Add.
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

        public DescriptorHelper(Section section)
        {
            ABS = section;

            ABS.onTrainEnterExit += new OnSectionTrainEnterExit(ABS_onTrainEnterExit);
        }

        public void Disconnect()
        {
            ABS.onTrainEnterExit -= new OnSectionTrainEnterExit(ABS_onTrainEnterExit);
        }

        void ABS_onTrainEnterExit()
        {
            if (descriptorChange != null)
            {
                descriptorChange(ABS);
            }
        }

        internal void Add(IEnumerable<Group> groups)
        {
            Groups.AddRange(groups);

            // Re-sorting after every Add makes the first group, which ComputeDirection reads,
            // depend only on the set of groups and not on the order they were added in.
            Groups.Sort(Group.Comparer);

            ComputeDirection();
        }

        public List<Group> OrderedGroups
        {
            get { return new List<Group>(Groups); }
        }

        private Direction graphicalDirection;
        public Direction GraphicalDirection
        {
            get { return graphicalDirection; }
            set { graphicalDirection = value; }
        }

        private void ComputeDirection()
        {
            if (Groups.Count > 0)
            {
                // Example: ID "a_L_3_7" splits into [a, L, 3, 7]; the third part from the end is
                // "L", giving Left. An ID with fewer than three parts, or another letter in that
                // place, leaves NormalDirection unchanged.
                string[] identifier = Groups[0].ID.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                if (identifier.Length >= 3)
                {
                    string lr = identifier[identifier.Length - 3].ToUpperInvariant();
                    if (lr == "L")
                    {
                        NormalDirection = Direction.Left;
                    }
                    else if (lr == "R")
                    {
                        NormalDirection = Direction.Right;
                    }
                }
            }
        }

        public List<Group> GraphicsGroups
        {
            get { return Groups; }
        }

    }
}
