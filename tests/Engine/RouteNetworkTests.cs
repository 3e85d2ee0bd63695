using System.Collections.Generic;
using System.Reflection;
using System.Text;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Simulation;
using Xunit;

namespace Signals.Tests
{
    public class RouteNetworkTests
    {
        [Fact]
        public void NetworkDefinitionLinksItemsAndTidiesExclusions()
        {
            // Exemption items ("X") stand for no object of the station, so no station data is needed.
            StringBuilder log = new StringBuilder();
            RouteNetwork network = new RouteNetwork(null, "XA,,XB\r\nXB,XA,XC\r\nXC,XB,\r\n!XA,XC\r\n", ref log);

            Assert.Equal(3, network.networkItems.Count);
            Assert.Equal("XA", network.Get("XB").NeL);
            Assert.Equal("XC", network.Get("XB").NeR);
            Assert.Null(network.Get("XA").NeL);
            Assert.Null(network.Get("XZ"));
            Assert.Equal(new List<string> { "XA", "XC" }, network.Exclusions[0]);
        }

        [Fact]
        public void LaterLineOverwritesOnlyTheNeighboursItGives()
        {
            StringBuilder log = new StringBuilder();
            RouteNetwork network = new RouteNetwork(null, "XA,,XB\r\nXA,XZ,\r\n", ref log);

            Assert.Equal(1, network.networkItems.Count);
            Assert.Equal("XZ", network.Get("XA").NeL);
            Assert.Equal("XB", network.Get("XA").NeR);
        }

        [Fact]
        public void OverlapShorterThanNeededIsNotTakenForItsHigherPriority()
        {
            // An overlap of 300 meets the 200 a train route above 60 needs; a later one of 50 ranks higher.
            Sim sim = TestStation.LoadHengelo();
            Route longOverlap = new Route { OverlapDistance = 300, Priority = 1 };
            Route shortOverlap = new Route { OverlapDistance = 50, Priority = 5 };
            MethodInfo best = typeof(RouteList).GetMethod("FindBestOverlapRoute", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.Same(longOverlap, best.Invoke(sim.routeList, new object[] { new List<Route> { longOverlap, shortOverlap }, 200 }));
        }
    }
}
