using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.Simulation;

namespace Signals_Basic.Writtenorders
{
    /// <summary>
    /// Base of the written order forms: a control that shows the filled-in order as an image of
    /// the paper form, drawn in the handwriting font, for the simulation it belongs to.
    /// </summary>
    public class WrittenOrderControl : UserControl
    {
        protected Sim simulation;
        protected RRCrossingWrittenOrder order;

        public Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }

        public virtual RRCrossingWrittenOrder Order
        {
            get { return order; }
            set { order = value; }
        }

        /// <summary>
        /// Writes the control as it is shown as a PNG file.
        /// </summary>
        public virtual void SaveImage(string path)
        {
            using (Bitmap image = new Bitmap(Width, Height))
            {
                DrawToBitmap(image, new Rectangle(0, 0, Width, Height));
                image.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// The point at which text of the given size is centred in the box.
        /// </summary>
        protected static PointF CenterRect(SizeF textSize, Rectangle placeholder)
        {
            return new PointF((placeholder.Width - textSize.Width) / 2 + placeholder.X,
                (placeholder.Height - textSize.Height) / 2 + placeholder.Y);
        }
    }
}
