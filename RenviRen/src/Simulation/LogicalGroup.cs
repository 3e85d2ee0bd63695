using System;
using System.Collections.Generic;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using RenviRen.Interlocking;

namespace RenviRen.Simulation
{
	/// <summary>
	/// A collection of signals, ends buttons and tracks that (roughly) belong together.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Logical Group: {Name}  Tracks: {Tracks.Count} Switches: {Switches.Count} Signals: {Signals.Count} EndButtons: {EndButtons.Count}")]
	public class LogicalGroup
	{
		/// <summary>
		/// Name of the logical group
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// List of signals belonging to this logcial group
		/// </summary>
		public List<Signal> Signals { get; set; }
		/// <summary>
		/// List of tracks belonging to this logical group
		/// </summary>
		public List<Track> Tracks { get; set; }
		/// <summary>
		/// List of end buttons belonging to this logical group
		/// </summary>
		public List<EndButton> EndButtons { get; set; }
		/// <summary>
		/// List of switches belonging to this logical group
		/// </summary>
		public List<Switch> Switches { get; set; }
		/// <summary>
		/// Reference to the route mode group of this logical group
		/// </summary>
		public RouteModeGroup RouteModeGroup { get; set; }

		/// <summary>
		/// Instantiate a new logical group
		/// </summary>
		/// <param name="Name">Name of the logical group</param>
		public LogicalGroup(string Name)
		{
			// All four lists start empty, so Add and the DebuggerDisplay counts never meet a null
			// list.
			this.Name = Name;
			this.Signals = new List<Signal>();
			this.Tracks = new List<Track>();
			this.EndButtons = new List<EndButton>();
			this.Switches = new List<Switch>();
		}

		/// <summary>
		/// Add a new object to the correct list (if its type is supported).
		/// </summary>
		/// <param name="obj">Object to be added</param>
		public void Add(object obj)
		{
			// The first matching type wins. Null and objects of any other type are ignored without
			// error, so a wrong object just never shows up in a list.
			if (obj is Signal)
			{
				this.Signals.Add(obj as Signal);
			}
			else if (obj is Track)
			{
				this.Tracks.Add(obj as Track);
			}
			else if (obj is Switch)
			{
				this.Switches.Add(obj as Switch);
			}
			else if (obj is EndButton)
			{
				this.EndButtons.Add(obj as EndButton);
			}
		}

		/// <summary>
		/// Lists and combo boxes holding groups show the group name. A null Name yields null here.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
	}
}
