/*
 * Keeps a client-side copy of a tracking server's sensors, targets, alarm zones and profiles,
 * filled from messages the server pushes over an IOClient socket, and turns changes into .NET
 * events. The constructor builds the empty lists and wires their change events to handlers that
 * re-raise them as GeneralEvent codes. Connect creates the socket client once and registers one
 * callback per message name, and each callback parses its payload into the matching list. A status
 * field tracks the connection and is moved by Connect, Disconnect and the socket's connection,
 * disconnect and error callbacks, while the public methods send commands back with emit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using IO_Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Device.Location;

namespace SOLNODOR
{
    /// <summary>
    /// MASS Client class
    /// </summary>
    

    public class MassClient
    {

        /// <summary>
        /// Carries list changes and alarm states as a GeneralEventCode plus the affected object;
        /// raised through RaiseGeneralEvent, which logs subscriber exceptions instead of letting
        /// them escape.
        /// </summary>
        public event GeneralEventHandler GeneralEvent;
        /// <summary>
        /// Raised after each accepted target update, while the targets list is still locked by the
        /// update callback.
        /// </summary>
        public event TargetsEventHandler TargetsUpdateEvent;
        /// <summary>
        /// Raised for connection, disconnection and socket errors; subscribers see the status value
        /// as it stands when the event fires.
        /// </summary>
        public event StatusEventHandler StatusChangeEvent;
        /// <summary>
        /// Raised directly from the view callback, without the try/catch the other raise helpers
        /// use, so a throwing subscriber's exception reaches the socket callback.
        /// </summary>
        public event CameraFovEventHandler CameraFovUpdateEvent;

        /// <summary>
        /// Null until the first Connect; InitListeners creates it and registers its callbacks, and
        /// later Connect calls reuse the same instance.
        /// </summary>
        private IO_Client.IOClient ioClient;
        private Logger logger;

        /// <summary>
        /// Connection status 
        /// </summary>
        public ClientStatus status { get; private set; }

        /// <summary>
        /// Tracking system server address
        /// </summary>
        public string serverAddress { get; private set; }

        /// <summary>
        /// Client name
        /// </summary>
        public string userID { get; private set; }

        /// <summary>
        /// Client password
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Logging flag
        /// </summary>
        public bool EnableLog
        {
            // Forwards to the logger built in Init, so this is usable right after construction.
            get { return logger.Enable; }
            set { logger.Enable = value; }
        }

        // entities
        public ProfileList profiles { get; private set; }
        /// <summary>
        /// These lists are created once in Init and never replaced; connection changes only empty
        /// them through clearAll, and server messages refill them.
        /// </summary>
        public SensorList sensors { get; private set; }
        public TargetList targets { get; private set; }
        public AlarmZoneList alarmZones { get; private set; }


        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="ServerAddress">Server address</param>
        /// <param name="userName">User name</param>
        /// <param name="password">Password</param>
        public MassClient(string ServerAddress, string userName, string password = "")
        {
            serverAddress = ServerAddress;
            userID = userName;
            Password = password;
            // Init runs before any connection, so the lists, status and logger exist even if
            // Connect is never called.
            Init();
        }

        private void Init()
        {
            // init status

            status = ClientStatus.Disconnected;


            // Sensors

            sensors = new SensorList();
            // Each list event is forwarded as a GeneralEvent code, so subscribers hear about list
            // changes without holding references to the lists themselves.
            sensors.SensorStateChanged += new EventHandler(sensorList_SensorStateChanged);
            sensors.SensorAdded += new EventHandler(sensorList_SensorAdded);
            sensors.SensorRemoved += new EventHandler(sensorList_SensorRemoved);

            // Targets

            targets = new TargetList();

            // Alarms

            alarmZones = new AlarmZoneList();
            alarmZones.AlarmZoneCreated += new EventHandler(zoneList_AlarmZoneCreated);
            alarmZones.AlarmZoneRemoved += new EventHandler(zoneList_AlarmZoneRemoved);
            alarmZones.AlarmZoneChanged += new EventHandler(zoneList_AlarmZoneChanged);

            // Profiles

            profiles = new ProfileList();
            profiles.NewProfile += new EventHandler(profileList_NewProfile);
            profiles.ProfileChanged += new EventHandler(profileList_ProfileChanged);
            profiles.ProfileRemoved += new EventHandler(profileList_ProfileRemoved);
            profiles.ActiveProfileChanged += new EventHandler(profileList_ActiveProfileChanged);
            
      
            // Logging
            logger = new Logger();
            // The listener is given LogLevel.All and 9050 as shown; which messages are written is
            // still controlled by EnableLog.
            logger.AddListener(new DTraceListenerSocket(LogLevel.All, 9050));
        }

        /// <summary>
        /// Events from ioClient object
        /// </summary>
        private void InitListeners()
        {
            // Called only from Connect while ioClient is null, so every callback below is
            // registered exactly once per client.
            ioClient = new IO_Client.IOClient();

            ioClient.on("connection", (data) =>
            {
                // A client that Connect or a drop left Connecting moves to Connected here.
                switch(status)
                {
                    // Error and Disconnecting are not listed, so a connection arriving in those
                    // states leaves status unchanged.
                    case (ClientStatus.Connecting):
                    case (ClientStatus.Disconnected):
                    {
                        status = ClientStatus.Connected;
                        break;
                    }
                }

                // Lists are emptied before the server resends its state, so stale entries from a
                // previous session do not mix with the fresh ones.
                clearAll();

                RaiseStatusEvent(StatusEventCode.Connected, null);
           
                // The user is announced first and a full refresh is then requested; the replies
                // arrive through the UPD callbacks below.
                ioClient.emit("AddUser", userID);
                ioClient.emit("API.Refresh", null);
                logger.WriteMessage(this, "ioClient: connected", LogLevel.PortDebug);
            });

            ioClient.on("disconnect", (data) =>
            {
                // Only a disconnect requested through Disconnect ends in Disconnected; any other
                // drop, including one from Connected or Error, is recorded as Connecting.
                switch (status)
                {
                    case (ClientStatus.Disconnecting):
                        {
                            status = ClientStatus.Disconnected;
                            break;
                        }
                    default:
                        {
                            // Connect acts only from Disconnected, so while in this state a
                            // further Connect call does nothing.
                            status = ClientStatus.Connecting;
                            break;
                        }
                }

                clearAll();

                RaiseStatusEvent(StatusEventCode.Disconnected, data);
                logger.WriteMessage(this, "ioClient: disconnected " + (string)data, LogLevel.PortDebug);
            });

            ioClient.on("error", (data) =>
            {
                // The event fires before status changes, so subscribers still read the previous
                // status; afterwards Connect is refused until a disconnect moves status on.
                RaiseStatusEvent(StatusEventCode.Error, null);
                status = ClientStatus.Error;
                logger.WriteMessage(this, "ioClient: error", LogLevel.PortDebug);
            });


            ioClient.on("debug", (data) =>
            {
                string str = "ioClient: debug | {0}";
                logger.WriteMessage(this, string.Format(str, data), LogLevel.PortDebug);
            });

            // Targets handler

            ioClient.on("API.Targets.UPD.Main", (data) =>
            {
                // Target updates are dropped until at least one sensor is known, e.g. when they
                // arrive before the camera and radar lists after a refresh.
                if (sensors.Count == 0)
                {
                    return;
                }

                List<string> sensorsUidList;

                // lockTaken becomes true only once Monitor.Enter has actually acquired the lock,
                // so the finally block never calls Exit on a lock it does not hold.
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(targets, ref lockTaken);
                    // Parsing and the event below both run under the lock on targets, so other
                    // code that locks the same object will not see a half-updated list.
                    targets.Parse(data, out sensorsUidList);

                    // A null sensor UID list marks a payload that could not be parsed; the list's
                    // contents are not used here beyond that check.
                    if (sensorsUidList != null)
                    {
                        RaiseTracksUpdateEvent();
                    }
                    else
                    {
                        logger.WriteMessage(this, "ioClient: API.Targets.UPD.Main " + data, LogLevel.GeneralError);
                    }
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(targets);
                }
            });

            // Alarm state

            ioClient.on("API.Zone.UPD.Alarm", (data) =>
            {
                Alarm alarmObject;
                // Parse leaves alarmObject null when the payload is not a valid alarm, which picks
                // the error log branch.
                Alarm.Parse(ref data, out alarmObject);

                if (alarmObject != null)
                {
                    RaiseGeneralEvent(GeneralEventCode.AlarmStateChanged, alarmObject);
                    logger.WriteMessage(this, "ioClient: API.Zones.UPD.Alarm " + data, LogLevel.PortDebug);
                }
                else
                {
                    logger.WriteMessage(this, "ioClient: API.Zones.UPD.Alarm " + data, LogLevel.GeneralError);
                }
            });
            
            // Zone list

            ioClient.on("API.Zones.UPD", (data) =>
            {
                // The list fires its own created, changed and removed events during Parse, which
                // reach subscribers through the zoneList handlers; the return value here only
                // picks the log level.
                if (alarmZones.Parse(ref data))
                {

                    logger.WriteMessage(this, "ioClient: API.Zones.UPD " + data, LogLevel.PortDebug);
                }
                else
                {
                    logger.WriteMessage(this, "ioClient: API.Zones.UPD " + data, LogLevel.GeneralError);
                }
            });

            // Camera list

            ioClient.on("API.Cameras.UPD", (data) =>
            {
                // Cameras and radars share one sensor list; the SensorType argument tells Parse
                // which kind this payload describes.
                if (sensors.Parse(ref data, SensorType.Camera))
                {
                    logger.WriteMessage(this, "ioClient: API.Cameras.UPD " + data, LogLevel.PortDebug);
                }
                else
                {
                    logger.WriteMessage(this, "ioClient: API.Cameras.UPD " + data, LogLevel.GeneralError);
                }
            });

            ioClient.on("API.Cameras.UPD.autoTrack", (data) =>
            {
                logger.WriteMessage(this, "ioClient: API.Cameras.UPD.autoTrack " + data, LogLevel.PortDebug);
                // The payload is a collection of entries, each with a uid and a boolean value,
                // applied to the camera with that UID in the sensor list.
                foreach (var device in data)
                {
                    string uid = device.uid;
                    bool vl = (bool)device.value;

                    (sensors[uid] as Camera).Tracking = vl;
                }
            });

            ioClient.on("API.Cameras.SET.autoTrack", (data) =>
            {
                logger.WriteMessage(this, "ioClient: API.Cameras.SET.autoTrack " + data, LogLevel.PortDebug);
                // A single value in the payload is applied to every sensor of type Camera,
                // matching the all-cameras command sent by AllCamerasTrackingSet.
                bool vl = (bool)data.value;

                foreach (KeyValuePair<string, Sensor> sensor in sensors)
                {
                    if (sensor.Value.Type == SensorType.Camera)
                    {
                        (sensor.Value as Camera).Tracking = vl;
                    }
                }
            });

            ioClient.on("API.Radars.UPD", (data) =>
            {
                if (sensors.Parse(ref data, SensorType.Radar))
                {
                    logger.WriteMessage(this, "ioClient: RadarConfigUpdate " + data, LogLevel.PortDebug);
                }
                else
                {
                    logger.WriteMessage(this, "ioClient: RadarConfigUpdate " + data, LogLevel.GeneralError);
                }
            });

            // Profile list


            ioClient.on("API.Profile.UPD", (data) =>
            {
                // Profile payloads are parsed without logging; profile changes surface only
                // through the profileList handlers.
                profiles.Parse(ref data);
            });

            // Camera field of view

            ioClient.on("API.Camera.UPD.View", (data) =>
            {
                CameraFov cameraFov;
                CameraFov.Parse(data, out cameraFov);

                // The event is raised only when parsing produced a field of view and at least one
                // subscriber is attached.
                if (cameraFov != null && CameraFovUpdateEvent != null)
                {
                    CameraFovUpdateEvent(this, cameraFov);
                }
            });
        }

        /// <summary>
        /// Clear tracking system objects
        /// </summary>
        private void clearAll()
        {
            // Profiles are not cleared here, so the profile list and active profile survive
            // connects and disconnects.
            targets.Clear();
            alarmZones.Clear();
            sensors.Clear();
        }

        /// <summary>
        /// General event handlers
        /// </summary>
        private void zoneList_AlarmZoneCreated(object sender, EventArgs e)
        {
            // The sender is the zone itself, raised as created before any alarm state is derived
            // from it.
            RaiseGeneralEvent(GeneralEventCode.AlarmZoneCreated, sender);
            AlarmZone alarmZone = (AlarmZone)sender;
            // if exist alarm class
            if (alarmZone.AlarmedClass != null)
            {
                Alarm alarm = new Alarm();
                alarm.UID = alarmZone.UID;
                alarm.Name = alarmZone.Name;
                alarm.IsAlarmed = true;
                alarm.AlarmClass = alarmZone.AlarmedClass;
                RaiseGeneralEvent(GeneralEventCode.AlarmStateChanged, alarm);
            }
        }

        private void zoneList_AlarmZoneRemoved(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.AlarmZoneRemoved, sender);
        }
        private void zoneList_AlarmZoneChanged(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.AlarmZoneChanged, sender);
        }

        private void profileList_NewProfile(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.ProfileCreated, sender);
        }
        private void profileList_ProfileChanged(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.ProfileChanged, sender);
        }
        private void profileList_ProfileRemoved(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.ProfileRemoved, sender);
        }

        private void profileList_ActiveProfileChanged(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.ActiveProfileChanged, sender);
        }

        private void sensorList_SensorStateChanged(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.SensorStateChanged, sender);
        }

        private void sensorList_SensorAdded(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.SensorCreated, sender);
        }

        private void sensorList_SensorRemoved(object sender, EventArgs e)
        {
            RaiseGeneralEvent(GeneralEventCode.SensorRemoved, sender);
        }


        /// <summary>
        /// Event handlers objects
        /// </summary>
        private void RaiseGeneralEvent(GeneralEventCode code, object data)
        {
            // prevent corrupt by exceptions into an event handler
            try
            {
                // Subscribers of a multicast event run in order and a throw stops the rest; the
                // exception is logged by message and not rethrown, so the list or socket code that
                // triggered the event continues.
                if (GeneralEvent != null)
                {
                    GeneralEvent(this, new GeneralEventArgs(code, data));
                }
            }
            catch (Exception e)
            {
                logger.WriteMessage(this, e.Message, LogLevel.GeneralError);
            }
        }

        /// <summary>
        ///  API requests
        /// </summary>
        private void RequestRefresh()
        {
            // Sends the same refresh request the connection callback sends after each connect.
            ioClient.emit("API.Refresh", null);
        }

        private void AddUser()
        {
            ioClient.emit("AddUser", "user-0000-0000-0000-0000");
        }

        /// <summary>
        /// Only sends the request; the active profile held by the profile list changes when the
        /// server replies with a profile update.
        /// </summary>
        private void ChangeProfile(string profileID)
        {
            ioClient.emit("SelectProfile", profileID);
        }

        private void RaiseTracksUpdateEvent()
        {
            try
            {
                // The arguments wrap the live targets list rather than a separate copy, so
                // subscribers read it while the update callback still holds its lock.
                TargetEventArgs eventArgs = new TargetEventArgs(targets);
                if (TargetsUpdateEvent != null)
                {
                    TargetsUpdateEvent(this, eventArgs);
                }
            }
            catch (Exception e)
            {
                logger.WriteMessage(this, e.Message, LogLevel.GeneralError);
            }
        }

        private void RaiseStatusEvent(StatusEventCode code, object data)
        {
            // prevent corrupt by exceptions into an event handler
            try
            {
                if (StatusChangeEvent != null)
                {
                    StatusChangeEvent(this, new StatusEventArgs(code, data));
                }
            }
            catch (Exception e)
            {
                logger.WriteMessage(this, e.Message, LogLevel.GeneralError);
            }
        }


        /// <summary>
        /// Start connection procedure
        /// </summary>
        public void Connect()
        {
            // Any status other than Disconnected makes this a no-op, including Connecting after a
            // dropped connection and Error.
            if (status == ClientStatus.Disconnected)
            {
                status = ClientStatus.Connecting;

                if (ioClient == null)
                {
                    // Listeners must exist before connect is called so that the connection
                    // callback is in place when the socket connects.
                    InitListeners();
                }

                // Returns with status Connecting; it becomes Connected only when the socket's
                // connection callback runs.
                ioClient.connect(serverAddress, userID, Password);
            }
        }

        /// <summary>
        /// Disconnect ioClient
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // A client that is already disconnected, or was never connected, has no socket
                // whose close would move it on from Disconnecting, so it is left as it is.
                if (status == ClientStatus.Disconnected)
                    return;
                // Setting Disconnecting before close is what lets the disconnect callback end in
                // Disconnected instead of Connecting.
                status = ClientStatus.Disconnecting;
                ioClient.close();
                // The lists are emptied here as well as in the disconnect callback, so they are
                // empty as soon as this call returns.
                clearAll();
            }
            catch (Exception e)
            {
                logger.WriteMessage(this, e.Message, LogLevel.GeneralError);
            }
        }

        /// <summary>
        /// Get active profile ID
        /// </summary>
        public string GetActiveProfile()
        {
            // Reads the value last parsed from a profile update; nothing is requested from the
            // server.
            return profiles.ActiveProfile;
        }

        /// <summary>
        /// Change profile
        /// </summary>
        /// <param name="uid">profile ID</param>
        public bool SetActiveProfile(string uid)
        {
            try
            {
                // Returns true once the request has been sent without an exception; it does not
                // wait for the server to accept the profile.
                ChangeProfile(uid);
                return true;
            }
            catch (Exception e)
            {
                logger.WriteMessage(this, e.Message, LogLevel.GeneralError);
                return false;
            }
        }

        /// <summary>
        /// Get Entity UID by it's name
        /// </summary>
        /// <param name="entity">Entity type</param>
        /// <param name="name">Entity name</param>
        /// <returns>Entity UID</returns>
        public string GetEntityUid(EntityType entity, string name)
        {
            string result = null;
            // An EntityType not listed here leaves result null; unlike GetEntityName, exceptions
            // from the lookups are not caught.
            switch (entity)
            {
                case EntityType.AlarmZone:
                    {
                        result = alarmZones.GetUID(name);
                        break;
                    }
                case EntityType.Sensor:
                    {
                        result = sensors.GetUID(name);
                        break;
                    }
                case EntityType.Profile:
                    {
                        result = profiles.GetUID(name);
                        break;
                    }
            }
            // Returns null when the list lookup finds no match.
            return result;
        }

        /// <summary>
        /// Get Entity Name by it's UID
        /// </summary>
        /// <param name="entity">Entity type</param>
        /// <param name="uid">Entity UID</param>
        /// <returns>Entity name</returns>
        public string GetEntityName(EntityType entity, string uid)
        {
            string result = null;
            try
            {
                // Any exception from a lookup is logged and turned into null, the same result as a
                // UID that is not found.
                switch (entity)
                {
                    case EntityType.AlarmZone:
                        {
                            result = alarmZones.GetName(uid);
                            break;
                        }
                    case EntityType.Sensor:
                        {
                            result = sensors.GetName(uid);
                            break;
                        }
                    case EntityType.Profile:
                        {
                            result = profiles.GetName(uid);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                logger.WriteMessage(this, e.Message, LogLevel.GeneralError);
                return null;
            }
            return result;
        }

        /// <summary>
        /// Set tracking options for ALL cameras at once
        /// </summary>
        /// <param name="state">true - track object, false - do not track</param>
        /// <returns>Whether command is succeseefully set</returns>
        public bool AllCamerasTrackingSet(bool state)
        {
            // Produces the payload {"value": state}; local camera Tracking flags are not touched
            // here, only by the incoming message of the same name.
            JObject data = new JObject();
            data.Add("value", state);

            ioClient.emit("API.Cameras.SET.autoTrack", data);
            // The result is true whenever emit returns, whether or not any camera exists or the
            // server acts on it.
            return true;
        }

        /// <summary>
        /// Set tracking options for i-camera
        /// </summary>
        /// <param name="uid">Camera ID</param>
        /// <param name="state">true - track object, false - do not track</param>
        /// <returns>Whether command is succeseefully set</returns>
        public bool CameraTrackingSet(string uid, bool state)
        {
            // Sensor names are looked up for any sensor type, so a radar UID also passes this
            // check; an unknown UID returns false without sending anything.
            if (GetEntityName(EntityType.Sensor, uid) != null)
            {
                JObject data = new JObject();
                data.Add("uid", uid);
                data.Add("value", state);

                // This command name uses the singular Camera and carries a uid, unlike the
                // all-cameras command.
                ioClient.emit("API.Camera.SET.autoTrack", data);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set camera to predefined position
        /// </summary>
        /// <param name="uid">Camera ID</param>
        /// <param name="location">Camera location</param>
        /// <returns>Whether command is succeseefully set</returns>
        public bool CameraMove(string uid, GeoCoordinate location)
        {
            if (GetEntityName(EntityType.Sensor, uid) != null)
            {
                // For uid "c1" at latitude 55.75 and longitude 37.61 the payload becomes
                // {"uid":"c1","pos":{"lat":55.75,"lng":37.61},"isSetup":false}.
                dynamic data = new JObject();
                data.uid = uid;

                dynamic gps = new JObject();

                gps.lat = location.Latitude;
                gps.lng = location.Longitude;
                data.pos = gps;
                data.isSetup = false;
                // As with the other commands, true means the UID was known and the message was
                // sent, not that the camera moved.
                ioClient.emit("API.Camera.MoveManual", data);
                return true;
            }

            return false;
        }

    }
}
