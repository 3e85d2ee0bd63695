/*
 * Reads stabled trains, spare-train stacks, vehicle consists and consist and freight templates
 * from database tables into the Sim's shared dictionaries, throwing TimeTableException when a
 * required field is absent or bad. LoadTemplateVehicles fills consistTemplates, and
 * LoadStabledTrains and LoadStackHelpers both look template IDs up in it, so it has to run before
 * them. LoadVehicles and LoadTemplateVehicles build RollingStock from vehicleTemplates, so that
 * must be filled first. Each accepted stabled train is handed to schedule.PlaceExistingTrain and
 * recorded per track in consistList.NotePadData.
 */
using System;
using System.Collections.Generic;
using RenviRen.Simulation.Scenarios;
using RenviRen.Vehicles;
using RenviRen.TimeTable;
using System.Windows.Forms;

using Common.Helpers;
using System.Text;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders;
using System.Data.Common;
using Common.Parsing;
using RenviRen.Properties;

namespace RenviRen.Simulation {
	public partial class Sim {

		/// <summary>
		/// Validates each StabledTrains row and places the train only when its active period, its
		/// linked train's weekday and its daily time window all cover the simulation start. Rows
		/// that fail those checks are skipped silently, while rows naming an unknown physics,
		/// template or track abort the whole load.
		/// </summary>
		private void LoadStabledTrains(DBXFer transfer) {
			// Sorting by track and position means entries appended to each track's NotePadData
			// list come out in track-position order.
			DbDataReader reader = transfer.Command("SELECT * FROM StabledTrains ORDER BY TrackID ASC, TrackPosition ASC");
			while (reader.Read()) {
				ScenarioExistingConsist stable = new ScenarioExistingConsist();
				DateTime StartTime = DateTime.MinValue;
				DateTime EndTime = DateTime.MinValue;
				bool isStaffed = false;
				int beginDepartingAtStep = 0;
				bool isActive = true;
				// Minus one stands for no linked timetabled train; it stays so when the column is
				// null.
				int LinkToTrainID = -1;

				// The bare catch also catches the null-value exception thrown inside the try, so a
				// null TrainID surfaces with the 'not found' MissingField message. Every field
				// block below behaves the same way.
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("TrainID")))
						stable.ID = reader.GetString(reader.GetOrdinal("TrainID"));
					else
						throw new TimeTableException("Field 'TrainID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'TrainID' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}
				// LinkToTrainID is optional: a null value leaves it at -1 rather than throwing.
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("LinkToTrainID")))
						LinkToTrainID = reader.GetInt32(reader.GetOrdinal("LinkToTrainID"));
				}
				catch {
					throw new TimeTableException("Field 'TrainID' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("PhysicsID")))
						stable.physics = reader.GetInt32(reader.GetOrdinal("PhysicsID"));
					else
						throw new TimeTableException("Field 'PhysicsID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'PhysicsID' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}

				try {
					if (!reader.IsDBNull(reader.GetOrdinal("ConsistTemplateID")))
						stable.consistTemplate = reader.GetInt32(reader.GetOrdinal("ConsistTemplateID"));
					else
						throw new TimeTableException("Field 'ConsistTemplateID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'ConsistTemplateID' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("Direction")))
						stable.direction = (Vehicles.Direction)reader.GetInt32(reader.GetOrdinal("Direction"));
					else
						throw new TimeTableException("Field 'Direction' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'Direction' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}
				// Only one track is stored, and the code below always reads it back as tracks[0].
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("TrackID"))) {
						stable.tracks = new List<String>();
						stable.tracks.Add(reader.GetString(reader.GetOrdinal("TrackID")));
					}
					else
						throw new TimeTableException("Field 'TrackID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'TrackID' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("TrackPosition")))
						stable.distance = reader.GetDouble(reader.GetOrdinal("TrackPosition"));
					else
						throw new TimeTableException("Field 'TrackPosition' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'TrackPosition' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("IsStaffed")))
						isStaffed = reader.GetBoolean(reader.GetOrdinal("IsStaffed"));
					else
						throw new TimeTableException("Field 'IsStaffed' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'IsStaffed' not found in table 'Vehicles'",
						 TimeTableException.Type.MissingField);
				}
				// StartAtMovementOrder is optional; null keeps 0, so no movement orders are
				// skipped later.
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("StartAtMovementOrder")))
						beginDepartingAtStep = reader.GetInt32(reader.GetOrdinal("StartAtMovementOrder"));
				}
				catch (Exception ex) {
					throw new TimeTableException("Field 'StartAtMovementOrder' not found in table 'StabledTrains'" + ex.ToString(),
						 TimeTableException.Type.MissingField);
				}

				// Only the time of day of StartTime and EndTime is kept; the date part is replaced
				// at the rebasing step below.
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("StartTime")))
						StartTime = reader.GetDateTime(reader.GetOrdinal("StartTime"));
					else
						throw new TimeTableException("Field 'StartTime' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'StartTime' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("EndTime")))
						EndTime = reader.GetDateTime(reader.GetOrdinal("EndTime"));
					else
						throw new TimeTableException("Field 'EndTime' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'EndTime' not found in table 'StabledTrains'",
						 TimeTableException.Type.MissingField);
				}

				#region "Determine if within active period"
				// A null PeriodStart or PeriodEnd leaves that side open, using MinValue or
				// MaxValue. Only IndexOutOfRangeException, which GetOrdinal raises for a missing
				// column, is translated here.
				try {
					DateTime PeriodStart = DateTime.MinValue;
					DateTime PeriodEnd = DateTime.MaxValue;

					if (!reader.IsDBNull(reader.GetOrdinal("PeriodStart"))) {
						PeriodStart = reader.GetDateTime(reader.GetOrdinal("PeriodStart"));
					}

					if (!reader.IsDBNull(reader.GetOrdinal("PeriodEnd"))) {
						PeriodEnd = reader.GetDateTime(reader.GetOrdinal("PeriodEnd"));
					}

					// One day is added so a simulation starting at any time on the PeriodEnd date
					// still counts as active: a PeriodEnd of day D at 00:00 with a start of day D
					// at 14:00 gives a limit of day D+1 at 00:00, so the train is active. The
					// MaxValue guard is needed because AddDays on MaxValue throws
					// ArgumentOutOfRangeException.
					var PeriodEndHack = PeriodEnd;
					if (PeriodEnd < DateTime.MaxValue) {
						PeriodEndHack = PeriodEndHack.AddDays(1);
					}

					// Both bounds are inclusive: a start exactly equal to PeriodStart or the
					// adjusted end stays active.
					if(timer.StartTime < PeriodStart || timer.StartTime > PeriodEndHack) {
						isActive = false;
					}
				}
				catch(IndexOutOfRangeException) {
					throw new TimeTableException("Field 'PeriodStart' or 'PeriodEnd' not found in table 'MovementOrders'", TimeTableException.Type.MissingField);
				}
				#endregion

				// All reference checks run before anything is thrown, so one exception lists every
				// bad ID found in the row.
				bool incorrectData = false;
				string faults = "";

				if (!consistList.HasPhysics(stable.physics)) {
					incorrectData = true;
					faults = faults + "Physics ID '" + stable.physics + "' not found!\r\n";
				}
				if (!consistTemplates.ContainsKey(stable.consistTemplate)) {
					incorrectData = true;
					faults = faults + "ConsistTemplate ID '" + stable.consistTemplate + "' not found!\r\n";
				}
				if (TrackByDescription(stable.tracks[0]) == null) {
					incorrectData = true;
					faults = faults + "Track ID '" + stable.tracks[0] + "' not found!\r\n";
				}

				// Both times are moved onto the simulation start date. For example, a start of
				// 14:30 with StartTime 06:00 and EndTime 22:00 gives a window from 06:00 to 22:00
				// on that same date.
				StartTime = timer.StartTime.Date + StartTime.TimeOfDay;
				EndTime = timer.StartTime.Date + EndTime.TimeOfDay;
				stable.Unstaffed = !isStaffed;
				stable.type = "--";

				// Stays true when no linked item is found, so unlinked trains are never filtered
				// by weekday.
				bool DateOfWeek_Applies = true;
				// The looked-up item is reused further down for the order list and the platform
				// and destination data.
				TimeTableItem item = schedule.FindItem(LinkToTrainID);
				if (LinkToTrainID >= 0 && (item != null)) {
					stable.SteeringID = item.Steering_ID;
					//If the timetabled train is delayed more than the maximum link delay and the
					//the stabled train was assigned a name starting with
					//the DELAYED_LINKED_RENAME_TEXT, change the assigned name of the stabled train
					//to the endpoint consist (i.e. locomotive) name.
					if (item.MinutesDelayed > STABLED_TRAIN_LINK_MAX_DELAY &&
						 (stable.ID.StartsWith(DELAYED_LINKED_RENAME_TEXT, true, System.Globalization.CultureInfo.InvariantCulture))) {
						// The new ID is built from the first vehicle's description plus the count
						// of the others, for example a three-car consist becomes "<description>
						// +2".
						var stock = schedule.GetVehicles(stable);
						if (stock.CarCount == 1)
							stable.ID = stock[0].Description;
						else
							stable.ID = stock[0].Description + " +" + (stock.CarCount - 1);
					}
					// The weekday is taken from timer.Now. When the window wraps past midnight the
					// following day is used instead.
					Common.Helpers.DateHelper.Day train_enters_service_on = Common.Helpers.DateHelper.GetDayOfWeek
				(timer.Now);
					//We can't assume that the timetabled train arrives at the last station on the same day it entered service since some timetabled trains are a day long.
					if (EndTime < StartTime) {
						train_enters_service_on = Common.Helpers.DateHelper.GetDayOfWeek(timer.Now.AddDays(1));
					}

					// A false weekday flag on the linked item only suppresses placement; it never
					// raises an error.
					switch (train_enters_service_on) {
						case DateHelper.Day.Monday:
							if (!item.Monday) {
								DateOfWeek_Applies = false;
							}
							break;
						case DateHelper.Day.Tuesday:
							if (!item.Tuesday) {
								DateOfWeek_Applies = false;
							}
							break;
						case DateHelper.Day.Wednesday:
							if (!item.Wednesday) {
								DateOfWeek_Applies = false;
							}
							break;
						case DateHelper.Day.Thursday:
							if (!item.Thursday) {
								DateOfWeek_Applies = false;
							}
							break;
						case DateHelper.Day.Friday:
							if (!item.Friday) {
								DateOfWeek_Applies = false;
							}
							break;
						case DateHelper.Day.Saturday:
							if (!item.Saturday) {
								DateOfWeek_Applies = false;
							}
							break;
						case DateHelper.Day.Sunday:
							if (!item.Sunday) {
								DateOfWeek_Applies = false;
							}
							break;
					}
				}

				// incorrectData takes priority: a row with a bad reference always reaches the
				// throw below, even when it is inactive or on the wrong weekday.
				if (!incorrectData && isActive && DateOfWeek_Applies) {
					// When EndTime is before StartTime the window spans midnight, so the train is
					// present before EndTime or after StartTime. Otherwise it must be strictly
					// between them. Example: StartTime 22:00, EndTime 06:00 and a start of 23:00
					// gives 23:00 > 22:00, so the train is placed. Times exactly on a bound are
					// excluded in both branches.
					if ((EndTime < StartTime) ? (timer.StartTime < EndTime || timer.StartTime > StartTime) : (timer.StartTime < EndTime && timer.StartTime > StartTime)) {
						Track t = TrackByDescription(stable.tracks[0]);
						// The floor is taken before any direction conversion, so NotePadData
						// records the position as stored in the table.
						int distance = (int)Math.Floor(stable.distance);

						// For a Right-facing train the stored position is re-measured from the far
						// end and reduced by the consist length. Example: track 1000, position 100
						// and consist 200 give 1000 - 100 - 200 = 700.
						if (stable.direction == Vehicles.Direction.Right) {
							int consistLength = consistTemplates[stable.consistTemplate].Length;
							int trackLength = t.Length;
							stable.distance = trackLength - stable.distance - consistLength;
						}

						// Orders from the linked timetable item win. SoftOrders is consulted only
						// without an item and is keyed by stable.ID, which may already have been
						// renamed above.
						LinkedList<MovementOrder> orders = null;

						if (item != null) {
							orders = item.Orders;
						}
						else if (SoftOrders.ContainsKey(stable.ID)) {
							orders = SoftOrders[stable.ID];
						}

						if (orders != null) {
							// The orders are copied into a MovementOrderList, and then the first
							// beginDepartingAtStep entries are dropped. With 5 orders and a step
							// of 2, the train starts at the third order. A step larger than the
							// count leaves the list empty.
							stable.orders = new MovementOrderList(orders);

							//Begin departing at the beginDepartingAtStep with that step being step 0.
							while (stable.orders.Count > 0 && beginDepartingAtStep > 0) {
								stable.orders.RemoveFirst();
								--beginDepartingAtStep;
							}
						}
						else {
							// Without any orders the train still gets an empty list rather than
							// null.
							stable.orders = new MovementOrderList();
						}

						// The platform, entry/exit, destination and dependency data are copied
						// only from a linked item; unlinked trains keep their defaults.
						if (item != null) {
							stable.rawUnvisitedPlatformData = item.RawPlatformDataString;
							stable.StartNX = item.Start_NX;
							stable.EndNX = item.End_NX;
							stable.destination = item.Destination;
							stable.Unit = item.DependsOnTrain;
						}

						// PlaceExistingTrain receives other_train by reference, but its value is
						// not read afterwards in this method.
						Consist other_train = null;
						schedule.PlaceExistingTrain(stable, ref other_train);

						//Place stable train onto train list by track
						if (!consistList.NotePadData.ContainsKey(t)) {
							consistList.NotePadData.Add(t, new List<ConsistList.StabledInfo>());
						}

						// The record stores the floored stored position and the ID after any
						// rename.
						consistList.NotePadData[t].Add(new ConsistList.StabledInfo(t, distance, stable.ID));
					}
				}
				else if (incorrectData) {
					// The collected fault lines are appended to the message, each ending in CRLF.
					throw new TimeTableException("Error loading StabledTrains data.  Details:" + faults, TimeTableException.Type.IncorrectData);
				}
			}
		}

		/// <summary>
		/// Rebuilds stackHelpers from scratch, grouping SpareTrains rows into lists keyed by
		/// StackID. The ConsistTemplateID check needs consistTemplates to be loaded already.
		/// </summary>
		private void LoadStackHelpers(DBXFer transfer) {
			stackHelpers = new Dictionary<string, List<StackHelper>>();

			DbDataReader reader = transfer.Command("SELECT * FROM SpareTrains");
			while (reader.Read()) {
				String type = "";
				int roster = -1;
				String spareTrainDescription = "";
				int chanceOfAvailability = -1;
				int PhysicsTemplateID = -1;

				try {
					if (!reader.IsDBNull(reader.GetOrdinal("StackID")))
						type = reader.GetString(reader.GetOrdinal("StackID"));
					else
						throw new TimeTableException("Field 'StackID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'StackID' not found in table 'SpareTrains'",
						TimeTableException.Type.MissingField);
				}

				try {
					if (!reader.IsDBNull(reader.GetOrdinal("PhysicsTemplateID")))
						PhysicsTemplateID = reader.GetInt32(reader.GetOrdinal("PhysicsTemplateID"));
					else
						throw new TimeTableException("Field 'PhysicsTemplateID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'PhysicsTemplateID' not found in table 'SpareTrains'",
						TimeTableException.Type.MissingField);
				}

				try {
					if (!reader.IsDBNull(reader.GetOrdinal("ConsistTemplateID"))) {
						roster = reader.GetInt32(reader.GetOrdinal("ConsistTemplateID"));
						// This IncorrectData exception is thrown inside the try, so the bare catch
						// replaces it with the MissingField 'not found' message.
						if (!consistTemplates.ContainsKey(roster))
							throw new TimeTableException("Field 'ConsistTemplateID' has an unknown consist template value.", TimeTableException.Type.IncorrectData);
					} else
						throw new TimeTableException("Field 'ConsistTemplate' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'ConsistTemplate' not found in table 'SpareTrains'",
						TimeTableException.Type.MissingField);
				}

				try {
					if (!reader.IsDBNull(reader.GetOrdinal("SpareTrainDescription")))
						spareTrainDescription = reader.GetString(reader.GetOrdinal("SpareTrainDescription"));
					else
						throw new TimeTableException("Field 'SpareTrainDescription' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'SpareTrainDescription' not found in table 'SpareTrains'",
						TimeTableException.Type.MissingField);
				}

				try {
					if (!reader.IsDBNull(reader.GetOrdinal("ChanceOfAvailability"))) {
						chanceOfAvailability = reader.GetInt32(reader.GetOrdinal("ChanceOfAvailability"));
						// Both limits are inclusive: 0 and POORVISIBILITYMAXAT100 themselves are
						// accepted.
						if (chanceOfAvailability < 0 || chanceOfAvailability > POORVISIBILITYMAXAT100) {
							throw new TimeTableException("Field 'ChanceOfAvailability' value must be between 0 and 100, inclusive.",
								TimeTableException.Type.IncorrectData);
						}
					} else
						throw new TimeTableException("Field 'ChanceOfAvailability' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'ChanceOfAvailability' not found in table 'SpareTrains'",
						TimeTableException.Type.MissingField);
				}


				StackHelper help = new StackHelper();
				help.ChanceOfAvailability = chanceOfAvailability;
				help.ConsistTemplate = roster;
				help.PhysicsTemplateID = PhysicsTemplateID;
				help.SpareTrainDescription = spareTrainDescription;

				// Rows sharing a StackID accumulate in one list in the order the reader returns
				// them.
				if (!stackHelpers.ContainsKey(type))
					stackHelpers.Add(type, new List<StackHelper>());

				stackHelpers[type].Add(help);
			}
		}


		/// <summary>
		/// Works in two passes: it first reads every Consists row into a list, then groups rows by
		/// TimeTableID into RollingStockList objects. Each vehicle is a new RollingStock built from
		/// vehicleTemplates, with its Loaded flag copied from the row. Vehicle order within a group
		/// follows reader order, since the query has no ORDER BY.
		/// </summary>
		private void LoadVehicles(DBXFer transfer) {
			rollingStockLists = new Dictionary<int, RollingStockList>();

			DbDataReader reader = transfer.Command("SELECT * FROM Consists");
			List<RollingStockListStruct> loader = new List<RollingStockListStruct>();
			while (reader.Read()) {
				RollingStockListStruct current = new RollingStockListStruct();
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("TimeTableID")))
						current.ID = reader.GetInt32(reader.GetOrdinal("TimeTableID"));
					else
						throw new TimeTableException("Field 'TimeTableID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'TimeTableID' not found in table 'Consists'",
						TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleID")))
						current.VehicleID = reader.GetInt32(reader.GetOrdinal("VehicleID"));
					else
						throw new TimeTableException("Field 'VehicleID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'VehicleID' not found in table 'Consists'", TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("Loaded")))
						current.Loaded = reader.GetBoolean(reader.GetOrdinal("Loaded"));
					else
						throw new TimeTableException("Field 'Loaded' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'Loaded' not found in table 'Consists'",
						TimeTableException.Type.MissingField);
				}
				loader.Add(current);
			}

			for (int i = 0; i < loader.Count; i++) {
				RollingStockListStruct current = loader[i];
				// The ContainsKey test builds each ID's list only once, at its first occurrence;
				// later rows with that ID are skipped by the outer loop because the inner scan
				// already collected them.
				if (!rollingStockLists.ContainsKey(current.ID)) {
					RollingStockList newList = new RollingStockList();
					for (int n = 0; n < loader.Count; n++) {
						if (loader[n].ID == current.ID) {
							RollingStock veh = new RollingStock(vehicleTemplates[loader[n].VehicleID]);
							veh.Loaded = loader[n].Loaded;
							newList.Add(veh);
						}
					}
					rollingStockLists.Add(current.ID, newList);
				}
			}
		}

		/// <summary>
		/// Loads both the ConsistTemplates data table in addition to the FreightTemplates table.
		/// </summary>
		private void LoadTemplateVehicles(DBXFer transfer) {
			// The dictionary is replaced on each call, so templates from an earlier load do not
			// remain.
			consistTemplates = new Dictionary<int, RollingStockList>();

			DbDataReader reader = transfer.Command("SELECT * FROM ConsistTemplates");
			List<RollingStockListStruct> loader = new List<RollingStockListStruct>();
			RollingStockListStruct current;
			while (reader.Read()) {
				current = new RollingStockListStruct();
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("TemplateID")))
						current.ID = reader.GetInt32(reader.GetOrdinal("TemplateID"));
					else
						throw new TimeTableException("Field 'TemplateID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'TimeTableID' not found in table 'Consists'",
						TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("VehicleID")))
						current.VehicleID = reader.GetInt32(reader.GetOrdinal("VehicleID"));
					else
						throw new TimeTableException("Field 'VehicleID' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'VehicleID' not found in table 'Consists'", TimeTableException.Type.MissingField);
				}
				try {
					if (!reader.IsDBNull(reader.GetOrdinal("Loaded")))
						current.Loaded = reader.GetBoolean(reader.GetOrdinal("Loaded"));
					else
						throw new TimeTableException("Field 'Loaded' cannot have a null value.", TimeTableException.Type.MissingData);
				}
				catch {
					throw new TimeTableException("Field 'Loaded' not found in table 'Consists'",
						TimeTableException.Type.MissingField);
				}
				loader.Add(current);
			}

			//Try to see if the loaded level rates are there.
			List<RollingStockFreightStruct> freightLoadedLevelLoader = new List<RollingStockFreightStruct>();
			// The empty catch stops reading FreightTemplates on any failure, including a missing
			// table or a bad field, and keeps the rows collected so far. The ConsistTemplates
			// built below are unaffected.
			try {
				reader = transfer.Command("SELECT * FROM FreightTemplates");
				while (reader.Read()) {
					RollingStockFreightStruct freightCurrent = new RollingStockFreightStruct();
					try {
						if (!reader.IsDBNull(reader.GetOrdinal("TemplateID"))) {
							//10000 is added to distinguish it from the ConsistTemplate ids
							freightCurrent.ID = reader.GetInt32(reader.GetOrdinal("TemplateID"));
							// Example: a TemplateID of 7 becomes key 10007. Consist templates are
							// added first, so a ConsistTemplates row already using such a key
							// prevents the freight group from being added.
							freightCurrent.ID = freightCurrent.ID + 10000;
						} else
							throw new TimeTableException("Field 'TemplateID' cannot have a null value.", TimeTableException.Type.MissingData);
					}
					catch {
						throw new TimeTableException("Field 'TemplateID' not found in table 'Consists'",
							TimeTableException.Type.MissingField);
					}

					try {
						if (!reader.IsDBNull(reader.GetOrdinal("Min")))
							freightCurrent.MinLoaded = reader.GetInt32(reader.GetOrdinal("Min"));
						else
							throw new TimeTableException("Field 'Min' cannot have a null value. Table: FreightTemplates", TimeTableException.Type.MissingData);
					}
					catch {
						throw new TimeTableException("Field 'Min' not found in table 'FreightTemplates'",
							TimeTableException.Type.MissingField);
					}

					try {
						if (!reader.IsDBNull(reader.GetOrdinal("Max")))
							freightCurrent.MaxLoaded = reader.GetInt32(reader.GetOrdinal("Max"));
						else
							throw new TimeTableException("Field 'Max' cannot have a null value. Table: FreightTemplates", TimeTableException.Type.MissingData);
					}
					catch {
						throw new TimeTableException("Field 'Max' not found in table 'FreightTemplates'",
							TimeTableException.Type.MissingField);
					}

					try {
						if (!reader.IsDBNull(reader.GetOrdinal("VehicleID")))
							freightCurrent.VehicleID = reader.GetInt32(reader.GetOrdinal("VehicleID"));
						else
							throw new TimeTableException("Field 'VehicleID' cannot have a null value. Table: FreightTemplates", TimeTableException.Type.MissingData);
					}
					catch {
						throw new TimeTableException("Field 'VehicleID' not found in table 'FreightTemplates'",
							TimeTableException.Type.MissingField);
					}

					try {
						if (!reader.IsDBNull(reader.GetOrdinal("PercentLoaded")))
							freightCurrent.PercentLoaded = reader.GetInt32(reader.GetOrdinal("PercentLoaded"));
						else
							throw new TimeTableException("Field 'PercentLoaded' cannot have a null value. Table: FreightTemplates", TimeTableException.Type.MissingData);
					}
					catch {
						throw new TimeTableException("Field 'PercentLoaded' not found in table 'FreightTemplates'",
							TimeTableException.Type.MissingField);
					}

					freightLoadedLevelLoader.Add(freightCurrent);
				}
			}
			catch {

			}

			// This grouping matches LoadVehicles: each TemplateID gathers all its rows, wherever
			// they appear, in reader order.
			for (int i = 0; i < loader.Count; i++) {
				RollingStockListStruct current1 = loader[i];
				if (!consistTemplates.ContainsKey(current1.ID)) {
					RollingStockList newList = new RollingStockList();
					for (int n = 0; n < loader.Count; n++) {
						if (loader[n].ID == current1.ID) {
							RollingStock veh = new RollingStock(vehicleTemplates[loader[n].VehicleID]);
							veh.Loaded = loader[n].Loaded;
							newList.Add(veh);
						}
					}
					consistTemplates.Add(current1.ID, newList);
				}
			}

			// Freight rows are grouped differently: from the first row with a new ID, only the
			// immediately following rows with the same ID are merged, and the scan stops at the
			// first different ID. A later non-adjacent row with an already used ID is skipped,
			// because the key then exists. For example, IDs 10001, 10001, 10002, 10001 give two
			// rows for 10001 and drop the fourth row.
			for (int i = 0; i < freightLoadedLevelLoader.Count; i++) {
				if (!consistTemplates.ContainsKey(freightLoadedLevelLoader[i].ID)) {
					RollingStockList newList = new RollingStockList();
					for (int n = i; n < freightLoadedLevelLoader.Count; n++) {
						if (freightLoadedLevelLoader[n].ID != freightLoadedLevelLoader[i].ID) {
							break;
						}
						var freight = freightLoadedLevelLoader[n];
						// The vehicle count is drawn once per freight row at load time, so a
						// template's length is fixed for the session but can differ between loads.
						var freightVehicleCount = RandomProvider.Next(freight.MinLoaded, freight.MaxLoaded);

						for (int m = 0; m < freightVehicleCount; m++) {
							RollingStock veh = new RollingStock(vehicleTemplates[freightLoadedLevelLoader[n].VehicleID]);
							// Each vehicle is marked loaded when PercentLoaded exceeds its own
							// draw; for example, PercentLoaded 30 and a draw of 45 leave that
							// vehicle empty.
							int test = RandomProvider.Next(POORVISIBILITYMAXAT100);
							if (freightLoadedLevelLoader[n].PercentLoaded > test) {
								veh.Loaded = true;
							}
							newList.Add(veh);
						}
					}

					consistTemplates.Add(freightLoadedLevelLoader[i].ID, newList);
				}
			}
		}
	}
}
