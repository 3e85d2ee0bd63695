/*
 * Builds the simulation's loaded state and turns movement orders into readable phrases. Catenary
 * groups, routes and flanking protections are read from resources held in rmPanel, and each loader
 * replaces its list before filling it. Scenario switch and track irregularities are copied from a
 * scenario once their names are matched against the layout. Timetable metadata comes from a
 * single-row MetaTable and is checked field by field. Order phrases follow one path: GetMOVariant
 * picks variant 0 or 1 from the vehicles and the order kind, GetMOTemplate fetches that word
 * template, and ConvertOrderToPhrase hands it to a converter for that kind, which substitutes
 * placeholder words and passes the builder to PhraseFormat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml;

using System.Windows.Forms;

using System.Drawing;
using System.Resources;

using System.Data.Common;

using Common.Helpers;
using Common.Parsing;

using RenviRen;
using RenviRen.Drivers;
using RenviRen.GamePlay;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Simulation.Scenarios;
using RenviRen.TimeTable;
using RenviRen.Interlocking;
using RenviRen.Infrastructure;

using RenviRen.Plugins;
using RenviRen.MovementOrders;
using RenviRen.Vehicles;
using RenviRen.Infrastructure.Catenary;

namespace RenviRen.Simulation {
	using Platforms = RenviRen.Infrastructure.Platforms;

	public partial class Sim {
		#region linking catenary groups
		/// <summary>
		/// Parses the "catenaryGroups" XML resource into CatenaryGroup objects and, under the older
		/// grouping mode only, into CatenarySuperGroup objects. Groups get their simulation
		/// reference set here, so they can resolve tracks through it later.
		/// </summary>
		public void LoadAndLinkCatenaryGroups()
		{
			// The CATENARYEXPERT setting must hold a boxed bool, or the cast throws. It is passed
			// to every group's constructor and also decides whether super groups are read at all.
			bool useNewCatenaryGroupSystem = (bool)this.Settings["CATENARYEXPERT"];

			// Both lists are replaced on each call, so calling again discards earlier groups
			// instead of adding to them.
			this.catenaryGroups = new List<CatenaryGroup>();
			this.catenarySuperGroups = new List<CatenarySuperGroup>();

			XmlDocument xmlGroups = new XmlDocument();
			string xmlstring = this.rmPanel.GetString("catenaryGroups");
			// LoadXml throws an XmlException if the resource text is not well-formed XML.
			xmlGroups.LoadXml(xmlstring);
			// GetElementsByTagName matches Group elements at any depth in the document, not only
			// direct children of the root.
			XmlNodeList xmlGroupList = xmlGroups.GetElementsByTagName("Group");
			foreach (XmlNode xmlGroup in xmlGroupList)
			{


				XmlElement xmlElem = (XmlElement)xmlGroup;

				// The description, name and colour attributes are required. If one is absent,
				// Attributes returns null and the .Value access throws a NullReferenceException
				// instead of a parsing message. The description also names the group in the
				// missing-length error below.
				string groupDescription = xmlGroup.Attributes["description"].Value;
				string groupName = xmlGroup.Attributes["name"].Value;

				string colour = xmlGroup.Attributes["colour"].Value;

				// The first character is dropped and the rest is parsed as hexadecimal, then alpha
				// is forced to 255. For example, "#00FF00" gives 0x00FF00 = 65280, which has alpha
				// 0, green 255 and becomes an opaque green.
				Color groupColour = Color.FromArgb(255, Color.FromArgb(Convert.ToInt32(colour.Substring(1), 16)));


				int length = 0;
				if (xmlElem.HasAttribute("length"))
				{
                    // Non-numeric or negative lengths throw; zero passes this check.
                    if ((!int.TryParse(xmlGroup.Attributes["length"].Value, out length)) || (length < 0))
					{
						throw (new Exception(String.Format("Catenary group parsing error: expected a positive integer for group length, got {0} instead", xmlGroup.Attributes["length"].Value)));
					}
				}
				else
				{
					throw (new Exception(String.Format("Catenary group '{0}' is missing attribute 'length'! Value should be a positive integer.", groupDescription)));
				}

				// powerRail is optional and defaults to false. bool.TryParse accepts "true" or
				// "false" in any letter case and throws nothing itself, so the explicit exception
				// carries the error.
				bool isElectrified = false;
				if (xmlElem.HasAttribute("powerRail"))
				{
					string electrifiedString = xmlElem.Attributes["powerRail"].Value;
					if (!bool.TryParse(electrifiedString, out isElectrified))
					{
						throw (new Exception(String.Format("Catenary group parsing error: expected 'true' or 'false', got '{0}' instead.", electrifiedString)));
					}
				}

				CatenaryGroup group = new CatenaryGroup(groupName, groupDescription, groupColour, isElectrified, length, useNewCatenaryGroupSystem);
				group.Simulation = this;

				// Only child elements named exactly Track or Block contribute. A Track adds one
				// track by its name, and a Block expands to every track of the section with that
				// ID. Any other child is ignored.
				foreach (XmlNode childNode in xmlGroup.ChildNodes)
				{
					if (childNode.Name == "Track")
					{
						group.AddTrack(childNode.Attributes["name"].Value);
					}
					if (childNode.Name == "Block")
					{
						// The block's name must match a section ID known to SectionWithID; the
						// tracks are added by their Description.
						foreach (Track track in this.SectionWithID(childNode.Attributes["name"].Value).Tracks)
						{
							group.AddTrack(track.Description);
						}
					}
				}

				this.catenaryGroups.Add(group);
			}

			// When the expert setting is on, SuperGroup elements are skipped and
			// catenarySuperGroups stays the empty list created above.
			if (!useNewCatenaryGroupSystem)
			{

				XmlNodeList xmlSuperGroupList = xmlGroups.GetElementsByTagName("SuperGroup");
				foreach (XmlNode xmlSuperGroup in xmlSuperGroupList)
				{
					string superGroupDescription = xmlSuperGroup.Attributes["description"].Value;
					string superGroupName = xmlSuperGroup.Attributes["name"].Value;

					CatenarySuperGroup superGroup = new CatenarySuperGroup(superGroupName, superGroupDescription);
					superGroup.Simulation = this;

					foreach (XmlNode childNode in xmlSuperGroup.ChildNodes)
					{
						if (childNode.Name == "MemberGroup")
						{
							// Member groups are stored by the name written in the XML; no check is
							// made here that a Group with that name was loaded.
							superGroup.AddGroup(childNode.Attributes["name"].Value);
						}
					}

					this.catenarySuperGroups.Add(superGroup);
				}
			}
		}
		#endregion

		#region load route
		/// <summary>
		/// Creates a fresh RouteList bound to the given network, empties the active routes, and
		/// fills the list from the "routes" resource if one is present.
		/// </summary>
		public void LoadRoutes(RouteNetwork network)
		{
			this.routeList = new RouteList(this, network);
			this.activeRoutes = new List<Route>();

			string xmlstring;
			DebugLoading = false;
			// The resource object is cast to string, so a resource of another type would throw
			// InvalidCastException. When it is null, the route list stays empty and no error is
			// raised.
			if ((xmlstring = (string)this.rmPanel.GetObject("routes")) != null)
			{
				// RouteList.LoadRoutes takes a stream, so the XML text is re-encoded as UTF-8
				// bytes and wrapped in a MemoryStream, which the using block disposes after
				// loading.
				byte[] bytes = Encoding.UTF8.GetBytes(xmlstring);
				using (var ms = new MemoryStream(bytes))
				{
					this.routeList.LoadRoutes(ms);
				}
			}
		}
		#endregion

		#region load flanking protections
		/// <summary>
		/// Loads flanking protections from the "flanks" resource into a new FlankList.
		/// </summary>
		public void LoadFlanking()
		{
			this.flankList = new FlankList(this);

			DebugLoading = false;
			string FLText;
			if ((FLText = (string)this.rmPanel.GetObject("flanks")) != null)
			{
				this.flankList.Load(FLText);
				return;
			}
			else
			{
				// A missing resource shows a modal error box but does not throw, so loading goes
				// on with an empty flank list.
				MessageBox.Show("Flanking Protections not found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Loads flanking protections from a file instead of the resource, again starting from a
		/// new FlankList.
		/// </summary>
		public void LoadFlanking(string Filename)
		{
			this.flankList = new FlankList(this);
			flankList.Load(Filename, this);
		}
		#endregion

		#region create consist list
		/// <summary>
		/// Create consistList.
		/// </summary>
		public void CreateConsistList()
		{
			// Replaces any existing consist list with an empty one bound to this simulation.
			this.consistList = new ConsistList(this);
		}
		#endregion

		#region load scenario irregularities
		/// <summary>
		/// Copies out-of-order switch periods from the scenario, resolving each switch by name. A
		/// null scenario leaves an empty list.
		/// </summary>
		void LoadSwitchIrregularities(SituationScenario scenario)
		{
			// The list is reset even when no scenario is given, so irregularities from an earlier
			// scenario never carry over.
			this.switchOOCIrregularities = new List<SwitchIrregularity>();

			if (scenario != null)
			{
				foreach (ScenarioSwitchOOC oocswitch in scenario.OOCSwitches)
				{
					SwitchIrregularity si = new SwitchIrregularity();

					si.sw = this.SwitchByName(oocswitch.switchName);

					// Unknown switch names are reported in a modal box and skipped. Start and end
					// times are copied without the ordering check that track irregularities get.
					if (si.sw != null)
					{
						si.startTime = oocswitch.startTime;
						si.endTime = oocswitch.endTime;
						this.switchOOCIrregularities.Add(si);
					}
					else
					{
						MessageBox.Show("Switch " + oocswitch.switchName + " does not exist.", "Scenario Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		/// <summary>
		/// Copies forced track-occupancy periods from the scenario, resolving each track by
		/// description. Each entry that is kept starts with inProgress false.
		/// </summary>
		void LoadTrackIrregularities(SituationScenario scenario)
		{
			this.trackIrregularities = new List<TrackIrregularity>();

			if (scenario != null)
			{
				foreach (ScenarioOccupancyLight scenarioTrackOccupancy in scenario.OccupationLights)
				{
					TrackIrregularity ti = new TrackIrregularity();

					ti.track = this.TrackByDescription(scenarioTrackOccupancy.track);

					if (ti.track != null)
					{
						ti.startTime = scenarioTrackOccupancy.startTime;
						ti.endTime = scenarioTrackOccupancy.endTime;
						ti.inProgress = false;

						// Entries whose start is after their end are rejected and logged. Equal
						// start and end times are accepted.
						if (ti.startTime > ti.endTime)
						{
							string txt = "Track " + scenarioTrackOccupancy.track + " occupation has start time that occurs AFTER end time.";
							// The log write happens once the user has dismissed the modal box with
							// OK.
							if (MessageBox.Show(txt, "Scenario Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand) == DialogResult.OK)
							{
								Log.Write(txt);
							}
						}
						else
						{
							this.trackIrregularities.Add(ti);
						}
					}
					else
					{
						// Unknown track descriptions are reported, logged and skipped, and the
						// remaining entries are still processed.
						string txt = "Track " + scenarioTrackOccupancy.track + " does not exist.";
						if (MessageBox.Show(txt, "Scenario Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand) == DialogResult.OK)
						{
							Log.Write(txt);
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Use file (filename) instead of resource table in exectuable, if file exists. Otherwise fallback to resource.
		/// </summary>
		/// <returns>true if file exists and was used</returns>
		bool UseExternalResource(
			ref string data,
			String filename,
			Encoding encoding)
		{
			// The file is looked up in the executable's directory, taken from the first
			// command-line argument, rather than in the working directory. The content is decoded
			// with the caller's encoding, and data is left unchanged when the file does not exist.
			System.IO.FileInfo fileInfo = new FileInfo(Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), filename));
			if (fileInfo.Exists)
			{
				using (FileStream fs = fileInfo.OpenRead())
				{
					// The buffer is sized to the file length, so the whole file is read into
					// memory before it is decoded.
					byte[] bytes = new byte[fs.Length];
					fs.Read(bytes, 0, bytes.Length);
					data = encoding.GetString(bytes);
				}
				return true;
			}
			else
			{
				return false;
			}
		}
		#region Timetable metadata retrieval
		/// <summary>
		/// Read the MetaTable of the timetable, and read it's metadata.
		/// </summary>
		/// <returns>The metadata</returns>
		internal static TimeTableMetaData GetTimeTableMetaData(DBXFer transfer)
		{
			// Requires exactly one row in MetaTable. AUTHOR, DATECREATED and VERSION are
			// mandatory, COMMENTS is optional, and VERSION must hold a GUID that is not the empty
			// GUID. Each failure throws a TimeTableException whose Type classifies it.
			DbDataReader sqlRead = transfer.Command("SELECT * FROM MetaTable");

			int RecordsFound = 0;
			TimeTableMetaData ttmd = new TimeTableMetaData();

			while (sqlRead.Read())
			{
				RecordsFound++;

				// The check runs as the second row is read, so a table with two or more rows
				// throws after the first row has already been parsed.
				if (RecordsFound > 1)
				{
					throw (new TimeTableException("Table 'MetaTable' has more than one entry.", TimeTableException.Type.IncorrectData));
				}
				// The bare catch also traps the null-value TimeTableException thrown in the else
				// branch, and any type error from GetString. So a null AUTHOR reaches the caller
				// as the MissingField "not found" exception, and the same applies to DATECREATED
				// and VERSION below.
				try
				{
					if (!sqlRead.IsDBNull(sqlRead.GetOrdinal("AUTHOR")))
					{
						ttmd.author = sqlRead.GetString(sqlRead.GetOrdinal("AUTHOR"));
					}
					else
					{
						throw (new TimeTableException("Field 'AUTHOR' cannot have a null value in table 'MetaTable'.", TimeTableException.Type.MissingData));
					}
				}
				catch
				{
					throw (new TimeTableException("Field 'AUTHOR' not found in table 'MetaTable'.", TimeTableException.Type.MissingField));
				}
				try
				{
					if (!sqlRead.IsDBNull(sqlRead.GetOrdinal("DATECREATED")))
					{
						ttmd.dateStamp = sqlRead.GetDateTime(sqlRead.GetOrdinal("DATECREATED"));
					}
					else
					{
						throw (new TimeTableException("Field 'DATECREATED' cannot have a null value in table 'MetaTable'.", TimeTableException.Type.MissingData));
					}
				}
				catch
				{
					throw (new TimeTableException("Field 'DATECREATED' not found in table 'MetaTable'.", TimeTableException.Type.MissingField));
				}
				try
				{
					if (!sqlRead.IsDBNull(sqlRead.GetOrdinal("VERSION")))
					{
						ttmd.guid = sqlRead.GetString(sqlRead.GetOrdinal("VERSION"));
					}
					else
					{
						throw (new TimeTableException("Field 'VERSION' cannot have a null value in table 'MetaTable'.", TimeTableException.Type.MissingData));
					}
				}
				catch
				{
					throw (new TimeTableException("Field 'VERSION' not found in table 'MetaTable'.", TimeTableException.Type.MissingField));
				}
				// Any error reading COMMENTS, including a missing column, is swallowed, so
				// comments keeps the default value set by TimeTableMetaData.
				try
				{
					if (!sqlRead.IsDBNull(sqlRead.GetOrdinal("COMMENTS")))
					{
						ttmd.comments = sqlRead.GetString(sqlRead.GetOrdinal("COMMENTS"));
					}
				}
				catch { }		/* it is optional */

				// Runs after all fields are read, so VERSION is known to be non-null here. For
				// example, a VERSION of all zero digits passes IsGuid but fails IsEmptyGuid.
				if (!StringHelper.IsGuid(ttmd.guid) || StringHelper.IsEmptyGuid(ttmd.guid))
				{
					throw (new TimeTableException("Field 'VERSION' contains an wrongly formatted value.  Value must be a GUID.", TimeTableException.Type.IncorrectData));
				}
			}

			// An empty table never enters the loop, so the empty case is caught only here.
			if (RecordsFound == 0)
			{
				throw (new TimeTableException("Table 'MetaTable' has no entry.", TimeTableException.Type.MissingData));
			}

			return ttmd;
		}
		#endregion

		#region Compute Movement Order Variant and Load Templates
		/// <summary>
		/// Chooses which template variant, 0 or 1, an order kind uses for a given set of vehicles.
		/// Kinds not tested below always get variant 0.
		/// </summary>
		public static int GetMOVariant(RollingStockList Vehicles, MovementOrder.Kind kind)
		{
			int variant = 0;

			// A turnaround uses variant 1 for a train set or for a single locomotive. For example,
			// one loco alone gives 1, but two locos or a loco with coaches give 0.
			if (kind == MovementOrder.Kind.Turnaround)
			{
				if (Vehicles.IsTrainSet || (Vehicles.IsOnlyLocos && Vehicles.CarCount == 1))
					variant = 1;
			}

			if (kind == MovementOrder.Kind.Couple && Vehicles.IsTrainSet)
				variant = 1;

			// A call order uses variant 1 whenever the vehicles are not loco-hauled.
			if (kind == MovementOrder.Kind.Call && !Vehicles.IsLocoHauled)
				variant = 1;

			if (kind == MovementOrder.Kind.Uncouple)
			{
				if (Vehicles.IsTrainSet)
				{
					variant = 1;
				}
			}

			if (kind == MovementOrder.Kind.ChangeDriver)
			{
				if (Vehicles.IsTrainSet)
				{
					variant = 1;
				}
			}

			return variant;

		}

		public string ConvertOrderToPhrase(Consist consist, MovementOrder order)
		{
			return ConvertOrderToPhrase(consist.Vehicles, consist.CurrentDirection, order);
		}

		public string ConvertOrderToPhrase(RollingStockList Vehicles, RenviRen.Vehicles.Direction Direction, MovementOrder order)
		{
			// The two "unspecified" texts are fetched from the localisation once, on first use,
			// with English fallbacks. After that they are reused for every phrase, even if the
			// language changes later.
			if (!OrderInit)
			{
				OrderInit = true;
				unspecified = this.Loc.Get((uint)3000, "any");
				unspecifiedSignal = this.Loc.Get((uint)3015, "any signal");
			}


			// The template is fetched before the switch, so a kind with no template entry fails
			// here even when no converter exists for it.
			string[] template = GetMOTemplate(Vehicles, order);
			string str = "";
			// Each converter receives the order cast with "as", so an order object whose class
			// does not match its MovementKind arrives as null. Kinds not listed produce an empty
			// string.
			switch (order.MovementKind)
			{
				case MovementOrder.Kind.Renumber:
					str = this.ConvertRenumberOrderToPhrase(order as RenumberOrder, template);
					break;
				case MovementOrder.Kind.Turnaround:
					str = this.ConvertTurnAroundOrderToPhrase(order as TurnaroundOrder, template);
					break;
				case MovementOrder.Kind.Couple:
					str = this.ConvertCoupleOrderToPhrase(order as CoupleOrder, template);
					break;
				case MovementOrder.Kind.Uncouple:
					str = this.ConvertUncoupleOrderToPhrase(Vehicles, Direction, order as UncoupleOrder, template);
					break;
				case MovementOrder.Kind.Call:
					str = this.ConvertCallOrderToPhrase(order as CallOrder, template);
					break;
				case MovementOrder.Kind.ChangeDriver:
					str = this.ConvertChangeDriverOrderToPhrase(order as ChangeDriverOrder, template);
					break;
				case MovementOrder.Kind.SpotCars:
					str = this.ConvertSpotCarsOrderToPhrase(order as MovementOrders.FreeShunting.SpotCarsOrder, template);
					break;
				case MovementOrder.Kind.SpotCarsSpecify:
					str = this.ConvertSpotCarsSpecifyOrderToPhrase(order as MovementOrders.FreeShunting.SpotCarsSpecifyOrder, template);
					break;
				case MovementOrder.Kind.StableCars:
					str = this.ConverStableCarsOrderToPhrase(order as MovementOrders.FreeShunting.StableCarsOrder, template);
					break;
				case MovementOrder.Kind.PullUp:
					str = this.ConvertPullUpOrderToPhrase(order as PullUpOrder, template);
					break;
				case MovementOrder.Kind.StopShort:
					str = this.ConvertStopShortOrderToPhrase(order as StopShortOrder, template);
					break;
				case MovementOrder.Kind.StopAhead:
					str = this.ConvertStopAheadOrderToPhrase(order as StopAheadOrder, template);
					break;
				case MovementOrder.Kind.SwitchLock:
					str = this.ConvertSwitchLockOrderToPhrase(order as SwitchLockOrder, template);
					break;
				case MovementOrder.Kind.Spur:
					str = this.ConvertSpurOrderToPhrase(order as SpurOrder, template);
					break;
				case MovementOrder.Kind.TimeTableAssignment:
					str = this.ConvertAssignmentOrderToPhrase(order as TimeTableAssignmentOrder, template);
					break;
				case MovementOrder.Kind.ChangePassengers:
					str = this.ConvertChangePassengerOrderToPhrase(order as ChangePassengers, template);
					break;
				case MovementOrder.Kind.Target:
					str = this.ConvertTargetOrderToPhrase(order as TargetOrder, template);
					break;
			}
			return str;
		}

		public string[] GetMOTemplate(Consist consist, MovementOrder order)
		{
			return GetMOTemplate(consist.Vehicles, order);
		}

		public string[] GetMOTemplate(RollingStockList Vehicles, MovementOrder order)
		{
			// movementOrderTemplates is indexed first by order kind and then by the variant from
			// GetMOVariant, so both template variants must exist for every kind that can return 1.
			return movementOrderTemplates[order.MovementKind][GetMOVariant(Vehicles, order.MovementKind)];
		}

		/// <summary>
		/// Like the converters that follow, this walks the template word by word: a placeholder
		/// word is replaced by order data, and any other word is appended padded with a space on
		/// each side. Matching is exact and case-sensitive.
		/// </summary>
		string ConvertTargetOrderToPhrase(TargetOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(this.GetStationName(order.Station, Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					// An empty track name shows the localised "any" text; otherwise the name must
					// resolve through TrackByDescription to get its FriendlyName.
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(this.TrackByDescription(order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (word == "PATH")
				{
					// A target with no tracks shows a dashed filler instead of a track list.
					if (order.TargetTracks.Count == 0)
					{
						PhraseBuilder.Append(" ---- ");
					}
					else
					{
						PhraseBuilder.Append(PrettyPrintTargetOrderTracks(order.TargetTracks));
					}
					meaningWordAdded = true;
				}

				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for a passenger-change order; ACTION becomes the localised action
		/// name.
		/// </summary>
		string ConvertChangePassengerOrderToPhrase(ChangePassengers order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(this.GetStationName(order.Station, Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(
						 this.TrackByDescription(
							order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (word == "ACTION")
				{
					// The leading space separates the action from the word before it, because
					// substituted values get no padding of their own.
					PhraseBuilder.Append(" " + ChangePassengers.LocalisedAction(this.Loc, order.Action));
					meaningWordAdded = true;
				}


				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}

			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for a timetable assignment, filling in the new ID, location, item-list
		/// template, filter direction and reference time.
		/// </summary>
		string ConvertAssignmentOrderToPhrase(TimeTableAssignmentOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "NEWID")
				{
					PhraseBuilder.Append(order.RenumberID);
					meaningWordAdded = true;
				}
				if (word == "STATION")
				{
					PhraseBuilder.Append(this.GetStationName(order.Station, Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(
						 this.TrackByDescription(
							order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (word == "TEMPLATE")
				{
					// A template ID that is not found shows dashes. When it is found, the name is
					// looked up under the upper-cased language code, so each template must have a
					// name for every language in use.
					if (this.PlatformItemListTemplates.Contains(order.TemplateID))
					{
						string templateName = this.PlatformItemListTemplates[order.TemplateID].Names[Loc.Language.ToUpperInvariant()];
						PhraseBuilder.Append(templateName);
					}
					else
					{
						PhraseBuilder.Append(" --- ");
					}
					meaningWordAdded = true;
				}
				if (word == "FILTER")
				{
					if (!String.IsNullOrEmpty(order.FilterDirection))
					{
						PhraseBuilder.Append(order.FilterDirection);
					}
					else
					{
						PhraseBuilder.Append(" --- ");
					}
					meaningWordAdded = true;
				}

				if (word == "HOURS")
				{
					// HH and mm give a two-digit 24-hour time; for example, 07:05 yields "07" and
					// "05".
					PhraseBuilder.Append(order.ReferenceTime.ToString("HH"));
					meaningWordAdded = true;
				}
				if (word == "MINUTES")
				{
					PhraseBuilder.Append(
						order.ReferenceTime.ToString("mm"));
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for stabling cars; SEQUENCE is resolved through the order's
		/// free-shunting region.
		/// </summary>
		string ConverStableCarsOrderToPhrase(MovementOrders.FreeShunting.StableCarsOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(this.GetStationName(order.Station, Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(
						 this.TrackByDescription(
							order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (word == "SEQUENCE")
				{
					// A region that is not found shows dashes. When it is found, the sequence name
					// is taken in the current language.
					FreeShuntingRegion fsr = GetFreeShuntingRegionByName(order.FreeShuntRegion);
					if (fsr != null)
					{
						PhraseBuilder.Append(fsr.GetSequence(order.Sequence).GetName(Loc.Language));
					}
					else
					{
						PhraseBuilder.Append(" -- ");
					}
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Same substitutions as the stabling phrase, for spotting cars at a chosen track.
		/// </summary>
		string ConvertSpotCarsSpecifyOrderToPhrase(MovementOrders.FreeShunting.SpotCarsSpecifyOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(this.GetStationName(order.Station, Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(this.TrackByDescription(order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (word == "SEQUENCE")
				{
					FreeShuntingRegion fsr = GetFreeShuntingRegionByName(order.FreeShuntRegion);
					if (fsr != null)
					{
						PhraseBuilder.Append(fsr.GetSequence(order.Sequence).GetName(Loc.Language));
					}
					else
					{
						PhraseBuilder.Append(" -- ");
					}
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for spotting cars, including the direction arrow, the new ID and the
		/// resulting end track.
		/// </summary>
		string ConvertSpotCarsOrderToPhrase(MovementOrders.FreeShunting.SpotCarsOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(
						 this.GetStationName(
						   order.Station,
						   Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					// Unlike the other converters, this has no fallback for an empty track, so
					// order.Track must name an existing track.
					PhraseBuilder.Append(this.TrackByDescription(order.Track).FriendlyName);
					meaningWordAdded = true;
				}
				if (word == "SEQUENCE")
				{
					FreeShuntingRegion fsr = GetFreeShuntingRegionByName(order.FreeShuntRegion);
					if (fsr != null)
					{
						PhraseBuilder.Append(fsr.GetSequence(order.Sequence).GetName(this.Loc.Language));
					}
					else
					{
						PhraseBuilder.Append(" -- ");
					}

					meaningWordAdded = true;
				}
				if (word == "DIRECTION")
				{
					// Left gives a left arrow; any other direction value gives a right arrow.
					if (order.Direction == Vehicles.Direction.Left)
					{
						PhraseBuilder.Append(" <-- ");
					}
					else
					{
						PhraseBuilder.Append(" --> ");
					}
					meaningWordAdded = true;
				}
				if (word == "NEWID")
				{
					PhraseBuilder.Append(order.NewID);
					meaningWordAdded = true;
				}
				// RESULT shows the end track the cars will occupy, resolved the same way as TRACK.
				if (word == "RESULT")
				{
					PhraseBuilder.Append(this.TrackByDescription(order.EndTrack).FriendlyName);
					meaningWordAdded = true;
				}

				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}

			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for a spur order from the spur's friendly name.
		/// </summary>
		string ConvertSpurOrderToPhrase(SpurOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "SPUR")
				{
					Spur spur = this.GetSpurByName(order.Spur);
					// When the spur is not found, the flag stays false, so the placeholder word
					// SPUR itself is appended as literal text.
					if (spur != null)
					{
						PhraseBuilder.Append(spur.FriendlyName);
						meaningWordAdded = true;
					}
				}

				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for a switch-lock order, covering the lock, the action and the ID for
		/// a new train.
		/// </summary>
		string ConvertSwitchLockOrderToPhrase(SwitchLockOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(
						 this.GetStationName(
						   order.Station,
						   Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track)) { PhraseBuilder.Append(this.unspecified); }
					else { PhraseBuilder.Append(this.TrackByDescription(order.Track).FriendlyName); }
					meaningWordAdded = true;
				}
				if (word == "SWITCHLOCK")
				{
					// An unknown lock ID is shown as "???" rather than failing.
					GamePlay.FreeShunting.GLock glock = this.GetGLockByID(order.LockID);
					if (glock != null)
					{
						PhraseBuilder.Append(glock.Description);
					}
					else
					{
						PhraseBuilder.Append("???");
					}
					meaningWordAdded = true;
				}
				if (word == "ACTION")
				{
					// Only the two listed actions add text; any other action leaves ACTION empty.
					if (order.OrderAction == SwitchLockOrder.Action.BecomeTrain)
					{
						PhraseBuilder.Append(this.Loc.Get((uint)3020) + " ");

					}
					else if (order.OrderAction == SwitchLockOrder.Action.Disappear)
					{
						PhraseBuilder.Append(this.Loc.Get((uint)3019) + " ");

					}
					meaningWordAdded = true;
				}
				if (word == "NEWID")
				{
					// The new ID is shown only when the vehicles become a train, with "???" if
					// none is given. For other actions NEWID is dropped from the phrase.
					if (order.OrderAction == SwitchLockOrder.Action.BecomeTrain)
					{
						if (String.IsNullOrEmpty(order.NewID))
						{
							PhraseBuilder.Append("???");
						}
						else
						{
							PhraseBuilder.Append(order.NewID);
						}
					}
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for pulling up at a signal; a missing signal name shows the localised
		/// "any signal" text.
		/// </summary>
		string ConvertPullUpOrderToPhrase(PullUpOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(
						 this.GetStationName(
						   order.Station,
						   Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track)) { PhraseBuilder.Append(this.unspecified); }
					else { PhraseBuilder.Append(this.TrackByDescription(order.Track).FriendlyName); }
					meaningWordAdded = true;
				}
				if (word == "SIGNAL")
				{
					if (String.IsNullOrEmpty(order.Signal)) { PhraseBuilder.Append(this.unspecifiedSignal); }
					else { PhraseBuilder.Append(order.Signal); }
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for stopping short of a point by a given distance.
		/// </summary>
		string ConvertStopShortOrderToPhrase(StopShortOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(
						 this.GetStationName(
						   order.Station,
						   Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track)) { PhraseBuilder.Append(this.unspecified); }
					else { PhraseBuilder.Append(this.TrackByDescription(order.Track).FriendlyName); }
					meaningWordAdded = true;
				}
				if (word == "DISTANCE")
				{
					// The distance is appended as it is, using StringBuilder.Append's formatting
					// for its type.
					PhraseBuilder.Append(order.Distance);
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for stopping ahead; only the station and track are substituted.
		/// </summary>
		string ConvertStopAheadOrderToPhrase(StopAheadOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(
						 this.GetStationName(
						   order.Station,
						   Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(
						 this.TrackByDescription(
							order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for changing drivers; ACTION is the localised handover text for the
		/// order's driver type.
		/// </summary>
		string ConvertChangeDriverOrderToPhrase(ChangeDriverOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "STATION")
				{
					PhraseBuilder.Append(this.GetStationName(order.Station, Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(this.TrackByDescription(order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (word == "ACTION")
				{
					PhraseBuilder.Append(Driver.LocalisedHandoverAction(this.Loc, order.DriverType));
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		/// <summary>
		/// Builds the phrase for renumbering a train, with the new ID and the location.
		/// </summary>
		string ConvertRenumberOrderToPhrase(RenumberOrder order, string[] template)
		{
			StringBuilder PhraseBuilder = new StringBuilder();
			bool meaningWordAdded;
			foreach (string word in template)
			{
				meaningWordAdded = false;
				if (word == "NEWID")
				{
					PhraseBuilder.Append(
					order.RenumberID);
					meaningWordAdded = true;
				}
				if (word == "STATION")
				{
					PhraseBuilder.Append(
						 this.GetStationName(
						   order.Station,
						   Loc.Language));
					meaningWordAdded = true;
				}
				if (word == "TRACK")
				{
					if (String.IsNullOrEmpty(order.Track))
					{
						PhraseBuilder.Append(this.unspecified);
					}
					else
					{
						PhraseBuilder.Append(
						 this.TrackByDescription(
							order.Track).FriendlyName);
					}
					meaningWordAdded = true;
				}
				if (!meaningWordAdded)
				{
					PhraseBuilder.Append(" " + word + " ");
				}
			}
			return PhraseFormat(PhraseBuilder);
		}

		#endregion
	}
}
