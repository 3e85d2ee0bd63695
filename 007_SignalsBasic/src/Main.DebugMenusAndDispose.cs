/*
 * Debug-menu click handlers and disposal for the main form. The track analysis handler scans the
 * simulation's tracks for ones without a friendly name, reports the count, and on confirmation
 * copies their descriptions to the clipboard, one per line. The platform and dark territory
 * handlers open their viewer forms only while a simulation exists, and otherwise explain why the
 * item does nothing.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Common.Helpers;
using Common.Types;
using Common.Zip;
using RenviRen;
using RenviRen.Catenaries;
using RenviRen.CustomDiagrams;
using RenviRen.Hmi;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Description;
using RenviRen.ProcessPlan;
using RenviRen.Simulation;
using RenviRen.Trains;
using RenviRen.Utils;
using Signals_Basic.Forms;
using Common.RailSystems;

namespace Signals_Basic
{
    /// <summary>
    /// Summary description for Main.
    /// </summary>
    public partial class Main : System.Windows.Forms.Form
    {
        #region Event handlers

        private void dumpTrackAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var sb = new StringBuilder();
            int no_name_tracks = 0;
            // Each nameless track adds one to the count and one line to the buffer, so the count
            // always equals the number of lines collected.
            foreach (Track t in sim.tracks)
            {
                // Null and empty names count alike as missing.
                if (String.IsNullOrEmpty(t.FriendlyName))
                {
                    no_name_tracks++;
                    sb.AppendLine(t.Description);
                }
            }
            // The question is asked even when the count is zero.
            if (MessageBox.Show(String.Format("There are {0} tracks with missing friendly names. Dump to clipboard?",
                no_name_tracks), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Clipboard.SetText rejects an empty string, so answering Yes with zero nameless
                // tracks leaves the clipboard untouched.
                if (sb.Length > 0)
                    Clipboard.SetText(sb.ToString());
            }
        }

        private void platformsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                PlatformViewerForm.Show();
                // BringToFront raises a viewer that was already open behind other windows, since
                // Show alone may leave it hidden.
                PlatformViewerForm.BringToFront();
            }
            else
            {
                MessageBox.Show(Loc.Get(2003, "This menu item is available when the simulation is running."),
                    string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
       
        }

        private void darkTerritoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                this.DarkTerritoryViewer.Show();
                this.DarkTerritoryViewer.BringToFront();
            }
            else
            {
                MessageBox.Show(Loc.Get(2003, "This menu item is available when the simulation is running."),
                    string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        private void pathCPUTimingToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void pathCacheDumpToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void catenaryClipboardHelperToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void catenaryDiagnosticsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

#endregion

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not when a finalizer
            // calls this method.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            // The base form is disposed on both paths.
            base.Dispose(disposing);
        }


    }
}
