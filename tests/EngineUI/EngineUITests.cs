/*
 * Exercises the engine's UI building blocks, alone and on the loaded station: a timer-stamped call
 * queue, rectangle hit-testing for panel clicks, a stop button's saved state, a wrapping counter
 * and the group-button press timeout. Most tests build one object and check what it reports. The
 * last test loads the station and sets the click time to the program's default. It presses group
 * buttons at points found in their vector graphic and lets the running timer pass between two
 * presses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Common.Helpers;
using Common.VectorUI;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;
using RenviRen.UI.Enhancements;
using RenviRen.UI.HengeloComm;
using RenviRen.UI.TileDrawing.GroupButtons;
using Xunit;

namespace Signals.Tests
{
    public class EngineUITests
    {
        [Fact]
        public void CallQueueServesInOrderPutsPriorityCallsFirstAndRecordsWhenACallerQueued()
        {
            using (SimTimer timer = new SimTimer(new DateTime(2027, 3, 29, 6, 0, 0), 1000, 1.0))
            {
                CommQueue<string> queue = new CommQueue<string>(timer);
                queue.Enqueue("first");
                queue.Enqueue("second");
                queue.PriorityEnqueue("operator");

                // LastActive is compared with timer.Now read after this change, so the record-time
                // enqueue must stamp the timer's current time.
                timer.StartTime = new DateTime(2027, 3, 29, 6, 5, 0);
                queue.EnqueueRecordTime("caller");

                Assert.Equal(timer.Now, queue.LastActive);
                Assert.True(queue.Contains(c => c == "caller"));
                // The priority call comes out before the two plain calls that were queued earlier.
                // The rest keep arrival order: second, then caller.
                Assert.Equal("operator", queue.Dequeue());
                Assert.Equal("first", queue.Dequeue());
                Assert.Equal(new[] { "second", "caller" }, queue.ToArray());
            }
        }

        [Fact]
        public void PanelClickHitsTheFirstRegisteredObjectAndBloomRedrawTakesEveryOverlap()
        {
            HitPointHT hitpoints = new HitPointHT();
            hitpoints.Add(new Rectangle(0, 0, 10, 10), "signal");
            hitpoints.Add(new Rectangle(5, 5, 10, 10), "track");
            hitpoints.Add(new Rectangle(50, 50, 10, 10), 42);

            // The point (7,7) lies in both (0,0,10,10) and (5,5,10,10), so the expected "signal"
            // means the first registration wins.
            Assert.Equal("signal", hitpoints.ObjectAt(new Point(7, 7)));
            Assert.Null(hitpoints.ObjectAt(new Point(30, 30)));

            List<object> overlapping = null;
            // The list is expected to hold every object whose rectangle overlaps track's,
            // including track itself, in registration order. The 42 at (50,50) lies far off and is
            // not included.
            Assert.True(hitpoints.Intersections("track", ref overlapping));
            Assert.Equal(new object[] { "signal", "track" }, overlapping);

            // Registering a taken rectangle again is refused, the first owner stays.
            Assert.True(hitpoints.Add(new Rectangle(0, 0, 10, 10), "other"));
            // Only the rectangle whose owner is not a string, the one holding 42, is expected to
            // remain.
            Assert.Equal(new[] { new Rectangle(50, 50, 10, 10) }, hitpoints.Exclude(typeof(string)));
        }

        [Fact]
        public void PlatformStopLightIsCalledByAClickAndRestoredSilentlyFromASave()
        {
            PlatformStopButton button = new PlatformStopButton("0", new Point(10, 20), "Perron 1", null, 40, RenviRen.Direction.Left, PlatformStopButton.TrainTypes.Passenger);
            List<bool> soundedChanges = new List<bool>();
            // Each change event records whether the button sounded at that moment.
            button.buttonChange += b => soundedChanges.Add(b.Sounds);

            button.Click();
            SimLoadSave save = new SimLoadSave();
            // The state is saved while the button is lit from the first click; the second click
            // then turns it off.
            button.Save(save);
            button.Click();
            Assert.False(button.Lit);

            button.Load(save);

            Assert.True(button.Lit);
            // The trace is the first click (sounds), the second click (sounds), then the load
            // (silent).
            Assert.Equal(new[] { true, true, false }, soundedChanges);
        }

        [Fact]
        public void GroupCounterWrapsToZeroPastItsRangeAndReportsEveryChange()
        {
            GroupCounter counter = new GroupCounter("ZAEHLER", "1", null);
            int changes = 0;
            counter.onGroupCounterChanged += c => changes++;

            // MAX_VALUE plus one wraps to 0, and each of the two assignments counts as a change.
            counter.Value = GroupCounter.MAX_VALUE;
            counter.Value = counter.Value + 1;

            Assert.Equal(0, counter.Value);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void APressedGroupButtonResetsAfterTheDefaultClickTimeSoPressesDoNotPileUp()
        {
            Sim sim = TestStation.LoadHengelo();
            // A new player's click time (the engine's own 5 seconds), whatever the runner's saved settings hold.
            sim.Settings["BUTTONCLICKTIME"] = int.Parse((string)Signals_Basic.Properties.Settings.Default.Properties["ButtonClickTime"].DefaultValue);
            GroupButtonController buttons = sim.groupButtonController;
            XmlDocument visual = new XmlDocument();
            visual.Load(new MemoryStream((byte[])hengelo_data.Hengelo.ResourceManager.GetObject("groupbuttons")));
            Action<string> press = code =>
            {
                RectangleF r = new VectorGraphic(visual, 1f)[code].Bounds;
                // The press goes to the centre of the key's bounds, multiplied by the controller's
                // Scale to get panel pixels.
                buttons.MouseDown(new Point((int)((r.X + r.Width / 2) * buttons.Scale), (int)((r.Y + r.Height / 2) * buttons.Scale)), MouseButtons.Left);
            };

            press("BUTTONWGT");
            sim.timer.Start();
            // Six real seconds with the timer running, while Windows messages are pumped, pass the
            // five-second click time, so WGT's press lapses and FRT stands alone.
            for (DateTime end = DateTime.Now.AddSeconds(6); DateTime.Now < end; Thread.Sleep(50)) Application.DoEvents();
            sim.timer.Pause();
            press("BUTTONFRT");

            Assert.Equal(new[] { "BUTTONFRT" }, buttons.GetState());
        }
    }
}
