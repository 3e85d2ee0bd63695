/*
 * Represents a two-position send button. It stores its name, type, screen location and the names
 * of linked switch keys, and turns Press and Release into OnDown and OnUp events. state is updated
 * before each event fires, so handlers already see Down or Up. Neither method checks the previous
 * state, so pressing twice raises OnDown twice.
 */
using System;
using System.Drawing;
using System.Resources;
using Common.Helpers;

namespace RenviRen.UI.Buttons
{
	public class SendButton
	{
        /// <summary>
        /// Type of Send button
        /// </summary>
        public enum Type
        {
            SwitchKey,
            FreeShunt,
            SwitchLock
        }

        /// <summary>
        /// State of the send button
        /// </summary>
        public enum State
        {
            Up,
            Down
        }

        public string Name { get; set; }

        /// <summary>
        /// switchKeyLinks holds the names passed to the constructor. switchKeys is public and is
        /// not filled by this class.
        /// </summary>
        public string[] switchKeyLinks;
        public SwitchKey[] switchKeys;
        public State state;
        private Point location;

        private ResourceManager rm;

        private XMLTree soundTree;

        /// <summary>
        /// Gets or sets the ButtonType
        /// </summary>
        public Type ButtonType { get; set; }

        public event SendButtonDown OnDown;
        public event SendButtonUp OnUp;

        public SendButton(string name, Type type, Point location, string[] switchKeyLinks, 
            ResourceManager rm, XMLTree soundTree)
        {
            this.location = location;
            this.rm = rm;
            this.soundTree = soundTree;
            this.switchKeyLinks = switchKeyLinks;            
            this.state = State.Up;
            ButtonType = type;
            Name = name;
        }

        public Point Location
        {
            get
            {
                return location;
            }
        }

        /// <summary>
        /// No check against the current state: OnDown fires even if the button is already Down.
        /// </summary>
        public void Press()
        {
            state = State.Down;            
            OnSendButtonDown(new EventArgs());
        }

        public void Release()
        {
            state = State.Up;
            OnSendButtonUp(new EventArgs());            
        }

        protected virtual void OnSendButtonDown(EventArgs e)
        {            
            var handler = OnDown;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnSendButtonUp(EventArgs e)
        {
            var handler = OnUp;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Name followed by the state, for example "Name Down".
        /// </summary>
        public override string ToString()
        {
            return Name + " " + state.ToString();
        }
	}
}
