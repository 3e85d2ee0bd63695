using System;
using System.Drawing;
using RenviRen.Simulation;

namespace RenviRen.Simulation.Scenarios
{
	/// <summary>
	/// Object to represent tutorial events and a number of possible constructors.
	/// </summary>
	public class TutorialEvent
	{
		/// <summary>
		/// Enumeration of possible trigger criteria types
		/// </summary>
		public enum CriteriaType
		{
			/// <summary>
			/// Unused marks time-based and wait criteria, which refer to no element.
			/// </summary>
			Unused,
			Signal,
			Endbutton,
			Switch,
			StopThru,
			Sendbutton,
			Platformbutton,
			Announcebutton,
			Switchlock,
			Track,
			Section,
			FreeShunt,
			RRCrossingGroup
		}

		/// <summary>
		/// A tutorial event criteria. For time-triggered events, the 'time' and 'timeoffset' properties are used to set the time.
		/// For logic-based events, the criteria are construed as a logical AND.
		/// </summary>
		public struct CriteriaInfo
		{
			public CriteriaType type;
			public string identifier;
			public string state;

			/// <summary>
			/// Each constructor sets one kind only. The sentinels MinValue, -1 and false mean "not
			/// set", and the Is...Event properties test against them.
			/// </summary>
			private DateTime eventTime;
			private int seconds;
			private bool wait;

			/// <summary>
			/// Create a new event criteria from the specified parameters
			/// </summary>
			/// <param name="type">CriteriaType instance specifying the control or element to trigger on</param>
			/// <param name="identifier">Name of the element to trigger on.  For example a element type of 'signal' may have a name of 'sb11'</param>
			/// <param name="state">Current state of the control or element the criteria is trggered on.  For example for a switch, this can be Normal, Reverse, or Hold</param>
			public CriteriaInfo(CriteriaType type, string identifier, string state)
			{
				this.type = type;
				this.identifier = identifier;
				this.state = state;

				eventTime = DateTime.MinValue;
				// -1 is the "no relative time" sentinel. An offset of 0 seconds is therefore still
				// a valid relative event.
				seconds = -1;
				wait = false;
			}

			/// <summary>
			/// Create a new event criteria from the specified event time
			/// </summary>
			/// <param name="time">Time the criteria goes 'active'</param>
			public CriteriaInfo(DateTime time)
			{
				type = CriteriaType.Unused;
				identifier = "";
				state = "";

				// Passing DateTime.MinValue gives a criteria whose IsAbsoluteTimeEvent is false.
				eventTime = time;
				seconds = -1;
				wait = false;
			}

			/// <summary>
			/// Create a new event criteria from the specified event time
			/// </summary>
			/// <param name="seconds">Seconds since the start of the scenario.</param>
			public CriteriaInfo(int seconds)
			{
				type = CriteriaType.Unused;
				identifier = "";
				state = "";

				eventTime = DateTime.MinValue;
				this.seconds = seconds;
				wait = false;
			}

			/// <summary>
			/// This creates a wait criteria that refers to no element and no time.
			/// </summary>
			public CriteriaInfo(bool wait)
			{
				type = CriteriaType.Unused;
				identifier = "";
				state = "";

				eventTime = DateTime.MinValue;
				seconds = -1;
				this.wait = wait;
			}

			/// <summary>
			/// Get the number of seconds since the scenario start time
			/// </summary>
			public int Seconds
			{
				get { return seconds; }
			}

			/// <summary>
			/// Time the criteria triggers.  Check IsDateTimeEvent to see if this is applicable!
			/// </summary>
			public DateTime EventTime
			{
				get { return eventTime; }
			}

			/// <summary>
			/// Does this event object define an absolute time event (date/time)
			/// </summary>
			public bool IsAbsoluteTimeEvent
			{
				get { return eventTime != DateTime.MinValue; }
			}

			/// <summary>
			/// Does this event object defined a relative time event (seconds from duration of scenario)
			/// </summary>
			public bool IsRelativeTimeEvent
			{
				get { return seconds != -1; }
			}

			/// <summary>
			/// Does this event object represent a 'wait'
			/// </summary>
			public bool IsWaitEvent
			{
				get { return wait; }
			}
		}

		public string guid;
		private CriteriaInfo triggerInfoBegin;
		private CriteriaInfo triggerInfoEnd;

		private Point textLocation;
		private Point targetLocation;

		private string text;

		/// <summary>
		/// A GUID (Globally Unique Identifier) string for this tutorial event.
		/// This can be (de)serialized, and could also be used to synchronize states over a network.
		/// </summary>
		public string Guid
		{
			get
			{
				// The GUID is created on first read and stays the same afterwards. The public
				// field lets deserialization set it beforehand.
				if (String.IsNullOrEmpty(this.guid))
				{
					this.guid = System.Guid.NewGuid().ToString();
				}
				return this.guid;
			}
		}

		/// <summary>
		/// Get or set the criteria for the start trigger.
		/// </summary>
		public CriteriaInfo TriggerInfoBegin
		{
			get { return triggerInfoBegin; }
			set { triggerInfoBegin = value; }
		}
		/// <summary>
		/// Get or set the criteria for the end trigger. 
		/// For relative time events (from begin trigger), this should equal DateTime.MinValue.
		/// </summary>
		public CriteriaInfo TriggerInfoEnd
		{
			get { return triggerInfoEnd; }
			set { triggerInfoEnd = value; }
		}

		/// <summary>
		/// Get the location of the text associated to this tutorial event.
		/// </summary>
		public Point TextLocation
		{
			get { return textLocation; }
		}

		/// <summary>
		/// Get the location of the target associated to this tutorial event.
		/// </summary>
		public Point TargetLocation
		{
			get { return targetLocation; }
		}

		/// <summary>
		/// Does this guidance tutorial have a target location
		/// </summary>
		public bool IsTargetting
		{
			// Both coordinates must be positive. A 0 on either axis counts as no target, as does
			// the (-1, -1) default.
			get { return targetLocation.X > 0 && targetLocation.Y > 0; }
		}

		/// <summary>
		/// Get the text associated with the tutorial event.
		/// </summary>
		public string Text
		{
			get { return this.text; }
		}

		/// <summary>
		/// Does this event have text associated to it.  If no event text is available,
		/// assume it to be a clearing tutorial event and hide the tutorial widget.
		/// </summary>
		public bool IsClearText
		{
			// Null and empty text both count as a clearing event.
			get { return String.IsNullOrEmpty(this.text); }
		}

		/// <summary>
		/// Instantiate a tutorial event with an associated text and location
		/// </summary>
		/// <param name="Text">Associated tutorial text</param>
		/// <param name="Location">Location (screen coordinates) where the tutorial text should be drawn</param>
		public TutorialEvent(string Text, Point Location)
		{
			this.text = Text;
			this.textLocation = Location;
			// (-1, -1) makes IsTargetting false for text-only events.
			this.targetLocation = new Point(-1, -1);
		}

		/// <summary>
		/// Instantiate a tutorial event with a specified text location and a specified target
		/// </summary>
		/// <param name="Text">Associated tutorial text</param>
		/// <param name="Location">Location (screen coordinates) where the tutorial text should be drawn</param>
		/// <param name="Target">Location (screen coordinates of the target element</param>
		public TutorialEvent(string Text, Point Location, Point Target)
		{
			this.text = Text;
			this.textLocation = Location;
			this.targetLocation = Target;
		}
	}
}
