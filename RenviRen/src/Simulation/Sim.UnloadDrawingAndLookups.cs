/*
 * Tears down a loaded simulation, draws cached bitmaps onto the panel canvas, and looks up
 * simulation objects by number, name or tile. Unload removes this Sim's handlers from
 * infrastructure events, unloads and disposes subsystems, forms and cursors, clears collections
 * and static references, and reports progress through UpdateLoadValue. The drawing methods all
 * lock on the panel object, get a bitmap from Cached (backed by imgCache and rmSystem) and copy it
 * onto panel.canvas. When the BLOOMEXPERT setting is on, they also mirror the drawn area to
 * haloBox, and they skip invalidation while LockPanel is in effect. Several lookups store their
 * first hit in a dictionary that Unload clears, and the tile lookups combine TileDisplayGrid
 * contents with OverriddenBoxObjects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Common.Helpers;
using RenviRen.Comm;
using RenviRen.GamePlay;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.GamePlay.Coworkers;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Bridges;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Plugins;
using RenviRen.Prespawning;
using RenviRen.UI;
using RenviRen.UI.Buttons;
using RenviRen.UI.TileDrawing;
using RenviRen.Vehicles;

namespace RenviRen.Simulation {
    #region Simulation Class
    public partial class Sim {
        /// <summary>
        /// Runs the teardown in a fixed order: first it removes event handlers, then it unloads
        /// subsystems, then it clears collections and nulls references, and last it deletes the
        /// files listed in toDelete. UpdateLoadValue is called 25 times with the post-incremented
        /// loadStep, so the reported fraction runs from 0/25 up to 24/25.
        /// </summary>
        public void Unload() {
            // Both counters are doubles, so loadStep++ / loadCount is a floating-point division;
            // for example, the third report is 2/25 = 0.08 rather than integer 0.
            double loadStep = 0, loadCount = 25;

            #region Events
            //messy switch connections
            if (switchThrowChain != null) {
                // The chain and the emergency are null-checked because either may be absent. The
                // handler removals that follow have no such check and need commSystem, works and
                // coworkerReminders to exist.
                switchThrowChain.Disconnect();
            }

            //events
            if (currentEmergency != null) {
                currentEmergency.Disconnect();
            }

            //call
            commSystem.onCallAnswered -= commSystem_onCallAnswered;

            //engineering works
            works.engineeringWorksUpdated -= works_engineeringWorksUpdated;

            //coworker reminders
            coworkerReminders.onReminderAvailable -= coworkerReminders_onReminderAvailable;

            //free shunt
            foreach (FreeShuntingRegion region in FreeShuntRegions) {
                region.Disconnect();
            }

            foreach (GLock glock in GLocks) {
                glock.Disconnect();
            }

            //shared lights
            if (SharedLights != null) {
                // SharedLights is null-checked, whereas FreeShuntRegions, GLocks and
                // PlatformStopButtons are enumerated directly and must be non-null.
                foreach (SharedLight sharedLight in SharedLights) {
                    sharedLight.Disconnect();
                }
            }

            //reset light bulb groups
            Group.Disconnect();

            //platform stop buttons
            foreach (PlatformStopButton psb in PlatformStopButtons) {
                psb.buttonChange -= platformbuttonChange;
            }

            //panel announcement
            foreach (KeyValuePair<string, PlatformAnnounceSystem> kvp in AnnouncementConsoles) {
                // The scroll-tick handler is removed before the console is unloaded, so this Sim's
                // handler is already detached while the console tears itself down.
                kvp.Value.scrollNumberTick -= scrollNumberTick;
                kvp.Value.Unload();
            }
            #endregion

            if (groupButtonController != null) {
                groupButtonController.Unload();
            }

            if (TileDisplayGrid != null) {
                //unload the entire rendering logic
                TileDisplayGrid.Unload();
            }

            if (tilePanel != null) {
                //dispose the palette
                tilePanel.MagnetBin.Unload();
            }

            // Each stack list is emptied before the dictionary itself is cleared at the next
            // progress step and again near the end of Unload.
            foreach (KeyValuePair<string, List<StackHelper>> kvp in stackHelpers) {
                kvp.Value.Clear();
            }
            foreach (RRCrossing rRCrossing in crossings) {
                rRCrossing.Unload();
            }
            // The four cursors are disposed only if they were created. PlatformAnnouncer, just
            // below, is disposed without a check.
            if (dangerLabelCursor != null) {
                dangerLabelCursor.Dispose();
            }
            if (dangerLabelCancelCursor != null) {
                dangerLabelCancelCursor.Dispose();
            }
            if (dangerHookCursor != null) {
                dangerHookCursor.Dispose();
            }
            if (dangerHookCancelCursor != null) {
                dangerHookCancelCursor.Dispose();
            }
            PlatformAnnouncer.Dispose();
            // This first report uses loadStep 0, so the bar starts at 0 and the increment takes
            // effect on the next call.
            UpdateLoadValue(loadStep++ / loadCount);


            stackHelpers.Clear();

            UpdateLoadValue(loadStep++ / loadCount);
            Log.Unload();
            UpdateLoadValue(loadStep++ / loadCount);
            works.Unload();
            UpdateLoadValue(loadStep++ / loadCount);
            greasing.Unload();
            UpdateLoadValue(loadStep++ / loadCount);
            // pathTemplates may be null. The same check protects its Clear further down.
            if (pathTemplates != null) {
                foreach (Prespawning.Path path in pathTemplates) {
                    path.Unload();
                }
            }

            UpdateLoadValue(loadStep++ / loadCount);
            schedule.Unload();

            UpdateLoadValue(loadStep++ / loadCount);

            // hglCommForm is unloaded here and again before its Dispose in the try block near the
            // end. hglLocationForm is disposed only in that later block.
            commSystem.Unload();
            hglCommForm.Unload();
            hglLocationForm.Unload();


            UpdateLoadValue(loadStep++ / loadCount);

            foreach (AnnounceButton button in announcebuttons) {
                button.Unload();
            }

            foreach (RRCrossingBox rrCrossingBox in crossingBoxes) {
                rrCrossingBox.stateChange -= box_stateChange;
            }

            UpdateLoadValue(loadStep++ / loadCount);
            //sim tools!
            foreach (Switch thisSwitch in switches) {
                thisSwitch.lockchange -= sw_lockchange;
                thisSwitch.stateChange -= switch_stateChange;
                thisSwitch.stateChangeRealLife -= switch_stateChangeRealLife;

            }
            UpdateLoadValue(loadStep++ / loadCount);
            //remove all the bloody events
            foreach (Track track in tracks) {
                track.onOccupationChange -= track_onOccupationChange;
                track.OnDeoccupy -= track_OnDeoccupy;
                track.OnOccupy -= track_OnOccupy;
                track.Unload();
            }
            UpdateLoadValue(loadStep++ / loadCount);
            
            // All fourteen signal events are detached. Signals are not unloaded individually; the
            // list is simply cleared afterwards.
            foreach (Signal signal in signals) {
                signal.OnPress -= signal_OnPress;
                signal.OnPull -= signal_OnPull;
                signal.OnTurnDown -= signal_OnTurnDown;
                signal.OnTurnUp -= signal_OnTurnUp;
                signal.OnTurnNormal -= signal_OnTurnNormal;
                signal.OnProceed -= signal_OnProceed;
                signal.OnTurnDownProceed -= signal_OnTurnDownProceed;
                signal.OnTurnUpProceed -= signal_OnTurnUpProceed;
                signal.OnNormal -= signal_OnNormal;
                signal.OnTurnDownNormal -= signal_OnTurnDownNormal;
                signal.OnTurnUpNormal -= signal_OnTurnUpNormal;
                signal.OnActivated -= signal_OnActivated;
                signal.onWarningChange -= signal_onWarningChange;
                signal.onDeserializeSignal -= signal_onDeserializeSignal;
            }
            UpdateLoadValue(loadStep++ / loadCount);
            foreach (Section section in sections) {
                section.onSectionDirectionLeftChange -= section_onSectionDirectionLeftChange;
                section.onSectionDirectionRightChange -= section_onSectionDirectionRightChange;
                section.onSectionOccupy -= section_onSectionOccupy;
                section.onSectionEndTracksOccChange -= section_onSectionEndTracksOccChange;
                section.onSectionDeoccupy -= section_onSectionDeoccupy;
                section.onMasterSound -= section_onMasterSound;
                section.Unload();
            }
            UpdateLoadValue(loadStep++ / loadCount);
            foreach (SpawnStack spawnStack in spawnStacks) {
                spawnStack.Unload();
            }

            foreach (VCVLSwitchKey sk in vcvlSwitchKeys) {
                sk.vcvlSwitchKeyNeutral -= sk_vcvlSwitchKeyNeutral;
                sk.vcvlSwitchKeyNormal -= sk_vcvlSwitchKeyNormal;
                sk.vcvlSwitchKeyReverse -= sk_vcvlSwitchKeyReverse;
            }

            foreach (VCVLSignalSelector ss in vcvlSignalSelectors) {
                ss.vcvlSignalSelectorToLeft -= ss_vcvlSignalSelectorToLeft;
                ss.vcvlSignalSelectorToNeutral -= ss_vcvlSignalSelectorToNeutral;
                ss.vcvlSignalSelectorToRight -= ss_vcvlSignalSelectorToRight;
            }

            UpdateLoadValue(loadStep++ / loadCount);
            
            // These lists are cleared here and again further down. Calling Clear on an already
            // empty list does nothing, so the repeat has no effect.
            tracks.Clear();
            signals.Clear();
            sections.Clear();
            announcebuttons.Clear();
            coopButtons.Clear();
            consistList.Unload();
            UpdateLoadValue(loadStep++ / loadCount);
            
            //unload bridges
            foreach (BridgeGroup bg in Bridges) {
                bg.Unload();
            }

            //reset static references
            EngineeringWorkItem.simulation = null;
            RenviRen.Infrastructure.Switch.simulation = null;
            RenviRen.Infrastructure.Switch.simTimer = null;
            RenviRen.Infrastructure.Switch.rm = null;
            RenviRen.Infrastructure.Switch.soundTree = null;
            RenviRen.Infrastructure.Track.simTimer = null;
            RenviRen.Infrastructure.Track.rm = null;
            RenviRen.Infrastructure.Track.soundTree = null;
            CommConversation.commSystem = null;

            Blooms.Dispose();
            switchIndex.Clear();
            if (logicalGroups != null) {
                logicalGroups.Clear();
            }
            catenarySystem = null;
            catenaryGroups.Clear();
            activeSignals.Clear();
            activeRoutes.Clear();
            consistTemplates.Clear();
            endButtonByNumber.Clear();
            endbuttons.Clear();
            flankList = null;
            greasing = null;
            hitpoints = null;
            hoverText = null;
            loc = null;
            MovementOrders.Clear();
            movementOrderTemplates.Clear();
            if (pathTemplates != null) {
                pathTemplates.Clear();
            }
            if (permissiveTrackData != null) {
                permissiveTrackData.Clear();
            }
            if (platforms != null) {
                platforms.Clear();
            }
            randomProvider = null;
            // Resources are released through the managers before both the instance fields and the
            // static fields are set to null. After this point no member can reach rmPanel or
            // rmSystem.
            rmPanel.ReleaseAllResources();
            rmPanel_static = null;
            rmSystem.ReleaseAllResources();
            rmSystem_static = null;
            if (routeModeGroups != null) {
                routeModeGroups.Clear();
                routeModeGroups = null;
            }

            rmPanel = null;
            rmSystem = null;
            if (rollingStockLists != null) {
                rollingStockLists.Clear();
            }
            routeList = null;
            salary = null;
            SavePath = null;
            scenario = null;
            schedule = null;
            sections.Clear();
            signalByName.Clear();
            signalByNumber.Clear();
            signals.Clear();
            if (softOrders != null) {
                softOrders.Clear();
            }
            if (spawnStacks != null) {
                spawnStacks.Clear();
            }
            spawnTrackForCallingOut = null;
            stackHelpers.Clear();
            staffNames.Clear();
            StationTracks.Clear();
            switchByNumber.Clear();
            switches.Clear();
            switchKeyLightTree = null;
            switchKeyTree = null;
            switchOOCIrregularities.Clear();
            thisBox = null;
            trackHashed.Clear();
            trackIrregularities.Clear();
            tracks.Clear();
            // transForm and timePanel are closed and disposed here. The later try block calls
            // transForm.Unload and Dispose again and ignores any exception.
            transForm.Close();
            timePanel.Close();
            transForm.Dispose();
            timePanel.Dispose();
            vehicleTemplates.Clear();
            visibilityGroups.Clear();
            switchTree = null;
            startButtonTree = null;
            endButtonTree = null;
            switchKeyTree = null;
            trackTree = null;
            announceTree = null;
            sendButtonTree = null;
            switchKeyLightTree = null;
            soundTree = null;
            sectionLightTree = null;
            dangerLabelTree = null;
            miscTree = null;
            coopButtonTree = null;
            groupButtonController = null;
            TileDisplayGrid = null;
            if (groupButtonForm != null) {
                // Dispose runs before the field is nulled. If Dispose throws, the empty catch
                // swallows the error and the field keeps its reference.
                try { groupButtonForm.Dispose(); groupButtonForm = null; } catch { }
            }
            if (zpn801Form != null) {
                try { zpn801Form.Dispose(); zpn801Form = null; } catch { }
            }
            network = null;

            if (tilePanel != null) {
                // The tile control is unloaded and detached from its grid before the panel that
                // hosts it is disposed. TileDisplayGrid itself was already nulled a few lines
                // above.
                tilePanel.tileControl.Unload();
                tilePanel.tileControl.Grid = null;
                tilePanel.Dispose();
                tilePanel = null;
            }

            // Both timers are halted before their tick handlers are removed below, so no tick
            // reaches the handlers during their removal.
            timer.Pause();

            this.hiResTimer.Stop();

            UpdateLoadValue(loadStep++ / loadCount);

            foreach (SignalDimmer sd in SignalDimmers) {
                sd.onDimmerChange -= dimmer_onDimmerChange;
            }
            foreach (SwitchHeater sh in SwitchHeaters) {
                sh.onHeaterChange -= heater_onHeaterChange;
            }
            timer.OnTick -= timer_OnTick;
            timer.onNewDay -= timer_onNewDay;
            timer.onNewMinute -= timer_onNewMinute;
            timer.onTimeChange -= timer_onTimeChange;

            hiResTimer.Tick -= hiResTimer_Tick;

            soundManager.Dispose();

            if (this.panelBackground != null)
                this.panelBackground.Dispose();

            UpdateLoadValue(loadStep++ / loadCount);
            // Each cached bitmap is disposed in its own try, so one failure does not stop the
            // rest. imgCache itself is not cleared here.
            foreach (Bitmap cachedImage in imgCache.Values) {
                try { cachedImage.Dispose(); } catch { }
            }

            // The panel is disposed after every earlier step that draws or invalidates through it.
            // Exceptions from Dispose are ignored.
            try { if (panel != null) panel.Dispose(); }
            catch (Exception) { }

            try {
                if (hglCommForm != null) {
                    hglCommForm.Unload();
                    hglCommForm.Dispose();
                    hglCommForm = null;
                }
            }
            catch { }

            //do last
            UpdateLoadValue(loadStep++ / loadCount);
            // Together with the call just before, these six calls report 17/25 through 22/25 back
            // to back with no work between them.
            UpdateLoadValue(loadStep++ / loadCount);
            UpdateLoadValue(loadStep++ / loadCount);
            UpdateLoadValue(loadStep++ / loadCount);
            UpdateLoadValue(loadStep++ / loadCount);
            UpdateLoadValue(loadStep++ / loadCount);
            try {
                transForm.Unload();
                transForm.Dispose();
            }
            catch (Exception) { }
            try {
                hglLocationForm.Dispose();
            }
            catch (Exception) { }

            timePanel.Unload();

            UpdateLoadValue(loadStep++ / loadCount);

            // The debug console is cleaned up only when debug mode is on.
            if (debug) {
                console.Cleanup();
            }

            // Files in toDelete are removed one at a time. A file that cannot be deleted is
            // skipped silently, and the remaining files are still attempted.
            foreach (string file in toDelete) {
                try {
                    File.Delete(file);
                }
                catch (Exception) {
                }
            }

            // This last report is 24/25, the highest value Unload passes to UpdateLoadValue.
            UpdateLoadValue(loadStep++ / loadCount);
        }
        /// <summary>
        /// Draws only when both coordinates are non-negative. Otherwise it returns Rectangle.Empty
        /// without touching the canvas. Unlike Draw, it does not forward the draw to Multiplayer.
        /// </summary>
        public Rectangle FastDraw(object[] params_, Point location, XMLTree tree) {
            Rectangle drawRect = Rectangle.Empty;

            if (location.X >= 0 && location.Y >= 0) {
                DrawUnsafe(params_, location, tree, out drawRect);

                if (!lockedPanel) {
                    panel.canvas.Invalidate(drawRect);
                    panel.haloBox.Invalidate(drawRect);
                }
            }

            return drawRect;
        }
        /// <summary>
        /// Draws at any location, invalidates canvas and haloBox unless the panel is locked, and
        /// then forwards the draw to Multiplayer with the flag false. DrawWithErase passes true for
        /// the same flag.
        /// </summary>
        public Rectangle Draw(object[] params_, Point location, XMLTree tree) {
            Rectangle drawRect;

            DrawUnsafe(params_, location, tree, out drawRect);

            if (!lockedPanel) {
                panel.canvas.Invalidate(drawRect);
                panel.haloBox.Invalidate(drawRect);
            }
            
            Multiplayer.Draw(params_, location, tree.Name, false);

            return drawRect;
        }
        /// <summary>
        /// Copies the bitmap from Cached onto the canvas without invalidating; the callers do that.
        /// drawRect is the bitmap's size placed at location: a 16x16 bitmap at (32,48) gives
        /// (32,48,16,16). With no bitmap, drawRect is Rectangle.Empty.
        /// </summary>
        public void DrawUnsafe(object[] params_, Point location, XMLTree tree, out Rectangle drawRect) {
            bool isFromCache;

            //this used to be pretty rough ("panel.canvas) changed to ("panel")
            Monitor.Enter(this.panel);
            try {
                isFromCache = false;
                Bitmap drawBitmap = this.Cached(params_, tree, out isFromCache);
                if (drawBitmap != null) {
                    drawRect = new Rectangle(location, drawBitmap.Size);
                    Compositing.Operations.StraightCopy(drawBitmap, new Rectangle(new Point(0, 0), drawBitmap.Size), (Bitmap)panel.canvas.Image, drawRect);
                    // A bitmap loaded outside the cache belongs to this call and is disposed after
                    // copying. A cached bitmap stays alive in imgCache for reuse.
                    if (!isFromCache)
                        drawBitmap.Dispose();
                    // The setting is unboxed as a bool. When it is true, the just-updated canvas
                    // area is copied onto the halo image and the bloom texts are refreshed.
                    if ((bool)Settings["BLOOMEXPERT"]) {
                        Compositing.Operations.StraightCopy((Bitmap)panel.canvas.Image, drawRect, (Bitmap)panel.haloBox.Image, drawRect);
                        Blooms.RefreshAllText();
                    }

                    // The magnifier is told only about the area that was actually drawn. When
                    // there is no bitmap, it is not notified.
                    this.NotifyMagnifier(drawRect);
                }
                else {
                    drawRect = Rectangle.Empty;
                }
            }
            finally {
                Monitor.Exit(this.panel);
            }
        }

        /// <summary>
        /// Copies the panel background over the target area first and then the bitmap. Transparent
        /// pixels therefore show the background rather than the previous image. Cached is expected
        /// to return a bitmap here, because drawBitmap.Size is read without a null check.
        /// </summary>
        public Rectangle DrawWithErase(object[] params_, Point location, XMLTree tree) {
            bool isFromCache;
            Rectangle eraseRect;
            Monitor.Enter(this.panel);
            try {
                Bitmap panelBgBitmap = this.panelBackground;
                isFromCache = false;
                Bitmap drawBitmap = this.Cached(params_, tree, out isFromCache);
                Rectangle drawRect = new Rectangle(new Point(0, 0), drawBitmap.Size);
                eraseRect = new Rectangle(location, drawBitmap.Size);
                // The copy is skipped when the top edge is negative, but invalidation, disposal,
                // the magnifier notice and the Multiplayer forward still run with eraseRect.
                if (eraseRect.Location.Y >= 0) {
                    Compositing.Operations.StraightCopy(panelBgBitmap, eraseRect, (Bitmap)panel.canvas.Image, eraseRect);
                    Compositing.Operations.StraightCopy(drawBitmap, drawRect, (Bitmap)panel.canvas.Image, eraseRect);
                    if ((bool)Settings["BLOOMEXPERT"]) {
                        Compositing.Operations.StraightCopy((Bitmap)panel.canvas.Image, eraseRect, (Bitmap)panel.haloBox.Image, eraseRect);
                        Blooms.RefreshAllText();
                    }
                }
                if (!lockedPanel) {
                    panel.canvas.Invalidate(eraseRect);
                    // haloBox is invalidated only under BLOOMEXPERT here, whereas Draw and
                    // FastDraw invalidate it whenever the panel is unlocked.
                    if ((bool)Settings["BLOOMEXPERT"]) {
                        panel.haloBox.Invalidate(eraseRect);
                    }
                }

                if (isFromCache == false) {
                    drawBitmap.Dispose();
                }

                this.NotifyMagnifier(eraseRect);

                Multiplayer.Draw(params_, location, tree.Name, true);

            }
            finally {
                Monitor.Exit(this.panel);
            }
            return eraseRect;
        }

        /// <summary>
        /// Builds the cache key by concatenating ToString of every parameter, so params {"sw", 3,
        /// true} give the key "sw3True". fromCache starts true and is set to false only when a
        /// fresh bitmap is loaded for a cache hit.
        /// </summary>
        private Bitmap Cached(object[] params_, XMLTree tree, out bool fromCache) {
            Bitmap image = null;
            StringBuilder str = new StringBuilder();
            foreach (object o in params_)
                str.Append(o.ToString());
            fromCache = true;
            if (imgCache.ContainsKey(str.ToString())) {
                image = imgCache[str.ToString()];

                // A hit whose stored bitmap is null increments DEBUG_CacheErrorCount and returns
                // null, leaving fromCache true.
                if (image == null)
                    this.DEBUG_CacheErrorCount++;
                // A stored bitmap with an Undefined pixel format is bypassed. A new copy is loaded
                // from rmSystem and marked as not cached, so the caller disposes it. The cache
                // entry itself is not replaced.
                if (image != null && image.PixelFormat == System.Drawing.Imaging.PixelFormat.Undefined) {
                    //ResourcesCache
                    image = (Bitmap)this.rmSystem.GetObject(tree.GetString(params_));
                    fromCache = false;
                }
            }
            else {
                //Extract the name of the dwg from the xmltree to load from the ResourceCache
                string keyName = tree.GetString(params_);
                // On a miss, the resource name comes from the tree and the loaded bitmap is stored
                // even if it is null. fromCache stays true, so the cache owns the bitmap and
                // callers do not dispose it.
                image = (Bitmap)this.rmSystem.GetObject(keyName);
                imgCache.Add(str.ToString(), image);
            }


            return image;
        }

        public void Erase(Rectangle rect) {
            Monitor.Enter(this.panel);
            try {
                // The background object from rmPanel is disposed at the end of this method, so
                // Erase treats the result of each GetObject call as its own copy.
                Bitmap start = (Bitmap)rmPanel.GetObject("background");
                Rectangle area = rect;
                // The copy and the Multiplayer erase run only when X is non-negative, whereas
                // DrawWithErase tests Y. The rectangle is invalidated either way.
                if (area.Location.X >= 0) {
                    Compositing.Operations.StraightCopy(start, area, (Bitmap)panel.canvas.Image, area);
                    if ((bool)Settings["BLOOMEXPERT"]) {
                        Compositing.Operations.StraightCopy((Bitmap)panel.canvas.Image, area, (Bitmap)panel.haloBox.Image, area);
                        Blooms.RefreshAllText();
                    }


                    Multiplayer.Erase(area);
                }
                if (!lockedPanel) {
                    panel.canvas.Invalidate(rect);
                    // This test uses BloomsEnabled, not the BLOOMEXPERT setting that guards the
                    // halo copy above, and it invalidates the whole halo box rather than just
                    // rect.
                    if (BloomsEnabled) {
                        panel.haloBox.Invalidate();
                    }
                }

                start.Dispose();

                this.NotifyMagnifier(area);
            }
            finally {
                Monitor.Exit(this.panel);
            }
        }
        /// <summary>
        /// Passes straight to Compositing.Operations.Rectangle with the argb value. It takes no
        /// panel lock and does no invalidation, so the caller must handle both.
        /// </summary>
        public void DrawRect(Bitmap destBitmap, Rectangle destRect, uint argb) {
            Compositing.Operations.Rectangle(destBitmap, destRect, argb);
        }
        /// <summary>
        /// While lockedPanel is set, the draw and erase methods still write into the bitmaps but
        /// skip Invalidate. UnlockPanel does not invalidate anything itself, so changes made while
        /// locked appear only after a later invalidation.
        /// </summary>
        public void LockPanel() {
            lockedPanel = true;
        }

        public void UnlockPanel() {
            lockedPanel = false;
        }

        /// <summary>
        /// Returns a cached entry if there is one. Otherwise it scans signals and caches the first
        /// signal whose Number matches. Negative numbers skip the scan and return null, and misses
        /// are not cached, so an unknown number rescans on every call.
        /// </summary>
        public Signal SignalByNumber(int number) {
            Signal shite = null;

            if (signalByNumber.ContainsKey(number)) {
                return signalByNumber[number];
            }
            else {
                if (number >= 0) {
                    foreach (Signal signal in signals) {
                        if (signal.Number == number) {
                            shite = signal;
                            signalByNumber.Add(number, shite);
                            break;
                        }
                    }
                }
                return shite;
            }
        }

        public Signal SignalByName(string name) {
            Signal shite = null;

            // A null name returns null before any dictionary access. An empty name returns null
            // unless it is already cached.
            if (name == null)
                return shite;

            if (signalByName.ContainsKey(name)) {
                return signalByName[name];
            }

            if (name.Length > 0) {
                foreach (Signal signal in signals) {
                    // Names match against Description, and only the first matching signal is
                    // cached and returned.
                    if (signal.Description == name) {
                        shite = signal;
                        signalByName.Add(name, shite);
                        break;
                    }
                }
            }
            return shite;
        }
        /// <summary>
        /// Same cache-then-scan pattern as SignalByNumber but with no check for negative numbers; a
        /// miss returns null and is not cached.
        /// </summary>
        public EndButton EndButtonByNumber(int number) {
            EndButton endButton = null;

            if (endButtonByNumber.ContainsKey(number)) {
                return endButtonByNumber[number];
            }

            foreach (EndButton button in this.endbuttons) {
                if (button.Number == number) {
                    endButton = button;
                    this.endButtonByNumber.Add(number, endButton);
                    break;
                }
            }

            return endButton;
        }
        public EndButton EndButtonByName(string name) {
            EndButton endButton = null;
            // The scan adds only a found button to endbuttonIndex. TryGetValue then sets endButton
            // to null on a miss, so a single lookup covers both the fresh and the cached case.
            if (!endbuttonIndex.ContainsKey(name)) {
                foreach (EndButton button in this.endbuttons) {
                    if (button.FriendlyName == name) {
                        this.endbuttonIndex.Add(name, button);
                        break;
                    }
                }
            }
            this.endbuttonIndex.TryGetValue(name, out endButton);
            return endButton;
        }
        /// <summary>
        /// To be phased out, in favour of SwitchByName( ).
        /// </summary>
        /// <param name="number">The number of the switch to be retrieved</param>
        /// <returns>The switch</returns>
        [Obsolete("To be phased out, in favour of SwitchByName( ).")]
        public Switch SwitchByNumber(int number) {
            // Same memoised scan as SignalByNumber but without the negative-number guard; the
            // first switch with a matching Number is cached.
            Switch shite = null;

            if (switchByNumber.ContainsKey(number)) {
                return switchByNumber[number];
            }

            foreach (Switch sw in switches) {
                if (sw.Number == number) {
                    shite = sw;
                    this.switchByNumber.Add(number, shite);
                    break;
                }
            }

            return shite;
        }

        public bool SwitchIndicatorsOn {
            get { return switchIndicatorsOn; }
            set {
                // jb is invoked only when the value actually changes, so assigning the current
                // value again does nothing.
                if (switchIndicatorsOn != value) {
                    this.switchIndicatorsOn = value;
                    this.jb.Invoke();
                }
            }
        }

        public Switch SwitchByName(string name) {
            Switch shite = null;

            // Switches match on Description, and a match is stored in switchIndex, which Unload
            // clears. A second dictionary check reads the result, so a miss returns null.
            if (!switchIndex.ContainsKey(name)) {
                foreach (Switch sw in switches) {
                    if (sw.Description == name) {
                        this.switchIndex.Add(name, sw);
                        break;
                    }
                }
            }

            if (this.switchIndex.ContainsKey(name)) {
                shite = switchIndex[name];
            }

            return shite;
        }

        /// <summary>
        /// A linear scan with no cache that returns the first section whose ID is equal, or null.
        /// </summary>
        public Section SectionWithID(string id) {
            Section shite = null;
            foreach (Section section in sections) {
                if (section.ID == id) {
                    shite = section;
                    break;
                }
            }
            return shite;
        }

        public Track TrackOfSignal(Signal signal) {
            Track track = null; //from analysing old code, this NEVER happens
            // The null initialiser is overwritten at once, so the result is exactly the signal's
            // StartTrack.
            track = signal.StartTrack;
            return track;
        }

        public Track TrackByDescription(string desc) {
            Track track = null;
            // A null or empty description returns null without touching trackHashed.
            if (!String.IsNullOrEmpty(desc)) {
                track = (Track)this.trackHashed[desc];
            }
            return track;
        }

        public Track TrackByBox(string number) {
            Track track = null;
            // Returns the first Track among the objects resolved for this box, after the neighbour
            // search and override filtering in SimObjectsFromTile.
            List<object> objects = SimObjectsFromTile(number);
            if (objects.Count > 0) {
                foreach (object obj in objects) {
                    if (obj is Track) {
                        track = obj as Track;
                        break;
                    }
                }
            }
            return track;
        }

        public EndButton EndButtonByBox(string number) {
            EndButton endButton = null;
            List<object> objects;

            // When the box has an override entry, only that list is searched and the tile grid is
            // not consulted. TrackByBox always goes through the tile lookup instead.
            if (OverriddenBoxObjects.ContainsKey(number)) {
                foreach (object obj in OverriddenBoxObjects[number]) {
                    if (obj is EndButton) {
                        endButton = obj as EndButton;
                        break;
                    }
                }
            }
            else {
                objects = this.SimObjectsFromTile(number);

                if (objects.Count > 0) {
                    foreach (object obj in objects) {
                        if (obj is EndButton) {
                            endButton = obj as EndButton;
                            break;
                        }
                    }
                }
            }
            return endButton;
        }

        /// <summary>
        /// Takes the right and then the left signal of the box's track, drops any signal that
        /// OverriddenBoxObjects assigns to another box, and puts this box's overridden signals at
        /// the front. Example: track on "12" has A right and B left, B is listed under "14", and C
        /// is under "12", so the result is [C, A].
        /// </summary>
        internal List<Signal> SignalByBox(string number) {
            List<Signal> possibleSignals = new List<Signal>();
            List<Signal> removeSignals = new List<Signal>();

            Track track = TrackByBox(number);
            if (track != null) {
                if (track.RightSignal != null) {
                    possibleSignals.Add(track.RightSignal);
                }
                if (track.LeftSignal != null) {
                    possibleSignals.Add(track.LeftSignal);
                }
            }

            //remove signals that aren't on the specified tile
            foreach (Signal sig in possibleSignals) {
                // A signal listed under several other boxes is queued more than once. List.Remove
                // then does nothing on the extra passes because the signal is already gone.
                foreach (KeyValuePair<string, List<object>> kvp in OverriddenBoxObjects) {
                    if (kvp.Value.Contains(sig)) {
                        if (kvp.Key != number) {
                            removeSignals.Add(sig);
                        }
                    }
                }
            }
            foreach (Signal sig in removeSignals) {
                possibleSignals.Remove(sig);
            }

            //add signals that are ONLY overridden anyway (signals rarely begin at track ends)
            if (OverriddenBoxObjects.ContainsKey(number)) {
                foreach (object obj in OverriddenBoxObjects[number]) {
                    if (obj is Signal) {
                        Signal sig = (Signal)obj;
                        if (!possibleSignals.Contains(sig)) {
                            // Insert(0) puts the overridden signals ahead of the track's own. Each
                            // is added only if it is not already present, so a signal listed under
                            // this box and also on the track appears once.
                            possibleSignals.Insert(0, sig);
                        }
                    }
                }
            }

            return possibleSignals;
        }

        /// <summary>
        /// Scans columns in the outer loop and rows in the inner loop, so the first match found in
        /// that order wins. TileDisplayGrid must be non-null, and Unload sets it to null.
        /// </summary>
        private Tile TileByOperationNumber(string number) {
            Tile tile = null;
            for (int x = 0; x < TileDisplayGrid.TileCountHorz; x++) {
                for (int y = 0; y < TileDisplayGrid.TileCountVert; y++) {
                    Tile t = TileDisplayGrid.Tiles[x, y];
                    if (t != null && number == t.OperationNumber) {
                        tile = t;
                        break;
                    }
                }
                if (tile != null) {
                    break;
                }
            }
            return tile;
        }

        public List<object> SimObjectsFromTile(string number) {
            List<object> objects;
            // If no tile carries this operation number, a null tile is passed and only the
            // override entry for the number can supply objects.
            Tile operationalTile = TileByOperationNumber(number);
            objects = SimObjectsFromTile(operationalTile, number);
            return objects;
        }

        /// <summary>
        /// Uses the tile's own objects. If it has none, it checks its left, right, upper and lower
        /// neighbours in that order and takes only the first one with objects. Example: (5,3) is
        /// empty and (4,3) has none, so (6,3) is used and (5,2) is never checked.
        /// </summary>
        public List<object> SimObjectsFromTile(Tile operationalTile, string number) {
            List<object> objects = new List<object>();
            if (operationalTile != null) {
                if (operationalTile.HasSimObjects) {
                    objects.AddRange(operationalTile.GetSimObjects());
                }
                else {
                    //scan neighbouring tiles for objects with same opnum
                    int x = operationalTile.X, y = operationalTile.Y;
                    bool found = false;
                    // Each neighbour check is bounded by the grid edges, so a tile at x = 0 skips
                    // the left neighbour and a tile in the last column skips the right one.
                    if (x > 0) {
                        operationalTile = TileDisplayGrid.Tiles[x - 1, y];
                        if (operationalTile != null && operationalTile.HasSimObjects) {
                            objects.AddRange(operationalTile.GetSimObjects());
                            found = true;
                        }
                    }
                    if (!found && x < TileDisplayGrid.TileCountHorz - 1) {
                        operationalTile = TileDisplayGrid.Tiles[x + 1, y];
                        if (operationalTile != null && operationalTile.HasSimObjects) {
                            objects.AddRange(operationalTile.GetSimObjects());
                            found = true;
                        }
                    }
                    if (!found && y > 0) {
                        operationalTile = TileDisplayGrid.Tiles[x, y - 1];
                        if (operationalTile != null && operationalTile.HasSimObjects) {
                            objects.AddRange(operationalTile.GetSimObjects());
                            found = true;
                        }
                    }
                    if (!found && y < TileDisplayGrid.TileCountVert - 1) {
                        operationalTile = TileDisplayGrid.Tiles[x, y + 1];
                        if (operationalTile != null && operationalTile.HasSimObjects) {
                            objects.AddRange(operationalTile.GetSimObjects());
                            found = true;
                        }
                    }
                }
            }
            // Overrides are added only when no tile objects were found. When tile objects exist,
            // this box's override list is not merged in; it only protects listed objects from
            // removal.
            if (objects.Count == 0) {
                if (OverriddenBoxObjects.ContainsKey(number)) {
                    objects.AddRange(OverriddenBoxObjects[number]);
                }
            }
            else {
                //there are some objects found in actual tiles
                //now find whether any of these are also overridden which would strongly indicate our current tile is not where they really are
                List<object> removeObjects = new List<object>();
                foreach (KeyValuePair<string, List<object>> kvp in OverriddenBoxObjects) {
                    foreach (object obj in objects) {
                        // An object removed here is one the tile produced but that
                        // OverriddenBoxObjects lists under a different box number. Objects listed
                        // only under this number stay in the result.
                        if (kvp.Value.Contains(obj)) {
                            if (kvp.Key != number) {
                                removeObjects.Add(obj);
                            }
                        }
                    }
                }
                // Each pass removes the first occurrence of the queued object. An object queued
                // twice removes a second copy only if the list held one.
                while (removeObjects.Count > 0) {
                    objects.Remove(removeObjects[0]);
                    removeObjects.RemoveAt(0);
                }
            }
            return objects;
        }

        public Spur SpurByName(string name) {
            // List.Find returns null when no spur has that Name; otherwise it returns the first
            // match.
            return spurs.Find(delegate(Spur s) { return s.Name == name; });
        }
    }
    #endregion
}
