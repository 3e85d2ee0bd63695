using System.Drawing;
using Common.svgops.Elements;

namespace Common.svgops.CSS
{
    /// <summary>Lets a handler of a text override draw the text itself.</summary>
    public class SVGDrawEventArgs
    {
        /// <summary>False when the handler drew the text and the default drawing is to be skipped.</summary>
        public bool DrawDefault { get; set; }
    }

    /// <summary>After the override text of a group's element is drawn; bounds is its box in pixels.</summary>
    public delegate void OnDrawTextOverride(Group grp, Graphics g, RectangleF bounds);
    /// <summary>Before the box of a group's override text is drawn.</summary>
    public delegate void OnBeforeDrawTextOverride(Group grp, Graphics g, RectangleF bounds);
    /// <summary>Before the override text is drawn into its box; textBounds is where it goes.</summary>
    public delegate void OnBeforeDrawTextOverrideText(Group grp, Graphics g, RectangleF boxBounds, RectangleF textBounds, SVGDrawEventArgs args);
}
