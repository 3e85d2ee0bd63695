using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using Common.Debug;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.Interlocking;
using Common.Helpers;
using Common.Multiplayer.MPTypes;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.UI.Buttons;

namespace RenviRen.Infrastructure
{
	/// <summary> This class represents a switch as a simulator object. </summary>
	public class Switch
	{


		#region DelPropEvent

		/// <summary>
		/// An empty handler is installed up front, so these three events can be raised without a
		/// null check.
		/// </summary>
		SwitchShowPositionChanged showPositionChanged = new SwitchShowPositionChanged(delegate(Switch a){});
		internal event SwitchShowPositionChanged onShowPositionChanged
		{
			add    { showPositionChanged += value; }
			remove { showPositionChanged -= value; }
		}

		LinkedTrackRouteStatusChanged linkedTrackStatusChanged = new LinkedTrackRouteStatusChanged(delegate(Switch a){});
		internal event LinkedTrackRouteStatusChanged onLinkedTrackStatusChanged
		{
			add    { linkedTrackStatusChanged += value; }
			remove { linkedTrackStatusChanged -= value; }
		}

		SwitchRouteStatusChanged switchRouteStatusChanged = new SwitchRouteStatusChanged(delegate(Switch a){});
		internal event SwitchRouteStatusChanged onSwitchRouteStatusChanged
		{
			add    { switchRouteStatusChanged += value; }
			remove { switchRouteStatusChanged -= value; }
		}

		#endregion

		#region Props

		public List<FlankRequest> FlankRequestedByRoute { 
			get { return flankRequestedByRoute; } 
			set {
				flankRequestedByRoute = value;
			}
		}

		public bool ShowPosition
		{
			get { return showPosition; }
			set 
			{ 
				showPosition = value;
				// Each time this is turned on, it stays lit for SHOWPOSITION_DURATION seconds of
				// simulation time. Update clears it after that.
				if (value)
					ShowPositionTimerExpiry = simulation.timer.Now.AddSeconds(SHOWPOSITION_DURATION);
				showPositionChanged(this); 
				UpdateMP(); 
			} 
		}

		public DateTime ShowPositionTimerExpiry {get;set;}
		private const double SHOWPOSITION_DURATION = 5.0;

		public bool IsManual { get; set; }

		public bool IsOutsideArea { 
			get { 
				// A switch with no linked track counts as outside the area.
				bool result = true;
				if (LinkedTrack != null) {
					if (!LinkedTrack.IsOutside)
						result = false;
				}
				return result;
			} 
		}

		/// <summary>  Switch priority while in normal state. </summary>
		public string PriorityNormal { get; set; }

		/// <summary>  Switch priority while in reverse state. </summary>
		public string PriorityReverse { get; set; }

		/// <summary>  Returns the maximum speed (km/h) through the switch while in the <code>Normal</code> state. */</summary>
		[Category("Properties"), Description("Speed, in km/h, of the switch while in Normal.")]
		public int SpeedNormal
		{
			get
			{
				return speedNormal;
			}
		}

		/// <summary>  Returns the maximum speed (km/h) through the switch while in the <code>Reverse</code> state. */</summary>
		[Category("Properties"), Description("Speed, in km/h, of the switch while in Reverse.")]
		public int SpeedReverse
		{
			get
			{
				return speedReverse;
			}
		}

		/// <summary>  Returns the length of the first part of the route. */</summary>
		[Description("Length, in m, of the switch while in Normal."), Category("Properties")]
		public int LengthNormal
		{
			get
			{
				return lengthNormal;
			}
		}

		/// <summary>  Returns the length of the second part of the route. */</summary>
		[Description("Length, in m, of the switch while in Reverse."), Category("Properties")]
		public int LengthReverse
		{
			get
			{
				return lengthReverse;
			}
		}

		public int RouteStatus 
		{
			get {return routeStatus;}
			set {
				if (routeStatus != value) {
					routeStatus = value;
					switchRouteStatusChanged(this);
					UpdateMP();
				}
			}
		}

		public DateTime RunningTimeForZwieschutz { get; set; }
		/// <summary>
		/// Every read prunes AutoFlankItems through CheckForEigenSchutz, so this getter changes the
		/// list. Flank protection holds only while every flank switch is in its commanded end
		/// position and set as required, no flank signal shows proceed, and no flank track is
		/// occupied.
		/// </summary>
		public bool FlanksOK
		{
			get
			{
				bool result = true;
				CheckForEigenSchutz(AutoFlankItems);

				if (AutoFlankItems.Count > 0)
				{
					foreach (RouteItem ri in AutoFlankItems)
					{
						if (ri.AsObject is Switch)
						{
							if (!ri.AsSwitch.IsZwieschutzWeiche && !ri.AsSwitch.LockedForFlank)
							{
								// A switch that was a Zwieschutz switch is exempt from the check
								// until 10 seconds after it reached its commanded end position.
								// After that its flag is cleared and it is checked normally again.
								if (RunningTimeForZwieschutz != DateTime.MinValue && RunningTimeForZwieschutz < simulation.timer.Now && ri.AsSwitch.WasZwieschutzWeiche)
								{
									ri.AsSwitch.WasZwieschutzWeiche = false;
									RunningTimeForZwieschutz = DateTime.MinValue;
								}
								if (ri.AsSwitch.WasZwieschutzWeiche && ri.AsSwitch.IsInCommandedEndPosition && RunningTimeForZwieschutz < simulation.timer.Now)
								{
									RunningTimeForZwieschutz = simulation.timer.Now.AddSeconds(10);

								}
								if (!ri.AsSwitch.WasZwieschutzWeiche)
								{
									if (!ri.AsSwitch.IsInCommandedEndPosition) result = false;
									if (ri.AsSwitch.CommandedState != ri.RequiredState) result = false;
								}
							}
							else
							{
								if (RunningTimeForZwieschutz != DateTime.MinValue && RunningTimeForZwieschutz < simulation.timer.Now && ri.AsSwitch.WasZwieschutzWeiche)
								{
									ri.AsSwitch.WasZwieschutzWeiche = false;
									RunningTimeForZwieschutz = DateTime.MinValue;
								}
								if (ri.AsSwitch.WasZwieschutzWeiche && ri.AsSwitch.IsInCommandedEndPosition && RunningTimeForZwieschutz < simulation.timer.Now)
								{
									RunningTimeForZwieschutz = simulation.timer.Now.AddSeconds(10);

								}
								if (!ri.AsSwitch.WasZwieschutzWeiche)
								{
									if (!ri.AsSwitch.IsInCommandedEndPosition) result = false;
									// For a current Zwieschutz switch or a flank-locked switch, a
									// wrong commanded state is tolerated when it is a Zwieschutz
									// switch. Only the end position is enforced.
									if (ri.AsSwitch.CommandedState != ri.RequiredState && !ri.AsSwitch.IsZwieschutzWeiche) result = false;
								}
							}
						}
						if (ri.AsObject is Signal && ri.AsSignal.IsProceed) result = false;
						if (ri.AsObject is Track && ri.AsTrack.Occupied) result = false;
					}
				}
				return result;
			}
		}


		public bool IsZwieschutzWeiche { get; set; }
		public bool WasZwieschutzWeiche { get; set; }
		public bool IsTrailed { get; set; }

		/// <summary>
		/// Cached tri-state: 0 means not yet worked out, 1 means not a derailer, 2 means derailer.
		/// It stays 0 while there is no network, so the lookup is retried later.
		/// </summary>
		private int isDerailer {get;set;}
		public bool IsDerailer
		{
			get
			{
				bool result = false;
				if (isDerailer == 0)
				{
					if (simulation.network != null)
					{
						// The network key is the description with a "W" prefix. Any of the four
						// neighbour slots holding DERAIL marks the switch as a derailer.
						RouteNetworkSwitchItem si = simulation.network.GetOrCreateSwitchItem("W" + Description);
						if (si.NeLN == "DERAIL") isDerailer = 2;
						if (si.NeLR == "DERAIL") isDerailer = 2;
						if (si.NeRN == "DERAIL") isDerailer = 2;
						if (si.NeRR == "DERAIL") isDerailer = 2;
						if (isDerailer == 0) isDerailer = 1;
					}
				}
				if (isDerailer == 2)
					result = true;
				return result;
			}
		}

		#endregion

		#region Functions


		/// <summary>
		/// This always returns false. Its effect is the items it adds to AutoFlankItems, found by
		/// walking out from the branch the route does not take: the reverse branch for Normal, the
		/// normal branch for Reverse.
		/// </summary>
		public bool GetFlankProtection(string lastItem, Switch.State currentState, Route route)
		{
			bool result = false;
			string nextItem = lastItem;
			Direction dir;
			string ns = string.Empty;
			string rum = string.Empty;
				// Get the lastitem's direction and 
			if (!(simulation.network.IsCrossing(nextItem)))
			{
				if (simulation.network.IsFacing(nextItem, Direction.Right))
					dir = Direction.Right;
				else
					dir = Direction.Left;
				if (currentState == State.Normal)
					ns = simulation.network.SwitchNext(nextItem, dir, State.Reverse);
				if (currentState == State.Reverse)
					ns = simulation.network.SwitchNext(nextItem, dir, State.Normal);
				FindFlankProtectionItem(lastItem, dir, ns, route);
			}
			else
			{
				// A crossing has no facing side, so both the left and the right opposite branches
				// are searched.
				if (currentState == State.Normal)
				{
					ns = simulation.network.SwitchNext(nextItem, Direction.Left, State.Reverse);
					rum = simulation.network.SwitchNext(nextItem, Direction.Right, State.Reverse);
				}
				if (currentState == State.Reverse)
				{
					ns = simulation.network.SwitchNext(nextItem, Direction.Left, State.Normal);
					rum = simulation.network.SwitchNext(nextItem, Direction.Right, State.Normal);
				}
				FindFlankProtectionItem(lastItem, Direction.Left, ns, route);
				FindFlankProtectionItem(lastItem, Direction.Right, rum, route);
			}
			return result;
		}

		/// <summary>
		/// This walks the network from next in direction dir and collects flank items. The walk
		/// stops at 10 steps or at an empty next. Reaching a facing switch recurses into both of
		/// its branches through GetFlankProtection.
		/// </summary>
		private void FindFlankProtectionItem(string lastItem, Direction dir, string next, Route route) 
		{
			int count = 0; 
			while (true)
			{
				count++;
				if (count > 10) break;
				if (string.IsNullOrEmpty(next)) break;
				// The first character selects the item kind. The DERAIL, BUFFER and DESPAWN labels
				// can never equal a one-character key, so those prefixes end in the default
				// branch, which also stops the walk.
				string s = next.Substring(0, 1);
				switch (s)
				{
					case "W": // Switch
						{
							if (simulation.network.IsCrossing(next))
							{
								string p = simulation.network.GetSwitchPosition(lastItem, next, dir);
								if (p == "N")
								{
									lastItem = next;
									next = simulation.network.SwitchNext(next, dir, State.Normal);
								}
								if (p == "R")
								{
									lastItem = next;
									next = simulation.network.SwitchNext(next, dir, State.Reverse);
								}
								if (p == "-")
									next = string.Empty;
							}
							else
							{
								// A facing switch protects from both branches. nSI.SimObject must
								// be a Switch here, otherwise sw.LinkedTrack throws.
								if (simulation.network.IsFacing(next, dir))
								{
									GetFlankProtection(next, State.Normal, route);
									GetFlankProtection(next, State.Reverse, route);

									RouteNetworkItem nSI = simulation.network.Get(next);
									Switch sw = nSI.SimObject as Switch;
									AutoFlankItems.Add(new RouteItem(sw.LinkedTrack));
									next = string.Empty;
								}
								else
								{
									string p = simulation.network.GetSwitchPosition(lastItem, next, dir);
									RouteNetworkItem NSI = simulation.network.Get(next);
									Switch sw = NSI.SimObject as Switch;
									lastItem = next;
									if (sw != null)
									{
										// Flank requests that came through this switch's own track
										// are discarded first, so a route does not count as a
										// competing request against itself.
										if (sw.FlankRequestedByRoute.Count > 0)
											sw.RemoveFlankProtectionFromSameTrack(this.linkedTrack);
										if (sw.FlankRequestedByRoute.Count > 0)
										{
											next = CheckForZwieschutz(lastItem, dir, next, route, p, sw);
										}
										else
										{
											// A trailing switch whose rear is approached from its
											// reverse side must lie Normal to deflect, and from
											// its normal side must lie Reverse. The matching
											// SwitchFlanksDE entries are added alongside.
											if (p == "R")
											{
												if (SwitchFlanksDE.Count > 0)
												{
													foreach (FlankProtection flank in SwitchFlanksDE)
													{
														if (flank.ThisPosition == Switch.State.Normal)
														{
															RouteItem ri = new RouteItem(flank.FlankSwitch, flank.RequiredPosition);
															AutoFlankItems.Add(ri);
														}

													}
												}
												RouteItem ri2 = new RouteItem(sw, Switch.State.Normal);
												AutoFlankItems.Add(ri2);
												CheckForEigenSchutz(AutoFlankItems);
											}
											if (p == "N")
											{
												if (SwitchFlanksDE.Count > 0)
												{
													foreach (FlankProtection flank in SwitchFlanksDE)
													{
														if (flank.ThisPosition == Switch.State.Reverse)
														{
															RouteItem ri = new RouteItem(flank.FlankSwitch, flank.RequiredPosition);
															AutoFlankItems.Add(ri);
														}

													}
												}

												RouteItem ri2 = new RouteItem(sw, Switch.State.Reverse);
												AutoFlankItems.Add(ri2);
												CheckForEigenSchutz(AutoFlankItems);
											}
											if (p == "-")
												next = string.Empty;
										}
									}
								}
								// Every switch case ends the walk, including the crossing case,
								// which has just advanced next.
								next = string.Empty;
							}
							break;
						}
					case "E": // Endbutton
						{
							RouteNetworkItem enni = simulation.network.Get(next);
							EndButton eb = enni.SimObject as EndButton;
							if (eb != null)
							{
								// The walk stops at an end button that faces away from the
								// direction of travel.
								if ((eb.direction == EndButton.Direction.Left) && (dir == Direction.Right))
								{
									next = string.Empty;
								}
								if ((eb.direction == EndButton.Direction.Right) && (dir == Direction.Left))
								{
									next = string.Empty;
								}

								if (!(string.IsNullOrEmpty(next)))
									next = simulation.network.Next(next, dir);
							}
							else
							{
								next = string.Empty;
							}
							break;
						}
					case "T": // Track
						{
							RouteNetworkItem tni = simulation.network.Get(next);
							Track track = tni.SimObject as Track; 
							AutoFlankItems.Add(new RouteItem(track));
							lastItem = next;
							next = simulation.network.Next(next, dir);
							break;
						}
					case "X":	// Blind or gap
						{
							if (dir == Direction.Left)
							{
								if (next.StartsWith("XFL"))
									next = string.Empty;
							}
							if (dir == Direction.Right)
							{
								if (next.StartsWith("XFR"))
									next = string.Empty;
							}
							if (!(string.IsNullOrEmpty(next)))
							{
								lastItem = next;
								next = simulation.network.Next(next, dir);
							}
							break;
						}
					case "S":
						{
							RouteNetworkItem SNI = simulation.network.Get(next);
							Signal sig = SNI.SimObject as Signal;
							if (sig != null)
							{
								// A signal that reads in the walk direction is passed. One facing
								// the other way stops the walk and is kept as a flank item only
								// while it shows stop.
								if (sig.SignalDirection == dir)
								{
									lastItem = next;
									next = simulation.network.Next(next, dir);
								}
								else
								{
									if (sig.IsStop)
									{
										RouteItem ri = new RouteItem(sig);
										AutoFlankItems.Add(ri);
										next = string.Empty;
									}
									else
									{
										lastItem = next;
										next = simulation.network.Next(next, dir);
									}
								}
							}
							else
							{
								next = string.Empty;
							}
							break;
						}
					case "DERAIL":
					case "BUFFER":
					case "DESPAWN": // Not sure, but do something anyway
						{
							next = "";
							break;
						}
					default: // When al else has failed
						{
							next = "";
							break;
						}
				}
			}
		}

		/// <summary>
		/// This removes one of two opposing requirements for the same switch: Reverse is dropped
		/// when the normal leg is at least as long, and Normal is dropped when the reverse leg is
		/// longer. Example: normal 40 m and reverse 30 m keeps Normal. Equal lengths also keep
		/// Normal.
		/// </summary>
		private void CheckForEigenSchutz(List<RouteItem> AutoFlankItems)
		{
			if (AutoFlankItems.Count > 1)
			{
				List<RouteItem> removeRiList = new List<RouteItem>();
				foreach (RouteItem ri in AutoFlankItems)
				{
					if (ri.AsObject is Switch)
					{
						Switch sw = ri.AsSwitch;
						Switch.State sws = ri.RequiredState;
						if (sws == Switch.State.Normal)
						{
							foreach (RouteItem ri2 in AutoFlankItems)
							{
								if (ri2.AsObject is Switch)
								{
									if ((ri2.AsSwitch == sw) && (ri2.RequiredState == Switch.State.Reverse) && (ri2.AsSwitch.LengthNormal >= ri2.AsSwitch.LengthReverse))
									{
										removeRiList.Add(ri2);
									}
								}
							}
						}
						if (sws == Switch.State.Reverse)
						{
							foreach (RouteItem ri2 in AutoFlankItems)
							{
								if (ri2.AsObject is Switch)
								{
									if ((ri2.AsSwitch == sw) && (ri2.RequiredState == Switch.State.Normal) && (ri2.AsSwitch.LengthReverse > ri2.AsSwitch.LengthNormal))
									{
										removeRiList.Add(ri2);
									}
								}
							}
						}
					}
				}
				if (removeRiList.Count > 0)
				{
					foreach (RouteItem ri in removeRiList)
					{
						AutoFlankItems.Remove(ri);
					}
				}
			}
		}

		/// <summary>
		/// This handles a trailing switch that other routes already want. If all requests agree,
		/// they are in conflict with this walk's required lie, and the switch becomes a Zwieschutz
		/// switch. With mixed states, it becomes one only if some request comes from another route.
		/// Both branches continue the walk down the Normal leg.
		/// </summary>
		private string CheckForZwieschutz(string lastItem, Direction dir, string next, Route route, string pos, Switch sw)
		{
			// The caller only comes here when the list is non-empty, so index 0 exists.
			Switch.State ss = sw.FlankRequestedByRoute[0].State;
			bool multiSwitchState = false;
			bool multiRoute = true;
			foreach (FlankRequest freq in sw.FlankRequestedByRoute)
			{
					if (ss != freq.State)
						multiSwitchState = true;
					if (route != freq.Route)
						multiRoute = false;
			}
			RouteItem ri;
			foreach (FlankRequest freq in sw.FlankRequestedByRoute)
			{
				if ((pos == "R") && (freq.State == Switch.State.Reverse))
				{
					FindFlankProtectionItem(lastItem, dir, simulation.network.SwitchNext(next, dir, Switch.State.Normal) , route);
					if (multiSwitchState)
					{
						if (!multiRoute)
						{
							sw.IsZwieschutzWeiche = true;
						}
					}
					else
					{
						if (ss != Switch.State.Normal)
						{
							sw.IsZwieschutzWeiche = true;
						}
					}
					if (SwitchFlanksDE.Count > 0)
					{
						foreach (FlankProtection flank in SwitchFlanksDE)
						{
							if (flank.ThisPosition == Switch.State.Normal)
							{
								ri = new RouteItem(flank.FlankSwitch, flank.RequiredPosition);
								AutoFlankItems.Add(ri);
							}

						}
					}
					else
					{
						ri = new RouteItem(sw, Switch.State.Normal);
						AutoFlankItems.Add(ri);
					}
				}
				if ((pos == "N") && (freq.State == Switch.State.Normal))
				{
					FindFlankProtectionItem(lastItem, dir, simulation.network.SwitchNext(next, dir, Switch.State.Normal), route);
					if (multiSwitchState)
					{
						if (!multiRoute)
						{
							sw.IsZwieschutzWeiche = true;
						}
					}
					else
					{
						if (ss != Switch.State.Reverse)
						{
							sw.IsZwieschutzWeiche = true;
						}
					}
					if (SwitchFlanksDE.Count > 0)
					{
						foreach (FlankProtection flank in SwitchFlanksDE)
						{
							if (flank.ThisPosition == Switch.State.Reverse)
							{
								ri = new RouteItem(flank.FlankSwitch, flank.RequiredPosition);
								AutoFlankItems.Add(ri);
							}

						}
					}
					else
					{
						ri = new RouteItem(sw, Switch.State.Reverse);
						AutoFlankItems.Add(ri);
					}
				}


				if (pos == "-")
					next = string.Empty;
			}
			return next;
		}

		public void RemoveFlankProtectionFromSameTrack(Track track)
		{
			for (int i = this.FlankRequestedByRoute.Count - 1; i >= 0; i--)
			{
				FlankRequest freq = this.FlankRequestedByRoute[i];
				if (freq.Track == track)
				{
					this.FlankRequestedByRoute.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Every request on the same track is removed, not only freq itself.
		/// </summary>
		public void RemoveFlankProtection(FlankRequest freq)
		{
			for (int i = this.FlankRequestedByRoute.Count - 1; i >= 0; i--)
			{
				FlankRequest f = this.FlankRequestedByRoute[i];
				if (f.Track == freq.Track)
				{
					this.FlankRequestedByRoute.RemoveAt(i);
				}
			}

			if (FlankRequestedByRoute.Count > 1)
			{
				Switch.State ss = FlankRequestedByRoute[0].State;
				bool multiSwitchState = false;
				foreach (FlankRequest freq2 in FlankRequestedByRoute)
				{
					if (ss != freq2.State)
						multiSwitchState = true;
				}
				// When the requests that remain all agree, a former Zwieschutz switch is
				// flank-locked and marked WasZwieschutzWeiche. That mark starts the 10 s hold in
				// FlanksOK.
				if (!multiSwitchState)
				{
					if (IsZwieschutzWeiche)
					{
						LockedForFlank = true;
						IsZwieschutzWeiche = false;
						WasZwieschutzWeiche = true;
					}

				}
			}
			else
			{
				if (IsZwieschutzWeiche) 
				{
					IsZwieschutzWeiche = false;
					WasZwieschutzWeiche = true;
				}

			}


		}

		#endregion

		#region Linked Track

		/// <summary>  Returns the description of the switch without the partner suffix. </summary>
		public string FriendlyName
		{
			get
			{
				if (CoupledWith == null)
					return Description;
				// A coupled switch's description ends in a one-character partner suffix, which is
				// cut off here.
				return Description.Substring(0, Description.Length - 1);
			}
		}

		/// <summary>  True if the switch is in one of its end positions. </summary>
		public bool IsInEndPosition
		{
			get
			{
				bool result = false;
				if (SwitchStateRealLife == State.Normal || SwitchStateRealLife == State.Reverse)
					result = true;
				return result;
			}
		}

		/// <summary>  True if the switch is in the end position it is commanded to. </summary>
		public bool IsInCommandedEndPosition
		{
			get
			{
				bool result = false;
				if (SwitchStateRealLife == commandedState && IsInEndPosition)
					result = true;
				return result;
			}
		}

		/// <summary>  True if the commanded state equals the desired state. </summary>
		public bool IsInDesiredPosition
		{
			get
			{
				bool result = false;
				if (CommandedState == DesiredState)
					result = true;
				return result;
			}
		}

		/// <summary>  The track this switch is embedded in. </summary>
		public Track LinkedTrack
		{
			get
			{
				return linkedTrack;
			}
			set
			{
				linkedTrack = value;
				if (linkedTrack != null)
				{
					linkedTrack.onCascadeChange += new OnCascadeChange(linkedTrack_onCascadeChange);
					linkedTrack.onRouteStatusChange += new OnRouteStatusChange(linkedTrack_onRouteStatusChange);
					linkedTrack.OnOccupy += new OnTrackOccupy(linkedTrack_OnOccupy);
					linkedTrack.OnDeoccupy += new OnTrackOccupy(linkedTrack_OnDeoccupy);
				}
			}
		}

		private void linkedTrack_OnDeoccupy(object sender, EventArgs e)
		{
			UpdateMP();
		}

		private void linkedTrack_OnOccupy(object sender, EventArgs e)
		{
			UpdateMP();
		}

		private void linkedTrack_onRouteStatusChange(Track track)
		{
			linkedTrackStatusChanged(this);
			UpdateMP();
		}

		private void linkedTrack_onCascadeChange(Track track, CascadeEventArgs args)
		{
			if (switchLinkedTrackCascadeChange != null)
				switchLinkedTrackCascadeChange(this);
		}

		#endregion

		#region Switch Class

		/// <summary>  Creates and initializes the switch with the specified number and position on the simulator screen. */</summary>
		public Switch(int number, Point location, SwitchType type, int speedNormal, int speedReverse, int lengthNormal, int lengthReverse, string coupledWith, string description, string flankswitches, string positions, ResourceManager rm, XMLTree soundTree, SimTimer simTimer)
		{
			random = new RandomProvider(number);
			this.location = location;
			this.number = number;
			this.type = type;
			this.speedNormal = speedNormal;
			this.speedReverse = speedReverse;
			this.lengthNormal = lengthNormal;
			this.lengthReverse = lengthReverse;
			// An "M_" prefix marks a manual switch and is removed from the stored description.
			if (description.StartsWith("M_"))
			{
				description = description.Substring(2);
				IsManual = true;
			}
			this.description = description;
			this.coupledWith = coupledWith;
			if (!(string.IsNullOrEmpty(flankswitches)))
			{
				// flankswitches and positions are parallel lists separated by "_". Example:
				// "12_14" with "NR1_RN0" gives switch 12 required Reverse when this one is Normal,
				// with a lock needed, and switch 14 required Normal when this one is Reverse, with
				// no lock needed. If the two lists differ in length, all entries are ignored.
				string[] fsw = flankswitches.Split(new char[] {'_'} );
				string[] pos = positions.Split(new char[] {'_'} );
				if (fsw.Length == pos.Length)
				{
					for (int i = 0; i < fsw.Length; i++)
					{
						string f = fsw[i];
						string p = pos[i];
						FlankProtection fp = new FlankProtection();
						fp.FlankSwitchAsString = f;
						if (p.Length == 3)  // needs to be 3 chars to be valid
						{
							if (p.Substring(2) == "0")  // 3rd is lock need
								fp.MustBeLockedForRoute = false;
							else
								fp.MustBeLockedForRoute = true;
							string s = p.Substring(0, 2);
							if (s == "NN")
							{
								fp.ThisPosition = State.Normal;
								fp.RequiredPosition = State.Normal;
							} else if (s == "NR")
							{
								fp.ThisPosition = State.Normal;
								fp.RequiredPosition = State.Reverse;
							} else if (s == "RN")
							{
								fp.ThisPosition = State.Reverse;
								fp.RequiredPosition = State.Normal;
							} else if (s == "RR")
							{
								fp.ThisPosition = State.Reverse;
								fp.RequiredPosition = State.Reverse;
							}
							// An entry with an unknown two-letter code is still added, with
							// default positions.
							SwitchFlanksDE.Add(fp);
						}

					}
				}
			}

			timer = new System.Windows.Forms.Timer();
			timer.Interval = 250;
			timer.Tick += new System.EventHandler(timer_Tick);
			timer.Enabled = false;

            panelTimer = new System.Windows.Forms.Timer();
            panelTimer.Interval = 50;
            panelTimer.Tick += new System.EventHandler(panelTimer_Tick);
            panelTimer.Enabled = false;

		}

		/// <summary>  Disposes the object. */</summary>
		~Switch()
		{
			try
			{
				coupledWith = null;
				coupleSwitch = null;
				description = null;
				linkedTrack = null;
				panelTimer.Dispose();
				random = null;
				timer.Dispose();
			}
			catch{}
		}

		/// <summary>  Returns the description of the switch. */</summary>
		public override string ToString()
		{
			return description;
		}

		#endregion

		#region States

		/// <summary>
		/// The possible states of a switch.</summary>
		public enum State : int
		{
			Normal,
			Reverse,
			OutOfCorrespondence,
			GoingToNormal,
			GoingToReverse
		}

		/// <summary>
		/// The possible switch types.</summary>
		public enum SwitchType : int
		{
			VCVL = -2,
			VNX = -1,
			Zero = 0,
			One = 1,
			Two = 2,
			Three = 3,
			Four = 4,
			Five = 5,
			Six = 6,
			Seven = 7,
			Eight = 8,
			Nine = 9,
			Ten = 10
		}

		/// <summary>  save the commanded state of the switch, used for multiplayer </summary>
		public State CommandedState
		{
			get
			{
				return commandedState;
			}
			set
			{
				bool oldSound = SuppressSound;

				// The commanded state is stored and announced before SwitchState is set, so
				// listeners see the new command while the drawn state is still the old one.
				// Intermediate states such as GoingToNormal do not touch SwitchState.
				commandedState = value;
				OnCommandedStateChange(new SwitchStateChangeArgs());
				if (commandedState == State.Normal)
				{
					SwitchState = State.Normal;
				}
				if (commandedState == State.Reverse)
				{
					SwitchState = State.Reverse;
				}
				// SwitchState may change SuppressSound, so the caller's value is restored here.
				SuppressSound = oldSound;
			}
		}

        void CheckFlanksForSwitchPosition(State currentCommandedState) 
        {
            if (SwitchFlanks.Count > 0) 
            {
                Switch fs = simulation.SwitchByName(SwitchFlanks[0].FlankSwitchAsString);
                // Only the first SwitchFlanks entry is applied. A locked flank switch, or one
                // whose partner is locked, is left where it is.
                if (SwitchFlanks[0].ThisPosition == currentCommandedState && fs.CommandedState != SwitchFlanks[0].RequiredPosition && !fs.Locked) 
                {
                    if (fs.CoupledWith != null) 
                    {
                        if (!fs.CoupledWith.Locked) 
                        {
                            fs.CommandedState = SwitchFlanks[0].RequiredPosition;
                            fs.CoupledWith.CommandedState = SwitchFlanks[0].RequiredPosition;
                            if (fs.CommandedState == State.Normal) 
                            {
                                fs.SwitchStateRealLife = Switch.State.GoingToNormal;
                                fs.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
                            } else if (fs.CommandedState == State.Reverse) 
                            {
                                fs.SwitchStateRealLife = Switch.State.GoingToReverse;
                                fs.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
                            }
                        }
                    } else 
                    {
                        fs.CommandedState = SwitchFlanks[0].RequiredPosition;
                        if (fs.CommandedState == State.Normal) 
                        {
                            fs.SwitchStateRealLife = Switch.State.GoingToNormal;
                        } else if (fs.CommandedState == State.Reverse) 
                        {
                            fs.SwitchStateRealLife = Switch.State.GoingToReverse;
                        }
                    }
                }
            }
        }

		/// <summary>  True if the linked track is occupied */</summary>
		public bool LinkedTrackOccupied
		{
			get
			{
				bool result = false;
				// The hidden fouling lock on the linked track counts as occupied even when the
				// stored flag is false.
				if (linkedTrackOccupied) result = true;
				if (this.LinkedTrack != null)
				{
					if (LinkedTrack.HiddenLockForFouling)
						result = true;
				}
				return result;
			}
			set
			{
				bool locked = Locked;
				linkedTrackOccupied = value;
				// Only a coupled switch lying reverse passes occupancy on to its partner as
				// PartnerLocked. Normal-lying coupled switches leave the partner alone.
				if (CoupledWith != null)  // coupled switch
				{
					if (CommandedState == State.Reverse)
					{
						if (value)
							CoupledWith.PartnerLocked = true;
						else
							CoupledWith.PartnerLocked = false;
					}
				}
				// Setting the occupancy can change Locked, because LinkedTrackOccupied feeds into
				// it. The lock event fires only when that combined result flips.
				if (locked != Locked)
				{
					OnLockChange(new System.EventArgs());
				}
				if (switchLinkedTrackOccChange != null)
					switchLinkedTrackOccChange(this);
			}
		}

		/// <summary>  save the state of the switch, used for multiplayer </summary>
		public State SwitchState
		{
			get
			{				
				return state;
			}
			set
			{
				bool oldSuppress = SuppressSound;
				// Re-setting the current state still queues a delayed change but plays no sound.
				if (state == value)
				{
					SuppressSound = true;
				}
                // Any pending delayed state change for this switch is dropped first, so only the
                // newest request is ever applied by DelayState.
                if (simulation.ContainsDelayedSwitch(this)) simulation.RemoveDelayedSwitch(this); // Remove as this is the last delay trigger

				// Normally the delay is 0 to 1 ms. When the irregularity roll hits (random value
				// in 0..1999 below the IRREGULARITIES setting, e.g. setting 20 gives about 1 in
				// 100) it is 5 to 10 seconds. The 25000/35000 starting values are always
				// overwritten by one of the two branches.
				int lower = 25000;
				int upper = 35000;
				if (random.Range(0, 2000) < (int)simulation.Settings["IRREGULARITIES"] && events)
				{
					lower = 5000;
					upper = 10000;
					if (simulation.Console != null)
						simulation.Console.Write("Switch " + Description + " will be stuck for 5-10 seconds. ", Severity.Warning);
				}
				else
				{
					lower = 0;
					upper = 1;
				}
				// SuppressSound is captured here while it may still be forced true for an
				// unchanged state. DelayState then reapplies that value when the delayed change
				// fires.
				object[] ents = new object[] {value, SuppressSound};
				SwitchDelay delayDel = new SwitchDelay(DelayState);
				DelayedDelegate del = new DelayedDelegate(delayDel, ents, simulation.timer.Now.AddMilliseconds(random.Range(lower, upper)), this);
				simulation.delayedDelegates.Add(del);
				// The suppress flag is restored at once, so the forced suppression affects only
				// the queued change and not later callers.
				SuppressSound = oldSuppress;
			}
		}

		/// <summary>
		/// This is the deferred half of SwitchState. It assigns the state and raises the state
		/// change with the sound flag captured at request time, then puts the current flag back.
		/// </summary>
		internal void DelayState(State newState, bool Suppress)
		{
			bool oldSuppress = SuppressSound;
			SuppressSound = Suppress;
			state = newState;
			OnStateChange(new SwitchStateChangeArgs());
			SuppressSound = oldSuppress;
		}

		/// <summary>  save the state of the switch, used for multiplayer </summary>
		public State DesiredState
		{
			get
			{
				return desiredState;
			}
			set
			{
				desiredState = value;
				UpdateMP();
			}
		}

		public bool OrderToSetManually
		{
			get
			{
				bool result = false;
				if (DesiredState != CommandedState)
					result = true;
				return result;
			}
		}

		public bool IsCrossing { get; set; }
		public bool HasMovableParts { get; set; }

		/// <summary>  save the state of the switch, used for multiplayer </summary>
		public State SwitchStateRealLife
		{
			get
			{
				return stateRealLife;
			}
			set
			{
                // The engine state follows the real-life state before it is stored.
                // SwitchEngineState keeps simulation.SwitchesRunningCounter in step, so every
                // movement has to pass through this setter.
                if (value == State.GoingToReverse)
                    SwitchEngineState = EngineState.RunningReverse;
                else if (value == State.GoingToNormal)
                    SwitchEngineState = EngineState.RunningNormal;
                if (value == State.Normal || value == State.Reverse)
                    SwitchEngineState = EngineState.Stopped;
				stateRealLife = value;

				if (stateRealLife == State.GoingToReverse || stateRealLife == State.GoingToNormal)
				{
					OnStateRealLifeOOC(new SwitchStateChangeArgs());
					// While the timer is already running, the old target time is kept. A reversal
					// during travel therefore finishes at the first target time.
					if (!timer.Enabled)
					{
						// A crossing with no movable parts "moves" in 10 to 20 ms. Any other
						// switch takes 4 to 6 seconds.
						if (IsCrossing && !(HasMovableParts))
							targetTime = simTimer.Now + TimeSpan.FromMilliseconds(random.Range(10, 20));
						else
							targetTime = simTimer.Now + TimeSpan.FromMilliseconds(random.Range(4000, 6000));
						timer.Start();
					}
				}
				else
				{
					OnStateRealLifeChange(new SwitchStateChangeArgs());
				}
			}
		}

		/// <summary>  shows if the commanded state is the same as the real life state, used to show switches not correctly in position </summary>
		public bool Disparity
		{
			get
			{
				return !(commandedState == stateRealLife);
			}
		}

		/// <summary>  shows or hides the sound, used for multiplayer and sounds of text messages </summary>
		public bool SuppressSound
		{
			get
			{
				return soundSuppress;
			}
			set
			{
				soundSuppress = value;
			}
		}

		/// <summary>  Is used to lock the switch when its position is special, for example in LS1EN and EL0 </summary>
		public bool SpecialRouteLock
		{
			get
			{
				return specialRouteLock;
			}
			set
			{
				specialRouteLock = value;
			}
		}

		/// <summary>  returns if the switch is locked for any reason </summary>
		public bool Locked
		{
			get
			{
				// A switch is locked while at least one of these holds: it is route-locked (routes
				// > 0), force-locked, its track is occupied or hidden-fouled, it is flank-locked,
				// locked as not in the route, locked for free shunting, locked by its partner, or
				// its linked track has any route status.
				return routes > 0 || forcedLocked || LinkedTrackOccupied || LockedForFlank || LockedAsSwitchNotInRoute || LockedForFreeShunting || PartnerLocked || (LinkedTrack != null && LinkedTrack.RouteStatus != Track.RouteState.None);
			}
			set
			{
				// The old combined lock is captured first, so a lock-change event fires only when
				// the combined result actually flips, not on every write.
				bool locked = Locked;
				forcedLocked = value;
				if (Locked != locked)
				{
					OnLockChange(new System.EventArgs());
					// Only a reverse-lying switch drives its partner's lock, so the partner is
					// told when that hold is released.
					if (CommandedState == State.Reverse && Locked == false)
					{
						if (CoupledWith != null) 
							this.CoupledWith.OnLockChange(new System.EventArgs());
					}
				}
			}
		}

		public bool PartnerLocked 
		{
			get { return partnerLocked; }
			set 
			{ 
				partnerLocked = value;
				Draw();
			}
		}

		/// <summary> The number of routes occupying the switch element. </summary>
		public int Occupancy
		{
			get
			{
				return routes;
			}
		}

		/// <summary>  allows the switch to be locked for freeshunting, if so it cannot be set automatically or manually </summary>
		public bool LockedForFreeShunting
		{
			get
			{
				return lockedForFreeShunting;
			}
			set
			{
				lockedForFreeShunting = value;
				if (CoupledWith != null) // coupled switch
				{
					if (CommandedState == State.Reverse)
					{
						if (value)
							CoupledWith.PartnerLocked = true;
						else
							CoupledWith.PartnerLocked = false;
					}
				}
				if (lockchange != null)
					this.lockchange(this, new System.EventArgs());
			}
		}

		public bool LockedForFlank
		{
			get
			{
				return lockedForFlank;
			}
			set
			{
				// UpdateMP is only reached when lockchange has subscribers. With no listeners, a
				// flank lock change is not sent to multiplayer.
				bool locked = lockedForFlank;
				lockedForFlank = value;
				if (CoupledWith != null)
				{
					if (CommandedState == State.Reverse)
					{
						if (value)
							CoupledWith.PartnerLocked = true;
						else
							CoupledWith.PartnerLocked = false;
					}
				}

				if (lockedForFlank != locked)
				{
					if (lockchange != null)
					{
						this.lockchange(this, new System.EventArgs());
						UpdateMP();
					}
				}
			}
		}

		public bool LockedAsSwitchNotInRoute
		{
			get
			{
				return lockedAsSwitchNotInRoute;
			}
			set
			{
				lockedAsSwitchNotInRoute = value;
				Draw();
				if (CoupledWith != null)
				{
					if (CommandedState == State.Reverse)
					{
						if (value)
							CoupledWith.PartnerLocked = true;
						else
							CoupledWith.PartnerLocked = false;
					}
				}
			}
		}

		/// <summary>  Returns the number of routes locking this switch.
		/// If set it also checks to see if there was an Increase or Decrease in routes and sends any messages out accordingly*/</summary>
		public int Route
		{
			get
			{
				return routes;

			}
			set
			{
				// The lock value is read before the count changes, so the lock event fires only on
				// a real transition.
				bool locked = Locked;
				if (routes != value)
				{
					int old = routes;
					routes = value;
					// The incr/decr events fire with the raw new value, before it is clamped to
					// zero. So on a negative write, listeners of the decrement briefly see a
					// negative count.
					if (old < routes)
					{
						if (onSwitchRouteIncr != null)
						{
							onSwitchRouteIncr(this);	
						}
					}
					else
					{
						if (onSwitchRouteDecr != null)
						{
							onSwitchRouteDecr(this);
						}
					}
					if (routes < 0)
					{
						routes = 0;
					}
					// Deroute fires whenever the count changes and ends at zero, including a clamp
					// from a negative value.
					if (routes == 0)
					{
						OnDeroute(new System.EventArgs());
					}
				}
				if (Locked != locked)
				{
					OnLockChange(new System.EventArgs());
					if (CoupledWith != null)
					{
						CoupledWith.OnLockChange(new System.EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Whether events should be fired or not - turned off during suspend and resume.
		/// </summary>
		public bool Events
		{
			get
			{
				return events;
			}
			set
			{
				events = value;
			}
		}

		/// <summary>  Signals a lock change and updates the multiplayer state. </summary>
		internal void Draw()
		{
			OnLockChange(new System.EventArgs());
			UpdateMP();
		}

		// Returns the text version of the lock
		public string LockedString
		{
			get
			{
				if (Locked)
				{
					return "Locked";
				}
				else if (CoupledWith != null)
				{
					if (CommandedState == State.Reverse && CoupledWith.Locked == true)
						return "Locked";
					else 
						return "Unlocked";
				}
				else
				{
					return "Unlocked";
				}
			}
		}

		/// <summary>  Returns the switch's type. </summary>
		public SwitchType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>  Returns the allowed speed through this switch (in km/h). */</summary>
		public int MaxSpeed
		{
			get
			{
				// Out-of-correspondence gives speed 0.
				if (CommandedState == State.GoingToNormal || CommandedState == State.Normal)
					return speedNormal;
				else if (CommandedState == State.GoingToReverse || CommandedState == State.Reverse)
					return speedReverse;
				else return 0;
			}
		}

		/// <summary>  Returns the location of the switch's graphical representation.  */</summary>
		public Point Location
		{
			get
			{
				return location;
			}
		}

		/// <summary>  Returns the switch's number identifier. */</summary>
		public int Number
		{
			get
			{
				return number;
			}
		}

		/// <summary>  Returns the switch's description. */</summary>
		public string Description
		{
			get
			{
				return description;
			}
		}

		/// <summary>  Returns the audio source of the switch's flag sound. */</summary>
		public System.IO.Stream SwitchSound
		{
			get
			{
				object[] noob = new object[] {"Sounds", "Sound", "SwitchFlag"};
				return rm.GetStream(soundTree.GetString(noob));
			}
		}

		/// <summary>  Returns the partner of this switch. */</summary>
		public string CoupledString
		{
			get
			{
				return coupledWith;
			}
		}

		/// <summary>  Returns the partner switch, if the switch is partnered in the simulation. */</summary>
		public Switch CoupledWith
		{
			get
			{
				return coupleSwitch;
			}
			set
			{
				coupleSwitch = value;
			}
		}

		#endregion

		#region Private Code

		private void panelTimer_Tick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The end position is reached only once the target time has passed and the switch is
		/// powered. An unpowered switch keeps ticking and stays in its Going state until power
		/// returns.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			if (simTimer != null)
				if (simTimer.Now >= targetTime && Powered)
				{
					if (SwitchStateRealLife == State.GoingToReverse)
					{
						// Setting the end state already stops the engine and raises
						// OnStateRealLifeChange inside the setter, so that event fires twice here.
						SwitchStateRealLife = State.Reverse;
						OnStateRealLifeChange(new SwitchStateChangeArgs());
						OnNonStaticRealLifeChange(new SwitchStateChangeArgs());
						SwitchEngineState = EngineState.Stopped;
					} 
					if (SwitchStateRealLife == State.GoingToNormal)
					{
						SwitchStateRealLife = State.Normal;
						OnStateRealLifeChange(new SwitchStateChangeArgs());
						OnNonStaticRealLifeChange(new SwitchStateChangeArgs());
						SwitchEngineState = EngineState.Stopped;
					}
					timer.Stop();
				}
		}

		public EngineState SwitchEngineState
		{
			get { return switchEngineState; }
			set
			{
				// The counter is decremented only on entry to Stopped and incremented only when
				// leaving Stopped. Moving from Running to Running or to Broken leaves it
				// unchanged. If a switch goes Stopped to Broken to Stopped, it is decremented
				// without a matching increment.
				if (switchEngineState != value)
				{
					switch (value)
					{
						case EngineState.Stopped:
							simulation.SwitchesRunningCounter--;
							break;
						case EngineState.RunningNormal:
						case EngineState.RunningReverse:
							if (switchEngineState == EngineState.Stopped)
								simulation.SwitchesRunningCounter++;
							break;
						case EngineState.Broken:
							break;
						default:
							break;
					}
					switchEngineState = value;
				}
			}
		}

		/// <summary>
		/// The possible switch engine states
		/// </summary>
		public enum EngineState
		{
			Stopped,
			RunningNormal,
			RunningReverse,
			Broken
		}

		/// <summary>  Changes the switch state. </summary>
		/// <param name="data">object, must be of type SwitchStateChangeArgs. </param>
		public void ChangeState(object data)
		{
			if (stateChange != null)
				if (events == true)
				{
					stateChange(this, (SwitchStateChangeArgs)data);
				}
		}

		/// <summary>  Changes the commanded switch state. </summary>
		/// <param name="data">object, must be of type SwitchStateChangeArgs. </param>
		public void CommandedChangeState(object data)
		{
			if (commandedStateChange != null)
				if (events == true)
				{
					commandedStateChange(this, (SwitchStateChangeArgs)data);
				}
			UpdateMP();
		}

		#endregion

		#region Events

		// Raised when the switch has changed its switch position. 
		public event SwitchStateChange stateChange;
		// Raised when the commanded position has changed, used for multiplayer 
		public event SwitchStateChange commandedStateChange;
		// Raised when the switch is not in the correct switch position, used for multiplayer 
		public event SwitchStateRealLifeChange stateChangeRealLifeOOC;
		// Raised when the switch is in the correct switch position, used for multiplayer 
		public event SwitchStateRealLifeChange stateChangeRealLife;
		// Raised when the switch has moved to a non-static position, used for multiplayer 
		public event SwitchStateRealLifeChange nonStaticChangeRealLife;

		#endregion

		#region DelPropEvent

		// Raised when the switch has been deoccupied that is no local routes are reserving it. 
		public event SwitchDeoccupied deoccupy;
		// Raised when the switch has been derouted, that is no local routes are reserving it. 
		public event SwitchDeroute deroute;
		// Raised when the switch has been occupied by a local route. 
		public event SwitchRouteIncr onSwitchRouteIncr;
		// Raised when the switch has been released by a local route. 
		public event SwitchRouteDecr onSwitchRouteDecr;
		// Raised when the switch has been locked or unlocked. 
		public event SwitchLockChange lockchange;
		// Raised when the occupation of the linked track has changed. 
		public event SwitchLinkedTrackOccChange switchLinkedTrackOccChange;
		// Raised when the cascade of the linked track has changed. 
		public event SwitchLinkedTrackCascadeChange switchLinkedTrackCascadeChange;

		#endregion

		#region switch

		/// <summary>  Signal all objects about changes to this switch. */</summary>
		protected virtual void OnStateChange(SwitchStateChangeArgs e)
		{
			this.ChangeState(e);
		}

		/// <summary>  Signal all objects about changes to this switch. */</summary>
		protected virtual void OnCommandedStateChange(SwitchStateChangeArgs e)
		{
			this.CommandedChangeState(e);
		}

		/// <summary>  Signal all objects about changes to this switch. */</summary>
		protected virtual void OnStateRealLifeOOC(SwitchStateChangeArgs e)
		{
			if (stateChangeRealLifeOOC != null)
				if (events == true)
				{
					stateChangeRealLifeOOC(this, e);
				}
			UpdateMP();
		}

		/// <summary>  Signal all objects about changes to this switch. */</summary>
		protected virtual void OnStateRealLifeChange(SwitchStateChangeArgs e)
		{
			if (stateChangeRealLife != null)
				if (events == true)
				{
					stateChangeRealLife(this, e);
				}
			UpdateMP();
		}

		internal void UpdateMP()
		{
			if (simulation.Multiplayer.Enabled)
				simulation.Multiplayer.UpdateSimObj(GetMPState());
		}

		/// <summary>  Signal all objects about changes to this switch. */</summary>
		protected virtual void OnNonStaticRealLifeChange(SwitchStateChangeArgs e)
		{
			if (nonStaticChangeRealLife != null)
			{
				nonStaticChangeRealLife(this, e);
			}
		}

		/// <summary>  Signal all objects that this switch has been deoccupied. */</summary>
		protected virtual void OnDeoccupy(System.EventArgs e)
		{
			if (deoccupy != null)
				if (events == true)
				{
					deoccupy(this, e);
				}
		}

		/// <summary>  Signal all objects that this switch has been deroute. */</summary>
		protected virtual void OnDeroute(System.EventArgs e)
		{
			if (deroute != null)
				if (events == true)
				{
					deroute(this, e);
				}
		}

		/// <summary>  Redraw this switch on the MD.*/</summary>
		protected virtual void OnLockChange(System.EventArgs e)
		{
			if (lockchange != null)
				if (events == true)
				{
					lockchange(this, e);
				}
			// An unlocked derailer that is sitting in a non-normal commanded end position is asked
			// back to Normal through DesiredState. Any lock change can therefore move the
			// derailer's desired position.
			if (!Locked)
				if (IsDerailer)
				{
					if (CommandedState != State.Normal)
					{
						if (IsInCommandedEndPosition)
						{
							this.DesiredState = State.Normal;
						}
					}
				}
		}

		#endregion

		#region Failures

		/// <summary>  Returns whether this switch has power, i.e. can be moved to another position when commanded. */</summary>
		private bool Powered
		{
			get
			{
				return powered;
			}
			set
			{
				powered = value;
			}
		}

		/// <summary>  Powers off this switch. */</summary>
		internal void TriggerPowerFailure()
		{
			Powered = false;
			// The route count is cleared before the forced lock is set, so any route release
			// events fire first.
			Route = 0;
            Locked = true;
		}

        /// <summary>  Powers on this switch. */</summary>
		internal void TriggerPowerResumption()
		{
			Powered = true;
            // Resuming power clears the forced lock, including one that was set before the
            // failure.
            Locked = false;
		}

		#endregion

		#region Loadsave

		internal void Load(SimLoadSave.SwitchData data)
		{
			targetTime = data.targetTime;
			// The commanded state goes through the property on purpose. It raises events and
			// queues a delayed SwitchState, while the raw fields below then overwrite state and
			// stateRealLife directly.
			CommandedState = (State)data.commandedState;
			DesiredState = (State)data.DesiredState;
			routes = data.routes;
			forcedLocked = data.forcedLocked;
			state = (State)data.state;
            if (state != State.Normal)
                specialLoaded = true;
			stateRealLife = (State)data.stateRealLife;
			linkedTrackOccupied = data.linkedTrackOccupied;
			specialRouteLock = data.specialRouteLock;
			powered = data.powered;
			partnerLocked = data.partnerLocked;
			lockedForFreeShunting = data.lockedForFreeShunting;
			lockedForFlank = data.lockedForFlank;
			lockedAsSwitchNotInRoute = data.lockedAsSwitchNotInRoute;
			manualLocked = data.manualLocked;
			RouteStatus = data.RouteStatus;
            switchEngineState = data.SwitchEngineState;
			RunningTimeForZwieschutz = data.RunningTimeForZwieschutz;
			IsZwieschutzWeiche = data.IsZwieschutzWeiche;
			WasZwieschutzWeiche = data.WasZwieschutzWeiche;
			IsTrailed = data.IsTrailed;
			// The motor timer restarts only if the saved travel has not finished yet.
			if (targetTime > simulation.timer.Now)
			{
				timer.Start();
			}
			AutoFlankItems = RenviRen.Interlocking.Route.LoadItems(data.AutoFlankItems, simulation);
			FlankRequestedByRoute = LoadFlankRequests(data.FlankRequestedByRoute, simulation);
		}

		internal void Save(SimLoadSave saveObj)
		{
			SimLoadSave.SwitchData data = new SimLoadSave.SwitchData();
			data.targetTime = targetTime;
			data.description = this.Description;
			data.commandedState = (int)CommandedState;
			data.DesiredState = (int)DesiredState;
			data.routes = routes;
			data.forcedLocked = forcedLocked;
			data.state = (int)state;
			data.stateRealLife = (int)stateRealLife;
			data.linkedTrackOccupied = linkedTrackOccupied;
			data.specialRouteLock = specialRouteLock;
			data.events = events;
			data.powered = powered;
			data.partnerLocked = partnerLocked;
			data.lockedForFreeShunting = lockedForFreeShunting;
			data.lockedForFlank = lockedForFlank;
			data.lockedAsSwitchNotInRoute = lockedAsSwitchNotInRoute;
			data.manualLocked = this.ManualLocked;
			data.RouteStatus = this.RouteStatus;
			data.SwitchEngineState = this.SwitchEngineState;
			data.RunningTimeForZwieschutz = this.RunningTimeForZwieschutz;
			data.IsZwieschutzWeiche = this.IsZwieschutzWeiche;
			data.WasZwieschutzWeiche = this.WasZwieschutzWeiche;
			data.IsTrailed = this.IsTrailed;
			// Save the auto flank items and the flank requests
			data.AutoFlankItems = SaveAutoFlankItems();
			data.FlankRequestedByRoute = SaveFlankReqByRouteItems();
			saveObj.switchData.Add(data);
		}

		private static List<FlankRequest> LoadFlankRequests(List<SimLoadSave.FlankRequestData> list, Sim simulation)
		{
			List<FlankRequest> reqList = new List<FlankRequest>();
			foreach (SimLoadSave.FlankRequestData frd in list)
			{
				// Requests are rebuilt by route hash and track description, so those objects must
				// be loaded before the switches.
				Route rt = simulation.routeList.WithHash(frd.route, true);
				Track track = simulation.TrackByDescription(frd.track);
				reqList.Add(new FlankRequest(rt, frd.state, track));
			}
			return reqList;
		}

		private List<SimLoadSave.FlankRequestData> SaveFlankReqByRouteItems()
		{
			List<SimLoadSave.FlankRequestData> saveList = new List<SimLoadSave.FlankRequestData>();

			foreach (FlankRequest fr in this.FlankRequestedByRoute)
			{
				saveList.Add(fr.Save());
			}

			return saveList;
		}

		private List<SimLoadSave.RouteItemData> SaveAutoFlankItems()
		{
			List<SimLoadSave.RouteItemData> saveList = new List<SimLoadSave.RouteItemData>();

			foreach (RouteItem ri in this.AutoFlankItems)
			{
				saveList.Add(ri.Save());
			}

			return saveList;
		}

		#endregion

		#region Misc

		internal void Update()
		{
			if (ShowPosition && ShowPositionTimerExpiry < simulation.timer.Now)
				ShowPosition = false;
		}

		/// <summary>  Immediate change of state and locked flag; only used during loading from file. */</summary>
		internal void SetImmediate(State state, bool locked)
		{
			// The raw fields are written directly, so no delay, motor timer or per-state events
			// are used. Only one state change is raised at the end.
			stateRealLife = state;
			this.state = state;
			commandedState = state;
			desiredState = state;
			if (locked == true) forcedLocked = true;
			if (CoupledWith != null)
			{
				CoupledWith.state = state;
				CoupledWith.stateRealLife = state;
				CoupledWith.commandedState = state;
				CoupledWith.desiredState = state;
				if (locked == true) CoupledWith.forcedLocked = true;
			}
			OnStateChange(new SwitchStateChangeArgs());
		}

		#endregion

		#region Return Priority for Normal and Reverse positions

		/// <summary>
		/// The priority strings look like "L5", "R5" or "5". A side prefix that does not match the
		/// direction gives 0. Direction.Neutral accepts either prefix. Example: "L5" gives 5 for Left,
		/// 0 for Right and 5 for Neutral. A null or non-numeric string gives -100000.
		/// </summary>
		internal int GetPriority(Direction dir, State requestedState)
		{
			int result = 0;
			try
			{
				if (requestedState == State.Normal)
				{
					if (dir == Direction.Left)
					{
						if (PriorityNormal.StartsWith("L"))
						{
							result = Convert.ToInt32(PriorityNormal.Substring(1));
						}
						else if (PriorityNormal.StartsWith("R"))
						{
							result = 0;
						}
						else
						{
							result = Convert.ToInt32(PriorityNormal);
						}
					}
					if (dir == Direction.Right)
					{
						if (PriorityNormal.StartsWith("R"))
						{
							result = Convert.ToInt32(PriorityNormal.Substring(1));
						}
						else if (PriorityNormal.StartsWith("L"))
						{
							result = 0;
						}
						else
						{
							result = Convert.ToInt32(PriorityNormal);
						}
					}
					if (dir == Direction.Neutral)
					{
						if (PriorityNormal.StartsWith("R"))
						{
							result = Convert.ToInt32(PriorityNormal.Substring(1));
						}
						else if (PriorityNormal.StartsWith("L"))
						{
							result = Convert.ToInt32(PriorityNormal.Substring(1));
						}
						else
						{
							result = Convert.ToInt32(PriorityNormal);
						}
					}
				}
				else
				{
					if (dir == Direction.Left)
					{
						if (PriorityReverse.StartsWith("L"))
						{
							result = Convert.ToInt32(PriorityReverse.Substring(1));
						}
						else if (PriorityReverse.StartsWith("R"))
						{
							result = 0;
						}
						else
						{
							result = Convert.ToInt32(PriorityReverse);
						}
					}
					if (dir == Direction.Right)
					{
						if (PriorityReverse.StartsWith("R"))
						{
							result = Convert.ToInt32(PriorityReverse.Substring(1));
						}
						else if (PriorityReverse.StartsWith("L"))
						{
							result = 0;
						}
						else
						{
							result = Convert.ToInt32(PriorityReverse);
						}
					}
					if (dir == Direction.Neutral)
					{
						if (PriorityReverse.StartsWith("R"))
						{
							result = Convert.ToInt32(PriorityReverse.Substring(1));
						}
						else if (PriorityReverse.StartsWith("L"))
						{
							result = Convert.ToInt32(PriorityReverse.Substring(1));
						}
						else
						{
							result = Convert.ToInt32(PriorityReverse);
						}
					}
				}
			}
			catch
			{
				result = -100000;
			}
			return result;
		}


		/// <summary> See if all switches in any exclusion are set so the single slip switch is allowed to be set to the required state </summary>
		internal bool CanSingleSlipSwitchBeThrown(State requiredState)
		{
			bool result = true;

			// Each exclusion names two switches with a two-character prefix, which is cut off. The
			// first exclusion that blocks this switch decides: the result is false only if the
			// other switch is locked. If it is unlocked, the loop ends with true, which leaves
			// later exclusions unchecked.
			foreach (List<string> exlist in simulation.network.Exclusions)
			{
				string first = exlist[0];
				string second = exlist[1];
                first = first.Substring(2);
				second = second.Substring(2);
				Switch ps1 = simulation.SwitchByName(first);
				Switch ps2 = simulation.SwitchByName(second);

				if (ps1 == this && !simulation.CanThrowSingleSlipSwitch(ps1, requiredState, ps2, ps2.CommandedState))
				{
					if (ps2.Locked == false)
					{
						break;
					} else
					{
						result = false;
						break;
					}
				}

				if (ps2 == this && !simulation.CanThrowSingleSlipSwitch(ps1, ps1.CommandedState, ps2, requiredState))
				{
					if (ps1.Locked == false)
					{
						break;
					} else
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}

		#endregion

		#region MPLightProps

		public bool BaseShouldBeLit
		{
			get
			{
				bool result = false;
				if (LinkedTrack != null)
				{
					if (LinkedTrack.RouteStatus == Track.RouteState.Shunt || LinkedTrack.RouteStatus == Track.RouteState.Train)
					{
						if (RouteStatus > 0)
						{
							if (IsInCommandedEndPosition && !OrderToSetManually)
							{
								result = true;
							}
						}
					}
				}
				return result;
			}
		}

		/// <summary>  Returns a value indicating whether the locked light and the key symbol should be lit. This depends on whether the switch is locked for various reasons. </summary>
		public bool LockedLightShouldBeLit
		{
			get
			{
				// Because && binds before ||, OrderToSetManually lights the lamp on its own, even
				// without a linked track or an end position.
				return ((LinkedTrack != null) && ((LinkedTrack.CascadeDirection != Direction.Neutral || LinkedTrack.RouteStatus != Track.RouteState.None || forcedLocked || LockedForFlank || LockedForFreeShunting || PartnerLocked)) && IsInCommandedEndPosition || OrderToSetManually);
			}
		}

		/// <summary>  Returns a value indicating whether the normal/reverse lights should be shown this depends on whether the switch is locked for various reasons </summary>
		public bool NormalReverseShouldBeLit
		{
			get
			{
				bool result = false;
				if (!OrderToSetManually)
				{
					if (LinkedTrack != null)
					{
						if (LinkedTrack != null && LinkedTrack.CascadeDirection != Direction.Neutral)
						{
							result = true;
						} else if (LinkedTrack != null && LinkedTrack.RouteStatus == Track.RouteState.Shunt)
						{
							result = true;
						} else if (LinkedTrack != null && LinkedTrack.RouteStatus == Track.RouteState.Train)
						{
							result = true;
						} else if (RouteStatus > 0)
						{
							result = true;
						} else if (Locked)
						{
							result = true;
						}
						if (RouteStatus > 0)
							result = true;
					}
				}
				if (IsDerailer)
					result = true;
				if (!result)
				{
					if (simulation.SwitchIndicatorsOn)
					{
						result = true;
					}
					else if (ShowPosition)
					{
						result = true;
					}
                    else if (ManualLocked)
                    {
						result = true;
                    }
				}
				return result;
			}
		}

		/// <summary>
		/// This matches NormalReverseShouldBeLit, except that the local global-indicator and
		/// ShowPosition triggers are left out.
		/// </summary>
		private bool NormalReverseShouldBeLitForMultiplayer
		{
			get
			{
				bool result = false;
				if (!OrderToSetManually)
				{
					if (LinkedTrack != null)
					{
						if (LinkedTrack != null && LinkedTrack.CascadeDirection != Direction.Neutral)
						{
							result = true;
						} else if (LinkedTrack != null && LinkedTrack.RouteStatus == Track.RouteState.Shunt)
						{
							result = true;
						} else if (LinkedTrack != null && LinkedTrack.RouteStatus == Track.RouteState.Train)
						{
							result = true;
						} else if (RouteStatus > 0)
						{
							result = true;
						} else if (Locked)
						{
							result = true;
						}
						if (RouteStatus > 0)
							result = true;
					}
				}
				if (IsDerailer)
					result = true;
				if (!result)
				{
					if (ManualLocked)
					{
						result = true;
					}
				}
				return result;
			}
		}

		#endregion

		#region ATD

		/// <summary>  Attempts to throw a switch from a position to another, if the switch isn't locked. </summary>
		internal static bool AttemptThrowSwitch(Switch sw)
		{
			bool result = false;
			// A switch at or going to Normal is sent Reverse. The second block then runs only if
			// nothing was done, so a switch going to Reverse is sent back Normal.
			if (sw.SwitchStateRealLife == Switch.State.Normal || sw.SwitchStateRealLife == Switch.State.GoingToNormal)
			{
				if (!sw.LinkedTrack.Occupied)
				{
					// With the switch chain disabled, a switch that can be thrown is moved
					// directly. Otherwise it is queued in the chain.
					if (CanBeThrown(sw) && simulation.SwitchChain.Disabled)
					{
						sw.CommandedState = Switch.State.Reverse;
						sw.SwitchStateRealLife = Switch.State.GoingToReverse;
						sw.DesiredState = sw.CommandedState;
						simulation.SwitchChain.Remove(sw);
						result = true;
					}
					else if (CanBeThrown(sw))
					{
						simulation.SwitchChain.Add(sw, Switch.State.Reverse);
						result = true;
					}
				}
			}
			if (sw.SwitchStateRealLife == Switch.State.Reverse || (sw.SwitchStateRealLife == Switch.State.GoingToReverse && !result))
			{
				if (!sw.LinkedTrack.Occupied)
				{
					if (CanBeThrown(sw) && simulation.SwitchChain.Disabled)
					{
						sw.CommandedState = Switch.State.Normal;
						sw.SwitchStateRealLife = Switch.State.GoingToNormal;
						sw.DesiredState = sw.CommandedState;
						simulation.SwitchChain.Remove(sw);
						result = true;
					}
					else if (CanBeThrown(sw))
					{
						simulation.SwitchChain.Add(sw, Switch.State.Normal);
						result = true;
					}
				}
			}
			return result;
		}

		internal static bool CanBeThrown(Switch sw)
		{
			bool result = true;
			if (sw.Locked)
			{
				result = false;
			}
			if (sw.LinkedTrack.RouteStatus != Track.RouteState.None)
			{
				result = false;
			}
			// A locked switch can still be thrown when it has a pending manual order and its track
			// has a cascade. The route-status bar above is then overridden too. ManualLocked
			// always wins.
			if (sw.Locked && sw.OrderToSetManually && sw.LinkedTrack.CascadeDirection != Direction.Neutral && sw.CommandedState != sw.DesiredState)
			{
				result = true;
			}
			if (sw.ManualLocked)
			{
				result = false;
			}
			return result;
		}

        internal MPSwitch GetMPState()
        {
            MPSwitch mpSw = new MPSwitch();
            mpSw.Name = this.Description;
            if (this.LinkedTrack != null)
                mpSw.LinkedTrack = this.LinkedTrack.Description;
            // Property errors are swallowed, so a partly filled state is still sent.
            try
            {
                mpSw.BaseShouldBeLit = this.BaseShouldBeLit;
                mpSw.CommandedState = (Common.Multiplayer.MPTypes.State)(byte)this.CommandedState;
                mpSw.LinkedTrackOccupied = this.LinkedTrackOccupied;
                mpSw.LockedLightShouldBeLit = this.LockedLightShouldBeLit;
                mpSw.ManualLocked = this.ManualLocked;
                mpSw.NormalReverseShouldBeLit = this.NormalReverseShouldBeLit;
                mpSw.OrderToSetManually = this.OrderToSetManually;
                mpSw.SwitchStateRealLife = (Common.Multiplayer.MPTypes.State)(byte)this.SwitchStateRealLife;
            }
            catch { }
            return mpSw;
        }

		#endregion

		#region Switch Properties


		// whether events are raised for this switch
		private bool events = true;
		// the description of the coupled switch
		string coupledWith;
		// the partner switch, if applicable
		Switch coupleSwitch;
		// a short description of the switch
		string description;
		// whether or not this switch is powered
		bool powered = true;
		// timers for the movement of the switch
		System.Windows.Forms.Timer timer;
		System.Windows.Forms.Timer panelTimer;
		// random source for movement times and irregularities
		RandomProvider random;
		// the track that this switch is embedded in, if it is a track switch
		Track linkedTrack;
		// whether the linked track is occupied
		bool linkedTrackOccupied;
		// whether this switch was loaded in a non-normal state
		public bool specialLoaded;
		// whether this switch is locked for a special route
		bool specialRouteLock;
		// whether the switch is locked
		public bool forcedLocked;
		// whether this switch has a partner locked
		bool partnerLocked;
		// whether this switch is locked in free shunting mode
		bool lockedForFreeShunting;
		// whether this switch is locked as a flank
		bool lockedForFlank;
		// whether this switch is locked as it is not in the route
		bool lockedAsSwitchNotInRoute;

		/// <summary>
		/// The simulator instance.
		/// </summary>
		public static Sim simulation = null;

		/// <summary>
		/// The simulation timer.
		/// </summary>
		public static SimTimer simTimer;

		/// <summary>
		/// The resource manager instance.
		/// </summary>
		public static ResourceManager rm;

		/// <summary>
		/// The sound tree.
		/// </summary>
		public static XMLTree soundTree;

		#endregion Switch Properties

		#region Switch Local Properties

		// the switch type
		SwitchType type;
		// the number of this switch
		int number;
		// speed through this switch in normal position
		int speedNormal;
		// speed through this switch in reverse position
		int speedReverse;
		// metre from approach to normal end
		int lengthNormal;
		// metre from approach to reverse end
		int lengthReverse;
		// the route status of this switch
		int routeStatus;

        EngineState switchEngineState = EngineState.Stopped;

		/// <summary>
		/// Time when the switch is going to reach its end position.
		/// </summary>
		DateTime targetTime;

		/// <summary>
		/// The location of the switch's main diagram representation.
		/// </summary>
		Point location;

		/// <summary>
		/// The current state of the switch.
		/// </summary>
		State state = State.Normal;
		/// <summary>
		/// The state the switch is commanded to be in.
		/// </summary>
		State commandedState;
		/// <summary>
		/// The state the player wants the switch to be in.
		/// </summary>
		State desiredState;
		/// <summary>
		/// The state the switch is actually in.
		/// </summary>
		State stateRealLife = State.Normal;

		bool soundSuppress;
		public bool showPosition;
		bool manualLocked;

		int routes;

		public List<FlankProtection> SwitchFlanks = new List<FlankProtection>();
		public List<FlankProtection> SwitchFlanksDE = new List<FlankProtection>();
		public List<RouteItem> AutoFlankItems = new List<RouteItem>();

		List<FlankRequest> flankRequestedByRoute = new List<FlankRequest>();

		/// <summary>
		/// Whether the manual locking variable of the switch is on.
		/// </summary>
		public bool ManualLocked
		{
			get { return manualLocked; }
			set { manualLocked = value;
			if (lockchange != null)
				lockchange(this, new System.EventArgs());
				UpdateMP();
			}
		}

		#endregion Switch Local Properties

	}
}
