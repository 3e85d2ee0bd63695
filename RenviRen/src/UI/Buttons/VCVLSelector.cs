/*
 * Holds a locked section and a string ID for a selector. The ID is backed by the protected field
 * ra, which subclasses can use directly.
 */
using System.Timers;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using Common;
using System.Dynamic;
using RenviRen;

namespace RenviRen.UI.Buttons
{
    #region VCVLBase
    public class VCVLSelector
    {
		#region declarations
		protected string ra;
		#endregion

		#region Properties
		public Section LockedSection { get; set; }
		public string ID { get{return ra;} set{ra=value;} }
		#endregion
	}
	#endregion
}
