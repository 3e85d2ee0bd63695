using static RenviRen.Vehicles.WaitState;
using static System.Math;
using static System.String;
using Track = RenviRen.Infrastructure.Track;

namespace RenviRen.Vehicles;
