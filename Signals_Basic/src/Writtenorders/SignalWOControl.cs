/*
 * Lets the user fill in a written order for a signal. The signal name is typed into a text box
 * that appears only while the pointer is over the signal field of the template. Each text change
 * stores the name, raises onValidityChange with whether it is non-empty and numeric, and
 * re-renders the whole order. Rendering draws the train ID, signal name and a Dutch-formatted
 * issue date centred in fixed rectangles on a copy of the template image. ShowOrder sets all three
 * values at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using System.Globalization;
using System.Drawing.Text;

namespace Signals_Basic.Writtenorders
{
    public partial class SignalWOControl : WrittenOrderControl
    {
        /// <summary>
        /// Receives true when the current signal name passes OrderIsValid.
        /// </summary>
        public delegate void ValidityChange(bool valid);

        public event ValidityChange onValidityChange;

        public SignalWOControl()
        {
            InitializeComponent();
            fontFamily = new CustomFontFamily(Properties.Resources.JOURNAL);
        }

        /// <summary>
        /// Fixed template regions in image pixels; RectSignal also decides where hovering shows the
        /// signal box.
        /// </summary>
        static Rectangle RectTrain = new Rectangle(68, 86, 165, 23);
        static Rectangle RectSignal = new Rectangle(68, 149, 165,23);
        static Rectangle RectDate = new Rectangle(68, 307, 165, 23);

        public static Bitmap Render(string trainID, string signalName, DateTime issueDate, FontFamily family)
        {
            // Draws on a copy of the template, so the resource image stays unmarked, and the
            // caller owns the returned bitmap.
            Bitmap templateBitmap = new Bitmap(Properties.Resources.writtenorder_signal);
            using (Graphics g = Graphics.FromImage(templateBitmap))
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                using (Font titleFont = new Font(family, 24))
                {
                    using (Font contentFont = new Font(family, 20))
                    {
                        using (Font smallerContentFont = new Font(family, 18))
                        {
                            // Each string goes to the rectangle CenterRect derives from the
                            // string's measured size and its field.
                            g.DrawString(trainID, contentFont, Brushes.Black, CenterRect(g.MeasureString(trainID, contentFont), RectTrain));
                            g.DrawString(signalName, contentFont, Brushes.Black, CenterRect(g.MeasureString(signalName, contentFont), RectSignal));
                            string month = CultureInfo.GetCultureInfo("nl-NL").DateTimeFormat.GetMonthName(issueDate.Month);
                            // Day without a leading zero, the Dutch month name and the year,
                            // separated by single spaces.
                            string date = String.Format("{0} {1} {2}",
                                issueDate.Day, month, issueDate.Year);
                            g.DrawString(date, smallerContentFont, Brushes.Black, CenterRect(g.MeasureString(date, smallerContentFont), RectDate));
                        }
                    }
                }
            }
            return templateBitmap;
        }

        void ComputeAndSignalValidity()
        {
            // The event is null when nobody has subscribed, and the check avoids calling it then.
            if (onValidityChange != null)
                onValidityChange(OrderIsValid);
        }

        bool OrderIsValid
        {
            get
            {
                // False for a null or empty name and for any name StringHelper.IsNumeric rejects.
                bool valid = true;
                if (String.IsNullOrEmpty(SignalName))
                {
                    valid = false;
                }
                else
                {
                    if (!StringHelper.IsNumeric(SignalName))
                    {
                        valid = false;
                    }
                }
                return valid;
            }
        }

        public void ShowOrder(string trainID, string signalName, DateTime issueDate)
        {
            // Setting the text raises TextChanged only if it differs, and that render uses the old
            // train and date. The explicit Update after assigning them makes the final image use
            // the new values in either case.
            signalBox.Text = signalName;
            TrainID = trainID;
            IssueDate = issueDate;
            Update();
        }

        private void Update()
        {
            // The old image is disposed before replacement, so each render frees its predecessor;
            // the first call finds null while the canvas still shows the designer template.
            if (orderImage != null)
            {
                orderImage.Dispose();
            }
            orderImage = Render(TrainID, SignalName, IssueDate, fontFamily.Family);
            canvas.Image = orderImage;
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // The canvas gets no MouseMove while the pointer is over the text box itself, so the
            // box stays visible until the pointer moves over canvas outside the field.
            if (RectSignal.Contains(e.Location))
            {
                signalBox.Visible = true;
            }
            else
            {
                signalBox.Visible = false;
            }
        }

        public DateTime IssueDate
        {
            get;
            set;
        }

        public string TrainID
        {
            get;
            set;
        }

        public string SignalName
        {
            get;
            set;
        }

        private void signalBox_TextChanged(object sender, EventArgs e)
        {
            // Every keystroke updates the name, reports validity, then re-renders the whole order.
            SignalName = signalBox.Text;
            ComputeAndSignalValidity();
            Update();
        }

        private CustomFontFamily fontFamily;
        private Bitmap orderImage;
        private bool enteredOnce;

        private void signalBox_MouseEnter(object sender, EventArgs e)
        {
            enteredOnce = true;
        }
    }
}
