using System;

namespace SOLNODOR
{
   	/// <summary>
	/// Delegate used for handling Status events
	/// </summary>
	/// <param name="sender">Information about the object that raised the event</param>
	/// <param name="e">Parameter containing detailed information about Status event</param>
	public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
