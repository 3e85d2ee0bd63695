/*
 * Runs a mid-footbridge signal as a state machine tied to one controlling signal, one first track
 * and a list of switches. Turn-up, turn-down and turn-normal events from the signal and occupy and
 * deoccupy events from the track only move State. Update(now) then acts on State: it sets the
 * indicator light, call-on and aspects, throws switches, links or unlinks cascade references and
 * releases after a delay. Waiting, RevokingWait, Continue and Reset only advance when Update is
 * called again with the current time; some handlers call it at once. An optional partner decides
 * when onChange fires and whether a release unlinks the track.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using RenviRen.Interlocking;
using RenviRen.Serialization;

namespace RenviRen.Infrastructure
{
	[DebuggerDisplay("{Name} (Signal: {ControllingSignal})")]
	public class MidfootbridgeSignal
	{
		public string Name { get; private set; }
		internal Point Location { get; private set; }
		private bool lit = false;
		public bool Lit
		{
			get { return lit; }
			// Fires onChange only on a real change, and with a partner only while the partner is
			// unlit, so a lit partner suppresses the event in both directions.
			private set
			{
				if (lit != value)
				{
					lit = value;
					if(this.HasPartner)
					{
						if(!lit && !this.Partner.Lit)
						{
							if(onChange != null) onChange(this);
						}
						else if(lit && !this.Partner.Lit)
						{
							if(onChange != null) onChange(this);
						}
					}
					else
					{
						if(onChange != null) onChange(this);
					}
				}
			}
		}
		public MidfootbridgeSignal Partner { get; set; }
		public bool HasPartner { get { return Partner != null; } }
		public event OnMidfootbridgeSignalChange onChange;

		private List<Switch> switches = new List<Switch>();
		internal List<Switch> Switches { get { return switches; } }
		private Signal controllingSignal;
		public Signal ControllingSignal { get { return controllingSignal; } }
		private Track firstTrack;
		internal Track FirstTrack { get { return firstTrack; } }
		/// <summary>
		/// FirstTrack is dereferenced here to subscribe, so firstTrack must not be null; the signal
		/// events are hooked only when a controlling signal is given.
		/// </summary>
		public MidfootbridgeSignal(string name, Point location, Signal controllingSignal, Track firstTrack, IEnumerable<Switch> Switches)
		{
			Name = name;
			Location = location;
			this.controllingSignal = controllingSignal;
			this.Switches.AddRange(Switches);
			this.firstTrack = firstTrack;
			FirstTrack.OnOccupy += new OnTrackOccupy(FirstTrack_OnOccupy);
			FirstTrack.OnDeoccupy += new OnTrackOccupy(FirstTrack_OnDeoccupy);
			if (controllingSignal != null)
			{
				controllingSignal.OnTurnUp += new OnTurnUp(controllingSignal_OnTurnUp);
				controllingSignal.OnTurnDown += new OnTurnDown(controllingSignal_OnTurnDown);
				controllingSignal.OnTurnNormal += new OnTurnNormal(controllingSignal_OnTurnNormal);
			}
		}

		/// <summary>
		/// The two checks run in order: a deoccupy after an unused call-on goes to Reset and
		/// updates at once, while one after the train passed the proceeding signal cancels the
		/// attached route and returns to Default.
		/// </summary>
		void FirstTrack_OnDeoccupy(object sender, EventArgs e)
		{
			if (this.ControllingSignal == null) return;
			//If the train deoccupies the track but does not clear the signal, the state should be reset.
			if (this.ControllingSignal.IsActivated == false && this.ControllingSignal.IsProceed == false && this.State == MFBState.Occupied)
			{
				this.State = MFBState.Reset;
				Update(this.ControllingSignal.simulation.timer.Now);
			}
			//If the train deoccupies the track after passing the signal and clearing the track, the routes into the MFB should be cancelled.
			if (ControllingSignal.SignalAspect == Signal.VisualAspect.TurnedDownProceed && State == MFBState.Continue)
			{
				if (ControllingSignal.AttachedRoute != null)
				{
					Route activatedRoute = ControllingSignal.AttachedRoute;
					ControllingSignal.DetachRoute();
					Interlocking.Interlocking.RevokeRouteImmediate(this.ControllingSignal.simulation, activatedRoute);
					ControllingSignal.SignalAspect = Signal.VisualAspect.TurnedDown;
				}
				this.State = MFBState.Default;
			}
		}

		/// <summary>
		/// Only a Proceed state reacts; the immediate Update sets the signal to TurnedUp. The
		/// sender is used as a Track to read the time.
		/// </summary>
		void FirstTrack_OnOccupy(object sender, EventArgs e)
		{
			if (State == MFBState.Proceed)
			{
				State = MFBState.Occupied;
				Update((sender as Track).simulation.timer.Now);
			}
		}

		public MFBState State { get; set; }
		public DateTime TimeToRevoke { get; set; }

		/// <summary>
		/// Usual path is Waiting, Proceed, Occupied, Continue, Default; a turn-normal during
		/// Proceed goes Revoke, RevokingWait, Default; Reset and Prohibit also end in Default.
		/// </summary>
		public enum MFBState { Default, Waiting, Proceed, Revoke, RevokingWait, Occupied, Continue, Reset, Prohibit }
		public void Update(DateTime now)
		{
			// Once the signal shows a normal proceed with a route attached, the call-on is no
			// longer needed, so the state drops to Default and the Default case below clears the
			// light and call-on in this same call.
			if (Lit == true && State != MFBState.Default && ControllingSignal.IsProceed == true && ControllingSignal.AttachedRoute != null)
			{
				State = MFBState.Default;
			}

			switch (State)
			{
				default:
					break;
				case MFBState.Default:
					Lit = false;
					ControllingSignal.CallOn = false;
					break;
				case MFBState.Waiting:
					// True for an empty switch list. The Proceed actions run on the next Update,
					// since the switch does not fall through.
					if (SwitchesAreNormalAndLocked)
					{
						State = MFBState.Proceed;
					}
					break;
				case MFBState.Proceed:
					Lit = true;
					ControllingSignal.SignalAspect = Signal.VisualAspect.TurnedUpProceed;
					ControllingSignal.CallOn = true;
					break;
				case MFBState.Revoke:
					ControllingSignal.CallOn = false;
					// For example, a revoke at 10:00 gives 10:02, and RevokingWait acts on the
					// first Update whose time is strictly later.
					TimeToRevoke = now.AddMinutes(2);
					State = MFBState.RevokingWait;
					break;
				case MFBState.RevokingWait:
					if (TimeToRevoke < now)
					{
						TimeToRevoke = DateTime.MinValue;

						bool revoke = false;
						// With a partner still active the unlinking is skipped, but the state
						// still returns to Default.
						if (!HasPartner) revoke = true;
						else if (Partner.State == MidfootbridgeSignal.MFBState.Default) revoke = true;

						if(revoke)
						{
							#region Decascade links
							//The decasade links need to be removed so the first track is clear. After turning normal, the decascade links need to be recascaded.
							if (ControllingSignal.IsActivated == false && ControllingSignal.IsProceed == false)
							{
								//Decascade first track
								if (this.ControllingSignal.SignalDirection == Direction.Left)
								{
									if (FirstTrack.CascadeReferenceFromRight != null) FirstTrack.CascadeReferenceFromRight.CascadeReferenceToLeft = null;
									FirstTrack.CascadeReferenceFromRight = null;
								}
								else
								{
									if (FirstTrack.CascadeReferenceFromLeft != null) FirstTrack.CascadeReferenceFromLeft.CascadeReferenceToRight = null;
									FirstTrack.CascadeReferenceFromLeft = null;
								}
							}
							#endregion
							#region Update switch cascading
							// Runs whenever revoke is true, even if the signal was activated or
							// proceeding and the first track stayed linked.
							foreach (RenviRen.Infrastructure.Switch s in Switches) s.LinkedTrack.CheckLinkedSwitchesAfterDecascading();
							if (HasPartner)
							{
								foreach (RenviRen.Infrastructure.Switch s in Partner.Switches) s.LinkedTrack.CheckLinkedSwitchesAfterDecascading();
							}
							#endregion
						}

						State = MFBState.Default;
					}
					break;
				case MFBState.Occupied:
					ControllingSignal.SignalAspect = Signal.VisualAspect.TurnedUp;
					break;
				case MFBState.Continue:
					//Wait until the signal turns to green. When it does, set the control light to not proceed.
					if (ControllingSignal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
					{
						Lit = false;
						Interlocking.Interlocking.PushForwardUITrainID(ControllingSignal);
					}
					break;
				case MFBState.Reset:
					ControllingSignal.CallOn = false;
					// If the signal is still activated or proceeding, the state stays Reset and
					// this block is retried on each Update.
					if (ControllingSignal.IsActivated == false && ControllingSignal.IsProceed == false)
					{
						//Decascade first track
						if (this.ControllingSignal.SignalDirection == Direction.Left)
						{
							if (FirstTrack.CascadeReferenceFromRight != null) FirstTrack.CascadeReferenceFromRight.CascadeReferenceToLeft = null;
							FirstTrack.CascadeReferenceFromRight = null;
						}
						else
						{
							if (FirstTrack.CascadeReferenceFromLeft != null) FirstTrack.CascadeReferenceFromLeft.CascadeReferenceToRight = null;
							FirstTrack.CascadeReferenceFromLeft = null;
						}
						//Update the switch cascading
						if(Switches.Count > 1 && Switches[1].LinkedTrack.CascadeDirection == Direction.Neutral)
						{
							foreach (RenviRen.Infrastructure.Switch s in Switches) s.LinkedTrack.CheckLinkedSwitchesAfterDecascading();
						}
						//Cascade first switch
						if (Switches.Count > 1 && Switches[1].LinkedTrack.CascadeDirection != Direction.Neutral)
						{
							Interlocking.Interlocking.ThrowRouteSwitch(null, Switches[0], Switch.State.Normal, true, false);
						}
						State = MFBState.Default;
					}
					break;
				// The state stays Prohibit until the aspect reaches TurnedUpActivated.
				case MFBState.Prohibit:
					//Sometimes the signal gets stuck on a proceed aspect when entering the prohibit state. Manually override the signal and revert state.
					if (ControllingSignal.SignalAspect == Signal.VisualAspect.TurnedUpActivated)
					{
						ControllingSignal.SignalAspect = Signal.VisualAspect.TurnedUp;
						State = MFBState.Default;
					}
					break;
			}
		}

		/// <summary>
		/// Other states are left unchanged; Proceed is released through the two-minute wait, not at
		/// once.
		/// </summary>
		void controllingSignal_OnTurnNormal(object sender, EventArgs e)
		{
			if (State == MFBState.Proceed)
			{
				State = MFBState.Revoke;
			}
			else if (State == MFBState.Continue)
			{
				State = MFBState.Default;
			}
		}

		void controllingSignal_OnTurnUp(object sender, EventArgs e)
		{
			// The call-on is granted only when no locked switch lies reversed, no opposite cascade
			// is set and the first track is clear. Update is not called here, so Waiting is
			// checked on the next Update.
			if (SwitchesCanGoToNormal == true && NoOppositeRoutes == true && FirstTrack.Occupied == false)
			{
				State = MFBState.Waiting;
				foreach (Switch s in Switches) Interlocking.Interlocking.ThrowRouteSwitch(null, s, Switch.State.Normal, true, false);
				//Cascade
				if (ControllingSignal.SignalDirection == Direction.Left)
				{
					// Links the signal's start track to the first track on the side the signal
					// faces, the link that NoOppositeRoutes checks from the other side and
					// revocation or Reset removes.
					FirstTrack.CascadeReferenceFromRight = ControllingSignal.StartTrack;
					FirstTrack.CascadeReferenceFromRight.CascadeReferenceToLeft = FirstTrack;
				}
				else
				{
					FirstTrack.CascadeReferenceFromLeft = ControllingSignal.StartTrack;
					FirstTrack.CascadeReferenceFromLeft.CascadeReferenceToRight = FirstTrack;
				}
			}
			else
			{
				State = MFBState.Prohibit;
				Update(this.ControllingSignal.simulation.timer.Now);
			}
		}

		void controllingSignal_OnTurnDown(object sender, EventArgs e)
		{
			// Only a train that has occupied the first track moves to Continue; other states
			// ignore the turn-down.
			if (State == MFBState.Occupied) State = MFBState.Continue;
		}

		public bool NoOppositeRoutes
		{
			get
			{
				// A left-facing signal links FromRight when turned up, so an existing FromLeft
				// link means an opposite route; the right-facing case mirrors this. Despite its
				// name, true here means no opposite link.
				bool OppositeRoutesSet = true;
				if (ControllingSignal.SignalDirection == Direction.Left)
				{
					if (FirstTrack.CascadeReferenceFromLeft != null)
					{
						OppositeRoutesSet = false;
					}
				}
				else
				{
					if (FirstTrack.CascadeReferenceFromRight != null)
					{
						OppositeRoutesSet = false;
					}
				}
				return OppositeRoutesSet;
			}
		}
		public bool SwitchesCanGoToNormal
		{
			get
			{
				bool switchesCanGo = true;
				foreach (Switch s in Switches)
				{
					// Only locked switches count; an unlocked reversed switch passes, since it can
					// still be thrown normal. An empty list gives true.
					if (s.Locked == true && (s.SwitchStateRealLife == Switch.State.Reverse || s.SwitchStateRealLife == Switch.State.GoingToReverse))
					{
						switchesCanGo = false;
					}
				}
				return switchesCanGo;
			}
		}
		public bool SwitchesAreNormalAndLocked
		{
			get
			{
				bool switchesNormLocked = true;
				foreach (Switch s in Switches)
				{
					// Every switch must be both normal and locked; one failing switch is enough to
					// return false.
					if (s.SwitchStateRealLife != Switch.State.Normal || s.Locked != true)
					{
						switchesNormLocked = false;
					}
				}
				return switchesNormLocked;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		public void Save(SimLoadSave saveObj)
		{
		}
		public void Load(SimLoadSave.SharedLightData data)
		{
		}
	}
}
