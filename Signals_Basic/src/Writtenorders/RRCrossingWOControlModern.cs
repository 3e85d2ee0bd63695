/*
 * Shows an editable railroad-crossing written order as a drawn form image, with drop-down lists
 * laid over it. SetValidDestinations fills the station list from the simulation's crossing groups
 * for one direction. The Order setter then selects the order's station and fills the three
 * crossing lists, so SetValidDestinations must be called first. Hovering over the station field or
 * a crossing circle shows the matching list. Each pick updates the order, redraws the image
 * through Render and reports validity through onValidityChange. The Updating and UpdatingMilePosts
 * flags keep list changes made by code from being taken as user edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Simulation;
using Direction = RenviRen.Vehicles.Direction;

namespace Signals_Basic.Writtenorders
{
    public partial class RRCrossingWOControlModern : WrittenOrderControl
    {
        #region Render coordinates
        /// <summary>
        /// Pixel areas on the form background where Render centres each text. They also serve as
        /// hover zones in canvas_MouseMove, so they must stay in line with the designer positions
        /// of the combos.
        /// </summary>
        private static readonly Rectangle RectTrain = new Rectangle(70, 88, 166, 24);
        /// <summary>
        /// The station name is split over these two side-by-side fields. The single stationCombo at
        /// x 73, width 337, spans both of them.
        /// </summary>
        private static readonly Rectangle RectStationA = new Rectangle(70, 135, 166, 24);
        private static readonly Rectangle RectStationB = new Rectangle(244, 135, 166, 24);
        private static readonly Rectangle RectDate = new Rectangle(72, 402, 166, 24);
        private static readonly Rectangle RectIssuingStation = new Rectangle(244, 402, 166, 24);

        /// <summary>
        /// Each circle is 76 by 76 pixels and holds one crossing. The three circles sit in one row
        /// at y 192 to 268, so they never overlap the station zone at y 135 to 159.
        /// </summary>
        private static readonly Rectangle Circle1 = new Rectangle(71, 192, 76, 76);
        private static readonly Rectangle Circle2 = new Rectangle(182, 192, 76, 76);
        private static readonly Rectangle Circle3 = new Rectangle(292, 192, 76, 76);
        #endregion

        #region Events
        /// <summary>
        /// Subscribers are kept in the private validityChanged delegate. They are called with the
        /// result of OrderIsValid after every change to the order.
        /// </summary>
        public event ValidityChange onValidityChange
        {
            add { validityChanged += value; }
            remove { validityChanged -= value; }
        }
        public delegate void ValidityChange(bool valid);
        #endregion

        #region Private fields
        private ValidityChange validityChanged;
        /// <summary>
        /// Set while the code refills or selects in stationCombo, so
        /// stationCombo_SelectedIndexChanged does not clear the order's crossings.
        /// </summary>
        private bool Updating;
        /// <summary>
        /// Set while FillMilePosts binds and preselects the crossing combos. It makes the three
        /// crossing handlers ignore the SelectedIndexChanged events this raises.
        /// </summary>
        private bool UpdatingMilePosts;
        private readonly CustomFontFamily fontFamily;
        /// <summary>
        /// Set by SetValidDestinations. FillMilePosts uses it to decide the order in which
        /// crossings are listed.
        /// </summary>
        Direction Direction;
        /// <summary>
        /// The bitmap this control rendered and shows in canvas. SetImage owns it and disposes the
        /// previous one before it draws a new one.
        /// </summary>
        private Bitmap orderImage;
        #endregion

        #region Public properties

        #region SetValidDestinations()
        /// <summary>
        /// For Direction.Left each group's AreaL is offered, otherwise its AreaR. Empty names and
        /// duplicates are skipped, so a station shared by several groups appears once. Nothing
        /// happens when simulation is null, and Direction is then left unchanged.
        /// </summary>
        public void SetValidDestinations(Direction direction)
        {
            if (simulation != null)
            {
                // Clearing the items can change the selected index, and the guard stops that event
                // from editing the order.
                Updating = true;
                stationCombo.Items.Clear();
                Direction = direction;
                foreach (RRCrossingGroup item in simulation.crossingGroups)
                {
                    if (Direction == Direction.Left)
                    {
                        if (!string.IsNullOrEmpty(item.AreaL) && !stationCombo.Items.Contains(item.AreaL))
                        {
                            stationCombo.Items.Add(item.AreaL);
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.AreaR) && !stationCombo.Items.Contains(item.AreaR))
                    {
                        stationCombo.Items.Add(item.AreaR);
                    }
                }
                Updating = false;
            }
        }
        #endregion

        public override RRCrossingWrittenOrder Order
        {
            get
            {
                return order;
            }
            set
            {
                order = value;
                if (order != null)
                {
                    // The station is selected only when it is already in the list, which
                    // SetValidDestinations must have filled. Otherwise the crossing combos stay
                    // unfilled, while the image and validity are still updated.
                    if (stationCombo.Items.Count > 0)
                    {
                        int index = stationCombo.Items.IndexOf(order.Station);
                        if (index >= 0)
                        {
                            // Guarded so the selection does not run the user path that clears the
                            // order's crossings. FillMilePosts then binds the lists and preselects
                            // the existing crossings.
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
        #endregion

        #region Private methods
        private void SetImage()
        {
            if (orderImage != null)
            {
                orderImage.Dispose();
            }
            // Draws onto a fresh copy of the background. Disposing the previous bitmap first keeps
            // exactly one rendered image alive per control.
            orderImage = Render(order, fontFamily.Family, simulation);
            canvas.Image = orderImage;
        }
        public override void SaveImage(string path)
        {
            try
            {
                if (canvas.Image != null)
                {
                    // Saves whatever the canvas shows as PNG. Before any order is set, that is the
                    // blank form from the designer. Any error while saving is swallowed, so a
                    // failed save leaves no file and gives the caller no sign.
                    canvas.Image.Save(path, ImageFormat.Png);
                }
            }
            catch
            {
            }
        }
        #endregion

        public RRCrossingWOControlModern()
        {
            AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();
            // The rendered text uses this font family from the resources. Dispose releases it.
            fontFamily = new CustomFontFamily(Properties.Resources.JOURNAL);
            // The combos start hidden and are revealed only by hovering over their zone on the
            // canvas.
            HideAllControls();
        }
        private void HideAllControls()
        {
            stationCombo.Visible = false;
            crossing1Combo.Visible = false;
            crossing2Combo.Visible = false;
            crossing3Combo.Visible = false;
        }
        private static Bitmap Render(RRCrossingWrittenOrder order, FontFamily family, Sim simulation)
        {
            // Only the form fields are drawn onto this copy of the background. The returned bitmap
            // belongs to the caller.
            Bitmap img = new Bitmap(Properties.Resources.wo_rrcrossing_modern);
            using (Graphics g = Graphics.FromImage(img))
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                Font fontCircle = new Font(family, 24.0f);
                Font fontBig = new Font(family, 20.0f);
                Font fontSmall = new Font(family, 18.0f);

                // Tekenen
                g.DrawString(order.TrainID, fontBig, Brushes.Black, CenterRect(g.MeasureString(order.TrainID, fontBig), RectTrain));
                if (order.Station != null)
                {
                    // A station named with one hyphen, such as "North - South", is split into
                    // "North" and "South" for the two fields. Any other name, with no hyphen or
                    // more than one, is drawn whole in the left field, and the right field stays
                    // empty.
                    string left = order.Station, right = "";
                    string[] split = order.Station.Split(new char[] { '-' });
                    if (split.Length == 2)
                    {
                        left = split[0].Trim();
                        right = split[1].Trim();
                    }
                    g.DrawString(left, fontBig, Brushes.Black, CenterRect(g.MeasureString(left, fontBig), RectStationA));
                    g.DrawString(right, fontBig, Brushes.Black, CenterRect(g.MeasureString(right, fontBig), RectStationB));
                }

                if (order.Crossings.Count > 0)
                {
                    // Decimal points in the display name become commas, so "12.5" is drawn as
                    // "12,5". Only as many circles as the order has crossings are filled, up to
                    // three.
                    string unit1 = (order.Crossings[0].displayName).Replace(".", ",");
                    g.DrawString(unit1, fontCircle, Brushes.Black, CenterRect(g.MeasureString(unit1, fontCircle), Circle1));
                }
                if (order.Crossings.Count > 1)
                {
                    string unit2 = (order.Crossings[1].displayName).Replace(".", ",");
                    g.DrawString(unit2, fontCircle, Brushes.Black, CenterRect(g.MeasureString(unit2, fontCircle), Circle2));
                }
                if (order.Crossings.Count > 2)
                {
                    string unit3 = (order.Crossings[2].displayName).Replace(".", ",");
                    g.DrawString(unit3, fontCircle, Brushes.Black, CenterRect(g.MeasureString(unit3, fontCircle), Circle3));
                }
                // The month name comes from the nl-NL culture. The date reads day, month name and
                // year separated by spaces.
                string month = System.Globalization.CultureInfo.GetCultureInfo("nl-NL").DateTimeFormat.GetMonthName(order.Date.Month);
                string date = string.Format("{0} {1} {2}", order.Date.Day, month, order.Date.Year);
                g.DrawString(date, fontSmall, Brushes.Black, CenterRect(g.MeasureString(date, fontSmall), RectDate));

                g.DrawString(order.IssuingStation, fontBig, Brushes.Black, CenterRect(g.MeasureString(order.IssuingStation, fontBig), RectIssuingStation));

                fontBig.Dispose();
                fontSmall.Dispose();
            }
            return img;
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // At most the combo under the pointer is visible. It is not hidden first and shown
            // again: under Mono that unmaps and maps it, which sends the canvas a new mouse move,
            // so it flickered without end and could not be used.
            ComboBox shown = null;
            if (Circle1.Contains(e.Location))
            {
                shown = crossing1Combo;
            }
            else if (Circle2.Contains(e.Location))
            {
                // A circle's combo is offered only once every earlier circle holds a crossing.
                // Circle2 needs at least one crossing and Circle3 at least two, so crossings are
                // always entered left to right.
                if (order.Crossings.Count > 0)
                {
                    shown = crossing2Combo;
                }
            }
            else if (Circle3.Contains(e.Location))
            {
                if (order.Crossings.Count > 1)
                {
                    shown = crossing3Combo;
                }
            }
            else if (Rectangle.FromLTRB(RectStationA.Left, RectStationA.Top, RectStationB.Right, RectStationB.Bottom).Contains(e.Location))
            {
                shown = stationCombo;
            }
            foreach (ComboBox combo in new ComboBox[] { stationCombo, crossing1Combo, crossing2Combo, crossing3Combo })
            {
                combo.Visible = combo == shown;
            }
        }

        private void stationCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!Updating)
            {
                // A station picked by the user invalidates the old crossings, because those belong
                // to the previous station's groups.
                order.Station = (string)stationCombo.SelectedItem;
                order.Crossings.Clear();
                FillMilePosts();
                SetImage();
                ComputeAndSignalValidity();
            }
        }
        private void FillMilePosts()
        {
            //this one prevents a null reference exception after the datasource have been set to null
            crossing1Combo.DataSource = null;
            crossing2Combo.DataSource = null;
            crossing3Combo.DataSource = null;

            //Text is reset to a value that will never be displayed.
            //This is because we have to signal a change, and empty dest values are shown 
            //not because there is an empty (or null) value, but because the value is not
            //among the available destination values.
            crossing1Combo.Text = "";
            crossing2Combo.Text = "";
            crossing3Combo.Text = "";
            if (order.Station != null)
            {
                // Groups for the chosen station, reversed for Direction.Left, with a " -- " entry
                // holding a null group placed first. Choosing that entry removes the crossing in
                // that slot.
                List<RRCrossingWrittenOrder.RRCGroupWO> items = simulation.CrossingGroupsByStation(order.Station);
                if (Direction == Direction.Left)
                {
                    items.Reverse();
                }
                items.Insert(0, new RRCrossingWrittenOrder.RRCGroupWO(null, " -- "));
                UpdatingMilePosts = true;
                // Each combo gets its own array. Binding one shared list would let the three
                // combos share a single binding position and show the same selection.
                crossing1Combo.DataSource = items.ToArray();
                crossing2Combo.DataSource = items.ToArray();
                crossing3Combo.DataSource = items.ToArray();
                crossing1Combo.DisplayMember = "displayName";
                crossing2Combo.DisplayMember = "displayName";
                crossing3Combo.DisplayMember = "displayName";
                // An existing crossing is preselected only if it is found among the new items.
                // Otherwise that combo is left without a selection.
                if (order.Crossings.Count > 0 && crossing1Combo.Items.Contains(order.Crossings[0]))
                {
                    crossing1Combo.SelectedIndex = crossing1Combo.Items.IndexOf(order.Crossings[0]);
                }
                if (order.Crossings.Count > 1 && crossing2Combo.Items.Contains(order.Crossings[1]))
                {
                    crossing2Combo.SelectedIndex = crossing2Combo.Items.IndexOf(order.Crossings[1]);
                }
                if (order.Crossings.Count > 2 && crossing3Combo.Items.Contains(order.Crossings[2]))
                {
                    crossing3Combo.SelectedIndex = crossing3Combo.Items.IndexOf(order.Crossings[2]);
                }
                UpdatingMilePosts = false;
            }
        }
        private void crossing1Combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!UpdatingMilePosts)
            {
                if (crossing1Combo.SelectedItem != null)
                {
                    RRCrossingWrittenOrder.RRCGroupWO selection = (RRCrossingWrittenOrder.RRCGroupWO)crossing1Combo.SelectedItem;
                    // Slot rules, which the other two handlers repeat for index 1 and 2. With an
                    // entry already in the slot, the placeholder removes it and a group replaces
                    // it. With no entry, a group is appended and the placeholder does nothing.
                    // Example: with crossings [A, B], picking " -- " in combo 1 leaves [B], and B
                    // moves to circle 1.
                    if (order.Crossings.Count > 0)
                    {
                        //Is there an entry in the itemlist?
                        if (selection.group == null)
                        {
                            //Remove entry if necessary
                            order.Crossings.RemoveAt(0);
                        }
                        else
                        {
                            order.Crossings[0] = selection;
                        }
                    }
                    else
                    {
                        if (selection.group != null)
                        {
                            order.Crossings.Add(selection);
                        }
                    }
                    // The list is hidden after a pick and the image redrawn. Validity is reported
                    // even when nothing was selected.
                    crossing1Combo.Visible = false;
                    SetImage();
                }
                ComputeAndSignalValidity();
            }
        }
        private void crossing2Combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!UpdatingMilePosts)
            {
                if (crossing2Combo.SelectedItem != null)
                {
                    RRCrossingWrittenOrder.RRCGroupWO selection = (RRCrossingWrittenOrder.RRCGroupWO)crossing2Combo.SelectedItem;
                    if (order.Crossings.Count > 1)
                    {
                        //Is there an entry in the itemlist?
                        if (selection.group == null)
                        {
                            //Remove entry if necessary
                            order.Crossings.RemoveAt(1);
                        }
                        else
                        {
                            order.Crossings[1] = selection;
                        }
                    }
                    else
                    {
                        if (selection.group != null)
                        {
                            // Appended at the end. Because combo 2 is only offered once one
                            // crossing exists, a new entry lands at index 1.
                            order.Crossings.Add(selection);
                        }
                    }
                    crossing2Combo.Visible = false;
                    SetImage();
                }
                ComputeAndSignalValidity();
            }
        }
        private void crossing3Combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!UpdatingMilePosts)
            {
                if (crossing3Combo.SelectedItem != null)
                {
                    RRCrossingWrittenOrder.RRCGroupWO selection = (RRCrossingWrittenOrder.RRCGroupWO)crossing3Combo.SelectedItem;
                    if (order.Crossings.Count > 2)
                    {
                        //Is there an entry in the itemlist?
                        if (selection.group == null)
                        {
                            //Remove entry if necessary
                            order.Crossings.RemoveAt(2);
                        }
                        else if (selection.group != null)
                        {
                            order.Crossings[2] = selection;
                        }
                    }
                    else
                    {
                        if (selection.group != null)
                        {
                            order.Crossings.Add(selection);
                        }
                    }
                    crossing3Combo.Visible = false;
                    SetImage();
                }
                ComputeAndSignalValidity();
            }
        }

        private void ComputeAndSignalValidity()
        {
            if (validityChanged != null)
            {
                validityChanged(OrderIsValid);
            }
        }
        private bool OrderIsValid
        {
            get
            {
                bool valid = true;
                // An order is valid only when it exists, names a station and has at least one
                // crossing.
                if (Order == null)
                {
                    valid = false;
                }
                else
                {
                    if (string.IsNullOrEmpty(Order.Station))
                    {
                        valid = false;
                    }
                    if (Order.Crossings.Count == 0)
                    {
                        valid = false;
                    }
                }
                return valid;
            }
        }
    }
}
