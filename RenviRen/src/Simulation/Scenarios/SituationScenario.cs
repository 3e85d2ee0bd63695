/*
 * Loads one scenario from an XML file into an object that the simulation then reads through its
 * properties. The constructor reads the file as UTF-8 text and passes it through
 * StringHelper.StripXMLComments. It then loads the result and hands the document to Parse. If
 * anything throws, the message is shown in a box and Valid is set false rather than the exception
 * escaping. Parse reads the Scenario element's description, start date/time and panel position
 * first. It then reads Settings, the Consists flag, Instructions and TimeTable, then each
 * remaining section in turn. The start date must be known before the later sections, because every
 * timed entry adds its time of day to that date. Consist movement orders are built by
 * GatherOrders, which dispatches on each order's type attribute to a small per-order parser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using RenviRen.Drivers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Catenary;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.UI;
using RenviRen.Vehicles;
using Common.Helpers;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using Common.TileTypes;
using RenviRen.UI.Buttons;

namespace RenviRen.Simulation.Scenarios
{
	using Direction = RenviRen.Vehicles.Direction;

	/// <summary>
	/// Holds everything one scenario file describes. Fields are filled during construction and read
	/// afterwards through properties. Properties that create their list on first access never
	/// return null. The lists assigned by the section parsers stay null if Parse threw before
	/// reaching their section.
	/// </summary>
	public class SituationScenario : Scenario
	{

		/// <summary>
		/// One panel magnet read from a child of the Magnets section. When the text or color
		/// attribute is absent, text stays null and color stays an empty Color.
		/// </summary>
		public struct PanelMagnetDefinition
		{
			public PointF location;
			public string type;
			public string text;
			public Color color;
		}

		/// <summary>
		/// Ties a panel button name to a tile and a collar kind, read from one child of the Buttons
		/// section.
		/// </summary>
		public struct CollarDefinition
		{
			public string buttonName;
			public Point tile;
			public CollarKind kind;
			/// <summary>
			/// For example, a button named B1 on tile (3,5) prints as "B1 - {X=3,Y=5}" followed by
			/// the kind's enum name in parentheses.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0} - {1} ({2})", buttonName, tile.ToString(), kind.ToString());
			}
		}
		#region Private Members

		/// <summary>
		/// Set only from the loadFromTimetable attribute of the Consists element. It stays false
		/// when that element or attribute is missing, or when the document has more than one
		/// Consists element.
		/// </summary>
		private bool loadFromTimetable = false;

		private List<ScenarioSpawnConsist> spawningConsists;
		private List<ScenarioExistingConsist> existingConsists;
		private List<ScenarioEngineeringWork> trackPossessions;
		private List<ScenarioEngineeringWork> catenaryEarthing;
		private List<ScenarioOccupancyLight> occupationLights;
		private List<ScenarioCatenarySwitches> catenarySwitches;
		private List<ScenarioSwitchOOC> oocSwitches;
		private List<ScenarioSwitchKeys> switchKeys;
		/// <summary>
		/// Keyed by switch name. Dictionary.Add throws on a repeated name, so a duplicate switch in
		/// SwitchPositions fails the whole load.
		/// </summary>
		private Dictionary<string,RenviRen.Infrastructure.Switch.State> switchPositions;
		private List<PanelMagnetDefinition> panelMagnets;
		private List<CollarDefinition> collars;
		private List<string> lockedSwitches;
		private List<string> lockedSignals;
		private List<string> lockedTracks;
		/// <summary>
		/// Keyed by descriptor name. A repeated name in TrackDescriptors overwrites the earlier
		/// value instead of throwing.
		/// </summary>
		private Dictionary<string,string> descriptors;
		/// <summary>
		/// Created in the constructor before parsing, so Settings is non-null even when the load
		/// fails. Values are boxed string, int, double, bool or DateTime, or null for an
		/// unrecognised type.
		/// </summary>
		private readonly Hashtable settings;
		private ScenarioDangerLabels dangerLabels;
		private List<string> lockedSpawnPoints;
		private bool isTutorial;
		/// <summary>
		/// Only filled by ParseTutorial. Events that fail to parse are skipped, so this can hold
		/// fewer entries than the file has Event elements.
		/// </summary>
		private List<TutorialEvent> tutorialEvents;

		#endregion

		#region Public Properties
		public bool LoadFromTimetable
		{
			get { return loadFromTimetable; }
			set { loadFromTimetable = value; }
		}
		
		public List<PanelMagnetDefinition> PanelMagnets
		{
			// Created on first access so the parsers and callers can add without a null check;
			// ParseMagnets adds through this property for that reason.
			get { return panelMagnets ?? (panelMagnets = new List<PanelMagnetDefinition>()); }
		}

		public List<CollarDefinition> Collars
		{
			get { return collars ?? (collars = new List<CollarDefinition>()); }
		}

		public List<string> LockedSwitches
		{
			get { return lockedSwitches ?? (lockedSwitches=new List<string>()); }
		}
		
		public List<string> LockedSignals
		{
			get { return lockedSignals ?? (lockedSignals=new List<string>()); }
		}

		public List<string> LockedTracks
		{
			get { return lockedTracks ?? (lockedTracks=new List<string>()); }
		}

		public Dictionary<string,string> Descriptors
		{
			get { return descriptors ?? (descriptors=new Dictionary<string,string>()); }
		}
	
		/// <summary>
		/// Returns the field as is. It stays null unless Parse got as far as ParseSpawningConsists,
		/// which needs a start date and an Instructions section first.
		/// </summary>
		public List<ScenarioSpawnConsist> SpawningConsists
		{
			get { return spawningConsists; }
		}

		/// <summary>
		/// Null until ParseStandingConsists runs. After that it is a list, empty when the file has
		/// no ExistingConsist elements.
		/// </summary>
		public List<ScenarioExistingConsist> ExistingConsists
		{
			get { return existingConsists; }
		}

		public List<ScenarioEngineeringWork> TrackPossessions
		{
			get { return trackPossessions; }
		}

        /// <summary>
        /// Entries keep the document order of the CatenaryConnector elements.
        /// </summary>
        public List<ScenarioCatenarySwitches> CatenarySwitches
        {
            get { return catenarySwitches; }
        }

		public List<ScenarioEngineeringWork> CatenaryEarthing
		{
			get { return catenaryEarthing; }
		}

		public List<ScenarioOccupancyLight> OccupationLights
		{
			get { return occupationLights; }
		}

		public List<ScenarioSwitchOOC> OOCSwitches
		{
			get { return oocSwitches; }
		}

		/// <summary>
		/// ParseDangerLabels always replaces this with a fresh object whose four lists are
		/// non-null, even when the file has no DangerLabels section.
		/// </summary>
		public ScenarioDangerLabels DangerLabels
		{
			get { return dangerLabels; }
            set { dangerLabels = value; }
		}

		/// <summary>
		/// ParseSpawnLocks assigns a new list before looking at the file, so after parsing this is
		/// empty rather than null when there are no locks.
		/// </summary>
		public List<string> LockedSpawnPoints
		{
			get
			{
				return lockedSpawnPoints;
			}
            set { lockedSpawnPoints = value; }
		}

		public List<ScenarioSwitchKeys> SwitchKeys
		{
			get
			{
				return switchKeys;
			}
		}

		/// <summary>
		/// Maps switch name to the state parsed by enum name from the position attribute.
		/// </summary>
		public Dictionary<string, RenviRen.Infrastructure.Switch.State> SwitchPositions
		{
			get
			{
				return switchPositions;
			}
		}

		/// <summary>
		/// Keyed by the element name of each child of Settings. Callers must cast each value to the
		/// type that the file declared for it.
		/// </summary>
		public Hashtable Settings { get { return settings; } }

		/// <summary>
		/// Indicates whether or not this scenario is a tutorial scenario
		/// </summary>
		public bool IsTutorial
		{
			get { return isTutorial; }
			// Set only after an event has been parsed and added. A Tutorial section whose events
			// all fail therefore leaves this false.
			private set { isTutorial = value; }
		}

		/// <summary>
		/// If the <see cref="IsTutorial"/> property returns <b>true</b>, then this list will contain all events as
		/// parsed from the scenario file. If the <see cref="IsTutorial"/> property returns <b>false</b>, then this
		/// property will return an <b>empty</b> list.
		/// </summary>
		public List<TutorialEvent> TutorialEvents
		{
			// Created on demand, so a scenario without tutorial events still returns an empty
			// list.
			get { return tutorialEvents ?? (tutorialEvents=new List<TutorialEvent>()); }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Reading or parsing failures inside the existence check, and a missing file, are reported
		/// in a message box and leave Valid false. Callers should therefore check Valid before
		/// using the other properties.
		/// </summary>
		public SituationScenario(string scenarioPath, string language)
		{
			XmlDataDocument scenarioXml = new XmlDataDocument();
			// With no resolver, loading the document does not fetch external resources such as
			// DTDs or external entities.
			scenarioXml.XmlResolver = null;
			// Name used in the error message. It becomes the folder that holds the scenario file,
			// e.g. …\Yard1\scenario.xml gives "Yard1", unless finding the parent throws.
			string dirname = "UNKNOWN_SCNARIO";
			try
			{
				// For a root path GetParent returns null and .Name throws. The empty catch then
				// keeps the fallback name.
				dirname = Directory.GetParent(scenarioPath).Name;
			}
			catch
			{
			}

			// defaults...
			languageID = language;
			settings = new Hashtable();

			FileInfo info = new FileInfo(scenarioPath);
			// A missing file skips parsing entirely, so none of the section lists are created.
			if (info.Exists)
			{
				try
				{
                    // The whole file is read as UTF-8 and loaded from a string. Any exception from
                    // reading, StripXMLComments, LoadXml or Parse lands in the catch below.
                    scenarioXml.LoadXml(StringHelper.StripXMLComments(File.ReadAllText(scenarioPath, Encoding.UTF8)));
					Parse(scenarioXml);
				}
				catch (System.Exception e)
				{
					// Only the outer exception's message is shown. For the parsers that wrap
					// errors, that is their own message, not the original cause.
					MessageBox.Show("Unable to load scenario '" + dirname + "': data is missing or incorrect.  Further details:\r\n\r\n" + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Sections parsed before the failure stay filled in; only the sections after
					// it are left unset.
					Valid = false;
				}
			}
			else
			{
				MessageBox.Show("Unable to load scenario.  The path \r\n\r\n" + scenarioPath + "\r\n\r\ndoes not exist.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Valid = false;
			}
		}

		#endregion

		#region Parsing

		/// <summary>
		/// Order matters here. startDateTime must be set before any section that adds times of day
		/// to it, and every exception propagates to the constructor. GetElementsByTagName searches
		/// the whole document, so sections are found at any depth.
		/// </summary>
		private void Parse(XmlDocument scenarioXML)
		{
			// gather all scenario data
			XmlElement scenario = (XmlElement)scenarioXML.GetElementsByTagName("Scenario")[0];

			// A plain description attribute wins over the language-specific ones. Otherwise only
			// the variant matching languageID is used: with languageID "de" and both descriptionEN
			// and descriptionDE present, descriptionDE is taken. If nothing matches, description
			// is left as it was.
			if (scenario.HasAttribute("description"))
				description = scenario.Attributes["description"].Value;
			else if (scenario.HasAttribute("descriptionEN") && languageID == "en")
				description = scenario.Attributes["descriptionEN"].Value;
			else if (scenario.HasAttribute("descriptionNL") && languageID == "nl")
				description = scenario.Attributes["descriptionNL"].Value;
			else if (scenario.HasAttribute("descriptionDE") && languageID == "de")
				description = scenario.Attributes["descriptionDE"].Value;
            
			// Both attributes are required. They are joined with a space and parsed with the
			// invariant culture, so the result carries a date and a time of day. Later sections
			// use only its Date part.
			if (scenario.HasAttribute("startDate") && scenario.HasAttribute("startTime"))
			{
				startDateTime = DateTime.Parse(scenario.Attributes["startDate"].Value + " " + scenario.Attributes["startTime"].Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				throw new Exception("Scenario does not have a valid startDate or startTime!");
			}

			int positionValue;
			if (scenario.HasAttribute("panelPosition"))
			{
				// TryParse writes 0 on failure, so a non-numeric panelPosition becomes position 0
				// rather than an error.
				int.TryParse(scenario.Attributes["panelPosition"].Value, out positionValue);
				panelPosition = positionValue;
			}

			XmlNodeList nodes = scenarioXML.GetElementsByTagName("Settings");
			// Settings are read only when there is exactly one Settings element; zero or several
			// are skipped without error.
			if (nodes.Count == 1)
			{
				ParseSettings(nodes[0]);
			}

            XmlNodeList nodes4 = scenarioXML.GetElementsByTagName("Consists");
            // Here the Consists element is read only for its flag. Consist entries themselves are
            // gathered document-wide further down.
            if (nodes4.Count == 1)
            {
                ParseLoadDefaultTimeTable(nodes4[0]);
            }

			nodes = scenarioXML.GetElementsByTagName("Instructions");
			// exactly one is required
			if (nodes.Count == 1)
			{
				ParseInstructions(nodes[0]);
			}
			else
			{
				throw new Exception("Scenario does not have Instructions!");
			}

			// get time table...

			nodes = scenarioXML.GetElementsByTagName("TimeTable");

			// The timetable is optional, and only its path is recorded.
			if (nodes.Count == 1)
			{
				ParseTimeTable(nodes[0]);
			}

			// all consists...
			ParseSpawningConsists(scenarioXML.GetElementsByTagName("SpawningConsist"));
			ParseStandingConsists(scenarioXML.GetElementsByTagName("ExistingConsist"));
			ParseTrackPossessions(scenarioXML.GetElementsByTagName("TrackPossession"));
			ParseCatenaryEarthings(scenarioXML.GetElementsByTagName("CatenaryEarthing"));
			ParseOccupancyLight(scenarioXML.GetElementsByTagName("OccupancyLight"));
			ParseSwitchOOC(scenarioXML.GetElementsByTagName("SwitchOOC"));
			ParseDangerLabels(scenarioXML.GetElementsByTagName("DangerLabels"));
			ParseSwitchKeys(scenarioXML.GetElementsByTagName("SwitchKeyPositions"));
			ParseSwitchPositions(scenarioXML.GetElementsByTagName("SwitchPositions"));
			ParseSpawnLocks(scenarioXML.GetElementsByTagName("SpawnPointLocking"));
			ParseCatenarySwitches(scenarioXML.GetElementsByTagName("CatenarySystem"));
			ParseTutorial(scenarioXML.GetElementsByTagName("Tutorial"));
			ParseMagnets(scenarioXML.GetElementsByTagName("Magnets"));
			ParseCollars(scenarioXML.GetElementsByTagName("Buttons"));
			ParseLockedItems(scenarioXML.GetElementsByTagName("LockedItems"));
			ParseDescriptors(scenarioXML.GetElementsByTagName("TrackDescriptors"));
			
		}

		private void ParseDescriptors(XmlNodeList nodes)
		{
			// Each child must carry name and value attributes; a missing one makes the indexer
			// return null and the load fails.
			if (nodes.Count == 1)
			{
				foreach (XmlNode node in nodes[0].ChildNodes)
				{
					Descriptors[node.Attributes["name"].Value] = node.Attributes["value"].Value;
				}
			}
		}

		/// <summary>
		/// Children are sorted by element name into the three locked-item lists, and other element
		/// names are skipped. Each recognised child must have a name attribute.
		/// </summary>
		private void ParseLockedItems(XmlNodeList nodes)
		{
			if (nodes.Count==1)
			{
				foreach(XmlNode node in nodes[0].ChildNodes)
				{
					var element = node as XmlElement;
					if (element.Name=="LockedTrack")
					{
						LockedTracks.Add(node.Attributes["name"].Value);

					}
					else if (element.Name=="LockedSwitch")
					{
						LockedSwitches.Add(node.Attributes["name"].Value);
					}
					else if (element.Name=="LockedSignal")
					{
						LockedSignals.Add(node.Attributes["name"].Value);
					}
				}
			}
		}
		
		/// <summary>
		/// Every child of the single Buttons section is read as a collar whatever its element name.
		/// It needs integer X and Y, a type matching a CollarKind name exactly (case-sensitive),
		/// and a button attribute. Anything missing or malformed throws.
		/// </summary>
		private void ParseCollars(XmlNodeList nodes)
		{
			if (nodes.Count==1)
			{
				foreach(XmlNode node in nodes[0].ChildNodes)
				{
					CollarDefinition newCollar = new CollarDefinition();
					int x, y;
					x = Int32.Parse(node.Attributes["X"].Value, System.Globalization.CultureInfo.InvariantCulture);
					y = Int32.Parse(node.Attributes["Y"].Value, System.Globalization.CultureInfo.InvariantCulture);
					newCollar.tile = new Point(x, y);
					newCollar.kind = (CollarKind)Enum.Parse(typeof(CollarKind), node.Attributes["type"].Value);
					newCollar.buttonName=node.Attributes["button"].Value;
					Collars.Add(newCollar);
				}
			}
		}

		/// <summary>
		/// Every child of the single Magnets section becomes one magnet whatever its element name.
		/// The optional attributes are checked through the XmlElement cast, while the required ones
		/// are read directly.
		/// </summary>
		private void ParseMagnets(XmlNodeList nodes)
		{
			if (nodes.Count==1)
			{
				foreach(XmlNode node in nodes[0].ChildNodes)
				{
					var element = node as XmlElement;
					PanelMagnetDefinition magnet = new PanelMagnetDefinition();
					// X and Y must be present, or else crash.  this is by design.
					float x, y;
					// Coordinates are parsed with the invariant culture, so "12.5" means twelve
					// and a half regardless of the user's locale.
					x = Single.Parse(node.Attributes["X"].Value, System.Globalization.CultureInfo.InvariantCulture);
					y = Single.Parse(node.Attributes["Y"].Value, System.Globalization.CultureInfo.InvariantCulture);

					magnet.location = new PointF(x, y);

					// type attribute must be present, or else crash.  this is by design.
					magnet.type = node.Attributes["type"].Value;

					if (element.HasAttribute("text"))
					{
						magnet.text = element.Attributes["text"].Value;
					}
					if (element.HasAttribute("color"))
					{
						// The color is a signed 32-bit ARGB integer. For example, "-65536" is
						// 0xFFFF0000, which is opaque red.
						magnet.color = Color.FromArgb(Int32.Parse(element.Attributes["color"].Value,System.Globalization.CultureInfo.InvariantCulture));
					}
					PanelMagnets.Add(magnet);
				}
			}
		}

		private void ParseTimeTable(XmlNode xmlNode)
		{
			XmlElement timeTable = (XmlElement)xmlNode;

			// Without a path attribute the TimeTable element has no effect.
			if (timeTable.HasAttribute("path"))
			{
				// don't bother parsing the actual file, it may be a dummy
				customTimeTable = timeTable.Attributes["path"].Value;
			}
		}

		private void ParseCatenarySwitches(XmlNodeList xmlNodeList)
		{
            /*
             * they are added in order of the list, changing order in the XML will result in a different GUI order
             */
			catenarySwitches=new List<ScenarioCatenarySwitches>();
			if (xmlNodeList.Count==1)
			{
				
				foreach(XmlNode node in xmlNodeList[0].ChildNodes)
				{
					// Every child must be a CatenaryConnector with description and default
					// attributes; any other child aborts the load.
					if (node.Name=="CatenaryConnector")
					{
						XmlElement element = (XmlElement)node;
						if (element.HasAttribute("description") && element.HasAttribute("default"))
						{
							CatenaryConnector.Status status = CatenaryConnector.Status.Open;
							bool danger=false;
							if (element.HasAttribute("danger"))
							{
								danger=Conversion.StringToBool(element.Attributes["danger"].Value);
							}
							// The comparison is exact and case-sensitive, so "closed" counts as
							// Open. Closed also forces danger off: default="Closed" with
							// danger="true" yields Closed, not dangerous.
							if (element.Attributes["default"].Value=="Closed")
							{
								status=CatenaryConnector.Status.Closed;
								danger=false;
							}
							ScenarioCatenarySwitches catSwitch=new ScenarioCatenarySwitches(element.Attributes["description"].Value,status,danger);
							catenarySwitches.Add(catSwitch);
						}
						else
						{
							throw new Exception("Scenario has missing attributes 'description' or 'default' while parsing CatenaryConnector.");
						}
					}
					else
					{
						throw new Exception("Scenario has missing tag 'SpawnPointLock' while parsing CatenarySystem.");
					}
				}
			}
			else if (xmlNodeList.Count>1)
			{
				throw new Exception("Scenario has more than one set of tags named 'SwitchKeyPositions'.");
			}
		}

		private void ParseSpawnLocks(XmlNodeList xmlNodeList)
		{
			// Recreated on every parse, so LockedSpawnPoints is non-null afterwards. Each entry is
			// the track attribute of one SpawnPointLock child.
			lockedSpawnPoints=new List<string>();
			if (xmlNodeList.Count==1)
			{
				foreach(XmlNode node in xmlNodeList[0].ChildNodes)
				{
					if (node.Name=="SpawnPointLock")
					{
						XmlElement element = (XmlElement)node;
						if (element.HasAttribute("track"))
						{
							lockedSpawnPoints.Add(element.Attributes["track"].Value);
						}
						else
						{
							throw new Exception("Scenario has missing attribute 'track' while parsing SpawnPointLock.");
						}
					}
					else
					{
						throw new Exception("Scenario has missing tag 'SpawnPointLock' while parsing SpawnPointLocking.");
					}
				}
			}
			else if (xmlNodeList.Count>1)
			{
				throw new Exception("Scenario has more than one set of tags named 'SwitchKeyPositions'.");
			}
		}

		private void ParseSwitchKeys(XmlNodeList xmlNodeList)
		{
			// Created before the count check so SwitchKeys is never null after parsing.
			switchKeys=new List<ScenarioSwitchKeys>();
			if (xmlNodeList.Count==1)
			{
				foreach(XmlNode node in xmlNodeList[0].ChildNodes)
				{
					if (node.Name=="Key")
					{
						XmlElement element = (XmlElement)node;
						if (element.HasAttribute("name") && element.HasAttribute("position"))
						{
							SwitchKeyState keystate = SwitchKeyState.Reverse;
							// Only the exact value "N" means Normal. Any other position, such as
							// "R" or even "n", becomes Reverse.
							if (element.Attributes["position"].Value=="N")
							{
								keystate=SwitchKeyState.Normal;
							}
							switchKeys.Add(new ScenarioSwitchKeys(element.Attributes["name"].Value, keystate));
						}
						else
						{
							throw new Exception("Scenario has missing/unrecognized attributes while parsing SwitchKeyPositions.");
						}
					}
					else
					{
						throw new Exception("Scenario has unrecognized tag '" + node.Name + "' while parsing SwitchKeyPositions.");
					}
				}
			}
			else if (xmlNodeList.Count>1)
			{
				throw new Exception("Scenario has more than one set of tags named 'SwitchKeyPositions'.");
			}
		}

		private void ParseSwitchPositions(XmlNodeList xmlNodeList)
		{
			// Created before the count check so SwitchPositions is never null after parsing.
			switchPositions=new Dictionary<string, RenviRen.Infrastructure.Switch.State>();
			if (xmlNodeList.Count==1)
			{
				foreach(XmlNode node in xmlNodeList[0].ChildNodes)
				{
					if (node.Name=="Switch")
					{
						XmlElement element = (XmlElement)node;
						if (element.HasAttribute("name") && element.HasAttribute("position"))
						{
							RenviRen.Infrastructure.Switch.State newState = RenviRen.Infrastructure.Switch.State.Normal;
							string scannedPosition = element.Attributes["position"].Value;
							try
							{
								// Enum.Parse is case-sensitive and also accepts numeric strings,
								// so "Normal" and a plain integer both parse while "normal" is
								// rejected.
								newState = (RenviRen.Infrastructure.Switch.State)Enum.Parse(typeof(RenviRen.Infrastructure.Switch.State),scannedPosition);
							}
							catch (Exception)
							{
								throw new Exception("Scenario has unrecognized attrbute value '" + scannedPosition + "' while parsing Switch Positions.");
							}
							// Add is outside the try, so a repeated switch name throws the
							// dictionary's own exception rather than the message above.
							switchPositions.Add(element.Attributes["name"].Value, newState);
						}
						else
						{
							throw new Exception("Scenario has missing/unrecognized attributes while parsing Switch Positions.");
						}
					}
					else
					{
						throw new Exception("Scenario has unrecognized tag '" + node.Name + "' while parsing Switch Positions.");
					}
				}
			}
			else if (xmlNodeList.Count>1)
			{
				throw new Exception("Scenario has more than one set of tags named 'Switches'.");
			}
		}

		private void ParseDangerLabels(XmlNodeList xmlNodeList)
		{
			// All four lists are created up front so consumers can enumerate them even when the
			// file has no DangerLabels section.
			dangerLabels=new ScenarioDangerLabels();
			dangerLabels.switchKeys=new List<string>();
			dangerLabels.startbuttons=new List<string>();
			dangerLabels.endButtonLabels=new List<string>();
			dangerLabels.endButtonHooks=new List<string>();
			if (xmlNodeList.Count==1)
			{
				foreach (XmlNode node in xmlNodeList[0].ChildNodes)
				{
					// Children of SwitchKeys and StartButtons are taken whatever their element
					// names; only EndButtons checks for Label or Hook. Each entry is the child's
					// trimmed text.
					if (node.Name=="SwitchKeys")
					{
						foreach(XmlNode child in node.ChildNodes)
						{
							dangerLabels.switchKeys.Add(child.InnerText.Trim());
						}
					}
					else if (node.Name=="EndButtons")
					{
						foreach(XmlNode child in node.ChildNodes)
						{
							if (child.Name=="Label") dangerLabels.endButtonLabels.Add(child.InnerText.Trim());
							else if (child.Name=="Hook") dangerLabels.endButtonHooks.Add(child.InnerText.Trim());
							else throw new Exception("Scenario has unrecognized tag '" + child.Name + "' while parsing DangerLabels.");
						}
					}
					else if (node.Name=="StartButtons")
					{
						foreach(XmlNode child in node.ChildNodes)
						{
							dangerLabels.startbuttons.Add(child.InnerText.Trim());
						}
					}
						
					else
					{
						throw new Exception("Scenario has unrecognized tag '" + node.Name + "' while parsing DangerLabels.");
					}
				}
			}
			else if (xmlNodeList.Count>1)
			{
				throw new Exception("Scenario has more than one set of tags named 'DangerLabels'.");
			}
		}

		/// <summary>
		/// Each child's element name is the key. Only the first occurrence of a name is kept
		/// because later duplicates are skipped. Every child needs type and value attributes.
		/// </summary>
		private void ParseSettings(XmlNode xmlNode)
		{
			XmlNodeList nodes = xmlNode.ChildNodes;
			
			foreach(XmlNode node in nodes)
			{
				//Check if the setting already exists
				if (!(settings.ContainsKey(node.Name)))
				{
					settings.Add(node.Name, ConvertToType(node.Attributes["type"].Value, node.Attributes["value"].Value));				
				}
			}
		}

		/// <summary>
		/// Type names match case-insensitively; for example, type "Int" with value "42" returns a
		/// boxed 42. An unknown type such as "float" returns null, and that null is still stored
		/// under the setting's name. The int, double and DateTime conversions use the current
		/// culture.
		/// </summary>
		private static object ConvertToType(string type, string value)
		{
			if (string.Compare(type, "string", true) == 0)	
			{
				return value;
			}
			if (string.Compare(type, "int", true) == 0)
			{
				return Convert.ToInt32(value);
			}
			if (string.Compare(type, "double", true) == 0)
			{
				return Convert.ToDouble(value);
			}
			if (string.Compare(type, "bool", true) == 0)
			{
				return Conversion.StringToBool(value);
			}
			if (string.Compare(type, "datetime", true) == 0)
			{
				return DateTime.Parse(value);
			}
			// fail...

			return null;
		}

		/// <summary>
		/// Only children whose language attribute equals LanguageID are used, and a later match
		/// overwrites an earlier one. Each child is cast to XmlElement. If no child matches,
		/// MainText, ShortText and Path keep their previous values.
		/// </summary>
		private void ParseInstructions(XmlNode xmlNode)
		{
			XmlNodeList languages = xmlNode.ChildNodes;
            XmlElement langElem;

			foreach(XmlNode language in languages)
			{
                langElem = (XmlElement)language;
                if (langElem.HasAttribute("language") && language.Attributes["language"].Value == LanguageID)
				{
					if (langElem.LocalName == "MainText")
						MainText = langElem.InnerText.Trim();

					if(langElem.LocalName == "ShortText")
						ShortText = langElem.InnerText.Trim();

					// pop-up file...
					if (langElem.LocalName == "AdditionalInstructions")
						Path = langElem.InnerText.Trim();
				}
			}
		}

		/// <summary>
		/// Every SwitchOOC element in the document becomes an entry; there is no enclosing section.
		/// Each failure is rethrown with its cause as the inner exception.
		/// </summary>
		private void ParseSwitchOOC(XmlNodeList switchOOCNodes)
		{
			oocSwitches=new List<ScenarioSwitchOOC>();
			foreach (XmlNode node in switchOOCNodes)
			{
				ScenarioSwitchOOC newEntry=new ScenarioSwitchOOC();
				try
				{
					// Times are anchored to the start date with no rollover. With a start on day
					// D, startTime "23:00:00" gives D 23:00 and endTime "01:00:00" gives D 01:00,
					// which is earlier than the start.
					newEntry.startTime=startDateTime.Date + GetTime(node, "startTime");
				}
				catch (Exception exc)
				{
					throw new Exception("OOC Switch is missing a startTime.",exc);
				}
				try
				{
					newEntry.endTime=startDateTime.Date + GetTime(node, "endTime");
				}
				catch (Exception exc)
				{
					throw new Exception("OOC Switch is missing an endTime.",exc);
				}
				try
				{
					newEntry.switchName=node.Attributes["switch"].Value;
				}
				catch (Exception exc)
				{
					throw new Exception("OOC Switch is missing a switch.",exc);
				}

				OOCSwitches.Add(newEntry);
			}
		}

		private void ParseOccupancyLight(XmlNodeList occupancyLightNodes)
		{
			// Same pattern as the OOC switches: every OccupancyLight element anywhere in the
			// document, with start and end times added to the scenario's start date and a required
			// track.
			occupationLights=new List<ScenarioOccupancyLight>();
			foreach (XmlNode node in occupancyLightNodes)
			{
                ScenarioOccupancyLight newEntry = new ScenarioOccupancyLight();
				try
				{
                    newEntry.startTime = startDateTime.Date + GetTime(node, "startTime");
				}
				catch (Exception exc)
				{
					throw new Exception("Occupation Light is missing a startTime.",exc);
				}
				try
				{
                    newEntry.endTime = startDateTime.Date + GetTime(node, "endTime");
				}
				catch (Exception exc)
				{
					throw new Exception("Occupation Light is missing an endTime.",exc);
				}
				try
				{
                    newEntry.track = node.Attributes["track"].Value;
				}
				catch (Exception exc)
				{
					throw new Exception("Occupation Light is missing a track.",exc);
				}
				OccupationLights.Add(newEntry);
			}
		}

		private void ParseCatenaryEarthings(XmlNodeList catenaryEarthingNodes)
		{
			// Every CatenaryEarthing element in the document yields one entry with start and end
			// times on the start date and a required track.
			catenaryEarthing=new List<ScenarioEngineeringWork>();
			foreach (XmlNode node in catenaryEarthingNodes)
			{
				ScenarioEngineeringWork newEntry=new ScenarioEngineeringWork();
				try
				{
					newEntry.startTime=startDateTime.Date + GetTime(node, "startTime"); ;
				}
				catch (Exception exc)
				{
					throw new Exception("Catenary Earthing is missing a startTime.",exc);
				}
				try
				{
					newEntry.endTime=startDateTime.Date + GetTime(node, "endTime"); ;
				}
				catch (Exception exc)
				{
					throw new Exception("Catenary Earthing is missing an endTime.",exc);
				}
				try
				{
					newEntry.track=node.Attributes["track"].Value;
				}
				catch (Exception exc)
				{
					throw new Exception("Catenary Earthing is missing a track.",exc);
				}

				CatenaryEarthing.Add(newEntry);
			}
		}

		private void ParseTrackPossessions(XmlNodeList trackPossessionNodes)
		{
			// Same shape as catenary earthing but stored in the possession list. Each missing
			// attribute fails the load with a message naming it.
			trackPossessions=new List<ScenarioEngineeringWork>();
			foreach (XmlNode node in trackPossessionNodes)
			{
				ScenarioEngineeringWork newEntry=new ScenarioEngineeringWork();
				try
				{
					newEntry.startTime=startDateTime.Date + GetTime(node, "startTime"); ;
				}
				catch (Exception exc)
				{
					throw new Exception("Track possession is missing a startTime.",exc);
				}
				try
				{
					newEntry.endTime=startDateTime.Date + GetTime(node, "endTime"); ;
				}
				catch (Exception exc)
				{
					throw new Exception("Track possession is missing an endTime.",exc);
				}
				try
				{
					newEntry.track=node.Attributes["track"].Value;
				}
				catch (Exception exc)
				{
					throw new Exception("Track possession is missing a track.",exc);
				}

				TrackPossessions.Add(newEntry);
			}
		}


		/// <summary>
		/// Parses a time string given as attribute for a certain node in the 
		/// scenario XML.
		/// </summary>
		/// <param name="node">The node that holds the attribute</param>
		/// <param name="attr">The name of the attribute (should be formatted as HH:mm:ss)</param>
		/// <returns>A <see cref="TimeSpan"/> object</returns>
		static private TimeSpan GetTime(XmlNode node, string attr)
		{
			DateTime timeStamp;
			try
			{
				// The fields are read at fixed positions: hours from characters 0–1, minutes from
				// 3–4 and seconds from 6–7. The separators are not checked, so "07.05.30" reads as
				// 07:05:30. "7:05:30" fails because "7:" is not a number, and "07:05" fails
				// because it is too short.
				string input = node.Attributes[attr].Value;
				int hours = Convert.ToInt32(input.Substring(0, 2));
				int minutes = Convert.ToInt32(input.Substring(3, 2));
				int seconds = Convert.ToInt32(input.Substring(6, 2));

				// Out-of-range parts such as hour 24 or minute 60 make this constructor throw,
				// which the catch below turns into a format error.
				timeStamp = new DateTime(1, 1, 1, hours, minutes, seconds);//Does not really matter as we only care about the time element.
			}
			catch
			{
				// The message names the attribute rather than its value, and the original
				// exception is not kept.
				throw new Exception("Time string '" + attr + "' not in correct format.");
			}
			return timeStamp.TimeOfDay;
		}

        private void ParseLoadDefaultTimeTable(XmlNode consistNode)
        {
            XmlElement elem = (XmlElement)consistNode;
            // A missing attribute leaves LoadFromTimetable at false.
            if (elem.HasAttribute("loadFromTimetable"))
            {
                this.LoadFromTimetable = Conversion.StringToBool(elem.Attributes["loadFromTimetable"].Value);
            }
        }

		private void ParseSpawningConsists(XmlNodeList consistNodes)
		{
			// Assigned before the loop, so SpawningConsists is an empty list when the file has no
			// SpawningConsist elements.
			spawningConsists = new List<ScenarioSpawnConsist>();

			foreach (XmlNode consistNode in consistNodes)
			{
				ScenarioSpawnConsist newEntry = new ScenarioSpawnConsist();
				try
				{
                    XmlElement elem = consistNode as XmlElement;
                    // steeringID is the only optional attribute. id, physics, track, speed,
                    // startTime, destination, type, consistTemplate, isEngineeringTrain and
                    // commDestination must all be present, or the load fails.
                    if (elem.HasAttribute("steeringID"))
                    {
                        newEntry.SteeringID=consistNode.Attributes["steeringID"].Value;
                    }

                    newEntry.ID = consistNode.Attributes["id"].Value;
                    newEntry.physics = Convert.ToInt32(consistNode.Attributes["physics"].Value);
                    
					newEntry.spawnTrack = consistNode.Attributes["track"].Value;
                    newEntry.speed = Convert.ToInt32(consistNode.Attributes["speed"].Value);
					// The spawn moment is the start date plus this time of day, anchored the same
					// way as the engineering-work entries.
					newEntry.spawnTime = startDateTime.Date + GetTime(consistNode, "startTime");
					newEntry.destination = consistNode.Attributes["destination"].Value;
					newEntry.type = consistNode.Attributes["type"].Value;
					newEntry.template = Convert.ToInt32(consistNode.Attributes["consistTemplate"].Value);
                    newEntry.isEngineeringTrain = Conversion.StringToBool(consistNode.Attributes["isEngineeringTrain"].Value);
                    newEntry.commDestination=consistNode.Attributes["commDestination"].Value;
					// Created before the children are examined, so a consist without
					// MovementOrders still gets an empty order list.
					newEntry.orders = new MovementOrderList();

                    XmlElement testNode = (XmlElement)consistNode;
                    if (testNode.HasChildNodes)
                    {
                        XmlNodeList childNodes = testNode.ChildNodes;
                        foreach (XmlNode childNode in childNodes)
                        {
                            if (childNode.Name == "PlatformStops")
                            {
                                // Platform stops are kept as raw trimmed text and not parsed here.
                                // Children with other names are ignored.
                                newEntry.rawPlatformData = childNode.InnerText.Trim();
                            }
                            else if (childNode.Name=="MovementOrders")
                            {
                                GatherOrders(newEntry.orders, childNode.ChildNodes);
                            }
                        }
                    }
				}
				catch (Exception exc)
				{
					// Only the message survives the rethrow, prefixed so the box in the
					// constructor shows which section failed.
					throw new Exception("Consist Parsing Error: " + exc.Message);
				}

				SpawningConsists.Add(newEntry);
			}
		}

		private void ParseStandingConsists(XmlNodeList consistNodes)
		{
			// Assigned before the loop so ExistingConsists is never null once this step runs.
			existingConsists = new List<ScenarioExistingConsist>();

			foreach (XmlNode consistNode in consistNodes)
			{
				ScenarioExistingConsist newEntry = new ScenarioExistingConsist();
				try
				{
                    XmlElement elem=(XmlElement)consistNode;
					newEntry.ID = consistNode.Attributes["id"].Value;
                    newEntry.physics = Convert.ToInt32(consistNode.Attributes["physics"].Value);

					newEntry.consistTemplate = Convert.ToInt32(consistNode.Attributes["consistTemplate"].Value);
					newEntry.distance = Convert.ToDouble(consistNode.Attributes["distance"].Value);
					newEntry.destination = consistNode.Attributes["destination"].Value;
                    if (elem.HasAttribute("isFACTrain"))
                    {
                        newEntry.isFACTrain =Conversion.StringToBool( consistNode.Attributes["isFACTrain"].Value);
                    }
                    if (elem.HasAttribute("isEngineeringTrain"))
                    {
                        newEntry.isEngineeringTrain = Conversion.StringToBool(consistNode.Attributes["isEngineeringTrain"].Value);
                    }
                    if (elem.HasAttribute("trainInstructions"))
                    {
                         newEntry.TrainInstructions=consistNode.Attributes["trainInstructions"].Value.Trim();
                    }
                    else
                    {
                        // Optional text attributes default to an empty string, so consumers of
                        // TrainInstructions, StartNX, EndNX, Origin and Destination never see
                        // null.
                        newEntry.TrainInstructions = "";
                    }
                    if (elem.HasAttribute("StartNX"))
                    {
                        newEntry.StartNX = consistNode.Attributes["StartNX"].Value.Trim();
                    }
                    else
                    {
                        newEntry.StartNX = "";
                    }
                    if (elem.HasAttribute("EndNX"))
                    {
                        newEntry.EndNX = consistNode.Attributes["EndNX"].Value.Trim();
                    }
                    else
                    {
                        newEntry.EndNX = "";
                    }
                    if (elem.HasAttribute("Origin"))
                    {
                        newEntry.Origin = consistNode.Attributes["Origin"].Value.Trim();
                    }
                    else
                    {
                        newEntry.Origin = "";
                    }
                    if (elem.HasAttribute("Destination"))
                    {
                        newEntry.Destination = consistNode.Attributes["Destination"].Value.Trim();
                    }
                    else
                    {
                        newEntry.Destination = "";
                    }
                    // The direction is upper-cased first, so "r" and "R" both give Right. Any
                    // value other than R or L, or a missing attribute, fails the load.
                    if (consistNode.Attributes["direction"].Value.ToUpper() == "R")
					{
						newEntry.direction = Vehicles.Direction.Right;
					}
					else if (consistNode.Attributes["direction"].Value.ToUpper() == "L")
					{
						newEntry.direction = Vehicles.Direction.Left;
					}
					else
					{
						throw new Exception("Scenario consists have direction=\"R\" or direction=\"L\".");
					}
					newEntry.type = consistNode.Attributes["type"].Value;
					newEntry.tracks = new List<string>();
					newEntry.orders = new MovementOrderList();
                    newEntry.rawVisitedPlatformData = "";
                    newEntry.rawUnvisitedPlatformData = "";
                    // Raw platform texts default to empty strings and the order list to empty
                    // before the children are read. That way a consist without those children
                    // still has usable values.
                    if (elem.HasChildNodes)
                    {
                        XmlNodeList childNodes = elem.ChildNodes;
                        foreach (XmlNode childNode in childNodes)
                        {
                            if (childNode.Name == "Occupying")
                            {
                                GatherTracks(newEntry.tracks, childNode.ChildNodes);
                            }
                            else if (childNode.Name == "VisitedPlatformStops")
                            {
                                newEntry.rawVisitedPlatformData = childNode.InnerText.Trim();
                            }
                            else if (childNode.Name == "UnvisitedPlatformStops")
                            {
                                newEntry.rawUnvisitedPlatformData = childNode.InnerText.Trim();
                            }
                            else if (childNode.Name == "MovementOrders")
                            {
                                GatherOrders(newEntry.orders, childNode.ChildNodes);
                            }
                        }
                    }
				}
				catch (Exception exc)
				{
					throw new Exception("Standing Consists error: " + exc.Message);
				}
				ExistingConsists.Add(newEntry);
			}
		}

		/// <summary>
		/// Appends each child's trimmed text in document order without checking element names.
		/// Occupying children therefore list track names in the order they are written.
		/// </summary>
		private static void GatherTracks(List<string> tracks, XmlNodeList xmlNodeList)
		{
			foreach (XmlNode xmlNode in xmlNodeList)
			{
				tracks.Add(xmlNode.InnerText.Trim());
			}
		}

		private void ParseTutorial(XmlNodeList nodes)
		{
			// Only a single Tutorial section is read. Children other than Event are ignored. A
			// failing event is reported in a message box and skipped, so one bad event does not
			// fail the whole scenario.
			if (nodes.Count == 1)
			{
				foreach (XmlNode xmlNode in nodes[0].ChildNodes)
				{
					if (xmlNode.Name == "Event")
					{
                        try
                        {
						    TutorialEvents.Add(ParseTutorialEvent(xmlNode));
						    IsTutorial = true;
                        }
                        catch (Exception exc)
                        {
                            MessageBox.Show("Tutorial Event parse error: " + exc.Message + "\r\n\r\nEvent will be ignored.");
                        }
					}
				}
			}
		}

		private TutorialEvent ParseTutorialEvent(XmlNode node)
		{
			TutorialEvent result = null;

			XmlElement el = node as XmlElement;
			// Both location and trigger are required. The text is read before the location is
			// parsed, so a missing language child still yields an empty text rather than an error.
			if (!el.HasAttribute("location"))
				throw new Exception("Missing 'location' attribute! Expected: location=\"X,Y\" where X and Y are integers.");
			if (!el.HasAttribute("trigger"))
				throw new Exception("Missing 'trigger' attribute! Expected: trigger=\"<some value>\" where <some value> depends on the type of event.");
			string tutorialText = ParseTutorialText(node);

			Point point = Point.Empty;
			if (!StringHelper.TryParsePoint(el.Attributes["location"].Value, ref point))
				throw new Exception("Attribute 'location' is invalid. Expected: location=\"X,Y\" where X and Y are integers.");

			Point target = Point.Empty;
			// A target point selects the three-argument TutorialEvent constructor; without it the
			// event is created with text and location only.
			if (el.HasAttribute("target"))
			{
				if (!StringHelper.TryParsePoint(el.Attributes["target"].Value, ref target))
					throw new Exception("Attribute 'target' is invalid. Expected: target=\"X,Y\" where X and Y are integers.");
				result = new TutorialEvent(tutorialText, point, target);
			}
			else
			{
				result = new TutorialEvent(tutorialText, point);
			}

			// The forms are tried in this order: a TimeSpan, the literal "wait", then three
			// semicolon-separated fields whose first names a CriteriaType. "08:15:00" fires at
			// 08:15 on the start day. A bare integer such as "2" parses as a TimeSpan of two days.
			string triggerString = el.Attributes["trigger"].Value;
			TimeSpan triggerTime = TimeSpan.MaxValue;
			if (TimeSpan.TryParse(triggerString, out triggerTime))
			{
				result.TriggerInfoBegin = new TutorialEvent.CriteriaInfo(StartDateTime.Date + triggerTime);
			}
			else if (triggerString == "wait")
			{
				result.TriggerInfoBegin = new TutorialEvent.CriteriaInfo(true);
			}
			else
			{
				try
				{
					List<string> triggerInfo = StringHelper.TokenizeSemiColon(triggerString);
					// A trigger that splits into any other number of fields raises nothing.
					// TriggerInfoBegin is then not assigned here.
					if (triggerInfo.Count == 3)
					{
						TutorialEvent.CriteriaType criteriaType = (TutorialEvent.CriteriaType)Enum.Parse(typeof(TutorialEvent.CriteriaType), triggerInfo[0]);
						result.TriggerInfoBegin = new TutorialEvent.CriteriaInfo(criteriaType, triggerInfo[1].Trim(), triggerInfo[2].Trim());
					}
				}
				catch (Exception e)
				{
					throw new Exception("Bogus Tutorial Event data: " + triggerString, e);
				}
			}

			// Untrigger forms are tried in order: absent, integer, TimeSpan, three-field criteria.
			// The integer check comes before TimeSpan, so "3" becomes the integer criteria 3
			// rather than three days. Unlike the trigger, a wrong field count here fails the
			// event.
			int idEnd = 0;
			if (!el.HasAttribute("untrigger"))
			{
				// Without an untrigger attribute, the end criteria is built from
				// DateTime.MinValue.
				result.TriggerInfoEnd = new TutorialEvent.CriteriaInfo(DateTime.MinValue);
			}
			else if (Int32.TryParse(el.Attributes["untrigger"].Value, out idEnd))
			{
				result.TriggerInfoEnd = new TutorialEvent.CriteriaInfo(idEnd);
			}
			else if (TimeSpan.TryParse(el.Attributes["untrigger"].Value, out triggerTime))
			{
				result.TriggerInfoEnd = new TutorialEvent.CriteriaInfo(StartDateTime.Date + triggerTime);
			}
			else
			{

				string doUnTrigger = el.Attributes["untrigger"].Value;
				try
				{
					List<string> triggerInfo = StringHelper.TokenizeSemiColon(doUnTrigger);
					if (triggerInfo.Count == 3)
					{
						TutorialEvent.CriteriaType criteriaType = (TutorialEvent.CriteriaType)Enum.Parse(typeof(TutorialEvent.CriteriaType), triggerInfo[0]);
						result.TriggerInfoEnd = new TutorialEvent.CriteriaInfo(criteriaType, triggerInfo[1].Trim(), triggerInfo[2].Trim());
					}
					else
					{
						throw new Exception("Untrigger value does not contain exactly 3 items");
					}
				}
				catch (Exception e)
				{
					throw new Exception("Bogus Tutorial Event data: " + doUnTrigger, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the first child whose language attribute matches LanguageID, or an empty string
		/// if none does. InnerXml is used, so markup inside the text is kept as written. Each child
		/// is cast to XmlElement, so plain text directly inside an Event throws and ParseTutorial
		/// then skips the event.
		/// </summary>
		private string ParseTutorialText(XmlNode node)
		{
			string result = string.Empty;
			
			foreach (XmlNode childNode in node.ChildNodes)
			{
				XmlElement el = (XmlElement)childNode;
				if (el.HasAttribute("language") && childNode.Attributes["language"].Value == LanguageID)
				{
                    result = childNode.InnerXml.Trim();
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Orders are appended in document order. The type attribute is compared
		/// case-insensitively, so "pullup" and "PullUp" both match. Every child needs a type
		/// attribute, and a type not listed here is skipped without error.
		/// </summary>
		private void GatherOrders(MovementOrderList orders, XmlNodeList xmlNodeList)
		{
			foreach (XmlNode xmlNode in xmlNodeList)
			{

				if (xmlNode.Attributes["type"].Value.Equals("Renumber", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseRenumberOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("Turnaround", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseTurnaroundOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("Couple", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseCoupleOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("Uncouple", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseUncoupleOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("Call", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseCallOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("ChangeDriver", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseChangeDriverOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("SpotCars", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseSpotCarsOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("SpotCarsSpecify", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseSpotCarsSpecifyOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("StableCars", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseStableCarsOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("PullUp", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParsePullUpOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("StopShort", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseStopShortOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("StopAhead", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseStopAheadOrder(xmlNode));
				}
				else if (xmlNode.Attributes["type"].Value.Equals("SwitchLock", StringComparison.InvariantCultureIgnoreCase))
				{
					orders.AddLast(ParseSwitchLockOrder(xmlNode));
				}
			}
		}

		/// <summary>
		/// The order parsers read only the attributes the file supplies and pass fixed constants
		/// (0, "" and -1) for the remaining constructor arguments. Every attribute read here is
		/// required.
		/// </summary>
		private MovementOrder ParseChangeDriverOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			Driver.Type changeTo = Driver.Type.Train;
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			// changeTo matches case-insensitively against train, shunt and engineer. "Shunt" gives
			// Driver.Type.Shunt, while "engineering" is rejected.
			if (String.Compare(orderNode.Attributes["changeTo"].Value, "train",true)==0)
			{
				changeTo = Driver.Type.Train;
			}
			else if (String.Compare(orderNode.Attributes["changeTo"].Value, "shunt",true)==0)
			{
				changeTo = Driver.Type.Shunt;
			}
			else if (String.Compare(orderNode.Attributes["changeTo"].Value, "engineer",true)==0)
			{
                changeTo = Driver.Type.Engineering;

			}
			else
			{
				throw new Exception("Unknown driver type '" + orderNode.Attributes["changeTo"].Value + "'while parsing ChangeDriver order");
			}
			return new ChangeDriverOrder(0, "", 0, track, station, -1, changeTo, System.DateTime.MinValue);
		}

		/// <summary>
		/// track, station, lock and newID are all required; there are no defaults.
		/// </summary>
		private MovementOrder ParseSwitchLockOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			string lok = "";
			string newId = "";
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			lok = orderNode.Attributes["lock"].Value;
			newId = orderNode.Attributes["newID"].Value;

            return new SwitchLockOrder(0, "", 0, track, station,lok,newId, -1);
		}

		/// <summary>
		/// Needs only track and station.
		/// </summary>
		private MovementOrder ParseStopAheadOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			return new StopAheadOrder(0, "", track, station, 0, -1);
		}

		private MovementOrder ParseStopShortOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			int distance = -1;
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
            // TryParse writes 0 on failure, so a non-numeric distance becomes 0 rather than
            // keeping the -1 initial value. A missing distance attribute still throws.
            Int32.TryParse(orderNode.Attributes["distance"].Value, out distance);
			return new StopShortOrder(0, "",track,distance,station,0, -1);
		}

		/// <summary>
		/// Needs track, station and signal.
		/// </summary>
		private MovementOrder ParsePullUpOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			string signal = "";
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			signal = orderNode.Attributes["signal"].Value;
			return new PullUpOrder(0, "" ,track,station,0,signal, -1);
		}

		private MovementOrder ParseSpotCarsOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			string region = "";
			string newId = "";
			string newTrack = "";
			int sequence = -1;
			Direction dir = Direction.Left;
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			region = orderNode.Attributes["region"].Value;
			newId = orderNode.Attributes["newID"].Value;
			newTrack = orderNode.Attributes["newTrack"].Value;
			sequence = Convert.ToInt32(orderNode.Attributes["sequence"].Value);
			// Only an exact "R" gives Right; anything else, including lower-case "r", gives Left.
			// This differs from the existing-consist direction, which is upper-cased first.
			if (orderNode.Attributes["direction"].Value == "R")
			{
				dir=Direction.Right;
			}
			else
			{
				dir = Direction.Left;
			}
			return new SpotCarsOrder(0, "", 0, track, station, region, sequence, newId, dir, newTrack, -1);
		}

		/// <summary>
		/// Like SpotCars but with a required integer splitIndex and no direction attribute.
		/// </summary>
		private MovementOrder ParseSpotCarsSpecifyOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			string region = "";
			string newId = "";
			string newTrack = "";
            int splitPosition = -1;
			int sequence = -1;
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			region = orderNode.Attributes["region"].Value;
			newId = orderNode.Attributes["newID"].Value;
			newTrack = orderNode.Attributes["newTrack"].Value;
            splitPosition = Convert.ToInt32(orderNode.Attributes["splitIndex"].Value);
			sequence = Convert.ToInt32(orderNode.Attributes["sequence"].Value);
            return new SpotCarsSpecifyOrder(0, "", 0, track, station, region, sequence, splitPosition, newId, newTrack, -1);
		}

		/// <summary>
		/// track, station, region and an integer sequence are required.
		/// </summary>
		private MovementOrder ParseStableCarsOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			string region = "";
			int sequence = -1;
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			region = orderNode.Attributes["region"].Value;
			sequence = Convert.ToInt32(orderNode.Attributes["sequence"].Value);

            return new StableCarsOrder(0, "", 0, track, station, region, sequence, -1);
		}
			
		/// <summary>
		/// Needs only track and station.
		/// </summary>
		private MovementOrder ParseCallOrder(XmlNode orderNode)
		{
			string track = "";
			string station = "";
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
		
			return new CallOrder(0, "", 0, track, station, -1);
		}

		/// <summary>
		/// at is a required integer. leftDir and rightDir give Right only for an exact "R", and
		/// leftCalls and rightCalls are converted with Conversion.StringToBool.
		/// </summary>
		private MovementOrder ParseUncoupleOrder(XmlNode orderNode)
		{
			string station = "";
			string track = "";
			string leftId = "";
			string rightId = "";
			int at = 0;
			Direction leftDir;
			Direction rightDir;
			bool leftCalls;
			bool rightCalls;

			station = orderNode.Attributes["station"].Value;
			track = orderNode.Attributes["track"].Value;
			at = Convert.ToInt32(orderNode.Attributes["at"].Value);
			leftId = orderNode.Attributes["left"].Value;
			rightId = orderNode.Attributes["right"].Value;
			if (orderNode.Attributes["rightDir"].Value == "R")
			{
				rightDir = Direction.Right;
			}
			else
			{
				rightDir=Direction.Left;
			}
			if (orderNode.Attributes["leftDir"].Value == "R")
			{
				leftDir = Direction.Right;
			}
			else
			{
				leftDir=Direction.Left;
			}
			leftCalls = Conversion.StringToBool(orderNode.Attributes["leftCalls"].Value);
			rightCalls = Conversion.StringToBool(orderNode.Attributes["rightCalls"].Value);

			return new UncoupleOrder(0, "", 0, track,station, leftId,  rightId,  at,  leftDir,  rightDir, 0, 0, leftCalls, rightCalls, -1);
		}

		private MovementOrder ParseCoupleOrder(XmlNode orderNode)
		{
			string station = "";
			string track = "";
			string newId = "";
            string with;
			Direction newDir;
			bool coupleCalls;
			bool callsForDelay;


			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			newId = orderNode.Attributes["newID"].Value;

			with = orderNode.Attributes["with"].Value;
			coupleCalls = Conversion.StringToBool(orderNode.Attributes["calls"].Value);
			callsForDelay = Conversion.StringToBool(orderNode.Attributes["callsForDelay"].Value);
			// Only an exact "R" gives Right for the new direction; every other value gives Left.
			if (orderNode.Attributes["newDir"].Value == "R")
			{
				newDir = Direction.Right;
			}
			else
			{
				newDir = Direction.Left;
			}

			// CoupleOrder receives station before track, the reverse of the order used for the
			// neighbouring order constructors.
			return new CoupleOrder(0, "", 0, station, track, with, newId, newDir, coupleCalls, callsForDelay,-1);
		}

		/// <summary>
		/// Needs only track and station.
		/// </summary>
		private MovementOrder ParseTurnaroundOrder(XmlNode orderNode)
		{
			string station = "";
			string track = "";
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
		
			return new TurnaroundOrder(0, 0, "", track, station, -1);
		}

		/// <summary>
		/// newID, track, station and updateTNV are all required; a missing updateTNV fails the load
		/// rather than defaulting to false.
		/// </summary>
		private MovementOrder ParseRenumberOrder(XmlNode orderNode)
		{
			string newId = "";
			string track = "";
			string station = "";
			bool updateTNV = false;//Update TNV if a train renumbers
			
			newId = orderNode.Attributes["newID"].Value;
			track = orderNode.Attributes["track"].Value;
			station = orderNode.Attributes["station"].Value;
			updateTNV = Conversion.StringToBool(orderNode.Attributes["updateTNV"].Value);

			return new RenumberOrder(0, "", 0, newId, track, station, updateTNV, -1);
		}

		#endregion Parsing
	}
}
