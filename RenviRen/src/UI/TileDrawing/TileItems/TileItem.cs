namespace RenviRen.UI.TileDrawing.TileItems
{
	using System;
	using System.Globalization;
	using System.Security.Cryptography;
	using System.Text;
	
	using Common.TileTypes;
	
	using RenviRen.Infrastructure;
	using RenviRen.Serialization;
	using RenviRen.Vehicles;
	using Group = Common.VectorUI.Group;

	/// <summary>
	/// This is one of the items on a tile
	/// </summary>
	public class TileItem
	{
		/// <summary>
		/// This is the simulation object that "is" this item
		/// </summary>
		public object SimObject { get; set; }
		/// <summary>
		/// Graphic group that this item represents
		/// </summary>
		public Group GraphicGroup { get; set; }
		/// <summary>
		/// This is the code for the item in the tile file.
		/// </summary>
		public string Code { get; private set; }
		public TileItem( String code )
		{
			this.Code = code;
		}
	}

	/// <summary>
	/// This is a Tile Item that is a button, you will be able to use these for switching information modes and such.
	/// </summary>
	public class TileButton : TileItem
	{
		public TileButtonType Type { get; set; }
		public CollarKind Collar { get; set; }
		public bool Active { get; set; }
		public System.Drawing.RectangleF EraseArea { get; set; }
		public bool ErasureRequired { get; set; }
		public bool SuggestingRoutePossible { get; set; }
		public bool SuggestingRouteValid { get; set; }
		public bool Confirmed { get; set; }

		public Tile MemberOf { get; set; }

		public string hashCode = null;
		/// <summary>
		/// Computed once from Code, Type and the owning tile's X and Y, then cached. MemberOf must
		/// be set first, and later changes to it do not change the hash.
		/// </summary>
		public string HashCode
		{
			get
			{
				if ( hashCode == null )
				{
					SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider();
					byte[] hashbytes = provider.ComputeHash( ComputeHashData() );
					// Raw SHA-1 bytes are decoded as ASCII, so bytes above 127 all become '?' and
					// different buttons can share a hash.
					hashCode = Encoding.ASCII.GetString( hashbytes );
				}
				return hashCode;
			}
		}

		public TileButton( string code )
			: base( code )
		{
			
		}

		private byte[] ComputeHashData()
		{
			string data = string.Format( "{0}{1}{2}{3}", Code, Type.ToString(), MemberOf.X.ToString( CultureInfo.InvariantCulture ), MemberOf.Y.ToString( CultureInfo.InvariantCulture ) );
			return Encoding.ASCII.GetBytes( data );
		}
		
		/// <summary>
		/// Saves only the collar and the hash; the hash is the key that identifies the button.
		/// </summary>
		internal Serialization.SimLoadSave.TileButtonData Serialize()
		{
			Serialization.SimLoadSave.TileButtonData data = new SimLoadSave.TileButtonData();
			
			data.Collar = this.Collar;
			data.Hash = this.HashCode;
			
			return data;
		}
	}

	/// <summary>
	/// This is a Tile Item that can represent another train's number that is on track on the tiles.
	/// </summary>
	public class TileTrainNumber : TileItem
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public Track Track { get; private set; }
		/// <summary>
		/// Code for train number
		/// </summary>
		public Group Group { get; private set; }
		public TileTrainNumber( String code, Track track, Group group, int x, int y ) : base( code )
		{
			this.Track = track;
			this.X = x;
			this.Y = y;
			this.Group = group;
		}
	}
	public class TileTrainSmallNumber : TileItem
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public Track Track { get; private set; }
		/// <summary>
		/// Code for train number
		/// </summary>
		public Group Group { get; private set; }
		public TileTrainSmallNumber( String code, Track track, Group group, int x, int y ) : base( code )
		{
			this.Track = track;
			this.X = x;
			this.Y = y;
			this.Group = group;
		}
	}

	/// <summary>
	/// This is a tile item that represents (a potion of) a block on a track on the tiles
	/// </summary>
	public class TileBlockNumber : TileItem
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public Track Track { get; private set; }
		/// <summary>
		/// Code for block number
		/// </summary>
		public Group Group { get; private set; }
		public TileBlockNumber( String code, Track track, Group group, int x, int y ) : base( code )
		{
			this.Track = track;
			this.X = x;
			this.Y = y;
			this.Group = group;
		}
	}
	public class TileSmallBlockNumber : TileItem
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public Track Track { get; private set; }
		/// <summary>
		/// Code for block number
		/// </summary>
		public Group Group { get; private set; }
		public TileSmallBlockNumber( String code, Track track, Group group, int x, int y ) : base( code )
		{
			this.Track = track;
			this.X = x;
			this.Y = y;
			this.Group = group;
		}
	}
}
