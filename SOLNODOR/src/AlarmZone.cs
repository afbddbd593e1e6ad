/*
 * Holds one alarm zone's settings, built from a dynamic JSON object and compared field by field
 * with another zone. Parse creates a fresh zone and fills in its flags, name, polygon points,
 * alarm settings and analytics filters. If any read fails, it hands back null instead of throwing.
 * Equals reports whether two zones match in everything except UID.
 */
using System;
using Microsoft;
using Newtonsoft.Json;
using System.Device.Location;

namespace SOLNODOR
{
	public class AlarmZone
	{
		public String UID { get; protected set; }
		public Boolean Enabled { get; protected set; }
		public String Name { get; protected set; }
		public Geometry Geometry { get; set; }
		public AlarmProperties Alarm { get; protected set; }
        public int? AlarmedClass { get; set; }

		public AlarmZone()
		{
			Alarm = new AlarmProperties();
			Geometry = new Geometry();
            AlarmedClass = null;
		}

		/// <summary>
		/// If a member is missing or fails to convert, even after earlier fields were filled, the
		/// zone comes back null, so callers must check for null.
		/// </summary>
		internal static void Parse(dynamic json, out AlarmZone tmp_alarm_zone)
		{
			try
			{
				tmp_alarm_zone = new AlarmZone();
				tmp_alarm_zone.Enabled = json.enabled;
				tmp_alarm_zone.UID = json.uid;
				tmp_alarm_zone.Name = json.name;

				// The geometry type is always set to polygon, and each coordinate entry must
				// supply lat and lng that convert to double.
				tmp_alarm_zone.Geometry.type = Geometry.GeometryType.polygon;
				foreach (var point in json.geometry.coordinates)
				{
					Double lat = point.lat;
					Double lng = point.lng;
					tmp_alarm_zone.Geometry.coordinates.Add(new GeoCoordinate(lat, lng));
				}

				tmp_alarm_zone.Alarm.Enabled = json.alarm.enabled;
				tmp_alarm_zone.Alarm.Threshold = json.alarm.threshold;
				tmp_alarm_zone.Alarm.Severity = json.alarm.severity;
				tmp_alarm_zone.Alarm.AlarmLifetime = json.alarm.alarmLifetime;

				tmp_alarm_zone.Alarm.Analytics.Enabled = json.alarm.analytics.enabled;
				tmp_alarm_zone.Alarm.Analytics.Filters.Person = json.alarm.analytics.filters.Person;
				tmp_alarm_zone.Alarm.Analytics.Filters.Bike = json.alarm.analytics.filters.Bike;
				tmp_alarm_zone.Alarm.Analytics.Filters.Vehicle = json.alarm.analytics.filters.Vehicle;
				tmp_alarm_zone.Alarm.Analytics.Filters.Animal = json.alarm.analytics.filters.Animal;

                tmp_alarm_zone.AlarmedClass = json.alarmedClass;
			}
			catch (Exception)
			{
				tmp_alarm_zone = null;
			}
		}

		/// <summary>
		/// Compares Enabled, Geometry, Name, Alarm and AlarmedClass; UID never affects the result.
		/// </summary>
		internal bool Equals(ref AlarmZone alarmZone)
		{
			bool ret = true;
			if (Enabled != alarmZone.Enabled)
				ret = false;
			if (!Geometry.Equals(alarmZone.Geometry))
				ret = false;
			if (Name != alarmZone.Name)
				ret = false;
			if (!Alarm.Equals(alarmZone.Alarm))
				ret = false;
			// With nullable ints, two nulls count as equal, but a null and a value count as
			// different.
			if (AlarmedClass != alarmZone.AlarmedClass)
				ret = false;

			return ret;
		}
	}
}
