using System;

namespace SOLNODOR
{
	/// <summary>
	/// Delegate used for handling Target events
	/// </summary>
	/// <param name="sender">Information about the object that raised the event</param>
	/// <param name="e">Parameter containing detailed information about Target event</param>
	public delegate void TargetsEventHandler(object sender, TargetEventArgs e);
}
