using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Infrastructure;
using RenviRen.Simulation;

namespace Signals_Basic.Forms
{
    /// <summary>
    /// Composes the path of tracks a train takes in a station: the tracks of the station are
    /// listed (entry tracks suggested, occupied tracks marked when asked for) and are added to the
    /// path in the order chosen.
    /// </summary>
    public class GoToTrackForm : Form
    {
        private readonly ListBox available = new ListBox();
        private readonly ListBox path = new ListBox();
        private readonly CheckBox currentCheck = new CheckBox();
        private readonly CheckBox otherCheck = new CheckBox();
        private readonly List<string> stationTracks = new List<string>();
        /// <summary>
        /// The caller's lists are held by reference, not copied. Changes the caller makes show up
        /// the next time the list is refilled.
        /// </summary>
        private readonly List<string> suggested;
        private readonly List<string> occupiedCurrent;
        private readonly List<string> occupiedOther;
        private readonly Dictionary<string, string> consistOnTrack = new Dictionary<string, string>();

        public GoToTrackForm(Sim simulation, string stationKey, List<string> tracks, List<string> suggested,
            List<string> occupiedCurrent, List<string> occupiedOther, bool showCurrentOccupation,
            bool showOtherOccupations, Dictionary<Track, string> consists)
        {
            this.suggested = suggested;
            this.occupiedCurrent = occupiedCurrent;
            this.occupiedOther = occupiedOther;
            // Consists are keyed by track description. If two tracks share a description, the
            // later pair overwrites the earlier one.
            foreach (KeyValuePair<Track, string> pair in consists)
            {
                consistOnTrack[pair.Key.Description] = pair.Value;
            }
            // With no stack for the station the available list stays empty. The path is still
            // pre-filled from tracks.
            NetworkStack stack = simulation.GetNetworkStackByArea(stationKey);
            if (stack != null)
            {
                // Stack tracks come before access tracks. A description already listed is skipped,
                // so each track appears once.
                foreach (NetworkStack.StackTrack t in stack.Tracks)
                {
                    if (!stationTracks.Contains(t.Track.Description)) stationTracks.Add(t.Track.Description);
                }
                foreach (NetworkStack.AccessTrack t in stack.Access)
                {
                    if (!stationTracks.Contains(t.Track.Description)) stationTracks.Add(t.Track.Description);
                }
            }

            Text = stationKey;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 330);

            available.Location = new Point(12, 12);
            available.Size = new Size(170, 240);
            available.DoubleClick += add_Click;
            path.Location = new Point(238, 12);
            path.Size = new Size(170, 240);
            path.DoubleClick += remove_Click;
            // The path starts with the caller's tracks as given. These need not be tracks of this
            // station and are not checked against stationTracks.
            path.Items.AddRange(tracks.ToArray());
            Controls.Add(available);
            Controls.Add(path);

            Button add = new Button();
            add.Text = "-->";
            add.Location = new Point(188, 90);
            add.Size = new Size(44, 24);
            add.Click += add_Click;
            Button remove = new Button();
            remove.Text = "<--";
            remove.Location = new Point(188, 120);
            remove.Size = new Size(44, 24);
            remove.Click += remove_Click;
            Controls.Add(add);
            Controls.Add(remove);

            currentCheck.Text = "Own occupation";
            currentCheck.Checked = showCurrentOccupation;
            currentCheck.Location = new Point(12, 260);
            currentCheck.AutoSize = true;
            // Toggling a filter rebuilds the whole list, so the current selection in it is lost.
            currentCheck.CheckedChanged += delegate { FillAvailable(); };
            otherCheck.Text = "Other trains";
            otherCheck.Checked = showOtherOccupations;
            otherCheck.Location = new Point(140, 260);
            otherCheck.AutoSize = true;
            otherCheck.CheckedChanged += delegate { FillAvailable(); };
            Controls.Add(currentCheck);
            Controls.Add(otherCheck);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(252, 295);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(333, 295);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // The fill runs after both checkboxes have their initial state, because Mark reads
            // them.
            FillAvailable();
        }

        /// <summary>
        /// This reads the list box each time it is enumerated, so it yields the path as it is then,
        /// not as it was when the dialog closed. The cast holds because only strings are ever added
        /// to path.
        /// </summary>
        public IEnumerable<string> Tracks
        {
            get
            {
                foreach (object item in path.Items)
                {
                    yield return (string)item;
                }
            }
        }

        public bool ShowCurrentOccupation
        {
            get { return currentCheck.Checked; }
        }

        public bool ShowOtherOccupations
        {
            get { return otherCheck.Checked; }
        }

        /// <summary>
        /// Suggested entry tracks come first; a mark tells which train stands on a track.
        /// </summary>
        private void FillAvailable()
        {
            available.Items.Clear();
            List<string> ordered = new List<string>();
            foreach (string t in stationTracks)
            {
                // Two passes keep the station order within each group. Suggested tracks go first,
                // then the rest.
                if (suggested.Contains(t)) ordered.Add(t);
            }
            foreach (string t in stationTracks)
            {
                if (!suggested.Contains(t)) ordered.Add(t);
            }
            foreach (string t in ordered)
            {
                available.Items.Add(new TrackItem(t, Mark(t)));
            }
        }

        private string Mark(string track)
        {
            // Own occupation takes precedence over other trains when a track is in both lists. For
            // example, suggested track "A" held by own consist "X" shows "A * [X]". Without a
            // known consist it shows "A * [#]", or "A * [?]" for another train.
            string mark = suggested.Contains(track) ? " *" : "";
            if (currentCheck.Checked && occupiedCurrent.Contains(track))
            {
                mark += " [" + (consistOnTrack.ContainsKey(track) ? consistOnTrack[track] : "#") + "]";
            }
            else if (otherCheck.Checked && occupiedOther.Contains(track))
            {
                mark += " [" + (consistOnTrack.ContainsKey(track) ? consistOnTrack[track] : "?") + "]";
            }
            return mark;
        }

        private void add_Click(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected, so the add does nothing.
            TrackItem item = available.SelectedItem as TrackItem;
            if (item != null)
            {
                // Only the plain track name goes into the path, without its mark. Nothing stops
                // the same track being added twice; each press appends another entry.
                path.Items.Add(item.Track);
            }
        }

        private void remove_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (path.SelectedIndex >= 0)
            {
                path.Items.RemoveAt(path.SelectedIndex);
            }
        }

        /// <summary>
        /// The list box shows an item through ToString. The mark is fixed when the item is built
        /// and only changes when FillAvailable runs again.
        /// </summary>
        private class TrackItem
        {
            public readonly string Track;
            private readonly string mark;

            public TrackItem(string track, string mark)
            {
                Track = track;
                this.mark = mark;
            }

            public override string ToString()
            {
                return Track + mark;
            }
        }
    }
}
