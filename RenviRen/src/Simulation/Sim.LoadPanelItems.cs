using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using Common;
using Common.Parsing;
using Common.Helpers;
using RenviRen.Pathing;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Serialization;
using RenviRen.UI.TrackVisualisation;
using RenviRen.UI.TileDrawing;
using RenviRen.UI.TileDrawing.TileItems;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.UI.TileDrawing.Neighbours;
using RenviRen.UI.TileDrawing.GroupButtons;
using RenviRen.UI.TileDrawing.NumberEntry;
using RenviRen.UI.Buttons;
using RenviRen.UI.Enhancements;
using RenviRen.GamePlay.Coworkers;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.GamePlay.DispatcherSystem;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.Simulation.Scenarios;

namespace RenviRen.Simulation
{
	/// <summary>
	/// The main work horse.  Contains the state of the "galaxy" (signals, tracks, trains, switches, etc.)
	/// and implements some basic routes/behaviour.
	/// </summary>
	public partial class Sim
	{
		/// <summary>
		/// Reads the gzipped path cache resource. Each line is space-separated as "from to step
		/// step ...", so the line "A B T1 T2" gives pathCacheForOutput["A"]["B"] = [T1, T2].
		/// </summary>
		private void BeginLoadPathsFromCache()
		{
			// Rebuilt from scratch on every call, so paths from an earlier load never mix with
			// this panel's paths.
			DetailedPath.pathCacheForOutput = new Dictionary<string, Dictionary<string, List<string>>>();

			byte[] zippedCachedResource = (byte[])rmPanel.GetObject("pathCache");
			// If there is no resource, the cache stays empty rather than null.
			if (zippedCachedResource != null)
			{
				char[] delim = new char[] { ' ' };
				using (MemoryStream ms = new MemoryStream(zippedCachedResource))
				using (GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress))
				using (StreamReader sr = new StreamReader(gzip))
				{
					while (!sr.EndOfStream)
					{
						string line = sr.ReadLine();
						string[] tokens = line.Split(delim);

						// A line with only one token creates just the outer entry and adds no
						// inner path.
						for (int i = 0; i < tokens.Length; i++)
						{
							if (i == 0)
							{
								// Several lines can share a first token, so the outer entry is
								// only created once.
								if (!DetailedPath.pathCacheForOutput.ContainsKey(tokens[0]))
								{
									DetailedPath.pathCacheForOutput.Add(tokens[0], new Dictionary<string, List<string>>());
								}
							}
							else if (i == 1)
							{
								// Dictionary.Add throws if the same pair of first and second
								// tokens appears on two lines.
								DetailedPath.pathCacheForOutput[tokens[0]].Add(tokens[1], new List<string>());
							}
							else
							{
								DetailedPath.pathCacheForOutput[tokens[0]][tokens[1]].Add(tokens[i]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps each track to the station it belongs to, using the station track lists.
		/// Tracks that do not belong to a station are left out of the cache.
		/// </summary>
		private void CacheTrackStations()
		{
			this.TrackStationCache = new Dictionary<Track, string>();

			// Each track is checked against every station list.
			foreach (Track t in tracks)
			{
				foreach (KeyValuePair<string, List<Track>> kvp in StationTracks)
				{
					// The first station whose list holds the track wins. The break also keeps Add
					// from throwing when a track is listed under two stations.
					if (kvp.Value.Contains(t))
					{
						TrackStationCache.Add(t, kvp.Key);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the localised station name of the first track found in the cache. It returns an
		/// empty string when no track maps to a station or the sequence is empty.
		/// </summary>
		public string GetStationFromTracks(IEnumerable<Track> tracks)
		{
			string retVal = string.Empty;
			foreach (Track t in tracks)
			{
				if (TrackStationCache.ContainsKey(t))
				{
					retVal = GetStationName(this.TrackStationCache[t], Loc.Language);
					break;
				}
			}
			return retVal;
		}

		private void CreatePlatformMonitors()
		{
			this.platformMonitorManager = new PlatformMonitorManager(this, this.platforms);
		}

		private void RecalculateRoutePriorities()
		{
			foreach (Route route in this.routeList)
			{
				route.CalculateTransitions();
			}
		}

		private void LoadTileMagnets()
		{
			PanelMagnets = new PanelMagnetManager();

			//Load magnets and their templates.
			string panelMagnetData = rmPanel.GetString("tileMagnets");
			var panelMagnetLines = Parser.ParseCommaSeparatedResource(panelMagnetData);

			// With no resolver, no external entities or DTDs are fetched while the templates are
			// parsed.
			XmlReaderSettings xr = new XmlReaderSettings();
			xr.XmlResolver = null;
			xr.ProhibitDtd = false;
			foreach (var fields in panelMagnetLines)
			{
				// Each magnet row needs at least five columns: magnet name, template resource
				// name, then the English, Dutch and German texts.
				string magnetName = fields[0];
				string templateName = fields[1];
				string enText = fields[2];
				string nlText = fields[3];
				string deText = fields[4];

				Dictionary<string, string> data = new Dictionary<string, string>()
				{
					{"en", enText},
					{"nl", nlText},
					{"de", deText}
				};

				XmlDocument template = new XmlDocument();
				// The named template resource must exist. A null byte array would make the
				// MemoryStream constructor throw.
				byte[] byteTemplate = (byte[])rmPanel.GetObject(templateName);
				using (Stream byteStream = new MemoryStream(byteTemplate))
				{
					XmlReader reader = XmlReader.Create(byteStream, xr);
					template.Load(reader);
				}

				this.PanelMagnets.AddMagnet(magnetName, template, data);
			}

			//Now unpack any saved PanelMagnets from save game data or scenario data.
			if (TempLoadData != null)
			{
				foreach (SimLoadSave.PanelMagnetData panelMagnet in TempLoadData.coreSimData.panelMagnets)
				{
					this.PanelMagnets.CurrentMagnets.Add(PanelMagnet.Deserialize(panelMagnet, this.PanelMagnets.Templates));
				}
			}

			if (Scenario != null)
			{
				// Scenario magnets are added after the saved ones.
				this.PanelMagnets.AddMagnets(this.Scenario.PanelMagnets);
			}
		}

		public PanelMagnetManager PanelMagnets
		{
			get;
			private set;
		}

		/// <summary>
		/// Represents the grid of tiles with all the crossings on the tile-based panel.
		/// </summary>
		public TileGrid TileDisplayGrid
		{
			get;
			private set;
		}

		public bool HasTileDisplayGrid
		{
			get { return (TileDisplayGrid != null); }
		}

		/// <summary>
		/// Load information pertaining to the new tile-based panels.
		/// </summary>
		private void LoadTilePanel(RouteNetwork network)
		{
			//Load the grid itself and allow elements to attach.
			this.TileDisplayGrid = TileGridFactory.LoadTileData(this, network);
            // Operation numbers are computed only after LoadTileData has let the elements attach
            // to the grid.
            TileGridFactory.ComputeOperationNumbers(this.TileDisplayGrid, this);
            
            //Create tile form to display the tile map.
			tilePanel = new TileForm(this.TileDisplayGrid);
		}

		/// <summary>
		/// The visual document is optional and stays empty if its resource is missing. The
		/// controller and form are only created when the logical text is present.
		/// </summary>
		private void LoadZNP801()
		{
			XmlDocument visual = new XmlDocument();
			byte[] visualData = (byte[])rmSystem.GetObject("ZNP801_visual");
			if (visualData != null)
			{
				using (Stream bs = new MemoryStream(visualData))
				{
					XmlReaderSettings encodingSettings = new XmlReaderSettings();
					encodingSettings.XmlResolver = null;
					encodingSettings.ProhibitDtd = false;
					XmlReader xml = XmlReader.Create(bs, encodingSettings);
					visual.Load(xml);
				}
			}

			XmlDocument logical = new XmlDocument();
			string logicalData = rmPanel.GetString("ZNP801_logical");
			if (!string.IsNullOrEmpty(logicalData))
			{
				byte[] logicalDataBytes = System.Text.Encoding.UTF8.GetBytes(logicalData);
				using (Stream bs = new MemoryStream(logicalDataBytes))
				{
					XmlReaderSettings encodingSettings = new XmlReaderSettings();
					encodingSettings.XmlResolver = null;
					encodingSettings.ProhibitDtd = false;
					XmlReader xml = XmlReader.Create(bs, encodingSettings);
					logical.Load(xml);
				}

				znp801Controller = new ZNP801Controller(visual, logical, this);
				zpn801Form = new ZNP801Form(znp801Controller);
			}
		}

		private void LoadGroupButtons()
		{
			XmlDocument visual = new XmlDocument();
			// Both group button resources must exist. A missing one throws here instead of leaving
			// the controller half-built.
			byte[] visualData = (byte[])rmPanel.GetObject("groupbuttons");
			using (Stream bs = new MemoryStream(visualData))
			{
				XmlReaderSettings encodingSettings = new XmlReaderSettings();
				encodingSettings.XmlResolver = null;
				encodingSettings.ProhibitDtd = false;
				XmlReader xml = XmlReader.Create(bs, encodingSettings);
				
				visual.Load(xml);
			}

			XmlDocument logical = new XmlDocument();
			byte[] logicalData = UTF8Encoding.UTF8.GetBytes(rmSystem.GetString("groupbuttons"));
			using (Stream bs = new MemoryStream(logicalData))
			{
				XmlReaderSettings encodingSettings = new XmlReaderSettings();
				encodingSettings.XmlResolver = null;
				encodingSettings.ProhibitDtd = false;
				XmlReader xml = XmlReader.Create(bs, encodingSettings);
				logical.Load(xml);
			}

			groupButtonController = new GroupButtonController(visual, logical, this);
			groupButtonForm = new GroupButtonForm(groupButtonController);
		}
 
		private void LoadOverrideBoxData()
		{
			string overridingData = this.rmPanel.GetString("overridingsboxes");
			if (!string.IsNullOrEmpty(overridingData))
			{
				List<List<string>> lines = Parser.ParseCommaSeparatedResource(overridingData);
				foreach (List<string> tokens in lines)
				{
					// Every row needs a number plus at least one item code.
					if (tokens.Count < 2)
					{
						throw new Exception("File: overridingsboxes.txt has an entry with less than two columns. Format: Number,item0,item1, ...itemN");
					}

					string entry = string.Empty;
					for (int i = 0; i < tokens.Count; i++)
					{
						if (i == 0)
						{
							entry = tokens[0];
							// Box numbers must be unique across the file. A repeated number stops
							// loading with an exception.
							if (this.OverriddenBoxObjects.ContainsKey(entry))
							{
								throw new Exception("File: overridingsboxes.txt has duplicate number: " + entry);
							}
							this.OverriddenBoxObjects.Add(entry, new List<object>());
						}
						else
						{
							string code = tokens[i].Trim();
							// Codes that resolve to nothing are skipped, so a box can end up with
							// an empty object list.
							object simObject = SimObjectFromNetworkCode(code);
							if (simObject != null)
							{
								this.OverriddenBoxObjects[entry].Add(simObject);
							}
						}
					}
				}
			}
		}

		private object SimObjectFromNetworkCode(string code)
		{
			object retVal = null;

			// For a code with the "RRX" prefix, the rest is the crossing group name, e.g. "RRX12"
			// looks up the group named "12". The first match wins.
			if (code.StartsWith("RRX"))
			{
				string crossingName = code.Substring(3);
				foreach (RRCrossingGroup crossing in this.crossingGroups)
				{
					if (crossing.Name == crossingName)
					{
						retVal = crossing;
						break;
					}
				}
			}
			else
			{
				//We have to determine whether the network code is a track or a signal.
				if (network.IsSignal(code) || network.IsTrack(code) || network.IsSwitch(code) || network.IsEndButton(code))
				{
					// The code must be one of the four recognised kinds and also exist in the
					// network. Otherwise null is returned.
					if (network.Exists(code))
					{
						retVal = network.Get(code).SimObject;
					}
				}
			}
			return retVal;
		}

		private void LoadNumberEntry()
		{
			XmlDocument visual = new XmlDocument();
			byte[] visualData = (byte[])rmSystem.GetObject("nummernstellpult_visual");
			using (Stream bs = new MemoryStream(visualData))
			{
				XmlReaderSettings encodingSettings = new XmlReaderSettings();
				encodingSettings.XmlResolver = null;
				encodingSettings.ProhibitDtd = false;
				XmlReader xml = XmlReader.Create(bs, encodingSettings);
				visual.Load(xml);
			}

			XmlDocument logical = new XmlDocument();
			byte[] logicalData = UTF8Encoding.UTF8.GetBytes(rmSystem.GetString("nummernstellpult_logical"));
			using (Stream bs = new MemoryStream(logicalData))
			{
				XmlReaderSettings encodingSettings = new XmlReaderSettings();
				encodingSettings.XmlResolver = null;
				encodingSettings.ProhibitDtd = false;
				XmlReader xml = XmlReader.Create(bs, encodingSettings);
				logical.Load(xml);
			}

			numberEntryController = new NumberEntryController(visual, logical, this);
			numberEntryForm = new NumberEntryForm(numberEntryController);
		}

		/// <summary>
		/// Stores all the RouteModeGroups we know how to deal with, which get loaded when the sim is loaded.
		/// </summary>
		public Dictionary<string, RouteModeGroup> RouteModeGroups
		{
			get { return routeModeGroups; }
		}

		/// <summary>
		/// Load the route mode groups from the DAT files.  May throw if the static info is screwed up.
		/// </summary>
		private void LoadRouteModeGroups()
		{
			// Switches linked from a grouped track join that track's logical group. Membership has
			// to be complete before the route mode groups are built at the end.
			foreach (Track track in tracks)
			{
				//If the track has a logical group, we want to see if its dependents will have also have one.
				if (track.linksToSwitches != null)
				{
					foreach (string switchName in track.linksToSwitches)
					{
						Switch sw = SwitchByName(switchName);
						//Some switches in the DAT file may not be in the TRAKS, so we can't guarantee they'll be resolvable at runtime.
						if (track.LogicalGroup != null)
						{
							AddToLogicalGroup(track.LogicalGroup.Name, sw);
						}
					}
				}
			}

			//Set the group for end buttons that are not via buttons.
			foreach (EndButton currentSendButton in endbuttons)
			{
				if (currentSendButton.IsViaButton == false)
				{
					//This is annoying that we have to do this backwards, and now it relies on hurky data flowing in the other direction.
					string trackName = routeList.network.FindFirstTrack("E" + currentSendButton.FriendlyName, currentSendButton.SignalDirection);
					Track track = TrackByDescription(trackName);
					if (track != null)
					{
						if (track.LogicalGroup != null)
						{
							currentSendButton.LogicalGroup = track.LogicalGroup;
						}
					}
				}
			}

			// Built last, so every logical group already holds its switches and tracks.
			routeModeGroups = new Dictionary<string, RouteModeGroup>();

			//Now we can build the route mode groups.  The logical group should be fully populated now (or else throw exceptions).
			foreach (KeyValuePair<string, LogicalGroup> logicalGroup in logicalGroups)
			{
				routeModeGroups.Add(logicalGroup.Key, new RouteModeGroup(logicalGroup.Value, this));
			}
		}

		/// <summary>
		/// Holds detailed paths computed since the start of the game so that they need not be recomputed.
		/// </summary>
		internal Dictionary<string, DetailedPath> DetailedPathsCached
		{
			get { return detailedPathsCached; }
		}

		internal Dictionary<string, Dictionary<string, List<string>>> ProtoPathsCached
		{
			get { return protoPathsCached; }
		}

		internal Dictionary<int, DetailedPath> DetailedPaths
		{
			get { return detailedPaths; }
			set { detailedPaths = value; }
		}

		private void ComputeDetailedPaths()
		{
			this.DetailedPaths = new Dictionary<int, DetailedPath>();
			List<Track> incomingTrackLeft = new List<Track>();
			List<Track> incomingTrackRight = new List<Track>();

			//We need to get the big list of spawn points going out as the entry interface for any detailed paths we end up constructing.
			foreach (Track t in this.tracks)
			{
				// Only spawn points are collected. A point spawning to the left feeds the
				// right-hand list, and one spawning to the right feeds the left-hand list.
				if (t.TrackType == Track.Type.SpawnPoint)
				{
					if (t.SpawnDirection == Direction.Left)
					{
						incomingTrackRight.Add(t);
					}
					else if (t.SpawnDirection == Direction.Right)
					{
						incomingTrackLeft.Add(t);
					}
				}
			}
		}

		private void CreatePanelDimmers()
		{
			//This assumes that there are only two dimmers.  We may want to include something similar to the Platform stop buttons to allow arbitrary numbers.
			string location0X = rmPanel.GetString("PanelDimmer0X");
			string location0Y = rmPanel.GetString("PanelDimmer0Y");

			string location1X = rmPanel.GetString("PanelDimmer1X");
			string location1Y = rmPanel.GetString("PanelDimmer1Y");

			// All four coordinates are required. If any is missing, no dimmers are created.
			// Convert.ToInt32 throws on non-numeric text.
			if (!string.IsNullOrEmpty(location0X) && !string.IsNullOrEmpty(location1X) &&
				!string.IsNullOrEmpty(location0Y) && !string.IsNullOrEmpty(location1Y))
			{
				Point[] locations = new Point[2];
				locations[0] = new Point(System.Convert.ToInt32(location0X), System.Convert.ToInt32(location0Y));
				locations[1] = new Point(System.Convert.ToInt32(location1X), System.Convert.ToInt32(location1Y));

				//We hopefully want to assume that these are all the same for when we create the hitpoints.
				//Shouldn't necessarily matter, because then we really would need to store sizes specfic to each item.
				Size sizeDimmer = Size.Empty;
				// This creates "DIMMER_0" and "DIMMER_1", both starting in the High position.
				for (int i = 0; i < locations.Length; i++)
				{
					PanelDimmer dimmer = new PanelDimmer(string.Format("DIMMER_{0}", i), locations[i]);
					dimmer.State = PanelDimmer.Position.High;
					dimmer.onChange += new OnPanelDimmerChange(PanelDimmer_onChange);
					
					DrawPanelDimmer(dimmer);
					//We need to create a dummy dimmer image to get the size.
					if (sizeDimmer.IsEmpty)
					{
						using (Bitmap dummyDimmerImage = (Bitmap)rmSystem.GetObject(miscTree.GetString("Misc", "PanelDimmer", "Low")))
						{
							sizeDimmer = dummyDimmerImage.Size;
						}
					}

					if (!sizeDimmer.IsEmpty)
					{
						Rectangle hitpoint = new Rectangle(dimmer.Location, sizeDimmer);
						hitpoints.Add(hitpoint, dimmer);
					}
				}
			}
		}

		private void LoadReminders()
		{
			string data = string.Empty;

			// An external coworkerinteraction.xml, when present, replaces the embedded resource.
			if (!UseExternalResource(ref data, @"sounds\coworkerinteraction.xml", Encoding.ASCII))
			{
				//No text amidst all the system XML, so get it dynamically.
				data = rmPanel.GetString("coworkerinteraction");
			}

			XmlDataDocument template = new XmlDataDocument();
			template.LoadXml(data);

			coworkerReminders = new Reminders(this, template);
			coworkerReminders.onReminderAvailable += new ReminderAvailable(coworkerReminders_onReminderAvailable);
		}

		void coworkerReminders_onReminderAvailable(string text, string soundPath)
		{
			// Reminders are only shown when a message handler is attached.
			if (iu != null)
			{
				//This used to be an annoying display, but we now convert it into an impromptu user message.
				iu(text, soundPath);
			}
		}

		public RedCapManager RedCaps
		{
			get { return redCaps; }
			private set { redCaps = value; }
		}

		private void LoadRedCaps()
		{
            this.RedCaps = new RedCapManager(this);           
		}

		internal Dictionary<Signal, MidfootbridgeSignal> MFBSignalIndex
		{
			get { return mfbSignalIndex; }
		}

		private void LoadMidFootBridgeSignals()
		{
			FootBridgeSignals = new List<MidfootbridgeSignal>();

			char[] trimStrings = new char[] { '"' };
			// Row layout: name, x, y, basic signal, track, switch names joined by '_', partner
			// name.
			string footbridges = (string)rmPanel.GetObject("mfb_signals");
			var gt = Parser.ParseCommaSeparatedResource(footbridges);
			foreach (var tokens in gt)
			{
				string name = tokens[0].Trim(trimStrings);
				int offsetX = Convert.ToInt32(tokens[1]);
				int offsetY = Convert.ToInt32(tokens[2]);
				string basicSignalName = tokens[3].Trim(trimStrings);
				string rawTrack = tokens[4].Trim(trimStrings);
				string[] switchArray = tokens[5].Trim(trimStrings).Split('_');
				List<Switch> switches = new List<Switch>();
				foreach (string switchName in switchArray)
				{
					Switch ws = SwitchByName(switchName);
					if (ws != null)
					{
						switches.Add(ws);
					}
				}
				Track track = TrackByDescription(rawTrack);
				Signal basicSignal = SignalByName(basicSignalName);

				MidfootbridgeSignal sig = new MidfootbridgeSignal(name, new Point(offsetX, offsetY), basicSignal, track, switches);

				string partnerName = tokens[6].Trim(trimStrings);
				// Only rows already loaded can be found as partners. The later row of a pair
				// therefore links both signals to each other.
				MidfootbridgeSignal signalPartner = FootBridgeSignals.Find((MidfootbridgeSignal m) => (m.Name == partnerName));
				if (signalPartner != null)
				{
					signalPartner.Partner = sig;
					sig.Partner = signalPartner;
				}

				sig.onChange += new OnMidfootbridgeSignalChange(MidFootBridge_OnChange);
				this.FootBridgeSignals.Add(sig);
				// Only the first footbridge signal for each controlling signal is indexed. Later
				// ones are still kept in the list.
				if (!this.MFBSignalIndex.ContainsKey(sig.ControllingSignal))
				{
					this.MFBSignalIndex.Add(sig.ControllingSignal, sig);
				}
			}
		}

		public Dictionary<int, DispatcherScreenGenerator> DispatcherScreenGenerators
		{
			get
			{
				// Created lazily, so callers never get null.
				if (dispatcherScreenGenerators == null)
				{
					dispatcherScreenGenerators = new Dictionary<int, DispatcherScreenGenerator>();
				}

				return dispatcherScreenGenerators;
			}
		}

		/// <summary>
		/// Return all the computed screens from the DS data gathered when the sim loaded.
		/// </summary>
		public Dictionary<int, DispatcherScreen> DispatcherScreens
		{
			get
			{
				if (dispatcherScreens == null)
				{
					dispatcherScreens = new Dictionary<int, DispatcherScreen>();
				}
				return dispatcherScreens;
			}
		}

		private void LoadTrackBuzzing()
		{
			try
			{
				char[] trimStrings = new char[] { '"' };

				string trackBuzzing = (string)rmPanel.GetObject("trackbuzzing");
				var lines = Parser.ParseCommaSeparatedResource(trackBuzzing);
				foreach (List<string> tokenization in lines)
				{
					Track track = TrackByDescription(tokenization[0].Trim(trimStrings));
					// Row layout: track, frequency, duration, check track (may be empty),
					// fullblock flag, expert-disable flag. Frequency and duration must be
					// integers.
					int frequency = Int32.Parse(tokenization[1]);
					int duration = Int32.Parse(tokenization[2]);
					string checkTrackName = tokenization[3].Trim(trimStrings);
					
					Track checkTrack = null;
					if (!string.IsNullOrEmpty(checkTrackName))
					{
						checkTrack = this.TrackByDescription(checkTrackName);							
					}

					bool trainFullblockCheck = false;
					bool expertDisable = false;

					if (tokenization[4] == "0")
					{
						trainFullblockCheck = false;
					}
					else if (tokenization[4] == "1")
					{
						// A fullblock check of 1 requires a check track that resolves.
						if (checkTrack == null)
						{
							throw new Exception("Data integrity oddness: Track buzzing fullblockCheck set to TRUE, but checkTrack not specified!");
						}
						trainFullblockCheck = true;
					}
					else
					{
						throw new Exception("Unknown value '" + tokenization[4] + "' while parsing track buzzing / fullblockCheck - value should be either 0 or 1.");
					}

					if (tokenization[5] == "0")
					{
						expertDisable = false;
					}
					else if (tokenization[5] == "1")
					{
						expertDisable = true;
					}
					else
					{
						throw new Exception("Unknown value '" + tokenization[5] + "' while parsing track buzzing / expertDisable - value should be either 0 or 1.");
					}

					// Rows whose track does not resolve are parsed and validated but not applied.
					if (track != null)
					{
						track.InitBuzzing(frequency, duration, checkTrack, trainFullblockCheck, expertDisable);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Track buzzing data loading failed.  Details: \r\n\r\n" + ex.Message, ex);
			}
		}

		private void CreatePlatformStopButtons()
		{
			PlatformStopButtons = new List<PlatformStopButton>();

			string platformStopString = rmPanel.GetString("platformstopbuttons");

			try
			{
				List<List<string>> records = Parser.ParseCommaSeparatedResource(platformStopString);
				char[] trimStrings = new char[] { '"' };

				//We hopefully want to assume that these are all the same for when we create the hitpoints.
				//Shouldn't necessarily matter, because then we really would need to store sizes specfic to each item.
				Size sizePlatformStopButton = Size.Empty;

				//We use an auto-incrementing counter through all indices when creating the buttons, so we'll just use a counter that increases.
				//Not the index within the file, across the entire simulation.
				int buttonCounter = 0;
				// Button IDs come from a counter in file order, so the first row becomes "0", the
				// next "1", and so on.
				foreach (List<string> tokenization in records)
				{
					int x = Convert.ToInt32(tokenization[0]);
					int y = Convert.ToInt32(tokenization[1]);
					string description = tokenization[2].Trim(trimStrings);
					Track track = TrackByDescription(tokenization[3].Trim(trimStrings));
					int platformCount = Convert.ToInt32(tokenization[4]);
					Direction trainFacing = Direction.Neutral;

					// A 0 means facing left and a 1 means facing right. Any other value leaves the
					// button neutral.
					if (tokenization[5] == "0")
					{
						trainFacing = Direction.Left;
					}

					if (tokenization[5] == "1")
					{
						trainFacing = Direction.Right;
					}

					// The seventh column must match a TrainTypes member name exactly.
					PlatformStopButton.TrainTypes trainType = (PlatformStopButton.TrainTypes)Enum.Parse(typeof (PlatformStopButton.TrainTypes), tokenization[6]);

					PlatformStopButton stopButton = new PlatformStopButton(buttonCounter.ToString(), new Point(x, y), description, track, platformCount, trainFacing, trainType);
					stopButton.buttonChange += new PlatformStopButtonChange(platformbuttonChange);
					PlatformStopButtons.Add(stopButton);
					// The track must resolve, because the button is also registered on the track's
					// stop lights.
					track.StopLights.Add(stopButton);

					buttonCounter++;

					//Create a dummy stop button lamp image to get the size.
					if (sizePlatformStopButton.IsEmpty)
					{
						using (Bitmap dummyIconImage = (Bitmap)rmSystem.GetObject(platformStopTree.GetString("Off")))
						{
							sizePlatformStopButton = dummyIconImage.Size;
							dummyIconImage.Dispose();
						}
					}

					Rectangle hitpoint = new Rectangle(stopButton.Location, sizePlatformStopButton);
					this.hitpoints.Add(hitpoint, stopButton);

					if (Blooms[BloomDrawFlags.BlueLight])
					{
						this.Blooms.AddBloom(stopButton);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void CreateGLocks()
		{
			GLocks = new List<GLock>();

			string glockString = rmPanel.GetString("switchlocks");

			try
			{
				List<List<string>> records = Parser.ParseCommaSeparatedResource(glockString);
				char[] trimStrings = new char[] { '"' };

				//We hopefully want to assume that these are all the same for when we create the hitpoints.
				//Shouldn't necessarily matter, because then we really would need to store sizes specfic to each item.
				Size sizeGLock = Size.Empty;

				foreach (List<string> tokenization in records)
				{
					string name = tokenization[0].Trim(trimStrings);
					int x = Convert.ToInt32(tokenization[1]);
					int y = Convert.ToInt32(tokenization[2]);
					string displayName = tokenization[3].Trim(trimStrings);
					string tracks = tokenization[4].Trim(trimStrings);

					//Cross referenece any track access on send button release to this GLock.
					string accessTracks = tokenization[5].Trim(trimStrings);

					string linkedSwitches = tokenization[6].Trim(trimStrings);

					// The hold time is read from column 9 and the send button name from column 10.
					int holdTime = System.Convert.ToInt32(tokenization[9].Trim());

					string sendButtonName = tokenization[10].Trim(trimStrings);

					var trackTokens = StringHelper.TokenizeSemiColon(tracks);
					var switchTokens = StringHelper.TokenizeSemiColon(linkedSwitches);
					var accessTokens = StringHelper.TokenizeSemiColon(accessTracks);

					SendButton blockingSendButton = null;

					// An empty send button name leaves the lock without a blocking button.
					if (!string.IsNullOrEmpty(sendButtonName))
					{
						blockingSendButton = this.sendbuttons.Find(button => (button.Name == sendButtonName));
					}

					GLock fsLocker = new GLock(name, displayName, holdTime, new Point(x, y), timer, blockingSendButton);

					//Mapping tracks to switches.
					for (int tracki = 0; tracki < trackTokens.Count; tracki++)
					{
						Track t = TrackByDescription(trackTokens[tracki]);
						int state = System.Convert.ToInt32(switchTokens[tracki].Trim(trimStrings));
						fsLocker.AddTrack(t, state);
					}

					//Handling access rules.
					for (int trackTokens2i = 0; trackTokens2i < accessTokens.Count; trackTokens2i++)
					{
						Track t = TrackByDescription(accessTokens[trackTokens2i]);
						fsLocker.AddAccess(t);
					}

					GLocks.Add(fsLocker);
					fsLocker.onGLockTurnDown += new RenviRen.GamePlay.FreeShunting.OnGLockTurnDown(glock_onGLockTurnDown);
					fsLocker.onGLockTurnNormal += new RenviRen.GamePlay.FreeShunting.OnGLockTurnNormal(glock_onGLockTurnNormal);
					fsLocker.onLogicalStateChange += new RenviRen.GamePlay.FreeShunting.OnGLockLogicalStateChange(glock_onLogicalStateChange);
					fsLocker.onGLockLockChange += new RenviRen.GamePlay.FreeShunting.OnGLockLockChange(glock_onGLockLockChange);

					//Create a dummy GLock image to get the size.
					if (sizeGLock.IsEmpty)
					{
						using (Bitmap dummyIconImage = (Bitmap)rmSystem.GetObject(freeShuntTree.GetString("FreeShunting", "GLock", "Normal", "Dark")))
						{
							sizeGLock = dummyIconImage.Size;
							dummyIconImage.Dispose();
						}
					}

					Rectangle hitpoint = new Rectangle(fsLocker.Location, sizeGLock);
					this.hitpoints.Add(hitpoint, fsLocker);

					if (this.Blooms[BloomDrawFlags.GLock])
					{
						this.Blooms.AddBloom(fsLocker);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void LoadPlatformAnnounceSystem(SituationScenario scenario)
		{
			this.AnnouncementConsoles = new Dictionary<string, PlatformAnnounceSystem>();
			string systemString = rmPanel.GetString("platformAnnounceSystem");
			XmlDataDocument template = new XmlDataDocument();
			template.LoadXml(systemString);
			XmlNodeList list = template.GetElementsByTagName("System");
			foreach (XmlNode system in list)
			{
				PlatformAnnounceSystem pas = new PlatformAnnounceSystem((system as XmlElement), this);
				pas.scrollNumberTick += new ScrollNumberTick(scrollNumberTick);
				// System IDs must be unique, otherwise Add throws.
				this.AnnouncementConsoles.Add(pas.ID, pas);

			// For a system named "North", this reads the resource "platformscroll_north". The file
			// "data\platformscroll.north.txt" replaces it if present.
			string resource = ("platformscroll_" + pas.Name).ToLowerInvariant();
			string path = ("data\\platformscroll." + pas.Name).ToLowerInvariant() + ".txt";
			string resourceContents = rmPanel.GetString(resource);
			UseExternalResource(ref resourceContents, path, Encoding.ASCII);
				// The text height scales with DPI: 8 * 12 = 96 pixels at a scale of 1.0, and 120
				// pixels at 1.25.
				float defaultPixelTextHeight = 8 * 12 * this.DPIScale; //I'm not sure about a 12 multiple here.  It was chosen because it gave the right result.
				SimpleRichText richText = new SimpleRichText(defaultPixelTextHeight);
				richText.Parse(resourceContents);
				pas.AttachCTAText(richText);
			}
		}

		private void CreateFreeShuntingRegions()
		{
			this.FreeShuntRegions = new List<FreeShuntingRegion>();
			XmlDataDocument template = new XmlDataDocument();
			string script = rmPanel.GetString("freeshuntscripts");
			try
			{
				template.LoadXml(script);
			}
			catch (Exception err)
			{
				// Parse errors are rethrown with the full details of the original exception.
				throw new Exception("Free shunt scripts XML error: \r\n\r\n" + err.ToString());
			}

			XmlNodeList groups = template.GetElementsByTagName("Group");
			foreach (XmlNode group in groups)
			{
				// One region is created per "Group" element, in document order.
				this.FreeShuntRegions.Add(new FreeShuntingRegion(this, group));
			}

			//Wire them up to respond to the sim's light change events, as these events are often
			//consequent upon a locking directly affecting the signal state.
			foreach (InternalLock locking in this.InternalLocks)
			{
				locking.onLightChange += new LightChange(InternalLock_LightChange);
			}
		}
	}
}
