using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Common.Helpers;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using Lines;
using LocationsClass;

namespace TimeTablePlugin
{
    /// <summary>
    /// Lists the occupation of a location's platforms: every train of the lines that stops there
    /// within two hours from a given time, by platform and time. A chosen time selects the first
    /// stop at or after it.
    /// </summary>
    public class ViewTrackOccupation : Form
    {
        private readonly Sim Simulation;
        private readonly LocalizationAgent Loc;
        private List<RailwayLine> RailwayLines = new List<RailwayLine>();
        private readonly ListView list = new ListView();

        public ViewTrackOccupation(ViewerForm owner, Sim simulation, LocalizationAgent loc, ViewerForm viewer)
        {
            // An MDI viewer makes this an MDI child too, which can't have an owner: under Mono the owned,
            // never shown child stayed in the MdiClient when disposed, and the next focus walk there looped.
            if (!owner.IsMdiChild) Owner = owner;
            Simulation = simulation;
            Loc = loc;
            Width = 420;
            Height = 360;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.FullRowSelect = true;
            list.HideSelection = false;
            list.Columns.Add(Loc.Get(1101, "Platform"), 110);
            list.Columns.Add(Loc.Get(1102, "Train"), 90);
            list.Columns.Add(Loc.Get(1103, "Arrival"), 80);
            list.Columns.Add(Loc.Get(1104, "Departure"), 80);
            Controls.Add(list);
            // Closing only hides the window; the viewer closes it for real when it goes.
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                if (e.CloseReason == CloseReason.UserClosing && viewer.Visible)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        public void Init(List<RailwayLine> lines)
        {
            RailwayLines = lines;
        }

        public void ShowLocation(Location location, DateTime from)
        {
            ShowLocationChosenTime(location, from, DateTime.MinValue);
        }

        public void ShowLocationChosenTime(Location location, DateTime from, DateTime chosen)
        {
            DateTime until = from.AddHours(2);
            Text = location.Name + " " + from.ToString("HH:mm") + " - " + until.ToString("HH:mm");

            List<TimeTableItem> trains = new List<TimeTableItem>();
            RailwayLine line = location.refToLine ?? (RailwayLines.Count > 0 ? RailwayLines[0] : null);
            if (line != null)
            {
                line.GetCurrentTrains(Simulation, trains);
            }

            List<KeyValuePair<PlatformItem, string>> stops = new List<KeyValuePair<PlatformItem, string>>();
            foreach (TimeTableItem train in trains)
            {
                foreach (PlatformItem stop in train.PlatformStops)
                {
                    bool here = stop.Platform != null && (stop.Platform.Station == location.Name || stop.Platform.Station == location.Abbrev);
                    if (here && stop.SortingTime >= from && stop.SortingTime <= until)
                    {
                        stops.Add(new KeyValuePair<PlatformItem, string>(stop, train.Train_ID));
                    }
                }
            }
            stops.Sort((a, b) => a.Key.SortingTime.CompareTo(b.Key.SortingTime));

            list.BeginUpdate();
            list.Items.Clear();
            ListViewItem selected = null;
            foreach (var stop in stops)
            {
                ListViewItem item = new ListViewItem(new string[] {
                    stop.Key.Platform.Name,
                    stop.Value,
                    stop.Key.HasArrivalTime ? stop.Key.Arrive.ToString("HH:mm") : "",
                    stop.Key.HasDepartureTime ? stop.Key.Depart.ToString("HH:mm") : "" });
                list.Items.Add(item);
                if (selected == null && chosen != DateTime.MinValue && stop.Key.SortingTime >= chosen)
                {
                    selected = item;
                }
            }
            list.EndUpdate();
            if (selected != null)
            {
                selected.Selected = true;
                selected.EnsureVisible();
            }

            Show();
            BringToFront();
        }
    }
}
