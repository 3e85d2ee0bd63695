/*
 * Tracks a named, placed dimmer through three levels, stepping one level per MoveUp or MoveDown
 * call and stopping at either end; each assignment to State notifies onChange.
 */
using System;
using System.Drawing;

namespace RenviRen.UI.Buttons {

    public class PanelDimmer {
        
        /// <summary>
        /// Starts as Low, the enum's default value, until assigned.
        /// </summary>
        private Position state;
        public Position State {
            get {
                return state;
            }
            set {
                // No equality check, so assigning the current level still raises onChange with the
                // level it replaced.
                Position old = state;
                state = value;
                if (onChange != null) {
                    onChange(this,old);
                }
            }
        }

        public Point Location { get; set; }

        public string Name { get; private set; }

        public event OnPanelDimmerChange onChange;

        public PanelDimmer(String name, Point location) {
            this.Location = location;
            Name = name;
        }

        public void MoveDown() {

            switch (State) {
                case Position.Normal:
                    State = Position.Low; break;
                case Position.High:
                    State = Position.Normal; break;
                // Already lowest: nothing is assigned, so no event fires.
                case Position.Low:
                default: break;

            }        
        }

        public void MoveUp() {
            switch (State) {
                case Position.Low:
                    State = Position.Normal; break;
                case Position.Normal:
                    State = Position.High; break;
                // At High, further calls change nothing and raise no event.
                case Position.High:
                default: break;

            }
        }

        public enum Position {
            Low,Normal,High
        }


    }
}
