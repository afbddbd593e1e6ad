using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLNODOR
{
    /// <summary>
    /// The Alarm class describes an alarm and its current state
    /// </summary>
    public class Alarm
    {
        #region Enumerations
        /// <summary>
        /// The Classification enumeration contains the types of events that can be raised
        /// </summary>
        public enum Classification
        {
            /// <summary>
            /// Values start at 1, so 0 is not a defined classification.
            /// </summary>
            Person = 1,
            Bike = 2,
            Animal = 3,
            Car = 4
        }
        #endregion

        #region Properties
        /// <summary>
        /// The UID of the alarm
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// The name of the alarm
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Whether the alarm has triggered
        /// </summary>
        public bool IsAlarmed { get; set; }
        /// <summary>
        /// The classification of the event that triggered the alarm
        /// </summary>
        public int? AlarmClass { get; set; }
        #endregion

        #region Internal
        /// <summary>
        /// Create an instance of an alarm from a JSON object
        /// </summary>
        /// <param name="json">The JSON encoded object to create the alarm from</param>
        /// <param name="tmp_alarm">A reference to the intended created alarm</param>
        internal static void Parse(ref dynamic json, out Alarm tmp_alarm)
        {
            // Any failure while reading the dynamic JSON, such as a missing member or a value that
            // cannot convert to the property type, is caught here and yields a null alarm instead
            // of an exception.
            try
            {
                tmp_alarm = new Alarm();
                tmp_alarm.UID = json.uid;
                tmp_alarm.Name = json.name;
                // Assigning to a bool needs a JSON boolean, so a null or absent isAlarmed fails
                // the conversion and ends in the catch below.
                tmp_alarm.IsAlarmed = json.isAlarmed;
                // The nullable int lets a null alarmClass pass through as null.
                tmp_alarm.AlarmClass = json.alarmClass;
            }
            catch (Exception)
            {
                tmp_alarm = null;
            }
        }
        #endregion
    }
}
