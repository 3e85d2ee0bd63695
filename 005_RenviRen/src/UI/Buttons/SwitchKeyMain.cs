using RenviRen.Infrastructure;
using RenviRen.UI.HengeloComm;

namespace RenviRen.UI.Buttons;
