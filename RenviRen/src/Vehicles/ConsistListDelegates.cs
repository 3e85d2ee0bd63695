/*
 * Handler types for consist-list events. Several identify the consist by string ID rather than
 * object, passing a Mode or DateTime with it; one passes a Track and a list of nested
 * ConsistList.StabledInfo entries.
 */
using RenviRen.Infrastructure;
using System;
using System.Collections.Generic;

namespace RenviRen.Vehicles;

public delegate void OnOrdersChange(Consist train);
public delegate void OnPushToNoteForm(Track track, List<ConsistList.StabledInfo> info);

public delegate void OnConsistModeChange(string trainID, Mode consistMode);
public delegate void OnConsistSetStationDepart(string trainID, DateTime stationDepartTime);
public delegate void OnConsistDepartStarted(string trainID);
public delegate void OnConsistStopOrStart(Consist consist);

public delegate void OnConsistPlatformVisit(Consist consist);

public delegate void OnConsistDriverChange(Consist consist);

public delegate void OnMovementOrdersChange(Consist train);
