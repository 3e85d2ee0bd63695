/*
 * Turns a dispatcher screen into a bitmap by writing text into an SVG template and rendering it.
 * The constructor parses the template, builds the graphic and caches the sixteen left and sixteen
 * right row elements found under the "DYNAMIC" group. Render writes the clock, the time window and
 * the station abbreviations, blanks every row, then copies in the first sixteen items of each
 * panel before rendering at Scale. Render only reads the panels, so they show whatever the screen
 * last computed through RecomputeData or its own simulation events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Common.svgops;
using Common.svgops.Elements;
using Math = System.Math;
using Common.Helpers;
namespace RenviRen.GamePlay.DispatcherSystem
{
	public class DispatcherScreenGenerator
	{
		public const float DEFAULTSCALE = 0.03f;
		
		public DispatcherScreen Screen { get; set; }
		private XmlDataDocument templateXML;
		public SVGraphic Graphic { get; set; }

		private Dictionary<int, Text> LeftPanelItems { get; set; }
		private Dictionary<int, Text> RightPanelItems { get; set; }

		private void InitItems()
		{
			LeftPanelItems = new Dictionary<int, Text>();
			RightPanelItems = new Dictionary<int, Text>();
			// Rows are found by group IDs "L0".."L15" and "R0".."R15"; a missing group or a first
			// element that is not Text makes the constructor throw here.
			for (int i = 0; i < NUM_ITEMS; i++)
			{
				if (!LeftPanelItems.ContainsKey(i))
					LeftPanelItems.Add(i, GetText("L" + i.ToString()));

				if (!RightPanelItems.ContainsKey(i))
					RightPanelItems.Add(i, GetText("R" + i.ToString()));
			}
		}

		private void ClearItems()
		{
			// Blanking comes first because FillItems writes only rows that have items; without it,
			// a panel that shrank would keep stale rows from the previous render.
			for (int i = 0; i < NUM_ITEMS; i++)
			{
				LeftPanelItems[i].Value = "";
				RightPanelItems[i].Value = "";
			}
		}

		private void FillItems()
		{
			for (int i = 0; i < NUM_ITEMS; i++)
			{
				if (Screen.LeftPanel.Count > i)
					LeftPanelItems[i].Value = Screen.LeftPanel[i].Text;

				if (Screen.RightPanel.Count > i)
					RightPanelItems[i].Value = Screen.RightPanel[i].Text;
			}
		}
		
		#region images

		private Text GetText(string ID)
		{
			Group grp = RootDynamic.SubGroups.Find(delegate(Group grp2) { return grp2.ID == ID; });
			return (Text)grp.Elements[0];
		}

		private Group rootDynamic = null;
		private Group RootDynamic
		{
			get
			{
				if (rootDynamic == null)
					rootDynamic = Graphic.Groups.Find(delegate(Group grp) { return grp.ID == "DYNAMIC"; });

				return rootDynamic;
			}
		}

		private Text time = null;
		private Text Time
		{
			get
			{
				if (time == null)
				{
					Group grp = RootDynamic.SubGroups.Find(delegate(Group grp2) { return grp2.ID == "TIME"; });
					time = (Text)grp.Elements[0];
				}

				return time;
			}
		}

		private Text bottom0 = null;
		public Text Bottom0
		{
			get
			{
				if (bottom0 == null)
				{
					Group grp = RootDynamic.SubGroups.Find(delegate(Group grp2) { return grp2.ID == "BOTTOM0"; });
					bottom0 = (Text)grp.Elements[0];
				}

				return bottom0;
			}
		}

		private Text bottom1 = null;
		public Text Bottom1
		{
			get
			{
				if (bottom1 == null)
				{
					Group grp = RootDynamic.SubGroups.Find(delegate(Group grp2) { return grp2.ID == "BOTTOM1"; });
					bottom1 = (Text)grp.Elements[0];
				}

				return bottom1;
			}
		}

		private Text window = null;
		private Text Window
		{
			get
			{
				if (window == null)
				{
					Group grp = RootDynamic.SubGroups.Find(delegate(Group grp2) { return grp2.ID == "WINDOW"; });
					window = (Text)grp.Elements[0];
				}

				return window;
			}
		}

		private const int NUM_ITEMS = 16;
		#endregion images
		public float Scale { get; set; }

		public DispatcherScreenGenerator(DispatcherScreen screen, string xml)
		{
			templateXML = new XmlDataDocument();
			// A null resolver stops the loader from fetching external resources referenced by the
			// template.
			templateXML.XmlResolver = null;
			templateXML.LoadXml(xml);
			Screen = screen;
			Scale = DEFAULTSCALE;
			Graphic = new SVGraphic(templateXML, 8f);
			InitItems();
		}

		public void RecomputeData()
		{
			Screen.RecomputeData();
		}

		public Bitmap Render(Bitmap bmp)
		{
			// Time
			Time.Value = Screen.simulation.timer.Now.ToString("HH:mm");

			// Time Window
			int minusFutureTrainsTime = (-1 * Math.Abs(Screen.FutureTrainsTime));
			Window.Value = StringHelper.PlusMinus(Screen.HistoryTrainsTime) + "/" + StringHelper.PlusMinus(minusFutureTrainsTime);

			// Abbreviations
			string line1 = "";
			string line2 = "";
			// Abbreviations wrap at 68 characters; if wrapping gives more than two lines, both
			// bottom lines come back blank.
			Screen.Abbreviations(ref line1, ref line2, 68);
			Bottom0.Value = line1;
			Bottom1.Value = line2;

			// Items
			ClearItems();
			FillItems();

			return Common.svgops.Render.ToBitmap(Graphic, bmp, Scale);
		}
	}
}
