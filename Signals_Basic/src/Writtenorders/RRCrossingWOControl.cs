/*
 * Edits a written order for railroad crossings and draws it onto an image of the paper form: the
 * user picks a station and up to three crossing groups, and each change redraws the bitmap and
 * raises onValidityChange. SetValidDestinations fills the station list and stores the direction,
 * and the Order setter can select the order's station only if that list is already filled, so it
 * should be called first. Combos stay hidden and appear when the mouse is over their area of the
 * image. The Updating and UpdatingMilePosts flags keep the selection handlers from rewriting the
 * order while the code fills or selects combos itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.GamePlay.WrittenOrders;
using Common.Helpers;
using RenviRen.Simulation;
using System.Drawing.Imaging;
using RenviRen.Infrastructure.Crossings;
using Direction = RenviRen.Vehicles.Direction;

namespace Signals_Basic.Writtenorders {
	public partial class RRCrossingWOControl : WrittenOrderControl {
		public RRCrossingWOControl() {
			this.AutoScaleMode = AutoScaleMode.None;
			InitializeComponent();
			// The font family comes from an embedded resource and is disposed with the control.
			fontFamily = new CustomFontFamily(Signals_Basic.Properties.Resources.JOURNAL);
			HideAllControls();
		}

		private void HideAllControls() {
			stationCombo.Visible = false;
			crossing1Combo.Visible = false;
            crossing2Combo.Visible = false;
			crossing3Combo.Visible = false;
		}

		/// <summary>
		/// Rectangles and points are in pixels of the background image, which fills the 428x600
		/// canvas; texts are centred in the rectangles with CenterRect.
		/// </summary>
		static Rectangle RectTrain = new Rectangle(145, 109, 182, 20);
		static Rectangle RectStation = new Rectangle(33, 131, 353, 20);
		static Rectangle RectDate = new Rectangle(64, 366, 111, 20);
		static Rectangle RectIssuingStation = new Rectangle(246, 366, 140, 20);
		static Rectangle Rect19XX = new Rectangle(190, 364, 20, 20);
		static Rectangle RectXXXX = new Rectangle(172, 387, 40, 20);
		static Rectangle StripTRDL = new Rectangle(230, 406, 53, 14);

		/// <summary>
		/// Circle1 to Circle3 are both the hover areas for the crossing combos and the slots where
		/// crossing names are drawn.
		/// </summary>
		static Rectangle Circle1 = new Rectangle(33, 201, 64, 64);
		static Rectangle Circle2 = new Rectangle(175, 201, 64, 64);
		static Rectangle Circle3 = new Rectangle(316, 201, 64, 64);
		static Point Stripe1A = new Point(37, 264);
		static Point Stripe1B = new Point(66, 264);

		static Point Stripe2A = new Point(182, 264);
		static Point Stripe2B = new Point(210, 264);

		static Point Stripe3A = new Point(324, 264);
		static Point Stripe3B = new Point(350, 264);
		
		static Point StripDate = new Point(180, 364);

		

		/// <summary>
		/// Receives OrderIsValid after every change the user makes and after a new order is set.
		/// </summary>
		public event ValidityChange onValidityChange;
		public delegate void ValidityChange(bool valid);

		/// <summary>
		/// Adds each distinct non-empty AreaL name for Left, or AreaR name otherwise; nothing
		/// happens when simulation is null. The stored direction is later used by FillMilePosts to
		/// order the crossing lists.
		/// </summary>
		public void SetValidDestinations(Direction direction) {
			if(simulation != null) {
				Updating = true;
				stationCombo.Items.Clear();
				
				Direction = direction;

				foreach(RRCrossingGroup group in simulation.crossingGroups) {
					if(Direction == Direction.Left) {
						if(!string.IsNullOrEmpty(group.AreaL) && !stationCombo.Items.Contains(group.AreaL))
							stationCombo.Items.Add(group.AreaL);
					} else {
						if(!string.IsNullOrEmpty(group.AreaR) && !stationCombo.Items.Contains(group.AreaR))
							stationCombo.Items.Add(group.AreaR);
					}
				}
				Updating = false;
			}
		}

		/// <summary>
		/// Updating stops the station handler from clearing the order's crossings while its station
		/// is selected, and FillMilePosts then restores the crossing selections. A station not in
		/// the list, or an empty list, leaves the combos untouched; a null order is stored without
		/// redrawing.
		/// </summary>
		public override RRCrossingWrittenOrder Order {
			get { return order; }
			set {
				order = value;
				if(order != null) {
					if(stationCombo.Items.Count > 0) {
						int index = stationCombo.Items.IndexOf(order.Station);
						if(index >= 0) {
							Updating = true;
							stationCombo.SelectedIndex = index;
							Updating = false;
							FillMilePosts();
						}
					}
					SetImage();
					ComputeAndSignalValidity();
				}
			}
		}

		Bitmap orderImage;
		CustomFontFamily fontFamily;
		/// <summary>
		/// Each call draws a new bitmap; the previous one made here is disposed first.
		/// </summary>
		private void SetImage() {
			if(orderImage != null)
				orderImage.Dispose();

			orderImage = Render(order, fontFamily.Family, simulation);
			
			canvas.Image = orderImage;
		}

		/// <summary>
		/// Failures while saving are swallowed, and nothing is written when the canvas has no
		/// image.
		/// </summary>
		public override void SaveImage(string path) {
			try {
				if(canvas.Image != null)
					canvas.Image.Save(path, ImageFormat.Png);
			} catch { }
		}

		bool Updating;
		bool UpdatingMilePosts;

		/// <summary>
		/// Draws on a copy of the blank form resource, so the resource itself stays unmarked. Only
		/// the first three crossings are drawn.
		/// </summary>
		private static Bitmap Render(RRCrossingWrittenOrder order, FontFamily family, Sim simulation) {
			Bitmap bmp = new Bitmap(Signals_Basic.Properties.Resources.writtenorder__rrcrossing);
			using(Graphics g = System.Drawing.Graphics.FromImage(bmp)) {
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				Font normalsize = new Font(family, 24);
				Font mediumsize = new Font(family, 20);
				Font smallsize = new Font(family, 18);

				g.DrawString(order.TrainID, mediumsize, Brushes.Black, CenterRect(g.MeasureString(order.TrainID, mediumsize), RectTrain));
				g.DrawString(order.Station, mediumsize, Brushes.Black, CenterRect(g.MeasureString(order.Station, mediumsize), RectStation));

				if(order.Crossings.Count > 0) {
					g.DrawString(order.Crossings[0].displayName, normalsize, Brushes.Black, CenterRect(g.MeasureString(order.Crossings[0].displayName, normalsize), Circle1));
					DrawStrip(g, 0, simulation.CrossingGroupType(order.Crossings[0].group));
				}

				if(order.Crossings.Count > 1) {
					g.DrawString(order.Crossings[1].displayName, normalsize, Brushes.Black, CenterRect(g.MeasureString(order.Crossings[1].displayName, normalsize), Circle2));
					DrawStrip(g, 1, simulation.CrossingGroupType(order.Crossings[1].group));
                }

                if (order.Crossings.Count > 2)
                {
                    g.DrawString(order.Crossings[2].displayName, normalsize, Brushes.Black, CenterRect(g.MeasureString(order.Crossings[2].displayName, normalsize), Circle3));
                    DrawStrip(g, 2, simulation.CrossingGroupType(order.Crossings[2].group));
                }
			

				string strDate = "", strXXXX, str19XX;
				// The day is followed by the Dutch month name, so day 5 of month 3 gives "5
				// maart".
				strDate = order.Date.Day + " " + System.Globalization.CultureInfo.GetCultureInfo("nl-NL").DateTimeFormat.GetMonthName(order.Date.Month);
				g.DrawString(strDate, smallsize, Brushes.Black, CenterRect(g.MeasureString(strDate, smallsize), RectDate));

				// Years after 1999 are written in full in RectXXXX, with a stripe drawn at
				// StripDate. Earlier years show only the last two digits in Rect19XX without
				// padding, so 1987 gives "87" and 1905 gives "5".
				if(order.Date.Year > 1999) {
					strXXXX = "" + order.Date.Year;
					g.DrawString(strXXXX, smallsize, Brushes.Black, CenterRect(g.MeasureString(strXXXX, smallsize), RectXXXX));
					g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, StripDate);
				} else {
					str19XX = "" + order.Date.Year % 100;
					g.DrawString(str19XX, smallsize, Brushes.Black, CenterRect(g.MeasureString(str19XX, smallsize), Rect19XX));
				}
				g.DrawString(order.IssuingStation, mediumsize, Brushes.Black, CenterRect(g.MeasureString(order.IssuingStation, mediumsize), RectIssuingStation));
				g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, StripTRDL);

				// The fonts are disposed by hand; the Graphics is disposed by the using block.
				normalsize.Dispose();
				mediumsize.Dispose();
				smallsize.Dispose();
			}
			 
			return bmp;
		}

		/// <summary>
		/// "AHOB" puts the stripe at the A point under the crossing's circle and "AKI" at the B
		/// point. Other types, or an index above 2, draw nothing.
		/// </summary>
		private static void DrawStrip(Graphics g, int index, string type) {
			if(type == "AHOB") {
				switch(index) {
					case 0: g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, Stripe1A); break;
					case 1: g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, Stripe2A); break;
					case 2: g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, Stripe3A); break;
				}
			} else if(type == "AKI") {
				switch(index) {
					case 0: g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, Stripe1B); break;
					case 1: g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, Stripe2B); break;
					case 2: g.DrawImageUnscaled(Signals_Basic.Properties.Resources.writtenorder_stripe, Stripe3B); break;
				}
			}
		}

		/// <summary>
		/// Returns the top-left point that centres the text, e.g. text 40 wide in Circle1 (x 33,
		/// width 64) gives x = (64 - 40) / 2 + 33 = 45. Text wider than the box starts left of it.
		/// </summary>
		private static PointF CenterRect(SizeF textSize, Rectangle placeholder) {
			return new PointF((placeholder.Width - textSize.Width) / 2 + placeholder.X,
				(placeholder.Height - textSize.Height) / 2 + placeholder.Y);
		}

		/// <summary>
		/// Each move hides every combo but the one it shows, at most one; that one is not hidden
		/// first, as under Mono hiding and showing it again sends the canvas a new move, without
		/// end, so it flickered and could not be used. Slots 2 and 3 are offered only once
		/// the slot before is filled, so an appended crossing lands at its slot's index. order must
		/// be set before hovering circles 2 or 3.
		/// </summary>
		private void canvas_MouseMove(object sender, MouseEventArgs e) {
			ComboBox shown = null;
			if(Circle1.Contains(e.Location)) {
				shown = crossing1Combo;
			} else if(Circle2.Contains(e.Location)) {
				if(order.Crossings.Count>0) {
					shown = crossing2Combo;
				}
			} else if(Circle3.Contains(e.Location)) {
				if(order.Crossings.Count>1) {
					shown = crossing3Combo;
				}
			} else if(RectStation.Contains(e.Location)) {
				shown = stationCombo;
			}
			foreach(ComboBox combo in new ComboBox[] { stationCombo, crossing1Combo, crossing2Combo, crossing3Combo }) {
				combo.Visible = combo == shown;
			}
		}

		/// <summary>
		/// A station picked by the user empties the crossing list, and it may be null if nothing is
		/// selected. The crossing combos are then rebound for the new station.
		/// </summary>
		private void stationCombo_SelectedIndexChanged(object sender, EventArgs e) {
			if(Updating == false) {
				order.Station = (string)stationCombo.SelectedItem; // possibly null
				order.Crossings.Clear();
				FillMilePosts();
				SetImage();
				ComputeAndSignalValidity();
			}
		}

		Direction Direction;
		
		/// <summary>
		/// All three combos are unbound and blanked first, so with no station they stay empty. For
		/// Left the groups are reversed. A " -- " entry with a null group at index 0 lets the user
		/// empty a slot.
		/// </summary>
		private void FillMilePosts() {
			crossing1Combo.DataSource = null;
			crossing2Combo.DataSource = null;
			crossing3Combo.DataSource = null;
			crossing1Combo.Text = "";
			crossing2Combo.Text = "";
			crossing3Combo.Text = "";

            if (order.Station != null)
            {
                List<RRCrossingWrittenOrder.RRCGroupWO> groups = simulation.CrossingGroupsByStation(order.Station);
                if (Direction == Direction.Left)
                    groups.Reverse();
                groups.Insert(0, new RRCrossingWrittenOrder.RRCGroupWO(null, " -- "));

                UpdatingMilePosts = true;

                // Each combo gets its own array; binding the same list object would share one
                // currency manager and keep the three selections in step.
                crossing1Combo.DataSource = groups.ToArray();
                crossing2Combo.DataSource = groups.ToArray();
                crossing3Combo.DataSource = groups.ToArray();
                crossing1Combo.DisplayMember = "displayName";
                crossing2Combo.DisplayMember = "displayName";
                crossing3Combo.DisplayMember = "displayName";
                // Selections are restored while UpdatingMilePosts is set, so the handlers don't
                // write them back into the order.
                if (order.Crossings.Count > 0 && IndexOfGroup(crossing1Combo, order.Crossings[0]) >= 0)
                    crossing1Combo.SelectedIndex = IndexOfGroup(crossing1Combo, order.Crossings[0]);
                if (order.Crossings.Count > 1 && IndexOfGroup(crossing2Combo, order.Crossings[1]) >= 0)
                    crossing2Combo.SelectedIndex = IndexOfGroup(crossing2Combo, order.Crossings[1]);
                if (order.Crossings.Count > 2 && IndexOfGroup(crossing3Combo, order.Crossings[2]) >= 0)
                    crossing3Combo.SelectedIndex = IndexOfGroup(crossing3Combo, order.Crossings[2]);

                UpdatingMilePosts = false;
            }
		}

		/// <summary>
		/// Compares group fields rather than the items, so a crossing held by the order finds the
		/// list entry for the same group; a null group matches the " -- " entry. Returns -1 when
		/// none matches.
		/// </summary>
		private static int IndexOfGroup(ComboBox combo, RRCrossingWrittenOrder.RRCGroupWO crossing) {
			for(int i = 0; i < combo.Items.Count; i++) {
				if(object.Equals(((RRCrossingWrittenOrder.RRCGroupWO)combo.Items[i]).group, crossing.group))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// A filled slot is replaced, or removed if " -- " is chosen, which shifts any later
		/// crossings down one slot. An empty slot takes only a real group, appended at the end.
		/// Validity is reported even when nothing is selected.
		/// </summary>
		private void crossing1Combo_SelectedIndexChanged(object sender, EventArgs e) {
			if(!UpdatingMilePosts) {
				if(crossing1Combo.SelectedItem != null) {
					RRCrossingWrittenOrder.RRCGroupWO item = (RRCrossingWrittenOrder.RRCGroupWO)crossing1Combo.SelectedItem;
					if(order.Crossings.Count > 0) {
						if(item.group==null) {
							order.Crossings.RemoveAt(0);
						} else {
							order.Crossings[0] = item;
						}
					} else if(item.group != null) {
						order.Crossings.Add(item);
					}

					crossing1Combo.Visible = false;
					SetImage();
				}
				ComputeAndSignalValidity();
			}
		}

		/// <summary>
		/// Same rules for slot 2; since the hover only offers this combo when slot 1 is filled, an
		/// Add here lands at index 1.
		/// </summary>
		private void crossing2Combo_SelectedIndexChanged(object sender, EventArgs e) {
			if(!UpdatingMilePosts) {
				if(crossing2Combo.SelectedItem != null) {
					RRCrossingWrittenOrder.RRCGroupWO item = (RRCrossingWrittenOrder.RRCGroupWO)crossing2Combo.SelectedItem;
					if(order.Crossings.Count > 1) {
						if(item.group == null) {
							order.Crossings.RemoveAt(1);
						} else {
							order.Crossings[1] = item;
						}
					} else if(item.group != null) {
						order.Crossings.Add(item);
					}

					crossing2Combo.Visible = false;
					SetImage();
				}
				ComputeAndSignalValidity();
			}
		}

		/// <summary>
		/// Same rules for slot 3, offered on hover only when two crossings are already set.
		/// </summary>
		private void crossing3Combo_SelectedIndexChanged(object sender, EventArgs e) {
			if(!UpdatingMilePosts) {
				if(crossing3Combo.SelectedItem != null) {
					RRCrossingWrittenOrder.RRCGroupWO item = (RRCrossingWrittenOrder.RRCGroupWO)crossing3Combo.SelectedItem;
					if(order.Crossings.Count > 2) {
						if(item.group == null) {
							order.Crossings.RemoveAt(2);
						} else if(item.group != null) {
							order.Crossings[2] = item;
						}
					} else if(item.group != null) {
						order.Crossings.Add(item);
					}
					crossing3Combo.Visible = false;
					SetImage();
				}
				ComputeAndSignalValidity();
			}
		}

		private void ComputeAndSignalValidity() {
			if(onValidityChange != null)
				onValidityChange(OrderIsValid);
		}

		/// <summary>
		/// Valid only when there is an order with a non-empty station and at least one crossing.
		/// </summary>
		bool OrderIsValid {
			get {
				bool valid = true;
				if(Order == null)
					valid = false;
				else {
					if(string.IsNullOrEmpty(Order.Station)) {
						valid = false;
					}
					if(Order.Crossings.Count == 0) {
						valid = false;
					}
				}
				return valid;
			}
		}
	}
}
