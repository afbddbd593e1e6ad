namespace SOLNODOR
{
	/// <summary>
	/// Used in GeneralEventHandler events
	/// </summary>
	public enum GeneralEventCode
	{
		///<summary>Profile has been created</summary>
		ProfileCreated,
		///<summary>Sensor has been created</summary>
		SensorCreated,
		///<summary>AlarmZone has been created</summary>
		AlarmZoneCreated,
		///<summary>Sensor status has changed</summary>
		SensorStateChanged,
		///<summary>AlarmZone has been changed</summary>
		AlarmZoneChanged,
		///<summary>Profile has been changed</summary>
		ProfileChanged,
		///<summary>Profile has been removed</summary>
		ProfileRemoved,
		///<summary>Sensor has been removed</summary>
		SensorRemoved,
		///<summary>AlarmZone has been removed</summary>
		AlarmZoneRemoved,
		///<summary>Profile active has been changed</summary>
		ActiveProfileChanged,
		///<summary>Active Alarm State has been changed</summary>
		AlarmStateChanged
	};
}
