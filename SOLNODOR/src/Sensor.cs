/*
 * Defines the state shared by every sensor kind as properties that only derived classes can set,
 * plus a comparison of two sensors property by property.
 */
using System;
using System.Device.Location;

namespace SOLNODOR
{
    #region Generic Sensor
    public abstract class Sensor
    {
        public Sensor()
        {
        }

        public bool Enabled { get; protected set; }
        public bool Connected { get; protected set; }
        public string Name { get; protected set; }
        public string UID { get; protected set; }
        public string Color { get; protected set; }
        public SensorState State { get; protected set; }
        public SensorType Type { get; protected set; }
        public string IP { get; protected set; }
        public GeoCoordinate Location { get; protected set; }

        /// <summary>
        /// This overload takes the sensor by ref and does not override object.Equals, so
        /// collections and == on Sensor do not use it. A null argument gives false, and otherwise
        /// all nine properties must match, with strings compared by value.
        /// </summary>
        internal bool Equals(ref Sensor sens)
        {
            if (sens == null)
                return false;
            return this.Enabled == sens.Enabled && this.Connected == sens.Connected && this.Name == sens.Name
                && this.UID == sens.UID && this.Color == sens.Color && this.State == sens.State
                && this.Type == sens.Type && this.IP == sens.IP && this.Location == sens.Location;
        }
    }
    #endregion
}
