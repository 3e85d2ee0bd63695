/*
 * Combinable change-kind flags, where 0x03 is Static plus Traffic, and a sender-plus-arguments
 * handler.
 */
using System;

namespace RenviRen.UI.TrackVisualisation;

[Flags]
public enum PlatformMonitorChangeKind
{
	None		= 0x00,
	Static		= 0x01,
    Traffic     = 0x02,
    Network     = 0x04
}

public delegate void PlatformMonitorChanged(PlatformMonitor sender, PlatformMonitorChangedEventArgs e);
