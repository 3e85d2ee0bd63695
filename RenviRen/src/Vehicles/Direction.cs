/*
 * Two-valued direction; Left is zero and so the default.
 */
namespace RenviRen.Vehicles;

public enum Direction
    {
        Left, Right
    }
