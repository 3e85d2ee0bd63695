/*
 * Loads the expert-option page of the EditSettings dialog from Settings.Default and writes each
 * later user change back to it. InitExpert fills every check box and both numeric boxes from
 * stored values while the shared loading flag is set, so the CheckedChanged and ValueChanged
 * handlers below return at once instead of writing the same values straight back. It also builds
 * expertOptionInfo, which maps each check box's Name to its tooltip text from the form resources.
 * Most options pair one control with one Boolean setting. The bloom and sound-kill boxes each
 * stand for one flag of an enum and go through SetUnset, and the bloom master box enables or
 * disables its sub-boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common.Extensions;
using Common.Helpers;
using RenviRen.Simulation;
using Signals_Basic.Properties;
using RenviRen.UI.Enhancements;

namespace Signals_Basic.Forms
{
    public partial class EditSettings
    {
        /// <summary>
        /// Can be called again without duplicate-key errors, because the dictionary is recreated
        /// rather than added to. All control values are set before loading is cleared, and the
        /// tooltips are removed only after their text is in expertOptionInfo.
        /// </summary>
        private void InitExpert()
        {
            loading = true;                    //to prevent event firing while updating controls.
            // A fresh dictionary on each call matters because Dictionary.Add throws
            // ArgumentException for a key already present. Keys are control Name values, so every
            // name added below must be distinct.
            expertOptionInfo = new System.Collections.Generic.Dictionary<string, string>();
            expertInfo.Text = "";
            // Reads strings from the form's own resources. ResourceManager.GetString returns null
            // for a missing key, so a control without a ToolTip resource gets a null entry instead
            // of an exception.
            var resources = new ComponentResourceManager(typeof (EditSettings));

            //update values for expert options check boxes....
            catenaryExpertCheck.Checked = Settings.Default.CatenaryExpert;
            // Each option follows the same two steps: set Checked from its stored setting, then
            // record the tooltip under the control's Name. Setting Checked raises CheckedChanged
            // only when the value actually changes, and that handler then returns early because
            // loading is true.
            expertOptionInfo.Add(catenaryExpertCheck.Name, resources.GetString("catenaryExpertCheck.ToolTip"));

            superRouteExpertCheck.Checked = Settings.Default.SuperRouteExpert;
            expertOptionInfo.Add(superRouteExpertCheck.Name, resources.GetString("superRouteExpertCheck.ToolTip"));

            trainWaitingExpertCheck.Checked = Settings.Default.TrainWaitingExpert;
            expertOptionInfo.Add(trainWaitingExpertCheck.Name, resources.GetString("trainWaitingExpertCheck.ToolTip"));


            // The control and setting names differ here (lessTimetableInfoCheck against
            // TimetableInfoExpert). Its handler writes the same key, so renaming one side means
            // updating both.
            lessTimetableInfoCheck.Checked = Settings.Default.TimetableInfoExpert;
            expertOptionInfo.Add(lessTimetableInfoCheck.Name, resources.GetString("lessTimetableInfoCheck.ToolTip"));

            movementOrdersExpertCheck.Checked = Settings.Default.MovementOrdersExpert;
            expertOptionInfo.Add(movementOrdersExpertCheck.Name, resources.GetString("movementOrdersExpertCheck.ToolTip"));

            trainStoppedWhileGettingOrdersCheck.Checked = Settings.Default.TrainMustBeStoppedToGetOrdersExpert;
            expertOptionInfo.Add(trainStoppedWhileGettingOrdersCheck.Name, resources.GetString("trainStoppedWhileGettingOrdersCheck.ToolTip"));

            doNotConfirmPrepOrderDeleteCheck.Checked = Settings.Default.DeletePrepOrdersExpert;
            expertOptionInfo.Add(doNotConfirmPrepOrderDeleteCheck.Name, resources.GetString("doNotConfirmPrepOrderDeleteCheck.ToolTip"));

            coopExpertCheck.Checked = Settings.Default.CoopExpert;
            expertOptionInfo.Add(coopExpertCheck.Name, resources.GetString("coopExpertCheck.ToolTip"));

            routeToStackExpertCheck.Checked = Settings.Default.RouteToStackExpert;
            expertOptionInfo.Add(routeToStackExpertCheck.Name, resources.GetString("routeToStackExpertCheck.ToolTip"));

            CommunicationCompleteExpertCheck.Checked = Settings.Default.CommunicationCompleteExpert;
            expertOptionInfo.Add(CommunicationCompleteExpertCheck.Name, resources.GetString("CommunicationCompleteExpertCheck.ToolTip"));

            staffConfirmExpert.Checked = Settings.Default.StaffConfirmExpert;
            expertOptionInfo.Add(staffConfirmExpert.Name, resources.GetString("staffConfirmExpert.ToolTip"));

            stabledTrainsExpert.Checked = Settings.Default.StabledTrainsExpert;
            expertOptionInfo.Add(stabledTrainsExpert.Name, resources.GetString("stabledTrainsExpert.ToolTip"));

            preSpawningExpert.Checked = Settings.Default.PreSpawningExpert;
            expertOptionInfo.Add(preSpawningExpert.Name, resources.GetString("preSpawningExpert.ToolTip"));

            offerMovingExpertCheck.Checked = Settings.Default.OfferMovingExpert;
            expertOptionInfo.Add(offerMovingExpertCheck.Name, resources.GetString("offerMovingExpertCheck.ToolTip"));

            turnaroundIgnoreExpertCheck.Checked = Settings.Default.TurnaroundIgnoreExpert;
            expertOptionInfo.Add(turnaroundIgnoreExpertCheck.Name, resources.GetString("turnaroundIgnoreExpertCheck.ToolTip"));

            communicationsAutoHideExpertCheck.Checked = Settings.Default.CommunicationAutoHideExpert;
            expertOptionInfo.Add(communicationsAutoHideExpertCheck.Name, resources.GetString("communicationsAutoHideExpertCheck.ToolTip"));

            conversationAutoHideExpertCheck.Checked = Settings.Default.ConversationAutoHideExpert;
            expertOptionInfo.Add(conversationAutoHideExpertCheck.Name, resources.GetString("conversationAutoHideExpertCheck.ToolTip"));

            wrongLineOfferExpertCheck.Checked = Settings.Default.WrongLineOfferExpert;
            expertOptionInfo.Add(wrongLineOfferExpertCheck.Name, resources.GetString("wrongLineOfferExpertCheck.ToolTip"));

            trainLocationExpertCheck.Checked = Settings.Default.TrainLocationExpert;
            expertOptionInfo.Add(trainLocationExpertCheck.Name, resources.GetString("trainLocationExpertCheck.ToolTip"));


            routeSetAudibleExpert.Checked = Settings.Default.RouteSetAudibleExpert;
            expertOptionInfo.Add(routeSetAudibleExpert.Name, resources.GetString("routeSetAudibleExpert.ToolTip"));

            // Loaded from its own setting, independent of routeSetAudibleExpert. The rule that
            // disables this box when routeSetAudibleExpert is off lives in
            // routeSetAudibleExpert_CheckedChanged, which returns early while loading, so that
            // rule does not run during this load.
            routeSetAudibleSemiExpertCheck.Checked = Settings.Default.RouteSetAudibleSemiExpert;
            expertOptionInfo.Add(routeSetAudibleSemiExpertCheck.Name, resources.GetString("routeSetAudibleSemiExpertCheck.ToolTip"));

            neighbourNotifyDelayExpertCheck.Checked = Settings.Default.NeighbourNotifyDelayExpert;
            expertOptionInfo.Add(neighbourNotifyDelayExpertCheck.Name, resources.GetString("neighbourNotifyDelayExpertCheck.ToolTip"));

            ringOnceExpertCheck.Checked = Settings.Default.RingOnceExpert;
            expertOptionInfo.Add(ringOnceExpertCheck.Name, resources.GetString("ringOnceExpertCheck.ToolTip"));

            cancelRingExpert.Checked = Settings.Default.RingCancelExpert;
            expertOptionInfo.Add(cancelRingExpert.Name, resources.GetString("cancelRingExpert.ToolTip"));

            locationStopExpertCheck.Checked = Settings.Default.LocationStopExpert;
            expertOptionInfo.Add(locationStopExpertCheck.Name, resources.GetString("locationStopExpertCheck.ToolTip"));

            callOnRouteNotAutoResetCheck.Checked = Settings.Default.CallOnRoutesNotAutoReset;
            expertOptionInfo.Add(callOnRouteNotAutoResetCheck.Name, resources.GetString("callOnRouteNotAutoResetCheck.ToolTip"));

            pauseWhenInactiveExpertCheck.Checked = Settings.Default.PauseWhenInactiveExpert;
            expertOptionInfo.Add(pauseWhenInactiveExpertCheck.Name, resources.GetString("pauseWhenInactiveExpertCheck.ToolTip"));

            tnvExpertCheck.Checked = Settings.Default.TNVExpert;
            expertOptionInfo.Add(tnvExpertCheck.Name, resources.GetString("tnvExpertCheck.ToolTip"));

            dispatcherScreenExpertCheck.Checked = Settings.Default.DispatcherScreenExpert;
            expertOptionInfo.Add(dispatcherScreenExpertCheck.Name, resources.GetString("dispatcherScreenExpertCheck.ToolTip"));

            dispatcherScreenSwapExpertCheck.Checked = Settings.Default.DispatcherScreenSwapExpert;
            expertOptionInfo.Add(dispatcherScreenSwapExpertCheck.Name, resources.GetString("dispatcherScreenSwapExpertCheck.ToolTip"));

            tnvAutoSwitchExpertCheck.Checked = Settings.Default.TNVAutoSwitchExpert;
            expertOptionInfo.Add(tnvAutoSwitchExpertCheck.Name, resources.GetString("tnvAutoSwitchExpertCheck.ToolTip"));

            conversationColourExpertCheck.Checked = Settings.Default.ConversationColorExpert;
            expertOptionInfo.Add(conversationColourExpertCheck.Name, resources.GetString("conversationColourExpertCheck.ToolTip"));

            RouteSetXingCloseExpertCheck.Checked = Settings.Default.RouteSetXingCloseExpert;
            expertOptionInfo.Add(RouteSetXingCloseExpertCheck.Name, resources.GetString("RouteSetXingCloseExpertCheck.ToolTip"));

            routeAid.Checked = Settings.Default.RouteAid;
            expertOptionInfo.Add(routeAid.Name, resources.GetString("routeAid.ToolTip"));

            // rrCrossingAlarmExpert is stored as CrossingUnsafeExpert, and its handler writes that
            // same key.
            rrCrossingAlarmExpert.Checked = Settings.Default.CrossingUnsafeExpert;
            expertOptionInfo.Add(rrCrossingAlarmExpert.Name, resources.GetString("rrCrossingAlarmExpert.ToolTip"));

            rrCrossingCrashExpert.Checked = Settings.Default.CrossingCrashExpert;
            expertOptionInfo.Add(rrCrossingCrashExpert.Name, resources.GetString("rrCrossingCrashExpert.ToolTip"));

            ctaExpertCheck.Checked = Settings.Default.CTAExpert;
            expertOptionInfo.Add(ctaExpertCheck.Name, resources.GetString("ctaExpertCheck.ToolTip"));

            ctaSoundExpert.Checked = Settings.Default.PlatformAnnounceSoundExpert;
            expertOptionInfo.Add(ctaSoundExpert.Name, resources.GetString("ctaSoundExpert.ToolTip"));

            platformAnnounceMirrorExpert.Checked = Settings.Default.PlatformAnnounceMirrorExpert;
            expertOptionInfo.Add(platformAnnounceMirrorExpert.Name, resources.GetString("platformAnnounceMirrorExpert.ToolTip"));

            useClassicWOExpert.Checked = Settings.Default.UseClassicCrossingWO;
            expertOptionInfo.Add(useClassicWOExpert.Name, resources.GetString("useClassicWOExpert.ToolTip"));

            bloomExpertCheck.Checked = Settings.Default.BloomExpert;
            expertOptionInfo.Add(bloomExpertCheck.Name, resources.GetString("bloomExpertCheck.ToolTip"));
            // Called directly because bloomExpertCheck_CheckedChanged returns early while loading.
            // Without this call the ten bloom sub-boxes would keep their designer Enabled state,
            // whatever BloomExpert holds.
            SetBloomEnabled(bloomExpertCheck.Checked);

            yardMasterExpertCheck.Checked = Settings.Default.MovementOrderYardMasterExpert;
            expertOptionInfo.Add(yardMasterExpertCheck.Name, resources.GetString("yardMasterExpertCheck.ToolTip"));
            ctaWindowEnabledCheck.Checked = Settings.Default.CTAWindowEnabled;
            expertOptionInfo.Add(ctaWindowEnabledCheck.Name, resources.GetString("ctaWindowEnabledCheck.ToolTip"));

            showBriefingExpert.Checked = Settings.Default.ShowBriefingExpert;
            expertOptionInfo.Add(showBriefingExpert.Name, resources.GetString("showBriefingExpert.ToolTip"));

            // BloomLevel is stored as an integer and cast to the BloomDrawFlags enum. Each sub-box
            // then takes the Isset result for one flag, so a value combining several flags checks
            // several boxes at once.
            var bloomLevel = (BloomDrawFlags)Settings.Default.BloomLevel;
            bloomTrackCheck.Checked = bloomLevel.Isset(BloomDrawFlags.Track);
            // bloomPlatformButtonCheck reads BlueLight, the light of the platform stop buttons.
            // Each handler passes the same flag, so load and save agree. Change both places together.
            bloomAnnButtonCheck.Checked = bloomLevel.Isset(BloomDrawFlags.AnnButton);
            bloomPlatformButtonCheck.Checked = bloomLevel.Isset(BloomDrawFlags.BlueLight);
            bloomGLockCheck.Checked = bloomLevel.Isset(BloomDrawFlags.GLock);
            bloomABSCheck.Checked = bloomLevel.Isset(BloomDrawFlags.Section);
            bloomSignalButtonCheck.Checked = bloomLevel.Isset(BloomDrawFlags.Signal);
            bloomStopThruCheck.Checked = bloomLevel.Isset(BloomDrawFlags.StopThru);
            bloomSwitchOccCheck.Checked = bloomLevel.Isset(BloomDrawFlags.Switch);
            bloomResetButtonCheck.Checked = bloomLevel.Isset(BloomDrawFlags.SwitchReset);
            bloomSignalLightCheck.Checked = bloomLevel.Isset(BloomDrawFlags.VCVLSignal);


            // Same scheme for sounds: SoundKillExpert is an integer cast to Sim.SoundOptionFlags,
            // with one box per flag. The five sound-kill handlers below pass the matching flag to
            // SetUnset, so a box's flag here and in its handler must stay the same.
            var soundKill = (Sim.SoundOptionFlags)Settings.Default.SoundKillExpert;
            soundKillAnnounce.Checked = soundKill.Isset(Sim.SoundOptionFlags.SOUND_KILL_ANNOUNCE);
            soundKillVCVL.Checked = soundKill.Isset(Sim.SoundOptionFlags.SOUND_KILL_VCVL);
            soundKillRRCrossingBuzzer.Checked = soundKill.Isset(Sim.SoundOptionFlags.SOUND_KILL_RR_CROSSING_BUZZER);
            soundKillTelerail.Checked = soundKill.Isset(Sim.SoundOptionFlags.SOUND_KILL_TELERAIL);
            soundKillCPZ.Checked = soundKill.Isset(Sim.SoundOptionFlags.SOUND_KILL_CPZ);
          
            // NumericUpDown.Value throws ArgumentOutOfRangeException for a value outside Minimum
            // to Maximum. For that reason the stored integer is converted to decimal and passed
            // through MathHelper.Clip with the control's own bounds before it is assigned.
            minCheatWindowTrains.Value = MathHelper.Clip((decimal)Settings.Default.MinCheatWindowTrainsExpert, minCheatWindowTrains.Minimum, minCheatWindowTrains.Maximum);
            buttonTimeDelayUpDown.Value = MathHelper.Clip((decimal)Settings.Default.ButtonClickTime, buttonTimeDelayUpDown.Minimum, buttonTimeDelayUpDown.Maximum);
            // Cleared only after every control is set. From here on, any change raises a handler
            // that writes straight to Settings.Default.
            loading = false;

            // Removes every tooltip from expertToolTip after its text has been copied into
            // expertOptionInfo, so hovering these controls no longer shows them through this
            // ToolTip.
            expertToolTip.RemoveAll();

            expertScrollPanel.BorderColor = SystemColors.ControlDark;
            expertScrollPanel.BorderWidth = 1;
        }

        /// <summary>
        /// Only the if line is the guard. The indented assignment below is a separate statement
        /// that runs whenever loading is false, as in the next three handlers.
        /// </summary>
        private void showBriefingExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
                Settings.Default.ShowBriefingExpert = showBriefingExpert.Checked;
        }


        /// <summary>
        /// Stored as UseClassicCrossingWO, the key InitExpert reads for this box.
        /// </summary>
        private void useClassicWOExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
                Settings.Default.UseClassicCrossingWO = useClassicWOExpert.Checked;
        }

        private void platformAnnounceMirrorExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
                Settings.Default.PlatformAnnounceMirrorExpert = platformAnnounceMirrorExpert.Checked;
        }

        /// <summary>
        /// ctaSoundExpert stores PlatformAnnounceSoundExpert; InitExpert reads the same key, so
        /// both must change together.
        /// </summary>
        private void ctaSoundExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
                Settings.Default.PlatformAnnounceSoundExpert = ctaSoundExpert.Checked;
        }

 

        private void ctaExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CTAExpert = ctaExpertCheck.Checked;
        }

        private void rrCrossingAlarmExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CrossingUnsafeExpert = rrCrossingAlarmExpert.Checked;
        }


        private void rrCrossingCrashExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CrossingCrashExpert = rrCrossingCrashExpert.Checked;
        }

        /// <summary>
        /// The box arrives as sender and is cast with as, so a sender that is not a CheckBox would
        /// reach SetUnset as null. Each sound-kill handler is tied to one Sim.SoundOptionFlags
        /// value, the same one InitExpert tests for that box.
        /// </summary>
        private void soundKillAnnounce_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;

            SetUnset(sender as CheckBox, Sim.SoundOptionFlags.SOUND_KILL_ANNOUNCE);

        }

        private void soundKillVCVL_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, Sim.SoundOptionFlags.SOUND_KILL_VCVL);
        }

        private void soundKillRRCrossingBuzzer_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, Sim.SoundOptionFlags.SOUND_KILL_RR_CROSSING_BUZZER);
        }

        private void soundKillTelerail_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, Sim.SoundOptionFlags.SOUND_KILL_TELERAIL);
        }

        private void soundKillCPZ_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, Sim.SoundOptionFlags.SOUND_KILL_CPZ);
        }

        private void routeAid_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.RouteAid = routeAid.Checked;
        }




        private void tnvAutoSwitchExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.TNVAutoSwitchExpert = tnvAutoSwitchExpertCheck.Checked;
        }

        /// <summary>
        /// The control name spells Colour and the setting spells Color. Both InitExpert and this
        /// handler use ConversationColorExpert.
        /// </summary>
        private void conversationColourExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.ConversationColorExpert = conversationColourExpertCheck.Checked;
        }

        private void catenaryExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CatenaryExpert = catenaryExpertCheck.Checked;
        }

        private void superRouteExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.SuperRouteExpert = superRouteExpertCheck.Checked;
        }

        private void trainWaitingExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.TrainWaitingExpert = trainWaitingExpertCheck.Checked;
        }

        private void lessTimetableInfoCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.TimetableInfoExpert = lessTimetableInfoCheck.Checked;
        }

        /// <summary>
        /// Casting the decimal Value to int drops any fraction toward zero; for example, 3.9 would
        /// become 3 if the control allowed decimals. Value always lies within the control's bounds
        /// here, because NumericUpDown enforces them.
        /// </summary>
        private void minCheatWindowTrains_ValueChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.MinCheatWindowTrainsExpert = (int)minCheatWindowTrains.Value;
        }

        #region numericUpDowns

        /// <summary>
        /// Same conversion as minCheatWindowTrains: the decimal is truncated to int before it is
        /// stored in ButtonClickTime.
        /// </summary>
        private void buttonTimeDelayUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.ButtonClickTime = (int)buttonTimeDelayUpDown.Value;
        }

        private void movementOrdersExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.MovementOrdersExpert = movementOrdersExpertCheck.Checked;
        }

        private void trainStoppedWhileGettingOrdersCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.TrainMustBeStoppedToGetOrdersExpert = trainStoppedWhileGettingOrdersCheck.Checked;
        }

        private void doNotConfirmPrepOrderDeleteCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.DeletePrepOrdersExpert = doNotConfirmPrepOrderDeleteCheck.Checked;
        }

        private void coopExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CoopExpert = coopExpertCheck.Checked;
        }

        private void routeToStackExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.RouteToStackExpert = routeToStackExpertCheck.Checked;
        }

        private void CommunicationCompleteExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CommunicationCompleteExpert = CommunicationCompleteExpertCheck.Checked;
        }

        private void staffConfirmExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.StaffConfirmExpert = staffConfirmExpert.Checked;
        }

        private void stabledTrainsExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.StabledTrainsExpert = stabledTrainsExpert.Checked;
        }

        private void preSpawningExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.PreSpawningExpert = preSpawningExpert.Checked;
        }

        private void offerMovingExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.OfferMovingExpert = offerMovingExpertCheck.Checked;

        }

        private void turnaroundIgnoreExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.TurnaroundIgnoreExpert = turnaroundIgnoreExpertCheck.Checked;
        }

        private void communicationsAutoHideExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CommunicationAutoHideExpert = communicationsAutoHideExpertCheck.Checked;
        }

        private void conversationAutoHideExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.ConversationAutoHideExpert = conversationAutoHideExpertCheck.Checked;
        }

        private void wrongLineOfferExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.WrongLineOfferExpert = wrongLineOfferExpertCheck.Checked;
        }

        private void trainLocationExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.TrainLocationExpert = trainLocationExpertCheck.Checked;
        }

        /// <summary>
        /// Writes its own setting first, then keeps the semi option dependent on it: unchecking
        /// clears and disables routeSetAudibleSemiExpertCheck. Clearing Checked before disabling
        /// raises that box's CheckedChanged while loading is false, so RouteSetAudibleSemiExpert is
        /// written false too. For example, with both boxes on, unchecking this one leaves both
        /// settings false.
        /// </summary>
        private void routeSetAudibleExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.RouteSetAudibleExpert = routeSetAudibleExpert.Checked;
            if (!routeSetAudibleExpert.Checked)
            {
                routeSetAudibleSemiExpertCheck.Checked = false;
                routeSetAudibleSemiExpertCheck.Enabled = false;
            }
            else
            {
                // Re-checking only re-enables the semi box. Its earlier state is not restored, so
                // it stays unchecked until the user ticks it again.
                routeSetAudibleSemiExpertCheck.Enabled = true;
            }
        }

        private void routeSetAudibleSemiExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.RouteSetAudibleSemiExpert = routeSetAudibleSemiExpertCheck.Checked;
        }

        private void neighbourNotifyDelayExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.NeighbourNotifyDelayExpert = neighbourNotifyDelayExpertCheck.Checked;
        }

        private void ringOnceExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.RingOnceExpert = ringOnceExpertCheck.Checked;
        }

        /// <summary>
        /// cancelRingExpert is stored as RingCancelExpert, the same key InitExpert loads.
        /// </summary>
        private void cancelRingExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.RingCancelExpert = cancelRingExpert.Checked;
        }

        private void locationStopExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.LocationStopExpert = locationStopExpertCheck.Checked;
        }

        private void callOnRouteNotAutoResetCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CallOnRoutesNotAutoReset = callOnRouteNotAutoResetCheck.Checked;
        }

        private void pauseWhenInactiveExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.PauseWhenInactiveExpert = pauseWhenInactiveExpertCheck.Checked;
        }

        private void tnvExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.TNVExpert = tnvExpertCheck.Checked;
        }

        private void dispatcherScreenExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.DispatcherScreenExpert = dispatcherScreenExpertCheck.Checked;
        }

        private void dispatcherScreenSwapExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.DispatcherScreenSwapExpert = dispatcherScreenSwapExpertCheck.Checked;
        }


        private void RouteSetXingCloseExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.RouteSetXingCloseExpert = RouteSetXingCloseExpertCheck.Checked;
        }


        #endregion

        /// <summary>
        /// Writes BloomExpert and toggles the sub-boxes' Enabled state. This handler leaves their
        /// Checked values and BloomLevel untouched, so turning bloom off keeps the chosen flags
        /// ready for when it is turned back on.
        /// </summary>
        private void bloomExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;

            Settings.Default.BloomExpert = bloomExpertCheck.Checked;
            SetBloomEnabled(bloomExpertCheck.Checked);
        }

        /// <summary>
        /// Sets all ten bloom sub-boxes at once, both at load and on user change. A new sub-box
        /// therefore needs a line here, as well as in InitExpert and its own handler.
        /// </summary>
        private void SetBloomEnabled(bool value)
        {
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
        /// Each bloom handler passes its box and one BloomDrawFlags value to SetUnset, using the
        /// flag from the matching Isset line in InitExpert.
        /// </summary>
        private void bloomTrackCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.Track);
        }

        private void bloomSignalButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
             if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.Signal);
        }

        private void bloomStopThruCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.StopThru);

        }

        private void bloomAnnButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
           if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.AnnButton);
        }

        private void bloomPlatformButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
           if (loading) return;
            // The platform stop buttons' light, paired the same way as in InitExpert.
            SetUnset(sender as CheckBox, BloomDrawFlags.BlueLight);

        }



        /// <summary>
        /// bloomResetButtonCheck is paired with SwitchReset both here and in InitExpert.
        /// </summary>
        private void bloomResetButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
 
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.SwitchReset);
        }

        /// <summary>
        /// bloomSwitchOccCheck is paired with the Switch flag, the same flag InitExpert tests for
        /// this box.
        /// </summary>
        private void bloomSwitchOccCheck_CheckedChanged(object sender, EventArgs e)
        {

            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.Switch);

        }
    }
}
