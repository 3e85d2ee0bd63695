/*
 * Hosts a NumericUpDown in a tool strip. The control passed to the base constructor is reached
 * through UpDown, and the public properties forward straight to it. Its ValueChanged event is
 * re-raised as this item's ValueChanged and carries the new decimal value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// A NumericUpDown hosted in a tool strip; ValueChanged passes the new value.
    /// </summary>
    public class NumericalUpDownToolStripItem : ToolStripControlHost
    {
        public delegate void OnValueChanged(decimal value);

        public event OnValueChanged ValueChanged;

        public NumericalUpDownToolStripItem()
            : base(new NumericUpDown())
        {
            // This handler is attached once, so value changes made by the user and changes made
            // through the Value setter both reach ValueChanged.
            UpDown.ValueChanged += new EventHandler(upDown_ValueChanged);
        }

        private NumericUpDown UpDown
        {
            // Control is the NumericUpDown created in the constructor, so this cast always
            // succeeds.
            get { return (NumericUpDown)Control; }
        }

        private void upDown_ValueChanged(object sender, EventArgs e)
        {
            // The event is null while nobody is subscribed, and invoking it then would throw.
            if (ValueChanged != null)
            {
                ValueChanged(UpDown.Value);
            }
        }

        public decimal Value
        {
            get { return UpDown.Value; }
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside
            // Minimum..Maximum, so set the limits before the value.
            set { UpDown.Value = value; }
        }

        public decimal Minimum
        {
            get { return UpDown.Minimum; }
            set { UpDown.Minimum = value; }
        }

        public decimal Maximum
        {
            get { return UpDown.Maximum; }
            set { UpDown.Maximum = value; }
        }

        public decimal Increment
        {
            get { return UpDown.Increment; }
            set { UpDown.Increment = value; }
        }

        public bool ReadOnly
        {
            get { return UpDown.ReadOnly; }
            set { UpDown.ReadOnly = value; }
        }

        public HorizontalAlignment TextAlign
        {
            get { return UpDown.TextAlign; }
            set { UpDown.TextAlign = value; }
        }
    }
}
