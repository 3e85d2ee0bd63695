using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Common.Helpers;
using Common.VectorUI;
using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.VectorUI;
using Xunit;

namespace Signals.Tests
{
    public class VectorPanelTests
    {
        [Fact]
        public void ClickOnAStartSignalThenAnEndButtonOfTheVectorPanelSetsTheRouteAndClearsTheSignal()
        {
            // The shipped station, loaded as Main.InitNew loads it.
            Sim sim = TestStation.LoadHengelo();

            VectorPanel panel = new VectorPanel(sim, false);
            XmlDocument document = new XmlDocument();
            document.Load(new MemoryStream((byte[])hengelo_data.Hengelo.ResourceManager.GetObject("PCL_SGRA")));
            VectorGraphic picture = new VectorGraphic(document, 1f);
            // At the panel's first view one graphic unit is one pixel of its canvas.
            MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            Action<string> click = id =>
            {
                RectangleF r = picture[id].Bounds;
                onMouseDown.Invoke(panel.canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int)(r.X + r.Width / 2), (int)(r.Y + r.Height / 2), 0) });
            };
            Signal signal = sim.SignalByName("101");

            // Start signal 101, end button 103: the train route 101 -> 103 into platform 2.
            click("SIGNAL_101");
            click("EXIT_103");
            TestStation.Run(sim, 15);
            Assert.Equal(Signal.VisualAspect.Proceed, signal.SignalAspect);
            // The route's track is locked westbound, which the panel draws as ROUTE_LEFT.
            Assert.Equal(Direction.Left, sim.TrackByDescription("HGL_2").CascadeDirection);
        }

        [Fact]
        public void AClickOnASignalOfTheVectorPanelLeavesTheDiagramInPlaceWhenTheMouseMovesOn()
        {
            Sim sim = TestStation.LoadHengelo();
            VectorPanel panel = new VectorPanel(sim, false);
            XmlDocument document = new XmlDocument();
            document.Load(new MemoryStream((byte[])hengelo_data.Hengelo.ResourceManager.GetObject("PCL_SGRA")));
            RectangleF r = new VectorGraphic(document, 1f)["SIGNAL_102"].Bounds;
            int x = (int)(r.X + r.Width / 2), y = (int)(r.Y + r.Height / 2);
            Action<string, MouseButtons, int, int> raise = (name, button, px, py) =>
                typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(panel.canvas, new object[] { new MouseEventArgs(button, 1, px, py, 0) });
            Point before = panel.canvas.Location;

            // A click: press, release, then the click event, as Windows Forms raises them.
            raise("OnMouseDown", MouseButtons.Left, x, y);
            raise("OnMouseUp", MouseButtons.Left, x, y);
            raise("OnMouseClick", MouseButtons.Left, x, y);
            // The mouse moves on with no button held.
            raise("OnMouseMove", MouseButtons.None, x + 100, y + 60);

            Assert.Equal(before, panel.canvas.Location);
        }
    }
}
