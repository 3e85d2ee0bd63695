/*
 * Combinable bit flags, one bit per element kind, occupying bits zero through ten of a ulong.
 */
using System;

namespace RenviRen.UI.Enhancements;

[Flags]
public enum BloomDrawFlags : ulong
{
	None			= 0,
	Track			= 1,
	Signal			= 1 << 1,
	StopThru		= 1 << 2,
	AnnButton		= 1 << 3,
	BlueLight		= 1 << 4,
	Bridge			= 1 << 5,
	SwitchReset		= 1 << 6,
	Switch			= 1 << 7,
	VCVLSignal		= 1 << 8,
	Section			= 1 << 9,
	GLock			= 1 << 10
}
