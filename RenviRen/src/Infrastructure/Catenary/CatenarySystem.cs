/*
 * Builds the catenary switch set from an XML string in a panel resource, links each switch to its
 * catenary groups in the simulation, indexes switches by area name and picks their display bitmaps
 * from a system resource manager. The constructor drives the sequence: a false CATENARYEXPERT
 * setting or any exception while creating connectors sets Valid to false and empties the list, so
 * Count becomes 0. Otherwise IndexConnectors fills the area dictionary. Initialise then either
 * zeroes every group's DistanceFromSubstation or asks CatenaryNetwork to recompute power, and Load
 * restores saved switch state by matching names.
 */
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using System.Drawing;

using Common.Helpers;

namespace RenviRen.Infrastructure.Catenary
{
	public class CatenarySystem
	{
		/// <summary>
		/// Holds every connector, serial ones first and then parallel ones, in the order their XML
		/// elements appear.
		/// </summary>
		private List<CatenaryConnector> connectors;
		private Simulation.Sim simulation;
		/// <summary>
		/// Created lazily by CatenaryConnectorsByArea and keyed by each connector's groupname
		/// attribute.
		/// </summary>
		private Dictionary<string, List<CatenaryConnector>> catenaryConnectorsByArea;
		/// <summary>
		/// Starts true and is only ever cleared by the constructor's checks.
		/// </summary>
		private bool valid = true;
		/// <summary>
		/// -1 marks "not yet set"; the getter replaces it with 120 on first read, and
		/// ConnectorHeight does the same with 127.
		/// </summary>
		private int connectorWidth = -1;
		private int connectorHeight = -1;
		private ResourceManager rmSystem;

		//
		// Properties
		//
		public bool Valid {
			get { return valid; }
			set { valid = value; }
		}

		public int Count {
			get { return connectors.Count; }
		}

		public CatenaryConnector this[int index] {
			get { return connectors[index]; }
		}

		public int ConnectorWidth {
			get {
				if (connectorWidth == -1) {
					connectorWidth = 120;
				}
				return connectorWidth;
			}
		}

		public int ConnectorHeight {
			get {
				if (connectorHeight == -1) {
					connectorHeight = 127;
				}
				return connectorHeight;
			}
		}

		//
		// Constructor
		//
		public CatenarySystem(Simulation.Sim simulation, ResourceManager rmSystem, ResourceManager rmPanel)
		{
			this.simulation = simulation;
			this.rmSystem = rmSystem;
			connectors = new List<CatenaryConnector>();

			//Check if the catenary system is accurate
			if (!(bool)simulation.Settings["CATENARYEXPERT"]) {
				Valid = false;
			}

			//If Valid, create the serial and parallel catenary connectors
			if (Valid) {
				// Any exception here marks the system invalid, for example a missing attribute
				// (its .Value dereferences null) or a group ID with no match (Find returns null
				// and AddConnector then throws).
				try {
					string catenaryConnectorData = rmPanel.GetString("catenaryConnectors");
					CreateConnectors(catenaryConnectorData);
				} catch {
					Valid = false;
				}
			}

			if (Valid) {
				IndexConnectors();
			}

			if (!Valid) {
				// With an invalid system the list is emptied, and the area dictionary stays empty
				// because IndexConnectors did not run.
				connectors.Clear();
			}
		}

		public Dictionary<string, List<CatenaryConnector>> CatenaryConnectorsByArea
		{
			get {
				return catenaryConnectorsByArea ?? (catenaryConnectorsByArea = new Dictionary<string, List<CatenaryConnector>>());
			}
		}

		/// <summary>
		/// Keeps each area's list in connectors order: group names "A", "B", "A" give A mapped to
		/// the first and third connectors and B to the second.
		/// </summary>
		private void IndexConnectors() {
			foreach(CatenaryConnector cc in connectors) {
				if(!CatenaryConnectorsByArea.ContainsKey(cc.GroupName)) {
					CatenaryConnectorsByArea.Add(cc.GroupName, new List<CatenaryConnector>());
				}

				CatenaryConnectorsByArea[cc.GroupName].Add(cc);
			}
		}

		//
		// Destructor
		//
		~CatenarySystem()
		{
			connectors.Clear();
			connectors = null;
			simulation = null;
		}

		//
		// Methods
		//
		private void CreateConnectors(string data)
		{
			//Create the connectors
			XmlDataDocument xmlDoc = new XmlDataDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(data);

			//Create serial catenaryConnectors
			XmlNodeList serialList = xmlDoc.GetElementsByTagName("Serial");
			foreach(XmlNode node in serialList) {
				bool danger = false;
				string name = node.Attributes["name"].Value;
				string description = node.Attributes["description"].Value;
				string feeder = node.Attributes["feeder"].Value;
				string catenaryGroup = node.Attributes["catenaryGroup"].Value;
				string defaul = node.Attributes["default"].Value;
				string groupName = node.Attributes["groupname"].Value;

				//Get the catenary group
				CatenaryGroup cg = simulation.catenaryGroups.Find(delegate(CatenaryGroup group) { return group.ID == catenaryGroup; });

				//Get the default state
				CatenaryConnector.Status defStatus = CatenaryConnector.Status.Open;
				XmlElement el = node as XmlElement;
				// The danger attribute is optional and defaults to false.
				if (el.HasAttribute("danger")) {
					danger = Conversion.StringToBool(el.Attributes["danger"].Value);
				}
				// The comparison ignores case, so "closed" or "Closed" both work, and any other
				// value leaves the switch Open; a closed default also clears danger even when the
				// attribute set it.
				if (defaul.ToUpper() == "CLOSED") {
					defStatus = CatenaryConnector.Status.Closed;
					danger = false;
				}

				//Check for a scenario
				if (simulation.Scenario != null) {
					foreach (Simulation.Scenarios.ScenarioCatenarySwitches csw in simulation.Scenario.CatenarySwitches) {
						if (csw.name == description) {
							defStatus = csw.status;
							danger = csw.danger;
							break;
						}
					}
				}

				//Create the serial catenaryConnector
				CatenarySerial cs = new CatenarySerial(name, description, groupName, feeder, cg, defStatus, danger, this.simulation);
				// A serial switch registers with its single group, while a parallel one registers
				// with both groups further down.
				cg.AddConnector(cs);
				connectors.Add(cs);
			}

			//Create parallel catenaryConnectors
			XmlNodeList parallelList = xmlDoc.GetElementsByTagName("Parallel");
			foreach(XmlNode node in parallelList) {
				bool danger = false;
				string name = node.Attributes["name"].Value;
				string description = node.Attributes["description"].Value;
				string catenaryGroupA = node.Attributes["catenaryGroupA"].Value;
				string catenaryGroupB = node.Attributes["catenaryGroupB"].Value;
				string defaul = node.Attributes["default"].Value;
				string groupName = node.Attributes["groupname"].Value;
				bool substation = false;

				//Get the catenary groups
				CatenaryGroup cgA = simulation.catenaryGroups.Find(delegate(CatenaryGroup group) { return group.ID == catenaryGroupA; });
				CatenaryGroup cgB = simulation.catenaryGroups.Find(delegate(CatenaryGroup group) { return group.ID == catenaryGroupB; });

				//Get the default state
				CatenaryConnector.Status defStatus = CatenaryConnector.Status.Open;
				XmlElement el = node as XmlElement;
				if (el.HasAttribute("danger")) {
					danger = Conversion.StringToBool(el.Attributes["danger"].Value);
				}
				if (el.HasAttribute("substation")) {
					substation = Conversion.StringToBool(el.Attributes["substation"].Value);
				}

				if (defaul.ToUpper() == "CLOSED") {
					defStatus = CatenaryConnector.Status.Closed;
					danger = false;
				}

				//Check for a scenario
				if (simulation.Scenario != null) {
					foreach (Simulation.Scenarios.ScenarioCatenarySwitches csw in simulation.Scenario.CatenarySwitches) {
						if (csw.name == description) {
							defStatus = csw.status;
							danger = csw.danger;
							break;
						}
					}
				}

				//Create the parallel catenaryConnector
				CatenaryParallel cp = new CatenaryParallel(name, description, groupName, cgA, cgB, substation, defStatus, danger, this.simulation);
				cgA.AddConnector(cp);
				cgB.AddConnector(cp);
				connectors.Add(cp);
			}
		}

		//
		// Overloaded methods
		//
		internal void Load(Serialization.SimLoadSave saveObj)
		{
			// Parallel data is applied before serial data, each record going to the first
			// connector with the same Name whatever its type; names with no connector are skipped.
			foreach (Serialization.SimLoadSave.ParallelConnectorData pcd in saveObj.parallelConnectorData) {
				CatenaryConnector cc = connectors.Find(delegate(CatenaryConnector cct) { return cct.Name == pcd.name; });
				if (cc != null) {
					cc.Load(pcd);
				}
			}

			foreach (Serialization.SimLoadSave.SerialConnectorData scd in saveObj.serialConnectorData) {
				CatenaryConnector cc = connectors.Find(delegate(CatenaryConnector cct) { return cct.Name == scd.name; });
				if (cc != null) {
					cc.Load(scd);
				}
			}
		}

		internal void Initialise()
		{
			//No system, so sit back and have fun
			if (!Valid) {
				// Without a valid system every group is treated as being at a substation.
				foreach (CatenaryGroup group in simulation.catenaryGroups) {
					group.DistanceFromSubstation = 0;
				}
			} else {
				//Check the network system to decide which catenaryGroups have supply
				CatenaryNetwork.RecomputePower(simulation);
			}
		}

		public Bitmap GetConnectorBitmap(CatenaryConnector connector)
		{
			Bitmap bmp = null;

			// Serial switches and substation parallel switches can show a tripped state; other
			// parallel switches cannot, and any other connector type gets null.
			if (connector.Type == CatenaryConnector.ConnectorType.Serial) {
				bmp = GetTrippableBitmap(connector);
			} else if (connector.Type == CatenaryConnector.ConnectorType.Parallel) {
				CatenaryParallel cp = connector as CatenaryParallel;
				if (cp.IsSubstation) {
					bmp = GetTrippableBitmap(connector);
				} else {
					bmp = GetNonTrippableBitmap(cp);
				}
			}

			return bmp;
		}

		private Bitmap GetNonTrippableBitmap(CatenaryParallel connector)
		{
			Bitmap bmp = null;

			// Any state other than Open, Tripped included, shows the "on" bitmap here.
			if (connector.State == CatenaryConnector.Status.Open) {
				if (connector.Danger) {
					bmp = (Bitmap)rmSystem.GetObject("catconnector_off_danger_de");
				} else {
					bmp = (Bitmap)rmSystem.GetObject("catconnector_off_de");
				}
			} else {
				bmp = (Bitmap)rmSystem.GetObject("catconnector_on_de");
			}

			return bmp;
		}

		private Bitmap GetTrippableBitmap(CatenaryConnector connector)
		{
			Bitmap bmp = null;

			// A state outside Open, Closed and Tripped leaves the result null.
			if (connector.State == CatenaryConnector.Status.Open) {
				if (connector.Danger) {
					bmp = (Bitmap)rmSystem.GetObject("catconnector_off_danger_de");
				} else {
					bmp = (Bitmap)rmSystem.GetObject("catconnector_off_de");
				}
			} else if (connector.State == CatenaryConnector.Status.Closed) {
				bmp = (Bitmap)rmSystem.GetObject("catconnector_on_de");
			} else if (connector.State == CatenaryConnector.Status.Tripped) {
				bmp = (Bitmap)rmSystem.GetObject("catconnector_tripped_de");
			}

			return bmp;
		}
	}
}
