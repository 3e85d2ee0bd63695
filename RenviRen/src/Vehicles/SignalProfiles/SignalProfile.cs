/*
 * Builds, from a consist and the queue of tracks ahead of it, an ordered list of signal items,
 * then gives each item a main aspect and an optional speed sub-aspect. The constructor first runs
 * ComputeProfile. It walks the queue backwards, creating items for signals, blocks, flank sections
 * and spawn points, and cuts the list at an occupied track. ComputeAspects then works from the
 * farthest item inwards, so each aspect can depend on the one after it. The public properties read
 * the finished result.
 */
using System.Collections.Generic;
using System.Text;

namespace RenviRen.Vehicles.SignalProfiles
{
    public class SignalProfile
    {
        private List<SignalProfileItem> items;
 
        /// <summary>
        /// Creates the list on first use, so readers never see null, even for an empty profile.
        /// Items[0] comes from the lowest LookAhead index that produced an item.
        /// </summary>
        private List<SignalProfileItem> Items
        {
            get { return items ?? (items = new List<SignalProfileItem>()); }
        }

        /// <summary>
        /// Returns a new array, but its elements are the profile's own item objects, so changing
        /// one changes this profile.
        /// </summary>
        public SignalProfileItem[] ToArray()
        {
            return Items.ToArray();
        }

        /// <summary>
        /// Both are set once, at the end of ComputeProfile, from its running totals minus
        /// train.DistanceOnThisTrack.
        /// </summary>
        public double DistanceToStopSignal { get; set; }
        public double DistanceToNextSignal { get; set; }

        /// <summary>
        /// ComputeProfile reads this consist's CurrentDirection, On.Last and DistanceOnThisTrack.
        /// </summary>
        readonly Consist train;
        readonly ConsistQueue LookAhead = new ConsistQueue();

        /// <summary>
        /// ComputeProfile must run first, because ComputeAspects reads the order, Speed and
        /// BrakeDistance of the items it builds. Nothing in the class recomputes later, so a change
        /// in track state needs a new SignalProfile.
        /// </summary>
        public SignalProfile(Consist train, ConsistQueue LookAhead)
        {
            this.LookAhead = LookAhead;
            this.train = train;          
            this.ComputeProfile();
            this.ComputeAspects();
        }

        public string SignalAspectsAsText
        {
            get
            {
                // The number between two aspects is the earlier item's DistanceToNextSignal. For
                // example, Green followed by Yellow with Speed_60, where the first item has 500,
                // gives "Green (500) Yellow+Speed_60". An empty profile gives "".
                StringBuilder returnValue = new StringBuilder();
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (i > 0)
                    {
                        returnValue.Append(" (");
                        returnValue.Append(this.Items[i - 1].DistanceToNextSignal);
                        returnValue.Append(") ");
                    }
                    returnValue.Append(this.Items[i].MainAspect.ToString());
                    if (this.Items[i].SubAspect != SASub.Off)
                    {
                        returnValue.Append("+");
                        returnValue.Append(this.Items[i].SubAspect.ToString());
                    }
                }
                return returnValue.ToString();
            }
        }
        /// <summary>
        /// Walks LookAhead from its last index down to 0. Add inserts at the front, so the items
        /// end up in ascending index order. distance totals the track lengths processed since the
        /// start or the last reset, and becomes each new item's BrakeDistance. nextSignal holds the
        /// length of the latest item-producing track plus any Interior tracks after it, and becomes
        /// each new item's DistanceToNextSignal.
        /// </summary>
        private void ComputeProfile()
        {
            Direction dir = train.CurrentDirection;
            double distance = 0;
            double nextSignal = 0;
            for (int i = LookAhead.Count - 1; i >= 0; i--)
            {
                Infrastructure.Track actualTrack = LookAhead[i];
                RenviRen.Signal actualSignalObject = actualTrack.Signal(dir);
                SignalProfileItem currentSignal;
                // An occupied track other than train.On.Last cuts the profile. Every item is
                // dropped except the one nearest this track in the walk, which becomes a stop:
                // speed 0, occupation flag set, description "0-0". Both totals restart at 0. If
                // there are no items yet, a dark speed-0 item is added instead.
                if (actualTrack.Occupied && actualTrack != train.On.Last)
                {
                    if (Items.Count > 0)
                    {
                        SignalProfileItem tempProfile = Items[0];
                        Items.Clear();
                        distance = 0;
                        nextSignal = 0;
                        Add(tempProfile);
                        Items[0].Speed = 0;
                        Items[0].OccupationTowardsSignal = true;
                        Items[0].SignalDescription = "0-0";
                    }
                    else
                    {
                        currentSignal = new SignalProfileItem(0, 0, 0, SignalType.Main, SAPole.Low, SASign.Non_Automatic,
                            "0-0", actualSignalObject);
                        currentSignal.OccupationTowardsSignal = true;
                        currentSignal.MainAspect = SAMain.Dark;
                        Add(currentSignal);
                    }
                }

                // A track with a Signal in dir takes this branch whatever its TrackType, so the
                // later branches apply only to tracks without one. Speed is TargetSpeed, forced to
                // 0 when the signal is not IsProceed and to 30 for a TurnedDownProceed aspect.
                if (actualSignalObject != null)
                {
                    int actSpeed = actualSignalObject.TargetSpeed;
                    if (!actualSignalObject.IsProceed)
                    {
                        actSpeed = 0;
                    }
                    else if (actualSignalObject.SignalAspect == RenviRen.Signal.VisualAspect.TurnedDownProceed)
                    {
                        actSpeed = 30;
                    }

                    // A MaxAllowedSpeedAtSignal of 40 or less gives a Low pole; the two calls
                    // differ only in the pole.
                    if (actualSignalObject.MaxAllowedSpeedAtSignal <= 40)
                        currentSignal = new SignalProfileItem(
                            actSpeed, nextSignal, distance, SignalType.Main, SAPole.Low,
                            SASign.Non_Automatic, actualSignalObject.Description, actualSignalObject);
                    else
                        currentSignal = new SignalProfileItem(
                            actSpeed, nextSignal, distance, SignalType.Main, SAPole.High,
                            SASign.Non_Automatic, actualSignalObject.Description, actualSignalObject);
                    Add(currentSignal);
                    nextSignal = actualTrack.Length;
                }
                else if (actualTrack.TrackType == Infrastructure.Track.Type.Block)
                {
                    if (actualTrack.Next(dir) != null)
                    {
                        currentSignal = new SignalProfileItem(
                            actualTrack.Next(dir).MaxSpeed, nextSignal, distance,
                            SignalType.Main, SAPole.High, SASign.Automatic, "Bloksein", actualSignalObject);
                    }
                    else
                    {
                        currentSignal = new SignalProfileItem(actualTrack.MaxSpeed, nextSignal, distance, SignalType.Main,
                            SAPole.High, SASign.Automatic, "Bloksein", actualSignalObject);
                    }
                    Add(currentSignal);
                    nextSignal = actualTrack.Length;
                }
                else if (actualTrack.TrackType == Infrastructure.Track.Type.Interior)
                {
                    // Interior tracks add no item; they only lengthen the span that the next item
                    // created will receive.
                    nextSignal += actualTrack.Length;
                }
                else if (actualTrack.TrackType == Infrastructure.Track.Type.Flank)
                {
                    if (actualTrack.sectionRight != null && dir == Direction.Right)
                    {
                        if (!actualTrack.sectionRight.Occupied)
                        {
                            currentSignal = new SignalProfileItem(
                                actualTrack.MaxSpeed, actualTrack.sectionRight.FirstTrack(dir).Length,
                                actualTrack.sectionRight.FirstTrack(dir).Length, SignalType.Main, SAPole.High,
                                SASign.Automatic, "Bloksein", actualSignalObject);
                            nextSignal += actualTrack.Length;
                        }
                        else
                        {
                            currentSignal = new SignalProfileItem(0, 0, 0, SignalType.Main, SAPole.High,
                                SASign.Automatic, "Bloksein", actualSignalObject);
                            nextSignal = actualTrack.Length;
                        }
                        Add(currentSignal);
                    }
                    if (actualTrack.sectionLeft != null && dir == Direction.Left)
                    {
                        if (!actualTrack.sectionLeft.Occupied)
                        {
                            currentSignal = new SignalProfileItem(
                                actualTrack.MaxSpeed, actualTrack.sectionLeft.FirstTrack(dir).Length,
                                actualTrack.sectionLeft.FirstTrack(dir).Length, SignalType.Main, SAPole.High,
                                SASign.Automatic, "Bloksein", actualSignalObject);
                            nextSignal += actualTrack.Length;
                        }
                        else
                        {
                            currentSignal = new SignalProfileItem(0, 0, 0, SignalType.Main, SAPole.High,
                                SASign.Automatic, "Bloksein", actualSignalObject);
                            nextSignal = actualTrack.Length;
                        }
                        Add(currentSignal);
                    }
                }
                else if (actualTrack.TrackType == Infrastructure.Track.Type.SpawnPoint)
                {
                    if (actualTrack.Next(dir) == null)
                        currentSignal = new SignalProfileItem(actualTrack.MaxSpeed, nextSignal, distance,
                            SignalType.Main, SAPole.High, SASign.Automatic, "Bloksein", actualSignalObject);
                    else
                        currentSignal = new SignalProfileItem(actualTrack.Next(dir).MaxSpeed, nextSignal, distance,
                            SignalType.Main, SAPole.High, SASign.Automatic, "Bloksein", actualSignalObject);
                    Add(currentSignal);
                    nextSignal = actualTrack.Length;
                }

                // This runs after the track's item is created, so an item's BrakeDistance never
                // includes its own track. It also runs for an occupied track that has just reset
                // the totals.
                distance += actualTrack.Length;
            }
            // Example: lengths 200, 500 and 300 at indexes 0, 1 and 2, with a signal on track 1,
            // Interior tracks 0 and 2, and DistanceOnThisTrack 50. nextSignal goes 300, 500, 700
            // and distance reaches 1000. The signal item gets 300 for both of its distances.
            // DistanceToNextSignal becomes 650 and DistanceToStopSignal 950.
            this.DistanceToNextSignal = nextSignal - train.DistanceOnThisTrack;
            this.DistanceToStopSignal = distance - train.DistanceOnThisTrack;
        }

        private void Add(SignalProfileItem item)
        {
            Items.Insert(0, item);
        }


        /// <summary>
        /// calculates the aspects of a provided signal profile list
        /// </summary>
        private void ComputeAspects()
        {
            // Runs from the last item to the first, so Items[i + 1] already has its aspect when
            // Items[i] is decided. Speed 0 gives Red. The last item otherwise gives Green. Every
            // other item depends on its own speed and pole and on the next item's aspect, speed
            // and BrakeDistance.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (Items[i].Speed == 0)
                {
                    Items[i].MainAspect = SAMain.Red;
                    Items[i].SubAspect = SASub.Off;
                }
                else if (i != Items.Count - 1)
                {
                    if (Items[i].OccupationTowardsSignal)
                    {
                        Items[i].MainAspect = SAMain.Yellow_Flashing;
                        continue;
                    }

                    SignalProfileItem nextProfile = Items[i + 1];
                    if (nextProfile.MainAspect == SAMain.Red || nextProfile.MainAspect == SAMain.Dark || nextProfile.MainAspect == SAMain.Yellow_Flashing)
                    {
                        Items[i].MainAspect = SAMain.Yellow;
                        continue;
                    }

                    else if (nextProfile.MainAspect == SAMain.Yellow)
                    {
                        // Own speed picks a band, and the next item's BrakeDistance must reach
                        // that band's limit or the aspect stays plain Yellow. The limits are 400
                        // up to speed 40, 600 up to 60, 800 up to 80 and 1000 up to 100; speeds
                        // above 100 skip this test. For example, speed 80 with a next
                        // BrakeDistance of 700 stays Yellow, while 900 moves on to the checks
                        // below.
                        if (
                            ((Items[i].Speed <= 40) && (nextProfile.BrakeDistance < 400)) ||
                            ((Items[i].Speed > 40) && (Items[i].Speed <= 60) && (nextProfile.BrakeDistance < 600)) ||
                            ((Items[i].Speed > 60) && (Items[i].Speed <= 80) && (nextProfile.BrakeDistance < 800)) ||
                            ((Items[i].Speed > 80) && (Items[i].Speed <= 100) && (nextProfile.BrakeDistance < 1000))
                            )
                        {

                            Items[i].MainAspect = SAMain.Yellow;
                            continue;
                        }
                        // A Low pole shows Green without any speed sub-aspect.
                        if (Items[i].SignalPole == SAPole.Low)
                        {
                            Items[i].MainAspect = SAMain.Green;
                            continue;
                        }
                        // A High pole whose own speed is 40 or less shows flashing green instead
                        // of a speed sub-aspect.
                        if (Items[i].Speed <= 40)
                        {
                            Items[i].MainAspect = SAMain.Green_Flashing;
                            continue;
                        }

                        // When the next speed is lower, the aspect is Yellow plus the sub-aspect
                        // of the band holding that speed; a next speed above 130 leaves the
                        // sub-aspect Off. For example, speed 80 followed by 60 gives
                        // Yellow+Speed_60.
                        if (Items[i].Speed > nextProfile.Speed)
                        {
                            Items[i].MainAspect = SAMain.Yellow;
                            if (nextProfile.Speed <= 40) Items[i].SubAspect = SASub.Speed_40;
                            else if (nextProfile.Speed <= 60) Items[i].SubAspect = SASub.Speed_60;
                            else if (nextProfile.Speed <= 80) Items[i].SubAspect = SASub.Speed_80;
                            else if (nextProfile.Speed <= 100) Items[i].SubAspect = SASub.Speed_100;
                            else if (nextProfile.Speed <= 110) Items[i].SubAspect = SASub.Speed_110;
                            else if (nextProfile.Speed <= 120) Items[i].SubAspect = SASub.Speed_120;
                            else if (nextProfile.Speed <= 130) Items[i].SubAspect = SASub.Speed_130;
                        }
                        else
                        {
                            Items[i].MainAspect = SAMain.Green;
                        }
                        continue;
                    }

                    else
                    {
                        // The next item is neither stopping nor Yellow, so the same pole, speed
                        // and reduction checks apply, without the braking-distance test.
                        if (Items[i].SignalPole == SAPole.Low)
                        {
                            Items[i].MainAspect = SAMain.Green;
                            continue;
                        }
                        if (Items[i].Speed <= 40)
                        {
                            Items[i].MainAspect = SAMain.Green_Flashing;
                            continue;
                        }

                        if (Items[i].Speed > nextProfile.Speed)
                        {
                            Items[i].MainAspect = SAMain.Yellow;
                            if (nextProfile.Speed <= 40) Items[i].SubAspect = SASub.Speed_40;
                            else if (nextProfile.Speed <= 60) Items[i].SubAspect = SASub.Speed_60;
                            else if (nextProfile.Speed <= 80) Items[i].SubAspect = SASub.Speed_80;
                            else if (nextProfile.Speed <= 100) Items[i].SubAspect = SASub.Speed_100;
                            else if (nextProfile.Speed <= 110) Items[i].SubAspect = SASub.Speed_110;
                            else if (nextProfile.Speed <= 120) Items[i].SubAspect = SASub.Speed_120;
                            else if (nextProfile.Speed <= 130) Items[i].SubAspect = SASub.Speed_130;
                        }
                        else
                        {
                            if (Items[i].Speed > 0)
                                Items[i].MainAspect = SAMain.Green;
                        }
                        continue;
                    }
                }
                else
                {
                    // The last item has no next item to compare with, so any non-zero speed shows
                    // Green.
                    if (Items[i].Speed > 0)
                        Items[i].MainAspect = SAMain.Green;
                }
            }
        }

        /// <summary>
        /// True when the first item is Red or Dark; false for an empty profile.
        /// </summary>
        public bool IsFirstSignalRed
        {
            get
            {
                bool retVal = false;

                if (Items.Count != 0)
                {
                    if (Items[0].MainAspect == SAMain.Red || Items[0].MainAspect == SAMain.Dark)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Also counts Yellow_Flashing, so it is true whenever IsFirstSignalRed is.
        /// </summary>
        public bool IsFirstSignalExpectToStop
        {
            get
            {
                bool retVal = false;

                if (Items.Count != 0)
                {
                    SignalProfileItem item = Items[0];
                    if (item.MainAspect == SAMain.Red || item.MainAspect == SAMain.Dark ||
                        item.MainAspect == SAMain.Yellow_Flashing)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Only plain Yellow counts; Yellow with a speed sub-aspect gives false.
        /// </summary>
        public bool IsFirstSignalYellow
        {
            get
            {
                bool retVal = false;

                if (Items.Count != 0)
                {
                    if (Items[0].MainAspect == SAMain.Yellow && Items[0].SubAspect == SASub.Off)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        public bool IsFirstAndSecondSignalYellow
        {
            get
            {
                bool retVal = false;

                if (Items.Count > 1)
                {
                    if (Items[0].MainAspect == SAMain.Yellow && Items[0].SubAspect == SASub.Off)
                    {
                        if (Items[1].MainAspect == SAMain.Yellow && Items[1].SubAspect == SASub.Off)
                        {
                            retVal = true;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// True when the first item has SASign.Non_Automatic. ComputeProfile gives that to items
        /// built from a Signal object and to the dark "0-0" occupation item, while block, flank and
        /// spawn-point items get Automatic.
        /// </summary>
        public bool IsFirstABlockSignal
        {
            get
            {
                bool retVal = false;

                if (Items.Count != 0)
                {
                    if (Items[0].SignAspect == SASign.Non_Automatic)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

    }

    /// <summary>
    /// One entry of the profile. All its properties are settable, and both ComputeProfile and
    /// ComputeAspects change them after construction.
    /// </summary>
    public class SignalProfileItem
    {
        public int Speed { get; set; }
        public double DistanceToNextSignal { get; set; }
        public double BrakeDistance { get; set; }
        public bool OccupationTowardsSignal { get; set; }
        public SignalType Type { get; set; }
        public SAMain MainAspect { get; set; }
        public SASub SubAspect { get; set; }
        public SASign SignAspect { get; set; }
        public SAPole SignalPole { get; set; }
        public string SignalDescription { get; set; }
        public RenviRen.Signal SignalObject { get; set; }

        /// <summary>
        /// Every item starts Dark, with sub-aspect Off and the occupation flag clear.
        /// DistanceToNextSignal comes before BrakeDistance, the order in which ComputeProfile
        /// passes nextSignal and distance.
        /// </summary>
        public SignalProfileItem(int Speed, double DistanceToNextSignal, 
            double BrakeDistance, SignalType Type, SAPole Pole, SASign Sign, 
            string SignalDescription, RenviRen.Signal actualSignalObject)
        {
            this.Speed = Speed;
            this.DistanceToNextSignal = DistanceToNextSignal;
            this.BrakeDistance = BrakeDistance;
            this.Type = Type;
            this.SignalPole = Pole;
            this.SignAspect = Sign;
            this.MainAspect = SAMain.Dark;
            this.SubAspect = SASub.Off;
            this.OccupationTowardsSignal = false;
            this.SignalDescription = SignalDescription;
            this.SignalObject = actualSignalObject;
        }
    }
}
