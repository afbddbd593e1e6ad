/*
 * Declares a service that is started with an address, port, user name and password and then
 * stopped, holds a MassClient, raises status, alarm and sensor events, and returns alarm zones.
 */
using System;
using SOLNODOR;

namespace MassCommon.Services.AlmelorApiMgr
{
    public interface IAlmelorApiMgrSvc
    {
        event EventHandler<StatusEventCode> StatusChanged;
        event EventHandler<Alarm> ReceivedAlarm;
        event EventHandler<Sensor> SensorChanged;

        bool IsConnected { get; }
        MassClient AlmelorClient { get; set; }

        void Start(string address, uint port, string username, string password);
        void Stop();
        AlarmZoneList GetAlarmZones();
    }
}
