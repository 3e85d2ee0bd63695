using RenviRen.Simulation;
using RenviRen.Infrastructure;
using System.Drawing;

namespace RenviRen.UI.Buttons
{
    /// <summary>
    /// The Co-operate button used when opening pre opened sections
    /// </summary>
    public class CoopButton
    {
        private CoopButtonChange _onChange;
        public event CoopButtonChange onChange
        {
            add { _onChange += value; }
            remove { _onChange -= value; }
        }

       
        /// <summary>
        /// Starts as Off because Off is 0, and no change event is raised for that initial state.
        /// </summary>
        private State buttonState;
        private Point location;
        private string id;

        /// <summary>
        /// Allows us to get and set the current state of the button
        /// </summary>
        public CoopButton.State ButtonState
        {
            get { return this.buttonState; }
            // The event fires only on a real change, so assigning the current state again notifies
            // nobody. Listeners receive this button as the argument.
            set { if (this.buttonState != value) { this.buttonState = value; if (this._onChange != null) { this._onChange(this); } } }
        }

        /// <summary>
        /// Allows us to access the location of the button as a point.
        /// This is only an internal change.
        /// </summary>
        public Point Location
        {
            get { return location; }
            internal set { location = value; }
        }

        /// <summary>
        /// Allows us to acces the button ID as a string
        /// This is only an internal change
        /// </summary>
        public string ID
        {
            get { return id; }
            internal set { id = value; }
        }

        private Sim simulation;

        /// <summary>
        /// The button constructor
        /// </summary>
        /// <param name="ID">The button's ID as a string</param>
        /// <param name="location">The location of the button as a point</param>
        /// <param name="simulation">The simluation we are placing the button on</param>
        public CoopButton(string ID, Point location, Sim simulation)
        {
            this.Location = location;
            this.ID = ID;
            this.simulation = simulation;
        }

        private SpawnStack stack;

        /// <summary>
        /// Allows us to access the spawn stack that this button is a part of
        /// </summary>
        public SpawnStack Stack
        {
            get { return this.stack; }
            set { stack = value; }
        }

        /// <summary>
        /// Called when the button is pressed.
        /// </summary>
        internal void Press()
        {
            
            // Only Off moves to Enabled. A press in Enabled or Proceed leaves the state alone and
            // raises no event.
            if (ButtonState == State.Off) { ButtonState = State.Enabled; }
            // Stack is never set by the constructor, so it must be assigned before Press is
            // called. Cooperate runs on every press, even when the state is already Enabled or
            // Proceed.
            Stack.Cooperate();
            simulation.soundManager.Play("genericbutton");
        }

        /// <summary>
        /// The three button states
        /// </summary>
        public enum State
        {
            Off = 0,
            Enabled = 1,
            Proceed = 2
        }
    }
}
