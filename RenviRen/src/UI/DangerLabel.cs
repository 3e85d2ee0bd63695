/*
 * Defines the item and orientation kinds a danger label is given; its constructor accepts both but
 * keeps neither.
 */
namespace RenviRen.UI
{
    public class DangerLabel
    {
        public DangerLabel(DangerLabel.ItemType itemType, DangerLabel.OrientationType orientationType)
        {
        }

        public enum ItemType
        {
            Signal,
            EndButton
        }

        public enum OrientationType
        {
            Up = 1,
            Down = 0,
            AnyVert = 2,
            Left = 3,
            Right = 4,
            AnyHorz = 5
        }
    }
}
