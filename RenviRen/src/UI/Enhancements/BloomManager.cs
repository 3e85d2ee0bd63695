using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Common.Helpers;
using RenviRen.UI.Buttons;

namespace RenviRen.UI.Enhancements
{
    using GamePlay.FreeShunting;
    using Infrastructure;
    using Infrastructure.Bridges;
    using Simulation;
    using Track = RenviRen.Infrastructure.Track;

    /// <summary>
    /// <para>Draws and erases "blooms" on objects. Blooms are colored
    /// ellipses drawn under objects that show their state. Objects with
    /// blooms are tracked in a hit point table which holds the location
    /// of their blooms.</para>
    /// <para>Blooms are often erased each time an object is changed.
    /// Because blooms can cover an area neighboring objects, erasing blooms
    /// can disturb neighboring objects. To enable the draw loop to
    /// efficiently redraw these objects, a bounding rectangle is returned.</para>
    /// <para>Some objects are not managed by the standard HitPointHT, and these
    /// have auxiliary collections of bloomable items. Note that sections are one
    /// kind of aux object, e.g. AuxBloomRects[Section] obtains the blooms of a section.</para>
    /// </summary>
    internal class BloomManager : IDisposable
    {
        #region Fields and properties

        /// <summary>
        /// Bloomable track size on screen.
        /// </summary>
        static private Size TRACK_SIZE = new Size(10, 8);

        /// <summary>
        /// Maps objects with blooms to their dimensions on screen.
        /// These rects are all centred at the screen positions where
        /// each object appears.
        /// </summary>
        static private Dictionary<Type, Size> BloomSizes = new Dictionary<Type, Size>()
        {
            {typeof(Signal), new Size(16, 16) },
            {typeof(Track), TRACK_SIZE},
            {typeof(StopThru), new Size(14, 14) },
            {typeof(PlatformStopButton), new Size(16, 16) },
            { typeof(AnnounceButton), new Size (16, 16) },
            { typeof(SwitchResetButton), new Size (16, 16) },
            { typeof(GLock), new Size (16, 16) },
            { typeof(Bridge), new Size (16, 16) }
        };

        /// <summary>
        /// Similar to BloomSizes, but these bloom sizes
        /// need their centre to be explicitly specified, because
        /// they vary depending on the context in which they are
        /// created. E.g. shared VCVL selector lights are in the top
        /// of a selector, whereas VCVL selectors themselves are at
        /// the bottom.
        /// </summary>
        static private Dictionary<BloomRect.RectType, Size> BloomAuxSizes = new Dictionary<BloomRect.RectType, Size>()
        {
            {BloomRect.RectType.VCVLSignal, new Size(9, 9)},
            {BloomRect.RectType.SectionLeft, new Size(8, 6) },
            {BloomRect.RectType.SectionRight, new Size(8, 6) },
            {BloomRect.RectType.SectionOcc, TRACK_SIZE },
            {BloomRect.RectType.SectionMirror, TRACK_SIZE },
            {BloomRect.RectType.VCVLSwitchOcc, TRACK_SIZE },
            {BloomRect.RectType.SharedNormalLight, TRACK_SIZE },
            {BloomRect.RectType.SharedVCVLSwitchLight, new Size(8, 6)},
            {BloomRect.RectType.TrackMirrors, TRACK_SIZE }
        };

        // private fields
        
        private Sim simulation;
        /// <summary>
        /// Reference to the app's general hit-point table
        /// which holds the screen rectangles of the scene objects.
        /// </summary>
        private HitPointHT standardRects;
        private HitPointHT bloomRects;
        private Dictionary<object, List<BloomRect>> auxBloomRects;
        private bool isDisposed = false;
        private Dictionary<string, BloomText> bloomTextBoxes;
        private Bitmap foreground;
        private Bitmap background;
        /// <summary>
        /// Gets or sets the flags which specify which object types
        /// should be allowed to receive blooms.
        /// </summary>
        public BloomDrawFlags DrawFlags { get; set; }
        /// <summary>
        /// Indexer to test one flag of the DrawFlags property.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>True if the flag's bit is set in this.DrawFlags,
        /// false otherwise</returns>
        public bool this[BloomDrawFlags index]
        {
            // True only when every bit of index is set, so a combined flag asks for all of its
            // parts. An index of zero is always true.
            get { return ((this.DrawFlags & index) == index); }
        }
        /// <summary>
        /// Maps objects with blooms to their screen rectangles.
        /// </summary>
        public HitPointHT BloomRects
        {
            get
            {
                // Created on first use, so BloomRects never returns null.
                if (this.bloomRects == null)
                    this.bloomRects = new HitPointHT();
                return this.bloomRects;
            }
        }
        /// <summary>
        /// Maps objects with blooms which are not tracked
        /// in the general hit point table to screen rectangles. E.g.
        /// Section objects have three sub-objects for which blooms occur
        /// individually: left point, right point and occupation rectangle.
        /// Similarly, VCVLSignals and Switches have two coloured lights
        /// which require individual tracking, and each section has a 
        /// shared VCVL signal, Switch and mirror sets, which also have
        /// blooms.
        /// </summary>
        private Dictionary<object, List<BloomRect>> AuxBloomRects
        {
            get
            {
                if (this.auxBloomRects == null)
                    this.auxBloomRects = new Dictionary<object, List<BloomRect>>();
                return this.auxBloomRects;
            }
        }
       
        bool enabled = true;

        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Creates a BloomManager.
        /// </summary>
        /// <param name="simulation">Our Sim instance.</param>
        /// <param name="standardRects">Table of the screen rectangles of all our
        /// target objects.</param>
        /// <param name="drawFlags">Flags specifying which object types are allowed
        /// to be blooming.</param>
        public BloomManager(Sim simulation, HitPointHT standardRects, BloomDrawFlags drawFlags)
        {
            // standardRects is shared with the rest of the app; this class only reads it.
            this.standardRects = standardRects;
            this.simulation = simulation;
            this.DrawFlags = drawFlags;
        }

        /// <summary>
        /// Destructor implementation of IDisposable.
        /// </summary>
        ~BloomManager()
        {
            // Passing false keeps the finalizer away from managed objects.
            this.Dispose(false);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Adds an object to be bloomed which will require
        /// additional BloomRects - currently, this is needed
        /// for Sections, VCVLSignals and Switches.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="rects"></param>
        public void AddBlooms(object obj, params BloomRect[] rects)
        {
            // The first registration wins: a later call for the same object is ignored, even with
            // different rects. The array is copied into a new list.
            if (obj != null && !this.AuxBloomRects.ContainsKey(obj))
                this.AuxBloomRects.Add(obj, new List<BloomRect>(rects));
        }

        /// <summary>
        /// Takes an object belonging to the simulation which
        /// is present in the standard HitPointHT, determines
        /// its bloom rect and size, and adds it to the list of
        /// bloomed objects. No action taken if Object is unknown
        /// or the required object cannot receive a bloom for some
        /// reason.
        /// </summary>
        /// <param name="obj"></param>
        public void AddBloom(object obj)
        {
            // Objects missing from the standard table, or of a type without a BloomSizes entry,
            // are ignored.
            if (this.standardRects.Contains(obj) && this.IsBloomable(obj))
            {
                 // The bloom is centred on the object's screen rectangle, with the size listed for
                 // its type. E.g. a Signal at (100, 40, 20, 10) has its centre at (110, 45) and
                 // gets the 16 x 16 bloom (102, 37, 16, 16). Halves of odd sizes round down.
                 Rectangle screenRect = this.standardRects.ObjectRect(obj);
                Point screenPos = new Point
                    (screenRect.Left + (screenRect.Width / 2),
                    screenRect.Top + (screenRect.Height / 2));

                // The lookup uses the exact runtime type, so a subclass of a listed type needs its
                // own entry.
                Size bloomSize = BloomSizes[obj.GetType()];
                Rectangle rect = new Rectangle(screenPos.X - (bloomSize.Width / 2), screenPos.Y - (bloomSize.Height / 2),
                    bloomSize.Width, bloomSize.Height);
                this.BloomRects.Add(rect, obj);
            }
        }

        /// <summary>
        /// Returns true if obj type is a key in Bloom Sizes
        /// and is thus expected to receive a bloom, false
        /// otherwise.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True or false</returns>
        private bool IsBloomable(object obj)
        {
            return obj != null && BloomSizes.ContainsKey(obj.GetType());
        }

        /// <summary>
        /// True if we are in tutorial mode
        /// </summary>
        public bool TutorialMode 
        {
            get
            {
                bool retval = false;
                // False when no scenario is loaded.
                if (this.simulation.Scenario != null && this.simulation.Scenario.IsTutorial)
                    retval = true;
                return retval;
            }
        }
        
        /// <summary>
        /// Redraws the blooms touching an object and returns the bounding
        /// rectangle of the redrawn area.
        /// </summary>
        /// <param name="obj">Target object type, must be a type
        /// handled by this class, except that Object can be a Rectangle
        /// in which case the blooms intersecting the target rectangle
        /// are redrawn; else if null an exception will be thrown</param>
        /// <param name="frontBuffer">The forground bloom bitmap</param>
        /// <param name="backBuffer">Steady background scene bitmap</param>
        public Rectangle Draw(
            object obj,
            Bitmap frontBuffer,
            Bitmap backBuffer)
        {
            // Stays empty when obj is in no table and no text box is shown.
            Rectangle screenRect = Rectangle.Empty;
            // Null cannot be looked up in the tables, so it is rejected before any branch.
            if (obj == null)
                throw new Exception("Cannot compute bloom collision with a null object!");
            if (!(obj is Rectangle) && this.BloomRects.Contains(obj))
            {
                List<object> intersectedRects = null;
                if (this.BloomRects.Intersections(obj, ref intersectedRects))
                {
                    // ToArray takes a snapshot because the loop appends to intersectedRects.
                    // Blooms overlapping the first set are added once each, so neighbours two
                    // steps away are also repainted, and no bloom is erased or drawn twice.
                    foreach (object rect in intersectedRects.ToArray())
                    {
                        List<object> aux = null;
                        if (this.BloomRects.Intersections(rect, ref aux))
                        {
                            foreach (object more in aux)
                            {
                                if (!intersectedRects.Contains(more))
                                    intersectedRects.Add(more);
                            }
                        }
                    }

                    // The returned area starts as obj's own bloom and grows with every redrawn
                    // bloom. Bloom returns the same rectangle that Erase restored, so the result
                    // covers all changed pixels.
                    screenRect = this.BloomRects.ObjectRect(obj);
                    using (Graphics g = Graphics.FromImage(frontBuffer))
                    {
                        // Every overlapping bloom is erased before any is redrawn. If erasing and
                        // drawing alternated, a later erase could cut into a bloom that was
                        // already drawn.
                        foreach (object hit in intersectedRects)
                            this.Erase(hit, frontBuffer, backBuffer);

                        foreach (object hit in intersectedRects)
                        {
                            screenRect = BoundingBox.Bounds(
                                this.Bloom(hit, g),
                                screenRect);
                        }
                    }
                }
            }
            else if (obj is Rectangle || this.standardRects.Contains(obj))
            {
                // Here obj has no bloom of its own, or is a plain area. The blooms under its
                // standard rectangle are redrawn instead, with the same two-step neighbour search.
                Rectangle target;
                if (obj is Rectangle)
                    target = (Rectangle) obj;
                else
                    target = standardRects.ObjectRect(obj);
                List<object> intersections = null;
                if (this.BloomRects.RectIntersections (target, ref intersections))
                {
                    foreach (object rect in intersections.ToArray())
                    {
                        List<object> aux = null;
                        if (this.BloomRects.Intersections(rect, ref aux))
                        {
                            foreach (object more in aux)
                            {
                                if (!intersections.Contains(more))
                                    intersections.Add(more);
                            }
                        }
                    }
                    
                }
                using (Graphics g = Graphics.FromImage(frontBuffer))
                {
                    foreach (object hit in intersections)
                        this.Erase(hit, frontBuffer, backBuffer);

                    if (intersections.Count > 0)
                        screenRect = this.standardRects.ObjectRect(intersections[0]);
                    foreach (object hit in intersections)
                    {
                        screenRect = BoundingBox.Bounds(
                            this.Bloom(hit, g),
                            screenRect);
                    }
                }
            }
            else if (this.AuxBloomRects.ContainsKey(obj))
            {
                // Aux objects are not in BloomRects. Only their own BloomRects are erased and
                // redrawn; other objects' blooms are not searched.
                using (Graphics g2 = Graphics.FromImage(frontBuffer))
                {
                    // screenRect needs to cover erased areas too to compare properly
                    
                    foreach (BloomRect rect in this.AuxBloomRects[obj])
                        this.EraseAux(obj, rect, frontBuffer, backBuffer);

                    // Seeding with the first rect, rounded as EraseAux rounds it, makes the result
                    // include the erased areas.
                    if (this.AuxBloomRects[obj].Count > 0)
                        screenRect = Rectangle.Ceiling(this.AuxBloomRects[obj][0].Rect);
                    foreach (BloomRect rect in this.AuxBloomRects[obj])
                    {
                        screenRect = BoundingBox.Bounds(
                            this.BloomAux(obj, rect, g2),
                            screenRect);
                    }
                }
            }
            
            // Erasing blooms restores background pixels, which can cut into callouts drawn on top.
            // All text boxes are therefore redrawn last and their area is merged in. A zero-size
            // screenRect means nothing else changed, so the text area is returned alone.
            if (BloomTextBoxes.Count > 0)
            {
                Rectangle textBoxesRect = RefreshAllText();
                if (screenRect.Width == 0 || screenRect.Height == 0) 
                    screenRect = textBoxesRect;
                else
                    screenRect = BoundingBox.Bounds(textBoxesRect, screenRect);
            }
            return screenRect;
        }

        /// <summary>
        /// Gets the colour of the bloom of obj, draws it with g if the object's
        /// state requires one, and returns the bloom rectangle of obj.
        /// </summary>
        private Rectangle Bloom(object obj, Graphics g)
        {
            // The bloom rectangle is returned even when nothing is drawn, because Draw has already
            // erased that area and the caller must repaint it.
            Rectangle screenRect = this.BloomRects.ObjectRect(obj);
            bool drawBloom = false;
            Color color = Color.Transparent;

            // Alpha 128 makes the colours half transparent so the scene shows through; the reset
            // button uses a slightly stronger 150.
            if (obj is Track)
            {
                Track track = (Track)obj;
                if (track.Occupied)
                {
                    if (track.OrangeOccLight)
                        color = Color.FromArgb(128, Color.Orange);
                    else
                        color = Color.FromArgb(128, Color.Yellow);
                    drawBloom = true;
                }
            }
            else if (obj is Signal)
            {
                Signal signal = (Signal)obj;
                // Signals flagged IsVCVL get no bloom from this method.
                if (!signal.IsVCVL)
                {
                    // Activated takes precedence over proceed.
                    if (signal.IsActivated)
                    {
                        color = Color.FromArgb(128, Color.LightSalmon);
                        drawBloom = true;
                    }
                    else if (signal.IsProceed)
                    {
                        // Either signal not yet turned down, flop or flip
                        if (signal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
                        {
                            // A turned-down proceed aspect is coloured only while flop is set, so
                            // its glow blinks as flop alternates between redraws.
                            if (this.simulation.flop)
                            {
                                color = Color.FromArgb(128, Color.Gold);
                                drawBloom = true;
                            }
                        }
                        else
                        {
                            color = Color.FromArgb(128, Color.Gold);
                            drawBloom = true;
                        }
                    }

                }
            }
            else if (obj is StopThru)
            {
                StopThru button = (StopThru)obj;
                if (button.Lit)
                {
                    color = Color.FromArgb(128, Color.AntiqueWhite);
                    drawBloom = true;
                }
            }
            else if (obj is AnnounceButton)
            {
                AnnounceButton button = (AnnounceButton)obj;
                if (button.State == AnnounceButton.AnnounceButtonState.Announce
                    || button.State == AnnounceButton.AnnounceButtonState.Lit)
                {
                    color = Color.FromArgb(128, Color.Yellow);
                    drawBloom = true;
                }
            }
            else if (obj is PlatformStopButton)
            {
                PlatformStopButton button = (PlatformStopButton)obj;
                if (button.Lit)
                {
                    color = Color.FromArgb(128, 240, 150, 150);
                    drawBloom = true;
                }
            }
            else if (obj is SwitchResetButton)
            {
                SwitchResetButton button = (SwitchResetButton)obj;
                if (button.Lit)
                {
                    color = Color.FromArgb(150, Color.GreenYellow);
                    drawBloom = true;
                }
            }
            else if (obj is GLock)
            {
                GLock lockObj = (GLock)obj;
                // The state is queried with flop, so it can differ between the two phases; Dark
                // draws nothing.
                GLock.DrawState lockState = lockObj.LogicalStateEnum(this.simulation.flop);
                switch (lockState)
                {
                    case GLock.DrawState.Dark:
                        break;
                    case GLock.DrawState.Red:
                        color = Color.FromArgb(128, Color.LightSalmon);
                        drawBloom = true;
                        break;
                    case GLock.DrawState.Yellow:
                        color = Color.FromArgb(128, Color.LightYellow);
                        drawBloom = true;
                        break;
                }
            }
            else if (obj is Bridge)
            {
                Bridge bridge = (Bridge)obj;
                Bridge.DrawState bridgeState = bridge.LogicalStateEnum(this.simulation.flop);
                switch (bridgeState)
                {
                    case Bridge.DrawState.Dark:
                        break;
                    case Bridge.DrawState.Red:
                        color = Color.FromArgb(128, Color.LightSalmon);
                        drawBloom = true;
                        break;
                    case Bridge.DrawState.Yellow:
                        color = Color.FromArgb(128, Color.LightYellow);
                        drawBloom = true;
                        break;
                }
            }

            // Error protect in case the signal thinks it's position is in some invalid location
            if (screenRect.X < 0 || screenRect.Y < 0)
                drawBloom = false;
            
            if (drawBloom)
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    g.FillEllipse(brush, screenRect);
                }
            }

            return screenRect;
        }

        /// <summary>
        /// Called for objects which are handled as auxiliary
        /// with respect to the scene hit-point tables (eg sections), which
        /// draws a bloom on obj and returns its bounding box.
        /// </summary>
        /// <param name="obj">An object that is maintained in the AuxBloomRects
        /// table.</param>
        /// <param name="g">Graphics object of the bitmap on which to draw.</param>
        /// <param name="rect">BloomRect describing the bloom for which to compute
        /// an extended bounding box</param>
        private Rectangle BloomAux(object obj, BloomRect rect, Graphics g)
        {
            RectangleF screenRect = rect.Rect;
            bool drawBloom = false;
            Color color = Color.Transparent;

            // Some objects have inaccurate coordinates at the start, so we need to be careful.
            if (screenRect.X < 0 || screenRect.Y < 0)
            {
                drawBloom = false;
                screenRect = Rectangle.Empty;
            }
            else
            {
                if (obj is VCVLSignal)
                {
                    VCVLSignal signal = (VCVLSignal)obj;
                    if (rect.Type == BloomRect.RectType.VCVLSignal)
                    {
                        // We'll need to draw the bloom on this signal
                        if (signal.SignalAspect == Signal.VisualAspect.Proceed)
                        {
                            color = Color.FromArgb(128, 255, 205, 31);
                            drawBloom = true;
                        }
                        else if (signal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
                        {
                            // Same blink rule as ordinary signals: a turned-down proceed glows
                            // only while flop is set.
                            if (this.simulation.flop)
                            {
                                color = Color.FromArgb(128, 255, 205, 31);
                                drawBloom = true;
                            }
                        }
                    }
                }
                else if (obj is Switch)
                {
                    Switch sw = (Switch)obj;
                    // Only VCVL switches glow, and only while their linked track is occupied.
                    if (sw.Type == Switch.SwitchType.VCVL && sw.LinkedTrackOccupied)
                    {
                        color = Color.FromArgb(128, Color.Yellow);
                        drawBloom = true;
                    }
                }
                else if (obj is Section)
                {
                    Section section = (Section)obj;
                    if (rect.Type == BloomRect.RectType.SectionLeft)
                    {
                        // The left indicator turns red when the direction is Right, when a full
                        // block check finds an occupied VCVL section heading Left, or whenever
                        // MustHangOnVCVLSelector is set. The right indicator mirrors this.
                        if (section.DirectionFlag == Direction.Right ||
                                (
                                    (section.FullBlockCheck
                                    && section.IsVCVLSection
                                    && section.DirectionFlag == Direction.Left
                                    && section.IsSectionOccupied
                                    )
                                    || section.MustHangOnVCVLSelector
                                )
                            )
                        {
                            // Draw red bloom below left indicator
                            color = Color.FromArgb(128, Color.Red);
                            drawBloom = true;
                        }
                    }
                    else if (rect.Type == BloomRect.RectType.SectionRight)
                    {
                        if (section.DirectionFlag == Direction.Left ||
                                (
                                    (section.FullBlockCheck
                                    && section.IsVCVLSection
                                    && section.DirectionFlag == Direction.Right
                                    && section.IsSectionOccupied)
                                    || section.MustHangOnVCVLSelector
                                )
                            )
                        {
                            // Draw red bloom below right indicator
                            color = Color.FromArgb(128, Color.Red);
                            drawBloom = true;
                        }
                    }
                    else if (rect.Type == BloomRect.RectType.SectionOcc)
                    {
                        if (section.Occupied)
                        {
                            color = Color.FromArgb(128, Color.Yellow);
                            drawBloom = true;
                        }
                    }
                    else if (rect.Type == BloomRect.RectType.SectionMirror)
                    {
                        if (section.Occupied)
                        {
                            color = Color.FromArgb(128, Color.Yellow);
                            drawBloom = true;
                        }
                    }
                }
                // subobjects below
                else if (obj is Track.MirrorSet)
                {
                    // A mirror set follows the occupation of its own track.
                    Track.MirrorSet set = (Track.MirrorSet)obj;
                    if (set.Track.Occupied)
                    {
                        color = Color.FromArgb(128, Color.Yellow);
                        drawBloom = true;
                    }
                }
                else if (obj is SharedLight)
                {
                    SharedLight light = (SharedLight)obj;
                    if (light.Lit)
                    {
                        color = Color.FromArgb(128, Color.Yellow);
                        drawBloom = true;
                    }
                }
            }
            if (drawBloom)
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    g.FillEllipse(brush, screenRect);
                }
            }
            return Rectangle.Ceiling(screenRect);
        }

        /// <summary>
        /// Erases the bloom area of an object by restoring the backbuffer image
        /// with g. Only the bounding rectangle is restored. Returns the
        /// bounding rectangle.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="g"></param>
        /// <param name="backBuffer"></param>
        private Rectangle Erase(object obj, Graphics g, Bitmap backBuffer)
        {
            Rectangle screenRect = this.BloomRects.ObjectRect(obj);
            g.DrawImage(backBuffer, screenRect, screenRect, GraphicsUnit.Pixel);
            return screenRect;
        }

        /// <summary>
        /// Erases the bloom area of an object by writing the backbuffer image,
        /// to frontBuffer. Only the bounding rectangle is restored. Returns the
        /// bounding rectangle.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="frontBuffer"></param>
        private Rectangle Erase(object obj, Bitmap frontBuffer, Bitmap backBuffer)
        {
            // Copies the backBuffer pixels of the bloom rectangle to the same place on
            // frontBuffer, removing whatever bloom was drawn there.
            Rectangle screenRect = this.BloomRects.ObjectRect(obj);
            Compositing.Operations.StraightCopy(backBuffer, screenRect, frontBuffer, screenRect);
            return screenRect;
        }

        /// <summary>
        /// Erases the bloom area of an auxiliary object by restoring the backbuffer image,
        /// to frontBuffer. Only the bounding rectangle is restored. Returns the
        /// bounding rectangle.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="frontBuffer"></param>
        private Rectangle EraseAux(object obj, BloomRect rect, Bitmap frontBuffer, Bitmap backBuffer)
        {
            // Rectangle.Ceiling rounds each field up, e.g. (45.5, 25.5, 9, 9) becomes (46, 26, 9,
            // 9). BloomAux rounds the same way for rects at non-negative positions, so erased and
            // reported areas match.
            Rectangle screenRect = Rectangle.Ceiling(rect.Rect);
            Compositing.Operations.StraightCopy(backBuffer, screenRect, frontBuffer, screenRect);
            return screenRect;
        }

        /// <summary>
        /// Gets bloom size for this type of bloom.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static internal Size Size(BloomRect.RectType type)
        {
            // Types without an entry give Size.Empty.
            if (BloomAuxSizes.ContainsKey(type))
                return BloomAuxSizes[type];
            else
                return System.Drawing.Size.Empty;
        }

        /// <summary>
        /// Removes object from bloom collections.
        /// </summary>
        /// <param name="obj">Object to remove</param>
        internal void Remove(object obj)
        {
            // Only the standard bloom table is touched; entries added through AddBlooms stay.
            if (this.BloomRects.Contains(obj))
                this.BloomRects.Remove(obj);
        }

        /// <summary>
        /// Public IDisposable implementation to dispose
        /// of objects explicitly by users. Users can also
        /// declare objects in using() statement to perform
        /// implicit disposal via try/finally code construct.
        /// </summary>
        public void Dispose()
        {
            // isDisposed makes repeated calls harmless; finalization is suppressed either way.
            if (!isDisposed)
                Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Private version of dispose method, which separates
        /// explicit disposal by a client (disposing = true)
        /// from finalization (disposing = false).
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Text boxes are managed objects. They are disposed only on explicit disposal, because
            // during finalization they may already have been finalized.
            this.isDisposed = true;
            if (disposing)
            {
                foreach (BloomText display in this.BloomTextBoxes.Values)
                {
                    try
                    {
                        display.Dispose();
                    }
                    catch
                    {
                        // Just in case
                    }
                }
            }
        }
        /// <summary>
        /// <para>Draw a bloom around a button to indicate to the user
        /// that a button is clickable. Or near a section to indicate
        /// possible button transfer destinations.</para>
        /// </summary>
        /// <param name="b"></param>
        /// <param name="flop">Are we drawing the a or b view of the scene?</param>
        /// <param name="frontBuffer">Colour layer image where we draw</param>
        /// <param name="backBuffer">Steady background image from which fresh pixels are copied</param>
        /// <returns>Bounding box rectangle of the drawn bloom, or Rectangle.Empty
        /// if the button has no valid location.</returns>
        internal Rectangle HiLit(EndButton b, bool flop, Image frontBuffer, Image backBuffer)
        {
            Rectangle r = Rectangle.Empty;
            // Compute position
            Point blm1 = b.Location;
            // A negative location means the button has no place on screen. Nothing is erased or
            // drawn, text boxes are not refreshed, and Empty is returned.
            if (blm1.X < 0 || blm1.Y < 0)
                return r;

            // Extends the area one pixel up and left while the right and bottom edges stay put.
            // E.g. location (200, 100) with EndButtonSize 12 x 12 gives (199, 99, 13, 13).
            blm1.X -= 1;
            blm1.Y -= 1;
            Size blmnsize1 = simulation.EndButtonSize;
            blmnsize1.Width += 1;
            blmnsize1.Height += 1;
            
            // Erasing and drawing both use this rectangle. Erasing happens only when a highlight
            // kind is set, and there both images are cast to Bitmap, so any other Image type
            // throws.
            Rectangle rect = new Rectangle(blm1, blmnsize1);
            r = rect;
            // Erase the previous highlight
            if (b.HiLight != EndButton.HilightKind.None)
                Compositing.Operations.StraightCopy
                    ((Bitmap)backBuffer, rect, (Bitmap)frontBuffer, rect);
            // Draw new blooms
            if (b.HiLightCount > 0)
            {
                // 1. Blob
                if (flop)
                {
                    // Drawing happens only while flop is set, after the area was erased, so a
                    // highlighted button blinks as flop alternates.
                    using (Graphics g1 = Graphics.FromImage(frontBuffer))
                    {
                        if (b.HiLight == EndButton.HilightKind.Possible)
                        {
                            // Possible destinations get a white disc with a red X inset by one
                            // pixel; valid ones get a violet disc.
                            g1.FillEllipse(Brushes.White, rect);
                            // X
                            using (Pen pen = new Pen(Color.Red))
                            {
                                pen.Width = 2;
                                int voffset = 1;
                                g1.DrawLine(pen, rect.Left + voffset, rect.Top + voffset, rect.Right - voffset, rect.Bottom - voffset);
                                g1.DrawLine(pen, rect.Right - voffset, rect.Top + voffset, rect.Left + voffset, rect.Bottom - voffset);
                            }
                        }
                        else if (b.HiLight == EndButton.HilightKind.Valid)
                            g1.FillEllipse(Brushes.Violet, rect);
                    }
                }
            }

            if (BloomTextBoxes.Count > 0)
            {
                Rectangle textBoxesRect = RefreshAllText();
                if (r.Width == 0 || r.Height == 0) 
                    r = textBoxesRect;
                else
                    r = BoundingBox.Bounds(textBoxesRect, r);
            }

            return r;
        }

        /// <summary>
        /// Gets the table mapping names to BloomText objects.
        /// </summary>
        private Dictionary<string, BloomText> BloomTextBoxes
        {
            get
            {
                if (this.bloomTextBoxes == null)
                    this.bloomTextBoxes = new Dictionary<string, BloomText>();
                return this.bloomTextBoxes;
            }
        }

        /// <summary>
        /// Created a new bloom text with the specified bottom end at the given
        /// Location.
        /// </summary>
        /// <param name="name">Name of the text for collection purposes</param>
        /// <param name="location">Bottom end of text box</param>
        public void CreateTextBox(string name, Point location, Point target)
        {
            // An existing name is left unchanged, keeping its location and target. New boxes start
            // with empty text, and 16 is a pixel size because BloomText builds its font in pixel
            // units.
            if (!BloomTextBoxes.ContainsKey(name))
                BloomTextBoxes.Add(name, 
                    new BloomText("", 
                        location, target,
                        FontFamily.GenericSerif, 
                        FontStyle.Bold, 16.0f));
        }

        /// <summary>
        /// Sets the text in the given named text box
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        /// <returns>Bounding rectangle of drawing operation, or
        /// Rectangle.Empty if there is no foreground layer to write on.</returns>
        public Rectangle SetText(string name, string text)
        {
            Rectangle b = Rectangle.Empty;
            if (BloomTextBoxes.ContainsKey(name))
            {
                BloomTextBoxes[name].Text = text;

                // Nothing is drawn until SetTextBoxTarget has supplied both bitmaps, but the text
                // is still stored.
                if (foreground != null && background != null)
                    b = BloomTextBoxes[name].Draw(foreground, background);
            }
            return b;
        }

        /// <summary>
        /// Redraws every text box on the foreground and returns the union of their areas.
        /// </summary>
        public Rectangle RefreshAllText()
        {
            // (-1, -1, 0, 0) marks "nothing drawn yet": the first box drawn replaces it and later
            // boxes are merged in. With no boxes, no buffers, or when disabled, it is returned
            // unchanged with zero size.
            Rectangle r = new Rectangle(-1, -1, 0, 0);
            if (this.enabled)
            {
                foreach (BloomText t in BloomTextBoxes.Values)
                {
                    if (foreground != null && background != null)
                    {
                        Rectangle n = t.Draw(foreground, background);
                        // Cases where bounding rect does not incorporate this
                        if (r.X == -1 && r.Y == -1)
                        {
                            r = n;
                        }
                        else
                        {
                            r = Common.Helpers.BoundingBox.Bounds(r, n);
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Both bitmaps are kept by reference for later text drawing; this class never disposes
        /// them.
        /// </summary>
        public void SetTextBoxTarget(Bitmap foreground, Bitmap background)
        {
            this.foreground = foreground;
            this.background = background;
        }

        /// <summary>
        /// Erases all the rectangle of the named text.
        /// </summary>
        /// <param name="name"></param>
        public Rectangle ClearText(string name)
        {
            // Unknown names return an empty rectangle; a known box is erased from the foreground,
            // then dropped from the table.
            Rectangle r = new Rectangle();
            if (BloomTextBoxes.ContainsKey(name))
            {
                if (foreground != null && background != null)
                    r = BloomTextBoxes[name].Erase(foreground, background);
                BloomTextBoxes.Remove(name);
            }
            return r;
        }

        #endregion
    }
    #region Types

    /// <summary>
    /// Describes the area within which one bloom is drawn for an object which
    /// requires several blooms, such as a section which has a bloom for its left
    /// rectangle, its right rectangle, occupation rectangle, shared VCVL signal,
    /// shared VCVL selector, switch).
    /// </summary>
    public class BloomRect
    {
        /// <summary>
        /// The area of the bloom
        /// </summary>
        public RectangleF Rect { get; private set; }

        /// <summary>
        /// The possible types of bloom rect for a section object, or other
        /// auxiliary objects.
        /// </summary>
        public enum RectType
        {
            VCVLSignal, SectionRight, SectionLeft, SectionOcc, SectionMirror,
            VCVLSwitchOcc, SharedNormalLight, SharedVCVLSwitchLight, TrackMirrors
        }
        public RectType Type { get; private set; }
        /// <summary>
        /// Creates a bloom rectangle, computing the top left
        /// corner by taking the inputs and subtracting half the size
        /// of the rectangle
        /// </summary>
        /// <param name="type"></param>
        /// <param name="center"></param>
        public BloomRect(RectType type, Point center)
        {
            // Types without a size entry get Size.Empty, giving a zero-size rect at the centre.
            // E.g. SectionLeft (8 x 6) centred at (50, 30) gives (46, 27, 8, 6), and VCVLSignal (9
            // x 9) there gives (45.5, 25.5, 9, 9).
            Size size = BloomManager.Size(type);
            this.Type = type;
            this.Rect = new RectangleF(
                center.X - (size.Width / 2f),
                center.Y - (size.Height / 2f),
                size.Width, size.Height);
        }
    }

    /// <summary>
    /// Framed text callout drawn on the foreground layer, optionally with an arrow to Target. It
    /// remembers the last drawn area so that the next Draw or Erase can restore it from the
    /// background.
    /// </summary>
    public class BloomText : IDisposable
    {
        
        private const int PADDING = 10;

        /// <summary>
        /// Text currently under display. Text not currently under
        /// displayed may also be stored in this object.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Bounding box which was drawn in last draw operation. 
        /// One dimension is -1 if the size has not been measured
        /// (e.g. yet)
        /// </summary>
        public RectangleF Rectangle { get; private set;  }
        /// <summary>
        /// Upper left corner of drawing rectangle
        /// </summary>
        private Point Location { get; set; }
        /// <summary>
        /// Target of drawing rectangle.
        /// </summary>
        public Point Target
        {
            get { return this.target; }
            set 
            {
                this.target = value;
            }
        }
        public Point target = DEFAULTPOINT;
        private Font font;
        bool enabled = true;
        /// <summary>
        /// Most recent bounding rect we drew last time, which needs
        /// to be erased when we redraw next.
        /// </summary>
        Rectangle eraseRect = new Rectangle(DEFAULTPOINT, Size.Empty);
        
        /// <summary>
        /// Point on bounding rectangle of text from which to draw an arrow
        /// to the Target. This is the corner of the rectangle facing the Target.
        /// </summary>
        private Point ArrowOrigin = DEFAULTPOINT;
        public BloomText(string text, Point Location, Point Target, FontFamily fontFamily, FontStyle fontStyle, float fontSize)
        {
            this.Text = text;
            this.Location = Location;
            this.Target = Target;
            // With GraphicsUnit.Pixel, fontSize is a height in pixels regardless of screen DPI.
            this.font = new Font(fontFamily, fontSize, fontStyle, GraphicsUnit.Pixel);
            // (-1, -1) marks the size as not yet measured; ComputeSize replaces it on the first
            // Draw.
            Rectangle = new RectangleF(-1, -1, 1, 1);
        }

        /// <summary>
        /// Destructor implementation of IDisposable.
        /// </summary>
        ~BloomText()
        {
            this.Dispose(false);
        }


        
        /// <summary>
        /// True if a target point has been set for the arrow.
        /// </summary>
        public bool HasTarget
        {
            get
            {
                // DEFAULTPOINT (-1, -1) stands for "no target", so a target at exactly that point
                // counts as none.
                return this.Target != DEFAULTPOINT;
            }
        }
        /// <summary>
        /// <para>Draws the text on background, with foreground as the destination for newly created
        /// pixels. Returns a bounding rect of the erased and backfilled regions.</para></summary>
        /// <param name="foreground">Where the scene looks fine, with blooms.</param>
        /// <param name="background">Where the scene has a minimum of blooms possible</param>
        /// <returns>Min and max extreme points of bounding rect of drawing operation</returns>
        public Rectangle Draw(Bitmap foreground, Bitmap background)
        {
            // ComputeSize measures only while Rectangle still holds its (-1, -1) marker. The box
            // therefore keeps the size measured for the text present at the first draw.
            ComputeSize(foreground);
            // Erase sizes use a 2-pixel increase, to satisfy antialiasing differences
            RectangleF bounds = this.Rectangle;
            // E.g. Rectangle (310, 210, 140, 40) becomes (308, 208, 144, 44).
            bounds.Inflate(2, 2);
            Rectangle r = System.Drawing.Rectangle.Ceiling(bounds);
            // When disabled nothing is drawn, but eraseRect is still set below to the computed
            // area.
            if (enabled)
            {
                using (Graphics g = Graphics.FromImage(foreground))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    // Erase previous image by restoring the background imge
                    if (eraseRect.Location != DEFAULTPOINT)
                    {
                        // The whole previous area, arrow included, is restored before anything new
                        // is drawn. This is skipped on the first draw, while eraseRect still sits
                        // at DEFAULTPOINT.
                        g.DrawImage(background, eraseRect, eraseRect, GraphicsUnit.Pixel);
                    }
                    if (HasTarget)
                    {
                        // The arrow goes down before the box. Its line starts one pixel inside the
                        // rectangle, so the box fill covers the start of the line.
                        r = BoundingBox.Bounds(DrawArrow(g), r);
                    }
                    // Draw new image with a border and fill color
                    g.FillRectangle(Brushes.DarkMagenta, this.Rectangle);
                    g.DrawRectangle(Pens.Yellow, this.Rectangle.Location.X, this.Rectangle.Location.Y, this.Rectangle.Width, this.Rectangle.Height);
                    // The black copy, one pixel down and right, acts as a shadow under the white
                    // text. Text starts PADDING in from the box corner, e.g. at (320, 220) for a
                    // box at (310, 210).
                    g.DrawString(this.Text, this.font, Brushes.Black, this.Rectangle.Location.X + PADDING + 1, this.Rectangle.Location.Y + PADDING + 1);
                    g.DrawString(this.Text, this.font, Brushes.White, this.Rectangle.Location.X + PADDING, this.Rectangle.Location.Y + PADDING);
                }
            }

            // Where we have to write one more time to erase next time
            eraseRect = r;
            // What we have drawn currently
            return r;
        }

        /// <summary>
        /// Draws a hypotenuse style arrow from a point on the border of this.Rectangle
        /// to Target.
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        private Rectangle DrawArrow(Graphics g)
        {
            // Compute intersection point if not already computed
            if (this.ArrowOrigin == DEFAULTPOINT)
                this.ComputeArrowOrigin();

            Rectangle r;
            // ArrowOrigin is computed once and then kept, so later changes to Target or Rectangle
            // do not move the corner the line starts from.
            if (this.ArrowOrigin != DEFAULTPOINT)
            {
                // Shrink the line slightly
                float lineLength = Common.Helpers.MathHelper.EuclideanDistance(this.ArrowOrigin, this.Target);
                // The ratio works out to 10 / lineLength, so arrowEnd lies 10 pixels short of
                // Target on the line from ArrowOrigin. E.g. ArrowOrigin (449, 249) and Target
                // (509, 329) are 100 apart, giving a ratio of 0.1 and an end point of (503, 321).
                float shrinkRatio = 1 - ((lineLength - 10) / lineLength);
                float x1 = (float)(this.Target.X + (shrinkRatio * (ArrowOrigin.X - this.Target.X)));
                float y1 = (float)(this.Target.Y + (shrinkRatio * (ArrowOrigin.Y - this.Target.Y)));
                Point arrowEnd = new Point((int)System.Math.Round(x1), (int)System.Math.Round(y1));

                using (Pen pen = new Pen(Color.Yellow, 2.0f))
                {
                    // Adjustable arrows
                    using (AdjustableArrowCap cap =
                        new System.Drawing.Drawing2D.AdjustableArrowCap(6, 8))
                    {
                        // Create an adjustable arrow cap.
                        pen.CustomEndCap = cap;
                        g.DrawLine(pen, ArrowOrigin, arrowEnd);
                    }
                }
                // Expand bounding rectangle for next erase operation
                r = Common.Helpers.BoundingBox.Bounds(new Point[] { ArrowOrigin, arrowEnd });
                // The box around the line's two end points is widened by 4 pixels on every side to
                // take in the pen width.
                r.Inflate(4, 4);
            }
            else
            {
                r = System.Drawing.Rectangle.Ceiling(Rectangle);
            }
            return r;
        }
        /// <summary>
        /// Computes the ArrowOrigin field by choosing the corner
        /// of Rectangle that faces Target, if Target lies outside
        /// Rectangle.
        /// </summary>
        private void ComputeArrowOrigin()
        {
            // The origin is the corner in Target's quadrant relative to the rectangle's centre,
            // inset one pixel. E.g. Rectangle (310, 210, 140, 40) has its centre at (380, 230),
            // and Target (509, 329) lies right of and below it, so the origin is (449, 249). A
            // Target exactly on a centre line falls into the left or top branch.
            float MidRectX = this.Rectangle.Width / 2 + this.Rectangle.Left;
            float MidRectY = this.Rectangle.Height / 2 + this.Rectangle.Top;
            // When Target lies inside Rectangle no origin is set; ArrowOrigin stays at
            // DEFAULTPOINT and DrawArrow returns the text rectangle instead of drawing a line.
            if (!this.Rectangle.Contains(Target.X, Target.Y))
            {
                if (Target.X > MidRectX)
                {
                    if (Target.Y > MidRectY)
                        this.ArrowOrigin = new Point((int)Rectangle.Right - 1, (int)Rectangle.Bottom - 1);
                    else
                        this.ArrowOrigin = new Point((int)Rectangle.Right - 1, (int)Rectangle.Top + 1);
                }
                else
                {
                    if (Target.Y > MidRectY)
                        this.ArrowOrigin = new Point((int)Rectangle.Left + 1, (int)Rectangle.Bottom - 1);
                    else
                        this.ArrowOrigin = new Point((int)Rectangle.Left + 1, (int)Rectangle.Top + 1);
                }
            }
        }
        /// <summary>
        /// Test whether we already know the size of the rectangle. If not,
        /// measure the drawing rectangle needed for text based on the overall
        /// width of the text.
        /// </summary>
        /// <param name="foreground"></param>
        private void ComputeSize(Bitmap foreground)
        {
            // Get rectangle 
            if (this.Rectangle.X == -1 || this.Rectangle.Y == -1)
            {
                using (Graphics g = Graphics.FromImage(foreground))
                {
                    SizeF fontSize = g.MeasureString(this.Text, this.font);
                    // The box is offset by PADDING from Location, and its size is the text size
                    // plus PADDING on each side. E.g. Location (300, 200) and text measuring 120 x
                    // 20 give (310, 210, 140, 40).
                    this.Rectangle = new RectangleF
                        (
                            this.Location.X + PADDING, this.Location.Y + PADDING,
                            fontSize.Width + PADDING * 2, fontSize.Height + PADDING * 2
                        );
                }
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Public IDisposable implementation to dispose
        /// of objects explicitly by users. Users can also
        /// declare objects in using() statement to perform
        /// implicit disposal via try/finally code construct.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
                Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Private version of dispose method, which separates
        /// explicit disposal by a client (disposing = true)
        /// from finalization (disposing = false).
        /// </summary>
        private void Dispose(bool disposing)
        {
            this.isDisposed = true;
            if (disposing)
            {
                // The font is released only on explicit disposal; the finalizer path does not
                // touch it.
                this.font.Dispose();
                this.font = null;
            }
        }

        #endregion

        private bool isDisposed = false;
        private static readonly Point DEFAULTPOINT = new Point(-1, -1);

        internal Rectangle Erase(Bitmap foreground, Bitmap background)
        {
            if (this.enabled)
            {
                using (Graphics g = Graphics.FromImage(foreground))
                {
                    // Restores the area of the last draw, arrow included. If Draw was never
                    // called, eraseRect is (-1, -1, 0, 0) and no pixels change.
                    g.DrawImage(background, this.eraseRect, this.eraseRect, GraphicsUnit.Pixel);
                }
            }
            return this.eraseRect;
        }


    }
    #endregion
}
