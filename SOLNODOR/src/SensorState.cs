namespace SOLNODOR
{
  	/// <summary>
	/// Enumeration with the possible Sensor states
	/// </summary>
	public enum SensorState
	{
		/// <summary>
		/// Sensor is in normal behaviour and could generate targets and tracks
		/// </summary>
		Active,
		/// <summary>
		/// Sensor is not operative because one of his devices are not connected or because in calibration tab sensor isn't selected
		/// </summary>
		Inactive
	};

}
