using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Media;
using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using System.Threading;

namespace RenviRen.GamePlay.Coworkers
{
    /// <summary>
    /// Reminders describes a cue that sounds
    /// after a period of occupation on a track.
    /// 
    /// Once a period of occupation has elapsed,
    /// reminders will fire every 1 minute.
    /// 
    /// This class will:
    /// Index the reminders for fast retrival.
    /// This class will not:
    /// Deal with a reminder sound till tick is called.
    /// This class will:
    /// Notify the user if the conditions are met.
    /// </summary>
    public class Reminders
    {
        public event ReminderAvailable onReminderAvailable;
    
        Sim simulation { get; set; }
        DateTime nextEvent = DateTime.MinValue;

        /// <summary>
        /// Parse runs after the timer hook is attached. If Parse throws, the handler stays hooked
        /// and this instance is still referenced by the timer.
        /// </summary>
        public Reminders(Sim simulation, XmlDataDocument data)
        {
            this.simulation = simulation;
            simulation.timer.onTimeChange += new Common.Helpers.TimeChange(timer_onTimeChange);
            // The first check happens 1 to 2 simulated minutes after load.
            this.NextEvent = simulation.FutureMinutes(1, 2); // Every N minutes
            Parse(data);
        }

        public void Unload()
        {
            // Unhook from the timer OnTimeChange event.
            simulation.timer.onTimeChange -= new Common.Helpers.TimeChange(timer_onTimeChange);
        }

        private void timer_onTimeChange(object sender, Common.Helpers.TimeChangeEventArgs e)
        {
            if (e.Now >= NextEvent)
            {
                // After that, checks repeat every 0.5 to 1 simulated minute.
                this.NextEvent = simulation.FutureMinutes(0.5, 1);  // Timer trigger every N minutes
                ExaminePanel();                                     // This method will decide to notify the user of the reminder.
            }
        }

        private System.Collections.Generic.Dictionary<Common.Collections.Tuple<Track, Signal>, ReminderSet> index;
        private System.Collections.Generic.Dictionary<Common.Collections.Tuple<Track, Signal>, ReminderSet> Index
        {
            get { return index ?? (index = new Dictionary<Common.Collections.Tuple<Track, Signal>, ReminderSet>()); }
        }

        private DateTime NextEvent
        {
            get { return nextEvent; }
            set { nextEvent = value; }
        }
        /// <summary>
        /// Sound paths are resolved against the directory of the running executable, not the
        /// working directory.
        /// </summary>
        string ExecutingDirectory = Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]);
        string Language
        {
            get { return simulation.Loc.Language; }
        }

        /// <summary>
        /// This method is to see if the signal is eligible to play the reminder sound based on signal/track/timer.
        /// </summary>
        private void ExaminePanel()
        {
            foreach (Track track in simulation.tracks)
            {
                ReminderSet rSet = null;
                ReminderItem item = null;
                // Scan the tracks for reminders that meet their conditions.
                // The RSet and item have been output by the function.
                if (MeetsConditions(track, ref rSet, ref item))
                { // Timestamp the conditions were met.
                    // Do not notify the user again until the conditions timeout.
                    rSet.TimeUserNotified = DateTime.Now;

                    // Contact the user
                    NotifyUser(item);
                    // At most one reminder fires per check, so tracks later in the list wait until
                    // earlier ones stop matching.
                    break; // Reminders only play one at a time.
                }
            }
        }

        private void NotifyUser(ReminderItem item)
        {
            if (onReminderAvailable != null)
                onReminderAvailable(item.Text, item.SoundPath);
        }

        /// <summary>
        /// Returns true only when set and item are both assigned. Every failed check sets result to
        /// false and leaves them null.
        /// </summary>
        private bool MeetsConditions(Track track, ref ReminderSet set, ref ReminderItem item)
        {
            bool result = true;

            // Track must be occupied by a train
            if (!track.Occupied)
            {
                result = false;
            }
            else
            { // This loookup is because the ReminderSet is keyed by Track and Signel.
                Consist train = simulation.consistList.GetTrainOnTrack(track);
                if (train == null)
                { // this occupation doesn't check for train crossing just occupation
                    result = false;
                }
                else
                {
                    Signal sig = track.Signal(train.CurrentDirection);
                    if (sig == null)
                    {
                        result = false;
                    }
                    else if (sig.IsActivated || sig.IsProceed)
                    {  // don't play the Reminder while the signal is approved/proceed
                        result = false;
                    }
                    else
                    {
                        Common.Collections.Tuple<Track, Signal> key;
                        DateTime DepartTime = train.StationDepartTime;

                        // No reminder within 30 simulated seconds of the train's station departure
                        // time.
                        if (DepartTime.AddSeconds(30) > simulation.timer.Now)
                        {
                            result = false;
                        }
                        else
                        {
                            key = new Common.Collections.Tuple<Track, Signal>(track, sig);
                            if (!Index.ContainsKey(key))
                            {
                                result = false;
                            }
                            else
                            {
                                set = Index[key];
                                // OccupationTime is the number of seconds the track must stay
                                // occupied before the reminder is allowed.
                                if (set.OccupationTime > track.TimeSinceOccupation.TotalSeconds)
                                {
                                    result = false;
                                }
                                else
                                {
                                    // The same set fires at most once every 2 real-time minutes.
                                    if (set.TimeUserNotified.AddMinutes(2) > DateTime.Now)
                                    {
                                        result = false;
                                    }
                                    else
                                    {
                                        // Uses the filter item for this train type if there is
                                        // one, otherwise the Default item.
                                        item = set.GetItem(train.Train_Type);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (item == null || set == null)
            {
                result = false;
            }
            return result;
        }
        private bool Contains(Track track, Signal signal)
        {
            return Index.ContainsKey(new Common.Collections.Tuple<Track, Signal>(track, signal));
        }

        /// <summary>
        /// This method is to notify the user of a reminder, and mark it as notified, when its conditions are met on request
        /// </summary>
        public void TryNotify(Track track, Signal signal, string FilterString)
        {
            //check if this.simulation contains information I requested
            if (Contains(track, signal))
            {
                ReminderSet set = Index[new Common.Collections.Tuple<Track, Signal>(track, signal)];

                //if the timer has been reach the sound playing time
                if (track.TimeSinceOccupation.TotalSeconds > set.OccupationTime)
                {
                    if (set.TimeUserNotified.AddMinutes(2) < DateTime.Now)
                    {
                        ReminderItem item = set.GetItem(FilterString);
                        if (item != null)
                        {
                            set.TimeUserNotified = DateTime.Now;
                            NotifyUser(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any missing attribute, unknown track or signal, bad time, or wrong number of language
        /// sets throws and stops loading. A repeated track and signal pair throws from Index.Add.
        /// </summary>
        private void Parse(XmlDataDocument data)
        {
            XmlNodeList rems = data.GetElementsByTagName("Phrase");
            foreach (var rem in rems)
            {
                ReminderSet currReminderSet = null;
                XmlElement remEl = rem as XmlElement;
                CheckForAttribute(remEl, "track");
                CheckForAttribute(remEl, "signal");
                CheckForAttribute(remEl, "time");

                Track currTrack = simulation.TrackByDescription(remEl.Attributes["track"].Value);
                Signal currSignal = simulation.SignalByName(remEl.Attributes["signal"].Value);
                if (currTrack == null)
                {
                    throw new Exception(ErrorMessage("Track '" + remEl.Attributes["track"].Value + "' not found!"));
                }

                if (currSignal == null)
                {
                    throw new Exception(ErrorMessage("Signal '" + remEl.Attributes["signal"].Value + "' not found!"));
                }

                int soundTime = -1;
                if (!int.TryParse(remEl.Attributes["time"].Value, out soundTime))
                {
                    throw new Exception(ErrorMessage("Unable to parse time '" + remEl.Attributes["time"].Value + "'."));
                }

                currReminderSet = new ReminderSet(currTrack, currSignal, soundTime);

                //get the XmlElements for Phrase sets.
                XmlNodeList phrases = remEl.GetElementsByTagName(Language.ToLowerInvariant());
                if (phrases.Count == 0)
                {
                    throw new Exception(ErrorMessage("No phrase sets found for current language '" + Language + "' and track '" + currTrack.Description + "'."));
                }
                else if (phrases.Count > 1)
                {
                    throw new Exception(ErrorMessage("Multiple phrase sets found for current language '" + Language + "' and track '" + currTrack.Description + "'."));
                }
                else
                {
                    XmlElement phrase = phrases[0] as XmlElement;
                    // GetElementsByTagName searches all descendants, so a Default nested inside a
                    // Filter would also be counted.
                    XmlNodeList Default = phrase.GetElementsByTagName("Default");
                    if (Default.Count == 1)
                    {
                        ParseTextSound(Default[0] as XmlElement, currReminderSet);
                    }
                    else
                    {
                        throw new Exception(ErrorMessage("Exactly one 'Default' tag is required per language, per Phrase."));
                    }
                    XmlNodeList Filters = phrase.GetElementsByTagName("Filter");
                    foreach (var filter in Filters)
                    {
                        ParseTextSound(filter as XmlElement, currReminderSet);
                    }
                }

                Index.Add(new Common.Collections.Tuple<Track, Signal>(currTrack, currSignal), currReminderSet);
            }
        }

        private void ParseTextSound(XmlElement xmlElement, ReminderSet rSet)
        {
            string Text = GetText(xmlElement);
            string sound = GetSound(xmlElement);
            string fullsoundPath = string.Empty;
            try
            {
                // A missing or invalid sound path becomes an empty string, and the reminder plays
                // text only.
                fullsoundPath = Path.Combine(ExecutingDirectory, sound);
                if (!File.Exists(fullsoundPath))
                {
                    fullsoundPath = string.Empty;
                }
            }
            catch { }

            if (string.IsNullOrEmpty(Text))
            {
                throw new Exception(ErrorMessage("Missing Text."));
            }
            if (xmlElement.HasAttribute("type"))
            {
                // The type attribute is the filter key that GetItem matches against the train
                // type.
                rSet.Add(new ReminderItem(xmlElement.Attributes["type"].Value, Text, fullsoundPath));
            }
            else
            {
                rSet.Add(new ReminderItem("", Text, fullsoundPath));
            }
        }

        private string GetText(XmlElement xmlElement)
        {
            XmlNodeList Text = xmlElement.GetElementsByTagName("Text");
            // Font and Text must be unique,
            // so there can be only one.
            if (Text.Count == 1)
            {
                return Text[0].InnerText;
            }
            return string.Empty;
        }

        private string GetSound(XmlElement xmlElement)
        {
            XmlNodeList Text = xmlElement.GetElementsByTagName("Sound");
            // Sound must be unique,
            // so there can be only one.
            if (Text.Count == 1)
            {
                return Text[0].InnerText;
            }
            return string.Empty;
        }

        private void CheckForAttribute(XmlElement e, string attr)
        {
            if (!e.HasAttribute(attr))
            {
                throw new Exception(ErrorMessage("Attribute '" + attr + "' not found!"));
            }
        }

        private string ErrorMessage(string p)
        {
            return "Reminders load error: " + p;
        }
    }
}
