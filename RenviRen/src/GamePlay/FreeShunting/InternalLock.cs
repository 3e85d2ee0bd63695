using System;
using System.Drawing;

namespace RenviRen.GamePlay.FreeShunting
{
    /// <summary>
    /// Represents a switch lock in the hidden infrastructure of the layout
    /// </summary>
    internal class InternalLock
    {
        #region public members
        public enum State { On = 0, Off }
        #endregion

        #region public properties
        /// <summary>
        /// the Location of the switch lock off the mainline
        /// </summary>
        internal Point Location { get; private set; }

        /// <summary>
        /// unique identifier
        /// </summary>
        internal string ID { get; private set; }

        /// <summary>
        /// Indicates whether the light is active or inactive
        /// </summary>
        State lightState = State.Off;
        internal State LightState
        {
            get { return lightState; }
            set
            {
                // Subscribers are notified only on a real change.
                if (lightState != value)
                {
                    lightState = value;
                    if (onLightChange != null)
                    {
                        onLightChange(this);
                    }
                }
            }
        }
        #endregion

        #region ctor
        internal InternalLock(String id, Point location)
        {
            ID = id;
            Location = location;
        }
        #endregion

        #region computed functions for drawing
        /// <summary>
        /// flop makes an On lamp blink; an Off lamp always reads Off.
        /// </summary>
        internal String GetLightState(bool flop)
        {
            if (LightState == State.On && flop == true)
            {
                return State.On.ToString();
            }
            return State.Off.ToString();
        }
        #endregion

        #region event stuff
        internal event LightChange onLightChange;
        #endregion
    }
}
