/*
 * Read-only view of an SDK Event. It exposes the event's time, severity, type and id, and reads
 * the EventId, Severity and Name entries from its properties with surrounding double quotes
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using VxSdkNet;

namespace MassCommon.Services.VxApi.Types
{
    public class VxEvent : BindableBase
    {
        private readonly Event _evt;

        public VxEvent(Event evt)
        {
            _evt = evt;
        }

        public string EventIdValue => Properties.FirstOrDefault(kv => kv.Key == Const.EventIdKey).Value;
        public DateTime DateTime => _evt.Time;
        public int EventSeverity => _evt.Severity;
        public string EventType => _evt.SituationType;
        public string Id => _evt.Id;
        /// <summary>
        /// Plain substring test on the type. Among the Almelor types, alarm_active and the three
        /// *_restored values give true; cleared and the lost values give false.
        /// </summary>
        public bool IsActive => EventType.Contains("active") || EventType.Contains("restored");
        public string NameValue => Properties.FirstOrDefault(kv => kv.Key == Const.NameKey).Value;
        /// <summary>
        /// Rebuilt on every access. A null property collection yields an empty sequence. A missing
        /// key makes the lookups above return null, because the default KeyValuePair has a null
        /// Value. Trim('"') strips quotes only at the ends, so a stored "\"5\"" reads as 5.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Properties => _evt.Properties?.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value.Trim('"'))) ?? Enumerable.Empty<KeyValuePair<string, string>>();
        public string SeverityValue => Properties.FirstOrDefault(kv => kv.Key == Const.SeverityKey).Value;
    }
}
