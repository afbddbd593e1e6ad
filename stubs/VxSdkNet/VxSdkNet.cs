// Stand-in for the video management system's SDK and the system behind it, which is not served
// here: a plain in-memory system, one per host and port, shared by every VXSystem made for it.
// Only the types and members that VxApiSvc and VxEvent use. The SDK licence check stays in force:
// Login refuses until a test's own call sets LicensedForTests.
using System;
using System.Collections.Generic;
using System.Linq;
using VxSdkNet.Results;

namespace VxSdkNet.Results
{
    public enum Value
    {
        VALUE_FAILED,
        VALUE_SUCCESS,
        VALUE_USER_PASSWORD_EXPIRED,
        VALUE_LICENSE_REQUIRED,
        VALUE_UNAUTHORIZED,
        VALUE_NOT_FOUND
    }
}

namespace VxSdkNet.Filters
{
    public enum Value
    {
        FILTER_SITUATIONS_SITUATION_TYPE
    }
}

namespace VxSdkNet
{
    public delegate void SystemEventHandler(Event systemEvent);
    public delegate void InternalEventHandler(InternalEvent internalEvent);

    public class User
    {
        public string Name { get; internal set; }
    }

    public class Situation
    {
        public string Type { get; internal set; }
        public int Severity { get; internal set; }
    }

    public class NewSituation
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public int Severity { get; set; }
        public bool IsAckNeeded { get; set; }
        public int AudibleLoopDelay { get; set; }
        public bool ShouldAudiblyNotify { get; set; }
        public int AudiblePlayCount { get; set; }
        public int AutoAcknowledge { get; set; }
        public bool ShouldExpandBanner { get; set; }
        public bool ShouldLog { get; set; }
        public bool ShouldNotify { get; set; }
        public bool ShouldPopupBanner { get; set; }
        public List<int> SnoozeIntervals { get; set; }
        public string SourceDeviceId { get; set; }
    }

    public class Event
    {
        public string Id { get; internal set; }
        public DateTime Time { get; internal set; }
        public int Severity { get; internal set; }
        public string SituationType { get; internal set; }
        public List<KeyValuePair<string, string>> Properties { get; internal set; }
    }

    public class NewEvent
    {
        public string SituationType { get; set; }
        public string GeneratorDeviceId { get; set; }
        public string SourceDeviceId { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
        public DateTime Time { get; set; }
    }

    public class DataObject
    {
        internal bool IsPrivate;
        public string ClientType { get; internal set; }
        public string OwnerName { get; internal set; }
        /// <summary>The object is the system's own record, so setting Data updates what it stores.</summary>
        public string Data { get; set; }
    }

    public class NewDataObject
    {
        public bool IsPrivate { get; set; }
        public string ClientType { get; set; }
        public string Data { get; set; }
    }

    public class InternalEvent
    {
        public enum EventType
        {
            API_ONLINE,
            API_OFFLINE_ERROR,
            API_OFFLINE_MAINTENANCE,
            API_OFFLINE_PLANNED
        }

        public EventType Type { get; internal set; }
    }

    public class VXSystem : IDisposable
    {
        /// <summary>Off by default; only a test's own call may turn it on.</summary>
        public static bool LicensedForTests { get; set; }

        private static readonly Dictionary<string, Backend> Backends = new Dictionary<string, Backend>();

        private readonly Backend backend;
        private readonly HashSet<string> subscribedTypes = new HashSet<string>();

        public event SystemEventHandler SystemEvent;
        public event InternalEventHandler InternalEvent;

        public User Currentuser { get; private set; }

        public VXSystem(string host, int port, bool useSsl, string licenceKey)
        {
            lock (Backends)
            {
                if (!Backends.TryGetValue(Key(host, port), out backend))
                {
                    backend = new Backend();
                    Backends.Add(Key(host, port), backend);
                }
            }
            lock (backend)
            {
                backend.Systems.Add(this);
            }
        }

        public Value Login(string username, string password)
        {
            return LoginAs(username, password);
        }

        public Value Login(string authToken)
        {
            return LoginAs(authToken, authToken);
        }

        private Value LoginAs(string name, string secret)
        {
            if (!LicensedForTests)
                return Value.VALUE_LICENSE_REQUIRED;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(secret))
                return Value.VALUE_UNAUTHORIZED;
            Currentuser = new User { Name = name };
            return Value.VALUE_SUCCESS;
        }

        public List<Situation> GetSituations(Dictionary<Filters.Value, string> filters)
        {
            string type = null;
            filters?.TryGetValue(Filters.Value.FILTER_SITUATIONS_SITUATION_TYPE, out type);
            lock (backend)
            {
                return backend.Situations.Where(s => type == null || s.Type == type).ToList();
            }
        }

        public Value AddSituation(NewSituation newSituation)
        {
            lock (backend)
            {
                backend.Situations.Add(new Situation { Type = newSituation.Type, Severity = newSituation.Severity });
            }
            return Value.VALUE_SUCCESS;
        }

        /// <summary>Adds the handler to SystemEvent and receives the events of the situations' types.</summary>
        public Value SubscribeToEventsByType(SystemEventHandler handler, List<Situation> situations, bool flag)
        {
            SystemEvent += handler;
            lock (backend)
            {
                subscribedTypes.UnionWith(situations.Select(s => s.Type));
            }
            return Value.VALUE_SUCCESS;
        }

        public Value InjectEvent(NewEvent newEvent)
        {
            List<VXSystem> receivers;
            Event evt;
            lock (backend)
            {
                var situation = backend.Situations.FirstOrDefault(s => s.Type == newEvent.SituationType);
                if (situation == null)
                    return Value.VALUE_NOT_FOUND;
                evt = new Event
                {
                    Id = Guid.NewGuid().ToString(),
                    Time = newEvent.Time,
                    Severity = situation.Severity,
                    SituationType = newEvent.SituationType,
                    Properties = new List<KeyValuePair<string, string>>(newEvent.Properties)
                };
                receivers = backend.Systems.Where(s => s.Currentuser != null && s.subscribedTypes.Contains(evt.SituationType)).ToList();
            }
            receivers.ForEach(s => s.SystemEvent?.Invoke(evt));
            return Value.VALUE_SUCCESS;
        }

        public Value AddDataObject(NewDataObject newDataObject)
        {
            lock (backend)
            {
                backend.DataObjects.Add(new DataObject
                {
                    IsPrivate = newDataObject.IsPrivate,
                    ClientType = newDataObject.ClientType,
                    OwnerName = Currentuser.Name,
                    Data = newDataObject.Data
                });
            }
            return Value.VALUE_SUCCESS;
        }

        /// <summary>The data objects the current user may see: public ones and the user's own.</summary>
        public List<DataObject> GetDataObjects(Dictionary<Filters.Value, string> filters)
        {
            lock (backend)
            {
                return backend.DataObjects.Where(d => !d.IsPrivate || d.OwnerName == Currentuser?.Name).ToList();
            }
        }

        /// <summary>For tests and tries: the system at host and port goes offline or comes back online.</summary>
        public static void RaiseInternalEvent(string host, int port, InternalEvent.EventType type)
        {
            List<VXSystem> receivers;
            lock (Backends)
            {
                if (!Backends.TryGetValue(Key(host, port), out var backend))
                    return;
                lock (backend)
                {
                    receivers = backend.Systems.Where(s => s.Currentuser != null).ToList();
                }
            }
            receivers.ForEach(s => s.InternalEvent?.Invoke(new InternalEvent { Type = type }));
        }

        private static string Key(string host, int port)
        {
            return host + ":" + port;
        }

        public void Dispose()
        {
            lock (backend)
            {
                Currentuser = null;
                backend.Systems.Remove(this);
            }
        }

        private class Backend
        {
            public readonly List<VXSystem> Systems = new List<VXSystem>();
            public readonly List<Situation> Situations = new List<Situation>();
            public readonly List<DataObject> DataObjects = new List<DataObject>();
        }
    }
}
