/*
 * Keeps alarm zones in a dictionary keyed by UID in step with JSON configuration, raising internal
 * events for each difference. Parse hands every alarmZone entry to Update, which adds a new zone,
 * replaces a differing one, or ignores an equal one. Stored zones whose UID is absent from that
 * JSON are then removed. GetUID and GetName map between names and UIDs.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS1591, IDE1006

namespace SOLNODOR
{
    public class AlarmZoneList : Dictionary<string, AlarmZone>
    {
        internal event EventHandler AlarmZoneCreated;
        internal event EventHandler AlarmZoneChanged;
        internal event EventHandler AlarmZoneRemoved;

        /// <summary>
        /// Initialize an instance of the AlarmZoneList class
        /// </summary>
        public AlarmZoneList() : base() { }
        internal void OnAlarmZoneCreated(object sender, EventArgs e)
        {
            // Copying the delegate makes the null check and the call use the same handler list;
            // the incoming e is discarded and EventArgs.Empty is passed.
            EventHandler handler = AlarmZoneCreated;
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        internal void OnAlarmZoneChanged(object sender, EventArgs e)
        {
            EventHandler handler = AlarmZoneChanged;
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        internal void OnAlarmZoneRemoved(object sender, EventArgs e)
        {
            EventHandler handler = AlarmZoneRemoved;
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true only when the zone was added or replaced; an equal stored zone, or any
        /// exception, yields false with no event.
        /// </summary>
        internal bool Update(ref AlarmZone alarmZone)
        {
            try
            {
                if (!TryGetValue(alarmZone.UID, out AlarmZone norm))
                {
                    Add(alarmZone.UID, alarmZone);
                    OnAlarmZoneCreated(alarmZone, EventArgs.Empty);
                }
                else
                {
                    // Equality comes from AlarmZone's by-reference Equals overload; on a match
                    // nothing is written and no changed event fires.
                    if (this[alarmZone.UID].Equals(ref alarmZone))
                        return false;
                    else
                        this[alarmZone.UID] = alarmZone;
                    OnAlarmZoneChanged(alarmZone, EventArgs.Empty);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parse the Alarm Zone List.
        /// </summary>
        /// <param name="json">JSON containing the alarm zones</param>
        /// <returns>'false' if an error occurred.</returns>
        internal bool Parse(ref dynamic json)
        {
            AlarmZoneList alarmZones;

            try
            {
                // Records every zone seen in this JSON so the second loop can find stored zones
                // that disappeared.
                alarmZones = new AlarmZoneList();
                foreach (var conf in json)
                {
                    if (conf.type == "alarmZone")
                    {
                        AlarmZone.Parse(conf, out AlarmZone newConfig);
                        if (newConfig != null)
                        {
                            Update(ref newConfig);

                            alarmZones.Update(ref newConfig);
                        }
                    }
                }
                // The ToList snapshot lets Remove run inside the loop without breaking the
                // dictionary's enumerator. If the first loop throws, this pruning is skipped,
                // earlier updates stay, and false is returned.
                foreach (KeyValuePair<string, AlarmZone> alarmZone in this.ToList())
                {
                    if (!alarmZones.TryGetValue(alarmZone.Key, out AlarmZone alarm))
                    {
                        Remove(alarmZone.Key);
                        OnAlarmZoneRemoved(alarmZone.Value, EventArgs.Empty);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clear the list
        /// </summary>
        new public void Clear()
        {
            // Empties the dictionary without raising the removed event.
            base.Clear();
        }
        /// <summary>
        /// Gets the UID of a zone, given its name
        /// </summary>
        /// <param name="Name">The name of the zone</param>
        /// <returns>the UID of the zone</returns>
        public string GetUID(string Name)
        {
            // Scans every entry, so with duplicate names the last match in enumeration order wins;
            // null if none match.
            string uid = null;
            foreach (var pair in this)
            {
                if (pair.Value.Name == Name)
                    uid = pair.Key;
            }
            return uid;
        }
        /// <summary>
        /// Gets the name of a zone
        /// </summary>
        /// <param name="uid">The UID of the zone</param>
        /// <returns>The name of the zone</returns>
        public string GetName(string uid)
        {
            try
            {
                // A missing UID leaves config null, so reading Name throws and the catch returns
                // null.
                TryGetValue(uid, out AlarmZone config);
                return config.Name;
            }
            catch
            {
                return null;
            }
        }
    }
}
