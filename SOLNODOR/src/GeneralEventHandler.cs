using System;

namespace SOLNODOR
{
  	/// <summary>
	/// Delegate used for handling General events
	/// </summary>
	/// <param name="sender">Information about the object that raised the event</param>
	/// <param name="e">Parameter containing detailed information about General event</param>
	public delegate void GeneralEventHandler(object sender, GeneralEventArgs e);
}
