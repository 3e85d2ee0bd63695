/*
 * Holds the track layout as a graph of items keyed by a one-letter prefix plus a name (T track, W
 * switch, S signal, E end button, X marker). Each item stores its left and right neighbour codes,
 * or four leg codes for a switch. The constructor parses a comma-separated definition and resolves
 * track, switch, signal and end-button names against the simulation. Route generators reset the
 * shared RecurseCount and walk from a signal in the direction it faces. At a facing switch the
 * walker copies its item list, recurses down the reverse leg and keeps going on the normal leg,
 * adding each finished list to one shared result list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using Common.Parsing;

namespace RenviRen.Interlocking.RouteSearching
{
    public class RouteNetwork
    {
        /// <summary>
        /// Source of the Track, Switch, Signal and EndButton objects. Parsing, the sanity checks
        /// and several lookups resolve the name after the prefix through it, e.g. code "T12" is
        /// looked up as track "12".
        /// </summary>
        Sim simulation;
        /// <summary>
        /// Every network item by its prefixed code. Switch codes map to RouteNetworkSwitchItem
        /// instances, which carry the four leg links read by SwitchNext; other codes map to plain
        /// items read by Next. The field is public, so code outside this class can read or change
        /// the graph.
        /// </summary>
        public Dictionary<string, RouteNetworkItem> networkItems;
        /// <summary>
        /// Entries from definition rows that start with "!", stored with the "!" removed from the
        /// first entry; within this class only the parser fills the list.
        /// </summary>
        public List<List<string>> Exclusions { get; private set; }
        /// <summary>
        /// The builder handed to the constructor. Log appends to it, so route-search messages and
        /// error strings end up with the caller; the sanity checks write to a separate local
        /// builder instead.
        /// </summary>
        public StringBuilder log;
        /// <summary>
        /// Counts walker calls since the last reset by a generator. Every branch of one search
        /// shares it, so the limit of 250 bounds the total number of branches tried, not just the
        /// depth. Once the limit is passed, every further call returns its limit message at once.
        /// </summary>
        int RecurseCount;



        /// <summary>
        /// Builds the routes that start at the named signal. Each route is a list of item codes
        /// beginning with the start signal. Lists closed at a signal or end button get a last entry
        /// of Route.HeaderTag plus the route type, while via-button lists are stored without it. An
        /// unknown signal is logged and gives an empty list.
        /// </summary>
        public List<List<string>> GenerateRoutesForSignalGermany(string signalName)
        {
            List<List<string>> routeList = new List<List<string>>();
            // Signals are keyed as "S" plus their name, so signal "12" is looked up as "S12", and
            // that code is the first entry of every route found.
            string signalData = "S" + signalName;
            Log("Starting.... using signal " + signalName);

            if (Exists(signalData))
            {
                RouteNetworkItem rItem = Get(signalData);

                List<string> routeItems = new List<string>();

                // The cast relies on S items holding a Signal, which is what
                // GetOrCreateDefaultItem stores for that prefix.
                Signal aSignal = (Signal)rItem.SimObject;
                routeItems.Add(signalData);
                // Walks start in the signal's own facing direction; the first step leaves the
                // signal going the way it faces.
                Direction startNextDir = aSignal.SignalDirection;

                // Reset once here, so the two walks run for a ShuntToMain or ShuntSignalTrainLegal
                // signal share the same 250-call budget.
                RecurseCount = 0;

                string err = string.Empty;

                // so first, we determine the signal type, and handle those routes first
                if (aSignal.Classification == Common.TileTypes.SignalClassification.ShuntToMain)
                {
                    // ShuntToMain signals get a train search with GroupExit set, so train routes
                    // may run past a first ShuntSignalTrainLegal signal, followed by an ordinary
                    // shunt search.
                    err = RecursiveNextGermany(signalData, routeItems, startNextDir, routeList, "", Route.RouteType.Train, true, false, false);
                    // A fresh list is needed because the first walk appends to routeItems and may
                    // have stored that very list in routeList; reusing it would change a route
                    // already found.
                    routeItems = new List<string>();
                    routeItems.Add(signalData);
                    err = RecursiveNextGermany(signalData, routeItems, startNextDir, routeList, "", Route.RouteType.Shunt, false, false, false);
                }
                else if (aSignal.Classification == Common.TileTypes.SignalClassification.ShuntSignalTrainLegal)
                {
                    // ShuntSignalTrainLegal signals get both a train and a shunt search, but
                    // without GroupExit, so their train routes end at the first suitable signal.
                    err = RecursiveNextGermany(signalData, routeItems, startNextDir, routeList, "", Route.RouteType.Train, false, false, false);
                    routeItems = new List<string>();
                    routeItems.Add(signalData);
                    err = RecursiveNextGermany(signalData, routeItems, startNextDir, routeList, "", Route.RouteType.Shunt, false, false, false);
                }
                else if (aSignal.isMainSignal)
                {
                    // as is
                    err = RecursiveNextGermany(signalData, routeItems, startNextDir, routeList, "", Route.RouteType.Train, false, false, false);
                }
                else
                {
                    // as is
                    err = RecursiveNextGermany(signalData, routeItems, startNextDir, routeList, "", Route.RouteType.Shunt, false, false, false);
                }

                // A non-empty string means a walk hit a limit or an undefined item; routes stored
                // before that point stay in the list.
                if (!string.IsNullOrEmpty(err))
                {
                    Log("Error finding routes from start signal " + signalData);
                    Log("Error: " + err);
                    Log("Operation was aborted!");
                }
            }
            else
            {
                Log("No data for signal " + signalName + "!");
            }

            // Walkers store reverse-leg routes while the normal leg is still running, so a reverse
            // leg's route is added first. E.g. one facing switch with both legs reaching an exit
            // signal stores [S1,..,RW5,..] and then [S1,..,NW5,..]; after Reverse the normal-leg
            // route comes first.
            routeList.Reverse();

            return routeList;
        }

        // only step is to stop recursion if the game limit is hit, to avoid crash at reload
        private string RecursiveNextGermany(
            string current,
            List<string> routeItems,
            Direction dir,
            List<List<string>> routeList,
            string lastValue,
            Route.RouteType TypeOfRoute,
            bool GroupExit,
            bool GroupSignalFound,
            bool StopAtFirstMain)
        {
            // Walks from current in direction dir, adding items to routeItems and storing each
            // finished list in routeList; lastValue is the item just left, needed to tell which
            // leg a trailing switch is entered by. GroupExit lets train routes pass one
            // ShuntSignalTrainLegal signal, GroupSignalFound marks that it has been passed, and
            // StopAtFirstMain makes the next such signal close the route. Returns the joined error
            // text of this call and of every branch it started.
            string data = "";
            RecurseCount++;
            // Over the limit, the call returns this message before touching routeItems, so the
            // branch that triggered it yields no route.
            if (RecurseCount > 250)
            {
                data = "Recursion count hit the limit! Data error is likely.";
                return data;
            }

            // mLast holds the item stepped off most recently; GetSwitchPosition compares it with a
            // trailing switch's legs to find the entry leg.
            string mLast = lastValue;
            string mCurrent = current;

            int loopCounter = 0;

            // The loop ends when mCurrent is empty. Next and SwitchNext return an empty code for
            // an unknown item or a missing link, and the cases that finish a route clear mCurrent
            // themselves. Leaving the loop in the first way stores nothing for the current list
            // unless a case already did.
            while (mCurrent != string.Empty)
            {
                // Per-call step cap: after 1000 steps the loop stops with a message, and the list
                // being built is not stored.
                loopCounter++;
                if (loopCounter > 1000)
                {
                    data = "Loop counter was very large!";
                    break;
                }

                // mCurrent is non-empty inside the loop, so its first character exists and selects
                // the item kind.
                string first = mCurrent.Substring(0, 1);

                switch (first)
                {
                    case "W":
                        // is it facing?
                        string currSwitch = mCurrent;
                        // IsFacing is true when the switch has two different onward legs in dir
                        // and one shared leg behind it, so the walk splits here.
                        if (IsFacing(currSwitch, dir))
                        {
                            mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                            mLast = currSwitch;
                            // The copy is taken before "N" is added, so the two lists differ only
                            // from here on: with [S1,T2] at facing W5 the loop keeps [S1,T2,NW5]
                            // and the branch gets [S1,T2,RW5].
                            List<string> reverseRouteItems = new List<string>(routeItems);
                            routeItems.Add("N" + currSwitch);
                            reverseRouteItems.Add("R" + currSwitch);
                            Direction rDir = dir;
                            // The reverse leg is read from currSwitch because mCurrent already
                            // points down the normal leg. The branch keeps the group flags but is
                            // started with StopAtFirstMain false.
                            string rNext = SwitchNext(currSwitch, dir, Switch.State.Reverse);

                            // the reverse leg is searched recursively, the normal leg continues here
                            data += RecursiveNextGermany(rNext, reverseRouteItems, rDir, routeList, mLast, TypeOfRoute, GroupExit, GroupSignalFound, false);
                        }
                        else
                        {
                            // A switch entered from a trailing side. For a crossing, whose legs
                            // differ on both sides, the onward leg depends on the leg the walk
                            // came in by, read from mLast. Any result other than "N", including
                            // "-" for an unmatched entry, follows the reverse leg.
                            if (IsCrossing(currSwitch))
                            {
                                string position = GetSwitchPosition(mLast, currSwitch, dir);
                                if (position == "N")
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                }
                                else
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Reverse);
                                }
                                mLast = currSwitch;
                                routeItems.Add(position + currSwitch);
                                // These breaks leave only the switch statement; the while loop
                                // carries on with the new mCurrent.
                                break;
                            }
                            else
                            {
                                // A trailing switch that is not a crossing continues over its
                                // normal link in dir and records the leg it was entered by, e.g.
                                // "RW5" when arriving from the reverse side.
                                string position = GetSwitchPosition(mLast, currSwitch, dir);
                                mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                mLast = currSwitch;
                                routeItems.Add(position + currSwitch);
                                break;
                            }
                        }
                        break;
                    case "S":
                        // An S code with no network item stops this call at once, returning only
                        // this message and replacing any error text gathered so far in this call.
                        RouteNetworkItem rItem = Get(mCurrent);
                        if (rItem == null)
                        {
                            data = "Signal " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            Signal aSignal = (Signal)rItem.SimObject;
                            // Only signals facing the walk, other than the start signal, are
                            // examined. The start signal itself reaches the else branch because
                            // routeItems then holds just that signal, so Count is 1.
                            if (aSignal.SignalDirection == dir && routeItems.Count > 1)
                            {
                                // specialist types of signals - which override everything else?
                                // groups
                                if (aSignal.Classification == Common.TileTypes.SignalClassification.ShuntSignalTrainLegal && !GroupSignalFound)
                                {
                                    // On a train walk with GroupExit, the first
                                    // ShuntSignalTrainLegal signal in the walk's direction gives
                                    // two results. A branch copy carries on past it with
                                    // GroupSignalFound and StopAtFirstMain set, to reach the
                                    // signals beyond it, and the current list is closed at this
                                    // signal.
                                    if (GroupExit && TypeOfRoute == Route.RouteType.Train)
                                    {
                                        mLast = mCurrent; // the previous item
                                        routeItems.Add(mCurrent);
                                        // move past the item
                                        mCurrent = Next(mCurrent, dir);
                                        // get all signals beyond group
                                        GroupSignalFound = true; // needed to stop recursive calls finding just one route
                                        List<string> midRouteItems = new List<string>(routeItems);
                                        data += RecursiveNextGermany(mCurrent, midRouteItems, dir, routeList, mLast, TypeOfRoute, GroupExit, GroupSignalFound, true);
                                        // The shorter route ending at the group signal is stored
                                        // after the branch returns, so it lands in routeList after
                                        // the longer routes the branch found.
                                        routeItems.Add(Route.HeaderTag + TypeOfRoute.ToString());
                                        // ok
                                        routeList.Add(routeItems);
                                        // the main loop cancels
                                        mCurrent = string.Empty;
                                        break;
                                    }
                                }
                                // Inside the branch started above, the next ShuntSignalTrainLegal
                                // signal in the walk's direction closes the route there. Branches
                                // split off at later facing switches are started with
                                // StopAtFirstMain false, so for them the checks below decide.
                                if (aSignal.Classification == Common.TileTypes.SignalClassification.ShuntSignalTrainLegal)
                                {
                                    if (GroupSignalFound)
                                    {
                                        if (GroupExit && TypeOfRoute == Route.RouteType.Train)
                                        {
                                            if (StopAtFirstMain)
                                            {
                                                mLast = mCurrent; // the previous item
                                                routeItems.Add(mCurrent);
                                                routeItems.Add(Route.HeaderTag + TypeOfRoute.ToString());
                                                routeList.Add(routeItems);
                                                // the main loop cancels
                                                mCurrent = string.Empty;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Main signals end every route; shunt signals end only shunt
                                // routes. The signal and then the header entry are appended, e.g.
                                // [S1, T2, NW5, T6, S9, Route.HeaderTag + "Train"].
                                if (aSignal.isMainSignal || (aSignal.isShuntSignal && TypeOfRoute == Route.RouteType.Shunt))
                                {
                                    routeItems.Add(mCurrent);
                                    routeItems.Add(Route.HeaderTag + TypeOfRoute.ToString());
                                    routeList.Add(routeItems);
                                    // the main loop cancels
                                    mCurrent = string.Empty;
                                    break;
                                }
                                // A cover signal reaching this point is handled by route type. On
                                // a train walk, a copy of the list ending at the cover signal is
                                // stored as its own route and the walk continues past it, so both
                                // the short route and any longer one to the next main signal are
                                // found. A shunt walk just adds the signal and passes it.
                                if (aSignal.IsCoverSignal)
                                {
                                    if (TypeOfRoute == Route.RouteType.Train)
                                    {
                                        // save the current route - ends at cover signal
                                        routeItems.Add(mCurrent);
                                        // The copy keeps the stored short route from growing as
                                        // routeItems is extended further.
                                        List<string> shortRouteItems = new List<string>(routeItems);
                                        shortRouteItems.Add(Route.HeaderTag + TypeOfRoute.ToString());
                                        routeList.Add(shortRouteItems);
                                        mLast = mCurrent; // the previous item
                                                          // move past the item
                                        mCurrent = Next(mCurrent, dir);
                                    }
                                    else
                                    {
                                        mLast = mCurrent; // the previous item
                                        routeItems.Add(mCurrent);
                                        // move past the item
                                        mCurrent = Next(mCurrent, dir);
                                    }
                                }
                                else
                                {
                                    // Other signals facing the walk are added and passed, so they
                                    // appear inside the route.
                                    mLast = mCurrent; // the previous item
                                    routeItems.Add(mCurrent);
                                    // move past the item
                                    mCurrent = Next(mCurrent, dir);
                                }
                            }
                            else
                            {
                                // Signals facing the other way, and the start signal, are passed
                                // without being added to the list.
                                mLast = mCurrent; // the previous item
                                                  // move past the item
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    case "E":
                        RouteNetworkItem endButtonItem = Get(mCurrent);
                        // An E code without a network item ends this call with only this message.
                        if (endButtonItem == null)
                        {
                            data = "Endbutton " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            // The cast relies on E items holding an EndButton, which
                            // GetOrCreateDefaultItem stores, possibly one found through
                            // FindSpecialViaButton.
                            EndButton aButton = (EndButton)endButtonItem.SimObject;
                            // A via button is passed without being stored when routeItems is
                            // empty; only a caller passing an empty list can cause that, since the
                            // generators start every list with the signal.
                            if (aButton.IsViaButton && routeItems.Count == 0)
                            {
                                // not the route start
                                mLast = mCurrent;
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if (aButton.IsViaButton)
                            {
                                // A via button stores a copy of the list ending at the button,
                                // without a header entry, and the walk keeps going, so longer
                                // routes past the via button are still found.
                                List<string> newDataPath = new List<string>(routeItems);
                                newDataPath.Add(mCurrent);

                                mLast = mCurrent;
                                routeList.Add(newDataPath);
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if ((aButton.direction == EndButton.Direction.Right && dir == Direction.Left)
                                || (aButton.direction == EndButton.Direction.Left && dir == Direction.Right))
                            {
                                // The button must also accept this route type. A button marked
                                // Common accepts train and shunt routes.
                                if ((TypeOfRoute == Route.RouteType.Train && aButton.TypeOfRoute == EndButton.EBRouteType.Train) ||
                                    (TypeOfRoute == Route.RouteType.Shunt && aButton.TypeOfRoute == EndButton.EBRouteType.Shunt) ||
                                    (aButton.TypeOfRoute == EndButton.EBRouteType.Common))
                                {
                                    // then add it
                                    routeItems.Add(mCurrent);

                                    // move past the item
                                    mCurrent = Next(mCurrent, dir);
                                    // Train routes are extended past the end button. Tracks are
                                    // added, and opposite signals, end buttons and X items are
                                    // passed without being added, until a signal facing the walk,
                                    // a terminal, a switch or any other item. E.g. E4, T5, T6,
                                    // then S7 facing the walk gives ..., E4, T5, T6 and the
                                    // header; S7 is not included.
                                    if (TypeOfRoute == Route.RouteType.Train)
                                    {
                                        // extend the endbutton till an undefined condition (another EB or signal or end of line)
                                        while (mCurrent != string.Empty)
                                        {
                                            string currFirst = mCurrent.Substring(0, 1);
                                            if (currFirst == "T")
                                            {
                                                // move past the item
                                                routeItems.Add(mCurrent);
                                                mCurrent = Next(mCurrent, dir);
                                            }
                                            else if (currFirst == "S")
                                            {
                                                RouteNetworkItem rItem2 = Get(mCurrent);
                                                Signal aSignal2 = (Signal)rItem2.SimObject;
                                                if (aSignal2 != null)
                                                {
                                                    if (aSignal2.SignalDirection == dir)
                                                    {
                                                        // done now
                                                        mCurrent = string.Empty;
                                                    }
                                                    else
                                                    {
                                                        // move past the item
                                                        mCurrent = Next(mCurrent, dir);
                                                    }
                                                }
                                            }
                                            else if (currFirst == "E" || currFirst == "X")
                                            {
                                                // move past the item
                                                mCurrent = Next(mCurrent, dir);
                                            }
                                            // no logic to find switches - as train could route somewhere not desired
                                            else if (mCurrent == "DESPAWN" || mCurrent == "BUFFER" || mCurrent == "DERAIL")
                                            {
                                                // done now
                                                mCurrent = string.Empty;
                                            }
                                            else
                                            {
                                                // switch or anything else - stop extending
                                                mCurrent = string.Empty;
                                            }
                                        }
                                    }


                                    // The header closes the route after any extension. The list is
                                    // stored by reference, and clearing mCurrent ends the walk, so
                                    // the list is not changed afterwards.
                                    routeItems.Add(Route.HeaderTag + TypeOfRoute.ToString());
                                    routeList.Add(routeItems);
                                    // abort the process
                                    mCurrent = string.Empty;
                                }
                                else
                                {
                                    // The button faces against the walk but takes the other route
                                    // type, so it is passed without being added.
                                    mLast = mCurrent;
                                    mCurrent = Next(mCurrent, dir);
                                }
                            }
                            else
                            {
                                // A button whose direction is not opposite to the walk, e.g. a
                                // Right button on a walk heading Right, is passed without being
                                // added; only opposite-facing buttons can close a route.
                                mLast = mCurrent;
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    // Tracks are added unconditionally, so every track passed is part of the
                    // route.
                    case "T":
                        mLast = mCurrent; // the previous item
                                          // move past the item
                        routeItems.Add(mCurrent);
                        mCurrent = Next(mCurrent, dir);
                        // Stepping from T164BT onto W568 turns the walk round. dir flips to the
                        // opposite for the rest of this call and for any branches it starts, so
                        // later switches and signals are judged in the new direction.
                        if (mCurrent == "W568" && mLast == "T164BT")
                        {
                            dir = Consist.Opposite(dir);
                        }
                        break;
                    // X markers end a walk only for the matching route type and direction. An "XM"
                    // code stops train walks and an "XS" code stops shunt walks, with the third
                    // letter, R or L, choosing the direction; e.g. "XMR1" stops a train walk
                    // heading Right. The branch ends without storing a route; other X codes are
                    // passed and not added.
                    case "X":
                        // special item on how to handle crossword points etc - lookup network item, and find lockset
                        if (mCurrent.StartsWith("XM") && TypeOfRoute == Route.RouteType.Train)
                        {
                            if (mCurrent.StartsWith("XMR") && dir == Direction.Right)
                            {
                                mCurrent = string.Empty;
                            }
                            if (mCurrent.StartsWith("XML") && dir == Direction.Left)
                            {
                                mCurrent = string.Empty;
                            }
                        }
                        if (mCurrent.StartsWith("XS") && TypeOfRoute == Route.RouteType.Shunt)
                        {
                            if (mCurrent.StartsWith("XSR") && dir == Direction.Right)
                            {
                                mCurrent = string.Empty;
                            }
                            if (mCurrent.StartsWith("XSL") && dir == Direction.Left)
                            {
                                mCurrent = string.Empty;
                            }
                        }
                        if (!string.IsNullOrEmpty(mCurrent))
                        {
                            mLast = mCurrent;
                            mCurrent = Next(mCurrent, dir);
                        }
                        break;
                    // DERAIL, BUFFER and DESPAWN end the branch without storing the list, so a
                    // path running into one of them yields no route.
                    default:
                        // if BUFFER or DESPAWN exit
                        if (mCurrent == "DERAIL" || mCurrent == "BUFFER" || mCurrent == "DESPAWN")
                        {
                            mCurrent = string.Empty;
                        }
                        break;
                }
            }
            // Empty when neither a limit nor an undefined item was hit in this call or in any
            // branch it started.
            return data;
        }

        /// <summary>
        /// Collects paths from current to the single end-button code endButton, given with its
        /// prefix, e.g. "E9". Same-direction signals that allow coupled running through are added
        /// and passed. Any other same-direction signal met once the list holds more than the start
        /// signal ends the branch without a route. Stored lists end at endButton and get no header
        /// entry.
        /// </summary>
        internal string RecursiveNextDefinedFinishGermany(
                                 string current,
                                 List<string> routeItems,
                                 Direction dir,
                                 List<List<string>> routeList,
                                 string lastValue,
                                 string endButton)
        {
            string data = "";
            // Shares RecurseCount with the other walkers; in this class only the generators reset
            // it.
            RecurseCount++;
            if (RecurseCount > 250)
            {
                data = "Recursion count hit the limit! Data error is likely.";
                return data;
            }

            string mLast = lastValue;
            string mCurrent = current;

            int loopCounter = 0;

            while (mCurrent != string.Empty)
            {
                loopCounter++;
                if (loopCounter > 1000)
                {
                    data = "Loop counter was very large!";
                    break;
                }

                string first = mCurrent.Substring(0, 1);

                switch (first)
                {
                    case "W":
                        // is it facing?
                        string thisSwitch = mCurrent;
                        // Facing switches split the search as in the route walker: this call keeps
                        // the normal leg, and a copy with "R" plus the switch code follows the
                        // reverse leg.
                        if (IsFacing(thisSwitch, dir))
                        {
                            mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                            mLast = thisSwitch;
                            List<string> reverse_routeItems = new List<string>(routeItems);
                            routeItems.Add("N" + thisSwitch);
                            reverse_routeItems.Add("R" + thisSwitch);
                            string rNext = SwitchNext(thisSwitch, dir, Switch.State.Reverse);

                            // The reverse branch keeps dir and endButton; any path it finds is
                            // stored before the normal leg's.
                            data += RecursiveNextDefinedFinishGermany(rNext, reverse_routeItems, dir, routeList, mLast, endButton);
                        }
                        else
                        {
                            // As in the other walkers, a trailing crossing continues on the leg
                            // matching its entry side, and a plain trailing switch continues on
                            // its normal link.
                            if (IsCrossing(thisSwitch))
                            {
                                string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                if (position == "N")
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                }
                                else
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Reverse);
                                }
                                mLast = thisSwitch;
                                routeItems.Add(position + thisSwitch);
                            }
                            else
                            {
                                string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                mLast = thisSwitch;
                                routeItems.Add(position + thisSwitch);
                            }
                        }
                        break;
                    case "S":
                        RouteNetworkItem rItem = Get(mCurrent);
                        if (rItem == null)
                        {
                            data = "Signal " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            Signal aSignal = (Signal)rItem.SimObject;
                            // Here a same-direction signal closes nothing. It ends the branch when
                            // the list holds more than the start signal and the signal does not
                            // allow coupled running through. E.g. S1, T2, S3 without coupling ends
                            // with no route, while a coupling S3 is added and passed.
                            if (aSignal.SignalDirection == dir && routeItems.Count > 1 && !aSignal.AllowCoupledThrough)
                            {
                                // cancel - we already have one
                                mCurrent = string.Empty;
                            }
                            else
                            {
                                // A signal met while the list still holds only the start signal,
                                // such as one standing directly after it, is passed without being
                                // added.
                                mLast = mCurrent; // the previous item

                                // don't add first entry - always.
                                if (routeItems.Count > 1)
                                {
                                    routeItems.Add(mCurrent);
                                }

                                // move past the item
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    case "E":
                        RouteNetworkItem endButtonItem = Get(mCurrent);

                        if (endButtonItem == null)
                        {
                            data = "Endbutton " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            EndButton aButton = (EndButton)endButtonItem.SimObject;
                            if (aButton.IsViaButton && routeItems.Count == 0)
                            {
                                // not the route start
                                mLast = mCurrent;
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if (aButton.IsViaButton)
                            {
                                // Via buttons store a copy ending at the button and continue, as
                                // in the route walkers; these lists do not end at endButton.
                                List<string> newDataPath = new List<string>(routeItems);
                                newDataPath.Add(mCurrent);

                                mLast = mCurrent;
                                routeList.Add(newDataPath);
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if ((aButton.direction == EndButton.Direction.Right && dir == Direction.Left)
                                || (aButton.direction == EndButton.Direction.Left && dir == Direction.Right))
                            {

                                // Only the requested button closes a route. Other opposite-facing
                                // buttons are added and passed, so a stored path can hold
                                // intermediate buttons, e.g. S1, T2, E4, T5, E9 when endButton is
                                // "E9".
                                if (mCurrent == endButton)
                                {
                                    // then add it
                                    routeItems.Add(mCurrent);
                                    routeList.Add(routeItems);
                                    // abort the process
                                    mCurrent = string.Empty;
                                }
                                else
                                {
                                    mLast = mCurrent;
                                    routeItems.Add(mCurrent);
                                    mCurrent = Next(mCurrent, dir);
                                }
                            }
                            else
                            {
                                // A button that does not face against the walk is also added and
                                // passed.
                                mLast = mCurrent;
                                routeItems.Add(mCurrent);
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    case "T":
                        mLast = mCurrent; // the previous item
                                          // move past the item
                        routeItems.Add(mCurrent);
                        mCurrent = Next(mCurrent, dir);
                        break;
                    // Items with other prefixes, including terminals, end this branch.
                    default:
                        mCurrent = string.Empty;
                        break;
                }
            }
            return data;
        }

        // new routes from signal for each overlap length

        public List<List<string>> GenerateOverlapRoutesForSignalGermany(string signalName)
        {
            // Builds overlap routes beyond a main signal whose first track is shorter than 200 or
            // is a buffer stop, running one search for each range of 200, 100 and 50; other
            // signals give an empty list. Each route starts with the signal and ends with
            // Route.HeaderTag plus "Overlap".
            List<List<string>> routeList = new List<List<string>>();
            string signalData = "S" + signalName;
            Log("Starting.... using signal " + signalName);

            if (Exists(signalData))
            {
                RouteNetworkItem rItem = Get(signalData);

                List<string> routeItems = new List<string>();
                Signal aSignal = (Signal)rItem.SimObject;

                Direction startNextDir = aSignal.SignalDirection;
                // One reset for all three searches, so they share the 250-call budget.
                RecurseCount = 0;

                // Ranges are compared with Track.Length, so they are in the same units. Lists for
                // 200 are appended first, and the closing Reverse puts the routes for 50 first.
                List<int> ranges = new List<int>() { 200, 100, 50 };

                string err = string.Empty;

                // we need to add extra route from the signal to the buffer track if it is smaller
                if (aSignal.isMainSignal)
                {
                    // For a first track of 150, all three ranges are still searched, and each one
                    // that fits within the line yields routes.
                    if (aSignal.FirstTrack.Length < 200 || aSignal.FirstTrack.TrackType == Track.Type.BufferStop)
                    {
                        foreach (int range in ranges)
                        {
                            // Each pass starts a new list holding the signal; the previous list
                            // may already be stored in routeList, so it is replaced rather than
                            // cleared.
                            routeItems.Add(signalData);
                            err = RecursiveNextGermanyOverlap(signalData, routeItems, startNextDir, routeList, "", range);
                            routeItems = new List<string>();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(err))
                {
                    Log("Error finding overlap routes from start signal " + signalData);
                    Log("Error: " + err);
                    Log("Operation was aborted!");
                }
            }
            else
            {
                Log("No data for signal " + signalName + "!");
            }

            routeList.Reverse();

            return routeList;
        }

        // between signals
        private string RecursiveNextGermanyOverlap(string current, List<string> routeItems, Direction dir, List<List<string>> routeList, string lastValue, int overlapDistanceNeeded)
        {
            // Walks forward until overlapDistanceNeeded has been used up by track lengths, storing
            // the list with an Overlap header at the item where it runs out. E.g. needing 100 with
            // T2 of length 60 and T3 of 50: 100-60 leaves 40, and 40-50 gives -10, so the route is
            // [S1, T2, T3, header]. Facing switches split the search, and the reverse branch
            // inherits what is left.
            string data = "";
            RecurseCount++;
            if (RecurseCount > 250)
            {
                data = "Recursion count hit the limit! Data error is likely.";
                return data;
            }

            // Last linked track whose length was charged at a switch, so consecutive switches on
            // the same linked track charge it only once. Track items do not set it.
            Track currentTrack = null;
            // Lets the start signal be passed without ending the walk.
            string startItem = current;
            string mLast = lastValue;
            string mCurrent = current ;

            // Distance still needed. It may go negative, and any value of 0 or less ends the walk
            // at the current item.
            int rem = overlapDistanceNeeded;
            int loopCounter = 0;

            while (mCurrent != string.Empty)
            {
                loopCounter++;
                if (loopCounter > 1000)
                {
                    data = "Loop counter was very large!";
                    break;
                }

                string first = mCurrent.Substring(0, 1);

                switch (first)
                {
                    case "W":
                        string thisSwitch = mCurrent;
                        // The casts assume W codes hold switch items. A switch's linked track,
                        // when it has one, is charged before deciding whether to go on.
                        RouteNetworkSwitchItem rSwitchItem = (Get(mCurrent) as RouteNetworkSwitchItem);
                        Switch thisSwitchObject = rSwitchItem.SimObject as Switch;
                        if (thisSwitchObject.LinkedTrack != null && currentTrack != thisSwitchObject.LinkedTrack)
                        {
                            // first check for link
                            currentTrack = thisSwitchObject.LinkedTrack;
                            // A switch with no linked track costs nothing.
                            rem = rem - currentTrack.Length;
                        }
                        // Distance remains, so the switch is handled as in the route walker.
                        if (rem > 0)
                        {
                            // is it facing?
                            if (IsFacing(thisSwitch, dir))
                            {
                                mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                mLast = thisSwitch;
                                List<string> reverse_routeItems = new List<string>(routeItems);
                                routeItems.Add("N" + thisSwitch);
                                reverse_routeItems.Add("R" + thisSwitch);
                                string rNext = SwitchNext(thisSwitch, dir, Switch.State.Reverse);

                                // The branch receives rem as it stands, so each leg needs only the
                                // distance left after the shared part.
                                data += RecursiveNextGermanyOverlap(rNext, reverse_routeItems, dir, routeList, mLast, rem);
                            }
                            else
                            {
                                if (IsCrossing(thisSwitch))
                                {
                                    string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                    if (position == "N")
                                    {
                                        mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                    }
                                    else
                                    {
                                        mCurrent = SwitchNext(mCurrent, dir, Switch.State.Reverse);
                                    }
                                    mLast = thisSwitch;
                                    routeItems.Add(position + thisSwitch);
                                }
                                else
                                {
                                    string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                    mLast = thisSwitch;
                                    routeItems.Add(position + thisSwitch);
                                }
                            }
                        }
                        else
                        {
                            // add single reverse or normal route and end this method
                            if (IsFacing(thisSwitch, dir))
                            {
                                // The distance ran out at a facing switch, so both positions are
                                // stored as separate routes, each ending at this switch with its
                                // "N" or "R" entry.
                                List<string> reverse_routeItems = new List<string>(routeItems);
                                routeItems.Add("N" + thisSwitch);
                                routeItems.Add(Route.HeaderTag + Route.RouteType.Overlap.ToString());
                                routeList.Add(routeItems);

                                reverse_routeItems.Add("R" + thisSwitch);
                                reverse_routeItems.Add(Route.HeaderTag + Route.RouteType.Overlap.ToString());
                                routeList.Add(reverse_routeItems);
                                // signal the main loop to stop
                                mCurrent = string.Empty;

                            }
                            else
                            {
                                // A trailing switch where the distance runs out stores one route
                                // with the leg it was entered by, e.g. "NW5".
                                string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                routeItems.Add(position + mCurrent);
                                routeItems.Add(Route.HeaderTag + Route.RouteType.Overlap.ToString());
                                routeList.Add(routeItems);
                                // signal the main loop to stop
                                mCurrent = string.Empty;
                            }
                        }
                        break;
                    case "S":
                        RouteNetworkItem rItem = Get(mCurrent);
                        if (rItem == null)
                        {
                            data = "Signal " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            Signal aSignal = (Signal)rItem.SimObject;
                            // A main signal facing the walk, other than the start, ends the
                            // overlap early even when distance remains, so the stored overlap can
                            // be shorter than the range. Other such signals are added and passed.
                            if (aSignal.SignalDirection == dir && startItem != mCurrent)
                            {
                                if (aSignal.isMainSignal)
                                {
                                    // produce a final shortened route
                                    routeItems.Add(mCurrent);
                                    routeItems.Add(Route.HeaderTag + Route.RouteType.Overlap.ToString());
                                    routeList.Add(routeItems);
                                    // signal the main loop to stop
                                    mCurrent = string.Empty;
                                }
                                else
                                {
                                    // keep going, but keep track of last track - so we can facing check switches
                                    mLast = mCurrent;
                                    // move past the item
                                    routeItems.Add(mCurrent);
                                    mCurrent = Next(mCurrent, dir);
                                }
                            }
                            else
                            {
                                // Signals facing the other way, and the start signal, are passed
                                // but not added.
                                mLast = mCurrent; // the previous item
                                                  // move past the item
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    // End buttons are passed without being added or charged any length.
                    case "E":
                        // keep going, but keep track of last track - so we can facing check switches
                        mLast = mCurrent; // the previous item
                                          // move past the item
                        mCurrent = Next(mCurrent, dir);
                        break;
                    case "T":
                        // Each track's length is charged in full, and the track that brings rem to
                        // 0 or below is included as the last item.
                        RouteNetworkItem trackItem = Get(mCurrent);
                        Track thisTrack = trackItem.SimObject as Track;
                        // subtract distance
                        rem = rem - thisTrack.Length;

                        if (rem > 0)
                        {
                            // keep going, but keep track of last track - so we can facing check switches
                            mLast = mCurrent; // the previous item
                            routeItems.Add(mCurrent);

                            // move past the item
                            mCurrent = Next(mCurrent, dir);
                        }
                        else
                        {
                            // cancel the process
                            routeItems.Add(mCurrent);
                            routeItems.Add(Route.HeaderTag + Route.RouteType.Overlap.ToString());
                            routeList.Add(routeItems);
                            mCurrent = string.Empty;
                        }
                        break;
                    case "X":
                        if (!string.IsNullOrEmpty(mCurrent))
                        {
                            // avoid infinite loop on crossword point
                            mCurrent = Next(mCurrent, dir);
                        }
                        break;
                    // A terminal ends the branch with no route, so when the line ends before the
                    // distance is used up, nothing is stored for that range. E.g. with one 80-long
                    // track before BUFFER, range 100 leaves 20 and stores nothing, while range 50
                    // stops at the track with -30 and stores it.
                    default:
                        // if DERAIL, BUFFER or DESPAWN exit
                        if (mCurrent == "DERAIL" || mCurrent == "BUFFER" || mCurrent == "DESPAWN")
                        {
                            mCurrent = string.Empty;
                        }
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// Turns a ConsistQueue of tracks into the matching network codes, in the same order. A
        /// track in the network is followed by up to five signals or end buttons found after it in
        /// direction. A track not in the network but with exactly one switch is represented by that
        /// switch's code; other tracks are left out.
        /// </summary>
        internal NetworkQueue FindNetworkFromTracks(ConsistQueue tracks, Direction direction)
        {
            NetworkQueue ret = new NetworkQueue();
            for (int i = 0; i < tracks.Count; i++)
            {
                Track aTrack = tracks[i];
                // Network codes for tracks are "T" plus the track's description.
                string searchText = "T" + aTrack.Description;
                if (Exists(searchText))
                {
                    ret.Enqueue(searchText);
                    // find network entries in next 5 items following
                    string searchText2 = searchText;
                    // The scan stops at the next track or switch, so only signals and end buttons
                    // sitting directly after this track are added.
                    for (int j = 0; j < 5; j++)
                    {
                        searchText2 = Next(searchText2, direction);
                        if (IsSwitch(searchText2) || IsTrack(searchText2) || IsBuffer(searchText) || IsDerailer(searchText))
                        {
                            // stop searching for links - following another track or switch - or a change in track direction
                            break;
                        }
                        else if (IsSignal(searchText2) || IsEndButton(searchText2))
                        {
                            ret.Enqueue(searchText2);
                        }
                    }
                }
                else
                {
                    // the desription was not an existing track - check the switches
                    if (aTrack.switches != null)
                    {
                        // A track with no switch list, or with several switches, adds nothing.
                        if (aTrack.switches.Count == 1)
                        {
                            Switch aSwitch = aTrack.switches[0];
                            ret.Enqueue("W" + aSwitch.Description);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds the first signal within five items after the track that faces direction and is not
        /// a GatedSignal. Tracks and end buttons can be passed, signals facing away or gated are
        /// skipped, and anything else ends the search with null. E.g. T3, E3, S4 facing away, then
        /// S5 facing direction returns S5.
        /// </summary>
        internal Signal ImmediateSignal(Track track, Direction direction)
        {
            Signal ret = null;
            string searchText = "T" + track.Description;
            if (Exists(searchText))
            {
                // find network entries in next 5 items following
                for (int j = 0; j < 5; j++)
                {
                    searchText = Next(searchText, direction);

                    if (IsSignal(searchText))
                    {
                        Signal possible = Get(searchText).SimObject as Signal;
                        if (possible.SignalDirection != direction)
                        {
                            continue;
                        }
                        if (possible.Classification == Common.TileTypes.SignalClassification.GatedSignal)
                        {
                            continue;
                        }
                        ret = possible;
                        break;
                    }
                    else if (!IsEndButton(searchText) && !IsTrack(searchText))
                    {
                        // only end buttons and tracks may be passed
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Exact-name test; "DESPAWN", unlike "SPAWN", returns false.
        /// </summary>
        internal bool IsBufferSpawnPtDerailer(string item)
        {
            if (item == "BUFFER" || item == "SPAWN" || item == "DERAIL")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the run of up to five signals and end buttons directly after track in direction,
        /// in order. The given code itself is not included, and the first item of any other kind
        /// ends the run.
        /// </summary>
        internal List<string> GetAdditionalItems(string track, Direction direction)
        {
            List<string> ret = new List<string>();
            string searchText = track;
            for (int j = 0; j < 5; j++)
            {
                searchText = Next(searchText, direction);
                if (!IsSignal(searchText) && !IsEndButton(searchText))
                {
                    break;
                }
                ret.Add(searchText);
            }
            return ret;
        }

        /// <summary>
        /// Follows the layout as currently set from track, passing each switch by its real-life
        /// state, and returns the first signal facing dir for which match returns true, or null.
        /// The walk has no step cap and ends at an empty code or a match.
        /// </summary>
        internal Signal FindNextSignal(string track, Direction dir, Consist.CustomFindSignal match)
        {
            Signal matchedSignal = null;
            NetworkQueue networkItems = new NetworkQueue();
            bool ended = false;
            string currentItem = track;
            
            // Any exception inside the walk is caught; a match ends the loop at once, so an
            // exception can only occur before one and the result is then null.
            try
            {
                while (!ended)
                {
                    if (currentItem == string.Empty)
                    {
                        // we ran out of track - got to buffer?
                        ended = true;
                    }
                    else
                    {
                        // Every visited code is queued in this local networkItems, which shadows
                        // the field of the same name.
                        networkItems.Enqueue(currentItem);
                        if (IsSwitch(currentItem))
                        {
                            RouteNetworkSwitchItem switchItem = Get(currentItem) as RouteNetworkSwitchItem;
                            RenviRen.Infrastructure.Switch aSwitch = switchItem.SimObject as RenviRen.Infrastructure.Switch;
                            Switch.State switchState = aSwitch.SwitchStateRealLife;
                            // Moving switches count as the state they are moving to. Any other
                            // state is left as it is and, since SwitchNext treats every non-Normal
                            // state as the reverse leg, follows the reverse leg.
                            switch (switchState)
                            {
                                case Switch.State.Normal:
                                case Switch.State.GoingToNormal:
                                    switchState = Switch.State.Normal;
                                    break;
                                case Switch.State.Reverse:
                                case Switch.State.GoingToReverse:
                                    switchState = Switch.State.Reverse;
                                    break;
                            }
                            currentItem = SwitchNext(currentItem, dir, switchState);
                        }
                        else if (IsSignal(currentItem))
                        {
                            RouteNetworkItem signalItem = Get(currentItem);
                            Signal sig = signalItem.SimObject as Signal;

                            // check for do not path
                            if (sig.SignalDirection == dir)
                            {
                                // match receives the network item. A signal it rejects is passed
                                // just like one facing away.
                                if (match(signalItem))
                                {
                                    matchedSignal = sig;
                                    currentItem = string.Empty;
                                }
                                else
                                {
                                    currentItem = Next(currentItem, dir);
                                }
                            }
                            else
                            {
                                currentItem = Next(currentItem, dir);
                            }
                        }
                        else if (IsTrack(currentItem))
                        {
                            // A T code without a network item falls back to the simulation track
                            // of that name and continues through its first switch in the commanded
                            // state, e.g. "T12" becomes "W" plus that switch's description. An
                            // unknown track ends the walk.
                            RouteNetworkItem networkItem = Get(currentItem);
                            Track aTrack = null;
                            if (networkItem == null)
                            {
                                // network not health
                                aTrack = simulation.TrackByDescription(currentItem.Substring(1));
                                if(aTrack != null)
                                {
                                    currentItem = "W" + aTrack.switches[0].Description;
                                    currentItem = SwitchNext(currentItem, dir, aTrack.switches[0].CommandedState);
                                }
                                else
                                {
                                    currentItem = string.Empty;
                                }
                            }
                            else
                            {
                                // network sane
                                aTrack = networkItem.SimObject as Track;
                                // A known track just moves on by its neighbour link.
                                currentItem = Next(currentItem, dir);
                            }
                        }
                        else
                        {
                            currentItem = Next(currentItem, dir);
                        }
                    }
                }
            }catch
            {
                // bug in network at another point in the sim
            }

            return matchedSignal;
        }

        /// <summary>
        /// Builds the network from networkDefinition; a null or empty definition leaves it empty.
        /// Any parse exception, such as a name the simulation does not know, is shown in a message
        /// box and stops parsing, keeping the items added before it. The simulation's objects must
        /// therefore already exist when this runs.
        /// </summary>
        public RouteNetwork(Sim simulation, string networkDefinition, ref StringBuilder log)
        {
            this.simulation = simulation;
            networkItems = new Dictionary<string, RouteNetworkItem>();
            Exclusions = new List<List<string>>();
            // The caller's builder is kept, so Log output appears there.
            this.log = log;
            if (!string.IsNullOrEmpty(networkDefinition))
            {
                try
                {
                    Parse(networkDefinition);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Network parse exception: \r\n" + ex.ToString());
                }
            }
        }

        // pretty gruesome - sanity check
        private void GeneralSanityChecks()
        {
            // Runs the link checks over every item and shows a message box for each failure.
            // Switches get cross-reference and existence checks on all four legs, plus
            // self-reference checks; T, E, S and X items are checked on both sides. Detail lines
            // go to this local builder, not to the log field.
            StringBuilder log = new StringBuilder();
            foreach (KeyValuePair<string, RouteNetworkItem> kvp in networkItems)
            {
                string firstChar = kvp.Key.Substring(0, 1);
                string key = kvp.Key;
                RouteNetworkItem item = kvp.Value;

                switch (firstChar)
                {
                    case "W":
                        if (!CheckCrossRef(key, Direction.Left, Switch.State.Normal, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Switch {0} failed cross-reference check in the left-normal direction. ", key));
                        }
                        if (!CheckCrossRef(key, Direction.Left, Switch.State.Reverse, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} failed cross-reference check in the left-reverse direction. ", key));
                        }
                        if (!CheckCrossRef(key, Direction.Right, Switch.State.Normal, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Switch {0} failed cross-reference check in the left-normal direction. ", key));
                        }
                        if (!CheckCrossRef(key, Direction.Right, Switch.State.Reverse, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} failed cross-reference check in the left-reverse direction. ", key));
                        }
                        if (!CheckConnectionExists(key, Direction.Left, Switch.State.Normal, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} references something LN that does not exist.", key));
                        }
                        if (!CheckConnectionExists(key, Direction.Left, Switch.State.Reverse, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} references something LR that does not exist.", key));
                        }
                        if (!CheckConnectionExists(key, Direction.Right, Switch.State.Normal, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} references something RN that does not exist.", key));
                        }
                        if (!CheckConnectionExists(key, Direction.Right, Switch.State.Reverse, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} references something RR that does not exist.", key));
                        }
                        // Called for its side effect: IsCrossing marks the simulation switch as a
                        // crossing when its legs differ on both sides.
                        IsCrossing(key);

                        if (LoopDetected(key, Direction.Right, Switch.State.Normal, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        if (LoopDetected(key, Direction.Left, Switch.State.Reverse, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        if (LoopDetected(key, Direction.Right, Switch.State.Normal, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        if (LoopDetected(key, Direction.Left, Switch.State.Reverse, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        break;
                    case "E":
                    case "T":
                    case "S":
                    case "X":
                        // Non-switch items are checked through NeL and NeR only.
                        if (!CheckCrossRef(key, Direction.Left, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} failed cross-reference check in the left direction. ", key));
                        }
                        if (!CheckCrossRef(key, Direction.Right, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} failed cross-reference check in the right direction.", key));
                        }

                        if (!CheckConnectionExists(key, Direction.Left, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} references something in the left direction that does not exist!", key));
                        }
                        if (!CheckConnectionExists(key, Direction.Right, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} references something in the right direction that does not exist!", key));
                        }

                        if (LoopDetected(key, Direction.Right, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        if (LoopDetected(key, Direction.Left, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        if (LoopDetected(key, Direction.Right, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        if (LoopDetected(key, Direction.Left, log))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Item {0} is self-referencing!", key));
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// True when the chosen leg of switch ID leads straight back to ID; the detail line goes to
        /// log.
        /// </summary>
        private bool LoopDetected(string ID, Direction direction, Switch.State state, StringBuilder log)
        {
            bool ret = false;
            string next = SwitchNext(ID, direction, state);
            if (next == ID)
            {
                log.AppendLine(string.Format("Item: {0} is self-referencing! Direction: {1} State: {2}", ID, direction.ToString(), state.ToString()));
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Non-switch form, following NeL or NeR through Next.
        /// </summary>
        private bool LoopDetected(string ID, Direction direction, StringBuilder log)
        {
            bool ret = false;
            string next = Next(ID, direction);
            if (next == ID)
            {
                log.AppendLine(string.Format("Item: {0} is self-referencing! Direction: {1}", ID, direction.ToString()));
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Picks the switch leg for direction and swState and checks it with CheckConnection. A
        /// direction other than Left or Right, or a state other than Normal or Reverse, leaves the
        /// connection empty, which is reported as missing. ID must be a switch code, since its item
        /// is read as a RouteNetworkSwitchItem.
        /// </summary>
        private bool CheckConnectionExists(string ID, Direction direction, Switch.State swState, StringBuilder log)
        {
            bool exists = true;
            string connection = string.Empty;

            RouteNetworkSwitchItem item = Get(ID) as RouteNetworkSwitchItem;

            if (direction == Direction.Left)
            {
                if (swState == Switch.State.Normal)
                {
                    connection = item.NeLN;
                }
                else if (swState == Switch.State.Reverse)
                {
                    connection = item.NeLR;
                }
            }
            else if (direction == Direction.Right)
            {
                if (swState == Switch.State.Normal)
                {
                    connection = item.NeRN;
                }
                else if (swState == Switch.State.Reverse)
                {
                    connection = item.NeRR;
                }
            }
            exists = CheckConnection(ID, log, exists, connection);
            return exists;
        }

        /// <summary>
        /// Non-switch form, reading NeL or NeR of ID.
        /// </summary>
        private bool CheckConnectionExists(string ID, Direction direction, StringBuilder log)
        {
            bool exists = true;
            string connection = string.Empty;

            if (direction == Direction.Left)
            {
                connection = Get(ID).NeL;
            }
            else if (direction == Direction.Right)
            {
                connection = Get(ID).NeR;
            }
            exists = CheckConnection(ID, log, exists, connection);
            return exists;
        }

        /// <summary>
        /// Terminal names pass. Otherwise the link must be non-empty and defined in the network,
        /// and an S, T, W or E target must also be found in the simulation by the name after its
        /// prefix; an X target only needs its network entry. Returns the exists value passed in
        /// unless a check fails.
        /// </summary>
        private bool CheckConnection(string ID, StringBuilder log, bool exists, string connection)
        {
            if (!IsBuffer(connection) && !IsDerailer(connection) && !IsDespawn(connection))
            {
                if (connection == string.Empty)
                {
                    log.AppendLine(string.Format("Item: {0} references an empty string!", ID));
                    exists = false;
                }
                else if (!Exists(connection))
                {
                    log.AppendLine(string.Format("Item: {0} references '{1}' but '{2}' is not defined in the network.", ID, connection, connection));
                    exists = false;
                }
                else if (IsSignal(connection))
                {
                    Signal aSignal = simulation.SignalByName(connection.Substring(1));
                    if (aSignal == null)
                    {
                        log.AppendLine(string.Format("Item: {0} references signal '{1}' but does not exist as a sim object", ID, connection));
                        exists = false;
                    }
                }
                else if (IsTrack(connection))
                {
                    Track aTrack = simulation.TrackByDescription(connection.Substring(1));
                    if (aTrack == null)
                    {
                        log.AppendLine(string.Format("Item: {0} references track '{1}' but does not exist as a sim object", ID, connection));
                        exists = false;
                    }
                }
                else if (IsSwitch(connection))
                {
                    Switch aSwitch = simulation.SwitchByName(connection.Substring(1));
                    if (aSwitch == null)
                    {
                        log.AppendLine(string.Format("Item: {0} references switch '{1}' but does not exist as a sim object", ID, connection));
                        exists = false;
                    }
                }
                else if (IsEndButton(connection))
                {
                    EndButton aButton = simulation.EndButtonByName(connection.Substring(1));
                    if (aButton == null)
                    {
                        log.AppendLine(string.Format("Item: {0} references end button '{1}' but does not exist as a sim object", ID, connection));
                        exists = false;
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Follows ID's link in direction and checks that the neighbour links back on its opposite
        /// side; a switch neighbour may do so by either its normal or its reverse leg. E.g. T2 with
        /// NeR W5 passes if W5's NeLN or NeLR is T2. A link that finds no item passes here;
        /// CheckConnection reports those.
        /// </summary>
        private bool CheckCrossRef(string ID, Direction direction, StringBuilder log)
        {
            bool returnValue = true;
            string next = Next(ID, direction);
            RouteNetworkItem item = Get(next);
            // null - means end of line or buffer or derail
            if (item != null)
            {
                // switch?
                if (item is RouteNetworkSwitchItem)
                {
                    RouteNetworkSwitchItem sw = item as RouteNetworkSwitchItem;
                    if (direction == Direction.Left)
                    {
                        // The neighbour lies to the left, so it must point back with one of its
                        // right-side legs.
                        if (sw.NeRN != ID && sw.NeRR != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeRN: {3} NERR: {4}", ID, sw.Code, sw.Code, sw.NeRN, sw.NeRR));
                        }
                    }
                    else
                    {
                        if (sw.NeLN != ID && sw.NeLR != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeLN: {3} NELR: {4}", ID, sw.Code, sw.Code, sw.NeLN, sw.NeLR));
                        }
                    }
                }
                else
                {
                    // non-switch
                    if (direction == Direction.Left)
                    {
                        // A plain neighbour on the left must name ID as its right neighbour.
                        if (item.NeR != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeR: {3}", ID, item.Code, item.Code, item.NeR));
                        }
                    }
                    else
                    {
                        if (item.NeL != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeL: {3}", ID, item.Code, item.Code, item.NeL));
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same check, starting from one leg of switch ID.
        /// </summary>
        private bool CheckCrossRef(string ID, Direction direction, Switch.State position, StringBuilder log)
        {
            bool returnValue = true;
            string next = SwitchNext(ID, direction, position);
            RouteNetworkItem item = Get(next);
            // null - means end of line or buffer or derail
            if (item != null)
            {
                // switch?
                if (item is RouteNetworkSwitchItem)
                {
                    RouteNetworkSwitchItem sw = item as RouteNetworkSwitchItem;
                    if (direction == Direction.Left)
                    {
                        if (sw.NeRN != ID && sw.NeRR != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeRN: {3} NERR: {4}", ID, sw.Code, sw.Code, sw.NeRN, sw.NeRR));
                        }
                    }
                    else
                    {
                        if (sw.NeLN != ID && sw.NeLR != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeLN: {3} NELR: {4}", ID, sw.Code, sw.Code, sw.NeLN, sw.NeLR));
                        }
                    }
                }
                else
                {
                    // non-switch
                    if (direction == Direction.Left)
                    {
                        if (item.NeR != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeR: {3}", ID, item.Code, item.Code, item.NeR));
                        }
                    }
                    else
                    {
                        if (item.NeL != ID)
                        {
                            returnValue = false;
                            log.AppendLine(string.Format("Item: {0} references {1} - {2}'s NeL: {3}", ID, item.Code, item.Code, item.NeL));
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Each row from Parser.ParseCommaSeparatedResource is one definition, handled in order.
        /// Links are kept as code strings, so a row may name items defined further down; an
        /// exception from any row stops the rest.
        /// </summary>
        private void Parse(string networkDefinition)
        {
            List<List<string>> keyValuePairs = Parser.ParseCommaSeparatedResource(networkDefinition);
            foreach (List<string> connection in keyValuePairs)
            {
                ParseConnection(connection);
            }
        }

        /// <summary>
        /// Row layouts: a switch row has five entries, the code followed by the LN, RN, LR and RR
        /// legs; track, end-button, signal and X rows have three, the code, left and right; "!"
        /// rows are exclusions of any length. Non-exclusion rows with fewer than three entries, and
        /// rows with the wrong count for their kind, throw; rows starting with any other character
        /// are ignored.
        /// </summary>
        private void ParseConnection(List<string> def)
        {
            if (def.Count < 3 && !IsExclusion(def[0]))
            {
                throw new Exception("Network definition is a bogus. First Item: " + def[0]);
            }
            // switch mode
            if (IsSwitch(def[0]))
            {
                if (def.Count != 5)
                {
                    throw new Exception("Expected 5 items in switch network definition. Switch: " + def[0]);
                }
                ParseSwitch(def);
            }
            else if (IsTrack(def[0]) || IsEndButton(def[0]) || IsSignal(def[0]) || IsExemption(def[0]))
            {
                if (def.Count != 3)
                {
                    throw new Exception("Expected 3 items in signal/track/endbutton network definition. Item: " + def[0]);
                }
                ParseDefault(def);
            }
            else if (IsExclusion(def[0]))
            {
                ParseExclusion(def);
            }
        }

        /// <summary>
        /// Drops the "!" from the first entry, changing def itself, and stores every entry, so
        /// "!W5,W7" becomes ["W5","W7"].
        /// </summary>
        private void ParseExclusion(List<string> def)
        {
            //remove exclusion tag
            List<string> tidied = new List<string>();
            for (int i = 0; i < def.Count; i++)
            {
                if (i == 0)
                {
                    def[0] = def[0].Substring(1);
                }
                tidied.Add(def[i]);
            }
            Exclusions.Add(tidied);
        }

        /// <summary>
        /// Empty fields leave the existing link as it is, and GetOrCreateDefaultItem returns an
        /// item already defined, so a second row for the same code can fill in links the first left
        /// blank. A link to the item itself throws.
        /// </summary>
        private void ParseDefault(List<string> def)
        {
            RouteNetworkItem item = GetOrCreateDefaultItem(def[0]);
            if (def[1] != string.Empty)
            {
                item.NeL = def[1];
                if (item.NeL == item.Code)
                {
                    throw new Exception("Self-referencing item. Item: " + item.Code);
                }
            }
            if (def[2] != string.Empty)
            {
                item.NeR = def[2];
                if (item.NeR == item.Code)
                {
                    throw new Exception("Self-referencing item. Item: " + item.Code);
                }
            }
        }

        /// <summary>
        /// Entries map as def[1] to NeLN, def[2] to NeRN, def[3] to NeLR and def[4] to NeRR. E.g.
        /// "W5,T4,T6,T4,T7" shares T4 on the left and splits to T6 or T7 on the right, so
        /// IsFacing(W5, Right) is true and IsCrossing(W5) is false.
        /// </summary>
        private void ParseSwitch(List<string> def)
        {
            RouteNetworkSwitchItem item = GetOrCreateSwitchItem(def[0]);
            if (def[1] != string.Empty)
            {
                item.NeLN = def[1];
                if (item.NeLN == item.Code)
                {
                    throw new Exception("Self-referencing item. Item: " + item.Code);
                }
            }
            if (def[2] != string.Empty)
            {
                item.NeRN = def[2];
                if (item.NeRN == item.Code)
                {
                    throw new Exception("Self-referencing item. Item: " + item.Code);
                }
            }
            if (def[3] != string.Empty)
            {
                item.NeLR = def[3];
                if (item.NeLR == item.Code)
                {
                    throw new Exception("Self-referencing item. Item: " + item.Code);
                }
            }
            if (def[4] != string.Empty)
            {
                item.NeRR = def[4];
                if (item.NeRR == item.Code)
                {
                    throw new Exception("Self-referencing item. Item: " + item.Code);
                }
            }
        }

        /// <summary>
        /// Chooses the switch creator or the plain creator by prefix.
        /// </summary>
        private RouteNetworkItem GetOrCreateItem(string p)
        {
            if (IsSwitch(p))
            {
                return GetOrCreateSwitchItem(p);
            }
            else
            {
                return GetOrCreateDefaultItem(p);
            }
        }

        /// <summary>
        /// Returns the existing item, or creates one whose SimObject is the simulation object named
        /// after the prefix. Track, end-button and signal names that cannot be found throw, X items
        /// get a null SimObject, and any other prefix returns null without adding anything.
        /// </summary>
        private RouteNetworkItem GetOrCreateDefaultItem(string p)
        {
            RouteNetworkItem ret = null;
            if (Exists(p))
            {
                ret = Get(p);
            }
            else
            {
                // namePart drops the one-letter prefix, e.g. "T12" looks up track "12".
                string namePart = p.Substring(1);
                if (IsTrack(p))
                {
                    Track aTrack = simulation.TrackByDescription(namePart);
                    if (aTrack == null)
                    {
                         throw new Exception("Track " + namePart + " not found!");
                    }
                    networkItems.Add(p, new RouteNetworkItem(p, aTrack));
                    ret = networkItems[p];
                }
                else if (IsEndButton(p))
                {
                    EndButton anEndButton = simulation.EndButtonByName(namePart);
                    if (anEndButton == null)
                    {
                        // special via buttons can also appear in the network
                        anEndButton = FindSpecialViaButton(namePart);
                    }
                    if (anEndButton == null)
                    {
                        throw new Exception("Endbutton " + namePart + " not found!");
                    }
                    networkItems.Add(p, new RouteNetworkItem(p, anEndButton));
                    ret = networkItems[p];
                }
                else if (IsSignal(p))
                {
                    Signal aSignal = simulation.SignalByName(namePart);
                    if (aSignal == null)
                    {
                        throw new Exception("Signal " + namePart + " not found!");
                    }
                    networkItems.Add(p, new RouteNetworkItem(p, aSignal));
                    ret = networkItems[p];
                }
                else if (IsExemption(p))
                {
                    // X items exist only in the network, so they carry no simulation object.
                    networkItems.Add(p, new RouteNetworkItem(p, null));
                    ret = networkItems[p];
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the part of ID before the first underscore as a button name, e.g. "12_a" looks up
        /// button "12". IDs without an underscore, and null, give null.
        /// </summary>
        internal EndButton FindSpecialViaButton(string ID)
        {
            EndButton ret = null;
            if (ID != null)
            {
                string[] split = ID.Split('_');
                if (split.Length > 1)
                {
                    ret = simulation.EndButtonByName(split[0]);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the existing item cast to a switch item, which gives null if that code holds a
        /// plain item; otherwise creates one for the named simulation switch, throwing if there is
        /// none.
        /// </summary>
        internal RouteNetworkSwitchItem GetOrCreateSwitchItem(string p)
        {
            if (networkItems.ContainsKey(p))
            {
                return networkItems[p] as RouteNetworkSwitchItem;
            }
            else
            {
                string namePart = p.Substring(1);
                Switch aSwitch = simulation.SwitchByName(namePart);
                if (aSwitch == null)
                {
                    throw new Exception("Switch " + namePart + " not found!");
                }
                else
                {
                    networkItems.Add(p, new RouteNetworkSwitchItem(p, aSwitch));
                }
            }
            return networkItems[p] as RouteNetworkSwitchItem;
        }

        /// <summary>
        /// Null-safe key test.
        /// </summary>
        public bool Exists(string p)
        {
            if (p == null)
            {
                return false;
            }
            return networkItems.ContainsKey(p);
        }

        /// <summary>
        /// Returns null for unknown or null codes; Next and SwitchNext turn that into an empty
        /// code, which ends walks.
        /// </summary>
        public RouteNetworkItem Get(string p)
        {
            if (Exists(p))
            {
                return networkItems[p];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Terminal tests match the exact name; null gives false.
        /// </summary>
        private bool IsDerailer(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p == "DERAIL";
        }

        private bool IsBuffer(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p == "BUFFER";
        }

        private bool IsDespawn(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p == "DESPAWN";
        }

        /// <summary>
        /// Exclusion rows are recognised by a leading "!".
        /// </summary>
        private bool IsExclusion(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p.StartsWith("!");
        }

        internal bool IsExemption(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p.StartsWith("X");
        }

        /// <summary>
        /// Prefix tests look only at the first character, so any code starting with S counts as a
        /// signal, including a name such as "SPAWN".
        /// </summary>
        internal bool IsSignal(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p.StartsWith("S");
        }

        internal bool IsSwitch(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p.StartsWith("W");
        }

        internal bool IsEndButton(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p.StartsWith("E");
        }

        internal bool IsTrack(string p)
        {
            if (p == null)
            {
                return false;
            }
            return p.StartsWith("T");
        }

        /// <summary>
        /// Keeps only routes that contain at least two counted signals. The first signal known to
        /// the simulation sets the direction and counts; a later one counts only if it faces the
        /// same way and allows coupled running through. E.g. [S1, T2, S3, E4] with S3 facing like
        /// S1 and allowing coupling is kept, while [S1, T2, E4] is dropped.
        /// </summary>
        internal void CleanSuperRoutes(ref List<List<string>> superRoutes)
        {
            List<List<string>> replacement = new List<List<string>>();
            foreach (List<string> itemList in superRoutes)
            {
                int tracks = 0;
                bool matching = true;
                Direction dir = Direction.Neutral;
                foreach (string item in itemList)
                {
                    if (IsSignal(item))
                    {
                        Signal aSignal = simulation.SignalByName(item.Substring(1));
                        if (aSignal != null)
                        {
                            // The first signal found fixes the direction that later signals are
                            // compared against.
                            if (tracks == 0)
                            {
                                dir = aSignal.SignalDirection;
                                tracks++;
                            }
                            else if (dir == aSignal.SignalDirection && aSignal.AllowCoupledThrough)
                            {
                                // to avoid announcing multiple routes through home signals
                                tracks++;
                            }
                        }
                    }
                }
                if (tracks < 2)
                {
                    matching = false;
                }
                if (matching)
                {
                    replacement.Add(itemList);
                }
            }
            // superRoutes is passed by ref and replaced by the filtered list, in the original
            // order; the caller's old list object is not changed.
            superRoutes = replacement;
        }

        /// <summary>
        /// Maps codes to simulation tracks in order: T codes to their track, W codes to the
        /// switch's linked track or to nothing if it has none, and other codes are skipped. An
        /// unknown track or switch name throws.
        /// </summary>
        internal ConsistQueue ConvertToConsistQueue(NetworkQueue items)
        {
            ConsistQueue ret = new ConsistQueue();
            for (int i = 0; i < items.Count; i++)
            {
                string currentItem = items.Peek(i);
                string currentItemName = currentItem.Substring(1);
                if (IsTrack(currentItem))
                {
                    // just add the track
                    Track aTrack = simulation.TrackByDescription(currentItemName);
                    if (aTrack == null)
                    {
                        throw new Exception("Track " + currentItem + " not found while building ConsistQueue.");
                    }
                    ret.Enqueue(aTrack);

                }
                else if (IsSwitch(currentItem))
                {
                    // just add the linked track
                    Switch aSwitch = simulation.SwitchByName(currentItemName);
                    if (aSwitch != null)
                    {
                        if (aSwitch.LinkedTrack != null)
                        {
                            ret.Enqueue(aSwitch.LinkedTrack);
                        }
                    }
                    else
                    {
                        throw new Exception("Switch " + currentItem + " not found while building ConsistQueue.");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Registers the spawn track and stack[0] as network items when they are missing, and
        /// requires the access track to be in the network already, throwing otherwise. Items
        /// created here start with no neighbour links; ConnectToRight and ConnectToLeft can link
        /// them.
        /// </summary>
        internal void GenerateStack(SpawnStack stack)
        {
            Track spawnTrack = stack.Spawn;
            // The spawn track is added as an unlinked item only when it is missing.
            string searchText = "T" + spawnTrack.Description;
            RouteNetworkItem spawnNetworkItem = null;
            if (!Exists(searchText))
            {
                spawnNetworkItem = new RouteNetworkItem(searchText, spawnTrack);
                networkItems.Add(searchText, spawnNetworkItem);
            }

            // Because of this check, a stack can only be registered after a definition naming its
            // access track has been parsed.
            string accessTrack = "T" + stack.Access.Description;
            if (!Exists(accessTrack))
            {
                throw new Exception("Spawn stack " + stack + " does not have a network entry for its access track (" + stack.Access + ")");
            }

            // spawn pt should have the first car as its children, zeroth is spawnpt
            for (int i = 0; i < stack.Capacity; i++)
            {
                string searchText2 = "T" + stack[0].Description;
                if (!Exists(searchText2))
                {
                    RouteNetworkItem newItem = new RouteNetworkItem(searchText2, stack[0]);
                    networkItems.Add(searchText2, newItem);
                }
            }
        }

        /// <summary>
        /// Links both ways so the pair passes CheckCrossRef: from's right neighbour becomes to, and
        /// to's left neighbour becomes from. Does nothing unless both tracks are in the network;
        /// earlier neighbours keep their own links to these items.
        /// </summary>
        internal void ConnectToRight(Track from, Track to)
        {
            if (Exists(from) && Exists(to))
            {
                RouteNetworkItem fromItem = Get(from);
                RouteNetworkItem toItem = Get(to);
                fromItem.NeR = toItem.Code;
                toItem.NeL = fromItem.Code;
            }
        }

        /// <summary>
        /// Mirror of ConnectToRight: from's left neighbour becomes to, and to's right neighbour
        /// becomes from.
        /// </summary>
        internal void ConnectToLeft(Track from, Track to)
        {
            if (Exists(from) && Exists(to))
            {
                RouteNetworkItem fromItem = Get(from);
                RouteNetworkItem toItem = Get(to);
                fromItem.NeL = toItem.Code;
                toItem.NeR = fromItem.Code;
            }
        }

        private RouteNetworkItem Get(Track track)
        {
            return Get("T" + track.Description);
        }

        /// <summary>
        /// Null-safe, so a missing neighbour track counts as not present.
        /// </summary>
        private bool Exists(Track track)
        {
            if (track == null)
            {
                return false;
            }
            return Exists("T" + track.Description);
        }

        /// <summary>
        /// Clears the track's right link and, when the simulation's right neighbour is in the
        /// network, that item's left link. The neighbour is taken from track.Right, not from the
        /// network link being cleared.
        /// </summary>
        internal void DisconnectRight(Track track)
        {
            if (Exists(track))
            {
                RouteNetworkItem item = Get(track);
                item.NeR = string.Empty;
                if (Exists(track.Right))
                {
                    RouteNetworkItem right = Get(track.Right);
                    right.NeL = string.Empty;
                }
            }
        }

        /// <summary>
        /// Mirror of DisconnectRight, using track.Left.
        /// </summary>
        internal void DisconnectLeft(Track track)
        {
            if (Exists(track))
            {
                RouteNetworkItem item = Get(track);
                item.NeL = string.Empty;
                if (Exists(track.Left))
                {
                    RouteNetworkItem left = Get(track.Left);
                    left.NeR = string.Empty;
                }
            }
        }

        /// <summary>
        /// From an end button, looks back against direction up to five items and returns the first
        /// track's name without its prefix. At a switch it returns the linked track's description,
        /// or empty if there is none. Non-button codes and searches that find nothing return empty.
        /// </summary>
        internal string FindFirstTrack(string p, Direction direction)
        {
            string ret = string.Empty;
            if (IsEndButton(p))
            {
                for (int i = 0; i < 5; i++)
                {
                    p = Next(p, Consist.Opposite(direction));
                    if (IsTrack(p))
                    {
                        ret = p.Substring(1);
                        break;
                    }
                    if (IsSwitch(p))
                    {
                        Switch possible = Get(p).SimObject as Switch;
                        if (possible.LinkedTrack == null)
                        {
                            break;
                        }
                        ret = possible.LinkedTrack.Description;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// From a track, looks ahead up to five items and returns the first end button's name
        /// without its "E". A switch ends the search, and non-track codes return empty.
        /// </summary>
        public string GetFindFirstEndButton(string p, Direction direction)
        {
            string ret = string.Empty;
            if (IsTrack(p))
            {
                for (int i = 0; i < 5; i++)
                {
                    p = Next(p, direction);
                    if (IsEndButton(p))
                    {
                        ret = p.Substring(1);
                        break;
                    }
                    if (IsSwitch(p))
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the last of up to ten consecutive signals and end buttons after item, or item
        /// itself when the next item is neither; unknown items give empty. E.g. T3, S4, E4, T5
        /// returns "E4".
        /// </summary>
        internal string Extent(string item, Direction direction)
        {
            string ret = string.Empty;
            if (Exists(item))
            {
                ret = item;
                // check next 10 items to see if they are signals or end buttons
                for (int i = 0; i < 10; i++)
                {
                    item = Next(item, direction);
                    if (!IsSignal(item) && !IsEndButton(item))
                    {
                        break;
                    }
                    ret = item;
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks back from the signal, against its facing direction, up to five items. A track does
        /// not stop the scan, so each later track replaces the one found before; a switch replaces
        /// it with its linked track and stops. Returns null if the signal is not in the network or
        /// nothing is found.
        /// </summary>
        internal Track FindSignalStartTrack(Signal signal)
        {
            Track ret = null;
            string searchText = "S" + signal.Description;
            if (Exists(searchText))
            {
                for (int j = 0; j < 5; j++)
                {
                    searchText = Next(searchText, Consist.Opposite(signal.SignalDirection));
                    if (IsTrack(searchText))
                    {
                        ret = simulation.TrackByDescription(searchText.Substring(1));
                    }
                    else if (IsSwitch(searchText))
                    {
                        Switch aSwitch = simulation.SwitchByName(searchText.Substring(1));
                        ret = aSwitch.LinkedTrack;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Searches up to five items ahead, then up to five behind, stopping each way at a switch.
        /// A button is taken only when it faces against the travel direction: a Left button when
        /// direction is Right, or a Right button when direction is Left; others are skipped and the
        /// scan goes on.
        /// </summary>
        internal EndButton NearestEndButton(string item, Direction direction)
        {
            EndButton ret = null;
            string searchText = item;
            // first search forward
            for (int j = 0; j < 5; j++)
            {
                // Steps that reach a track, a signal or an empty code keep going; only a switch
                // stops the scan.
                searchText = Next(searchText, direction);
                if (IsEndButton(searchText))
                {
                    EndButton possible = Get(searchText).SimObject as EndButton;
                    if (possible == null || possible.direction != EndButton.Direction.Left || direction != Direction.Right)
                    {
                        if (possible != null && possible.direction != EndButton.Direction.Right || direction != Direction.Left)
                        {
                            continue;
                        }
                    }
                    ret = possible;
                    break;
                }
                else if (IsSwitch(searchText))
                {
                    break;
                }
            }
            // The backward scan starts from item again and keeps the same acceptance rule, still
            // judged against direction.
            searchText = item;
            // search backwards
            if (ret == null)
            {
                for (int j = 0; j < 5; j++)
                {
                    searchText = Next(searchText, Consist.Opposite(direction));
                    if (IsEndButton(searchText))
                    {
                        EndButton possible = Get(searchText).SimObject as EndButton;
                        if (possible == null || possible.direction != EndButton.Direction.Left || direction != Direction.Right)
                        {
                            if (possible != null && possible.direction != EndButton.Direction.Right || direction != Direction.Left)
                            {
                                continue;
                            }
                        }
                        ret = possible;
                        break;
                    }
                    else if (IsSwitch(searchText))
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Route search that ignores signal types: it collects every path from the signal to the
        /// first end button facing against the walk, with no header entry. Via buttons add extra
        /// lists, and results are reversed as in the other generators.
        /// </summary>
        public List<List<string>> GenerateRoutesForSignal(string signalName)
        {
            List<List<string>> routeList = new List<List<string>>();
            // locate the signal
            string signalData = "S" + signalName;
            Log("Starting.... using signal " + signalName);
            if (Exists(signalData))
            {
                // found the signal, go to the network item
                RouteNetworkItem rItem = Get(signalData);

                // list of stuff from which to form routes
                List<string> routeItems = new List<string>();

                // what direction are we looking?
                Signal aSignal = (Signal)rItem.SimObject;
                // The start signal is the first entry, which RecursiveNext compares against to
                // spot a return to the start.
                routeItems.Add(signalData);
                Direction startNextDir = aSignal.SignalDirection;

                RecurseCount = 0;

                // look onward
                string err = RecursiveNext(signalData, routeItems, startNextDir, routeList, "");

                if (!string.IsNullOrEmpty(err))
                {
                    Log("Error finding routes from start signal " + signalData);
                    Log("Error: " + err);
                    Log("Operation was aborted!");
                }
            }
            else
            {
                Log("No data for signal " + signalName + "!");
            }

            routeList.Reverse();

            return routeList;
        }

        /// <summary>
        /// Searches only for paths from the signal to end button "E" plus endbuttonName, through
        /// RecursiveNextDefinedFinish; the stored lists end at that button.
        /// </summary>
        public List<List<string>> GenerateSuperRouteForSignal(string signalName, string endbuttonName)
        {
            List<List<string>> routeList = new List<List<string>>();
            // locate the signal
            string signalData = "S" + signalName;
            Log("Starting.... using signal " + signalName);
            if (Exists(signalData))
            {
                // found the signal, go to the network item
                RouteNetworkItem rItem = Get(signalData);

                // list of stuff from which to form routes
                List<string> routeItems = new List<string>();

                // what direction are we looking?
                Signal aSignal = (Signal)rItem.SimObject;
                routeItems.Add(signalData);
                Direction startNextDir = aSignal.SignalDirection;

                RecurseCount = 0;

                // look onward
                string err = RecursiveNextDefinedFinish(signalData, routeItems, startNextDir, routeList, "", "E"+endbuttonName);

                if (!string.IsNullOrEmpty(err))
                {
                    Log("Error finding routes from start signal " + signalData);
                    Log("Error: " + err);
                    Log("Operation was aborted!");
                }
            }
            else
            {
                Log("No data for signal " + signalName + "!");
            }

            routeList.Reverse();

            return routeList;
        }

        /// <summary>
        /// Walker for GenerateRoutesForSignal. Signals are never added to the list and stop the
        /// walk only when it comes back round to the start signal in its direction. Tracks and
        /// switch positions are collected until an end button facing against the walk closes the
        /// route, e.g. [S1, T2, NW5, T6, E7].
        /// </summary>
        private string RecursiveNext(string current, List<string> routeItems, Direction dir, List<List<string>> routeList, string lastValue)
        {
            string data = "";
            RecurseCount++;
            if (RecurseCount > 250)
            {
                data = "Recursion count hit the limit! Data error is likely.";
                return data;
            }

            string mLast = lastValue;
            string mCurrent = current;

            int loopCounter = 0;

            while (mCurrent != string.Empty)
            {
                loopCounter++;
                if (loopCounter > 1000)
                {
                    data = "Loop counter was very large!";
                    break;
                }

                string first = mCurrent.Substring(0, 1);

                switch (first)
                {
                    case "W":
                        // is it facing?
                        string thisSwitch = mCurrent;
                        if (IsFacing(thisSwitch, dir))
                        {
                            mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                            mLast = thisSwitch;
                            List<string> reverse_routeItems = new List<string>(routeItems);
                            routeItems.Add("N" + thisSwitch);
                            reverse_routeItems.Add("R" + thisSwitch);
                            string rNext = SwitchNext(thisSwitch, dir, Switch.State.Reverse);

                            data += RecursiveNext(rNext, reverse_routeItems, dir, routeList, mLast);
                        }
                        else
                        {
                            if (IsCrossing(thisSwitch))
                            {
                                string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                if (position == "N")
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                }
                                else
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Reverse);
                                }
                                mLast = thisSwitch;
                                routeItems.Add(position + thisSwitch);
                                break;
                            }
                            else
                            {
                                string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                mLast = thisSwitch;
                                routeItems.Add(position + thisSwitch);
                                break;
                            }
                        }
                        break;
                    case "S":
                        RouteNetworkItem rItem = Get(mCurrent);
                        if (rItem == null)
                        {
                            data = "Signal " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            Signal aSignal = (Signal)rItem.SimObject;
                            // routeItems[0] is the start signal, so this matches only when the
                            // layout leads the walk back to it.
                            if (aSignal.SignalDirection == dir && routeItems.Count > 1 && routeItems[0] == mCurrent) 
                            {
                                // cancel - we already have one
                                mCurrent = string.Empty;
                            }
                            else
                            {
                                mLast = mCurrent; // the previous item

                                // move past the item
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    case "E":
                        RouteNetworkItem endButtonItem = Get(mCurrent);
                        if (endButtonItem == null)
                        {
                            data = "Endbutton " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            EndButton aButton = (EndButton)endButtonItem.SimObject;
                            if (aButton.IsViaButton && routeItems.Count == 0)
                            {
                                // not the route start
                                mLast = mCurrent;
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if (aButton.IsViaButton)
                            {
                                List<string> newDataPath = new List<string>(routeItems);
                                newDataPath.Add(mCurrent);

                                mLast = mCurrent;
                                routeList.Add(newDataPath);
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if ((aButton.direction == EndButton.Direction.Right && dir == Direction.Left)
                                || (aButton.direction == EndButton.Direction.Left && dir == Direction.Right))
                            {
                                // then add it
                                routeItems.Add(mCurrent);
                                // The closing button is the last entry; no header is added here.
                                routeList.Add(routeItems);
                                // abort the process
                                mCurrent = string.Empty;
                            }
                            else
                            {
                                mLast = mCurrent;
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    case "T":
                        mLast = mCurrent; // the previous item
                                          // move past the item
                        routeItems.Add(mCurrent);
                        mCurrent = Next(mCurrent, dir);
                        break;
                    // Terminals end the branch without a route.
                    default:
                        // if BUFFER or DESPAWN exit
                        if (mCurrent == "DERAIL" || mCurrent == "BUFFER" || mCurrent == "DESPAWN")
                        {
                            mCurrent = string.Empty;
                        }
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// Same steps as RecursiveNextDefinedFinishGermany: coupling signals are added and passed,
        /// other same-direction signals after the start end the branch, and only the button named
        /// by endButton closes a route, while other buttons are added and passed.
        /// </summary>
        internal string RecursiveNextDefinedFinish(
                                 string current, 
                                 List<string> routeItems,
                                 Direction dir, 
                                 List<List<string>> routeList, 
                                 string lastValue,
                                 string endButton)
        {
            string data = "";
            RecurseCount++;
            if (RecurseCount > 250)
            {
                data = "Recursion count hit the limit! Data error is likely.";
                return data;
            }

            string mLast = lastValue;
            string mCurrent = current;

            int loopCounter = 0;

            while (mCurrent != string.Empty)
            {
                loopCounter++;
                if (loopCounter > 1000)
                {
                    data = "Loop counter was very large!";
                    break;
                }

                string first = mCurrent.Substring(0, 1);

                switch (first)
                {
                    case "W":
                        // is it facing?
                        string thisSwitch = mCurrent;
                        if (IsFacing(thisSwitch, dir))
                        {
                            mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                            mLast = thisSwitch;
                            List<string> reverse_routeItems = new List<string>(routeItems);
                            routeItems.Add("N" + thisSwitch);
                            reverse_routeItems.Add("R" + thisSwitch);
                            string rNext = SwitchNext(thisSwitch, dir, Switch.State.Reverse);

                            data += RecursiveNextDefinedFinish(rNext, reverse_routeItems, dir, routeList, mLast, endButton);
                        }
                        else
                        {
                            if (IsCrossing(thisSwitch))
                            {
                                string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                if (position== "N")
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                }
                                else
                                {
                                    mCurrent = SwitchNext(mCurrent, dir, Switch.State.Reverse);
                                }
                                mLast = thisSwitch;
                                routeItems.Add(position + thisSwitch);
                            }
                            else
                            {
                                string position = GetSwitchPosition(mLast, thisSwitch, dir);
                                mCurrent = SwitchNext(mCurrent, dir, Switch.State.Normal);
                                mLast = thisSwitch;
                                routeItems.Add(position + thisSwitch);
                            }
                        }
                        break;
                    case "S":
                        RouteNetworkItem rItem = Get(mCurrent);
                        if (rItem == null)
                        {
                            data = "Signal " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            Signal aSignal = (Signal)rItem.SimObject;
                            if (aSignal.SignalDirection == dir && routeItems.Count > 1 && !aSignal.AllowCoupledThrough)
                            {
                                // cancel - we already have one
                                mCurrent = string.Empty;
                            }
                            else
                            {
                                mLast = mCurrent; // the previous item

                                // don't add first entry - always.
                                if(routeItems.Count > 1)
                                {
                                    routeItems.Add(mCurrent);
                                }

                                // move past the item
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    case "E":
                        RouteNetworkItem endButtonItem = Get(mCurrent);

                        if (endButtonItem == null)
                        {
                            data = "Endbutton " + mCurrent + " not yet defined!";
                            return data;
                        }
                        else
                        {
                            EndButton aButton = (EndButton)endButtonItem.SimObject;
                            if (aButton.IsViaButton && routeItems.Count==0)
                            {
                                // not the route start
                                mLast = mCurrent;
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if (aButton.IsViaButton)
                            {
                                List<string> newDataPath = new List<string>(routeItems);
                                newDataPath.Add(mCurrent);

                                mLast = mCurrent;
                                routeList.Add(newDataPath);
                                mCurrent = Next(mCurrent, dir);
                            }
                            else if ((aButton.direction == EndButton.Direction.Right && dir == Direction.Left)
                                || (aButton.direction == EndButton.Direction.Left && dir == Direction.Right))
                            {
                               
                                if (mCurrent == endButton)
                                {
                                    // then add it
                                    routeItems.Add(mCurrent);
                                    routeList.Add(routeItems);
                                    // abort the process
                                    mCurrent = string.Empty;
                                }
                                else
                                {
                                    mLast = mCurrent;
                                    routeItems.Add(mCurrent);
                                    mCurrent = Next(mCurrent, dir);
                                }
                            }
                            else
                            {
                                mLast = mCurrent;
                                routeItems.Add(mCurrent);
                                mCurrent = Next(mCurrent, dir);
                            }
                        }
                        break;
                    case "T":
                        mLast = mCurrent; // the previous item
                        // move past the item
                        routeItems.Add(mCurrent);
                        mCurrent = Next(mCurrent, dir);
                        break;
                    // Any code that is not W, S, E or T ends the branch, including X codes and
                    // terminals.
                    default:
                        mCurrent = string.Empty;
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// Returns which leg of switch to the walk entered by, judged from from. Heading Right the
        /// entry is on the left side, so from is compared with NeLN and then NeLR; heading Left,
        /// with NeRN and then NeRR, and "N" wins when both legs are the same code. E.g. W5
        /// (T4,T6,T4,T7) entered from T7 heading Left gives "R". "-" is returned and logged when
        /// nothing matches or to is not a switch.
        /// </summary>
        internal string GetSwitchPosition(string from, string to, Direction direction)
        {
            string ret = "-";
            RouteNetworkSwitchItem item = Get(to) as RouteNetworkSwitchItem;
            if (item != null)
            {
                if (direction == Direction.Right)
                {
                    if (item.NeLN != null && from == item.NeLN)
                    {
                        ret = "N";
                    }
                    else if (item.NeLR != null && from == item.NeLR)
                    {
                        ret = "R";
                    }
                }
                else if (direction == Direction.Left)
                {
                    if (item.NeRN != null && from == item.NeRN)
                    {
                        ret = "N";
                    }
                    else if (item.NeRR != null && from == item.NeRR)
                    {
                        ret = "R";
                    }
                }
            }
            if (ret == "-")
            {
                Log("Unable to find position for switch from " + from + " to " + to + "!");
            }
            return ret;
        }

        /// <summary>
        /// Returns the left or right neighbour code of an item. Unknown codes, null links and a
        /// direction other than Left or Right give an empty string, which ends walks.
        /// </summary>
        internal string Next(string ID, Direction direction)
        {
            string ret = string.Empty;
            RouteNetworkItem item = Get(ID);
            if (item != null)
            {
                if (direction == Direction.Left)
                {
                    if(item.NeL != null)
                    {
                        ret = item.NeL;
                    }
                }
                else if (direction == Direction.Right)
                {
                    if (item.NeR != null)
                    {
                        ret = item.NeR;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the code on the leg for direction and position; any position other than Normal
        /// reads the reverse leg. DERAIL, codes that are not switch items, null legs and other
        /// directions give an empty string.
        /// </summary>
        internal string SwitchNext(string ID, Direction direction, Switch.State position)
        {
            string ret = string.Empty;
            // switch not found
            if (ID == "DERAIL")
            {
                ret = string.Empty;
            }
            else
            {
                RouteNetworkSwitchItem item = Get(ID) as RouteNetworkSwitchItem;
                if (item != null)
                {
                    if (direction == Direction.Left)
                    {
                        if (position == Switch.State.Normal)
                        {
                            if (item.NeLN != null)
                            {
                                ret = item.NeLN;
                            }
                        }
                        else
                        {
                            if (item.NeLR != null)
                            {
                                ret = item.NeLR;
                            }
                        }
                    }
                    else if (direction == Direction.Right)
                    {
                        if (position == Switch.State.Normal)
                        {
                            if (item.NeRN != null)
                            {
                                ret = item.NeRN;
                            }
                        }
                        else
                        {
                            if (item.NeRR != null)
                            {
                                ret = item.NeRR;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// True when the switch's legs differ on both sides, and in that case it also marks the
        /// simulation switch as a crossing; a code with no switch item also gives true. E.g. legs
        /// T1,T2,T3,T4 make a crossing, while T4,T6,T4,T7 do not, since both left legs are T4.
        /// </summary>
        internal bool IsCrossing(string switchID)
        {
            bool ret = true;
            RouteNetworkSwitchItem item = Get(switchID) as RouteNetworkSwitchItem;
            if(item != null)
            {
                if (item.NeLN == item.NeLR)
                {
                    ret = false;
                }
                if(item.NeRN == item.NeRR)
                {
                    ret = false;
                }
                if(ret)
                {
                    // The flag is only ever set to true here, never cleared.
                    if((item.SimObject as Switch).IsCrossing == false)
                    {
                        (item.SimObject as Switch).IsCrossing = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// True when the onward legs in direction exist and differ while the two legs behind are
        /// the same code; a missing onward leg is logged. W5 (T4,T6,T4,T7) is facing when heading
        /// Right; heading Left it is not, because the legs ahead are both T4.
        /// </summary>
        internal bool IsFacing(string switchID, Direction direction)
        {
            bool ret = true;
            string normal = SwitchNext(switchID, direction, Switch.State.Normal);
            string reverse = SwitchNext(switchID, direction, Switch.State.Reverse);
            string normalOpposite = SwitchNext(switchID, Consist.Opposite(direction), Switch.State.Normal);
            string reverseOpposite = SwitchNext(switchID, Consist.Opposite(direction), Switch.State.Reverse);

            if(normal == string.Empty)
            {
                ret = false;
                Log("Switch " + switchID + " has no next normal!");   
            }
            if(reverse == string.Empty)
            {
                ret = false;
                Log("Switch " + switchID + " has no next reverse!");
            }

            // Equal onward legs leave nothing to choose, so the switch is not split here.
            if(normal == reverse)
            {
                ret = false;
            }
            // The legs behind must be one shared code, so a crossing, whose legs differ on both
            // sides, is not facing.
            if(ret && (normalOpposite!=reverseOpposite))
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Finds the next track within five steps, going through simulation.network. Reaching a
        /// switch returns its linked track, or null if it has none; signals and end buttons are
        /// stepped over.
        /// </summary>
        internal Track NextTrack(Track track, Direction direction)
        {
            Track ret = null;
            string currText = "T" + track.Description;
            // The switch start applies only to tracks absent from the network that have exactly
            // one switch.
            if((!simulation.network.Exists(currText)) && (track.switches !=null && track.switches.Count ==1))
            {
                currText = "W" + track.switches[0].Description;
            }
            for (int i = 0; i < 5; i++)
            {
                if (simulation.network.IsSwitch(currText))
                {
                    RouteNetworkSwitchItem networkItem = simulation.network.Get(currText) as RouteNetworkSwitchItem;
                    Switch aSwitch = networkItem.SimObject as Switch;
                    if(aSwitch.LinkedTrack == null)
                    {
                        break;
                    }
                    ret = aSwitch.LinkedTrack;
                    break;
                }
                currText = simulation.network.Next(currText, direction);
                if (simulation.network.IsTrack(currText))
                {
                    ret = simulation.TrackByDescription(currText.Substring(1));
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Follows up to eight steps from the track and returns the first track reached; switches
        /// are passed by swPosition and never returned, and null means no track was found within
        /// eight steps.
        /// </summary>
        internal Track NextTrack(Track track, Switch.State swPosition, Direction direction)
        {
            Track ret = null;
            string currText = "T" + track.Description;
            for (int i = 0; i < 8; i++)
            {
                // Switch codes are passed by the given position; plain items are passed by their
                // neighbour link.
                if (simulation.network.IsSwitch(currText))
                {
                    currText = simulation.network.SwitchNext(currText, direction, swPosition);
                }
                else
                {
                    currText = simulation.network.Next(currText, direction);
                }
                if (simulation.network.IsTrack(currText))
                {
                    ret = simulation.TrackByDescription(currText.Substring(1));
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends to the log builder given to the constructor.
        /// </summary>
        private void Log(string text)
        {
            log.AppendLine(text);
        }
    }
}
