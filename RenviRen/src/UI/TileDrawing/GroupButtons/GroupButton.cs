/*
 * Extends GroupItem with state flags, a collar kind, a hot key and three optional codes. Neighbour
 * and Local decide, by being non-empty, whether the button counts as a neighbour button or a local
 * button. CollarColor maps a collar kind to its colour.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common.TileTypes;


namespace RenviRen.UI.TileDrawing.GroupButtons
{
    class GroupButton : GroupItem
    {
        public bool Active { get; set; }
        public bool Confirmed { get; set; }
        public bool TimeDelayed { get; set; }

        public CollarKind Collar { get; set; }

        public string Neighbour { get; set; }
        public string SpawnCode { get; set; }
        public string Local { get; set; }

        public Keys HotKey
        { get; set; }

        public GroupButton(string Abbr, string ID, Dictionary<string, string> Descriptions)
            : base(Abbr, ID, Descriptions)
        {
            // Collar starts at None, which CollarColor maps to Transparent.
            this.Collar = CollarKind.None;
        }

        public bool IsNeighbourButton
        {
            get
            {
                return !string.IsNullOrEmpty(Neighbour);
            }
        }
        public bool IsLocalButton
        {
            get
            {
                return !string.IsNullOrEmpty(Local);
            }
        }

        /// <summary>
        /// Unknown kinds fall to the default label shared with None and also give Transparent.
        /// Depart's alpha of 75 makes it partly transparent, while Acknowledge is opaque.
        /// </summary>
        internal static Color CollarColor(CollarKind kind)
        {
            switch (kind)
            {
                default:
                case CollarKind.None: { return Color.Transparent; }
                case CollarKind.Acknowledge: { return Color.FromArgb(255, 222, 2, 2); }
                case CollarKind.Depart: { return Color.FromArgb(75, 0, 246, 255); }
            }
        }
    }
}
