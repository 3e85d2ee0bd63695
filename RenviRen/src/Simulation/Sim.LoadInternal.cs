/*
 * Builds a loaded simulation by running a long, fixed sequence of create, link and load steps on
 * the `Sim` instance. Each step advances the loading progress bar, and in debug mode a shared
 * timer logs how long that step took. A background thread loads cached panel paths while most of
 * these steps run, and it is joined before track stations are cached. Partway through, a route
 * network is built from a panel resource; routes, distant signals and the tile panel are loaded
 * against it. The load ends by wiring per-track neighbours and signals, subscribing block signals
 * to events, starting optional prespawning and connecting the log.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using Common;
using Common.Debug;
using Common.Helpers;

using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Plugins;
using RenviRen.Simulation.Scenarios;
using RenviRen.TimeTable;
using RenviRen.UI.Enhancements;
using RenviRen.UI.TileDrawing;

namespace RenviRen.Simulation
{
    /// <summary>
    /// The main engine of RenviRen.
    /// </summary>
    public partial class Sim
    {
        /// <summary>
        /// Runs every load step in an order where each link step follows the creation of the
        /// objects it connects. The scenario is stored on the instance and is also passed to the
        /// steps that depend on it, such as the timetable, existing trains, irregularities,
        /// spawn-track locking and platform announcements.
        /// </summary>
        private void LoadInternal(bool fast, Scenarios.SituationScenario scenario)
        {
            // The progress denominator is `NUM_PROGRESSBAR`, enlarged by `NUM_PROGRESSBAR_LOADING`
            // when `Loading` is set. A larger denominator means each step below moves the bar by a
            // smaller fraction.
            numProgBarUpdates = NUM_PROGRESSBAR;
            if (Loading)
            {
                numProgBarUpdates += NUM_PROGRESSBAR_LOADING;
            }

            // The scenario is assigned before any step runs, so steps that read the `Scenario`
            // property see the one passed in here.
            Scenario = scenario;

            // One timer is reused for every measurement. Each debug block stops it, adds its
            // duration to `Timings`, logs it and restarts it. A logged time therefore covers
            // everything since the previous restart, including any unlogged steps in between.
            HiPerfTimer timer = new HiPerfTimer();
            double Timings = 0;
            // Timing only starts in debug mode. Without debug, the timer is never started or read.
            if (debug)
            {
                console.Write("Measuring function duration...", Severity.INFO);
                timer.Start();
            }
            // A fresh hit-point table is created for this load and handed to the bloom manager.
            // Later steps fill it, and near the end its non-track entries are copied into
            // `Multiplayer.HitRects`.
            hitpoints = new HitPointHT();
            // The bloom level setting is cast straight to `BloomDrawFlags`, so the stored setting
            // must be a value of that enum type.
            blooms = new BloomManager(this, hitpoints, (BloomDrawFlags)Settings["BLOOMLEVEL"]);

            // The wait text is localised through `Loc.Get` with a numeric key and an English
            // fallback. The other `ReportWaitText` calls below follow the same pattern to mark
            // each phase.
            ReportWaitText(Loc.Get(7102, "Loading Simulation..."));

            // object assignments
            // zoomPresets: choose the set that corresponds to the language
            string message = (string)Settings["PANELVIEWPRESETSEN"];
            // Only "nl" and "de" get their own preset strings. "fr" and every other language keep
            // the EN presets chosen on the line above, and the comparison is case-insensitive
            // because of `ToLower`.
            if (Loc.Language.ToLower() == "nl") message = (string)Settings["PANELVIEWPRESETSNL"];
            else if (Loc.Language.ToLower() == "de") message = (string)Settings["PANELVIEWPRESETSDE"];
            else if (Loc.Language.ToLower() == "fr") message = (string)Settings["PANELVIEWPRESETSEN"];
            // The preset manager receives the language code and the preset string chosen above.
            zoomPresetManager = new PresetManager(Loc.Language, message, this);

            // Path-cache loading runs on its own named thread, concurrently with every step up to
            // the `Join` further down. Shared state that `BeginLoadPathsFromCache` fills should
            // not be relied on before that `Join`.
            Thread panelPathCacher = new Thread(new ThreadStart(BeginLoadPathsFromCache));
            panelPathCacher.Name = "pathCacheLoad";
            panelPathCacher.Start();

            // The panel and trees are created first, and every later create step follows them.
            CreatePanel(parent);
            CreateTrees();

            // The post-increment passes the position before it is bumped, so the first update
            // reports position 0 and each later call reports one slot further on.
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateTrees() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // `LoadTemperature` sits between the trees and the switch objects and gets its own
            // progress slot and timing entry.
            LoadTemperature();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadTemperature() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Switch reset buttons and switch keys are created before the switches themselves.
            CreateSwitchResetButtons();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateSwitchResetButtons() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            CreateSwitchKeys();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateSwitchKeys() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // `InitSwitchKeys` runs right after `CreateSwitchKeys`, before any switch exists or is
            // linked to a key.
            InitSwitchKeys();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("InitSwitchKeys() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Switches must exist before the two link steps below and before `InitSwitches`, which
            // runs only after all switch linking is done.
            CreateSwitches();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateSwitches() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Links switches to one another once all of them have been created.
            LinkSwitchesToSwitches();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LinkSwitchesToSwitches() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Runs after both `CreateSwitchKeys` and `CreateSwitches`, so both sets exist when
            // keys are attached to switches.
            LinkSwitchKeysToSwitches();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LinkSwitchKeysToSwitches() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Initialisation comes after switch-to-switch and key-to-switch links, so it sees
            // fully linked switches.
            InitSwitches();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("InitSwitches() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // Signals are created after the switches are initialised and before tracks, which
            // later link to them as permissive tracks.
            CreateSignals();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateSignals() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            CreateEndButtons();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateEndButtons() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // `LoadSteering` has no timing entry of its own, so its duration is included in the
            // `CreateSendButtons()` time logged below.
            LoadSteering();
            CreateSendButtons();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateSendButtons() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // Send buttons are linked to switch keys only after both have been created.
            LinkSendButtonsToSwitchKeys();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LinkSendButtonsToSwitchKeys() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // Tracks are created after signals so the next step can link permissive tracks to
            // existing signals.
            CreateTracks();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateTracks() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LinkPermissiveTracksToSignals();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LinkPermissiveTracksToSignals() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }


            // `CreateMirrors` runs in the same slot without its own log line, so its time is
            // reported under `CreateSharedLights()`.
            CreateSharedLights();
            CreateMirrors();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug) { timer.Stop(); Timings += timer.Duration; console.Write("CreateSharedLights() :" + timer.Duration + " ms", Severity.INFO); timer.Start(); }
            ReportWaitText(Loc.Get(7103, "Polishing Train Whistles..."));
            // The timing for this call is logged under the label `InitSounds()`.
            LoadSounds();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("InitSounds() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // The `sounds` flag is set only after `LoadSounds` has returned.
            sounds = true;

            CreateConsistList();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateConsistList() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Sections are created before tracks are linked to them, and switches are linked to
            // tracks after that.
            CreateSections();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateSections() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LinkTracksToSections();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LinkTracksToSections() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LinkSwitchesToTracks();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LinkSwitchesToTracks() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // This update plus the one after `LoadFlanking` moves the bar two slots around that
            // single step.
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            LoadFlanking();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadFlanking() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // Platforms, groups, heavy-freight signs and free-shunting switches and regions load
            // after tracks, sections and switches are all linked.
            LoadPlatforms();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadPlatforms() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadAndLinkGroups();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadAndLinkGroups() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LinkHeavyFreightSigns();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LinkHeavyFreightSigns() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            CreateFreeShuntingSwitches();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write(" CreateFreeShuntingSwitches() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            CreateFreeShuntingRegions();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write(" CreateFreeShuntingRegions() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Catenary groups are loaded here, but the catenary system itself is loaded later,
            // after the comm panel.
            LoadAndLinkCatenaryGroups();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadAndLinkCatenaryGroups() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            ReportWaitText(Loc.Get(7105, "Loading Train Schedule..."));
            // The timetable is loaded with the scenario before announce buttons, engineering works
            // and existing trains, which follow it.
            LoadTimeTable(scenario);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadTimeTable() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            CreateAnnounceButtons();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateAnnounceButtons() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            CreatePanelDimmers();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreatePanelDimmers() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            ReportWaitText(Loc.Get(7106, "Assembling Dispatcher Panel..."));
            // `LoadCommPanel` advances the bar but is not timed on its own, so its duration is
            // included in the `LoadCatenarySystem()` entry.
            LoadCommPanel();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);

            LoadCatenarySystem();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadCatenarySystem() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            ReportWaitText(Loc.Get(7107, "Scheduling Engineering Work..."));
            // The engineering-works setting is cast to `int` and passed with the scenario, so the
            // stored setting must be an `int`.
            LoadEngineeringWorks((int)Settings["ENGINEERINGWORKS"], scenario);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadEngineeringWorks() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadGreasing();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadGreasing() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadStaffNames();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadStaffNames() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // Red caps are timed, but the progress update runs before the debug block, so the
            // logged time also includes that update.
            LoadRedCaps();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);

            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write(" LoadRedCaps() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            ReportWaitText(Loc.Get(7108, "Creating Drivers..."));
            // Existing trains are loaded before switch and track irregularities, and all three
            // take the scenario.
            LoadExistingTrains(scenario);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadExistingTrains() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadSwitchIrregularities(scenario);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadSwitchIrregularities() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadTrackIrregularities(scenario);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadTrackIrregularities() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            LoadMovementOrderTemplates();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadMovementOrderTemplates() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            CreateCoopButtons();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateCoopButtons() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // `CreateGLocks` is followed by stacks, spurs, dimmers, heaters, crossings and
            // bridges, each with its own progress slot and timing entry.
            CreateGLocks();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreateGLocks() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadStacks();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);

            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadStacks() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            LoadSpurs();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadSpurs() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadSignalDimmers();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadSignalDimmers() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadSwitchHeaters();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadSwitchHeaters() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadCrossings();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadCrossings() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadCrossingBoxes();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadCrossingBoxes() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadCrossingSubPanels();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadCrossingSubPanels() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadBridges();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadBridges() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // `VCVL` switch keys load before the `VCVL` signal selectors, and the small-signal
            // selectors come later.
            LoadVCVLSwitchKeys();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);

            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadVCVLSwitchKeys() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadVCVLSignalSelectors();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write(" LoadVCVLSignalSelectors() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            CreatePlatformStopButtons();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("CreatePlatformStopButtons() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // Spawn tracks are locked according to the scenario after platforms and stop buttons
            // exist.
            LockSpawnTracks(scenario);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);

            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LockSpawnTracks() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            LoadPlatformAnnounceSystem(scenario);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadPlatformAnnounceSystem() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadTrackBuzzing();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadTrackBuzzing() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            // No load step runs between the last restart and this stop, so the time logged here
            // covers only the progress update.
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadDispatcherScreens() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            LoadVCVLSmallSignalSelectors();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write(" LoadVCVLSmallSignalSelectors() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadReminders();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write(" LoadReminders() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            // Automated signals, neighbours, mid-footbridge signals and detailed paths run without
            // timing entries. Their time is included in the `LoadNetworkStacks()` measurement
            // further down.
            LoadAutomatedSignals();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            CreateNeighbours();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            LoadMidFootBridgeSignals();

            ComputeDetailedPaths();
            // After detailed paths are computed, every hit point except those of type `Track` is
            // added to the multiplayer hit rectangles.
            Multiplayer.HitRects.AddRange(hitpoints.Exclude(typeof(Track)));

            // The route network is built from the "routenetwork" string read from `rmPanel`. Every
            // step before this line runs without a network, and every step below that takes
            // `network` depends on it.
            string routenetworkFile = rmPanel.GetString("routenetwork");
            StringBuilder routeNetworkLineNums = new StringBuilder();
            // `routeNetworkLineNums` is passed by reference, so the constructor may write into it.
            network = new RouteNetwork(this, routenetworkFile, ref routeNetworkLineNums);
            LoadAutomaticBlocks();
            // Distant signals, the tile panel and network stacks are built only once the network
            // exists, and all of them come before the routes are loaded.
            CreateDistantSignals(network);
            LoadTileMagnets();

            LoadTilePanel(network);
            LoadNetworkStacks();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);

            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadNetworkStacks() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            ReportWaitText(Loc.Get(7104, "Loading Interlocking System..."));
            // Routes are loaded against the network. Super routes follow, then the `ZNP801`, group
            // button, number entry and override box steps.
            LoadRoutes(network);

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadRoutes() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }
            LoadSuperRoutes();
            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write("LoadSuperRoutes() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }


            // The steps from here to `RecalculateRoutePriorities` only print a start message in
            // debug mode. Their time is included in the `CreateStopThruButtons()` entry.
            if (debug)
                console.Write("Loading ZNP801...", Severity.INFO);
            LoadZNP801();
            if (debug)
                console.Write("Loading Group Buttons...", Severity.INFO);
            LoadGroupButtons();
            if (debug)
                console.Write("Loading NumberEntry...", Severity.INFO);
            LoadNumberEntry();
            if (debug)
                console.Write("Loading Override box data...", Severity.INFO);
            LoadOverrideBoxData();
            if (debug)
                console.Write("Recalculating route priorities...", Severity.INFO);
            // Route priorities are recalculated only after routes, super routes, group buttons and
            // override data are loaded.
            RecalculateRoutePriorities();

            CreateStopThruButtons();

            UpdateLoadValue(loadPosition++ / numProgBarUpdates);
            if (debug)
            {
                timer.Stop();
                Timings += timer.Duration;
                console.Write(" CreateStopThruButtons() :" + timer.Duration + " ms", Severity.INFO);
                timer.Start();
            }

            if (debug)
                console.Write("Loading Platform Monitors...", Severity.INFO);
            // Platform monitors and route mode groups are loaded without progress updates or
            // timing entries.
            CreatePlatformMonitors();
            if (debug)
                console.Write("Loading Route Mode Groups...", Severity.INFO);
            LoadRouteModeGroups();

            if (debug)
                console.Write("Gathering some basic track information...", Severity.INFO);
            // Every track gets its wiring after the routes exist: an occupation-change handler,
            // its next track in each direction from the static `RouteList.GetNextTrack` against
            // the network, and its adjacent signal in each direction from the `routeList`
            // instance.
            foreach (Track t in tracks)
            {
                t.onOccupationChange += new OnTrackOccupationChange(track_onOccupationChange);
                t.NextTrackLeft = RouteList.GetNextTrack(t, Direction.Left, network);
                t.NextTrackRight = RouteList.GetNextTrack(t, Direction.Right, network);
                t.LeftSignal = routeList.GetAdjSignal(t, Direction.Left);
                t.RightSignal = routeList.GetAdjSignal(t, Direction.Right);
            }

            // Only signals that are both automatic-permissive and `BlockSignal` instances are
            // handled; all other signals are skipped.
            foreach (Signal s in signals)
            {
                if (s.IsAutomaticPermissive)
                {
                    if (s is BlockSignal)
                    {
                        BlockSignal bSignal = (BlockSignal)s;
                        // The block tracks are found and stored before `SubscribeToEvents` is
                        // called, so the subscription runs with the block track list already set.
                        bSignal.BlockSignalTracks = bSignal.FindBlockTracks();

                        int length = bSignal.BlockSignalTracks.Count;
                        bSignal.SubscribeToEvents();
                    }
                }
            }
            if (debug)
                console.Write("Initialised block signal events...", Severity.INFO);

            // Blocks until the path-cache thread started at the beginning finishes. Everything
            // after this line can rely on its completed work.
            panelPathCacher.Join();

            if (debug)
                console.Write("Caching paths...", Severity.INFO);

            // Track stations are cached only after the path-cache thread has been joined.
            CacheTrackStations();

            if (debug)
                Console.Write("Using language: " + Loc.Language, Severity.STAT);
            if (debug)
                console.Write("Beginning prespawning...", Severity.INFO);

            // Prespawning starts only when the schedule has it enabled. It runs after all tracks,
            // signals, routes and existing trains are in place.
            if (schedule.PreSpawningEnabled)
            {
                schedule.StartUpPreSpawning();
            }
            // The log connection is the last action of the load, after any prespawning has
            // started.
            Log.Connect();
            if (debug)
                console.Write("Primary load complete.", Severity.INFO);
        }
    }
}
