/*
 * Event data that carries a single rectangle in a public field.
 */
namespace RenviRen.Simulation {
    using System;
    using System.Drawing;

    public class MouseRectArgs : EventArgs {
        public Rectangle rect;

        public MouseRectArgs(Rectangle rect) {
            this.rect = rect;
        }
    }
}
