/*
 * Shows a punch-card announcement panel as a WinForms control and keeps it in step with a
 * PlatformAnnounceSystem. Digits are drawn by patching small sprites into the bitmap held by the
 * canvas picture box. Setting AnnounceSystem builds the overlays, the digit positions and the
 * event wiring, then draws the current state. Each system event redraws one area, and keypad
 * digits are buffered until six of them can be decoded into a destination and a time. Unload
 * detaches the handlers and disposes the bitmaps, so nothing may draw after it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Signals_Basic.PlatformAnnounce.PunchCards;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.Gameplay.PunchCards;
using System.Drawing.Text;

namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    /// <summary>
    /// Raised at the end of ClearKeyPadData so that subscribers can take focus back after keypad
    /// input is reset.
    /// </summary>
    public delegate void Refocus();

    public class PunchCardPanel : UserControl
    {
        /// <summary>
        /// Clean background for the panel. Every digit draw first copies the matching rectangle
        /// from here onto the canvas image, which erases the digit that was there before.
        /// </summary>
        Bitmap FULL_PANEL = new Bitmap(PCResources.full_panel);
        /// <summary>
        /// The constructor replaces this bitmap with a 24-bit copy of PCResources.numbers, a
        /// horizontal strip of digit cells.
        /// </summary>
        Bitmap NUMBERS = new Bitmap(PCResources.numbers_);
        /// <summary>
        /// Area in canvas coordinates where a click shows the keypad and hovering over the hidden
        /// keypad shows a hand cursor.
        /// </summary>
        Rectangle keyPadHoverRect = new Rectangle(367, 187, 83, 60);
        private PCKeypad KeyPad;
        private PCButtons Buttons;
        private Region buttonPanelRegion;
        /// <summary>
        /// Keyed by one-based index*10+subindex, so track 2, sub 3 gives key 23. Element [0] holds
        /// the tens position and element [1] the units position.
        /// </summary>
        private Dictionary<int, Point[]> numberLocations;
        private System.ComponentModel.IContainer components;
        private PictureBox canvas;
        /// <summary>
        /// Width of one cell in the NUMBERS strip, so digit d is taken from x = d*14.
        /// </summary>
        private Size NUMBER_SIZE = new Size(14, 22);
        private Size NIXIE_SIZE = new Size(16, 22);
        /// <summary>
        /// Holds at most six keypad digits, in order: destination tens and units, hour tens and
        /// units, minute tens and units.
        /// </summary>
        private Queue<int> keyData = new Queue<int>();
        private PictureBox card;
        private PictureBox ReadButton;
        ToolTip toolTip;
        private Refocus refocusHandler;

        /// <summary>
        /// Explicit accessors that store subscribers in refocusHandler, with synchronized add and
        /// remove.
        /// </summary>
        public event Refocus refocus
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                refocusHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                refocusHandler -= value;
            }
        }

        private PlatformAnnounceSystem system;
        internal RenviRen.Simulation.Sim simulation;

        /// <summary>
        /// Setting a non-null system runs the whole setup. InitDrawingLocations must run before
        /// InitNumbers, because DrawNumber looks up numberLocations. Setting it again creates new
        /// overlays and subscribes the handlers a second time. Setting null only clears the field
        /// and leaves the handlers attached.
        /// </summary>
        public PlatformAnnounceSystem AnnounceSystem
        {
            get { return system; }
            set
            {
                system = value;
                if (system != null)
                {
                    InitButtonPanel();
                    InitDrawingLocations();
                    InitKeyPad();
                    ConnectEvents();
                    InitNumbers();
                    InitLabels();

                    ClearKeyPadData();
                }
            }
        }

        public PunchCardPanel()
        {
            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();

            card.Visible = false;

            // Draws the digit strip into a new 24bpp RGB bitmap and then disposes the source, so
            // NUMBERS owns its pixels in that format.
            Bitmap source = PCResources.numbers;
            NUMBERS = new Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(NUMBERS))
            {
                g.DrawImage(source, new Point(0, 0));
            }
            source.Dispose();

        }

        /// <summary>
        /// Each handler redraws only the part of the panel that its event concerns. Unload removes
        /// the same set.
        /// </summary>
        private void ConnectEvents()
        {
            system.cardInserted += new CardInserted(system_cardInserted);
            system.cardRemoved += new CardRemoved(system_cardRemoved);
            system.readButtonChanged += new ReadButtonChanged(system_readButtonChanged);

            system.timeChanged += new TimeChanged(system_timeChanged);
            system.destinationChanged += new DestinationChanged(system_destinationChanged);
            system.trainTypeChanged += new TrainTypeChanged(system_trainTypeChanged);
            system.numberChanged += new NumberChanged(system_numberChanged);
        }

        void system_trainTypeChanged()
        {
            DrawTrainType(system.TrainType);
        }

        /// <summary>
        /// The event gives zero-based indices, and DrawNumber and numberLocations expect one-based
        /// ones.
        /// </summary>
        void system_numberChanged(int index, int subIndex)
        {
            DrawNumber(AnnounceSystem.Tracks[index, subIndex].CurrentPlatformCode, index + 1, subIndex + 1);
        }

        void system_destinationChanged()
        {
            DrawDestination(system.Destination);
        }

        void system_timeChanged()
        {
            DrawTime(system.Time);
        }

        /// <summary>
        /// Needs AnnounceSystem to have been set, since system and KeyPad are used directly.
        /// Removal works with new delegate instances because delegates compare by target and
        /// method.
        /// </summary>
        public void Unload()
        {
            system.cardInserted -= new CardInserted(system_cardInserted);
            system.cardRemoved -= new CardRemoved(system_cardRemoved);
            system.readButtonChanged -= new ReadButtonChanged(system_readButtonChanged);

            system.timeChanged -= new TimeChanged(system_timeChanged);
            system.destinationChanged -= new DestinationChanged(system_destinationChanged);
            system.trainTypeChanged -= new TrainTypeChanged(system_trainTypeChanged);
            system.numberChanged -= new NumberChanged(system_numberChanged);

            KeyPad.Unload();

            FULL_PANEL.Dispose();
            NUMBERS.Dispose();
        }

        void system_cardRemoved()
        {
            DrawCard(false);
        }

        void system_cardInserted()
        {
            DrawCard(true);
        }

        /// <summary>
        /// Assigns the card before building the tooltip, which reads "train number - track (Nr
        /// sorting number)". A null card throws there after CurrentCard has already been set.
        /// </summary>
        public void InsertCard(PunchCard card)
        {
            system.CurrentCard = card;
            toolTip.SetToolTip(ReadButton, String.Format("{0} - {1} (Nr {2})", 
                card.TrainNumber, card.Track, card.SortingNumber));
        }

        /// <summary>
        /// Returns the previous card, which may be null, and blanks the Read button tooltip.
        /// </summary>
        public PunchCard RemoveCard()
        {
            PunchCard c = system.CurrentCard;
            system.CurrentCard = null;
            toolTip.SetToolTip(ReadButton, "");
            return c;
        }

        /// <summary>
        /// Builds a four-sided click region with corners (77,181), (280,181), (280,230) and
        /// (38,230); its left edge slants. A click inside it shows the hidden Buttons overlay, and
        /// leaving that overlay's canvas hides it again.
        /// </summary>
        private void InitButtonPanel()
        {
            System.Drawing.Drawing2D.GraphicsPath p = new System.Drawing.Drawing2D.GraphicsPath();
            p.StartFigure();
            p.AddLine(new Point(77, 181), new Point(280, 181));
            p.AddLine(new Point(280, 181), new Point(280, 230));
            p.AddLine(new Point(280, 230), new Point(38, 230));
            p.AddLine(new Point(38, 230), new Point(77, 181));
            p.CloseFigure();
            buttonPanelRegion = new Region(p);

            Buttons = new PCButtons();
            Buttons.AnnounceSystem = AnnounceSystem;
            Buttons.Parent = canvas;
            Buttons.Location = new Point(17, 104);
            Buttons.Visible = false;
            Buttons.canvas.MouseLeave += new EventHandler(buttonCanvas_MouseLeave);

            Buttons.onButtonPressed += new ButtonPressed(Buttons_onButtonPressed);
        }

        void Buttons_onButtonPressed(string button)
        {
            // Passes the pressed button's name straight to the system as a command.
            system.Command(button);
        }

        private void InitKeyPad()
        {
            // Places the keypad over the canvas, hidden until a click lands in keyPadHoverRect.
            // Leaving the keypad's own canvas hides it and resets any pending input.
            KeyPad = new PCKeypad(AnnounceSystem.simulation);
            KeyPad.Visible = false;
            KeyPad.Parent = canvas;
            KeyPad.Location = new Point(393, 80);

            KeyPad.onKeyPadPress += new KeyPadPress(KeyPad_onKeyPadPress);
            KeyPad.canvas.MouseLeave += new EventHandler(canvas_MouseLeave);
        }

        /// <summary>
        /// Walks the 6x3 grid and draws codes only for slots that are defined and have a track.
        /// </summary>
        private void InitNumbers()
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (AnnounceSystem.Definitions[i, j] && AnnounceSystem.Tracks[i, j] != null)
                    {
                        DrawNumber(AnnounceSystem.Tracks[i, j].CurrentPlatformCode, i + 1, j + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the labels straight into the canvas bitmap, not into FULL_PANEL. They survive
        /// digit redraws because they sit at y 53 and 118, while the digit cells span y 23–45 and
        /// 86–108.
        /// </summary>
        private void InitLabels()
        {
            using (Graphics g = Graphics.FromImage(canvas.Image))
            {
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                using (Font f = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular))
                {
                    for (int i = 0; i < 6; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            if (AnnounceSystem.Definitions[i, j])
                            {
                                DrawLabel(i, j, g, f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indices 1–3 use the top row at y=23 and indices 4–6 the second row at y=86. The units
        /// cell sits about 21 px to the right of the tens cell.
        /// </summary>
        private void InitDrawingLocations()
        {
            numberLocations = new Dictionary<int, Point[]>();
            //1st row:
            numberLocations.Add(11, Points(78, 23, 99, 23));
            numberLocations.Add(12, Points(124, 23, 145, 23));
            numberLocations.Add(13, Points(170, 23, 191, 23));
            numberLocations.Add(21, Points(216, 23, 237, 23));
            numberLocations.Add(22, Points(262, 23, 283, 23));
            numberLocations.Add(23, Points(309, 23, 329, 23));
            numberLocations.Add(31, Points(354, 23, 376, 23));
            numberLocations.Add(32, Points(401, 23, 422, 23));
            numberLocations.Add(33, Points(447, 23, 467, 23));

            //2nd row:
            numberLocations.Add(41, Points(76, 86, 97, 86));
            numberLocations.Add(42, Points(122, 86, 143, 86));
            numberLocations.Add(43, Points(168, 86, 189, 86));
            numberLocations.Add(51, Points(215, 86, 235, 86));
            numberLocations.Add(52, Points(261, 86, 281, 86));
            numberLocations.Add(53, Points(307, 86, 328, 86));
            numberLocations.Add(61, Points(353, 86, 374, 86));
            numberLocations.Add(62, Points(399, 86, 420, 86));
            numberLocations.Add(63, Points(445, 86, 466, 86));
        }

        /// <summary>
        /// Labels use zero-based indices and print one-based text. For example, index 1 and
        /// subIndex 2 give x = 82+143+2*45 = 315 and y = 53, with the text "2.3".
        /// </summary>
        private static void DrawLabel(int index, int subIndex, Graphics g, Font f)
        {
            int x = 0;
            int y = 0;
            if (index < 3)
            {
                y = 53;
                x = 82;
                if (index == 0) { x += subIndex * 47; }
                else if (index == 1) { x += 143 + subIndex * 45; }
                else { x += 282 + subIndex * 45; }
            }
            else
            {
                y = 118;
                x = 82;
                if (index == 3) { x += subIndex * 47; }
                else if (index == 4) { x += 143 + subIndex * 45; }
                else { x += 282 + subIndex * 45; }
            }
            g.DrawString((index + 1) + "." + (subIndex + 1), f, Brushes.Black, new Point(x, y));
        }

        /// <summary>
        /// Expects a code from 0 to 99 and one-based indices. Negative values and 50 are shown as
        /// 00. For example, 37 draws tens 3 and units 7.
        /// </summary>
        public void DrawNumber(int number, int index, int subindex)
        {
            if (number < 0) { number = 0; }
            if (number == 50) { number = 0; }

            Rectangle invalid = DrawIndividualNumber(Tens(number), DrawingLocationTens(index, subindex));
            invalid = Rectangle.Union(invalid, DrawIndividualNumber(Units(number), DrawingLocationUnits(index, subindex)));
            // Only the union of the two changed cells is repainted.
            canvas.Invalidate(invalid);
        }


        private Point DrawingLocationTens(int index, int subindex)
        {
            Point[] p = numberLocations[index * 10 + subindex];
            return p[0];
        }
        private Point DrawingLocationUnits(int index, int subindex)
        {
            Point[] p = numberLocations[index * 10 + subindex];
            return p[1];
        }

        /// <summary>
        /// Single nixie at (257,147). Any value outside 0–9 is shown as 0.
        /// </summary>
        public void DrawTrainType(int number)
        {
            if (number >= 0 && number <= 9)
            {
                canvas.Invalidate(DrawIndividualNixieNumber(number, new Point(257, 147)));
            }
            else
            {
                canvas.Invalidate(DrawIndividualNixieNumber(0, new Point(257, 147)));
            }
        }

        /// <summary>
        /// Two nixies at x 196 and 216, with no clamping, so the value is expected to be 0–99.
        /// </summary>
        public void DrawDestination(int number)
        {
            Rectangle invalid = DrawIndividualNixieNumber(Tens(number), new Point(196, 147));
            invalid = Rectangle.Union(DrawIndividualNixieNumber(Units(number), new Point(216, 147)), invalid);
            canvas.Invalidate(invalid);
        }

        /// <summary>
        /// Hour goes to x 295/316 and minute to x 354/376. For example, 07:45 draws 0, 7, 4 and 5.
        /// </summary>
        public void DrawTime(DateTime time)
        {
            Rectangle invalid = DrawIndividualNixieNumber(Tens(time.Hour), new Point(295, 147));
            invalid = Rectangle.Union(DrawIndividualNixieNumber(Units(time.Hour), new Point(316, 147)), invalid);
            invalid = Rectangle.Union(DrawIndividualNixieNumber(Tens(time.Minute), new Point(354, 147)), invalid);
            invalid = Rectangle.Union(DrawIndividualNixieNumber(Units(time.Minute), new Point(376, 147)), invalid);
            canvas.Invalidate(invalid);
        }

        /// <summary>
        /// Only swaps the image. The state itself lives in AnnounceSystem.ReadingButton.
        /// </summary>
        public void DrawReadButton(bool buttonIlluminated)
        {
            if (buttonIlluminated)
            {
                ReadButton.Image = PCResources.start_lit;
            }
            else
            {
                ReadButton.Image = PCResources.start;
            }
        }

        public void DrawCard(bool cardInserted)
        {
            card.Visible = cardInserted;
        }


        /// <summary>
        /// Restores the cell from FULL_PANEL, then copies the digit cell over it. For example,
        /// value 4 is read from x = 56 in NUMBERS. Returns the target rectangle for invalidation.
        /// </summary>
        private Rectangle DrawIndividualNumber(int value, Point p)
        {
            Rectangle cropRect = new Rectangle(p, NUMBER_SIZE);
            Compositing.Operations.StraightCopy(FULL_PANEL, cropRect, (Bitmap)canvas.Image, cropRect);
            Compositing.Operations.StraightCopy(NUMBERS, new Rectangle(new Point(value * NUMBER_SIZE.Width, 0), NUMBER_SIZE), (Bitmap)canvas.Image, cropRect);
            return cropRect;
        }

        /// <summary>
        /// Each nixie digit is its own resource named "n" plus the value, for example "n7", so the
        /// source rectangle always starts at 0,0. The loaded bitmap is disposed after the copy.
        /// </summary>
        private Rectangle DrawIndividualNixieNumber(int value, Point p)
        {
            Rectangle cropRectTarget = new Rectangle(p, NIXIE_SIZE);
            Rectangle cropRectSource = new Rectangle(new Point(0, 0), NIXIE_SIZE);
            Compositing.Operations.StraightCopy(FULL_PANEL, new Rectangle(p, NIXIE_SIZE), (Bitmap)canvas.Image, cropRectTarget);
            Bitmap b = (Bitmap)(PCResources.ResourceManager.GetObject("n" + value));
            Compositing.Operations.StraightCopy(b, cropRectSource, (Bitmap)canvas.Image, cropRectTarget);
            b.Dispose();
            return cropRectTarget;
        }

        /// <summary>
        /// For non-negative input this gives the last digit, so 37 gives 7.
        /// </summary>
        private int Units(int number)
        {
            return number % 10;
        }

        /// <summary>
        /// Integer division, so 37 gives 3. Values above 99 give a result above 9.
        /// </summary>
        private int Tens(int number)
        {
            return number / 10;
        }

        private Point[] Points(int x1, int y1, int x2, int y2)
        {
            Point[] p = new Point[2];
            p[0] = new Point(x1, y1);
            p[1] = new Point(x2, y2);
            return p;
        }

        /// <summary>
        /// A non-negative button adds a digit while fewer than six are held and redraws all held
        /// digits into the destination and time nixie slots. The sixth digit triggers decoding. A
        /// negative button drops the last digit.
        /// </summary>
        private void KeyPad_onKeyPadPress(int button)
        {
            if (button >= 0 && keyData.Count < 6)
            {
                keyData.Enqueue(button);

                // Unused slots stay -1, so only digits actually entered are drawn.
                int[] data = new int[] { -1, -1, -1, -1, -1, -1 };
                keyData.CopyTo(data, 0);

                if (data[0] >= 0)
                {
                    DrawIndividualNixieNumber(data[0], new Point(196, 147));
                }
                if (data[1] >= 0)
                {
                    DrawIndividualNixieNumber(data[1], new Point(216, 147));
                }
                if (data[2] >= 0)
                {
                    DrawIndividualNixieNumber(data[2], new Point(295, 147));
                }
                if (data[3] >= 0)
                {
                    DrawIndividualNixieNumber(data[3], new Point(316, 147));
                }
                if (data[4] >= 0)
                {
                    DrawIndividualNixieNumber(data[4], new Point(354, 147));
                }
                if (data[5] >= 0)
                {
                    DrawIndividualNixieNumber(data[5], new Point(376, 147));
                }
                // Repaints the whole canvas because up to six cells may have changed.
                canvas.Invalidate();

                // All six digits are dequeued whether or not they are valid, so the queue is
                // always empty afterwards. For example, 1,2,0,8,3,0 gives destination 12 at 08:30.
                if (keyData.Count >= 6)
                {
                    int destination = keyData.Dequeue() * 10 + keyData.Dequeue();
                    int hour = keyData.Dequeue() * 10 + keyData.Dequeue();
                    int minute = keyData.Dequeue() * 10 + keyData.Dequeue();

                    bool dataValid = true;
                    //The keypad supports at least two digits shows, so allow up to 99 ..
                    if (destination < 0 || destination > 99) { dataValid = false; }
                    if (hour < 0 || hour > 23) { dataValid = false; }
                    if (minute < 0 || minute > 59) { dataValid = false; }

                    if (dataValid)
                    {
                        // Only the time of day matters, so the date is fixed at year 1, January 1.
                        system.Time = new DateTime(1, 1, 1, hour, minute, 0);
                        // Destination 0 is stored as 50, which DrawNumber in turn shows as 00.
                        if (destination == 0) { destination = 50; }
                        system.Destination = destination;
                        system.ReadKeyPad();
                    }
                }
            }
            else
            {
                // Rebuilds the queue from its first Count-1 elements, dropping the newest digit.
                // With an empty queue Count-1 is -1, the loop does not run, and the queue stays
                // empty.
                Queue<int> newQueue = new Queue<int>();
                int c = keyData.Count;
                while (newQueue.Count < c - 1)
                {
                    newQueue.Enqueue(keyData.Dequeue());
                }
                keyData = newQueue;
            }
        }

        /// <summary>
        /// Drops pending digits and repaints the time, train type and destination nixies from the
        /// system, overwriting any typed digits, then raises refocus.
        /// </summary>
        internal void ClearKeyPadData()
        {
            keyData.Clear();
            DrawTime(system.Time);
            DrawTrainType(system.TrainType);
            DrawDestination(system.Destination);

            if (refocusHandler != null) { refocusHandler(); }
        }

        /// <summary>
        /// Attached to the keypad's own canvas in InitKeyPad, not to this control's canvas.
        /// </summary>
        private void canvas_MouseLeave(object sender, EventArgs e)
        {
            KeyPad.Visible = false;
            KeyPad.Clear();
            ClearKeyPadData();
        }

        private void buttonCanvas_MouseLeave(object sender, EventArgs e)
        {
            Buttons.Visible = false;
        }

        /// <summary>
        /// The null checks cover clicks that come before AnnounceSystem has built the overlays. The
        /// keypad test and the button test are independent, so each can show its own overlay.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            if (KeyPad != null && keyPadHoverRect.Contains(e.Location))
            {
                KeyPad.Visible = true;
            }
            if (Buttons != null && buttonPanelRegion != null && buttonPanelRegion.IsVisible(e.Location))
            {
                Buttons.Visible = true;
            }
        }

        /// <summary>
        /// Only starts reading when a card is inserted and reading is not already on. The lit image
        /// appears later, through readButtonChanged and DrawReadButton.
        /// </summary>
        private void ReadButton_Click(object sender, EventArgs e)
        {
            if (!AnnounceSystem.ReadingButton && AnnounceSystem.CardInserted)
            {
                AnnounceSystem.ReadingButton = true;
            }
        }

        void system_readButtonChanged()
        {
            DrawReadButton(AnnounceSystem.ReadingButton);
        }

        /// <summary>
        /// Buttons exists only after AnnounceSystem has been set.
        /// </summary>
        internal void CheckButtonIllumination()
        {
            Buttons.CheckIllumination();
        }

        /// <summary>
        /// Shows a hand cursor only over an overlay area whose overlay is still hidden. The keypad
        /// area is checked first.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (KeyPad != null && keyPadHoverRect.Contains(e.Location) && !KeyPad.Visible)
            {
                Cursor = Cursors.Hand;
            }
            else if (Buttons != null && buttonPanelRegion != null &&
                buttonPanelRegion.IsVisible(e.Location) && !Buttons.Visible)
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        private void toolTip_Popup(object sender, PopupEventArgs e)
        {

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes only the designer components. FULL_PANEL and NUMBERS are released by
            // Unload.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ReadButton = new System.Windows.Forms.PictureBox();
            this.card = new System.Windows.Forms.PictureBox();
            this.canvas = new System.Windows.Forms.PictureBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ReadButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.card)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // ReadButton
            // 
            this.ReadButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ReadButton.Image = global::Signals_Basic.PlatformAnnounce.PunchCards.PCResources.start;
            this.ReadButton.Location = new System.Drawing.Point(432, 277);
            this.ReadButton.Name = "ReadButton";
            this.ReadButton.Size = new System.Drawing.Size(29, 14);
            this.ReadButton.TabIndex = 2;
            this.ReadButton.TabStop = false;
            this.ReadButton.Click += new System.EventHandler(this.ReadButton_Click);
            // 
            // card
            // 
            this.card.Image = global::Signals_Basic.PlatformAnnounce.PunchCards.PCResources.punchcard;
            this.card.Location = new System.Drawing.Point(456, 293);
            this.card.Name = "card";
            this.card.Size = new System.Drawing.Size(72, 11);
            this.card.TabIndex = 1;
            this.card.TabStop = false;
            // 
            // canvas
            // 
            this.canvas.Image = global::Signals_Basic.PlatformAnnounce.PunchCards.PCResources.full_panel;
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(562, 318);
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            // 
            // toolTip
            // 
            this.toolTip.Popup += new System.Windows.Forms.PopupEventHandler(this.toolTip_Popup);
            // 
            // PunchCardPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ReadButton);
            this.Controls.Add(this.card);
            this.Controls.Add(this.canvas);
            this.Name = "PunchCardPanel";
            this.Size = new System.Drawing.Size(562, 318);
            ((System.ComponentModel.ISupportInitialize)(this.ReadButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.card)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
