/*
 * Tests for reading a route network from text, choosing overlap routes, building super routes and
 * calling routes. The network tests use exemption items and need no station. The rest load the
 * shipped Hengelo station through TestStation.LoadHengelo and reach non-public parts of RouteList
 * through reflection. In a network string, each line names an item, then its left neighbour, then
 * its right neighbour, and a line starting with "!" becomes an entry of Exclusions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;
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
            // Three items form a chain XA, XB, XC. An empty field leaves that side unset, which is
            // why XA has no left neighbour. The "!" line is stored without its "!" as the first
            // exclusion list.
            RouteNetwork network = new RouteNetwork(null, "XA,,XB\r\nXB,XA,XC\r\nXC,XB,\r\n!XA,XC\r\n", ref log);

            Assert.Equal(3, network.networkItems.Count);
            Assert.Equal("XA", network.Get("XB").NeL);
            Assert.Equal("XC", network.Get("XB").NeR);
            Assert.Null(network.Get("XA").NeL);
            // An item that no line defines gives null from Get rather than an error.
            Assert.Null(network.Get("XZ"));
            Assert.Equal(new List<string> { "XA", "XC" }, network.Exclusions[0]);
        }

        [Fact]
        public void LaterLineOverwritesOnlyTheNeighboursItGives()
        {
            StringBuilder log = new StringBuilder();
            // XA is defined twice. The second line gives only a left neighbour, XZ, so the right
            // neighbour XB from the first line stays and there is still one item.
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
            // FindBestOverlapRoute is not public, so it is reached by reflection; the second
            // argument, 200, is the overlap distance the route needs.
            MethodInfo best = typeof(RouteList).GetMethod("FindBestOverlapRoute", BindingFlags.Instance | BindingFlags.NonPublic);

            // On priority alone the 50 overlap would win, 5 against 1. It falls short of 200,
            // though, so the 300 overlap is returned as the same instance.
            Assert.Same(longOverlap, best.Invoke(sim.routeList, new object[] { new List<Route> { longOverlap, shortOverlap }, 200 }));
        }

        [Fact]
        public void SuperRoutesAreFoundPastARouteWithoutAnEndButton()
        {
            // A route file whose first route runs from 106 over ES_2 to the panel's edge, with no end button.
            Sim sim = TestStation.LoadHengelo();
            // LoadRoutes reads the XML from a stream. EDGE has a track item but no
            // EndSignalNumber, and TO101 runs straight from 106 to 101.
            sim.routeList.LoadRoutes(new MemoryStream(Encoding.UTF8.GetBytes(
                "<Routes><Route MD5=\"EDGE\" StartSignalNumber=\"106\" Fleetable=\"False\"><Item Type=\"Track\">ES_2</Item></Route>"
                + "<Route MD5=\"TO101\" StartSignalNumber=\"106\" EndSignalNumber=\"101\" Fleetable=\"False\" /></Routes>")));

            // The super route asks for 106 to 101, so the search must go past EDGE, which has no
            // end button, and not stop there.
            sim.routeList.LoadSuperRoutes("<SuperRoutes><SuperRoute description=\"106-101\"><Part StartSignal=\"106\" EndSignal=\"101\" /></SuperRoute></SuperRoutes>");

            // The loaded super route is read from the end of SuperRoutes, after the ones built for
            // the station.
            SuperRoute loaded = sim.routeList.SuperRoutes[sim.routeList.SuperRoutes.Count - 1];
            // It has one part, the direct route, matched through Hash against the MD5 attribute
            // TO101.
            Assert.Equal("TO101", Assert.Single(loaded).Hash);
        }

        [Fact]
        public void SuperRoutesOnACircleGoRoundItOnce()
        {
            // 102 and 104 on a circle with no end buttons: the shunt route from each ends at the other.
            Sim sim = TestStation.LoadHengelo();
            StringBuilder log = new StringBuilder();
            // There are four items, and the last line links back to the first, so the chain has no
            // open end.
            RouteNetwork circle = new RouteNetwork(sim, "S102,TES_1,THGL_1\r\nTHGL_1,S102,S104\r\nS104,THGL_1,TES_1\r\nTES_1,S104,S102\r\n", ref log);

            // A RouteList built on this network works out its own routes and super routes from it.
            RouteList routes = new RouteList(sim, circle);

            // Exactly one super route may start at 102; Single fails on none or on several.
            SuperRoute round = Assert.Single(routes.SuperRoutes, s => s[0].StartSignal.Description == "102");
            // There are two parts, 102 to 104 and 104 back to 102. The search stops when it gets
            // back to its start and does not keep going round.
            Assert.Equal(2, round.Count);
            Assert.Equal("102", round[1].EndSignalForRoute.Description);
        }

        [Fact]
        public void SuperRouteRequestedAgainWithinTheRelayDelayIsRefused()
        {
            // Shunting from 102 to ES1 as one super route: 102 to 104, then 104 to ES1.
            Sim sim = TestStation.LoadHengelo();
            // Only shunt routes are kept, and each Single below throws unless exactly one shunt
            // route joins the named signal and button.
            List<Route> shunts = sim.routeList.Cast<Route>().Where(r => r.TypeOfRoute == Route.RouteType.Shunt).ToList();
            SuperRoute toES1 = new SuperRoute(new List<Route>
            {
                shunts.Single(r => r.StartSignal.Description == "102" && r.EndButtonForRoute.FriendlyName == "104"),
                shunts.Single(r => r.StartSignal.Description == "104" && r.EndButtonForRoute.FriendlyName == "ES1")
            });
            // It is added by hand, so that a call from 102 to ES1 finds it as a super route.
            sim.routeList.SuperRoutes.Add(toES1);
            Signal start = sim.SignalByName("102");
            EndButton es1 = sim.EndButtonByName("ES1");

            // The first call queues both parts of the super route.
            RouteList.CallRouteGermany(start, null, es1, Route.RouteType.Shunt, false, false, false, false, false);
            // The same call is made again at once, with no time passed, so it falls within the
            // relay delay.
            RouteList.CallRouteGermany(start, null, es1, Route.RouteType.Shunt, false, false, false, false, false);

            // Only the two parts of the first call are queued; the repeat added nothing.
            Assert.Equal(2, sim.routeList.ToCallShuntRoutes.Count);
            // Running on lets the relay delay pass, so the queued routes get set and 102 shows
            // proceed.
            TestStation.Run(sim, 20);
            Assert.True(start.IsProceed);
        }

        [Fact]
        public void ViaRouteKeepsTheBestRouteWhoseSwitchesAreAlreadyInPlace()
        {
            // 102 to platform 1 with its switch already set, and a lesser route there that also needs switch 2 thrown.
            Sim sim = TestStation.LoadHengelo();
            // This is the one train route from 102 to end button 104.
            Route best = sim.routeList.Cast<Route>().Single(r => r.TypeOfRoute == Route.RouteType.Train && r.StartSignal.Description == "102" && r.EndButtonForRoute.FriendlyName == "104");
            foreach (RouteItem ri in best)
            {
                // Each switch of the route is commanded to the state the route needs, so the route
                // is already in place before the search.
                if (ri.AsObject is Switch) ri.AsSwitch.CommandedState = ri.RequiredState;
            }
            Switch two = sim.SwitchByName("2");
            // The copy ranks one below the best route and also needs switch 2 opposite to its
            // current command, so it could only be set by throwing that switch.
            Route detour = new Route(best) { Priority = best.Priority - 1, TypeOfRoute = best.TypeOfRoute };
            detour.AddSwitch(two, two.CommandedState == Switch.State.Normal ? Switch.State.Reverse : Switch.State.Normal);
            ((List<Route>)typeof(RouteList).GetField("routes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sim.routeList)).Add(detour);

            // The search returns the route whose switches already match, as the very same
            // instance, even though another route shares its ends.
            Assert.Same(best, RouteList.FindSwitchPositionMatchingRoute(best.StartSignal, null, best.EndButtonForRoute, Route.RouteType.Train));
        }
    }
}
