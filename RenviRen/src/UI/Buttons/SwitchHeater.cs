using System;
using System.Drawing;

using RenviRen.Serialization;

namespace RenviRen.UI.Buttons
{
    public delegate void OnHeaterChange(SwitchHeater sender);
    /// <summary>
    /// Represents a T-Standard Switch Heater (Useful for blue and green signalling)
    /// </summary>
    public class SwitchHeater
    {
        public enum Position { Low, High }

        Point location;
        string name;
        Position state;
        private bool sounds = true;

        /// <summary>
        /// Gets or sets the location of the heater.
        /// </summary>
        public Point Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        /// <summary>
        /// Gets or sets whether the switch heater should sound upon state change.
        /// </summary>
        public bool Sounds  
        { 
            get { return sounds; } 
            set { sounds = value; }
        }

        /// <summary>
        /// Gets or sets the name for the heater.
        /// </summary>
        public String Name 
        {
            get { return name; } 
            set { name = value; } 
        }

        /// <summary>
        /// Gets or sets the state of the heater. (High/Low)
        /// </summary>
        public Position State
        {
            get { return state; }
            set
            {
                // Setting the same state again raises no event.
                if (state != value)
                {
                    state = value;
                    this.ChangeHeater();
                }
            }
        }

        public event OnHeaterChange onHeaterChange;

        public SwitchHeater()
        {

        }
                
        void ChangeHeater()
        {
            if (this.onHeaterChange != null)
            {
                this.onHeaterChange(this);
            }
        }

        /// <summary>
        /// Any state other than High becomes High, which raises the change event once.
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
