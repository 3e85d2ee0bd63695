/*
 * Places vector-graphic magnets on the tile panel and keeps them in step with saves, scenarios and
 * multiplayer peers. PanelMagnetManager stores XML templates by name plus a list of current
 * magnets; each path that creates a magnet builds it from a template and sets it visible. A magnet
 * counts as free text when its graphic has a group whose ID starts with TEXTCONTAINER. Sync,
 * AddMagnets, Exists and the scenario XML only apply or compare text and back colour for such
 * magnets. Sync diffs the current list against a received one and asks the TileGrid to redraw the
 * bounds of each removed or added magnet.
 */
namespace RenviRen.UI.TileDrawing.TileItems
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;
	
	using Common.Multiplayer.MPTypes;
	using Common.VectorUI;
	
	using RenviRen.Serialization;
	
	public partial class PanelMagnet
	{
		public VectorGraphic Graphic { get; private set; }
		public PointF Location { get; set; }
		public string Name { get; private set; }
		/// <summary>
		/// Empty when there is no graphic; otherwise the unscaled size of the graphic's bounds.
		/// </summary>
		public SizeF Size { get { return Graphic == null ? SizeF.Empty : (SizeF)Graphic.Bounds.Size; } }
		public string Text { get; set; }
		private Color backColor = Color.Black;
		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				this.backColor = value;
				// Besides storing the colour, paints fill, colour and stroke of the first element
				// of the TEXTCONTAINER group; with no such group, or an empty one, only the field
				// changes.
				Group Container = this.Graphic[ "TEXTCONTAINER" ];
				if ( Container != null && Container.Elements.Count > 0 )
				{
					Container.Elements[ 0 ].Fill = value;
					Container.Elements[ 0 ].Color = value;
					Container.Elements[ 0 ].Stroke = value;
				}
			}
		}
		
		private bool searchedForText = false;
		private Group textGroup = null;
		public Group TextGroup
		{
			get
			{
				// The search runs once and its result, null included, stays cached through
				// searchedForText.
				if ( !this.searchedForText )
				{
					this.textGroup = this.GetTextGroup();
					this.searchedForText = true;
				}
				return this.textGroup;
			}
		}
		public bool IsFreeText
		{
			get
			{
				if ( !this.searchedForText )
				{
					this.textGroup = this.GetTextGroup();
					this.searchedForText = true;
				}
				// True means this is a "free text" magnet
				return !( TextGroup == null );
			}
		}
		
		private Group GetTextGroup()
		{
			// Matches by prefix, so group IDs with a suffix after TEXTCONTAINER also qualify.
			return Graphic.Groups.Find( delegate( Group grp ) { return grp.ID.StartsWith( "TEXTCONTAINER" ); } );
		}
		
		public bool IsVisible { get; set; }
		public Point DragCoordinates { get; set; }
		public PanelMagnet( string name, PointF location, XmlDocument doc )
		{
			this.Graphic = new Common.VectorUI.VectorGraphic( doc, 1f );
			this.Graphic.OverrideColor = false;
			this.Location = location;
			this.Name = name;
			// New magnets start hidden; every creating path in the manager and Deserialize sets
			// IsVisible to true afterwards.
			this.IsVisible = false;
		}
		/// <summary>
		/// Scales position and size together: location (10, 20) with size 30 x 40 at scale 2 gives
		/// the rectangle (20, 40, 60, 80).
		/// </summary>
		internal RectangleF BoundsAtScale( float Scale )
		{
			PointF boundsLocation = this.Location;
			return new RectangleF(
				boundsLocation.X * Scale,
				this.Location.Y * Scale, 
				this.Size.Width * Scale, 
				this.Size.Height * Scale );
		}
		internal RectangleF Bounds
		{
			get
			{
				return this.BoundsAtScale( 1f );
			}
		}
		
		internal Bitmap CreateBitmap( float scale )
		{
			Bitmap retVal = null;
			Graphics graphics = null;
			SizeF size = this.Size;
			// The bitmap takes the unscaled size truncated to whole pixels and belongs to the
			// caller to dispose; the Graphics is disposed in finally even if rendering throws.
			retVal = new Bitmap( (int)size.Width, (int)this.Size.Height );
			graphics = Graphics.FromImage( retVal );
			try
			{
				RenderMagnet( this, graphics, scale );
			}
			finally
			{
				if ( graphics != null ) graphics.Dispose();
			}
			return retVal;
		}
		internal static void RenderMagnet( PanelMagnet magnet, Graphics g, float scale )
		{
			// Text nudges are multiplied by scale so the offset keeps the same proportion to the
			// magnet.
			magnet.Graphic.TextNudgeY = 2f * scale;
			magnet.Graphic.TextNudgeX = -2f * scale;
			Render.ToGraphics( magnet.Graphic, g, scale, new RectangleF( 0, 0, 99999, 99999 ) );
			if ( magnet.IsFreeText && !String.IsNullOrEmpty( magnet.Text ) )
			{
				// Font size shrinks with text length: 18 up to 3 characters, 14 for 4 or 5, 10
				// beyond; "ABCD" draws at 14, and every size is then multiplied by scale.
				float textSize = 18f;
				if ( magnet.Text.Length > 5 )
					textSize = 10f;
				else if ( magnet.Text.Length > 3 )
					textSize = 14f;
				// The brush uses the inverted back colour so the text contrasts with the fill.
				using ( SolidBrush drawBrush = new SolidBrush( Compositing.Operations.Inverted( magnet.BackColor ) ) )
				using ( Font drawFont = new Font( FontFamily.GenericSansSerif, textSize * scale ) )
				{
					SizeF textLocationSize = g.MeasureString( magnet.Text, drawFont );
					// Centres the measured text in the scaled bounds: width 40 at scale 1 with
					// text 20 wide starts at x = 10.
					PointF textLocation = new PointF( ( magnet.Bounds.Width * scale - textLocationSize.Width ) / 2, ( magnet.Bounds.Height * scale - textLocationSize.Height ) / 2 );
					g.DrawString( magnet.Text, drawFont, drawBrush, textLocation );
				}
			}
		}
		internal void Serialize( SimLoadSave saveObj )
		{
			SimLoadSave.PanelMagnetData data = new SimLoadSave.PanelMagnetData();
			data.Location = this.Location;
			data.Name = this.Name;
			data.Text = this.Text;
			data.BackColor = this.BackColor;
			saveObj.coreSimData.panelMagnets.Add( data );
		}
		internal static PanelMagnet Deserialize( SimLoadSave.PanelMagnetData data, Dictionary<string, PanelMagnetManager.Template> Templates )
		{
			// Throws KeyNotFoundException when the saved name has no template. Passes the stored
			// template document itself, whereas FromTemplate loads the XML into a new XmlDocument.
			PanelMagnet magnet = new PanelMagnet( data.Name, data.Location, Templates[ data.Name ].xmlTemplate );
			magnet.Text = data.Text;
			magnet.BackColor = data.BackColor;
			magnet.IsVisible = true;
			return magnet;
		}
	}
	
	public class PanelMagnetManager {
		
		// We need some kind of map here as we need to be able to place magnets by their name
		private Dictionary<string, Template> templates = new Dictionary<string, Template>();
		public Dictionary<string, Template> Templates { get { return this.templates; } }
		
		public void AddMagnet( string name, XmlDocument template, Dictionary<string, string> names )
		{
			// A later template with an existing name is ignored, so the first registration wins.
			if ( !Templates.ContainsKey( name ) )
			{
				this.Templates.Add( name, new PanelMagnetManager.Template( template, names ) );
			}
		}
		public List<MPMagnet> PackageMagnets()
		{
			List<MPMagnet> retVal = new List<MPMagnet>();
			foreach ( PanelMagnet magnet in this.CurrentMagnets )
			{
				MPMagnet mpmagnet = new MPMagnet();
				mpmagnet.Location = magnet.Location;
				mpmagnet.MagnetID = magnet.Name;
				// Null text is sent as an empty string.
				mpmagnet.Text = magnet.Text ?? string.Empty;
				mpmagnet.Color = magnet.BackColor;
				retVal.Add( mpmagnet );
			}
			return retVal;
		}
		
		private List<PanelMagnet> currentMagnets = null;
		public List<PanelMagnet> CurrentMagnets { get { return this.currentMagnets ?? ( this.currentMagnets = new List<PanelMagnet>() ); } }
		
		internal void FromTemplate( string name, int x, int y )
		{
			// Unknown names are ignored without error.
			if ( this.Templates.ContainsKey( name ) )
			{
				XmlDocument clonedDoc = new XmlDocument();
				// Reloads the template's XML into a new XmlDocument for this magnet; DTDs are
				// allowed but no resolver is set.
				using ( Stream doc = new MemoryStream( Encoding.UTF8.GetBytes( Templates[ name ].xmlTemplate.InnerXml ) ) )
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.XmlResolver = null;
					settings.ProhibitDtd = false;
					XmlReader rdr = XmlReader.Create( doc, settings );
					clonedDoc.Load( rdr );
				}
				PanelMagnet magnet = new PanelMagnet( name, new PointF (x, y), clonedDoc );
				magnet.IsVisible = true;
				CurrentMagnets.Add( magnet );
			}
		}

		public void Sync( List<MPMagnet> list, TileGrid grid )
		{
			List<PanelMagnet> remove = new List<PanelMagnet>();
			List<MPMagnet> add = new List<MPMagnet>();
			// Both lists are gathered before any change so CurrentMagnets is not modified while
			// being enumerated. A free-text magnet whose text or colour differs fails Exists both
			// ways, so it is removed and re-added.
			foreach ( PanelMagnet magnet in this.CurrentMagnets )
			{
				if ( !list.Exists( delegate( MPMagnet m ) { return m != null && this.Exists( magnet, m ); } ) )
					remove.Add( magnet );
			}
			foreach ( MPMagnet m in list )
			{
				// Null entries and IDs without a template are skipped and never become magnets.
				if ( m == null || m.MagnetID == null || !Templates.ContainsKey( m.MagnetID ) )
					continue;
				if ( !CurrentMagnets.Exists( delegate( PanelMagnet magnet ) { return this.Exists( magnet, m ); } ) )
					add.Add( m );
			}
			foreach ( PanelMagnet magnet in remove )
			{
				magnet.IsVisible = false;
				// ForceTileErase is on only around the redraw request for the removed magnet's
				// bounds, then reset.
				grid.ForceTileErase = true;
				grid.NotifyRedrawNeeded( magnet.Bounds );
				grid.ForceTileErase = false;
				CurrentMagnets.Remove( magnet );
			}
			foreach ( MPMagnet m in add )
			{
				PanelMagnet magnet = new PanelMagnet( m.MagnetID, m.Location, Templates[ m.MagnetID ].xmlTemplate );
				magnet.IsVisible = true;
				// Text and colour from the received entry are applied only to free-text magnets.
				if ( magnet.IsFreeText )
				{
					magnet.BackColor = m.Color;
					magnet.Text = m.Text ?? string.Empty;
				}
				CurrentMagnets.Add( magnet );
				grid.NotifyRedrawNeeded( magnet.Bounds );
			}
			
		}
		private bool Exists( PanelMagnet magnet, MPMagnet m )
		{
			bool retVal = false;
			// Location and name must match exactly; free-text magnets also need equal text and
			// back colour, while other magnets ignore both.
			if ( m.Location == magnet.Location && m.MagnetID == magnet.Name )
			{
				if ( magnet.IsFreeText )
				{
					if ( magnet.Text == m.Text && magnet.BackColor == m.Color )
					{
						retVal = true;
					}
				}
				else
				{
					retVal = true;
				}
			}
			return retVal;
		}
		public string PackageMagnetsForScenario()
		{
			string retVal = string.Empty;
			using (MemoryStream stream = new MemoryStream())
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				// Fragment conformance writes no XML declaration and the encoding has no byte
				// order mark, so the returned string begins with the Magnets element.
				settings.ConformanceLevel = ConformanceLevel.Fragment;
				settings.Indent = true;
				settings.Encoding = new UTF8Encoding( false );
				XmlWriter writer = XmlWriter.Create( stream, settings );
				writer.WriteStartElement("Magnets");
				foreach (PanelMagnet magnet in CurrentMagnets)
				{
					writer.WriteStartElement("Magnet");
					writer.WriteAttributeString("X", magnet.Location.X.ToString( CultureInfo.InvariantCulture ) );
					writer.WriteAttributeString("Y", magnet.Location.Y.ToString( CultureInfo.InvariantCulture ) );
					writer.WriteAttributeString("type", magnet.Name );
					if (magnet.IsFreeText)
					{
						writer.WriteAttributeString("text", magnet.Text );
						// Colour is written as the signed ARGB integer of the back colour.
						writer.WriteAttributeString("color", magnet.BackColor.ToArgb().ToString());
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				// Flush moves buffered output into the stream before its bytes are read.
				writer.Flush();
				retVal = Encoding.UTF8.GetString( stream.ToArray() );
			}
			return retVal;
		}
		internal void AddMagnets( System.Collections.Generic.List<RenviRen.Simulation.Scenarios.SituationScenario.PanelMagnetDefinition> items )
		{
			foreach ( RenviRen.Simulation.Scenarios.SituationScenario.PanelMagnetDefinition def in items )
			{
				// Definitions whose type has no template are skipped.
				if ( Templates.ContainsKey( def.type ) )
				{
					Template t = Templates[ def.type ];
					PanelMagnet magnet = new PanelMagnet( def.type, def.location, t.xmlTemplate );
					if ( magnet.IsFreeText )
					{
						magnet.BackColor = def.color;
						magnet.Text = def.text;
					}
					magnet.IsVisible = true;
					CurrentMagnets.Add( magnet );
				}
			}
		}
		
		/// <summary>
		/// Pairs a template's XML document with its names map.
		/// </summary>
		public struct Template {
			public XmlDocument xmlTemplate;
			public Dictionary<string, string> names;
			public Template( XmlDocument xml, Dictionary<string, string> names )
			{
				this.names = names;
				xmlTemplate = xml;
			}
		}
	}
}
