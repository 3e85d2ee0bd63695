/*
 * Shows every crossing group of a running simulation as one owner-drawn list row with a state
 * icon, box or panel label, description, street name and status text, grouped under the group's
 * area name. The constructor fills the list once, and the Index dictionary keeps each group's row
 * so later mode-change events can update the icon and status in place. In training mode, a context
 * menu on the selected row can make the crossing defective, cause a crash, toggle its alarm or
 * repair it. Closing the window from the user hides it rather than releasing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenviRen;
using RenviRen.Simulation;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Serialization;
using Common;
using Common.Widgets;
using Common.Helpers;
using Compositing;

namespace Signals_Basic.Forms 
{
  /// <summary>
  /// Crossing Manager Window 
  /// </summary>
  public class CrossingOverview : System.Windows.Forms.Form
	{
		#region Variables
		private System.ComponentModel.IContainer components;
		private SuperListView crossingList;
		private ColumnHeader imageColumn;
		private ColumnHeader nameColumn;
		private ColumnHeader statusColumn;
		private ImageList images;
		private ColumnHeader milePost;
		private ColumnHeader boxColumn;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem causeDefectToolStripMenuItem;
		private ToolStripMenuItem causeAccidentToolStripMenuItem;
		private ToolStripMenuItem repairToolStripMenuItem;
    private ToolStripMenuItem forceAlarmToolStripMenuItem;

		RenviRen.Simulation.Sim simulation = null;
		/// <summary>
		/// Maps each crossing group to its list row; AddCrossing fills it and UpdateGroup reads it.
		/// </summary>
		Dictionary<RenviRen.Infrastructure.Crossings.RRCrossingGroup, ListViewItem> index = null;
    SmartListViewSorter columnSorter = null;

		/// <summary>
		///  Clean up resources
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			// The container owns the image list and context menu created in InitializeComponent.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Specialized Init Component
		/// </summary>
		private void InitializeComponent() 
		{
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrossingOverview));
      this.images = new System.Windows.Forms.ImageList(this.components);
      this.crossingList = new Common.Widgets.SuperListView();
      this.imageColumn = new System.Windows.Forms.ColumnHeader();
      this.boxColumn = new System.Windows.Forms.ColumnHeader();
      this.milePost = new System.Windows.Forms.ColumnHeader();
      this.nameColumn = new System.Windows.Forms.ColumnHeader();
      this.statusColumn = new System.Windows.Forms.ColumnHeader();
      this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.causeDefectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.causeAccidentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.forceAlarmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.repairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenu.SuspendLayout();
      this.SuspendLayout();
      // 
      // images
      // 
      this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("images.ImageStream")));
      this.images.TransparentColor = System.Drawing.Color.Transparent;
      this.images.Images.SetKeyName(0, "crossing_ui_open.png");
      this.images.Images.SetKeyName(1, "crossing_ui_closed.png");
      this.images.Images.SetKeyName(2, "crossing_ui_opening.png");
      this.images.Images.SetKeyName(3, "crossing_ui_closing.png");
      this.images.Images.SetKeyName(4, "crossing_ui_error.png");
      // 
      // crossingList
      // 
      this.crossingList.AccessibleDescription = null;
      this.crossingList.AccessibleName = null;
      resources.ApplyResources(this.crossingList, "crossingList");
      this.crossingList.BackgroundImage = null;
      this.crossingList.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.crossingList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.imageColumn,
            this.boxColumn,
            this.milePost,
            this.nameColumn,
            this.statusColumn});
      this.crossingList.ContextMenuStrip = this.contextMenu;
      this.crossingList.FullRowSelect = true;
      this.crossingList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.crossingList.HideSelection = false;
      this.crossingList.MultiSelect = false;
      this.crossingList.Name = "crossingList";
      this.crossingList.OwnerDraw = true;
      this.crossingList.UseCompatibleStateImageBehavior = false;
      this.crossingList.View = System.Windows.Forms.View.Details;
      this.crossingList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.crossingList_DrawColumnHeader);
      this.crossingList.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.crossingList_DrawItem);
      this.crossingList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.crossingList_ColumnClick);
      this.crossingList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.crossingList_DrawSubItem);
      // 
      // imageColumn
      // 
      resources.ApplyResources(this.imageColumn, "imageColumn");
      // 
      // boxColumn
      // 
      resources.ApplyResources(this.boxColumn, "boxColumn");
      // 
      // milePost
      // 
      resources.ApplyResources(this.milePost, "milePost");
      // 
      // nameColumn
      // 
      resources.ApplyResources(this.nameColumn, "nameColumn");
      // 
      // statusColumn
      // 
      resources.ApplyResources(this.statusColumn, "statusColumn");
      // 
      // contextMenu
      // 
      this.contextMenu.AccessibleDescription = null;
      this.contextMenu.AccessibleName = null;
      resources.ApplyResources(this.contextMenu, "contextMenu");
      this.contextMenu.BackgroundImage = null;
      this.contextMenu.Font = null;
      this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.causeDefectToolStripMenuItem,
            this.causeAccidentToolStripMenuItem,
            this.forceAlarmToolStripMenuItem,
            this.repairToolStripMenuItem});
      this.contextMenu.Name = "contextMenu";
      this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
      this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
      // 
      // causeDefectToolStripMenuItem
      // 
      this.causeDefectToolStripMenuItem.AccessibleDescription = null;
      this.causeDefectToolStripMenuItem.AccessibleName = null;
      resources.ApplyResources(this.causeDefectToolStripMenuItem, "causeDefectToolStripMenuItem");
      this.causeDefectToolStripMenuItem.BackgroundImage = null;
      this.causeDefectToolStripMenuItem.Name = "causeDefectToolStripMenuItem";
      this.causeDefectToolStripMenuItem.ShortcutKeyDisplayString = null;
      this.causeDefectToolStripMenuItem.Click += new System.EventHandler(this.causeDefectToolStripMenuItem_Click);
      // 
      // causeAccidentToolStripMenuItem
      // 
      this.causeAccidentToolStripMenuItem.AccessibleDescription = null;
      this.causeAccidentToolStripMenuItem.AccessibleName = null;
      resources.ApplyResources(this.causeAccidentToolStripMenuItem, "causeAccidentToolStripMenuItem");
      this.causeAccidentToolStripMenuItem.BackgroundImage = null;
      this.causeAccidentToolStripMenuItem.Name = "causeAccidentToolStripMenuItem";
      this.causeAccidentToolStripMenuItem.ShortcutKeyDisplayString = null;
      this.causeAccidentToolStripMenuItem.Click += new System.EventHandler(this.causeAccidentToolStripMenuItem_Click);
      // 
      // forceAlarmToolStripMenuItem
      // 
      this.forceAlarmToolStripMenuItem.AccessibleDescription = null;
      this.forceAlarmToolStripMenuItem.AccessibleName = null;
      resources.ApplyResources(this.forceAlarmToolStripMenuItem, "forceAlarmToolStripMenuItem");
      this.forceAlarmToolStripMenuItem.BackgroundImage = null;
      this.forceAlarmToolStripMenuItem.Name = "forceAlarmToolStripMenuItem";
      this.forceAlarmToolStripMenuItem.ShortcutKeyDisplayString = null;
      this.forceAlarmToolStripMenuItem.Click += new System.EventHandler(this.forceAlarmToolStripMenuItem_Click);
      // 
      // repairToolStripMenuItem
      // 
      this.repairToolStripMenuItem.AccessibleDescription = null;
      this.repairToolStripMenuItem.AccessibleName = null;
      resources.ApplyResources(this.repairToolStripMenuItem, "repairToolStripMenuItem");
      this.repairToolStripMenuItem.BackgroundImage = null;
      this.repairToolStripMenuItem.Name = "repairToolStripMenuItem";
      this.repairToolStripMenuItem.ShortcutKeyDisplayString = null;
      this.repairToolStripMenuItem.Click += new System.EventHandler(this.repairToolStripMenuItem_Click);
      // 
      // CrossingOverview
      // 
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackgroundImage = null;
      this.Controls.Add(this.crossingList);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.Icon = null;
      this.MaximizeBox = false;
      this.Name = "CrossingOverview";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CrossingOverview_FormClosing);
      this.contextMenu.ResumeLayout(false);
      this.ResumeLayout(false);

		}
		#endregion

    #region Properties

    /// <summary>
    /// Created on first access, so callers never see null.
    /// </summary>
    public Dictionary<RenviRen.Infrastructure.Crossings.RRCrossingGroup, ListViewItem> Index
		{
			get
			{
				if(index == null)
				{
					index = new Dictionary<RenviRen.Infrastructure.Crossings.RRCrossingGroup, ListViewItem>();
				}
				return index;
			}
		}
		#endregion

		#region Initialisation and Loading

		/// <summary>
		/// The controls must exist before the sorter and image list are attached. Subscribing
		/// before the list is filled is harmless, because UpdateGroup ignores any group that has no
		/// row in Index yet.
		/// </summary>
		public CrossingOverview(Main parent, Sim simulation) 
		{
			InitializeComponent();
			
			this.simulation = simulation;

      columnSorter = new SmartListViewSorter();
      crossingList.ListViewItemSorter = columnSorter;
			crossingList.SmallImageList = images;

			ConfigSettings();
      Connect();
      GetCrossings();
		}

    private void ConfigSettings()
    {
      if (Signals_Basic.Properties.Settings.Default.RememberWorkspace)
      {
        if (Is.Valid(Signals_Basic.Properties.Settings.Default.CrossingWindowLocation))
        {
          Location = Signals_Basic.Properties.Settings.Default.CrossingWindowLocation;
        }
        if (Is.Valid(Signals_Basic.Properties.Settings.Default.CrossingWindowSize))
        {
          Size = Signals_Basic.Properties.Settings.Default.CrossingWindowSize;
        }
      }
    }

		private void GetCrossings()
		{
			crossingList.BeginUpdate();
			
			// Wrapping the adds in BeginUpdate/EndUpdate redraws the list once instead of once per
			// row.
			foreach(RenviRen.Infrastructure.Crossings.RRCrossingGroup group in simulation.crossingGroups)
			{
				AddCrossing(group);
			}

			crossingList.EndUpdate();
		} 

		/// <summary>
		/// Builds one row per group and records it in Index; adding the same group twice makes
		/// Dictionary.Add throw.
		/// </summary>
		private void AddCrossing(RenviRen.Infrastructure.Crossings.RRCrossingGroup group)
		{
			ListViewItem item = new ListViewItem();

			item.ImageIndex = ImageIndex(group);
			// Example: box "7" with needle 12 gives "  7 12", since the box is left-padded to
			// three characters. With no box number, the label comes from the description of the
			// first sub-panel containing the group, and it stays empty if none does.
			string boxData = "";
      if (!string.IsNullOrEmpty(group.BoxNumber))
			{
				boxData =  group.BoxNumber.PadLeft(3,' ');
        if (group.NeedleNumber != null)
				{
          boxData += " " + group.NeedleNumber.Value.ToString();
				}
			}
      if (string.IsNullOrEmpty(boxData))
			{
				foreach(RRCrossingSubPanel subPanel in simulation.CrossingSubPanels)
				{
					if(subPanel.IndexOf(group) >=0)
					{
						boxData = subPanel.Description;
						break;
					}
				}
			}
			// The sub-item order fixes the indexes used elsewhere: the status text added last is
			// SubItems[4], which UpdateGroup overwrites.
			item.SubItems.Add(boxData);
			item.SubItems.Add(group.Description);
			item.SubItems.Add(group.StreetName);
			item.SubItems.Add( GetStatus(group, simulation.Loc) + DefectiveStatus(group));

				// The right-hand area name is used when set, otherwise the left-hand one, and it
				// becomes the list group the row is placed under.
				if(!string.IsNullOrEmpty(group.AreaR))
				{
					item.Group = GetOrCreateListViewGroup(group.AreaR);
				}
				else
				{
					item.Group = GetOrCreateListViewGroup(group.AreaL);
				}

			crossingList.Items.Add(item);

			Index.Add(group, item);

			// The draw and menu handlers read the crossing back from Tag.
			item.Tag = group;
		}

    private string DefectiveStatus(RRCrossingGroup group)
    {
      string status = string.Empty;
      return status;
    }

		/// <summary>
		/// Looks the list group up by name and reuses it, so every crossing with the same area name
		/// ends up under one heading.
		/// </summary>
		private ListViewGroup GetOrCreateListViewGroup(string locationName)
		{
			ListViewGroup group = null;

			IEnumerator listEnum = crossingList.Groups.GetEnumerator();

			while (listEnum.MoveNext())
			{
				ListViewGroup existing = listEnum.Current as ListViewGroup;
				if ( existing.Name == locationName )
				{
					group = existing;
					break;
				}
			}

			if ( group == null )
			{
				group = new ListViewGroup(locationName);
				group.Name = locationName;
				crossingList.Groups.Add(group);
			}

			return group;
		}

		/// <summary>
		/// Subscribes to the mode changes of all crossing groups.
		/// </summary>
		private void Connect()
		{
			foreach(RRCrossingGroup group in simulation.crossingGroups)
			{
				group.modeChange += new RenviRen.Infrastructure.Crossings.RRCrossingGroupModeChange(this.OnCrossingGroupChange);
			}
		}

		// clean up behaviour
		internal void Disconnect()
		{
			foreach(RRCrossingGroup group in simulation.crossingGroups)
			{
				// Removing a new delegate works because delegates for the same target and method
				// compare equal.
				group.modeChange -= new RenviRen.Infrastructure.Crossings.RRCrossingGroupModeChange(this.OnCrossingGroupChange);
			}
		}

    private void OnCrossingGroupChange(RRCrossingGroup group)
    {
      UpdateGroup(group);
    }

		/// <summary>
		/// Only the icon and the status column change on a mode change; the other columns stay as
		/// they were when the row was built.
		/// </summary>
		private void UpdateGroup(RRCrossingGroup group)
		{
			if(Index.ContainsKey(group))
			{
				crossingList.BeginUpdate();

				Index[group].ImageIndex = ImageIndex(group);
        Index[group].SubItems[4].Text = GetStatus(group, simulation.Loc) + DefectiveStatus(group);

				crossingList.EndUpdate();

				// Invalidate forces the owner-draw handlers to run again, so the row's background
				// colour also follows the new state.
				crossingList.Invalidate();
			}
		}

		/// <summary>
		/// Indexes follow the key names set on the image list: 0 open, 1 closed, 2 opening, 3
		/// closing, 4 error. Crashed, alarm and unsafe modes all use 4, and any unlisted mode falls
		/// back to 0.
		/// </summary>
		private static int ImageIndex(RenviRen.Infrastructure.Crossings.RRCrossingGroup group)
		{
      switch (group.Status)
      {
        case RRCrossingGroup.RRCrossingMode.Closed:
          return 1;
        case RRCrossingGroup.RRCrossingMode.ClosedCrashed:
          return 4;
        case RRCrossingGroup.RRCrossingMode.ClosedAlarm:
          return 4;
        case RRCrossingGroup.RRCrossingMode.Opening:
          return 2;
        case RRCrossingGroup.RRCrossingMode.ClosedUnsafe:
          return 4;
        case RRCrossingGroup.RRCrossingMode.Open:
          return 0;
        case RRCrossingGroup.RRCrossingMode.Closing:
          return 3;
      }

      return 0;
    }

    #endregion

    #region Events

		private void crossingList_ColumnClick(object sender, ColumnClickEventArgs e)
		{

      // Clicking the sorted column again flips its order; clicking another column sorts it
      // ascending.
      if (e.Column == columnSorter.SortColumn)
      {
        // Reverse the current sort direction for this column.
        if (columnSorter.Order == SortOrder.Ascending)
        {
          columnSorter.Order = SortOrder.Descending;
        }
        else
        {
          columnSorter.Order = SortOrder.Ascending;
        }
      }
      else
      {
        // Set the column number that is to be sorted; default to ascending.
        columnSorter.SortColumn = e.Column;
        columnSorter.Order = SortOrder.Ascending;
      }
      crossingList.Sort();
		}

		private void CrossingOverview_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// override close behaviour
			// we don't want the form released!
			if(e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
			else
			{
        if (Signals_Basic.Properties.Settings.Default.RememberWorkspace)
        {
          Signals_Basic.Properties.Settings.Default.CrossingWindowLocation = this.Location;
          Signals_Basic.Properties.Settings.Default.CrossingWindowSize = this.Size;
        }
			}
		}

    private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
      // The menu opens only with a selected row, in training mode, and with a crossing in its Tag.
      // The force-alarm entry is never hidden.
      if (crossingList.SelectedItems.Count <= 0)
			{
				e.Cancel = true;
			}
			else
			{
				if(simulation.TrainingMode)
				{
          ListViewItem item = crossingList.SelectedItems[0];
          RRCrossingGroup crossingGroup = item.Tag as RRCrossingGroup;
          if (crossingGroup == null)
					{
						e.Cancel = true;
            return;
					}
          // Repair is offered for a defective or crashed crossing. A defect is offered only when
          // none is present. An accident is offered only while IsDown and neither crashed nor
          // unsafe.
          if (crossingGroup.Defective || crossingGroup.Status == RRCrossingGroup.RRCrossingMode.ClosedCrashed)
          {
            repairToolStripMenuItem.Visible = true;
          }
          else
          {
            repairToolStripMenuItem.Visible = false;
          }
          if (!crossingGroup.Defective)
          {
            causeDefectToolStripMenuItem.Visible = true;
          }
          else
          {
            causeDefectToolStripMenuItem.Visible = false;
          }
          if (crossingGroup.IsDown && crossingGroup.Status != RRCrossingGroup.RRCrossingMode.ClosedCrashed && crossingGroup.Status != RRCrossingGroup.RRCrossingMode.ClosedUnsafe)
          {
            causeAccidentToolStripMenuItem.Visible = true;
          }
          else
          { 
            causeAccidentToolStripMenuItem.Visible = false;
          }
				}
				else
				{
					e.Cancel = true;
				}
			}
		}

    private void causeDefectToolStripMenuItem_Click(object sender, EventArgs e)
		{
      if (crossingList.SelectedItems.Count == 1)
			{
        ListViewItem item = crossingList.SelectedItems[0];
        RRCrossingGroup crossing = item.Tag as RRCrossingGroup;
				if(crossing != null)
				{
					if(!crossing.Defective)
					{
						crossing.Defective = true;
					}
				}
			}
		}

		private void repairToolStripMenuItem_Click(object sender, EventArgs e)
		{
      if (crossingList.SelectedItems.Count == 1)
			{
        ListViewItem item = crossingList.SelectedItems[0];
        RRCrossingGroup crossing = item.Tag as RRCrossingGroup;
				if(crossing != null)
				{
					if(crossing.Defective)
					{
						crossing.Defective = false;
					}
          // One repair can both clear a defect and repair a crash.
          if (crossing.Status == RRCrossingGroup.RRCrossingMode.ClosedCrashed)
          {
            crossing.RepairCrash();
					}
				}
			}
		}

    private void causeAccidentToolStripMenuItem_Click(object sender, EventArgs e)
		{
      if (crossingList.SelectedItems.Count == 1)
			{
        ListViewItem item = crossingList.SelectedItems[0];
        RRCrossingGroup crossing = item.Tag as RRCrossingGroup;
				if(crossing != null)
				{
          if (crossing.Status != RRCrossingGroup.RRCrossingMode.ClosedUnsafe)
          {
            crossing.CauseCrashFirstOpportunity();
					}
				}
			}
		}

    private void forceAlarmToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (crossingList.SelectedItems.Count == 1)
      {
        ListViewItem item = crossingList.SelectedItems[0];
        RRCrossingGroup crossing = item.Tag as RRCrossingGroup;
        if (crossing != null)
        {
          crossing.ToggleAlarmState();
        }
      }
    }

		private void crossingList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
		}

		private void crossingList_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
      // Tag may be null for a row without a crossing, and GetBaseColor then returns the list's own
      // background.
      RRCrossingGroup group = e.Item.Tag as RRCrossingGroup;
			Color basecolor = GetBaseColor(group);

			if(e.Item.Selected)
			{
				// DRAW MEMBER AS SELECTED
				basecolor = Operations.Darken(basecolor, 0.75);
			}

			using(SolidBrush brush = new SolidBrush(basecolor))
			{
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
		}

		private void crossingList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			if(e.ColumnIndex==0)
			{
				// A copy of the row's icon is made and disposed on each draw, and it is drawn in
				// the first column at the cell location passed through ShiftH(5).
				using(Bitmap image = new Bitmap(crossingList.SmallImageList.Images[e.Item.ImageIndex]))
				{
					e.Graphics.DrawImage(image, e.Bounds.Location.ShiftH(5));
				}
			}
			e.DrawText();
		}

    #endregion

    private Color GetBaseColor(RRCrossingGroup group)
		{
			Color basecolor = crossingList.BackColor;

			if(group !=null)
			{
        // Alarm, crash or defect takes priority and gets one tint. Otherwise IsCloseToAlarm gets a
        // second tint, and anything else keeps the list background.
        if (group.AlarmStatus == RRCrossingGroup.RRCrossingAlarm.Alarm || group.Status == RRCrossingGroup.RRCrossingMode.ClosedCrashed || group.Defective)
				{
					basecolor = Color.FromArgb(253, 157, 127);
				}
				else if(group.IsCloseToAlarm())
				{
					basecolor = Color.FromArgb(253, 237, 127);
				}
			}
			return basecolor;
		}

    private static string GetStatus(RRCrossingGroup group, Common.Helpers.LocalizationAgent Loc)
    {
      // All four closed modes share one text id, so the icon, not the status text, tells a normal
      // closure from an error. Unlisted modes give an empty string.
      switch (group.Status)
      {
        case RRCrossingGroup.RRCrossingMode.Closed:
          return Loc.Get(100092);
        case RRCrossingGroup.RRCrossingMode.ClosedCrashed:
          return Loc.Get(100092);
        case RRCrossingGroup.RRCrossingMode.ClosedAlarm:
          return Loc.Get(100092);
        case RRCrossingGroup.RRCrossingMode.Opening:
          return Loc.Get(100094);
        case RRCrossingGroup.RRCrossingMode.ClosedUnsafe:
          return Loc.Get(100092);
        case RRCrossingGroup.RRCrossingMode.Open:
          return Loc.Get(100097);
        case RRCrossingGroup.RRCrossingMode.Closing:
          return Loc.Get(100098);

      }
      return string.Empty;
		}
	}
}
