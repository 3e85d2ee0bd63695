/*
 * Defines the exceptions for scenario load and save failures: a base type, a version-mismatch type
 * that carries the product and major version found and required, and an invalid-data type. Each
 * one is marked serializable and keeps the protected constructor taking SerializationInfo and
 * StreamingContext, which binary serialization uses to rebuild the exception.
 */
using System;
using System.Runtime.Serialization;

namespace RenviRen.Serialization
{
	/// <summary>
	/// Exception relating to scenario loading and saving.
	/// </summary>
	[Serializable()]
	public class SimLoadSaveException : Exception
	{
		public SimLoadSaveException() { }
		public SimLoadSaveException(string message) : base(message) { }
		public SimLoadSaveException(string message, Exception inner) : base(message, inner) { }
		protected SimLoadSaveException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context) { }
	}

	[Serializable()]
	public class SimLoadSaveIncorrectVersionException : SimLoadSaveException
	{
		public int MajorVersionFound;		//	the major version found in the file
		public int MajorVersionRequired;	//	the major version supported
		public string ProductRequired;		//	the product the file was created for
		public string ProductFound;			//	the product we found
		/// <summary>
		/// This constructor leaves both versions at zero and both product names null.
		/// </summary>
		public SimLoadSaveIncorrectVersionException() { }
		/// <summary>
		/// The values are copied into the matching fields; for example, a file of major version 1
		/// read where 2 is needed gives MajorVersionFound 1 and MajorVersionRequired 2.
		/// </summary>
		public SimLoadSaveIncorrectVersionException(
			string message,
			int MajorVersionFound, 
			int MajorVersionRequired,
			string ProductRequired,
			string ProductFound) : base(message) 
		{
			this.MajorVersionFound = MajorVersionFound;
			this.MajorVersionRequired = MajorVersionRequired;
			this.ProductFound = ProductFound;
			this.ProductRequired = ProductRequired;
		}
		public SimLoadSaveIncorrectVersionException(string message, Exception inner) : base(message, inner) { }
		protected SimLoadSaveIncorrectVersionException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context) { }
	}

	[Serializable()]
	public class SimLoadSaveInvalidDataException : SimLoadSaveException
	{
		public SimLoadSaveInvalidDataException() { }
		public SimLoadSaveInvalidDataException(string message) : base(message) { }
		public SimLoadSaveInvalidDataException(string message, Exception inner) : base(message, inner) { }
		protected SimLoadSaveInvalidDataException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context) { }
	}
}
