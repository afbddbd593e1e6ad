/*
 * Keeps sensors keyed by UID and raises events when they are added, changed or removed. Parse
 * takes a dynamic JSON collection for one sensor type. An empty collection removes every sensor of
 * that type; otherwise each item goes through Camera.Parse or Radar.Parse and then Update, which
 * replaces an entry only when Equals reports a difference. A non-empty collection adds or updates
 * entries but never removes sensors missing from it. Failures are swallowed and reported as false.
 */
using SOLNODOR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace SOLNODOR
{
    /// <summary>
    /// Describes sensor state
    /// </summary>
    ///
    public class SensorList : Dictionary<String, Sensor>
    {
        // event handlers

        internal event EventHandler SensorStateChanged;

        internal event EventHandler SensorAdded;

        internal event EventHandler SensorRemoved;

        internal void OnSensorStateChanged(object sender, EventArgs e)
        {
            // Copying the delegate to a local stops a concurrent unsubscribe between the null
            // check and the call from leaving it null; the handler always receives
            // EventArgs.Empty, whatever e was passed.
            var handler = SensorStateChanged;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        internal void OnSensorAdded(object sender, EventArgs e)
        {
            var handler = SensorAdded;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        internal void OnSensorRemoved(object sender, EventArgs e)
        {
            var handler = SensorRemoved;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true when a sensor was added or changed, and false when it was unchanged or an
        /// exception occurred. A new sensor raises SensorAdded and then SensorStateChanged.
        /// </summary>
        internal bool Update(ref Sensor sensor)
        {
            try
            {
                Sensor lookup;
                if (TryGetValue(sensor.UID, out lookup))
                {
                    // we only update if the sensor has changed
                    if (this[sensor.UID].Equals(ref sensor))
                    {
                        return false;
                    }
                    else
                    {
                        // Replaces the stored object with the incoming one under the same key.
                        Remove(sensor.UID);
                        Add(sensor.UID, sensor);

                        OnSensorStateChanged(sensor, EventArgs.Empty);
                    }
                }
                else
                {   // its a new sensor, just add it
                    Add(sensor.UID, sensor);

                    OnSensorAdded(sensor, EventArgs.Empty);
                    OnSensorStateChanged(sensor, EventArgs.Empty);
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        internal bool Parse(ref dynamic json, SensorType type)
        {
            try
            {
                if (json.Count == 0)
                {
                    // Keys are collected first because removing from a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    List<string> removals = new List<string>();

                    // remove all sensors of this type
                    foreach (KeyValuePair<string, Sensor> current in this)
                    {
                        if (current.Value.Type == type)
                            removals.Add(current.Key);
                    }

                    foreach (string remove in removals)
                    {
                        // Fetched before removal so that SensorRemoved receives the removed
                        // sensor.
                        Sensor removed = this[remove];
                        Remove(remove);
                        OnSensorRemoved(removed, EventArgs.Empty);
                    }
                    return true;
                }

                // For any other type, a non-empty collection returns true without changing
                // anything.
                if (type == SensorType.Camera)
                {
                    // parse cameras
                    foreach (var item in json)
                    {
                        Camera camera;

                        // Items that parse to null are skipped.
                        Camera.Parse(item, out camera);

                        if (camera != null)
                        {
                            Sensor sens = camera;

                            // Update's result is ignored, so Parse returns true even if an
                            // individual item fails.
                            Update(ref sens);
                        }
                    }
                }
                else if (type == SensorType.Radar)
                {
                    // parse radars
                    foreach (var item in json)
                    {
                        Radar radar;

                        Radar.Parse(item, out radar);

                        if (radar != null)
                        {
                            Sensor sens = radar;

                            Update(ref sens);
                        }
                    }
                }

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Linear scan; if several sensors share a name, the last match in enumeration order wins,
        /// and null is returned when none match.
        /// </summary>
        public string GetUID(string name)
        {
            string uid = null;
            foreach (KeyValuePair<string, Sensor> item in this)
            {
                if (item.Value.Name == name)
                {
                    uid = item.Key;
                }
            }
            return uid;
        }

        public string GetName(string uid)
        {
            try
            {
                Sensor result;
                // If uid is absent, result stays null and reading Name throws; a null uid throws
                // ArgumentNullException. Either way the catch returns null.
                TryGetValue(uid, out result);
                return result.Name;
            }
            catch
            {
                return null;
            }
        }
    }

}
