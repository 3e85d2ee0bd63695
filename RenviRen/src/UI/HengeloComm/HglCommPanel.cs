using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Properties;
using RenviRen.Simulation;

namespace RenviRen.UI.HengeloComm
{
    /// <summary>
    /// This is the form that displays the Telefoon
    /// </summary>
    public partial class HglCommPanel : Form
    {
        //  Note: one pixel edges are drawn to align everything
        //        with the images drawn on the form, and to allow
        //        any imagery located near the edge to be de-selected
        //        if the mosue moves off the panel by one pixel.

        #region Variables

        /// <summary>
        /// Annunciator for a defect
        /// </summary>
        internal const int ANNUNCIATOR_DEFECT = 0;
        /// <summary>
        /// Annunciator for waiting calls
        /// </summary>
        internal const int ANNUNCIATOR_WAITINGCALLS = 1;
        /// <summary>
        /// Annunciator above the keypad
        /// </summary>
        internal const int ANNUNCIATOR_DONTKNOWWHATTOCALLIT = 2;

        /// <summary>
        /// colors
        /// </summary>
        private const int NumColors = 5;

        /// <summary>
        /// The bitmap that is the bulk of the display
        /// </summary>
        private readonly Bitmap BASE;
        /// <summary>
        /// Button cutouts without paint
        /// </summary>
        private readonly Bitmap BUTTONS_OFF;
        /// <summary>
        /// Button cutouts with paint
        /// </summary>
        private readonly Bitmap BUTTONS_ON;
        /// <summary>
        /// Keypad cutouts without paint
        /// </summary>
        private readonly Bitmap KEYPAD_OFF;
        /// <summary>
        /// Display for the annunicators (so I don't need to call this one so often.)
        /// </summary>
        private readonly Bitmap ANNUNCIATORS_CACHED;

        /// <summary>
        /// Localisations for the commpanel
        /// </summary>
        private readonly Dictionary<string, string> localisations = new Dictionary<string, string>();

        /// <summary>
        /// Text for the characters in the LCDS
        /// </summary>
        private readonly Dictionary<char, Bitmap> LCDS;
        /// <summary>
        /// Rectangles in the left train-id area
        /// </summary>
        private readonly List<Rectangle> TrainIDLeftRects;
        /// <summary>
        /// Rectangles in the right train-id area
        /// </summary>
        private readonly List<Rectangle> TrainIDRightRects;
        /// <summary>
        /// Rectangles in the left channel area
        /// </summary>
        private readonly List<Rectangle> ChannelLeftRects;
        /// <summary>
        /// Rectangles in the right channel area
        /// </summary>
        private readonly List<Rectangle> ChannelRightRects;
        /// <summary>
        /// Share the area with defect, waiting calls and keypad and 
        /// avoid re-defining these these rects.
        /// </summary>
        private readonly Dictionary<int, Rectangle> annunciators;

        /// <summary>
        /// Rectangles for the keypad 0-9
        /// </summary>
        private readonly Dictionary<string, Rectangle> KeyPadRects;
        /// <summary>
        /// Rectangles for normal buttons
        /// </summary>
        private readonly Dictionary<string, Rectangle> ButtonRects;
        /// <summary>
        /// The colors available for changing the background
        /// </summary>
        public Color[] Colors;
        /// <summary>
        /// A refernece to the simulation that is running
        /// </summary>
        internal Sim simulation;

        /// <summary>
        /// Sticky auto-hide timer
        /// </summary>
        private readonly Timer autoHideTimer;
        /// <summary>
        /// Keep a copy of the form title
        /// </summary>
        private string Title;
        /// <summary>
        /// Read only when focus leaves: true picks the 10 s delay over 60 s. Cleared whenever the
        /// panel gains focus.
        /// </summary>
        public bool HideQuick;
        /// <summary>
        /// The thing that blinks things and has timers on it
        /// </summary>
        internal HglCommModel model;
        /// <summary>
        /// The current color of the background
        /// </summary>
        private int currentColor;
        /// <summary>
        /// True if the left mouse button is down
        /// </summary>
        private bool mouseIsDown;

        /// <summary>
        /// A nice character that will be displayed if the train number isn't.
        /// </summary>
        private readonly char[] NON_DISPLAYABLE_TRAINID = new[] { '0', '0', '0', '0', '0', '1' };
        #endregion


        #region Initialisation
        /// <summary>
        /// Make the form
        /// </summary>
        public HglCommPanel(Sim simulation)
        {
            // Must run first: canvas and the designer title are created here, and Title copies
            // that title.
            this.InitializeComponent();
            this.simulation = simulation;

            Title = Text;

            //initialise auto hide timer
            autoHideTimer = new Timer { Interval = 1000 };
            // Ticks are raised on the UI message loop, so none can run before the constructor
            // finishes. Each tick reads simulation.Settings.
            autoHideTimer.Tick += autoHideTimer_Tick;
            autoHideTimer.Start();

            // MaxValue means no hide is scheduled.
            TimeToHideForm = DateTime.MaxValue;

            //get localisations
            ParseLocalisations(Resources.telerail);

            //Initialise the bitmaps
            BASE = new Bitmap(Resources.comm_base);
            BUTTONS_OFF = new Bitmap(Resources.buttons_off);
            BUTTONS_ON = new Bitmap(Resources.buttons_on);
            KEYPAD_OFF = new Bitmap(Resources.keypad_off);
            ANNUNCIATORS_CACHED = new Bitmap(Resources.annunciators);

            //Initialise the colors
            InitColours();

            //Set up the dictionary of LCDS
            LCDS = new Dictionary<char, Bitmap>();
            LCDS.Add('-', new Bitmap(Resources.lcd_dash));
            LCDS.Add('0', new Bitmap(Resources.lcd_0));
            LCDS.Add('1', new Bitmap(Resources.lcd_1));
            LCDS.Add('2', new Bitmap(Resources.lcd_2));
            LCDS.Add('3', new Bitmap(Resources.lcd_3));
            LCDS.Add('4', new Bitmap(Resources.lcd_4));
            LCDS.Add('5', new Bitmap(Resources.lcd_5));
            LCDS.Add('6', new Bitmap(Resources.lcd_6));
            LCDS.Add('7', new Bitmap(Resources.lcd_7));
            LCDS.Add('8', new Bitmap(Resources.lcd_8));
            LCDS.Add('9', new Bitmap(Resources.lcd_9));
            LCDS.Add('A', new Bitmap(Resources.lcd_A));
            LCDS.Add('P', new Bitmap(Resources.lcd_P));

            //Define the "real estate" on this form
            Size lcdSize = LCDS['0'].Size;
            // Every LCD cell uses the size of the '0' image, so all LCD bitmaps are expected to
            // share it. The left train number has six cells, one per character drawn.
            TrainIDLeftRects = new List<Rectangle>
                {
                    new Rectangle(new Point(165, 32), lcdSize),
                    new Rectangle(new Point(184, 32), lcdSize),
                    new Rectangle(new Point(203, 32), lcdSize),
                    new Rectangle(new Point(223, 32), lcdSize),
                    new Rectangle(new Point(242, 32), lcdSize),
                    new Rectangle(new Point(261, 32), lcdSize)
                };
            TrainIDRightRects = new List<Rectangle>
                {
                    new Rectangle(new Point(505, 32), lcdSize),
                    new Rectangle(new Point(524, 32), lcdSize),
                    new Rectangle(new Point(543, 32), lcdSize),
                    new Rectangle(new Point(562, 32), lcdSize),
                    new Rectangle(new Point(581, 32), lcdSize),
                    new Rectangle(new Point(599, 32), lcdSize),
                    new Rectangle(new Point(261, 32), lcdSize)
                };
            ChannelLeftRects = new List<Rectangle>
                {
                    new Rectangle(new Point(93, 32), lcdSize),
                    new Rectangle(new Point(111, 32), lcdSize)
                };
            ChannelRightRects = new List<Rectangle>
                {
                    new Rectangle(new Point(428, 32), lcdSize),
                    new Rectangle(new Point(447, 32), lcdSize)
                };

            // The keys are the digit strings sent to the model. They share a key space with
            // ButtonRects; no name appears in both, and Press looks here first.
            KeyPadRects = new Dictionary<string, Rectangle>();
            KeyPadRects.Add("7", new Rectangle(new Point(305, 55), new Size(26, 28)));
            KeyPadRects.Add("8", new Rectangle(new Point(333, 55), new Size(27, 28)));
            KeyPadRects.Add("9", new Rectangle(new Point(362, 55), new Size(26, 28)));
            KeyPadRects.Add("4", new Rectangle(new Point(305, 85), new Size(26, 27)));
            KeyPadRects.Add("5", new Rectangle(new Point(333, 85), new Size(27, 27)));
            KeyPadRects.Add("6", new Rectangle(new Point(362, 85), new Size(26, 27)));
            KeyPadRects.Add("1", new Rectangle(new Point(305, 114), new Size(26, 27)));
            KeyPadRects.Add("2", new Rectangle(new Point(333, 114), new Size(27, 27)));
            KeyPadRects.Add("3", new Rectangle(new Point(362, 114), new Size(26, 27)));
            KeyPadRects.Add("0", new Rectangle(new Point(333, 143), new Size(27, 26)));

            ButtonRects = new Dictionary<string, Rectangle>();
            ButtonRects.Add("UIT", new Rectangle(new Point(179, 143), new Size(26, 26)));
            ButtonRects.Add("PHONE", new Rectangle(new Point(247, 143), new Size(27, 27)));
            ButtonRects.Add("A", new Rectangle(new Point(247, 85), new Size(27, 26)));
            ButtonRects.Add("TR", new Rectangle(new Point(305, 143), new Size(26, 26)));
            ButtonRects.Add("TFN", new Rectangle(new Point(362, 143), new Size(26, 26)));
            ButtonRects.Add("KAN", new Rectangle(new Point(414, 84), new Size(28, 28)));
            ButtonRects.Add("MCN", new Rectangle(new Point(464, 84), new Size(27, 28)));
            ButtonRects.Add("ALG", new Rectangle(new Point(502, 84), new Size(27, 28)));
            ButtonRects.Add("HC", new Rectangle(new Point(540, 84), new Size(27, 28)));
            ButtonRects.Add("ALARM", new Rectangle(new Point(589, 84), new Size(27, 28)));
            ButtonRects.Add("DOOR", new Rectangle(new Point(422, 142), new Size(27, 27)));
            ButtonRects.Add("<BLANK>", new Rectangle(new Point(487, 142), new Size(26, 27)));
            ButtonRects.Add("TEST", new Rectangle(new Point(589, 142), new Size(27, 27)));
            ButtonRects.Add("OV", new Rectangle(new Point(524, 142), new Size(27, 27)));

            // Keyed by the ANNUNCIATOR constants; DrawAnnunciators indexes this dictionary, so an
            // unknown index throws.
            annunciators = new Dictionary<int, Rectangle>();
            annunciators.Add(ANNUNCIATOR_DEFECT, new Rectangle(new Point(42, 47), new Size(10, 10)));
            annunciators.Add(ANNUNCIATOR_WAITINGCALLS, new Rectangle(new Point(194, 62), new Size(10, 10)));
            annunciators.Add(ANNUNCIATOR_DONTKNOWWHATTOCALLIT, new Rectangle(new Point(342, 23), new Size(10, 10)));

            //initialise the model
            model = new HglCommModel(this);
        }

        /// <summary>
        /// Look up the data from a local resource file
        /// </summary>
        private void ParseLocalisations(string data)
        {
            // Lines must be separated by CRLF, and blank lines are dropped. If no line matches the
            // language, no names are loaded and hover text stays a single space.
            string[] lines = data.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            bool matchedLocation = false;
            // Needs simulation and its Loc, which is why the constructor assigns simulation before
            // calling this.
            string language = simulation.Loc.Language.ToUpperInvariant();
            for (int i = 0; i < lines.Length; i++)
            {
                //match the current location name
                if (lines[i] == language)
                {
                    // A group opens on a line equal to the upper-cased language name, compared
                    // whole and case-sensitive.
                    matchedLocation = true;
                }
                else if (matchedLocation)
                {
                    //this is assuming the data is correct. no '-' lines with less than 2 elements etc.
                    if (lines[i].StartsWith("-")) { return; } //ends a language group
                    // Only lines with exactly one colon become entries; others in the group are
                    // skipped. A repeated key keeps the later value.
                    string[] words = lines[i].Split(new[] { ':' });
                    if (words.Length == 2)
                    {
                        localisations[words[0]] = words[1];
                    }
                }
            }
        }

        /// <summary>
        /// For removing bitmaps. Call this from the form on unload.
        /// </summary>
        public void Unload()
        {
            // After this the Draw methods must not run, because they read these bitmaps.
            BASE.Dispose();
            BUTTONS_OFF.Dispose();
            KEYPAD_OFF.Dispose();
            BUTTONS_ON.Dispose();
            ANNUNCIATORS_CACHED.Dispose();
            foreach (KeyValuePair<char, Bitmap> kvp in LCDS)
            {
                try
                {
                    kvp.Value.Dispose();
                }
                catch { }
            }
            try
            {
                if (model != null) { model.Disconnect(); }
            }
            catch { }
            model = null;
            // With simulation cleared, the auto-hide tick does nothing, and CanHideTelerail checks
            // only focus.
            simulation = null;
        }

        /// <summary>
        /// Initialise the colors.
        /// </summary>
        private void InitColours()
        {
            // Must hold NumColors entries, because CurrentColor indexes into it.
            Colors = new Color[NumColors];
            Colors[0] = Color.FromArgb(204, 205, 244);
            Colors[1] = Color.FromArgb(186, 240, 174);
            Colors[2] = Color.FromArgb(241, 242, 182);
            Colors[3] = Color.FromArgb(175, 239, 238);
            Colors[4] = Color.FromArgb(255, 218, 193);
            currentColor = 0;
        }
        #endregion

        #region Functions


        /// <summary>
        /// Gets and sets the background color
        /// </summary>
        public int CurrentColor
        {
            get { return currentColor; }
            set
            {
                // Any value at or past NumColors wraps to 0, so stepping from 4 to 5 lands on 0.
                if (value < NumColors)
                {
                    currentColor = value;
                }
                else
                {
                    currentColor = 0;
                }
                // Mirrored to the train form. This needs simulation, so the setter cannot be used
                // after Unload.
                simulation.transForm.CurrentColor = currentColor;
            }
        }

        /// <summary>
        /// Checks if the mouse is down while over the image
        /// </summary>
        public bool MouseIsDown
        {
            get { return mouseIsDown; }
            set
            {
                mouseIsDown = value;
            }
        }

        /// <summary>
        /// Clears the mouse-down flag when the mouse leaves the canvas
        /// </summary>
        private void canvas_MouseLeave(object sender, EventArgs e)
        {
            // After this, MouseMove no longer releases the held key when the pointer slides off
            // it.
            MouseIsDown = false;
        }

        /// <summary>
        /// The event for when the mouse goes down
        /// </summary>
        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            // Set for any mouse button, not only the left one.
            MouseIsDown = true;
            Press(e.Location);
        }

        /// <summary>
        /// The event for when the mouse goes up
        /// </summary>
        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            MouseIsDown = false;
            Release(e.Location);
        }

        /// <summary>
        /// Draws button illumination
        /// </summary>
        internal void DrawButtons(string key, ButtonState state)
        {
            //get the location to draw over
            var rectangleToDrawOn = this.ButtonRects[key];

            using (Graphics gfx = Graphics.FromImage(canvas.Image))
            {
                //replace this image with other one
                var bitmap = BUTTONS_OFF;
                var canvasRect = rectangleToDrawOn;
                var bitmapRect = rectangleToDrawOn;

                //inflate the rectangle slightly to remove a visible 'sticky rectangle' after the button is illuminated
                canvasRect.Inflate(new Size(1, 1));

                // Lit and Pressed both use the painted art; only Pressed shifts it.
                if (state == ButtonState.Lit || state == ButtonState.Pressed)
                {
                    bitmap = BUTTONS_ON;
                }

                if (state == ButtonState.Pressed)
                {
                    // Pressed draws the art one pixel right and down so it looks pushed in. The
                    // source stays the unshifted rect: only the target moves, and the art is
                    // sampled from the same place.
                    bitmapRect = new Rectangle(bitmapRect.Left + 1, bitmapRect.Top + 1, bitmapRect.Width, bitmapRect.Height);
                }

                // The base is restored over a rect grown by one pixel on each side. This wipes the
                // extra row and column a pressed, shifted image painted when the key is later
                // drawn lit or off. The base must go down first, with the key art on top.
                gfx.DrawImage(BASE, canvasRect, canvasRect, GraphicsUnit.Pixel);
                gfx.DrawImage(bitmap, bitmapRect, rectangleToDrawOn, GraphicsUnit.Pixel);
            }

            canvas.Invalidate(); //this tells the engine to redraw the canvas
        }

        /// <summary>
        /// Draws illumination for the keypad
        /// </summary>
        internal void DrawKeyPad(string key, ButtonState state)
        {
            //get the location to draw over
            var rectangleToDrawOn = KeyPadRects[key];

            using (Graphics gfx = Graphics.FromImage(canvas.Image))
            {
                //replace this image with other one
                var canvasRect = rectangleToDrawOn;
                var bitmapRect = rectangleToDrawOn;

                //inflate the rectangle slightly to remove a visible 'sticky rectangle' after the button is illuminated
                canvasRect.Inflate(new Size(1, 1));

                if (state == ButtonState.Pressed)
                {
                    bitmapRect = new Rectangle(bitmapRect.Left + 1, bitmapRect.Top + 1, bitmapRect.Width, bitmapRect.Height);
                }

                gfx.DrawImage(BASE, canvasRect, canvasRect, GraphicsUnit.Pixel);
                // The keypad uses the unlit art in every state; Pressed only shifts it by a pixel.
                gfx.DrawImage(KEYPAD_OFF, bitmapRect, rectangleToDrawOn, GraphicsUnit.Pixel);
            }

            canvas.Invalidate(); //this tells the engine to redraw the canvas
        }

        /// <summary>
        /// Draws the typed number onto the left channel
        /// </summary>
        internal void DrawLeftChannel(int channel)
        {
            DrawChannel(channel, ChannelLeftRects);
            canvas.Invalidate(); //this tells the engine to redraw the canvas
        }

        /// <summary>
        /// Draws the typed number onto the right channel
        /// </summary>
        internal void DrawRightChannel(int channel)
        {
            DrawChannel(channel, ChannelRightRects);
            canvas.Invalidate(); //this tells the engine to redraw the canvas
        }

        /// <summary>
        /// Draws the typed number onto the left trainID
        /// </summary>
        internal void DrawLeftTrainID(string trainID)
        {
            DrawTrainID(trainID, TrainIDLeftRects);
            canvas.Invalidate(); //this tells the engine to redraw the canvas
        }

        /// <summary>
        /// Draws the typed number onto the right trainID
        /// </summary>
        internal void DrawRightTrainID(string trainID)
        {
            DrawTrainID(trainID, TrainIDRightRects);
            canvas.Invalidate(); //this tells the engine to redraw the canvas
        }

        /// <summary>
        /// Illuminate an annuciator light
        /// </summary>
        /// <param name="Annunciator"></param>
        /// <param name="lit"></param>
        internal void DrawAnnunciators(int Annunciator, bool lit)
        {
            using (Graphics gfx = Graphics.FromImage(canvas.Image))
            {
                // The base is redrawn before the lamp, so passing lit as false clears a lamp that
                // was on. Only the lamp's own rect is invalidated.
                gfx.DrawImage(BASE, annunciators[Annunciator], annunciators[Annunciator], GraphicsUnit.Pixel);
                if (lit)
                {
                    gfx.DrawImage(ANNUNCIATORS_CACHED, annunciators[Annunciator], annunciators[Annunciator], GraphicsUnit.Pixel);
                }
                canvas.Invalidate(annunciators[Annunciator]); //this tells the engine to redraw the canvas
            }
        }

        /// <summary>
        /// Draws a TrainID number into one of the two LCD spaces in the top left
        /// </summary>
        /// <param name="trainID"></param>
        /// <param name="bitmapLocations"></param>
        private void DrawTrainID(string trainID, List<Rectangle> bitmapLocations)
        {
            using (Graphics gfx = Graphics.FromImage(canvas.Image))
            {
                //Do padding
                if (!String.IsNullOrEmpty(trainID))
                {
                    if (IsDisplayable(trainID)) //is this trainID viable?
                    {
                        // Right-aligns into six cells: "123" becomes "   123", and the three
                        // leading blanks keep only the base image. Every character drawn must be a
                        // key of LCDS.
                        trainID = trainID.PadLeft(6);
                        for (int i = 0; i < 6; i++)
                        {
                            gfx.DrawImage(BASE, bitmapLocations[i], bitmapLocations[i], GraphicsUnit.Pixel);
                            if (trainID[i] != ' ')
                            {
                                gfx.DrawImage(LCDS[trainID[i]], bitmapLocations[i].Location);
                            }
                        }
                    }
                    else
                    {
                        //Draw the placeholder id
                        for (int i = 0; i < 6; i++)
                        {
                            gfx.DrawImage(BASE, bitmapLocations[i], bitmapLocations[i], GraphicsUnit.Pixel);
                            // The placeholder must hold six LCDS keys, one per cell.
                            gfx.DrawImage(LCDS[NON_DISPLAYABLE_TRAINID[i]], bitmapLocations[i].Location);
                        }
                    }
                }
                else
                {
                    // nothing typed -> just show LCDs
                    for (int i = 0; i < 6; i++)
                    {
                        // Restoring the base alone blanks every cell.
                        gfx.DrawImage(BASE, bitmapLocations[i], bitmapLocations[i], GraphicsUnit.Pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Is the train id jsut a bunch of A's and P's and is it a positive number between 000001 and 999999 (6 digits max when we consider p and a)
        /// </summary>
        /// <returns></returns>
        internal static bool IsDisplayable(string trainID)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(trainID))
            {
                if (trainID == "AAAAAA")
                {
                    result = true;
                }
                else if (trainID == "PPPPPP")
                {
                    result = true;
                }
                else
                {
                    int id;
                    // On a failed parse TryParse leaves id at 0, so any text that is not a whole
                    // number, such as "12A", is rejected. "-5" parses but fails the positive
                    // check. Letters only pass as the two exact six-letter strings above.
                    int.TryParse(trainID, out id);
                    if (id > 0 && id < 999999)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Draws a channel number into space
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="bitmapLocations"></param>
        private void DrawChannel(int channel, List<Rectangle> bitmapLocations)
        {
            using (Graphics gfx = Graphics.FromImage(canvas.Image))
            {
                // Both cells are restored from the base first, so a negative channel leaves them
                // blank.
                gfx.DrawImage(BASE, bitmapLocations[0], bitmapLocations[0], GraphicsUnit.Pixel);
                gfx.DrawImage(BASE, bitmapLocations[1], bitmapLocations[1], GraphicsUnit.Pixel);

                if (channel >= 0) //this just hides it if -ve
                {
                    string firstNumber, secondNumber;
                    // Two cells only: 7 draws "0" and "7", and 42 draws "4" and "2".
                    int decimalPlace = channel / 10;

                    firstNumber = decimalPlace.ToString();
                    secondNumber = (channel % 10).ToString();

                    gfx.DrawImage(LCDS[firstNumber[0]], bitmapLocations[0]);
                    gfx.DrawImage(LCDS[secondNumber[0]], bitmapLocations[1]);
                }
            }
        }
        #endregion

        #region Event Handeling

        /// <summary>
        /// Get or set the key that is being pressed right now
        /// </summary>
        public Rectangle RecentPress { get; set; }

        /// <summary>
        /// Check for button presses
        /// </summary>
        /// <param name="point"></param>
        private void Press(Point point)
        {
            // The keypad is searched before the buttons, and the first rect holding the point
            // wins. A miss sends nothing to the model and leaves RecentPress as it was.
            Dictionary<string, Rectangle>.Enumerator enumerator = KeyPadRects.GetEnumerator();
            bool hit = false;
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, Rectangle> kvp = enumerator.Current;
                Rectangle rectangle = kvp.Value;
                if (rectangle.Contains(point))
                {
                    RecentPress = enumerator.Current.Value;
                    model.Press(enumerator.Current.Key);
                    hit = true;
                    break;
                }
            }
            if (!hit)
            {
                enumerator = ButtonRects.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, Rectangle> kvp = enumerator.Current;
                    if (kvp.Value.Contains(point))
                    {
                        RecentPress = enumerator.Current.Value;
                        model.Press(enumerator.Current.Key);
                        hit = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if this point is within a button or keypad
        /// </summary>
        /// <returns></returns>
        private bool IsHitPoint(Point point)
        {
            // The same search as Press and Release, without telling the model.
            Dictionary<string, Rectangle>.Enumerator enumerator = KeyPadRects.GetEnumerator();
            bool hit = false;
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, Rectangle> kvp = enumerator.Current;
                Rectangle rectangle = kvp.Value;
                if (rectangle.Contains(point))
                {
                    hit = true;
                    break;
                }
            }
            if (!hit)
            {
                enumerator = ButtonRects.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value.Contains(point))
                    {
                        hit = true;
                        break;
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// Releases any button pressed
        /// </summary>
        private void Release(Point point)
        {
            Dictionary<string, Rectangle>.Enumerator enumerator = KeyPadRects.GetEnumerator();
            bool hit = false;
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, Rectangle> kvp = enumerator.Current;
                Rectangle rectangle = kvp.Value;
                if (rectangle.Contains(point))
                {
                    model.Release(enumerator.Current.Key);
                    hit = true;
                    break;
                }
            }
            if (!hit)
            {
                enumerator = ButtonRects.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, Rectangle> kvp = enumerator.Current;
                    if (kvp.Value.Contains(point))
                    {
                        model.Release(enumerator.Current.Key);
                        hit = true;
                        break;
                    }
                }
            }
            // RecentPress is cleared only when the point falls on a key.
            if (hit)
            {
                RecentPress = Rectangle.Empty;
            }
        }

        /// <summary>
        /// If this button is being pressed and we leave it, release the button and get out
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a press that landed on a key sets RecentPress, so moves after a miss do nothing
            // here.
            if (MouseIsDown)
            {
                if (!RecentPress.IsEmpty)
                {
                    CheckIfLeftButton(e.Location);
                }
            }
            string infoText = InfoText(e.Location);
            // Text is assigned only when it changes, so the title is not redrawn on every move.
            // This hover text and the timer's countdown both write Text, and whichever runs last
            // wins.
            if (Text != infoText)
            {
                Text = infoText;
            }
        }

        /// <summary>
        /// Returns an appropriate title bar for the point in question.
        /// Eg. mouse over a button, show which the button is when it's different from the label
        /// </summary>
        private string InfoText(Point point)
        {
            //avoid special characters there because they pad things out and look nicer
            string result = " ";

            Dictionary<string, Rectangle>.Enumerator enumerator = ButtonRects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, Rectangle> kvp = enumerator.Current;
                Rectangle rectangle = kvp.Value;
                if (rectangle.Contains(point))
                {
                    // TryGetValue sets result to null on a miss, hence the check below. There is
                    // no break, so if rects overlapped the last match would win.
                    localisations.TryGetValue(enumerator.Current.Key, out result);
                }
            }
            if (result == null) { result = string.Empty; }
            // Never returns an empty string: a missing name gives a single space, like the form's
            // initial title.
            result = result.PadLeft(1);
            return result;
        }

        /// <summary>
        /// Checks if the left button is still down after the event when the mouse is released.
        /// This is usually from the release event not firing or the gui just stops responding
        /// which is usually when alt-tabbing between windows.
        /// </summary>
        private void CheckIfLeftButton(Point point)
        {
            Rectangle buttonRect = RecentPress;
            if (!buttonRect.Contains(point))
            {
                // Release is sent at the top-left corner of the held key's rectangle.
                // Rectangle.Contains counts the left and top edges as inside, so that point always
                // hits the same key again. That clears RecentPress, which stops this from
                // repeating on later moves.
                Release(RecentPress.Location);
            }
        }

        #endregion

        #region Test Cases
        /// <summary>
        /// Test out the lighting on all annunicator bulbs and button display
        /// </summary>
        internal void DrawTest()
        {
            DrawChannel(88, ChannelLeftRects);
            DrawChannel(88, ChannelRightRects);
            // '8' lights every segment, and "888888" passes IsDisplayable, so every cell shows.
            DrawTrainID("888888", TrainIDLeftRects);
            DrawTrainID("888888", TrainIDRightRects);

            DrawAnnunciators(ANNUNCIATOR_DEFECT, true);
            DrawAnnunciators(ANNUNCIATOR_WAITINGCALLS, true);
            DrawAnnunciators(ANNUNCIATOR_DONTKNOWWHATTOCALLIT, true);

            DrawButtons("PHONE", ButtonState.Lit);
            DrawButtons("A", ButtonState.Lit);
            DrawButtons("KAN", ButtonState.Lit);
            DrawButtons("OV", ButtonState.Lit);
            DrawButtons("<BLANK>", ButtonState.Lit);
            DrawButtons("TEST", ButtonState.Lit);
            DrawButtons("MCN", ButtonState.Lit);
            DrawButtons("ALARM", ButtonState.Lit);
            DrawButtons("HC", ButtonState.Lit);
            DrawButtons("UIT", ButtonState.Lit);
            DrawButtons("ALG", ButtonState.Lit);
            DrawButtons("DOOR", ButtonState.Lit);
            DrawButtons("TR", ButtonState.Lit);
            DrawButtons("TFN", ButtonState.Lit);

            canvas.Invalidate(); // this tells the engine to redraw the canvas
        }

        /// <summary>
        /// For setting the panel to its default state - mostly for testing.
        /// </summary>
        internal void DrawTestComplete(int ChannelLeft, int ChannelRight,
            string TrainLeft, string TrainRight,
            bool defect, bool waiting, bool keypadAnnounce,
            ButtonState Phone_Button, ButtonState A_Button, ButtonState KAN_Button,
            ButtonState OV_Button, ButtonState BlankButton, ButtonState Test_Button,
            ButtonState MCN_Button,ButtonState Alarm_Button, ButtonState HC_Button,
            ButtonState UIT_Button,ButtonState ALG_Button, ButtonState DOOR_Button,
            ButtonState Pad_TR, ButtonState Pad_TFN)
        {
            DrawChannel(ChannelLeft, ChannelLeftRects);
            DrawChannel(ChannelRight, ChannelRightRects);
            DrawTrainID(TrainLeft, TrainIDLeftRects);
            DrawTrainID(TrainRight, TrainIDRightRects);
            DrawAnnunciators(ANNUNCIATOR_DEFECT, defect);
            DrawAnnunciators(ANNUNCIATOR_WAITINGCALLS, waiting);
            DrawAnnunciators(ANNUNCIATOR_DONTKNOWWHATTOCALLIT, keypadAnnounce);
            DrawButtons("PHONE", Phone_Button);
            DrawButtons("A", A_Button);
            DrawButtons("KAN", KAN_Button);
            DrawButtons("OV", OV_Button);
            DrawButtons("<BLANK>", BlankButton);
            DrawButtons("TEST", Test_Button);
            DrawButtons("MCN", MCN_Button);
            DrawButtons("ALARM", Alarm_Button);
            DrawButtons("HC", HC_Button);
            DrawButtons("UIT", UIT_Button);
            DrawButtons("ALG", ALG_Button);
            DrawButtons("DOOR", DOOR_Button);
            // TR and TFN are in ButtonRects, not the keypad, so they go through DrawButtons.
            DrawButtons("TR", Pad_TR);
            DrawButtons("TFN", Pad_TFN);

            canvas.Invalidate(); // this tells the engine to redraw the canvas
        }

        #endregion

        #region Handle auto-hide

        /// <summary>
        /// Gets or sets the time that this form will be hidden or will be set to max time in the case of a call.
        /// </summary>
        public DateTime TimeToHideForm { get; set; }

        /// <summary>
        /// Set the timed hide after the form has lost focus.
        /// </summary>
        /// <remarks>if hideFast is on, autohide is hidden much faster.</remarks>
        private void HglCommPanel_Leave(object sender, EventArgs e)
        {
            // If a call is waiting or a non-location conversation is open, nothing is scheduled
            // here; the timer keeps the panel up instead.
            if (CanHideTelerail())
            {
                if (HideQuick)
                {
                    // HideQuick picks 10 s over 60 s.
                    TimeToHideForm = DateTime.Now.AddSeconds(10);
                }
                else
                {
                    TimeToHideForm = DateTime.Now.AddSeconds(60);
                }
            }
        }

        /// <summary>
        /// Some special rules to allow the panel to timer out under normal circumstances
        /// but avoiding annoying timeout while something is potentially important
        /// </summary>
        /// <returns></returns>
        private bool CanHideTelerail()
        {
            // Hiding is blocked by waiting incoming calls, by an open conversation that is not a
            // location call, or by the panel having focus. With no simulation, only focus counts.
            bool result = true; //Can hide
            if (simulation != null)
            {
                if (simulation.commSystem.Incoming.Count > 0)
                {
                    result = false;
                }
                if ((simulation.commSystem.CurrentConversation != null)
                    && (!simulation.commSystem.CurrentConversation.IsLocationCall))
                {
                    result = false;
                }
            }
            if (Focused)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Cancel the auto-hide timer and reset it to max date
        /// </summary>
        private void HglCommPanel_Enter(object sender, EventArgs e)
        {
            // Focus coming back cancels any pending hide and the quick-hide choice.
            TimeToHideForm = DateTime.MaxValue;
            HideQuick = false;
        }

        /// <summary>
        /// Rechecks autohide conditions and will show the form if possible
        /// </summary>
        public void RecheckAutoHideConditions()
        {
            if (CanHideTelerail()) //can hide
            {
                // Hideable: hide in 5 s. Not hideable: show the panel if it is hidden, leaving the
                // deadline as it is.
                TimeToHideForm = DateTime.Now.AddSeconds(5);
            }
            else if (!Visible)
            {
                Show();
                BringToFront();
            }
        }

        /// <summary>
        /// The timer that times out the hides from above
        /// </summary>
        private void autoHideTimer_Tick(object sender, EventArgs e)
        {
            if (simulation != null)
            {
                // The setting must hold a boxed bool, or the cast throws. With it off the timer
                // does nothing, and the title is left as it is.
                bool autoHideOn = (bool)simulation.Settings["COMMUNICATIONAUTOHIDEEXPERT"];
                if (autoHideOn)
                {
                    if (CanHideTelerail()) //can hide
                    {
                        if (TimeToHideForm < DateTime.Now)
                        {
                            // Reset to MaxValue so no second hide is pending and the next tick
                            // restores the plain title.
                            TimeToHideForm = DateTime.MaxValue;
                            Hide();
                        }
                    }
                    else
                    {
                        // While a call needs attention, the deadline is pushed 10 s ahead on every
                        // tick. Once it clears, the panel stays up for roughly 10 s more.
                        TimeToHideForm = DateTime.Now.AddSeconds(10);
                    }

                    // The countdown shows only in the last 10 s: with the deadline 7.4 s away,
                    // Seconds gives 7. A MaxValue deadline gives a huge span and the plain title.
                    TimeSpan timeDifference = TimeToHideForm - DateTime.Now;

                    //update the status after this
                    if (timeDifference.TotalSeconds < 10)
                    {
                        string hiding_in = "";
                        if (simulation.Loc != null)
                        {
                            hiding_in = simulation.Loc.Get(90020, "hiding in...");
                        }

                        string seconds = "";
                        if (simulation.Loc != null)
                        {
                            seconds = simulation.Loc.Get(90016, "s");
                        }

                        // set the title to show the timeout
                        Text = Title + String.Format("  ( {0} {1} {2} )", hiding_in, timeDifference.Seconds, seconds);
                    }
                    else
                    {
                        Text = Title;
                    }
                }
            }
        }

        /// <summary>
        /// dispoes of the form autoHide timer when closing the form.
        /// </summary>
        private void HglCommPanel_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops ticks after close; the tick handler reads simulation.Settings.
            autoHideTimer.Stop();
            autoHideTimer.Dispose();
        }
        #endregion

    }
}
