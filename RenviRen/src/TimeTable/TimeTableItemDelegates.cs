/*
 * Declares timetable callbacks for pushing items or text to a note form, and for a spawn reported
 * with its time.
 */
using System;
using RenviRen.Vehicles;
using RenviRen.Simulation;

namespace RenviRen.TimeTable
{
    public delegate void OnPushToNoteForm(TimeTableItem item, TimeTableItem followingOnItem);
    public delegate void OnPushToNoteFormPrespawned(string text);
    public delegate void OnSpawn(Consist spawned, DateTime time);
}
