/*
 * Runs a clickable keypad panel with a seven-by-five character display, used to enter train
 * numbers and to exchange train offers with neighbouring stations. Button presses, hotkeys and
 * multiplayer commands all go through HandleButtonPress, which appends '#'-prefixed codes to
 * RawUserEntry; ZNL and ZNS then read the whole entry and act on tracks, automatic blocks and
 * timetable items. A 400 ms timer polls the blocks for offers from neighbours and for queued
 * refusals, and fills the entry with them only when it is empty. The timer also drives the
 * blinking of the display. Every change to RawUserEntry is pushed to the multiplayer layer, and
 * Update redraws the View bitmap and raises onViewChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Common.Helpers;
using Common.UI;
using Common.VectorUI;
using Common;
using Common.VectorUI.Elements;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Properties;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using RenviRen.UI.TileDrawing.GroupButtons;
using Group = Common.VectorUI.Group;

namespace RenviRen.UI.TileDrawing.Neighbours
{
    /// <summary>
    /// Keeps one entry string as its state, for example "#TM14:05#TC1234#SCXYZ#TK12". Every command
    /// parser splits that string on '#' and decides what to do from how many parts there are and
    /// what each part starts with.
    /// </summary>
    public class ZNP801Controller
    {
        #region Private Members
        /// <summary>
        /// A neighbour's refusal waiting in a first-in, first-out queue until the display is free
        /// to show it.
        /// </summary>
        private struct Refusal
        {
            public DateTime time;
            public string train;
            public string station;
            public string track;

            /// <summary>
            /// The parameters come in a different order from the fields (track before station), but
            /// each one is assigned by name.
            /// </summary>
            public Refusal(DateTime time, string train, string track, string station)
            {
                this.time = time;
                this.train = train;
                this.station = station;
                this.track = track;
            }
        }

        /// <summary>
        /// Starts as an empty delegate, so it can be invoked without a null check even when nobody
        /// has subscribed.
        /// </summary>
        private GroupButtons.ViewChanged
        ViewChangedEvent = delegate { };

        private GroupButtons.InfoTextChanged
        InfoTextEvent = delegate(string text) { };

        private NumberEntry.ContextRequested
        ContextRequestedEvent = delegate(Point m_downLocation) { };

        /// <summary>
        /// Ticks every 400 ms once the constructor starts it; each tick flips Blink and polls for
        /// offers and refusals.
        /// </summary>
        private Timer blinkTimer = new Timer();
        private string rawUserEntry = string.Empty;
        private Dictionary<string, GroupItem> controllerItems = new Dictionary<string, GroupItem>();
        /// <summary>
        /// Filled by AddRefusalNotification and taken from the front by ShowRefusal.
        /// </summary>
        private List<Refusal> Refusals = new List<Refusal>();

        /// <summary>
        /// The markers used inside RawUserEntry. Split removes the '#', so ValidCode compares parts
        /// against each code without its first character.
        /// </summary>
        private const string TRAINCODE = "#TC";
        private const string TRAINNEWCODE = "#T2";
        private const string STATIONCODE = "#SC";
        private const string COMMANDCODE = "#CC";
        private const string TRACKCODE = "#TK";
        private const string TIMECODE = "#TM";
        /// <summary>
        /// Shown as the last part of a refusal entry. EntireDisplayString appends it whole, with no
        /// separating space.
        /// </summary>
        private const string OFFER_REFUSED = "NEIN, WARTEN";
        #endregion


        /// <summary>
        /// Scale factors offered for ReScale; the constructor starts at SCALE_NORMAL.
        /// </summary>
        internal const float
        SCALE_SMALL  = 0.75f,
        SCALE_NORMAL = 1.0f,
        SCALE_LARGE  = 1.5f;

        public Common.VectorUI.VectorGraphic Graphic;
        public Bitmap View { get; private set; }
        internal Simulation.Sim simulation;
        private float scale;
        /// <summary>
        /// Flips on every timer tick. While IsBlinking is true, DrawDisplay hides the text in every
        /// other 400 ms phase.
        /// </summary>
        bool Blink;
        internal float Scale
        {
            get { return scale; }
            private set { this.scale = value; }
        }

        /// <summary>
        /// The IsBlinking value from the previous tick, so the multiplayer layer is told only when
        /// blinking starts or stops.
        /// </summary>
        private bool prevBlinking;

        /// <summary>
        /// True while a neighbour is offering a train and the entry is not yet a complete
        /// acceptance. The acceptance is time, train, station, track and the command "ANN", as
        /// checked by UserIsAboutToAccept. Typing ANN onto an offer therefore stops the blinking
        /// before ZNS is pressed.
        /// </summary>
        public bool IsBlinking
        {
            get
            {
                bool result = false;
                if (AnyNeighbourOffering)
                {
                    string[] commands = RawUserEntry.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

                    if (!UserIsAboutToAccept(commands))
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Stops at the first automatic block whose TrainBeingOfferedByNeighbour is not null or
        /// empty.
        /// </summary>
        public bool AnyNeighbourOffering
        {
            get
            {
                bool result = false;

                foreach (AutomaticBlock ab in simulation.AutomaticBlocks)
                {
                    if (!String.IsNullOrEmpty(ab.TrainBeingOfferedByNeighbour))
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Builds the display text from the entry. Each part loses its two-letter code and is
        /// separated from the previous one by a space. A T2 part is joined with '-' and no space,
        /// and a refusal part is added whole. For example, "#TC1234#T25678" gives "1234-5678", and
        /// "#TM10:05#TC12" gives "10:05 12". Parts shorter than two characters are skipped.
        /// </summary>
        public string EntireDisplayString
        {
            get
            {
                string result = string.Empty;

                string[] commands = RawUserEntry.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string command in commands)
                {
                    if (command.Length >= 2)
                    {
                        if (command.StartsWith("T2"))
                        {
                            result += "-";
                            result += command.Substring(2);
                        }
                        else if (command.StartsWith(OFFER_REFUSED))
                        {
                            result += command;
                        }
                        else
                        {
                            if (result.Length > 0)
                            {
                                result += " ";
                            }
                            result += command.Substring(2);
                        }
                    }
                }

                // The display holds at most 30 characters; any extra text is cut off.
                if (result.Length > 30)
                {
                    result = result.Substring(0, 30);
                }

                // A bare underscore is shown when nothing is entered, or when the entry is only a
                // code such as "#TC".
                if (string.IsNullOrEmpty(result))
                {
                    result = "_";
                }

                return result;
            }
        }

        /// <summary>
        /// Every += on this property also goes through this setter. A command built in several
        /// appends therefore sends several multiplayer updates, one for each actual change.
        /// </summary>
        public string RawUserEntry
        {
            get
            {
                return this.rawUserEntry;
            }
            set
            {
                string previous = this.rawUserEntry;
                this.rawUserEntry = value;
                if (previous != rawUserEntry)
                {
                    // EntireDisplayString and IsBlinking both read the new value, which has
                    // already been stored.
                    simulation.Multiplayer.UpdateZNP801(EntireDisplayString, IsBlinking);
                }
            }
        }

        internal Dictionary<string, GroupItem> ControllerItems
        {
            get { return controllerItems; }
        }

        /// <summary>
        /// The order matters: LoadData must fill controllerItems before InsertCustomLabels reads
        /// them. Update needs View and the labels to exist. The timer starts last, so no tick runs
        /// on a half-built controller.
        /// </summary>
        public ZNP801Controller(XmlDocument visual, XmlDocument logical, Simulation.Sim simulation)
        {
            this.simulation = simulation;

            // The View bitmap is sized from Graphic.Bounds times Scale; at SCALE_NORMAL a 400×200
            // graphic gives a 400×200 bitmap.
            this.Graphic = new VectorGraphic(visual, 1.0f, 0.95f);
            this.Graphic.OverrideColor = false;

            Scale = SCALE_NORMAL;

            View = new Bitmap((int)(Graphic.Bounds.Width * Scale), (int)(Graphic.Bounds.Height * Scale));
            LoadData(logical);

            InsertCustomLabels();

            Update();

            blinkTimer = new Timer();
            blinkTimer.Interval = 400;
            blinkTimer.Tick += new EventHandler(blinkTimer_Tick);
            blinkTimer.Start();
        }

        /// <summary>
        /// GetNeighbourOffering runs before ShowRefusal. If a neighbour offer fills the empty
        /// entry, any queued refusal waits for a later tick when the entry is empty again.
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            Blink = !Blink;

            GetNeighbourOffering();
            ShowRefusal();

            bool blinking = IsBlinking;
            if (blinking != prevBlinking)
            {
                simulation.Multiplayer.UpdateZNP801(EntireDisplayString, blinking);
            }

            // Redraws happen on every tick only while blinking, so the text alternates between
            // shown and hidden. When blinking stops, this method does not redraw.
            if (blinking)
            {
                prevBlinking = true;
                Update();
            }
            else
            {
                prevBlinking = false;
            }
        }

        /// <summary>
        /// Shows only one refusal at a time, and only while the entry is empty. Clearing with LOE,
        /// or a successful ZNL or ZNS, lets the next queued refusal appear. Spaces are removed from
        /// the train number before it is shown.
        /// </summary>
        private void ShowRefusal()
        {
            if (string.IsNullOrEmpty(RawUserEntry))
            {
                if (Refusals.Count > 0)
                {
                    Refusal refusal = Refusals[0];
                    Refusals.RemoveAt(0);

                    CommandTime(refusal.time);

                    RawUserEntry += TRAINCODE + refusal.train.Replace(" ", string.Empty);
                    CommandStation(refusal.station);
                    CommandTrack(refusal.track);
                    RawUserEntry += "#" + OFFER_REFUSED;

                    Update();
                }
            }
        }

        /// <summary>
        /// Copies the first offering block into the empty entry as time, train, station and track.
        /// These four parts are exactly what ZNL's refuse branch expects. Appending ANN with the
        /// keypad turns them into the five-part acceptance that ZNS handles.
        /// </summary>
        private void GetNeighbourOffering()
        {
            if (string.IsNullOrEmpty(RawUserEntry))
            {
                foreach (AutomaticBlock ab in simulation.AutomaticBlocks)
                {
                    if (!String.IsNullOrEmpty(ab.TrainBeingOfferedByNeighbour))
                    {
                        CommandTime(simulation.timer.Now);

                        RawUserEntry += TRAINCODE + ab.TrainBeingOfferedByNeighbour.Replace(" ", string.Empty);
                        CommandStation(GetStationCode(ab));
                        // The track part is the operation number that the tile grid gives for the
                        // block, and ZNL and ZNS later look it up with TrackByBox.
                        CommandTrack(simulation.TileDisplayGrid.GetOperationNumber(ab));

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the block's first spawn-point track and converts its description to an upper-case
        /// neighbour name. It then returns the Neighbour label of the first button whose SpawnCode
        /// equals that name, or "" if no button matches.
        /// </summary>
        private string GetStationCode(AutomaticBlock block)
        {
            string result = "";

            string spawnName = "";
            foreach (Track t in block.Tracks)
            {
                if (t.TrackType == Track.Type.SpawnPoint)
                {
                    spawnName = simulation.NeighbourName(t.Description).ToUpper();

                    break;
                }
            }

            foreach (GroupItem gi in ControllerItems.Values)
            {
                if (gi is GroupButtons.GroupButton)
                {
                    GroupButtons.GroupButton gb = gi as GroupButtons.GroupButton;

                    if (gb.SpawnCode == spawnName)
                    {
                        result = gb.Neighbour;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses 24-hour time, so 2:05 pm becomes "#TM14:05".
        /// </summary>
        private void CommandTime(DateTime dateTime)
        {
            RawUserEntry += TIMECODE + dateTime.ToString("HH:mm");
        }

        /// <summary>
        /// Writes each station button's Neighbour or Local name onto its graphic group. The 100×100
        /// bitmap only provides a Graphics object for measuring text with FitText and is disposed
        /// at once.
        /// </summary>
        private void InsertCustomLabels()
        {
            using (Bitmap b = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(b))
            {
                foreach (GroupItem gi in ControllerItems.Values)
                {
                    GroupButtons.GroupButton gb = gi as GroupButtons.GroupButton;
                    if (gb != null)
                    {
                        if (gb.IsNeighbourButton || gb.IsLocalButton)
                        {
                            // Takes the first group whose ID starts with the button's Abbr.
                            Group grp = Graphic.Groups.Find(g2 => g2.ID.StartsWith(gb.Abbr));
                            if (grp != null)
                            {
                                string text = gb.Neighbour;
                                if (gb.IsLocalButton)
                                {
                                    text = gb.Local;
                                }

                                float fontSize;
                                PointF textPosition;
                                RectangleF r = grp.BoundsF;
                                // Shrinks the fitting area by 5 units on the left and right and 8
                                // on the top and bottom. The text is then moved 7 units down from
                                // where FitText placed it.
                                r.Inflate(-5, -8);
                                g.FitText(text, r, FontFamily.GenericSansSerif, out fontSize, out textPosition);
                                textPosition = new PointF(textPosition.X, textPosition.Y + 7f);

                                grp.AddText(Graphic, text, textPosition, fontSize, Color.Black);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every &lt;Item&gt; element. Each one must carry id, type, code and the three
        /// description attributes; if one is missing, the attribute lookup returns null and reading
        /// .Value throws. Only items with type "button" are kept, keyed by code. A repeated code
        /// makes Dictionary.Add throw.
        /// </summary>
        private void LoadData(XmlDocument data)
        {
            foreach (XmlElement xe in data.GetElementsByTagName("Item"))
            {
                string id = xe.Attributes["id"].Value;
                string type = xe.Attributes["type"].Value;
                string code = xe.Attributes["code"].Value;
                string descriptionDE = xe.Attributes["descriptionDE"].Value;
                string descriptionNL = xe.Attributes["descriptionNL"].Value;
                string descriptionEN = xe.Attributes["descriptionEN"].Value;

                // Language tags for the descriptions; MouseMove picks one with
                // simulation.Loc.Language.
                Dictionary<string, string> tags = new Dictionary<string, string>();
                tags.Add("en", descriptionEN);
                tags.Add("nl", descriptionNL);
                tags.Add("de", descriptionDE);

                if (type == "button")
                {
                    controllerItems.Add(code, new GroupButton(code, id, tags));

                    if (xe.HasAttribute("neighbour"))
                    {
                        (controllerItems[code] as GroupButton).Neighbour = xe.Attributes["neighbour"].Value;
                    }
                    if (xe.HasAttribute("spawn"))
                    {
                        (controllerItems[code] as GroupButton).SpawnCode = xe.Attributes["spawn"].Value;
                    }
                    if (xe.HasAttribute("local"))
                    {
                        (controllerItems[code] as GroupButton).Local = xe.Attributes["local"].Value;
                    }
                    // The hotkey must be a Keys member name. If Enum.Parse fails, the exception is
                    // caught and HotKey keeps its default.
                    if (xe.HasAttribute("hotkey"))
                    {
                        try
                        {
                            (controllerItems[code] as GroupButton).HotKey = (Keys)(Enum.Parse(typeof(Keys), xe.Attributes["hotkey"].Value));
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Renders the whole vector panel first and then draws the display characters over it. In a
        /// hidden blink phase, the display area therefore shows only the panel.
        /// </summary>
        private void Draw()
        {
            using (Graphics cg = Graphics.FromImage(View))
            {
                Render.ToGraphics(Graphic, cg, Scale, Graphic.Bounds);

                DrawDisplay(cg);
            }
        }

        /// <summary>
        /// Draws one character after another from the top-left of the TEXTDESCRIPTOR group, scaled
        /// to the view, 5×Scale below its top. Each character moves 11×Scale to the right; 30
        /// characters at scale 1.0 take 330 pixels.
        /// </summary>
        private void DrawDisplay(Graphics g)
        {
            bool hasData = true;
            if (IsBlinking && Blink)
            {
                hasData = false;
            }

            if (hasData)
            {
                Group displayGroup = Graphic.GetRootGroup("TEXTDESCRIPTOR");
                if (displayGroup != null)
                {
                    RectangleF bounds = displayGroup.BoundsF;
                    bounds = Common.VectorUI.Math.Scale(this.Graphic, bounds, Scale);

                    string data = EntireDisplayString;

                    float x = bounds.X;
                    float y = bounds.Y + (5 * Scale);
                    for (int i = 0; i < data.Length; i++)
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        SevenByFiveDisplay.Render(data[i], g, new PointF(x, y), 0.5f * Scale, Color.FromArgb(255, 71, 100));

                        x += (11f * Scale);
                    }
                }
            }
        }

        /// <summary>
        /// Draw alone does not tell listeners; calling this after a change repaints the bitmap and
        /// raises onViewChanged.
        /// </summary>
        internal void Update()
        {
            Draw();
            ViewChangedEvent();
        }

        public event GroupButtons.ViewChanged onViewChanged
        {
            add { ViewChangedEvent += value; }
            remove { ViewChangedEvent -= value; }
        }

        public event GroupButtons.InfoTextChanged onInfoTextChanged
        {
            add { InfoTextEvent += value; }
            remove { InfoTextEvent -= value; }
        }

        public event NumberEntry.ContextRequested onShowContext
        {
            add { ContextRequestedEvent += value; }
            remove { ContextRequestedEvent -= value; }
        }

        /// <summary>
        /// A right click only asks for a context menu. Any other button is hit-tested, but only a
        /// left click on a matched GroupButton changes the entry and redraws.
        /// </summary>
        public void MouseDown(Point p, MouseButtons buttons)
        {
            if (buttons == MouseButtons.Right)
            {
                ShowContext(p);
            }
            else
            {
                string group, button;
                if (TestHit(p, out group, out button))
                {
                    if (button.StartsWith("BUTTON"))
                    {
                        GroupButtons.GroupButton gb = null;
                        // Does not stop at the first match, so if several items share an Abbr, the
                        // last one wins.
                        foreach (GroupItem gi in this.controllerItems.Values)
                        {
                            if (gi.Abbr == button)
                            {
                                if (gi is GroupButtons.GroupButton)
                                {
                                    gb = gi as GroupButtons.GroupButton;
                                }
                            }
                        }

                        if (buttons == MouseButtons.Left && gb != null)
                        {
                            ActivateButton(gb, true);
                            HandleButtonPress(gb);

                            Update();
                        }
                    }
                }
            }
        }

        private void ShowContext(Point p)
        {
            ContextRequestedEvent(p);
        }

        /// <summary>
        /// Maps a button's Abbr to an edit of the entry. Digits and "F" go through CommandNumber,
        /// ANB and ANN become command codes, and T starts a T2 part for a new train number. Station
        /// buttons add their Neighbour or Local name, LOE clears the entry, and ZNL and ZNS run the
        /// entered command.
        /// </summary>
        private void HandleButtonPress(GroupButtons.GroupButton button)
        {
            if (button.Abbr == "BUTTONZERO")
            {
                CommandNumber("0");
            }
            else if (button.Abbr == "BUTTONONE")
            {
                CommandNumber("1");
            }
            else if (button.Abbr == "BUTTONTWO")
            {
                CommandNumber("2");
            }
            else if (button.Abbr == "BUTTONTHREE")
            {
                CommandNumber("3");
            }
            else if (button.Abbr == "BUTTONFOUR")
            {
                CommandNumber("4");
            }
            else if (button.Abbr == "BUTTONFIVE")
            {
                CommandNumber("5");
            }
            else if (button.Abbr == "BUTTONSIX")
            {
                CommandNumber("6");
            }
            else if (button.Abbr == "BUTTONSEVEN")
            {
                CommandNumber("7");
            }
            else if (button.Abbr == "BUTTONEIGHT")
            {
                CommandNumber("8");
            }
            else if (button.Abbr == "BUTTONNINE")
            {
                CommandNumber("9");
            }
            // The checks from here are separate ifs rather than else-ifs; only one can match
            // because each compares against a different Abbr.
            if (button.Abbr == "BUTTONANB")
            {
                CommandAction("ANB");
            }
            if (button.Abbr == "BUTTONANN")
            {
                CommandAction("ANN");
            }
            if (button.Abbr == "BUTTONT")
            {
                RawUserEntry += TRAINNEWCODE;
            }
            if (button.Abbr == "BUTTONF")
            {
                CommandNumber("F");
            }
            if (button.Abbr.StartsWith("BUTTONSTATION"))
            {
                if (button.IsNeighbourButton)
                {
                    CommandStation(button.Neighbour);
                }
                else if (button.IsLocalButton)
                {
                    CommandStation(button.Local);
                }
            }
            if (button.Abbr == "BUTTONLOE")
            {
                RawUserEntry = string.Empty;
            }
            if (button.Abbr == "BUTTONZNL")
            {
                ZNL();
            }
            if (button.Abbr == "BUTTONZNS")
            {
                ZNS();
            }
        }

        /// <summary>
        /// Interprets the entry by its number of parts: one train code removes that train number
        /// from the tracks, and train, station and track cancels an offer made to a neighbour.
        /// Time, train, station and track refuses the neighbour's current offer. If it succeeds,
        /// the entry is cleared; otherwise '?' is added.
        /// </summary>
        private void ZNL()
        {
            bool success = false;

            //Don't do anything if the field contains the error sign '?'
            if (RawUserEntry != null)
            {
                if (RawUserEntry.Contains("?"))
                {
                    return;
                }
            }

            // While '?' is shown, nothing happens; the user has to clear the entry with LOE first.
            string[] commands = RawUserEntry.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

            //Remove local train from display
            if (commands.Length == 1)
            {

                // Every track showing this train number is cleared, and success needs at least one
                // match. Format_UI_ID is applied so that the typed digits compare equal to the
                // stored IDs.
                if (ValidCode(commands[0], TRAINCODE))
                {
                    string uiTrainID = Steering.Format_UI_ID(commands[0].Substring(2));
                    foreach (Track t in simulation.tracks)
                    {
                        if (t.UI_Train_ID == uiTrainID)
                        {
                            t.UI_Train_ID = string.Empty;
                            success = true;
                        }
                    }
                }
            }

            //Cancel train offer
            else if (commands.Length == 3)
            {
                // Only the track part is used; the train and station parts are checked for their
                // codes but not compared with the block.
                if (ValidCode(commands[0], TRAINCODE) && ValidCode(commands[1], STATIONCODE) && ValidCode(commands[2], TRACKCODE))
                {
                    string track = commands[2].Substring(2);
                    Track t = simulation.TrackByBox(track);
                    AutomaticBlock ab = null;
                    if (t != null)
                    {
                        ab = t.AutomaticBlock;
                    }

                    if (t != null && ab != null)
                    {
                        ab.TrainBeingOfferedToNeighbour = string.Empty;
                        ab.TrainToSendToNeighbour = string.Empty;
                        success = true;

                        if (simulation.TileDisplayGrid != null)
                        {
                            simulation.TileDisplayGrid.UpdateBlockDescriptors(ab);
                        }
                    }
                }
            }

            // Refuse previous train offer
            else if (commands.Length == 4)
            {
                // The refused train is the block's current TrainBeingOfferedByNeighbour, not the
                // train number in the entry. Only the first matching timetable item is marked
                // Refused.
                if (ValidCode(commands[0], TIMECODE) && ValidCode(commands[1], TRAINCODE) && ValidCode(commands[2], STATIONCODE) && ValidCode(commands[3], TRACKCODE))
                {
                    string track = commands[3].Substring(2);

                    Track t = simulation.TrackByBox(track);
                    AutomaticBlock ab = null;
                    if (t != null)
                    {
                        ab = t.AutomaticBlock;
                    }

                    if (t != null && ab != null)
                    {
                        foreach (TimeTableItem tti in simulation.schedule.Table)
                        {
                            if (ab.TrainBeingOfferedByNeighbour == Steering.CombineFormat(tti.Steering_ID, tti.Train_ID))
                            {
                                tti.Refused = true;
                                break;
                            }
                        }

                        ab.TrainBeingOfferedByNeighbour = string.Empty;
                        // Sets the next offer on this block with FutureMinutes(4, 6).
                        t.AutomaticBlock.TimeOfNextOffer = simulation.FutureMinutes(4, 6);

                        success = true;
                    }
                }
            }

            if (success)
            {
                RawUserEntry = String.Empty;
            }
            else
            {
                AppendError();
            }
        }

        /// <summary>
        /// Interprets the entry by its number of parts. Train, station and track with a local
        /// station moves a train number onto a track. Train and T2 relabels a train, and train,
        /// station, track and ANB offers a train to a neighbour. The five-part acceptance takes
        /// over the neighbour's offer.
        /// </summary>
        private void ZNS()
        {
            bool success = false;

            // Don't do anything if the field contains the error sign '?'
            if (RawUserEntry != null)
            {
                if (RawUserEntry.Contains("?"))
                {
                    return;
                }
            }

            // Turned off when the ANB branch finds its entry track already showing a train. The
            // entry then stays as typed, with no '?' added.
            bool localTrainConfirm = true;

            string[] commands = RawUserEntry.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

            //Train configuration
            if (commands.Length == 3)
            {
                // TC, SC, TK

                if (ValidCode(commands[0], TRAINCODE) && ValidCode(commands[1], STATIONCODE) && ValidCode(commands[2], TRACKCODE))
                {
                    // The station must equal some button's Local value. Any other station in a
                    // three-part entry adds the error mark.
                    if (IsLocal(commands[1].Substring(2)))
                    {
                        string op = commands[2].Substring(2);

                        Track t = simulation.TrackByBox(op);

                        if (t != null)
                        {
                            string train = commands[0].Substring(2);

                            string uiTrainID = Steering.Format_UI_ID(train);
                            // Clears this train number from every track first, so the number moves
                            // and does not appear twice.
                            foreach (Track t2 in simulation.tracks)
                            {
                                if (t2.UI_Train_ID == uiTrainID)
                                {
                                    t2.UI_Train_ID = string.Empty;
                                }
                            }

                            t.UI_Train_ID = Steering.Format_UI_ID(train);
                            success = true;
                        }
                    }
                }
            }

            // Relabel train
            else if (commands.Length == 2)
            {
                // TC2, TC

                if (ValidCode(commands[0], TRAINCODE) && ValidCode(commands[1], TRAINNEWCODE))
                {
                    // Every track showing the old number gets the new one; if none shows it, the
                    // error mark is added.
                    string oldTrainID = Steering.Format_UI_ID(commands[0].Substring(2));
                    string newTrainID = Steering.Format_UI_ID(commands[1].Substring(2));

                    foreach (Track t in simulation.tracks)
                    {
                        if (t.UI_Train_ID == oldTrainID)
                        {
                            t.UI_Train_ID = newTrainID;
                            success = true;
                        }
                    }
                }
            }

            // Receive train
            else if (commands.Length == 4)
            {
                // TC, SC, TK, CC

                if (ValidCode(commands[0], TRAINCODE) && ValidCode(commands[1], STATIONCODE) && ValidCode(commands[2], TRACKCODE) && ValidCode(commands[3], COMMANDCODE))
                {
                    // Only the command ANB is handled here, and only for a station that is not
                    // local. The typed track number is prefixed with "A" before the lookup, so
                    // "12" looks up box "A12".
                    if (commands[3].Substring(2) == "ANB")
                    {
                        if (!IsLocal(commands[1].Substring(2)))
                        {
                            string track = "A" + commands[2].Substring(2); //Convert section E to entry point A                       

                            Track t = simulation.TrackByBox(track);
                            AutomaticBlock ab = null;
                            if (t != null)
                            {
                                ab = t.AutomaticBlock;
                            }

                            if (t != null && ab != null)
                            {
                                if (string.IsNullOrEmpty(t.UI_Train_ID))
                                {
                                    string train = commands[0].Substring(2);
                                    ab.TrainBeingOfferedToNeighbour = train;
                                    // Sets TimeOfNextAccept on the block with FutureMinutes(0.25,
                                    // 1).
                                    ab.TimeOfNextAccept = simulation.FutureMinutes(0.25, 1);

                                    success = true;
                                }
                                else
                                {
                                    localTrainConfirm = false;
                                }
                            }                    
                        }
                    }
                }
            }

            // Confirm receiving train
            else if (commands.Length == 5)
            {
                // The track and block are null-checked here, like the other branches.
                // UserIsAboutToAccept only checks the code prefixes, not that the track
                // exists.
                Track t = UserIsAboutToAccept(commands) ? simulation.TrackByBox(commands[3].Substring(2)) : null;
                if (t != null && t.AutomaticBlock != null)
                {
                    // Moves the offered train into TrainToReceiveFromNeighbour before the offer
                    // field is cleared; the timetable search below depends on this.
                    t.AutomaticBlock.TrainToReceiveFromNeighbour = t.AutomaticBlock.TrainBeingOfferedByNeighbour;
                    t.AutomaticBlock.TrainBeingOfferedByNeighbour = string.Empty;

                    // Timetable entries are updated only if the block has a spawn-point track.
                    // Every matching item is authorised and has its refusal flag reset, and its
                    // entry-point time is set with FutureMinutes(1.5, 2.5).
                    foreach (Track tr in t.AutomaticBlock.Tracks)
                    {
                        if (tr.TrackType == Track.Type.SpawnPoint)
                        {
                            foreach (TimeTableItem tti in simulation.schedule.Table)
                            {
                                if (t.AutomaticBlock.TrainToReceiveFromNeighbour == Steering.CombineFormat(tti.Steering_ID, tti.Train_ID))
                                {
                                    tti.Authorized = true;
                                    tti.Refused = false;
                                    tti.EntryPoint_time = simulation.FutureMinutes(1.5, 2.5);
                                }
                            }
                            break;
                        }
                    }

                    // Sets the block's next offer with FutureMinutes(2, 3), whether or not a
                    // timetable item matched.
                    t.AutomaticBlock.TimeOfNextOffer = simulation.FutureMinutes(2, 3);

                    success = true;
                }
            }

            if (success)
            {
                RawUserEntry = string.Empty;
            }
            else
            {
                if (localTrainConfirm)
                {
                    AppendError();
                }
            }
        }

        /// <summary>
        /// True for at least five parts starting with time, train, station, track and a command
        /// part that is exactly "CCANN". ZNS also requires exactly five parts before it accepts.
        /// </summary>
        private bool UserIsAboutToAccept(string[] commands)
        {
            bool result = false;

            if (commands != null)
            {
                if (commands.Length >= 5)
                {
                    // TM, TC, SC, TK, CC for accept
                    if (ValidCode(commands[0], TIMECODE) && ValidCode(commands[1], TRAINCODE) && ValidCode(commands[2], STATIONCODE) && ValidCode(commands[3], TRACKCODE) && ValidCode(commands[4], COMMANDCODE))
                    {
                        if (commands[4].Substring(2) == "ANN")
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Adds at most one trailing '?'. ZNL and ZNS do nothing while one is present.
        /// </summary>
        private void AppendError()
        {
            if (!RawUserEntry.EndsWith("?"))
            {
                RawUserEntry += "?";
            }
        }

        /// <summary>
        /// Compares with the Local value of every GroupButton and returns at the first match.
        /// </summary>
        private bool IsLocal(string value)
        {
            bool result = false;

            foreach (GroupItem gi in ControllerItems.Values)
            {
                if (gi is GroupButtons.GroupButton)
                {
                    if ((gi as GroupButtons.GroupButton).Local == value)
                    {
                        result = true;

                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Strips the '#' from the code, because Split has already removed the separators: "TC1234"
        /// is valid for "#TC".
        /// </summary>
        private bool ValidCode(string value, string code)
        {
            return value.StartsWith(code.Substring(1));
        }

        /// <summary>
        /// Digit entry. An empty entry starts with "#TC". If a train code exists and the last
        /// character is neither a digit nor "F", as after a station name, a "#TK" track part is
        /// started. A train part is limited to six characters, so "#TC123456" ignores a seventh
        /// digit. T2 parts are not limited.
        /// </summary>
        private void CommandNumber(string value)
        {
            // Split before any change, so the length check below looks at the entry as it was
            // before this keypress.
            string[] commands = RawUserEntry.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

            // TM, TC, SC, TK, CC

            if (this.RawUserEntry.Length == 0)
            {
                this.RawUserEntry = TRAINCODE;
            }
            else
            {
                // IsNumeric is applied to this one-character string to decide whether a new track
                // part has to be started.
                string lastChar = this.RawUserEntry.Substring(this.RawUserEntry.Length - 1);
                if (this.RawUserEntry.Contains(TRAINCODE))
                {
                    if (!lastChar.IsNumeric() && lastChar != "F")
                    {
                        this.RawUserEntry += TRACKCODE;
                    }                    
                }
            }

            bool allowed = true;

            if (commands.Length > 0)
            {
                string lastCommand = commands[commands.Length - 1];

                if (lastCommand.StartsWith("TC") && lastCommand.Length >= 8)
                {
                    allowed = false;
                }
            }

            if (allowed)
            {
                this.RawUserEntry += value;
            }
        }

        private void CommandStation(string value)
        {
            this.RawUserEntry += STATIONCODE + value;
        }

        private void CommandAction(string value)
        {
            this.RawUserEntry += COMMANDCODE + value;            
        }

        private void CommandTrack(string value)
        {
            this.RawUserEntry += TRACKCODE + value;
        }

        /// <summary>
        /// Called by MouseDown after a button is matched and before the press is handled.
        /// </summary>
        private void ActivateButton(GroupButtons.GroupButton button, bool value)
        {

        }

        /// <summary>
        /// Sets the info text to the hovered button's description in the simulation language, with
        /// its hotkey in parentheses when it has one. The event is raised on every move, so moving
        /// off all buttons sets the text back to empty.
        /// </summary>
        internal void MouseMove(Point p)
        {
            string group, button;
            string text = string.Empty;
            if (TestHit(p, out group, out button))
            {
                foreach (GroupItem gi in this.controllerItems.Values)
                {
                    if (gi.Abbr == button)
                    {
                        string a = "";
                        if (gi is GroupButtons.GroupButton)
                        {
                            GroupButtons.GroupButton gb = gi as GroupButtons.GroupButton;
                            if (gb.HotKey != Keys.None)
                            {
                                a = " (" + gb.HotKey.ToString() + ")";
                            }
                        }
                        text = string.Format("{0}{1}", gi.Description(simulation.Loc.Language), a);
                    }

                }
            }
            this.InfoTextEvent(text);
        }

        /// <summary>
        /// Checks only groups whose ID starts with "BUTTON". Each group's bounds are widened by 3
        /// units on every side before being scaled to the view, so the point is in View pixels.
        /// Both outputs get the first matching group's ID.
        /// </summary>
        private bool TestHit(Point p, out string group, out string button)
        {
            group = string.Empty;
            button = string.Empty;

            foreach (Group g in Graphic.Groups)
            {
                if (g.ID.StartsWith("BUTTON"))
                {
                    RectangleF hitRectangle = g.Bounds;
                    hitRectangle.Inflate(3, 3);
                    hitRectangle = Common.VectorUI.Math.Scale(this.Graphic, hitRectangle, Scale);

                    if (hitRectangle.Contains(p.X, p.Y))
                    {
                        group = g.ID;
                        button = g.ID;

                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Acts on the first item whose HotKey equals the pressed Keys value, modifiers included,
        /// then redraws.
        /// </summary>
        internal void KeyDown(Keys keys)
        {
            foreach (GroupButtons.GroupButton gb in ControllerItems.Values)
            {
                if (gb.HotKey == keys)
                {
                    HandleButtonPress(gb);
                    Update();
                    break;
                }
            }
        }

        /// <summary>
        /// The station code is worked out now from the block. The refusal is shown later, when
        /// ShowRefusal finds the entry empty.
        /// </summary>
        internal void AddRefusalNotification(DateTime dateTime, string train, string track, AutomaticBlock block)
        {
            this.Refusals.Add(new Refusal(dateTime, train, track, GetStationCode(block)));
        }

        /// <summary>
        /// Replaces the bitmap with one of the new size, for example 400×200 bounds at SCALE_LARGE
        /// become 600×300. It redraws with Draw only, so onViewChanged is not raised here.
        /// </summary>
        internal void ReScale(float p)
        {
            if (View != null)
            {
                View.Dispose();
        }
            this.Scale = p;

            View = new Bitmap((int)(Graphic.Bounds.Width * Scale), (int)(Graphic.Bounds.Height * Scale));

            Draw();
        }

        /// <summary>
        /// Replays a button press received from another player. The command is matched against
        /// button Abbr values, and the press runs through the same HandleButtonPress path as a
        /// local click.
        /// </summary>
        public void UpdateFromMP(string command)
        {
            GroupButtons.GroupButton gb = null;

            foreach (GroupItem gi in this.ControllerItems.Values)
            {
                if (gi is GroupButtons.GroupButton)
                {
                    GroupButtons.GroupButton button = gi as GroupButtons.GroupButton;
                    if (button.Abbr == command)
                    {
                        gb = button;
                        break;
                    }
                }
            }

            HandleButtonPress(gb);
            Update();
        }
    }
}
