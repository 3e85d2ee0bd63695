using RenviRen.DAL;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Routing;
using RenviRen.UI.HengeloComm;

namespace RenviRen.UI.Buttons;
