/*
 * Renders a ten-digit keypad onto the canvas picture box. Mouse presses over its key areas, and
 * digit or Backspace keys typed into an off-screen text box, become onKeyPadPress notifications
 * carrying the digit, or -1 for Backspace. buttonStates records which keys are drawn pressed; the
 * press and release paths set or clear it and then call DrawButton, which repaints just that key's
 * region. drawRects and hitpoints are both keyed on the digit, so the four Init methods in the
 * constructor must run before any input arrives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Simulation;

namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    public partial class PCKeypad : UserControl
    {
        #region Fields
        /// <summary>
        /// Size of each key's redraw region and of the area copied from a pressed-key image.
        /// </summary>
        Size BUTTON_DRAW_SZ = new Size(70, 70);
        /// <summary>
        /// Unpressed keypad picture, used to restore a key's region before any pressed overlay is
        /// drawn.
        /// </summary>
        Bitmap BASE = new Bitmap(PCResources.keypadbase);
        /// <summary>
        /// Maps a digit to its redraw region; the same rectangle is the source in BASE and the
        /// destination on the canvas, and some regions start at negative coordinates so they reach
        /// the edge.
        /// </summary>
        Dictionary<int, Rectangle> drawRects;
        /// <summary>
        /// Clickable areas, 45 by 36 each and laid out with gaps so no two overlap, which means a
        /// point maps to at most one digit.
        /// </summary>
        Dictionary<Rectangle, int> hitpoints;
        List<Image> buttonImages;
        /// <summary>
        /// Indexed by digit; true while that key is drawn pressed.
        /// </summary>
        bool[] buttonStates;
        #endregion
        #region Events
        KeyPadPress buttonPressHandler;
        public event KeyPadPress onKeyPadPress
        {
            add { lock (this) { buttonPressHandler += value; } }
            remove { lock (this) { buttonPressHandler -= value; } }
        }
        #endregion
        Sim simulation;
        public PCKeypad(Sim simulation)
        {
            this.simulation = simulation;
            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();
            // Moved off-screen so the box can still hold focus and receive keystrokes while
            // staying out of sight.
            numberEntry.Location = new Point(-500, -500);
            InitButtonImages();
            InitDrawRects();
            InitHitPoints();
            InitButtonStates();
        }
        /// <summary>
        /// Disposes the ten key bitmaps and BASE; DrawButton reads them, so no key may be drawn
        /// afterwards.
        /// </summary>
        public void Unload()
        {
            foreach (Bitmap b in buttonImages)
            {
                b.Dispose();
            }
            BASE.Dispose();
        }

        #region Initialization Methods
        private void InitButtonImages()
        {
            buttonImages = new List<Image>();
            buttonImages.Add(new Bitmap(PCResources.kp0));
            buttonImages.Add(new Bitmap(PCResources.kp1));
            buttonImages.Add(new Bitmap(PCResources.kp2));
            buttonImages.Add(new Bitmap(PCResources.kp3));
            buttonImages.Add(new Bitmap(PCResources.kp4));
            buttonImages.Add(new Bitmap(PCResources.kp5));
            buttonImages.Add(new Bitmap(PCResources.kp6));
            buttonImages.Add(new Bitmap(PCResources.kp7));
            buttonImages.Add(new Bitmap(PCResources.kp8));
            buttonImages.Add(new Bitmap(PCResources.kp9));
        }
        private void InitDrawRects()
        {
            drawRects = new Dictionary<int, Rectangle>();
            drawRects.Add(0, new Rectangle(new Point(49, 114), BUTTON_DRAW_SZ));
            drawRects.Add(1, new Rectangle(new Point(-1, 83), BUTTON_DRAW_SZ));
            drawRects.Add(2, new Rectangle(new Point(47, 80), BUTTON_DRAW_SZ));
            drawRects.Add(3, new Rectangle(new Point(98, 82), BUTTON_DRAW_SZ));
            drawRects.Add(4, new Rectangle(new Point(-1, 38), BUTTON_DRAW_SZ));
            drawRects.Add(5, new Rectangle(new Point(47, 41), BUTTON_DRAW_SZ));
            drawRects.Add(6, new Rectangle(new Point(99, 42), BUTTON_DRAW_SZ));
            drawRects.Add(7, new Rectangle(new Point(0, -4), BUTTON_DRAW_SZ));
            drawRects.Add(8, new Rectangle(new Point(49, -7), BUTTON_DRAW_SZ));
            drawRects.Add(9, new Rectangle(new Point(98, -7), BUTTON_DRAW_SZ));
        }
        private void InitButtonStates()
        {
            buttonStates = new bool[10];
        }
        private void InitHitPoints()
        {
            Size sz = new Size(45, 36);
            hitpoints = new Dictionary<Rectangle, int>();
            hitpoints.Add(new Rectangle(new Point(59, 139), sz), 0);
            hitpoints.Add(new Rectangle(new Point(8, 97), sz), 1);
            hitpoints.Add(new Rectangle(new Point(59, 97), sz), 2);
            hitpoints.Add(new Rectangle(new Point(110, 97), sz), 3);
            hitpoints.Add(new Rectangle(new Point(8, 55), sz), 4);
            hitpoints.Add(new Rectangle(new Point(59, 55), sz), 5);
            hitpoints.Add(new Rectangle(new Point(110, 55), sz), 6);
            hitpoints.Add(new Rectangle(new Point(8, 8), sz), 7);
            hitpoints.Add(new Rectangle(new Point(59, 8), sz), 8);
            hitpoints.Add(new Rectangle(new Point(110, 8), sz), 9);
        }
        #endregion
        /// <summary>
        /// Paints into canvas.Image itself rather than onto the screen, so the pressed look
        /// persists. For digit 5 it copies BASE's (47,41,70,70) region back, overlays the pressed
        /// image's top-left 70 by 70 when the key is down, then invalidates only that region.
        /// </summary>
        private void DrawButton(int buttonNumber)
        {
            using (Graphics g = Graphics.FromImage(canvas.Image))
            {
                g.DrawImage(BASE, drawRects[buttonNumber], drawRects[buttonNumber], GraphicsUnit.Pixel);
                if (buttonStates[buttonNumber])
                {
                    g.DrawImage(buttonImages[buttonNumber], drawRects[buttonNumber], new Rectangle(new Point(0, 0), BUTTON_DRAW_SZ), GraphicsUnit.Pixel);
                }
            }
            canvas.Invalidate(drawRects[buttonNumber]);
        }
        /// <summary>
        /// Linear scan of the hit areas. Rectangle.Contains excludes the right and bottom edges, so
        /// (53,20) misses key 7, whose area spans x 8 to 52. Returns false with -1 when nothing
        /// matches.
        /// </summary>
        private bool IsHitPoint(Point coord, out int buttonNumber)
        {
            buttonNumber = -1;
            bool isValidHit = false;
            foreach (KeyValuePair<Rectangle, int> p in hitpoints)
            {
                if (p.Key.Contains(coord))
                {
                    buttonNumber = p.Value;
                    isValidHit = true;
                    break;
                }
            }
            return isValidHit;
        }

        #region Mouse Event handlers
        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            int buttonHit;
            if (IsHitPoint(e.Location, out buttonHit))
            {
                ButtonPress(buttonHit);
            }
        }
        /// <summary>
        /// A negative number (Backspace) skips the drawn state but still raises the event; a digit
        /// is drawn pressed first, then subscribers are notified.
        /// </summary>
        private void ButtonPress(int number)
        {
            if (number >= 0)
            {
                buttonStates[number] = true;
                DrawButton(number);
            }
            if (buttonPressHandler != null)
            {
                buttonPressHandler(number);
            }
        }
        /// <summary>
        /// Releases only the key under the pointer; a key whose press ends outside its area is
        /// instead cleared by canvas_MouseMove.
        /// </summary>
        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            int buttonHit = -1;
            if (IsHitPoint(e.Location, out buttonHit))
            {
                buttonStates[buttonHit] = false;
                DrawButton(buttonHit);
            }
        }
        /// <summary>
        /// Any pointer position outside every hit area releases all pressed keys, so dragging off a
        /// key cancels its drawn press.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            int buttonNumber = -1;
            if (!IsHitPoint(e.Location, out buttonNumber))
            {
                ButtonRelease();
            }
        }

        private void ButtonRelease()
        {
            for (int i = 0; i < 10; i++)
            {
                if (buttonStates[i])
                {
                    buttonStates[i] = false;
                    DrawButton(i);
                }
            }
        }
        #endregion

        /// <summary>
        /// Simulation shortcuts are off while the hidden box has focus and are restored on Leave; a
        /// null simulation skips both.
        /// </summary>
        private void numberEntry_Enter(object sender, EventArgs e)
        {
            if(simulation !=null)
                simulation.DisableShortCuts();
        }

        private void numberEntry_Leave(object sender, EventArgs e)
        {
            if(simulation!= null)
                simulation.EnableShortCuts();
        }

        /// <summary>
        /// Gives the hidden box focus whenever the control becomes visible, so keystrokes reach
        /// numberEntry_KeyDown.
        /// </summary>
        private void canvas_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                numberEntry.Focus();
            }
        }

        /// <summary>
        /// Allows one key at a time. Holding 3 presses key 3 on the first KeyDown; the auto-repeat
        /// KeyDowns find it still pressed and are suppressed, and KeyUp releases it. Digits and
        /// Backspace are left unsuppressed and so also reach the text box, while every other key is
        /// suppressed.
        /// </summary>
        private void numberEntry_KeyDown(object sender, KeyEventArgs e)
        {
            bool isValid = false;
            if (AnyButtonPressed())
            {
                isValid = false;
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.D0: isValid = true; ButtonPress(0); break;
                    case Keys.D1: isValid = true; ButtonPress(1); break;
                    case Keys.D2: isValid = true; ButtonPress(2); break;
                    case Keys.D3: isValid = true; ButtonPress(3); break;
                    case Keys.D4: isValid = true; ButtonPress(4); break;
                    case Keys.D5: isValid = true; ButtonPress(5); break;
                    case Keys.D6: isValid = true; ButtonPress(6); break;
                    case Keys.D7: isValid = true; ButtonPress(7); break;
                    case Keys.D8: isValid = true; ButtonPress(8); break;
                    case Keys.D9: isValid = true; ButtonPress(9); break;
                    case Keys.NumPad0: isValid = true; ButtonPress(0); break;
                    case Keys.NumPad1: isValid = true; ButtonPress(1); break;
                    case Keys.NumPad2: isValid = true; ButtonPress(2); break;
                    case Keys.NumPad3: isValid = true; ButtonPress(3); break;
                    case Keys.NumPad4: isValid = true; ButtonPress(4); break;
                    case Keys.NumPad5: isValid = true; ButtonPress(5); break;
                    case Keys.NumPad6: isValid = true; ButtonPress(6); break;
                    case Keys.NumPad7: isValid = true; ButtonPress(7); break;
                    case Keys.NumPad8: isValid = true; ButtonPress(8); break;
                    case Keys.NumPad9: isValid = true; ButtonPress(9); break;
                    case Keys.Back: isValid = true; ButtonPress(-1); break;
                }
            }
            if (!isValid)
            {
                e.SuppressKeyPress = true;
            }
        }

        private bool AnyButtonPressed()
        {
            for (int i = 0; i < 10; i++)
            {
                if (buttonStates[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears every drawn press, whichever key was released.
        /// </summary>
        private void numberEntry_KeyUp(object sender, KeyEventArgs e)
        {
            ButtonRelease();
        }

        /// <summary>
        /// Empties the hidden box only; drawn key states are untouched.
        /// </summary>
        internal void Clear()
        {
            numberEntry.Clear();
        }
    }
}
