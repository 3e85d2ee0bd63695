/*
 * Loads expert levels from the ExpertLevels table, each with an ID, a localized title and
 * description, and a list of train ID patterns to reject. It answers whether a train is rejected
 * at the simulation's current expert level. RejectSeries entries become anchored regular
 * expressions. IsRejected tests one train ID against the current level's patterns, and
 * IsRejectedForMO applies the same test to the IDs named in a timetable item's movement orders.
 * Any failure while loading is swallowed, so levels read before the failing row are kept and the
 * rest are absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RenviRen.Simulation;
using System.Data.Common;
using RenviRen.MovementOrders;
using System.Text.RegularExpressions;
using Common.Parsing;

namespace RenviRen.TimeTable
{
	public class TimetableExpertLevels
	{
		[System.Diagnostics.DebuggerDisplay("{ID}: {Title}")]
		internal class Level
		{
			public int ID { get; set; }
			public string Title { get; set; }
			public string Description { get; set; }
			public List<string> Rejects { get; set; }

			public Level()
			{
				this.Rejects = new List<string>();
			}
		}

		private Dictionary<int, Level> levels = new Dictionary<int, Level>();
		private Sim simulation;

		/// <summary>
		/// False when no level was loaded or every loaded level has an empty reject list.
		/// </summary>
		public bool HasValues
		{
			get
			{
				bool result = false;
				foreach (Level level in levels.Values)
				{
					if (level.Rejects.Count > 0)
					{
						result = true;
						break;
					}
				}
				return result;
			}
		}

		public TimetableExpertLevels(DBXFer transfer, Sim simulation)
		{
			this.simulation = simulation;

			try
			{
				DbDataReader rdrLevels = transfer.Command("SELECT * FROM ExpertLevels");
				// The language code picks the columns, so language "nl" reads Description_NL and
				// Title_NL.
				string descriptionFieldName = "Description_" + simulation.Loc.Language.ToUpper();
				string titleFieldName = "Title_" + simulation.Loc.Language.ToUpper();

				while (rdrLevels.Read())
				{
					Level level = new Level();

					// The catch rethrows every failure in this block as MissingField, including
					// the null-value exception thrown inside it.
					try
					{
						if (!rdrLevels.IsDBNull(rdrLevels.GetOrdinal("ID")))
						{
							level.ID = rdrLevels.GetInt32(rdrLevels.GetOrdinal("ID"));
						}
						else
						{
							throw new TimeTableException(String.Format("Field 'ID' cannot have a null value."), TimeTableException.Type.MissingData);
						}
					}
					catch
					{
						throw new TimeTableException(String.Format("Field 'ID' not found in table 'ExpertLevels'"), TimeTableException.Type.MissingField);
					}

					try
					{
						// A null RejectSeries leaves the level with no patterns, so it rejects
						// nothing.
						if (!rdrLevels.IsDBNull(rdrLevels.GetOrdinal("RejectSeries")))
						{
							string rejectsString = rdrLevels.GetString(rdrLevels.GetOrdinal("RejectSeries"));
							// 'X' stands for any single character: "12XX;5XXX" becomes "^12..$"
							// and "^5...$", which match "1234" but neither "123" nor "12345".
							// Other characters keep their regex meaning.
							rejectsString = rejectsString.Replace('X', '.');
							level.Rejects.AddRange(rejectsString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
							for (int i = 0; i < level.Rejects.Count; i++)
							{
								level.Rejects[i] = "^" + level.Rejects[i] + "$";
							}
						}
					}
					catch
					{
						throw new TimeTableException(String.Format("Field 'RejectSeries' not found in table 'ExpertLevels'"), TimeTableException.Type.MissingField);
					}

					try
					{
						if (!rdrLevels.IsDBNull(rdrLevels.GetOrdinal(titleFieldName)))
						{
							level.Title = rdrLevels.GetString(rdrLevels.GetOrdinal(titleFieldName));
						}
						else
						{
							throw new TimeTableException(String.Format("Field '{0}' cannot have a null value.", titleFieldName), TimeTableException.Type.MissingData);
						}
					}
					catch
					{
						throw new TimeTableException(String.Format("Field '{0}' not found in table 'ExpertLevels'", titleFieldName), TimeTableException.Type.MissingField);
					}

					try
					{
						if (!rdrLevels.IsDBNull(rdrLevels.GetOrdinal(descriptionFieldName)))
						{
							level.Description = rdrLevels.GetString(rdrLevels.GetOrdinal(descriptionFieldName));
						}
						else
						{
							throw new TimeTableException(String.Format("Field '{0}' cannot have a null value.", descriptionFieldName), TimeTableException.Type.MissingData);
						}
					}
					catch
					{
						throw new TimeTableException(String.Format("Field '{0}' not found in table 'ExpertLevels'", descriptionFieldName), TimeTableException.Type.MissingField);
					}

					// Add throws on a duplicate ID; the outer catch swallows that, so loading
					// stops at that row.
					this.levels.Add(level.ID, level);
				}
			}
			catch (Exception)
			{
			}
		}

		public bool IsRejecting
		{
			// Rejection applies only when the current expert level has a row in the table; any
			// other level rejects nothing.
			get { return levels.ContainsKey(simulation.CurrentExpertLevel); }
		}

		public bool IsRejected(string trainID)
		{
			bool result = false;

			if (IsRejecting)
			{
				if (IsRejected(trainID, this.levels[simulation.CurrentExpertLevel]))
				{
					result = true;
				}
			}
			return result;
		}

		internal Level[] ToArray()
		{
			Level[] result = new Level[levels.Count];
			// The array follows the dictionary's enumeration order, not the ID order.
			levels.Values.CopyTo(result, 0);
			return result;
		}

		#region Private Areas

		private bool IsRejected(string trainID, Level level)
		{
			bool result = false;

			foreach (string reject in level.Rejects)
			{
				if (IsMatch(reject, trainID))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		private bool IsMatch(string pattern, string trainID)
		{
			// A new Regex is built on each call. Because the patterns are anchored, the whole
			// train ID must match.
			Regex regex = new Regex(pattern);
			return (regex.IsMatch(trainID));
		}

		internal bool IsRejectedForMO(TimeTableItem tti)
		{
			bool result = false;
			MovementOrderList orders = null;

			// Orders on the item take precedence; soft orders keyed by train ID are consulted only
			// when the item has none.
			if (tti.Orders != null && tti.Orders.Count > 0)
			{
				orders = tti.Orders;
			}
			else if (simulation.SoftOrders.ContainsKey(tti.Train_ID))
			{
				orders = simulation.SoftOrders[tti.Train_ID];
			}

			if (orders != null)
			{
				// The item counts as rejected if any ID its orders bring in is rejected: a
				// renumber target, a couple partner, either uncouple half or a timetable
				// assignment's renumber ID. The loop stops at the first hit.
				foreach (MovementOrder mo in orders)
				{
					RenumberOrder ro = mo as RenumberOrder;
					CoupleOrder cp = mo as CoupleOrder;
					UncoupleOrder uc = mo as UncoupleOrder;
					TimeTableAssignmentOrder tta = mo as TimeTableAssignmentOrder;
					if (ro != null)
					{
						if (IsRejected(ro.RenumberID))
						{
							result = true;
							break;
						}
					}

					if (cp != null)
					{
						if (IsRejected(cp.ID_Partner))
						{
							result = true;
							break;
						}
					}

					if (uc != null)
					{
						if (IsRejected(uc.RightID) || IsRejected(uc.LeftID))
						{
							result = true;
							break;
						}
					}

					if (tta != null)
					{
						if (IsRejected(tta.RenumberID))
						{
							result = true;
							break;
						}
					}
				}
			}
			return result;
		}

		#endregion
	}
}
