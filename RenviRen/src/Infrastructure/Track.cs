/*
 * Models one track circuit of the signalling network. It counts how many occupiers are on the
 * track and links the track to its neighbours through four cascade references that carry a set
 * route. It also holds platform, catenary, stack, spur, buzzing and train-descriptor state, and
 * raises events when these change. Occupy and Deoccupy drive most of the behaviour: the first
 * occupier locks linked switches and hands train numbers over, and the last one leaving releases
 * cascades, switch and flank locks and overlap timers. Most state setters push a snapshot through
 * UpdateMP. Load2ndPass must run after every track, route, consist and flank exists, because it
 * resolves references by name or hash.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Helpers;
using System.Drawing;
using RenviRen.Serialization;
using RenviRen.Vehicles;
using RenviRen.Infrastructure.Bridges;
using RenviRen.UI.Buttons;
using RenviRen.Interlocking;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Infrastructure.Crossings;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Prespawning;
using Common.Multiplayer.MPTypes;
using System.Resources;

namespace RenviRen.Infrastructure
{
    public class Track
    {
        /// <summary>
        /// Counter read by CanBeReleased. In this class only ResetReleaseCheck writes it, setting
        /// it back to 0.
        /// </summary>
        private int releaseCheck;

        private int ReleaseCheck
        {
            get { return releaseCheck; }
            set { releaseCheck = value; }
        }

        /// <summary>
        /// The track counts as releasable only while ReleaseCheck holds exactly 4; a value of 3 or
        /// 5 both give false.
        /// </summary>
        public bool CanBeReleased
        {
            get
            {
                bool returnValue = false;
                if (ReleaseCheck == 4)
                {
                    returnValue = true;
                }
                return returnValue;
            }
        }

        public void ResetReleaseCheck()
        {
            ReleaseCheck = 0;
        }

        /// <summary>
        /// Interlocking locks attached to this track. The SwitchLocks property creates the list on
        /// first use, and HasGLock searches it by ID.
        /// </summary>
        private List<GLock> switchLocks;


        public List<GLock> SwitchLocks
        {
            // The list is created on first read, so callers can add to it without checking for
            // null. Once created it is kept for the life of the track.
            get { return switchLocks ?? (switchLocks = new List<GLock>()); }
        }

        /// <summary>
        /// Description of the track that fouls this one. Occupy and Deoccupy look it up with
        /// TrackByDescription to set or clear that track's HiddenLockForFouling.
        /// </summary>
        private string foulPartnerString;

        public MirrorSet Mirrors
        {
            get { return mirrors; }
        }

        /// <summary>
        /// List of mirror points that keeps a reference back to its owning track. The constructor
        /// creates it, AddMirror fills it, and Unload clears it and drops it.
        /// </summary>
        public class MirrorSet : List<Mirror>
        {
            public Track Track { get; set; }
            public MirrorSet(Track track)
            {
                Track = track;
            }
        }

        public string FoulPartnerString
        {
            get { return foulPartnerString; }
            set { foulPartnerString = value; }
        }

        /// <summary>
        /// Switches added through AddFlankwitch, with duplicates skipped. ClearFlankSwitches
        /// empties the list, and so does UnlockFlanks, which runs on every deoccupation event.
        /// </summary>
        private List<Switch> flanks;

        private MirrorSet mirrors;

        private bool isVCVLTrack;

        public bool IsVCVLTrack
        {
            get { return isVCVLTrack; }
            set { isVCVLTrack = value; }
        }
        /// <summary>
        /// Flank groups tied to this track. CheckFlankProtectionsAfterDecascading clears their
        /// items' locks when RouteCount reaches 0. Save stores them as hashes and Load2ndPass
        /// rebuilds them.
        /// </summary>
        private List<Flank> protections;

        public List<Flank> Protections
        {
            get { return protections; }
            set { protections = value; }
        }

        private StopThru stopButtonLeft;
        private StopThru thruButtonLeft;
        private StopThru stopButtonRight;
        private StopThru thruButtonRight;

        private StopThruList multipleStopThruLeft;
        private StopThruList multipleStopThruRight;

        public StopThru StopButtonLeft
        {
            get { return stopButtonLeft; }
            set { stopButtonLeft = value; }
        }

        public StopThru ThruButtonLeft
        {
            get { return thruButtonLeft; }
            set { thruButtonLeft = value; }
        }

        /// <summary>
        /// Needs both the stop and the thru button on the left; having only one of them counts as
        /// having none.
        /// </summary>
        public bool HasStopThruLeft
        {
            get
            {
                return ThruButtonLeft != null && StopButtonLeft != null;
            }
        }

        public StopThru StopButtonRight
        {
            get { return stopButtonRight; }
            set { stopButtonRight = value; }
        }

        public StopThru ThruButtonRight
        {
            get { return thruButtonRight; }
            set { thruButtonRight = value; }
        }

        /// <summary>
        /// Needs both buttons on the right, the same rule as HasStopThruLeft.
        /// </summary>
        public bool HasStopThruRight
        {
            get
            {
                return ThruButtonRight != null && StopButtonRight != null;
            }
        }

        public StopThruList MultipleStopThruLeft
        {
            get { return multipleStopThruLeft; }
            set { multipleStopThruLeft = value; }
        }

        public StopThruList MultipleStopThruRight
        {
            get { return multipleStopThruRight; }
            set { multipleStopThruRight = value; }
        }

        /// <summary>
        /// Tests only that a list object exists. An empty StopThruList still counts as present.
        /// </summary>
        public bool HasMultipleStopThruLeft
        {
            get { return multipleStopThruLeft != null; }
        }

        public bool HasMultipleStopThruRight
        {
            get { return multipleStopThruRight != null; }
        }

        private int expiryTimeStopOption;

        public int ExpiryTimeStopOption
        {
            get { return expiryTimeStopOption; }
            set { expiryTimeStopOption = value; }
        }

        /// <summary>
        /// Starts at DateTime.MinValue and is written to the save data and read back from it
        /// together with ExpiryTimeStopOption.
        /// </summary>
        private DateTime timeStopOptionWillExpire = DateTime.MinValue;

        public DateTime TimeStopOptionWillExpire
        {
            get { return timeStopOptionWillExpire; }
            set { timeStopOptionWillExpire = value; }
        }

        private bool isDarkTerritory;

        public bool IsDarkTerritory
        {
            get { return isDarkTerritory; }
            set { isDarkTerritory = value; }
        }

        private List<RRCrossing> crossings;

        public List<RRCrossing> Crossings
        {
            get { return crossings; }
            set { crossings = value; }
        }

        /// <summary>
        /// Starts true. TriggerPowerFailure and TriggerPowerResumption flip it. While it is false,
        /// Occupy does not lock linked switches, onOcc skips the signal and section notifications,
        /// and Deoccupy skips its release logic when the count reaches zero.
        /// </summary>
        private bool powered = true;

        private bool hasSpawnPointBell;
        private string lastDespawnedTrainID;

        public bool Powered
        {
            get { return powered; }
            set
            {
                powered = value;
            }
        }

        internal bool HasSpawnPointBell
        {
            get { return hasSpawnPointBell; }
            set { hasSpawnPointBell = value; }
        }

        public string LastDespawnedTrainID
        {
            get { return lastDespawnedTrainID; }
            set { lastDespawnedTrainID = value; }
        }

        private bool manualLock;

        /// <summary>
        /// Setting true also marks both signals, where present, as ManualLocked. Setting false
        /// leaves the signals' flags as they are. Every set requests a redraw and a multiplayer
        /// update, even when the value is unchanged.
        /// </summary>
        public bool ManualLock
        {
            get { return manualLock; }
            set
            {
                manualLock = value;
                if (value)
                {
                    if (LeftSignal != null)
                    {
                        LeftSignal.ManualLocked = true;
                    }
                    if (RightSignal != null)
                    {
                        RightSignal.ManualLocked = true;
                    }
                }
                // This event is declared with an empty handler, so it can be invoked here without
                // a null check.
                onGenericRedrawRequested(this);
                UpdateMP();
            }
        }

        private bool orangeOccLight;

        public bool OrangeOccLight
        {
            get { return orangeOccLight; }
            set { orangeOccLight = value; }
        }

        private bool showFreeAvailability;

        /// <summary>
        /// Backing fields for the four cascade reference properties. Save reads them to decide
        /// whether to write a description, and Load2ndPass writes them directly so that no setter
        /// side effects or cascade events run during loading.
        /// </summary>
        Track crtl;
        Track crtr;
        Track crfl;
        Track crfr;

        /// <summary>
        /// Gives false only when all four links are null. A single link in any direction makes it
        /// true.
        /// </summary>
        public bool HasAnyCascadeReference
        {
            get
            {
                bool returnValue = true;
                if (CascadeReferenceFromLeft == null && CascadeReferenceFromRight == null && CascadeReferenceToLeft == null && CascadeReferenceToRight == null)
                {
                    returnValue = false;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Any direction other than Left or Right, such as Neutral, gives false.
        /// </summary>
        public bool HasCascadeTo(Direction direction)
        {
            if (direction == Direction.Left)
            {
                return CascadeReferenceToLeft != null;
            }
            else if (direction == Direction.Right)
            {
                return CascadeReferenceToRight != null;
            }
            return false;
        }

        /// <summary>
        /// Returns the outgoing neighbour for Left or Right, and null for any other direction.
        /// </summary>
        public Track CascadeTo(Direction direction)
        {
            if (direction == Direction.Left)
            {
                return CascadeReferenceToLeft;
            }
            else if (direction == Direction.Right)
            {
                return CascadeReferenceToRight;
            }
            return null;
        }

        /// <summary>
        /// Tests the incoming link on the given side; any other direction gives false.
        /// </summary>
        public bool HasCascadeFrom(Direction direction)
        {
            if (direction == Direction.Left)
            {
                return CascadeReferenceFromLeft != null;
            }
            else if (direction == Direction.Right)
            {
                return CascadeReferenceFromRight != null;
            }
            return false;
        }

        /// <summary>
        /// Returns the incoming neighbour for Left or Right, and null for any other direction.
        /// </summary>
        public Track CascadeFrom(Direction direction)
        {
            if (direction == Direction.Left)
            {
                return CascadeReferenceFromLeft;
            }
            else if (direction == Direction.Right)
            {
                return CascadeReferenceFromRight;
            }
            return null;
        }

        /// <summary>
        /// Only a real change of the value requests a redraw and sends a multiplayer update.
        /// </summary>
        public bool ShowFreeAvailability
        {
            get { return showFreeAvailability; }
            set
            {
                if (showFreeAvailability != value)
                {
                    showFreeAvailability = value;
                    onGenericRedrawRequested(this);
                    UpdateMP();
                }
            }
        }

        /// <summary>
        /// Sends the GetMPState snapshot to the other players only while multiplayer is enabled.
        /// Setters for occupation, cascades, route status, manual lock and block direction call it.
        /// </summary>
        private void UpdateMP()
        {
            if (simulation.Multiplayer.Enabled)
            {
                simulation.Multiplayer.UpdateSimObj(GetMPState());
            }
        }

        /// <summary>
        /// Outgoing link to the next routed track on the left; that track points back through its
        /// CascadeReferenceFromRight. The CascadeChange event fires only when the stored reference
        /// really changes.
        /// </summary>
        public Track CascadeReferenceToLeft
        {
            get { return crtl; }
            set {

                // Clearing the link on a free track with nothing cascading in from the right also
                // zeroes RouteCount, drops routePrep and clears the partner's back-link. Example:
                // B has crtl = A and no from-right link, and B is free. Setting
                // B.CascadeReferenceToLeft = null sets B.RouteCount to 0, sets
                // A.CascadeReferenceFromRight to null, then sets crtl to null and raises a ToLeft
                // event. RouteCount is zeroed while crtl still holds the old partner.
                if (value == null && crtl != null && CascadeReferenceFromRight == null && Occupied == false)
                {
                    RouteCount = 0;
                    routePrep = null;
                    crtl.CascadeReferenceFromRight = null;

                }

                if (crtl != value)
                {
                    crtl = value;
                    CascadeChange(new CascadeEventArgs(CascadeEventArgs.CascadeChangeType.ToLeft));
                }
            }
        }

        /// <summary>
        /// Outgoing link to the right; the mirror of CascadeReferenceToLeft. The partner's
        /// CascadeReferenceFromLeft is the back-link that gets cleared.
        /// </summary>
        public Track CascadeReferenceToRight
        {
            get { return crtr; }
            set
            {

                // The same rule as on the left: a free track with no incoming link from the left
                // drops its route count, its prepared route and the right partner's back-link
                // before crtr is replaced.
                if (value == null && crtr != null && CascadeReferenceFromLeft == null && Occupied == false)
                {
                    RouteCount = 0;
                    routePrep = null;
                    crtr.CascadeReferenceFromLeft = null;
                }

                if (crtr != value)
                {
                    crtr = value;
                    CascadeChange(new CascadeEventArgs(CascadeEventArgs.CascadeChangeType.ToRight));
                }
            }
        }

        /// <summary>
        /// Incoming link from the left. Clearing it takes one of two branches, depending on whether
        /// this track still routes on to the right.
        /// </summary>
        public Track CascadeReferenceFromLeft
        {
            get { return crfl; }
            set
            {

                // On a free track that routes on to the right, the right neighbour's incoming link
                // is cleared as well. That neighbour's own setter then repeats the rule, so the
                // clearing runs on to the right along free tracks. Example with A to B to C:
                // clearing B's from-left link zeroes B's RouteCount and clears C's from-left link.
                // C has no outgoing link, so C takes the second branch.
                if (value == null && Occupied == false && CascadeReferenceToRight != null)
                {
                    RouteCount = 0;
                    routePrep = null;
                    CascadeReferenceToRight.CascadeReferenceFromLeft = null;
                }
                else if (value == null && CascadeReferenceToRight == null)
                {
                    RouteCount = 0;
                    routePrep = null;
                    if (Stack(Direction.Right) != null && Stack(Direction.Right).RestrictIncoming == true)
                    {
                        Stack(Direction.Right).RouteSettingAllowed = false;
                        Stack(Direction.Right).Button.ButtonState = CoopButton.State.Off;
                    }
                }

                if (crfl != value)
                {
                    crfl = value;
                    CascadeChange(new CascadeEventArgs(CascadeEventArgs.CascadeChangeType.FromLeft));
                }
            }
        }

        /// <summary>
        /// Incoming link from the right; the mirror of CascadeReferenceFromLeft, working on the
        /// left neighbour and the left-hand spawn stack.
        /// </summary>
        public Track CascadeReferenceFromRight
        {
            get { return crfr; }
            set
            {


                // On a free track that routes on to the left, the left neighbour's incoming link
                // is cleared, so its own setter continues along the chain.
                if (value == null && Occupied == false && CascadeReferenceToLeft != null)
                {
                    CascadeReferenceToLeft.CascadeReferenceFromRight = null;
                }
                else if (value == null && CascadeReferenceToLeft == null)
                {
                    RouteCount = 0;
                    routePrep = null;
                    if (Stack(Direction.Left) != null && Stack(Direction.Left).RestrictIncoming == true)
                    {
                        Stack(Direction.Left).RouteSettingAllowed = false;
                        Stack(Direction.Left).Button.ButtonState = CoopButton.State.Off;
                    }
                }

                if (crfr != value)
                {
                    crfr = value;
                    CascadeChange(new CascadeEventArgs(CascadeEventArgs.CascadeChangeType.FromRight));
                }
            }
        }

        Direction spawnDirection;

        /// <summary>
        /// Tears down the route from this track outward. It resets this track's status and counts,
        /// then walks along each outgoing cascade and unlinks plain tracks that belong to the same
        /// route. Overlap routes get all four links cleared at the end.
        /// </summary>
        internal void RevokeIndividually()
        {
            RouteStatus = RouteState.None;

            RouteCount = 0;
            routePrep = null;



            // Revoke if cascaded to left
            if (CascadeReferenceToLeft != null)
            {

                // The walk starts only when the first neighbour has no switches. It then steps
                // left while each track has no switches and is Boundary or Interior, and stops at
                // the first null, switched or other-typed track.
                if (CascadeReferenceToLeft.switches.Count == 0)
                {

                    Track trackToCheck = CascadeReferenceToLeft;
                    Track previousTrack = null;
                    bool trackToCheckIsInvalid = false;
                    while (!trackToCheckIsInvalid)
                    {
                        if (trackToCheck != null && trackToCheck.switches.Count == 0 && ((trackToCheck.TrackType == Type.Boundary) || (trackToCheck.TrackType == Type.Interior)))
                        {
                            previousTrack = trackToCheck;
                            // The next track is read before this track's links are cleared, so the
                            // walk can go on after the chain is cut. A track on a different route
                            // is stepped over unchanged.
                            trackToCheck = previousTrack.CascadeReferenceToLeft;
                            if (previousTrack.route == route)
                            {
                                previousTrack.RouteStatus = RouteState.None;
                                previousTrack.CascadeReferenceFromRight = null;
                                if (previousTrack.CascadeReferenceToLeft != null)
                                {
                                    previousTrack.CascadeReferenceToLeft.CascadeReferenceFromRight = null;
                                    previousTrack.CascadeReferenceToLeft = null;
                                }
                            }
                        }
                        else
                        {
                            trackToCheckIsInvalid = true;
                        }
                    }
                }

                // When this track is the route's first track with a switch, the part of the route
                // that cascades into it is revoked too.
                if (route != null && route.FirstTrackWithSwitch == this)
                {
                    RevokeInOtherDirectionAsWell();
                }

                // The incoming link is cleared before the outgoing one. The to-left setter then
                // finds no from-right link, so on a free track it also zeroes RouteCount and
                // clears the partner's back-link.
                CascadeReferenceFromRight = null;
                CascadeReferenceToLeft = null;
            }
            //
            // Revoke if cascaded to right
            //
            if (CascadeReferenceToRight != null)
            {

                // Same walk as on the left, following CascadeReferenceToRight and clearing each
                // same-route track's from-left link.
                if (CascadeReferenceToRight.switches.Count == 0)
                {

                    Track trackToCheck = CascadeReferenceToRight;
                    Track previousTrack = null;
                    bool trackToCheckIsInvalid = false;
                    while (!trackToCheckIsInvalid)
                    {
                        if (trackToCheck != null && trackToCheck.switches.Count == 0 && ((trackToCheck.TrackType == Type.Boundary) || (trackToCheck.TrackType == Type.Interior)))
                        {
                            previousTrack = trackToCheck;
                            trackToCheck = previousTrack.CascadeReferenceToRight;
                            if (previousTrack.route == route)
                            {
                                previousTrack.RouteStatus = RouteState.None;
                                previousTrack.CascadeReferenceFromLeft = null;
                                if (previousTrack.CascadeReferenceToRight != null)
                                {
                                    previousTrack.CascadeReferenceToRight.CascadeReferenceFromLeft = null;
                                    previousTrack.CascadeReferenceToRight = null;
                                }
                            }
                        }
                        else
                        {
                            trackToCheckIsInvalid = true;
                        }
                    }
                }

                if (route != null && route.FirstTrackWithSwitch == this)
                {
                    RevokeInOtherDirectionAsWell();
                }

                // Incoming from the left is cleared before outgoing to the right, for the same
                // setter reason as on the left side.
                CascadeReferenceFromLeft = null;
                CascadeReferenceToRight = null;
            }

            // For an overlap route every link is cleared, whatever the direction of the walk
            // above.
            if (route != null && route.TypeOfRoute == RenviRen.Interlocking.Route.RouteType.Overlap)
            {
                // Revoke both directions ALWAYS.
                if (route.FirstTrackWithSwitch == this)
                {
                    RevokeInOtherDirectionAsWell();
                }

                CascadeReferenceFromLeft = null;
                CascadeReferenceFromRight = null;
                CascadeReferenceToLeft = null;
                CascadeReferenceToRight = null;
            }
        }

        /// <summary>
        /// Revokes the part of the route that leads into this track. It follows the from-links
        /// backwards with the same walk rules as RevokeIndividually and clears each same-route
        /// track's outgoing link and its incoming pair.
        /// </summary>
        private void RevokeInOtherDirectionAsWell()
        {
            // Revoke if cascaded from left, no switch checking as this is the revoke method.
            if (CascadeReferenceFromLeft != null)
            {

                if (CascadeReferenceFromLeft.switches.Count == 0)
                {

                    Track trackToCheck = CascadeReferenceFromLeft;
                    Track previousTrack = null;
                    bool trackToCheckIsInvalid = false;
                    while (!trackToCheckIsInvalid)
                    {
                        if (trackToCheck != null && trackToCheck.switches.Count == 0 && ((trackToCheck.TrackType == Type.Boundary) || (trackToCheck.TrackType == Type.Interior)))
                        {
                            previousTrack = trackToCheck;
                            // The walk steps backwards through CascadeReferenceFromLeft. The next
                            // track is read before the links are cleared, so the walk continues
                            // once the chain is cut.
                            trackToCheck = previousTrack.CascadeReferenceFromLeft;
                            if (previousTrack.route == route)
                            {
                                previousTrack.RouteStatus = RouteState.None;
                                previousTrack.CascadeReferenceToRight = null;
                                if (previousTrack.CascadeReferenceFromLeft != null)
                                {
                                    previousTrack.CascadeReferenceFromLeft.CascadeReferenceToRight = null;
                                    previousTrack.CascadeReferenceFromLeft = null;
                                }
                            }
                        }
                        else
                        {
                            trackToCheckIsInvalid = true;
                        }
                    }
                }

                // The outgoing link is cleared first. The from-left setter then sees no to-right
                // link and takes its second branch, which zeroes RouteCount and runs the
                // right-hand stack check.
                CascadeReferenceToRight = null;
                CascadeReferenceFromLeft = null;
            }
            //
            // Revoke if cascaded from right.
            //
            if (CascadeReferenceFromRight != null)
            {
                // Mirror walk backwards through CascadeReferenceFromRight, clearing each
                // same-route track's to-left link.
                if (CascadeReferenceFromRight.switches.Count == 0)
                {
                    Track trackToCheck = CascadeReferenceFromRight;
                    Track previousTrack = null;
                    bool trackToCheckIsInvalid = false;
                    while (!trackToCheckIsInvalid)
                    {
                        if (trackToCheck != null && trackToCheck.switches.Count == 0 && ((trackToCheck.TrackType == Type.Boundary) || (trackToCheck.TrackType == Type.Interior)))
                        {
                            previousTrack = trackToCheck;
                            trackToCheck = previousTrack.CascadeReferenceFromRight;
                            if (previousTrack.route == route)
                            {
                                previousTrack.RouteStatus = RouteState.None;
                                previousTrack.CascadeReferenceToLeft = null;
                                if (previousTrack.CascadeReferenceFromRight != null)
                                {
                                    previousTrack.CascadeReferenceFromRight.CascadeReferenceToLeft = null;
                                    previousTrack.CascadeReferenceFromRight = null;
                                }
                            }
                        }
                        else
                        {
                            trackToCheckIsInvalid = true;
                        }
                    }
                }

                // The to-left link is cleared first, so the from-right setter takes its second
                // branch and runs the left-hand stack check.
                CascadeReferenceToLeft = null;
                CascadeReferenceFromRight = null;
            }

            if (route != null && route.TypeOfRoute == RenviRen.Interlocking.Route.RouteType.Overlap)
            {
                // Revoke both directions ALWAYS.
                CascadeReferenceFromLeft = null;
                CascadeReferenceFromRight = null;
                CascadeReferenceToLeft = null;
                CascadeReferenceToRight = null;
            }
        }

        public Direction SpawnDirection
        {
            get { return spawnDirection; }
            set { spawnDirection = value; }
        }

        private bool isWrongLine;

        public bool IsWrongLine
        {
            get { return isWrongLine; }
            set { isWrongLine = value; }
        }

        public bool NeighbourMustAcceptTrains { get; set; }

        private bool spawnRequestRequired;

        public bool SpawnRequestRequired
        {
            get { return spawnRequestRequired; }
            set { spawnRequestRequired = value; }
        }

        private bool isWrongLineNeighbour;

        public bool IsWrongLineNeighbour
        {
            get { return isWrongLineNeighbour; }
            set { isWrongLineNeighbour = value; }
        }

        #region NetworkStacking

        private NetworkStack memberOfNetworkStack;

        public NetworkStack MemberOfNetworkStack
        {
            get { return memberOfNetworkStack; }
            set { memberOfNetworkStack = value; }
        }

        /// <summary>
        /// True while the track is assigned to a network stack.
        /// </summary>
        public bool IsNetworkStack
        {
            get { return (memberOfNetworkStack != null); }
        }
        #endregion

        private SpawnStack memberOfStack;

        public SpawnStack MemberOfStack
        {
            get { return memberOfStack; }
            set { memberOfStack = value; }
        }

        /// <summary>
        /// True while the track is itself a member of a spawn stack. HasStack instead tests the
        /// stacks attached on either side.
        /// </summary>
        public bool IsStack
        {
            get { return (memberOfStack != null); }
        }

        /// <summary>
        /// True when the track is a stack member or when either stack name string is non-empty. The
        /// SpawnStackLeft and SpawnStackRight objects are not consulted here.
        /// </summary>
        public bool BelongsToStack
        {
            get
            {
                bool localReturnValue = false;
                if (IsStack)
                {
                    localReturnValue = true;
                }
                if (!string.IsNullOrEmpty(stackLeft))
                {
                    localReturnValue = true;
                }
                if (!string.IsNullOrEmpty(stackRight))
                {
                    localReturnValue = true;
                }
                return localReturnValue;
            }
        }

        /// <summary>
        /// Name strings that start out empty; Unload sets them to null.
        /// </summary>
        public string blockLeft = "";
        public string blockRight = "";

        /// <summary>
        /// Stack names, as opposed to the stack objects below. BelongsToStack tests them with
        /// IsNullOrEmpty, and CheckStackCoopSituation tests stackLeft against null.
        /// </summary>
        public string stackLeft = "";
        public string stackRight = "";

        private SpawnStack spawnStackLeft;
        private SpawnStack spawnStackRight;

        public SpawnStack SpawnStackLeft
        {
            get { return spawnStackLeft; }
            set { spawnStackLeft = value; }
        }

        public SpawnStack SpawnStackRight
        {
            get { return spawnStackRight; }
            set { spawnStackRight = value; }
        }

        /// <summary>
        /// True when a stack object is attached on either side.
        /// </summary>
        public bool HasStack
        {
            get
            {
                return SpawnStackLeft != null || SpawnStackRight != null;
            }
        }

        /// <summary>
        /// Returns the stack on the given side; Neutral or any other direction gives null.
        /// </summary>
        public SpawnStack Stack(Direction direction)
        {
            if (direction == Direction.Left)
            {
                return SpawnStackLeft;
            }
            else if (direction == Direction.Right)
            {
                return SpawnStackRight;
            }
            return null;
        }

        /// <summary>
        /// Gives a stack only for SpawnPoint tracks, taken from the side named by SpawnDirection;
        /// every other track type gives null.
        /// </summary>
        public SpawnStack SpawnTrackStack
        {
            get
            {
                SpawnStack foundStack = null;
                if (TrackType == Type.SpawnPoint)
                {
                    foundStack = Stack(SpawnDirection);
                }
                return foundStack;
            }
        }

        public Spur Spur { get; set; }

        public bool IsSpur
        {
            get { return this.Spur != null; }
        }

        /// <summary>
        /// True only when this track is the spawn track of the spur it belongs to.
        /// </summary>
        public bool IsSpurSpawnTrack
        {
            get
            {
                return IsSpur && (this.Spur.SpawnTrack == this);
            }
        }

        /// <summary>
        /// True only when this track is the access track of its spur.
        /// </summary>
        public bool IsSpurAccessTrack
        {
            get
            {
                return IsSpur && (this.Spur.AccessTrack == this);
            }
        }

        public Spur SpurLeft { get; set; }

        public Spur SpurRight { get; set; }

        public bool HasSpurLeft
        {
            get { return SpurLeft != null; }
        }

        public bool HasSpurRight
        {
            get { return SpurRight != null; }
        }

        /// <summary>
        /// Returns the left or right spur for a vehicle direction, and null for any other
        /// direction.
        /// </summary>
        public Spur GetSpur(Vehicles.Direction direction)
        {
            switch (direction)
            {
                case Vehicles.Direction.Left:
                    return SpurLeft;
                case Vehicles.Direction.Right:
                    return SpurRight;
                default:
                    return null;
            }
        }

        private string trainBeingSetToNeighbour;

        public string TrainBeingSetToNeighbour
        {
            get { return trainBeingSetToNeighbour; }
            set { trainBeingSetToNeighbour = value; }
        }

        string wrongLineReserved;

        public string WrongLineReserved
        {
            get { return wrongLineReserved; }
            set { wrongLineReserved = value; }
        }

        // null when not reserved, set to the assigned train when reserved (only 1 supported at a time)
        Consist reserved;

        /// <summary>
        /// Setter is internal; other code claims a track through GetReservation. Only a real change
        /// notifies a stack. The track's own MemberOfStack is chosen first, then the left spawn
        /// stack, then the right. Clearing calls OnStackTrackReleased. Replacing one consist with
        /// another calls OnStackTrackReserved again, because the new value is not null.
        /// </summary>
        public Consist Reserved
        {
            get { return reserved; }
            internal set
            {
                if (reserved != value)
                {
                    reserved = value;

                    SpawnStack interestingStack = null;

                    if (MemberOfStack != null)
                    {
                        interestingStack = MemberOfStack;
                    }
                    else if (HasStack)
                    {
                        if (SpawnStackLeft != null)
                        {
                            interestingStack = SpawnStackLeft;
                        }
                        else
                        {
                            interestingStack = SpawnStackRight;
                        }
                    }

                    if (interestingStack != null)
                    {
                        if (reserved == null)
                        {
                            interestingStack.OnStackTrackReleased(this);
                        }
                        else
                        {
                            interestingStack.OnStackTrackReserved(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First come, first served: while a consist holds the track, a request from another
        /// consist is ignored. Nothing is returned, so callers check Reserved afterwards to learn
        /// who holds the track.
        /// </summary>
        public void GetReservation(Consist consist)
        {
            if (IsReserved == false)
            {
                Reserved = consist;
            }
        }


        private void EndReservation()
        {
            Reserved = null;
        }

        public bool IsReserved
        {
            get { return Reserved != null; }
        }

        /// <summary>
        /// Earthing overrides power: while catenaryEarthed is true, the CatenaryPowered setter
        /// forces catenaryPowered to false.
        /// </summary>
        private bool catenaryEarthed;
        private bool catenaryPowered;

        public bool HasCatenary
        {
            get
            {
                bool returnValue = false;
                // A track has catenary exactly when it belongs to a catenary group.
                if (CatenaryGroup != null)
                {
                    returnValue = true;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Earthing sets the power field directly to false. Unearthing copies the group's Powered
        /// value back through the CatenaryPowered setter. Earth and Unearth check HasCatenary
        /// first, because the unearth branch reads CatenaryGroup.Powered.
        /// </summary>
        public bool CatenaryEarthed
        {
            get { return catenaryEarthed; }
            set
            {
                catenaryEarthed = value;
                if (value == true)
                {
                    catenaryPowered = false;
                }
                else
                {
                    CatenaryPowered = CatenaryGroup.Powered;
                }
            }
        }

        /// <summary>
        /// The setter is internal. Example: on an earthed track, EnableCatenary stores true and the
        /// earth check at once resets it to false.
        /// </summary>
        public bool CatenaryPowered
        {
            get
            {
                bool localReturnValue = catenaryPowered;
                return localReturnValue;
            }
            internal set
            {
                catenaryPowered = value;
                if (catenaryEarthed)
                {
                    catenaryPowered = false;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the CATENARYEXPERT setting is off. When it is on, the group's distance is
        /// returned, or int.MaxValue if there is no group. The setting is cast straight to bool.
        /// </summary>
        public int DistanceFromSubstation
        {
            get
            {
                int distance = int.MaxValue;
                if (((bool)simulation.Settings["CATENARYEXPERT"]) == false)
                {
                    distance = 0;
                }
                else if (CatenaryGroup != null)
                {
                    distance = CatenaryGroup.DistanceFromSubstation;
                }
                return distance;
            }
        }

        public void Earth()
        {
            if (HasCatenary == true)
            {
                CatenaryEarthed = true;
            }
        }

        public void Unearth()
        {
            if (HasCatenary == true)
            {
                CatenaryEarthed = false;
            }
        }

        public void DisableCatenary()
        {
            CatenaryPowered = false;
        }

        public void EnableCatenary()
        {
            CatenaryPowered = true;
        }

        /// <summary>
        /// Each platform setter below raises its change event on every assignment, even when the
        /// value is unchanged. Load writes the backing fields directly, so loading raises none of
        /// these events.
        /// </summary>
        public DateTime PlatformTime
        {
            get
            {
                return platformTime;
            }
            set
            {
                platformTime = value;
                if (onPlatformTimeChange != null)
                {
                    onPlatformTimeChange(this);
                }
            }
        }

        public int CurrentPlatformTrainType
        {
            get { return currentPlatformTrainType; }
            set
            {
                currentPlatformTrainType = value;
                if (onPlatformTrainTypeChange != null)
                {
                    onPlatformTrainTypeChange(this);
                }
            }
        }

        public int TargetTrainType
        {
            get { return targetTrainType; }
            set
            {
                targetTrainType = value;
                if (onPlatformTargetTrainTypeChange != null)
                {
                    onPlatformTargetTrainTypeChange(this);
                }
            }
        }

        public int CurrentPlatformCode
        {
            get
            {
                return currentPlatformCode;
            }
            set
            {
                currentPlatformCode = value;
                if (onPlatformCurrentIndexChange != null)
                {
                    onPlatformCurrentIndexChange(this);
                }
            }
        }


        public int TargetPlatformCode
        {
            get { return targetPlatformCode; }
            set
            {
                targetPlatformCode = value;
                if (onPlatformTargetIndexTimeChange != null)
                {
                    onPlatformTargetIndexTimeChange(this);
                }
            }
        }
        /// <summary>
        /// Both scroll override times start at DateTime.MaxValue and are saved and restored with
        /// the track.
        /// </summary>
        public DateTime CTAScrollOverrideTime
        {
            get { return ctaScrollOverrideTime; }
            set { ctaScrollOverrideTime = value; }
        }

        public DateTime CTATrainTypeScrollOverrideTime
        {
            get { return ctaTrainTypeScrollOverrideTime; }
            set { ctaTrainTypeScrollOverrideTime = value; }
        }

        public bool CanOverridePID { get; set; }

        private Platform platform;
        private List<PlatformStopButton> stopLights;
        private PlatformStopMarkers platformStopMarkers;
        private Bridge bridge;
        private bool spawningDisabled;
        private int refusalCount;
        private string friendlyName;
        private string nearestSignal;
        private CatenaryGroup catenaryGroup;
        private RenviRen.Simulation.VisibilityGroup visibilityGroup;
        private Section blockSection;

        public Platform Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        public bool HasPlatform
        {
            get { return (platform != null); }
        }

        /// <summary>
        /// True for a platform that is not only a timetable stop. IsTimeTableStopOnly is its
        /// complement, and both are false when there is no platform.
        /// </summary>
        public bool IsRealPlatform
        {
            get
            {
                if (HasPlatform)
                {
                    if (!Platform.IsTimeTableStop)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsTimeTableStopOnly
        {
            get
            {
                if (HasPlatform)
                {
                    if (Platform.IsTimeTableStop)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Created on first read so callers can add stop buttons straight away.
        /// </summary>
        public List<PlatformStopButton> StopLights
        {
            get
            {
                if (stopLights == null) stopLights = new List<PlatformStopButton>();
                return stopLights;
            }
        }

        public PlatformStopMarkers PlatformStopMarkers
        {
            // Created on first read, like the other lazily built lists in this class.
            get { return platformStopMarkers ?? (platformStopMarkers = new PlatformStopMarkers()); }
        }

        public Bridge Bridge
        {
            get { return bridge; }
            set { bridge = value; }
        }

        public bool HasBridge
        {
            get
            {
                if (Bridge != null)
                {
                    return true;
                }
                return false;
            }
        }

        public bool SpawningDisabled
        {
            get { return spawningDisabled; }
            set { spawningDisabled = value; }
        }

        /// <summary>
        /// Plain counter stored with the track; this class does not change it.
        /// </summary>
        public int RefusalCount
        {
            get { return refusalCount; }
            set { refusalCount = value; }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public string NearestSignal
        {
            get { return nearestSignal; }
            set { nearestSignal = value; }
        }

        public RenviRen.Simulation.LogicalGroup LogicalGroup { get; set; }

        public CatenaryGroup CatenaryGroup
        {
            get { return catenaryGroup; }
            set { catenaryGroup = value; }
        }

        public RenviRen.Simulation.VisibilityGroup VisibilityGroup
        {
            get { return visibilityGroup; }
            set { visibilityGroup = value; }
        }

        /// <summary>
        /// Reads the abbreviation from the visibility group, so the track must have a
        /// VisibilityGroup assigned before this is read.
        /// </summary>
        public string LocationAbbr
        {
            get { return visibilityGroup.Abbr; }
        }

        public Section BlockSection
        {
            get { return blockSection; }
            set { blockSection = value; }
        }

        /// <summary>
        /// Returns the Description, which has any leading "O_" removed by the constructor and is
        /// null after Unload.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        public bool IsBlockSection
        {
            get { return isBlockSection; }
            set { isBlockSection = value; }
        }

        /// <summary>
        /// The constructor's maximum speed, replaced on Load. Unlike MaxSpeed, it is not lowered by
        /// the speeds of linked switches.
        /// </summary>
        public int RatedSpeed
        {
            get { return ratedSpeed; }
        }

        /// <summary>
        /// Joins the linked switch names with a trailing space after each. For example, {"W1",
        /// "W2"} gives "W1 W2 ".
        /// </summary>
        public string LinkedSwitches
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in linksToSwitches)
                {
                    sb.Append(s + " ");
                }
                return sb.ToString();
            }
        }

        public string HeadedTowardsRight
        {
            get { return headedTowardsRight; }
            set { headedTowardsRight = value; }
        }

        public string HeadedTowardsLeft
        {
            get { return headedTowardsLeft; }
            set { headedTowardsLeft = value; }
        }

        /// <summary>
        /// Returns true when no destination is asked for, or when this direction has no
        /// destinations configured. Otherwise it needs an exact, case-sensitive match. Example:
        /// headedTowardsLeft "ABC_DEF" with direction Left gives true for "DEF" and false for
        /// "def".
        /// </summary>
        public bool IsHeadedCorrectDirection(RenviRen.Vehicles.Direction directionOfTravel, string desiredHeadedTowards)
        {
            bool returnValue = false;
            if (string.IsNullOrEmpty(desiredHeadedTowards))
            {
                returnValue = true;
            }
            else
            {
                string[] strings = ParseHeadedTowards(directionOfTravel);
                if (strings.Length == 0)
                {
                    returnValue = true;
                }
                else
                {
                    foreach (string s in strings)
                    {
                        if (s.Equals(desiredHeadedTowards))
                        {
                            returnValue = true;
                            break;
                        }
                    }
                }
            }
            return returnValue;

        }

        /// <summary>
        /// Joins the parsed destinations with ", ". For example, "ABC_DEF" gives "ABC, DEF", and an
        /// empty setting gives "".
        /// </summary>
        public string HeadedTowardsFriendly(RenviRen.Vehicles.Direction directionOfTravel)
        {
            string returnValue = "";
            string[] strings = ParseHeadedTowards(directionOfTravel);
            for (int i = 0; i < strings.Length; i++)
            {
                returnValue = returnValue + strings[i] + ((i + 1) < strings.Length ? ", " : "");
            }
            return returnValue;
        }


        /// <summary>
        /// Replaces null destination strings with "" for good, then splits the list for the
        /// direction on '_' and drops empty parts. Example: "A__B_" gives {"A", "B"}. Any direction
        /// other than Left reads the right-hand list.
        /// </summary>
        private string[] ParseHeadedTowards(RenviRen.Vehicles.Direction directionOfTravel)
        {
            if (headedTowardsLeft == null)
            {
                headedTowardsLeft = "";
            }
            if (headedTowardsRight == null)
            {
                headedTowardsRight = "";
            }

            string[] strings;
            char[] delimiter = new char[] { '_' };
            if (directionOfTravel == RenviRen.Vehicles.Direction.Left)
            {
                strings = headedTowardsLeft.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                strings = headedTowardsRight.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            }
            return strings;
        }

        private bool wrongLineWorkingIsActive;

        public bool WrongLineWorkingIsActive
        {
            get { return wrongLineWorkingIsActive; }
            set { wrongLineWorkingIsActive = value; }
        }

        /// <summary>
        /// Snapshot sent to the other players. The track is identified by its description, and only
        /// the panel-visible flags are carried.
        /// </summary>
        internal Common.Multiplayer.MPTypes.MPTrack GetMPState()
        {
            return new Common.Multiplayer.MPTypes.MPTrack
            {
                Name = description,
                AutoBlockDirectionLeft = AutoBlockDirectionLeft,
                AutoBlockDirectionLocked = AutoBlockDirectionLocked,
                AutoBlockDirectionNeutral = AutoBlockDirectionNeutral,
                AutoBlockDirectionRight = AutoBlockDirectionRight,
                Occupied = Occupied,
                RouteShouldBeShown = RouteShouldBeShown,
                ShowFreeAvailability = ShowFreeAvailability,
                ManualLock = ManualLock
            };
        }

        /// <summary>
        /// Backed by the signal field. Save stores its Number, and Load finds the signal again with
        /// SignalByNumber.
        /// </summary>
        public Signal StartSignal
        {
            get { return signal; }
            set { signal = value; }
        }

        public string TimeTableAbbr { get; set; }

        public DateTime OccupationTime
        {
            get { return occupationTime; }
            private set { occupationTime = value; }
        }

        /// <summary>
        /// Returns -1 while the track is free. Otherwise it returns the seconds since
        /// OccupationTime by the simulation clock.
        /// </summary>
        public double OccupationInSeconds
        {
            get
            {
                double returnValue = -1;
                if (Occupied == true)
                {
                    returnValue = (simulation.timer.Now - OccupationTime).TotalSeconds;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Sets the clock to now for an occupied track and to DateTime.MaxValue for a free one, so
        /// later elapsed-time reads match the current state.
        /// </summary>
        internal void ResetOccupationTime()
        {
            if (Occupied == true)
            {
                OccupationTime = simulation.timer.Now;
            }
            else
            {
                OccupationTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// DateTime.MaxValue in OccupationTime means no running occupation, which is reported as
        /// TimeSpan.MaxValue.
        /// </summary>
        public TimeSpan TimeSinceOccupation
        {
            get
            {
                TimeSpan returnValue = TimeSpan.MaxValue;
                if (OccupationTime < DateTime.MaxValue)
                {
                    returnValue = simulation.timer.Now - OccupationTime;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Per-station hidden flag. A station that has never been set reads as not hidden.
        /// </summary>
        Dictionary<string, bool> hiddenStations = new Dictionary<string, bool>();


        public bool IsOutside { get; set; }

        public bool IsHiddenMOTrack(string station)
        {
            bool isHidden = false;
            if (hiddenStations.ContainsKey(station))
            {
                isHidden = hiddenStations[station];
            }
            return isHidden;
        }

        public void SetHiddenMOTrack(string station, bool isHidden)
        {
            hiddenStations[station] = isHidden;
        }

        /// <summary>
        /// Both times start at DateTime.MinValue. TimeLampWillBeActiveAgain is reset to that value
        /// whenever the lamp is marked as no longer defective.
        /// </summary>
        public DateTime TimeSpontanuousOccupationDisappears = DateTime.MinValue;
        public DateTime TimeLampWillBeActiveAgain = DateTime.MinValue;

        /// <summary>
        /// The numbers are explicit: Boundary 0, Interior 1, Indefinit 3, Station 4, Platform 5,
        /// Flank 6, LineCross 7, BufferStop 8, SpawnPoint 10 and Block 1000. Exterior and Normal
        /// share their values with Boundary and Interior, so no comparison or switch case can tell
        /// those pairs apart.
        /// </summary>
        public enum Type
        {
            Boundary, // Edge, connects to the outside world
            Interior, // Interior, physically and logically connects within the network
            Indefinit = 3,
            Station,
            Platform,
            Flank,
            LineCross,
            BufferStop,
            SpawnPoint = 10, // Physically a spawn point
            Block = 1000, // As in, span between two signal lamps
            Exterior = Boundary,
            Normal = Interior,
        }

        public enum MirrorType
        {
            Normal,
            Reverse,
            PositionAgnostic
        }

        public struct Mirror
        {
            public Point location;
            public MirrorType type;
        }

        /// <summary>
        /// RouteShouldBeShown treats only Train and Shunt as shown; the two prepared states are not
        /// drawn as set routes.
        /// </summary>
        public enum RouteState
        {
            None,
            Train,
            TrainPrepared,
            Shunt,
            ShuntPrepared,
        }

        /// <summary>
        /// Kinds of track by what they lie on: ballast is the plain interior track.
        /// </summary>
        public static class TrackTypes
        {
            public const Type Ballast = Type.Interior;
        }

        /// <summary>
        /// Values of a switch's Occupancy count.
        /// </summary>
        public static class OccupancyValue
        {
            public const int NotOccupied = 0;
        }

        /// <summary>
        /// Values of a switch's Route count.
        /// </summary>
        public static class RouteValue
        {
            public const int NotSet = 0;
        }

        /// <summary>
        /// The value returned by PanelState for drawing the track on the panel.
        /// </summary>
        public enum State
        {
            Default,
            Occupied,
            Edit,
            OccupiedOrange
        }
        /// <summary>
        /// Shared by every track. simTimer must be assigned before any Track is constructed,
        /// because the constructor subscribes to its onTimeChange event.
        /// </summary>
        public static ResourceManager rm;
        public static XMLTree soundTree;
        public static SimTimer simTimer;

        private Point location;
        private int length;
        private bool edit;
        private string description;
        private Signal left;
        private Signal right;
        /// <summary>
        /// Number of occupiers. Occupy and Deoccupy step it by one, and a power failure adds 100
        /// through the private bulk overloads.
        /// </summary>
        private int occupation;
        public Direction direction_;
        private Type type;
        public Section sectionLeft;
        public Section sectionRight;
        public RenviRen.Simulation.Sim simulation;
        /// <summary>
        /// Switch objects linked through AddLinkedSwitch; their speeds cap MaxSpeed. The lock and
        /// release logic instead uses the name list linksToSwitches, looked up through the
        /// simulation.
        /// </summary>
        public List<Switch> switches;
        private bool isBlockSection;
        /// <summary>
        /// Upper bound kept from the constructor. ComputeLowestLinkedSwitchSpeed never sets
        /// MaxSpeed above it.
        /// </summary>
        private int storedMaxSpeed;
        private int maxSpeed;
        private int ratedSpeed;
        /// <summary>
        /// route is the route this track currently belongs to. Revokes compare it across tracks,
        /// and it is saved as a hash. routePrep is cleared wherever RouteCount is reset.
        /// </summary>
        public RenviRen.Interlocking.Route route;
        public RenviRen.Interlocking.Route routePrep;
        public DateTime routePrepTimer;
        public string[] linksToSwitches;
        public string[] linkstoMirrors;
        private string headedTowardsRight;
        private string headedTowardsLeft;
        public bool lampIsDefective;
        private Track leftTrack;
        private Track rightTrack;
        private Vehicles.Direction routeDirection;
        private DateTime occupationTime = DateTime.MaxValue;

        /// <summary>
        /// Builds the track from layout data. An "O_" prefix on the description marks an outside
        /// track: "O_T12" becomes Description "T12" with IsOutside set.
        /// </summary>
        public Track(Point location, Type type, int length, int maxSpeed, Signal left, Signal right, string description,
            string[] linksToSwitches, string[] linkstoMirrors, Direction spawnDirection, string headedTowardsLeft, string headedTowardsRight)
        {

            if (description.StartsWith("O_"))
            {
                description = description.Substring(2);
                IsOutside = true;
            }

            this.location = location;
            this.type = type;
            this.length = length;
            this.maxSpeed = maxSpeed;
            // Max speed, rated speed and stored max speed all start at the same value; later only
            // MaxSpeed follows the linked switches.
            this.ratedSpeed = maxSpeed;
            this.storedMaxSpeed = maxSpeed;
            this.left = left;
            this.right = right;
            this.description = description;
            this.linksToSwitches = linksToSwitches;
            this.spawnDirection = spawnDirection;
            mirrors = new MirrorSet(this);
            direction = Direction.Neutral;

            flanks = new List<Switch>();

            protections = new List<Flank>();

            switches = new List<Switch>();


            HeadedTowardsLeft = headedTowardsLeft;
            HeadedTowardsRight = headedTowardsRight;


            // Subscribes to the shared timer. Unload removes the same handler again.
            simTimer.onTimeChange += new TimeChange(simTimer_onTimeChange);


            crossings = new List<RRCrossing>();
        }

        private void simTimer_onTimeChange(object sender, TimeChangeEventArgs e)
        {

        }

        /// <summary>
        /// Releases the track's references so that it can be discarded. The switch handlers are
        /// removed before the switch list is cleared, while the list can still reach them. After
        /// Unload most members are null, so the track must not be used again.
        /// </summary>
        public void Unload()
        {

            foreach (Switch sw in switches)
            {
                sw.nonStaticChangeRealLife -= new SwitchStateRealLifeChange(sw_nonStaticChangeRealLife);
            }

            blockLeft = null;
            blockRight = null;
            bridge = null;
            catenaryGroup = null;
            description = null;
            foulPartnerString = null;
            flanks.Clear();
            flanks = null;
            friendlyName = null;
            headedTowardsLeft = null;
            headedTowardsRight = null;
            left = null;
            leftTrack = null;
            linkstoMirrors = null;
            linksToSwitches = null;
            memberOfStack = null;
            mirrors.Clear();
            mirrors = null;
            nearestSignal = null;
            onFirstTrackOccupy = null;
            onNonFirstTrackOccupy = null;
            platform = null;
            reserved = null;
            right = null;
            rightTrack = null;
            route = null;
            sectionLeft = null;
            sectionRight = null;
            signal = null;
            simulation = null;
            spawnStackLeft = null;
            spawnStackRight = null;
            stackLeft = null;
            stackRight = null;
            switches.Clear();
            switches = null;
            visibilityGroup = null;
            wrongLineReserved = null;

            // Removing a newly created delegate works because C# delegates compare equal on their
            // target and method.
            simTimer.onTimeChange -= new TimeChange(simTimer_onTimeChange);
        }

        public void ClearFlankSwitches()
        {
            flanks.Clear();
        }

        public void AddFlankwitch(Switch flank)
        {
            // Adding a switch that is already in the list does nothing, so repeated calls are
            // harmless.
            if (!flanks.Contains(flank)) flanks.Add(flank);
        }

        public void AddFlankwitch(Switch[] flanks)
        {
            foreach (Switch flank in flanks)
            {
                if (!this.flanks.Contains(flank)) this.flanks.Add(flank);
            }
        }

        public Type TrackType
        {
            get { return type; }
        }

        /// <summary>
        /// The current MaximumSpeed for this track.
        /// </summary>
        public int MaxSpeed
        {
            get { return maxSpeed; }
            set { maxSpeed = value; }
        }

        public bool IsShared
        {
            get; set;
        }

        /// <summary>
        /// Edit mode takes precedence over everything else. An occupied track, counted or shortcut,
        /// shows Occupied or OccupiedOrange only while its lamp works. A defective lamp shows
        /// Default even while a train is on the track.
        /// </summary>
        public State PanelState
        {
            get
            {
                if (!edit)
                {
                    if (occupation > 0 || ShortCutPlaced)
                    {
                        if (!this.LampIsDefective)
                        {
                            if (OrangeOccLight)
                            {
                                return State.OccupiedOrange;
                            }
                            return State.Occupied;
                        }
                    }
                    return State.Default;
                }
                return State.Edit;
            }
        }

        /// <summary>
        /// Marking the lamp as working again also clears the time the lamp was due back.
        /// </summary>
        public bool LampIsDefective
        {
            get
            {
                return lampIsDefective;
            }
            set
            {
                lampIsDefective = value;
                if (lampIsDefective == false)
                {
                    TimeLampWillBeActiveAgain = DateTime.MinValue;
                }
            }
        }

        public Signal LeftSignal
        {
            get { return left; }
            set { left = value; }
        }

        public Signal RightSignal
        {
            get { return right; }
            set { right = value; }
        }

        public Point Location
        {
            get { return location; }
        }

        public int Length
        {
            get { return length; }
        }

        public string Description
        {
            get { return description; }
        }

        private bool hiddenLockForFouling;

        public bool HiddenLockForFouling
        {
            get { return hiddenLockForFouling; }
            set { hiddenLockForFouling = value; }
        }



        /// <summary>
        /// Removes one occupier. When the count reaches zero on a powered track with no shortcut,
        /// the route behind the train is released. The auxiliary UI stays locked for the whole
        /// method.
        /// </summary>
        public void Deoccupy()
        {
            simulation.LockAuxiliaryUI();
            // The count is not decremented below zero, but the UI lock and unlock still run.
            if (occupation > 0)
            {
                occupation--;
                if (onOccupationChange != null) onOccupationChange(this);
                simulation.TxRx.Receive();


                // Occupied == false additionally requires that no shortcut is placed, even though
                // the count is already zero.
                if (occupation == 0 && Powered == true && Occupied == false)
                {
                    // Check for shunt protection and don't release if the protection is active.
                    bool shouldNotDecascade = false;
                    // A start signal showing TurnedUpActivated or TurnedDownProceed keeps the
                    // cascade links, while the switch checks and events below still run.
                    if (StartSignal != null && StartSignal.SignalAspect == RenviRen.Signal.VisualAspect.TurnedUpActivated)
                    {
                        shouldNotDecascade = true;
                    }
                    if (StartSignal != null && StartSignal.SignalAspect == RenviRen.Signal.VisualAspect.TurnedDownProceed)
                    {
                        shouldNotDecascade = true;
                    }

                    // End check

                    if (shouldNotDecascade == false)
                    {


                        Track tracktToProcessLeftReverseRoute = null;
                        Track tracktToProcessRightReverseRoute = null;

                        // The outgoing link to the right is dropped only when nothing cascades in
                        // from the left. A Boundary neighbour on that link is remembered so that
                        // its signal's overlap can be handled once the track is fully unlinked.
                        if (CascadeReferenceToRight != null)
                        {
                            if (CascadeReferenceFromLeft == null)
                            {
                                if (CascadeReferenceToRight.TrackType == Type.Boundary)
                                {
                                    tracktToProcessRightReverseRoute = CascadeReferenceToRight;
                                }
                                CascadeReferenceToRight = null;
                                RouteStatus = RouteState.None;
                            }
                        }

                        // Mirror of the right-hand case for a route leading left.
                        if (CascadeReferenceToLeft != null)
                        {
                            if (CascadeReferenceFromRight == null)
                            {
                                if (CascadeReferenceToLeft.TrackType == Type.Boundary)
                                {
                                    tracktToProcessLeftReverseRoute = CascadeReferenceToLeft;
                                }
                                CascadeReferenceToLeft = null;
                                RouteStatus = RouteState.None;
                            }
                        }

                        // CascadeDirection is Neutral only when all four links are null, so the
                        // overlap and cover-signal work below runs only once the track keeps no
                        // route link at all.
                        if (CascadeDirection == Direction.Neutral)
                        {
                            // The field is written directly, so the RouteCount setter's DeRoute
                            // event and switch checks do not run here.
                            // CheckLinkedSwitchesAfterDecascading is called further down instead.
                            routeCount = 0;
                            RouteStatus = RouteState.None;
                            if (tracktToProcessLeftReverseRoute != null)
                            {
                                if (tracktToProcessLeftReverseRoute.LeftSignal != null)
                                {
                                    if (tracktToProcessLeftReverseRoute.LeftSignal.OverlapRoute != null)
                                    {
                                        // The overlap is released 1 s from now if the boundary
                                        // signal already shows proceed, and 60 s from now
                                        // otherwise.
                                        if (tracktToProcessLeftReverseRoute.LeftSignal.IsProceed == true)
                                        {
                                            tracktToProcessLeftReverseRoute.LeftSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(1);
                                        }
                                        else
                                        {
                                            tracktToProcessLeftReverseRoute.LeftSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(60);
                                        }
                                    }
                                    else if (tracktToProcessLeftReverseRoute.LeftSignal.IsCoverSignal == true)
                                    {
                                        int searchDistance = 0;
                                        bool foundSwitch = false;
                                        bool isInfinity = false;
                                        // If the overlap sets back to red, reset the timer on the coversignal, otherwise it may continue at a slow speed towards it's overlap
                                        if (tracktToProcessLeftReverseRoute.LeftSignal.IsStop == true && tracktToProcessLeftReverseRoute.LeftSignal.CoverNeedsToStayAtStop == false && tracktToProcessLeftReverseRoute.LeftSignal.FirstTrack.Occupied == false)
                                        {
                                            tracktToProcessLeftReverseRoute.LeftSignal.CoverSignalTimer = simulation.timer.Now.AddSeconds(90);
                                        }
                                        tracktToProcessLeftReverseRoute.LeftSignal.CoverManuallyPutToStop = false;
                                        tracktToProcessLeftReverseRoute.LeftSignal.UpdateTilePanel();

                                        tracktToProcessLeftReverseRoute.LeftSignal.ResetTracksWithCoverSignal();
                                        // The search starts from the cover signal's first track.
                                        // The next signal counts only if it was found within 400
                                        // with no switch on the way, faces left and has an
                                        // overlap. That overlap then gets the same 1 s or 60 s
                                        // release.
                                        Signal releasedSignal = RouteList.FindNextSignal(simulation.network, tracktToProcessLeftReverseRoute.LeftSignal.FirstTrack.description, Direction.Left, simulation, out searchDistance, out foundSwitch, out isInfinity);
                                        if ((releasedSignal != null) && foundSwitch == false && searchDistance < 400 && releasedSignal.SignalDirection == Direction.Left && releasedSignal.OverlapRoute != null)
                                        {
                                            if (releasedSignal.IsProceed == true)
                                            {
                                                releasedSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(1);
                                            }
                                            else
                                            {
                                                releasedSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(60);
                                            }
                                        }
                                    }
                                    else if (tracktToProcessLeftReverseRoute.HasPlatform && tracktToProcessLeftReverseRoute.LeftSignal != null && tracktToProcessLeftReverseRoute.LeftSignal.IsProceed)
                                    {
                                        double distance = double.MaxValue;

                                        // For a platform boundary with a proceeding signal, a
                                        // signal within 400 on the same route has its overlap
                                        // released with the same timing.
                                        Signal nextSignal = RouteList.FindNextSignal(tracktToProcessLeftReverseRoute, Direction.Left, out distance);
                                        if (distance < 400 && nextSignal.StartTrack.route == tracktToProcessLeftReverseRoute.route && nextSignal.OverlapRoute != null)
                                        {
                                            if (nextSignal.IsProceed == true)
                                            {
                                                nextSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(1);
                                            }
                                            else
                                            {
                                                nextSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(60);
                                            }
                                        }
                                    }
                                }

                                // The field is written directly, so the boundary track raises no
                                // route status event and sends no multiplayer update here.
                                tracktToProcessLeftReverseRoute.routeStatus = RouteState.None;
                            }
                            if (tracktToProcessRightReverseRoute != null)
                            {
                                if (tracktToProcessRightReverseRoute.RightSignal != null)
                                {
                                    if (tracktToProcessRightReverseRoute.RightSignal.OverlapRoute != null)
                                    {
                                        if (tracktToProcessRightReverseRoute.RightSignal.IsProceed == true)
                                        {
                                            tracktToProcessRightReverseRoute.RightSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(1);
                                        }
                                        else
                                        {
                                            tracktToProcessRightReverseRoute.RightSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(60);
                                        }
                                    }
                                    else if (tracktToProcessRightReverseRoute.RightSignal.IsCoverSignal == true)
                                    {
                                        int searchDistance = 0;
                                        bool foundSwitch = false;
                                        bool isInfinity = false;
                                        // If the overlap sets back to red, reset the timer on the coversignal, otherwise it may continue at a slow speed towards it's overlap
                                        if (tracktToProcessRightReverseRoute.RightSignal.IsStop == true && tracktToProcessRightReverseRoute.RightSignal.CoverNeedsToStayAtStop == false && tracktToProcessRightReverseRoute.RightSignal.FirstTrack.Occupied == false)
                                        {
                                            tracktToProcessRightReverseRoute.RightSignal.CoverSignalTimer = simulation.timer.Now.AddSeconds(90);
                                        }
                                        tracktToProcessRightReverseRoute.RightSignal.CoverManuallyPutToStop = false;
                                        tracktToProcessRightReverseRoute.RightSignal.UpdateTilePanel();


                                        tracktToProcessRightReverseRoute.RightSignal.ResetTracksWithCoverSignal();
                                        Signal releasedSignal = RouteList.FindNextSignal(simulation.network, tracktToProcessRightReverseRoute.RightSignal.FirstTrack.description, Direction.Right, simulation, out searchDistance, out foundSwitch, out isInfinity);
                                        if ((releasedSignal != null) && foundSwitch == false && searchDistance < 400 && releasedSignal.SignalDirection == Direction.Right && releasedSignal.OverlapRoute != null)
                                        {
                                            if (releasedSignal.IsProceed == true)
                                            {
                                                releasedSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(1);
                                            }
                                            else
                                            {
                                                releasedSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(60);
                                            }
                                        }
                                    }
                                    else if (tracktToProcessRightReverseRoute.HasPlatform && tracktToProcessRightReverseRoute.RightSignal != null && tracktToProcessRightReverseRoute.RightSignal.IsProceed)
                                    {
                                        double distance = double.MaxValue;

                                        Signal nextSignal = RouteList.FindNextSignal(tracktToProcessRightReverseRoute, Direction.Right, out distance);
                                        if (distance < 400 && nextSignal.StartTrack.route == tracktToProcessRightReverseRoute.route && nextSignal.OverlapRoute != null)
                                        {
                                            if (nextSignal.IsProceed == true)
                                            {
                                                nextSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(1);
                                            }
                                            else
                                            {
                                                nextSignal.OverlapAutomaticReleaseTime = simulation.timer.Now.AddSeconds(60);
                                            }
                                        }
                                    }
                                }
                                tracktToProcessRightReverseRoute.routeStatus = RouteState.None;
                            }
                        }

                        // The decascade release is skipped while the start signal keeps the links;
                        // the deoccupation switch release, the event and the descriptor step below
                        // still run.
                        CheckLinkedSwitchesAfterDecascading();
                    }

                    CheckLinkedSwitchesAfterDeoccupation();


                    onDeocc(new EventArgs());
                    TrainDescriptorDeoccupy();

                    #region Fouling Check


                    // Once this track is free, a fouling partner that was hidden-locked because of
                    // it is unlocked, and its switches are redrawn.
                    if (!string.IsNullOrEmpty(FoulPartnerString))
                    {
                        Track checkTrack = simulation.TrackByDescription(FoulPartnerString);
                        if (checkTrack != null)
                        {
                            if (checkTrack.HiddenLockForFouling == true)
                            {
                                checkTrack.HiddenLockForFouling = false;
                                CheckLinkedSwitchesOfTrack(checkTrack);
                            }
                        }
                    }

                    #endregion
                }
            }
            simulation.UnlockAuxiliaryUI();
        }

        /// <summary>
        /// Redraws the switches linked to the given track and their coupled partners. It changes no
        /// lock state.
        /// </summary>
        internal static void CheckLinkedSwitchesOfTrack(Track checkTrack)
        {
            if (checkTrack.linksToSwitches != null)
            {
                foreach (string str in checkTrack.linksToSwitches)
                {
                    Switch sw = checkTrack.simulation.SwitchByName(str);
                    sw.Draw();
                    if (sw.CoupledWith != null)
                    {
                        sw.CoupledWith.Draw();
                    }
                }
            }
        }


        /// <summary>
        /// Releases the switches tied to this track once it has neither a route count nor an
        /// occupier. The first loop lifts the not-in-route locks; the second steps down each
        /// switch's route status and frees flank switches.
        /// </summary>
        internal void CheckLinkedSwitchesAfterDecascading()
        {
            if (RouteCount == 0 && Occupied == false)
            {

                if (linksToSwitches != null)
                {
                    foreach (string str in linksToSwitches)
                    {
                        Switch sw = simulation.SwitchByName(str);
                        sw.LockedAsSwitchNotInRoute = false;
                        if (sw.CoupledWith != null)
                        {
                            // A coupled partner of a reversed switch loses its partner lock.
                            // Otherwise the partner is unlocked only when both switches share the
                            // same linked track.
                            if (sw.CommandedState == Switch.State.Reverse)
                            {
                                sw.CoupledWith.PartnerLocked = false;
                            }
                            else if (sw.LinkedTrack == sw.CoupledWith.LinkedTrack)
                            {
                                sw.CoupledWith.LockedAsSwitchNotInRoute = false;
                            }
                        }

                        if (sw.Route > 0)
                        {
                            sw.Route = 0;
                        }
                    }
                }



                if (linksToSwitches != null)
                {
                    foreach (string str in linksToSwitches)
                    {
                        Switch sw = simulation.SwitchByName(str);
                        int toSubtract = 0;
                        // Route status falls by 100 when above 100 and by 1 otherwise, with a
                        // floor of 0. Examples: 205 becomes 105, 100 becomes 99, and 0 becomes -1
                        // and is clamped back to 0.
                        if (sw.RouteStatus > 100)
                        {
                            toSubtract = 100;
                        }
                        else
                        {
                            toSubtract = 1;
                        }
                        sw.RouteStatus = sw.RouteStatus - toSubtract;

                        if (sw.RouteStatus < 0)
                        {
                            sw.RouteStatus = 0;
                        }

                        if (sw.Route == 0)
                        {
                            sw.Draw();
                        }
                        else
                        {
                            sw.Route = 0;
                        }

                        if (sw.AutoFlankItems.Count > 0)
                        {
                            foreach (RouteItem switchControlled in sw.AutoFlankItems)
                            {
                                if (switchControlled.AsObject is Switch)
                                {
                                    Switch flankSwitch = switchControlled.AsSwitch;
                                    // The request is removed under this track's route. The flank
                                    // switch is unlocked only when no other route still requests
                                    // it.
                                    flankSwitch.RemoveFlankProtection(new FlankRequest(route, switchControlled.RequiredState, this));
                                    if (flankSwitch.FlankRequestedByRoute.Count == 0)
                                    {
                                        flankSwitch.LockedForFlank = false;
                                    }
                                }
                            }
                            sw.AutoFlankItems.Clear();
                        }

                        if (sw.SwitchFlanks.Count > 0)
                        {
                            foreach (FlankProtection flankProtection in sw.SwitchFlanks)
                            {
                                // Only the flank entries that match the switch's commanded
                                // position are unlocked.
                                if (sw.CommandedState == flankProtection.ThisPosition)
                                {
                                    if (flankProtection.FlankSwitch.LockedForFlank == true)
                                    {
                                        flankProtection.FlankSwitch.LockedForFlank = false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs only inside the free and unrouted branch, so chained routes are revoked
                // after their switches have been released.
                DoChainedRouteRevokeCheck();
            }
        }

        /// <summary>
        /// Clears the occupied flag on every linked switch and applies the same coupled-partner
        /// rules as the decascade check, then redraws the switches.
        /// </summary>
        internal void CheckLinkedSwitchesAfterDeoccupation()
        {
            if (Occupied == false)
            {
                if (linksToSwitches != null)
                {
                    foreach (string str in linksToSwitches)
                    {
                        Switch sw = simulation.SwitchByName(str);
                        sw.LinkedTrackOccupied = false;
                        if (sw.CoupledWith != null)
                        {
                            if (sw.CommandedState == Switch.State.Reverse)
                            {
                                sw.CoupledWith.PartnerLocked = false;
                            }
                            else if (sw.LinkedTrack == sw.CoupledWith.LinkedTrack)
                            {
                                sw.CoupledWith.LockedAsSwitchNotInRoute = false;
                            }
                        }
                        sw.Draw();
                    }
                }

                if (linksToSwitches != null)
                {
                    foreach (string str in linksToSwitches)
                    {
                        Switch sw = simulation.SwitchByName(str);
                        sw.Draw();
                    }
                }
            }
        }

        /// <summary>
        /// A chained route attached to either signal is revoked once the first track of that route
        /// is free.
        /// </summary>
        private void DoChainedRouteRevokeCheck()
        {
            if (left != null && left.AttachedRoute != null && left.AttachedRoute.ChainedRoute == true && left.AttachedRoute.Items[0].AsTrack.Occupied == false)
            {
                Interlocking.Interlocking.RevokeChainedRoute(simulation, left.AttachedRoute);
            }
            if (right != null && right.AttachedRoute != null && right.AttachedRoute.ChainedRoute == true && right.AttachedRoute.Items[0].AsTrack.Occupied == false)
            {
                Interlocking.Interlocking.RevokeChainedRoute(simulation, right.AttachedRoute);
            }
        }

        /// <summary>
        /// Adds one occupier, capped at int.MaxValue. Only the change from 0 to 1 runs the switch
        /// locks, the occupation event, the descriptor hand-over and the fouling check.
        /// </summary>
        public void Occupy()
        {
            if (occupation < int.MaxValue)
            {
                occupation++;
                if (onOccupationChange != null) onOccupationChange(this);
                simulation.TxRx.Receive();

                if (occupation == 1)
                {

                    // Switches are locked only while the track is powered and the simulation is
                    // neither designing nor flanking. A switch name that cannot be found is
                    // skipped.
                    if (Powered == true && (simulation.designing == false) && simulation.flanking == false)
                    {
                        if (linksToSwitches != null)
                        {
                            foreach (string str in linksToSwitches)
                            {
                                Switch sw = simulation.SwitchByName(str);
                                if (sw != null)
                                {
                                    sw.LinkedTrackOccupied = true;
                                    sw.LockedAsSwitchNotInRoute = true;
                                    if (sw.CoupledWith != null)
                                    {
                                        // Only a reversed switch locks its coupled partner on
                                        // occupation. The release in Deoccupy also covers partners
                                        // that share the same linked track.
                                        if (sw.CommandedState == Switch.State.Reverse)
                                        {
                                            sw.CoupledWith.PartnerLocked = true;
                                        }

                                    }
                                }
                            }
                        }
                    }

                    onOcc(new EventArgs());

                    DescriptorOccupy();

                    #region Fouling Check
                    // When the partner track is already occupied, it is given a hidden fouling
                    // lock. Deoccupy lifts that lock again.
                    if (!string.IsNullOrEmpty(FoulPartnerString))
                    {
                        Track checkTrack = simulation.TrackByDescription(FoulPartnerString);
                        if (checkTrack != null)
                        {
                            if (checkTrack.Occupied == true)
                            {
                                checkTrack.HiddenLockForFouling = true;
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Setting either debug property calls Occupy or Deoccupy once, whatever value is assigned;
        /// both read back Occupied.
        /// </summary>
        public bool DEBUG_Occupy
        {
            get { return Occupied; }
            set { Occupy(); }
        }

        public bool DEBUG_DeOccupy
        {
            get { return Occupied; }
            set { Deoccupy(); }
        }

        private bool shortCutPlaced;

        public bool ShortCutPlaced
        {
            get { return shortCutPlaced; }
            set { shortCutPlaced = value; }
        }


        public void PlaceShortCut()
        {
            ShortCutPlaced = true;
        }

        public void RemoveShortCut()
        {
            ShortCutPlaced = false;
        }

        private bool possessionGiven;

        public bool PossessionGiven
        {
            get { return possessionGiven; }
            set { possessionGiven = value; }
        }

        /// <summary>
        /// A placed shortcut counts as occupation even when the count is zero.
        /// </summary>
        public bool Occupied
        {
            get { return ShortCutPlaced || occupation > 0; }
        }

        /// <summary>
        /// Returns the section on the given side, or null for Neutral or a missing section.
        /// </summary>
        public Section NextSection(Direction Direction)
        {
            Section returnValue = null;
            if (Direction == Direction.Left && sectionLeft != null)
            {
                returnValue = sectionLeft;
            }

            if (Direction == Direction.Right && sectionRight != null)
            {
                returnValue = sectionRight;
            }

            return returnValue;
        }

        /// <summary>
        /// When the track has sections on both sides, the right one is returned.
        /// </summary>
        public Section LinkedToSection()
        {
            Section returnValue = null;
            if (sectionLeft != null)
            {
                returnValue = sectionLeft;
            }

            if (sectionRight != null)
            {
                returnValue = sectionRight;
            }

            return returnValue;
        }

        public Track Left
        {
            get { return leftTrack; }
            set { leftTrack = value; }
        }

        public Track Right
        {
            get { return rightTrack; }
            set { rightTrack = value; }
        }

        private Vehicles.Direction RouteDirection
        {
            get { return routeDirection; }
            set { routeDirection = value; }
        }

        public bool HasNext(RenviRen.Vehicles.Direction Direction)
        {
            return Direction == Vehicles.Direction.Left ? Left != null : Right != null;
        }

        public Track Next(RenviRen.Vehicles.Direction Direction)
        {
            return (Direction == Vehicles.Direction.Left ? Left : Right);
        }

        /// <summary>
        /// Finds the next track only through a stack on that side, which allocates a track for the
        /// consist. It gives null when no stack exists. The vehicle direction is converted to the
        /// network Direction enum first.
        /// </summary>
        public Track GetNext(Vehicles.Direction Direction, Consist consist)
        {
            Track next = null;
            SpawnStack stack = Stack(Direction == Vehicles.Direction.Left ? RenviRen.Direction.Left : RenviRen.Direction.Right);
            if (stack != null)
            {
                next = stack.AllocatedTrack(consist);
            }
            return next;
        }

        /// <summary>
        /// Use to splice a track into the chain and establish mutual one-way links, with this track being to the left/right of the other
        /// For example, b.SetNext(q, d); would result in track b being to the left of track q, and track b.Right would equal q.
        /// </summary>
        public void SetNext(Track next, Vehicles.Direction Direction)
        {
            // Also records the direction as RouteDirection, which onDeocc uses to find the track
            // to steer back. Neighbours linked before are not unlinked.
            if (Direction == Vehicles.Direction.Right)
            {
                if (next != null) next.Left = this;
                Right = next;
                RouteDirection = Vehicles.Direction.Right;
            }
            else
            {
                if (next != null) next.Right = this;
                Left = next;
                RouteDirection = Vehicles.Direction.Left;
            }
        }

        /// <summary>
        /// Tells both delegate lists about the start signal. StartSignal may be null, and the
        /// delegates receive it as it is.
        /// </summary>
        private void InformStartSignal()
        {
            if (onFirstTrackOccupy != null) onFirstTrackOccupy(StartSignal);
            if (onNonFirstTrackOccupy != null) onNonFirstTrackOccupy(simulation, StartSignal, this);
        }

        public bool Edit
        {
            get { return edit; }
            set { edit = value; }
        }

        public event OnTrackOccupationChange onOccupationChange;

        /// <summary>
        /// Bulk change used for power failures. It has no cap and no switch locking, and raises
        /// onOcc only when the count was 0. Because the count jumps past 1, onOcc does not set
        /// OccupationTime.
        /// </summary>
        private void Occupy(int count)
        {
            int oldOccupation = occupation;
            occupation += count;

            if (oldOccupation == 0) onOcc(new EventArgs());
        }

        /// <summary>
        /// Raises onDeocc only when the result is exactly zero. Example: a track with one train
        /// goes from 1 to 101 on a power failure and back to 1 on resumption, so no deoccupation
        /// event fires until the train's own Deoccupy.
        /// </summary>
        private void Deoccupy(int count)
        {
            occupation -= count;

            if (occupation == 0) onDeocc(new EventArgs());
        }

        /// <summary>
        /// Setting Neutral zeroes RouteCount and routePrep. The direction event and the reset
        /// happen only on a real change.
        /// </summary>
        [Obsolete("POSSIBLY OBSOLETE?")]
        public Direction direction
        {
            get
            {
                return direction_;
            }
            set
            {
                if (direction_ != value)
                {
                    direction_ = value;
                    if (onTrackDirChange != null) onTrackDirChange(this);

                    if (direction_ == Direction.Neutral)
                    {
                        // The RouteCount setter's change from 1 to 0 writes the count before it
                        // sets Neutral, so this nested reset finds 0 and does not run DeRoute a
                        // second time.
                        RouteCount = 0;
                        routePrep = null;
                    }
                }
            }
        }


        List<DistantSignal> distantSignals;

        public List<DistantSignal> DistantSignals
        {
            get
            {
                // Created on first read so callers can add distant signals without a null check.
                if (distantSignals == null) distantSignals = new List<DistantSignal>();
                return distantSignals;
            }
        }

        Signal signal;

        /// <summary>
        /// Runs when the first occupier arrives, through Occupy, or when the bulk overload starts
        /// from zero. The signal and section work is skipped while the track is unpowered.
        /// </summary>
        protected virtual void onOcc(EventArgs e)
        {
            if (OnOccupy != null) OnOccupy(this, e);

            if (Powered)
            {
                InformStartSignal();

                if (sectionLeft != null)
                {
                    sectionLeft.OccupationChanged();
                    // A VCVL section with a selector pointing at it is told to hold that selector
                    // while the track is occupied.
                    if (sectionLeft.IsVCVLSection && sectionLeft.SelectorPointingToMe != null)
                    {
                        sectionLeft.MustHangOnVCVLSelector = true;
                    }
                }

                if (sectionRight != null)
                {
                    sectionRight.OccupationChanged();
                    if (sectionRight.IsVCVLSection && sectionRight.SelectorPointingToMe != null)
                    {
                        sectionRight.MustHangOnVCVLSelector = true;
                    }
                }
            }

            // The occupation clock is set only for a single occupier. The directional announcement
            // fires only when the cascade direction matches the configured one.
            if (occupation == 1)
            {
                OccupationTime = simulation.timer.Now;
                if (TrackOccupationAnnounceEnabled && this.CascadeDirection == TrackOccupationAnnounceDirection)
                {
                    if (onDirectionTrackOccupyAnnounce != null)
                    {
                        onDirectionTrackOccupyAnnounce(this);
                    }
                }
            }

            UpdateMP();
        }

        protected virtual void onDeocc(EventArgs e)
        {
            
            // Runs when the count reaches zero through the bulk overload, or whenever Deoccupy
            // decrements the count on a powered track with no shortcut. It notifies the sections,
            // drops the flank list and steers the next track back to neutral.
            if (OnDeoccupy != null) OnDeoccupy(this, e);

            if (RouteCount == 0)
            {
                SwitchRouteDecrement();
            }

            if (sectionLeft != null)
            {
                sectionLeft.OccupationChanged();
            }

            if (sectionRight != null)
            {
                sectionRight.OccupationChanged();
            }

            UnlockFlanks();

            // Revert to steering out of this track.
            if (HasNext(this.RouteDirection))
            {
                Track NextTrack = Next(this.RouteDirection);
                // A Boundary next track on the route direction with a route count of exactly 1 is
                // set back to Neutral; its count is also zeroed if it is free.
                if (NextTrack.TrackType == Type.Boundary && NextTrack.RouteCount == 1)
                {
                    NextTrack.direction = Direction.Neutral;
                    if (NextTrack.Occupied == false)
                    {
                        NextTrack.RouteCount = 0;
                    }
                }
            }

            if (occupation == 0)
            {
                OccupationTime = DateTime.MaxValue;
                CanOverridePID = false;
                // With CTAEXPERT off, the platform display is cleared: time to MinValue, target
                // code to 50 and target type to 0. Each of these raises its platform event.
                if (((bool)simulation.Settings["CTAEXPERT"]) == false)
                {
                    PlatformTime = DateTime.MinValue; //Declare empty, so PID is blank and updatePID can reset
                    TargetPlatformCode = 50;
                    TargetTrainType = 0;
                }
            }
            UpdateMP();
        }

        private void UnlockFlanks()
        {
            flanks.Clear();
        }

        private void SwitchRouteDecrement()
        {
            if (linksToSwitches != null)
            {
                foreach (string str in linksToSwitches)
                {
                    Switch sw = simulation.SwitchByName(str);
                }
            }
        }

        int routeCount = 0;

        /// <summary>
        /// Only the exact change from 1 to 0 sets the direction to Neutral and raises OnDeRoute,
        /// and only the change from 0 to 1 raises OnRoute. Example: 2 to 0 stores 0 with no
        /// DeRoute, and 0 to 2 stores 2 with no Route. Negative values store 0. Every assignment
        /// then runs the switch and flank release checks, which do nothing unless the count is 0.
        /// </summary>
        public int RouteCount
        {
            get { return routeCount; }
            set
            {
                if (value == 0 && routeCount == 1)
                {
                    routeCount = value;
                    direction = Direction.Neutral;
                    DeRoute();
                }
                else if (value == 1 && routeCount == 0)
                {
                    routeCount = value;
                    Route();
                    CheckStackCoopSituation();
                }
                else if (value < 0)
                {
                    routeCount = 0;
                }
                else
                {
                    routeCount = value;
                }

                if (routeCount < 0) RouteCount = 0;

                CheckLinkedSwitchesAfterDecascading();
                CheckFlankProtectionsAfterDecascading();
            }
        }

        /// <summary>
        /// Turns off the coop button of a stack that restricts incoming trains, but only while the
        /// track has a stack and RouteCount is 0. The side is chosen by whether stackLeft is null.
        /// </summary>
        private void CheckStackCoopSituation()
        {
            if (this.HasStack && RouteCount == 0)
            {
                if (this.stackLeft != null)
                {
                    if (Stack(Direction.Left).RestrictIncoming == true)
                    {
                        Stack(Direction.Left).Button.ButtonState = CoopButton.State.Off;
                    }
                }
                else
                {
                    if (Stack(Direction.Right).RestrictIncoming == true)
                    {
                        Stack(Direction.Right).Button.ButtonState = CoopButton.State.Off;
                    }
                }
            }
        }

        /// <summary>
        /// At a route count of 0, every item of every protection has LockedForFlank cleared. There
        /// is no per-request count here, unlike the AutoFlankItems handling.
        /// </summary>
        private void CheckFlankProtectionsAfterDecascading()
        {
            if (RouteCount == 0)
            {
                foreach (Flank flank in protections)
                {
                    for (int i = 0; i < flank.Count; i++)
                    {
                        flank[i].Item.LockedForFlank = false;
                    }
                }
            }
        }

        /// <summary>
        /// Virtual hooks that raise OnDeRoute and OnRoute; the RouteCount setter calls them on its
        /// 1 to 0 and 0 to 1 steps.
        /// </summary>
        protected virtual void DeRoute()
        {
            if (OnDeRoute != null) OnDeRoute(this, new EventArgs());
        }

        protected virtual void Route()
        {
            if (OnRoute != null) OnRoute(this, new EventArgs());
        }

        /// <summary>
        /// Public delegate fields rather than events, so outside code can replace them. Unload sets
        /// both to null.
        /// </summary>
        public OnFirstTrackOccupy onFirstTrackOccupy;
        public OnNonFirstTrackOccupy onNonFirstTrackOccupy;

        /// <summary>
        /// Links the switch and listens for its real-life state changes so that MaxSpeed is
        /// recomputed when a switch moves.
        /// </summary>
        internal void AddLinkedSwitch(Switch sw)
        {
            switches.Add(sw);
            sw.nonStaticChangeRealLife += new SwitchStateRealLifeChange(sw_nonStaticChangeRealLife);
        }

        private void sw_nonStaticChangeRealLife(object sender, SwitchStateChangeArgs e)
        {
            ComputeLowestLinkedSwitchSpeed();
        }

        /// <summary>
        /// MaxSpeed becomes the lowest linked switch speed, capped by storedMaxSpeed. Example:
        /// stored 80 with switches at 60 and 40 gives 40; with no switches it gives 80. The local
        /// variable shadows the field of the same name.
        /// </summary>
        private void ComputeLowestLinkedSwitchSpeed()
        {
            int maxSpeed = Int32.MaxValue;
            foreach (Switch sw in switches)
            {
                if (maxSpeed > sw.MaxSpeed) maxSpeed = sw.MaxSpeed;
            }

            MaxSpeed = Math.Min(maxSpeed, storedMaxSpeed);
        }

        /// <summary>
        /// Signal facing the given vehicle direction, or null for any other direction. An overload
        /// below does the same for the network Direction enum.
        /// </summary>
        internal Signal Signal(Vehicles.Direction CurrentDirection)
        {
            Signal returnValue = null;
            switch (CurrentDirection)
            {
                case Vehicles.Direction.Left:
                    returnValue = LeftSignal;
                    break;
                case Vehicles.Direction.Right:
                    returnValue = RightSignal;
                    break;
            }
            return returnValue;
        }

        AutomaticBlock automaticBlock;

        /// <summary>
        /// Moves the direction-flag handler from the old block to the new one, so that only the
        /// current block triggers multiplayer updates.
        /// </summary>
        public AutomaticBlock AutomaticBlock
        {
            get { return automaticBlock; }
            set
            {
                if (automaticBlock != value)
                {
                    if (automaticBlock != null)
                    {
                        automaticBlock.onDirectionFlagChanged -= new DirectionFlagChanged(automaticBlock_onDirectionFlagChanged);
                    }
                    automaticBlock = value;
                    if (automaticBlock != null)
                    {
                        automaticBlock.onDirectionFlagChanged += new DirectionFlagChanged(automaticBlock_onDirectionFlagChanged);
                    }
                }
            }
        }

        private void automaticBlock_onDirectionFlagChanged(AutomaticBlock sender)
        {
            UpdateMP();
        }

        public bool HasDescriptorTile
        {
            get { return DescriptorTile != null; }
        }

        UI.TileDrawing.Tile descriptorTile;

        public UI.TileDrawing.Tile DescriptorTile
        {
            get { return descriptorTile; }
            set { descriptorTile = value; }
        }

        internal Signal Signal(Direction CurrentDirection)
        {
            Signal returnValue = null;
            switch (CurrentDirection)
            {
                case Direction.Left:
                    returnValue = LeftSignal;
                    break;
                case Direction.Right:
                    returnValue = RightSignal;
                    break;
            }
            return returnValue;
        }

        internal Section Section(Vehicles.Direction CurrentDirection)
        {
            Section returnValue = null;
            switch (CurrentDirection)
            {
                case Vehicles.Direction.Left:
                    returnValue = sectionLeft;
                    break;
                case Vehicles.Direction.Right:
                    returnValue = sectionRight;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Mirror is a struct, so a new value is filled in and added to the set.
        /// </summary>
        internal void AddMirror(MirrorType mirrorType, Point p)
        {
            Mirror m;
            m.location = p;
            m.type = mirrorType;
            mirrors.Add(m);
        }

        /// <summary>
        /// Same left and right choice as GetSpur, returned as a bool.
        /// </summary>
        internal bool HasSpurForDirection(Vehicles.Direction direction)
        {
            bool returnValue = false;
            switch (direction)
            {
                case Vehicles.Direction.Left:
                    returnValue = SpurLeft != null;
                    break;

                case Vehicles.Direction.Right:
                    returnValue = SpurRight != null;
                    break;
            }
            return returnValue;
        }

        internal Spur SpurForDirection(Vehicles.Direction direction)
        {
            switch (direction)
            {
                case Vehicles.Direction.Left:
                    return SpurLeft;

                case Vehicles.Direction.Right:
                    return SpurRight;
            }
            return null;
        }

        /// <summary>
        /// Acts only on a powered track. It marks the track unpowered, clears the lamp fault and
        /// adds 100 occupiers so the track reads occupied. Each linked switch's Route is set to the
        /// new count; for example, a track already holding one train gives 101.
        /// </summary>
        internal void TriggerPowerFailure()
        {
            if (Powered)
            {
                Powered = false;
                LampIsDefective = false;
                // Powered is already false, so onOcc, if it runs, skips the start-signal and
                // section notifications.
                Occupy(100);
                foreach (Switch sw in switches)
                {
                    sw.Route = occupation; // counts with potential train normally calculating the power failure, thus putting occupation above 0...
                }
            }
        }

        /// <summary>
        /// Removes the 100 added by the failure. onDeocc runs only if that brings the count to
        /// exactly zero.
        /// </summary>
        internal void TriggerPowerResumption()
        {
            if (!Powered)
            {
                Powered = true;
                Deoccupy(100);
            }
        }

        /// <summary>
        /// Writes the track's state into a TrackData record. Cross-references are stored by
        /// description, name, ID, number or hash, so Load and Load2ndPass can find the objects
        /// again.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            SimLoadSave.TrackData data = new SimLoadSave.TrackData();

            data.lastDespawnedTrainID = lastDespawnedTrainID;
            data.catenaryEarthed = catenaryEarthed;
            if (this.CatenaryGroup != null)
            {
                data.CatenaryGroup = this.CatenaryGroup.ID;
            }
            data.powered = powered;
            data.catenaryPowered = this.catenaryPowered;
            data.Description = Description;
            data.Direction = (int)direction;
            if (Left != null)
                data.leftTrack = Left.Description;

            if (Right != null)
                data.rightTrack = Right.Description;

            data.MaxSpeed = MaxSpeed;
            data.occupation = occupation;
            data.PossessionGiven = PossessionGiven;
            data.RatedSpeed = RatedSpeed;

            // A reservation is saved only while one exists, as the consist's Guid.
            if (IsReserved)
            {
                data.Reserved = Reserved.Guid;
            }

            data.routeCount = routeCount;
            data.ShortCutPlaced = ShortCutPlaced;
            if (signal != null)
            {
                data.signal = signal.Number.ToString();
            }

            data.SpawningDisabled = SpawningDisabled;
            data.LastDespawnedTrainID = LastDespawnedTrainID;
            data.SpawnRequestRequired = SpawnRequestRequired;
            data.WrongLineWorkingIsActive = WrongLineWorkingIsActive;
            data.WrongLineWorkingReserved = WrongLineReserved;
            data.OccupationTime = OccupationTime;
            data.RouteStatus = RouteStatus;

            // Each cascade link is saved as the neighbour's description, or as an empty string
            // when there is none; Load2ndPass skips empty strings.
            if (crtr != null)
            {
                data.cascadeToRight = CascadeReferenceToRight.description;
            }
            else
            {
                data.cascadeToRight = string.Empty;
            }

            if (crtl != null)
            {
                data.cascadeToLeft = CascadeReferenceToLeft.description;
            }
            else
            {
                data.cascadeToLeft = string.Empty;
            }

            if (crfl != null)
            {
                data.cascadeFromLeft = CascadeReferenceFromLeft.description;
            }
            else
            {
                data.cascadeFromLeft = string.Empty;
            }

            if (crfr != null)
            {
                data.cascadeFromRight = CascadeReferenceFromRight.description;
            }
            else
            {
                data.cascadeFromRight = string.Empty;
            }

            data.expireTimeStopOption = expiryTimeStopOption;
            data.timeStopOptionWillExpire = timeStopOptionWillExpire;

            data.ui_train_id = this.ui_train_id;
            data.backValue_ui_train_id = BackValue_UI_Train_ID;
            data.beeper = Beeper;

            data.platformTime = platformTime;
            data.currentPlatformCode = currentPlatformCode;
            data.targetPlatformCode = targetPlatformCode;

            data.HeadedTowardsLeft = headedTowardsLeft;
            data.HeadedTowardsRight = headedTowardsRight;
            data.TimeSpontanuousOccupationDisappears = TimeSpontanuousOccupationDisappears;
            data.TimeLampWillBeActiveAgain = TimeLampWillBeActiveAgain;
            data.lampIsDefective = lampIsDefective;
            data.routeDirection = routeDirection;
            data.BuzzingTimer = BuzzingTimer;
            data.TimeTableAbbr = TimeTableAbbr;
            data.hiddenLockForFouling = HiddenLockForFouling;
            data.TrainBeingSetToNeighbour = TrainBeingSetToNeighbour;
            data.CTAScrollOverrideTime = CTAScrollOverrideTime;
            data.CTATrainTypeScrollOverrideTime = CTATrainTypeScrollOverrideTime;
            if (this.Spur != null)
                data.Spur = this.Spur.Name;

            if (SpurLeft != null)
                data.SpurLeft = SpurLeft.Name;

            if (SpurRight != null)
                data.SpurRight = SpurRight.Name;

            // Always creates the list, even when empty, which Load2ndPass iterates without a null
            // check.
            data.protections = new List<string>();
            foreach (Flank flank in Protections)
            {
                data.protections.Add(flank.Hash);
            }

            if (route != null)
            {
                data.route = route.Hash;
                simulation.routeList.WithHash(data.route, true);
            }

            data.BuzzingDisabledUntil = BuzzingDisabledUntil;

            if (MultipleStopThruLeft != null && MultipleStopThruLeft.RelevantSignal != null)
            {
                data.MultipleStopThruLeftRelevant = MultipleStopThruLeft.RelevantSignal.Description;
            }

            if (MultipleStopThruRight != null && MultipleStopThruRight.RelevantSignal != null)
            {
                data.MultipleStopThruRightRelevant = MultipleStopThruRight.RelevantSignal.Description;
            }

            data.OccupyingTrains = OccupyingTrains;
            data.ManualLock = ManualLock;

            saveObj.trackData.Add(data);
        }

        /// <summary>
        /// First loading pass. It restores scalar state mostly into the backing fields, so the
        /// change events and multiplayer updates do not fire. Links to objects that may not exist
        /// yet wait for Load2ndPass.
        /// </summary>
        internal void Load(SimLoadSave.TrackData data)
        {
            lastDespawnedTrainID = data.lastDespawnedTrainID;
            catenaryEarthed = data.catenaryEarthed;
            if ((data.CatenaryGroup != null && data.CatenaryGroup.Length > 0))
            {
                CatenaryGroup = simulation.catenaryGroups.Find(delegate(CatenaryGroup cg) { return (cg.ID == data.CatenaryGroup); });
            }
            powered = data.powered;
            catenaryPowered = data.catenaryPowered;
            // direction is set through its property. A Neutral value may zero RouteCount, but
            // routeCount is overwritten with the saved value further down.
            direction = (Direction)data.Direction;
            if (data.leftTrack != null && data.leftTrack.Length > 0)
                Left = simulation.TrackByDescription(data.leftTrack);

            if (data.rightTrack != null && data.rightTrack.Length > 0)
                Right = simulation.TrackByDescription(data.rightTrack);

            MaxSpeed = data.MaxSpeed;
            occupation = data.occupation;
            RouteStatus = data.RouteStatus;
            TrainBeingSetToNeighbour = data.TrainBeingSetToNeighbour;

            // Listeners are told about a loaded occupation through OnOccupy alone. The rest of
            // onOcc, such as the section notifications, does not run.
            if (OnOccupy != null && occupation > 0)
            {
                OnOccupy(this, new EventArgs());
            }

            PossessionGiven = data.PossessionGiven;
            ratedSpeed = data.RatedSpeed;
            routeCount = data.routeCount;
            ShortCutPlaced = data.ShortCutPlaced;
            if (data.signal != null && data.signal.Length > 0)
            {
                // The saved signal number is parsed back to an integer for the lookup.
                signal = simulation.SignalByNumber(Convert.ToInt32(data.signal));
            }
            LastDespawnedTrainID = data.LastDespawnedTrainID;
            SpawningDisabled = data.SpawningDisabled;
            WrongLineWorkingIsActive = data.WrongLineWorkingIsActive;
            SpawnRequestRequired = data.SpawnRequestRequired;
            occupationTime = data.OccupationTime;
            expiryTimeStopOption = data.expireTimeStopOption;
            timeStopOptionWillExpire = data.timeStopOptionWillExpire;
            ui_train_id = data.ui_train_id;
            BackValue_UI_Train_ID = data.backValue_ui_train_id;
            Beeper = data.beeper;

            platformTime = data.platformTime;
            currentPlatformCode = data.currentPlatformCode;
            targetPlatformCode = data.targetPlatformCode;

            headedTowardsLeft = data.HeadedTowardsLeft;
            headedTowardsRight = data.HeadedTowardsRight;
            TimeSpontanuousOccupationDisappears = data.TimeSpontanuousOccupationDisappears;
            TimeLampWillBeActiveAgain = data.TimeLampWillBeActiveAgain;
            lampIsDefective = data.lampIsDefective;
            HiddenLockForFouling = data.hiddenLockForFouling;
            routeDirection = data.routeDirection;
            BuzzingTimer = data.BuzzingTimer;
            CTAScrollOverrideTime = data.CTAScrollOverrideTime;
            CTATrainTypeScrollOverrideTime = data.CTATrainTypeScrollOverrideTime;
            TimeTableAbbr = data.TimeTableAbbr;
            this.Spur = simulation.SpurByName(data.Spur);
            manualLock = data.ManualLock;
            BuzzingDisabledUntil = data.BuzzingDisabledUntil;
        }

        /// <summary>
        /// Second loading pass. It resolves route, consist, cascade, flank and signal references
        /// once every object exists, and writes the cascade fields directly so that no setter logic
        /// runs.
        /// </summary>
        internal void Load2ndPass(SimLoadSave.TrackData data)
        {
            if (!string.IsNullOrEmpty(data.route))
            {
                route = simulation.routeList.WithHash(data.route, true);
            }

            if (!string.IsNullOrEmpty(data.WrongLineWorkingReserved))
            {
                // A wrong-line reservation is restored only if the consist is still known, and the
                // consist's ID is stored.
                Consist wrongLineConsist = simulation.consistList.WithID(data.WrongLineWorkingReserved);
                if (wrongLineConsist != null)
                {
                    WrongLineReserved = wrongLineConsist.ID;
                }
            }

            if (!string.IsNullOrEmpty(data.Reserved))
            {
                reserved = simulation.consistList.WithID(data.Reserved);
            }

            if (!string.IsNullOrEmpty(data.cascadeToRight))
            {
                crtr = simulation.TrackByDescription(data.cascadeToRight);
            }

            if (!string.IsNullOrEmpty(data.cascadeToLeft))
            {
                crtl = simulation.TrackByDescription(data.cascadeToLeft);
            }

            if (!string.IsNullOrEmpty(data.cascadeFromLeft))
            {
                crfl = simulation.TrackByDescription(data.cascadeFromLeft);
            }

            if (!string.IsNullOrEmpty(data.cascadeFromRight))
            {
                crfr = simulation.TrackByDescription(data.cascadeFromRight);
            }

            // Flank hashes that no longer match a flank are skipped.
            foreach (string hash in data.protections)
            {
                Flank flank = simulation.flankList.WithHash(hash);
                if (flank != null)
                {
                    Protections.Add(flank);
                }
            }

            if (MultipleStopThruLeft != null && !string.IsNullOrEmpty(data.MultipleStopThruLeftRelevant))
            {
                MultipleStopThruLeft.RelevantSignal = simulation.SignalByName(data.MultipleStopThruLeftRelevant);
            }

            if (MultipleStopThruRight != null && !string.IsNullOrEmpty(data.MultipleStopThruRightRelevant))
            {
                MultipleStopThruRight.RelevantSignal = simulation.SignalByName(data.MultipleStopThruRightRelevant);
            }

            // Copies the saved list into a new list so that the track and the save data do not
            // share one list.
            occupyingTrains = new List<string>(data.OccupyingTrains);
        }

        public bool RouteShouldBeShown
        {
            get
            {
                return this.RouteStatus == RouteState.Shunt || this.RouteStatus == RouteState.Train;
            }
        }

        /// <summary>
        /// Each of these direction flags reads false when there is no automatic block.
        /// </summary>
        public bool AutoBlockDirectionLeft
        {
            get
            {
                bool retVal = false;
                if (this.AutomaticBlock != null)
                {
                    if (this.AutomaticBlock.DirectionFlag == RenviRen.Direction.Left)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }


        public bool AutoBlockDirectionRight
        {
            get
            {
                bool retVal = false;
                if (this.AutomaticBlock != null)
                {
                    if (this.AutomaticBlock.DirectionFlag == RenviRen.Direction.Right)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        public bool AutoBlockDirectionNeutral
        {
            get
            {
                bool retVal = false;
                if (this.AutomaticBlock != null)
                {
                    if (this.AutomaticBlock.DirectionFlag == RenviRen.Direction.Neutral)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// True only when the block's direction is locked and the flag points away from the block's
        /// spawn direction.
        /// </summary>
        public bool AutoBlockDirectionLocked
        {
            get
            {
                bool retVal = false;
                if (this.AutomaticBlock != null)
                {
                    if (this.AutomaticBlock.IsDirectionLocked == true)
                    {
                        if (this.AutomaticBlock.DirectionFlag != this.AutomaticBlock.SpawnDirection)
                        {
                            retVal = true;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Walks from the spawn track in its spawn direction up to the first track with a signal
        /// for that direction. Spawning is refused if any track on the way is occupied or if the
        /// walk runs off the network. Example: free track S, free T and free U with a signal gives
        /// true after three steps.
        /// </summary>
        internal static bool CanSpawnIntoFirstBlock(Track SpawnTrack, RouteNetwork network)
        {
            bool canSpawn = true;

            bool keepSearching = true;
            int searchCounter = 0;

            Track trackInSearch = SpawnTrack;
            while (keepSearching)
            {
                searchCounter++;
                // The guard is reached on the 26th step, but that step's track is still checked
                // before the loop ends.
                if (searchCounter > 25)
                {
                    // a "circuit" has been performed, don't know where to stop, prevent crash.
                    keepSearching = false;
                }
                if (trackInSearch != null)
                {
                    if (trackInSearch.Occupied)
                    {
                        canSpawn = false;
                        keepSearching = false;
                    }
                    else
                    {
                        // The track carrying the signal is checked for occupation before the
                        // signal ends the walk.
                        Signal trackAfterSignal = trackInSearch.Signal(SpawnTrack.SpawnDirection);
                        if (trackAfterSignal == null)
                        {
                            trackInSearch = RouteList.GetNextTrack(trackInSearch, SpawnTrack.SpawnDirection, network);
                        }
                        else
                        {
                            keepSearching = false;
                        }
                    }
                }
                else
                {
                    keepSearching = false;
                    canSpawn = false;
                }
            }
            return canSpawn;
        }


        /// <summary>
        /// Public fields that also have property wrappers below; both paths write the same storage.
        /// </summary>
        public int buzzingBegin;
        public int buzzingEnd;
        public Track buzzingCheckTrack;
        public Section buzzingCheckSection;
        bool buzzingFullBlockCheck;
        bool buzzingExpertDisable;
        public bool buzzingDefined;


        public int BuzzingBegin
        {
            get { return buzzingBegin; }
            set { buzzingBegin = value; }
        }
        public int BuzzingEnd
        {
            get { return buzzingEnd; }
            set { buzzingEnd = value; }
        }
        public Track BuzzingCheckTrack
        {
            get { return buzzingCheckTrack; }
            set { buzzingCheckTrack = value; }
        }
        public Section BuzzingCheckSection
        {
            get { return buzzingCheckSection; }
            set { buzzingCheckSection = value; }
        }
        public bool BuzzingFullBlockCheck
        {
            get { return buzzingFullBlockCheck; }
            set { buzzingFullBlockCheck = value; }
        }
        public bool BuzzingExpertDisable
        {
            get { return buzzingExpertDisable; }
            set { buzzingExpertDisable = value; }
        }
        public bool BuzzingDefined
        {
            get { return buzzingDefined; }
            set { buzzingDefined = value; }
        }
        public DateTime buzzingTimer = DateTime.MinValue;
        private DateTime buzzingDisabledUntil = DateTime.MinValue;

        /// <summary>
        /// Configures the buzzer: start delay and duration in seconds, and an optional check track.
        /// With a full-block check, the section is taken from the check track's left side, then its
        /// right side, and otherwise from this track's own block section if it is one.
        /// </summary>
        internal void InitBuzzing(int beginTime, int endTime, Track checkTrack, bool fullBlockCheck, bool expertDisable)
        {
            BuzzingDefined = true;
            BuzzingBegin = beginTime;
            BuzzingEnd = endTime;
            BuzzingCheckTrack = checkTrack;
            BuzzingFullBlockCheck = fullBlockCheck;
            BuzzingExpertDisable = expertDisable;

            if (BuzzingCheckTrack != null && BuzzingFullBlockCheck)
            {
                if (checkTrack.sectionLeft != null)
                {
                    BuzzingCheckSection = checkTrack.sectionLeft;
                }
                else if (checkTrack.sectionRight != null)
                {
                    BuzzingCheckSection = checkTrack.sectionRight;
                }
                else if (IsBlockSection)
                {
                    BuzzingCheckSection = BlockSection;
                }
            }
        }

        /// <summary>
        /// True while now lies between BuzzingTimer and BuzzingEnd seconds after it, and not before
        /// BuzzingDisabledUntil. Example: with a begin of 30 and an end of 60, the buzzer sounds
        /// from 30 s to 90 s after the first occupation. A reset timer of DateTime.MinValue puts
        /// the window at its very start.
        /// </summary>
        public bool BuzzingIsWithinBuzzDuration
        {
            get
            {
                bool ret = false;

                if (simulation.timer.Now >= BuzzingTimer)
                {
                    if ((simulation.timer.Now <= BuzzingTimer.AddSeconds(BuzzingEnd)) && simulation.timer.Now >= BuzzingDisabledUntil)
                    {
                        ret = true;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Missing signals count as not proceeding; any proceeding signal on either side makes this
        /// false.
        /// </summary>
        public bool BuzzingSignalsNotProceed
        {
            get
            {
                bool ret = true;

                if (LeftSignal != null)
                {
                    if (LeftSignal.IsProceed == true)
                    {
                        ret = false;
                    }
                }

                if (RightSignal != null)
                {
                    if (RightSignal.IsProceed == true)
                    {
                        ret = false;
                    }
                }
                return ret;
            }
        }

        public bool BuzzingTrackHasNoCascadeReference
        {
            get
            {
                bool ret = true;

                return ret;
            }
        }

        public DateTime BuzzingTimer
        {
            get { return buzzingTimer; }
            set { buzzingTimer = value; }
        }

        public DateTime BuzzingDisabledUntil
        {
            get { return buzzingDisabledUntil; }
            set { buzzingDisabledUntil = value; }
        }

        /// <summary>
        /// Starts or clears the countdown, then buzzes only while inside the window with no
        /// proceeding signal and the check condition met. If the check track or section is busy, or
        /// the section's direction is not Neutral, the timer is reset, and the countdown restarts
        /// from the next call while this track is occupied.
        /// </summary>
        internal bool BuzzingUpdate()
        {
            bool BuzzFlag = false;
            SetupBuzzingTimes();

            if (BuzzingDefined == true)
            {
                if (BuzzingIsWithinBuzzDuration == true)
                {
                    if (BuzzingSignalsNotProceed == true)
                    {
                        if (BuzzingTrackHasNoCascadeReference == true)
                        {

                            // With no check track configured, the time and signal conditions alone
                            // decide.
                            if (BuzzingCheckTrack != null)
                            {
                                if (BuzzingFullBlockCheck == true && BuzzingCheckSection != null)
                                {
                                    if (BuzzingCheckSection.IsSectionOccupied == false && BuzzingCheckSection.DirectionFlag == Direction.Neutral)
                                    {
                                        BuzzFlag = true;
                                    }
                                    else
                                    {
                                        ResetBuzzTime();
                                    }
                                }
                                else
                                {
                                    if (BuzzingCheckTrack.Occupied == false)
                                    {
                                        BuzzFlag = true;
                                    }
                                    else
                                    {
                                        ResetBuzzTime();
                                    }
                                }
                            }
                            else
                            {
                                BuzzFlag = true;
                            }
                        }
                    }
                }
            }
            return BuzzFlag;

        }


        /// <summary>
        /// DateTime.MinValue marks a countdown that has not started, which SetupBuzzingTimes tests
        /// for.
        /// </summary>
        private void ResetBuzzTime()
        {
            if (BuzzingTimer != DateTime.MinValue)
            {
                BuzzingTimer = DateTime.MinValue;
            }
        }

        /// <summary>
        /// The countdown starts on the first call while occupied and is not moved by later calls.
        /// Once the track is free, it is cleared.
        /// </summary>
        private void SetupBuzzingTimes()
        {
            if (Occupied)
            {
                if (BuzzingTimer == DateTime.MinValue)
                {
                    BuzzingTimer = simulation.timer.Now.AddSeconds(BuzzingBegin);
                }
            }
            else
            {
                ResetBuzzTime();
            }
        }

        /// <summary>
        /// Looks up a lock by ID in SwitchLocks and returns it through the out parameter, or null.
        /// </summary>
        internal bool HasGLock(string ID, out GLock glock)
        {
            glock = SwitchLocks.Find(delegate(GLock g) { return g.ID == ID; });
            return glock != null;
        }


        public Direction TrackOccupationAnnounceDirection { get; private set; }
        public bool TrackOccupationAnnounceEnabled { get; private set; }

        /// <summary>
        /// Enables the announcement for one direction; onOcc fires it when the first occupier
        /// arrives while the cascade points that way.
        /// </summary>
        internal void SetupDirectionalAnnouncement(Direction direction)
        {
            TrackOccupationAnnounceEnabled = true;
            TrackOccupationAnnounceDirection = direction;
        }

        public event RealDescriptorChange onRealDescriptorChange;

        public Track NextTrackLeft { get; set; }
        public Track NextTrackRight { get; set; }

        public string Beeper { get; set; }

        public string BackValue_UI_Train_ID { get; set; }
        string ui_train_id = string.Empty;
        /// <summary>
        /// Train number shown for the track. Some values are read as commands: the $ATGF and $ATGB
        /// prefixes, and beeper settings starting with A, &lt;, &gt; or V. The other values replace
        /// the number and raise the descriptor events.
        /// </summary>
        public string UI_Train_ID
        {
            get { return ui_train_id; }
            set
            {
                string oldValue = ui_train_id;

                // Commands are matched on an upper-cased copy. Any value whose first letter is A
                // or V, in either case, is taken as a beeper command and never stored as the
                // number.
                string newValueToSpace = value.ToUpper();
                string newValueOriginalCase = value;

                //*** Start Of *ATG*** Substitute
                if ((newValueToSpace.StartsWith("$ATGF")) && (!string.IsNullOrEmpty(ui_train_id)) && (newValueToSpace.Length > 5))
                {
                    BackValue_UI_Train_ID = ui_train_id;
                    ui_train_id = newValueToSpace.Substring(5, (newValueToSpace.Length - 5));
                    newValueOriginalCase = ui_train_id;
                    simulation.soundManager.Play("genericbeep");
                }
                else if ((newValueToSpace.StartsWith("$ATGB")) && (!string.IsNullOrEmpty(ui_train_id)) && (newValueToSpace.Length > 5))
                {
                    // $ATGB stores only the back value. The original case is reset to the old
                    // value, so the change branch below sees no change.
                    BackValue_UI_Train_ID = newValueToSpace.Substring(5, (newValueToSpace.Length - 5));
                    simulation.soundManager.Play("genericbeep");
                    newValueOriginalCase = oldValue;
                }
                //*** End Of *ATG*** Substitute

                if (newValueToSpace.StartsWith("A"))
                {
                    // "A" followed by text beeps on that exact number later, for example "a1234"
                    // gives Beeper "1234". A bare "A" beeps on every non-empty number.
                    if (newValueToSpace.Length > 1)
                    {
                        Beeper = newValueToSpace.Substring(1, newValueToSpace.Length - 1);
                        simulation.soundManager.Play("genericbeep");
                    }
                    else
                    {
                        Beeper = "A";
                    }
                }
                else if (newValueToSpace.StartsWith("<") || newValueToSpace.StartsWith(">"))
                {
                    Beeper = newValueToSpace.Substring(0, 1);
                    simulation.soundManager.Play("genericbeep");
                }
                else if (newValueToSpace.StartsWith("V"))
                {
                    if (!string.IsNullOrEmpty(Beeper))
                    {
                        simulation.soundManager.Play("genericbeep");
                    }
                    Beeper = "";
                }
                else if (oldValue != newValueOriginalCase)
                {
                    ui_train_id = newValueOriginalCase;

                    // Clearing the number brings back a saved back value and empties it. Example:
                    // shown "5678" with back "1234" and value "" gives shown "1234" and back "".
                    if (!string.IsNullOrEmpty(BackValue_UI_Train_ID) && string.IsNullOrEmpty(ui_train_id))
                    {
                        ui_train_id = BackValue_UI_Train_ID;
                        BackValue_UI_Train_ID = string.Empty;
                    }
                    if (this.AutomaticBlock != null)
                    {
                        this.AutomaticBlock.TriggerRedraw();
                    }

                    if (onTrainDescriptorChange != null)
                    {
                        onTrainDescriptorChange(this);
                    }

                    // On a VCVL track, the new number is announced to the left section, or to the
                    // right one if there is no left section. An empty number is not announced.
                    if (!string.IsNullOrEmpty(newValueOriginalCase))
                    {
                        if (this.IsVCVLTrack)
                        {
                            if (this.sectionLeft != null)
                            {
                                this.sectionLeft.NotifyTrainEntry(newValueOriginalCase);
                            }
                            else if (this.sectionRight != null)
                            {
                                this.sectionRight.NotifyTrainEntry(newValueOriginalCase);
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(Beeper) && !string.IsNullOrEmpty(newValueOriginalCase))
                {

                    if (Beeper == "A")
                    {
                        simulation.soundManager.Play("genericbeep");
                    }
                    else if (Beeper.Length > 1)
                    {
                        if (newValueOriginalCase == Beeper)
                        {
                            simulation.soundManager.Play("genericbeep");
                        }
                    }
                    else if (Beeper == ">")
                    {

                        // The ">" beeper sounds on a Boundary track that has an incoming link from
                        // the left, or on a Block track whose section direction is Right; "<" is
                        // the mirror.
                        switch (TrackType)
                        {
                            case Type.Boundary:
                                if (this.CascadeReferenceFromLeft != null)
                                {
                                    simulation.soundManager.Play("genericbeep");
                                }
                                break;
                            case Type.Block:
                                if (this.BlockSection.DirectionFlag == Direction.Right)
                                {
                                    simulation.soundManager.Play("genericbeep");
                                }
                                break;
                            default:
                                // Do nothing.
                                break;
                        }


                    }
                    else if (Beeper == "<")
                    {
                        switch (TrackType)
                        {
                            case Type.Boundary:
                                if (this.CascadeReferenceFromRight != null)
                                {
                                    simulation.soundManager.Play("genericbeep");
                                }
                                break;
                            case Type.Block:
                                if (this.BlockSection.DirectionFlag == Direction.Left)
                                {
                                    simulation.soundManager.Play("genericbeep");
                                }
                                break;
                            default:
                                // Do nothing.
                                break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Hands train numbers between tracks when the first occupier arrives. The moves depend on
        /// this track's type, its neighbours' types and the direction flags of blocks and sections.
        /// An exception thrown here is swallowed.
        /// </summary>
        private void DescriptorOccupy()
        {
            try
            {
                switch (this.TrackType)
                {
                    case Type.SpawnPoint:
                        {
                            // A spawn point without an automatic block announces the train to a
                            // Block neighbour whose section points away from it. It sends the
                            // current number, or the simulation's error number when there is none.
                            if (this.AutomaticBlock == null)
                            {
                                if (this.NextTrackLeft != null)
                                {
                                    if (this.NextTrackLeft.TrackType != Type.Interior)
                                    {
                                        if (this.NextTrackLeft.TrackType == Type.Block)
                                        {
                                            if (this.NextTrackLeft.BlockSection.DirectionFlag == Direction.Left)
                                            {
                                                if (string.IsNullOrEmpty(UI_Train_ID))
                                                {
                                                    this.NextTrackLeft.BlockSection.NotifyTrainEntry(simulation.GetErrorTrainNumber());
                                                }
                                                else
                                                {
                                                    this.NextTrackLeft.BlockSection.NotifyTrainEntry(UI_Train_ID);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.NextTrackRight != null)
                                {
                                    if (this.NextTrackRight.TrackType != Type.Interior)
                                    {
                                        if (this.NextTrackRight.TrackType == Type.Block)
                                        {
                                            if (this.NextTrackRight.BlockSection.DirectionFlag == Direction.Right)
                                            {
                                                if (string.IsNullOrEmpty(UI_Train_ID))
                                                {
                                                    this.NextTrackRight.BlockSection.NotifyTrainEntry(simulation.GetErrorTrainNumber());
                                                }
                                                else
                                                {
                                                    this.NextTrackRight.BlockSection.NotifyTrainEntry(UI_Train_ID);
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            else if (this.AutomaticBlock.DirectionFlag != this.SpawnDirection)
                            {

                                if (SpawnDirection == Direction.Right)
                                {
                                    if (this.NextTrackRight != null)
                                    {
                                        if (this.NextTrackRight.LeftSignal == null)
                                        {
                                            if (string.IsNullOrEmpty(UI_Train_ID))
                                            {
                                                PullTrainNumber(NextTrackRight);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.NextTrackLeft != null)
                                    {
                                        if (this.NextTrackLeft.RightSignal == null)
                                        {
                                            if (string.IsNullOrEmpty(UI_Train_ID))
                                            {
                                                PullTrainNumber(NextTrackLeft);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case Type.Boundary:
                        {

                            // An outside boundary with TNVEXPERT off and no automatic block takes
                            // the first occupying consist's ID when it has no number yet.
                            if (this.IsOutside)
                            {
                                if (((bool)simulation.Settings["TNVEXPERT"]) == false)
                                {
                                    if (this.AutomaticBlock == null)
                                    {
                                        if (string.IsNullOrEmpty(UI_Train_ID))
                                        {
                                            if (this.Consists.Count > 0)
                                            {
                                                this.UI_Train_ID = this.Consists[0].ID;
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.NextTrackLeft != null)
                            {
                                if (this.NextTrackLeft.TrackType != Type.Interior)
                                {
                                    if (this.NextTrackLeft.TrackType == Type.Block)
                                    {
                                        // A Block neighbour on the left whose section runs Right
                                        // is losing the train to this track, so the block is told
                                        // of the exit and its number is pulled here.
                                        if (this.NextTrackLeft.BlockSection.DirectionFlag == Direction.Right)
                                        {
                                            this.NextTrackLeft.BlockSection.NotifyTrainExit();
                                            PullTrainNumber(NextTrackLeft);
                                        }
                                    }
                                }

                                if (this.NextTrackLeft.TrackType != Type.Interior)
                                {
                                    // An empty boundary with a shunt signal next to a numbered
                                    // spawn point takes that spawn point's number.
                                    if (this.NextTrackLeft.TrackType == Type.SpawnPoint)
                                    {
                                        if (this.RightSignal != null)
                                        {
                                            if (this.RightSignal.isShuntSignal)
                                            {
                                                if (string.IsNullOrEmpty(UI_Train_ID))
                                                {
                                                    if (!string.IsNullOrEmpty(this.NextTrackLeft.UI_Train_ID))
                                                    {
                                                        PullTrainNumber(NextTrackLeft);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.NextTrackRight != null)
                            {
                                if (this.NextTrackRight.TrackType != Type.Interior)
                                {
                                    if (this.NextTrackRight.TrackType == Type.Block)
                                    {
                                        if (this.NextTrackRight.BlockSection.DirectionFlag == Direction.Left)
                                        {
                                            this.NextTrackRight.BlockSection.NotifyTrainExit();
                                            PullTrainNumber(NextTrackRight);
                                        }
                                    }
                                }

                                if (this.NextTrackRight.TrackType != Type.Interior)
                                {
                                    if (this.NextTrackRight.TrackType == Type.SpawnPoint)
                                    {
                                        if (this.LeftSignal != null)
                                        {
                                            if (LeftSignal.isShuntSignal)
                                            {
                                                if (string.IsNullOrEmpty(UI_Train_ID))
                                                {
                                                    if (!string.IsNullOrEmpty(this.NextTrackRight.UI_Train_ID))
                                                    {
                                                        PullTrainNumber(NextTrackRight);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // With an automatic block, an empty boundary pulls the number from the
                            // side the block direction comes from, when the neighbour there has no
                            // signal facing this track.
                            if (this.AutomaticBlock != null)
                            {
                                if (AutomaticBlock.DirectionFlag == Direction.Left)
                                {
                                    if (this.NextTrackRight != null)
                                    {
                                        if (this.NextTrackRight.LeftSignal == null)
                                        {
                                            if (string.IsNullOrEmpty(UI_Train_ID))
                                            {
                                                if (string.IsNullOrEmpty(UI_Train_ID))
                                                {
                                                    PullTrainNumber(NextTrackRight);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (AutomaticBlock.DirectionFlag == Direction.Right)
                                {
                                    if (this.NextTrackLeft != null)
                                    {
                                        if (this.NextTrackLeft.RightSignal == null)
                                        {
                                            if (string.IsNullOrEmpty(UI_Train_ID))
                                            {
                                                PullTrainNumber(NextTrackLeft);
                                            }
                                        }
                                    }
                                }

                            }

                            // When both signals show proceed, the one that is a cover signal
                            // passes its first track's number here.
                            if (RightSignal != null)
                            {
                                if (LeftSignal != null)
                                {
                                    //  Both are cover signals.
                                    if (RightSignal.IsCoverSignal && RightSignal.IsProceed && LeftSignal.IsProceed)
                                    {
                                        if (RightSignal.FirstTrack != null)
                                        {
                                            if (!string.IsNullOrEmpty(RightSignal.FirstTrack.UI_Train_ID))
                                            {
                                                PullTrainNumber(RightSignal.FirstTrack);
                                            }
                                        }
                                    }

                                    if (LeftSignal.IsCoverSignal && LeftSignal.IsProceed && RightSignal.IsProceed)
                                    {
                                        if (LeftSignal.FirstTrack != null)
                                        {
                                            if (!string.IsNullOrEmpty(LeftSignal.FirstTrack.UI_Train_ID))
                                            {
                                                PullTrainNumber(LeftSignal.FirstTrack);
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                        }
                    case Type.Block:
                        {
                            // A Block track entered from a Boundary announces the boundary's
                            // number, or the error number when it has none, then moves the number
                            // over and clears it on the boundary. From another Block or a
                            // SpawnPoint, it pulls the number.
                            if (NextTrackRight != null)
                            {
                                if (BlockSection.DirectionFlag == Direction.Left)
                                {
                                    if (NextTrackRight.TrackType == Type.Boundary)
                                    {
                                        if (string.IsNullOrEmpty(NextTrackRight.UI_Train_ID))
                                        {
                                            BlockSection.NotifyTrainEntry(simulation.GetErrorTrainNumber());
                                        }
                                        else
                                        {
                                            BlockSection.NotifyTrainEntry(NextTrackRight.UI_Train_ID);
                                        }
                                        UI_Train_ID = NextTrackRight.UI_Train_ID;
                                        NextTrackRight.UI_Train_ID = string.Empty;
                                    }
                                    else if (NextTrackRight.TrackType == Type.Block || NextTrackRight.TrackType == Type.SpawnPoint)
                                    {
                                        PullTrainNumber(NextTrackRight);
                                    }
                                }
                            }
                            if (NextTrackLeft != null)
                            {
                                if (BlockSection.DirectionFlag == Direction.Right)
                                {
                                    if (NextTrackLeft.TrackType == Type.Boundary)
                                    {
                                        if (string.IsNullOrEmpty(NextTrackLeft.UI_Train_ID))
                                        {
                                            BlockSection.NotifyTrainEntry(simulation.GetErrorTrainNumber());
                                        }
                                        else
                                        {
                                            BlockSection.NotifyTrainEntry(NextTrackLeft.UI_Train_ID);
                                        }
                                        UI_Train_ID = NextTrackLeft.UI_Train_ID;
                                        NextTrackLeft.UI_Train_ID = string.Empty;
                                    }
                                    else if (NextTrackLeft.TrackType == Type.Block || NextTrackLeft.TrackType == Type.SpawnPoint)
                                    {
                                        PullTrainNumber(NextTrackLeft);
                                    }

                                }
                            }

                            break;
                        }
                    case Type.Interior:
                        {

                            break;
                        }
                }
            }
            catch (Exception)
            {
                // Swallow lock/collection modified errors, because of multithreading accessing the different collections
            }
        }

        /// <summary>
        /// Moves the number from the given track to this one, and clears it on the source in every
        /// case. An empty source gives the simulation's error number. The assignment runs the full
        /// UI_Train_ID setter, including its command handling.
        /// </summary>
        private void PullTrainNumber(Track TrackToPullFrom)
        {

            if (string.IsNullOrEmpty(TrackToPullFrom.UI_Train_ID))
            {
                this.UI_Train_ID = simulation.GetErrorTrainNumber();
            }
            else
            {
                this.UI_Train_ID = TrackToPullFrom.UI_Train_ID;
            }
            TrackToPullFrom.UI_Train_ID = string.Empty;

        }

        /// <summary>
        /// Announces this track's number to a block section: to its first track when moving Right,
        /// and to its last when moving Left. This happens only when that track is in a block
        /// section and this one is not; an empty number is replaced by the error number.
        /// </summary>
        public void PushDescriptorIDToSection(Section bSection, Direction direction)
        {
            Track localTrack = null;
            if (bSection != null)
            {
                if (direction == Direction.Right)
                {
                    if (bSection.Tracks.Count > 0)
                    {
                        localTrack = bSection.Tracks[0];
                    }
                }
                else
                {
                    if (bSection.Tracks.Count > 0)
                    {
                        localTrack = bSection.Tracks[bSection.Count - 1];
                    }
                }
            }

            if (localTrack != null)
            {
                if (localTrack.IsBlockSection && !IsBlockSection)
                {
                    if (string.IsNullOrEmpty(this.UI_Train_ID))
                    {
                        localTrack.BlockSection.NotifyTrainEntry(simulation.GetErrorTrainNumber());
                    }
                    else
                    {
                        localTrack.BlockSection.NotifyTrainEntry(this.UI_Train_ID);
                    }
                }
            }
        }

        /// <summary>
        /// A spawn point whose automatic block points away from the spawn direction drops its
        /// number when the train leaves.
        /// </summary>
        private void TrainDescriptorDeoccupy()
        {
            if (this.TrackType == Type.SpawnPoint)
            {
                if (this.AutomaticBlock != null)
                {
                    if (this.AutomaticBlock.DirectionFlag != this.SpawnDirection)
                    {
                        this.UI_Train_ID = "";
                    }
                }
            }
        }

        public event OnTrackOccupy OnOccupy;
        public event OnTrackOccupy OnDeoccupy;

        public event OnTrackDeRoute OnDeRoute;
        public event OnTrackRoute OnRoute;

        public event OnTrackDirChange onTrackDirChange;
        public event OnCascadeChange onCascadeChange;

        public event OnTrainDescriptorChange onTrainDescriptorChange;

        public event OnPlatformTimeChange onPlatformTimeChange;
        public event OnPlatformCurrentIndexChange onPlatformCurrentIndexChange;
        public event OnPlatformTargetIndexChange onPlatformTargetIndexTimeChange;
        public event OnPlatformTargetTrainTypeChange onPlatformTargetTrainTypeChange;
        public event OnPlatformTrainTypeChange onPlatformTrainTypeChange;

        public event OnRouteStatusChange onRouteStatusChange;
        public event GenericRedrawRequested onGenericRedrawRequested = delegate(Track track) { };
        public event OnDirectionalTrackOccupyAnnounce onDirectionTrackOccupyAnnounce;

        /// <summary>
        /// Raises the cascade event and then sends a multiplayer update, so other players see each
        /// link change.
        /// </summary>
        private void CascadeChange(CascadeEventArgs args)
        {
            if (onCascadeChange != null)
            {
                onCascadeChange(this, args);
            }
            UpdateMP();
        }

        /// <summary>
        /// Right is set first and Left can overwrite it, so links on both sides report Left.
        /// Example: ToRight and FromRight both set gives Left; no links at all gives Neutral.
        /// </summary>
        public Direction CascadeDirection
        {
            get
            {
                Direction direction = Direction.Neutral;
                if (CascadeReferenceToRight != null || CascadeReferenceFromLeft != null)
                {
                    direction = Direction.Right;
                }
                if (CascadeReferenceToLeft != null || CascadeReferenceFromRight != null)
                {
                    direction = Direction.Left;
                }
                return direction;
            }
        }

        private RouteState routeStatus;

        /// <summary>
        /// Only a real change raises onRouteStatusChange and sends a multiplayer update.
        /// </summary>
        public RouteState RouteStatus
        {
            get { return routeStatus; }
            set
            {
                if (routeStatus != value)
                {
                    routeStatus = value;
                    if (onRouteStatusChange != null)
                    {
                        onRouteStatusChange(this);
                    }
                    UpdateMP();
                }
            }
        }

        DateTime platformTime = DateTime.MinValue;

        int currentPlatformTrainType;
        int targetTrainType;


        /// <summary>
        /// Both codes start at 50, the same value onDeocc restores when it clears the platform
        /// display.
        /// </summary>
        int currentPlatformCode = 50;
        int targetPlatformCode = 50;
        DateTime ctaScrollOverrideTime = DateTime.MaxValue;
        DateTime ctaTrainTypeScrollOverrideTime = DateTime.MaxValue;


        /// <summary>
        /// Plain holder of routing data for a train; ResetRouteHelper replaces it with an empty
        /// one.
        /// </summary>
        public class RoutingHelper
        {
            private string trainID = string.Empty;
            public string TrainID
            {
                get { return trainID; }
                set { trainID = value; }
            }

            private string steeringID = string.Empty;
            public string SteeringID
            {
                get { return steeringID; }
                set { steeringID = value; }
            }

            public int Priority { get; set; }
            public string TrainGuid { get; set; }
            public double CurrentSpeed { get; set; }
            public double MaxSpeed { get; set; }
            public bool WillStopAtPlatform { get; set; }
            public double MinSpeedBeforeSignal { get; set; }
            public Path TrainPath { get; set; }
            public double Distance { get; set; }
            public Direction Direction { get; set; }
            public int TrainLength { get; set; }
            public string HeadedTowards { get; set; }
            public double ETA { get; set; }
        }


        /// <summary>
        /// Occupying trains as identifiers. The list is created on first read and copied from the
        /// save data in Load2ndPass.
        /// </summary>
        public List<string> OccupyingTrains
        {
            get { return occupyingTrains ?? (occupyingTrains = new List<string>()); }
        }

        private List<string> occupyingTrains;

        public int currentTrainCycle;

        /// <summary>
        /// Wraps to 0 when the value reaches the number of live consists. Example: with 3 consists,
        /// setting 3 gives 0; with no consists, any value of 0 or more gives 0.
        /// </summary>
        public int CurrentTrainCycle
        {
            get { return currentTrainCycle; }
            set
            {
                currentTrainCycle = value;
                if (currentTrainCycle >= Consists.Count)
                {
                    currentTrainCycle = 0;
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read by looking up each stored identifier. Unknown and
        /// terminated consists are left out, so the result can be shorter than OccupyingTrains.
        /// </summary>
        public List<Consist> Consists
        {
            get
            {
                List<Consist> consists = new List<Consist>();
                foreach (string s in OccupyingTrains)
                {
                    Consist c = simulation.consistList.WithID(s);
                    if (c != null && c.Terminated == false)
                    {
                        consists.Add(c);
                    }
                }
                return consists;
            }
        }

        public List<string> OccupyingTrainIDs
        {
            get
            {

                List<string> trainIDs = new List<string>();

                foreach (Consist train in Consists)
                {
                    trainIDs.Add(train.ID);
                }

                return trainIDs;
            }
        }

        /// <summary>
        /// Sorts with Consist.SortTrains for this track and joins the IDs with a comma and two
        /// spaces, for example "A1,  B2".
        /// </summary>
        public string OccupyingTrainsFormatted
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                List<Consist> sortedTrains = new List<Consist>(Consists);

                sortedTrains = Consist.SortTrains(sortedTrains, this);



                foreach (Consist t in sortedTrains)
                {
                    if (t != null)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",  ");
                        }
                        sb.Append(t.ID);
                    }
                }

                return sb.ToString();

            }
        }

        /// <summary>
        /// Records the consist once, raises the descriptor event and stores it as the block's last
        /// visited train. It then fills an empty train number on outside tracks and on stack access
        /// tracks with the first live consist's ID.
        /// </summary>
        public void NotifyOccupation(Consist consist)
        {
            if (!OccupyingTrains.Contains(consist.Guid))
            {
                OccupyingTrains.Add(consist.Guid);
            }
            UpdateRealDescriptor();

            if (this.AutomaticBlock != null)
            {
                if (this.AutomaticBlock.LastVisitedTrain != consist.ID)
                {
                    this.AutomaticBlock.LastVisitedTrain = consist.ID;
                }
            }

            if (this.IsOutside && this.TrackType != Type.Interior)
            {
                if (this.AutomaticBlock == null)
                {
                    if (string.IsNullOrEmpty(this.UI_Train_ID))
                    {
                        if (this.Consists.Count > 0)
                        {
                            this.UI_Train_ID = this.Consists[0].ID;
                        }
                    }
                }
            }

            if (this.IsStackAccessTrack && this.TrackType != Type.Interior)
            {
                if (((bool)simulation.Settings["TNVEXPERT"]) == false)
                {
                    // On stack access tracks with TNVEXPERT off, a number starting with "*" is
                    // also replaced by the consist's ID.
                    if (string.IsNullOrEmpty(this.UI_Train_ID) || this.UI_Train_ID.StartsWith("*"))
                    {
                        if (this.Consists.Count > 0)
                        {
                            this.UI_Train_ID = this.Consists[0].ID;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// True only when the simulation finds a network stack for this track and also gives back
        /// the access-track entry.
        /// </summary>
        private bool IsStackAccessTrack
        {
            get
            {
                bool retVal = false;
                NetworkStack.AccessTrack aTrack;
                NetworkStack stack = simulation.StackByAccessTrack(this, out aTrack);
                if (stack != null)
                {
                    if (aTrack != null)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Removing an identifier that is not in the list does nothing. The cycle index is then
        /// pulled back to the last position when it has run past the end.
        /// </summary>
        public void NotifyDeoccupation(Consist consist)
        {
            OccupyingTrains.Remove(consist.Guid);
            if (this.CurrentTrainCycle >= OccupyingTrains.Count)
            {
                this.CurrentTrainCycle = OccupyingTrains.Count - 1;
            }
            UpdateRealDescriptor();
        }

        private void UpdateRealDescriptor()
        {
            if (onRealDescriptorChange != null)
            {
                onRealDescriptorChange(this);
            }
        }


        /// <summary>
        /// Created on first read and replaced by ResetPathInfo.
        /// </summary>
        PathHelper pathInfo;
        public void ResetPathInfo()
        {
            pathInfo = new PathHelper();
        }

        public PathHelper PathInfo
        {
            get { return pathInfo ?? (pathInfo = new PathHelper()); }
        }

        [System.Diagnostics.DebuggerDisplay("{DebugDisplay}")]
        public class PathHelper
        {
            public List<PathHelperItem> items = new List<PathHelperItem>();

            public int Count
            {
                get { return items.Count; }
            }

            public PathHelper()
            {

            }

            public void Add(PathHelperItem item)
            {
                items.Add(item);
            }

            public void Sort()
            {
                items.Sort(PathHelperItemSort);
            }

            public string DebugDisplay
            {
                get
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (PathHelperItem item in items)
                    {
                        sb.Append(item.ToString() + "   ");
                    }

                    return sb.ToString();
                }
            }

            public override string ToString()
            {
                return DebugDisplay;
            }
        }


        public class PathHelperItem
        {
            public Consist Train { get; set; }
            public int Priority { get; set; }
            public DateTime ETA { get; set; }

            /// <summary>
            /// Higher priority number = higher priority train
            /// </summary>
            /// <param name="train"></param>
            /// <param name="Prio"></param>
            /// <param name="ETA"></param>
            public PathHelperItem(Consist train, int Prio, DateTime ETA)
            {
                this.ETA = ETA;
                Priority = Prio;
                Train = train;
            }

            /// <summary>
            /// Shows the ID, the priority and the whole seconds until the ETA by the simulation
            /// clock.
            /// </summary>
            public override string ToString()
            {
                TimeSpan ts = ETA - Train.simulation.timer.Now;
                return string.Format("{0} {1} {2}", Train.ID, Priority, ts.TotalSeconds.ToString("0"));
            }
        }

        /// <summary>
        /// Orders by ETA, but when the two ETAs are more than 120 s apart, a higher priority goes
        /// first. Example: A at +0 s with priority 1 and B at +200 s with priority 5 gives 1, so B
        /// goes first. With B at +60 s, the ETAs are within 120 s and A goes first. Equal
        /// priorities keep the ETA order.
        /// </summary>
        private static int PathHelperItemSort(PathHelperItem A, PathHelperItem B)
        {
            int retVal = 0; // default, A is same as B

            if (B.ETA > A.ETA)
            {
                retVal = -1;
            }
            else if (B.ETA < A.ETA)
            {
                retVal = 1;
            }

            // A check is added to see if the difference in ETA is greater than 120 seconds, and if so, it will look at the priority to schedule a solution.
            // Else, if priorities are the same, and the ETA's are within 120 seconds of eachother, first come, first served.
            TimeSpan difference = B.ETA - A.ETA;
            int threshhold = 120;
            if (Math.Abs(difference.TotalSeconds) > threshhold)
            {
                if (B.Priority > A.Priority)
                {
                    retVal = 1;
                }
                else if (B.Priority < A.Priority)
                {
                    retVal = -1;
                }
            }

            return retVal;
        }

        RoutingHelper routeHelper;
        /// <summary>
        /// Replaces the helper with an empty one; RouteHelper also creates it on first read.
        /// </summary>
        internal void ResetRouteHelper()
        {
            routeHelper = new RoutingHelper();
        }

        public RoutingHelper RouteHelper
        {
            get
            {
                return routeHelper ?? (routeHelper = new RoutingHelper());
            }
        }

        public int ProximityTime { get; set; }
    }
}
