/*
 * An empty event-argument type that carries no data beyond EventArgs.
 */
using System;

namespace RenviRen.Infrastructure
{
	public class SwitchStateChangeArgs : EventArgs
	{

	}
}
