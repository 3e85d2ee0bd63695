/*
 * Loads the station with the catenary expert option and checks how switching and earthing change
 * catenary power. Opening one feeder unpowers only its track's group, and earthing a group earths
 * each of its tracks that has catenary.
 */
using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Simulation;
using Xunit;

namespace Signals.Tests
{
    public class CatenaryTests
    {
        [Fact]
        public void OpeningTheFeederOfTrackOneUnpowersItsCatenary()
        {
            // As Main.InitNew builds and loads it, with the expert option Catenary Expert on.
            Sim sim = TestStation.LoadHengelo("CATENARYEXPERT");

            Assert.Equal(3, sim.catenarySystem.Count);
            CatenaryGroup track1 = sim.catenaryGroups.Find(g => g.ID == "CAT_1");
            CatenaryGroup track2 = sim.catenaryGroups.Find(g => g.ID == "CAT_2");
            Assert.True(track1.Powered);

            // Feeder VS_1 of area HGL is a serial connector; moving it while track 1 is powered
            // opens it.
            CatenaryConnector feeder = sim.catenarySystem.CatenaryConnectorsByArea["HGL"].Find(c => c.Name == "VS_1");
            ((CatenarySerial)feeder).Move();

            Assert.False(track1.Powered);
            // Track 2 keeps its power, so the change stays within the feeder's group.
            Assert.True(track2.Powered);
        }

        [Fact]
        public void EarthingAPoweredGroupEarthsItsTracks()
        {
            Sim sim = TestStation.LoadHengelo("CATENARYEXPERT");
            CatenaryGroup track1 = sim.catenaryGroups.Find(g => g.ID == "CAT_1");
            Assert.True(track1.Powered);

            track1.Earthed = true;

            // Only the group's tracks that carry catenary are expected to be earthed.
            List<RenviRen.Infrastructure.Track> tracks = sim.tracks.FindAll(t => t.CatenaryGroup == track1 && t.HasCatenary);
            Assert.NotEmpty(tracks);
            Assert.All(tracks, t => Assert.True(t.CatenaryEarthed));
        }
    }
}
