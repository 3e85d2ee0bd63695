/*
 * Holds the routes a simulation can set and drives them from request to release. The constructor
 * ties signals to their start and first tracks, generates routes and overlap routes for each
 * signal from the route network, drops any that match an exclusion, and builds super routes, which
 * are chains of shunt routes. A request made through CallRouteGermany or
 * CallRouteGermanySpecificRoute is checked and queued in ToCallShuntRoutes. GermanCheckLoop, run
 * over and over, then moves each queued route through the watch lists (prepared, locked, standing)
 * once its switches, its tracks and the start signal's RelayDelayer allow, and later clears
 * signals and overlaps again. The watch lists, RouteLockTrackChain and ToCallShuntRoutes are
 * shared state that Save and Load store and restore by route hash. The static checks, such as
 * CheckRoute, CheckRouteGermany and ShuntCheck, report problems in a RouteCheck and also write the
 * simulation's RouteStatus, so that value holds the last problem found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Common.Helpers;
using Common.TileTypes;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles;

namespace RenviRen.Interlocking
{
	/// <summary>
	/// Enumerating a RouteList yields only the main routes list, not the overlap routes or super
	/// routes. The loaders and finders below rely on this when they use foreach over this.
	/// </summary>
	public class RouteList : IEnumerable
	{
		/// <summary>
		/// Chains of two or more routes, built by FindSuperRoutesForSignal or read by
		/// LoadSuperRoutes. The SuperRoutes property hands out this same list, so callers can
		/// change its contents.
		/// </summary>
		private List<SuperRoute> superRoutes;
		/// <summary>
		/// Main train and shunt routes. The constructor fills it without duplicate hashes.
		/// GenerateOnDemandRoutes and loadFromXmlDoc append to it without that check.
		/// </summary>
		private List<Route> routes;
		/// <summary>
		/// Overlap routes are kept apart from main routes. FindOverlapRoutes searches them, and
		/// WithHash searches them only when asked to include overlaps.
		/// </summary>
		private List<Route> overlapRoutes;
		private Simulation.Sim simulation;
		public RouteNetwork network;
		/// <summary>
		/// Lookup tables that FindRouteInactiveSignal uses. One is keyed by start signal and end
		/// button, the other by start and end signal. Only the constructor fills them through
		/// AddToRouteIndex, so routes added later by loading or on-demand generation are not
		/// indexed. A route with no end button or end signal is filed under a key whose second
		/// value is null.
		/// </summary>
		private Dictionary<KeyValuePair<RenviRen.Signal, EndButton>, List<Route>> indexedRoutes;
		private Dictionary<KeyValuePair<RenviRen.Signal, RenviRen.Signal>, List<Route>> indexedSigRoutes;

		/// <summary>
		/// Starts as RouteSet. The check methods overwrite it each time they find a problem, so
		/// after a check it holds the last error written, not the first.
		/// </summary>
		private RouteErrors routeStatus = RouteErrors.RouteSet;
		/// <summary>
		/// Requested routes waiting for their start signal's RelayDelayer, each with the flags of
		/// its request. GermanCheckLoop prepares and removes them. Because Dictionary.Add rejects a
		/// key that is already present, a route must not be queued twice.
		/// </summary>
		public Dictionary<Route, RouteSettingVariables> ToCallShuntRoutes = new Dictionary<Route, RouteSettingVariables>();

		/// <summary>
		/// Maps RouteDefault and RouteSet to RouteOK. Every other value maps to RouteError.
		/// </summary>
		internal static UIReportType GetReportType(RouteErrors type)
		{
			UIReportType result = UIReportType.None;

			if (type == RouteErrors.RouteDefault || type == RouteErrors.RouteSet)
			{
				result = UIReportType.RouteOK;
			}
			else
			{
				result = UIReportType.RouteError;
			}

			return result;
		}
		/// <summary>
		/// The setter only stores the value and raises nothing. Readers poll it, as
		/// CallRouteGermanySpecificRoute does when it builds its message.
		/// </summary>
		public RouteErrors RouteStatus
		{
			get
			{
				return this.routeStatus;
			}
			set
			{
				if (this.routeStatus != value)
				{
					this.routeStatus = value;
				}
			}
		}

		/// <summary>
		/// Raised by InformUserRouteStatus with the message already prefixed by the simulation
		/// time.
		/// </summary>
		public event RouteMessage onRouteMessage;

		public List<SuperRoute> SuperRoutes
		{
			get
			{
				return this.superRoutes;
			}
		}

		/// <summary>
		/// Watch lists that GermanCheckLoop drains on each pass. Overlaps wait in
		/// ToCallOverlapRoutes. Prepared lists wait for switches and track states.
		/// LockedTrainRoutes waits for the start signal to go to Activated. The standing lists hold
		/// routes whose signal shows proceed or is about to. Before most additions, CleanList
		/// removes entries that have the same start signal.
		/// </summary>
		public List<Route> ToCallOverlapRoutes = new List<Route>();
		public List<Route> PreparedShuntRoutes = new List<Route>();
		public List<Route> PreparedTrainRoutes = new List<Route>();
		public List<Route> PreparedOverlapRoutes = new List<Route>();
		public List<Route> LockedTrainRoutes = new List<Route>();
		public List<Route> StandingTrainRoutes = new List<Route>();
		public List<Route> StandingShuntRoutes = new List<Route>();



		/// <summary>
		/// Tracks waiting to be promoted from ShuntPrepared to Shunt, one at a time. After each
		/// release RouteLockTrackChainTimer is reset with FutureSeconds(0.2, 0.3), and no track is
		/// released again until that timer has passed.
		/// </summary>
		public List<Track> RouteLockTrackChain = new List<Track>();

		/// <summary>
		/// Order matters here. Start tracks must be known before routes are built, because
		/// ConnectFirstTrack and the cover signal links read them. Super routes can only be built
		/// once all routes exist.
		/// </summary>
		public RouteList(Sim simulation, RouteNetwork network)
		{
			#region set RouteStart on tracks and signals
			this.simulation = simulation;
			this.network = network;

			//RouteStart for tracks
			foreach (Track t in simulation.tracks)
			{
				// Each track looks for the signal next to it facing each way. A signal found this
				// way takes the track as its StartTrack.
				t.LeftSignal = GetAdjSignal(t, Direction.Left);
				t.RightSignal = GetAdjSignal(t, Direction.Right);
				if (t.LeftSignal != null)
					t.LeftSignal.StartTrack = t;
				if (t.RightSignal != null)
					t.RightSignal.StartTrack = t;
			}

			//RouteStart for true cover signals
			foreach (Signal s in simulation.signals)
			{
				// Signals not reached from any track in the loop above get their start track from
				// the network's own search.
				if (s.StartTrack == null)
					s.StartTrack = network.FindSignalStartTrack(s);

				// In a cover signal pair, each signal's first track is the other signal's start
				// track. Cascade and route status changes on the start track then refresh the tile
				// panels of the signals on that track.
				if (s.IsCoverSignal && s.CoverSignalPartner != null)
				{
					s.FirstTrack = s.CoverSignalPartner.StartTrack;
					s.CoverSignalPartner.FirstTrack = s.StartTrack;
					s.StartTrack.onCascadeChange += new OnCascadeChange(StartTrack_onCascadeChange);
					s.StartTrack.onRouteStatusChange += new OnRouteStatusChange(StartTrack_onRouteStatusChange);
				}
			}
			#endregion

			this.routes = new List<Route>();
			this.overlapRoutes = new List<Route>();
			this.indexedRoutes = new Dictionary<KeyValuePair<RenviRen.Signal, EndButton>, List<Route>>();
			this.indexedSigRoutes = new Dictionary<KeyValuePair<Signal, Signal>, List<Route>>();
			// Keyed by Route.Hash, so routes generated from different signals that come out
			// identical are kept once.
			Dictionary<string, Route> dictionary = new Dictionary<string, Route>();
			List<Route> alreadyDuplicate = new List<Route>();

			foreach (RenviRen.Signal signal in simulation.signals)
			{
				// Automatic permissive signals get neither routes nor overlap routes of their own.
				if (signal.IsAutomaticPermissive == false)
				{
					List<List<string>> routesStr = new List<List<string>>();
					// Any exception while generating or filtering routes skips this signal
					// entirely, including its overlaps, and the loop moves on to the next signal.
					try
					{
						routesStr = network.GenerateRoutesForSignalGermany(signal.Description);
						routesStr = RemoveExclusions(routesStr);
					}
					catch
					{
						continue;
					}

					foreach (List<string> str in routesStr)
					{
						// The item names are copied, so the route does not share the list that the
						// network generated.
						Route route = new Route(new List<string>(str), simulation);
						// Duplicate detection uses the Hash each route has right after
						// construction. A later route with the same hash is set aside in
						// alreadyDuplicate and is neither added nor indexed.
						if (!dictionary.ContainsKey(route.Hash))
						{
							dictionary.Add(route.Hash, route);
							this.routes.Add(route);
							this.ConnectFirstTrack(route);
							this.AddToRouteIndex(route);
						}
						else
						{
							alreadyDuplicate.Add(route);
						}
					}

					// Overlap routes are generated only for main signals. A failure here skips
					// only the rest of this signal, whose main routes were already added above.
					if (signal.isMainSignal == true)
					{
						List<List<string>> overlapRoutesStr = new List<List<string>>();
						try
						{
							overlapRoutesStr = network.GenerateOverlapRoutesForSignalGermany(signal.Description);
							overlapRoutesStr = RemoveExclusions(overlapRoutesStr);
						}
						catch
						{
							continue;
						}

						foreach (List<string> str in overlapRoutesStr)
						{
							// An overlap whose construction throws, or that holds no track, is
							// dropped without notice. Overlaps that are kept get this signal as
							// StartSignal explicitly.
							try
							{
								Route route = new Route(str, simulation);
								if (route.NumberOfTracks > 0)
								{
									route.StartSignal = signal;
									overlapRoutes.Add(route);
								}
							}
							catch
							{

							}
						}
					}
				}
			}

			this.superRoutes = new List<SuperRoute>();
			CreateSuperRoutes();

			// Removals are collected first and applied afterwards, because removing from a List
			// while foreach enumerates it throws InvalidOperationException.
			List<SuperRoute> superRouteRemoveList = new List<SuperRoute>();
			foreach (SuperRoute s in superRoutes)
			{
				if (this.CheckSuperRoute(s) == false)
				{
					superRouteRemoveList.Add(s);
				}
			}
			foreach (SuperRoute s in superRouteRemoveList)
			{
				superRoutes.Remove(s);
			}


			// Hashes of all routes and overlaps are recomputed once every list is complete.
			foreach (Route r in routes)
			{
				r.ComputeHash();
			}


			foreach (Route r in overlapRoutes)
			{
				r.ComputeHash();
			}
		}

		/// <summary>
		/// Rejects a super route when any part after the first starts at a main signal. The first
		/// part may start anywhere, and a super route with one part always passes. For parts A, B
		/// and C, a main signal at the start of B or C rejects it. Unlike IsValidSuperRouteDE, this
		/// also covers the start of the last part.
		/// </summary>
		private bool CheckSuperRoute(SuperRoute sroute)
		{
			bool result = true;

			int i = 0;
			foreach (Route r in sroute)
			{
				i++;
				if (i != 1)
				{
					if (r.StartSignal.isMainSignal == true)
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}
		#region Track Events
		/// <summary>
		/// Route status and cascade changes on a cover signal's start track both end in
		/// UpdatePanel, which refreshes whichever signals sit on either side of the track.
		/// </summary>
		void StartTrack_onRouteStatusChange(Track track)
		{
			UpdatePanel(track);
		}

		private void StartTrack_onCascadeChange(Track track, CascadeEventArgs args)
		{
			UpdatePanel(track);
		}

		private void UpdatePanel(Track track)
		{
			if (track.LeftSignal != null)
				track.LeftSignal.UpdateTilePanel();
			if (track.RightSignal != null)
				track.RightSignal.UpdateTilePanel();
		}
		#endregion

		/// <summary>
		/// Super route searches begin only at shunt signals that are not automatic permissive. Each
		/// search begins with an empty chain.
		/// </summary>
		private void CreateSuperRoutes()
		{
			foreach (RenviRen.Signal signal in simulation.signals)
			{
				if (signal.IsAutomaticPermissive == false)
				{

					if (signal.isShuntSignal)
					{
						List<Route> temp = new List<Route>();
						FindSuperRoutesForSignal(signal, temp);
					}
				}
			}
		}

		/// <summary>
		/// Depth first over chains of routes, starting at shunt signals. Every chain of two or more
		/// parts that passes IsValidSuperRouteDE is recorded. A chain goes on only from a signal that
		/// starts none of its parts yet, so a loop of routes ends the search.
		/// </summary>
		private void FindSuperRoutesForSignal(Signal s, List<Route> temp)
		{
			List<Route> ends = FindRoutes(s);
			foreach (Route end in ends)
			{
				List<Route> toTest = new List<Route>();
				toTest.AddRange(temp);
				toTest.Add(end);
				// A single route is never a super route. For example, with shunt signal A, route A
				// to B and route B to C, the first level tests nothing, and the recursive call
				// from B tests the chain [A to B, B to C].
				if (toTest.Count > 1)
				{
					SuperRoute sr = new SuperRoute(toTest);
					if (this.IsValidSuperRouteDE(sr))
					{
						this.superRoutes.Add(sr);
					}
				}
				// Recursion also stops when the end signal has no routes of its own, because
				// FindRoutes then returns an empty list.
				if (!toTest.Exists(delegate(Route r) { return r.StartSignal == end.EndSignalForRoute; }))
					FindSuperRoutesForSignal(end.EndSignalForRoute, toTest);
			}
		}

		/// <summary>
		/// The first part is not checked. Middle parts, with indices 1 up to Count minus 2, must
		/// neither start nor end at a main signal. The last part, if it has an end signal, must end
		/// at a shunt signal. With three parts, part 1 is a middle part and part 2 is the last.
		/// With two parts, only the end of part 1 is checked.
		/// </summary>
		private bool IsValidSuperRouteDE(SuperRoute sRoute)
		{
			bool result = true;
			for (int i = 1; i < sRoute.Count; ++i)
			{
				Route r = sRoute[i];
				if (i < sRoute.Count - 1)
				{
					if (r.StartSignal.isMainSignal == true)
					{
						result = false;
						break;
					}
					if (r.EndSignalForRoute != null)
					{
						if (r.EndSignalForRoute.isMainSignal == true)
						{
							result = false;
							break;
						}
					}
				}
				if (i == sRoute.Count - 1)
				{
					if (r.EndSignalForRoute != null)
					{
						if (r.EndSignalForRoute.isShuntSignal == false)
						{
							result = false;
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Keeps the generated routes that match no exclusion, in their original order.
		/// </summary>
		private List<List<string>> RemoveExclusions(List<List<string>> routesStr)
		{
			List<List<string>> result = new List<List<string>>();
			foreach (List<string> route in routesStr)
			{
				if (MatchesAnyExclusion(route) == false)
				{
					result.Add(route);
				}
			}
			return result;
		}

		private bool MatchesAnyExclusion(List<string> route)
		{
			bool result = false;
			foreach (List<string> exclusion in this.network.Exclusions)
			{
				if (MatchesExclusion(exclusion, route))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// An exclusion matches when every name in it appears somewhere in the route, in any order.
		/// For example, exclusion [a, b] matches route [x, b, a] but not [x, a]. An exclusion with
		/// no names matches every route.
		/// </summary>
		private bool MatchesExclusion(List<string> exclusion, List<string> route)
		{
			bool result = true;
			foreach (string s in exclusion)
			{
				if (!route.Contains(s))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// True when switches cannot be set, flank protection is unavailable, or any of the
		/// direction problems checked by IsRouteObstructedDirection applies.
		/// </summary>
		public static bool IsRouteObstructed(Interlocking.RouteCheck rc)
		{
			bool result = false;
			if (rc.switchesCheck == false)
			{
				result = true;
			}
			if (rc.flankingAvailable == false)
			{
				result = true;
			}
			if (IsRouteObstructedDirection(rc) == true)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// True when an opposite signal has a route, an opposite movement is cascading, or the
		/// automatic block section is wrong.
		/// </summary>
		public static bool IsRouteObstructedDirection(Interlocking.RouteCheck rc)
		{
			bool result = false;
			if (rc.oppositeSignalProblem == true)
			{
				result = true;
			}
			if (rc.oppositeMovement == true)
			{
				result = true;
			}
			if (rc.autoblocksectionProblem == true)
			{
				result = true;
			}
			if (rc.oppositeSignalProblem == true)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Replaces network with one built from the given data. Whatever the RouteNetwork
		/// constructor writes into the builder is not kept.
		/// </summary>
		private void InitNetwork(string networkData)
		{
			StringBuilder sb = new StringBuilder();
			this.network = new RouteNetwork(this.simulation, networkData, ref sb);
		}

		/// <summary>
		/// Runs during garbage collection and empties routes and superRoutes. The other lists are
		/// left as they are.
		/// </summary>
		~RouteList()
		{
			this.simulation = null;
			if (this.routes != null)
				this.routes.Clear();
			this.routes = null;
			if (this.superRoutes != null)
				this.superRoutes.Clear();
			this.superRoutes = null;
		}

		#region IEnumerable Members

		/// <summary>
		/// Only the main routes are enumerated, through RouteListEnumerator.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return new RouteListEnumerator(this.routes);
		}

		#endregion

		/// <summary>
		/// Walks at most five network elements from the track. A track element yields the track
		/// with that description, with its one-letter prefix removed. A switch element yields the
		/// switch's LinkedTrack. Any other element is stepped over. The result is null after five
		/// steps, when a switch is not found in the network, or when any exception occurs.
		/// </summary>
		public static Track GetNextTrack(Track track, Direction direction, RouteNetwork network)
		{
			Track result = null;
			try
			{

				string elementID = "T" + track.Description;
				string nextID = network.Next(elementID, direction);
				for (int i = 0; i < 5; i++)
				{
					if (network.IsTrack(nextID) == true)
					{
						result = track.simulation.TrackByDescription(nextID.Substring(1));

						break;
					}
					else if (network.IsSwitch(nextID) == true)
					{
						RouteNetworkItem ni = network.Get(nextID);
						if (ni == null)
						{
							break;
						}
						RenviRen.Infrastructure.Switch sw = ni.SimObject as Switch;
						result = sw.LinkedTrack;
						break;
					}
					else
					{
						nextID = network.Next(nextID, direction);
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Finds the signal next to the track that faces direction, looking at most five elements
		/// ahead. Elements beginning with E or X, and signals facing the other way, are passed
		/// over. Any other element ends the search with null. Exceptions also give null.
		/// </summary>
		public Signal GetAdjSignal(Track track, Direction direction)
		{
			Signal result = null;
			try
			{

				string elementID = "T" + track.Description;
				string nextID = network.Next(elementID, direction);
				if (!string.IsNullOrEmpty(nextID))
				{
					for (int i = 0, end = 5; i < end; i++)
					{
						switch (nextID.Substring(0, 1))
						{
							case "S":
								Signal sig = this.network.Get(nextID).SimObject as Signal;
								if (sig.SignalDirection == direction)
								{
									result = sig;
									// Setting i to end and continuing ends the for loop from
									// inside the switch statement, because break would only leave
									// the switch.
									i = end;
									continue;
								}
								nextID = network.Next(nextID, direction);
								break;
							case "E":
								nextID = network.Next(nextID, direction);
								break;
							case "X":
								nextID = network.Next(nextID, direction);
								break;
							default:
								i = end;
								break;
						}
					}
				}
				else
				{
					// A track with no neighbour in the network is searched from its single
					// switch's Normal leg instead, but only when it is an interior track with
					// exactly one switch. On this path a T element also ends the search.
					if (track.TrackType == Track.Type.Interior && track.switches != null && track.switches.Count == 1)
					{
						nextID = "W" + track.switches[0];
						nextID = network.SwitchNext(nextID, direction, Switch.State.Normal);
						for (int i = 0, end = 5; i < end; i++)
						{
							switch (nextID.Substring(0, 1))
							{
								case "S":
									Signal sig = this.network.Get(nextID).SimObject as Signal;
									if (sig.SignalDirection == direction)
									{
										result = sig;
										i = end;
										continue;
									}
									nextID = network.Next(nextID, direction);
									break;
								case "E":
									nextID = network.Next(nextID, direction);
									break;
								case "T":
									i = end;
									break;
								default:
									i = end;
									break;
							}
						}
					}
				}
			}
			catch
			{ }
			return result;
		}

		/// <summary>
		/// Builds a RouteCheck for route. Flags start clear, and each check that finds a problem
		/// sets its flag and writes the matching error into the simulation's RouteStatus. The call
		/// also sets route.NeedsToBeep and may set route.AutomaticBlockSection.
		/// </summary>
		public static Interlocking.RouteCheck CheckRoute(Sim simulation, Route route)
		{
			Interlocking.RouteCheck result = new Interlocking.RouteCheck();
			result.lockedSwitches = new List<string>();

			result.switchesCheck = true;
			// The start signal counts as active when its aspect is Activated, TurnedUpActivated or
			// TurnedDownActivated.
			result.startSignalActive = route.StartSignal.SignalAspect == Signal.VisualAspect.Activated || route.StartSignal.SignalAspect == Signal.VisualAspect.TurnedUpActivated || route.StartSignal.SignalAspect == Signal.VisualAspect.TurnedDownActivated;
			result.flankingAvailable = true;
			result.autoblocksectionProblem = false;
			result.oppositeSignalProblem = false;
			result.cooperationProblem = false;
			result.stopthruProblem = false;
			result.glockOrBridgeProblem = false;
			result.isOccupied = false;
			result.partOfRouteInUse = false;

			// Stays true unless the switch scan below finds a switch that is out of position but
			// still free to throw.
			route.NeedsToBeep = true;
			// The block section checks look only at the last item, and only when it is a track. A
			// route whose start signal faces left uses that track's left section. Any other route
			// uses the right section.
			if (route.ItemsArray.Count > 0)
			{
				if (route.ItemsArray[route.ItemsArray.Count - 1].AsObject is Track)
				{
					Track t = route.ItemsArray[route.ItemsArray.Count - 1].AsTrack;
					if (route.StartSignal.SignalDirection == Direction.Left)
					{
						if (t.sectionLeft != null)
						{
							route.AutomaticBlockSection = t.sectionLeft;
							if (route.AutomaticBlockSection.IsVCVLSection == true && route.AutomaticBlockSection.DirectionFlag != Direction.Neutral)
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}
							if (route.AutomaticBlockSection.IsSpurActive == true)
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}
							// For a left route the section's direction must be Left or Neutral.
							// Any other direction is a problem.
							if (t.sectionLeft.DirectionFlag == Direction.Left || t.sectionLeft.DirectionFlag == Direction.Neutral)
							{
								result.autoblocksectionProblem = result.autoblocksectionProblem;
							}
							else
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}
							// A Master section whose VisualDirection points against the route is a
							// problem as well.
							if (t.sectionLeft.SectionType == Section.Type.Master && t.sectionLeft.VisualDirection == Direction.Right)
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}
						}
					}
					else
					{
						if (t.sectionRight != null)
						{
							route.AutomaticBlockSection = t.sectionRight;
							if (route.AutomaticBlockSection.IsVCVLSection == true && route.AutomaticBlockSection.DirectionFlag != Direction.Neutral)
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}
							if (route.AutomaticBlockSection.IsSpurActive == true)
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}

							if (route.AutomaticBlockSection.DirectionFlag == Direction.Right || t.sectionRight.DirectionFlag == Direction.Neutral)
							{
								result.autoblocksectionProblem = result.autoblocksectionProblem;
							}
							else
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}
							if (t.sectionRight.SectionType == Section.Type.Master && t.sectionRight.VisualDirection == Direction.Left)
							{
								result.autoblocksectionProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
							}
						}
						else
						{
							result.autoblocksectionProblem = false;
						}
					}

				}


				// When the last track has a stack for the route's direction that restricts
				// incoming routes, route setting must be allowed on that stack. Otherwise the
				// check reports a cooperation problem.
				if (route.ItemsArray[route.ItemsArray.Count - 1].AsObject is Track)
				{
					Track t = route.ItemsArray[route.ItemsArray.Count - 1].AsTrack;
					if (t.HasStack == true)
					{
						if (t.Stack(route.StartSignal.SignalDirection).RestrictIncoming == true)
						{
							if (t.Stack(route.StartSignal.SignalDirection).RouteSettingAllowed == true)
							{
								result.cooperationProblem = false;
							}
							else
							{
								result.cooperationProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteCooperationProblem;
							}
						}
						else
						{
							result.cooperationProblem = false;
						}
					}
					else
					{
						result.cooperationProblem = false;
					}
				}
				// On a Passive section whose neighbour on the route's side reports IsWrongLine,
				// the block section flag is cleared again. This overrides the results of the
				// checks above.
				if (route.ItemsArray[route.ItemsArray.Count - 1].AsObject is Track)
				{
					Track t = route.ItemsArray[route.ItemsArray.Count - 1].AsTrack;
					if (t.Section((route.StartSignal.SignalDirection == Direction.Left ? RenviRen.Vehicles.Direction.Left : RenviRen.Vehicles.Direction.Right)) != null)
					{
						Section section = t.Section((route.StartSignal.SignalDirection == Direction.Left ? RenviRen.Vehicles.Direction.Left : RenviRen.Vehicles.Direction.Right));
						if (section.SectionType == Section.Type.Passive)
						{
							if (route.StartSignal.SignalDirection == Direction.Left ? section.Left.IsWrongLine : section.Right.IsWrongLine)
							{
								result.autoblocksectionProblem = false;
							}
						}
					}
				}

			}

			// An occupied automatic block section counts as occupation of the route.
			if (route.AutomaticBlockSection != null)
			{
				if (route.AutomaticBlockSection.IsSectionOccupied)
				{
					result.isOccupied = true;
				}
			}

			// A track cascading against the start signal's direction stops the scan with an
			// opposite movement. If the start signal is turned down, such a track counts only when
			// its route's start signal is enabled for proceed.
			for (int i = 0; i < route.Items.Length; i++)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Track)
				{
					if (ri.AsTrack.CascadeDirection == route.StartSignal.SignalDirection || ri.AsTrack.CascadeDirection == Direction.Neutral)
					{
						result.oppositeMovement = false;
					}
					else
					{
						if (route.StartSignal.TurnedDown == true)
						{
							if (ri.AsTrack.route == null || ri.AsTrack.route.StartSignal.EnabledForProceed == false)
							{
							}
							else
							{
								result.oppositeMovement = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteOppositeSignalIsProceed;
								break;
							}
						}
						else
						{
							result.oppositeMovement = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteOppositeRouteSet;
							break;
						}
					}
				}
			}

			for (int i = 0; i < route.Items.Length; i++)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Track)
				{
					Track eitherTrack = ri.AsTrack;
					if (eitherTrack.Occupied)
					{
						result.isOccupied = true;
					}
					// When a route ends at a via, any of its tracks that is already cascading
					// marks part of the route as in use.
					if (route.EndsAtVia && eitherTrack.CascadeDirection != Direction.Neutral)
					{
						result.partOfRouteInUse = true;
						simulation.routeList.RouteStatus = RouteErrors.PartOfRouteInUse;
					}
					// dOpp is the vehicle direction opposite to the start signal. A left signal
					// gives Right, and any other direction gives Left.
					Direction d = route.StartSignal.SignalDirection;
					RenviRen.Vehicles.Direction dOpp = RenviRen.Vehicles.Direction.Left;
					if (d == Direction.Left)
						dOpp = RenviRen.Vehicles.Direction.Right;
					Signal oppSignal = eitherTrack.Signal(dOpp);
					if (oppSignal != null)
					{
						if (oppSignal.AttachedRoute != null)
						{
							if (result.oppositeSignalProblem == false)
							{
								result.oppositeSignalProblem = true;
								simulation.routeList.RouteStatus = RouteErrors.RouteOppositeRouteSet;
							}
						}
					}



					// Only protection entries that are neither Wish nor LiberalWish are binding. A
					// binding item that is locked in a state other than the required one fails.
					// Otherwise, a coupled switch that is locked with a different commanded state
					// also fails.
					if (ri.Protection != null)
					{
						for (int k = 0; k < ri.Protection.Count; k++)
						{
							if (!ri.Protection[k].Wish && !ri.Protection[k].LiberalWish)
							{
								if (!ri.Protection[k].Item.Locked || (ri.Protection[k].Item.Locked && ri.Protection[k].RequiredState == ri.Protection[k].Item.CommandedState))
								{
									if (ri.Protection[k].Item.CoupledWith != null)
									{
										RenviRen.Infrastructure.Switch coupled = ri.Protection[k].Item.CoupledWith;
										if (coupled.Locked)
										{
											if (!coupled.Locked ||
												(ri.Protection[k].RequiredState != coupled.CommandedState))
											{
												result.flankingAvailable = false;
												simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowFlank;
											}
										}
									}
								}
								else
								{
									result.flankingAvailable = false;
									simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowFlank;
								}
							}

						}
					}

					// A track with stop/thru buttons for the route's direction needs one of its
					// two buttons lit. A multiple stop/thru set must hold no None value.
					if (route.StartSignal.SignalDirection == Direction.Left)
					{
						if (eitherTrack.HasStopThruLeft && eitherTrack.StopButtonLeft.Lit == false && eitherTrack.ThruButtonLeft.Lit == false && result.stopthruProblem == false)
						{
							result.stopthruProblem = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteStopThroughProblem;
						}
						if(eitherTrack.HasMultipleStopThruLeft && eitherTrack.MultipleStopThruLeft.AsList().Contains(RenviRen.UI.Buttons.StopThruValue.None))
						{
							result.stopthruProblem = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteStopThroughProblem;
						}
					}
					else
					{
						if (eitherTrack.HasStopThruRight && eitherTrack.StopButtonRight.Lit == false && eitherTrack.ThruButtonRight.Lit == false && result.stopthruProblem == false)
						{
							result.stopthruProblem = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteStopThroughProblem;
						}
						if (eitherTrack.HasMultipleStopThruRight && eitherTrack.MultipleStopThruRight.AsList().Contains(RenviRen.UI.Buttons.StopThruValue.None))
						{
							result.stopthruProblem = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteStopThroughProblem;
						}
					}
					if (eitherTrack.HasSpurLeft)
					{
						if (eitherTrack.SpurLeft.ConnectedSection.IsSpurActive == true)
						{
							result.autoblocksectionProblem = true;
						}
					}
				}
				// A switch already commanded to the required state passes. Otherwise it passes
				// only when it is not locked, and in that case NeedsToBeep is cleared. In both
				// cases a locked coupled switch in a different state fails, and its description is
				// listed only when the switch itself is locked.
				if (ri.AsObject is Switch)
				{
					Switch eitherTrack = ri.AsSwitch;
					if (eitherTrack.CommandedState == ri.RequiredState)
					{
						result.switchesCheck = result.switchesCheck;

						if (eitherTrack.CoupledWith != null)
						{
							if (eitherTrack.CoupledWith.CommandedState != ri.RequiredState)
							{
								if (eitherTrack.CoupledWith.Locked == true)
								{
									result.switchesCheck = false;
									simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowFlank;
								}

							}
						}
					}
					else
					{
						if (eitherTrack.Locked == false)
						{
							route.NeedsToBeep = false;
							result.switchesCheck = result.switchesCheck;

							if (eitherTrack.CoupledWith != null)
							{
								if (eitherTrack.CoupledWith.CommandedState != ri.RequiredState)
								{
									if (eitherTrack.CoupledWith.Locked == true)
									{
										result.switchesCheck = false;
										simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowFlank;
									}

								}
							}
						}
						else
						{
							result.switchesCheck = false;
							result.lockedSwitches.Add(eitherTrack.Description);
							simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowSwitchInRoute;
						}
					}
					// A flank switch fails the route when this switch's position calls for it, it
					// is commanded elsewhere, it is locked, and it is marked MustBeLockedForRoute.
					foreach (RenviRen.Infrastructure.FlankProtection fp in eitherTrack.SwitchFlanks)
					{
						if (fp.ThisPosition == ri.RequiredState && fp.FlankSwitch.CommandedState != fp.RequiredPosition && fp.FlankSwitch.Locked == true && fp.MustBeLockedForRoute == true)
						{
							result.switchesCheck = false;
							simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowFlank;
						}
					}
				}
			}
			for (int i = 0; i < route.Items.Length; i++)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Track)
				{
					Track t = ri.AsTrack;
					// The break leaves only the loop over switch locks, so the tracks that follow
					// are still scanned.
					foreach (GLock GL in t.SwitchLocks)
					{
						if (GL.IsLockedForRoute == true)
						{
							result.glockOrBridgeProblem = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteSwitchLockProblem;
							break;
						}
					}
				}
			}
			// Here the break leaves the track loop, so the first bridge locked for a route ends
			// the scan.
			for (int i = 0; i < route.Items.Length; i++)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Track)
				{
					Track t = ri.AsTrack;
					if (t.Bridge != null)
					{
						if (t.Bridge.IsLockedForRoute == true)
						{
							result.glockOrBridgeProblem = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteBridgeLockProblem;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Passes only when the start signal is active and the switch, opposite movement, flank,
		/// block, cooperation, stop/thru and occupancy checks are all clear. The opposite signal,
		/// lock, bridge and route-in-use flags are not considered.
		/// </summary>
		public static bool CheckAutoRoute(Sim simulation, Route route)
		{
			bool result = true;
			Interlocking.RouteCheck rc = CheckRoute(simulation, route);
			if (rc.switchesCheck == false)
			{
				result = false;
			}
			if (rc.startSignalActive == false)
			{
				result = false;
			}
			if (rc.oppositeMovement == true)
			{
				result = false;
			}
			if (rc.flankingAvailable == false)
			{
				result = false;
			}
			if (rc.autoblocksectionProblem == true)
			{
				result = false;
			}
			if (rc.cooperationProblem == true)
			{
				result = false;
			}
			if (rc.stopthruProblem == true)
			{
				result = false;
			}
			if (rc.isOccupied == true)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Keeps routes whose start signal IsActivated and that pass StandardCheckForAccessibility.
		/// Each route appears at most once, in input order.
		/// </summary>
		public IList<Route> CheckRoutesForAccessibility(IList<Route> routes)
		{
			List<Route> result = new List<Route>();
			Interlocking.RouteCheck rc;
			foreach (Route rut in routes)
			{
				if (rut.StartSignal.IsActivated)
				{
					if (StandardCheckForAccessibility(simulation, rut,out rc))
					{
						if (result.Contains(rut) == false)
						{
							result.Add(rut);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same as StandardCheck except that the start signal does not need to be active.
		/// FindRouteInactiveSignal uses it to look for settable routes from a signal that is not
		/// yet active.
		/// </summary>
		private bool StandardCheckIgnoreSignal(Sim simulation, Route route, out Interlocking.RouteCheck rc)
		{
			bool result = false;
			rc = CheckRoute(simulation, route);
			if (rc.switchesCheck == true && rc.oppositeMovement == false && rc.flankingAvailable == true && rc.autoblocksectionProblem == false && rc.oppositeSignalProblem == false && rc.cooperationProblem == false && rc.stopthruProblem == false && rc.glockOrBridgeProblem == false && rc.partOfRouteInUse == false)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Requires every problem flag clear and the start signal active. Occupancy is not among
		/// the conditions, so an occupied route can pass.
		/// </summary>
		private bool StandardCheck(Sim simulation, Route route, out Interlocking.RouteCheck rc)
		{
			bool result = false;
			rc = CheckRoute(simulation, route);
			if (rc.switchesCheck == true && rc.startSignalActive == true && rc.oppositeMovement == false && rc.flankingAvailable == true && rc.autoblocksectionProblem == false &&
				rc.oppositeSignalProblem == false && rc.cooperationProblem == false && rc.stopthruProblem == false && rc.glockOrBridgeProblem == false && rc.partOfRouteInUse == false)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Like StandardCheck, but stop/thru problems are ignored.
		/// </summary>
		private bool StandardCheckForAccessibility(Sim simulation, Route route, out Interlocking.RouteCheck rc)
		{
			bool result = false;
			rc = CheckRoute(simulation, route);
			if (rc.switchesCheck == true && rc.startSignalActive == true && rc.oppositeMovement == false && rc.flankingAvailable == true && rc.autoblocksectionProblem == false && rc.oppositeSignalProblem == false &&
				rc.cooperationProblem == false && rc.glockOrBridgeProblem == false && rc.partOfRouteInUse == false)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Generates routes only for a signal that has none in routes yet. After each generated
		/// route, a coupled-through signal past its end button gets its own routes in the same way,
		/// depth first. Routes generated here are not added to the route index.
		/// </summary>
		private void GenerateOnDemandRoutes(Signal startSignal)
		{
			Route r = this.FindRoute(startSignal);
			if (r == null)
			{
				List<List<string>> routesStr = this.network.GenerateRoutesForSignal(startSignal.Description);
				List<Route> l = new List<Route>();
				foreach (List<string> str in routesStr)
				{
					Route route = new Route(str, simulation);
					route.CalculatePriority(startSignal.SignalDirection);
					l.Add(route);

					this.ConnectFirstTrack(route);

					Signal nsbcs = NextStartButtonCoupledThrough(route.EndButtonForRoute,
																 route.StartSignal.SignalDirection);

					if (nsbcs != null)
					{
						this.GenerateOnDemandRoutes(nsbcs);
					}
				}
				// Sorting ascending with RouteSorter and then reversing appends the routes in
				// descending priority.
				l.Sort(new Comparison<Route>(RouteList.RouteSorter));
				l.Reverse();

				foreach (Route route in l)
				{
					this.routes.Add(route);
				}
			}
		}

		/// <summary>
		/// Orders by ascending Priority. SortRoute further down orders descending.
		/// </summary>
		internal static int RouteSorter(Route A, Route B)
		{
			return A.Priority.CompareTo(B.Priority);
		}

		/// <summary>
		/// Looks one network element past the end button in dir. Returns the signal there only if
		/// it faces dir and AllowCoupledThrough is set, and null otherwise.
		/// </summary>
		private Signal NextStartButtonCoupledThrough(EndButton eb, Direction dir)
		{
			Signal s = null;

			string nameFriendly = "E" + eb.FriendlyName;
			if (this.network.Exists(nameFriendly))
			{
				RouteNetworkItem rni = this.network.Get(nameFriendly);
				string nextName = string.Empty;
				nextName = network.Next(nameFriendly, dir);
				if (nextName != string.Empty)
				{
					if (network.IsSignal(nextName) == true)
					{
						Signal next = simulation.SignalByName(nextName.Substring(1));
						if (next != null && next.SignalDirection == dir)
						{
							if (next.AllowCoupledThrough == true)
							{
								s = next;
							}
						}
					}
				}
			}
			return s;
		}

		private EndButton EndButtonAtSignal(Signal s)
		{
			EndButton result = null;

			string name = "S" + s.Description;
			if (this.network.Exists(name))
			{
				// The end button is the element one step from the signal against its own
				// direction. It is looked up by that element's name with the one-letter prefix
				// removed.
				string nextName = this.network.Next(name, Consist.Opposite(s.SignalDirection));
				result = this.simulation.EndButtonByName(nextName.Substring(1));
			}
			return result;
		}

		/// <summary>
		/// Does nothing when no handler is attached. Otherwise the message goes out behind the
		/// simulation time in square brackets.
		/// </summary>
		public void InformUserRouteStatus(string message, UIReportType type)
		{
			if (onRouteMessage != null)
				onRouteMessage("[" + DateHelper.FormatTimeLong(simulation.timer.Now) + "]: " + message, type);
		}


		/// <summary>
		/// A null string loads nothing. With XmlResolver set to null, the parser does not resolve
		/// external entities or DTDs.
		/// </summary>
		public void LoadSuperRoutes(string superRouteList)
		{
			if (superRouteList != null)
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(superRouteList);
				this.loadSuperFromXmlDoc(doc);
			}
		}

		/// <summary>
		/// Each SuperRoute element gives a description and has one child per part, with StartSignal
		/// and an EndSignal that holds an end button friendly name. Each part is matched by a
		/// linear scan over routes, and a part that matches nothing is added as null. A missing
		/// attribute throws. Loaded super routes are appended to any that already exist.
		/// </summary>
		private void loadSuperFromXmlDoc(XmlDocument doc)
		{
			XmlNodeList on = doc.GetElementsByTagName("SuperRoute");

			foreach (XmlNode superRoutes in on)
			{
				SuperRoute route = new SuperRoute(superRoutes.Attributes["description"].Value);
				XmlNodeList xnl = superRoutes.ChildNodes;
				foreach (XmlNode singleRoute in xnl)
				{
					XmlElement eachEle = singleRoute as XmlElement;
					string startSignal = "";
					string endEndButton = "";
					if (eachEle.HasAttribute("StartSignal"))
					{
						startSignal = singleRoute.Attributes["StartSignal"].Value.Trim();
					}

					else
						throw new Exception("SuperRoute attribute 'StartSignal' not found! Value should be the signal description.");

					if (eachEle.HasAttribute("EndSignal"))
					{
						endEndButton = singleRoute.Attributes["EndSignal"].Value.Trim();
					}
					else
						throw new Exception("SuperRoute attribute 'EndSignal' not found! Value should be the end button friendlyname (description).");

					Route existing = null;
					foreach (Route r in this)
					{
						if (r.EndButtonForRoute != null && r.EndButtonForRoute.FriendlyName == endEndButton)
						{
							if (r.StartSignal.Description == startSignal)
							{
								existing = r;
								break;
							}
						}
					}

					route.Add(existing);
				}
				this.superRoutes.Add(route);
			}
		}

		/// <summary>
		/// A null stream loads nothing. The reader and the document both have resolvers disabled.
		/// </summary>
		public void LoadRoutes(Stream routeData)
		{
			if (routeData != null)
			{
				XmlTextReader reader = new XmlTextReader(routeData);
				reader.XmlResolver = null;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(reader);
				this.loadFromXmlDoc(doc);
			}
		}

		/// <summary>
		/// Returns a copy, so changing the array does not change the list.
		/// </summary>
		public Route[] AsArray()
		{
			return this.routes.ToArray();
		}

		public void LoadRouteFile(string Filename)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(Filename);

			this.loadFromXmlDoc(doc);
		}

		/// <summary>
		/// Builds one Route per Route element and appends it without a duplicate check. MD5,
		/// StartSignalNumber and Fleetable must be present. EndSignalNumber, ChainedTo and Auto are
		/// optional. Fleetable and Auto are true only for the exact text True.
		/// </summary>
		private void loadFromXmlDoc(XmlDocument doc)
		{
			XmlNodeList nl = doc.GetElementsByTagName("Route");
			StringBuilder builder = new StringBuilder();


			foreach (XmlNode node in nl)
			{
				XmlElement ele = node as XmlElement;
				Route route = new Route();
				route.Simulation = this.simulation;
				string hash = node.Attributes["MD5"].Value;
				route.Hash = hash;
				route.StartSignal = this.simulation.SignalByName(node.Attributes["StartSignalNumber"].Value.Trim());

				if (ele.HasAttribute("EndSignalNumber"))
				{
					string endEndButton = node.Attributes["EndSignalNumber"].Value.Trim();
					route.EndButtonForRoute = this.simulation.EndButtonByName(endEndButton);
				}

				if (node.Attributes["Fleetable"].Value == "True")
				{
					route.Fleetable = true;
				}
				else
				{
					route.Fleetable = false;
				}

				if (ele.HasAttribute("ChainedTo"))
				{
					route.ChainedName = node.Attributes["ChainedTo"].Value;
				}
				if (ele.HasAttribute("Auto"))
				{
					if (node.Attributes["Auto"].Value == "True")
						route.Auto = true;
				}

				XmlNodeList xnl = node.ChildNodes;
				foreach (XmlNode singleNode in xnl)
				{
					// Each child's Type chooses its kind. A Switch child's Position is read as an
					// integer and cast to Switch.State.
					if (singleNode.Attributes["Type"].Value == "Switch")
					{
						string swName = singleNode.InnerText.Trim();
						Switch sw = this.simulation.SwitchByName(swName);

						route.AddSwitch(sw, (Switch.State)Convert.ToInt32(singleNode.Attributes["Position"].Value));
					}
					if (singleNode.Attributes["Type"].Value == "Track")
					{
						// The builder is emptied before each flank hash is read into it.
						builder.Length = 0;
						XmlElement eitherEle = singleNode as XmlElement;
						// A track with a Flank attribute is given the flank of that track whose
						// Hash matches. If none matches it is added with null.
						if ((eitherEle.HasAttribute("Flank")))
						{


							builder.Append(singleNode.Attributes["Flank"].Value);
							Track t = this.simulation.TrackByDescription(singleNode.InnerText);
							List<Flank> fs = this.simulation.flankList.FlanksOfTrack(t);
							Flank fe = null;
							foreach (Flank f in fs)
							{
								if (f.Hash == builder.ToString())
								{
									fe = f;
									break;
								}
							}
							route.AddTrack(t, fe);
						}
						else
						{
							Track t = this.simulation.TrackByDescription(singleNode.InnerText);
							route.AddTrack(t);
						}
					}
				}
				this.routes.Add(route);
				// Routes flagged Auto are also registered with the simulation's AutoRoutes.
				if (route.Auto)
				{
					this.simulation.AutoRoutes.Add(route);
				}
				this.ConnectFirstTrack(route);
			}
			// ChainedTo is resolved in a second pass, after every route exists, so a route may
			// chain to one that appears later in the document. A hash that matches nothing leaves
			// ChainedTo null.
			foreach (Route r in this.routes)
			{
				if (r.ChainedName != null)
				{
					Route otherRoute = this.RouteWithHash(r.ChainedName);
					r.ChainedTo = otherRoute;
				}
			}
		}

		/// <summary>
		/// Sets the start signal's FirstTrack to the route's first track item. Cover signals are
		/// skipped, because the constructor gives them their partner's start track. Each call
		/// overwrites the value, so the last route connected for a signal wins.
		/// </summary>
		private void ConnectFirstTrack(Route route)
		{
			for (int i = 0; i < route.Items.Length; ++i)
			{
				if (route.Items[i].AsObject is Track)
				{
					if (route.StartSignal.IsCoverSignal)
					{
						break;
					}
					route.StartSignal.FirstTrack = route.Items[i].AsTrack;
					return;
				}
			}
		}

		/// <summary>
		/// Linear search of the main routes only. Returns the first route with that hash, or null.
		/// </summary>
		private Route RouteWithHash(string hash)
		{
			int i = 0;
			Route result = null;
			for (; i < this.routes.Count; i += 1)
			{
				if (this.routes[i].Hash == hash)
				{
					result = this.routes[i];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// With incOverlap, each route's attached OverlapRoute is compared before the route itself,
		/// and overlapRoutes is searched only when nothing has matched. Without it, only main route
		/// hashes count.
		/// </summary>
		internal Route WithHash(string hash, bool incOverlap)
		{
			Route r = null;
			foreach (Route o in this.routes)
			{
				if (incOverlap && o.OverlapRoute != null && hash == o.OverlapRoute.Hash)
				{
					r = o.OverlapRoute;
					break;
				}
				if (o.Hash == hash)
				{
					r = o;
					break;
				}
			}

			if (incOverlap && r == null)
			{
				foreach (Route o in this.overlapRoutes)
				{
					if (o.Hash == hash)
					{
						r = o;
						break;
					}
				}
			}

			return r;
		}

		/// <summary>
		/// Everything is written by route hash or track description, so Load can only restore state
		/// onto routes that rebuild with the same hashes.
		/// </summary>
		internal void Save(SimLoadSave saveObj)
		{
			// Save routes..
			foreach (Route r in routes)
			{
				saveObj.routeCompleteData.Add(r.Save());
			}
			// The timer is saved so that track releases keep their spacing across a save and load.
			saveObj.coreSimData.routeLockTrackChainTimer = this.RouteLockTrackChainTimer;
			saveObj.coreSimData.routeWatchLists = new SerializableDictionary<string, List<string>>();
			SaveWatchList("ToCallOverlapRoutes", ToCallOverlapRoutes, saveObj);
			SaveWatchList("PreparedShuntRoutes", PreparedShuntRoutes, saveObj);
			SaveWatchList("PreparedTrainRoutes", PreparedTrainRoutes, saveObj);
			SaveWatchList("PreparedOverlapRoutes", PreparedOverlapRoutes, saveObj);
			SaveWatchList("LockedTrainRoutes", LockedTrainRoutes, saveObj);
			SaveWatchList("StandingTrainRoutes", StandingTrainRoutes, saveObj);
			SaveWatchList("StandingShuntRoutes", StandingShuntRoutes, saveObj);
			saveObj.coreSimData.routeLockTrackChain = new List<string>();
			foreach (Track t in RouteLockTrackChain)
			{
				saveObj.coreSimData.routeLockTrackChain.Add(t.Description);
			}
			saveObj.coreSimData.toCallShuntRoutes = new SerializableDictionary<string, RouteSettingVariables>();
			foreach (KeyValuePair<Route, RouteSettingVariables> kvp in this.ToCallShuntRoutes)
			{
				saveObj.coreSimData.toCallShuntRoutes.Add(kvp.Key.Hash, kvp.Value);
			}
		}

		/// <summary>
		/// Overwrites any earlier entry stored under the same identifier.
		/// </summary>
		void SaveWatchList(string identifier, List<Route> watchList, SimLoadSave saveObj)
		{
			List<string> tempList = new List<string>();
			foreach (Route r in watchList)
			{
				tempList.Add(r.Hash);
			}
			saveObj.coreSimData.routeWatchLists[identifier] = tempList;
		}
		/// <summary>
		/// Route data is restored before the watch lists. Each saved entry is applied to the route
		/// already in routes with the same hash, and entries with unknown hashes are skipped.
		/// </summary>
		internal void Load(SimLoadSave saveObj)
		{
			foreach (SimLoadSave.RouteCompleteData routeData in saveObj.routeCompleteData)
			{
				Route route = this.routes.Find(r => r.Hash == routeData.hash);
				if (route != null)
				{
					route.Load(routeData, this.simulation);
					// An active route gets its occupation delegates connected again. An inactive
					// route gets them only when some signal holds it as AttachedRoute, and that
					// signal also takes the route's overlap.
					if (route.Active)
					{
						Interlocking.ConnectOccupationDelegates(route, this.simulation);
					}
					else
					{
						Signal s = this.simulation.signals.Find(sg => sg.AttachedRoute == route);
						if (s != null)
						{
							Interlocking.ConnectOccupationDelegates(route, this.simulation);
							s.OverlapRoute = route.OverlapRoute;

						}
					}
				}
			}

			this.RouteLockTrackChainTimer = saveObj.coreSimData.routeLockTrackChainTimer;
			LoadWatchList("ToCallOverlapRoutes", ToCallOverlapRoutes, saveObj);
			LoadWatchList("PreparedShuntRoutes", PreparedShuntRoutes, saveObj);
			LoadWatchList("PreparedTrainRoutes", PreparedTrainRoutes, saveObj);
			LoadWatchList("PreparedOverlapRoutes", PreparedOverlapRoutes, saveObj);
			LoadWatchList("LockedTrainRoutes", LockedTrainRoutes, saveObj);
			LoadWatchList("StandingTrainRoutes", StandingTrainRoutes, saveObj);
			LoadWatchList("StandingShuntRoutes", StandingShuntRoutes, saveObj);
			foreach (string s in saveObj.coreSimData.routeLockTrackChain)
			{
				this.RouteLockTrackChain.Add(simulation.TrackByDescription(s));
			}
			// A hash that no longer exists is skipped, as a null key would throw.
			foreach (KeyValuePair<string, RouteSettingVariables> s in saveObj.coreSimData.toCallShuntRoutes )
			{
				Route r = RouteWithHash(s.Key);
				if (r != null)
				{
					ToCallShuntRoutes.Add(r, s.Value);
				}
			}
		}
		/// <summary>
		/// The list is cleared first, so a save without this identifier leaves it empty.
		/// </summary>
		void LoadWatchList(string identifier, List<Route> watchList, SimLoadSave saveObj)
		{
			watchList.Clear();
			if (saveObj.coreSimData.routeWatchLists.ContainsKey(identifier))
			{
				foreach (string s in saveObj.coreSimData.routeWatchLists[identifier])
				{
					// A hash not found among routes is looked up among the overlaps of routes. If
					// it is still not found, it is skipped.
					Route r = this.RouteWithHash(s);
					if (r == null)
					{
						foreach (Route rov in this.routes)
						{
							if (rov.OverlapRoute != null)
							{
								if (rov.OverlapRoute.Hash == s)
								{
									r = rov.OverlapRoute;
									break;
								}
							}
						}
					}
					if (r != null)
					{
						watchList.Add(r);
					}
				}
			}
		}

		/// <summary>
		/// Returns one line for each route whose data RouteDataErroneous flags, naming the route
		/// hash and the switch it reported. The result is empty when no route is flagged.
		/// </summary>
		public string CheckRouteData()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Route r in this.routes)
			{
				RenviRen.Infrastructure.Switch problemSwitch = null;
				if (r.RouteDataErroneous(ref problemSwitch))
				{
					sb.AppendLine(string.Format("Route: {0} Switch: {1}", r.Hash, problemSwitch.Description));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns the first route in list order that starts at the signal, or null.
		/// </summary>
		internal Route WithStartSignal(Signal s)
		{
			Route r = null;
			foreach (Route tr in this.routes)
			{
				if (tr.StartSignal == s)
				{
					r = tr;
					break;
				}
			}
			return r;
		}

		/// <summary>
		/// For each route with an end button, finds the first track beyond that button in
		/// direction. Routes without a button, and names that resolve to no track, are skipped.
		/// </summary>
		internal List<Track> GetEndButtonTracks(List<Route> routes, Direction direction)
		{
			List<Track> result = new List<Track>();
			foreach (Route r in routes)
			{
				if (r.EndButtonForRoute != null)
				{
					string trackName = this.network.FindFirstTrack("E" + r.EndButtonForRoute.FriendlyName, direction);
					if (!string.IsNullOrEmpty(trackName))
					{

						Track t = simulation.TrackByDescription(trackName);
						if (t != null)
						{
							result.Add(t);
						}
					}
				}
			}
			return result;
		}

		internal DateTime RouteLockTrackChainTimer
		{
			get;
			set;
		}

		/// <summary>
		/// One pass of the periodic update, in a fixed order. Distant signals are pointed at their
		/// next main signal, signal timers and cover signals are serviced, stale preparation marks
		/// are cleared, flank requests move switches, the trailed-switch alarm is updated,
		/// RouteLockTrackChain may release a track, and then each watch list is advanced. Most list
		/// stages move at most one route per pass.
		/// </summary>
		public void GermanCheckLoop(Simulation.Sim simulation)
		{
			foreach (DistantSignal ds in simulation.distantSignals)
			{
				if (ds.IsFixed == false)
				{
					int distance = 0;
					bool haveSwitches = false;
					bool foundSignalAtStop = false;

					Track start = ds.AssociatedTrack;
					// A distant signal is linked only while its track carries a train route
					// cascading its way. Otherwise any existing link is dropped.
					if (start.CascadeDirection == ds.Direction && start.RouteStatus == Track.RouteState.Train)
					{
						Signal s = FindNextSignal(simulation.network, start.Description, ds.Direction, simulation,out distance, out haveSwitches, out foundSignalAtStop);
						if (s != null)
						{
							Route r = start.route;
							bool trainRouteHasArrived = false;

							// From the distant signal's own track to the end of the route, every
							// track must still be Train and cascade in the route's direction. No
							// shunt signal at stop facing the route may lie on the way. Otherwise
							// the link is dropped.
							foreach (RouteItem ri in r.Items)
							{
								if (ri.AsTrack == start)
								{
									trainRouteHasArrived = true;
								}
								if (trainRouteHasArrived)
								{
									if (ri.AsSignal != null)
									{
										Signal routeSig = ri.AsSignal;
										if (routeSig.SignalDirection == r.StartSignal.SignalDirection)
										{
											if (routeSig.IsStop)
											{
												if (routeSig.isShuntSignal)
												{
													s = null;
													break;
												}
											}
										}
									}
									if (ri.AsTrack != null)
									{
										
										if (ri.AsTrack.RouteStatus != Track.RouteState.Train)
										{
											s = null;
											break;
										}
										if (ri.AsTrack.CascadeDirection != r.StartSignal.SignalDirection)
										{
											s = null;
											break;
										}
									
									}

								}
							}
						}


						// The link is rebuilt only when the target signal changes. The old one is
						// unsubscribed first, then the new signal and its distance are stored,
						// subscribed and updated.
						if (s != null && ds.NextMainSignal != s)
						{

							if (ds.NextMainSignal != null)
							{
								ds.Unsubscribe();
								ds.NextMainSignal = null;
							}
							ds.NextMainSignal = s;
							ds.DistanceToNextSignal = distance;
							ds.Subscribe();
							ds.Update();
						}
						if (s == null)
						{
							if (ds.NextMainSignal != null)
							{
								ds.Unsubscribe();
								ds.NextMainSignal = null;
								ds.Update();
							}
						}
					}
					else
					{
						if (ds.NextMainSignal != null)
						{
							ds.Unsubscribe();
							ds.NextMainSignal = null;
							ds.Update();
						}
					}
				}
			}

			foreach (RenviRen.Signal s in simulation.signals)
			{
				// An automatic permissive signal leaves its subsidiary aspect once its start track
				// is clear. Any other signal leaves it when SubsidiaryActivatedTimer has passed.
				if (s.SubsidiaryActivated)
				{
					if (s.IsAutomaticPermissive)
					{
						if (s.StartTrack.Occupied == false)
						{
							s.SubsidiaryActivated = false;
							s.SignalAspect = Signal.VisualAspect.Normal;
						}
					}
					else
					{
						if (s.SubsidiaryActivatedTimer < simulation.timer.Now)
						{
							s.SubsidiaryActivated = false;
							s.SignalAspect = Signal.VisualAspect.Normal;
						}
					}
				}
				if (s.IsCoverSignal)
				{
					if (s.IsStop == true)
					{
						// A CoverSignalTimer of DateTime.MinValue means no timer is running. Once
						// a running timer passes, the signal clears only when its own start track
						// is occupied, its partner's start track is free, and neither its start
						// track nor its first track is cascading.
						if (s.CoverSignalTimer > DateTime.MinValue)
						{
							if (s.CoverSignalTimer < simulation.timer.Now)
							{
								if (s.StartTrack.Occupied == true && s.CoverSignalPartner.StartTrack.Occupied == false && s.StartTrack.CascadeDirection == Direction.Neutral && s.FirstTrack.CascadeDirection == Direction.Neutral)
								{
									s.SignalAspect = Signal.VisualAspect.Proceed;
									s.CoverSignalTimer = DateTime.MinValue;
									s.CoverNeedsToStayAtStop = false;
									s.CoverManuallyPutToStop = false;
									s.CoverSignalPartner.CoverManuallyPutToStop = false;
									s.CoverSignalPartner.CoverSignalTimer = DateTime.MinValue;
								}
							}
						}
						else
						{
							// Without a timer, a cascading start track clears the pair to proceed,
							// provided the first track is free and the signal is neither required
							// to stay at stop nor manually put there. Route status and cascade
							// links are then carried across onto the first track.
							if (s.StartTrack.CascadeDirection != Direction.Neutral)
							{
								if (s.CoverNeedsToStayAtStop == false)
								{
									if (s.FirstTrack.Occupied == false)
									{
										if (s.CoverManuallyPutToStop == false)
										{
											s.SignalAspect = Signal.VisualAspect.Proceed;
											s.CoverSignalPartner.SignalAspect = Signal.VisualAspect.Proceed;
											s.CoverSignalTimer = DateTime.MinValue;
											s.CoverSignalPartner.CoverSignalTimer = DateTime.MinValue;
											s.FirstTrack.RouteStatus = s.StartTrack.RouteStatus;
											s.UpdateTilePanel();
											if (s.SignalDirection == Direction.Left)
											{
												s.FirstTrack.CascadeReferenceFromRight = s.StartTrack;
												s.StartTrack.CascadeReferenceToLeft = s.FirstTrack;
											}
											else
											{
												s.FirstTrack.CascadeReferenceFromLeft = s.StartTrack;
												s.StartTrack.CascadeReferenceToRight = s.FirstTrack;
											}
										}
									}
								}
							}
						}
					}
				}

				// CheckItemsInTrainRoute holds the items between this signal and the next, as
				// filled by LockTrainRouteGermany. When that stretch passes and the signal is
				// still enabled, setting Activated and then Proceed takes it through both aspects
				// in order and uses up the enable.
				if (s.CheckItemsInTrainRoute.NumberOfTracks != 0)
				{
					s.CheckItemsInTrainRoute.StartSignal = s;
					if (CheckLockedTrainRouteGermany(s.CheckItemsInTrainRoute, simulation))
					{
						if (s.EnabledForProceed)
						{
							s.EnabledForProceed = false;
							s.SignalAspect = Signal.VisualAspect.Activated;
							s.SignalAspect = Signal.VisualAspect.Proceed;
						}
					}
					else
					{
						// When the stretch no longer passes, a used signal showing proceed drops
						// to Normal once its first track is neutral or cascades the other way. Its
						// stretch is then emptied.
						if (s.EnabledForProceed == false)
						{
							if (s.IsProceed)
							{
								if (s.StartTrack == null)
								{
									// A signal without a start track skips the overlap checks
									// below for this pass.
									continue;
								}
								if (s.FirstTrack != null)
								{
									if (s.FirstTrack.CascadeDirection == Direction.Neutral || s.FirstTrack.CascadeDirection != s.SignalDirection)
									{
										s.SignalAspect = Signal.VisualAspect.Normal;
										s.CheckItemsInTrainRoute = new Route();
									}
								}
							}

						}

					}

				}

				if (s.IsCoverSignal == false)
				{
					s.RecheckOverlapChange(s.OverlapOK);
				}

				// When OverlapAutomaticReleaseTime is set and has passed, a signal at proceed only
				// forgets its overlap. A signal not at proceed also has the overlap revoked on the
				// tracks, when the route on its first track is equivalent to that overlap.
				if (s.OverlapRoute != null)
				{
					if (s.OverlapAutomaticReleaseTime < simulation.timer.Now)
					{
						if (s.OverlapAutomaticReleaseTime != DateTime.MinValue)
						{
							if (s.IsProceed)
							{
								s.OverlapRoute = null;
								s.OverlapAutomaticReleaseTime = DateTime.MinValue;
							}
							else
							{
								if (Route.OverlapRoutesEquivalent(s.FirstTrack.route, s.OverlapRoute))
								{
									RevokeKnownTrainRoute(s.OverlapRoute); //this implicitly revokes the overlap route as
									//they should be the same ..
								}
								s.OverlapAutomaticReleaseTime = DateTime.MinValue;
								s.OverlapRoute = null;
							}
						}
					}
				}
			}
			foreach (Track t in simulation.tracks)
			{
				// A routePrep mark expires 20 seconds after routePrepTimer. For example, a mark
				// set at time T is cleared on the first pass after T plus 20 s. A timer that has
				// no mark is reset straight away.
				if (t.routePrepTimer != DateTime.MinValue)
				{
					if (t.routePrep == null)
					{
						t.routePrepTimer = DateTime.MinValue;
					}
					if (t.routePrepTimer.AddSeconds(20) < simulation.timer.Now)
					{
						t.routePrep = null;
						t.routePrepTimer = DateTime.MinValue;
					}
				}
			}


			bool switchesAreTrailed = false;
			foreach (Switch sw in simulation.switches)
			{
				if (sw.FlankRequestedByRoute.Count > 0)
				{
					// The last request in FlankRequestedByRoute decides the requested state. The
					// first element only gives the variable a starting value.
					Switch.State requestedState = sw.FlankRequestedByRoute[0].State;

					foreach (FlankRequest fr in sw.FlankRequestedByRoute)
					{
						requestedState = fr.State;

					}
					if (sw.IsZwieschutzWeiche == false)
					{
						/*STANDARD SWITCH*/
						if (sw.CommandedState != requestedState)
						{
							bool performNormally = true;
							Switch x; Switch y;
							// In a single slip pair x and y, the switch being moved needs a free
							// linked track with no route and no locks. When
							// CanThrowSingleSlipSwitch refuses the combination, the partner is
							// first sent to its other position. If the partner is manually locked,
							// only its DesiredState is set, and this switch is parked at Normal
							// instead of being thrown.
							if (simulation.IsSingleSlipSwitch(sw, out x, out y) == true)
							{
								if (sw == x && x.LinkedTrack.Occupied == false && x.LockedForFreeShunting == false && x.LinkedTrack.RouteStatus == Track.RouteState.None && x.ManualLocked == false)
								{
									if (simulation.CanThrowSingleSlipSwitch(x, requestedState, y, y.CommandedState) == false)
									{
										if (y.CommandedState == Switch.State.Normal || y.CommandedState == Switch.State.GoingToNormal)
										{
											if (y.ManualLocked)
											{
												y.DesiredState = Switch.State.Reverse;
												performNormally = false;
											}
											else
											{
												simulation.SwitchChain.Add(y,Switch.State.Reverse);
											}
										}
										if (y.CommandedState == Switch.State.Reverse || y.CommandedState == Switch.State.GoingToReverse)
										{
											if (y.ManualLocked)
											{
												y.DesiredState = Switch.State.Normal;
												performNormally = false;
											}
											else
											{
												simulation.SwitchChain.Add(y, Switch.State.Normal);
											}
										}
									}

									if (performNormally)
									{
										simulation.SwitchChain.Add(sw, requestedState);
									}
									else
									{
										sw.DesiredState = Switch.State.Normal;
									}

								}
								if (sw == y && y.LinkedTrack.Occupied == false && y.LockedForFreeShunting == false && y.LinkedTrack.RouteStatus == Track.RouteState.None && y.ManualLocked == false)
								{

									if (simulation.CanThrowSingleSlipSwitch(x, x.CommandedState, y, requestedState) == false)
									{
										if (x.CommandedState == Switch.State.Normal || x.CommandedState == Switch.State.GoingToNormal)
										{
											if (x.ManualLocked)
											{
												x.DesiredState = Switch.State.Reverse;
												performNormally = false;
											}
											else
											{
												simulation.SwitchChain.Add(x, Switch.State.Reverse);
											}
										}
										if (x.CommandedState == Switch.State.Reverse || x.CommandedState == Switch.State.GoingToReverse)
										{
											if (x.ManualLocked)
											{
												x.DesiredState = Switch.State.Normal;
												performNormally = false;
											}
											else
											{
												simulation.SwitchChain.Add(x, Switch.State.Normal);
											}
										}
									}

									if (performNormally)
									{
										simulation.SwitchChain.Add(sw, requestedState);
									}
									else
									{
										sw.DesiredState = Switch.State.Normal;
									}

								}
							}
							else
							{
								// A plain switch is thrown through SwitchChain when its linked
								// track is free, it is not locked for free shunting or manually
								// locked, and the track either has several switches or has one
								// switch and no route.
								if (sw.LinkedTrack.Occupied == false && sw.LockedForFreeShunting == false)
								{
									if ((sw.LinkedTrack.switches.Count == 1 && sw.LinkedTrack.RouteStatus == Track.RouteState.None) || (sw.LinkedTrack.switches.Count > 1))
									{
										if (sw.ManualLocked == false)
										{
											if (sw.Locked == false || (sw.Locked == true && sw.CommandedState != requestedState))
											{
												simulation.SwitchChain.Add(sw, requestedState);
											}
										}
									}
								}
							}
						}
						if (sw.LockedForFlank == false)
						{
							sw.LockedForFlank = true;
						}
					}
					else
					{
						// TWIN SWITCH - TWIN SWITCH - TWIN SWITCH - TWIN SWITCH //
						Route routeThatWantsToMoveThisSwitch = sw.FlankRequestedByRoute[0].Route;
						// Requests from more than one route let a twin switch be trailed and
						// unlock it for flank. Requests from a single route send it toward its
						// longer leg and lock it. For example, LengthNormal 30 and LengthReverse
						// 45 give Reverse. Equal lengths allow trailing instead.
						bool trailingAllowed = false;

						foreach (FlankRequest fr in sw.FlankRequestedByRoute)
						{
							if (fr.Route != routeThatWantsToMoveThisSwitch)
							{
								trailingAllowed = true;
							}
						}

						if (trailingAllowed == false)
						{

							Switch.State requestedZwieschutzState = Switch.State.Normal;
							int length = sw.LengthNormal;
							int length2 = sw.LengthReverse;

							if (length != length2)
							{
								if (length2 > length)
								{
									requestedZwieschutzState = Switch.State.Reverse;
								}
								if (sw.CommandedState != requestedZwieschutzState)
								{
									// A manually locked twin switch is not thrown. It only gets
									// the state as DesiredState.
									if (sw.ManualLocked == false)
									{
										simulation.SwitchChain.Add(sw, requestedZwieschutzState);
									}
									sw.DesiredState = requestedZwieschutzState;
								}
								sw.LockedForFlank = true;
							}
							else
							{
								trailingAllowed = true;
							}
						}

						if (sw.LockedForFlank == true)
						{
							if (trailingAllowed == true)
							{
								sw.LockedForFlank = false;
							}
						}
					}
				}


				if (sw.FlankRequestedByRoute.Count > 0)
				{

					// A request ends once its track is free and no longer cascading. Ended
					// requests are collected first because the list cannot change while it is
					// being enumerated. With none left, the flank lock is lifted.
					List<FlankRequest> removeRequests = new List<FlankRequest>();
					foreach (FlankRequest r in sw.FlankRequestedByRoute)
					{
						if (r.Track.Occupied == false && r.Track.CascadeDirection == Direction.Neutral)
						{
							removeRequests.Add(r);
						}

					}
					if (removeRequests.Count > 0)
					{

						foreach (FlankRequest r in removeRequests)
						{
							sw.RemoveFlankProtection(r);
						}
					}



					if (sw.FlankRequestedByRoute.Count == 0)
					{
						sw.LockedForFlank = false;
					}

				}

				if (sw.IsTrailed == true)
				{
					switchesAreTrailed = true;
				}

			}

			// The looping alarm runs while any switch is trailed and is stopped once none are.
			if (switchesAreTrailed)
			{
				if (!simulation.soundManager.IsLooping("switchRunningAlarm"))
				{
					simulation.soundManager.PlayLoop("switchRunningAlarm");
				}
			}
			else
			{
				if (simulation.soundManager.IsLooping("switchRunningAlarm"))
				{
					simulation.soundManager.Kill("switchRunningAlarm");
				}
			}
			// A copy is iterated because released tracks are removed from RouteLockTrackChain
			// inside the loop.
			List<Track> ends = new List<Track>(RouteLockTrackChain);
			if (ends.Count > 0)
			{
				
				foreach (Track t in ends)
				{

					if (simulation.routeList.RouteLockTrackChainTimer < simulation.timer.Now)
					{
						bool switchesOK = true;
						if (t.switches.Count > 0)
						{
							foreach (Switch sw in t.switches)
							{
								if (sw.IsInCommandedEndPosition == false || sw.FlanksOK == false)
								{
									switchesOK = false;
								}
							}
						}

						// A Train track is released at once. A ShuntPrepared track is released
						// only when all its switches are in their commanded end position with
						// flanks OK, and it then becomes Shunt. Tracks that are not ready stay for
						// a later pass.
						if ((switchesOK == true && t.RouteStatus == Track.RouteState.ShuntPrepared) || t.RouteStatus == Track.RouteState.Train)
						{
							if (t.RouteStatus != Track.RouteState.Train)
							{
								t.RouteStatus = Track.RouteState.Shunt;
							}
							simulation.routeList.RouteLockTrackChain.Remove(t);
							simulation.routeList.RouteLockTrackChainTimer = simulation.FutureSeconds(0.2, 0.3);
						}
					}

				}
			}


			if (simulation.routeList.ToCallShuntRoutes.Count > 0)
			{
				List<Route> removeResults = new List<Route>();

				// Every queued route whose start signal delay has passed is prepared with the
				// flags stored for its request. Removals wait until after the loop because the
				// dictionary cannot change while it is being enumerated.
				foreach (KeyValuePair<Route, RouteSettingVariables> pair in simulation.routeList.ToCallShuntRoutes)
				{
					Route tryRoute = pair.Key;

					if (tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
					{
						PrepareRouteGermany(tryRoute, simulation,pair.Value.ViaRouteRequested,pair.Value.RouteToCatlessTrackRequested);
						removeResults.Add(tryRoute);
					}
				}

				foreach (Route r in removeResults)
				{
					simulation.routeList.ToCallShuntRoutes.Remove(r);
				}
			}
			if (simulation.routeList.ToCallOverlapRoutes.Count > 0)
			{
				List<Route> removeResults = new List<Route>();

				// Queued overlaps are prepared in the same way once their start signal's delay has
				// passed.
				foreach (Route tryRoute in simulation.routeList.ToCallOverlapRoutes)
				{
					if (tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
					{
						PrepareOverlapRoute(tryRoute, simulation);
						removeResults.Add(tryRoute);
					}
				}

				foreach (Route r in removeResults)
				{
					simulation.routeList.ToCallOverlapRoutes.Remove(r);
				}
			}

			if (simulation.routeList.PreparedShuntRoutes.Count > 0)
			{
				for (int i = 0; i < simulation.routeList.PreparedShuntRoutes.Count; i++)
				{
					Route tryRoute = simulation.routeList.PreparedShuntRoutes[i];

					// The first route whose items are in place and whose delay has passed is
					// locked, and its signal is enabled. The break limits this to one route per
					// pass and stops the index loop right after the list has been shortened.
					if (CheckPreparedShuntGermany(tryRoute, simulation))
					{
						if (tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
						{
							LockShuntRouteGermany(tryRoute, simulation);
							simulation.routeList.PreparedShuntRoutes.Remove(tryRoute);
							tryRoute.StartSignal.EnabledForProceed = true;
							break;
						}
					}
				}
			}

			if (simulation.routeList.PreparedTrainRoutes.Count > 0)
			{
				for (int i = 0; i < simulation.routeList.PreparedTrainRoutes.Count; i++)
				{
					Route tryRoute = simulation.routeList.PreparedTrainRoutes[i];

					// Every ready route sets RouteLock on its start signal even before its delay
					// has passed. Only the first one whose delay has passed is locked and removed.
					if (CheckPreparedTrainGermany(tryRoute, simulation))
					{
						tryRoute.StartSignal.RouteLock = tryRoute;
						tryRoute.StartSignal.UpdateTilePanel();
						if (tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
						{
							LockTrainRouteGermany(tryRoute, simulation);
							simulation.routeList.PreparedTrainRoutes.Remove(tryRoute);
							break;
						}
					}
				}
			}

			if (simulation.routeList.PreparedOverlapRoutes.Count > 0)
			{
				for (int i = 0; i < simulation.routeList.PreparedOverlapRoutes.Count; i++)
				{
					Route tryRoute = simulation.routeList.PreparedOverlapRoutes[i];
					if (CheckPreparedTrainGermany(tryRoute, simulation))
					{
						if (tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
						{
							LockOverlapRouteGermany(tryRoute, simulation);
							simulation.routeList.PreparedOverlapRoutes.Remove(tryRoute);
							break;
						}
					}
				}


			}
			if (simulation.routeList.LockedTrainRoutes.Count > 0)
			{
				for (int i = 0; i < simulation.routeList.LockedTrainRoutes.Count; i++)
				{
					Route tryRoute = simulation.routeList.LockedTrainRoutes[i];
					// A route that passes, is enabled and whose delay has passed takes its signal
					// to Activated with a new delay of 0.5 to 1 s. It drops any overlap still held
					// by the signal and is copied into StandingTrainRoutes, while it also stays in
					// LockedTrainRoutes.
					if (CheckLockedTrainRouteGermany(tryRoute, simulation))
					{
						if (tryRoute.StartSignal.EnabledForProceed == true && tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
						{
							if (tryRoute.StartSignal.SignalAspect != Signal.VisualAspect.Activated)
							{
								tryRoute.StartSignal.RelayDelayer = tryRoute.StartSignal.simulation.FutureSeconds(0.5, 1.0);
								tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
								if (tryRoute.StartSignal.OverlapRoute != null)
								{
									tryRoute.StartSignal.OverlapAutomaticReleaseTime = DateTime.MinValue;
									tryRoute.StartSignal.OverlapRoute = null;
								}
								simulation.routeList.CleanList(tryRoute, simulation.routeList.StandingTrainRoutes);
								simulation.routeList.StandingTrainRoutes.Add(tryRoute);
								break;
							}
						}
					}
					else
					{
						// A route that fails after its signal was at proceed is cleared once
						// ThresholdOccupied reports false. The signal goes back to Normal and
						// loses its lock, and the route leaves both train lists. If the signal was
						// not Normal, the train number pulled from the signal moves to the track
						// returned by PushTrainNumber.
						if (tryRoute.StartSignal.WasProceed == true)
						{
							bool needsAutomaticClearing = false;
							// Read before the aspect is reset, so it reflects whether the signal
							// still showed something other than Normal.
							bool wasProceed = !(tryRoute.StartSignal.SignalAspect == Signal.VisualAspect.Normal);

							needsAutomaticClearing = tryRoute.StartSignal.ThresholdOccupied();


							if (needsAutomaticClearing == false)
							{
								tryRoute.StartSignal.WasProceed = false;
								tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.Normal;
								tryRoute.StartSignal.RouteLock = null;
								tryRoute.StartSignal.UpdateTilePanel();
								simulation.routeList.LockedTrainRoutes.Remove(tryRoute);
								simulation.routeList.StandingTrainRoutes.Remove(tryRoute);
								Track t = tryRoute.StartSignal.PullTrainNumber();
								if (wasProceed == true)
								{
									Track firstTrackOverlap = tryRoute.StartSignal.PushTrainNumber(tryRoute.LastTrack);
									if (string.IsNullOrEmpty(t.UI_Train_ID) == false)
									{
										firstTrackOverlap.UI_Train_ID = t.UI_Train_ID;
										t.UI_Train_ID = string.Empty;
									}
								}
							}
						}
					}
				}
			}

			if (simulation.routeList.StandingTrainRoutes.Count > 0)
			{
				for (int i = 0; i < simulation.routeList.StandingTrainRoutes.Count; i++)
				{
					Route tryRoute = simulation.routeList.StandingTrainRoutes[i];

					if (CheckLockedTrainRouteGermany(tryRoute, simulation))
					{
						// The signal clears to proceed only while it is enabled, not at proceed,
						// still holds RouteLock, and its delay has passed. It then takes the
						// route's MaxSpeed as its target and uses up the enable, so it clears once
						// per enable.
						if (tryRoute.StartSignal.EnabledForProceed == true && tryRoute.StartSignal.IsProceed == false && tryRoute.StartSignal.RouteLock != null && tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
						{
							tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
							tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.Proceed;
							tryRoute.StartSignal.UpdateTilePanel();
							tryRoute.StartSignal.targetSpeed = tryRoute.MaxSpeed;

							tryRoute.StartSignal.EnabledForProceed = false;
							break;
						}
					}
				}
			}

			if (simulation.routeList.StandingShuntRoutes.Count > 0)
			{
				for (int i = 0; i < simulation.routeList.StandingShuntRoutes.Count; i++)
				{
					Route tryRoute = simulation.routeList.StandingShuntRoutes[i];
					if (CheckPreparedShuntGermany(tryRoute, simulation))
					{
						// An enabled signal at Normal turns down to shunt proceed with target
						// speed 25 after its delay. The return ends the whole pass.
						if (tryRoute.StartSignal.IsProceed == false && tryRoute.StartSignal.SignalAspect == Signal.VisualAspect.Normal)
						{
							if (tryRoute.StartSignal.EnabledForProceed == true && tryRoute.StartSignal.RelayDelayer < tryRoute.StartSignal.simulation.timer.Now)
							{
								tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.TurnedDownActivated;
								tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.TurnedDownProceed;
								tryRoute.StartSignal.targetSpeed = 25;
								return;
							}
						}
						else if (tryRoute.StartSignal.FirstTrack.RouteStatus == Track.RouteState.Train)
						{
							simulation.routeList.StandingShuntRoutes.Remove(tryRoute);
						}
						else if (tryRoute.StartSignal.FirstTrack.Occupied == true && tryRoute.StartSignal.EnabledForProceed == true)
						{
							tryRoute.StartSignal.EnabledForProceed = false;
						}
						else if (tryRoute.StartSignal.WasProceed == true && tryRoute.StartSignal.FirstTrack.Occupied == false && tryRoute.StartSignal.EnabledForProceed == false)
						{
							tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.Normal;
							simulation.routeList.StandingShuntRoutes.Remove(tryRoute);
						}
					}
					else
					{
						// When the route no longer passes, the train number on the signal's start
						// track moves ahead. It goes to the start track of a main signal or of a
						// cover signal at stop. For a cover signal at proceed, it goes to that
						// signal's start or first track depending on whether the first track is
						// occupied. For a main start signal, a second search from its start track
						// is tried.
						if (tryRoute.StartSignal.StartTrack != null)
						{

							if (string.IsNullOrEmpty(tryRoute.StartSignal.StartTrack.UI_Train_ID) == false)
							{
								int tempInt = 0;
								bool tempBool1 = false;
								bool tempBool2 = false;
								Signal next = FindNextSignal(simulation.network, tryRoute.StartSignal.FirstTrack.Description, tryRoute.StartSignal.SignalDirection, simulation, out tempInt, out tempBool1, out tempBool2);
								if (next != null && (next.isMainSignal == true || (next.IsCoverSignal == true && next.IsStop == true)))
								{
									next.StartTrack.UI_Train_ID = tryRoute.StartSignal.StartTrack.UI_Train_ID;
									tryRoute.StartSignal.StartTrack.UI_Train_ID = string.Empty;
								}
								else if (next != null && next.IsCoverSignal == true && next.IsProceed)
								{
									if(next.FirstTrack.Occupied == true)
									{
										next.StartTrack.UI_Train_ID = tryRoute.StartSignal.StartTrack.UI_Train_ID;
										tryRoute.StartSignal.StartTrack.UI_Train_ID = string.Empty;

									}
									else
									{
										next.FirstTrack.UI_Train_ID = tryRoute.StartSignal.StartTrack.UI_Train_ID;
										tryRoute.StartSignal.StartTrack.UI_Train_ID = string.Empty;

									}
								}
								else if(tryRoute.StartSignal.isMainSignal ==true)
								{
									Signal next2 = FindNextSignal(simulation.network, tryRoute.StartSignal.StartTrack.Description, tryRoute.StartSignal.SignalDirection, simulation, out tempInt, out tempBool1, out tempBool2);
									if (next2 != null)
									{
										if (next2.isMainSignal == true || (next2.IsCoverSignal == true && next2.IsStop == true))
										{
											next2.StartTrack.UI_Train_ID = tryRoute.StartSignal.StartTrack.UI_Train_ID;
											tryRoute.StartSignal.StartTrack.UI_Train_ID = string.Empty;
										}
									}
								}
							}
						}
						tryRoute.StartSignal.EnabledForProceed = false;
						tryRoute.StartSignal.WasProceed = false;
						tryRoute.StartSignal.SignalAspect = Signal.VisualAspect.Normal;
						simulation.routeList.StandingShuntRoutes.Remove(tryRoute);
					}
				}
			}
		}
		/// <summary>
		/// Follows switch positions from the track until it reaches a track with HasDescriptorTile.
		/// The start track itself is returned if it has one. The search ends with null at a cover
		/// signal at stop, at a stop signal facing dir when stopAtStopSignalInDirection is set, at
		/// DESPAWN, BUFFER or DERAIL, at an element that is not a Track object, after 100 steps, or
		/// on any exception.
		/// </summary>
		public Track FindNextTrackDescriptor(Track track, Direction dir, bool stopAtStopSignalInDirection)
		{
			Track foundTrack = null;
			bool searchTerminated = false;

			RouteNetwork nw = this.network;
			NetworkQueue visitQueue = new NetworkQueue();

			string actualName = "T" + track.Description;
			try
			{
				int overflowIndex = 0;
				while (!searchTerminated)
				{
					overflowIndex++;
					if (actualName == string.Empty || overflowIndex > 100)
					{
						searchTerminated = true;
					}
					else
					{
						visitQueue.Enqueue(actualName);
						if (nw.IsSwitch(actualName))
						{
							RouteNetworkSwitchItem nis = nw.Get(actualName) as RouteNetworkSwitchItem;
							Switch s = nis.SimObject as Switch;
							// A switch that is moving counts as already in the position it is
							// moving to.
							Switch.State sws = s.SwitchStateRealLife;
							switch (sws)
							{
								case Switch.State.Normal:
								case Switch.State.GoingToNormal:
									sws = Switch.State.Normal;
									break;
								case Switch.State.Reverse:
								case Switch.State.GoingToReverse:
									sws = Switch.State.Reverse;
									break;
							}
							actualName = nw.SwitchNext(actualName, dir, sws);
						}
						else if (nw.IsSignal(actualName))
						{
							RouteNetworkItem ni = nw.Get(actualName);
							Signal sig = ni.SimObject as Signal;

							if (sig.IsStop && stopAtStopSignalInDirection != false && sig.SignalDirection == dir)
							{
								foundTrack = null;

								actualName = string.Empty;

							}
							else if (sig.IsCoverSignal && sig.IsStop)
							{
								foundTrack = null;

								actualName = string.Empty;

							}
							else
							{
								actualName = nw.Next(actualName, dir);
							}
						}
						else if (nw.IsTrack(actualName))
						{
							RouteNetworkItem ni = nw.Get(actualName);
							Track ntrack = ni.SimObject as Track;

							if (ntrack != null)
							{
								if (ntrack.HasDescriptorTile)
								{
									foundTrack = ntrack;
									actualName = string.Empty;
								}
								else
								{
									actualName = nw.Next(actualName, dir);
								}
							}
							else
							{
								actualName = string.Empty;
							}

						}
						else if (actualName == "DESPAWN" || actualName == "BUFFER" || actualName == "DERAIL")
						{
							actualName = string.Empty;
						}
						else
						{
							actualName = nw.Next(actualName, dir);
						}
					}
				}
			}
			catch
			{
			}
			return foundTrack;
		}
		private void GenerateOnDemandOverlapRoutesGermany(Signal startSignal)
		{
			//try finding an existing route - if found, abort
			List<Route> r = this.FindOverlapRoutes(startSignal);
			if (r == null)
			{

				//generate routes from signal
				List<List<string>> routesStr = this.network.GenerateOverlapRoutesForSignalGermany(startSignal.Description);
				List<Route> l = new List<Route>();
				foreach (List<string> str in routesStr)
				{
					Route route = new Route(str, simulation);
					route.CalculatePriority(startSignal.SignalDirection); // calculate route priorities
					l.Add(route);
				}
				// Sorting ascending and then reversing puts higher-priority overlaps first in
				// overlapRoutes.
				l.Sort(new Comparison<Route>(RouteList.RouteSorter));
				l.Reverse();

				foreach (Route route in l)
				{
					this.overlapRoutes.Add(route);
				}
			}
		}

		/// <summary>
		/// Public entry point for a request from signals or buttons. It never names a specific
		/// route and never marks the request as a group exit part.
		/// </summary>
		public static void CallRouteGermany(Signal start, Signal end, EndButton endButton, Route.RouteType TypeOfRoute, bool ViaRouteRequested, bool AllowToCatenaryLessTrack, bool AutomaticRoute, bool shortOverlap,bool altOverlap)
		{
			CallRouteGermanySpecificRoute(null, start, end, endButton, TypeOfRoute, ViaRouteRequested, AllowToCatenaryLessTrack, AutomaticRoute, shortOverlap,altOverlap,false);
		}

		/// <summary>
		/// Does nothing but stamp ViaRouteActivatedExpiryTime when the start signal is manually
		/// locked. Candidates are chosen by end signal, or by end button when end is null, and by
		/// type. A via request picks the candidate that needs the fewest switch moves. Otherwise
		/// FindBestRoute picks by priority.
		/// </summary>
		internal static void CallRouteGermanySpecificRoute(Route specificRoute, Signal start, Signal end, EndButton endButton, Route.RouteType TypeOfRoute, bool ViaRouteRequested, bool AllowToCatenaryLessTrack, bool AutomaticRoute, bool shortOverlap, bool altOverlap,bool GroupExit)
		{
			Sim simulation = start.simulation;

			List<Route> findRoutes = new List<Route>();
			Route routeToCall = null;
			if (start.ManualLocked == false)
			{
				if (specificRoute == null)
				{

					if (end == null)
					{
						findRoutes = simulation.routeList.FindRoutes(start, endButton, TypeOfRoute);
					}
					else
					{
						findRoutes = simulation.routeList.FindRoutes(start, end, TypeOfRoute);
					}
					if (ViaRouteRequested == true)
					{
						routeToCall = FindSwitchPositionMatchingRoute(start, end, endButton, TypeOfRoute);
					}
					else
					{
						routeToCall = simulation.routeList.FindBestRoute(findRoutes);
					}
					if (end != null && routeToCall != null)
					{
						// For a train route toward a cover signal, an occupied partner start track
						// puts the cover signal back to Normal. Otherwise the request is dropped
						// if the cover signal already shows proceed.
						if (end.IsCoverSignal == true && routeToCall.TypeOfRoute == Route.RouteType.Train)
						{
							if (end.CoverSignalPartner != null && end.CoverSignalPartner.StartTrack.Occupied == true)
							{
								end.SignalAspect = Signal.VisualAspect.Normal;
							}
							else if (end.IsProceed == true)
							{
								routeToCall = null;
							}
						}
					}
				}
				else
				{
					routeToCall = specificRoute;
				}
				SuperRoute supRoute = null;
				if (TypeOfRoute == Route.RouteType.Shunt)
				{
					supRoute = FindMatchingSuperRouteDE(start, end, endButton);
				}
				// aFailed stays true only while every super route part is free. bFailed stays true
				// unless the overlap blocks the route. In both cases true lets the request go
				// ahead.
				bool aFailed = true;
				bool bFailed = true;
				// A shunt request that matches a super route sets the whole chain unless via is
				// requested. The single route is then not used.
				if (supRoute != null && !ViaRouteRequested)
				{
					foreach (Route r in supRoute)
					{
						// Every part must start at a signal that is neither manually locked nor at
						// proceed, and must pass ShuntCheck. One failing part leaves the whole
						// chain unset, with no message sent.
						if (r.StartSignal.ManualLocked == true || r.StartSignal.IsProceed == true)
						{
							aFailed = false;
							break;
						}
						if (ShuntCheck(r, simulation) == false)
						{
							aFailed = false;
							break;
						}
					}

					if (aFailed == true)
					{
						// The parts are queued from last to first, so the far end is prepared
						// first. Their tracks are marked as being prepared right away, so a
						// repeated request is refused while the parts are queued.
						for (int i = supRoute.Count - 1; i >= 0; i--)
						{
							foreach (RouteItem ri in supRoute[i])
							{
								if (ri.AsObject is Track)
								{
									ri.AsTrack.routePrep = supRoute[i];
									ri.AsTrack.routePrepTimer = simulation.timer.Now;
								}
							}
							RouteSettingVariables rsv = new RouteSettingVariables();
							rsv.ViaRouteRequested = ViaRouteRequested;
							rsv.RouteToCatlessTrackRequested = AllowToCatenaryLessTrack;
							simulation.routeList.ToCallShuntRoutes.Add(supRoute[i],rsv);
							start.RelayDelayer = simulation.FutureMilliseconds(2000, 4000);
						}
					}

				}
				else
				{
					if (routeToCall != null)
					{
						// Reset before the checks, so the message at the end reports only what
						// this request found.
						simulation.routeList.RouteStatus = RouteErrors.RouteSet;

						if (end != null)
						{

							// For an end that is not a cover signal, the overlap from
							// GetOverlapRoute is tested only when the end signal is at stop. A
							// blocked overlap stops the request, and so does a fully occupied
							// overlap or route on an automatic request. A short overlap request,
							// or a start signal classified AktivierbarAusserbetriebGSM, discards
							// the overlap and lets the route proceed.
							if (end.IsCoverSignal == false)
							{
								routeToCall.OverlapRoute = simulation.routeList.GetOverlapRoute(routeToCall);


								if (routeToCall.OverlapRoute != null)
								{
									routeToCall.OverlapRoute.ComputeHash();
								}
								if (routeToCall.OverlapRoute != null && routeToCall.EndSignalForRoute.IsStop == true)
								{
									if (ShuntCheck(routeToCall.OverlapRoute, simulation) == false)
									{
										bFailed = false;
										simulation.routeList.RouteStatus = RouteErrors.RouteOverlapRouteIsBlocked;
									}
									if (AutomaticRoute == true)
									{
										if (routeToCall.OverlapRoute.IsFullRouteOccupied || routeToCall.IsFullRouteOccupied)
										{
											bFailed = false;
											simulation.routeList.RouteStatus = RouteErrors.RouteOverlapRouteIsBlocked;
										}
									}
									if (shortOverlap || routeToCall.StartSignal.Classification == SignalClassification.AktivierbarAusserbetriebGSM)
									{
										bFailed = true;
										routeToCall.OverlapRoute = null;
									}
								}
							}
						}

						if (bFailed == true)
						{
							if (ShuntCheck(routeToCall, simulation) == true)
							{
								// A route that IsGoingToCatlessTrack is set only when
								// AllowToCatenaryLessTrack is given. Otherwise RouteStatus becomes
								// RouteLeadsToCatlessTrack.
								if ((routeToCall.IsGoingToCatlessTrack == true && AllowToCatenaryLessTrack == true) || routeToCall.IsGoingToCatlessTrack == false)
								{
									routeToCall.StartSignal.RouteRequiresOverlap = false;
									if (shortOverlap)
									{

										routeToCall.StartSignal.OverlapDisabled = true;
									}
									else
									{
										routeToCall.StartSignal.OverlapDisabled = false;
									}
									// With an overlap, the start signal is marked as requiring it.
									// Entries in ToCallOverlapRoutes that have this route's start
									// signal are removed, and the overlap is queued with
									// FutureMilliseconds(1000, 1500) as its signal's delay.
									if (routeToCall.OverlapRoute != null && end != null)
									{
										if (end.IsCoverSignal == false)
										{
											routeToCall.StartSignal.RouteRequiresOverlap = true;
											simulation.routeList.CleanList(routeToCall, simulation.routeList.ToCallOverlapRoutes);
											simulation.routeList.ToCallOverlapRoutes.Add(routeToCall.OverlapRoute);
											routeToCall.OverlapRoute.StartSignal.RelayDelayer = simulation.FutureMilliseconds(1000, 1500);
										}
									}
									RouteSettingVariables rsv = new RouteSettingVariables();
									rsv.ViaRouteRequested = ViaRouteRequested;
									rsv.RouteToCatlessTrackRequested = AllowToCatenaryLessTrack;
									bool foundGroupExitEnd = false;
									// A train route from an AktivierbarAusserbetriebGSM signal is
									// split when a GroupExitSignal lies on it. The split gives two
									// requests, start to that signal and that signal to the
									// original end, each marked GroupExit so they do not split
									// again. If several lie on the route, the last one found is
									// used. The original route is then not queued, though its
									// tracks are still marked as being prepared.
									if(GroupExit == false)
									{
									if(routeToCall.StartSignal.Classification == SignalClassification.AktivierbarAusserbetriebGSM && TypeOfRoute == Route.RouteType.Train)
									{
										Signal originalEndSignalForRouteToCall = routeToCall.EndSignalForRoute;
										EndButton originalEndButtonForRouteToCall = routeToCall.EndButtonForRoute;
										Signal groupExitEndSignal = null;
										foreach(RouteItem ri in routeToCall)
										{
											if (ri.AsObject is Signal)
											{
												if(ri.AsSignal.Classification == SignalClassification.GroupExitSignal)
												{
													groupExitEndSignal = ri.AsSignal;
												}
											}
										}
										if(groupExitEndSignal != null)
										{
											CallRouteGermanySpecificRoute(null, routeToCall.StartSignal, groupExitEndSignal, null, Route.RouteType.Train, ViaRouteRequested, AllowToCatenaryLessTrack, false, shortOverlap, altOverlap,true);
											CallRouteGermanySpecificRoute(null, groupExitEndSignal, originalEndSignalForRouteToCall, originalEndButtonForRouteToCall, Route.RouteType.Train, ViaRouteRequested, AllowToCatenaryLessTrack, false, shortOverlap, altOverlap,true);
											foundGroupExitEnd = true;
										}
									}
									}
									// Marking the tracks makes CheckRouteGermany refuse other
									// routes through them until the mark is used or expires.
									foreach (RouteItem ri in routeToCall)
									{
										if (ri.AsObject is Track)
										{
											ri.AsTrack.routePrep = routeToCall;
											ri.AsTrack.routePrepTimer = simulation.timer.Now;
										}
									}
									if (foundGroupExitEnd == false)
									{
										simulation.routeList.ToCallShuntRoutes.Add(routeToCall, rsv);
									}
									start.RelayDelayer = simulation.FutureMilliseconds(2000, 4000);
								}
								else
								{
									simulation.routeList.routeStatus = RouteErrors.RouteLeadsToCatlessTrack;
								}
							}
						}

						// Sent whether the request succeeded or not. It carries the route's
						// display value and the localized text for the final RouteStatus.
						simulation.routeList.InformUserRouteStatus(routeToCall.DisplayValue + " " + simulation.Loc.Get((uint)simulation.routeList.RouteStatus), GetReportType(simulation.routeList.RouteStatus));

					}
					else
					{
						bFailed = false;
					}
				}
			}
			// Stamped with the wall clock DateTime.Now rather than the simulation timer, on every
			// call.
			simulation.ViaRouteActivatedExpiryTime = DateTime.Now;
		}

		/// <summary>
		/// Removes every entry whose start signal is the given route's start signal. Callers then
		/// add one route, which keeps one entry per signal in that list.
		/// </summary>
		private void CleanList(Route RouteToUse, List<Route> watchList)
		{
			List<Route> cleanList = new List<Route>();
			Signal AktivierSignal = RouteToUse.StartSignal;
			foreach(Route r in watchList)
			{
				if(r.StartSignal == AktivierSignal)
				{
					cleanList.Add(r);
				}
			}
			foreach(Route r in cleanList)
			{
				watchList.Remove(r);
			}
		}

		/// <summary>
		/// Among the super routes matching start and end, picks the one with the most
		/// NumberOfNormalSwitches. A tie keeps the first, since only a strictly greater count
		/// replaces it. For example, counts 2, 3 and 3 give the second. The result is null when
		/// nothing matches.
		/// </summary>
		private static SuperRoute FindMatchingSuperRouteDE(Signal start, Signal end, EndButton endButton)
		{
			SuperRoute result = null;

			List<SuperRoute> temp = start.simulation.routeList.superRoutes;
			List<SuperRoute> matchingRoutes = FindPossibleSuperRoutes(start, end, endButton, temp);

			int priority = int.MinValue;
			foreach (SuperRoute r in matchingRoutes)
			{
				if (r.NumberOfNormalSwitches > priority)
				{
					result = r;
					priority = r.NumberOfNormalSwitches;
				}
			}
			return result;
		}

		/// <summary>
		/// With end null, super routes must end at endButton. Otherwise they must end at signal
		/// end, and endButton is ignored.
		/// </summary>
		internal static List<SuperRoute> FindPossibleSuperRoutes(Signal start, Signal end, EndButton endButton, List<SuperRoute> superRoutes)
		{
			List<SuperRoute> matchingRoutes = new List<SuperRoute>();
			foreach (SuperRoute r in superRoutes)
			{
				if (end == null)
				{
					if (r.StartSignal == start && r.EndButtonForSuperRoute == endButton)
					{
						matchingRoutes.Add(r);
					}
				}
				else
				{
					if (r.StartSignal == start && r.EndSignalForSuperRoute == end)
					{
						matchingRoutes.Add(r);
					}
				}
			}
			return matchingRoutes;
		}

		/// <summary>
		/// A null route only clears routesExist, and every other flag keeps its starting value. For
		/// a shunt route, the start signal counts as already used when its start track carries a
		/// train route, when it is at proceed, or when it holds an overlap.
		/// </summary>
		public static Interlocking.RouteCheck CheckRouteGermany(Sim simulation, Route route)
		{
			Interlocking.RouteCheck result = new Interlocking.RouteCheck();
			result.lockedSwitches = new List<string>();
			result.switchesCheck = true;
			result.flankingAvailable = true;
			result.overlapAvailable = true;
			result.autoblocksectionProblem = false;
			result.oppositeSignalProblem = false;
			result.cooperationProblem = false;
			result.stopthruProblem = false;
			result.glockOrBridgeProblem = false;
			result.isOccupied = false;
			result.lockedSignal = false;
			result.routesExist = true;


			if (route == null)
			{
				result.routesExist = false;
			}
			else
			{
				result.startSignalActive = route.StartSignal.IsProceed;
				if (route.StartSignal.StartTrack != null)
				{
					if (route.TypeOfRoute == Route.RouteType.Shunt)
					{
						if (route.StartSignal.StartTrack.RouteStatus == Track.RouteState.Train)
						{
							result.startSignalActive = true;
							simulation.routeList.RouteStatus = RouteErrors.StartSignalIsAlreadyUsed;
						}
						if (route.StartSignal.OverlapRoute != null || result.startSignalActive == true)
						{
							result.startSignalActive = true;
							simulation.routeList.RouteStatus = RouteErrors.StartSignalIsAlreadyUsed;
						}
					}
				}

				Direction d = route.StartSignal.SignalDirection;

				for (int i = 0; i < route.Items.Length; i++)
				{
					RouteItem ri = route.Items[i];
					if (ri.AsObject is Switch)
					{
						Switch eitherTrack = ri.AsSwitch;
						if (eitherTrack.CommandedState == ri.RequiredState)
						{
							result.switchesCheck = result.switchesCheck;
						}
						else
						{
							// A switch in the wrong position must be unlocked, not manually
							// locked, not trailed, and throwable as a single slip. A locked or
							// trailed one is listed in lockedSwitches.
							if (eitherTrack.Locked == false && eitherTrack.ManualLocked == false && eitherTrack.IsTrailed == false)
							{
								route.NeedsToBeep = false;
								result.switchesCheck = result.switchesCheck;

								if (!eitherTrack.CanSingleSlipSwitchBeThrown(ri.RequiredState))
								{
									result.switchesCheck = false;
									simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowSwitchInRoute;
								}
							}
							else
							{
								result.switchesCheck = false;
								result.lockedSwitches.Add(eitherTrack.Description);
								simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowSwitchInRoute;
							}
						}

					}
					if (ri.AsObject is Track)
					{
						Track eitherTrack = ri.AsTrack;
						if (eitherTrack.Occupied)
						{
							result.isOccupied = true;
						}
						// A track still marked with routePrep belongs to a route being set, so
						// this route fails as if a switch could not be thrown.
						if (eitherTrack.routePrep != null)
						{
							result.switchesCheck = false;
							simulation.routeList.RouteStatus = RouteErrors.RouteCannotThrowSwitchInRoute;
						}
						if (eitherTrack.ManualLock == true)
						{
							result.lockedSignal = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteStartSignalManuallyLocked;
						}
						// On a train route, cover signals at every track except the last must not
						// be at stop, and their first track must be free.
						if (eitherTrack != route.LastTrack)
						{
							Signal s = eitherTrack.Signal(route.StartSignal.SignalDirection);
							if (s != null && s.IsCoverSignal == true && route.TypeOfRoute == Route.RouteType.Train)
							{
								if (s.IsStop == true)
								{
									result.lockedSignal = true;
									simulation.routeList.RouteStatus = RouteErrors.RouteStartSignalManuallyLocked;
								}
								if (s.FirstTrack.Occupied == true)
								{
									result.lockedSignal = true;
									simulation.routeList.RouteStatus = RouteErrors.RouteStartSignalManuallyLocked;
								}
							}
						}
						if (eitherTrack.CascadeDirection != Direction.Neutral && eitherTrack.CascadeDirection != d)
						{
							result.oppositeMovement = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteOppositeRouteSet;
						}
						// On a flipped route the block must not point the start signal's way.
						// Otherwise a block pointing another way fails unless it
						// CanSetDirTowardsNeighbour and IsAutoFlipper, in which case
						// PrepareRouteGermany turns it.
						if (eitherTrack.AutomaticBlock != null)
						{
							if (route.DirectionFlipped == true)
							{
								if (eitherTrack.AutomaticBlock.DirectionFlag == route.StartSignal.SignalDirection)
								{
									result.autoblocksectionProblem = true;
									simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
								}
							}
							else
							{
								if (eitherTrack.AutomaticBlock.DirectionFlag != route.StartSignal.SignalDirection)
								{
									if (eitherTrack.AutomaticBlock.CanSetDirTowardsNeighbour == false)
									{
										result.autoblocksectionProblem = true;
										simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
									}
									else
									{
										if (eitherTrack.AutomaticBlock.IsAutoFlipper == false)
										{
											result.autoblocksectionProblem = true;
											simulation.routeList.RouteStatus = RouteErrors.RouteBlockDirectionIsWrong;
										}
									}
								}
							}
						}
					}
					if (ri.AsObject is Signal)
					{
						Signal eitherTrack = ri.AsSignal;
						if (eitherTrack.ManualLocked == true)
						{
							result.lockedSignal = true;
							simulation.routeList.RouteStatus = RouteErrors.RouteStartSignalManuallyLocked;
						}
					}
				}
				result.RouteLeadsToCatlessTrack = route.IsGoingToCatlessTrack;
				if (route.TypeOfRoute == Route.RouteType.Train)
				{
					// A train route that ends at no signal or at a cover signal has its overlap
					// tested with ShuntCheck, but only when an end signal exists and shows stop.
					if (route.EndSignalForRoute == null || (route.EndSignalForRoute != null && route.EndSignalForRoute.IsCoverSignal == true))
					{
						if (!route.NoOverlapsExist)
						{
							CheckRouteGermany(simulation, route.OverlapRoute);
							if (route.OverlapRoute != null && route.EndSignalForRoute != null && route.EndSignalForRoute.IsStop == true)
							{
								if (ShuntCheck(route.OverlapRoute, simulation) == false)
								{
									result.overlapAvailable = false;
									simulation.routeList.RouteStatus = RouteErrors.RouteOverlapRouteIsBlocked;
								}
							}
						}
					}
					if (route.EndSignalForRoute != null)
					{
						if (route.EndSignalForRoute.isProceedForShunt == true)
						{
							result.overlapAvailable = false;
							simulation.routeList.RouteStatus = RouteErrors.RouteOverlapRouteIsBlocked;
						}
					}
					// A start signal whose first track carries no route loses its RouteLock. A
					// RouteLock that remains means the route is already set, so startSignalActive
					// is raised and RouteStatus goes back to RouteSet.
					if (route.StartSignal.FirstTrack != null)
					{
						if (route.StartSignal.FirstTrack.RouteStatus == Track.RouteState.None)
						{
							route.StartSignal.RouteLock = null;
						}
					}
					if (route.StartSignal.RouteLock != null)
					{
						result.startSignalActive = true;
						simulation.routeList.RouteStatus = RouteErrors.RouteSet;
					}
				}
			}
			return result;
		}



		/// <summary>
		/// First stage of setting a route. Items are walked from last to first. Switches out of
		/// position are requested through SwitchChain, or given only a DesiredState on a via
		/// request. Tracks with no route become ShuntPrepared, take the route and a routePrep mark,
		/// and join RouteLockTrackChain. The route then waits in PreparedShuntRoutes with a delay
		/// of 1 to 2 s.
		/// </summary>
		public static void PrepareRouteGermany(Route route, Sim simulation,bool viaRouteRequested, bool routeToCatlessTrackRequested)
		{
			Track previousOne = null;
			// Any pending automatic release of the start signal's current overlap is cancelled.
			if (route.StartSignal.OverlapRoute != null)
			{
				route.StartSignal.OverlapAutomaticReleaseTime = DateTime.MinValue;
			}
			//Move switches
			for (int i = route.Items.Length - 1; i >= 0; i--)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Switch)
				{
					if (ri.AsSwitch.CommandedState != ri.RequiredState)
					{
						if (viaRouteRequested == true)
						{
							ri.AsSwitch.DesiredState = ri.RequiredState;
						}
						else
						{
							simulation.SwitchChain.Add(ri.AsSwitch, ri.RequiredState);
						}
					}
					ri.AsSwitch.RouteStatus = 1;
					// Flank items come from the switch's CommandedState at this moment. A request
					// is added to a flank switch only if an equal one is not already present.
					if (ri.AsSwitch.SwitchFlanksDE.Count > 0)
					{

						ri.AsSwitch.AutoFlankItems.Clear();
						foreach (FlankProtection fp in ri.AsSwitch.SwitchFlanksDE)
						{
							if (ri.AsSwitch.CommandedState == fp.ThisPosition)
							{
								ri.AsSwitch.AutoFlankItems.Add(new RouteItem(fp.FlankSwitch, fp.RequiredPosition));
							}
						}
						if (ri.AsSwitch.AutoFlankItems.Count > 0)
						{
							foreach (RouteItem flankSwitch in ri.AsSwitch.AutoFlankItems)
							{
								if (flankSwitch.AsObject is Switch)
								{
									if (flankSwitch.AsSwitch.CommandedState != flankSwitch.RequiredState)
									{
										if (flankSwitch.AsSwitch.ManualLocked == true)
										{
											flankSwitch.AsSwitch.DesiredState = flankSwitch.RequiredState;
										}
									}
									if (!flankSwitch.AsSwitch.FlankRequestedByRoute.Contains(new FlankRequest(route, flankSwitch.RequiredState, ri.AsSwitch.LinkedTrack)))
									{
										flankSwitch.AsSwitch.FlankRequestedByRoute.Add(new FlankRequest(route, flankSwitch.RequiredState, ri.AsSwitch.LinkedTrack));
									}
								}
							}
						}

					}
				}

				if (ri.AsObject is Track)
				{
					Track t = ri.AsTrack;
					if (t.RouteStatus == Track.RouteState.None)
					{
						t.RouteStatus = Track.RouteState.ShuntPrepared;
						t.route = route;

						t.routePrep = route;
						t.routePrepTimer = simulation.timer.Now;

						simulation.routeList.RouteLockTrackChain.Add(ri.AsTrack);

					}
					else
					{
						t.route = route;
					}
					t.RouteCount = 1;
					// Since the walk runs backward, previousOne is the track further along the
					// route. For a left route, t points to it with CascadeReferenceToLeft and it
					// points back with CascadeReferenceFromRight. The route's last track gets
					// null.
					if (route.StartSignal.SignalDirection == Direction.Left)
					{
						if (previousOne != null)
						{
							previousOne.CascadeReferenceFromRight = t;
						}
						t.CascadeReferenceToLeft = previousOne;
					}
					else
					{
						if (previousOne != null)
						{
							previousOne.CascadeReferenceFromLeft = t;
						}
						t.CascadeReferenceToRight = previousOne;
					}
					previousOne = t;
					// A block that can be turned toward its neighbour and is an auto flipper is
					// pointed the route's way here.
					if (t.AutomaticBlock != null)
					{
						if (t.AutomaticBlock.CanSetDirTowardsNeighbour)
						{
							if (t.AutomaticBlock.IsAutoFlipper)
							{
								t.AutomaticBlock.DirectionFlag = route.StartSignal.SignalDirection;
							}
						}
					}
				}
			}

			//Request flank protection
			if (route.TypeOfRoute == Route.RouteType.Train)
			{
				// Train routes also request flank protection through GetFlankProtection. These
				// requests are added without checking for an equal one first.
				for (int i = route.Items.Length - 1; i >= 0; i--)
				{
					RouteItem ri = route.Items[i];
					if (ri.AsObject is Switch)
					{
						Switch sw = ri.AsSwitch;
						sw.AutoFlankItems.Clear();
						sw.GetFlankProtection("W" + sw.Description, ri.RequiredState, route);
						if (sw.AutoFlankItems.Count > 0)
						{
							foreach (RouteItem flankSwitch in sw.AutoFlankItems)
							{
								if (flankSwitch.AsObject is Switch)
								{
									if (flankSwitch.AsSwitch.CommandedState != flankSwitch.RequiredState)
									{
										if (flankSwitch.AsSwitch.ManualLocked == true)
										{
											flankSwitch.AsSwitch.DesiredState = flankSwitch.RequiredState;
										}
									}
									flankSwitch.AsSwitch.FlankRequestedByRoute.Add(new FlankRequest(route, flankSwitch.RequiredState, ri.AsSwitch.LinkedTrack));
								}
							}
						}

					}
				}
			}

			route.StartSignal.RelayDelayer = simulation.FutureSeconds(1.0, 2.0);
			simulation.routeList.CleanList(route, simulation.routeList.PreparedShuntRoutes);
			simulation.routeList.PreparedShuntRoutes.Add(route);
		}

		/// <summary>
		/// True when every switch is at rest in its required position, can be thrown as a single
		/// slip, and, on a train route, has flanks OK. Every track must be Shunt or Train and not
		/// manually locked. The call is not free of side effects, because it can set
		/// CloseAndLockRequestByRoute and RouteLocked on crossings.
		/// </summary>
		public static bool CheckPreparedShuntGermany(Route route, Sim simulation)
		{
			bool result = true;

			for (int i = route.Items.Length - 1; i >= 0; i--)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Switch)
				{
					Switch eitherTrack = ri.AsSwitch;
					if (eitherTrack.CommandedState != eitherTrack.SwitchStateRealLife || eitherTrack.SwitchStateRealLife != ri.RequiredState)
					{
						result = false;
					}

					if(eitherTrack.CanSingleSlipSwitchBeThrown(ri.RequiredState) == false)
					{
						result = false;
					}

					if (route.TypeOfRoute == Route.RouteType.Train)
					{
						if (eitherTrack.FlanksOK == false)
						{
							result = false;
						}
					}
				}
				if (ri.AsObject is Track)
				{
					if (ri.AsTrack.RouteStatus != Track.RouteState.Shunt && ri.AsTrack.RouteStatus != Track.RouteState.Train)
					{
						result = false;
					}
					if (ri.AsTrack.ManualLock == true)
					{
						result = false;
					}
					if (ri.AsTrack.Crossings.Count > 0)
					{
						foreach (RRCrossing r in ri.AsTrack.Crossings)
						{
							if (r.DontCloseAutomatically)
							{
								result = false;
							}
							// A down crossing that was requested is locked to the route. An
							// unlocked crossing fails a shunt route, or any route whose overlap
							// crosses a road, and is asked to close.
							if (r.CloseAndLockRequestByRoute && r.IsDown)
							{
								r.RouteLocked = true;
								r.Group.NotifyLockChange();
							}
							if (r.RouteLocked == false)
							{
								if (route.TypeOfRoute == Route.RouteType.Shunt || HasRRXInOverlap(route.OverlapRoute,simulation))
								{
									result = false;
									if (r.CloseAndLockRequestByRoute == false)
									{
										r.CloseAndLockRequestByRoute = true;
									}
								}
							}
						}
					}
				}
			}
			// On a train route, a main signal at the last track facing the route must report
			// OverlapOK.
			Signal aktivierSignal = route.LastTrack.Signal(route.StartSignal.SignalDirection);
			if (aktivierSignal != null)
			{
				if (aktivierSignal.isMainSignal == true)
				{
					if (route.TypeOfRoute == Route.RouteType.Train)
					{
						if (aktivierSignal.OverlapOK == false)
						{
							result = false;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Tracks not yet Shunt go back into RouteLockTrackChain so GermanCheckLoop promotes them,
		/// and every preparation mark is cleared. A train route then waits in PreparedTrainRoutes
		/// with a delay of 1 to 2 s. A shunt route goes to StandingShuntRoutes with a delay of 0.5
		/// to 1 s and target speed 25.
		/// </summary>
		public static void LockShuntRouteGermany(Route route, Sim simulation)
		{
			//Lock everything
			for (int i = route.Items.Length - 1; i >= 0; i--)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Track)
				{
					if (ri.AsTrack.RouteStatus != Track.RouteState.Shunt)
					{
						simulation.routeList.RouteLockTrackChain.Add(ri.AsTrack);
					}
					ri.AsTrack.routePrep = null;
				}
			}
			if (route.TypeOfRoute == Route.RouteType.Train)
			{

				route.StartSignal.RelayDelayer = simulation.FutureSeconds(1.0, 2.0);
				simulation.routeList.CleanList(route, simulation.routeList.PreparedTrainRoutes);
				simulation.routeList.PreparedTrainRoutes.Add(route);
			}
			else if (route.TypeOfRoute == Route.RouteType.Shunt)
			{
				route.StartSignal.RelayDelayer = simulation.FutureSeconds(0.5, 1.0);
				simulation.routeList.CleanList(route, simulation.routeList.StandingShuntRoutes);
				simulation.routeList.StandingShuntRoutes.Add(route);
				route.StartSignal.targetSpeed = 25;
			}

		}

		/// <summary>
		/// The overlap starts at the signal at the last track that faces the route's way. The
		/// needed length follows MaxSpeed: above 60 needs 200, above 40 up to 60 needs 100, 30 to
		/// 40 needs 50, and below 30 needs 0. For example, MaxSpeed 50 asks for 100. Shunt routes,
		/// and routes with no such signal, get NoOverlapsExist and null.
		/// </summary>
		private Route GetOverlapRoute(Route mainRoute)
		{
			Route result = null;
			if (mainRoute.TypeOfRoute == Route.RouteType.Train)
			{
				Signal aktivierSignal = mainRoute.LastTrack.Signal(mainRoute.StartSignal.SignalDirection);
				if (aktivierSignal != null)
				{
					int requiredLength = 0;
					if (mainRoute.MaxSpeed > 60)
					{
						requiredLength = 200;
					}
					else if (mainRoute.MaxSpeed > 40 && mainRoute.MaxSpeed <= 60)
					{
						requiredLength = 100;
					}
					else if (mainRoute.MaxSpeed >= 30 && mainRoute.MaxSpeed <= 40)
					{
						requiredLength = 50;
					}
					List<Route> overlapRoutes = FindOverlapRoutes(aktivierSignal);
					result = FindBestOverlapRoute(overlapRoutes, requiredLength);
				}
				else
				{
					mainRoute.NoOverlapsExist = true;
				}
			}
			else
			{
				mainRoute.NoOverlapsExist = true;
			}
			return result;
		}

		/// <summary>
		/// Skipped when the overlap's start signal already shows proceed. Otherwise it mirrors
		/// PrepareRouteGermany for the overlap, then always requests flank protection and locks
		/// flank switches at once.
		/// </summary>
		private void PrepareOverlapRoute(Route route, Sim simulation)
		{
			if (route != null)
			{
				if (route.StartSignal.IsProceed == false)
				{
					Track previousTrack = null;
					// A one-track overlap that does not end at a via has its track chained to the
					// start signal's StartTrack instead of to nothing.
					if (route.NumberOfTracks == 1 && route.EndsAtVia == false)
					{
						previousTrack = route.StartSignal.StartTrack;
					}
					for (int i = route.Items.Length - 1; i >= 0; i--)
					{
						RouteItem ri = route.Items[i];
						if (ri.AsObject is Switch)
						{
							if (ri.AsSwitch.CommandedState != ri.RequiredState)
							{
								simulation.SwitchChain.Add(ri.AsSwitch, ri.RequiredState);
							}
							// Overlap preparation increments the switch's RouteStatus rather than
							// setting it to 1.
							ri.AsSwitch.RouteStatus += 1;
						}
						if (ri.AsObject is Track)
						{
							Track t = ri.AsTrack;
							if (t.RouteStatus == Track.RouteState.None)
							{
								t.RouteStatus = Track.RouteState.ShuntPrepared;
								t.route = route;

								t.routePrep = route;
								t.routePrepTimer = simulation.timer.Now;

								simulation.routeList.RouteLockTrackChain.Add(ri.AsTrack);
							}
							t.RouteCount = 1;
							if (route.StartSignal.SignalDirection == Direction.Left)
							{
								if (previousTrack != null)
								{
									previousTrack.CascadeReferenceFromRight = t;
								}
								t.CascadeReferenceToLeft = previousTrack;
							}
							else
							{
								if (previousTrack != null)
								{
									previousTrack.CascadeReferenceFromLeft = t;
								}
								t.CascadeReferenceToRight = previousTrack;
							}
							previousTrack = t;
						}
					}
					for (int i = route.Items.Length - 1; i >= 0; i--)
					{
						RouteItem ri = route.Items[i];
						if (ri.AsObject is Switch)
						{
							Switch sw = ri.AsSwitch;
							sw.AutoFlankItems.Clear();
							sw.GetFlankProtection("W" + sw.Description, ri.RequiredState, route);
							if (sw.AutoFlankItems.Count > 0)
							{
								foreach (RouteItem flankSwitch in sw.AutoFlankItems)
								{
									if (flankSwitch.AsObject is Switch)
									{
										if (flankSwitch.AsSwitch.CommandedState != flankSwitch.RequiredState)
										{
											if (flankSwitch.AsSwitch.ManualLocked == true)
											{
												flankSwitch.AsSwitch.DesiredState = flankSwitch.RequiredState;
											}
										}
										flankSwitch.AsSwitch.FlankRequestedByRoute.Add(new FlankRequest(route, flankSwitch.RequiredState, sw.LinkedTrack));
										flankSwitch.AsSwitch.LockedForFlank = true;
									}
								}
							}

						}

					}

					route.StartSignal.RelayDelayer = simulation.FutureSeconds(1.0, 2.0);
					simulation.routeList.CleanList(route, this.PreparedOverlapRoutes);
					this.PreparedOverlapRoutes.Add(route);
				}
			}
		}

		/// <summary>
		/// True only for a route of Overlap type that has a crossing on any of its tracks. It is
		/// false for null and for every other type.
		/// </summary>
		internal static bool HasRRXInOverlap(Route route, Sim simulation)
		{
			bool result = false;
			if (route != null)
			{
				if (route.TypeOfRoute == Route.RouteType.Overlap)
				{
					for (int i = route.Items.Length - 1; i >= 0; i--)
					{
						RouteItem ri = route.Items[i];
						if (ri.AsObject is Track && ri.AsTrack.Crossings.Count > 0)
						{
							result = true;
						}

					}
				}
			}
			return result;
		}

		/// <summary>
		/// Used both for whole locked routes and for a signal's CheckItemsInTrainRoute stretch.
		/// Every track must be Train, free, not manually locked, with all crossings locked to a
		/// route, and with no cover signal at stop before the last track. Signals must be at
		/// proceed unless the route is an overlap. Switches must be in end position with flanks OK.
		/// </summary>
		internal static bool CheckLockedTrainRouteGermany(Route route, Sim simulation)
		{
			bool result = true;

			for (int i = route.Items.Length - 1; i >= 0; i--)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Track)
				{
					if (ri.AsTrack.RouteStatus != Track.RouteState.Train)
					{
						result = false;
					}
					if (ri.AsTrack.Occupied == true)
					{
						result = false;
					}
					if (ri.AsTrack.ManualLock == true)
					{
						result = false;
					}

					// Crossings are driven from here too. A main-signal route requests closure,
					// and a requested crossing that is down becomes route locked and drops the
					// request.
					foreach (RRCrossing r in ri.AsTrack.Crossings)
					{
						if (r.CloseAndLockRequestByRoute == false && r.RouteLocked == false)
						{
							if (route.StartSignal.isMainSignal == true)
							{
								r.CloseAndLockRequestByRoute = true;
							}
						}
						if (r.DontCloseAutomatically == true && r.RouteLocked == false)
						{
							result = false;
						}
						if (r.CloseAndLockRequestByRoute && r.IsDown && r.RouteLocked == false)
						{
							r.RouteLocked = true;
							r.CloseAndLockRequestByRoute = false;
							r.Group.NotifyLockChange();
						}
						if (r.RouteLocked == false)
						{
							result = false;
						}
					}

					if (route.StartSignal != null)
					{
						Signal s = ri.AsTrack.Signal(route.StartSignal.SignalDirection);
						if (s != null && s.IsCoverSignal && s.IsStop && route.LastTrack != ri.AsTrack)
						{
							result = false;
						}
					}
				}
				if (ri.AsObject is Signal)
				{
					if (route.TypeOfRoute != Route.RouteType.Overlap)
					{
						if (ri.AsSignal.IsProceed == false)
						{
							result = false;
						}
					}
				}
				if (ri.AsObject is Switch)
				{
					if (ri.AsSwitch.IsInCommandedEndPosition == false)
					{
						result = false;
					}
					if (ri.AsSwitch.FlanksOK == false)
					{
						result = false;
					}
				}
			}
			// For a train route, the signal ahead is the end signal if one is set, otherwise the
			// next one found from the first track. searchLength stays the distance to the signal
			// FindNextSignal found, even when the end signal replaces it.
			int searchLength = int.MaxValue;
			bool switchesFound = false;
			bool foundSignalAtStop = false;
			if (route.StartSignal != null)
			{

				if (route.StartSignal.FirstTrack != null)
				{
					if (route.TypeOfRoute == Route.RouteType.Train)
					{
						Signal s = FindNextSignal(simulation.network, route.StartSignal.FirstTrack.Description, route.StartSignal.SignalDirection, simulation, out searchLength, out switchesFound, out foundSignalAtStop);
						if (route.EndSignalForRoute != null)
						{
							s = route.EndSignalForRoute;
						}


						if (s != null)
						{
							if (s.StartTrack.AutomaticBlock == null)
							{

								if (route.StartSignal.Classification == SignalClassification.AktivierbarAusserbetriebGSM)
								{
									if (s.IsStop == true)
									{
										result = false;
									}
								}

								// Outside AktivierbarAusserbetriebGSM and VorsichtsSignal starts,
								// a main signal with searchLength under 300 fails the check when
								// it is at stop, and is marked IsDisabled otherwise. For example,
								// a distance of 250 to a main signal at stop fails, while 350
								// skips this rule.
								if (route.StartSignal.Classification != SignalClassification.AktivierbarAusserbetriebGSM && route.StartSignal.Classification != SignalClassification.VorsichtsSignal)
								{
									if (searchLength < 300)
									{
										if (s.isMainSignal == true)
										{
											if (s.IsStop == true)
											{
												result = false;
											}
											else
											{
												if (s.IsDisabled == false)
												{
													s.IsDisabled = true;
													s.UpdateTilePanel();
												}
											}

										}
									}

								}
								if (s.OverlapOK == false)
								{
									result = false;
								}
								else
								{
									bool overlapIsFull = true;
									// When the start signal requires an overlap, the signal ahead
									// needs an overlap route, a train proceed, or an enable.
									// Without any of these the check fails.
									if (route.StartSignal.RouteRequiresOverlap == true && s.OverlapRoute == null && s.isProceedForTrain == false && s.EnabledForProceed == false)
									{
										overlapIsFull = false;
									}
									if (overlapIsFull == false)
									{
										result = false;
									}
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// True when every switch is at rest in its required position, not trailed, and with flanks
		/// OK, and every track is free and Shunt or Train.
		/// </summary>
		public static bool CheckPreparedTrainGermany(Route route, Sim simulation)
		{
			bool result = true;
			for (int i = route.Items.Length - 1; i >= 0; i--)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Switch)
				{
					Switch eitherTrack = ri.AsSwitch;
					if (eitherTrack.CommandedState != eitherTrack.SwitchStateRealLife || eitherTrack.SwitchStateRealLife != ri.RequiredState)
					{
						result = false;
					}
					if (eitherTrack.IsTrailed)
					{
						result = false;
					}
					if (eitherTrack.FlanksOK == false)
					{
						result = false;
					}
				}
				if (ri.AsObject is Track)
				{
					if (ri.AsTrack.Occupied == true)
					{
						result = false;
					}
					if (ri.AsTrack.RouteStatus != Track.RouteState.Shunt && ri.AsTrack.RouteStatus != Track.RouteState.Train)
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks from first to last and makes each track Train. Each signal on the route starts a
		/// fresh CheckItemsInTrainRoute, takes the route's MaxSpeed and is enabled, and the
		/// switches and tracks that follow are added to it. A signal's stretch therefore runs up to
		/// the next signal. A signal without StartTrack takes the last track seen before it.
		/// </summary>
		public static void LockTrainRouteGermany(Route route, Sim simulation)
		{
			Signal currentSignal = null;
			Track startTrack = null;
			for (int i = 0; i < route.Items.Length; i++)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Switch)
				{
					Switch s = ri.AsSwitch;
					if (currentSignal != null)
					{
						currentSignal.CheckItemsInTrainRoute.AddSwitch(s, ri.RequiredState);
					}
				}
				if (ri.AsObject is Track)
				{
					ri.AsTrack.RouteStatus = Track.RouteState.Train;
					startTrack = ri.AsTrack;
					if (currentSignal != null)
					{
						currentSignal.CheckItemsInTrainRoute.AddTrack(ri.AsTrack);
					}
					ri.AsTrack.routePrep = null;
					
				}
				if (ri.AsObject is Signal)
				{
					currentSignal = ri.AsSignal;
					currentSignal.CheckItemsInTrainRoute = new Route();
					currentSignal.targetSpeed = route.MaxSpeed;
					currentSignal.EnabledForProceed = true;
					if (currentSignal.StartTrack == null)
					{
						currentSignal.StartTrack = startTrack;
					}
				}
			}
			// The block cascade starts at the last track. The route then waits in
			// LockedTrainRoutes with a delay of 0.5 to 1 s.
			Interlocking.CascadeForBlock(simulation, route.LastTrack, route.StartSignal.SignalDirection);
			route.StartSignal.RelayDelayer = simulation.FutureSeconds(0.5, 1.0);
			route.StartSignal.EnabledForProceed = true;
			simulation.routeList.CleanList(route, simulation.routeList.LockedTrainRoutes);
			simulation.routeList.LockedTrainRoutes.Add(route);
		}

		/// <summary>
		/// Every track becomes Train, and the start signal takes this route as its overlap, with no
		/// automatic release time.
		/// </summary>
		public static void LockOverlapRouteGermany(Route route, Sim simulation)
		{
			for (int i = 0; i < route.Items.Length; i++)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Track)
				{
					ri.AsTrack.RouteStatus = Track.RouteState.Train;
					ri.AsTrack.routePrep = null;
				}
			}
			route.StartSignal.OverlapRoute = route;
			route.StartSignal.OverlapAutomaticReleaseTime = DateTime.MinValue;
			route.StartSignal.RelayDelayer = simulation.FutureSeconds(0.5, 1.0);
		}

		/// <summary>
		/// Walks from last to first and stops at the first track not in Train status, so only the
		/// part still locked for a train is released. For example, with items T1, T2 and T3 where
		/// T2 is not Train, only T3 is released. Tile updates are collected between Begin and End
		/// calls.
		/// </summary>
		public static bool RevokeKnownTrainRoute(Route route)
		{

			bool revoked = false;
			route.Simulation.Multiplayer.BeginCollectTileUpdates();
			for (int i = route.Items.Length - 1; i >= 0; i--)
			{
				RouteItem ri = route.Items[i];
				if (ri.AsObject is Switch)
				{
					Switch sw = ri.AsSwitch;
					// A switch on a Train track withdraws its flank requests and unlocks any flank
					// switch left with none, then resets its own route state.
					if (sw.LinkedTrack.RouteStatus == Track.RouteState.Train)
					{
						foreach (RouteItem ab in sw.AutoFlankItems)
						{
							if (ab.AsObject is Switch)
							{
								ab.AsSwitch.RemoveFlankProtection(new FlankRequest(route, ab.RequiredState, ri.AsSwitch.LinkedTrack));
								if (ab.AsSwitch.FlankRequestedByRoute.Count == 0)
								{
									ab.AsSwitch.LockedForFlank = false;
								}
							}
						}


						sw.RouteStatus = 0;
						sw.Route = 0;
						sw.AutoFlankItems.Clear();
					}
				}
				if (ri.AsObject is Track)
				{
					if (ri.AsTrack.RouteStatus == Track.RouteState.Train)
					{
						revoked = true;

					}
					else
					{
						break;
					}
					// From a track in an automatic block, the cascade chain is followed the
					// block's way until an occupied track or the chain end. Links are cut along
					// the way, and every signal passed returns to Normal.
					if (ri.AsTrack.AutomaticBlock != null)
					{
						List<Signal> proceedSignals = new List<Signal>();
						AutomaticBlock aBlock = ri.AsTrack.AutomaticBlock;
						Track blockT = ri.AsTrack;
						if (aBlock.DirectionFlag == Direction.Left)
						{
							while (blockT != null)
							{
								if (blockT.Occupied == true)
								{
									blockT = null;
								}
								else
								{
									if (blockT.LeftSignal != null)
									{
										proceedSignals.Add(blockT.LeftSignal);
									}
									Track store = blockT;
									blockT = blockT.CascadeReferenceToLeft;
									if (store != null)
									{
										store.CascadeReferenceFromRight = null;
										store.CascadeReferenceToLeft = null;
									}
									if (blockT != null)
									{
										if (blockT.CascadeReferenceFromRight != null)
										{
											blockT.CascadeReferenceFromRight.CascadeReferenceToLeft = null;
										}
										blockT.CascadeReferenceFromRight = null;
									}
								}
							}
						}
						else
						{
							while (blockT != null)
							{
								if (blockT.Occupied == true)
								{
									blockT = null;
								}
								else
								{
									if (blockT.RightSignal != null)
									{
										proceedSignals.Add(blockT.RightSignal);
									}
									Track store = blockT;
									blockT = blockT.CascadeReferenceToRight;
									if (store != null)
									{
										store.CascadeReferenceFromLeft = null;
										store.CascadeReferenceToRight = null;
									}
									if (blockT != null)
									{
										if (blockT.CascadeReferenceFromLeft != null)
										{
											blockT.CascadeReferenceFromLeft.CascadeReferenceToRight = null;
										}
										blockT.CascadeReferenceFromLeft = null;
									}
								}
							}
						}
						if (proceedSignals != null)
						{
							if (proceedSignals.Count > 0)
							{
								foreach (Signal s in proceedSignals)
								{
									s.SignalAspect = Signal.VisualAspect.Normal;
								}
							}
						}

					}
					ri.AsTrack.RevokeIndividually();
				}
				if (ri.AsObject is Signal)
				{
					if (ri.AsSignal.SignalAspect != Signal.VisualAspect.Normal)
					{
						ri.AsSignal.SignalAspect = Signal.VisualAspect.Normal;
						ri.AsSignal.CheckItemsInTrainRoute = new Route();
					}

				}
			}
			route.Simulation.Multiplayer.EndCollectTileUpdates();
			// In multiplayer only the first switch of the route is sent with UpdateMP.
			if (route.Simulation.Multiplayer.Enabled == true)
			{
				for (int i = 0; i < route.Items.Length; i++)
				{
					if (route.Items[i].AsSwitch != null)
					{
						route.Items[i].AsSwitch.UpdateMP();
						break;
					}
				}

			}
			return revoked;
		}

		/// <summary>
		/// Returns false for null. Unlike the train version, every item is visited. Switches on
		/// Shunt tracks release their flank requests, every track is revoked individually, and the
		/// result is true when any track was Shunt.
		/// </summary>
		public static bool RevokeKnownShuntRoute(Route route)
		{
			bool revoked = false;
			if (route != null)
			{

				route.Simulation.Multiplayer.BeginCollectTileUpdates();
				for (int i = route.Items.Length - 1; i >= 0; i--)
				{
					RouteItem ri = route.Items[i];
					if (ri.AsObject is Switch)
					{
						Switch sw = ri.AsSwitch;
						if (sw.LinkedTrack.RouteStatus == Track.RouteState.Shunt)
						{
							sw.RouteStatus = 0;
							sw.Route = 0;
							foreach (RouteItem ab in sw.AutoFlankItems)
							{
								if (ab.AsObject is Switch)
								{
									ab.AsSwitch.RemoveFlankProtection(new FlankRequest(route, ab.RequiredState, ri.AsSwitch.LinkedTrack));
									if (ab.AsSwitch.FlankRequestedByRoute.Count == 0)
									{
										ab.AsSwitch.LockedForFlank = false;
									}
								}
							}
							sw.AutoFlankItems.Clear();

						}
					}
					if (ri.AsObject is Track)
					{
						if (ri.AsTrack.RouteStatus == Track.RouteState.Shunt)
						{
							revoked = true;
						}
						ri.AsTrack.RevokeIndividually();
					}
					if (ri.AsObject is Signal)
					{
						if (ri.AsSignal.SignalAspect != Signal.VisualAspect.Normal)
						{
							ri.AsSignal.SignalAspect = Signal.VisualAspect.Normal;
						}


					}
				}
				if (route.Simulation.Multiplayer.Enabled == true)
				{
					for (int i = 0; i < route.Items.Length; i++)
					{
						if (route.Items[i].AsSwitch != null)
						{
							route.Items[i].AsSwitch.UpdateMP();
							break;
						}
					}

				}
				route.Simulation.Multiplayer.EndCollectTileUpdates();
			}
			return revoked;
		}
		/// <summary>
		/// Picks the route whose switches differ least from their current positions. The best
		/// priority route is counted too and is kept unless another needs fewer switch moves.
		/// </summary>
		public static Route FindSwitchPositionMatchingRoute(Signal start, Signal end, EndButton endButton, Route.RouteType TypeOfRoute)
		{
			List<Route> recalledRoutes = new List<Route>();
			Route ReturnRoute = null;




			Dictionary<Route, int> MatchedRouteIndex = new Dictionary<Route, int>();
			if (end == null)
			{
				recalledRoutes = start.simulation.routeList.FindRoutes(start, endButton, TypeOfRoute);
			}
			else
			{
				recalledRoutes = start.simulation.routeList.FindRoutes(start, end, TypeOfRoute);
			}
			ReturnRoute = start.simulation.routeList.FindBestRoute(recalledRoutes);
			// With fewer than two candidates, the priority pick stands. Each candidate scores its
			// switch count minus the switches already commanded as required. Only a score strictly
			// below the priority pick's replaces it. For example, scores of 2 for the pick and 1
			// for another choose the other.
			if (recalledRoutes.Count > 1)
			{
				foreach (Route r in recalledRoutes)
				{
					if (r.TypeOfRoute == TypeOfRoute)
					{
						int totalSwitches = 0;
						int totalMatchedSwitches = 0;
						foreach (RouteItem ri in r)
						{
							if (ri.AsObject is Switch)
							{
								totalSwitches += 1;
								if (ri.AsSwitch.CommandedState == ri.RequiredState)
								{
									totalMatchedSwitches += 1;
								}
							}
						}
						MatchedRouteIndex.Add(r, totalSwitches - totalMatchedSwitches);
					}
				}

				int bestMatch = MatchedRouteIndex[ReturnRoute];
				foreach (KeyValuePair<Route, int> mri in MatchedRouteIndex)
				{
					if (mri.Value < bestMatch)
					{
						bestMatch = mri.Value;
						ReturnRoute = mri.Key;
					}
				}
			}

			return ReturnRoute;
		}

		/// <summary>
		/// Used for shunt, train and overlap routes alike. It fails on a switch, flank, block,
		/// lock, overlap, opposite movement or route-in-use problem. A start signal already in use
		/// fails too, except on overlaps. Occupancy is not among the conditions.
		/// </summary>
		internal static bool ShuntCheck(Route RouteToUse, Sim simulation)
		{
			bool result = true;
			Interlocking.RouteCheck rc = CheckRouteGermany(simulation, RouteToUse);
			if (rc.glockOrBridgeProblem == true)
			{
				result = false;
			}
			if (rc.lockedSignal == true)
			{
				result = false;
			}
			if (rc.lockedSwitches.Count > 0)
			{
				result = false;
			}
			if (rc.overlapAvailable == false)
			{
				result = false;
			}
			if (rc.oppositeMovement == true)
			{
				result = false;
			}
			if (rc.partOfRouteInUse == true)
			{
				result = false;
			}
			if (rc.autoblocksectionProblem == true)
			{
				result = false;
			}
			// For a null route startSignalActive stays false, so the short-circuit keeps
			// TypeOfRoute from being read.
			if (rc.startSignalActive == true && RouteToUse.TypeOfRoute != Route.RouteType.Overlap)
			{
				result = false;
			}
			if (rc.switchesCheck == false)
			{
				result = false;
			}
			if (rc.routesExist == false || RouteToUse == null)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// A looser check that considers only opposite movement, block direction, switches and
		/// whether the route exists.
		/// </summary>
		internal static bool ShuntCheckForRevokation(Route RouteToUse, Sim simulation)
		{
			bool result = true;
			Interlocking.RouteCheck rc = CheckRouteGermany(simulation, RouteToUse);
			if (rc.oppositeMovement == true)
			{
				result = false;
			}
			if (rc.autoblocksectionProblem == true)
			{
				result = false;
			}
			if (rc.switchesCheck == false)
			{
				result = false;
			}
			if (rc.routesExist == false || RouteToUse == null)
			{
				result = false;
			}
			return result;
		}

		public static Signal FindNextSignal(Track t, Direction dir, out double Distance)
		{
			int distance = int.MaxValue;
			bool f2, f3;
			// The integer distance from the walk is returned as a double.
			Signal retSig = FindNextSignal(t.simulation.network, t.Description, dir, t.simulation, out distance, out f2, out f3);
			Distance = distance;
			return retSig;
		}

		public static Signal FindNextSignal(Track t, RenviRen.Vehicles.Direction dir, out double Distance)
		{
			int distance = int.MaxValue;
			bool f2, f3;
			// The vehicle direction is first converted to a signal direction with Veh2Sig.
			Signal retSig = FindNextSignal(t.simulation.network, t.Description, RenviRen.Vehicles.Consist.Veh2Sig(dir), t.simulation, out distance, out f2, out f3);
			Distance = distance;
			return retSig;
		}
		public static Signal FindNextSignal(Track t, RenviRen.Vehicles.Direction dir, out double Distance, out bool foundSignalAtStop, RenviRen.Vehicles.MovementType movementType)
		{
			int distance = int.MaxValue;
			bool f2;
			Signal retSig = FindNextSignal(t.simulation.network, t.Description, RenviRen.Vehicles.Consist.Veh2Sig(dir), t.simulation, out distance, out f2, out foundSignalAtStop, movementType);
			Distance = distance;
			return retSig;
		}

		/// <summary>
		/// Follows switch positions from the start track. Each track, the start track included,
		/// adds its Length to Distance. For example, tracks of 100 and 150 before the signal give
		/// 250. A main or cover signal facing dir is returned. Another signal at stop facing dir
		/// ends the walk with null, and exceptions also give null.
		/// </summary>
		public static Signal FindNextSignal(RouteNetwork network, string startTrackName, Direction dir, Sim simulation, out int Distance, out bool switchesFound, out bool foundSignalAtStop)
		{
			Distance = 0;
			switchesFound = false;
			foundSignalAtStop = false;
			Signal retSig = null;
			NetworkQueue visitQueue = new NetworkQueue();
			bool found = false;
			RouteNetwork nw = network;
			string actualName = "T" + startTrackName;
			Track startTrack = simulation.TrackByDescription(startTrackName);
			Track lastTrack = null;
			try
			{
				while (!found)
				{
					if (actualName == string.Empty)
					{
						found = true;
					}
					else
					{
						visitQueue.Enqueue(actualName);
						if (nw.IsSwitch(actualName))
						{
							switchesFound = true;
							RouteNetworkSwitchItem nis = nw.Get(actualName) as RouteNetworkSwitchItem;
							Switch s = nis.SimObject as Switch;
							Switch.State sws = s.SwitchStateRealLife;
							switch (sws)
							{
								case Switch.State.Normal:
								case Switch.State.GoingToNormal:
									sws = Switch.State.Normal;
									break;
								case Switch.State.Reverse:
								case Switch.State.GoingToReverse:
									sws = Switch.State.Reverse;
									break;
							}
							actualName = nw.SwitchNext(actualName, dir, sws);
						}
						else if (nw.IsSignal(actualName))
						{
							RouteNetworkItem ni = nw.Get(actualName);
							Signal sig = ni.SimObject as Signal;
							if (sig.SignalDirection == dir)
							{
								// Any shunt signal facing dir sets foundSignalAtStop, except one
								// met while the start track is still the last track walked.
								if (sig.isShuntSignal == true)
								{
									foundSignalAtStop = true;
									if (startTrack == lastTrack)
									{
										foundSignalAtStop = false;
									}
								}
								if (sig.IsStop)
								{
									found = true;
									actualName = string.Empty;

								}
								else
								{
									actualName = nw.Next(actualName, dir);
								}
								if (sig.isMainSignal == true)
								{
									retSig = sig;
									actualName = string.Empty;
								}
								if (sig.IsCoverSignal == true)
								{
									retSig = sig;
									actualName = string.Empty;
								}
							}
							else
							{
								actualName = nw.Next(actualName, dir);
							}
						}
						else if (nw.IsTrack(actualName))
						{
							RouteNetworkItem ni = nw.Get(actualName);
							Track ntrack = null;
							// A track name the network does not hold is resolved through the
							// simulation and left through its first switch, using that switch's
							// commanded state. A facing entry counts as finding a switch.
							if (ni == null)
							{
								ntrack = simulation.TrackByDescription(actualName.Substring(1));
								if (ntrack != null)
								{
									if (startTrack == null)
									{
										startTrack = ntrack;
									}

									lastTrack = ntrack;
									actualName = "W" + ntrack.switches[0].Description;
									if (nw.IsFacing(actualName, dir))
									{
										switchesFound = true;
									}
									actualName = nw.SwitchNext(actualName, dir, ntrack.switches[0].CommandedState);
								}
								else
								{
									actualName = string.Empty;
								}
							}
							else
							{
								ntrack = ni.SimObject as Track;
								actualName = nw.Next(actualName, dir);
							}
							if (ntrack != null)
							{
								if (startTrack == null)
								{
									startTrack = ntrack;
								}
								lastTrack = ntrack;
								Distance += ntrack.Length;
							}

						}
						else
						{
							actualName = nw.Next(actualName, dir);
						}
					}
				}
			}
			catch
			{
			}
			return retSig;
		}
		/// <summary>
		/// This overload returns only a cover signal at stop facing dir. In train mode, a shunt
		/// signal at stop, or a main signal that is not disabled, ends the walk with null, and the
		/// shunt signal also sets foundSignalAtStop. In shunt mode any main or shunt signal ends
		/// the walk. Callers mainly read Distance and foundSignalAtStop.
		/// </summary>
		public static Signal FindNextSignal(RouteNetwork network, string startTrackName, Direction dir, Sim simulation, out int Distance, out bool switchesFound, out bool foundSignalAtStop, RenviRen.Vehicles.MovementType moveType)
		{
			Distance = 0;
			switchesFound = false;
			foundSignalAtStop = false;
			Signal retSig = null;
			NetworkQueue visitQueue = new NetworkQueue();
			bool found = false;
			RouteNetwork nw = network;
			string actualName = "T" + startTrackName;
			try
			{
				while (!found)
				{
					if (actualName == string.Empty)
					{
						found = true;
					}
					else
					{
						visitQueue.Enqueue(actualName);
						if (nw.IsSwitch(actualName))
						{
							switchesFound = true;
							RouteNetworkSwitchItem nis = nw.Get(actualName) as RouteNetworkSwitchItem;
							Switch s = nis.SimObject as Switch;
							Switch.State sws = s.SwitchStateRealLife;
							switch (sws)
							{
								case Switch.State.Normal:
								case Switch.State.GoingToNormal:
									sws = Switch.State.Normal;
									break;
								case Switch.State.Reverse:
								case Switch.State.GoingToReverse:
									sws = Switch.State.Reverse;
									break;
							}
							actualName = nw.SwitchNext(actualName, dir, sws);
						}
						else if (nw.IsSignal(actualName))
						{
							string signalName = actualName;
							RouteNetworkItem ni = nw.Get(actualName);
							Signal sig = ni.SimObject as Signal;
							if (sig.SignalDirection == dir)
							{
								if (sig.IsCoverSignal == true && sig.IsStop == true)
								{
									retSig = sig;
									actualName = string.Empty;
									continue;
								}
								if (moveType == RenviRen.Vehicles.MovementType.Train)
								{
									if (sig.isShuntSignal == true)
									{
										if (sig.IsStop)
										{
											foundSignalAtStop = true;
											actualName = string.Empty;
											continue;
										}
										else
										{
											actualName = nw.Next(actualName, dir);
										}
									}
									if (sig.isMainSignal == true)
									{
										if (sig.IsDisabled == false)
										{
											actualName = string.Empty;
											continue;

										}
									}
								}
								else if (moveType == RenviRen.Vehicles.MovementType.Shunt)
								{
									if (sig.isMainSignal == true)
									{
										actualName = string.Empty;
										continue;
									}
									if (sig.isShuntSignal == true)
									{
										actualName = string.Empty;
										continue;

									}
								}
								// The walk advances only if no branch above has already moved on,
								// so a shunt signal at proceed in train mode is not stepped over
								// twice.
								if (actualName == signalName)
								{
									actualName = nw.Next(actualName, dir);
								}
							}
							else
							{
								actualName = nw.Next(actualName, dir);
							}
						}
						else if (nw.IsTrack(actualName))
						{
							RouteNetworkItem ni = nw.Get(actualName);
							Track ntrack = null;
							if (ni == null)
							{
								ntrack = simulation.TrackByDescription(actualName.Substring(1));
								if (ntrack != null)
								{

									actualName = "W" + ntrack.switches[0].Description;
									if (nw.IsFacing(actualName, dir))
									{
										switchesFound = true;
									}
									actualName = nw.SwitchNext(actualName, dir, ntrack.switches[0].CommandedState);
								}
								else
								{
									actualName = string.Empty;
								}
							}
							else
							{
								ntrack = ni.SimObject as Track;
								actualName = nw.Next(actualName, dir);
							}
							if (ntrack != null)
							{

								Distance += ntrack.Length;
							}

						}
						else
						{
							actualName = nw.Next(actualName, dir);
						}
					}
				}
			}
			catch
			{
			}
			return retSig;
		}

		/// <summary>
		/// Among routes at least neededlength long, it prefers higher priority with no more tracks
		/// than the current pick. A route shorter than needed is never picked.
		/// </summary>
		internal Route FindBestOverlapRoute(List<Route> list, int neededlength)
		{
			Route r = null;
			int overlapDistance = int.MinValue;
			int numberOfTracks = int.MinValue;
			// overlapDistance holds the pick's Priority, not a distance. For example, with 100
			// needed, candidates (distance 120, priority 3, 2 tracks) and then (150, 5, 2) pick
			// the first and then replace it with the second.
			foreach (Route route in list)
			{
				if (route.OverlapDistance >= neededlength)
				{
					if (r == null)
					{
						r = route;
						overlapDistance = route.Priority;
						numberOfTracks = route.NumberOfTracks;
					}
				}
				if (r != null && route.OverlapDistance >= neededlength)
				{
					if (route.NumberOfTracks <= numberOfTracks)
					{
						if (route.Priority > overlapDistance)
						{
							r = route;
							overlapDistance = route.Priority;
							numberOfTracks = route.NumberOfTracks;
						}
					}
				}
			}
			return r;
		}

		/// <summary>
		/// The route is filed under both keys, so a route with an end button and an end signal can
		/// be found either way.
		/// </summary>
		private void AddToRouteIndex(Route r)
		{
			KeyValuePair<Signal, EndButton> key = new KeyValuePair<Signal, EndButton>(r.StartSignal, r.EndButtonForRoute);
			if (this.indexedRoutes.ContainsKey(key) == false)
			{
				this.indexedRoutes.Add(key, new List<Route>());
			}
			this.indexedRoutes[key].Add(r);

			KeyValuePair<Signal, Signal> keysig = new KeyValuePair<Signal, Signal>(r.StartSignal, r.EndSignalForRoute);
			if (this.indexedSigRoutes.ContainsKey(keysig) == false)
			{
				this.indexedSigRoutes.Add(keysig, new List<Route>());
			}
			this.indexedSigRoutes[keysig].Add(r);
		}

		/// <summary>
		/// An unknown key gives a new empty list, never null.
		/// </summary>
		private List<Route> IndexedRoutesFor(Signal s, EndButton e)
		{
			KeyValuePair<Signal, EndButton> key = new KeyValuePair<Signal, EndButton>(s, e);
			if (this.indexedRoutes.ContainsKey(key))
			{
				return this.indexedRoutes[key];
			}
			return new List<Route>();
		}

		private List<Route> IndexedRoutesFor(Signal s, Signal e)
		{
			KeyValuePair<Signal, Signal> key = new KeyValuePair<Signal, Signal>(s, e);
			if (this.indexedSigRoutes.ContainsKey(key))
			{
				return this.indexedSigRoutes[key];
			}
			return new List<Route>();
		}

		/// <summary>
		/// Returns the first route in list order that starts at the signal, or null.
		/// </summary>
		public Route FindRoute(Signal startSignal)
		{
			return this.routes.Find(delegate(Route r) { return r.StartSignal == startSignal; });
		}

		public List<Route> FindOverlapRoutes(Signal startSignal)
		{
			return this.overlapRoutes.FindAll(delegate(Route r) { return r.StartSignal == startSignal; });
		}


		private List<Route> FindRoutes(EndButton eb)
		{
			return this.routes.FindAll(delegate(Route r) { return r.EndButtonForRoute == eb; });
		}

		internal List<Route> FindRoutes(Signal s)
		{
			return this.routes.FindAll(delegate(Route r) { return r.StartSignal == s; });
		}

		internal List<Route> FindRoutes(Signal s, EndButton e)
		{
			return routes.FindAll(delegate(Route r) { return r.StartSignal == s && r.EndButtonForRoute == e; });
		}

		internal List<Route> FindRoutes(Signal start, Signal end)
		{
			return this.routes.FindAll(delegate(Route r) { return r.StartSignal == start && r.EndSignalForRoute == end; });
		}

		internal List<Route> FindRoutes(Signal start, Signal end, Route.RouteType TypeOfRoute)
		{
			return this.routes.FindAll(delegate(Route r) { return r.StartSignal == start && r.EndSignalForRoute == end && TypeOfRoute == r.TypeOfRoute; });
		}

		private List<Route> FindRoutes(Signal start, EndButton endButton, Route.RouteType TypeOfRoute)
		{
			return this.routes.FindAll(delegate(Route r) { return r.StartSignal == start && r.EndButtonForRoute == endButton && TypeOfRoute == r.TypeOfRoute; });
		}

		/// <summary>
		/// Uses the index, so only routes generated by the constructor are seen. rc holds the check
		/// of the last candidate, not of the chosen route. routesExist is raised whenever any
		/// candidate existed, even if none was settable.
		/// </summary>
		public Route FindRouteInactiveSignal(Signal startSignal, EndButton endButtonAtSignal, out Interlocking.RouteCheck rc)
		{
			Route r = null;
			rc = new Interlocking.RouteCheck();
			List<Route> settableroutes = new List<Route>();
			int hCount = 0;

			foreach (Route rut in IndexedRoutesFor(startSignal, endButtonAtSignal))
			{
				hCount += 1;
				if (StandardCheckIgnoreSignal(simulation, rut, out rc))
				{
					settableroutes.Add(rut);
				}
			}
			if (hCount > 0)
				rc.routesExist = true;
			r = FindBestRoute(settableroutes);
			return r;
		}

		public Route FindRouteInactiveSignal(Signal startSignal, Signal endSignal, out Interlocking.RouteCheck rc)
		{
			Route r = null;
			rc = new Interlocking.RouteCheck();
			List<Route> settableroutes = new List<Route>();
			int hCount = 0;
			foreach (Route rut in IndexedRoutesFor(startSignal, endSignal))
			{
				hCount += 1;
				if (StandardCheckIgnoreSignal(simulation, rut, out rc))
				{
					settableroutes.Add(rut);
				}
			}
			if (hCount > 0)
				rc.routesExist = true;
			r = FindBestRoute(settableroutes);
			return r;
		}

		/// <summary>
		/// Scans all routes in list order. Only inactive candidates are checked, and rc keeps the
		/// result of the last one checked. The best settable route is returned, or null.
		/// </summary>
		public Route FindRoute(Signal startSignal, Signal endSignal, out Interlocking.RouteCheck rc)
		{
			Route r = null;
			rc = new Interlocking.RouteCheck();
			List<Route> settableroutes = new List<Route>();
			int hCount = 0;

			foreach (Route rut in this)
			{
				if (rut.StartSignal == startSignal && rut.EndSignalForRoute == endSignal)
				{
					hCount += 1;
					DoCheckOrReportProblem(rut, settableroutes, ref rc);
				}
			}
			if (hCount > 0)
				rc.routesExist = true;

			r = FindBestRoute(settableroutes);


			return r;
		}

		/// <summary>
		/// An active route is skipped, and rc is left as it was.
		/// </summary>
		private void DoCheckOrReportProblem(Route r, List<Route> settableroutes, ref Interlocking.RouteCheck rc)
		{
			if (r.Active == false)
			{
				if (StandardCheck(simulation, r, out rc))
				{
					settableroutes.Add(r);
				}
			}
		}

		public Route FindRoute(Signal startSignal, EndButton endButtonAtSignal, out Interlocking.RouteCheck rc)
		{
			Route r = null;
			rc = new Interlocking.RouteCheck();
			List<Route> settableroutes = new List<Route>();

			int hCount = 0;

			foreach (Route rut in this)
			{
				if (rut.StartSignal == startSignal && rut.EndButtonForRoute == endButtonAtSignal)
				{
					hCount += 1;
					DoCheckOrReportProblem(rut, settableroutes, ref rc);
				}
			}
			if (hCount > 0)
				rc.routesExist = true;

			r = FindBestRoute(settableroutes);



			return r;
		}

		/// <summary>
		/// Returns the first inactive route from the signal, in list order, whose switch, movement,
		/// flank, block, opposite signal and cooperation checks are clear. Priority plays no part.
		/// </summary>
		public Route FindVCVLRoute(Signal startSignal)
		{
			Route r = null;

			foreach (Route rut in this)
			{
				if (rut.StartSignal == startSignal)
				{
					if (rut.Active == false)
					{
						Interlocking.RouteCheck rc = CheckRoute(simulation, rut);
						if (rc.switchesCheck == true && rc.oppositeMovement == false && rc.flankingAvailable == true && rc.autoblocksectionProblem == false &&
							rc.oppositeSignalProblem == false && rc.cooperationProblem == false)
						{
							r = rut;
							break;
						}
					}
				}
			}
			return r;
		}

		/// <summary>
		/// Routes from the signal that end at a virtual end.
		/// </summary>
		internal List<Route> FindVirtualRoutes(Signal s)
		{
			List<Route> result = this.routes.FindAll(delegate(Route r)
			{
				bool satisfies = true;
				if (r.StartSignal != s)
				{
					satisfies = false;
				}
				if (r.EndsAtVirtual == false)
				{
					satisfies = false;
				}
				return satisfies;
			});
			return result;
		}

		/// <summary>
		/// Scans in list order. A route replaces the pick only when its priority is strictly higher
		/// and it has no more items. For example, (priority 2, 5 items), (3, 4) and (4, 6) give the
		/// second, because the third has more items. An empty list gives null.
		/// </summary>
		internal Route FindBestRoute(List<Route> list)
		{
			Route r = null;
			int priorityInd = int.MinValue;
			int switchindex = int.MaxValue;
			foreach (Route route in list)
			{
				if (route.Priority > priorityInd && route.ItemsArray.Count <= switchindex)
				{
					r = route;
					priorityInd = route.Priority;
					switchindex = route.ItemsArray.Count;
				}
			}
			return r;
		}

		/// <summary>
		/// Orders by descending Priority, the reverse of RouteSorter.
		/// </summary>
		public static int SortRoute(Route A, Route B)
		{
			return B.Priority.CompareTo(A.Priority);
		}

		public IList<Route> FindMatchingRoutes(Signal startSignal)
		{
			List<Route> r = new List<Route>();
			foreach (Route rut in this)
			{
				if (rut.StartSignal == startSignal)
				{
					r.Add(rut);
				}
			}
			return r;
		}

		public IList<Route> FindMatchingRoutes(Signal startSignal, Route.RouteType RouteType)
		{
			List<Route> r = new List<Route>();
			foreach (Route rut in this)
			{
				if (rut.StartSignal == startSignal)
				{
					if (rut.TypeOfRoute == RouteType)
					{
						r.Add(rut);
					}
				}
			}
			return r;
		}

		internal IList<SuperRoute> FindMatchingSuperRoutes(Signal signal)
		{
			return this.SuperRoutes.FindAll(delegate(SuperRoute sr) { return sr.StartSignal == signal; });
		}

		/// <summary>
		/// Keeps routes that pass ShuntCheck and, when their end signal is at stop, whose overlap
		/// passes too. Each route appears once, in input order.
		/// </summary>
		internal IList<Route> CheckRoutesForAccessibilityDE(IList<Route> routes)
		{
			List<Route> result = new List<Route>();
			foreach (Route rut in routes)
			{
				bool succeeded = true;
				if (ShuntCheck(rut, simulation))
				{
					if (rut.OverlapRoute != null && rut.EndSignalForRoute != null && rut.EndSignalForRoute.IsStop == true)
					{
						if (ShuntCheck(rut.OverlapRoute, simulation) == false)
						{
							succeeded = false;
						}
					}
					if (succeeded == true)
					{
						if (result.Contains(rut) == false)
						{
							result.Add(rut);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps routes with no occupied track among their items.
		/// </summary>
		internal List<Route> RemoveOccupiedRoutes(List<Route> routes)
		{
			List<Route> result = new List<Route>();
			foreach (Route rut in routes)
			{
				bool succeeded = true;

				foreach (RenviRen.Interlocking.RouteItem ri in rut.Items)
				{
					if (ri.AsTrack != null && ri.AsTrack.Occupied == true)
					{
						succeeded = false;
						break;
					}
				}
				if (succeeded)
				{
					result.Add(rut);
				}
			}
			return result;
		}

		/// <summary>
		/// The two flags of a request, kept with a queued route in ToCallShuntRoutes, passed to
		/// PrepareRouteGermany when it is due, and saved with that dictionary.
		/// </summary>
		[Serializable()]
		public struct RouteSettingVariables
		{
			internal bool ViaRouteRequested;
			internal bool RouteToCatlessTrackRequested;
		}
	}
}
