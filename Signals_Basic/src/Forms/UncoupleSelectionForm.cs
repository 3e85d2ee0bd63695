namespace Signals_Basic.Forms {
	using RenviRen.Simulation;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;
	using System.Windows.Forms;
	using RenviRen.Vehicles;

	public class UncoupleSelectionForm : Form {
		#region Drawing constants
		private const int BORDER_WIDTH = 3;
		private const int COUPLER_WIDTH = 2;
		private const int VEHICLE_HEIGHT = 42;
		private const int VEHICLE_TEXT_MARGIN = 8;
		private const int VEHICLE_TOP_MARGIN = 20;
		private const int TOP_MARGIN = 8;
		private const int VEHICLE_BOTTOM_MARGIN = 20;
		private const int HOVER_ARROW_WIDTH = 16;
		private const int HOVER_ARROW_HEIGHT = 25;
		private const int ORIGINAL_ARROW_WIDTH = 16;
		private const int ORIGINAL_ARROW_HEIGHT = 25;
		#endregion
		#region Drawing variables
		private readonly Color NOTRACTION_NOPANTO_EMPTY = Color.FromArgb(200, 200, 200);
		private readonly Color NOTRACTION_NOPANTO_LOADED = Color.FromArgb(255, 0, 0);
		private readonly Color HASTRACTION_NOPANTO = Color.FromArgb(255, 255, 60);
		private readonly Color HASTRACTION_NOPANTO_ISTRAINSET = Color.FromArgb(220, 255, 60);
		private readonly Color HASTRACTION_HASPANTO = Color.FromArgb(255, 255, 60);
		private readonly Color HASTRACTION_HASPANTO_ISTRAINSET = Color.FromArgb(220, 255, 60);
		private readonly Color HASTRACTION_HASPANTO_BORDER = Color.FromArgb(100, 100, 255);

		private readonly Color CONSIST_TEXT_COLOR = Color.FromArgb(50, 50, 50);
		private readonly Color COUPLE_ARROW_COLOR = Color.FromArgb(0, 73, 238);
		private readonly Color ORIGINAL_ARROW_COLOR = Color.FromArgb(246, 191, 191);
		private readonly Color SELECTED_ARROW_COLOR = Color.FromArgb(218, 0, 0);

		private readonly Font CONSIST_FONT = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
		private readonly Font CONSIST_VEHICLE_NUMBER_FONT = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);

		private readonly System.Collections.Generic.Dictionary<int, Rectangle> vehicleRectangles = new System.Collections.Generic.Dictionary<int, Rectangle>();
		#endregion

		#region Components
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ScrollableControl leftScrollWindow;
		private System.Windows.Forms.PictureBox leftConsistPictureBox;
		private System.Windows.Forms.PictureBox leftArrow;
		private System.Windows.Forms.PictureBox rightArrow;
		private System.Windows.Forms.ScrollableControl rightScrollWindow;
		private System.Windows.Forms.PictureBox rightConsistPictureBox;
		private System.Windows.Forms.Button doneButton;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		#endregion

		#region Constructors
		public UncoupleSelectionForm(Sim simulation, Direction direction, RollingStockList vehicles, int currentIndex, string title) {
			this.InitializeComponent();
			// The consist must be drawn before the index setters run, because they paint into its
			// bitmap and read the vehicle rectangles.
			this.Simulation = simulation;
			this.ShowConsist(direction, vehicles);
			this.OriginalIndex = currentIndex;
			this.SelectedIndex = currentIndex;
			this.Text = title;
		}

		private void ShowConsist(Direction direction, RollingStockList vehicles) {
			this.Direction = direction;
			this.Vehicles = vehicles;
			this.ConfigureForm();
		}

		private void ConfigureForm() {
			this.DrawVehicles();
			this.PostDrawConfig();
		}

		private void PostDrawConfig() {
			this.SetArrows();

			if (this.Direction == Direction.Left)
				this.SetBackwardScrollWindow();
			else
				this.SetForwardScrollWindow();
		}

		private void SetForwardScrollWindow() {
			this.leftScrollWindow.Visible = false;
			this.rightScrollWindow.Visible = true;
			this.rightScrollWindow.Top = TOP_MARGIN;
			this.rightArrow.Top = TOP_MARGIN + VEHICLE_TOP_MARGIN;
			this.rightScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Maximum;
			this.rightScrollWindow.HorizontalScroll.Value = rightScrollWindow.HorizontalScroll.Maximum;
		}

		private void SetBackwardScrollWindow() {
			this.rightScrollWindow.Visible = false;
			this.leftScrollWindow.Visible = true;
			this.leftScrollWindow.Top = TOP_MARGIN;
			this.leftArrow.Top = TOP_MARGIN + VEHICLE_TOP_MARGIN;
		}

		private void DrawVehicles() {
			this.PreCalculateVehicles();

			if (this.ConsistPictureBox.Image != null) {
				this.ConsistPictureBox.Image.Dispose();
				this.ConsistPictureBox.Image = null;
			}

			this.ConsistPictureBox.Width = (int)(Math.Ceiling(this.TotalWidth));
			this.ConsistPictureBox.Height = VEHICLE_HEIGHT + TOP_MARGIN + VEHICLE_TOP_MARGIN + VEHICLE_BOTTOM_MARGIN;
			this.ConsistPictureBox.Image = new Bitmap(this.ConsistPictureBox.Width, this.ConsistPictureBox.Height);

			if (this.Direction == Direction.Right) {
				// Right-aligns the bitmap so a forward consist is anchored to the right edge of
				// its scroll window.
				this.ConsistPictureBox.Left = this.rightScrollWindow.Width - this.ConsistPictureBox.Width;
				this.rightScrollWindow.AutoScrollMinSize = new Size(this.ConsistPictureBox.Width, 0);
			}

			using (Graphics g = Graphics.FromImage(this.ConsistPictureBox.Image)) {
				g.Clear(Color.Transparent);
				int currentX = 0;

				// Drawing runs from the last index down to 0, so the highest index starts at x = 0
				// and rectangle i always lies right of rectangle i + 1.
				for (int i = this.Vehicles.CarCount - 1; i >= 0; i--)
					DrawVehicle(ref currentX, g, i);
			}
		}

		private void DrawVehicle(ref int currentX, Graphics g, int i) {
			Rectangle rectangle = new Rectangle(currentX, VEHICLE_TOP_MARGIN, (int)Math.Ceiling(this.Vehicles[i].Length * this.PixPerM), VEHICLE_HEIGHT);

			// Add throws on a duplicate key, so each index can be drawn only once per form.
			this.VehicleRectangles.Add(i, rectangle);

			bool hasBorder = false;

			Brush brush = null;

			if (!this.Vehicles[i].HasTraction && !this.Vehicles[i].HasPantograph) {
				if (this.Vehicles[i].Loaded)
					brush = new HatchBrush(HatchStyle.Percent20, NOTRACTION_NOPANTO_LOADED, NOTRACTION_NOPANTO_EMPTY);
				else
					brush = new SolidBrush(NOTRACTION_NOPANTO_EMPTY);
			} else if (this.Vehicles[i].HasTraction && !this.Vehicles[i].HasPantograph) {
				// Vehicles of 25 m or longer get the trainset shade.
				if (this.Vehicles[i].Length < 25)
					brush = new SolidBrush(HASTRACTION_NOPANTO);
				else
					brush = new SolidBrush(HASTRACTION_NOPANTO_ISTRAINSET);
			} else {
				// Any vehicle with a pantograph gets the blue border, whether or not it has
				// traction.
				hasBorder = true;
				if (this.Vehicles[i].Length < 25)
					brush = new SolidBrush(HASTRACTION_HASPANTO);
				else
					brush = new SolidBrush(HASTRACTION_HASPANTO_ISTRAINSET);
			}

			SizeF textRectangle = g.MeasureString(this.Vehicles[i].Description, CONSIST_FONT);

			g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

			if (hasBorder) {
				SolidBrush borderBrush = new SolidBrush(HASTRACTION_HASPANTO_BORDER);
				g.FillRectangle(borderBrush, rectangle);
				g.FillRectangle(brush, new Rectangle(rectangle.X + BORDER_WIDTH, rectangle.Y + BORDER_WIDTH, rectangle.Width - (BORDER_WIDTH * 2), rectangle.Height - (BORDER_WIDTH * 2)));
				borderBrush.Dispose();
			} else
				g.FillRectangle(brush, rectangle);

			brush.Dispose();

			SolidBrush textBrush = new SolidBrush(CONSIST_TEXT_COLOR);

			g.DrawString(this.Vehicles[i].Description, CONSIST_FONT, textBrush, new PointF(((rectangle.Width - textRectangle.Width) / 2) + rectangle.X, ((rectangle.Height - textRectangle.Height) / 2) + rectangle.Y));

			int vehicleNumber = i;

			// Numbers are 1-based and follow the reference order. With a backward reference the
			// leftmost vehicle shows 1; otherwise it shows CarCount.
			if(this.Vehicles.ReferenceDirection == Direction.Left)
				vehicleNumber = this.Vehicles.CarCount - i - 1;

			vehicleNumber = vehicleNumber + 1;

			g.DrawString(vehicleNumber.ToString(), this.CONSIST_VEHICLE_NUMBER_FONT, textBrush, new PointF(currentX + 3, VEHICLE_TOP_MARGIN + 3));

			currentX += rectangle.Width + COUPLER_WIDTH;

			textBrush.Dispose();
		}

		private void PreCalculateVehicles() {
			// A scratch bitmap provides a Graphics for measuring text before the real size is
			// known. It is disposed right after.
			if (this.ConsistPictureBox.Image == null)
				this.ConsistPictureBox.Image = new Bitmap(1, 1);

			Graphics g = Graphics.FromImage(this.ConsistPictureBox.Image);

			this.PixPerM = CalculatePixelPerMeter(g);
			this.TotalWidth = TotalPixelWidth(this.PixPerM);

			g.Dispose();

			this.ConsistPictureBox.Image.Dispose();
			this.ConsistPictureBox.Image = null;
		}

		private double TotalPixelWidth(double pxPerMeter) {
			double length = 0;

			for (int i = 0; i < this.Vehicles.CarCount; i++)
				length += Math.Ceiling(this.Vehicles[i].Length * pxPerMeter) + COUPLER_WIDTH;

			// Drops the coupler after the last vehicle. Vehicles of 80 and 120 px give 80 + 2 +
			// 120 = 202. This uses the same rounding up as DrawVehicle, so the last vehicle ends
			// at the bitmap's edge.
			length -= COUPLER_WIDTH;

			return length;
		}

		private double CalculatePixelPerMeter(Graphics g) {
			double scale = 0;

			for (int i = 0; i < this.Vehicles.CarCount; i++) {
				SizeF size = g.MeasureString(this.Vehicles[i].Description, CONSIST_FONT);

				double reqWidth = size.Width + VEHICLE_TEXT_MARGIN + VEHICLE_TEXT_MARGIN;
				// The scale is the largest pixels-per-metre any vehicle needs to fit its
				// description with a margin on each side. A 64 px label on a 20 m vehicle needs
				// (64 + 16) / 20 = 4. An empty list returns 0.
				double currentScale = reqWidth / this.Vehicles[i].Length;

				if (currentScale > scale)
					scale = currentScale;
			}

			return scale;
		}
		#endregion

		#region Textboxes
		private void SetArrows() {
			if (this.Direction == Direction.Left) {
				leftArrow.Visible = true;
				rightArrow.Visible = false;
			} else {
				leftArrow.Visible = false;
				rightArrow.Visible = true;
			}
		}
		#endregion

		#region Event Triggers
		private void doneButton_Click(object sender, EventArgs e) {
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void ConsistPictureBox_MouseMove(object sender, MouseEventArgs e) {
			this.CalculateHoveredIndex(e.Location);
		}
		#endregion

		#region Interaction
		public int HoveredIndex {
			get {
				return this.hoveredIndex;
			}
			set {
				// Repaints only on change, so moving within one coupling's span draws nothing. -1
				// means no coupling and only erases.
				if (value != this.hoveredIndex) {
					this.EraseHoverPointer();

					this.hoveredIndex = value;

					if (this.hoveredIndex >= 0)
						this.DrawHoverPointer();
				}
			}
		}
		private int hoveredIndex = -1;

		private void EraseHoverPointer() {
			Graphics g = Graphics.FromImage(this.ConsistPictureBox.Image);

			SolidBrush brush = new SolidBrush(Color.White);
			// Wipes everything below the vehicles, where only the hover arrow is drawn.
			g.FillRectangle(brush, new Rectangle(0, VEHICLE_TOP_MARGIN + VEHICLE_HEIGHT, ConsistPictureBox.Width, (ConsistPictureBox.Height - VEHICLE_TOP_MARGIN) + VEHICLE_HEIGHT));
			g.Dispose();

			this.ConsistPictureBox.Invalidate();
		}

		private void EraseSelected() {
			Graphics g = Graphics.FromImage(this.ConsistPictureBox.Image);

			SolidBrush brush = new SolidBrush(Color.White);
			g.FillRectangle(brush, new Rectangle(0, 0, ConsistPictureBox.Width, VEHICLE_TOP_MARGIN));
			g.Dispose();

			this.ConsistPictureBox.Invalidate();
		}

		private void DrawOriginal() {
			// This arrow points down, with its tip at the bottom, and sits above the vehicles. The
			// hover arrow points up and sits below them.
			PointF[] poly = Offset(new PointF[] { new PointF(HOVER_ARROW_WIDTH / 2, HOVER_ARROW_HEIGHT), new PointF(0.0F, 0.0F), new PointF(HOVER_ARROW_WIDTH, 0.0F) }, OriginalPoint(this.OriginalIndex));

			Graphics g = Graphics.FromImage(this.ConsistPictureBox.Image);

			SolidBrush brush = new SolidBrush(ORIGINAL_ARROW_COLOR);
			g.PageUnit = GraphicsUnit.Pixel;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.FillPolygon(brush, poly, FillMode.Winding);
			g.Dispose();

			brush.Dispose();
			this.ConsistPictureBox.Invalidate();
		}

		private void DrawSelected() {
			PointF[] poly = Offset(new PointF[] { new PointF(HOVER_ARROW_WIDTH / 2, HOVER_ARROW_HEIGHT), new PointF(0.0F, 0.0F), new PointF(HOVER_ARROW_WIDTH, 0.0F) }, OriginalPoint(this.SelectedIndex));

			Graphics g = Graphics.FromImage(this.ConsistPictureBox.Image);

			SolidBrush brush = new SolidBrush(SELECTED_ARROW_COLOR);
			g.PageUnit = GraphicsUnit.Pixel;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.FillPolygon(brush, poly, FillMode.Winding);
			g.Dispose();

			brush.Dispose();
			this.ConsistPictureBox.Invalidate();
		}

		private void DrawHoverPointer() {
			PointF[] poly = Offset(new PointF[] { new PointF(ORIGINAL_ARROW_WIDTH / 2, 0.0F), new PointF(0.0F, ORIGINAL_ARROW_HEIGHT), new PointF(ORIGINAL_ARROW_WIDTH, ORIGINAL_ARROW_HEIGHT) }, CouplePoint(this.HoveredIndex));

			Graphics g = Graphics.FromImage(this.ConsistPictureBox.Image);

			SolidBrush brush = new SolidBrush(COUPLE_ARROW_COLOR);
			g.PageUnit = GraphicsUnit.Pixel;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.FillPolygon(brush, poly, FillMode.Winding);
			g.Dispose();

			brush.Dispose();
			this.ConsistPictureBox.Invalidate();
		}

		/// <summary>
		/// Builds new points, so the template array passed in is left unchanged.
		/// </summary>
		private static PointF[] Offset(PointF[] hoverPointer, PointF point) {
			PointF[] result = new PointF[hoverPointer.Length];

			for (int i = 0; i < hoverPointer.Length; i++) {
				result[i] = new PointF(hoverPointer[i].X, hoverPointer[i].Y);
				result[i].X += point.X;
				result[i].Y += point.Y;
			}

			return result;
		}

		private PointF CouplePoint(int hovered) {
			Rectangle rectangleA = vehicleRectangles[hovered];
			Rectangle rectangleB = vehicleRectangles[hovered + 1];

			// Rectangle B lies left of A, so this centres the arrow on the coupler gap. With B
			// ending at 100 and A starting at 102, x = 101 - 8 = 93.
			float x = rectangleB.Right + ((float)(rectangleA.Left - rectangleB.Right) / 2) - ORIGINAL_ARROW_WIDTH / 2;

			return new PointF(x, rectangleA.Bottom);
		}

		private PointF OriginalPoint(int hovered) {
			int indexA = hovered;
			int indexB = hovered + 1;

			if (this.vehicles.ReferenceDirection == Direction.Left) {
				// Turns a reference index into drawing indices. With 5 cars and index 0, the arrow
				// sits between rectangles 4 and 3.
				indexA = this.vehicles.CarCount - hovered - 1;
				indexB = this.vehicles.CarCount - hovered - 2;
			}

			Rectangle rectangleA = this.vehicleRectangles[indexA];
			Rectangle rectangleB = this.vehicleRectangles[indexB];

			float x, y;

			if (this.vehicles.ReferenceDirection == Direction.Left) {
				x = rectangleA.Right + ((float)(rectangleB.Left - rectangleA.Right) / 2) - ORIGINAL_ARROW_WIDTH / 2;
			} else {
				x = rectangleB.Right + ((float)(rectangleA.Left - rectangleB.Right) / 2) - ORIGINAL_ARROW_WIDTH / 2;
			}
			// Puts the arrow's tip on the vehicle roof line. With a 20 px top margin and a 25 px
			// arrow, the arrow starts at y = -5.
			y = rectangleA.Top - ORIGINAL_ARROW_HEIGHT;

			var point = new PointF(x, y);

			return point;
		}

		private void CalculateHoveredIndex(Point point) {
			bool invalid = true;

			for (int i = 0; i < vehicleRectangles.Count; i++) {
				// The first coupling whose span holds the point wins. Index i names the coupling
				// between drawing indices i and i + 1.
				if ((i + 1) < vehicleRectangles.Count && IsValidCouplingPoint(point, vehicleRectangles[i], vehicleRectangles[i + 1])) {
					invalid = false;
					this.HoveredIndex = i;
					break;
				}
			}

			if (invalid)
				this.HoveredIndex = -1;
		}

		private static bool IsValidCouplingPoint(Point point, Rectangle rectangleA, Rectangle rectangleB) {
			bool result = false;

			// Matches a point strictly between the centres of two neighbours, in either order.
			// Each coupling thus owns the span from one vehicle's middle to the next.
			if ((point.X > rectangleA.Left + rectangleA.Width / 2 && point.X < rectangleB.Left + rectangleB.Width / 2)
					||
				(point.X > rectangleB.Left + rectangleB.Width / 2 && point.X < rectangleA.Left + rectangleA.Width / 2))
				result = true;

			return result;
		}

		private void ConsistPictureBox_MouseDown(object sender, MouseEventArgs e) {
			if (this.HoveredIndex >= 0) {
				if (this.vehicles.ReferenceDirection == Direction.Left) {
					// Vehicles are drawn with the highest index leftmost. For a backward
					// reference, the hovered drawing index is therefore turned into a reference
					// index, undoing the mapping in OriginalPoint. With 5 cars, hovering 1 selects
					// 2, and OriginalPoint(2) lands on rectangles 2 and 1 again.
					this.SelectedIndex = this.vehicles.CarCount - this.HoveredIndex - 2;
				} else {
					this.SelectedIndex = this.HoveredIndex;
				}
			}
		}
		#endregion

		#region Declarations
		public Sim Simulation {
			get {
				return this.simulation;
			}
			set {
				this.simulation = value;
			}
		}
		private Sim simulation;

		public string TrainID {
			get {
				return this.trainID;
			}
			set {
				this.trainID = value;
			}
		}
		private string trainID;

		public Direction Direction {
			get {
				return this.direction;
			}
			set {
				this.direction = value;
			}
		}
		private Direction direction;

		public RollingStockList Vehicles {
			get {
				return this.vehicles;
			}
			set {
				this.vehicles = value;
			}
		}
		private RollingStockList vehicles;

		public System.Collections.Generic.Dictionary<int, Rectangle> VehicleRectangles {
			get {
				return this.vehicleRectangles;
			}
		}

		public double PixPerM {
			get {
				return this.pixPerM;
			}
			set {
				this.pixPerM = value;
			}
		}
		private double pixPerM;

		public double TotalWidth {
			get {
				return this.totalWidth;
			}
			set {
				this.totalWidth = value;
			}
		}
		private double totalWidth;

		private PictureBox ConsistPictureBox {
			// Only one picture box is used per form, picked by direction. All drawing and hit
			// testing go through it.
			get {
				if (this.Direction == Direction.Left)
					return this.leftConsistPictureBox;
				else
					return this.rightConsistPictureBox;
			}
		}
		#endregion
		#region Domain Methods

		public int OriginalIndex {
			get {
				return this.originalIndex;
			}
			set {
				this.originalIndex = value;

				this.DrawOriginal();
			}
		}
		private int originalIndex;

		public int SelectedIndex {
			get {
				return this.selectedIndex;
			}
			set {
				if (this.selectedIndex != value) {
					this.selectedIndex = value;

					// Clearing the top band also wipes the original arrow, so it is redrawn first.
					// The selected arrow is painted last and covers it when both mark the same
					// coupling.
					this.EraseSelected();
					this.DrawOriginal();
					this.DrawSelected();
				}
			}
		}
		private int selectedIndex;

		#endregion

		#region Disposal
		protected override void Dispose(bool disposing) {
			if (disposing && (this.components != null))
				this.components.Dispose();

			base.Dispose(disposing);
		}
		#endregion

		private void InitializeComponent() {
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UncoupleSelectionForm));
			this.leftScrollWindow = new System.Windows.Forms.ScrollableControl();
			this.leftConsistPictureBox = new System.Windows.Forms.PictureBox();
			this.leftArrow = new System.Windows.Forms.PictureBox();
			this.rightArrow = new System.Windows.Forms.PictureBox();
			this.rightScrollWindow = new System.Windows.Forms.ScrollableControl();
			this.rightConsistPictureBox = new System.Windows.Forms.PictureBox();
			this.doneButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.leftScrollWindow.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.leftConsistPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.leftArrow)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rightArrow)).BeginInit();
			this.rightScrollWindow.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rightConsistPictureBox)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// leftScrollWindow
			// 
			this.leftScrollWindow.AccessibleDescription = null;
			this.leftScrollWindow.AccessibleName = null;
			resources.ApplyResources(this.leftScrollWindow, "leftScrollWindow");
			this.leftScrollWindow.BackColor = System.Drawing.Color.White;
			this.leftScrollWindow.BackgroundImage = null;
			this.leftScrollWindow.Controls.Add(this.leftConsistPictureBox);
			this.leftScrollWindow.Font = null;
			this.leftScrollWindow.Name = "leftScrollWindow";
			// 
			// leftConsistPictureBox
			// 
			this.leftConsistPictureBox.AccessibleDescription = null;
			this.leftConsistPictureBox.AccessibleName = null;
			resources.ApplyResources(this.leftConsistPictureBox, "leftConsistPictureBox");
			this.leftConsistPictureBox.BackColor = System.Drawing.Color.White;
			this.leftConsistPictureBox.BackgroundImage = null;
			this.leftConsistPictureBox.Font = null;
			this.leftConsistPictureBox.ImageLocation = null;
			this.leftConsistPictureBox.Name = "leftConsistPictureBox";
			this.leftConsistPictureBox.TabStop = false;
			this.leftConsistPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ConsistPictureBox_MouseMove);
			this.leftConsistPictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ConsistPictureBox_MouseDown);
			// 
			// leftArrow
			// 
			this.leftArrow.AccessibleDescription = null;
			this.leftArrow.AccessibleName = null;
			resources.ApplyResources(this.leftArrow, "leftArrow");
			this.leftArrow.BackColor = System.Drawing.Color.Transparent;
			this.leftArrow.BackgroundImage = null;
			this.leftArrow.Font = null;
			this.leftArrow.Image = global::Signals_Basic.Properties.Resources.left_arrow_large;
			this.leftArrow.ImageLocation = null;
			this.leftArrow.Name = "leftArrow";
			this.leftArrow.TabStop = false;
			// 
			// rightArrow
			// 
			this.rightArrow.AccessibleDescription = null;
			this.rightArrow.AccessibleName = null;
			resources.ApplyResources(this.rightArrow, "rightArrow");
			this.rightArrow.BackColor = System.Drawing.Color.Transparent;
			this.rightArrow.BackgroundImage = null;
			this.rightArrow.Font = null;
			this.rightArrow.Image = global::Signals_Basic.Properties.Resources.right_arrow_large;
			this.rightArrow.ImageLocation = null;
			this.rightArrow.Name = "rightArrow";
			this.rightArrow.TabStop = false;
			// 
			// rightScrollWindow
			// 
			this.rightScrollWindow.AccessibleDescription = null;
			this.rightScrollWindow.AccessibleName = null;
			resources.ApplyResources(this.rightScrollWindow, "rightScrollWindow");
			this.rightScrollWindow.BackColor = System.Drawing.Color.White;
			this.rightScrollWindow.BackgroundImage = null;
			this.rightScrollWindow.Controls.Add(this.rightConsistPictureBox);
			this.rightScrollWindow.Font = null;
			this.rightScrollWindow.Name = "rightScrollWindow";
			// 
			// rightConsistPictureBox
			// 
			this.rightConsistPictureBox.AccessibleDescription = null;
			this.rightConsistPictureBox.AccessibleName = null;
			resources.ApplyResources(this.rightConsistPictureBox, "rightConsistPictureBox");
			this.rightConsistPictureBox.BackColor = System.Drawing.Color.White;
			this.rightConsistPictureBox.BackgroundImage = null;
			this.rightConsistPictureBox.Font = null;
			this.rightConsistPictureBox.ImageLocation = null;
			this.rightConsistPictureBox.Name = "rightConsistPictureBox";
			this.rightConsistPictureBox.TabStop = false;
			this.rightConsistPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ConsistPictureBox_MouseMove);
			this.rightConsistPictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ConsistPictureBox_MouseDown);
			// 
			// doneButton
			// 
			this.doneButton.AccessibleDescription = null;
			this.doneButton.AccessibleName = null;
			resources.ApplyResources(this.doneButton, "doneButton");
			this.doneButton.BackColor = System.Drawing.Color.Transparent;
			this.doneButton.BackgroundImage = null;
			this.doneButton.Name = "doneButton";
			this.doneButton.UseVisualStyleBackColor = false;
			this.doneButton.Click += new System.EventHandler(this.doneButton_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AccessibleDescription = null;
			this.flowLayoutPanel1.AccessibleName = null;
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.BackgroundImage = null;
			this.flowLayoutPanel1.Controls.Add(this.doneButton);
			this.flowLayoutPanel1.Font = null;
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// UncoupleSelectionForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImage = null;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.rightScrollWindow);
			this.Controls.Add(this.leftScrollWindow);
			this.Controls.Add(this.rightArrow);
			this.Controls.Add(this.leftArrow);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UncoupleSelectionForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.UncoupleSelectionForm_Load);
			this.leftScrollWindow.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.leftConsistPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.leftArrow)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rightArrow)).EndInit();
			this.rightScrollWindow.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.rightConsistPictureBox)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void UncoupleSelectionForm_Load(object sender, EventArgs e) {

		}
	}
}
