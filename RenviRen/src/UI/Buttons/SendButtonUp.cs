/*
 * Declares an event handler type taking a sender and standard event arguments.
 */
using System;

namespace RenviRen.UI.Buttons;

public delegate void SendButtonUp(object sender, EventArgs e);
