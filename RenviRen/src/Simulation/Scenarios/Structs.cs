/*
 * Declares plain value structs that hold scenario data: danger label lists, timed engineering
 * works, occupancy lights, ScenarioSwitchOOC entries, consists already placed and consists to
 * spawn. No struct has a constructor. A default instance therefore has null lists, strings and
 * orders, zero numbers and DateTime.MinValue times.
 */
using System;
using System.Collections.Generic;
using RenviRen.MovementOrders;
using RenviRen.Prespawning;
using RenviRen.Vehicles;

namespace RenviRen.Simulation.Scenarios
{
    /// <summary>
    /// Copying this struct copies only the list references, so the copies share and modify the same
    /// four lists.
    /// </summary>
    public struct ScenarioDangerLabels
    {
        public List<String> switchKeys;
        public List<String> startbuttons;
        public List<String> endButtonLabels;
        public List<String> endButtonHooks;
    }
    public struct ScenarioEngineeringWork
    {
        public DateTime startTime;
        public DateTime endTime;
        public string track;
    }
    /// <summary>
    /// ID sits beside SteeringID, and destination beside Destination and commDestination.
    /// destination and Destination differ only in case but are separate fields, so set the intended
    /// one.
    /// </summary>
    public struct ScenarioExistingConsist
    {
        public string SteeringID;
        public string ID;
        public int physics;
        public int consistTemplate;
        public double distance;
        public Vehicles.Direction direction;
        public string type;
        public string destination;
        public string commDestination;
        public bool isEngineeringTrain;
        public List<String> tracks;
        public List<String> behindTracks;
        public MovementOrderList orders;
        public string rawVisitedPlatformData;
        public string rawUnvisitedPlatformData;
        public bool Unstaffed;
        public bool isFACTrain;
        public string TrainInstructions;
        public int DB_ID;
        public int Unit;
        public Path path;
        public string StartNX;
        public string EndNX;
        public string Origin;
        public string Destination;
    }
    public struct ScenarioOccupancyLight
    {
        public DateTime startTime;
        public DateTime endTime;
        public string track;
    }
    /// <summary>
    /// Unlike ScenarioExistingConsist, which places a consist on listed tracks at a distance, this
    /// gives one spawnTrack, a spawnTime and a speed.
    /// </summary>
    public struct ScenarioSpawnConsist
    {
        public string SteeringID;
        public string ID;
        public int physics;
        public string spawnTrack;
        public DateTime spawnTime;
        public int speed;
        public string type;
        public string destination;
        public int template;
        public string commDestination;
        public bool isEngineeringTrain;
        public MovementOrderList orders;
        public string rawPlatformData;
        public int Unit;
    }
    public struct ScenarioSwitchOOC
    {
        public DateTime startTime;
        public DateTime endTime;
        public string switchName;
    }
}
