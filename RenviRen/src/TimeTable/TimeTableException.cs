/*
 * Exception raised for bad timetable data, carrying a category from the nested Type enum; the
 * parameterless constructor leaves that category at MissingTable, the enum's first and default
 * value.
 */
using System;

namespace RenviRen.TimeTable
{
	public class TimeTableException : System.ApplicationException
	{
		public enum Type { MissingTable, MissingData, MissingField, IncorrectFieldType, IncorrectData, MetaTableError, Unknown };
		private Type exceptionType;

		public TimeTableException()
			: base()
		{
		}

		public Type ExceptionType 
		{
			get 
			{
				return exceptionType;
			}
		}

		public TimeTableException(string message, Type exceptionType) : base (message)
		{
			this.exceptionType = exceptionType;
		}
	}

}
