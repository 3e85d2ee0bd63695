/*
 * Draws a platform-announcement panel onto the image of the canvas picture box and keeps it in
 * step with a PlatformAnnounceSystem. Assigning AnnounceSystem builds the hidden button panel and
 * keypad sub-controls and the digit location table, hooks the system's events, and paints the
 * track numbers, labels, time and destination. Each digit is drawn by copying its rectangle back
 * from the clean FULL_PANEL bitmap, copying a glyph over it and invalidating only that area.
 * Keypad presses are buffered as up to six digits, echoed on the nixie display, and then parsed
 * into destination, hour and minute for the system. Unload detaches the handlers that the setter
 * attached and disposes the two bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Text;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.Gameplay.PunchCards;
using RenviRen.Simulation;

namespace Signals_Basic.PlatformAnnounce.PunchCards {
    public partial class PunchCardPanel : UserControl {

       /// <summary>
       /// Both stay null until a non-null AnnounceSystem is assigned, which is why the mouse
       /// handlers check them for null.
       /// </summary>
       PCKeypad KeyPad;
        PCButtons Buttons;

             /// <summary>
             /// Unchanged background, used to erase a digit's area on the canvas image before a new
             /// glyph is copied over it.
             /// </summary>
             private Bitmap FULL_PANEL = new Bitmap(PCResources.full_panel);
        /// <summary>
        /// Replaced in the constructor by a 24-bit copy of the numbers resource. Glyphs sit side by
        /// side, each NUMBER_SIZE wide, so digit d starts at x = d * 14.
        /// </summary>
        private Bitmap NUMBERS = new Bitmap(PCResources.numbers_);
        /// <summary>
        /// Canvas area where a mouse press opens the keypad and hovering shows the hand cursor.
        /// </summary>
        private Rectangle keyPadHoverRect = new Rectangle(367, 187, 83, 60);        

        /// <summary>
        /// Keyed by index * 10 + subindex, both 1-based (11 to 63), giving the tens point first and
        /// the units point second.
        /// </summary>
        private Dictionary<int, Point[]> numberLocations;

        private Size NUMBER_SIZE = new Size(14, 22); // Number dimensions
        private Size NIXIE_SIZE = new Size(16, 22);  // Nixie number dimensions
        /// <summary>
        /// Trapezoid built in InitButtonPanel; a press inside it shows the button panel.
        /// </summary>
        private Region buttonPanelRegion;

        /// <summary>
        /// Raised at the end of ClearKeyPadData when a handler is attached.
        /// </summary>
        public event Refocus refocus;

        private RenviRen.GamePlay.AnnounceSystems.PlatformAnnounceSystem system;
        internal Sim simulation;

        /// <summary>
        /// Keypad digits in the order typed, at most six.
        /// </summary>
        private Queue<int> keyData = new Queue<int>();

        /// <summary>
        /// The setter's order matters: InitDrawingLocations must run before InitNumbers, because
        /// DrawNumber looks up numberLocations. Assigning null only stores it and leaves existing
        /// sub-controls and handlers in place.
        /// </summary>
        public PlatformAnnounceSystem AnnounceSystem {
            get {
                return system;
            }
            set {
                system = value;
                if (system != null) {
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
        public PunchCardPanel() {
            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();
            card.Visible = false;

            // Convert bitmaps to a 24-bit format to make Graphics drawing classes work with them more efficiently (at the cost of memory)            
            Bitmap b = PCResources.numbers;
            // 24 bpp has no alpha channel, so the glyph sheet is flattened onto an opaque bitmap;
            // the source b is only needed for this copy.
            NUMBERS = new Bitmap(b.Width, b.Height, PixelFormat.Format24bppRgb); //Regenerate using the desired PixelFormat type
            using (Graphics g = Graphics.FromImage(NUMBERS))
                g.DrawImage(b, new System.Drawing.Point(0,0)); //draw the bitmap onto the one which is desired
            b.Dispose();  //destroy the old one
        }

        private void ConnectEvents() {
            system.cardInserted += new CardInserted(system_cardInserted);
            system.cardRemoved += new CardRemoved(system_cardRemoved);
            system.readButtonChanged += new ReadButtonChanged(system_readButtonChanged);
            system.timeChanged += new TimeChanged(system_timeChanged);
            system.destinationChanged += new DestinationChanged(system_destinationChanged);
            system.numberChanged += new NumberChanged(system_numberChanged);
        }

        /// <summary>
        /// The event gives 0-based indices; adding 1 gives the 1-based form DrawNumber uses for its
        /// location key.
        /// </summary>
        private void system_numberChanged(int index, int subIndex) {
            DrawNumber(AnnounceSystem.Tracks[index, subIndex].CurrentPlatformCode, index + 1, subIndex + 1);
        }

        private void system_destinationChanged() {
            DrawDestination(system.Destination);
        }

        private void system_timeChanged() {
            DrawTime(system.Time);
        }



        #region Events

        /// <summary>
        /// Removes the handlers added in ConnectEvents and disposes the bitmaps. Drawing methods
        /// use FULL_PANEL and NUMBERS, so they must not run after this.
        /// </summary>
        public void Unload() {
            system.cardInserted -= new CardInserted(system_cardInserted);
            system.cardRemoved -= new CardRemoved(system_cardRemoved);
            system.readButtonChanged -= new ReadButtonChanged(system_readButtonChanged);
            system.timeChanged -= new TimeChanged(system_timeChanged);
            system.destinationChanged -= new DestinationChanged(system_destinationChanged);
            system.numberChanged -= new NumberChanged(system_numberChanged);
            KeyPad.Unload();

            FULL_PANEL.Dispose();
            NUMBERS.Dispose();

        }

        private void system_cardRemoved() {
            DrawCard(false);
        }

        private void system_cardInserted() {
            DrawCard(true);
        }

        /// <summary>
        /// The ReadButton tooltip shows the card as "train - track (Nr sorting number)".
        /// </summary>
        public void InsertCard(PunchCard card) {
            system.CurrentCard = card;
            toolTip.SetToolTip(ReadButton, string.Format("{0} - {1} (Nr {2})", card.TrainNumber, card.Track, card.SortingNumber));
        }

        /// <summary>
        /// Returns the card that was set, or null if none, and clears the tooltip.
        /// </summary>
        public PunchCard RemoveCard() {
            PunchCard other = system.CurrentCard;
            system.CurrentCard = null;
            toolTip.SetToolTip(ReadButton, "");
            return other;
        }

        /// <summary>
        /// Corners (77,181), (280,181), (280,230) and (38,230) make a trapezoid with a slanted left
        /// edge. The button panel starts hidden, opens on a press inside it and hides when the
        /// mouse leaves its own canvas.
        /// </summary>
        private void InitButtonPanel() {
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            path.StartFigure();
            path.AddLine(77, 181, 280, 181);
            path.AddLine(280, 181, 280, 230);
            path.AddLine(280, 230, 38, 230);
            path.AddLine(38, 230, 77, 181);
            path.CloseFigure();
            buttonPanelRegion = new Region(path);

            Buttons = new PCButtons();
            Buttons.AnnounceSystem = this.AnnounceSystem;
            Buttons.Parent = canvas;
            Buttons.Location = new Point(17, 104);
            Buttons.Visible = false;
            Buttons.canvas.MouseLeave += new EventHandler(buttonCanvas_MouseLeave);
            Buttons.onButtonPressed += new ButtonPressed(Buttons_onButtonPressed);
        }

        private void Buttons_onButtonPressed(string button) {
            system.Command(button);
        }

        /// <summary>
        /// The keypad's MouseLeave is routed to canvas_MouseLeave, so leaving it hides it, resets
        /// it and drops any half-typed digits.
        /// </summary>
        private void InitKeyPad() {
            KeyPad = new PCKeypad(AnnounceSystem.simulation);
            KeyPad.Visible = false;
            KeyPad.Parent = canvas;
            KeyPad.Location = new Point(393, 80);
            KeyPad.onKeyPadPress +=new KeyPadPress(KeyPad_onKeyPadPress);
            KeyPad.canvas.MouseLeave += new EventHandler(canvas_MouseLeave);            
        }

        /// <summary>
        /// Walks 6 groups of 3 tracks and draws only those that are defined and have a track
        /// object.
        /// </summary>
        private void InitNumbers() {
            for (int index = 0; index < 6; index++)
                for (int subindex = 0; subindex < 3; subindex++)
                    if (AnnounceSystem.Definitions[index, subindex] && AnnounceSystem.Tracks[index, subindex] != null) {
                        DrawNumber(AnnounceSystem.Tracks[index, subindex].CurrentPlatformCode, index + 1, subindex + 1);
                    }
        }

        /// <summary>
        /// Labels are drawn into the canvas image itself, and digit redraws only restore the digit
        /// rectangles, so the labels persist.
        /// </summary>
        private void InitLabels() {
            using (Graphics g = Graphics.FromImage(canvas.Image))
            {
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                using (Font f = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular))
                {
                    for (int index = 0; index < 6; index++)
                        for (int subindex = 0; subindex < 3; subindex++)
                            if (AnnounceSystem.Definitions[index, subindex])
                                DrawLabel(index, subindex, g, f);
                }
            }

        }
        
        /// <summary>
        /// Groups 1 to 3 sit on the row at y 23 and groups 4 to 6 on the row at y 86; each units
        /// digit is about 21 pixels right of its tens digit.
        /// </summary>
        private void InitDrawingLocations() {
            numberLocations = new Dictionary<int, Point[]>();
            numberLocations.Add(11, Points(78,  23,  99,  23));
            numberLocations.Add(12, Points(124, 23, 145,  23));
            numberLocations.Add(13, Points(170, 23, 191,  23));
            numberLocations.Add(21, Points(216, 23, 237,  23));
            numberLocations.Add(22, Points(262, 23, 283,  23));
            numberLocations.Add(23, Points(309, 23, 329,  23));
            numberLocations.Add(31, Points(354, 23, 376,  23));
            numberLocations.Add(32, Points(401, 23, 422,  23));
            numberLocations.Add(33, Points(447, 23, 467,  23));
            
            numberLocations.Add(41, Points(76 , 86,  97,  86));
            numberLocations.Add(42, Points(122, 86, 143,  86));
            numberLocations.Add(43, Points(168, 86, 189,  86));
            numberLocations.Add(51, Points(215, 86, 235,  86));
            numberLocations.Add(52, Points(261, 86, 281,  86));
            numberLocations.Add(53, Points(307, 86, 328,  86));
            numberLocations.Add(61, Points(353, 86, 374,  86));
            numberLocations.Add(62, Points(399, 86, 420,  86));
            numberLocations.Add(63, Points(445, 86, 466,  86));
        }

        /// <summary>
        /// Top row for index 0 to 2, bottom row for 3 to 5. Example: index 1, subIndex 2 gives x =
        /// 82 + 143 + 90 = 315, y = 53, text "2.3".
        /// </summary>
        private static void DrawLabel(int index, int subIndex, Graphics g, Font f) {
            int x = 0;
            int y = 0;

            if (index < 3) {
                y = 53;
                x = 82;
                if (index == 0) x += subIndex * 47;
                else if (index == 1) x += 143 + subIndex * 45;
                else x += 282 + subIndex * 45;
            }
            else {
                y = 118;
                x = 82;
                if (index == 3) x += subIndex * 47;
                else if (index == 4) x += 143 + subIndex * 45;
                else x += 282 + subIndex * 45;
            }
            g.DrawString((index + 1) + "." + (subIndex + 1), f, Brushes.Black, new Point(x, y));           
        }


        /// <summary>
        /// Negative values show as 00, and 50 also shows as 00. Example: 27 draws tens glyph 2 and
        /// units glyph 7 at the points for key index * 10 + subindex. Only the union of the two
        /// digit rectangles is invalidated.
        /// </summary>
        public void DrawNumber(int number, int index, int subindex) {
            if (number < 0) number = 0;
            if (number == 50) number = 0;
            Rectangle r = DrawIndividualNumber(Tens(number), DrawingLocationTens(index, subindex));
            r = Rectangle.Union(r, DrawIndividualNumber(Units(number), DrawingLocationUnits(index, subindex)));
            canvas.Invalidate(r);
        }

        private Point DrawingLocationTens(int index, int subindex) {
            return numberLocations[(index) * 10 + subindex][0];
        }

        private Point DrawingLocationUnits(int index, int subindex) {
            return numberLocations[(index) * 10 + subindex][1];
        }

        /// <summary>
        /// Uses the same two nixie positions as the first two keypad digits. 50 is drawn as "50"
        /// here, with no mapping to 00.
        /// </summary>
        public void DrawDestination(int number) {
            Rectangle r = DrawIndividualNixieNumber(Tens(number), new Point(196,147));
            r = Rectangle.Union(DrawIndividualNixieNumber(Units(number), new Point(216,147)),r);
            canvas.Invalidate(r);
        }

        /// <summary>
        /// Hour at x 295/316 and minute at x 354/376. Example: 09:45 draws 0, 9, 4, 5.
        /// </summary>
        public void DrawTime(DateTime time) {
            Rectangle r = DrawIndividualNixieNumber(Tens(time.Hour), new Point(295, 147));
            r = Rectangle.Union(DrawIndividualNixieNumber(Units(time.Hour), new Point(316, 147)), r);
            r = Rectangle.Union(DrawIndividualNixieNumber(Tens(time.Minute), new Point(354, 147)), r);
            r = Rectangle.Union(DrawIndividualNixieNumber(Units(time.Minute), new Point(376, 147)), r);
            canvas.Invalidate(r);
        }

        public void DrawReadButton(bool buttonIlluminated) {
            if (buttonIlluminated) ReadButton.Image = PCResources.start_lit;
            else ReadButton.Image = PCResources.start;
        }

        public void DrawCard(bool cardInserted) {
            card.Visible = cardInserted;
        }

        
        /// <summary>
        /// Restores the background first so the previous glyph does not show through. Example:
        /// value 7 copies source x 98, a 14 by 22 cell. Returns the rectangle so callers can
        /// invalidate it.
        /// </summary>
        private Rectangle DrawIndividualNumber(int value, Point p) {
            Rectangle r = new Rectangle(p, NUMBER_SIZE);
            Compositing.Operations.StraightCopy(FULL_PANEL, r, (Bitmap)canvas.Image, r);
            Compositing.Operations.StraightCopy(NUMBERS, new Rectangle(new Point(value * NUMBER_SIZE.Width, 0), NUMBER_SIZE), (Bitmap)(canvas.Image), r);
            return r;
        }

        /// <summary>
        /// Loads the glyph resource named "n" plus the digit on each call and disposes it after
        /// copying, so value must name an existing resource, 0 to 9.
        /// </summary>
        private Rectangle DrawIndividualNixieNumber(int value, Point p) {
            Rectangle r = new Rectangle(p, NIXIE_SIZE);            
            Compositing.Operations.StraightCopy(FULL_PANEL, new Rectangle(p, NIXIE_SIZE), (Bitmap)canvas.Image, r);            
            Bitmap nixie = (Bitmap)PCResources.ResourceManager.GetObject("n" + value);            
            Compositing.Operations.StraightCopy(nixie, new Rectangle(new Point(0, 0), NIXIE_SIZE), (Bitmap)canvas.Image, r);
            nixie.Dispose();
            return r;
        }

        #endregion
        
        #region Static Utilities
        private static int Units(int number) {
            return number % 10;
        }
        private static int Tens(int number) {
            return number / 10;
        }

        private static Point[] Points(int x1, int y1, int x2, int y2) {
            return new Point[] { new Point(x1, y1), new Point(x2, y2) };
        }
        #endregion

        #region Key Pad Events
        /// <summary>
        /// A non-negative press is added when fewer than six digits are held, and the display is
        /// then redrawn. A negative press rebuilds the queue without its newest digit. Example:
        /// [1,2,3] becomes [1,2]; an empty queue stays empty.
        /// </summary>
        void KeyPad_onKeyPadPress(int button) {
            if (button >= 0 && keyData.Count < 6) {
                keyData.Enqueue(button);

                // -1 marks unfilled positions; CopyTo fills from the front in typed order, so only
                // typed positions are drawn.
                int[] buttons = new int[] {-1, -1, -1, -1, -1, -1};
                keyData.CopyTo(buttons, 0);

                if (buttons[0] >= 0) DrawIndividualNixieNumber(buttons[0], new Point(196, 147));
                if (buttons[1] >= 0) DrawIndividualNixieNumber(buttons[1], new Point(216, 147));
                if (buttons[2] >= 0) DrawIndividualNixieNumber(buttons[2], new Point(295, 147));
                if (buttons[3] >= 0) DrawIndividualNixieNumber(buttons[3], new Point(316, 147));
                if (buttons[4] >= 0) DrawIndividualNixieNumber(buttons[4], new Point(354, 147));
                if (buttons[5] >= 0) DrawIndividualNixieNumber(buttons[5], new Point(376, 147));
                canvas.Invalidate();
                // Six digits are read as destination, hour and minute. Example: 0,7,1,4,3,5 gives
                // destination 7 at 14:35. The queue is emptied whether or not the values pass the
                // range checks.
                if (keyData.Count >= 6) {
                    int time = keyData.Dequeue() * 10 + keyData.Dequeue();
                    int hour = keyData.Dequeue() * 10 + keyData.Dequeue();
                    int minute = keyData.Dequeue() * 10 + keyData.Dequeue();
                    bool correct = true;
                    if (time > 99 || time < 0) correct = false;
                    if (hour > 23 || hour < 0) correct = false;
                    if (minute > 59 || minute < 0) correct = false;
                    if (correct) {
                        AnnounceSystem.Time = new DateTime(1, 1, 1, hour, minute, 0);
                        // Destination 00 is stored as 50, matching DrawNumber's display of 50 as
                        // 00.
                        if (time == 0) time = 50;
                        AnnounceSystem.Destination = time;
                        AnnounceSystem.ReadKeyPad();                                                        
                    }
                }
            }
            else {
                Queue<int> newQueue = new Queue<int>();
                int count = keyData.Count;
                while (newQueue.Count < count - 1) newQueue.Enqueue(keyData.Dequeue());                
                keyData = newQueue;
            }
        }

        

        /// <summary>
        /// Redraws time and destination from the system, overwriting any echoed keypad digits.
        /// </summary>
        internal void ClearKeyPadData() {
            keyData.Clear();
            DrawTime(AnnounceSystem.Time);
            DrawDestination(AnnounceSystem.Destination);
            if (refocus != null) refocus();
        }

        #endregion

        #region UI
        private void canvas_MouseLeave(object sender, EventArgs e) {
            KeyPad.Visible = false;
            KeyPad.Clear();
            ClearKeyPadData();
        }
        private void buttonCanvas_MouseLeave(object sender, EventArgs e) {
            Buttons.Visible = false;
        }

        /// <summary>
        /// Hidden panels open only on a press inside their hot areas; the null checks cover presses
        /// before AnnounceSystem is assigned.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseEventArgs e) {
            if (KeyPad != null && keyPadHoverRect.Contains(e.Location)) KeyPad.Visible = true;
            if (Buttons != null && buttonPanelRegion != null && buttonPanelRegion.IsVisible(e.Location)) Buttons.Visible = true;
        }

        /// <summary>
        /// Sets ReadingButton only when it is not already set and a card is inserted. The button
        /// image changes only through system_readButtonChanged.
        /// </summary>
        private void ReadButton_Click(object sender, EventArgs e) {
            if (!AnnounceSystem.ReadingButton && AnnounceSystem.CardInserted)
                AnnounceSystem.ReadingButton = true;                
        }

        private void system_readButtonChanged() {
            DrawReadButton(AnnounceSystem.ReadingButton);
        }

        internal void CheckButtonIllumination() {
            Buttons.CheckIllumination();
        }

        #region TOOLTIP
        /// <summary>
        /// Shows the hand cursor only over a hot area whose panel is still hidden; otherwise the
        /// default cursor is restored.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e) {
            if (KeyPad != null && keyPadHoverRect.Contains(e.Location) && !KeyPad.Visible) {
                this.Cursor = Cursors.Hand;
                return;
            }
            if (Buttons != null && buttonPanelRegion != null && buttonPanelRegion.IsVisible(e.Location) && !Buttons.Visible) {
                this.Cursor = Cursors.Hand;
                return;
            }
            this.Cursor = Cursors.Default;
        }

        private void toolTip_Popup(object sender, PopupEventArgs e) {
        }
        #endregion
        #endregion        
    }
}
