/*
 * Exposes the simulation's wait-text, tile-panel-draw and tile-watch events, its loading entry
 * points, and properties that enable optional features only when a local flag and a setting agree.
 * Both Load overloads go through LoadInternal.
 */
using System.Collections.Generic;
using RenviRen.UI.Buttons;
using RenviRen.UI.TileDrawing;
using RenviRen.Simulation.Scenarios;
using RenviRen.UI;
using RenviRen.UI.Enhancements;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        public event TilePanelDrawRequested onTilePanelDrawRequested
        {
            add { jb += value; }
            remove { jb -= value; }
        }

        public event TileWatchAdded onTileWatchAdded
        {
            add { jc += value; }
            remove { jc -= value; }
        }

        public event OnWaitText WaitText
        {
            add { jd += value; }
            remove { jd -= value; }
        }

        /// <summary>
        /// The null check makes this do nothing when no handler is subscribed.
        /// </summary>
        protected virtual void ReportWaitText(string text)
        {
            if (jd != null)
            {
                jd(text);
            }
        }

        public void Load(bool fast)
        {
            this.LoadInternal(fast, null);
        }

        /// <summary>
        /// A scenario load always passes fast as true, while Load(bool) passes a null scenario.
        /// </summary>
        public void Load(SituationScenario scenario)
        {
            this.LoadInternal(true, scenario);
        }

        public RenviRen.Plugins.Log Log
        {
            get { return log; }
            set { log = value; }
        }

        public RenviRen.UI.TileDrawing.PresetManager ZoomPresetManager
        {
            get { return zoomPresetManager; }
        }


        public SituationScenario Scenario
        {
            get { return scenario; }
            internal set { scenario = value; }
        }

        internal BloomManager Blooms
        {
            get { return blooms; }
        }

        public bool BloomsEnabled
        {
            // The setter changes only the flag, so after setting true this still reads false
            // unless BLOOMEXPERT is also true.
            get { return bloomsEnabled && (bool)Settings["BLOOMEXPERT"]; }
            set { bloomsEnabled = value; }
        }

        public bool RouteAidEnabled
        {
            get
            {
                bool result = false;
                // The flag, the ROUTEAID setting and not running as a server must all hold, so a
                // server always reads false.
                if ((routeAidEnabled) && ((bool)Settings["ROUTEAID"]) && (!IsRunningServer))
                {
                    result = true;
                }
                return result;
            }
            set
            {
                bool cPreState = routeAidEnabled;

                routeAidEnabled = value;
                // End-button highlight counts are cleared only on a true-to-false change; setting
                // false again, or setting true, leaves them as they are.
                if (!routeAidEnabled)
                {
                    if (cPreState)
                    {
                        foreach (EndButton b in endbuttons )
                        {
                            b.HiLightCount = 0;
                        }
                    }
                }
            }
        }
        public Dictionary<string, string> AuxSystemData { get; set; }
    }
}
