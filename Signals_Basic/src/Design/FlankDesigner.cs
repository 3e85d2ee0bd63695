/*
 * Provides a window for building flank protection entries, each a trigger track plus a set of
 * switches with required states, and keeping them grouped by trigger track. Start creates an empty
 * active entry; the simulation then feeds clicked tracks and switches in through PassObject, and
 * Add files the entry under its trigger. The filter list shows stored entries, narrowed to the
 * active trigger once one is set. Selecting an entry there shows it and hides the one shown
 * before. Whole collections are read from and written to XML files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Interlocking;
using System.Xml;
using RenviRen.Infrastructure;

namespace Signals_Basic.Design
{
    /// <summary>
    /// GUI element to allow the designer to create new flank protection entries.
    /// </summary>
	public class FlankDesigner : Form
	{
		private Sim sim;
		/// <summary>
		/// Stored entries keyed by trigger track; a key stays in place even when its list has been
		/// emptied by Remove.
		/// </summary>
		private Dictionary<Track, List<Flank>> flankData;
		/// <summary>
		/// edited is the entry last picked in the filter list and the one Remove acts on;
		/// previousEdit is the one currently shown, kept so it can be hidden when another is
		/// picked.
		/// </summary>
		private Flank edited, previousEdit; // to store the last edited flank entry
		/// <summary>
		/// The entry under construction; null whenever no Start is in progress, which PassObject
		/// and Add both check.
		/// </summary>
		private Flank activeFlank;
		private IContainer components;
		private Label label1;
		private Label occLabel;
		private ListBox currentBox;
		private Button addButton;
		private Button loadButton;
		private Button writeButton;
		private Button cancelButton;
		private Button startButton;
		private Button removeButton;
		private ListBox filterBox;
		private SaveFileDialog saveFileDialog;
		private OpenFileDialog openFileDialog;
        private Button FlankClearHighlight;

		/// <summary>
		/// Constructs a new FlankDesigner object
		/// </summary>
		public FlankDesigner()
		{
			InitializeComponent();
			flankData = new Dictionary<Track, List<Flank>>();
		}

		/// <summary>
		/// The Sim object in which this FlankDesigner is functioning
		/// </summary>
		public Sim Simulation
		{
			get { return sim; }
			set { sim = value; }
		}

		public Flank ActiveFlank
		{
			get { return activeFlank; }
			set { activeFlank = value; }
		}

		/// <summary>
		/// Returns the number of flank types stored in this FlankDesigner
		/// </summary>
		public int Count
		{
			// Sums the list sizes over all triggers, so two triggers holding 2 and 3 entries give
			// 5.
			get
			{
				int i = 0;
				foreach (KeyValuePair<Track, List<Flank>> entry in flankData)
				{
					i += entry.Value.Count;
				}
				return i;
			}
		}

		/// <summary>
		/// When the Start button is clicked, flank protection entry creation begins
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Arguments</param>
		private void startButton_Click(object sender, EventArgs e)
		{
			// Disables Save and Load while an entry is being built, so the collection cannot
			// change underneath it.
			cancelButton.Enabled = true;
			startButton.Enabled = false;
			writeButton.Enabled = false;
			loadButton.Enabled = false;
			ActiveFlank = new Flank();
		}

		/// <summary>
		/// When the Cancel button is clicked, flank protection entry creation is cancelled
		/// and state is reset.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Arguments</param>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			ActiveFlank = null;
            ConnectFlankToGUI();
			startButton.Enabled = true;
			cancelButton.Enabled = false;
			writeButton.Enabled = true;
			loadButton.Enabled = true;
			UnFilter();
		}

		/// <summary>
		/// When the Add button is clicked, the active flank protection entry
		/// is stored under its trigger.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Arguments</param>
		private void addButton_Click(object sender, EventArgs e)
		{
			// A trigger seen for the first time gets a new list before the entry is appended; an
			// entry for a known trigger is added to that trigger's existing list.
			if (ActiveFlank != null)
			{
				if (!(flankData.ContainsKey(ActiveFlank.Trigger)))
				{
					flankData.Add(ActiveFlank.Trigger, new List<Flank>());
				}
				flankData[ActiveFlank.Trigger].Add(ActiveFlank);
			}
            // Reset runs whether or not an entry was added, returning the buttons to their idle
            // state.
            ActiveFlank = null;
            addButton.Enabled = false;
			cancelButton.Enabled = false;
			startButton.Enabled = true;
			loadButton.Enabled = true;
			writeButton.Enabled = true;
			ConnectFlankToGUI();
			// Overrides the line above: Save stays enabled only while at least one trigger key
			// exists.
			writeButton.Enabled = (flankData.Count > 0);
			UnFilter();
		}

		/// <summary>
		/// Accepts a Track or Switch to add to the Active Flank
		/// </summary>
		/// <param name="obj">Track or Switch object to add to Active Flank</param>
		public void PassObject(object obj)
		{
			// Objects passed while no entry is active are ignored.
			if (ActiveFlank != null)
			{
				if (obj is Switch)
				{
					// The switch's current commanded state becomes its required state, with both
					// wish flags starting cleared.
					ActiveFlank.AddSwitch((Switch)obj, ((Switch)obj).CommandedState, false, false);
				}
				if (obj is Track)
				{
					// A later track replaces the earlier trigger; the filter list narrows only if
					// entries already exist for this track.
					ActiveFlank.Trigger = obj as Track;
					if (flankData.ContainsKey(ActiveFlank.Trigger))
					{
						Filter();
					}
				}
				// Add is re-evaluated after each object, so it only lights once both a trigger and
				// at least one switch are present.
				addButton.Enabled = Valid();
				ConnectFlankToGUI();
			}
		}

		#region Utility functions

		/// <summary>
		/// Reloads the listbox with all switches that are in this flank's path.
		/// </summary>
		private void ConnectFlankToGUI()
		{
			// Compares the reference directly, bypassing any == operator Flank may define.
			if ((object)ActiveFlank == null)
			{
				occLabel.Text = "--";
				currentBox.Items.Clear();
				return;
			}
			if (ActiveFlank.Trigger != null)
			{
				occLabel.Text = ActiveFlank.Trigger.Description;
			}
			currentBox.Items.Clear();
			currentBox.Items.AddRange(ActiveFlank.Text);
		}

		/// <summary>
		/// Returns whether or not the current flank is valid.
		/// </summary>
		/// <returns>Validity of current flank entry</returns>
		private bool Valid()
		{
			bool valid = false;
			// Valid needs an active entry, a trigger and at least one switch; all three.
			if (ActiveFlank != null && ActiveFlank.Trigger != null && ActiveFlank.Count > 0)
			{
				valid = true;
			}
			return valid;
		}

		/// <summary>
		/// Loads the filter list box with all current flanks.
		/// </summary>
		private void UnFilter()
		{
			filterBox.Items.Clear();
			foreach (KeyValuePair<Track, List<Flank>> entry in flankData)
			{
				foreach (Flank flank in entry.Value)
				{
					filterBox.Items.Add(flank.ToString());
				}
			}
		}

		/// <summary>
		/// Filter the filter list box so that it contains only flanks
		/// with the same trigger as the current one.
		/// </summary>
		private void Filter()
		{
			// With no active entry or trigger the list is left as it was.
			if (ActiveFlank != null && ActiveFlank.Trigger != null)
			{
				filterBox.Items.Clear();
				if (flankData.ContainsKey(ActiveFlank.Trigger))
				{
					if (flankData[ActiveFlank.Trigger] != null)
					{
						string[] str = new string[flankData[ActiveFlank.Trigger].Count];
						List<Flank> list = flankData[ActiveFlank.Trigger];
						for (int i = 0; i < list.Count; i++)
						{
							str[i] = list[i].ToString();
						}
						filterBox.Items.AddRange(str);
						// Counts entries under other triggers: with 5 stored and 2 for this
						// trigger, num is 3 and the list ends with a blank line then " -- 3
						// Entries Omitted --".
						int num = Count - list.Count;
						if (num > 0)
						{
							filterBox.Items.Add("");
							filterBox.Items.Add(" -- " + num + " Entr" + (num == 1 ? "y" : "ies") + " Omitted --");
						}
					}
				}
			}
		}
		#endregion

		#region saving
		/// <summary>
		/// Saves all flank data into an xml file.
		/// </summary>
		/// <param name="filename">File to which to save the entries</param>
		private void Save(string filename)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// Output is indented XML: FlankList holds one Trigger per key, each Flank carries its
			// hash, and each Switch carries id, name and wish flags with its required state as
			// integer text.
			XmlWriter writer = XmlWriter.Create(filename, settings);

			writer.WriteStartDocument();
			writer.WriteStartElement("FlankList");
			foreach (KeyValuePair<Track, List<Flank>> entry in flankData)
			{
				writer.WriteStartElement("Trigger");
				writer.WriteAttributeString("Name", entry.Key.Description);
				foreach (Flank flank in entry.Value)
				{
					writer.WriteStartElement("Flank");
					writer.WriteAttributeString("hash", flank.Hash);
					for (int i = 0; i < flank.Count; i++)
					{
						writer.WriteStartElement("Switch");
						writer.WriteAttributeString("id", flank[i].Item.Number.ToString());
						writer.WriteAttributeString("Name", flank[i].Item.Description);
						writer.WriteAttributeString("Wish", flank[i].Wish.ToString());
						writer.WriteAttributeString("LiberalWish", flank[i].LiberalWish.ToString());
						writer.WriteString(Convert.ToInt32(flank[i].RequiredState).ToString());
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
		}

		/// <summary>
		/// Write out file to xml that contains all flank data.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Args</param>
		private void writeButton_Click(object sender, EventArgs e)
		{
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				Save(saveFileDialog.FileName);
			}
		}
		#endregion

		/// <summary>
		/// Remove the selected flank from list of flank protection entries
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event args</param>
		private void removeButton_Click(object sender, EventArgs e)
		{
			// Does nothing to the data until an entry has been picked in the filter list; the
			// removed entry is also hidden from the display.
			if (edited != null)
			{
				if (flankData.ContainsKey(edited.Trigger))
				{
					List<Flank> list = flankData[edited.Trigger];
					if (list.Contains(edited))
					{
						list.Remove(edited);
					}
					edited.Hide();
				}
			}
			UnFilter();
			writeButton.Enabled = (flankData.Count > 0);
		}

		/// <summary>
		/// Loads a file of flank data into the management structure.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void loadButton_Click(object sender, EventArgs e)
		{
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// FlankList.Load merges into the existing collection, so the added count is taken
				// from Count before and after: 4 before, 7 after and 2 duplicates reports "Added 3
				// entries. 2 duplicate entries were ignored."
				int nStart = Count;
				int duplicates = FlankList.Load(openFileDialog.FileName, flankData, sim);
				int nEnd = Count;
				int delta = nEnd - nStart;
				// The summary is only shown when duplicates were skipped.
				if (duplicates > 0)
				{
					MessageBox.Show("Added " + delta + " entr" + (delta == 1 ? "y. " : "ies. ") + duplicates + " duplicate entr" + (duplicates == 1 ? "y was ignored." : "ies were ignored."), "Flanking Protection Entries Added", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
			UnFilter();
			writeButton.Enabled = (flankData.Count > 0);
		}
		/// <summary>
		/// Loads a flank from the filter box for viewing
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Action event Arguments</param>
		private void filterBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (filterBox.SelectedItem == null)
			{
				return;
			}
			// Entries are found again from their displayed text, so the list holds strings rather
			// than Flank objects.
			edited = Sim.FlankWithString(filterBox.SelectedItem.ToString(), flankData);
			if (edited != null)
			{
				removeButton.Enabled = true;
				// Hiding the previous entry first keeps a single entry shown at a time.
				if (previousEdit != null)
				{
					previousEdit.Hide();
				}
				previousEdit = edited;
				edited.Show();
			}
		}

		/// <summary>
		/// Special handler to allow spacebar to start and cancel Start and Cancel buttons
		/// when form is in focus.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Arguments</param>
		private void FlankDesigner_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Mirrors the Start and Cancel handlers; Start is tested first and returns, so one
			// press does only one of the two. KeyPreview lets the form see the key before child
			// controls.
			if (e.KeyChar == ' ')
			{
				if (startButton.Enabled)
				{
					cancelButton.Enabled = true;
					startButton.Enabled = false;
					writeButton.Enabled = false;
					loadButton.Enabled = false;
					ActiveFlank = new Flank();
					return;
				}
				if (cancelButton.Enabled)
				{
					ActiveFlank = null;
					ConnectFlankToGUI();
					startButton.Enabled = true;
					cancelButton.Enabled = false;
					writeButton.Enabled = true;
					loadButton.Enabled = true;
					UnFilter();
				}
			}
		}

		/// <summary>
		/// Make sure selected flank is removed from display before closing
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Arguments</param>
		private void FlankDesigner_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Hides the picked entry so it does not stay shown after the window goes away.
			if (edited != null)
			{
				edited.Hide();
			}
		}

		/// <summary>
		/// Allow clicks on the Active Flank display to toggle through
		/// Wish, Liberal Wish, and Unspecified flank characteristics
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">Event Arguments</param>
		private void currentBox_Click(object sender, EventArgs e)
		{
			if (currentBox.SelectedItem == null)
			{
				return;
			}
			string selected = currentBox.SelectedItem.ToString();
			// Item text must contain a colon; the name is the text before the first one and is
			// matched against the active entry.
			FlankItem selectedItem = activeFlank.WithName(selected.Substring(0, selected.IndexOf(":")));
			// Clicks cycle Wish, then LiberalWish, then neither, then back to Wish.
			if (selectedItem.Wish)
			{
				selectedItem.Wish = false;
				selectedItem.LiberalWish = true;
			}
			else if (selectedItem.LiberalWish)
			{
				selectedItem.LiberalWish = false;
			}
			else
			{
				selectedItem.Wish = true;
			}
			ConnectFlankToGUI();
		}

        private void currentBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // After a pick in the filter list previousEdit equals edited, so this hides the entry
            // currently shown while keeping it selected for Remove.
            if (edited != null)
            {
                removeButton.Enabled = true;
                if (previousEdit != null)
                {
                    previousEdit.Hide();
                }
            }
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and wires their events, including KeyPreview for the spacebar
		/// handler and TopMost so the window stays above the simulation.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.occLabel = new System.Windows.Forms.Label();
			this.currentBox = new System.Windows.Forms.ListBox();
			this.addButton = new System.Windows.Forms.Button();
			this.loadButton = new System.Windows.Forms.Button();
			this.writeButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.startButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.filterBox = new System.Windows.Forms.ListBox();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.FlankClearHighlight = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 78);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Occ Light:";
			// 
			// occLabel
			// 
			this.occLabel.AutoSize = true;
			this.occLabel.Location = new System.Drawing.Point(71, 78);
			this.occLabel.Name = "occLabel";
			this.occLabel.Size = new System.Drawing.Size(13, 13);
			this.occLabel.TabIndex = 2;
			this.occLabel.Text = "--";
			// 
			// currentBox
			// 
			this.currentBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)));
			this.currentBox.FormattingEnabled = true;
			this.currentBox.Location = new System.Drawing.Point(12, 93);
			this.currentBox.Name = "currentBox";
			this.currentBox.Size = new System.Drawing.Size(158, 251);
			this.currentBox.TabIndex = 3;
			this.currentBox.SelectedIndexChanged += new System.EventHandler(this.currentBox_SelectedIndexChanged);
			this.currentBox.Click += new System.EventHandler(this.currentBox_Click);
			// 
			// addButton
			// 
			this.addButton.Enabled = false;
			this.addButton.Image = global::Signals_Basic.Properties.Resources.add;
			this.addButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.addButton.Location = new System.Drawing.Point(204, 178);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(54, 30);
			this.addButton.TabIndex = 4;
			this.addButton.Text = "Add";
			this.addButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// loadButton
			// 
			this.loadButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.loadButton.Image = global::Signals_Basic.Properties.Resources.folder_page;
			this.loadButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.loadButton.Location = new System.Drawing.Point(477, 12);
			this.loadButton.Name = "loadButton";
			this.loadButton.Size = new System.Drawing.Size(61, 32);
			this.loadButton.TabIndex = 10;
			this.loadButton.Text = "Load ";
			this.loadButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.loadButton.UseVisualStyleBackColor = true;
			this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
			// 
			// writeButton
			// 
			this.writeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.writeButton.Enabled = false;
			this.writeButton.Image = global::Signals_Basic.Properties.Resources.disk;
			this.writeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.writeButton.Location = new System.Drawing.Point(544, 12);
			this.writeButton.Name = "writeButton";
			this.writeButton.Size = new System.Drawing.Size(58, 32);
			this.writeButton.TabIndex = 9;
			this.writeButton.Text = "Save";
			this.writeButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.writeButton.UseVisualStyleBackColor = true;
			this.writeButton.Click += new System.EventHandler(this.writeButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancelButton.Enabled = false;
			this.cancelButton.Image = global::Signals_Basic.Properties.Resources.cancel;
			this.cancelButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.cancelButton.Location = new System.Drawing.Point(111, 352);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(59, 32);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Clear";
			this.cancelButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// startButton
			// 
			this.startButton.Image = global::Signals_Basic.Properties.Resources.arrow_right;
			this.startButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.startButton.Location = new System.Drawing.Point(12, 12);
			this.startButton.Name = "startButton";
			this.startButton.Size = new System.Drawing.Size(67, 32);
			this.startButton.TabIndex = 12;
			this.startButton.Text = "Start";
			this.startButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.startButton.UseVisualStyleBackColor = true;
			this.startButton.Click += new System.EventHandler(this.startButton_Click);
			// 
			// removeButton
			// 
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.removeButton.Enabled = false;
			this.removeButton.Image = global::Signals_Basic.Properties.Resources.bin_closed;
			this.removeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.removeButton.Location = new System.Drawing.Point(528, 341);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(74, 32);
			this.removeButton.TabIndex = 13;
			this.removeButton.Text = "Remove";
			this.removeButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// filterBox
			// 
			this.filterBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.filterBox.FormattingEnabled = true;
			this.filterBox.Location = new System.Drawing.Point(283, 54);
			this.filterBox.Name = "filterBox";
			this.filterBox.Size = new System.Drawing.Size(318, 277);
			this.filterBox.TabIndex = 15;
			this.filterBox.SelectedIndexChanged += new System.EventHandler(this.filterBox_SelectedIndexChanged);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "xml";
			this.saveFileDialog.Filter = "XML Files|*.xml|All Files|*.*";
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "xml";
			this.openFileDialog.Filter = "XML|*.xml|All Files|*.*";
			this.openFileDialog.Title = "Select Flank Data";
			// 
			// FlankClearHighlight
			// 
			this.FlankClearHighlight.Location = new System.Drawing.Point(320, 20);
			this.FlankClearHighlight.Name = "FlankClearHighlight";
			this.FlankClearHighlight.Size = new System.Drawing.Size(108, 23);
			this.FlankClearHighlight.TabIndex = 16;
			this.FlankClearHighlight.Text = "Clear highlight";
			this.FlankClearHighlight.UseVisualStyleBackColor = true;
			this.FlankClearHighlight.Click += new System.EventHandler(this.button1_Click);
			// 
			// FlankDesigner
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(738, 396);
			this.Controls.Add(this.FlankClearHighlight);
			this.Controls.Add(this.filterBox);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.loadButton);
			this.Controls.Add(this.writeButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.currentBox);
			this.Controls.Add(this.occLabel);
			this.Controls.Add(this.label1);
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(700, 350);
			this.Name = "FlankDesigner";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "FlankDesigner";
			this.TopMost = true;
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FlankDesigner_KeyPress);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FlankDesigner_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
