/*
 * JSON helpers that log errors and return default instead of throwing, plus the mapping from an
 * Almelor severity to a VX severity.
 */
using System;
using MassCommon.Extensions;
using Newtonsoft.Json;
using NLog;

namespace MassCommon
{
    public static class Utils
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null if serialization throws; SaveData checks the result with IsValid before
        /// storing it.
        /// </summary>
        public static string SerializeJson<T>(T obj)
        {
            string result = null;

            try
            {
                result = JsonConvert.SerializeObject(obj);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while SerializeJson");
            }

            return result;
        }

        /// <summary>
        /// Any exception during parsing yields default(T), for example null for a class type or 0
        /// for int.
        /// </summary>
        public static T DeserializeJson<T>(string json)
        {
            T result = default;

            try
            {
                result = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeserializeJson");
            }

            return result;
        }

        /// <summary>
        /// Divides by 10, rounds halves away from zero, clamps the result to 1..10 and inverts it.
        /// For example: 73 gives 7.3, then 7, then 4; 45 gives 4.5, then 5, then 6; 0 gives 0,
        /// clamped to 1, then 10; 250 gives 25, clamped to 10, then 1.
        /// </summary>
        public static int AlmelorSeverityToVx(int navSeverity)
        {
            // scale NavSeverity down to a value on a scale of 10
            var scaled = navSeverity / 100D * 10D;
            var severity = (ushort) Math.Round(scaled, MidpointRounding.AwayFromZero);

            // clamp the value between 1 (least urgent) and 10 (most urgent)
            severity = Math.Min(severity, (ushort) 10);
            severity = Math.Max(severity, (ushort) 1);

            // VX lowers numerically as urgency rises
            severity = (ushort) (11 - severity);
            return severity;
        }
    }
}
