/*
 * Three-valued direction; Neutral is the first member and so is the default value.
 */
namespace RenviRen
{
    public enum Direction
    {
        Neutral,
        Left,
        Right
    }
}
