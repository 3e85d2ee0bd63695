/*
 * Models a block section of line between two boundary tracks, Left and Right, plus a list of inner
 * block tracks that the constructor creates and registers with the simulation. The constructor
 * subscribes to route and occupation events of both boundary tracks and to occupy events of each
 * inner track; those handlers lead into StatusChanged or into the section's own events, and Unload
 * removes the subscriptions. The direction of travel is held in DirectionFlag, whose setter
 * switches the left and right light states for Passive and Cooperative sections. Master sections
 * also keep a VisualDirection, which reaches DirectionFlag only while the section is not Locked.
 * Train identifiers are kept in a first-in, first-out queue, and Save and Load move the state
 * through SimLoadSave.SectionData.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using System.Windows.Forms;
using RenviRen.UI.Buttons;
using RenviRen.UI;
using RenviRen.Comm;
using RenviRen.Simulation;
using RenviRen.Serialization;

namespace RenviRen
{
    public class Section
    {       
        /// <summary>
        /// Stored and restored through Save and Load but not otherwise read in this class.
        /// </summary>
        public enum CallForTrains
        {
            Never, Leftwards, RightWards
        }
        public enum SectionLightState { On, Off };
        /// <summary>
        /// WrongLineWorking has the explicit value 5, so 4 is not used by any member.
        /// </summary>
        public enum Type { Normal, Master, Cooperative, Passive, WrongLineWorking = 5 };
        public enum Symmetry { Symmetrical, AsymmetricalLeft, AsymmetricalRight, Single };

        public string ShortDescription
        {
            get { return shortDesc; }
            set { shortDesc = value; }
        }

        private Type type;
        private int length;
        private int maxSpeed;
        private Symmetry symmetry;
        private Track left;
        private Track right;
        private string id;
        private string description;
        private Point leftLightLocation;
        private Point rightLightLocation;
        private Point buttonLocation;
        private SectionLightState leftLight;
        private SectionLightState rightLight;
        private Point trackLightLocation;
        private Direction defaultDirection;
        private Direction directionFlag;
        /// <summary>
        /// Starts as Left; the constructor changes it only for Master sections.
        /// </summary>
        private Direction visualDirection = Direction.Left;
        private CallForTrains callForTrains = CallForTrains.Never;
        private Simulation.Sim simulation;
        private List<Track> tracks;
        private string shortDesc;
        /// <summary>
        /// Null until first read through OccupyingTrains, or until Load assigns it.
        /// </summary>
        private Queue<string> occupyingTrains;
        private bool fullBlockCheck = false;
        private bool mustHangOnVCVLSelector = false;
        private bool oneSectionForDescriptor = false;

        public CallForTrains CallInForTrains
        {
            get { return callForTrains; }
            set { callForTrains = value; }
        }
        /// <summary>
        /// Never returns null: a missing queue is created on first read, which also covers a null
        /// queue assigned by Load.
        /// </summary>
        public Queue<string> OccupyingTrains
        {
            get
            {
                if (occupyingTrains == null)
                    occupyingTrains = new Queue<string>();
                return occupyingTrains;
            }
        }
        public bool FullBlockCheck
        {
            get { return fullBlockCheck; }
            set { fullBlockCheck = value; }
        }

        /// <summary>
        /// True when the outward signal at either end is VCVL, meaning the left boundary's left
        /// signal or the right boundary's right signal; the one local flag collects both sides, and
        /// a missing track or signal counts as false.
        /// </summary>
        public bool IsVCVLSection
        {
            get {
                bool leftIsVCVLSection = false;
                if (Left != null && Left.LeftSignal != null && Left.LeftSignal.IsVCVL)
                    leftIsVCVLSection = true;
                if (Right != null && Right.RightSignal != null && Right.RightSignal.IsVCVL)
                    leftIsVCVLSection = true;
                return leftIsVCVLSection; }
        }
        /// <summary>
        /// Cleared whenever SelectorPointingToMe is set to null.
        /// </summary>
        public bool MustHangOnVCVLSelector
        {
            get { return mustHangOnVCVLSelector; }
            set { mustHangOnVCVLSelector = value; }
        }
        public bool OneSectionForDescriptor
        {
            get { return oneSectionForDescriptor; }
            set { oneSectionForDescriptor = value; }
        }

        public event OnSectionDirectionLeftChange onSectionDirectionLeftChange;
        public event OnSectionDirectionRightChange onSectionDirectionRightChange;
        public event OnSectionOccupy onSectionOccupy;
        public event OnSectionDeoccupy onSectionDeoccupy;
        public event OnSectionEndTracksOccChange onSectionEndTracksOccChange;
        public event OnSectionDirectionChange onDirectionChange;
        public event OnMasterButtonChange onMasterButtonChange;
        public event OnMasterSound onMasterSound;
        public event OnSectionTrainEnterExit onTrainEnterExit;

        /// <summary>
        /// The DirectionFlag setter calls Reset on this spur once the section is clear and its
        /// direction is Neutral.
        /// </summary>
        public bool IsSpurActive
        {
            get { return ActiveSpur != null; }
       }
        Spur activeSpur = null;
        public Spur ActiveSpur
        {
            get { return activeSpur; }
            set { activeSpur = value; }
        }


        /// <summary>
        /// left and right must not be null, because their events are subscribed without checks.
        /// count inner Block tracks are created, each with this length and maxSpeed, named from the
        /// description plus its index, linked back to this section and added to simulation.tracks
        /// and simulation.trackHashed. Passive sections get no default direction field and no
        /// master button handler. DirectionFlag still receives the defaultDirection argument for
        /// every type.
        /// </summary>
        public Section(Section.Type type, int length, int maxSpeed, int count, Section.Symmetry symmetry, Track left, string id, Track right, string description, string shortDesc, Point leftLight, Point rightLight, Point button, Point trackLightLocation, Point trackLightMirror, Direction defaultDirection, OnMasterButtonChange onMasterButtonChange, Sim simulation)
        {
            this.type = type;
            this.length = length;
            this.maxSpeed = maxSpeed;
            this.symmetry = symmetry;
            this.left = left;
            this.right = right;
            this.id = id;
            this.description = description;
            this.leftLightLocation = leftLight;
            this.rightLightLocation = rightLight;
            this.buttonLocation = button;
            this.trackLightLocation = trackLightLocation;
            this.trackLightMirror = trackLightMirror;

            this.leftLight = SectionLightState.Off;
            this.rightLight = SectionLightState.Off;

            this.shortDesc = shortDesc;
            this.simulation = simulation;
            left.OnDeRoute +=new OnTrackDeRoute(t_OnDeRoute);
            left.OnRoute += new OnTrackRoute(t_OnRoute);
            left.onOccupationChange += new OnTrackOccupationChange(t_onOccChange);
            right.OnDeRoute +=new OnTrackDeRoute(t_OnDeRoute);
            right.OnRoute += new OnTrackRoute(t_OnRoute);
            right.onOccupationChange += new OnTrackOccupationChange(t_onOccChange);


            tracks = new List<Track>();
            #region Initialize default logical tracks for this section
            // Only the local description gets the prefix, because the field was assigned above:
            // for a description A1 the first inner track is named O_A1_0, while Description and
            // each track's FriendlyName keep A1.
            if (left.IsOutside && right.IsOutside)
            {
                description = "O_" + description;
            }
            for (int i = 0; i < count; i++)
            {
                // These tracks have no map location (-1, -1) and no linked neighbours; FirstTrack
                // and NextTrack step through them by their order in the tracks list.
                Track trck = new Track(new Point(-1, -1), Track.Type.Block, length, maxSpeed, null, null, description + "_" + i.ToString(), null, null, Direction.Neutral, null, null);
                //In order to link BLOCK TRACKS placed on the map with Sections created by loading map entities,
                //we must explicitly point to the section, and set the block section to true
                //We also place the default Track on the track List
                trck.IsBlockSection = true;
                trck.BlockSection = this;
                trck.simulation = this.simulation;
                // Occupation of each inner track is turned into the section-level occupy and
                // deoccupy events by the handlers below.
                trck.OnOccupy += new OnTrackOccupy(track_OnOccupy);
                trck.OnDeoccupy += new OnTrackOccupy(track_OnDeoccupy);
                trck.FriendlyName = Description;
                tracks.Add(trck);
                simulation.tracks.Add(trck);
                // The generated track name is the key for this lookup table.
                simulation.trackHashed.Add(trck.Description, trck);
            }
            #endregion
            if (type != Section.Type.Passive)
            {
                this.defaultDirection = defaultDirection;
                this.onMasterButtonChange += onMasterButtonChange;
            }

            // Setting VisualDirection here acts only if defaultDirection differs from the initial
            // Left; it then also sets DirectionFlag when not Locked and raises the master change
            // and sound events.
            if (this.type == Section.Type.Master)
                this.VisualDirection = defaultDirection;
            DirectionFlag = defaultDirection;
        }

        /// <summary>
        /// Detaches each handler the constructor attached; removing with a new delegate works
        /// because delegates to the same method on the same object compare equal. It then drops the
        /// references to the boundaries, the simulation and the inner tracks, so afterwards members
        /// that read tracks or simulation, such as Count, Occupied or StatusChanged, throw
        /// NullReferenceException.
        /// </summary>
        public void Unload()
        {
            if (left != null)
            {
                left.OnDeRoute -= new OnTrackDeRoute(t_OnDeRoute);
                left.OnRoute -= new OnTrackRoute(t_OnRoute);
                left.onOccupationChange -= new OnTrackOccupationChange(t_onOccChange);
            }
            if (right != null)
            {
                right.OnDeRoute -= new OnTrackDeRoute(t_OnDeRoute);
                right.OnRoute -= new OnTrackRoute(t_OnRoute);
                right.onOccupationChange -= new OnTrackOccupationChange(t_onOccChange);
            }
            for (int i = 0; i < tracks.Count; i++)
            {
                tracks[i].OnOccupy -= new OnTrackOccupy(track_OnOccupy);
                tracks[i].OnDeoccupy -= new OnTrackOccupy(track_OnDeoccupy);
            }
            if (type != Section.Type.Passive)
            {
                onMasterButtonChange -= onMasterButtonChange;
            }

            commSystem = null;
            this.description = null;
            this.left = null;
            this.right = null;
            this.shortDesc = null;
            this.simulation = null;
            tracks.Clear();
            tracks = null;
        }

        /// <summary>
        /// The section is only reported clear when the last occupied inner track clears; while any
        /// other inner track stays occupied nothing is raised.
        /// </summary>
        private void track_OnDeoccupy(object sender, EventArgs e)
        {
            if (!Occupied)
                onDeoccupy(new EventArgs());
        }

        /// <summary>
        /// Raised for every inner track that becomes occupied, so a train covering several inner
        /// tracks produces several section occupy events.
        /// </summary>
        private void track_OnOccupy(object sender, EventArgs e)
        {
            onOccupy(new EventArgs());
        }

        /// <summary>
        /// Setting or clearing a route on either boundary track re-evaluates direction and lock
        /// state through StatusChanged.
        /// </summary>
        private void t_OnDeRoute(object sender, EventArgs e)
        {
            StatusChanged();
        }

        private void t_OnRoute(object sender, EventArgs e)
        {
            StatusChanged();
        }

        /// <summary>
        /// Forwards the boundary track whose occupation changed, so listeners learn which end was
        /// affected.
        /// </summary>
        void t_onOccChange(Track track)
        {
            onEndTrackOccChange(track);
        }

        public Simulation.Sim Simulation
        { get { return simulation; } set { simulation = value; } }

        public Direction DirectionFlag
        {
            get { return directionFlag; }
            set
            {
                // Going Neutral switches off wrong-line working on both boundary tracks, which
                // needs both to be present.
                if (value == Direction.Neutral && left != null && right != null)
                {
                    if (left.WrongLineWorkingIsActive)
                        left.WrongLineWorkingIsActive = false;
                    if (right.WrongLineWorkingIsActive)
                        right.WrongLineWorkingIsActive = false;
                }


                // Passive and Cooperative sections always store the value and switch the end
                // lights. A light goes On when the direction moves onto its side from Neutral or
                // from the other side; for example Neutral to Left sets leftLight On and raises
                // onSectionDirectionLeftChange.
                if (this.type == Section.Type.Passive || this.type == Section.Type.Cooperative)
                {
                    // changed allows at most one light step per assignment; the switch-off steps
                    // below run only when no light was switched on above.
                    bool changed = false;
                    Direction oldVal = directionFlag;
                    directionFlag = value;
                    if (this.leftLight == SectionLightState.Off)
                    {
                        if (oldVal == Direction.Neutral || oldVal == Direction.Right)
                        {
                            if (directionFlag == Direction.Left)
                            {
                                if (!changed)
                                    leftLight = SectionLightState.On;
                                onDirectionLeftChange(new EventArgs());
                                changed = true;
                            }
                        }
                    }

                    if (this.rightLight == SectionLightState.Off)
                    {
                        if (oldVal == Direction.Neutral || oldVal == Direction.Left)
                            if (directionFlag == Direction.Right)
                            {
                                if (!changed)
                                    rightLight = SectionLightState.On;
                                onDirectionRightChange(new EventArgs());
                                changed = true;
                            }
                    }

                    //ALso, if LeftLightState changed to ON, with the new direction, we must turn off the light.
                    //Turn off Left Light, because the route direction changed
                    if (leftLight == SectionLightState.On && (oldVal == Direction.Left) && !changed)
                    {
                        // For example Left to Neutral with the left light On turns it Off and
                        // raises its event.
                        if (directionFlag != oldVal)
                        {
                            leftLight = SectionLightState.Off;
                            onDirectionLeftChange(new EventArgs());
                            changed = true;
                        }
                    }

                    //Turn off Right Light, because the route direction changed
                    if (rightLight == SectionLightState.On && (oldVal == Direction.Right) && !changed)
                    {
                        if (directionFlag != oldVal)
                        {
                            rightLight = SectionLightState.Off;
                            onDirectionRightChange(new EventArgs());
                            changed = true;
                        }
                    }
                }
                // Master sections accept any value while not Locked, but while Locked only a
                // change to Neutral. Each accepted change is logged and raises
                // onMasterButtonChange. Normal and WrongLineWorking sections store nothing in this
                // setter.
                if (this.type == Section.Type.Master)
                {
                    if (!Locked)
                    {
                        directionFlag = value;
                        if (simulation.Console != null)
                            simulation.Console.Write("Master button set to " + directionFlag.ToString() + ".", Common.Debug.Severity.Notification); ;
                        onMasterChange(new EventArgs());
                    }
                    else if (value == Direction.Neutral && value != directionFlag)
                    {
                        directionFlag = value;
                        if (simulation.Console != null)
                            simulation.Console.Write("Master button set to " + directionFlag.ToString() + ".", Common.Debug.Severity.Notification); ;
                        onMasterChange(new EventArgs());
                    }
                }
                // Reads the stored directionFlag, not value, so an assignment a Locked Master
                // rejected does not reset the spur; IsSectionOccupied also counts both boundary
                // tracks.
                if (ActiveSpur != null && !IsSectionOccupied && directionFlag == Direction.Neutral)
                    ActiveSpur.Reset();
            }
        }
        /// <summary>
        /// Acts only on a real change. The value reaches DirectionFlag only while the section is
        /// not Locked; while Locked the visual choice is kept and StatusChanged applies it to a
        /// Master once the section unlocks. Each change raises onMasterButtonChange and
        /// onMasterSound even when DirectionFlag was left alone.
        /// </summary>
        public Direction VisualDirection { get { return visualDirection; } internal set { if (visualDirection != value) { visualDirection = value; if (!Locked) DirectionFlag = value; if (simulation.Console != null) simulation.Console.Write("Master button Visual Direction set to " + visualDirection.ToString() + ".", Common.Debug.Severity.Notification); onMasterChange(new EventArgs()); onMasterSoundEvent(new EventArgs()); } } }
        public Type SectionType { get { return type; } set { type = value; } }
        public int Length { get { return length; } set { length = value; } }
        public int MaxSpeed { get { return maxSpeed; } set { maxSpeed = value; } }
        /// <summary>
        /// Number of inner tracks, which the constructor sets from its count argument.
        /// </summary>
        public int Count { get { return tracks.Count; } }
        public Symmetry SymmetryType { get { return symmetry; } set { symmetry = value; } }
        public Track Left { get { return left; } set { left = value; } }
        public Track Right { get { return right; } set { right = value; } }
        public string ID { get { return id; } set { id = value; } }
        public string Description { get { return description; } set { description = value; } }
        public Point LeftLightLocation { get { return leftLightLocation; } set { leftLightLocation = value; } }
        public Point RightLightLocation { get { return rightLightLocation; } set { rightLightLocation = value; } }
        public Point ButtonLocation { get { return buttonLocation; } set { buttonLocation = value; } }
        public SectionLightState LeftLight { get { return leftLight; } set { leftLight = value; } }
        public SectionLightState RightLight { get { return rightLight; } set { rightLight = value; } }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Covers only the inner tracks; the boundary tracks are covered by LeftOcc and RightOcc.
        /// An empty track list gives false.
        /// </summary>
        public bool Occupied
        {
            get
            {
                bool val = false;
                foreach (Track t in tracks)
                {
                    if (t.Occupied)
                    {
                        val = true;
                        break;
                    }
                }
                return val;
            }
        }
        public List<Track> Tracks { get { return tracks; } }

        public void OccupationChanged()
        {
            StatusChanged();
        }

        /// <summary>
        /// Does nothing while a VCVLSelector points at this section. Otherwise, when the section is
        /// neither occupied nor routed and both boundaries exist, a non-Master section with both
        /// boundary directions Neutral drops to Neutral, or to its default direction if
        /// Cooperative, and a Master re-applies its VisualDirection. It then logs the lock state
        /// and raises onMasterButtonChange whether or not anything changed.
        /// </summary>
        public void StatusChanged()
        {
            if (SelectorPointingToMe == null)
            {
                if (!Locked && Left != null && Right != null)
                {
                    if (SectionType != Section.Type.Master)
                    {
                        if (Left.direction == Direction.Neutral && Right.direction == Direction.Neutral)
                        {
                            if (SectionType == Section.Type.Cooperative)
                                DirectionFlag = defaultDirection;
                            else
                                DirectionFlag = Direction.Neutral;
                        }
                    }
                    else
                        DirectionFlag = VisualDirection;
                }

                if (simulation.Console != null)
                    simulation.Console.Write(Description + ": Direction is " + LockedString + ".", Common.Debug.Severity.Notification);

                onMasterChange(new EventArgs());
            }
        }

        /// <summary>
        /// Load assigns the field directly and so skips the clearing of MustHangOnVCVLSelector done
        /// here.
        /// </summary>
        public VCVLSelector SelectorPointingToMe
        {
            get { return selectorPointingToMe; }
            set 
            { 
                selectorPointingToMe = value;
                if (value == null)
                    mustHangOnVCVLSelector = false;
            }
        }

        VCVLSelector selectorPointingToMe = null;


       


        public string LockedString
        { get { if (!Locked) return "Unlocked"; else return "Locked"; } }

        /// <summary>
        /// True if either boundary track or any inner track is occupied.
        /// </summary>
        public bool IsSectionOccupied
        { get { return LeftOcc || RightOcc || Occupied;  } }

        /// <summary>
        /// Reads left and right directly, so both must be set.
        /// </summary>
        public bool IsRouteSetIntoSection
        {
            get
            {
                return left.RouteCount > 0 || right.RouteCount > 0;
            }
        }

        /// <summary>
        /// Locked while anything occupies the section or its boundaries, or a route reaches into
        /// it. With either boundary missing it reports unlocked, which StatusChanged and the
        /// DirectionFlag setter treat as free to change.
        /// </summary>
        public bool Locked
        {
            get
            {
                if (left != null && right != null)
                    if (LeftOcc || RightOcc || Occupied || left.RouteCount > 0 || right.RouteCount > 0)
                        return true;
                return false;
            }
        }
        /// <summary>
        /// A missing boundary track counts as not occupied, here and in RightOcc.
        /// </summary>
        public bool LeftOcc
        {
            get
            {
                if (Left == null)
                    return false;
                return Left.Occupied;
            }
        }
        public bool RightOcc
        {
            get
            {
                if (Right == null)
                    return false;
                return Right.Occupied;
            }
        }

        public Point TrackLightLocation
        {
            get { return trackLightLocation; }
            set { trackLightLocation = value; }
        }

        public Point TrackLightMirror
        {
            get { return trackLightMirror; }
            set { trackLightMirror = value; }
        }

        /// <summary>
        /// Each raiser below invokes its event only when it has subscribers and passes this section
        /// as sender.
        /// </summary>
        protected virtual void onDirectionLeftChange(EventArgs e)
        {
            if (onSectionDirectionLeftChange != null)
                onSectionDirectionLeftChange(this, e);
        }
        protected virtual void onDirectionRightChange(EventArgs e)
        {
            if (onSectionDirectionRightChange != null)
                onSectionDirectionRightChange(this, e);
        }
        protected virtual void onOccupy(EventArgs e)
        {
            if (onSectionOccupy != null)
                onSectionOccupy(this, e);
        }
        protected virtual void onDeoccupy(EventArgs e)
        {
            if (onSectionDeoccupy != null)
                onSectionDeoccupy(this, e);
        }
        /// <summary>
        /// Passes the boundary track itself instead of EventArgs.
        /// </summary>
        protected virtual void onEndTrackOccChange(Track track)
        {
            if (onSectionEndTracksOccChange != null)
                onSectionEndTracksOccChange(this, track);
        }
        protected virtual void onChangeDirectionFlag(EventArgs e)
        {
            if (onDirectionChange != null)
                onDirectionChange(this, e);
        }
        protected virtual void onMasterChange(EventArgs e)
        {
            if (onMasterButtonChange != null)
                onMasterButtonChange(this, e);
        }
        protected virtual void onMasterSoundEvent(EventArgs e)
        {
            if (onMasterSound != null)
                onMasterSound(this, e);
        }

        /// <summary>
        /// Any direction other than Left, Neutral included, flips to Left. The VisualDirection
        /// setter does the work, so while Locked only the visual direction changes and the logged
        /// directionFlag can still show the old value.
        /// </summary>
        public void AttemptFlip()
        {
            if (VisualDirection == Direction.Left)
                VisualDirection = Direction.Right;
            else 
                VisualDirection = Direction.Left;

            if (simulation.Console != null)
                simulation.Console.Write("Master button direction set to " + directionFlag.ToString() + ".", Common.Debug.Severity.Notification); ;

        }

        /// <summary>
        /// Index 0 when moving Right, the last index for any other direction. Needs at least one
        /// inner track, or the index is out of range.
        /// </summary>
        internal Track FirstTrack(Vehicles.Direction CurrentDirection)
        {
            if (CurrentDirection == Vehicles.Direction.Right)
            {
                return tracks[0];
            }
            else
            {
                return tracks[tracks.Count - 1];
            }

        }

        /// <summary>
        /// Steps one track along the section. Left means moving towards the left end, and Right
        /// means moving towards the right end. Past the last inner track the boundary
        /// track is returned. A track from outside this section gives IndexOf -1, so the
        /// right-moving branch returns index 0.
        /// </summary>
        internal Track NextTrack(Track track, Vehicles.Direction direction)
        {
            Track thisTrack = null;
            if (direction == Vehicles.Direction.Left)
            {
                // For Left, coming in from the right boundary calls FirstTrack with Left,
                // which picks the last inner track.
                if (track == Right)
                {
                    thisTrack = FirstTrack(direction);
                }
                else
                {
                    // With inner tracks T0, T1 and T2, moving Left from T1 gives T0 and from T0
                    // gives the Left boundary; a track not in the list also gives Left, since -1 -
                    // 1 is negative.
                    if (Tracks.IndexOf(track) - 1 >= 0)
                        thisTrack = Tracks[Tracks.IndexOf(track) - 1];
                    else
                        thisTrack = Left;
                }
            }
            else
            {
                if (track == Left)
                {
                    thisTrack = FirstTrack(direction);
                }
                else
                {
                    // Moving Right from T2 gives the Right boundary; from the Left boundary
                    // FirstTrack gives T0.
                    if ((Tracks.IndexOf(track) + 1) < Tracks.Count)
                        thisTrack = Tracks[Tracks.IndexOf(track) + 1];
                    else
                        thisTrack = Right;
                }
            }
            return thisTrack;
        }

        /// <summary>
        /// Enums are stored as their int values. The spur and selector are stored by name and ID,
        /// only when set. OccupyingTrains is read through the property, so the queue handed to the
        /// data object is never null.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            SimLoadSave.SectionData data = new SimLoadSave.SectionData();
            data.description = description;
            data.directionFlag = (int)DirectionFlag;
            data.leftLight = (int)LeftLight;
            data.rightLight = (int)RightLight;
            data.visualDirection = (int)VisualDirection;
            data.occupyingTrains = OccupyingTrains;
            if (ActiveSpur != null)
                data.activeSpur = ActiveSpur.Name;
            data.MustHangOnVCVLSelector = MustHangOnVCVLSelector;
            data.CallForTrains = callForTrains;
            if (selectorPointingToMe != null)
                data.selector = selectorPointingToMe.ID;

            saveObj.sectionData.Add(data);
        }

        /// <summary>
        /// Order matters: DirectionFlag is applied first and may switch lights and raise events,
        /// then the saved light states overwrite that. VisualDirection follows and may set
        /// DirectionFlag again when not Locked. Spurs and selectors must already be in the
        /// simulation; the selector is searched in vcvlSignalSelectors, then in
        /// vcvlSmallSignalSelectors. Both light events are raised last so listeners see the
        /// restored lights.
        /// </summary>
        internal void Load(SimLoadSave.SectionData data)
        {
            DirectionFlag = (Direction)data.directionFlag;
            LeftLight = (SectionLightState)data.leftLight;
            RightLight = (SectionLightState)data.rightLight;
            VisualDirection = (Direction)data.visualDirection;
            this.occupyingTrains = data.occupyingTrains;
            ActiveSpur = simulation.SpurByName(data.activeSpur);
            MustHangOnVCVLSelector = data.MustHangOnVCVLSelector;
            callForTrains = data.CallForTrains;
            if (!String.IsNullOrEmpty(data.selector))
            {
                this.selectorPointingToMe = simulation.vcvlSignalSelectors.Find((sel) => sel.ID == data.selector);
                if (selectorPointingToMe == null)
                    this.selectorPointingToMe = simulation.vcvlSmallSignalSelectors.Find((sel) => sel.ID == data.selector);
            }
            onDirectionLeftChange(new EventArgs());
            onDirectionRightChange(new EventArgs());
        }

        /// <summary>
        /// Removes the oldest entry whichever train actually left, so the queue relies on trains
        /// leaving in the order they entered. An empty queue is ignored and raises nothing.
        /// </summary>
        internal void NotifyTrainExit()
        {
            if(OccupyingTrains.Count > 0)
            {
                OccupyingTrains.Dequeue();
                NotifyTrainEntryExitChange();
            }
        }
        /// <summary>
        /// An identifier already in the queue is not added again and raises no event.
        /// </summary>
        public void NotifyTrainEntry(string UI_ID)
        {
            if (!OccupyingTrains.Contains(UI_ID))
            {
                OccupyingTrains.Enqueue(UI_ID);
                NotifyTrainEntryExitChange();
            }
        }
        /// <summary>
        /// A Queue has no in-place update, so the queue is drained into a list, each entry equal to
        /// Old is replaced by New, and the list is put back in the same order. The event fires only
        /// if some entry matched.
        /// </summary>
        public void NotifyTrainEntryChange(string Old, string New)
        {
            List<string> tempList = new List<string>();
            bool changed = false;
            while (OccupyingTrains.Count > 0)
            {
                string value = OccupyingTrains.Dequeue();
                if (value.Equals(Old))
                {
                    value = New;
                    changed = true;
                }
                tempList.Add(value);
            }
            //Put everything back on the Queue
            while(tempList.Count > 0)
            {
                OccupyingTrains.Enqueue(tempList[0]);
                tempList.RemoveAt(0);
            }
            if (changed)
                NotifyTrainEntryExitChange();
        }
        /// <summary>
        /// onTrainEnterExit carries no sender or arguments.
        /// </summary>
        private void NotifyTrainEntryExitChange()
        {
            if (onTrainEnterExit != null)
                onTrainEnterExit();
        }

        public RenviRen.Comm.CommSystem commsystem
        {
            get { return commSystem; }
            set
            {
                commSystem = value;
            }
        }

        /// <summary>
        /// Re-raises onMasterButtonChange for Master sections so listeners can refresh; other types
        /// do nothing.
        /// </summary>
        public void Update()
        {
            if(SectionType == Section.Type.Master)
                onMasterChange(new EventArgs());
        }

        private CommSystem commSystem;
        private Point trackLightMirror;
    }
}
