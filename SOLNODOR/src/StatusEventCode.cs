using System.Linq;


namespace SOLNODOR
{
    /// <summary>
	/// Used in StatusEventHandler events 
	/// </summary>
	public enum StatusEventCode
	{
		///<summary>Client connected to MASS_Server</summary>
        Connected,
        ///<summary>Client disconnected from MASS_Server</summary>
		Disconnected,
		///<summary>There is an error on connection or lost of connection</summary>
		Error
	};
}
