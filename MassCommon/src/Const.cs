/*
 * Shared string constants. The keys name entries that VxEvent reads from an event's properties.
 * The situation types are the custom VX types that VxApiSvc makes sure exist, subscribes to, and
 * filters incoming events by.
 */
using System.Collections.Generic;

namespace MassCommon
{
    public static class Const
    {
        /// <summary>
        /// Each key is compared by exact, case-sensitive equality with property names.
        /// </summary>
        public const string EventIdKey = "EventId";
        public const string SeverityKey = "Severity";
        public const string NameKey = "Name";

        public const string SituationTypeActive = "external/almelor/alarm_active";
        public const string SituationTypeCleared = "external/almelor/alarm_cleared";
        public const string SituationTypeLost = "external/almelor/connection_lost";
        public const string SituationTypeRestored = "external/almelor/connection_restored";
        public const string SituationTypeCameraLost = "external/almelor/camera_connection_lost";
        public const string SituationTypeCameraRestored = "external/almelor/camera_connection_restored";
        public const string SituationTypeRadarLost = "external/almelor/radar_connection_lost";
        public const string SituationTypeRadarRestored = "external/almelor/radar_connection_restored";

        /// <summary>
        /// GetAlmelorSituations walks these eight entries in order, and ProcessSerEvent passes on
        /// only events whose type equals one of them exactly. VxEvent.IsActive depends on the
        /// "active" and "restored" substrings in these values.
        /// </summary>
        public static readonly List<string> AlmelorSituationTypes = new List<string>
        {
            SituationTypeActive,
            SituationTypeCleared,
            SituationTypeLost,
            SituationTypeRestored,
            SituationTypeCameraLost,
            SituationTypeCameraRestored,
            SituationTypeRadarLost,
            SituationTypeRadarRestored,
        };
    }
}
