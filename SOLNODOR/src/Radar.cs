using System;
using System.Device.Location;

namespace SOLNODOR
{
    public class Radar : Sensor
    {
        public string MacAddress { get; protected set; }
        public string SoftwareVersion { get; protected set; }
        public string RadarType { get; protected set; }
        public RadarBuiltInTest BIT { get; protected set; }

        public Radar()
        {
            Type = SensorType.Radar;
            BIT = new RadarBuiltInTest();
        }

        /// <summary>
        /// Builds a Radar from a dynamic JSON object. Any missing member or failed conversion is
        /// caught, and the out value becomes null instead of an exception, so callers must check
        /// for null.
        /// </summary>
        internal static void Parse(dynamic json, out Radar tmp_radar)
        {
            try
            {
                tmp_radar = new Radar();
                tmp_radar.Enabled = json.enabled;
                tmp_radar.RadarType = json.type;
                tmp_radar.UID = json.uid;
                tmp_radar.Name = json.name;
                double lat = json.location.lat;
                double lng = json.location.lng;
                double alt = json.location.alt;
                double course = json.location.orientation.pan;
                tmp_radar.Location = new GeoCoordinate(lat, lng, alt);
                // Wraps the pan angle into degrees from 0 to 360; for example, -90 becomes (270 %
                // 360) = 270 and 450 becomes 810 % 360 = 90.
                tmp_radar.Location.Course = (course + 360) % 360;
                tmp_radar.Color = json.style.color;
                // Compares case-insensitively, so "True" counts as connected; a null value throws
                // and ends in a null radar.
                tmp_radar.Connected = ((string)json.connected).ToLower() == "true";
                tmp_radar.IP = json.IpAddress;
                tmp_radar.MacAddress = json.macAddress;
            }
            catch (Exception)
            {
                tmp_radar = null;
            }
        }
    }
}
