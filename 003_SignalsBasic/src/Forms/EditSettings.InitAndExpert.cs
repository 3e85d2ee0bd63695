/*
 * Builds the options dialog. It sizes the form and centres it on the parent's monitor, stacks
 * every settings panel at the same origin with only one of them visible, and then fills each group
 * of controls from Settings.Default. The expert group is loaded while the loading flag is set, so
 * assigning each control's Checked or Value does not run back through its change handler. Once the
 * flag clears, every handler here writes its control's new state straight into Settings.Default.
 * Help text for each expert control is collected from the form's resources under the control's
 * name, and the bloom and sound-kill groups are read as bit flags from one stored number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Trains;
using RenviRen.ControlPanel;
using RenviRen;
using RenviRen.Portable;
using Signals_Basic.Properties;
using RenviRen.UI.Enhancements;
using Common.Extensions;
using Common.Helpers;

namespace Signals_Basic.Forms {
  /// <summary>Form to edit options</summary>
  public partial class EditSettings : Form {
    /// <summary>Current localization agent</summary>
    public LocalizationAgent Loc => parent.Loc;

    string tempSoundPath = "";

    /// <summary>
    /// Both fields start at the same value, so the current and initial language match until one of
    /// them is assigned.
    /// </summary>
    int currentLanguage = -1;
    int initialLanguage = -1;
    bool bypassTimetableSettings = true;

    /// <summary>New settings edit form</summary>
    /// <param name="parent">Main parent form</param>
    public EditSettings(Main parent) {
      // InitializeComponent has to run first so the designer controls exist. The parent is stored
      // before InitForm because InitForm reads parent.Handle and parent.keyValidated.
      InitializeComponent();
      this.parent = parent;
      InitForm(false);
    }

    /// <summary>New settings edit form</summary>
    /// <param name="parent">Main parent form</param>
    public EditSettings(Main parent, bool WithLanguage) {
      InitializeComponent();
      this.parent = parent;
      // Runs the same steps as the one-argument constructor. WithLanguage selects whether the
      // language panel or the simulation panel is the one shown when the form opens.
      InitForm(WithLanguage);
    }

    /// <summary>
    /// Lays out the dialog and then loads every settings group. Panel setup comes first, so the
    /// loaders below fill controls whose panels are already positioned and hidden or shown.
    /// </summary>
    void InitForm(bool showLanguage) {
      Width = 800;
      Height = 440;
      // Manual start position is needed here, because otherwise WinForms would ignore the Left and
      // Top computed below.
      StartPosition = FormStartPosition.Manual;
      // The monitor is chosen from the parent window's handle, so the dialog opens on the same
      // screen as the main form rather than the primary one.
      Screen monitor = Screen.FromHandle(parent.Handle);
      // Centres the form in the working area, which excludes the taskbar. With a working width of
      // 1920 and Width 800, (1920 - 800) / 2 = 560 is added to the area's Left. If the area were
      // narrower than the form, for example 700, then (700 - 800) / 2 = -50, and Math.Abs turns
      // this into 50. The form then sits 50 pixels right of the area's edge instead of off its
      // left side.
      Left = Math.Abs((monitor.WorkingArea.Width - Width) / 2) + monitor.WorkingArea.Left;
      Top = Math.Abs((monitor.WorkingArea.Height - Height) / 2) + monitor.WorkingArea.Top;
      #region Setup panels
      // Each panel below is hidden except one. With showLanguage false only simulationPanel is
      // visible, and with it true only languagePanel is visible. The panels overlap at the same
      // spot, so showing two at once would stack them.
      InitPanel(simulationPanel, !showLanguage);
      InitPanel(delaysPanel, false);
      InitPanel(occurrencesPanel, false);
      InitPanel(languagePanel, showLanguage);
      InitPanel(soundPanel, false);
      InitPanel(startTimePanel, false);
      InitPanel(savingAndLoadingPanel, false);
      InitPanel(scenarioPanel, false);
      InitPanel(expertOptionsPanel, false);
      InitPanel(workspacePanel, false);
      InitPanel(updatePanel, false);
      InitPanel(networkPanel, false);
      InitPanel(breakPanel, false);
      // Without a validated key the update entry is taken out of the settings tree, so the user
      // cannot navigate to updatePanel. The panel itself is still initialised below.
      if (!parent.keyValidated) {
        var updateNode = settingsTree.Nodes["updateNode"];
        settingsTree.Nodes.Remove(updateNode);
      }
      #endregion
      #region Initialize values
      // Each loader copies saved values into its panel's controls. InitExpert sets and clears the
      // loading flag itself, so its control assignments do not write back to Settings.Default.
      InitSimulationPanel();
      InitSavingAndLoading();
      InitLanguage();
      InitIrregularities();
      InitDelays();
      InitDate();
      InitSound();
      InitScenarios();
      InitExpert();
      InitWorkspace();
      InitUpdates();
      InitNetwork();
      InitBreaks();
      #endregion
    }

    /// <summary>
    /// Every panel is pinned to the top-left of its container. Which settings page is shown
    /// therefore depends only on the Visible flags, not on layout.
    /// </summary>
    static void InitPanel(Panel panel, bool visible) {
      panel.Visible = visible;
      panel.Left = 0;
      panel.Top = 0;
    }

    /// <summary>
    /// Loads the expert page from Settings.Default and records each control's help text. It must
    /// run before the user can interact, because the change handlers rely on loading having been
    /// reset to false at its end.
    /// </summary>
    void InitExpert() {
      // While loading is true, every CheckedChanged and ValueChanged handler in this file does
      // nothing. Without it, each assignment below would immediately rewrite the same setting, and
      // for the bloom and audible-route checks would also toggle dependent controls.
      loading = true;
      // A new collection is created on each call, so calling InitExpert again does not hit keys
      // already added.
      expertOptionInfo = new();
      expertInfo.Text = "";
      // Reads strings from the form's own resource set. GetString returns null for a key that is
      // not present, and that null is what would be stored for the control.
      ComponentResourceManager r = new(typeof(EditSettings));

      catenaryExpertCheck.Checked = Settings.Default.CatenaryExpert;
      // Pattern repeated for each expert option: set the control from its stored setting, then
      // file its tooltip resource under the control's Name so the text can be looked up by control
      // later.
      expertOptionInfo.Add(catenaryExpertCheck.Name, r.GetString("catenaryExpertCheck.ToolTip"));

      superRouteExpertCheck.Checked = Settings.Default.SuperRouteExpert;
      expertOptionInfo.Add(superRouteExpertCheck.Name, r.GetString("superRouteExpertCheck.ToolTip"));

      trainWaitingExpertCheck.Checked = Settings.Default.TrainWaitingExpert;
      expertOptionInfo.Add(trainWaitingExpertCheck.Name, r.GetString("trainWaitingExpertCheck.ToolTip"));

      lessTimetableInfoCheck.Checked = Settings.Default.TimetableInfoExpert;
      expertOptionInfo.Add(lessTimetableInfoCheck.Name, r.GetString("lessTimetableInfoCheck.ToolTip"));

      movementOrdersExpertCheck.Checked = Settings.Default.MovementOrdersExpert;
      expertOptionInfo.Add(movementOrdersExpertCheck.Name, r.GetString("movementOrdersExpertCheck.ToolTip"));

      trainStoppedWhileGettingOrdersCheck.Checked = Settings.Default.TrainMustBeStoppedToGetOrdersExpert;
      expertOptionInfo.Add(trainStoppedWhileGettingOrdersCheck.Name, r.GetString("trainStoppedWhileGettingOrdersCheck.ToolTip"));

      doNotConfirmPrepOrderDeleteCheck.Checked = Settings.Default.DeletePrepOrdersExpert;
      expertOptionInfo.Add(doNotConfirmPrepOrderDeleteCheck.Name, r.GetString("doNotConfirmPrepOrderDeleteCheck.ToolTip"));

      coopExpertCheck.Checked = Settings.Default.CoopExpert;
      expertOptionInfo.Add(coopExpertCheck.Name, r.GetString("coopExpertCheck.ToolTip"));

      routeToStackExpertCheck.Checked = Settings.Default.RouteToStackExpert;
      expertOptionInfo.Add(routeToStackExpertCheck.Name, r.GetString("routeToStackExpertCheck.ToolTip"));

      CommunicationCompleteExpertCheck.Checked = Settings.Default.CommunicationCompleteExpert;
      expertOptionInfo.Add(CommunicationCompleteExpertCheck.Name, r.GetString("CommunicationCompleteExpertCheck.ToolTip"));

      staffConfirmExpert.Checked = Settings.Default.StaffConfirmExpert;
      expertOptionInfo.Add(staffConfirmExpert.Name, r.GetString("staffConfirmExpert.ToolTip"));

      stabledTrainsExpert.Checked = Settings.Default.StabledTrainsExpert;
      expertOptionInfo.Add(stabledTrainsExpert.Name, r.GetString("stabledTrainsExpert.ToolTip"));

      preSpawningExpert.Checked = Settings.Default.PreSpawningExpert;
      expertOptionInfo.Add(preSpawningExpert.Name, r.GetString("preSpawningExpert.ToolTip"));

      offerMovingExpertCheck.Checked = Settings.Default.OfferMovingExpert;
      expertOptionInfo.Add(offerMovingExpertCheck.Name, r.GetString("offerMovingExpertCheck.ToolTip"));

      turnaroundIgnoreExpertCheck.Checked = Settings.Default.TurnaroundIgnoreExpert;
      expertOptionInfo.Add(turnaroundIgnoreExpertCheck.Name, r.GetString("turnaroundIgnoreExpertCheck.ToolTip"));

      communicationsAutoHideExpertCheck.Checked = Settings.Default.CommunicationAutoHideExpert;
      expertOptionInfo.Add(communicationsAutoHideExpertCheck.Name, r.GetString("communicationsAutoHideExpertCheck.ToolTip"));

      conversationAutoHideExpertCheck.Checked = Settings.Default.ConversationAutoHideExpert;
      expertOptionInfo.Add(conversationAutoHideExpertCheck.Name, r.GetString("conversationAutoHideExpertCheck.ToolTip"));

      wrongLineOfferExpertCheck.Checked = Settings.Default.WrongLineOfferExpert;
      expertOptionInfo.Add(wrongLineOfferExpertCheck.Name, r.GetString("wrongLineOfferExpertCheck.ToolTip"));

      trainLocationExpertCheck.Checked = Settings.Default.TrainLocationExpert;
      expertOptionInfo.Add(trainLocationExpertCheck.Name, r.GetString("trainLocationExpertCheck.ToolTip"));

      routeSetAudibleExpert.Checked = Settings.Default.RouteSetAudibleExpert;
      expertOptionInfo.Add(routeSetAudibleExpert.Name, r.GetString("routeSetAudibleExpert.ToolTip"));

      routeSetAudibleSemiExpertCheck.Checked = Settings.Default.RouteSetAudibleSemiExpert;
      expertOptionInfo.Add(routeSetAudibleSemiExpertCheck.Name, r.GetString("routeSetAudibleSemiExpertCheck.ToolTip"));

      neighbourNotifyDelayExpertCheck.Checked = Settings.Default.NeighbourNotifyDelayExpert;
      expertOptionInfo.Add(neighbourNotifyDelayExpertCheck.Name, r.GetString("neighbourNotifyDelayExpertCheck.ToolTip"));

      ringOnceExpertCheck.Checked = Settings.Default.RingOnceExpert;
      expertOptionInfo.Add(ringOnceExpertCheck.Name, r.GetString("ringOnceExpertCheck.ToolTip"));

      cancelRingExpert.Checked = Settings.Default.RingCancelExpert;
      expertOptionInfo.Add(cancelRingExpert.Name, r.GetString("cancelRingExpert.ToolTip"));

      locationStopExpertCheck.Checked = Settings.Default.LocationStopExpert;
      expertOptionInfo.Add(locationStopExpertCheck.Name, r.GetString("locationStopExpertCheck.ToolTip"));

      callOnRouteNotAutoResetCheck.Checked = Settings.Default.CallOnRoutesNotAutoReset;
      expertOptionInfo.Add(callOnRouteNotAutoResetCheck.Name, r.GetString("callOnRouteNotAutoResetCheck.ToolTip"));

      pauseWhenInactiveExpertCheck.Checked = Settings.Default.PauseWhenInactiveExpert;
      expertOptionInfo.Add(pauseWhenInactiveExpertCheck.Name, r.GetString("pauseWhenInactiveExpertCheck.ToolTip"));

      tnvExpertCheck.Checked = Settings.Default.TNVExpert;
      expertOptionInfo.Add(tnvExpertCheck.Name, r.GetString("tnvExpertCheck.ToolTip"));

      dispatcherScreenExpertCheck.Checked = Settings.Default.DispatcherScreenExpert;
      expertOptionInfo.Add(dispatcherScreenExpertCheck.Name, r.GetString("dispatcherScreenExpertCheck.ToolTip"));

      dispatcherScreenSwapExpertCheck.Checked = Settings.Default.DispatcherScreenSwapExpert;
      expertOptionInfo.Add(dispatcherScreenSwapExpertCheck.Name, r.GetString("dispatcherScreenSwapExpertCheck.ToolTip"));

      tnvAutoSwitchExpertCheck.Checked = Settings.Default.TNVAutoSwitchExpert;
      expertOptionInfo.Add(tnvAutoSwitchExpertCheck.Name, r.GetString("tnvAutoSwitchExpertCheck.ToolTip"));

      conversationColourExpertCheck.Checked = Settings.Default.ConversationColorExpert;
      expertOptionInfo.Add(conversationColourExpertCheck.Name, r.GetString("conversationColourExpertCheck.ToolTip"));

      RouteSetXingCloseExpertCheck.Checked = Settings.Default.RouteSetXingCloseExpert;
      expertOptionInfo.Add(RouteSetXingCloseExpertCheck.Name, r.GetString("RouteSetXingCloseExpertCheck.ToolTip"));

      routeAid.Checked = Settings.Default.RouteAid;
      expertOptionInfo.Add(routeAid.Name, r.GetString("routeAid.ToolTip"));

      rrCrossingAlarmExpert.Checked = Settings.Default.CrossingUnsafeExpert;
      expertOptionInfo.Add(rrCrossingAlarmExpert.Name, r.GetString("rrCrossingAlarmExpert.ToolTip"));

      rrCrossingCrashExpert.Checked = Settings.Default.CrossingCrashExpert;
      expertOptionInfo.Add(rrCrossingCrashExpert.Name, r.GetString("rrCrossingCrashExpert.ToolTip"));

      ctaExpertCheck.Checked = Settings.Default.CTAExpert;
      expertOptionInfo.Add(ctaExpertCheck.Name, r.GetString("ctaExpertCheck.ToolTip"));

      ctaSoundExpert.Checked = Settings.Default.PlatformAnnounceSoundExpert;
      expertOptionInfo.Add(ctaSoundExpert.Name, r.GetString("ctaSoundExpert.ToolTip"));

      platformAnnounceMirrorExpert.Checked = Settings.Default.PlatformAnnounceMirrorExpert;
      expertOptionInfo.Add(platformAnnounceMirrorExpert.Name, r.GetString("platformAnnounceMirrorExpert.ToolTip"));

      useClassicWOExpert.Checked = Settings.Default.UseClassicCrossingWO;
      expertOptionInfo.Add(useClassicWOExpert.Name, r.GetString("useClassicWOExpert.ToolTip"));

      bloomExpertCheck.Checked = Settings.Default.BloomExpert;
      expertOptionInfo.Add(bloomExpertCheck.Name, r.GetString("bloomExpertCheck.ToolTip"));
      // The bloom handler is muted while loading, so the bloom sub-options must be enabled or
      // disabled here explicitly to match the stored BloomExpert value.
      SetBloomEnabled(bloomExpertCheck.Checked);

      yardMasterExpertCheck.Checked = Settings.Default.MovementOrderYardMasterExpert;
      expertOptionInfo.Add(yardMasterExpertCheck.Name, r.GetString("yardMasterExpertCheck.ToolTip"));

      ctaWindowEnabledCheck.Checked = Settings.Default.CTAWindowEnabled;
      expertOptionInfo.Add(ctaWindowEnabledCheck.Name, r.GetString("ctaWindowEnabledCheck.ToolTip"));

      showBriefingExpert.Checked = Settings.Default.ShowBriefingExpert;
      expertOptionInfo.Add(showBriefingExpert.Name, r.GetString("showBriefingExpert.ToolTip"));

      // Bloom options
      var bloomOptionsCurrent = (BloomDrawFlags)(long)Settings.Default.BloomLevel;
      // The stored BloomLevel is cast through long to the flags enum, and each sub-option checkbox
      // reflects whether its single bit is set. For example, a stored value with only TrackLayer
      // set checks bloomTrackCheck and leaves the other nine checkboxes unchecked.
      bloomTrackCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.TrackLayer);
      bloomAnnButtonCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.ANNButtonDrawFlag);
      bloomPlatformButtonCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.PlatformButtonDrawFlag);
      bloomGLockCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.GLockDrawFlag);
      bloomABSCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.ABSControlState);
      bloomSignalButtonCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.SignalButtonDrawFlag);
      bloomStopThruCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.StopNote);
      bloomSwitchOccCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.SwitchOccDrawFlag);
      bloomResetButtonCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.ResetButtonDrawFlag);
      bloomSignalLightCheck.Checked = bloomOptionsCurrent.Isset(BloomDrawFlags.VNSignal);

      // The same bit-flag reading is applied to SoundKillExpert. Each of the five sound-kill
      // checkboxes mirrors one SoundOptionFlags bit.
      var soundKillOptions = (Sim.SoundOptionFlags)(long)Settings.Default.SoundKillExpert;
      soundKillAnnounce.Checked = soundKillOptions.Isset(Sim.SoundOptionFlags.Announce);
      soundKillVCVL.Checked = soundKillOptions.Isset(Sim.SoundOptionFlags.VCVL);
      soundKillRRCrossingBuzzer.Checked = soundKillOptions.Isset(Sim.SoundOptionFlags.RRCrossingBuzzer);
      soundKillTelerail.Checked = soundKillOptions.Isset(Sim.SoundOptionFlags.Telerail);
      soundKillCPZ.Checked = soundKillOptions.Isset(Sim.SoundOptionFlags.CPZ);

      // NumericUpDown.Value throws if assigned outside Minimum to Maximum, so the stored count is
      // clipped first. A stored value above Maximum shows as Maximum. Because loading is still
      // true, that clipped value is not written back to the setting unless the user changes the
      // control.
      minCheatWindowTrains.Value = MathHelper.Clip((decimal)Settings.Default.MinCheatWindowTrainsExpert, minCheatWindowTrains.Minimum, minCheatWindowTrains.Maximum);
      // From here on, user edits reach Settings.Default through the handlers below.
      loading = false;
      // Clears every control association from expertToolTip. The per-option text is kept in
      // expertOptionInfo instead.
      expertToolTip.RemoveAll();

      // Highlight expert settings
      expertScrollPanel.BorderColor = SystemColors.ControlDark;
      // Gives the scrolling expert panel a thin system-coloured border so it stands apart from the
      // other controls.
      expertScrollPanel.BorderWidth = 1;
    }

    #region Event handlers
    /// <summary>
    /// Each simple handler copies its checkbox straight into the matching setting. The loading
    /// check skips the write while InitExpert is assigning stored values.
    /// </summary>
    private void showBriefingExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.ShowBriefingExpert = showBriefingExpert.Checked;
    }
    private void useClassicWOExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.UseClassicCrossingWO = useClassicWOExpert.Checked;
    }
    private void platformAnnounceMirrorExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.PlatformAnnounceMirrorExpert = platformAnnounceMirrorExpert.Checked;
    }
    private void ctaSoundExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.PlatformAnnounceSoundExpert = ctaSoundExpert.Checked;
    }
    private void ctaExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CTAExpert = ctaExpertCheck.Checked;
    }
    private void rrCrossingAlarmExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CrossingUnsafeExpert = rrCrossingAlarmExpert.Checked;
    }
    private void rrCrossingCrashExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CrossingCrashExpert = rrCrossingCrashExpert.Checked;
    }
    /// <summary>
    /// The sound-kill handlers pass the checkbox and its flag to SetUnset. Using sender as CheckBox
    /// gives null if the event is raised by anything other than a CheckBox.
    /// </summary>
    private void soundKillAnnounce_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        SetUnset(sender as CheckBox, Sim.SoundOptionFlags.Announce);
    }
    private void soundKillVCVL_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        SetUnset(sender as CheckBox, Sim.SoundOptionFlags.VCVL);
    }
    private void soundKillRRCrossingBuzzer_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        SetUnset(sender as CheckBox, Sim.SoundOptionFlags.RRCrossingBuzzer);
    }
    private void soundKillTelerail_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        SetUnset(sender as CheckBox, Sim.SoundOptionFlags.Telerail);
    }
    private void soundKillCPZ_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        SetUnset(sender as CheckBox, Sim.SoundOptionFlags.CPZ);
    }
    private void routeAid_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.RouteAid = routeAid.Checked;
    }
    private void tnvAutoSwitchExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.TNVAutoSwitchExpert = tnvAutoSwitchExpertCheck.Checked;
    }
    private void conversationColourExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.ConversationColorExpert = conversationColourExpertCheck.Checked;
    }
    private void catenaryExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CatenaryExpert = catenaryExpertCheck.Checked;
    }
    private void superRouteExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.SuperRouteExpert = superRouteExpertCheck.Checked;
    }
    private void trainWaitingExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.TrainWaitingExpert = trainWaitingExpertCheck.Checked;
    }
    private void lessTimetableInfoCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.TimetableInfoExpert = lessTimetableInfoCheck.Checked;
    }
    /// <summary>
    /// The decimal control value is cast to int, which truncates toward zero. A value of 3.7 would
    /// be stored as 3.
    /// </summary>
    private void minCheatWindowTrains_ValueChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.MinCheatWindowTrainsExpert = (int)minCheatWindowTrains.Value;
    }
    private void movementOrdersExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.MovementOrdersExpert = movementOrdersExpertCheck.Checked;
    }
    private void trainStoppedWhileGettingOrdersCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.TrainMustBeStoppedToGetOrdersExpert = trainStoppedWhileGettingOrdersCheck.Checked;
    }
    private void doNotConfirmPrepOrderDeleteCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.DeletePrepOrdersExpert = doNotConfirmPrepOrderDeleteCheck.Checked;
    }
    private void coopExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CoopExpert = coopExpertCheck.Checked;
    }
    private void routeToStackExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.RouteToStackExpert = routeToStackExpertCheck.Checked;
    }
    private void CommunicationCompleteExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CommunicationCompleteExpert = CommunicationCompleteExpertCheck.Checked;
    }
    private void staffConfirmExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.StaffConfirmExpert = staffConfirmExpert.Checked;
    }
    private void stabledTrainsExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.StabledTrainsExpert = stabledTrainsExpert.Checked;
    }
    private void preSpawningExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.PreSpawningExpert = preSpawningExpert.Checked;
    }
    private void offerMovingExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.OfferMovingExpert = offerMovingExpertCheck.Checked;
    }
    private void turnaroundIgnoreExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.TurnaroundIgnoreExpert = turnaroundIgnoreExpertCheck.Checked;
    }
    private void communicationsAutoHideExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CommunicationAutoHideExpert = communicationsAutoHideExpertCheck.Checked;
    }
    private void conversationAutoHideExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.ConversationAutoHideExpert = conversationAutoHideExpertCheck.Checked;
    }
    private void wrongLineOfferExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.WrongLineOfferExpert = wrongLineOfferExpertCheck.Checked;
    }
    private void trainLocationExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.TrainLocationExpert = trainLocationExpertCheck.Checked;
    }
    /// <summary>
    /// Saves the main audible-route option and keeps the semi option dependent on it.
    /// </summary>
    private void routeSetAudibleExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading) {
        Settings.Default.RouteSetAudibleExpert = routeSetAudibleExpert.Checked;
        // Unchecking the main option forces the semi option off and locks it. Setting its Checked
        // to false raises its own CheckedChanged, and since loading is false at this point, that
        // handler stores RouteSetAudibleSemiExpert as false as well. Re-checking the main option
        // only re-enables the semi checkbox and leaves it unchecked.
        if (!routeSetAudibleExpert.Checked) {
          routeSetAudibleSemiExpertCheck.Checked = false;
          routeSetAudibleSemiExpertCheck.Enabled = false;
        } else 
          routeSetAudibleSemiExpertCheck.Enabled = true;
      }
    }
    private void routeSetAudibleSemiExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.RouteSetAudibleSemiExpert = routeSetAudibleSemiExpertCheck.Checked;
    }
    private void neighbourNotifyDelayExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.NeighbourNotifyDelayExpert = neighbourNotifyDelayExpertCheck.Checked;
    }
    private void ringOnceExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.RingOnceExpert = ringOnceExpertCheck.Checked;
    }
    private void cancelRingExpert_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.RingCancelExpert = cancelRingExpert.Checked;
    }
    private void locationStopExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.LocationStopExpert = locationStopExpertCheck.Checked;
    }
    private void callOnRouteNotAutoResetCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.CallOnRoutesNotAutoReset = callOnRouteNotAutoResetCheck.Checked;
    }
    private void pauseWhenInactiveExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.PauseWhenInactiveExpert = pauseWhenInactiveExpertCheck.Checked;
    }
    private void tnvExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.TNVExpert = tnvExpertCheck.Checked;
    }
    private void dispatcherScreenExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.DispatcherScreenExpert = dispatcherScreenExpertCheck.Checked;
    }
    private void dispatcherScreenSwapExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.DispatcherScreenSwapExpert = dispatcherScreenSwapExpertCheck.Checked;
    }
    private void RouteSetXingCloseExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        Settings.Default.RouteSetXingCloseExpert = RouteSetXingCloseExpertCheck.Checked;
    }
    /// <summary>
    /// Besides saving BloomExpert, turning bloom off greys out every bloom sub-option. Their
    /// checked states and the stored BloomLevel are left untouched.
    /// </summary>
    private void bloomExpertCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading) {
        Settings.Default.BloomExpert = bloomExpertCheck.Checked;
        SetBloomEnabled(bloomExpertCheck.Checked);
      }
    }

    /// <summary>
    /// Enables or disables all ten bloom sub-option checkboxes together. It is called from
    /// InitExpert and from the bloom handler so that their state always follows the BloomExpert
    /// checkbox.
    /// </summary>
    void SetBloomEnabled(bool value) {
      bloomTrackCheck.Enabled = value;
      bloomAnnButtonCheck.Enabled = value;
      bloomPlatformButtonCheck.Enabled = value;
      bloomGLockCheck.Enabled = value;
      bloomABSCheck.Enabled = value;
      bloomSignalButtonCheck.Enabled = value;
      bloomStopThruCheck.Enabled = value;
      bloomSwitchOccCheck.Enabled = value;
      bloomResetButtonCheck.Enabled = value;
      bloomSignalLightCheck.Enabled = value;
    }

    /// <summary>
    /// Passes this checkbox and the TrackLayer bit to SetUnset, mirroring the sound-kill handlers.
    /// </summary>
    private void bloomTrackCheck_CheckedChanged(object sender, EventArgs e) {
      if (!loading)
        SetUnset(sender as CheckBox, BloomDrawFlags.TrackLayer);
    }
    #endregion
  }
}
