/*
 * Loads the simulation's static configuration and builds the panel window. Vehicle templates are
 * read row by row from a database reader into a dictionary keyed by vehicle id. The embedded
 * timetable is written to a temporary file and handed to the disk loader. Platform and station
 * data come from an XML string resource: it creates platforms, attaches them to tracks, registers
 * stop markers, and fills abbreviations, localized names, UI indexes and movement-order
 * permissions per station and track. CreatePanel wires mouse handlers to either the halo box or
 * the plain canvas, and ToggleBlooms later swaps them between the two.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Timers;
using System.Windows.Forms;
using System.Resources;
using System.Xml;
using System.Drawing;
using RenviRen.Infrastructure;
using Debug = Common.Debug;

namespace RenviRen.Simulation {
	/// <summary>
	/// Represents the simulated world.
	/// </summary>
	public partial class Sim {
		/// <summary>
		/// Loads all configured vehicle templates.
		/// </summary>
		private void LoadVehicleTemplates(Common.Parsing.DBXFer transfer) {
			// The dictionary is replaced on every call, so templates from an earlier load are
			// dropped rather than merged.
			vehicleTemplates = new Dictionary<int, Vehicles.RollingStock>();

			DbDataReader reader = transfer.Command("SELECT * FROM Vehicles");
			// One template per row; each row ends with Dictionary.Add keyed by VehicleID, so a
			// duplicate id throws ArgumentException and stops the load.
			while (reader.Read()) {
				Vehicles.RollingStock tpl = new Vehicles.RollingStock();
				// The -1 start value never reaches the dictionary, because a row whose VehicleID
				// cannot be read throws before Add.
				int CgID = -1;

				// Vehicle ID
				try {
					// In each required-field block, any exception raised inside the try leaves
					// through the catch as the MissingField exception. This covers GetOrdinal
					// failing on an absent column and a typed getter failing on a value of another
					// type.
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleID"))) {
						CgID = reader.GetInt32(reader.GetOrdinal("VehicleID"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleID' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleID' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Description
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleDescription"))) {
						tpl.Description = reader.GetString(reader.GetOrdinal("VehicleDescription"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleDescription' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleDescription' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Length
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleLength"))) {
						tpl.Length = reader.GetInt32(reader.GetOrdinal("VehicleLength"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleLength' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleLength' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Maximum Speed
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleMaxSpeed"))) {
						tpl.MaximumSpeed = reader.GetInt32(reader.GetOrdinal("VehicleMaxSpeed"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleMaxSpeed' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleMaxSpeed' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Can Carry Passenger
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleCanCarryPassenger"))) {
						tpl.PassengerCar = reader.GetBoolean(reader.GetOrdinal("VehicleCanCarryPassenger"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleCanCarryPassenger' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleCanCarryPassenger' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Weight Unloaded
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleWeightUnloaded"))) {
						tpl.WeightUnloaded = reader.GetInt32(reader.GetOrdinal("VehicleWeightUnloaded"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleWeightUnloaded' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleWeightUnloaded' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Weight Loaded
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleWeightLoaded"))) {
						tpl.WeightLoaded = reader.GetInt32(reader.GetOrdinal("VehicleWeightLoaded"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleWeightLoaded' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleWeightLoaded' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Has Traction
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleHasTraction"))) {
						tpl.HasTraction = reader.GetBoolean(reader.GetOrdinal("VehicleHasTraction"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleHasTraction' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleHasTraction' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle Power
				if (tpl.HasTraction) {
					try {
						if (!reader.IsDBNull(reader.GetOrdinal("VehiclePower"))) {
							tpl.Power = reader.GetInt32(reader.GetOrdinal("VehiclePower"));
						} else {
							throw new TimeTable.TimeTableException("Field 'VehiclePower' cannot have a null value if vehicle has traction.", TimeTable.TimeTableException.Type.MissingData);
						}
					} catch {
						throw new TimeTable.TimeTableException("Field 'VehiclePower' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
					}
				}
				// Vehicle couple type
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleCoupleType"))) {
						int coupler_nr = reader.GetInt32(reader.GetOrdinal("VehicleCoupleType"));
						// Maps the stored integer to a coupler: 0 General, 1 UIC, 2 AutomaticHigh,
						// 3 AutomaticLow, 4 AutomaticDB. Any other value, such as 7 or -1, gives
						// NoCoupler.
						switch (coupler_nr) {
							case 0:
								tpl.Coupler = Vehicles.RollingStock.CouplerType.General;
								break;
							case 1:
								tpl.Coupler = Vehicles.RollingStock.CouplerType.UIC;
								break;
							case 2:
								tpl.Coupler = Vehicles.RollingStock.CouplerType.AutomaticHigh;
								break;
							case 3:
								tpl.Coupler = Vehicles.RollingStock.CouplerType.AutomaticLow;
								break;
							case 4:
								tpl.Coupler = Vehicles.RollingStock.CouplerType.AutomaticDB;
								break;
							default:
								tpl.Coupler = Vehicles.RollingStock.CouplerType.NoCoupler;
								break;
						}
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleCoupleType' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleCoupleType' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Has pantograph?
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleHasPantoGraph"))) {
						tpl.HasPantograph = reader.GetBoolean(reader.GetOrdinal("VehicleHasPantoGraph"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleHasPantoGraph' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleHasPantoGraph' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Is a pilot car by default?
				try {
					// This column is optional. A null value leaves IsPilotCar at whatever the new
					// template holds, and a missing column is caught and sets it to false.
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleIsPilotCar"))) {
						tpl.IsPilotCar = reader.GetBoolean(reader.GetOrdinal("VehicleIsPilotCar"));
					}
				} catch {
					tpl.IsPilotCar = false;
				}
				// Is a steam locomotive?
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleIsSteamLoco"))) {
						tpl.IsSteamLoco = reader.GetBoolean(reader.GetOrdinal("VehicleIsSteamLoco"));
					} else {
						throw new TimeTable.TimeTableException("Field 'VehicleIsSteamLoco' cannot have a null value.", TimeTable.TimeTableException.Type.MissingData);
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'VehicleIsSteamLoco' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}
				// Vehicle has a Shunt Radio: Not valid for all vehicles, so it is not being checked
				try {
					// A null value is accepted and leaves ShuntRadioType unset, but the column
					// itself must exist.
					if (!reader.IsDBNull(reader.GetOrdinal("HasShuntRadio"))) {
						tpl.ShuntRadioType = reader.GetString(reader.GetOrdinal("HasShuntRadio"));
					}
				} catch {
					throw new TimeTable.TimeTableException("Field 'HasShuntRadio' not found in table 'Vehicles'", TimeTable.TimeTableException.Type.MissingField);
				}

				// ALL DONE!
				vehicleTemplates.Add(CgID, tpl);
			}
		}

		/// <summary>
		/// Loads the timetable (database) from the embedded resource.
		/// </summary>
		/// <param name="scenario">The scenario to load the timetable for.</param>
		private void LoadTimeTableFromResource(Scenarios.SituationScenario scenario) {
			// The resource object is cast straight to a byte array. timeTableFileName records the
			// internal name, not the temporary path that is actually loaded.
			byte[] bytes = (byte[])rmPanel.GetObject(RESOURCETIMETABLE);
			timeTableFileName = INTERNAL_TIMETABLE_FILENAME;

			using (var stream = new System.IO.MemoryStream(bytes)) {
				// The bytes go to a temporary file whose path is wrapped by ForDeletion before
				// LoadTimeTableFromDisk reads it. The memory stream is disposed only after that
				// load returns.
				LoadTimeTableFromDisk(ForDeletion(Common.Helpers.TempFile.WriteFile(stream)), scenario);
			}
		}
                
		/// <summary>
		/// Gets the defined station abbreviations of this simulation.
		/// </summary>
		private Dictionary<string, string> StationAbbrs => stationAbbrs ?? (stationAbbrs = new Dictionary<string, string>());

		/// <summary>
		/// Returns if the specified station has a defined abbreviation.
		/// </summary>
		public bool HasStationAbbr(string station) {
			// Null or empty names return false before the lookup, because Dictionary.ContainsKey
			// throws on a null key.
			if (string.IsNullOrEmpty(station))
				return false;
			return StationAbbrs.ContainsKey(station);
		}
		
		/// <summary>
		/// Retrieves abbreviation of a station, or string.Empty if no abbreviation is known.
		/// </summary>
		public string GetStationAbbr(string station) {
			// The lookup uses the default string comparer, so it is case-sensitive: "KS" and "ks"
			// are different stations.
			string result = String.Empty;

			if (!string.IsNullOrEmpty(station) && StationAbbrs.ContainsKey(station))
				result = StationAbbrs[station];

			return result;
		}

		
		/// <summary>
		/// Loads the platform defintions.
		/// </summary>
		private void LoadPlatforms() {
			// The platform list is rebuilt from scratch, while the XML is read from the
			// "platforms" string resource, not from disk.
			platforms = new List<Infrastructure.Platforms.Platform>();
			XmlDataDocument XML_datas = new XmlDataDocument();
			string data = rmPanel.GetString("platforms");
			XML_datas.LoadXml(data); // read XML file platforms.xml from the ressource

			// GetElementsByTagName finds Location elements at any depth of the document, not only
			// top-level ones.
			XmlNodeList xml_locations = XML_datas.GetElementsByTagName("Location"); // data are structured following the Location tag
			
            foreach(XmlNode location in xml_locations){ // loop all different location, such as Düren and Hürth Kalscheuren                
                string locationName = location.Attributes["name"].Value;

                StationLocations.Add(locationName);
				// Every child of a Location is cast to XmlElement below, so a comment or text node
				// here makes the cast throw.
				XmlNodeList xml_platsections = location.ChildNodes; // childs are the different platform section (Platform 3/4, Spoor 5/6, Spoor 7/8, ...)
				foreach (XmlNode platsection in xml_platsections) {
					XmlNodeList xml_tracks = ((XmlElement)platsection).GetElementsByTagName("Track"); // read all tracks
					XmlNodeList xml_tracklocations = ((XmlElement)platsection).GetElementsByTagName("TrackLocation"); // read all tracklocations

					// All Track elements of a section are queued before all TrackLocation
					// elements, whatever their order in the document. That order decides the
					// public-name grouping below.
					List<XmlNode> xml_allTracks = new List<XmlNode>(); // for both tracks and tracklocations
					for (int i = 0; i < xml_tracks.Count; i++) {
						xml_allTracks.Add(xml_tracks[i]);
					}
					for (int i = 0; i < xml_tracklocations.Count; i++) {
						xml_allTracks.Add(xml_tracklocations[i]);
					}

                    XmlNodeList xml_stopMarker = ((XmlElement)platsection).GetElementsByTagName("StopMarker");

					// Consecutive entries with the same "public" value share one Platform, and a
					// change of value starts a new one. For example, public values "1","1","2"
					// give two platforms, the first with two tracks; "1","2","1" gives three
					// platforms.
					string lastPublicName = string.Empty; // define an empty string
					
                    Infrastructure.Platforms.Platform curPlat = null; // define platform curPlat by no existing section
					
                    foreach (XmlNode superTrack in xml_allTracks) {
						// The "public" and "name" attributes are required; a missing one makes
						// Attributes[...] return null and the .Value access throw.
						string publicName = superTrack.Attributes["public"].Value; //read name of section
						
                        Track curTrack = TrackByDescription(superTrack.Attributes["name"].Value); // read name of track
						
                        if (publicName != lastPublicName) { // if passed section is not the same section as before (in case of more than one track per section)
							lastPublicName = publicName; // take the name
							
                            Infrastructure.Platforms.PreferredPlatformStop preferredStop = Infrastructure.Platforms.PreferredPlatformStop.Right; // define preferredStop
							// "R" gives Right and "L" gives Left; any other value, such as "M",
							// gives Middle. The comparison is case-sensitive, so "r" also gives
							// Middle.
							if (superTrack.Attributes["preferredStop"].Value == "R") {
								preferredStop = Infrastructure.Platforms.PreferredPlatformStop.Right;
							} else if (superTrack.Attributes["preferredStop"].Value == "L") {
								preferredStop = Infrastructure.Platforms.PreferredPlatformStop.Left;
							} else {
								preferredStop = Infrastructure.Platforms.PreferredPlatformStop.Middle;
							}
							
                            bool isTimeTableStop = false;
							XmlElement superTrackEl = superTrack as XmlElement;
							if (superTrackEl.HasAttribute("isTimeTableStop")) {
								// Only "true" counts, ignoring surrounding spaces and case; an
								// absent attribute or any other value leaves false.
								isTimeTableStop = superTrackEl.Attributes["isTimeTableStop"].Value.Trim().ToLower() == "true";
							}
							
                            Infrastructure.Platforms.Platform.Orientation orientation = Infrastructure.Platforms.Platform.Orientation.Unknown;
							if (superTrackEl.HasAttribute("orientation")) {
								// The orientation is parsed case-insensitively by enum name; an
								// unknown name throws ArgumentException. Without the attribute it
								// stays Unknown.
								orientation = (Infrastructure.Platforms.Platform.Orientation)Enum.Parse(typeof(Infrastructure.Platforms.Platform.Orientation), superTrackEl.Attributes["orientation"].Value, true);
							}
							
                            // Location name, abbreviation, section name and both signal distances
                            // are taken from the first track of the group.
                            curPlat = new Infrastructure.Platforms.Platform(location.Attributes["name"].Value, location.Attributes["abbr"].Value, platsection.Attributes["name"].Value, lastPublicName, preferredStop, Convert.ToInt32(superTrack.Attributes["distanceFromSignalLeft"].Value), Convert.ToInt32(superTrack.Attributes["distanceFromSignalRight"].Value), orientation, isTimeTableStop);
							
                            platforms.Add(curPlat); // All good, add a new platform to the list
						}
						
                        // Every track of the group overwrites the right-hand distance, so the
                        // platform keeps the last track's value while the left distance stays from
                        // the first. For example, right distances 120 then 80 leave 80.
                        curPlat.DistanceSignalRight = Convert.ToInt32(superTrack.Attributes["distanceFromSignalRight"].Value);
						curTrack.Platform = curPlat; // assign the platform to the track (named by Kiel, Kiel UBF, Kiel 1a/2a section)
						curPlat.ConstituentTracks.Add(curTrack); // add the track in the list for the platform
						
                        // The attachment is logged only when a console exists and verbose output
                        // is on.
                        if (Console != null && console.Verbose) {
							Console.Write("Platform " + curPlat.ToString() + " attached to track " + curTrack.ToString() + ".", Debug.Severity.Debug);
						}
					}
					
                    // Stop markers are handled after every platform of the section. All their
                    // attributes are parsed before the track is checked, so a bad number or
                    // direction is reported ahead of an unknown track.
                    foreach (XmlNode stopMarker in xml_stopMarker) {  // loop all stop markers, stop markers are where a train stop distance calibration takes place
						string requestTrackName = stopMarker.Attributes["track"].Value;
						Track requestTrack = TrackByDescription(requestTrackName);
						string stopMarkerDir = stopMarker.Attributes["dir"].Value;
						Vehicles.Direction dir = Vehicles.Direction.Left;
						int distFromLeft = Convert.ToInt32(stopMarker.Attributes["distFromLeft"].Value);
						
                        string trainLength = stopMarker.Attributes["trainLength"].Value;
						int len;
						// "INF" in any case becomes Int32.MaxValue, so no finite train length
						// exceeds it. Other text goes to Convert.ToInt32, which throws
						// FormatException if it is not numeric.
						if (trainLength.ToUpper() == "INF") {
							len = Int32.MaxValue;
						} else {
							len = Convert.ToInt32(trainLength);
						}
						
                        // The direction must be exactly "L" or "R" (case-sensitive); anything else
                        // aborts the whole load.
                        if (stopMarkerDir == "L") {
							dir = Vehicles.Direction.Left;
						} else if (stopMarkerDir == "R") {
							dir = Vehicles.Direction.Right;
						} else {
							throw new Exception("Unknown StopMarker direction: " + stopMarkerDir);
						}
						
                        if (requestTrack != null) {
							requestTrack.PlatformStopMarkers.Add(requestTrack, dir, len, distFromLeft);
						} else {
							throw new Exception("Unknown StopMarker track: " + requestTrackName);
						}
					}
				}
			}

			#region Stationsvariablen und Fahrwegregelung
			// StationTracks is reset here, but StationAbbrs and AreaUIIndex are not. Running this
			// method a second time therefore hits existing abbreviation keys.
			StationTracks = new Dictionary<string, List<Track>>(); // reset StationTracks by new

            XmlNodeList xml_stationdisplayArea = XML_datas.GetElementsByTagName("Station"); //variable xml_stationdisplayArea containt all StationAreas (name, abbr, allTracks, ...)
			foreach (XmlNode stationarea in xml_stationdisplayArea) {
				string area = stationarea.Attributes["name"].Value;
				// Dictionary.Add throws if two Station elements share a name, which ends the load
				// before the StationTracks.Add below is reached.
				StationAbbrs.Add(area, stationarea.Attributes["abbr"].Value);

				// Will try to find a localization for each, but assume English if missing.
				AddStation(area, stationarea as XmlElement, "en"); // assign name of the StationArea in english
                AddStation(area, stationarea as XmlElement, "nl"); // assign name of the StationArea in dutch
                AddStation(area, stationarea as XmlElement, "de"); // assign name of the StationArea in german

				XmlElement lAreaEl = stationarea as XmlElement;

				bool allTracks = false;
				// allTracks is set only by the exact lowercase value "true".
				if (lAreaEl.HasAttribute("allTracks") && lAreaEl.Attributes["allTracks"].Value == "true") {
					allTracks = true; // in allTracks are all tracks assigned
				}

				if (lAreaEl.HasAttribute("ui")) {
					string ui = lAreaEl.Attributes["ui"].Value;
					// For a repeated area name, the first "ui" value is kept and later ones are
					// ignored.
					if (!AreaUIIndex.ContainsKey(area))
						AreaUIIndex.Add(area, ui);
				}
                
                // A malformed station permission attribute is shown in a message box and loading
                // continues. The station may then keep only the kinds that were set before the
                // failure.
                try {
                    ParseStationMOAttribute(stationarea);
                } catch(Exception ex) {
                    MessageBox.Show($"Error parsing platforms.xml: \r\n\r\n{ex.ToString()}");
                }

				List<Track> addTracks = new List<Track>(); // in addTracks are the tracks for a special Station-Area, e.g. all tracks are assigned for the signal KS (Cologne)
				// This runs after ParseStationMOAttribute, so allTracks overwrites every
				// station-level permission with Allow. It then marks every known track hidden for
				// this area and allows every kind on it.
				if (allTracks == true) {

					// Add all MOs to All Tracks for any given StationArea
					foreach (MovementOrders.MovementOrder.Kind k in Enum.GetValues(typeof(MovementOrders.MovementOrder.Kind))) {
						MovementOrderPermissions.Set(area, k, RenviRen.MovementOrders.Permissions.Value.Allow);
					}
					foreach (Track t in tracks) {
						addTracks.Add(t);
						t.SetHiddenMOTrack(area, true);
						foreach (MovementOrders.MovementOrder.Kind k in Enum.GetValues(typeof(MovementOrders.MovementOrder.Kind))) {
							MovementOrderPermissions.Set(area, t, k, RenviRen.MovementOrders.Permissions.Value.Allow);
						}
					}
				}

                // Each child of a Station needs a "name" attribute. Names that TrackByDescription
                // cannot resolve are skipped silently, and resolved tracks are appended to
                // addTracks.
                foreach (XmlNode track in stationarea.ChildNodes) { // look for MO settings on each track of the station
                    Track tr = TrackByDescription(track.Attributes["name"].Value);
					if (tr != null) {
						addTracks.Add(tr);
						try {
                            // Per-track attributes are applied after the allTracks pass, so an
                            // explicit deny on a track here replaces the Allow set above.
                            ParseTrackMOAttribute(stationarea.Attributes["name"].Value, track, tr);
						} catch(Exception ex) {
							MessageBox.Show($"Error parsing platforms.xml: \r\n\r\n{ex.ToString()}");
						}


						bool isHidden = false;
						XmlElement trackEl = track as XmlElement;
						// "hidden" must be exactly "true" or "false". Any other value throws
						// outside the try above, so it aborts the load instead of showing a
						// message box.
						if (trackEl.HasAttribute("hidden")) {
							string attr = track.Attributes["hidden"].Value;
							if (attr == "true") {
								isHidden = true;
							} else if (attr != "false") {
								throw new Exception("Unknown Station track attribute hidden=\"" + attr + "\"");
							}
						}

						if (isHidden) {
							tr.SetHiddenMOTrack(area, true);
						}
					}
				}
				// The area's track list is stored under the station name. With allTracks, it holds
				// every track plus the listed ones again.
				StationTracks.Add(stationarea.Attributes["name"].Value, addTracks); // finaly add the station track group to the general station list, containt all tracks which are included by the specific signal area
			}
			#endregion
		}

		/// <summary>
		/// Created on first access and kept afterwards; LoadPlatforms only adds to it.
		/// </summary>
		public Dictionary<string, string> AreaUIIndex => areaUIIndex ?? (areaUIIndex = new Dictionary<string, string>());

		// Helper function, if localization attributes are missing
		private void AddStation(string stationKey, XmlElement element, string language) {
			// For example, a Station named "Kiel" without an "nl" attribute gets "Kiel" as its
			// Dutch name.
			if (element.HasAttribute(language)) {
				AddStationName(stationKey, language, element.Attributes[language].Value);
			} else {
				AddStationName(stationKey, language, stationKey);
			}
		}

		/// <summary>
		/// For each movement-order kind, the attribute name is the enum name in lowercase invariant
		/// form. Only kinds whose attribute is present are set, so kinds without one keep whatever
		/// the station-level or allTracks settings gave them.
		/// </summary>
		private void ParseTrackMOAttribute(string stationName, XmlNode trackLocation, Track track) {
            MovementOrderPermissions.Set(stationName, track);

            XmlElement trackEl = trackLocation as XmlElement;
			foreach (MovementOrders.MovementOrder.Kind k in Enum.GetValues(typeof(MovementOrders.MovementOrder.Kind))) {
				string attr = k.ToString().ToLowerInvariant();
				if (trackEl.HasAttribute(attr)) {
					MovementOrderPermissions.Set(stationName, track, k, ParsePermissionAttr(trackEl, attr));
				}
			}
		}
        
		/// <summary>
		/// Without "all", every kind is set and missing per-kind attributes count as Allow. With
		/// "all", its single value applies to every kind and per-kind attributes are ignored.
		/// </summary>
		private void ParseStationMOAttribute(XmlNode stationNode) {
			string stationName = stationNode.Attributes["name"].Value;

            XmlElement stationEl = stationNode as XmlElement;
			if (!stationEl.HasAttribute("all")) {
				foreach (MovementOrders.MovementOrder.Kind k in Enum.GetValues(typeof(MovementOrders.MovementOrder.Kind))) {
					string attr = k.ToString().ToLowerInvariant();
					MovementOrderPermissions.Set(stationName, k, ParsePermissionAttr(stationEl, attr));
				}
			} else {
				MovementOrders.Permissions.Value val = ParsePermissionAllAttr(stationEl);
				foreach (MovementOrders.MovementOrder.Kind k in Enum.GetValues(typeof(MovementOrders.MovementOrder.Kind))) {
					MovementOrderPermissions.Set(stationName, k, val);
				}
			}
		}

		/// <summary>
		/// Parses the attribute "all" on the specified node for being "allow" or "deny".
		/// </summary>
		private static MovementOrders.Permissions.Value ParsePermissionAllAttr(XmlElement node) {
			// Unlike ParsePermissionAttr, this match is case-sensitive: "Allow" or "DENY" throws.
			string attr = node.Attributes["all"].Value;
			if (attr == "allow") {
				return RenviRen.MovementOrders.Permissions.Value.Allow;
			} else if (attr == "deny") {
				return RenviRen.MovementOrders.Permissions.Value.Deny;
			} else
				throw new Exception("Unknown attribute value '" + attr + "' while parsing attributes.");
		}
		
        /// <summary>
        /// Parses the attribute specified on the node for being "allow" or "deny".
        /// </summary>
        /// <returns>If the attribute is present: Returns the value of the attribute. Otherwise, Allow.</returns>
        private MovementOrders.Permissions.Value ParsePermissionAttr(XmlElement node, string attrName) {
			if (node.HasAttribute(attrName)) {
				// The comparison ignores case using invariant culture, so "Allow", "allow" and
				// "ALLOW" all match.
				if (string.Compare(node.Attributes[attrName].Value, "allow", StringComparison.InvariantCultureIgnoreCase) == 0) {
					return RenviRen.MovementOrders.Permissions.Value.Allow;
				} else if (string.Compare(node.Attributes[attrName].Value, "deny", StringComparison.InvariantCultureIgnoreCase) == 0) {
					return RenviRen.MovementOrders.Permissions.Value.Deny;
				} else
					throw new Exception("Unknown attribute value '" + node.Attributes[attrName].Value + "' while parsing attribute '" + attrName + "'.");
			} else
				return RenviRen.MovementOrders.Permissions.Value.Allow;
		}
		
		/// <summary>
		/// The panel form is created hidden. Its image and a cloned halo image come from the
		/// "background" resource. panelBackground is fetched separately from the same resource, so
		/// it is a separate object from panel.Image.
		/// </summary>
		private void CreatePanel(Form Parent) {
			panel = new UI.PanelForm(Parent, console);
			panel.onScrollChange += panel_onScrollChange;
			panel.Hide();
			panel.Image = (Image)rmPanel.GetObject("background");
			panel.HaloImage = (Image)panel.Image.Clone();

			panelBackground = (Bitmap)rmPanel.GetObject("background");
			// The width is the primary screen's width minus 10 pixels; the height is fixed at 600.
			panel.Size = new Size(Screen.PrimaryScreen.Bounds.Width - 10, 600);

			// The magnify centre starts at the image's middle, for example (1500, 400) for a 3000
			// by 800 image. It is copied to defaultMagnifyCenter so it can be restored later.
			MagnifyCenter = new Point(panel.Image.Width / 2, panel.Image.Height / 2);
			defaultMagnifyCenter = MagnifyCenter;


			// The same four mouse handlers go to whichever control is shown: the halo box when
			// blooms are on, the plain canvas otherwise.
			if (BloomsEnabled) {
				panel.haloBox.MouseDown += canvas_MouseDown;
				panel.haloBox.MouseMove += canvas_MouseMove;
				panel.haloBox.MouseUp += canvas_MouseUp;
				panel.haloBox.MouseLeave += canvas_MouseLeave;
				panel.haloBox.Visible = true;
				panel.canvas.Visible = false;

				Blooms.SetTextBoxTarget((Bitmap)panel.HaloImage, (Bitmap)panel.Image);
			} else {
				panel.canvas.MouseDown += canvas_MouseDown;
				panel.canvas.MouseMove += canvas_MouseMove;
				panel.canvas.MouseUp += canvas_MouseUp;
				panel.canvas.MouseLeave += canvas_MouseLeave;
				panel.canvas.Visible = true;
				panel.haloBox.Visible = false;
			}
			panel.Text = Loc.Get(44, "Panel");
		}

		public void ToggleBlooms() {
			// Handlers are swapped only when the panel exists and the BLOOMEXPERT setting is true.
			// BloomsEnabled flips regardless, so calling this before CreatePanel decides which
			// control CreatePanel wires up.
			if (panel != null && (bool)Settings["BLOOMEXPERT"]) {
				// Handlers are removed from one control before being added to the other, so each
				// mouse event is subscribed once. The newly shown control is moved back to the
				// origin.
				if (BloomsEnabled) {
					panel.haloBox.MouseDown -= canvas_MouseDown;
					panel.haloBox.MouseMove -= canvas_MouseMove;
					panel.haloBox.MouseUp -= canvas_MouseUp;
					panel.haloBox.MouseLeave -= canvas_MouseLeave;
					panel.canvas.MouseDown += canvas_MouseDown;
					panel.canvas.MouseMove += canvas_MouseMove;
					panel.canvas.MouseUp += canvas_MouseUp;
					panel.canvas.MouseLeave += canvas_MouseLeave;
					panel.canvas.Location = new Point(0, 0);
					panel.canvas.Visible = true;
					panel.haloBox.Visible = false;
				} else {
					panel.canvas.MouseDown -= canvas_MouseDown;
					panel.canvas.MouseMove -= canvas_MouseMove;
					panel.canvas.MouseUp -= canvas_MouseUp;
					panel.canvas.MouseLeave -= canvas_MouseLeave;
					panel.haloBox.MouseDown += canvas_MouseDown;
					panel.haloBox.MouseMove += canvas_MouseMove;
					panel.haloBox.MouseUp += canvas_MouseUp;
					panel.haloBox.MouseLeave += canvas_MouseLeave;
					panel.haloBox.Location = new Point(0, 0);
					panel.haloBox.Visible = true;
					panel.canvas.Visible = false;
				}
			}
			BloomsEnabled = !BloomsEnabled;
		}

		/// <summary>
		/// Only the flag flips; nothing else is done here.
		/// </summary>
		private void ToggleRouteAid() {
			RouteAidEnabled = !RouteAidEnabled;
		}

        /// <summary>
        /// The point passed is the centre of the visible panel area, as computed in
        /// panel_onScrollChange.
        /// </summary>
        public delegate void PanelViewLocationChange(Point p);
		// This event is raised, once the user moves the panel using a mouse drag
		public event PanelViewLocationChange onPanelViewLocationChange {
			// The event accessors forward subscriptions to the jf delegate field, which
			// panel_onScrollChange invokes.
			add { jf += value; }
			remove { jf -= value; }
		}

		private void panel_onScrollChange(int index) {
			// The event is raised only when there are subscribers. For scroll index 300 and a
			// client area of 800 by 600, the point sent is (700, 300). PanSounds runs either way.
			if (jf != null) {
				Rectangle displayBounds = new Rectangle(index, 0, panel.ClientSize.Width, panel.ClientSize.Height);
				jf(new Point(displayBounds.Width / 2 + displayBounds.Left,
					displayBounds.Height / 2 + displayBounds.Top));
			}
			PanSounds();
		}
	}
}
