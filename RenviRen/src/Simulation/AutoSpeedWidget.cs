using System;
using RenviRen.Comm;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using Common.Helpers;

namespace RenviRen.Simulation
{
	/// <summary>
	/// Main class to host auto speed functionality for the simulation.
	/// </summary>
	public class AutoSpeedWidget
	{

		private Sim simulation;
		private ConsistList consistlist;
		private Schedule timetable;

		private CommSystem commSystem;
		private SimTimer timer;

		private bool enabled;
		private bool maySpeedUp;
		/// <summary>
		/// True if auto speed functionality is enabled.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		private bool IsRunningServer
		{
			get { return simulation.IsRunningServer; }
		}
		/// <summary>
		/// True if the AutoSpeedWidget indicates that the vehicle may speed up.
		/// </summary>
		public bool MaySpeedUp
		{
			get { return maySpeedUp; }
			private set
			{
				if (maySpeedUp != value)
				{
					maySpeedUp = value;
				}
			}
		}

		/// <summary>
		/// Instantiate and initialize this auto speed object
		/// </summary>
		public AutoSpeedWidget(Sim simulation, bool Enabled)
		{
			// Enabled is stored before the simulation references are taken. The tick handler below
			// is attached whatever its value.
			this.Enabled = Enabled;

			this.simulation = simulation;

			// These references are captured once. Members later replaced on the simulation are not
			// seen here.
			this.timer = simulation.timer;
			this.consistlist = simulation.consistList;
			this.timetable = simulation.schedule;
			this.commSystem = simulation.commSystem;

			Connect();
		}

		/// <summary>
		/// Connect up required events
		/// </summary>
		private void Connect()
		{
			// Nothing here detaches the handler, so the timer keeps this widget reachable for as
			// long as the timer lives.
			timer.OnTick += (TimerTick);
		}

		private void TimerTick(Object sender, EventArgs e)
		{
		}
	}
}
