/*
 * A WinForms control that shows a railroad crossing box as a dial, with a needle turned to an
 * angle, an optional lamp and a switch, plus a hidden detail sheet that lists up to 15 lines. The
 * constructor copies the box's name, direction, location and per-line data into boxData, draws the
 * detail sheet once and subscribes to the box's stateChange event. Each state change runs
 * ConfigureBox, which collects the lines whose crossing group is closed or alarmed.
 * ComputeNeedlePosition turns those lines into a NeedleValue, and Draw then rebuilds the dial
 * image from the angles table. Mouse handlers toggle the detail sheet and flip the box's
 * SwitchDepressed flag.
 */
using RenviRen.Infrastructure.Crossings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace RenviRen.UI
{
    public class RRCrossingPanel : UserControl {
        /// <summary>
        /// Values 1 to 15 are a line key plus one, as ConfigureBox builds them. Undefined marks a
        /// computed in-between angle stored in the angles table under that key. Defect has an angle
        /// but ConfigureBox never produces it.
        /// </summary>
        public enum NeedleValue {
            OK = 0,
            CROSSING_1 = 1,
            CROSSING_2 = 2,
            CROSSING_3 = 3,
            CROSSING_4 = 4,
            CROSSING_5 = 5,
            CROSSING_6 = 6,
            CROSSING_7 = 7,
            CROSSING_8 = 8,
            CROSSING_9 = 9,
            CROSSING_10 = 10,
            CROSSING_11 = 11,
            CROSSING_12 = 12,
            CROSSING_13 = 13,
            CROSSING_14 = 14,
            CROSSING_15 = 15,
            Defect = -1,
            Undefined = -2
        }
        public enum SwitchPosition { Normal, Down }
        public struct RRCrossingBoxData {
            public string BoxName;
            public string Direction;
            public string Location;
            public RRCrossingData[] lines;
        }
        public struct RRCrossingData {
            public string type;
            public string driverLocation;
            public string actualLocation;
        }
        /// <summary>
        /// Distance in degrees within which a computed midpoint counts as sitting on a crossing
        /// marker, which makes ComputeNeedlePosition move it between two markers.
        /// </summary>
        private const double AMBIGUOUS_THRESHOLD = 3.0;
        /// <summary>
        /// Bounds for the random offset added to that moved angle. Random.Next excludes its upper
        /// bound, so the offset is an integer from -3 to 2.
        /// </summary>
        private const int RANDOM_RANGE = 3;
        
        /// <summary>
        /// Hit areas in canvas pixel coordinates: a click in DetailRect toggles the detail sheet,
        /// and SWITCH_RECT toggles the switch and is also where the raised-switch image is drawn.
        /// </summary>
        private Rectangle DetailRect = new Rectangle(190, 443, 104, 127);
        private Rectangle SWITCH_RECT = new Rectangle(147, 309, 46, 122);
        
        private RRCrossingBoxData boxData = new RRCrossingBoxData();
        /// <summary>
        /// Dial angle in degrees for each NeedleValue, filled by Calibrate. The Undefined entry is
        /// overwritten with each computed in-between angle.
        /// </summary>
        private Dictionary<NeedleValue, double> angles = new Dictionary<NeedleValue, double>();
        
        /// <summary>
        /// Setting NeedlePosition, Lamp or SwitchState only stores the value; the dial changes on
        /// the next Draw.
        /// </summary>
        public NeedleValue NeedlePosition {
            get { return this.needlePosition; }
            set {
                if (this.needlePosition != value) {
                    this.needlePosition = value;
                }
            }
        }
        public bool Lamp {
            get { return lamp; }
            set {
                lamp = value;
            }
        }
        public SwitchPosition SwitchState {
            get { return switchState; }
            set {
                switchState = value;
            }
        }
        /// <summary>
        /// Added to every table angle before rotation, so CROSSING_1 at 158.5 turns the needle
        /// image by 0.5 degrees and OK at 31.8 turns it by -126.2.
        /// </summary>
        private const float calibration = -158;
        private NeedleValue needlePosition;
        private bool lamp;
        private SwitchPosition switchState;
        private RRCrossingBox box;
        private Cursor ZoomIn;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.PictureBox detailCanvas;
        public RRCrossingBox Box { get { return box; } }
        public RRCrossingPanel(RRCrossingBox box, Cursor ZoomIn, Cursor ZoomOut) {
            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();
            this.ZoomIn= ZoomIn;
            // Must run before ConfigureBox, because Draw looks up the needle angle in angles.
            Calibrate();
            this.box = box;
            // After this subscription, every state change of the box redraws the dial through
            // ConfigureBox.
            this.box.stateChange += new RRCrossingBoxStateChange(stateChange);
            // Fixed 15 slots indexed by CrossingInfo key, so keys must lie in 0 to 14. Slots with
            // no line keep null strings.
            boxData.lines = new RRCrossingData[15];
            boxData.BoxName = box.Name;
            boxData.Direction = box.Direction;
            boxData.Location = box.Location;
            foreach (var line in box.CrossingInfo) {
                boxData.lines[line.Key].actualLocation = line.Value.actualPosition;
                boxData.lines[line.Key].driverLocation = line.Value.driverPosition;
                boxData.lines[line.Key].type = line.Value.type;
            }
            this.detailCanvas.Cursor = ZoomOut;
            // The sheet is drawn once from the copied data, so later changes to the box's lines do
            // not appear on it.
            DrawDetail();
            ConfigureBox(box);
        }
        private void Calibrate() {
            angles.Add(NeedleValue.OK, 31.8);
            angles.Add(NeedleValue.Defect, 147);
            angles.Add(NeedleValue.CROSSING_1, 158.5);
            angles.Add(NeedleValue.CROSSING_2, 170.5);
            angles.Add(NeedleValue.CROSSING_3, 182);
            angles.Add(NeedleValue.CROSSING_4, 193);
            angles.Add(NeedleValue.CROSSING_5, 205);
            angles.Add(NeedleValue.CROSSING_6, 217);
            angles.Add(NeedleValue.CROSSING_7, 228.6);
            angles.Add(NeedleValue.CROSSING_8, 241.3);
            angles.Add(NeedleValue.CROSSING_9, 253.8);
            angles.Add(NeedleValue.CROSSING_10, 266.2);
            angles.Add(NeedleValue.CROSSING_11, 278.6);
            angles.Add(NeedleValue.CROSSING_12, 291.7);
            angles.Add(NeedleValue.CROSSING_13, 308.9);
            angles.Add(NeedleValue.CROSSING_14, 327.7);
            angles.Add(NeedleValue.CROSSING_15, 354.2);
            angles.Add(NeedleValue.Undefined, 221.0);
        }
        private void stateChange(RRCrossingBox box) { ConfigureBox(box); }
        /// <summary>
        /// Lamp and SwitchState mirror the box. Draw reads the lamp from box.LampVisible directly
        /// but reads the switch from SwitchState.
        /// </summary>
        private void ConfigureBox(RRCrossingBox box) {
            Lamp = box.LampVisible;
            if (box.SwitchDepressed) {
                SwitchState = SwitchPosition.Down;
            } else {
                SwitchState = SwitchPosition.Normal;
            }
            List<NeedleValue> crossings = new List<NeedleValue>();
            // A line counts as alarmed when its group is closed for alarm, crash or unsafe
            // reasons, or when it raises an alarm. Lines with no group are skipped. Key 0 becomes
            // CROSSING_1 and key 14 becomes CROSSING_15.
            foreach (var info in box.CrossingInfo) {
                RRCrossingGroup g = info.Value.crossingGroup;
                if (g != null) {
                    if (g.Status == RRCrossingGroup.RRCrossingMode.ClosedAlarm ||
                        g.Status == RRCrossingGroup.RRCrossingMode.ClosedCrashed ||
                        g.Status == RRCrossingGroup.RRCrossingMode.ClosedUnsafe ||
                        g.AlarmStatus == RRCrossingGroup.RRCrossingAlarm.Alarm) {
                        int val = info.Key + 1;
                        crossings.Add((NeedleValue)val);
                    }
                }
            }
            // If none of its components are in alarm, report everything as OK
            if (crossings.Count == 0) {
                crossings.Add(NeedleValue.OK);
            }
            ComputeNeedlePosition(crossings);
            Draw();
        }
        /// <summary>
        /// With one value, the needle points at it. With several values, none of them OK or Defect,
        /// the needle points through the Undefined slot at the midpoint of their extreme angles.
        /// Any other list, including an empty one, leaves NeedlePosition as it was.
        /// </summary>
        private void ComputeNeedlePosition(List<NeedleValue> crossings) {
            if (crossings.Count == 1) {
                NeedlePosition = crossings[0];
                return; // this is an easy one.
            } else if (crossings.Count > 1 && !crossings.Contains(NeedleValue.Defect) && !crossings.Contains(NeedleValue.OK)) {
                // if the coll of tracks is larger than 1, and none of the defect or OK values are present.
                // find the min and max values of the needle 
                // in order to determine some "in between" value 1 - 15 
                double min = angles[NeedleValue.CROSSING_15];
                double max = angles[NeedleValue.CROSSING_1];
                // min and max start at opposite ends of the 1 to 15 range (354.2 and 158.5), so
                // the loop narrows them to the lowest and highest angles among the listed
                // crossings.
                foreach (var crossing in crossings) {
                    if (angles[crossing] <= min) { min = angles[crossing]; } // compute the min angle range
                    if (angles[crossing] >= max) { max = angles[crossing]; } // compute the max angle range
                }
                // Example: crossings 2 and 6 give 170.5 and 217, so val is 193.75.
                double val = min + ((max - min) / 2.0);
                // A midpoint within 3 degrees of a marker is moved halfway between that marker and
                // its neighbour on val's side, so the needle never seems to point at a single
                // crossing. In the example, 193.75 lies above CROSSING_4 at 193, so the pair is 4
                // and 5 and val becomes 193 + 6 = 199 plus the offset. Only keys above 0 are
                // tested, which excludes OK, Defect and Undefined, and the first matching entry
                // ends the search.
                foreach (var angle in angles) {
                    if ((int)angle.Key > 0 && Within(angle.Value, val, AMBIGUOUS_THRESHOLD)) {
                        int first, second;
                        if (val <= angles[angle.Key]) {
                            first = (int)angle.Key - 1; second = (int)angle.Key;
                        } else { first = (int)angle.Key; second = (int)angle.Key + 1; }
                        NeedleValue lower = (NeedleValue)first;
                        NeedleValue upper = (NeedleValue)second;
                        Random r = new Random();
                        val = angles[lower] - ((angles[lower] - angles[upper]) / 2.0) + r.Next(-RANDOM_RANGE, RANDOM_RANGE);
                        break;
                    }
                }
                // Stored as the Undefined angle so that Draw can look it up like any other
                // position.
                angles[NeedleValue.Undefined] = val;
                NeedlePosition = NeedleValue.Undefined;
                return;
            }
        }
        /// <summary>
        /// True when the two values differ by strictly less than proximity.
        /// </summary>
        private bool Within(double target, double testValue, double proximity) {
            bool b = false;
            double dif = Math.Abs(target - testValue);
            if (dif < proximity) { b = true; }
            return b;
        }
        /// <summary>
        /// Draws directly onto the image held by detailCanvas, which comes from the designer
        /// resources. Each of the 15 lines gets a row 17 pixels below the previous one, starting at
        /// y 90, so row 15 sits at y 328. Fonts, brush and pen are disposed at the end.
        /// </summary>
        private void DrawDetail() {
            Font big = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold, GraphicsUnit.Pixel);
            Font smallplain = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Regular, GraphicsUnit.Pixel);
            Font smallbold = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold, GraphicsUnit.Pixel);
            Font bigplain = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular, GraphicsUnit.Pixel);
            Font med = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold, GraphicsUnit.Pixel);
            SolidBrush label = new SolidBrush(Color.FromArgb(50, 50, 50));
            Pen pen = new Pen(Color.FromArgb(50, 50, 50));
            using(Graphics g = Graphics.FromImage(this.detailCanvas.Image)){
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                g.DrawString("Kastje", big, label, new PointF(15, 15));
                g.DrawString(this.boxData.BoxName, bigplain, label, new PointF(75, 15));
                g.DrawString("Richting", smallplain, label, new PointF(100, 22));
                g.DrawString(this.boxData.Direction, med, label, new PointF(165, 10));
                g.DrawString(this.boxData.Location, med, label, new PointF(165, 20));
                g.DrawString("uit: storingsmelder werkt niet.", smallplain, label, new PointF(25, 57));
                // A frame 10 pixels inside the image edges, with horizontal rules that separate
                // the header, the notes, the line list and the footer.
                g.DrawLine(pen, new Point(10, 10), new Point(this.detailCanvas.Image.Width - 10, 10));
                g.DrawLine(pen, new Point(10, this.detailCanvas.Image.Height - 10), new Point(this.detailCanvas.Image.Width - 10, this.detailCanvas.Image.Height - 10));
                g.DrawLine(pen, new Point(10, 10), new Point(10, this.detailCanvas.Image.Height - 10));
                g.DrawLine(pen, new Point(this.detailCanvas.Image.Width - 10, 10), new Point(this.detailCanvas.Image.Width - 10, this.detailCanvas.Image.Height - 10));
                g.DrawLine(pen, new Point(10, this.detailCanvas.Image.Height - 40), new Point(this.detailCanvas.Image.Width - 10, this.detailCanvas.Image.Height -40));
                g.DrawLine(pen, new Point(10, 39), new Point(this.detailCanvas.Image.Width - 10, 39));
                g.DrawLine(pen, new Point(10, 46), new Point(this.detailCanvas.Image.Width - 10, 46));
                g.DrawLine(pen, new Point(10, 76), new Point(this.detailCanvas.Image.Width - 10, 76));
                for (int i = 0; i < this.boxData.lines.Length; i++) {
                    g.DrawString((i+1).ToString(), smallplain, label, new PointF(25, 90 + (i * 17)));
                    g.DrawString(this.boxData.lines[i].type, smallbold, label, new PointF(55, 90 + (i * 17)));
                    // The km positions are written only for slots that have a type, so empty slots
                    // show just their number.
                    if (!String.IsNullOrEmpty(boxData.lines[i].type)) {
                        g.DrawString(this.boxData.lines[i].driverLocation + "    km  " + this.boxData.lines[i].actualLocation, smallbold, label, new PointF(110, 90 + (i * 17)));
                    }
                }
                g.DrawString("in: geen storing", smallplain, label, new PointF(25, 371));
            }
            big.Dispose();
            smallplain.Dispose();
            smallbold.Dispose();
            bigplain.Dispose();
            med.Dispose();
            label.Dispose();
            pen.Dispose();

        }
        /// <summary>
        /// Builds a fresh dial image. The needle bitmap is rotated about (80, 80) by its table
        /// angle plus calibration, then drawn at (94, 92) on a copy of the base image. The lamp
        /// image is added when the box reports its lamp as visible. The raised-switch image is
        /// added only in Normal state, so Down shows the base artwork.
        /// </summary>
        private void Draw() {
            int width = Properties.Resources.rrcrossing_box_needle.Width;
            int height = Properties.Resources.rrcrossing_box_needle.Height;
            Bitmap map = new Bitmap(Properties.Resources.rrcrossing_box_base);
            Bitmap rotatedBitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(rotatedBitmap)) {
                g.TranslateTransform(80, 80);
                g.RotateTransform((float)this.angles[this.NeedlePosition] + calibration);
                g.TranslateTransform(-80, -80);
                g.DrawImage(Properties.Resources.rrcrossing_box_needle, new Rectangle(0, 0, width, height));
            }
            using (Graphics g = Graphics.FromImage(map)) {
                g.DrawImage(rotatedBitmap, new Rectangle(94, 92, width, height));
                if (box.LampVisible) {
                    g.DrawImage(Properties.Resources.rrcrossing_box_lamp_on, new Rectangle(210, 327, 87, 87));
                }
                if (SwitchState == SwitchPosition.Normal) {
                    g.DrawImage(Properties.Resources.rrcrossing_box_sw_up, this.SWITCH_RECT);
                }
            }
            // The previous canvas image is disposed before the new one replaces it.
            if (canvas.Image != null) { canvas.Image.Dispose(); }
            canvas.Image = map;
            canvas.Invalidate();
        }
        /// <summary>
        /// Clicking the detail sheet toggles it off again; canvas_MouseClick opens it.
        /// </summary>
        private void detailCanvas_Click(object sender, EventArgs e) {
            this.detailCanvas.Visible = !this.detailCanvas.Visible;
        }
        /// <summary>
        /// Toggle the detail view on a mouse click in the detail area
        /// </summary>
        private void canvas_MouseClick(object sender, MouseEventArgs e) {
            if (this.DetailRect.Contains(e.Location)) {
                this.detailCanvas.Visible = !this.detailCanvas.Visible;
            }
        }
        /// <summary>
        /// Shows the hand cursor over the switch, the zoom-in cursor from the constructor over the
        /// detail area and the default cursor elsewhere. SWITCH_RECT is tested first.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e) {
            if (this.SWITCH_RECT.Contains(e.Location)) {
                this.canvas.Cursor = Cursors.Hand;
            } else if (this.DetailRect.Contains(e.Location)) {
                this.canvas.Cursor = this.ZoomIn;
            } else {
                this.canvas.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Only flips the box's flag; the dial follows when ConfigureBox next runs, as it does on
        /// each stateChange from the box.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseEventArgs e) {
            if (this.SWITCH_RECT.Contains(e.Location)) {
                box.SwitchDepressed = !box.SwitchDepressed;
            }
        }
        /// <summary>
        /// Designer pattern: releases the components container, when one exists, before disposing
        /// the base control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout: the detail sheet starts hidden at (43, 175), and it is added before the
        /// canvas so it lies in front of it when visible. The canvas auto-sizes to the base image,
        /// and the mouse handlers are wired here.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RRCrossingPanel));
            this.detailCanvas = new System.Windows.Forms.PictureBox();
            this.canvas = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.detailCanvas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // detailCanvas
            // 
            this.detailCanvas.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.detailCanvas.Image = ((System.Drawing.Image)(resources.GetObject("detailCanvas.Image")));
            this.detailCanvas.Location = new System.Drawing.Point(43, 175);
            this.detailCanvas.Name = "detailCanvas";
            this.detailCanvas.Size = new System.Drawing.Size(260, 401);
            this.detailCanvas.TabIndex = 1;
            this.detailCanvas.TabStop = false;
            this.detailCanvas.Visible = false;
            this.detailCanvas.Click += new System.EventHandler(this.detailCanvas_Click);
            // 
            // canvas
            // 
            this.canvas.Image = global::RenviRen.Properties.Resources.rrcrossing_box_base;
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(345, 620);
            this.canvas.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseClick += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseClick);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            // 
            // RRCrossingPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.detailCanvas);
            this.Controls.Add(this.canvas);
            this.Name = "RRCrossingPanel";
            this.Size = new System.Drawing.Size(345, 620);
            ((System.ComponentModel.ISupportInitialize)(this.detailCanvas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
