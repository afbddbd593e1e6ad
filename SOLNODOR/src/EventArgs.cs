/*
 * Three event-argument carriers: two pair a code with an untyped payload, and one wraps the list
 * of active targets. Each only stores its constructor arguments in public fields, which handlers
 * read directly.
 */
using System;
namespace SOLNODOR
{
    public class GeneralEventArgs : EventArgs
    {
        public GeneralEventCode eventcode;
        /// <summary>
        /// Typed as object, so a handler must cast it to whatever the event code implies.
        /// </summary>
        public object Data;
        public GeneralEventArgs(GeneralEventCode eventcode, object data)
        {
            this.eventcode = eventcode;
            Data = data;
        }
    }

    public class TargetEventArgs : EventArgs
    {
        public TargetList activeTargets;
    
        public TargetEventArgs(TargetList activeTargets)
        {
            this.activeTargets = activeTargets;
        }
    }
    public class StatusEventArgs : EventArgs
    {
        public StatusEventCode eventcode;
        public object Data;
        public StatusEventArgs(StatusEventCode eventcode, object data)
        {
            this.eventcode = eventcode;
            Data = data;
        }
    }
}
