/*
 * Carries the outcome flags of a route check by value; CheckSuperRoute reads the switch, movement,
 * flanking, block, in-use, start-signal, opposite-signal and stop-thru flags to accept or reject
 * each leg.
 */
using System.Collections.Generic;

namespace RenviRen.Interlocking {
    public partial class Interlocking {
        public struct RouteCheck {
            public bool startSignalActive;
            public bool switchesCheck;
            public bool partOfRouteInUse;
            public bool oppositeMovement;
            public bool flankingAvailable;
            public bool overlapAvailable;
            public bool RouteLeadsToCatlessTrack;
            public bool autoblocksectionProblem;
            public bool oppositeSignalProblem;
            public bool cooperationProblem;
            public bool stopthruProblem;
            public bool glockOrBridgeProblem;
            public bool isOccupied;
            public bool lockedSignal;
            /// <summary>
            /// As a struct, a default RouteCheck has every flag false and lockedSwitches null.
            /// </summary>
            public List<string> lockedSwitches;
            public bool routesExist;
        }
    }
}
