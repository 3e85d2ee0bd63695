/*
 * Base control for platform units. Every virtual member is a no-op or returns a default of null,
 * -1 or false, so callers can drive any unit the same way and each subclass overrides only what it
 * shows.
 */
using System.Windows.Forms;
using System.Drawing;
using RenviRen.Infrastructure;

namespace Signals_Basic.PlatformAnnounce
{
    public class GenericPlatformUnit : UserControl
    {
        /// <summary>
        /// Sign colours used by subclasses when drawing the platform sign: the background fill, and
        /// the colour of the text and border.
        /// </summary>
        protected Color SIGN_BACKGROUND = Color.FromArgb(217, 218, 209);
        protected Color SIGN_FOREGROUND = Color.FromArgb(40, 40, 40);

        public GenericPlatformUnit()
        {

        }

        public string TrackNumber { get; set; }

        public virtual Track Track { get { return null; } set { } }
        public virtual int Index { get { return -1; } set { } }
        public virtual int TrainType { get { return -1; } set { } }
        public virtual bool ShowBlank { get { return false; } set { } }

        public virtual void SetTitle(string title, string value) { }
        public virtual void Unload() { }

        public virtual Image PlatformScrollerImage { get { return null; } set { } }
        public virtual Image TrainTypePlatformScrollerImage { get { return null; } set { } }

        public virtual void SetPosition(int position) { }
        public virtual void Start() { }
        public virtual void Pause() { }

        internal virtual void SetTrainTypePosition(int value) { }
    }
}
