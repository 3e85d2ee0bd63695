/*
 * Holds a two-position dimmer's location, name, sound flag and High/Low state. It tells
 * subscribers through onDimmerChange whenever the state really changes, whether the state is set
 * directly or flipped by Toggle.
 */
using System;
using System.Drawing;

namespace RenviRen.UI.Buttons
{
    public delegate void OnDimmerChange(SignalDimmer dimmer);

    public class SignalDimmer
    {
        public enum Position { Low, High }

        Point location;
        string name;
        Position state;
        private bool sounds = true;

        /// <summary>
        /// Gets or sets the location of the dimmer.
        /// </summary>
        public Point Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        public bool Sounds { get { return sounds; } set { sounds = value; } }

        /// <summary>
        /// Gets or sets the name for the dimmer.
        /// </summary>
        public String Name 
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the state of the dimmer. (High/Low)
        /// </summary>
        public Position State
        {
            get { return this.state; }
            set 
            {
                // Setting the current value again is ignored, so listeners only hear real changes.
                // A new dimmer starts at Low, the first enum value, so its first Toggle gives
                // High.
                if (this.state != value)
                {
                    this.state = value;
                    this.ChangeDimmer();
                }
            }
        }

        public event OnDimmerChange onDimmerChange;

        public SignalDimmer()
        {

        }

        void ChangeDimmer()
        {
            if (this.onDimmerChange != null)
            {
                this.onDimmerChange(this);
            }
        }

        /// <summary>
        /// Any state other than High becomes High. The change goes through State, so each toggle
        /// raises onDimmerChange exactly once.
        /// </summary>
        internal void Toggle()
        {
            if (this.State == Position.High)
                this.State = Position.Low;
            else
                this.State = Position.High;
        }
    }
}
