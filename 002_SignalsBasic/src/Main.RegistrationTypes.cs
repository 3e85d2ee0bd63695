/*
 * Adds shared members to the partial Main form: selected and unselected button colours, private
 * key error codes, a four-string registration record and one static RSS cache.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Signals_Basic
{
	public partial class Main: System.Windows.Forms.Form
	{
		internal static Color SELECTEDBUTTONCOLOR = Color.LawnGreen;
		internal static Color UNSELECTEDBUTTONCOLOR = Color.LightGray;
		private enum KeyErrorCodes
		{
		NameMismatch = 1600631744,
		DateMismatch = 654082762,
		ProductMismatch = 1119636611,
		DecryptError = 465721950
		}
		public struct RegistrationData
		{
			public string name;
			public string email;
			public string date;
			public string guid;
		}
		private static Common.RssFeedList.RSSCache rssCache = new Common.RssFeedList.RSSCache();
	}
}
