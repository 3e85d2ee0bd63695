using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using RenviRen.Properties;

namespace RenviRen.Gameplay.PunchCards {
    /// <summary>
    /// Simple representation of a departure card. Original was a small stiff piece of carton with printed lines, information and some perforations in between. This could be rendered in different formats like full, half or minimal.
    /// </summary>
    [Serializable]
    public class PunchCard : ISerializable {
        /// <summary>
        /// The width of all departure cards
        /// </summary>
        private const int TEMPLATE_WIDTH = 249;
        /// <summary>
        /// The height of the complete departure card
        /// </summary>
        private const int TEMPLATE_HEIGHT_FULL = 570;
        /// <summary>
        /// The height of an intermediate departure card (for midways turnback or routing to internal tracks)
        /// </summary>
        private const int TEMPLATE_HEIGHT_HALF = 208;
        /// <summary>
        /// The height of a departure card that has been signed off, potentially to be discarded, not punched. Only track number and train number is shown.
        /// </summary>
        public const int TEMPLATE_HEIGHT_MINIMUM = 72;
        /// <summary>
        /// The width dedicated to every day. Used when a day is highlighted.
        /// </summary>
        private const int DAYWIDTH = 35;
        /// <summary>
        /// Font to displayed small text (1x1cm) like sorting number
        /// </summary>
        private static Font FONT_SMALL = new Font(FontFamily.GenericSansSerif, 8);
        /// <summary>
        /// Font to displayed medium text (1.5x1.5cm) like track number
        /// </summary>
        private static Font FONT_MEDIUM = new Font(FontFamily.GenericSansSerif, 9);
        /// <summary>
        /// Font to displayed large text (2x2cm) like destinations
        /// </summary>
        private static Font FONT_LARGE = new Font(FontFamily.GenericSansSerif, 11);
        /// <summary>
        /// The brush to use for typing.
        /// </summary>
        private static SolidBrush TEXTBRUSH = new SolidBrush(Color.FromArgb(200, 0, 0, 0));
        /// <summary>
        /// Dummy object for threading lock
        /// </summary>
        private static object lockerDummy = new object();
        /// <summary>
        /// Each digit is a combination of four hole positions; the values are bits so they can be
        /// combined.
        /// </summary>
        [Flags]
        private enum PunchPosition : int {
            A = 1,
            B = 2,
            C = 4,
            D = 8,
        }
        /// <summary>
        /// Enum type describing the different render types for a departure card.
        /// </summary>
        public enum RenderType : int {
            /// <summary>
            /// Full format (also original format)
            /// </summary>
            Full,
            /// <summary>
            /// Format for yellow cards: cards that need a stop or route change in between. One has to ignore the remaining punches.
            /// </summary>
            Half,
            /// <summary>
            /// When signed off, card can be disgarded at any moment. Only track and trainnumber are relevant.
            /// </summary>
            Minimal
        }
        /// <summary>
        /// Holds all codes for the individual characers 0 to 9.
        /// </summary>
        private static Dictionary<int, PunchPosition> codes;
        /// <summary>
        /// Gets the code characters as used on an original departure card.
        /// </summary>
        private static Dictionary<int, PunchPosition> Codes {
            get {
                //enter global lock
                lock (lockerDummy) {
                    //if needed, construct
                    if (codes == null) {
                        codes = new Dictionary<int, PunchPosition>();
                        codes.Add(0, PunchPosition.B | PunchPosition.D);
                        codes.Add(1, PunchPosition.A);
                        codes.Add(2, PunchPosition.D);
                        codes.Add(3, PunchPosition.C);
                        codes.Add(4, PunchPosition.C | PunchPosition.D);
                        codes.Add(5, PunchPosition.B);
                        codes.Add(6, PunchPosition.A | PunchPosition.B);
                        codes.Add(7, PunchPosition.B | PunchPosition.C);
                        codes.Add(8, PunchPosition.A | PunchPosition.C);
                        codes.Add(9, PunchPosition.A | PunchPosition.D);
                    }
                }
                //no conflicts, we are thread safe because of the lock
                return codes;
            }
        }
        private string track;
        private string number;
        private string trainnumber;
        private int trainType;
        private string[] text;
        /// <summary>
        /// Destination as in punch card (but as non-original numeric code!)
        /// </summary>
        public int Destination {
            get {
                // Rendered with ToString("00") and punched as two digits; values above 99 give a
                // first digit with no code, so that row gets no punches.
                return destination;
            }
        }
        /// <summary>
        /// The traintype reflects what punch type has to be used, as well as what train number code has to be used.
        /// </summary>
        public int TrainType {
            get {
                return trainType;
            }
        }
        private int destination;
        private DateTime time;
        public DateTime Time {
            get {
                return time;
            }
        }
        private DateTime dateA;
        private DateTime dateB;
        private bool[] days = new bool[7];
        /// <summary>
        /// Constructor which specifies all necessary paramaters.
        /// </summary>
        /// <param name="track">Specified platform</param>
        /// <param name="number">Number, should be omitted or empty during planning</param>
        /// <param name="trainnumber">Train number</param>
        /// <param name="text">Remarks, free text. Null for no text.</param>
        /// <param name="destination">Code for end destination or turnback or routing to internal track</param>
        /// <param name="trainType">Traintype</param>
        /// <param name="time">Departure time from station</param>
        /// <param name="dateA">Valid from date</param>
        /// <param name="dateB">Valid to date</param>
        /// <param name="sunday">Departure on a specific day?</param>
        /// <param name="monday">Departure on a specific day?</param>
        /// <param name="tuesday">Departure on a specific day?</param>
        /// <param name="wednesday">Departure on a specific day?</param>
        /// <param name="thursday">Departure on a specific day?</param>
        /// <param name="friday">Departure on a specific day?</param>
        /// <param name="saturday">Departure on a specific day?</param>
        public PunchCard(string track, string number, string trainnumber, string[] text, int destination, int trainType, DateTime time, DateTime dateA, DateTime dateB, bool sunday, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday) {
            this.track = track;
            this.number = number;
            this.trainnumber = trainnumber;
            this.text = text;
            this.destination = destination;
            this.trainType = trainType;
            this.time = time;
            this.dateA = dateA;
            this.dateB = dateB;
            days[0] = sunday;
            days[1] = monday;
            days[2] = tuesday;
            days[3] = wednesday;
            days[4] = thursday;
            days[5] = friday;
            days[6] = saturday;
        }
        /// <summary>
        /// Values of zero or less are ignored and also leave the printed number unchanged; 5 gives
        /// "Nr 5".
        /// </summary>
        private int sortingNumber;
        public int SortingNumber {
            get {
                return sortingNumber;
            }
            set {
                if (value > 0) {
                    sortingNumber = value;
                    number = "Nr " + value;
                }
            }
        }
        public string TrainNumber {
            get {
                return trainnumber;
            }
        }
        public string Track {
            get {
                return track;
            }
        }
        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        protected PunchCard(SerializationInfo info, StreamingContext context) {
            track = (string)info.GetValue("track", typeof(string));
            number = (string)info.GetValue("number", typeof(string));
            trainnumber = (string)info.GetValue("trainnumber", typeof(string));
            text = (string[])info.GetValue("text", typeof(string[]));
            destination = (int)info.GetValue("destination", typeof(int));
            time = (DateTime)info.GetValue("time", typeof(DateTime));
            dateA = (DateTime)info.GetValue("dateA", typeof(DateTime));
            dateB = (DateTime)info.GetValue("dateB", typeof(DateTime));
            days = (bool[])info.GetValue("days", typeof(bool[]));
            // The train type is stored as a byte, so values outside 0 to 255 do not survive a save
            // and load.
            trainType = (byte)info.GetValue("traintype", typeof(byte));
        }
        /// <summary>
        /// Renders images of a departure card, based on the required RenderType.
        /// </summary>
        /// <param name="type">Image rendering type</param>
        /// <returns>Bitmap of required image</returns>
        public Bitmap Render(RenderType type) {
            Bitmap result = null;
            switch (type) {
                case RenderType.Full:
                    result = RenderFull();
                    break;
                case RenderType.Half:
                    result = RenderHalf();
                    break;
                case RenderType.Minimal:
                    result = RenderMinimum();
                    break;
            }
            return result;
        }
        /// <summary>
        /// Original template, rendered bitmap.
        /// </summary>
        private Bitmap OriginalImage {
            get {
                Bitmap result = null;
                // Every form crops the top-left of the same template, so a shorter card shows only
                // the upper part of the full card.
                result = RenviRen.Properties.Resources.base_DE;
                return result;
            }
        }
        /// <summary>
        /// Renders the minimum departure card, consisting of the top part and days. This can only be thrown away.
        /// </summary>
        /// <returns>The rendered bitmap</returns>
        private Bitmap RenderMinimum() {
            Bitmap image = new Bitmap(TEMPLATE_WIDTH, TEMPLATE_HEIGHT_MINIMUM);
            using (Graphics graphics = Graphics.FromImage(image)) {
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                Rectangle destinationRectangle = new Rectangle(new Point(0, 0), image.Size);
                graphics.DrawImage(OriginalImage, destinationRectangle, destinationRectangle, GraphicsUnit.Pixel);
                RenderTop(graphics);
                RenderDays(graphics);
                //train numbers
                RenderTrainNumber(graphics);
            }
            return image;
        }
        /// <summary>
        /// Draws the train number.
        /// </summary>
        /// <param name="g">Drawing surface</param>
        private void RenderTrainNumber(Graphics g) {
            g.DrawString(trainnumber, FONT_SMALL, TEXTBRUSH, new Point(78, 55));
        }
        /// <summary>
        /// Draws from and to dates.
        /// </summary>
        /// <param name="g">Drawing surface</param>
        private void RenderFromTo(Graphics g) {
            //date from to
            g.DrawString(dateA.ToString("dd-M-yy"), FONT_SMALL, TEXTBRUSH, new Point(DAYWIDTH, 79));
            g.DrawString(dateB.ToString("dd-M-yy"), FONT_SMALL, TEXTBRUSH, new Point(140, 79));
        }
        /// <summary>
        /// Renders the intermmediate height (yellow) card.
        /// </summary>
        /// <returns></returns>
        private Bitmap RenderHalf() {
            Bitmap image = new Bitmap(TEMPLATE_WIDTH, TEMPLATE_HEIGHT_HALF);
            using (Graphics graphics = Graphics.FromImage(image)) {
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                Rectangle destinationRectangle = new Rectangle(new Point(0, 0), image.Size);
                graphics.DrawImage(OriginalImage, destinationRectangle, destinationRectangle, GraphicsUnit.Pixel);
                RenderTop(graphics);
                RenderDays(graphics);
                //train numbers
                RenderTrainNumber(graphics);
                RenderFromTo(graphics);
                RenderCode(graphics, TEMPLATE_HEIGHT_HALF);
                RenderMiddle(graphics);
            }
            return image;
        }
        /// <summary>
        /// Draws the code area; has to be drawn upside down which is why we need parameter height.
        /// </summary>
        /// <param name="g">Drawing surface</param>
        /// <param name="height">Height of image (depending on full or half card)</param>
        private void RenderCode(Graphics g, int height) {
            g.ResetTransform();
            // Moving the origin to the bottom-right and turning 180 degrees draws the code text
            // upside down from the card's bottom edge.
            g.TranslateTransform(TEMPLATE_WIDTH, height);
            g.RotateTransform(180);
            int ty = 0;
            // ty places the text after rotation; height values other than the two card sizes leave
            // it at 0.
            switch (height) {
                case TEMPLATE_HEIGHT_HALF:
                    ty = 93;
                    break;
                case TEMPLATE_HEIGHT_FULL:
                    ty = 0;
                    break;
            }
            g.DrawString(destination.ToString("00") + "  /     /   ", FONT_SMALL, TEXTBRUSH, new Point(90, ty));
            g.DrawString(time.ToString("HH - mm"), FONT_SMALL, TEXTBRUSH, new Point(170, ty));
            g.ResetTransform();
        }
        /// <summary>
        /// Renders the full image, consisting of every piece of useful information that original files have, plus punched holes.
        /// </summary>
        /// <returns></returns>
        private Bitmap RenderFull() {
            Bitmap image = new Bitmap(TEMPLATE_WIDTH, TEMPLATE_HEIGHT_FULL);
            using (Graphics graphics = Graphics.FromImage(image)) {
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                Rectangle destinationRectangle = new Rectangle(new Point(0, 0), image.Size);
                graphics.DrawImage(OriginalImage, destinationRectangle, destinationRectangle, GraphicsUnit.Pixel);
                RenderTop(graphics);
                RenderDays(graphics);
                //train numbers
                RenderTrainNumber(graphics);
                RenderFromTo(graphics);
                // The full card passes the half height, so its code text sits at the same place as
                // on the half card.
                RenderCode(graphics, TEMPLATE_HEIGHT_HALF);
                RenderMiddle(graphics);
                RenderPunches(graphics);
            }
            return image;
        }
        /// <summary>
        /// Renders the top part of the departure card (track, number)
        /// </summary>
        /// <param name="g">Drawing surface</param>
        private void RenderTop(Graphics g) {
            g.DrawString(track, FONT_SMALL, TEXTBRUSH, new Point(45, 3));
            g.DrawString(number, FONT_SMALL, TEXTBRUSH, new Point(150, 3));
        }
        /// <summary>
        /// Renders the middle part of the departure card (text)
        /// </summary>
        /// <param name="g">Drawing surface</param>
        private void RenderMiddle(Graphics g) {
            if (text != null) {
                //line index, multiplied by the FONT_LARGE line height
                int start = 0;
                //additional y offset
                int startExtra = 0;
                //for each text line
                for (int i = 0; i < text.Length; i++) {
                    //only when not empty can it be drawn
                    if (!string.IsNullOrEmpty(text[i])) {
                        // Line y = index × (int)(FONT_LARGE.Height × 0.8) + 122. Empty lines still
                        // advance the index, so they leave a blank row.
                        g.DrawString(text[i], FONT_MEDIUM, TEXTBRUSH, new PointF(20, start * (int)(FONT_LARGE.Height * 0.8) + 122 + startExtra));
                    }
                    start++;
                }
            }
        }
        /// <summary>
        /// Renders the punches
        /// </summary>
        /// <param name="g">Drawing surface</param>
        private void RenderPunches(Graphics g) {
            // Each digit has its own row, lowest y first toward the bottom. For example, 07:45 to
            // destination 23 gives rows 2,3 / 0,7 / 4,5.
            PunchRow(g, destination / 10, 489);
            PunchRow(g, destination % 10, 453);
            PunchRow(g, time.Hour / 10, 371);
            PunchRow(g, time.Hour % 10, 335);
            PunchRow(g, time.Minute / 10, 292);
            PunchRow(g, time.Minute % 10, 256);
        }
        /// <summary>
        /// Renders a specific punch row: each row consists of 4 punch positions (A, B, C, D). A specific code has a distinct punch pattern.
        /// </summary>
        /// <param name="g">Drawing surface</param>
        /// <param name="code">The digit / 0-9</param>
        /// <param name="yOffset">The row offset in the image to draw upon (y)</param>
        private void PunchRow(Graphics g, int code, int yOffset) {
            // Digits with no code, such as those from a negative value, leave the row blank.
            if (Codes.ContainsKey(code)) {
                Punch(g, Codes[code], PunchPosition.A, 216, 102, yOffset);
                Punch(g, Codes[code], PunchPosition.B, 182, 68, yOffset);
                Punch(g, Codes[code], PunchPosition.C, 149, DAYWIDTH, yOffset);
                // Positions go right to left on the card, A at 216 down to D at 114; the source x
                // picks a hole image from the punches strip.
                Punch(g, Codes[code], PunchPosition.D, 114, 0, yOffset);
            }
        }
        /// <summary>
        /// Draws a specific punch (A, B, C, D) after comparison with an eventual current state (an open or closed hole).
        /// </summary>
        /// <param name="g">Drawing surface</param>
        /// <param name="pp">Punch position as in the code</param>
        /// <param name="toCompare">To compare punch position to</param>
        /// <param name="xOffsetDest">Destination offset of the punch position</param>
        /// <param name="xOffsetSrc">Source offset of the punch position</param>
        /// <param name="yOffset">Global y-offset for a specific punch row; call from PunchRow</param>
        private void Punch(Graphics g, PunchPosition pp, PunchPosition toCompare, int xOffsetDest, int xOffsetSrc, int yOffset) {
            // An image is drawn where the code has no bit, so the set bits show as the template's
            // own open holes.
            if ((pp & toCompare) != toCompare) {
                g.DrawImage(Resources.punches, new Rectangle(xOffsetDest, yOffset, 22, 22), new Rectangle(xOffsetSrc, 0, 22, 22), GraphicsUnit.Pixel);
            }
        }
        /// <summary>
        /// Checks if in timetable active day is not equal to false, hence highlight the specific day of the week
        /// </summary>
        /// <param name="g">Drawing surface</param>
        private void RenderDays(Graphics g) {
            for (int i = 0; i < 7; i++) {
                if (days[i] == true) {
                    Stripe(i, g);
                }
            }
        }
        /// <summary>
        /// Draws a stripe over the given day
        /// </summary>
        /// <param name="dayIndex">Index of the day</param>
        /// <param name="g">Drawing surface</param>
        private void Stripe(int dayIndex, Graphics g) {
            // Index 0 is Sunday, following the constructor; each stripe runs diagonally across its
            // 35-pixel day column.
            g.DrawLine(Pens.Black, new Point(dayIndex * DAYWIDTH + 1, 49), new Point((dayIndex + 1) * DAYWIDTH + 1, 20));
        }
        #region ISerializable Members

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("track", track);
            info.AddValue("number", number);
            info.AddValue("trainnumber", trainnumber);
            info.AddValue("text", text);
            info.AddValue("destination", destination);
            info.AddValue("time", time);
            info.AddValue("dateA", dateA);
            info.AddValue("dateB", dateB);
            info.AddValue("days", days);
            info.AddValue("traintype", (byte)trainType);
        }

        #endregion
    }

}
