/*
 * Holds a line segment's start and end points for tile drawing.
 */
namespace RenviRen.UI.TileDrawing
{
	using System.Drawing;
	
	struct TileLine {
		internal PointF Start;
		internal PointF End;

		public TileLine( PointF start, PointF end )
		{
			this.Start = start;
			this.End = end;
		}
	}
	
}
