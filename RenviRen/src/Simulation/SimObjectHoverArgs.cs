/*
 * Event data carrying one piece of hover text.
 */
namespace RenviRen.Simulation {
    using System;

    public class SimObjectHoverArgs : EventArgs {
        public string Text;

        public SimObjectHoverArgs(string Text) {
            this.Text = Text;
        }
    }
}
