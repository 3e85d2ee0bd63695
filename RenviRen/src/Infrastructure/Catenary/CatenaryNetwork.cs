/*
 * Works out which catenary groups carry power and trips connectors around an earthed group.
 * RecomputePower floods the group graph from each closed serial feeder through closed connectors,
 * collecting powered groups and their DistanceFromSubstation. It then disables unpowered groups,
 * enables newly powered ones and returns those that are earthed. Connectors call it after
 * switching: for each earthed group they trip the breakers reachable from it, then recompute. The
 * Visited flags on groups are shared scratch state between these walks, so most walks start with
 * ClearVisitedGroups.
 */
using System;
using System.Collections.Generic;
using RenviRen.Simulation;
using RenviRen.GamePlay;

namespace RenviRen.Infrastructure.Catenary
{
    public class CatenaryNetwork
    {
        public static void ClearVisitedGroups(Sim simulation)
        {
            foreach (CatenaryGroup group in simulation.catenaryGroups)
            {
                group.Visited = false;
            }
        }

        /// <summary>
        /// Walks outward from group across closed connectors. A closed serial feeder or a closed
        /// substation parallel is tripped; a closed non-substation parallel passes the walk to
        /// whichever end is not this group, if that end is unvisited. Open and already tripped
        /// connectors stop the walk. Setting Tripped does not recompute power, so callers run
        /// RecomputePower afterwards. Any connector that is not CatenaryParallel is treated as
        /// CatenarySerial.
        /// </summary>
        internal static void TriggerTripFromGroup(CatenaryGroup group, Sim simulation)
        {
            group.Visited = true;
            for (int i = 0; i < group.ConnectorCount; i++)
            {
                CatenaryConnector connector = group[i];
                if (connector is CatenaryParallel)
                {
                    CatenaryParallel connectorP = connector as CatenaryParallel;
                    
                    if (connectorP.State == CatenaryConnector.Status.Closed)
                    {
                        if (connectorP.IsSubstation)
                        {
                            connectorP.State = CatenaryConnector.Status.Tripped;
                        }
                        else
                        {
                            //pokud je zdroj skupina, dojď na cíl a iniciuj znovu
                            if (connectorP.Source == group && !connectorP.Destination.Visited)
                            {
                                TriggerTripFromGroup(connectorP.Destination, simulation);
                            }
                            else
                                if (connectorP.Destination == group && !connectorP.Source.Visited)
                                {
                                    TriggerTripFromGroup(connectorP.Source, simulation);
                                }
                        }
                    }
                }
                else
                {
                    CatenarySerial connectorS = connector as CatenarySerial;
                    if (connectorS.State == CatenaryConnector.Status.Closed)
                    {
                        connectorS.State = CatenaryConnector.Status.Tripped;
                    }
                }
            }
        }
        
        

        /// <summary>
        /// Distances are reset to Int32.MaxValue so that the Math.Min in the recursive overload
        /// keeps the shortest path found across all feeders.
        /// </summary>
        internal static List<CatenaryGroup> RecomputePower(Sim simulation)
        {
            ClearVisitedGroups(simulation);
            List<CatenaryGroup> earthedGroups = new List<CatenaryGroup>();
            List<CatenaryGroup> poweredGroups = new List<CatenaryGroup>();
            foreach (CatenaryGroup group in simulation.catenaryGroups)
            {
                group.DistanceFromSubstation = Int32.MaxValue;
            }

            // Visited is cleared before each feeder, so each feeder floods everything it reaches,
            // even groups an earlier feeder already covered; entries here that are not
            // CatenarySerial are skipped.
            for(int i = 0; i < simulation.catenarySystem.Count; i++)
            {
                CatenarySerial csi = simulation.catenarySystem[i] as CatenarySerial;
                ClearVisitedGroups(simulation);
                if (csi != null && csi.State == CatenaryConnector.Status.Closed)
                {
                    RecomputePower(csi.CatenaryGroup, poweredGroups, simulation, 0);
                }
            }

            // Groups not reached are disabled. A group reached now but not yet Powered is enabled
            // unless it is Earthed; earthed ones are collected for the caller to trip from. Groups
            // that were already powered are left as they are.
            foreach (CatenaryGroup group in simulation.catenaryGroups)
            {
                bool poweredGroup = poweredGroups.Contains(group);
                if (!poweredGroup)
                {
                    group.Disable();
                }
                else
                if (poweredGroup == true && group.Powered == false)
                {
                    //when we enable a group it is not powered - it is a trigger point, trip the entire line of feeders - may generate wrong readings
                    if (!group.Earthed)
                    {
                        group.Enable();
                    }
                    else
                    {
                        if (!earthedGroups.Contains(group))
                        {
                            earthedGroups.Add(group);
                        }
                    }
                }
            }

            return earthedGroups;
        }

        /// <summary>
        /// The distance update happens before the Visited test, so a group reached again by another
        /// path still records the shorter total. Example: feeder group A with Length 3 and a closed
        /// parallel to B with Length 5 give A = 0 + 3 = 3 and B = 3 + 5 = 8. Power-rail groups
        /// carry the walk on but are never added, so the final pass disables them.
        /// </summary>
        private static void RecomputePower(CatenaryGroup grp, List<CatenaryGroup> poweredGroups, Sim simulation, int distance)
        {
            grp.DistanceFromSubstation = Math.Min(distance + grp.Length, grp.DistanceFromSubstation);
            if (grp.IsPowerRail == false && !poweredGroups.Contains(grp))
            {
                //if it is not powerrail, add it to a list of powered groups
                poweredGroups.Add(grp);
            }
            if (grp.Visited == false)
            {
                grp.Visited = true;
                for (int i = 0; i < grp.ConnectorCount; i++)
                {
                    //get a group on a connector
                    CatenarySerial csi = grp[i] as CatenarySerial;
                    CatenaryParallel csp = grp[i] as CatenaryParallel;

                    if (csi != null)
                    {
                        
                        //if this connector is open, exit
                        if (csi.State == CatenaryConnector.Status.Closed)
                        {
                            
                            //recursively power the group if all conditions are met
                            RecomputePower(csi.CatenaryGroup, poweredGroups, simulation, distance + grp.Length);
                        }
                    }
                    else
                        if (csp != null)
                        {
                            if (csp.State == CatenaryConnector.Status.Closed)
                            {
                               
                                //recursively power the source and destination if they match the criteria for powering, regardless of which one is the source or the destination
                                RecomputePower(csp.Source, poweredGroups, simulation, distance + grp.Length);
                                RecomputePower(csp.Destination, poweredGroups, simulation, distance + grp.Length);
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Trips around the earthed group, recomputes power from the tripped state and records the
        /// salary entry for powering earthed catenary.
        /// </summary>
        internal static void TripFromEarthing(CatenaryGroup triggeringGroup, CatenaryGroup source, CatenaryGroup destination, Sim simulation)
        {
            ClearVisitedGroups(simulation);
            TriggerTripFromGroup(triggeringGroup, simulation);
            RecomputePower(simulation);
            
            simulation.salary.Update(Salary.SalaryValues.PoweringEarthedCatenary);
        }
    }
}
