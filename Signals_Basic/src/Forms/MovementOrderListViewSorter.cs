/*
 * Sorts list view rows by the Consist in each item's Tag, newest SpawnTime first, because b is
 * compared against a.
 */
using System.Collections;
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
	public class MovementOrderListViewSorter : IComparer
	{
		public int Compare(object a, object b)
		{
			var item1 = (RenviRen.Vehicles.Consist)(((ListViewItem)a).Tag);
			var item2 = (RenviRen.Vehicles.Consist)(((ListViewItem)b).Tag);
			
			return item2.SpawnTime.CompareTo(item1.SpawnTime);
		}
	}
}
