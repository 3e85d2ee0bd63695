/*
 * Shows one railroad crossing from the simulation at a time: the combo box lists every crossing,
 * and the chosen one is drawn into a bitmap held by the picture box. Choosing a crossing goes
 * through CurrentCrossing, which moves the modeChange subscription to that crossing and redraws
 * it. Each later mode change repaints the status text and barrier line, and closing the form sets
 * CurrentCrossing to null to detach the handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RenviRen.Infrastructure.Crossings;
using RenviRen.Simulation;

namespace Signals_Basic.Forms
{
	public partial class RRCrossingViewer : Form
	{
		private Color COLOR_BACKGROUND = Color.FromArgb(255, 255, 255);
		private RRCrossing currentCrossing = null;

		public RRCrossingViewer(Sim simulation)
		{
			this.InitializeComponent();

			this.crossingChooser.DataSource = simulation.crossings.ToArray();
			this.crossingChooser.DisplayMember = "ID";

			// The bitmap is made once at the canvas size; any ShowCrossing call made before this
			// line draws nothing.
			this.canvas.Image = new Bitmap(this.canvas.Width, this.canvas.Height);

			if (this.crossingChooser.Items.Count > 0)
			{
				this.CurrentCrossing = (RRCrossing)this.crossingChooser.SelectedValue;
				this.ShowCrossing(this.CurrentCrossing);
			}
		}

		public RRCrossing CurrentCrossing
		{
			get
			{
				return this.currentCrossing;
			}

			set
			{
				// Detaching first means assigning the same crossing again still leaves one
				// subscription, and a crossing no longer shown stops redrawing this form.
				if (this.currentCrossing != null)
				{
					this.currentCrossing.modeChange -= this.currentCrossing_modeChange;
				}

				this.currentCrossing = value;

				if (this.currentCrossing != null)
				{
					this.currentCrossing.modeChange += this.currentCrossing_modeChange;
					this.ShowCrossing(this.CurrentCrossing);
				}
			}
		}

		/// <summary>
		/// The group passed in is not consulted; the redraw reads CurrentCrossing's status.
		/// </summary>
		private void currentCrossing_modeChange(RRCrossingGroup crossingGroup)
		{
			this.ShowCrossing(this.CurrentCrossing);
		}

		private void ShowCrossing(RRCrossing crossing)
		{
			if (this.canvas.Image != null)
			{
				using (Graphics g = Graphics.FromImage(this.canvas.Image))
				{
					this.DrawReset(g, crossing);
					DrawBarriers(g, crossing);
				}
				// Drawing into the bitmap does not repaint the picture box, so it is invalidated
				// to show the new pixels.
				this.canvas.Invalidate();
			}
		}

		private static void DrawBarriers(Graphics g, RRCrossing crossing)
		{
			using (Pen blackPen = new Pen(Brushes.Black))
			{
				// Every barrier line starts at (20, 60). Closed draws it level to (60, 60), 40
				// pixels long, and Open draws it nearly upright to (21, 21). Closing and Opening
				// share one slanted end point, while ClosedUnsafe and ClosedCrashed show only
				// their text.
				switch (crossing.Status)
				{
					case RenviRen.Infrastructure.Crossings.RRCrossingGroup.RRCrossingMode.Closed: // closed
					{
						g.DrawString("Closed", SystemFonts.DefaultFont, Brushes.Black, new PointF(1f, 1f));
						g.DrawLine(blackPen, new Point(20, 60), new Point(60, 60));
						break;
					}

					case RenviRen.Infrastructure.Crossings.RRCrossingGroup.RRCrossingMode.ClosedUnsafe:
					{
						g.DrawString("ClosedUnsafe", SystemFonts.DefaultFont, Brushes.Black, new PointF(1f, 1f));
						break;
					}

					case RenviRen.Infrastructure.Crossings.RRCrossingGroup.RRCrossingMode.Closing:
					{
						g.DrawString("Closing", SystemFonts.DefaultFont, Brushes.Black, new PointF(1f, 1f));
						g.DrawLine(blackPen, new PointF(20.00f, 60.00f), new PointF(48.28f, 48.28f));
						break;
					}

					case RenviRen.Infrastructure.Crossings.RRCrossingGroup.RRCrossingMode.ClosedCrashed:
					{
						g.DrawString("ClosedCrashed", SystemFonts.DefaultFont, Brushes.Black, new PointF(1f, 1f));
						break;
					}

					case RenviRen.Infrastructure.Crossings.RRCrossingGroup.RRCrossingMode.Open:
					{
						g.DrawString("Open", SystemFonts.DefaultFont, Brushes.Black, new PointF(1f, 1f));
						g.DrawLine(blackPen, new PointF(20.00f, 60.00f), new PointF(21.0f, 21.0f));
						break;
					}

					case RenviRen.Infrastructure.Crossings.RRCrossingGroup.RRCrossingMode.Opening:
					{
						g.DrawString("Opening", SystemFonts.DefaultFont, Brushes.Black, new PointF(1f, 1f));
						g.DrawLine(blackPen, new PointF(20.00f, 60.00f), new PointF(48.28f, 48.28f));
						break;
					}
				}
			}
		}

		private void DrawReset(Graphics g, RRCrossing crossing)
		{
			g.Clear(this.COLOR_BACKGROUND);
		}

		private void crossingChooser_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.crossingChooser.SelectedItem != null)
			{
				// A selected item that is not an RRCrossing becomes null, which detaches the
				// current handler without redrawing.
				this.CurrentCrossing = this.crossingChooser.SelectedItem as RRCrossing;
			}
		}

		private void RRCrossingViewer_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Setting null removes the modeChange handler, so the crossing stops calling into this
			// closed form.
			this.CurrentCrossing = null;
		}
	}
}
