using RenviRen.Infrastructure;

namespace RenviRen.UI.TileDrawing
{
    public class TileExtension
    {
        /// <summary>
        /// Reference to switch we belong to.
        /// </summary>
        private Switch belongsTo;
        public Switch BelongsTo
        {
            get { return belongsTo; }
            set
            {
                // Same-value assignment is a no-op, so Parent is not told to disconnect and
                // reconnect an unchanged link.
                if (belongsTo != value)
                {
                    if (belongsTo != null)
                    {
                        // Disconnect runs before the field changes, so Parent still sees the old
                        // switch on this extension.
                        Parent.DisconnectExtension(this);
                    }
                    belongsTo = value;
                    if (belongsTo != null)
                    {
                        // Connect runs only after the new switch is stored, so Parent sees the new
                        // link.
                        Parent.ConnectExtension(this);
                    }
                }
            }
        }

        /// <summary>
        /// Specifies what part of switch we extend.
        /// </summary>
        public Common.TileTypes.SwitchParts Extends
        {
            get;
            set;
        }

        private Tile Parent;

        /// <summary>
        /// New empty extension.
        /// </summary>
        public TileExtension(Tile parent)
        {
            // Parent must be non-null before BelongsTo is set to a switch.
            Parent = parent;
        }
    }
}
