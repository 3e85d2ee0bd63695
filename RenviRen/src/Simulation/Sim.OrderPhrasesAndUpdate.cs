/*
 * Turns movement orders into readable phrases by filling template tokens, and runs one step of the
 * simulation on each timer tick. The phrase builders walk a token array and swap known tokens for
 * live values, such as STATION, TRACK, IDs, directions and vehicle names. Other tokens are padded
 * with spaces, and the result is tidied by PhraseFormat. The uncouple helpers map a coupling index
 * to the two cars beside it, and to their 1-based positions, according to the consist's direction.
 * Update runs inside one multiplayer collection window: it updates infrastructure, redraws
 * blinking panel elements on an 800 ms cycle, runs due delayed tasks, triggers random failures,
 * moves and removes consists, and drives auto routes, alarms and sounds.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Drawing.Drawing2D;
using RenviRen.UI;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Infrastructure.Bridges;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Common.Helpers;
using Common.Multiplayer.MPTypes;
using RenviRen.GamePlay.FreeShunting;

namespace RenviRen.Simulation
{
	public partial class Sim
	{
		/// <summary>
		/// Each template token is compared whole and case-sensitively. STATION becomes the
		/// localized station name, and TRACK the friendly name of the track found by its
		/// description, or the unspecified text when the order names none. Any other token is
		/// copied with a space on each side so words stay apart. Example: tokens {"Turn at",
		/// "STATION", "track", "TRACK"} give "Turn at &lt;station&gt; track &lt;track&gt;".
		/// </summary>
		private string ConvertTurnAroundOrderToPhrase(MovementOrders.TurnaroundOrder order, string[] template)
		{
			System.Text.StringBuilder phrase = new System.Text.StringBuilder();
			
			foreach (string step in template)
			{
				bool replaced = false;
				if (step == "STATION")
				{
					phrase.Append(GetStationName(order.Station, Loc.Language));
					replaced = true;
				}
				
				if (step == "TRACK")
				{
					if (string.IsNullOrEmpty(order.Track))
						phrase.Append(unspecified);
					else
						phrase.Append(this.TrackByDescription(order.Track).FriendlyName);
					replaced = true;
				}
				
				// The replaced flag makes sure only unmatched tokens are echoed; a matched token
				// must not also be copied literally.
				if (!replaced)
					phrase.Append(" " + step + " ");
			}
			
			return PhraseFormat(phrase);
		}
		
		/// <summary>
		/// Uses the same token scheme as the turnaround phrase, with three additions. SECONDID and
		/// NEWID are inserted without padding, so their spacing comes from the padded literal
		/// tokens around them. DIRECTION is drawn as an arrow: Left gives " &lt;-- " and any other
		/// direction " --&gt; ".
		/// </summary>
		private string ConvertCoupleOrderToPhrase(MovementOrders.CoupleOrder order, string[] template)
		{
			System.Text.StringBuilder phrase = new System.Text.StringBuilder();
			
			foreach (string step in template)
			{
				bool replaced = false;
				if (step == "STATION")
				{
					phrase.Append(GetStationName(order.Station, Loc.Language));
					replaced = true;
				}
				if (step == "SECONDID")
				{
					phrase.Append(order.ID_Partner);
					replaced = true;
				}
				if (step == "NEWID")
				{
					phrase.Append(order.NewID);
					replaced = true;
				}
				
				if (step == "DIRECTION")
				{
					if (order.Direction == RenviRen.Vehicles.Direction.Left)
						phrase.Append(" <-- ");
					else
						phrase.Append(" --> ");
					replaced = true;
				}
				
				if (step == "TRACK")
				{
					if (string.IsNullOrEmpty(order.Track))
						phrase.Append(unspecified);
					else
						phrase.Append(this.TrackByDescription(order.Track).FriendlyName);
					replaced = true;
				}
				
				if (!replaced)
					phrase.Append(" " + step + " ");
			}
			
			return PhraseFormat(phrase);
		}
		
		/// <summary>
		/// Vehicles and Direction describe the consist as it is now. They are used only by the
		/// VEHLEFT, VEHRIGHT and CHOOSEINDEX tokens, which resolve order.UncoupleIndex against that
		/// car list; every other token comes from the order itself.
		/// </summary>
		private string ConvertUncoupleOrderToPhrase(RollingStockList Vehicles, RenviRen.Vehicles.Direction Direction, MovementOrders.UncoupleOrder order, string[] template)
		{
			System.Text.StringBuilder phrase = new System.Text.StringBuilder();
			
			foreach (string step in template)
			{
				bool replaced = false;
				if (step == "STATION")
				{
					phrase.Append(GetStationName(order.Station, Loc.Language));
					replaced = true;
				}
				
				if (step == "DIRECTIONLEFT")
				{
					if (order.DirectionLeft == RenviRen.Vehicles.Direction.Left)
						phrase.Append(" <-- ");
					else
						phrase.Append(" --> ");
					replaced = true;
				}
				if (step == "DIRECTIONRIGHT")
				{
					if (order.DirectionRight == RenviRen.Vehicles.Direction.Left)
						phrase.Append(" <-- ");
					else
						phrase.Append(" --> ");
					replaced = true;
				}
				
				if (step == "IDLEFT")
				{
					phrase.Append(order.LeftID);
					replaced = true;
				}
				
				if (step == "IDRIGHT")
				{
					phrase.Append(order.RightID);
					replaced = true;
				}
				
				if (step == "TRACK")
				{
					if (string.IsNullOrEmpty(order.Track))
						phrase.Append(unspecified);
					else
						phrase.Append(this.TrackByDescription(order.Track).FriendlyName);
					replaced = true;
				}
				
				if (step == "VEHLEFT")
				{
					// The name stays "???" for a one-car consist. It also stays "???" when the
					// lookup throws, for example on an index outside the car list, so a phrase is
					// still produced.
					string veh = "???";
					try 
					{
						if (Vehicles.CarCount > 1)
						{
							veh = ComputeUncoupleLeftVehicle(Vehicles, Direction, order.UncoupleIndex);
						}
					}
					catch
					{}
					
					phrase.Append(" " + veh + " ");
					replaced = true;
				}
				
				if (step == "VEHRIGHT")
				{
					string veh = "???";
					try 
					{
						if (Vehicles.CarCount > 1)
						{
							veh = ComputeUncoupleRightVehicle(Vehicles, Direction, order.UncoupleIndex);
						}
					}
					catch
					{}
					
					phrase.Append(" " + veh + " ");
					replaced = true;
				}
				
				// Unlike the vehicle tokens this call is not guarded, but it makes no list lookup;
				// it only reads CarCount.
				if (step == "CHOOSEINDEX")
				{
					phrase.Append(" " + ComputeUncoupleIndices(Vehicles, Direction, order.UncoupleIndex) + " ");
					replaced = true;
				}
				
				if (!replaced)
					phrase.Append(" " + step + " ");
			}
			
			return PhraseFormat(phrase);
		}
		
		/// <summary>
		/// Overload that takes the car list and current direction from the consist.
		/// </summary>
		public static string ComputeUncoupleIndices(Vehicles.Consist Train, int uncoupleIndex)
		{
			return ComputeUncoupleIndices(Train.Vehicles, Train.CurrentDirection, uncoupleIndex);
		}
		
		/// <summary>
		/// Turns the 0-based coupling index into the 1-based positions of the two cars on either
		/// side of it, ordered for the travel direction. Example: index 2 gives cars 3 and 4, shown
		/// as "3 - 4" for Left and "4 - 3" otherwise. A one-car consist has no coupling to choose,
		/// so placeholders are returned.
		/// </summary>
		public static string ComputeUncoupleIndices(RollingStockList Vehicles, RenviRen.Vehicles.Direction Direction, int uncoupleIndex)
		{
			if (Vehicles.CarCount > 1)
			{
				int right = uncoupleIndex + 1;
				right += 1;
				uncoupleIndex += 1;
				
				if (Direction == RenviRen.Vehicles.Direction.Left)
					return (uncoupleIndex) + " - " + (right);
				else
					return (right) + " - " + (uncoupleIndex);
			}
			else
				return " ??? - ??? ";
			
		}
		
		/// <summary>
		/// Overload reading the car list and direction from the consist.
		/// </summary>
		public static string ComputeUncoupleLeftVehicle(Vehicles.Consist Train, int uncoupleIndex)
		{
			return ComputeUncoupleLeftVehicle(Train.Vehicles, Train.CurrentDirection, uncoupleIndex);
		}
		
		public static string ComputeUncoupleRightVehicle(Vehicles.Consist Train, int uncoupleIndex)
		{
			return ComputeUncoupleRightVehicle(Train.Vehicles, Train.CurrentDirection, uncoupleIndex);
		}
		
		/// <summary>
		/// Picks the car on the left of the coupling. Facing Right, the list is read from its
		/// start, so index i selects car i+1. Facing Left, it is read from the other end, so with 5
		/// cars and index 1 it selects car 5-1-1 = 3. No bounds check is made;
		/// ConvertUncoupleOrderToPhrase catches out-of-range lookups.
		/// </summary>
		public static string ComputeUncoupleLeftVehicle(RollingStockList Vehicles, RenviRen.Vehicles.Direction Direction, int uncoupleIndex)
		{
			if (Direction == RenviRen.Vehicles.Direction.Right)
				return Vehicles[uncoupleIndex + 1].Description;
			else
				return Vehicles[((Vehicles.CarCount - uncoupleIndex) - 1)].Description;
		}
		
		/// <summary>
		/// Picks the partner of the left car: car i when facing Right. Facing Left it is car
		/// CarCount-i-2, which for 5 cars and index 1 is car 2, next to the left car 3. The two
		/// results are therefore neighbours in the list.
		/// </summary>
		public static string ComputeUncoupleRightVehicle(RollingStockList Vehicles, RenviRen.Vehicles.Direction Direction, int uncoupleIndex)
		{
			if (Direction == RenviRen.Vehicles.Direction.Right)
				return Vehicles[uncoupleIndex].Description;
			else
				return Vehicles[((Vehicles.CarCount - (uncoupleIndex + 1)) - 1)].Description;
		}
		
		/// <summary>
		/// Fills STATION with the order's raw Station value rather than a localized name, unlike
		/// the other phrase builders; TRACK follows the same rule as elsewhere.
		/// </summary>
		private string ConvertCallOrderToPhrase(MovementOrders.CallOrder callOrder, string[] template)
		{
			System.Text.StringBuilder phrase = new System.Text.StringBuilder();
			
			foreach (string step in template)
			{
				bool replaced = false;
				if (step == "STATION")
				{
					phrase.Append(callOrder.Station);
					replaced = true;
				}
				
				if (step == "TRACK")
				{
					if (string.IsNullOrEmpty(callOrder.Track))
						phrase.Append(unspecified);
					else
						phrase.Append(this.TrackByDescription(callOrder.Track).FriendlyName);
					replaced = true;
				}
				
				if (!replaced)
					phrase.Append(" " + step + " ");
			}
			
			return PhraseFormat(phrase);
		}
		
		/// <summary>
		/// Trims the ends and collapses the double spaces left where two padded tokens meet. The
		/// replacement is a single pass, so a run of four spaces becomes two rather than one.
		/// </summary>
		private static string PhraseFormat(System.Text.StringBuilder phrase)
		{
			return phrase.ToString().Trim().Replace("  ", " ");
		}
		
		/// <summary>
		/// Joins the friendly names of the described tracks with ", " in list order; an empty list
		/// gives an empty string.
		/// </summary>
		public string PrettyPrintTargetOrderTracks(List<string> tracks)
		{
			System.Text.StringBuilder res = new System.Text.StringBuilder();
			foreach (string descr in tracks)
			{
				if (res.Length > 0)
					res.Append(", ");
				Track track = this.TrackByDescription(descr);
				
				res.Append(track.FriendlyName);
			}
			
			return res.ToString();
		}

		/// <summary>
		/// Each timer tick runs one full simulation step.
		/// </summary>
		private void timer_OnTick(object sender, EventArgs e)
		{
			Update();
		}
		
		/// <summary>
		/// Stays false until the first Update finishes; that first call also registers every
		/// consist on the tracks it occupies.
		/// </summary>
		public bool HasUpdatedAtLeastOnce { get; set; }
		
		/// <summary>
		/// Order matters here. Crossings and route helpers are reset before consists move, and path
		/// info is reset before paths are rebuilt. TimeToUpdatePaths is only pushed forward near
		/// the end, so all three checks against it in one call agree.
		/// </summary>
		public void Update()
		{
			// Opens the window in which panel changes are gathered for multiplayer;
			// EndCollectPanelUpdates near the end closes it.
			this.Multiplayer.BeginCollectPanelUpdates();
			
			foreach (BridgeGroup bg in this.Bridges)
			{
				bg.Update();
			}
			
			foreach (AutomaticBlock ab in this.AutomaticBlocks)
			{
				ab.Update();	
			}
			
			// Foot bridge signals are updated on every seventh call: the counter goes from 1 to 6
			// without action, then reaches 7, fires and resets to 0.
			footBridgeCounter += 1;
			if (footBridgeCounter > 6)
			{
				footBridgeCounter = 0;
				foreach (MidfootbridgeSignal fbs in FootBridgeSignals)
				{
					fbs.Update(timer.Now);
				}
			}
			
			// Blink phase. It runs once the timer passes blinkTarget and schedules the next phase
			// 800 ms later. flop flips at the end of each phase, so elements drawn from it
			// alternate between two looks.
			if (timer.Now >= blinkTarget)
			{
				// Blinking
				blinkTarget = timer.Now + TimeSpan.FromMilliseconds (800.0);
				
				// lockedPanel and MagnifierLockCount bracket the drawing below and are restored
				// before the final redraw.
				lockedPanel = true;
				MagnifierLockCount += 1;
				bool anyredraw = false;
				
				// An internal lock in the Off state is redrawn and its area invalidated. It is
				// registered once with multiplayer as blinking between On and Off, and the
				// registration is removed when it leaves Off. The hash is built from the Off look,
				// so it names the same lock in every phase.
				foreach (InternalLock il in InternalLocks)
				{
					string hash = ComputeHash(il.Location, "InternalLock", "Off");
					if (il.LightState == InternalLock.State.Off)
					{
						Rectangle rect = this.DrawInternalLock(il);
						
						panel.canvas.Invalidate(rect);
						// With BLOOMEXPERT on, the same area is copied into the halo image so the
						// glow layer matches the canvas.
						if ((bool)this.Settings["BLOOMEXPERT"])
						{
							Compositing.Operations.StraightCopy((Bitmap)panel.canvas.Image, rect,
							                                    (Bitmap)panel.haloBox.Image, rect);
							panel.haloBox.Invalidate(rect);
						}
						
						if (!this.Multiplayer.IsBlinking(hash))
							this.Multiplayer.AddBlinking(new Common.Multiplayer.MPTypes.Blinking(hash, il.Location,
							                                                                     new object[] {"InternalLock", "On"},
							                                                                     new object[] {"InternalLock", "Off"}, 
							                                                                     switchKeyLightTree.Name));
					}
					else
					{
						if (this.Multiplayer.IsBlinking(hash))
							this.Multiplayer.RemoveBlinking(hash);
					}
				}
				
				// Ends the random failures set further down. A defective lamp works again after
				// its time, and a placed short circuit is removed with its time reset to MinValue.
				// Because this runs only in the blink phase, expiry is checked about every 800 ms.
				foreach (Track track in tracks)
				{
					if (track.LampIsDefective && timer.Now > track.TimeLampWillBeActiveAgain)
						track.LampIsDefective = false;
					
					if (track.ShortCutPlaced && timer.Now > track.TimeSpontanuousOccupationDisappears)
					{
						track.RemoveShortCut();
						track.TimeSpontanuousOccupationDisappears = DateTime.MinValue;
					}
				}
				
				foreach (UI.Buttons.CoopButton btn in this.coopButtons)
				{
					// Enabled co-op buttons flash only while COOPEXPERT is off: drawn Enabled on
					// one phase and Off on the other.
					if (btn.ButtonState == UI.Buttons.CoopButton.State.Enabled && (bool)this.Settings["COOPEXPERT"] == false)
					{
						string shiftLock = UI.Buttons.CoopButton.State.Off.ToString();
						if (flop)
							shiftLock = UI.Buttons.CoopButton.State.Enabled.ToString();
						
						this.FastDraw(new object[] {"CoopButton", shiftLock}, btn.Location, this.coopButtonTree);
						anyredraw = true;
					}
				}

				// VNX switches are redrawn only while moving between normal and reverse.
				foreach (Switch sw in this.switches)
				{
					if (sw.Type == Switch.SwitchType.VNX)
						if (sw.SwitchStateRealLife == Switch.State.GoingToNormal || sw.SwitchStateRealLife == Switch.State.GoingToReverse)
						{
							DrawSwitch(sw);
							anyredraw = true;
						}
				}

				foreach (GLock gl in this.GLocks)
				{
					if (gl.IsFlashing)
					{
						this.DrawGLock(gl);
						anyredraw = true;
					}
				}

				foreach (BridgeGroup bg in this.Bridges)
				{
					foreach (Bridge b in bg.Bridges)
					{
						if (b.IsFlashing)
						{
							this.DrawBridge(b);
							anyredraw = true;
						}
					}
				}
				
				// A blinking free-shunt button is drawn in its current phase and registered once
				// with multiplayer with both phase states. The hash uses fixed Up and Default
				// values, so it stays the same across phases and positions. When blinking stops,
				// the removal carries a final update showing the current light state.
				foreach (UI.Buttons.FreeShunt btn in this.freeShuntSwitches)
				{
					if (btn.IsBlinking)
					{
						object[] target = new object[] {"FreeShunting", btn.Position.ToString(), btn.GetLightState(flop)};
						this.FastDraw(target, btn.Location, this.freeShuntTree);
						
						string hash = ComputeHash(btn.Location, "FreeShunting", "Up", "Default");
						if (!this.Multiplayer.IsBlinking(hash))
							this.Multiplayer.AddBlinking(new Blinking(hash, btn.Location,
							                                          new object[] {"FreeShunting", btn.Position.ToString(), btn.GetLightState(!flop)}, 
							                                          new object[] {"FreeShunting", btn.Position.ToString(), btn.GetLightState(flop)}, 
							                                          freeShuntTree.Name));
						
						anyredraw = true;
					}
					else
					{
						string hash = ComputeHash(btn.Location, "FreeShunting", "Up", "Default");
						if (this.Multiplayer.IsBlinking(hash))
						{
							this.Multiplayer.RemoveBlinking(hash, new PanelUpdate(new object[] {"FreeShunting", btn.Position.ToString(), btn.GetLightState(flop)}, btn.Location, freeShuntTree.Name, false));
						}
					}
				}
				
				lockedPanel = false;
				MagnifierLockCount -= 1;
				// Only the loops that set anyredraw cause a full invalidation of both layers and a
				// magnifier notice; internal locks invalidate their own rectangles above.
				if (anyredraw)
				{
					panel.canvas.Invalidate();
					panel.haloBox.Invalidate();
					
					NotifyMagnifier(panel.canvas.Bounds);
				}
				
				flop = !flop;
			}
			
			foreach (RRCrossingGroup rrg in crossingGroups)
			{
				rrg.ResetCrossingsBeforeTrainUpdate();
			}
			foreach (Track t in tracks)
			{
				t.ResetRouteHelper();
			}
			
			// Path info is wiped here and rebuilt further down under the same condition, before
			// TimeToUpdatePaths moves on.
			if (timer.Now > TimeToUpdatePaths)
			{
				foreach (Track track in tracks)
				{
					track.ResetPathInfo();
				}
			}
			this.routeList.GermanCheckLoop(this);
			
			// On the first call only, MagnifierLockCount is raised once, and nothing in this
			// method lowers it again.
			if (!once)
			{
				once = true;
				MagnifierLockCount += 1;
			}
			
			
			// Perform the scheduled tasks
			if (delayedDelegates.Count > 0)
			{
				// i advances only when an entry stays; after a removal, the next entry has moved
				// into slot i. A Time entry runs once its CallTime is reached, and a Condition
				// entry once ConditionsMet holds. Each entry is removed right after it runs, so it
				// fires once.
				for (int i = 0; i < this.delayedDelegates.Count; )
				{
					DelayedDelegate dd = this.delayedDelegates[i];
					switch (dd.DelayType)
					{
					case DelayedDelegate.DelayedDelegateType.Time:
						if (dd.CallTime <= this.timer.Now)
						{
							dd.Call();
							this.delayedDelegates.Remove(dd);
						}
						else
						{
							i++;
						}
						break;
					case DelayedDelegate.DelayedDelegateType.Condition:
						if (dd.ConditionsMet)
						{
							dd.Call();
							this.delayedDelegates.Remove(dd);
						}
						else
						{
							i++;
						}
						break;
					}
				}
			}
			
			// Scenario
			if (this.schedule != null)
				this.schedule.Update();
			
			// Miscellaneous
			this.greasing.Update();
			this.works.Update();
			
			// Random failures:
			if (this.NextFailureTime == DateTime.MaxValue)
				ScheduleFailure();
			
			// MaxValue marks that no failure is scheduled, so resetting it here makes the next
			// call schedule a new one. Example: with IRREGULARITIES at 20 and Likely at 60, the
			// emergency-brake band is chosen, and it fires only if RandLimit is below 18.
			if (this.NextFailureTime < timer.Now)
			{
				this.NextFailureTime = DateTime.MaxValue;
				
				// Possible issues:
				// 1 - Power is off
				// 2 - Half Power is off
				// 3 - The Emergency Brake fails to release
				// 4 - A catenary power failure occurs
				// 5 - A lamp is drawn as broken
				// 6 - A random track circuit is occupied
				
				int Likely = RandomProvider.Next(0, POORVISIBILITYMAXAT100);
				
				double RandLimit = RandomProvider.Next(0, POORVISIBILITYMAXAT100);
				// An IRREGULARITIES setting of 0 turns off every failure kind below, since all of
				// them need a chosen consist and Irregularities above 0.
				double Irregularities = (int)this.Settings["IRREGULARITIES"] ;
				
				// Pick a vehicle
				Vehicles.Consist rand = this.consistList.RandomDefectable(RandomProvider);
				
				// A consist on a spawn point with a driver, or whose last track is a stack, is
				// dropped, and no failure happens this time.
				if (rand != null)
				{
					if (rand.On.Last.TrackType == Track.Type.SpawnPoint && rand.HasDriver)	// Don't anger players
						rand = null;
					if (rand != null && rand.On.Last.IsStack)
						rand = null;
				}
				
				if (rand != null && Irregularities > 0)
				{
					// Likely picks the failure kind by band, then RandLimit decides whether it
					// happens. The full, partial and brake bands compare RandLimit with 1, 0.5 and
					// 0.9 times Irregularities. The catenary, lamp and short-circuit bands make no
					// such check.
					if (Likely < POORVISIBILITYMIN)
					{
						if (RandLimit < Irregularities)
						{
							rand.TriggerFullPowerLoss();
							
							// Chance of Catenary Fireball
							double Caten = RandomProvider.Next(0, POORVISIBILITYMAXAT100);
							// A full power loss may also short the catenary when a third draw is
							// 60 or less.
							if (Caten <= 60)
							{
								rand.AttemptToShortcutCatenary();
							}
						}
					}
					else if (Likely < 50)
					{
						if (RandLimit < (Irregularities * 0.50))
						{
							rand.TriggerPartialPowerLoss();
						}
					}
					else if (Likely < 75)
					{
						if (RandLimit < (Irregularities * 0.90))
						{
							rand.TriggerDefectiveEmergencyBrake();
						}
					}
					else if (Likely < 85)
					{
						// Catenary failure
						if ((!(bool)this.Settings["CATENARYEXPERT"]) && this.catenarySuperGroups.Count > 0)
						{
							int MagnetBoomBaby = RandomProvider.Next(0, this.catenarySuperGroups.Count - 1);
							int Babylen = RandomProvider.Next(120, 720);
							
							this.catenarySuperGroups[MagnetBoomBaby].TriggerFailure(Babylen);
						}
					}
					else if (Likely < 90)
					{
						// The lamp on the consist's first track is marked defective for a random
						// 30 to 120 minutes, and the blink phase clears it afterwards.
						rand.On.First.LampIsDefective = true;
						rand.On.First.TimeLampWillBeActiveAgain = timer.Now.AddMinutes(RandomProvider.Next(30, 120));
					}
					else
					{
						// The short circuit on the last track lasts a random 120 to 600 seconds
						// and is removed by the blink phase.
						rand.On.Last.PlaceShortCut();
						rand.On.Last.TimeSpontanuousOccupationDisappears = timer.Now.AddSeconds(RandomProvider.Next(120, 600));
					}
				}
			}
			
			this.DoScenarioIrregularities();
			this.UpdateWeather();
			
			if (timer.Now > TimeToUpdatePaths)
			{
				// UpdatePathsV2 rebuilds path info for every consist, and afterwards each track
				// holding more than one entry is sorted.
				for (int pass = 0; pass < 1; pass++)
				{
					foreach (Vehicles.Consist tr in consistList)
					{
						tr.UpdatePathsV2();
					}
				}
				foreach (Track track in tracks)
				{
					if (track.PathInfo.Count > 1)
						track.PathInfo.Sort();
				}
			}
			
			// Past this point, no more calls to UpdatePaths PLEASE. ----------------------------------------------------------
			
			var toKill = new List<Vehicles.Consist>();
			List<Vehicles.Consist> toKillTemporarily = null;
			// Consists are only collected here and removed after the loop, so consistList is not
			// changed while being walked. A NullReferenceException from one consist is swallowed
			// and leaves it in the list for this call.
			foreach (Vehicles.Consist tr in consistList)
			{
				bool callOnKill = false;
				try
				{
					callOnKill = tr.Update(timer.Now);
				}
				catch (NullReferenceException)
				{
					// Don't crash the game, just because there was a random null reference exception...
				}
				if (callOnKill || tr.Terminated)
				{
					toKill.Add(tr);
				}
				else
				{
					// A live consist with a free-shunt order is also taken out of the list, but
					// through KillTemporarily instead of Kill.
					if (tr.CurrentFreeShuntOrder != null)
					{
						if (toKillTemporarily == null)
						{
							toKillTemporarily = new List<Consist>();
						}
						toKillTemporarily.Add(tr);
					}
				}
			}
			foreach (Vehicles.Consist kill in toKill)
			{
				// Only consists that asked to be removed through Update, not already terminated
				// ones, get the wrong-line checks. Ending away from the wrong-line target, or on a
				// track reserved for another ID, calls EndSevere.
				if (!kill.Terminated)
				{
					if (kill.WrongLineTargetTrack != null)
					{
						if (kill.WrongLineTargetTrack != kill.On.Last || (kill.On.Last.WrongLineReserved != null && kill.On.Last.WrongLineReserved != kill.ID))
						{
							EndSevere(Loc.Get(90, "Dangerous!"), Loc.Get(14, "Grrr!"), Loc.Get(89, StringHelper.Macro("TRAIN", kill.ID)));
						}
					}
					
					if (kill.On.Last.WrongLineWorkingIsActive)
					{
						NeighbourCallsDispatcherArrivingWrongLine(kill);
					}
				}
				
				// Removal from consistList comes before Despawn and Kill.
				this.consistList.Remove(kill.Guid);
				Despawn(kill);
				kill.Kill();
			}
			if (toKillTemporarily != null)
			{
				while (toKillTemporarily.Count > 0)
				{
					this.consistList.Remove(toKillTemporarily[0].Guid);
					toKillTemporarily[0].KillTemporarily();
					toKillTemporarily.RemoveAt(0);
				}
			}
			
			// Queued calls run first-in first-out. The count is re-read on each pass, so anything
			// queued by a call also runs before moving on.
			while (consistList.ToDoList.Count > 0)
			{
				consistList.ToDoList[0].Call();
				consistList.ToDoList.RemoveAt(0);
			}
			
			// Random Switch Locks
			if (SwitchLockTrains.Count == 0)
			{
				// With no switch-lock trains left, the spawn time is parked at MaxValue.
				TimeToSpawnSwitchLockTrains = DateTime.MaxValue;
			}
			else if (TimeToSpawnSwitchLockTrains < timer.Now && SwitchLockTrains.Count > 0)
			{
				// Only the first entry of the enumeration is tried each time; its value is a track
				// description. A successful spawn removes that entry, and the next attempt is
				// scheduled 0.5 to 1.5 minutes ahead either way.
				var en = SwitchLockTrains.GetEnumerator();
				string TryString = "";
				bool spawned = false;
				if (en.MoveNext())
				{
					// Try to spawn a train from this track
					TryString = en.Current.Key;
					
					spawned = SpawnSwitchLockTrain(en.Current.Key, this.TrackByDescription(en.Current.Value));
				}
				
				if (spawned)
				{
					// Remove the train option for this station
					if (SwitchLockTrains.ContainsKey(TryString))
						SwitchLockTrains.Remove(TryString);
				}
				
				TimeToSpawnSwitchLockTrains = FutureMinutes(.5, 1.5);
			}
			
			// Collected notepad data is pushed out once and cleared, so it is not shown again on
			// the next call.
			foreach (var kvp in consistList.NotePadData)
			{
				consistList.StabledInfoToNoteForm(kvp.Key, kvp.Value);
			}
			consistList.NotePadData.Clear();
			if (this.schedule != null)
			{
				foreach (string info in schedule.NotePadData)
				{
					schedule.PushToNoteFormPrespawnInfo(info);
				}
				schedule.NotePadData.Clear();
			}
			
			// Temperature Updates
			if (nextTemperatureUpdate <= timer.Now)
				UpdateTemperature();
			
			// AutoRoutes
			if (this.AutoRouteTimeTarget == DateTime.MinValue)
			{
				// The first call only sets a target 10 to 15 seconds ahead; auto routes are then
				// tried each time that target passes.
				this.AutoRouteTimeTarget = FutureMilliseconds(10000, 15000);
			}
			if (this.AutoRouteTimeTarget < timer.Now)
			{
				this.AutoRouteTimeTarget = FutureMilliseconds(10000, 15000);
				
				foreach (Route r in this.AutoRoutes)
				{
					// A route is tried when it is inactive or its start signal shows Activated,
					// and only if it is selected with no opposing auto route. An inactive route
					// has its start signal set to Activated before the check. It is set through
					// the interlocking only once CheckAutoRoute passes.
					if (r.StartSignal.SignalAspect == Signal.VisualAspect.Activated || !r.Active)
					{
						if (this.AutoRouteSelected(r))
						{
							if (this.NoOpposingAutoRoutes(r))
							{
								if (!r.Active)
									r.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
								
								if (RouteList.CheckAutoRoute(this, r))
								{
									if (!r.Active)
									{
										r.Active = true;
										Interlocking.Interlocking.SetRoute(this, r);
									}
								}
							}
						}
					}
				}
			}
			
			this.BuzzingIsActive = false;
			// The loop stops at the first track reporting a buzz, so BuzzingUpdate is not called
			// on the tracks after it in this call.
			foreach (Track track in tracks)
			{
				if (track.BuzzingUpdate())
				{
					this.BuzzingIsActive = true;
					break;
				}
			}
			
			// The loop sound is started or killed only on a change, not restarted on every call.
			if (this.BuzzingIsActive)
			{
				if (!this.soundManager.IsLooping("trackbuzz"))
					this.soundManager.PlayLoop("trackbuzz", this.PanLocation(650));
			}
			else
			{
				if (this.soundManager.IsLooping("trackbuzz"))
					this.soundManager.Kill("trackbuzz");
			}
			
			foreach (AIDispatcher ai in this.Neighbours)
			{
				ai.Update();
			}
			
			bool automodealarm = false;
			foreach (Signal s in this.signals)
			{
				// The alarm sounds for a signal left in auto mode after an attempt that has still
				// not cleared to proceed past its expiry time.
				if (s.AutoModeActivated && s.AutoModeAttempted && !s.IsProceed && !s.EnabledForProceed && s.AutoModeExpiryTime < this.timer.Now)
				{
					automodealarm = true;
				}
				
				// A signal out of auto mode has its attempt flag and expiry time reset.
				if (!s.AutoModeActivated && s.AutoModeExpiryTime != DateTime.MaxValue)
				{
					s.AutoModeAttempted = false;
					s.AutoModeExpiryTime = DateTime.MaxValue;
				}
			}
			this.Pedestrians.Update(this);
			
			if (automodealarm)
			{
				if (!this.soundManager.IsLooping("automodeAlarm"))
					this.soundManager.PlayLoop("automodeAlarm");
			}
			else
			{
				if (this.soundManager.IsLooping("automodeAlarm"))
					this.soundManager.Kill("automodeAlarm");
			}
			
			this.ResetGroupButtonTimers();

			foreach (Switch sw in this.switches)
			{
				sw.Update();
			}
			
			foreach (RRCrossingGroup rrg in this.crossingGroups)
			{
				rrg.UpdateRRX();
			}
			
			foreach (GLock gl in this.GLocks)
			{
				if (gl.CanUnLock())
					gl.Unlock();
			}
			
			if (Scenario != null && Scenario.IsTutorial)
			{
				// The tutorial's events are checked only once. If they are invalid, they are
				// cleared and this branch does not set ScenarioOK.
				if (!SimTutorialInformation.ScenarioChecked)
				{
					SimTutorialInformation.ScenarioChecked = true;
					if (!TutorialHasValidEvents(Scenario.TutorialEvents))
					{
						// The tutorial isn't set up properly, we'll just fall
						// through and do nothing.
						
						Scenario.TutorialEvents.Clear();
					}
					else
					{
						SimTutorialInformation.ScenarioOK = true;
					}
				}
				else if (SimTutorialInformation.ScenarioOK)
				{
					// So far so good!
					TryDoNextTutorialEvent();
				}
			}
			
			bool Hupe = false;
			
			// Each call with a pending announcement uses up one count and rings the bell. The same
			// happens when any crossing held closed is not down yet. The bell starts only when it
			// is not already playing.
			if (DirectionTrackOccupyAnnounceCount > 0)
			{
				DirectionTrackOccupyAnnounceCount -= 1;
				Hupe = true;
			}
				

			if (AnyCrossingsKeepClosedAndClosing())
				Hupe = true;
			
			if (Hupe && !soundManager.IsPlaying("BellDE"))
				soundManager.Play("BellDE");
			
			// Pushed 6 seconds ahead only now, after all path work of this call.
			if (timer.Now > TimeToUpdatePaths)
			{
				TimeToUpdatePaths = timer.Now.AddSeconds(6);
			}
			
			this.PlatformMonitorManager.Update();
			
			this.Multiplayer.EndCollectPanelUpdates();
			
			#region Initial Occupation

			// On the first call only, every consist adds its Guid to the occupying list of each
			// track it is on, skipping entries already there. ToArray walks a snapshot of the
			// list.
			if (!HasUpdatedAtLeastOnce)
			{
				foreach (Consist testC in this.consistList.ToArray())
				{
					for (int i = 0; i < testC.On.Count; i++)
					{
						Track t = testC.On[i];
						if (!t.OccupyingTrains.Contains(testC.Guid))
						{
							t.OccupyingTrains.Add(testC.Guid);
						}
					}
				}
			}
			HasUpdatedAtLeastOnce = true;
			
			#endregion
		}

		/// <summary>
		/// True as soon as one crossing group must stay closed but is not down; with no groups it
		/// is false.
		/// </summary>
		private bool AnyCrossingsKeepClosedAndClosing()
		{
			bool rval = false;
			
			foreach (RRCrossingGroup rrg in this.crossingGroups)
			{
				if (rrg.KeepClosed && !rrg.IsDown)
				{
					rval = true;
					break;
				}
			}
			
			return rval;
		}
		
		/// <summary>
		/// A signal is valid only when it is not null and is activated, and its attached route, if
		/// any, has no end button or has a via button as its end. Example: an activated signal
		/// whose route ends at a plain, non-via button gives false.
		/// </summary>
		private bool SignalIsValidForAccessibility(Signal s)
		{
			bool isValid = true;
			if (s == null)
			{
				isValid = false;
			}
			else
			{
				if (!s.IsActivated)
				{
					isValid = false;
				}
				if (s.AttachedRoute != null)
				{
					if (s.AttachedRoute.EndButtonForRoute != null)
					{
						if (!s.AttachedRoute.EndButtonForRoute.IsViaButton)
						{
							isValid = false;
						}
					}
				}
			}
			return isValid;
		}

		/// <summary>
		/// Resuming and pausing the timer start and stop the high-resolution timer.
		/// </summary>
		private void timer_onResume(object sender)
		{
			hiResTimer.Start();
		}

		private void timer_onPause(object sender)
		{
			hiResTimer.Stop();
		}
	}
}
