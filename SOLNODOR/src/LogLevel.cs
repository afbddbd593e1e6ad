using System;

namespace SOLNODOR
{
	/// <summary>
	/// Log levels multi-selectables
	/// </summary>
	[Flags]
	enum LogLevel
	{
		///<summary>No specific information</summary>
		None = 0,
		///<summary>Command succesfull results</summary>
		GoodMsg = 1,
		///<summary>Debug for ports parsing</summary>
		PortDebug = 4,
		///<summary>General Errors</summary>
		GeneralError = 64,
		///<summary>General informational message</summary>
		GeneralMsg = 128,
		///<summary>General Debug</summary>
		GeneralDebug = 8,
		///<summary>Specific information of modules</summary>
		SpecificDebug = 16,
		///<summary>All log levels</summary>
		All = 0xffff
	};

}
