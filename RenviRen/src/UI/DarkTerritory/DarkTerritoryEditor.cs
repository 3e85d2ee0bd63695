/*
 * Lets the user build an ordered selection of tracks by clicking their labels on an SVG area map,
 * and renders that map into a bitmap for a form to show. The constructor resolves track names
 * through the simulation and loads the area graphic. Connect then maps each track to its label
 * group in TrackIndex, which every later step reads. The next tracks the user may pick are worked
 * out from the virtual routes that start at the last selected track's signals. A 400 ms timer
 * toggles Blink so those candidates flash. Each Render recolours the labels and redraws the map,
 * and the text override handlers paint occupation hatching, names and selection positions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Common.Helpers;
using Common.svgops;
using Common.svgops.CSS;
using Common.svgops.Elements;

using RenviRen.UI;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using Group = Common.svgops.Elements.Group;


namespace RenviRen.UI.DarkTerritory
{
	/// <summary>
	/// A class to aid the user in selecting dark territory track set definitions in an SVG map framework.
	/// Provides a preview and other functionality for the request form.
	/// </summary>
	public class DarkTerritoryEditor : IDisposable
	{
		private Sim simulation;
		/// <summary>
		/// Set when any initial possible track resolves and cleared by the first AddTrack; while
		/// set and nothing is selected, RecomputePossibleTracks keeps the candidate list passed to
		/// the constructor instead of clearing it.
		/// </summary>
		private bool BlinkInitialTracks;
		private bool showOtherOccupations;
		private bool showCurrentOccupations;
		/// <summary>
		/// Names that TrackByDescription cannot resolve are dropped without notice, so each
		/// resulting list may be shorter than the one passed in.
		/// </summary>
		public DarkTerritoryEditor(Sim simulation, string areaName,
			List<string> Tracks, List<string> PossibleTracks, List<string> OccupiedTracks, List<string> OtherOccupations,
			bool showCurrentOcc, bool showOtherOccupations)
		{
			this.simulation = simulation;
			this.ShowCurrentOccupations = showCurrentOcc;
			this.ShowOtherOccupations = showOtherOccupations;

			Track t;

			foreach (string TrackName in Tracks)
			{
				t = simulation.TrackByDescription(TrackName);
				if (t != null) this.tracks.Add(t);
			}

			foreach (string TrackName in PossibleTracks)
			{
				t = simulation.TrackByDescription(TrackName);
				if (t != null) {
					BlinkInitialTracks = true;
					this.PossibleTracks.Add(t);
				}
			}

			foreach (string TrackName in OccupiedTracks)
			{
				t = simulation.TrackByDescription(TrackName);
				if (t != null) this.OccupiedTracks.Add(t);
			}

			foreach (string TrackName in OtherOccupations)
			{
				t = simulation.TrackByDescription(TrackName);
				if (t != null) this.OtherOccupations.Add(t);
			}

			// Each tick flips Blink and re-renders, so the candidate labels alternate between two
			// shades every 400 ms.
			timer.Interval = 400;
			timer.Tick += new EventHandler(timer_Tick);
			{
				try {
					this.Graphic = simulation.GetUIGraphic(areaName);
				} catch (Exception ex) {
					// The failure is rethrown with the area name attached, and the original
					// exception kept as the inner one.
					throw new Exception("Error getting SVGRaphic for " + areaName, ex);
				}

				this.Graphic.TextOverrideFamily = System.Drawing.FontFamily.GenericSansSerif;
				this.Graphic.BackColor = Color.White;
				this.Graphic.TextOverrideBackColor = Color.White;
				this.Graphic.TextOverrideRadius = 12f;
				this.Graphic.TextOverrideFontSize = 0.7f;
				this.Graphic.onDrawTextOverride += new OnDrawTextOverride(Graphic_onDrawTextOverride);
				this.Graphic.onBeforeDrawTextOverride += new OnBeforeDrawTextOverride(Graphic_onBeforeDrawTextOverride);
				this.Graphic.onBeforeDrawTextOverrideText += new OnBeforeDrawTextOverrideText(Graphic_onBeforeDrawTextOverrideText);
				// Connect has to run before RecomputePossibleTracks and Render, because both read
				// TrackIndex and it stays null until Connect builds it.
				this.Connect();
				// If tracks were passed in, this replaces the initial candidates with the tracks
				// reachable from the last of them.
				this.RecomputePossibleTracks();
				this.Render();
			}
			timer.Start();
		}
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the timer is released, and only on an explicit Dispose; the finalizer path does
		/// nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				if (timer != null) timer.Dispose();
			}
		}

		~DarkTerritoryEditor()
		{
			Dispose(false);
		}

		#endregion
		#region Event Handling
		/// <summary>
		/// Starting with a no-op delegate means invoking it needs no null check, even after every
		/// outside subscriber has removed itself.
		/// </summary>
		private OnRedraw onRedraw__ = new OnRedraw(delegate(DarkTerritoryEditor a) { return; });
		public event OnRedraw onRedraw
		{
			add { onRedraw__ += value; }
			remove { onRedraw__ -= value; }
		}
		private OnPreviewStringChanged onPreviewStringChanged__ = new OnPreviewStringChanged(delegate(DarkTerritoryEditor a) { return; });
		public event OnPreviewStringChanged onPreviewStringChanged
		{
			add { onPreviewStringChanged__ += value; }
			remove { onPreviewStringChanged__ -= value; }
		}
		#endregion
		#region Public Read-only Properties
		/// <summary>
		/// Created on the first Render at the graphic's size and reused after that, never resized.
		/// </summary>
		public Bitmap CurrentRender { get; private set; }
		private SVGraphic Graphic { get; set; }
		public Size GraphicSize
		{
			get
			{
				Rectangle bounds = Graphic.Bounds;
				return new Size(bounds.Width, bounds.Height);
			}
		}
		private Dictionary<Track, Group> TrackIndex { get; set; }

		#endregion
		#region Public Properties
		/// <summary>
		/// Gives a new list of descriptions in selection order; a track can appear more than once,
		/// because AddTrack only refuses the track that is already last.
		/// </summary>
		public System.Collections.Generic.List<string> Tracks
		{
			get
			{
				System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
				foreach (Track t in tracks)
				{
					list.Add(t.Description);
				}
				return list;
			}
		}
		/// <summary>
		/// Joins friendly names in selection order, e.g. tracks named A then B give "A, B".
		/// </summary>
		public string PreviewString
		{
			get
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				foreach (Track t in tracks)
				{
					if (builder.Length > 0) builder.Append(", ");
					builder.Append(t.FriendlyName);
				}
				return builder.ToString();
			}
		}
		public int Count { get { return tracks.Count; } }
		/// <summary>
		/// Unlike ShowTrainIDs, this setter does not re-render; the change shows on the next
		/// Render.
		/// </summary>
		public bool ShowOtherOccupations
		{
			get { return this.showOtherOccupations; }
			set { this.showOtherOccupations = value; }
		}
		public bool ShowCurrentOccupations
		{
			get { return this.showCurrentOccupations; }
			set { this.showCurrentOccupations = value; }
		}
		private bool showTrainIDs;
		public bool ShowTrainIDs
		{
			get { return showTrainIDs; }
			// While this is true, timer ticks neither toggle Blink nor render, so the candidates
			// stop flashing.
			set
			{
				showTrainIDs = value;
				Render();
			}
		}
		private NetworkStack stack;
		public NetworkStack Stack
		{
			get { return stack; }
			// Handlers are detached from the old stack's access and stack tracks before they are
			// attached to the new one. This way a descriptor change on any track of the current
			// stack triggers exactly one Render. The new delegate instances compare equal to the
			// ones added, so the removal works.
			set
			{
				if (stack != null)
				{
					foreach (NetworkStack.AccessTrack t in stack.Access)
					{
						t.Track.onRealDescriptorChange -= new RealDescriptorChange(Track_onRealDescriptorChange);
					}

					foreach (NetworkStack.StackTrack t in stack.Tracks)
					{
						t.Track.onRealDescriptorChange -= new RealDescriptorChange(Track_onRealDescriptorChange);
					}
				}

				if (value != null)
				{
					foreach (NetworkStack.AccessTrack t in value.Access)
					{
						t.Track.onRealDescriptorChange += new RealDescriptorChange(Track_onRealDescriptorChange);
					}

					foreach (NetworkStack.StackTrack t in value.Tracks)
					{
						t.Track.onRealDescriptorChange += new RealDescriptorChange(Track_onRealDescriptorChange);
					}
				}

				stack = value;
			}
		}

		void Track_onRealDescriptorChange(Track sender)
		{
			Render();
		}
		#endregion
		#region Private data members
		private List<Track> tracks = new List<Track>();
		/// <summary>
		/// Candidates for the next selection, filled by ComputePossibleForTrack or by the
		/// constructor.
		/// </summary>
		private List<Track> PossibleTracks = new List<Track>();
		/// <summary>
		/// When nothing is selected and this holds exactly one track, the candidates are worked out
		/// from that track.
		/// </summary>
		public List<Track> OccupiedTracks = new List<Track>();
		private List<Track> OtherOccupations = new List<Track>();
		private bool Blink;
		private Timer timer = new Timer();
		private void timer_Tick(object sender, EventArgs e)
		{
			if (ShowTrainIDs) return;
			Blink = !Blink;
			Render();
		}
		#endregion
		#region Private functions

		/// <summary>
		/// Render to the internal Bitmap
		/// </summary>
		private void Render()
		{
			// Label colours follow a fixed precedence: candidate first, then selected, otherwise a
			// translucent white. The whole SVG is then drawn at scale 1 and onRedraw subscribers
			// are told.
			if (CurrentRender == null) CurrentRender = new Bitmap(this.Graphic.Bounds.Size.Width, this.Graphic.Bounds.Size.Height);
			using (System.Drawing.Graphics g = Graphics.FromImage(CurrentRender))
			{
				#region Clear and re-color tracks
				g.Clear(Color.White);
				foreach (KeyValuePair<Track, Group> kvp in TrackIndex)
				{
					Track t = kvp.Key;
					Group grp = kvp.Value;
					// Candidates are checked first, so a track that is both selected and a
					// candidate flashes violet.
					if (PossibleTracks.Contains(t))
					{
						if (Blink) grp.TextOverrideBackColor = Color.Violet;
						else grp.TextOverrideBackColor = Compositing.Operations.Lighten(Color.Violet, 0.3);
					}
					else if (tracks.Contains(t))
					{
						// The last selected track gets light green; earlier selections get a
						// lightened green, so the end of the selection stands out.
						if (this.IsMostRecentlyAdded(t)) grp.TextOverrideBackColor = Color.LightGreen;
						else grp.TextOverrideBackColor = Compositing.Operations.Lighten(Color.Green, 0.2);
					}
					else grp.TextOverrideBackColor = Color.FromArgb(200, Color.White);
				}
				#endregion
				Common.svgops.Render.ToGraphics(this.Graphic, g, 1f);
			}
			this.onRedraw__(this);
		}
		/// <summary>
		/// Finds the track under the pointer and tells whether it may be selected next
		/// </summary>
		/// <param name="p"></param>
		/// <param name="hovered"></param>
		/// <returns></returns>
		public bool MouseMove(Point p, ref Track hovered)
		{
			// Returns true when a click on the hovered track would do something: anything starts
			// an empty selection, a candidate extends it, and the last selected track can be
			// removed with a right click.
			bool ret = false;
			hovered = TrackAt(p);
			if (hovered != null)
			{
				if (this.tracks.Count == 0) ret = true;
				else if (this.PossibleTracks.Count > 0 && this.PossibleTracks.Contains(hovered)) ret = true;
				else if (this.tracks[this.tracks.Count - 1] == hovered) ret = true;
			}
			return ret;
		}
		public void MouseDown(Point p, MouseButtons mouseButtons)
		{
			Track t = TrackAt(p);
			if (t != null)
			{
				if (mouseButtons == MouseButtons.Left)
				{
					bool add = false;

					// With an empty selection any hit track may start it; after that only a
					// candidate is accepted.
					if (tracks.Count > 0)
					{
						if (PossibleTracks.Contains(t))
						{
							add = true;
						}
					}
					else
					{
						add = true;
					}
					if (add) AddTrack(t);
				}
				else if (mouseButtons == MouseButtons.Right)
				{
					// Has an effect only when the clicked track is the last one selected.
					RemoveTrack(t);
				}
				// Re-renders after any hit, even when nothing changed.
				this.Render();
			}
		}
		private void RemoveTrack(Track track)
		{
			if (IsMostRecentlyAdded(track))
			{
				tracks.RemoveAt(tracks.Count - 1);
				this.RecomputePossibleTracks();
				this.onPreviewStringChanged__(this);
			}
		}
		private void AddTrack(Track track)
		{
			if (!IsMostRecentlyAdded(track))
			{
				tracks.Add(track);
				this.BlinkInitialTracks = false;
				this.RecomputePossibleTracks();
				this.onPreviewStringChanged__(this);
			}
		}
		/// <summary>
		/// True only when the track is the last entry; the Contains check keeps an empty list from
		/// indexing at -1.
		/// </summary>
		private bool IsMostRecentlyAdded(Track track)
		{
			bool ret = false;
			if (tracks.Contains(track)) if (tracks[tracks.Count - 1] == track) ret = true;
			return ret;
		}
		private Track TrackAt(Point point)
		{
			Track ret = null;
			foreach (KeyValuePair<Track, Group> kvp in this.TrackIndex)
			{
				// Only groups with exactly one element that already has computed text bounds can
				// be hit; if labels overlap, the last match found wins.
				if (kvp.Value.Elements.Count == 1 && kvp.Value.Elements[0].HasComputedTextBounds)
				{
					// The pointer is mapped back through the same scale of 1 that Render uses, so
					// hit tests line up with the bitmap.
					PointF p = Common.svgops.Math.InverseScale(Graphic, new PointF(point.X, point.Y), 1f);
					if (kvp.Value.Elements[0].TestHit(p))
					{
						ret = kvp.Key;
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Undoes the last selection whatever track it is, unlike a right click, which must land on
		/// that track.
		/// </summary>
		public void RemoveOne()
		{
			if (this.tracks.Count > 0)
			{
				tracks.RemoveAt(tracks.Count - 1);
				this.onPreviewStringChanged__(this);
				RecomputePossibleTracks();
				this.Render();
			}
		}
		private void RecomputePossibleTracks()
		{
			// For example, after picking X the candidates become the route ends reachable from X's
			// virtual signals; removing X again with the occupied list empty clears them.
			if (tracks.Count > 0)
			{
				Track t = tracks[tracks.Count - 1];
				ComputePossibleForTrack(t);
			}
			else if (!this.BlinkInitialTracks)
			{
				this.PossibleTracks.Clear();
			}

			// With nothing selected and one occupied track, its reachable tracks replace the
			// candidates, even the initial ones kept by BlinkInitialTracks.
			if (tracks.Count == 0)
			{
				if (OccupiedTracks.Count == 1)
				{
					// with a single occupied track, offer the tracks reachable from it.
					ComputePossibleForTrack(OccupiedTracks[0]);
				}
			}
		}
		private void ComputePossibleForTrack(Track t)
		{
			// Only virtual signals at either end contribute routes; a track without them leaves
			// the candidate list empty.
			Signal l = t.Signal(Direction.Left);
			Signal r = t.Signal(Direction.Right);
			List<Interlocking.Route> routes = new List<Interlocking.Route>();
			if (l != null) if (l.IsVirtual) routes.AddRange(this.simulation.routeList.FindVirtualRoutes(l));
			if (r != null) if (r.IsVirtual) routes.AddRange(this.simulation.routeList.FindVirtualRoutes(r));

			this.PossibleTracks.Clear();
			foreach (Interlocking.Route route in routes)
			{
				// Route ends not drawn on this map are skipped, since they could never be clicked.
				// A track reached by both signals may be listed twice.
				if (this.TrackIndex.ContainsKey(route.LastTrack)) PossibleTracks.Add(route.LastTrack);
			}
		}
		/// <summary>
		/// Draws the occupation markings and the track name or occupying trains inside the box.
		/// </summary>
		/// <param name="boxBounds">The rectangle in which to draw the box around the text (and which will be colored in the color found in the chosen style properties</param>
		/// <param name="textBounds">The rectangle in which the text will be drawn</param>
		private void Graphic_onBeforeDrawTextOverrideText(Group grp, System.Drawing.Graphics g, System.Drawing.RectangleF boxBounds, System.Drawing.RectangleF textBounds, SVGDrawEventArgs args)
		{
			// Turning off the default drawing makes this handler responsible for the whole label
			// content.
			args.DrawDefault = false; //We use our own text drawing routine.
			#region

			Track t = TrackFromGroup(grp);
			RectangleF bounds = boxBounds;

			// draw red hatched area for track occupations
			if ((this.ShowCurrentOccupations && OccupiedTracks.Contains(t))
			|| (this.ShowTrainIDs && t.Occupied))
			{
				// Red hatching marks a track either listed as occupied when current occupations
				// are shown, or occupied in the simulation while train IDs are shown.
				using (HatchBrush br = new HatchBrush(HatchStyle.ForwardDiagonal, Color.Red, Color.Transparent))
				{
					using (Pen pn = new Pen(Color.Red, 2))
					{
						g.FillRoundRectangle(br, bounds, Graphic.TextOverrideRadius);
						g.DrawRoundRectangle(pn, bounds, Graphic.TextOverrideRadius);
					}
				}
			}

			// draw orange hatched area for other occupations
			if (this.ShowOtherOccupations && OtherOccupations.Contains(t))
			{
				// The orange layer is drawn after the red one, so a track in both lists shows both
				// hatchings.
				Color otherOccColor = Compositing.Operations.Darken(Color.Orange, 0.85);
				using (HatchBrush br = new HatchBrush(HatchStyle.BackwardDiagonal, otherOccColor, Color.Transparent))
				{
					using (Pen pn = new Pen(otherOccColor, 2))
					{
						g.FillRoundRectangle(br, bounds, Graphic.TextOverrideRadius);
						g.DrawRoundRectangle(pn, bounds, Graphic.TextOverrideRadius);
					}
				}
			}

			// Draw either the occupying train names or the track name
			float MinHeight = boxBounds.Height * 0.5f * Graphic.TextOverrideFontSize;
			using (System.Drawing.SolidBrush br = new SolidBrush(Color.FromArgb(127, Color.White)))
				if (ShowTrainIDs && t.Occupied)
				{
					String s = t.OccupyingTrainsFormatted;
					float fitSize = 10;
					PointF pt = new PointF();
					// FitText gives a size and position that fit the train text in the box; the
					// size is then cut to 80%, and below 12 pixels a light backing is added for
					// legibility.
					g.FitText(s, bounds, FontFamily.GenericSansSerif, out fitSize, out pt);
					float sz = fitSize * 0.8f;
					using (Font ft = new Font(FontFamily.GenericSansSerif, sz, GraphicsUnit.Pixel))
					{
						if (sz < 12)
						{
							br.Color = Color.FromArgb(200, Color.White);
							g.FillRoundRectangle(br, new RectangleF(pt, g.MeasureString(s, ft)), 3f);
						}
						g.DrawString(s, ft, Brushes.Black, pt);
					}
				}
				else
				{
					// Font size is half the box height times the override scale, e.g. a 40-unit
					// box at 0.7 gives 14 points.
					using (Font stdfont = new Font(FontFamily.GenericSansSerif, MinHeight))
					{
						SizeF trackNameSz = g.MeasureString(t.FriendlyName, stdfont);
						// The name is right-aligned with a margin of 5% of the width and centred
						// vertically. E.g. at width 100 and text width 40, x = X + 60 - 5 = X +
						// 55.
						PointF stdpnt = new PointF(boxBounds.X + (boxBounds.Width - trackNameSz.Width) - (boxBounds.Width * 0.05f), boxBounds.Y + ((boxBounds.Height - trackNameSz.Height) / 2f));
						g.FillRoundRectangle(br, new RectangleF(new PointF(stdpnt.X - 1, stdpnt.Y - 1), trackNameSz), 6f);
						g.DrawString(t.FriendlyName, stdfont, Brushes.Black, stdpnt);
					}
				}
			#endregion
		}
		private void Graphic_onBeforeDrawTextOverride(Group grp, System.Drawing.Graphics g, System.Drawing.RectangleF bounds)
		{
			// We do this to get a custom box drawn in colors that match selection/potential status
		}
		private void Graphic_onDrawTextOverride(Group grp, System.Drawing.Graphics g, System.Drawing.RectangleF bounds)
		{
			// Draws the track's positions in the selection in the top-left corner of the label; a
			// track that is not selected gets an empty string and nothing is drawn.
			string text = GetIndices(grp);
			if (text != string.Empty)
			{
				using (Font computeFont = new Font(FontFamily.GenericSansSerif, 11f))
				{
					// Text longer than 10 characters keeps its last 7 after "...", giving exactly
					// 10.
					if (text.Length > 10) text = "..." + text.Substring(text.Length - 7);
					int x = 4;
					int y = 4;
					SizeF sz = g.MeasureString(text, computeFont);
					PointF pt = new PointF(x + bounds.Location.X, y + bounds.Location.Y);
					using (SolidBrush br = new SolidBrush(Color.FromArgb(200, Color.Black)))
					{
						g.FillRoundRectangle(br, new RectangleF(pt, sz), 5f);
					}
					g.DrawString(text, computeFont, Brushes.White, pt);
				}
			}
		}
		/// <summary>
		/// Collects zero-based positions of the group's track in the selection. Beyond three it
		/// shows only the last two, e.g. positions 0, 2, 4, 6 give "... 4, 6".
		/// </summary>
		private string GetIndices(Group grp)
		{
			string ret = "";
			Track t = TrackFromGroup(grp);
			List<int> idxs = new List<int>();
			if (t != null)
			{
				for (int i = 0; i < tracks.Count; i++)
				{
					if (t == tracks[i])
					{
						idxs.Add(i);
					}
				}
			}

			if (idxs.Count > 3)
			{
				ret = "... " + idxs[idxs.Count - 2] + ", " + idxs[idxs.Count - 1];
			}
			else if (idxs.Count <= 3)
			{
				for (int i = 0; i < idxs.Count; i++)
				{
					if (i > 0) ret += ", ";
					ret += idxs[i];
				}
			}

			return ret;
		}
		private Track TrackFromGroup(Group grp)
		{
			// A linear reverse lookup in TrackIndex; returns null for a group that was not
			// registered by Connect.
			Track ret = null;

			Dictionary<Track, Group>.Enumerator tenum = this.TrackIndex.GetEnumerator();
			while (tenum.MoveNext())
			{
				if (grp == tenum.Current.Value)
				{
					ret = tenum.Current.Key;
					break;
				}
			}

			return ret;
		}
		/// <summary>
		/// connects elements in the SVGraphic without compiling a dictionary of names.
		/// </summary>
		private void Connect()
		{
			// Only subgroups of a top-level group with ID "DESCRIPTORS" are used; "TRACK_12A"
			// loses its six-character prefix and is looked up as "12A". A second group resolving
			// to the same track makes Dictionary.Add throw.
			string sz;
			TrackIndex = new Dictionary<Track, Group>();
			// For tracks:
			foreach (Group grp in this.Graphic.Groups)
			{
				if (grp.ID == "DESCRIPTORS")
				{
					foreach (Group g in grp.SubGroups)
					{
						if (g.ID.StartsWith("TRACK_"))
						{
							sz = g.ID.Substring(6);
							Track t = simulation.TrackByDescription(sz);
							if (t != null)
							{
								foreach (Element e in g.Elements)
								{
									e.AllowsTextOverride = true;
								}
								TrackIndex.Add(t, g);
								// The first element's override text is set to the friendly name,
								// which the text override handlers then draw.
								g.Elements[0].TextOverride = t.FriendlyName;
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
