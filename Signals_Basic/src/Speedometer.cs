/*
 * Draws a speed gauge for one consist. A 120 ms timer calls ShowGauge unless the simulation timer
 * is paused. ShowGauge rebuilds the needle and permitted-speed layers only when speed or permitted
 * value changed since the last call. It rotates the cached source images about (150, 150) and
 * copies base, needle and permitted layers into the canvas bitmap. The last two layer bitmaps are
 * kept for reuse and disposed when replaced or when the form closes. The window title follows the
 * consist ID through the movement-orders event.
 */
using Compositing;
using System;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Vehicles;

namespace Signals_Basic
{
    public partial class Speedometer : Form
    {
        /// <summary>
        /// Origin at which the needle image is drawn before rotation.
        /// </summary>
        private Point TopLeft = Point.Empty;

        private RenviRen.Simulation.Sim simulation;
        /// <summary>
        /// Both start at -1 so the first ShowGauge call finds a change for any non-negative speed
        /// and limit.
        /// </summary>
        private double prevLimit = -1;
        private double prevSpeed = -1;

        public Speedometer(Sim simulation, Consist shownTrain)
        {
            InitializeComponent();
            Simulation = simulation;
            ShownTrain = shownTrain;
            // The title takes the ID of the shown consist when the event reports it.
            simulation.consistList.onMovementOrdersChange += new OnMovementOrdersChange(consistList_onMovementOrdersChange);

            NEEDLE_CACHED = new Bitmap(global::Signals_Basic.Properties.Resources.generic_gauge_needle_needle);
            BASE_CACHED = new Bitmap(global::Signals_Basic.Properties.Resources.generic_gauge_base);
            PERMITTED_CACHED = new Bitmap(global::Signals_Basic.Properties.Resources.generic_gauge_permitted);

            // The canvas gets its own blank bitmap sized like the gauge base, which ShowGauge
            // paints into; the cached images must already be loaded here.
            canvas.Image = new Bitmap(BASE_CACHED.Width, BASE_CACHED.Height);
            ShowGauge();
            Text = ShownTrain.ID;
        }

        void consistList_onMovementOrdersChange(Consist train)
        {
            // Raised by the simulation's consist list; only the shown consist changes the title,
            // and events for other consists are ignored.
            if (train == ShownTrain)
                Text = train.ID;
        }

        public double PrevLimit
        {
            get { return prevLimit; }
            set { prevLimit = value; }
        }

        public double PrevSpeed
        {
            get { return prevSpeed; }
            set { prevSpeed = value; }
        }
        
        private Bitmap NEEDLE_CACHED;
        private Bitmap BASE_CACHED;
        private Bitmap PERMITTED_CACHED;

        public Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }


        private void ShowGauge()
        {
            if (ShownTrain != null && !ShownTrain.Terminated)
            {
                // Nothing is rebuilt when both values equal the last call's, so a train at steady
                // speed and limit causes no drawing work.
                if (PrevLimit != ShownTrain.Permitted * 3.6 || PrevSpeed != ShownTrain.SpeedKmh)
                {

                    // Example: a Permitted of 25 gives 90 here.
                    double permittedInKMH = ShownTrain.Permitted * 3.6;
                    Bitmap needleBitmap = null;
                    Bitmap permittedBitmap = null;
                    bool usedPreviousNeedle = false;
                    bool usedPreviousPermitted = false;
                    // A layer is reused only when its own value is unchanged. Otherwise the old
                    // bitmap is disposed and a freshly rotated one replaces it, so each previous
                    // field holds one live bitmap at most.
                    if (ShownTrain.SpeedKmh == PrevSpeed && previousNeedleBitmap != null)
                    {
                        needleBitmap = previousNeedleBitmap;
                        usedPreviousNeedle = true;
                    }
                    else
                    {
                        if (previousNeedleBitmap != null)
                            previousNeedleBitmap.Dispose();
                        needleBitmap = GetNeedle(ShownTrain.SpeedKmh);
                        previousNeedleBitmap = needleBitmap;
                    }
                    if (permittedInKMH == PrevLimit && previousPermittedBitmap != null)
                    {
                        permittedBitmap = previousPermittedBitmap;
                        usedPreviousPermitted = true;
                    }
                    else
                    {
                        if (previousPermittedBitmap != null)
                            previousPermittedBitmap.Dispose();
                        permittedBitmap = GetPermitted(permittedInKMH);
                        previousPermittedBitmap = permittedBitmap;
                    }
                    

                    // Layers go onto the canvas bitmap in the order base, needle, then permitted
                    // marker, all over the same base-sized rectangle.
                    if (usedPreviousPermitted == false || usedPreviousNeedle == false)
                    {
                        Rectangle rect = new Rectangle(0, 0, BASE_CACHED.Width, BASE_CACHED.Height);
                        Operations.StraightCopyAlpha(BASE_CACHED, rect, (Bitmap)canvas.Image, rect);
                        Operations.StraightCopyAlpha(needleBitmap, rect, (Bitmap)canvas.Image, rect);
                        Operations.StraightCopyAlpha(permittedBitmap, rect, (Bitmap)canvas.Image, rect);
                    }
                }
                // The values are stored even when nothing was redrawn; a null or terminated train
                // leaves the last frame on screen.
                PrevSpeed = ShownTrain.SpeedKmh;
                PrevLimit = ShownTrain.Permitted * 3.6;
                canvas.Invalidate();
            }
        }

        private Bitmap GetPermitted(double permittedSpeedinKMH)
        {
            Bitmap ret = new Bitmap(PERMITTED_CACHED.Width, PERMITTED_CACHED.Height);
            Brush brush = new SolidBrush(Color.White);
            Font font = new Font("Arial", 8);
            using (Graphics g = Graphics.FromImage(ret))
            {
                // Angle in degrees, 1.707142857142857 per km/h from a start of 151: 0 km/h gives
                // 151 and 100 km/h about 321.7.
                Rotate(g, (float)(permittedSpeedinKMH * 1.707142857142857 + 150) + 1);
                g.DrawImage(PERMITTED_CACHED, new Point(0, 0));
            }
            return ret;
        }

        private Bitmap GetNeedle(double speedInKMH)
        {
            Bitmap ret = new Bitmap(NEEDLE_CACHED.Width, NEEDLE_CACHED.Height);
            using (Graphics g = Graphics.FromImage(ret))
            {
                // Same slope as the permitted marker but starting at -119: 0 km/h gives -119
                // degrees, and 100 km/h about 51.7.
                Rotate(g, (float)(speedInKMH * 1.707142857142857 - 120) + 1);
                g.DrawImage(NEEDLE_CACHED, TopLeft);
            }
            return ret;
        }

        /// <summary>
        /// Moves the origin to (150, 150), rotates, then moves it back, so later drawing turns
        /// about that point, the centre of the 300 by 300 canvas, not the top-left corner.
        /// </summary>
        static void Rotate(Graphics g, float angle)
        {
            g.TranslateTransform(150F, 150F);
            g.RotateTransform(angle);
            g.TranslateTransform(-150F, -150F);
        }
        
        private void timer_Tick(object sender, EventArgs e)
        {
            // Per the designer the timer fires every 120 ms; while the simulation timer is paused
            // the gauge keeps its last frame.
            if (!simulation.timer.Paused)
                ShowGauge();
        }

        public ImageCache<double> NeedleCache
        {
            get {
                // Created on first access, including the access made while the form is closing.
                if (needleCache == null)
                    needleCache = new ImageCache<double>();
                return needleCache; 
            }
        }

        public ImageCache<double> PermittedCache
        {
            get { 
                if (permittedCache == null)
                    permittedCache = new ImageCache<double>();
                return permittedCache; 
            }
        }

        public RenviRen.Vehicles.Consist ShownTrain
        {
            get { return shownTrain; }
            set { shownTrain = value; }
        }

        Bitmap previousNeedleBitmap;
        Bitmap previousPermittedBitmap;

        private Consist shownTrain;
        private ImageCache<double> needleCache;
        private ImageCache<double> permittedCache;
        private void Speedometer_FormClosing(object sender, FormClosingEventArgs e)
        {
           // FormClosing runs before FormClosed, so these caches are disposed first and the two
           // last layer bitmaps afterwards.
           NeedleCache.Dispose();
           PermittedCache.Dispose();
        }

        private void Speedometer_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (previousNeedleBitmap != null)
                previousNeedleBitmap.Dispose();
            if (previousPermittedBitmap != null)
                previousPermittedBitmap.Dispose();
        }
    }
}
