/*
 * Holds the tile panel's zoom presets, keyed by index, and converts them to and from a flat
 * comma-separated string with five fields per preset: index, label, zoom, centre X and centre Y.
 * The constructor replaces an empty string, or one equal to the built-in default, with a localised
 * default from the panel resources. If that text does not parse, it falls back to UseDefault.
 * RequestCurrentValues reads the tile panel's current view, and NotifyNonPreset deactivates every
 * preset.
 */
namespace RenviRen.UI.TileDrawing
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Text;
	
	using RenviRen.Simulation;
	using RenviRen.UI.TileDrawing.Controls;
	using RenviRen.UI.TileDrawing.Zoom;
	
	public class PresetManager {
		/// <summary>
		/// Ten groups of five fields, the shape Parse requires; the constructor treats this exact
		/// string like an empty one.
		/// </summary>
		const string defaultData = "1,--,1,0,0,2,--,1,0,0,3,--,1,0,0,4,--,1,0,0,5,--,1,0,0,6,--,1,0,0,7,--,1,0,0,8,--,1,0,0,9,--,1,0,0,0,--,1,0,0";
		
		/// <summary>
		/// Created on first access, so callers never see null.
		/// </summary>
		public Dictionary<int, ZoomPreset> Presets { get { return this.presets ?? (this.presets = new Dictionary<int, ZoomPreset>()); } }
		private Dictionary<int, ZoomPreset> presets = null;
		public Sim Simulation { get { return this.simulation; } }

		public RenviRen.Simulation.Sim simulation = null;
		public TilePanelPresetForm UIForm { get; set; }
		public PresetManager( string defaultLanguage, string data, Sim simulation )
		{
			this.simulation = simulation;
			if ( data == null ) data = string.Empty;
			if ( string.IsNullOrEmpty( data ) )
			{
				// For example, defaultLanguage "en" looks up the resource
				// PanelViewPresetEN_Default.
				data = simulation.rmPanel.GetString( string.Format( "PanelViewPreset{0}_Default", defaultLanguage.ToUpper() ) );
			}
			else if ( data == defaultData )
			{
				data = simulation.rmPanel.GetString( string.Format( "PanelViewPreset{0}_Default", defaultLanguage.ToUpper() ) );
			}
			if ( !Parse( data ) )
			{
				this.UseDefault();
			}
		}

		private void UseDefault()
		{
			// Uses the simulation's current language, not the constructor's argument. defaultData
			// is used unless Settings holds this key and the resource text is non-empty, and
			// Parse's result is ignored here.
			string userDefaultItemName = string.Format( "PanelViewPreset{0}_Default", this.simulation.Loc.Language.ToUpper() );
			string defaultValue = RenviRen.UI.TileDrawing.PresetManager.defaultData;
			string userDefault = this.simulation.rmPanel.GetString( userDefaultItemName );
			if ( this.simulation.Settings.ContainsKey( userDefaultItemName ) && !string.IsNullOrEmpty( userDefault ) )
			{
				defaultValue = userDefault;
			}
			this.Parse( defaultValue );
		}

		private bool Parse( string data )
		{
			bool retVal = true;
			if ( data == null ) data = string.Empty;
			string [] items = data.Split( new char[] { ',' } );
			// Anything other than exactly 50 fields (ten presets) rejects the whole string and
			// leaves Presets unchanged.
			if ( items.Length != 10 * 5 ) retVal = false;
			if ( retVal )
			{
				for ( int i = 0; i < items.Length; i += 5 )
				{
					// A group whose numbers fail to convert is skipped without changing the return
					// value; a repeated index replaces the earlier preset.
					try
					{
						int index = Convert.ToInt32(items[i]);
						string textItem = items[i+1];
						float zoomItem = Convert.ToSingle(items[i + 2], CultureInfo.InvariantCulture);
						float centerXItem = Convert.ToSingle(items[i+3], CultureInfo.InvariantCulture);
						float centerYItem = Convert.ToSingle(items[i+4], CultureInfo.InvariantCulture);
						Presets[ index ] = new ZoomPreset( index, textItem, zoomItem, new PointF(centerXItem, centerYItem), this );
					}
					catch { }
				}
			}
			return retVal;
		}
		
		public string Export()
		{
			StringBuilder result = new StringBuilder();
			foreach ( var preset in Presets )
			{
				if (result.Length > 0) result.Append(",");
				result.Append( preset.Value.Index.ToString( CultureInfo.InvariantCulture ) );
				result.Append( "," );
				// Commas in the label become spaces so each preset stays five fields when read
				// back, and Parse accepts the result only when exactly ten presets are present.
				result.Append( preset.Value.Text.Replace( ',', ' ' ) );
				result.Append( "," );
				result.Append( preset.Value.Zoom.ToString( CultureInfo.InvariantCulture ) );
				result.Append( "," );
				result.Append( preset.Value.Center.X.ToString( CultureInfo.InvariantCulture ) );
				result.Append( "," );
				result.Append( preset.Value.Center.Y.ToString( CultureInfo.InvariantCulture ) );
			}
			return result.ToString();
		}
		
		internal void RequestCurrentValues( ref float scale, ref PointF center )
		{
			scale = simulation.tilePanel.CurrentScale;
			center = simulation.tilePanel.TileControlCenter;
		}
		internal void NotifyNonPreset()
		{
			foreach ( var preset in Presets )
			{
				preset.Value.Deactivate();
			}
		}
	}
	
}
