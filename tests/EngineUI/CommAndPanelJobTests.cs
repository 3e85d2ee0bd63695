using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Common.Helpers;
using Common.VectorUI;
using RenviRen.Comm;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Gameplay.PunchCards;
using RenviRen.Simulation;
using RenviRen.UI.HengeloComm;
using RenviRen.UI.TileDrawing.GroupButtons;
using Xunit;

namespace Signals.Tests
{
    public class CommAndPanelJobTests
    {
        [Fact]
        public void CallingTheNeighbourAlmeloOnTheLocationPanelOpensAConversationThatNeverMindEnds()
        {
            Sim sim = LoadHengelo();

            List<string> replies = new List<string>();
            int cancelState = -1;
            sim.commSystem.buttonRequested += delegate (object sender, string text, int next, CommConversation c)
            {
                replies.Add(text);
                cancelState = next;
            };

            // AML (Almelo's dispatcher), then CALL, as clicked on the location panel.
            sim.hglLocationForm.Press("AML", false, "");
            sim.hglLocationForm.Press("CALL", false, "");
            RunClock(sim, 6);

            CommConversation call = sim.commSystem.CurrentConversation;
            Assert.NotNull(call);
            Assert.Equal(CommConversation.ConversationType.DispatcherCallsAIDispatcher, call.Type);
            Assert.Equal(2, replies.Count);

            // The last reply offered is the cancel ("Never mind."); choosing it ends the call, which
            // is hung up 3 to 6 seconds later.
            call.State = cancelState;
            RunClock(sim, 8);
            Assert.Null(sim.commSystem.CurrentConversation);
        }

        [Fact]
        public void ACallOnTheLocationPanelIsWrittenToTheLog()
        {
            Sim sim = LoadHengelo();
            List<string> log = new List<string>();
            sim.Log.onLogEvent += delegate (DateTime time, string text) { log.Add(text); };

            // AML (Almelo's dispatcher), then CALL: the radio messages are logged with the code "M".
            sim.hglLocationForm.Press("AML", false, "");
            sim.hglLocationForm.Press("CALL", false, "");
            RunClock(sim, 6);

            Assert.Contains(log, line => line.StartsWith("M"));
        }

        [Fact]
        public void CallingTheDispatcherOfAlmeloAsksForTheRunningDirectionOfItsLine()
        {
            Sim sim = LoadHengelo();
            List<string> replies = new List<string>();
            sim.commSystem.buttonRequested += delegate (object sender, string text, int next, CommConversation c) { replies.Add(text); };

            // The dispatcher's button names its spawn track SPAWN_ALMELO_0 in the station data.
            sim.hglLocationForm.Press("ALMELO", false, "");
            sim.hglLocationForm.Press("CALL", false, "");
            RunClock(sim, 6);

            Assert.Equal(CommConversation.ConversationType.DispatcherCallsNeighbour, sim.commSystem.CurrentConversation.Type);
            Assert.Equal(2, replies.Count);
        }

        [Fact]
        public void TheAIDispatcherOffersItsChoices()
        {
            Sim sim = LoadHengelo();
            List<string> replies = new List<string>();
            List<int> states = new List<int>();
            sim.commSystem.buttonRequested += delegate (object sender, string text, int next, CommConversation c) { replies.Add(text); states.Add(next); };
            sim.commSystem.buttonRequestedWithTag += delegate (object sender, string text, int next, CommConversation c, object tag) { replies.Add(text); };

            // 7914 (08:10 from Almelo) runs onto AML_0, Almelo's track before its signal AML1, which
            // Almelo's dispatcher has cleared for it: the train is in Almelo's area.
            DateTime end = sim.timer.Now.AddMinutes(10);
            sim.timer.SpeedMultiplier = 100;
            sim.timer.Start();
            while (sim.TrackByDescription("AML_0").Consists.Count == 0 && sim.timer.Now < end) Pump();
            sim.timer.Pause();

            // AML (Almelo's dispatcher), CALL, then the first reply, as clicked on the location panel.
            sim.hglLocationForm.Press("AML", false, "");
            sim.hglLocationForm.Press("CALL", false, "");
            // The replies come on the comm system's own clock, which may lag the sim's under load.
            RunClock(sim, 20, () => states.Count > 0);
            replies.Clear();
            sim.commSystem.CurrentConversation.State = states[0];
            RunClock(sim, 20, () => replies.Contains("Never mind."));

            Assert.Contains("Hold back train 7914.", replies);
            Assert.Contains("Close track Blok Aml-Hgl 1.", replies);
        }

        [Fact]
        public void TheAIDispatcherOffersToHoldATrainNotYetHeldAndKeepsItHeld()
        {
            Sim sim = LoadHengelo();

            // 7914 (08:10 from Almelo) runs onto AML_0, in Almelo's area, as above.
            DateTime end = sim.timer.Now.AddMinutes(10);
            sim.timer.SpeedMultiplier = 100;
            sim.timer.Start();
            while (sim.TrackByDescription("AML_0").Consists.Count == 0 && sim.timer.Now < end) Pump();
            sim.timer.Pause();
            RenviRen.Vehicles.Consist train = sim.TrackByDescription("AML_0").Consists[0];
            RenviRen.Interlocking.AIDispatcher almelo = train.CurrentAIDispatcher;

            // Not held yet: the player may hold it, not let it go again; held, the other way round.
            Assert.Contains(train, almelo.HoldableTrains);
            Assert.DoesNotContain(train, almelo.ResumableTrains);
            almelo.AddStoppedTrain(train.ID);
            Assert.DoesNotContain(train, almelo.HoldableTrains);
            Assert.Contains(train, almelo.ResumableTrains);

            // The cleanup of gone trains, 5 to 10 minutes after the start at 08:05:24, keeps it.
            sim.timer.Start();
            while (sim.timer.Now < new DateTime(1974, 11, 15, 8, 15, 30)) Pump();
            sim.timer.Pause();
            Assert.Contains(train, sim.consistList.Consists.Values.Cast<RenviRen.Vehicles.Consist>());
            Assert.Contains(train.ID, almelo.TrainsToBeStopped);
        }

        [Fact]
        public void TheDriverOf7914WaitingAtSignal102CallsAndPressingHisButtonAnswersTheCall()
        {
            Sim sim = LoadHengelo();

            // Nobody sets a route for 7914 (08:10 from Almelo): it stops at signal 102 and its
            // driver calls after a while; the call waits on a button of the location panel.
            string button = null;
            DateTime end = sim.timer.Now.AddMinutes(25);
            sim.timer.SpeedMultiplier = 250;
            sim.timer.Start();
            while (button == null && sim.timer.Now < end)
            {
                Pump();
                foreach (KeyValuePair<string, CommQueue<CommConversation>> queue in sim.commSystem.DynamicIncoming)
                {
                    if (queue.Value.Count > 0 && queue.Value.Peek().ID == "7914") button = queue.Key;
                }
            }
            sim.timer.Pause();
            Assert.NotNull(button);
            CommConversation call = sim.commSystem.DynamicIncoming[button].Peek();

            sim.hglLocationForm.Press(button, false, "");

            Assert.Same(call, sim.commSystem.CurrentConversation);
            Assert.True(call.Answered);
        }

        [Fact]
        public void AllowingAnEngineeringWorkersRequestOnTheLocationPanelStartsTheWork()
        {
            Sim sim = TestStation.LoadHengelo();
            TestStation.Run(sim, 2);

            // The first engineering work asks for its track now; the worker's call waits on BASA.
            RenviRen.GamePlay.EngineeringWorkItem work = sim.works.ToList()[0];
            work.StartTime = sim.timer.Now;
            TestStation.Run(sim, 2);
            Assert.True(work.Calling);

            // The dispatcher allows it and confirms: the work starts and the worker calls no more.
            sim.commSystem.DynamicIncoming["BASA"].Peek().State = 4;
            TestStation.Run(sim, 2);
            Assert.True(work.Active);
            Assert.False(work.Calling);
        }

        [Fact]
        public void ADriverWhoseWaitingAtAVirtualSignalCallIsHungUpUnansweredCallsAgainWithinSeconds()
        {
            Sim sim = LoadHengelo();

            // Hengelo has no virtual signal: 7914 (08:10 from Almelo) is made to call about waiting
            // at one by its call time set to now as it runs in; the call waits on a panel button.
            RenviRen.Vehicles.Consist train = null;
            string button = null;
            sim.timer.SpeedMultiplier = 250;
            sim.timer.Start();
            while (button == null && sim.timer.Now < new DateTime(1974, 11, 15, 8, 30, 0))
            {
                Pump();
                foreach (RenviRen.Vehicles.Consist c in sim.consistList.Consists.Values)
                {
                    if (c.ID == "7914") train = c;
                }
                if (train != null && !train.DriverCommunication) train.TimeToCallAboutBeingStoppedAtVirtualSignal = sim.timer.Now;
                foreach (KeyValuePair<string, CommQueue<CommConversation>> queue in sim.commSystem.DynamicIncoming)
                {
                    if (queue.Value.Count > 0 && queue.Value.Peek().Type == CommConversation.ConversationType.TrainWaitingAtVirtualSignal) button = queue.Key;
                }
            }
            sim.timer.Pause();
            Assert.NotNull(button);
            CommConversation call = sim.commSystem.DynamicIncoming[button].Peek();
            DateTime retry = DateTime.MinValue;
            call.OnResult += delegate { retry = train.TimeToCallAboutBeingStoppedAtVirtualSignal; };

            // Picked up, then hung up with END before the driver's report is acknowledged.
            sim.hglLocationForm.Press(button, false, "");
            sim.hglLocationForm.Press("END", false, "");

            Assert.InRange(retry, sim.timer.Now, sim.timer.Now.AddSeconds(20));
        }

        [Fact]
        public void ADriverAskingForTurnaroundAccessIsOfferedAnAllowAndADenyReplyThatReadApart()
        {
            Sim sim = LoadHengelo();
            List<string> replies = new List<string>();
            sim.commSystem.buttonRequested += delegate (object sender, string text, int next, CommConversation c) { replies.Add(text); };

            // Hengelo has no virtual signal: 7914's driver is made to ask on HGL_1, past his introduction.
            CommConversation call = new CommConversation(null, CommConversation.ConversationType.VSignal_RequestTurnaroundAccess, "7914", "HGL_1", sim);
            call.State = 2;
            RunClock(sim, 10, () => replies.Count == 2);

            Assert.Equal(2, replies.Count);
            Assert.NotEqual(replies[0], replies[1]);
            Assert.DoesNotContain(replies, reply => reply.Contains("not found"));
        }

        [Fact]
        public void APunchCardReadOnTrack11SendsItsDestinationToThePlatformDisplay()
        {
            Sim sim = LoadHengelo();
            PlatformAnnounceSystem console = sim.AnnouncementConsoles.Values.First();
            PunchCard card = sim.GeneratePunchCards(console).First();

            console.Command("11");
            console.CurrentCard = card;
            console.ReadingButton = true;
            RunClock(sim, 6);

            Assert.False(console.ReadingButton);
            Assert.Equal(card.Destination, console.Destination);
            Assert.Equal(card.Destination, console.Tracks[0, 0].TargetPlatformCode);
        }

        [Fact]
        public void StopHaltsThePlatformDisplayAtItsNextCodeAndResetSendsItTo50()
        {
            Sim sim = LoadHengelo();
            PlatformAnnounceSystem console = sim.AnnouncementConsoles.Values.First();
            console.Command("11");
            console.Destination = 12;

            console.ReadKeyPad();
            console.Tracks[0, 0].TargetTrainType = 3;
            console.Command("CONTROL_STOP");
            Assert.Equal(49, console.Tracks[0, 0].TargetPlatformCode);
            Assert.Equal(1, console.Tracks[0, 0].TargetTrainType);

            console.ReadKeyPad();
            console.Command("CONTROL_RESET");
            Assert.Equal(50, console.Tracks[0, 0].TargetPlatformCode);
        }

        [Fact]
        public void APunchCardPanelWhoseGroupNamesATrackTheStationLacksOpensWithItsPlatforms()
        {
            Sim sim = LoadHengelo();
            PlatformAnnounceSystem console = ConsoleNamingHGL9(sim);

            // As the announce window opens the console's panel, then lists its platforms for the card stack.
            new Signals_Basic.PlatformAnnounce.PunchCards.PunchCardPanel().AnnounceSystem = console;
            Assert.Equal(new[] { sim.TrackByDescription("HGL_1").Platform }, console.GetPlatforms());
        }

        [Fact]
        public void ACellWhoseTrackTheStationLacksTakesTheKeypadStopAndReset()
        {
            Sim sim = LoadHengelo();
            PlatformAnnounceSystem console = ConsoleNamingHGL9(sim);

            console.Command("12");
            console.Destination = 12;
            Assert.Null(Record.Exception(() => console.ReadKeyPad()));
            Assert.Null(Record.Exception(() => console.Command("CONTROL_STOP")));
            Assert.Null(Record.Exception(() => console.Command("CONTROL_RESET")));
            Assert.False(console.ButtonIlluminated("12"));
        }

        [Fact]
        public void F5PutsADangerLabelOnAGroupButtonWhichThenStaysUnpressedUntilF6TakesItOff()
        {
            Sim sim = LoadHengelo();
            GroupButtonController buttons = sim.groupButtonController;
            XmlDocument visual = new XmlDocument();
            visual.Load(new MemoryStream((byte[])hengelo_data.Hengelo.ResourceManager.GetObject("groupbuttons")));
            RectangleF r = new VectorGraphic(visual, 1f)["BUTTONWGT"].Bounds;
            Point wgt = new Point((int)((r.X + r.Width / 2) * buttons.Scale), (int)((r.Y + r.Height / 2) * buttons.Scale));

            Assert.True(sim.ShortCutsEnabled);
            sim.F5 = true;
            Assert.True(sim.PlacingDangerLabel);
            buttons.MouseDown(wgt, MouseButtons.Left);
            Assert.False(sim.PlacingDangerLabel);
            buttons.MouseDown(wgt, MouseButtons.Left);
            Assert.DoesNotContain("BUTTONWGT", buttons.GetState());

            sim.F6 = true;
            buttons.MouseDown(wgt, MouseButtons.Left);
            Assert.False(sim.RemovingDangerLabel);
            buttons.MouseDown(wgt, MouseButtons.Left);
            Assert.Contains("BUTTONWGT", buttons.GetState());
        }

        [Fact]
        public void SpaceSilencesEveryTrackBuzzerForAboutFiveMinutesWhenTheSettingsChooseThatAlarm()
        {
            Sim sim = LoadHengelo();
            sim.Settings["SOUNDKILLEXPERT"] = (int)Sim.SoundOptionFlags.VCVLBuzzer;

            sim.Space = true;

            RenviRen.Infrastructure.Track platform = sim.TrackByDescription("HGL_1");
            Assert.InRange(platform.BuzzingDisabledUntil, sim.timer.Now.AddMinutes(4.5), sim.timer.Now.AddMinutes(5.5));
        }

        [Fact]
        public void ACrossingReopenedAfterItsAlarmWaitsAgainBeforeItBecomesUnsafe()
        {
            Sim sim = LoadHengelo();
            sim.Settings["CROSSINGUNSAFEEXPERT"] = true;
            RRCrossingGroup group = sim.crossingGroups.Find(g => g.Name == "OW1");

            // Kept closed (BUEDET), OW1 closes in 10 s, alarms 30 s later and turns unsafe 5 to 20 s after.
            group.KeepClosed = true;
            RunClock(sim, 70, () => group.Status == RRCrossingGroup.RRCrossingMode.ClosedUnsafe);
            Assert.Equal(RRCrossingGroup.RRCrossingMode.ClosedUnsafe, group.Status);

            // Let go (BUEDELT) it opens; kept closed again, its new alarm waits at least 5 s again.
            group.KeepClosed = false;
            RunClock(sim, 20, () => group.Status == RRCrossingGroup.RRCrossingMode.Open);
            group.KeepClosed = true;
            RunClock(sim, 60, () => group.Status == RRCrossingGroup.RRCrossingMode.ClosedAlarm);
            RunClock(sim, 3);
            Assert.Equal(RRCrossingGroup.RRCrossingMode.ClosedAlarm, group.Status);
        }

        /// <summary>The window thread on which the clock ticks, as on the program's window thread.</summary>
        private readonly WindowThread window = new WindowThread();

        /// <summary>
        /// The shipped station, loaded as Main.InitNew loads it, its clocks ticking on window: the forms
        /// made in the load don't put Mono's context in its place, whose one control may live on
        /// another of the runner's threads.
        /// </summary>
        private Sim LoadHengelo()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(window);
            WindowsFormsSynchronizationContext.AutoInstall = false;
            try
            {
                return TestStation.LoadHengelo();
            }
            finally
            {
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }

        /// <summary>A platform display console of the station whose first group shows HGL_1 and HGL_9, a track the station lacks.</summary>
        private static PlatformAnnounceSystem ConsoleNamingHGL9(Sim sim)
        {
            XmlDocument data = new XmlDocument();
            data.LoadXml("<System id=\"HGL\" name=\"Hengelo\" panel=\"0,0,400,200\"><Group index=\"1\">" +
                "<Platform subindex=\"1\" track=\"HGL_1\" name=\"1\"/><Platform subindex=\"2\" track=\"HGL_9\" name=\"9\"/></Group></System>");
            return new PlatformAnnounceSystem(data.DocumentElement, sim);
        }

        /// <summary>Runs the simulation clock for the given simulated seconds, ten times faster than real time, or until until holds.</summary>
        private void RunClock(Sim sim, int seconds, Func<bool> until = null)
        {
            DateTime end = sim.timer.Now.AddSeconds(seconds);
            sim.timer.SpeedMultiplier = 10;
            sim.timer.Start();
            while (sim.timer.Now < end && (until == null || !until())) Pump();
            sim.timer.Pause();
        }

        /// <summary>Runs the clocks' waiting ticks, waiting up to 20 ms for one, and the forms' messages on this thread.</summary>
        private void Pump()
        {
            System.Threading.SendOrPostCallback tick;
            for (int wait = 20; window.Posted.TryTake(out tick, wait); wait = 0) tick(null);
            Application.DoEvents();
        }
    }
}
