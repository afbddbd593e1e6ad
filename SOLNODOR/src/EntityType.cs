namespace SOLNODOR
{
	/// <summary>
	/// MASS Entoty Types
	/// </summary>
	public enum EntityType
	{
		///<summary>Sensor</summary>
		Sensor,
		///<summary>AlarmZone</summary>
		AlarmZone,
		///<summary>Profile</summary>
		Profile
	};
}
