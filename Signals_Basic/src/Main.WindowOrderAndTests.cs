/*
 * Extends the main form with multiplayer handshake screening, window layout helpers,
 * observer-panel toggles and per-language single-key shortcuts. The handshake handler checks each
 * joining client against the configured password, the ban list and the client version, then
 * accepts or rejects it once. OrganizeWindowsSafeModeGermanLayout stacks three fixed windows from
 * the top-left corner and hands every other visible MDI child to CascadeNonImportantMDIChildren,
 * which uses SortMDIChildren, AlignLeft and AlignTop as helpers. The observer toggles and the key
 * handler read and rewrite the application settings and the tool windows held by the form and by
 * sim, so they share that state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Common.Debug;
using Common.Helpers;
using Common.Network.EventArgs;
using Common.RssFeedList;


namespace Signals_Basic
{
    /// <summary>
    /// Description of Main form.
    /// </summary>
    public partial class Main : Form
    {
        /// <summary>
        /// Runs all three checks in sequence and calls exactly one of Accept or Reject at the end,
        /// so a client is answered once even when several checks fail. A later failing check
        /// overwrites the reason set by an earlier one: a banned user who also sent a wrong
        /// password is rejected as Blacklisted, not IncorrectPassword.
        /// </summary>
        private void NetworkManagerServer_OnConfirmHandshake(Object sender, ConfirmHandshakeEventArgs e)
        {
            // Starts permissive; each check below can only clear valid, never set it back, so any
            // single failure is enough to reject.
            bool valid = true;
            // Stays Undefined unless a check assigns a specific reason, so a client that fails
            // only the version parse is rejected with whatever reason an earlier check left here.
            var reason = ConfirmHandshakeEventArgs.RejectReason.Undefined;

            // An empty or null MPPassword setting means the server has no password and this check
            // is skipped entirely; otherwise the client's password must match exactly (ordinal,
            // case-sensitive string comparison).
            if (!string.IsNullOrEmpty(Signals_Basic.Properties.Settings.Default.MPPassword) &&
                Signals_Basic.Properties.Settings.Default.MPPassword != e.Password) {
                valid = false;
                reason = ConfirmHandshakeEventArgs.RejectReason.IncorrectPassword;
                networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: incorrect password.", Severity.Issue);
            }

            // Runs even when the password already failed, so both rejections are logged to the
            // network console.
            if (sim.Multiplayer.BannedUsers.ContainsAddress(e.Address)) {
                valid = false;
                reason = ConfirmHandshakeEventArgs.RejectReason.Blacklisted;
                networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: user is banned.", Severity.Issue);
            }

            Version version = null;
            // new Version throws on null, on a string with fewer than two components such as "1",
            // or on non-numeric parts; the catch turns any such failure into a rejection instead
            // of letting the exception escape the event handler.
            try {
                version = new Version(e.ClientVersion);

                // Example: a client reporting "0.9.3" parses to Major 0 and is rejected as
                // ClientVersionBad, while "1.0" or "2.4.1" passes this check.
                if (version.Major < 1) {
                    valid = false;
                    reason = ConfirmHandshakeEventArgs.RejectReason.ClientVersionBad;
                }
            }
            catch {
                // The reason is not changed here, so it keeps the value from the password or ban
                // checks, or Undefined if both passed.
                valid = false;
            }

            // Exactly one of these two calls is made per handshake.
            if (valid) {
                e.Accept();
            }
            else {
                e.Reject(reason);
            }
        }

        /// <summary>
        /// Stacks the tile panel at the form's origin, the location form directly beneath it and
        /// the transition form beneath that, forcing the latter two visible, then cascades every
        /// other visible MDI child. Does nothing when sim has not been created.
        /// </summary>
        private void OrganizeWindowsSafeModeGermanLayout()
        {
            if (sim is not null) {
                // These three are placed explicitly below and are passed on so the cascade step
                // leaves their positions alone.
                List<Control> importantControls = new List<Control>();
                importantControls.Add(sim.tilePanel);
                importantControls.Add(sim.hglLocationForm);
                importantControls.Add(sim.transForm);

                // upperlast tracks the most recently placed window; each next window is aligned to
                // its left edge and its bottom edge, which builds a vertical column.
                Control upperlast = sim.tilePanel;
                upperlast.Location = new Point(0, 0);

                // Made visible before being positioned so the column is complete regardless of
                // whether the user had hidden it.
                sim.hglLocationForm.Visible = true;
                AlignLeft(sim.hglLocationForm, upperlast.Left);
                AlignTop(sim.hglLocationForm, upperlast.Bottom);

                upperlast = sim.hglLocationForm;

                sim.transForm.Visible = true;
                AlignLeft(sim.transForm, upperlast.Left);
                AlignTop(sim.transForm, upperlast.Bottom);

                upperlast = sim.transForm;

                CascadeNonImportantMDIChildren(importantControls);
            }
        }

        /// <summary>
        /// Places every visible MDI child not listed in importantControls at the left edge, each
        /// one a caption height plus 4 pixels lower than the previous one. Example: with a
        /// tool-window caption height of 20, the first child goes to (0, 24), the next to (0, 48),
        /// then (0, 72). Hidden children are skipped and do not consume a step.
        /// </summary>
        private void CascadeNonImportantMDIChildren(List<Control> importantControls)
        {
            int x;
            int y;
            x = 0;
            // The first cascaded window starts one caption step down rather than at 0.
            y = SystemInformation.ToolWindowCaptionHeight + 4;

            // Copies MdiChildren into a list so it can be sorted without touching the form's own
            // order.
            List<Form> sortedMDIChildren = new List<Form>(MdiChildren);
            // Widest first; because each placed window is brought to the front in turn, narrower
            // windows end up on top of wider ones, and each lower caption stays in view.
            sortedMDIChildren.Sort(SortMDIChildren);

            foreach (Form mdiChild in sortedMDIChildren) {
                // List.Contains uses the controls' default equality, so a child is excluded only
                // when it is the very same object listed in importantControls.
                if (importantControls.Contains(mdiChild) == false) {
                    if (mdiChild.Visible) {
                        mdiChild.Location = new Point(x, y);
                        mdiChild.BringToFront();

                        x = 0; // again always the most left

                        y += SystemInformation.ToolWindowCaptionHeight + 4;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Comparison for List.Sort that compares B to A, giving descending width. Example: widths
        /// 300 and 500 sort as 500, 300.
        /// </summary>
        private int SortMDIChildren(Form A, Form B)
        {
            return B.Width.CompareTo(A.Width);
        }


        /// <summary>
        /// Location is a Point struct returned by value, so changing only X means assigning a whole
        /// new Point that keeps the current Y.
        /// </summary>
        private void AlignLeft(Control control, Int32 value)
        {
            control.Location = new Point(value, control.Location.Y);
        }

        /// <summary>
        /// Same pattern as AlignLeft: replaces Location with a new Point that keeps the current X.
        /// </summary>
        private void AlignTop(Control control, Int32 value)
        {
            control.Location = new Point(control.Location.X, value);
        }

        /// <summary>
        /// True when Windows reports more than one screen.
        /// </summary>
        private Boolean HasMultipleMonitors {
            get { return Screen.AllScreens.Length > 1; }
        }

        /// <summary>
        /// Sizes and positions the form to cover the working areas of all screens, starting from
        /// the first screen's area and folding each further screen's area in with
        /// BoundingBox.Bounds. With a single screen the loop does not run and the form simply fills
        /// that screen's working area.
        /// </summary>
        private void TryFillMultipleMonitors()
        {
            Rectangle rect = Screen.AllScreens[0].WorkingArea;

            for (int i = 1; i < Screen.AllScreens.Length; i++) {
                rect = BoundingBox.Bounds(rect, Screen.AllScreens[i].WorkingArea);
            }

            // Switched to Normal first because a maximized or minimized form does not take on the
            // Location and Size set below as its visible bounds.
            WindowState = FormWindowState.Normal;
            Location = rect.Location;
            Size = rect.Size;
        }

        /// <summary>
        /// Shared static colors used to mark a toggle button as selected or not; being static
        /// fields, they are common to every Main instance.
        /// </summary>
        internal static Color SELECTEDBUTTONCOLOR = Color.LawnGreen;
        internal static Color UNSELECTEDBUTTONCOLOR = Color.LightGray;

        /// <summary>
        /// Toggle observer MDI.
        /// </summary>
        public void ToggleObserverMDI() {
            // The current tiles are saved to settings before the window is closed and disposed,
            // because that saved value is what Import reads back below.
            Signals_Basic.Properties.Settings.Default.PanelObserverTiles = TileWatches.ExportTiles();

            tileWatches.Close();
            tileWatches.Dispose();
            // Clearing the field means the old, disposed window is no longer referenced once the
            // TileWatches property is used again.
            tileWatches = null;

            // Flips between MDI and free-standing mode; the location is reset to the origin so the
            // window does not reopen at coordinates that belonged to the other mode.
            Signals_Basic.Properties.Settings.Default.PanelObserverMDI = !Signals_Basic.Properties.Settings.Default.PanelObserverMDI;
            Signals_Basic.Properties.Settings.Default.PanelObserverLocation = new Point(0, 0);

            // Restores the tiles saved above onto the tile display grid.
            TileWatches.Import(sim.TileDisplayGrid, Signals_Basic.Properties.Settings.Default.PanelObserverTiles);

            TileWatches.Show();
            TileWatches.BringToFront();
        }

        /// <summary>
        /// Toggle freeform observer MDI.
        /// </summary>
        public void ToggleFreeformObserverMDI() {
            // Same sequence as ToggleObserverMDI but for the freeform observer: export, close,
            // dispose, flip mode, reset location, import, show.
            Signals_Basic.Properties.Settings.Default.PanelFreeObserverTiles = FreeWatches.ExportTiles();

            freeWatches.Close();
            freeWatches.Dispose();
            freeWatches = null;

            Signals_Basic.Properties.Settings.Default.PanelFreeObserverMDI = !Signals_Basic.Properties.Settings.Default.PanelFreeObserverMDI;
            Signals_Basic.Properties.Settings.Default.PanelFreeObserverLocation = new Point(0, 0);

            FreeWatches.Import(sim.TileDisplayGrid, Signals_Basic.Properties.Settings.Default.PanelFreeObserverTiles);

            FreeWatches.Show();
            FreeWatches.BringToFront();
        }

        /// <summary>
        /// Plain value type with four public string fields and no behavior.
        /// </summary>
        public struct RegistrationData {
            public string name, email, date, guid;
        }

        /// <summary>
        /// Explicit integer codes assigned to each key error case.
        /// </summary>
        private enum KeyErrorCodes {
            NameMismatch = 1600631744,
            DateMismatch = 654082762,
            ProductMismatch = 1119636611,
            DecryptError = 465721950,
        }

        #region Testing methods

        private void platformScrollTestToolStripMenuItem_Click(Object sender, EventArgs e)
        {

        }

        private void greasingClipboardHelperToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            var _ = sim;
        }

        private void writtenOrderTestToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            
        }

        private void supervisorOnSiteToolStripMenuItem_Click(Object sender, EventArgs e)
        {

        }

        private void supervisorCompleteToolStripMenuItem_Click(Object sender, EventArgs e)
        {

        }

        private void printOutAllTypesToolStripMenuItem_Click(Object sender, EventArgs e)
        {

        }

        private void runBasicTestToolStripMenuItem_Click(Object sender, EventArgs e)
        {

        }

        private void checkRoutesToolStripMenuItem_Click(Object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Static, so one cache instance is shared by every Main instance and is created when the
        /// class is first used.
        /// </summary>
        private static RSSCache rssCache = new RSSCache();

        #endregion // Testing methods

        // Handle special keybinds per-language.
        private void LanguageSpecificKeyBindingActions(Keys key) {
            if (sim.ShortCutsEnabled) {
                switch (sim.Loc.Language) {
                    // German map: Z toggles the cheat window, Q the future works window, R
                    // movement orders and K the notebook.
                    case "de":
                        // The checks are separate ifs rather than else-ifs, but since each
                        // compares the same single key, at most one window is toggled per call.
                        if (key == Keys.G) {
                            if (sim.groupButtonForm.Visible) {
                                sim.groupButtonForm.Hide();
                            }
                            else {
                                sim.groupButtonForm.Show();
                                sim.groupButtonForm.BringToFront();
                            }
                        }
                        if (key == Keys.S) {
                            if (TimeTablePlugin.UserInterface.Visible) {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }

                        if (key == Keys.O) {
                            if (PunchCardWindow.Visible) {
                                PunchCardWindow.Hide();
                            }
                            else {
                                PunchCardWindow.Show();
                                PunchCardWindow.BringToFront();
                            }
                        }

                        if (key == Keys.Z) {
                            if (CheatWindow.Visible) {
                                CheatWindow.Hide();
                            }
                            else {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }

                        if (key == Keys.Q) {
                            if (FutureWorks.Visible) {
                                FutureWorks.Hide();
                            }
                            else {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }

                        if (key == Keys.R) {
                            if (MovementOrders.Visible) {
                                MovementOrders.Hide();
                            }
                            else {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }

                        if (key == Keys.K) {
                            if (NoteBook.Visible) {
                                NoteBook.Hide();
                            }
                            else {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }

                        if (key == Keys.C) {
                            if (sim.hglLocationForm.Visible) {
                                sim.hglLocationForm.Hide();
                            }
                            else {
                                sim.hglLocationForm.Show();
                                sim.hglLocationForm.BringToFront();
                            }
                        }

                        if (key == Keys.X) {
                            if (sim.transForm.Visible) {
                                sim.transForm.Hide();
                            }
                            else {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }

                        if (key == Keys.I) {
                            if (CTAForm.Visible) {
                                CTAForm.Hide();
                            }
                            else {
                                // The CTA window can always be hidden, but it is shown only when
                                // CTAWindowEnabled is set; otherwise the key does nothing.
                                if (Signals_Basic.Properties.Settings.Default.CTAWindowEnabled) {
                                    CTAForm.Show();
                                    CTAForm.BringToFront();
                                }
                            }
                        }

                        break;
                    // Dutch map: matches German except T toggles the cheat window and B the future
                    // works window; R and K are the same as in German.
                    case "nl":
                        if (key == Keys.G) {
                            if (sim.groupButtonForm.Visible) {
                                sim.groupButtonForm.Hide();
                            }
                            else {
                                sim.groupButtonForm.Show();
                                sim.groupButtonForm.BringToFront();
                            }
                        }
                        if (key == Keys.S) {
                            if (TimeTablePlugin.UserInterface.Visible) {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }

                        if (key == Keys.O) {
                            if (PunchCardWindow.Visible) {
                                PunchCardWindow.Hide();
                            }
                            else {
                                PunchCardWindow.Show();
                                PunchCardWindow.BringToFront();
                            }
                        }

                        if (key == Keys.T) {
                            if (CheatWindow.Visible) {
                                CheatWindow.Hide();
                            }
                            else {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }

                        if (key == Keys.B) {
                            if (FutureWorks.Visible) {
                                FutureWorks.Hide();
                            }
                            else {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }

                        if (key == Keys.R) {
                            if (MovementOrders.Visible) {
                                MovementOrders.Hide();
                            }
                            else {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }

                        if (key == Keys.K) {
                            if (NoteBook.Visible) {
                                NoteBook.Hide();
                            }
                            else {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }

                        if (key == Keys.C) {
                            if (sim.hglLocationForm.Visible) {
                                sim.hglLocationForm.Hide();
                            }
                            else {
                                sim.hglLocationForm.Show();
                                sim.hglLocationForm.BringToFront();
                            }
                        }

                        if (key == Keys.X) {
                            if (sim.transForm.Visible) {
                                sim.transForm.Hide();
                            }
                            else {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }

                        if (key == Keys.I) {
                            if (CTAForm.Visible) {
                                CTAForm.Hide();
                            }
                            else {
                                if (Signals_Basic.Properties.Settings.Default.CTAWindowEnabled) {
                                    CTAForm.Show();
                                    CTAForm.BringToFront();
                                }
                            }
                        }

                        break;

                    // Map for every other language: T toggles the cheat window, E future works, M
                    // movement orders and N the notebook.
                    default:
                        if (key == Keys.G) {
                            if (sim.groupButtonForm.Visible) {
                                sim.groupButtonForm.Hide();
                            }
                            else {
                                sim.groupButtonForm.Show();
                                sim.groupButtonForm.BringToFront();
                            }
                        }

                        if (key == Keys.S) {
                            if (TimeTablePlugin.UserInterface.Visible) {
                                TimeTablePlugin.UserInterface.Hide();
                            }
                            else {
                                TimeTablePlugin.UserInterface.Show();
                                TimeTablePlugin.UserInterface.BringToFront();
                            }
                        }

                        if (key == Keys.O) {
                            if (PunchCardWindow.Visible) {
                                PunchCardWindow.Hide();
                            }
                            else {
                                PunchCardWindow.Show();
                                PunchCardWindow.BringToFront();
                            }
                        }

                        if (key == Keys.T) {
                            if (CheatWindow.Visible) {
                                CheatWindow.Hide();
                            }
                            else {
                                CheatWindow.Show();
                                CheatWindow.BringToFront();
                            }
                        }

                        if (key == Keys.E) {
                            if (FutureWorks.Visible) {
                                FutureWorks.Hide();
                            }
                            else {
                                FutureWorks.Show();
                                FutureWorks.BringToFront();
                            }
                        }

                        if (key == Keys.M) {
                            if (MovementOrders.Visible) {
                                MovementOrders.Hide();
                            }
                            else {
                                MovementOrders.Show();
                                MovementOrders.BringToFront();
                            }
                        }

                        if (key == Keys.N) {
                            if (NoteBook.Visible) {
                                NoteBook.Hide();
                            }
                            else {
                                NoteBook.Show();
                                NoteBook.BringToFront();
                            }
                        }

                        if (key == Keys.C) {
                            if (sim.hglLocationForm.Visible) {
                                sim.hglLocationForm.Hide();
                            }
                            else {
                                sim.hglLocationForm.Show();
                                sim.hglLocationForm.BringToFront();
                            }
                        }

                        if (key == Keys.X) {
                            if (sim.transForm.Visible) {
                                sim.transForm.Hide();
                            }
                            else {
                                sim.transForm.Show();
                                sim.transForm.BringToFront();
                            }
                        }

                        // As in the other maps, hiding the CTA window is unconditional but showing
                        // it requires CTAWindowEnabled.
                        if (key == Keys.I) {
                            if (CTAForm.Visible) {
                                CTAForm.Hide();
                            }
                            else {
                                if (Signals_Basic.Properties.Settings.Default.CTAWindowEnabled) {
                                    CTAForm.Show();
                                    CTAForm.BringToFront();
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
