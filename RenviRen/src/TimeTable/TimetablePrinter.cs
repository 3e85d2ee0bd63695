#region Header
//---------------------------------------------
// FILE: TimetablePrinter.cs
//---------------------------------------------
//-------------------------------------
// namespaces
//-------------------------------------
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using RenviRen.MovementOrders;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen;
using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using System.Windows.Forms;
#endregion
namespace RenviRen.TimeTable
{
	using Direction = RenviRen.Vehicles.Direction;

	/// <summary>
	/// Prints a paginated timetable in which each selected train gets a block with its ID, route,
	/// running days, train metrics, remarks, stops, movement orders and consist. BeginPrint sets
	/// the language tables, then filters and sorts the trains into TrainsBeingPrinted, then starts
	/// the PrintDocument. Each PrintPage event lays out trains from CurrentPage onward. Every train
	/// goes through PrintTrain twice: once only to measure its height and once to draw it. The
	/// helpers share one RectangleF passed by ref, and each places its text relative to the
	/// rectangle the previous helper left behind. CurrentPage holds the job's position between page
	/// events and goes back to zero after the last train.
	/// </summary>
	public class TimetablePrinter
	{
		/// <summary>
		/// The colours are static, so a change to any of them applies to every printer instance.
		/// </summary>
		private static System.Drawing.Color COLOR_HEADING = Color.Black;
		private static System.Drawing.Color COLOR_METRICS = Color.Black;
		private static System.Drawing.Color COLOR_TRAINID = Color.Black;
		private static System.Drawing.Color COLOR_DAYSBORDER = Color.Black;
		private static System.Drawing.Color COLOR_DAYSABBR = Color.Black;
		private static System.Drawing.Color COLOR_MOPHRASE = Color.Black;
		private static System.Drawing.Color COLOR_STOPS = Color.Black;
		private static System.Drawing.Color COLOR_ROUTE = Color.Black;
		private static System.Drawing.Color COLOR_CONSIST = Color.Black;
		private static System.Drawing.Color COLOR_REMARKS = Color.Black;

		/// <summary>
		/// The float and most int sizes are font sizes in points. SIZE_DAYSBORDER is a pen width
		/// and SIZE_DAYBOX is the side of one day cell in drawing units, so the week grid is 7 × 75
		/// = 525 units wide.
		/// </summary>
		private const float SIZE_HEADING = 14f;
		private const float SIZE_TRAINID = 18f;
		private const float SIZE_METRICS = 10f;
		private const float SIZE_DAYSBORDER = 3f;
		private const int SIZE_DAYSABBR = 9;
		private const int SIZE_DAYBOX = 75;
		private const int SIZE_MOPHRASE = 10;
		private const int SIZE_STOPS = 10;
		private const int SIZE_ROUTE = 10;
		private const int SIZE_CONSIST = 10;
		private const int SIZE_REMARKS = 10;
		private const int SIZE_FOOTER = 12;

		/// <summary>
		/// Maps English keys to printed labels for the chosen language. InitLanguage fills it and
		/// Loc reads it.
		/// </summary>
		private Dictionary<string, string> LangLookup;
		/// <summary>
		/// This field is static and ordered Monday first, so index i matches the day that Runs(i,
		/// …) tests. The last language set applies to all instances.
		/// </summary>
		private static List<string> DAYABBRS;

		/// <summary>
		/// The simulation.
		/// </summary>
		private Sim Simulation;

		/// <summary>
		/// The print object
		/// </summary>
		private PrintDocument printDoc;

		/// <summary>
		/// 	Gets whether we can print a draft... 
		/// </summary>
		public bool CanPrint
		{
			// Printing is allowed only when CurrentPage is zero, that is, when no job is partway
			// through its pages.
			get
			{
				bool val = true;

				if (CurrentPage != 0) { val = false; }

				return val;
			}
		}

		/// <summary>
		/// Indexes into TrainsBeingPrinted rather than counting pages. It counts the trains already
		/// printed in the running job.
		/// </summary>
		private int CurrentPage;

		/// <summary>
		/// Filled by SortAndFilter, already sorted and without duplicates. It is read one entry per
		/// train across page events.
		/// </summary>
		private List<TimeTableItem> TrainsBeingPrinted;

		private void InitLanguage(string lang)
		{
			// Upper-casing makes "de" and "DE" equivalent. Any value other than NL or DE gets the
			// English labels.
			lang = lang.ToUpperInvariant();

			if (lang == "NL")
			{
				LangLookup = new Dictionary<string, string>
				{
					{"Timetable Stops", "Tijdtafel:"},
					{"Movement Orders", "Rangeeropdrachten"},
					{"Length", "Lengte"},
					{"Max Speed", "Max. snelheid"},
					{"Total Power", "totaal vermogen"},
					{"tonnes", "ton"},
					{"Mass", "Treinmassa"},
					{"Consist", "Samenstelling"},
					{"Cars", "Wagens"},
					{"Remarks", "Opmerkingen"}
				};
			}
			else if (lang == "DE")
			{
				LangLookup = new Dictionary<string, string>
				{
					{"Timetable Stops", "Fahrplan"},
					{"Movement Orders", "Rangieraufträge"},
					{"Length", "Gesamtzuglänge"},
					{"Max Speed", "Höchstgeschw."},
					{"Total Power", "Gesamtleistung"},
					{"tonnes", "Ton"},
					{"Mass", "Zugmasse"},
					{"Consist", "Zugbildung"},
					{"Cars", "Wagen"},
					{"Remarks", "Bemerkungen"}
				};
			}
			else //EN, etc
			{
				LangLookup = new Dictionary<string, string>
				{
					{"Timetable Stops", "Timetable"},
					{"Movement Orders", "Movement Orders"},
					{"Length", "Length"},
					{"Max Speed", "Max Speed"},
					{"Total Power", "Total Power"},
					{"tonnes", "tons"},
					{"Mass", "Mass"},
					{"Consist", "Consist"},
					{"Cars", "Cars"},
					{"Remarks", "Remarks"}
				};
			}
		}

		private void InitDays(string lang)
		{
			lang = lang.ToUpperInvariant();

			if (lang == "NL")
			{
				DAYABBRS = new List<string>
				{
					"MA", "DI", "WO", "DO", "VR", "ZA", "ZO"
				};
			}
			else if (lang == "DE")
			{
				DAYABBRS = new List<string>
				{
					"MO", "DI", "MI", "DO", "FR", "SA", "SO"
				};
			}
			else //EN, etc
			{
				DAYABBRS = new List<string>
				{
					"MO", "TU", "WE", "TH", "FR", "SA", "SU"
				};
			}
		}

		/// <summary>
		/// Sends the document with whatever language, train list and CurrentPage are already set.
		/// It does none of the setup that BeginPrint does.
		/// </summary>
		internal void Print(PrinterSettings settings)
		{
			printDoc.PrinterSettings = settings;
			printDoc.Print();
		}

		public TimetablePrinter()
		{
			printDoc = new PrintDocument();
			// The handler is attached once per instance. Each Print call raises it once per page
			// until HasMorePages stays false.
			printDoc.PrintPage += new PrintPageEventHandler(printDoc_PrintPage);
		}

		void printDoc_PrintPage(object sender, PrintPageEventArgs e)
		{
			int maximumPages = TrainsBeingPrinted.Count;

			int vertOffset = 0;

			int bottomold = 0;

			// With DpiY 600, scale is 3. A measured bottom of 2700 then compares as 900 against
			// PageBounds.Height − 100, for example 1100 − 100 = 1000, so the train fits.
			e.Graphics.PageUnit = GraphicsUnit.Document;

			int nrtrains = 0;

			float scale = e.Graphics.DpiY / 200f;

			// This band at the bottom of the page, in PageBounds units, is kept free for the
			// footer text.
			float footer = 100f;

			// Each train is laid out twice: a measuring pass with print false, then a drawing
			// pass. If the measured bottom would run into the footer band, the train is deferred
			// to the next page without drawing anything, unless it is the first on the page.
			while (bottomold / scale <= (e.PageBounds.Height - footer) && CurrentPage < maximumPages)
			{
				TimeTableItem item = TrainsBeingPrinted[CurrentPage];

				PrintTrain(e.Graphics, e.PageBounds, vertOffset, item, false, out bottomold);

				// A single train taller than the usable page area is still drawn when it is the
				// first on the page, so the job always moves on to the next train.
				if (!(bottomold / scale <= (e.PageBounds.Height - footer)) && nrtrains > 0) { break; }

				// A divider goes only between trains on the same page, never above the first one.
				if (nrtrains > 0)
				{
					PrintDivider(e.Graphics, e.PageBounds, scale, vertOffset);
				}

				PrintTrain(e.Graphics, e.PageBounds, vertOffset, item, true, out bottomold);

				// The next train starts from this train's bottom, plus PrintTrain's top offset of
				// 50.
				vertOffset = bottomold;

				nrtrains++;

				CurrentPage++;
			}

			//now print the footer
			PrintFooter(e.Graphics, e.PageBounds, scale);

			// After the last train, CurrentPage returns to 0 so CanPrint is true again. With an
			// empty list the loop never runs, and one page with only the footer is printed.
			if (CurrentPage < maximumPages)
			{ e.HasMorePages = true; }
			else
			{ CurrentPage = 0; }
		}

		private void PrintFooter(System.Drawing.Graphics g, System.Drawing.Rectangle pageBounds, float scale)
		{
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_FOOTER))
			{
				int horOffset = 50;
				int offsetFromBottom = 50;

				Brush brush = Brushes.Gray;

				// "Ag" measures a line height that includes ascenders and descenders. The three
				// lines stack upward, so the disclaimer's top sits one line height plus 50 above
				// the scaled page bottom.
				SizeF textSize = g.MeasureString("Ag", f);
				g.DrawString(Application.ProductName, f, brush, new PointF(horOffset, (pageBounds.Height * scale) - (textSize.Height * 3) - offsetFromBottom));
				g.DrawString("Copyright 2010 Example Company Inc.", f, brush, new PointF(horOffset, (pageBounds.Height * scale) - (textSize.Height * 2) - offsetFromBottom));
				g.DrawString("NOT TO BE USED FOR REAL DISPATCHING PURPOSES", f, brush, new PointF(horOffset, (pageBounds.Height * scale) - (textSize.Height * 1) - offsetFromBottom));
			}
		}

		private void PrintDivider(System.Drawing.Graphics g, System.Drawing.Rectangle pageBounds, float scale, int vertOffset)
		{
			using (Pen p = new Pen(Brushes.Black, 6f))
			{
				p.EndCap = LineCap.Round;
				p.StartCap = LineCap.Round;
				// Drawn 25 units below the previous train's bottom, inside the 50-unit top gap of
				// the next train. It spans the scaled page width less 50 on each side.
				g.DrawLine(p, new PointF(50, vertOffset + 25), new PointF(scale * pageBounds.Width - 50, vertOffset + 25));
			}
		}

		/// <summary>
		/// Begins the printing process for a draft.
		/// </summary>
		public void BeginPrint(PrinterSettings settings, string language, List<TimeTableItem> list, RenviRen.Simulation.Sim simulation, string type)
		{
			// When a job is partway through, the call does nothing.
			if (CanPrint)
			{
				this.Simulation = simulation;
				// These must run before printing, because every page handler calls Loc and reads
				// DAYABBRS.
				InitDays(language);
				InitLanguage(language);
				CurrentPage = 0;

				// A copy of the caller's list is filtered. Exceptions from sorting, such as a
				// non-numeric train ID, arise here, outside the try block.
				SortAndFilter(new List<TimeTableItem>(list), type);
				printDoc.PrinterSettings = settings;
				try
				{
					// Errors raised by the print call are shown in a message box and not rethrown.
					printDoc.Print();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}

		/// <summary>
		/// Lays out one train in two columns from vertOffset + 50. The right column holds the route
		/// beside the ID, the day grid at x 1500, the metrics and the remarks. The left column
		/// holds stops, orders and consist. When print is false it only measures, and newVertOffset
		/// reports the bottom either way.
		/// </summary>
		private void PrintTrain(System.Drawing.Graphics g, System.Drawing.Rectangle PageBounds, int vertOffset, TimeTableItem item, bool print, out int newVertOffset)
		{
			RectangleF usedSpace = RectangleF.Empty;

			int horOffset = 50;

			int topOffset = 50;

			PrintTrainID(g, item, new PointF(horOffset, vertOffset + topOffset), ref usedSpace, print);

			// Saved so the left column can restart directly under the train ID after the right
			// column has moved usedSpace.
			float leftColumnHeight = usedSpace.Height;
			
			// Starts at the ID's right edge. PrintRoute bottom-aligns the text with the ID using
			// the incoming height.
			PrintRoute(g, item, new PointF(usedSpace.Right, usedSpace.Top), ref usedSpace, print);
			
			PrintDays(g, item, new PointF(1500, usedSpace.Top), ref usedSpace, print);
			
			// Placed 15 units below the day grid and left-aligned with it.
			PrintTrainMetrics(g, item, new PointF(usedSpace.Left, usedSpace.Bottom + 15f), ref usedSpace, print);

			if (!string.IsNullOrEmpty(item.TrainInstructions))
			{
				InsertHeading(g, Loc("Remarks"), new PointF(usedSpace.Left - 15f, usedSpace.Bottom + 15), ref usedSpace, print);
				PrintRemarks(g, item, new PointF(usedSpace.Left - 15f, usedSpace.Bottom + 5f), ref usedSpace, print);
			}

			// The width of 1 is only a placeholder. What matters is that Bottom equals the ID's
			// bottom, so the stops heading follows it.
			usedSpace = new RectangleF(new PointF(horOffset, vertOffset + topOffset), new SizeF(1, leftColumnHeight));

			if (item.PlatformStops.Count > 0)
			{
				InsertHeading(g, Loc("Timetable Stops"), new PointF(horOffset, usedSpace.Bottom), ref usedSpace, print);
				PrintPlatformStops(g, item, new PointF(horOffset, usedSpace.Bottom + 5), ref usedSpace, print);
			}

			if (item.Orders != null && item.Orders.Count > 0)
			{
				// SIZE_METRICS is reused here as a 10-unit gap.
				InsertHeading(g, Loc("Movement Orders"), new PointF(horOffset, usedSpace.Bottom + SIZE_METRICS), ref usedSpace, print);
				PrintMovementOrders(g, item, new PointF(horOffset, usedSpace.Bottom + 5), ref usedSpace, print);
			}

			InsertHeading(g, Loc("Consist"), new PointF(horOffset, usedSpace.Bottom + SIZE_METRICS), ref usedSpace, print);
			PrintVehicles(g, item, new PointF(horOffset, usedSpace.Bottom + 5), ref usedSpace, print);

			// Only the left column decides where the next train starts. The right column's height
			// is not included.
			newVertOffset = (int)Math.Ceiling(usedSpace.Bottom);
		}

		private void PrintRemarks(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_METRICS))
			using (SolidBrush b = new SolidBrush(COLOR_REMARKS))
			{
				// Measures the whole remarks string, including line breaks, so the height covers
				// every line.
				bounds = new RectangleF(location, g.MeasureString(item.TrainInstructions, f));
				if (print)
				{
					g.DrawString(item.TrainInstructions, f, b, location);
				}
			}
		}

		/// <summary>
		/// With DE, Loc("Remarks") gives "Bemerkungen". An unknown key "Foo" gives "??Foo??", so a
		/// missing label shows up on the printout.
		/// </summary>
		private string Loc(string p)
		{
			if (LangLookup.ContainsKey(p))
			{
				return LangLookup[p];
			}
			else
			{
				return "??" + p + "??";
			}
		}

		/// <summary>
		/// Replaces bounds with the heading's own rectangle, so the block that follows is
		/// positioned from its Bottom.
		/// </summary>
		private void InsertHeading(Graphics g, string text, PointF location, ref RectangleF bounds, bool print)
		{
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_HEADING))
			using (SolidBrush b = new SolidBrush(COLOR_HEADING))
			{
				bounds = new RectangleF(location, g.MeasureString(text, f));
				if (print)
				{
					g.DrawString(text, f, b, location);
				}
			}
		}

		private void PrintPlatformStops(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			using (Font f = new Font(FontFamily.GenericMonospace, SIZE_METRICS))
			using (SolidBrush b = new SolidBrush(COLOR_STOPS))
			{
				PointF currentLine = location;
				bounds = RectangleF.Empty;
				string ast;
				string currentText;
				foreach (PlatformItem p in item.PlatformStops)
				{
					ast = "";
					// A CardID of 0 adds nothing. A CardID of 12 appends "(12)" directly after the
					// stop text.
					if (p.CardID != 0) { ast = string.Format("({0})", p.CardID); }

					currentText = p.ToToolTip() + ast;

					// RectangleF.Empty marks that no line has been measured yet. Every later line
					// is unioned into the block's bounds.
					if (bounds == RectangleF.Empty)
					{
						bounds = new RectangleF(location, g.MeasureString(currentText, f));
					}
					else
					{
						bounds = RectangleF.Union(bounds, new RectangleF(currentLine, g.MeasureString(currentText, f)));
					}

					if (print)
					{
						g.DrawString(currentText, f, b, currentLine);
					}
					// The next stop starts at the left edge, under the bottom of everything
					// measured so far.
					currentLine = new PointF(location.X, bounds.Bottom);
				}
			}
		}

		private void PrintRoute(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_METRICS))
			using (SolidBrush b = new SolidBrush(COLOR_ROUTE))
			{
				// Text has the form " start - end (origin-destination)" with a leading space to
				// separate it from the ID.
				string text = " " + item.Start_NX + " - " + item.End_NX + " (" + item.Origin + "-" + item.Destination + ")";

				var textsize = g.MeasureString(text, f);
				// y = location.Y + incoming height − text height − 1. With a 30-unit ID and
				// 16-unit text, the route sits 13 units below the ID's top, so the baselines line
				// up.
				bounds = new RectangleF(new PointF(location.X, location.Y + (bounds.Height - textsize.Height - 1f)), textsize);

				if (print)
				{
					g.DrawString(text, f, b, bounds.Location);
				}
			}
		}

		private void PrintTrainMetrics(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			RollingStockList train = Simulation.schedule.GetVehicles(item, Direction.Left);

			string length = string.Format("{0} {1} m", Loc("Length"), train.Length);

			string mass = string.Format("    {0} {1} {2}", Loc("Mass"), train.Weight, Loc("tonnes"));

			string power = string.Format("{0} {1} kW", Loc("Total Power"), train.FindAllPowerInTrain());

			string speed = string.Format("    {0} {1} km/h", Loc("Max Speed"), train.MaxTechAllowed);

			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_METRICS))
			using (SolidBrush b = new SolidBrush(COLOR_METRICS))
			{
				SizeF speedSize = g.MeasureString(speed, f);
				SizeF lengthSize = g.MeasureString(length, f);
				SizeF massSize = g.MeasureString(mass, f);
				SizeF powerSize = g.MeasureString(power, f);

				if (print)
				{
					g.DrawString(length, f, b, location);
				}

				bounds = new RectangleF(location, lengthSize);

				if (print)
				{
					g.DrawString(mass, f, b, new PointF(bounds.Right, location.Y));
				}

				// Mass goes to the right of length on the first line.
				bounds = RectangleF.Union(bounds, new RectangleF(new PointF(bounds.Right, location.Y), massSize));

				if (print)
				{
					// Power starts the second line at the left edge, at the bottom of the first
					// line.
					g.DrawString(power, f, b, new PointF(bounds.Left, bounds.Bottom));
				}

				// This rectangle ends at the current Bottom, so the height does not grow, and
				// speed lands on the same second line to the right of power.
				bounds = RectangleF.Union(bounds, new RectangleF(new PointF(bounds.Left, bounds.Bottom - powerSize.Height), powerSize));

				if (print)
				{
					g.DrawString(speed, f, b, new PointF(bounds.Left + powerSize.Width, bounds.Bottom));
				}

				// Whatever the intermediate unions gave, the block becomes a 1-wide strip exactly
				// two lines tall, so the remarks start under both lines.
				bounds = new RectangleF(location.X, location.Y, 1, lengthSize.Height + speedSize.Height);
			}
		}

		private void InsertSpace(int p, ref RectangleF bounds)
		{
			bounds = new RectangleF(bounds.Location, new SizeF(bounds.Width, bounds.Bottom + p));
		}

		private void PrintMovementOrders(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_METRICS))
			using (SolidBrush b = new SolidBrush(COLOR_MOPHRASE))
			{
				PointF currentLine = location;
				bounds = RectangleF.Empty;

				// With null orders, the else branch leaves a zero-size rectangle whose Bottom
				// equals location.Y.
				if (item.Orders != null)
				{
					RollingStockList train = Simulation.schedule.GetVehicles(item, Direction.Left);
					foreach (MovementOrder o in item.Orders)
					{
						// Each order becomes one printed line, phrased for the train as seen in
						// the Left direction.
						string currentText = Simulation.ConvertOrderToPhrase(train, Direction.Left, o);

						if (bounds == RectangleF.Empty)
						{
							bounds = new RectangleF(currentLine, g.MeasureString(currentText, f));
						}
						else
						{
							bounds = RectangleF.Union(bounds, new RectangleF(currentLine, g.MeasureString(currentText, f)));
						}

						if (print)
						{
							g.DrawString(currentText, f, b, currentLine);
						}
						currentLine = new PointF(location.X, bounds.Bottom);
					}
				}
				else
				{
					bounds = new RectangleF(0, 0, 0, location.Y);
				}
			}
		}

		private void PrintVehicles(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_METRICS))
			using (SolidBrush b = new SolidBrush(COLOR_CONSIST))
			{				
				// Uses the spawn direction of the entry track when a track with that description
				// exists, and otherwise the item's own ExtraOrdinaryDirection.
				Direction direction = Direction.Left;
				Track t = Simulation.TrackByDescription(item.EntryPoint);
				if (t == null)
				{
					direction = item.ExtraOrdinaryDirection;
				}
				else
				{
					direction = Consist.Sig2Veh(t.SpawnDirection);
				}
				RollingStockList train = Simulation.schedule.GetVehicles(item, direction);

				StringBuilder sb = new StringBuilder();
				bool previousWasWagon = false;
				int totalwagonlength = 0;

				// Traction vehicles are listed by description, joined with "+". The lengths of
				// non-traction vehicles are summed into totalwagonlength.
				for (int i = 0; i < train.CarCount; i++)
				{
					RollingStock vehicle = train[i];

					if (vehicle.HasTraction)
					{
						previousWasWagon = false;
						if (sb.Length > 0) { sb.Append("+"); }

						if (previousWasWagon && totalwagonlength > 0)
						{
							sb.Append(string.Format("{0} ({1}m)", Loc("Cars"), totalwagonlength));
							totalwagonlength = 0;
						}
						else
						{
							sb.Append(vehicle.Description);
						}
					}
					else
					{
						totalwagonlength += vehicle.Length;
						previousWasWagon = true;
					}
				}

				// With Left, locos A and B plus two 20 m wagons give "A+B+Cars (40m)". Otherwise
				// the total is placed first as "Cars(40m)+A+B", without a space.
				if (totalwagonlength > 0)
				{
					if (direction == Direction.Left)
					{
						sb.Append("+");
						sb.Append(string.Format("{0} ({1}m)", Loc("Cars"), totalwagonlength));
					}
					else
					{
						sb.Insert(0, "+");
						sb.Insert(0, string.Format("{0}({1}m)", Loc("Cars"), totalwagonlength));
					}
				}

				string text = sb.ToString();

				bounds = new RectangleF(location, g.MeasureString(text, f));

				if (print) { g.DrawString(text, f, b, location); }
			}
		}

		private void PrintTrainID(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_TRAINID))
			using (SolidBrush b = new SolidBrush(COLOR_TRAINID))
			{
				RollingStockList train = Simulation.schedule.GetVehicles(item, Direction.Left);

				StringBuilder sb = new StringBuilder();

				//Insert product name
				sb.Append(item.Train_Type);
				sb.Append(" ");

				//Insert train number
				sb.Append(item.Train_ID);
				sb.Append(" ");

				//Insert mode of transport
				if (train.IsElectricTrain)
				{
					if (train.IsLocoHauled)
					{
						sb.Append("EL");
					}
					else
					{
						sb.Append("ET");
					}
				}
				else
				{
					if (train.IsLocoHauled)
					{
						sb.Append("DL");
					}
					else
					{
						sb.Append("DT");
					}
				}

				if (item.FAC)
				{
					sb.Append(" ");
					sb.Append("(Bedarf)");
				}
				string text = sb.ToString();

				bounds = new RectangleF(location, g.MeasureString(text, f));

				if (print)
				{
					g.DrawString(text, f, b, location);
				}
			}
		}

		private void PrintDays(Graphics g, TimeTableItem item, PointF location, ref RectangleF bounds, bool print)
		{
			RectangleF textBounds = default(RectangleF);
			using (Pen p = new Pen(COLOR_DAYSBORDER, SIZE_DAYSBORDER))
			using (Font f = new Font(FontFamily.GenericSansSerif, SIZE_DAYSABBR))
			using (Brush textbrush = new SolidBrush(COLOR_DAYSABBR))
			{
				// Bounds are set on both passes, so the measuring pass reserves the full 525×75
				// grid without drawing it.
				bounds = new RectangleF(location, new SizeF(SIZE_DAYBOX * 7, SIZE_DAYBOX));
				Rectangle grid = Rectangle.Truncate(bounds);

				if (print)
				{
					for (int i = 0; i < 7; i++)
					{
						if (Runs(i, item))
						{							
							// Each abbreviation is centred in its cell at x = location.X + i·75 +
							// 37, since 75/2 is integer division.
							GraphicsExtension.DrawStringAligned(g, DAYABBRS[i], f, textbrush, System.Drawing.Brushes.Transparent, new PointF(location.X + i * SIZE_DAYBOX + (SIZE_DAYBOX / 2), grid.Top + SIZE_DAYBOX / 2), GraphicsExtension.Alignment.Center, ref textBounds);
						}
						else
						{
							// Days on which the train does not run are shaded light grey and left
							// without text.
							g.FillRectangle(Brushes.LightGray, new RectangleF(new PointF(location.X + i * SIZE_DAYBOX, grid.Top), new SizeF(SIZE_DAYBOX, SIZE_DAYBOX)));
						}
					}

					// The border and dividers are drawn after the fills so the grey cells do not
					// cover the lines.
					g.DrawRectangle(p, grid);
					for (int i = 1; i < 7; i++)
					{
						g.DrawLine(p, new PointF(location.X + i * SIZE_DAYBOX, grid.Top), new PointF(location.X + i * SIZE_DAYBOX, grid.Bottom));
					}
				}
			}
		}

		/// <summary>
		/// Index 0 is Monday and 6 is Sunday. Any other index returns false.
		/// </summary>
		private bool Runs(int i, TimeTableItem item)
		{
			bool result = false;
			switch (i)
			{
				case 0:
					result = item.Monday;
					break;

				case 1:
					result = item.Tuesday;
					break;

				case 2:
					result = item.Wednesday;
					break;

				case 3:
					result = item.Thursday;
					break;

				case 4:
					result = item.Friday;
					break;

				case 5:
					result = item.Saturday;
					break;

				case 6:
					result = item.Sunday;
					break;
			}
			return result;
		}

		private void SortAndFilter(List<TimeTableItem> list, string filterType)
		{
			TrainsBeingPrinted = new List<TimeTableItem>();

			// Both tests use Contains, and ByTrainID is checked first. A type matching neither
			// leaves the list empty, so only a footer page prints.
			if (filterType.Contains("ByTrainID"))
			{
				TrainsWithStops(list);

				TrainsBeingPrinted.Sort(SortTrainID);
			}
			else if (filterType.Contains("BySortingTime"))
			{
				TrainsWithStops(list);

				TrainsBeingPrinted.Sort(SortSortingTime);
			}
		}

		private void TrainsWithStops(List<TimeTableItem> list)
		{
			foreach (var item in list)
			{
				if (item.PlatformStops != null && item.PlatformStops.Count > 0)
				{
					// Trains with null or empty PlatformStops are left out.
					AddTrain(item);
				}
			}
		}

		private void AddTrain(TimeTableItem item)
		{
			// Duplicates, judged by the item's Equals, are added only once.
			if (!TrainsBeingPrinted.Contains(item)) { TrainsBeingPrinted.Add(item); }
		}

		private static int SortTrainID(TimeTableItem A, TimeTableItem B)
		{
			// The IDs are compared as numbers, so "9" sorts before "10". An ID that int.Parse
			// cannot read makes the sort throw.
			int valueA = int.Parse(A.Train_ID);
			int valueB = int.Parse(B.Train_ID);

			return valueA.CompareTo(valueB);
		}

		private static int SortSortingTime(TimeTableItem A, TimeTableItem B)
		{
			return A.SortingTime.CompareTo(B.SortingTime);
		}
	}
}
