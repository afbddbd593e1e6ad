namespace SOLNODOR
{
	/// <summary>
	/// Client status for specific connection. Used with ClientStatusEventHandler
	/// </summary>
	public enum ClientStatus
	{
		///<summary>Client connecting</summary>
		Connecting,
		///<summary>Client connected</summary>
		Connected,
		///<summary>Client disconnecting</summary>
		Disconnecting,
		///<summary>Client disconnected</summary>
		Disconnected,
		///<summary>Client in error state</summary>
		Error
	};
}
