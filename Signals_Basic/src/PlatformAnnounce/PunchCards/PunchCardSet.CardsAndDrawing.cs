/*
 * A Windows Forms control that shows a circular set of punch cards on one picture box, drawing the
 * current card over a randomly chosen background and an up or down arrow that switches between
 * minimal and full rendering. Cards come in through AddRange, InsertCard or Add, and mouse clicks
 * or the wheel browse them by moving the queue's current position and redrawing. Every draw paints
 * straight onto canvas.Image, so that image is shared state: each Draw method either clears it or
 * paints over it, then calls Invalidate to repaint. The mouse handlers update showingMinimum and
 * the Arrow property, and the property's setter redraws only when the arrow state changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Common.Helpers;
using RenviRen.Gameplay.PunchCards;
using System.Windows.Forms;

namespace Signals_Basic.PlatformAnnounce.PunchCards
{
	public partial class PunchCardSet : UserControl
	{
		private const int NUM_BACKGROUNDS = 3;

		private enum ArrowState
		{
			Hidden,
			Up,
			UpFaded,
			Down,
			DownFaded,
		}

		/// <summary>
		/// Direction that will be Browsed.
		/// Forward: A ---> Z ---> A ---> Z    etc...
		/// Backward: A <--- Z <--- A <--- Z  etc...
		/// </summary>
		internal enum BrowseDirection
		{
			Forward,
			Backward,
		}

		/// <summary>
		/// Hit areas for the two arrows; the arrow bitmaps are also drawn scaled into these same
		/// rectangles.
		/// </summary>
		private Rectangle ARROWRECT_UP = new Rectangle(96, 71, 62, 62);
		private Rectangle ARROWRECT_DOWN = new Rectangle(96, 143, 62, 62);

		private System.ComponentModel.IContainer components = null;
		private PictureBox canvas;

		/// <summary>
		/// True while the current card is drawn minimal; a click on the up arrow clears it and a
		/// click on the down arrow sets it again.
		/// </summary>
		private bool showingMinimum = true;
		private CircularQueue<PunchCard> queue;

		Random rand;

		Bitmap BK1 = new Bitmap(PCResources._1);
		Bitmap BK2 = new Bitmap(PCResources._2);
		Bitmap BK3 = new Bitmap(PCResources._3);
		Bitmap CurrentBackground;
		Bitmap ARROW_DOWN_FADED = new Bitmap(PCResources.gloss_arrow_down_faded);
		Bitmap ARROW_DOWN = new Bitmap(PCResources.gloss_arrow_down);
		Bitmap ARROW_UP_FADED = new Bitmap(PCResources.gloss_arrow_up_faded);
		Bitmap ARROW_UP = new Bitmap(PCResources.gloss_arrow_up);
		ArrowState arrow;



		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public PunchCardSet()
		{
			AutoScaleMode = AutoScaleMode.None;
			InitializeComponent();
			rand = new Random();
			queue = new CircularQueue<PunchCard>();
		}

		private bool IsSortedInitially { get; set; }

		/// <summary>
		/// Sorts by SortingNumber when IsSortedInitially is set, otherwise by Time, then selects
		/// and draws the first card whose Time is strictly after currentTime; if no card is later,
		/// the position and canvas are left as they were.
		/// </summary>
		public void Sort(DateTime currentTime)
		{
			// sort them any way you want.
			if (IsSortedInitially)
				queue.Sort(CardSorterNumber);
			else
				queue.Sort(CardSorterDateTime);


			// select the card immediately following current time
			foreach (var card in queue)
			{
				if (card.Time > currentTime)
				{
					this.SetCard(queue.IndexOf(card));
					this.DrawCurrentCard(PunchCard.RenderType.Minimal, true);
					return;
				}
			}
		}

		public PunchCard GetCurrentCard()
		{
			return queue.Current;
		}

		private static int CardSorterDateTime(PunchCard A, PunchCard B)
		{
			return A.Time.CompareTo(B.Time);
		}

		private static int CardSorterNumber(PunchCard A, PunchCard B)
		{
			return A.SortingNumber.CompareTo(B.SortingNumber);
		}

		public PunchCardSet(List<PunchCard> cards)
		{
			InitializeComponent();
			rand = new Random();
			queue = new CircularQueue<PunchCard>();
			AddRange(cards);
		}

		/// <summary>
		/// Enqueues every card and, if the set is then non-empty, resets the position to index 0
		/// and redraws with a fresh background.
		/// </summary>
		public void AddRange(IEnumerable<PunchCard> cards)
		{
			foreach (PunchCard card in cards)
				queue.Enqueue(card);
			if (queue.Count > 0)
			{
				SetCard(0);
				DrawCurrentCard(PunchCard.RenderType.Minimal, true);
			}
		}

		/// <summary>
		/// Returns null when the set is empty; after a removal it redraws the new current card, or
		/// the blank image once the last card is gone.
		/// </summary>
		public PunchCard RemoveCard()
		{
			PunchCard toRemove = null;

			if (Count > 0)
				toRemove = queue.Dequeue();

			if (Count > 0)
				DrawCurrentCard(PunchCard.RenderType.Minimal, true); // need to update the reference to its succesor
			else
				DrawEmpty();

			return toRemove;
		}

		public void InsertCard(PunchCard card)
		{
			queue.Enqueue(card);
			DrawCurrentCard(PunchCard.RenderType.Minimal, true);
		}


		public int Count
		{ get { return queue.Count; } }



		/// <summary>
		/// A positive delta browses forward and a negative one backward, while zero only refreshes
		/// the arrow; the view is always forced back to minimal first.
		/// </summary>
		internal void MoveMouseWheel(Point Location, int delta)
		{
			showingMinimum = true;

			if (delta > 0)
				this.BrowseCards(BrowseDirection.Forward);
			else if (delta < 0)
				this.BrowseCards(BrowseDirection.Backward);

			RecheckArrow(Location);
			DrawArrow(Arrow);
		}
		/// <summary>
		/// With erase set, the canvas is cleared and a new random background is picked, which is
		/// drawn only when more than one card exists. The rendered card is disposed after drawing
		/// and aligned to the bottom, 3 px from the left. Nothing is drawn or invalidated when
		/// there is no current card.
		/// </summary>
		private void DrawCurrentCard(PunchCard.RenderType type, bool erase)
		{
			if (queue.Current != null)
			{
				using (Graphics g = Graphics.FromImage(canvas.Image))
				{
					if (erase)
					{
						g.Clear(Color.Transparent);
						CurrentBackground = GetRandomBackground();
						if (CurrentBackground != null && queue.Count > 1)
							g.DrawImage(CurrentBackground, OffsetHeight());
					}
					using (Bitmap cr = queue.Current.Render(type))
						g.DrawImage(cr, new Point(3, canvas.Height - cr.Height));
				}
				canvas.Invalidate();
			}
		}

		/// <summary>
		/// Always clears the canvas but keeps CurrentBackground, so arrow-driven redraws don't
		/// change the background; it invalidates even without a current card.
		/// </summary>
		private void DrawCurrentCard(PunchCard.RenderType type)
		{
			if (queue.Current != null)
			{
				using (Graphics g = Graphics.FromImage(canvas.Image))
				{
					g.Clear(Color.Transparent);

					if (CurrentBackground == null)
						CurrentBackground = GetRandomBackground();
					if (queue.Count > 1)
						g.DrawImage(CurrentBackground, OffsetHeight());

					using (Bitmap cr = queue.Current.Render(type))
						g.DrawImage(cr, new Point(3, canvas.Height - cr.Height));
				}
			}
			canvas.Invalidate();
		}

		/// <summary>
		/// rand.Next(0, NUM_BACKGROUNDS) yields 0 to 2, so each of the three backgrounds is equally
		/// likely.
		/// </summary>
		private Bitmap GetRandomBackground()
		{
			switch (rand.Next(0, NUM_BACKGROUNDS))
			{
				case 0: return BK1;
				case 1: return BK2;
				case 2: return BK3;
				default:
					return BK1;
			}
		}
		/// <summary>
		/// Call only once the control no longer draws, since the draw methods keep using these
		/// bitmaps.
		/// </summary>
		public void Unload()
		{
			BK1.Dispose();
			BK2.Dispose();
			BK3.Dispose();
			ARROW_DOWN_FADED.Dispose();
			ARROW_DOWN.Dispose();
			ARROW_UP_FADED.Dispose();
			ARROW_UP.Dispose();
		}


		private Bitmap GetArrow(bool isDown, bool isFaded)
		{
			if (isDown)
				if (isFaded)
					return ARROW_DOWN_FADED;
				else
					return ARROW_DOWN;
			else
				if (isFaded)
					return ARROW_UP_FADED;
				else
					return ARROW_UP;
		}
		/// <summary>
		/// More cards give a smaller y offset, so the background sits higher and shows a taller
		/// stack: 5 cards give y=100, 25 give 60, and 80 or more give 0.
		/// </summary>
		private Point OffsetHeight()
		{
			int heighter = 0;

			if (queue.Count < 4)
				heighter = 113;
			else if (queue.Count < 8)
				heighter = 100;
			else if (queue.Count < 12)
				heighter = 90;
			else if (queue.Count < 20)
				heighter = 80;
			else if (queue.Count < 30)
				heighter = 60;
			else if (queue.Count < 50)
				heighter = 50;
			else if (queue.Count < 60)
				heighter = 35;
			else if (queue.Count < 70)
				heighter = 20;
			else if (queue.Count < 80)
				heighter = 10;

			return new Point(0, heighter);
		}
		private void DrawEmpty()
		{
			using (Graphics g = Graphics.FromImage(canvas.Image))
			{
				g.Clear(Color.Transparent);
				g.DrawImage(PCResources.blank,
					new Point(0, 0));
			}
			canvas.Invalidate();
		}

		private void SetCard(int index) { queue.SetCurrent(index); }

		/// <summary>
		/// Unlike InsertCard, this does not redraw; the caller must trigger a draw, for example
		/// through Sort.
		/// </summary>
		public void Add(PunchCard card)
		{
			queue.Enqueue(card);
		}

		public void Clear()
		{
			queue.Clear();
		}
		/// <summary>
		/// Drains the queue into a list in dequeue order and leaves the blank image showing.
		/// </summary>
		public IEnumerable<PunchCard> RemoveAll()
		{
			List<PunchCard> list = new List<PunchCard>();
			while (queue.Count > 0)
				list.Add(queue.Dequeue());
			DrawEmpty();
			return list;
		}
		public void InsertTestCards(int count)
		{
		}
		/// <summary>
		/// In minimal mode, a click inside the up arrow with any button expands the card; otherwise
		/// a left click browses forward and a right click backward. In full mode only a click on
		/// the down arrow collapses the card. The arrow is redrawn afterwards because an erasing
		/// draw wipes it.
		/// </summary>
		private void canvas_MouseDown(object sender, MouseEventArgs e)
		{
			if (showingMinimum)
			{
				if (ARROWRECT_UP.Contains(e.Location))
				{
					showingMinimum = false;
					this.DrawCurrentCard(PunchCard.RenderType.Full, false);
				}
				else if (e.Button == MouseButtons.Left)
				{
					BrowseCards(BrowseDirection.Forward);
				}
				else if (e.Button == MouseButtons.Right)
				{
					BrowseCards(BrowseDirection.Backward);
				}
			}
			else
			{
				if (this.ARROWRECT_DOWN.Contains(e.Location))
				{
					showingMinimum = true;
					this.DrawCurrentCard(PunchCard.RenderType.Minimal, true);
				}
			}


			RecheckArrow(e.Location);
			DrawArrow(Arrow);
		}

		/// <summary>
		/// Moves only when queue.HasNext; each move redraws minimal with a new background.
		/// </summary>
		internal void BrowseCards(BrowseDirection direction)
		{
			if (queue.HasNext)
			{
				if (direction == BrowseDirection.Forward)
				{
					queue.Next();
					this.DrawCurrentCard(PunchCard.RenderType.Minimal, true);
				}
				else
				{
					queue.Previous();
					this.DrawCurrentCard(PunchCard.RenderType.Minimal, true);
				}
			}
		}

		/// <summary>
		/// Numbers cards 1..n in enumeration order, so a later number-based Sort reproduces this
		/// order.
		/// </summary>
		internal void AssignSortingNumbers()
		{
			var en = queue.GetEnumerator();
			int number = 1;
			while (en.MoveNext())
			{
				en.Current.SortingNumber = number;
				number++;
			}
			this.DrawCurrentCard(PunchCard.RenderType.Minimal, true);
		}
		/// <summary>
		/// On a change only, the card is redrawn without a new background and then the arrow is
		/// drawn; Hidden draws nothing, which removes the arrow.
		/// </summary>
		private ArrowState Arrow
		{
			get { return arrow; }
			set
			{
				if (arrow != value)
				{
					arrow = value;
					DrawCurrentCard(showingMinimum ? PunchCard.RenderType.Minimal : PunchCard.RenderType.Full);
					DrawArrow(value);
				}
			}
		}
		private void DrawArrow(ArrowState value)
		{


			switch (value)
			{
				case ArrowState.Up: this.DrawArrow(false, false); break;
				case ArrowState.UpFaded: this.DrawArrow(false, true); break;
				case ArrowState.Down: this.DrawArrow(true, false); break;
				case ArrowState.DownFaded: this.DrawArrow(true, true); break;
				default:
					break;
			}
		}
		private void canvas_MouseMove(object sender, MouseEventArgs e)
		{
			this.RecheckArrow(e.Location);
		}

		private void RecheckArrow(Point Location)
		{
			if (this.showingMinimum)
				if (ARROWRECT_UP.Contains(Location))
					this.Arrow = ArrowState.Up;
				else
					this.Arrow = ArrowState.UpFaded;
			else
			{
				if (ARROWRECT_DOWN.Contains(Location))
					this.Arrow = ArrowState.Down;
				else
					this.Arrow = ArrowState.DownFaded;
			}
		}

		/// <summary>
		/// Paints the arrow over whatever is on the canvas without clearing it, and skips drawing
		/// when there is no current card.
		/// </summary>
		private void DrawArrow(bool drawDown, bool drawFade)
		{
			if (queue.Current != null)
			{
				using (Graphics g = Graphics.FromImage(canvas.Image))
				{
					g.DrawImage(GetArrow(drawDown, drawFade), drawDown ? ARROWRECT_DOWN : ARROWRECT_UP);
				}
				canvas.Invalidate();
			}
		}

		/// <summary>
		/// Setting Hidden redraws the card, which clears the arrow when the pointer leaves.
		/// </summary>
		private void canvas_MouseLeave(object sender, EventArgs e)
		{
			this.Arrow = ArrowState.Hidden;
		}

		private void canvas_MouseHover(object sender, EventArgs e)
		{
		}
	}
}
