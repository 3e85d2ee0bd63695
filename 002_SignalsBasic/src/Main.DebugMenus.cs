/*
 * Event handlers for the main form's debugging, manage, panel and time-jump menus, all working
 * against the running simulation held in the shared sim field. Most handlers either build a
 * DebugViewer from an array of one simulation collection, or show and raise a window that Main or
 * sim already holds. Handlers that show such held windows check sim for null and otherwise show a
 * localized message, while the viewer handlers assume sim is already set. DropDownOpening handlers
 * set item visibility and check marks just before a menu appears, the panel toggles flip persisted
 * settings and push them to the tile display grid, and the XML handlers put scenario data on the
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using RenviRen.Interlocking.RouteSearching;
using Signals_Basic;
using RenviRen.Simulation;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        #region miscellaneous

        private void switchBMPDumpToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void bridgeOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //  open bridge overview window
            Forms.BridgeOverview a = new Forms.BridgeOverview(this, sim);
            a.Show();
        }

        private void bridgeScheduleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //  open bridge schedule debug window
            Forms.BridgeScheduleWindow a = new Forms.BridgeScheduleWindow(this, sim);
            a.Show();
        }

        #endregion
        #region menu items for debugging


        private void aToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Assigning MdiParent makes the test window a child inside this form, which needs Main
            // to be an MDI container when this runs.
            Signals_Basic.Debugging.TestWindowA a = new Signals_Basic.Debugging.TestWindowA();
            a.MdiParent = this;
            a.Show();
        }

        private void bToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Debugging.TestWindowB a = new Signals_Basic.Debugging.TestWindowB();
            a.MdiParent = this;
            a.Show();
        }

        private void mFBSignalsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The viewer gets an array built at click time, so it shows the collection's contents
            // as of that moment.
            Forms.DebugViewer a = new Forms.DebugViewer(sim.FootBridgeSignals.ToArray(), "Mid foot bridge signals");
            a.Show();
        }

        private void freeShuntingRegionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer a = new Forms.DebugViewer(sim.FreeShuntRegions.ToArray(), "Free Shunting Regions");
            a.Show();
        }

        #endregion


        private void toolStripMenuItem18_Click(object sender, EventArgs e)
        {
            // Element 0 of the command line arguments is the program path, so the network file is
            // looked up in a data folder beside the executable.
            String networkpath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            StringBuilder log = new StringBuilder();

            // ReadAllText throws if data\networkfile.txt is absent, and nothing here catches it;
            // the constructor receives the StringBuilder by ref.
            RouteNetwork network = new RouteNetwork(sim, System.IO.File.ReadAllText(Path.Combine(networkpath, "data\\networkfile.txt")), ref log);
            // Routes are generated only for the signal with id "170", which makes this a fixed
            // single-signal route test.
            network.GenerateRoutesForSignal("170");
            string path = Path.Combine(networkpath, "NetworkLog_" + DateTime.Now.ToString("yyyyMMdd-hhmmss") + ".txt");
            // The text written out comes from the network's own log property, not the local
            // builder, and a new timestamped file is created per run.
            System.IO.File.WriteAllText(path, network.log.ToString());
        }





        private void switchesToolStripMenuItem1_Click(object sender, EventArgs e)
        {

        }

        private void endbuttonsToolStripMenuItem_Click(object sender, EventArgs e)
        {
  
        }

        #region menu handling

        private void toolStripMenuItem21_Click(object sender, EventArgs e)
        {
        }

        private void allToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItem22_Click(object sender, EventArgs e)
        {
        }

        private void rightToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }


        private void manageToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {

            //--------------
            // RRCrossings
            //--------------

            rRCrossingsToolStripMenuItem1.Visible = false;


            //--------------
            // Neighbours
            //--------------

            if ((sim != null) && (sim.Neighbours != null) && (sim.Neighbours.Count > 0))
            {
                // Runs each time the Manage menu opens, so visibility tracks the current sim; the
                // left-to-right null checks stop before Count is read when sim or its Neighbours
                // list is missing.
                neighbouringDispatchersToolStripMenuItem.Visible = true;
            }
            else
            {
                neighbouringDispatchersToolStripMenuItem.Visible = false;
            }




            //--------------
            // ProcessPlan
            //--------------

            processPlanToolStripMenuItem.Visible = false;




            //--------------
            // Telerail
            //--------------

            telerailToolStripMenuItem.Visible = false;




            //--------------
            // Comm
            //--------------

            commToolStripMenuItem.Visible = false;




            //--------------
            // Advanced
            //--------------

            toolStripMenuItem17.Visible = false;
 



            //--------------
            // Catenaries
            //--------------

            if (sim != null && sim.catenarySystem.Count > 0)
            {
                // The catenary controls only appear when a simulation is loaded and its catenary
                // system holds at least one entry.
                catenaryControlsToolStripMenuItem1.Visible = true;
            }
            else
            {
                catenaryControlsToolStripMenuItem1.Visible = false;
            }




            //--------------
            // PA
            //--------------

            platformAnnouncementsToolStripMenuItem1.Visible = false;

            // Unlike the other items this one stays visible even before a simulation starts; its
            // click handler then shows the localized message.
            zNP801ToolStripMenuItem.Visible = true;
        }

        #endregion
        #region debugging popups
        private void bridgeScheduleToolStripItem_Click(object sender, EventArgs e)
        {

        }

        private void bridgeEventsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reads through the bridge schedule, so both sim and its BridgeSchedule must exist.
            Forms.DebugViewer a = new Forms.DebugViewer(sim.BridgeSchedule.BridgeEvents.ToArray(), "Bridge Events");
            a.Show();
        }

        private void bridgeGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer a = new Forms.DebugViewer(sim.Bridges.ToArray(), "Bridge Groups");
            a.Show();
        }

        private void bridgesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void spurToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer a = new Forms.DebugViewer(sim.spurs.ToArray(), "Spurs");
            a.Show();
        }
        private void networkStacksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer a = new Forms.DebugViewer(sim.NetworkStacks.ToArray(), "Network Stacks");
            a.Show();
        }

        private void darkTerritoryUIToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void neighboursMenuItem_Click(object sender, EventArgs e)
        {
            // The neighbours viewer is reachable even when the list is empty, though the Manage
            // entry for dispatchers hides in that case.
            Forms.DebugViewer a = new Forms.DebugViewer(sim.Neighbours.ToArray(), "Neighbours");
            a.Show();
        }

        private void neighbouringDispatchersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(sim != null)
            {
                // NeighbourDispatchers is a single window kept by Main, so every click reuses and
                // raises it instead of opening another.
                NeighbourDispatchers.Show();
                NeighbourDispatchers.BringToFront();
            }
            else 
            {
                // Message text and caption both come from localization entries; the same pair is
                // used by every "no simulation" branch in this file.
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }




        private void processPlanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Passes sim straight to the form without a null check.
            ProcessPlan.ProcessPlanForm a = new ProcessPlan.ProcessPlanForm(sim);
            a.Show();
        }


        #endregion

        private void manualRouteSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A new manual routing form per click, each bound to the current sim.
            Forms.ManualRouteForm manualRouting = new Forms.ManualRouteForm(sim);
            manualRouting.Show();
        }

        #region Time-jump
        private void minuteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each time jump resyncs the simulation clock to its current time plus a fixed step;
            // here the step is one minute.
            sim.timer.Sync(sim.timer.Now.AddMinutes(1));
        }

        private void minutesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            sim.timer.Sync(sim.timer.Now.AddMinutes(10));
        }

        private void hourToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Sixty minutes, the same as a one-hour jump.
            sim.timer.Sync(sim.timer.Now.AddMinutes(60));
        }

        private void hoursToolStripMenuItem_Click(object sender, EventArgs e)
        {
            sim.timer.Sync(sim.timer.Now.AddHours(6));
        }

        private void hoursToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            sim.timer.Sync(sim.timer.Now.AddHours(12));
        }

        private void hoursToolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // A 23-hour jump, the largest step offered.
            sim.timer.Sync(sim.timer.Now.AddHours(23));
        }
        #endregion
        
        #region Grouping

        /// <summary>
        /// Dump Logical groups
        /// </summary>
        private void logicalGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The logical groups are held as dictionary values, so they are copied into a list
            // first to give the viewer an array; a table with 3 groups yields a 3-element array.
            List<LogicalGroup> groups = new List<LogicalGroup>();
            foreach (LogicalGroup group in sim.logicalGroups.Values)
            groups.Add(group);

            Forms.DebugViewer a = new Forms.DebugViewer(groups.ToArray(), "Logical Groups");
            a.Show();
        }

        private void genericPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(sim != null)
            {
                // GenericPanel is held by Main and is raised rather than recreated.
                GenericPanel.Show();
                GenericPanel.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion

        #region Misc submenu

        private void sDLTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.SDLDrawing.SDLTest a = new Common.SDLDrawing.SDLTest();
            // TopMost keeps the test window above other windows, including the main form.
            a.TopMost = true;
            a.Show();
        }

        private void consolePanelTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A standalone, non-MDI window created fresh per click.
            Common.UI.ConsoleScreenWindow console = new Common.UI.ConsoleScreenWindow();
            console.Show();
        }

        private void groupButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void groupButtonsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The group button form belongs to sim, so it only exists once a simulation is
                // running.
                sim.groupButtonForm.Show();
                sim.groupButtonForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion

        #region panel managing menu


        private void automaticBlocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Assumes sim is set, like the other viewer handlers.
            Forms.DebugViewer a = new Forms.DebugViewer(sim.AutomaticBlocks.ToArray(), "Automatic Blocks");
            a.Show();
        }

        private void panelNavigationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // ZoomPresetWindow is a window held by Main; only shown while a simulation exists.
                ZoomPresetWindow.Show();
                ZoomPresetWindow.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        private void panelMagnetsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Showing and hiding the magnet manager is left to sim, so one menu item serves
                // both directions.
                sim.TogglePanelMagnetManager();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        private void fillMultipleMonitorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The monitors are filled first so the width fit below measures the enlarged client
            // area.
            TryFillMultipleMonitors();
            AutosizeTilePanelWidth();
        }


        /// <summary>
        /// Toggles the easy click mode for interacting with the Panel
        /// </summary>
        private void panelEasyMode_Click(object sender, EventArgs e)
        {
            // Flips the stored setting first, then applies it to a live grid when one exists; the
            // grid's hit mode is the inverse, so easy mode on means IsHitExpert false.
            Properties.Settings.Default.PanelEasyClickMode = !Properties.Settings.Default.PanelEasyClickMode;
            if (sim != null && sim.tilePanel != null)
            {
                sim.TileDisplayGrid.IsHitExpert = !Properties.Settings.Default.PanelEasyClickMode;
            }
        }

        /// <summary>
        /// Hook for the submenu of panel, to apply the check state to the 
        /// Easy to Click and Pan on CTRL settings.
        /// </summary>
        private void panelToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Check marks are refreshed from settings every time the menu opens, so they match
            // changes made by the click handlers.
            easyClickingToolStripMenuItem.Checked = Properties.Settings.Default.PanelEasyClickMode;
            panToolStripMenuItem.Checked = Properties.Settings.Default.PanelPanWithCTRL;

        }

        /// <summary>
        /// Toggles the pan on CTRL for interacting with the Panel
        /// </summary>
        private void panToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The stored value is applied directly: true means panning only works while CTRL is
            // held.
            Properties.Settings.Default.PanelPanWithCTRL = !Properties.Settings.Default.PanelPanWithCTRL;

            if (sim != null && sim.tilePanel != null)
            {
                sim.TileDisplayGrid.PanningRequiresCTRL = Properties.Settings.Default.PanelPanWithCTRL;
            }
        }

        /// <summary>
        /// Automatically resize the panel width so it's aligned to the right
        /// </summary>
        private void autoSizePanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same width fit used after filling monitors, available on its own for manual
            // resizing.
            AutosizeTilePanelWidth();
        }

        /// <summary>
        /// Fit the tile panel width to the client area rectangle
        /// </summary>
        private void AutosizeTilePanelWidth() 
        {
            if (sim != null && sim.tilePanel != null)
            {
                // The panel only grows: for a client right edge of 1200, panel right edge of 1000
                // and a 17-pixel scrollbar, the width increases by 183; a panel already reaching
                // the edge is left alone.
                Rectangle clientRect = sim.tilePanel.Bounds;
                if (clientRect.Right < ClientRectangle.Right)
                {
                    // The scrollbar width is subtracted so the panel stops short of the area a
                    // vertical scrollbar would cover.
                    sim.tilePanel.Width += this.ClientRectangle.Right - sim.tilePanel.Bounds.Right - SystemInformation.VerticalScrollBarWidth;
                }
            }
        }

        /// <summary>
        /// Sets the height of tile panel to 470 when its parent is taller than 800
        /// </summary>
        private void AutosizeTilePanelHeight()
        {
            // Needs sim, its tile panel and the panel's parent all present, since none is
            // null-checked; a parent 900 high sets the height to 470, while exactly 800 leaves it
            // unchanged.
            if (sim.tilePanel.Parent.Bounds.Height > 800)
            {
                sim.tilePanel.Height = 470;
            }
        }


        #endregion


        private void toggleObserverMDIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // ToggleObserverMDI decides the new state itself, so this handler has no checks of its
            // own.
            ToggleObserverMDI();
        }

        private void numberEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The number entry form is held by sim and reused across clicks.
                sim.numberEntryForm.Show();
                sim.numberEntryForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        private void x5TestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both the bitmap and its Graphics are disposed when their using blocks end, so the
            // render exists only for the duration of this call.
            using (Bitmap bmp = new Bitmap(300, 300))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    // Draws the character '0' at the origin in red with an argument of 1, onto the
                    // 300 by 300 white bitmap.
                    Common.UI.SevenByFiveDisplay.Render('0', g, new PointF(0, 0), 1, Color.Red);
                }
            }
        }

        private void routeAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(sim != null)
            {
                // Unlike most handlers, the warning here is a plain English literal rather than a
                // localized message.
                sim.DebugAnalyzeRoutes();
            }
            else
            {
                MessageBox.Show("Start simulation first!");
            }
        }

        private void zNP801ToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // Bring form to front
            if (sim != null)
            {
                // With a running sim but no zpn801Form, the click does nothing and shows no
                // message.
                if (sim.zpn801Form != null)
                {
                    sim.zpn801Form.Show();
                    sim.zpn801Form.BringToFront();
                }
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void getPluginTileDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        private void tileDataToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void magnetsToXMLMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Without a simulation the click does nothing; Clipboard.SetText rejects a null or
                // empty string, so the packaged XML must hold text.
                string magnetsXML = sim.PanelMagnets.PackageMagnetsForScenario();
                Clipboard.SetText(magnetsXML);
            }
        }

        private void collarsToXMLMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null && sim.TileDisplayGrid != null)
            {
                // Collars come from the tile display grid, so both sim and the grid must exist.
                string collarsXML = sim.TileDisplayGrid.PackageCollarsForScenario();
                Clipboard.SetText(collarsXML);
            }
        }

        private void lockedItemsToXMLMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null && sim.TileDisplayGrid != null)
            {
                // Locked items are also packaged by the grid and replace whatever the clipboard
                // held.
                string lockedItemsXML = sim.TileDisplayGrid.PackageLockedItemsForScenario();
                Clipboard.SetText(lockedItemsXML);
            }
        }

        private void trackDescXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null && sim.TileDisplayGrid != null)
            {
                // The grid is checked, yet the track descriptors are packaged by sim itself.
                string trackDescXML = sim.PackageTrackDescriptorsForScenario();
                Clipboard.SetText(trackDescXML);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The designer's components container is released only on explicit disposal, not from
            // a finalizer, before the base Form cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
