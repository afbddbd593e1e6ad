/*
 * Keeps one MassClient websocket connection to an Almelor server and re-raises what it reports.
 * Start builds the client on first use and attaches handlers for its general and status events.
 * The general-event handler raises alarm and sensor events and keeps an in-memory alarm-zone table
 * keyed by zone UID. Status codes are passed straight through. Stop detaches the handlers and
 * drops the client, so the next Start builds and subscribes a fresh one.
 */
using NLog;
using System;
using System.Collections.Generic;
using SOLNODOR;

namespace MassCommon.Services.AlmelorApiMgr
{
    public class AlmelorApiMgrSvc : IAlmelorApiMgrSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #region Interface impl

        public event EventHandler<StatusEventCode> StatusChanged;
        public event EventHandler<Alarm> ReceivedAlarm;
        public event EventHandler<Sensor> SensorChanged;

        /// <summary>
        /// True only while a client exists and reports Connected; every other client status counts
        /// as not connected.
        /// </summary>
        public bool IsConnected => AlmelorClient != null && AlmelorClient.status == ClientStatus.Connected;
        public MassClient AlmelorClient { get; set; }
        
        #endregion
        
        /// <summary>
        /// Created once for the service's lifetime and not cleared by Stop, so zones seen before a
        /// reconnect stay until a removal event arrives for them.
        /// </summary>
        private readonly AlarmZoneList _alarmZones;
        
        public AlmelorApiMgrSvc()
        {
            _alarmZones = new AlarmZoneList();
        }

        public void Start(string address, uint port, string username, string password)
        {
            if (AlmelorClient?.status == ClientStatus.Connected)
            {
                Log.Debug("Attempted to Start when already started");
                return;
            }

            // validate
            if (string.IsNullOrWhiteSpace(address) || 
                string.IsNullOrWhiteSpace(username) || 
                string.IsNullOrWhiteSpace(password))
            {
                Log.Warn("Unable to Login due to invalid AlmelorInfo");
                return;
            }  
            
            // create
            if (AlmelorClient == null)
            {
                var hostUrl = $"ws://{address}:{port}";
                AlmelorClient = new MassClient(hostUrl, username, password);
                // Handlers are attached only when the client is created, so repeated Start calls
                // never attach them twice.
                AlmelorSubscribe();
            }

            // start
            AlmelorClient.Connect();
        }

        public void Stop()
        {
            // A client that exists but is not Connected keeps its reference and handlers, so a
            // later Start reuses it instead of building a new one.
            if (AlmelorClient == null || AlmelorClient.status != ClientStatus.Connected)
            {
                Log.Debug("Attempted to Stop when stopped");
                return;
            }
            
            AlmelorUnsubscribe();
            AlmelorClient.Disconnect();
            AlmelorClient = null;
        }

        /// <summary>
        /// Returns the live table that the event handler mutates, not a snapshot.
        /// </summary>
        public AlarmZoneList GetAlarmZones()
        {
            return _alarmZones;
        }

        private void AlmelorSubscribe()
        {
            AlmelorClient.GeneralEvent += MassClient_GeneralEvent;
            AlmelorClient.StatusChangeEvent += MassClient_StatusChanged;
        }

        private void AlmelorUnsubscribe()
        {
            AlmelorClient.GeneralEvent -= MassClient_GeneralEvent;
            AlmelorClient.StatusChangeEvent -= MassClient_StatusChanged;
        }

        /// <summary>
        /// Each case casts args.Data to the type implied by the event code, so the payload type
        /// must match the code or the cast throws inside this handler.
        /// </summary>
        private void MassClient_GeneralEvent(object sender, GeneralEventArgs args)
        {
            switch (args.eventcode)
            {
                // alarms
                case GeneralEventCode.AlarmStateChanged:
                    Log.Debug("Received Alarm");
                    ReceivedAlarm?.Invoke(this, (Alarm) args.Data);
                    break;

                // alarm zones
                case GeneralEventCode.AlarmZoneCreated:
                case GeneralEventCode.AlarmZoneChanged:
                    Log.Debug("Alarm Zone Updated");
                    var alarmZone = (AlarmZone) args.Data;
                    // Created and changed events are both treated as an upsert. An existing UID is
                    // overwritten and an unknown one is added, so a change for a zone never seen
                    // before is still recorded.
                    if (_alarmZones.ContainsKey(alarmZone.UID))
                    {
                        _alarmZones[alarmZone.UID] = alarmZone;
                    }
                    else
                    {
                        _alarmZones.Add(alarmZone.UID, alarmZone);
                    }
                    break;
                case GeneralEventCode.AlarmZoneRemoved:
                    Log.Debug("Alarm Zone Removed");
                    var removed = (AlarmZone) args.Data;

                    // check if it exists first
                    if (_alarmZones.ContainsKey(removed.UID))
                    {
                        _alarmZones.Remove(removed.UID);
                    }
                    break;

                // sensors
                case GeneralEventCode.SensorStateChanged:
                    Log.Debug("Sensor State Changed");
                    var sensor = (Sensor) args.Data;
                    SensorChanged?.Invoke(this, sensor);
                    break;

                // only log every other event
                default:
                    Log.Debug($"Received Event: {args.eventcode}");
                    break;
            }
        }

        /// <summary>
        /// Only the status code is forwarded; the original sender and args are dropped.
        /// </summary>
        private void MassClient_StatusChanged(object sender, StatusEventArgs e)
        {
            Log.Debug($"Received Status Change: {e.eventcode}");
            StatusChanged?.Invoke(this, e.eventcode);
        }
    }
}
