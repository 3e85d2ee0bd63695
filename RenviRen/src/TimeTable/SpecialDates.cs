using System;
using System.Collections.Generic;

using Common.Helpers;

namespace RenviRen.TimeTable
{

	/// <summary>
	/// A list of special dates.
	/// </summary>
	public class SpecialDates : Dictionary<DateTime, SpecialDate>
	{
		public SpecialDates()
		{
		}

		/// <summary>
		/// Hides Dictionary.Add so that each date is also registered with DateHelper. Adding
		/// through the indexer or through a Dictionary reference skips that step.
		/// </summary>
		public new void Add(DateTime dateTime, SpecialDate specialdate)
		{
			// A duplicate date throws here, before DateHelper is updated, so the two stay in step.
			base.Add(dateTime, specialdate);
			DateHelper.AddSpecialDate(dateTime, specialdate.day);
		}
	}


	/// <summary>
	/// SpecialDate holds the names and days of each of the special calendar events.
	/// </summary>
	public struct SpecialDate
	{
		public DateTime actualDate;
		public string description;
		public DateHelper.Day day;

		public override string ToString()
		{
			return description;
		}
	}

}
