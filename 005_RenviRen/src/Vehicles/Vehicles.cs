using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using RenviRen.UI.HengeloComm;
using RenviRen.Vehicles.SignalProfiles;
using System;
using System.Windows.Forms;
using static RenviRen.Vehicles.WaitState;
using static System.Math;
using static System.String;
using Track = RenviRen.Infrastructure.Track;

namespace RenviRen.Vehicles;
