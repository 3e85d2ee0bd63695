/*
 * Declares a flags ButtonState where Pressed and Lit can combine, so value 3 means both, plus
 * plain color and light enums.
 */
using System;

namespace RenviRen.UI.HengeloComm_Gray;

[Flags]
public enum ButtonState
    {
        Normal = 0,
        Pressed = 1,
        Lit = 2,
    }

    public enum ButtonColors
    {
        White = 0,
        Red = 1,
        Blue = 2,
        BlueWhite = 3,
        Green = 4,
        Yellow = 5,
        Orange = 6,
    }

    public enum Lights
    {
        White = 0,
        Red = 1,
    }
