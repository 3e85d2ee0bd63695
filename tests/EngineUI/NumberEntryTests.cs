/*
 * Drives the station's number-entry console with mouse presses at key centres taken from its
 * vector graphic, through one full train-route cycle. The route is set by typing the start and end
 * box numbers, then ATK and the train button. HaGT puts the signal back to stop, and the
 * group-button controller then releases the route. Between steps TestStation.Run advances the
 * simulation for some seconds so the interlocking can act on each command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Common.Helpers;
using Common.VectorUI;
using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.UI.TileDrawing.NumberEntry;
using Xunit;

namespace Signals.Tests
{
    public class NumberEntryTests
    {
        [Fact]
        public void ConsoleSetsATrainRouteByBoxNumbersHaGTStopsItsSignalAndFRTReleasesIt()
        {
            // The shipped station, loaded as Main.InitNew loads it.
            Sim sim = TestStation.LoadHengelo();

            NumberEntryController console = sim.numberEntryController;
            XmlDocument visual = new XmlDocument();
            visual.Load(new MemoryStream((byte[])hengelo_data.NX_Hengelo.ResourceManager.GetObject("nummernstellpult_visual")));
            VectorGraphic keys = new VectorGraphic(visual, 1f);
            Action<string> press = id =>
            {
                RectangleF r = keys[id].Bounds;
                // The console's key centres are passed unscaled, as the graphic's own coordinates.
                console.MouseDown(new Point((int)(r.X + r.Width / 2), (int)(r.Y + r.Height / 2)), MouseButtons.Left);
            };
            Signal signal = sim.SignalByName("102");
            Track platform = sim.TrackByDescription("HGL_1");

            // Box 102 (signal 102) to box 104 (end button 104), ATK, ZTR: the train route 102 -> 104.
            foreach (char digit in "102104") press("KP_" + digit);
            press("BUTTONATK");
            press("BUTTONTRAIN1RIGHT");
            TestStation.Run(sim, 15);
            // An empty CurrentNumber shows the typed digits were taken up once the command ran.
            Assert.Equal(string.Empty, console.CurrentNumber);
            Assert.Equal(Signal.VisualAspect.Proceed, signal.SignalAspect);
            Assert.Equal(Track.RouteState.Train, platform.RouteStatus);

            // Box 102, HaGT, ATK: signal 102 back to stop; the route stays locked.
            foreach (char digit in "102") press("KP_" + digit);
            press("BUTTONHAGT");
            press("BUTTONATK");
            TestStation.Run(sim, 5);
            Assert.Equal(Signal.VisualAspect.Normal, signal.SignalAspect);
            // Putting the signal back does not free the route: the platform track stays reserved
            // for the train.
            Assert.Equal(Track.RouteState.Train, platform.RouteStatus);

            // FRT on 102 and 104 (the group buttons' route release) frees its tracks.
            Assert.True(sim.groupButtonController.AttemptRevokeTrainRoute(signal, sim.EndButtonByName("104")));
            TestStation.Run(sim, 5);
            Assert.Equal(Track.RouteState.None, platform.RouteStatus);
            // The release must free both the platform and track 1T, not only the route's first
            // track.
            Assert.Equal(Track.RouteState.None, sim.TrackByDescription("1T").RouteStatus);
        }
    }
}
