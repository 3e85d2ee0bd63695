/*
 * Shows a tool window describing one train: an info image with totals and simple acceleration
 * estimates, and below it a scrollable strip of coloured rectangles, one per vehicle. The strip is
 * scaled so every vehicle label fits inside its car. ShowConsist stores the train's state in
 * properties, and ConfigureForm then works from that state. It draws the info image, measures and
 * draws the vehicles into the picture box chosen by Direction, and finally lays out the visible
 * controls and sizes the window. When the user closes the form it is hidden rather than disposed,
 * so later calls refill the same instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using RenviRen.Infrastructure.Platforms;

namespace Signals_Basic.Forms
{
	/// <summary>
	/// Summary description for ConsistViewerForm.
	/// </summary>
	public class ConsistViewerForm : Form
	{
		private const string DEFAULT_TIME = "--:--";
		private const string EMPTY_TIME = "  :  ";

		private System.Windows.Forms.ScrollableControl leftScrollWindow;
		private System.ComponentModel.IContainer components;
		private PictureBox leftConsistPictureBox;
		private PictureBox leftArrow;
		private PictureBox rightArrow;
		private Font PfDataFont = new Font(FontFamily.GenericMonospace, 10);
		private PictureBox infoBox;
		private ScrollableControl rightScrollWindow;
		private PictureBox rightConsistPictureBox;
		private Sim simulation;
		private String trainID;
		private String routeStr = "";
		private VehiclePhysics physics;
		/// <summary>
		/// Unpowered cars are grey, hatched with red when loaded. Powered units are yellow, with a
		/// greener shade for units 25 m or longer. Units with a pantograph also get a blue frame.
		/// </summary>
		readonly Color NOTRACTION_NOPANTO_EMPTY = Color.FromArgb(200, 200, 200);
		readonly Color NOTRACTION_NOPANTO_LOADED = Color.FromArgb(255, 0, 0);
		readonly Color HASTRACTION_NOPANTO = Color.FromArgb(255, 255, 60);
		readonly Color HASTRACTION_NOPANTO_ISTRAINSET = Color.FromArgb(220, 255, 60);
		readonly Color HASTRACTION_HASPANTO = Color.FromArgb(255, 255, 60);
		readonly Color HASTRACTION_HASPANTO_ISTRAINSET = Color.FromArgb(220, 255, 60);
		readonly Color HASTRACTION_HASPANTO_BORDER = Color.FromArgb(100, 100, 255);
		readonly Color VISITED_PLATFORM = Color.FromArgb(23, 138, 0);

		readonly List<PlatformItem> platformStops = new List<PlatformItem>();
		readonly List<PlatformItem> completedPlatformStops = new List<PlatformItem>();
		readonly List<PlatformItem> scheduledPlatformStops = new List<PlatformItem>();

		readonly Color INFO_COLOR = Color.FromArgb(100, 100, 100);
		readonly Color CONSIST_TEXT_COLOR = Color.FromArgb(50, 50, 50);
		readonly Font TITLE_FONT = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
		readonly Font INFO_FONT = new Font(FontFamily.GenericSansSerif, 8);
		readonly Font CONSIST_FONT = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
		readonly Font CONSIST_VEHICLE_NUMBER_FONT = new Font(FontFamily.GenericSansSerif, 8);
		/// <summary>
		/// Layout sizes in pixels. VEHICLE_TEXT_MARGIN is the space kept on each side of a
		/// vehicle's label when the scale is chosen.
		/// </summary>
		private const int BELOW_TITLE = 3;
		private const int INFO_Y_SPACING = 2;
		private const int INFO_X_SPACING = 18;
		private const int BELOW_INFO = 5;
		private const int TOP_MARGIN = 4;
		private const int LEFT_MARGIN = 4;
		private const int BORDER_WIDTH = 3;
		private const int COUPLER_WIDTH = 2;
		private const int VEHICLE_HEIGHT = 42;
		private const int VEHICLE_TEXT_MARGIN = 8;

		public ConsistViewerForm(Sim simulation)
		{
			InitializeComponent();
			Simulation = simulation;
		}

		#region Properties

		public Sim Simulation
		{
			get { return simulation; }
			set { simulation = value; }
		}

		public String TrainID
		{
			get { return trainID; }
			set { trainID = value; }
		}

		public string RouteStr
		{
			get
			{
				return this.routeStr;
			}
			set
			{
				this.routeStr = value;
			}
		}

		public VehiclePhysics Physics
		{
			get { return physics; }
			set { physics = value; }
		}

		public List<PlatformItem> PlatformStops
		{
			get { return platformStops; }
		}

		public List<PlatformItem> CompletedPlatformStops
		{
			get { return completedPlatformStops; }
		}

		public List<PlatformItem> ScheduledPlatformStops
		{
			get { return scheduledPlatformStops; }
		}

		/// <summary>
		/// Read by ConsistPictureBox, SetArrows, PostDrawConfig and the Shown handler to choose
		/// which box, arrow and scroll position are used.
		/// </summary>
		public Direction Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		public RollingStockList Vehicles
		{
			get { return vehicles; }
			set { vehicles = value; }
		}

		/// <summary>
		/// Horizontal scale in pixels per metre, recalculated by PreCalculateVehicles on every
		/// redraw.
		/// </summary>
		public double PixPerM
		{
			get { return pixPerM; }
			set { pixPerM = value; }
		}

		/// <summary>
		/// Pixel width of the whole consist, with a coupler gap between cars but none after the
		/// last.
		/// </summary>
		public double TotalWidth
		{
			get { return totalWidth; }
			set { totalWidth = value; }
		}

		/// <summary>
		/// A Left train is drawn in the left box and a Right train in the right one; every drawing
		/// step goes through this property.
		/// </summary>
		private PictureBox ConsistPictureBox
		{
			get
			{
				if (Direction == Direction.Left)
					return leftConsistPictureBox;
				else
					return rightConsistPictureBox;
			}
		}
		Direction direction;
		private RollingStockList vehicles;
		double pixPerM;
		double totalWidth;


		#endregion
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsistViewerForm));
			this.leftScrollWindow = new ScrollableControl();
			this.leftConsistPictureBox = new PictureBox();
			this.leftArrow = new PictureBox();
			this.rightArrow = new PictureBox();
			this.infoBox = new PictureBox();
			this.rightScrollWindow = new ScrollableControl();
			this.rightConsistPictureBox = new PictureBox();
			this.leftScrollWindow.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.leftConsistPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.leftArrow)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rightArrow)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.infoBox)).BeginInit();
			this.rightScrollWindow.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rightConsistPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// leftScrollWindow
			// 
			resources.ApplyResources(this.leftScrollWindow, "leftScrollWindow");
			this.leftScrollWindow.BackColor = System.Drawing.Color.White;
			this.leftScrollWindow.Controls.Add(this.leftConsistPictureBox);
			this.leftScrollWindow.Name = "leftScrollWindow";
			this.leftScrollWindow.LocationChanged += new System.EventHandler(this.scrollWindow_LocationChanged);
			// 
			// leftConsistPictureBox
			// 
			this.leftConsistPictureBox.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.leftConsistPictureBox, "leftConsistPictureBox");
			this.leftConsistPictureBox.Name = "leftConsistPictureBox";
			this.leftConsistPictureBox.TabStop = false;
			// 
			// leftArrow
			// 
			this.leftArrow.BackColor = System.Drawing.Color.Transparent;
			this.leftArrow.Image = global::Signals_Basic.Properties.Resources.left_arrow_large;
			resources.ApplyResources(this.leftArrow, "leftArrow");
			this.leftArrow.Name = "leftArrow";
			this.leftArrow.TabStop = false;
			// 
			// rightArrow
			// 
			resources.ApplyResources(this.rightArrow, "rightArrow");
			this.rightArrow.BackColor = System.Drawing.Color.Transparent;
			this.rightArrow.Image = global::Signals_Basic.Properties.Resources.right_arrow_large;
			this.rightArrow.Name = "rightArrow";
			this.rightArrow.TabStop = false;
			// 
			// infoBox
			// 
			this.infoBox.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.infoBox, "infoBox");
			this.infoBox.Name = "infoBox";
			this.infoBox.TabStop = false;
			// 
			// rightScrollWindow
			// 
			resources.ApplyResources(this.rightScrollWindow, "rightScrollWindow");
			this.rightScrollWindow.BackColor = System.Drawing.Color.White;
			this.rightScrollWindow.Controls.Add(this.rightConsistPictureBox);
			this.rightScrollWindow.Name = "rightScrollWindow";
			// 
			// rightConsistPictureBox
			// 
			resources.ApplyResources(this.rightConsistPictureBox, "rightConsistPictureBox");
			this.rightConsistPictureBox.BackColor = System.Drawing.Color.Transparent;
			this.rightConsistPictureBox.Name = "rightConsistPictureBox";
			this.rightConsistPictureBox.TabStop = false;
			// 
			// ConsistViewerForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.infoBox);
			this.Controls.Add(this.rightArrow);
			this.Controls.Add(this.leftArrow);
			this.Controls.Add(this.rightScrollWindow);
			this.Controls.Add(this.leftScrollWindow);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConsistViewerForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Shown += new EventHandler(ConsistViewerForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConsistViewerForm_FormClosing);
			this.Resize += new EventHandler(this.ConsistViewerForm_Resize);
			this.leftScrollWindow.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.leftConsistPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.leftArrow)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rightArrow)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.infoBox)).EndInit();
			this.rightScrollWindow.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.rightConsistPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Public methods

		///<summary>Shows the ConsistViewerForm, and prepares it to show the consist for the given train ID, route string and rolling stock list.</summary>
		public void ShowConsist(String Train_ID, String routeStr, Direction dir, VehiclePhysics phys,
								RollingStockList vehiclesList,
								PlatformItem[] platformItems, PlatformItem[] scheduledItems, PlatformItem[] completedPlatformItems)
		{
			// The arguments are stored first because every drawing step in ConfigureForm reads
			// these properties, not the arguments.
			RouteStr = routeStr;
			TrainID = Train_ID;
			Direction = dir;
			Physics = phys;
			Vehicles = vehiclesList;

			ConfigureForm();
			Show();
			BringToFront();

		}

		#endregion

		#region Private methods

		private void ConfigureForm() {
			// The order matters. PostDrawConfig positions the scroll window from the info box's
			// final size, and sizes the form from the consist box's parent, so both drawings must
			// be finished first. DrawInfo may also widen the info box.
			DrawInfo();
			DrawVehicles();
			PostDrawConfig();
		}

		void PostDrawConfig()
		{
			SetArrows();

			// Only the scroll window for the train's direction is shown. It sits BELOW_INFO pixels
			// under the info box, with its arrow aligned to its top.
			if( Direction == Direction.Right )
			{
				leftScrollWindow.Visible = false;

				rightScrollWindow.Visible = true;
				rightScrollWindow.Top = infoBox.Top + infoBox.Height + BELOW_INFO;
				rightArrow.Top = rightScrollWindow.Top;
			}
			else
			{
				rightScrollWindow.Visible = false;
				
				leftScrollWindow.Visible = true;
				leftScrollWindow.Top = infoBox.Top + infoBox.Height + BELOW_INFO;
				leftArrow.Top = leftScrollWindow.Top;
			}

			// The size is set only while the form is hidden, on first use or after the user closed
			// it. The width fits the info box with its left offset on both sides, plus the borders
			// and 10 px. The user may widen the window by up to 800 px but cannot change its
			// height.
			if( Visible == false )
			{
				int width;
				width = SystemInformation.BorderSize.Width;

				this.Size = new Size( infoBox.Width + infoBox.Left * 2 + width * 2 + 10,
									  ConsistPictureBox.Parent.Bottom + width * 2 + SystemInformation.ToolWindowCaptionHeight + 10 );

				this.MinimumSize = this.Size;
				this.MaximumSize = new Size(this.Size.Width + 800, this.Size.Height);
			}

			if( HorizontalScroll.Enabled )
			{
				HorizontalScroll.Value = 0;
				HorizontalScroll.Value = 0;
			}
		}



		void DrawVehicles()
		{
			Graphics g;

			// The scale and total width must be known before the box can be sized.
			PreCalculateVehicles();

			if (ConsistPictureBox.Image != null)
			{
				ConsistPictureBox.Image.Dispose();
				ConsistPictureBox.Image = null;
				if (Direction == Direction.Left)
				{
					leftScrollWindow.PerformLayout();
				}
				else
				{
					rightScrollWindow.PerformLayout();
				}
			}
			// The width is rounded up so the last pixel column fits; for example, a total of 153.2
			// gives 154.
			ConsistPictureBox.Width = (int)Math.Ceiling( TotalWidth );
			ConsistPictureBox.Height = VEHICLE_HEIGHT;
			ConsistPictureBox.Image = new Bitmap( ConsistPictureBox.Width, ConsistPictureBox.Height );

			// It doesn't work to set the scroll position if there is no
			// scroll bar, so we need to move the picture box to the right
			// side of the window if the direction is Right

			// We also need to call PerformLayout to result in the HorizontalScroll
			// Maximum and Minimum being recalculated.



			if (Direction == Direction.Right)
			{

				// For Right, the scroll size is cleared and the box removed and re-added so layout
				// recomputes the scroll range. The box is then aligned to the window's right edge
				// and scrolled to the maximum, keeping the right end of the consist in view.
				rightScrollWindow.AutoScrollMinSize = new System.Drawing.Size(0, 0);
				rightScrollWindow.Controls.Remove( ConsistPictureBox );
				rightScrollWindow.PerformLayout();
				rightScrollWindow.Controls.Add( ConsistPictureBox );
				ConsistPictureBox.Left = rightScrollWindow.Width - ConsistPictureBox.Width;

				rightScrollWindow.AutoScrollMinSize = new Size( ConsistPictureBox.Width, 0 );

				rightScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Maximum;
				rightScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Maximum;
			}
			else
			{
				leftScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Minimum;
				leftScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Minimum;
			}

			g = Graphics.FromImage( ConsistPictureBox.Image );
			g.Clear( Color.Transparent );

			// The last car is drawn first, on the left
			int currentX = 0;
			// Looping from the highest index down to 0 puts that car at x = 0 and car 0 at the
			// right end. currentX advances by each car's width plus COUPLER_WIDTH.
			for (int i = vehicles.CarCount - 1; i >= 0; i--)
				DrawVehicle(ref currentX, g, i);
			g.Dispose();
		}

		void DrawVehicle( ref int currentX, Graphics g, int i ) {
			// Each car's width is rounded up, matching the per-car rounding in TotalPixelWidth, so
			// the cars fill the bitmap exactly.
			Rectangle rectangle = new Rectangle(currentX, 0, (int)Math.Ceiling(vehicles[i].Length * PixPerM), VEHICLE_HEIGHT);
			bool drawHavingPantoFrame = false;
			Brush fillBrush = null;

			// The final else branch covers every car with a pantograph, including one without
			// traction.
			if( vehicles[i].HasTraction == false && vehicles[i].HasPantograph == false )
			{
				if( vehicles[i].Loaded == true )
					fillBrush = new HatchBrush( System.Drawing.Drawing2D.HatchStyle.Percent20, NOTRACTION_NOPANTO_LOADED, NOTRACTION_NOPANTO_EMPTY );
				else
					fillBrush = new SolidBrush( NOTRACTION_NOPANTO_EMPTY );
			}
			else if( vehicles[i].HasTraction == true && vehicles[i].HasPantograph == false )
			{
				if( vehicles[i].Length < 25 )
					fillBrush = new SolidBrush(HASTRACTION_NOPANTO);
				else
					fillBrush = new SolidBrush(HASTRACTION_NOPANTO_ISTRAINSET );
			}
			else
			{
				drawHavingPantoFrame = true;
				
				if( vehicles[i].Length < 25 )
					fillBrush = new SolidBrush(HASTRACTION_HASPANTO );
				else
					fillBrush = new SolidBrush(HASTRACTION_HASPANTO_ISTRAINSET );
			}

			SizeF measuredSize = g.MeasureString( vehicles[i].Description, CONSIST_FONT );

			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			// The whole rectangle is filled in the frame colour, then an inner rectangle inset by
			// BORDER_WIDTH is filled. For example, a 76x42 car at x gets a 70x36 fill at (x+3, 3),
			// leaving a 3 px border.
			if( drawHavingPantoFrame )
			{
				SolidBrush pfBrush = new SolidBrush( HASTRACTION_HASPANTO_BORDER );

				g.FillRectangle( pfBrush, rectangle );
				g.FillRectangle(fillBrush, new Rectangle(rectangle.X + BORDER_WIDTH, rectangle.Y + BORDER_WIDTH,
													rectangle.Width - BORDER_WIDTH * 2, rectangle.Height - BORDER_WIDTH * 2));

				pfBrush.Dispose();
			}
			else
				g.FillRectangle( fillBrush, rectangle );

			fillBrush.Dispose();

			SolidBrush textBrush = new SolidBrush( CONSIST_TEXT_COLOR );
			// The label is centred: x = left + (car width - text width) / 2, and likewise for y.
			g.DrawString( vehicles[i].Description, CONSIST_FONT, textBrush,
												   new PointF( (rectangle.Width - measuredSize.Width)/2f + rectangle.X,
												   (rectangle.Height - measuredSize.Height)/2f + rectangle.Y ) );

			// Vehicle numbers count from the consist's reference end. With ReferenceDirection Left
			// and 5 cars, index 0 is shown as 5.
			int displayIndex = i;
			if( vehicles.ReferenceDirection == Direction.Left )
				displayIndex = (vehicles.CarCount - i) - 1;

			int vehicleNumber = displayIndex + 1;
			g.DrawString(vehicleNumber.ToString(), CONSIST_VEHICLE_NUMBER_FONT, textBrush, new PointF( currentX + 3, 3 ) );

			// Update the currentX to the new start position of the next vehicle, 
			// offset by the width of this one and adding the gap width
			currentX = currentX + ( rectangle.Width + COUPLER_WIDTH );


			textBrush.Dispose();
		}

		private void PreCalculateVehicles()
		{
			// MeasureString needs a Graphics, so a 1x1 bitmap is borrowed when the box has no
			// image. That bitmap, or any previous image, is disposed afterwards, leaving Image
			// null for DrawVehicles.
			if( ConsistPictureBox.Image == null )
				ConsistPictureBox.Image = new Bitmap( 1, 1 );

			Graphics g = Graphics.FromImage( ConsistPictureBox.Image );

			PixPerM = CalculatePixelPerMeter( g );
			TotalWidth = TotalPixelWidth( PixPerM );

			g.Dispose();

			ConsistPictureBox.Image.Dispose();
			ConsistPictureBox.Image = null;
		}

		/// <summary>
		/// Each car's pixel length is rounded up and one coupler added, then the coupler after the
		/// last car is removed. Two 20 m cars at 3.8 px/m give (76+2) + (76+2) - 2 = 154.
		/// </summary>
		double TotalPixelWidth( double pxPerMeter ) {
			double max_result = 0;

			for (int i = 0; i < vehicles.CarCount; i++)
				max_result += Math.Ceiling(vehicles[i].Length * pxPerMeter + COUPLER_WIDTH);

			max_result -= COUPLER_WIDTH;
			return max_result;
		}

		/// <summary>
		/// The scale is the largest label-need-per-metre over all cars, so every label, with
		/// VEHICLE_TEXT_MARGIN on both sides, fits in its car. A 60 px label on a 20 m car needs
		/// (60+16)/20 = 3.8 px/m. An empty consist gives 0.
		/// </summary>
		double CalculatePixelPerMeter( Graphics g ) {
			double pixPerM = 0;
			for (int i = 0; i < vehicles.CarCount; i++)
			{
				SizeF measuredSize = g.MeasureString(vehicles[i].Description, CONSIST_FONT);

				double pxDisplayWidth = (measuredSize.Width + VEHICLE_TEXT_MARGIN * 2);
				double wid = pxDisplayWidth / vehicles[i].Length;
				if (wid > pixPerM)
					pixPerM = wid;
			}
			return pixPerM;
		}

		private void SetArrows()
		{
			if( Direction == Direction.Left )
			{
				leftArrow.Visible = true;
				rightArrow.Visible = false;
			}
			else
			{
				leftArrow.Visible = false;
				rightArrow.Visible = true;
			}

		}

		private void DrawInfo()
		{
			if (infoBox.Image != null)
				infoBox.Image.Dispose();
			// The bitmap starts at the box's current size and is widened later, once the three
			// column widths are known.
			infoBox.Image = new Bitmap(infoBox.Width, infoBox.Height);
			Graphics titleG = Graphics.FromImage(infoBox.Image);

			// Title
			SizeF titleMeasuredSize = titleG.MeasureString(TrainID, TITLE_FONT);

			// Total Power
			int totalPower = vehicles.FindAllPowerInTrain();
			String totalPowerString = Simulation.Loc.Get(4000, "Total Power") + ":  " + totalPower + "kW";
			SizeF powerMeasuredSize = titleG.MeasureString(totalPowerString, INFO_FONT);

			// Vehicles
			String carCountString = Simulation.Loc.Get(4001, "Vehicles") + ":  " + vehicles.CarCount;
			SizeF carCountMeasuredSize = titleG.MeasureString(carCountString, INFO_FONT);

			// Max Technical Allowed Speed
			String techAllowedString = Simulation.Loc.Get(4002, "Max Technical Allowed Speed") + ":  " + vehicles.MaxTechAllowed + "km/h";
			SizeF techAllowedSize = titleG.MeasureString(techAllowedString, INFO_FONT);



			double measuredMaxWidth = Math.Max(powerMeasuredSize.Width, carCountMeasuredSize.Width);
			// A column starts after the widest text of the previous column plus LEFT_MARGIN and
			// INFO_X_SPACING. A widest width of 120.3 gives 121 + 22 = 143; the third column adds
			// the second column's width on top.
			int rightMostRight1 = (int)Math.Ceiling(Math.Max(measuredMaxWidth, techAllowedSize.Width)) + LEFT_MARGIN + INFO_X_SPACING;

			// Length
			String lengthString = Simulation.Loc.Get(4003, "Length") + ":  " + vehicles.Length + "m";
			SizeF lengthSize = titleG.MeasureString(lengthString, INFO_FONT);

			// Weight
			String weightString = Simulation.Loc.Get(4004, "Weight") + ":  " + vehicles.Weight + "t";
			SizeF weightSize = titleG.MeasureString(weightString, INFO_FONT);

			int rightMostRight2 = (int)Math.Ceiling((double)Math.Max(lengthSize.Width, weightSize.Width)) + rightMostRight1 + LEFT_MARGIN + INFO_X_SPACING;

			// Distance to reach the target speed from stopped
			Dictionary<String, String> parameters = new Dictionary<String, String>();
			parameters.Add("TARGETSPEED", "40");
			String distanceTo40String = Simulation.Loc.Get(4005, parameters) + ":    -- ";
			// The estimates are computed only when the train has power. The 40 km/h target is
			// lowered to 95% of the max speed when that is smaller: a max of 30 gives 28.5, and
			// Math.Round rounds half to even, giving 28. The speed is passed in m/s (km/h / 3.6).
			if (totalPower != 0)
			{
				int testSpeed = 40;
				if (vehicles.MaxTechAllowed * 0.95 < testSpeed)
					testSpeed = (int)Math.Round( 0.95 * vehicles.MaxTechAllowed);
				parameters["TARGETSPEED"] = testSpeed.ToString();
				distanceTo40String = Simulation.Loc.Get(4005, parameters) + ":  " + DistanceTo(testSpeed / 3.6).ToString("0") + "m";
			}
			SizeF distanceTo40Size = titleG.MeasureString(distanceTo40String, INFO_FONT);

			String timeTo400String = Simulation.Loc.Get(4006, "Time to cover 400m from stopped") + ":    -- ";
			if (totalPower != 0)
				timeTo400String = Simulation.Loc.Get(4006, "Time to cover 400m from stopped") + ":  " + TimeTo(400).ToString("0") + "s";
			SizeF timeTo400Size = titleG.MeasureString(timeTo400String, INFO_FONT);
			int wid = (int)Math.Ceiling((double)Math.Max(timeTo400Size.Width, distanceTo40Size.Width)) + rightMostRight2 + LEFT_MARGIN + INFO_X_SPACING;



			// When the three columns need more room, the box is widened and its bitmap recreated
			// so the text is not clipped; the height stays the same.
			if (infoBox.Image.Width < wid)
			{
				infoBox.Image.Dispose();
				infoBox.Width = wid;
				infoBox.Image = new Bitmap(infoBox.Width, infoBox.Height);
				titleG = Graphics.FromImage(infoBox.Image);
			}

			// Use smoothing from here for anti aliased text
			titleG.Clear(Color.White);

			titleG.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			SolidBrush infoBrush = new SolidBrush(INFO_COLOR);
			// The title row holds the train ID and route; the info rows start below it, offset by
			// the title's measured height plus BELOW_TITLE.
			titleG.DrawString(TrainID + "    " + RouteStr, TITLE_FONT, infoBrush, new PointF(4, 4));
			titleG.DrawString(totalPowerString, INFO_FONT, infoBrush, new PointF(4, 4 + titleMeasuredSize.Height + BELOW_TITLE));
			titleG.DrawString(carCountString, INFO_FONT, infoBrush, new PointF(4, 4 + titleMeasuredSize.Height + BELOW_TITLE + powerMeasuredSize.Height + INFO_Y_SPACING));
			titleG.DrawString(techAllowedString, INFO_FONT, infoBrush, new PointF(4, 4 + titleMeasuredSize.Height + BELOW_TITLE + powerMeasuredSize.Height + LEFT_MARGIN + carCountMeasuredSize.Height ));
			titleG.DrawString(lengthString, INFO_FONT, infoBrush, new PointF(rightMostRight1, 4 + titleMeasuredSize.Height + BELOW_TITLE));
			titleG.DrawString(weightString, INFO_FONT, infoBrush, new PointF(rightMostRight1, 4 + titleMeasuredSize.Height + BELOW_TITLE + lengthSize.Height + INFO_Y_SPACING));
			titleG.DrawString(distanceTo40String, INFO_FONT, infoBrush, new PointF(rightMostRight2, 4 + titleMeasuredSize.Height + BELOW_TITLE));
			titleG.DrawString(timeTo400String, INFO_FONT, infoBrush, new PointF(rightMostRight2, 4 + titleMeasuredSize.Height + BELOW_TITLE + distanceTo40Size.Height + INFO_Y_SPACING));

			infoBrush.Dispose();
			titleG.Dispose();

		}

		/// <summary>
		/// Integrates from rest in 0.1 s steps, updating the speed first and then adding speed ×
		/// 0.1 to the distance. The acceleration is MaxAcceleration up to AccelerationCorner × max
		/// speed in m/s; above that it is 2·Amax·(1 − v/vmax), falling to zero at max speed. With
		/// Amax 1 m/s², vmax 27.78 m/s and v = 20, this gives 0.56 m/s². After 10000 steps (1000 s)
		/// the loop stops even if the target is not reached.
		/// </summary>
		private double DistanceTo( double targetSpeed )
		{
			double totalDistance = 0;
			double currentSpeed = 0;
			int step = 0;

			while( currentSpeed < targetSpeed ) {
				double acceleration;
				if (currentSpeed > (Vehicles.MaxTechAllowed / 3.6) * Physics.AccelerationCorner)
					acceleration = (-2 * this.Physics.MaxAcceleration * currentSpeed)/(Vehicles.MaxTechAllowed / 3.6) + 2 * this.Physics.MaxAcceleration;
				else
					acceleration = this.Physics.MaxAcceleration;

				currentSpeed += 0.1 * acceleration;

				totalDistance += 0.1 * currentSpeed;
				step++;
				if( step > 10000 )
					break;
			}
			return totalDistance;
		}

		/// <summary>
		/// Uses the same acceleration model as DistanceTo, counting 0.1 s per step until the
		/// distance is covered. The step cap limits the result to about 1000 s.
		/// </summary>
		private double TimeTo( double distance )
		{
			double totalDistance = 0;
			double currentSpeed = 0;
			double timeSeconds = 0.0;
			int step = 0;

			while( totalDistance < distance )
			{
				double acceleration;
				if (currentSpeed > (Vehicles.MaxTechAllowed/3.6 )*Physics.AccelerationCorner)
					acceleration = ( -2 * this.Physics.MaxAcceleration*currentSpeed )/(Vehicles.MaxTechAllowed/3.6) + 2 * this.Physics.MaxAcceleration;
				else 
					acceleration = this.Physics.MaxAcceleration;

				timeSeconds += 0.1;

				currentSpeed += 0.1 * acceleration; 
			
				totalDistance += 0.1 * currentSpeed;
				step++;
				if( step > 10000 )
					break;
			}
			return timeSeconds;
		}



		#endregion

		#region Event handlers

		private void ConsistViewerForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// A user close is cancelled and the form hidden, keeping it and its images for the
			// next ShowConsist. Closes for any other reason proceed.
			if( e.CloseReason == CloseReason.UserClosing )
			{
				e.Cancel = true;
				Hide();
			}

		}

		private void ConsistViewerForm_Resize(object sender, EventArgs e)
		{

		}

		private void scrollWindow_LocationChanged(object sender, EventArgs e)
		{

		}

		// It doesn't work to set the scroll position if there is no
		// scroll bar, so we need to wait and do it after the form is
		// shown.
		private void ConsistViewerForm_Shown(object sender, EventArgs e)
		{
			if (Direction == Direction.Right)
			{
				rightScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Maximum;
				rightScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Maximum;
			}
			else
			{
				leftScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Minimum;
				leftScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Minimum;
			}
		}

		#endregion
	}
}
