/*
 * Stores a reset button's id, its own position and the separate position of its light, plus a Lit
 * flag. It has no behaviour, and setting Lit raises no event.
 */
using System.Drawing;

namespace RenviRen.UI.Buttons
{
    /// <summary>
    /// Represents a switch reset button.
    /// </summary>
    public class SwitchResetButton
    {
        Point location;
        Point lightLocation;

        public Point Location
        {
            get 
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        public Point LightLocation
        {
            get
            {
                return lightLocation;
            }
            set
            {
                lightLocation = value;
            }
        }

        string id;

        public string ID 
        { 
            get
            { 
                return id; 
            } 
            set
            {
                id = value;
            }
        }

        public bool Lit { get; set; }
        /// <summary>
        /// The constructor copies its three arguments through the properties without checks. Lit is
        /// left false.
        /// </summary>
        public SwitchResetButton(string ID, Point location, Point lightLocation)
        {
            this.ID = ID;
            this.Location = location;
            this.LightLocation = lightLocation;
        }
    }
}
