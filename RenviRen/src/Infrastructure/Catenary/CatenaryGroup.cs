/*
 * Binds named tracks into catenary groups that share one power and earth state, and gathers those
 * groups under supergroups that switch all of them on or off at once. When catenarySystem.Valid is
 * true, earthing a powered group runs CatenaryNetwork's visited-clear, trip and recompute
 * sequence, and Powered just stores the flag. Otherwise each group follows a local rule: it is
 * powered only when asked to be, when its supergroup is powered and when it is not earthed.
 * Listeners subscribe through onPowerChange. A supergroup can cut power for a set time, and the
 * simulation timer handler restores it. Both classes write their state into SimLoadSave records
 * keyed by name and read it back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using Common.Helpers;

namespace RenviRen.Infrastructure.Catenary
{
    public class CatenaryGroup : RenviRen.Simulation.Group
    {
        /// <summary>
        /// Backing delegate for onPowerChange. Every raise site checks it for null and passes this
        /// group. Changes restored by Load raise nothing.
        /// </summary>
        private OnCatenaryPowerChange hd;

        public event OnCatenaryPowerChange onPowerChange
        {
            add
            {
                hd += value;
            }
            remove
            {
                hd -= value;
            }
        }

        /// <summary>
        /// Connectors attached through AddConnector, kept free of duplicates and exposed through
        /// ConnectorCount and the indexer.
        /// </summary>
        private List<CatenaryConnector> connectors;
        private bool isPowerRail;

        public int Length { get; set; }
        public bool IsPowerRail { get { return isPowerRail; } private set { isPowerRail = value; } }

        public int DistanceFromSubstation { get; set; }

        public int ConnectorCount { get { return connectors.Count; } }

        private string feeder;
        
        public string Feeder 
        {
            get
            {
                return feeder;
            }

            set
            {
                if (feeder != value)
                {
                    feeder = value;
                }
            }
        }

        private Color uiColor;

        public Color UIColor
        {
            get
            {
                return uiColor;
            }
            set
            {
                uiColor = value;
            }
        }
        
        private bool visited;

        public bool Visited
        {
            get
            {
                return visited;
            }
            set
            {
                visited = value;
            }
        }

        /// <summary>
        /// Connectors are indexed in the order they were added. An index outside 0 to
        /// ConnectorCount-1 throws, as List&lt;T&gt; does.
        /// </summary>
        public CatenaryConnector this[int index]
        {
            get
            {
                return connectors[index];
            }
        }

        public CatenaryGroup
        (string id, string name,
        Color color, bool isPowerRail,
        int length, bool enable)
            : base(id, name)
        {
            connectors = new List<CatenaryConnector>();
            UIColor = color;
            Length = length;
            // A true enable leaves the group unpowered with DistanceFromSubstation at
            // Int32.MaxValue. A false enable calls Enable, which powers the group, and then sets
            // the distance to 0. No listener can be attached yet, so that Enable raises no event.
            if (enable)
            {
                DistanceFromSubstation = Int32.MaxValue;
            }
            else
            {
                this.Enable();
                DistanceFromSubstation = 0;
            }
            IsPowerRail = isPowerRail;
            
        }
        
        ~CatenaryGroup()
        {
            connectors.Clear();
            connectors = null;
            id = null;
            name = null;
            superGroup = null;
            tracks.Clear();
            tracks = null;
            trackStr = null;
        }

        /// <summary>
        /// Resolves the named track and binds it to this group. It throws if no track matches.
        /// </summary>
        public void AddTrack(string groupName)
        {
            AttachGroupAndAdd(groupName);
        }

        private CatenarySuperGroup superGroup;

        /// <summary>
        /// Gets and Sets the associated supergroup.
        /// </summary>
        public CatenarySuperGroup SuperGroup
        {
            get
            {
                return superGroup;
            }

            set
            {
                superGroup = value;
            }
        }
        
        /// <summary>
        /// Gets and sets the use of the earth from the group.  When this is true, power will not
        /// be supplied to the group.  When false, the power of the super group will determine
        /// if the group is powered.
        /// </summary>
        [System.ComponentModel.Description("True when the group is earthed, false otherwise.")]
        [System.ComponentModel.Category("Properties")]
        public bool Earthed
        {
            get
            {
                return earthed;
            }
            set
            {
                earthed = value;
                if (earthed)
                {
                    // With a valid system, a powered group earths its tracks and then lets
                    // CatenaryNetwork clear visited groups, trip from this group and recompute
                    // power. An unpowered group only needs Earth, which then just earths the
                    // tracks.
                    if (simulation.catenarySystem.Valid)
                    {
                        if (Powered)
                        {
                            foreach (Track track in tracks)
                            {
                                track.Earth();
                            }
                            CatenaryNetwork.ClearVisitedGroups(simulation);
                            CatenaryNetwork.TriggerTripFromGroup(this, simulation);
                            CatenaryNetwork.RecomputePower(simulation);
                        }
                        else
                        {
                            this.Earth();
                        }
                    }
                    else
                    {                        
                        // Without a valid system, Powered = false goes through Disable, which also
                        // clears track catenary. Listeners are then notified and the tracks are
                        // earthed.
                        Powered = false;

                        if (hd != null)
                        {
                            hd(this);
                        }

                        this.Earth();
                    }
                }
                else
                {
                    if (simulation.catenarySystem.Valid)
                    {
                        this.UnEarth();
                    }
                    else
                    {
                        // The earthed field is already false, so after UnEarth the Powered
                        // setter's !Earthed test passes and Enable runs. Power returns only if
                        // SuperGroup is powered, so SuperGroup must be set on this path or the
                        // call throws.
                        this.UnEarth();
                        if (SuperGroup.Powered)
                        {
                            Powered = true;
                            if (hd != null)
                            {
                                hd(this);
                            }
                        }
                    }
                }
            }
        }

        private bool earthed;
        private bool powered;

        /// <summary>
        /// Gets and sets whether the group is powered.  If true, an attepmt to power
        /// the group from the super group is made.  If false, the track is de-powered.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.Description("True when the group is powered, false otherwise.")]
        public bool Powered
        {
            get
            {
                return powered;
            }
            set
            {               
                // With a valid system the value is stored as given, and listeners are told on
                // every set, even when nothing changed. Tracks are not touched here.
                if (simulation.catenarySystem.Valid)
                {
                    powered = value;
                    if (hd != null)
                    {
                        hd(this);
                    }
                }
                else
                {
                    
                    // Otherwise the group is powered only if it is asked to be, its supergroup is
                    // powered and it is not earthed. Example: value true while Earthed is true
                    // goes to Disable. Enable and Disable notify only on an actual change.
                    if ( value && SuperGroup.Powered && !Earthed )
                    {
                        Enable();
                    }
                    else
                    {
                        Disable();                      
                    }
                }
                        
            }
        }

        /// <summary>
        /// Cached text for Tracks, built on first read. AttachGroupAndAdd does not reset it, so it
        /// lists only the tracks attached before that read.
        /// </summary>
        private string trackStr;

        private void AttachGroupAndAdd(string groupName)
        {
            // Tracks are looked up by description, not by ID. A missing track stops setup with an
            // exception that names it.
            Track track = simulation.TrackByDescription(groupName);
            if (track == null)
            {
                throw new Exception("Error attaching catenary group to track named '" + groupName + "'.  Check the name of the track in the catenary group data.");
            }
            // The track gets a back reference to this group, is unearthed and has its catenary
            // enabled, whatever this group's Powered state is.
            track.CatenaryGroup = this;
            tracks.Add(track);
            track.Unearth();
            track.EnableCatenary();
        }

        /// <summary>
        /// Earths every track and marks the group earthed. It returns true only when the group was
        /// powered and catenarySystem.Valid held, that is, when the network trip and recompute ran;
        /// in every other case it returns false.
        /// </summary>
        public bool Earth()
        {
            bool changed = false;

            foreach (Track track in tracks )
            {
                track.Earth();
            }

            if (Powered)
            {
                if (this.Simulation.catenarySystem.Valid)
                {
                    CatenaryNetwork.ClearVisitedGroups(simulation);
                    CatenaryNetwork.TriggerTripFromGroup(this, this.Simulation);
                    CatenaryNetwork.RecomputePower(this.Simulation);
                    changed = true;
                }
                else
                {
                    // Without a valid system the flag is cleared directly and listeners are
                    // notified. Unlike Disable, this leaves track catenary and
                    // DistanceFromSubstation as they were.
                    this.powered = false;
                    if (hd != null)
                    {
                        hd(this);
                    }
                }
            }

            // The earthed field is set only after any trip and recompute have run.
            earthed = true;

            return changed;
        }

        public void UnEarth()
        {
            foreach (Track track in tracks)
            {
                track.Unearth();
            }
            earthed = false;
        }

        /// <summary>
        /// Acts only on a powered group, so repeated calls raise no further events. It also resets
        /// DistanceFromSubstation to Int32.MaxValue.
        /// </summary>
        public void Disable()
        {
            if (Powered)
            {
                foreach (Track track in tracks)
                {
                    track.DisableCatenary();
                }
                this.DistanceFromSubstation = Int32.MaxValue;

                powered = false;
                if (hd != null)
                {
                    hd(this);
                }
            }
        }

        /// <summary>
        /// Mirror of Disable for an unpowered group. DistanceFromSubstation is left unchanged here.
        /// </summary>
        public void Enable()
        {
            if (!Powered)
            {
                foreach (Track track in tracks)
                {
                    track.EnableCatenary();
                }

                powered = true;
                if (hd != null)
                {
                    hd(this);
                }
            }
        }

        [System.ComponentModel.Category("Components")]
        [System.ComponentModel.Description("The list of component tracks contained within the catenary group.")]
        public string Tracks
        {
            get
            {
                if (trackStr == null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (Track track in tracks)
                    {
                        sb.Append(track.Description);
                        // Two spaces follow each description, the last one included.
                        sb.Append("  ");
                    }
                    trackStr = sb.ToString();
                }
                return trackStr;
            }
        }

        internal void AddConnector(CatenaryConnector connector)
        {
            // Contains uses Equals, so adding the same connector twice keeps a single entry.
            if (!connectors.Contains(connector))
            {
                connectors.Add(connector);
            }
        }

        internal void Save(Serialization.SimLoadSave saveObj)
        {            
            // Load finds this record by name, so the name is the only link between the saved data
            // and the group.
            Serialization.SimLoadSave.CatenaryGroupData data = new Serialization.SimLoadSave.CatenaryGroupData();

            data.earthed = this.earthed;
            data.powered = this.powered;
            data.name = this.name;
            data.distanceToSubstation = this.DistanceFromSubstation;
            
            saveObj.catenaryGroupData.Add(data);
        }

        internal void Load(Serialization.SimLoadSave saveObj)
        {
            Serialization.SimLoadSave.CatenaryGroupData data = saveObj.catenaryGroupData.Find(
                 delegate(Serialization.SimLoadSave.CatenaryGroupData d)
                 {
                     return (d.name == this.name);
                 });

            // Fields are assigned directly, so loading raises no onPowerChange event and leaves
            // the tracks' earth and catenary state untouched.
            this.earthed = data.earthed;
            this.powered = data.powered;
            this.DistanceFromSubstation = data.distanceToSubstation;
        }
    }

    public class CatenarySuperGroup
    {
        private string name;
        private string description;
        private Simulation.Sim simulation;
        /// <summary>
        /// Groups attached through AddGroup. A group added twice appears twice and is switched
        /// twice.
        /// </summary>
        private List<CatenaryGroup> groups;

        #region Interface

        /// <summary>
        /// Gets and sets the friendly name of the supergroup.
        /// </summary>
        [System.ComponentModel.Description("The friendly name used to refer to this super group.")]
        [System.ComponentModel.Category("Properties")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Gets and sets the identifier for the supergroup.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.Description("The identifier used to refer to this super group.")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Starts powered, so groups added later can be enabled without this flag being set first.
        /// </summary>
        private bool powered = true;

        /// <summary>
        /// Gets and sets whether the super group is powered.  Setting it powers or
        /// de-powers all of the subgroups.
        /// </summary>
        public bool Powered
        {
            get { return powered; }
            set 
            {
                // The flag is stored before the groups are switched. When catenarySystem.Valid is
                // false, a group's Powered setter reads SuperGroup.Powered, so storing it
                // afterwards would leave EnableGroups powering nothing.
                powered = value;
                if (powered)
                {
                    EnableGroups();
                }
                else
                {
                    DisableGroups();
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets and sets the associated simulation object.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.Description("The associated simulation object.")]
        public Simulation.Sim Simulation 
        { 
            get
            {
                return simulation;
            }
            set
            {
                simulation = value;
                // Nothing removes this handler, so each assignment adds another one. Assigning
                // twice runs timer_onTimeChange twice per tick. The timer must exist when this is
                // set.
                simulation.timer.onTimeChange += new TimeChange(timer_onTimeChange);
            }
        }

        /// <summary>
        /// DateTime.MaxValue means no restore is pending, because no timer time can be later than
        /// it.
        /// </summary>
        DateTime toResume = DateTime.MaxValue;
        /// <summary>
        /// The time to resume power.  Only valid if the super group is not powered.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.Description("The time at which the supergroup will be re-powered following an irregular power failure.")]
        public DateTime ToResume
        {
            get
            {
                return toResume;
            }
            set
            {
                toResume = value;
            }
        }
        

        #endregion

        /// <summary>
        /// Creates a new super group with the indicated name and identifier.  The parent
        /// simulation object is set after creation.
        /// </summary>
        public CatenarySuperGroup(string name, string id)
        {
            // The id argument is stored as Description and name as Name. AddGroup reads
            // simulation.catenaryGroups, so Simulation must be set before any group is added.
            Description = id;
            Name = name;
            groups = new List<CatenaryGroup>();
        }

        /// <summary>
        /// Attaches a group with the given ID to the supergroup.
        /// </summary>
        public void AddGroup(string name)
        {
            bool found = false;
            // Linear search over every group comparing ID, and the first match wins. The name
            // parameter carries that ID.
            foreach (CatenaryGroup group in simulation.catenaryGroups)
            {                
                if (group.ID == name)
                {
                    group.SuperGroup = this;
                    groups.Add(group);
                    found = true;
                    break;                                        
                }
            }
            if (!found)
            {
                throw new Exception("Unable to add Catenary Group '" + name + "' to Super Catenary Group '" + this.Name + "'.");
            }
        }
        
        /// <summary>
        /// Triggers an power outage of all of the catenary groups.
        /// </summary>
        public void TriggerFailure(int lengthOfFailureInSeconds)
        {
            // Console output is optional. The outage happens even when no console is attached.
            this.TurnOffForNSeconds(lengthOfFailureInSeconds);
            if (simulation.Console != null)
                simulation.Console.Write("Catenary Super Group '" + this.Description
                    + "' has suffered a power failure.", Common.Debug.Severity.Detail);
        }

        /// <summary>
        /// Disables the power to the groups for a given number of seconds.
        /// </summary>
        private void TurnOffForNSeconds(int lengthOfFailureInSeconds)
        {
            // Groups are switched off, but the supergroup's own powered flag is unchanged, so
            // Powered can still read true during the outage and EnableGroups can power the groups
            // again. Example: a failure at timer time T with 30 seconds sets ToResume to T plus 30
            // seconds.
            this.DisableGroups();
            ToResume = simulation.timer.Now.AddSeconds(lengthOfFailureInSeconds);
        }

        /// <summary>
        /// Checks at each second whether the groups need to be resumed.
        /// </summary>
        private void timer_onTimeChange(object sender, TimeChangeEventArgs e)
        {
            // The comparison is strict, so power returns on the first tick whose Now is later than
            // ToResume. A zero or negative length restores on the next tick. ToResume is reset
            // before enabling, so the restore runs only once per outage.
            if (ToResume < simulation.timer.Now)
            {
                this.ToResume = DateTime.MaxValue;
                this.EnableGroups();
            }
        }

        /// <summary>
        /// Disables the catenary power to the groups.
        /// </summary>
        private void DisableGroups()
        {
            for (int i = 0; i < groups.Count; i++)
            {
                groups[i].Powered = false;
            }
        }

        /// <summary>
        /// Enables the catenary power to the groups.
        /// </summary>
        private void EnableGroups()
        {
            for (int i = 0; i < groups.Count; i++)
            {
                groups[i].Powered = true;
            }
        }

        internal void Load(Serialization.SimLoadSave saveObj)
        {
            Serialization.SimLoadSave.CatenarySuperGroupData data =
                saveObj.catenarySuperGroupData.Find(delegate(Serialization.SimLoadSave.CatenarySuperGroupData csgd)
                {
                    return (csgd.name == this.name);
                });

            // Only fields are restored. Groups are not switched, and no timer handler is
            // subscribed here.
            this.powered = data.powered;
            this.toResume = data.toResume;
        }

        internal void Save(Serialization.SimLoadSave saveObj)
        {
            Serialization.SimLoadSave.CatenarySuperGroupData data 
                = new Serialization.SimLoadSave.CatenarySuperGroupData();
            // The name is the key Load uses to find this record again.
            data.name = this.name;
            data.powered = this.powered;
            data.toResume = this.toResume;
            saveObj.catenarySuperGroupData.Add(data);
        }
    }    
}
