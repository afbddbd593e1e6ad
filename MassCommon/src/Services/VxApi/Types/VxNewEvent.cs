/*
 * Input for VxApiSvc.InjectEvent, which copies these fields into the SDK's NewEvent.
 */
using System;
using System.Collections.Generic;
using MassCommon.Extensions;

namespace MassCommon.Services.VxApi.Types
{
    public class VxNewEvent
    {
        public string SituationType { get; set; }
        public string GeneratorDeviceId { get; set; }
        public string SourceDeviceId { get; set; }
        /// <summary>
        /// Get-only and set in the constructor, so it is never null; callers add entries to this
        /// list rather than replacing it.
        /// </summary>
        public List<KeyValuePair<string, string>> Properties { get; }
        public DateTime Time { get; set; }
        
        public VxNewEvent()
        {
            Properties = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Properties are not checked, and a Time left at default(DateTime) makes the event
        /// invalid.
        /// </summary>
        public bool IsValid =>
            SituationType.IsValid() && 
            GeneratorDeviceId.IsValid() && 
            SourceDeviceId.IsValid() && 
            Time != default(DateTime);
    }
}
