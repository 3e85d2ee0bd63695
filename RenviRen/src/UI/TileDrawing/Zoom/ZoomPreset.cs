/*
 * Stores one zoom preset: its index, label, zoom level and centre, plus the owning PresetManager.
 * Activate and Deactivate raise the matching events, which start with empty handlers so raising
 * them needs no null check.
 */
namespace RenviRen.UI.TileDrawing.Zoom
{
	using System;
	using System.Drawing;
	
	public class ZoomPreset {
		public string Text { get; set; }
		public float Zoom { get; set; }
		public PointF Center { get; set; }
		public int Index { get; set; }
		
		public event PresetActivated onPresetActivated = delegate( ZoomPreset p ) { };
		public event PresetDeactivated onPresetDeactivated = delegate( ZoomPreset p ) { };
		
		public PresetManager Manager { get; set; }

		public ZoomPreset( int index, String text, float zoom, PointF center, PresetManager manager )
		{
			this.Text = text;
			this.Center = center;
			this.Zoom = zoom;
			this.Index = index;
			this.Manager = manager;
		}
		internal void Deactivate()
		{
			this.onPresetDeactivated( this );
		}
		internal void Activate()
		{
			this.onPresetActivated( this );
		}
	}
}
