namespace SOLNODOR
{
  	/// <summary>
	/// Enumeration with the possible Sensor types
	/// </summary>
	public enum SensorType
	{
		///<summary>Radar</summary>
		Radar,
		///<summary>Camrera</summary>
		Camera
	};
}
