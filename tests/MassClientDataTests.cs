/*
 * Drives a MassClient against the test site through the Site helper and checks how it turns server
 * pushes into its sensor, zone, profile and target collections and its events. Each test starts
 * from Connected, which waits for the initial state. It then pushes JSON lines and waits on a
 * condition that shows the client has handled them, before asserting on the collections or on the
 * GeneralEvent records Site keeps. Requests sent from the client, such as a profile switch, camera
 * tracking or a camera move, are checked through the state the server sends back.
 */
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SOLNODOR;
using Xunit;

namespace Tests
{
    public class MassClientDataTests
    {
        /// <summary>
        /// A camera entry for the existing uid cam-1 with a different name, so pushing it updates
        /// that sensor rather than adding one; tests derive further cameras by replacing the uid.
        /// </summary>
        private const string Camera1 = "{'uid':'cam-1','name':'Gate camera 2','enabled':true,'location':{'lat':45.001,'lng':9.001,'alt':12},'orientation':{'pan':90},'style':{'color':'#f00'},'connected':'true','IpAddress':'192.0.2.11','fov':40,'userName':'v','password':'v','autoTrack':false}";

        /// <summary>
        /// Builds a target seen by radar-1; tail becomes the body of the tail array, so an empty
        /// string gives a target with no tail points, which the parser rejects.
        /// </summary>
        private static string Target(string uid, string tail)
        {
            return "{'uid':'" + uid + "','speed':1.5,'severity':60,'distance':120,'conf':90,'type':'Human','srcUid':['radar-1'],'tail':[" + tail + "]}";
        }

        /// <summary>
        /// Builds an alarm zone entry with a two-point geometry and an alarm block; only uid and
        /// name vary between calls.
        /// </summary>
        private static string Zone(string uid, string name)
        {
            return "{'type':'alarmZone','uid':'" + uid + "','name':'" + name + "','enabled':true,'geometry':{'coordinates':[{'lat':45.0,'lng':9.0},{'lat':45.1,'lng':9.1}]},"
                + "'alarm':{'enabled':true,'threshold':0.5,'severity':50,'alarmLifetime':30,'analytics':{'enabled':true,'filters':{'Person':true,'Bike':false,'Vehicle':false,'Animal':false}}}}";
        }

        /// <summary>
        /// Every test starts here: the wait holds until the initial site state is in, three
        /// sensors, two alarm zones and day as the active profile, so later counts start from that
        /// baseline.
        /// </summary>
        private static Site Connected()
        {
            var site = new Site();
            var client = site.Connect();
            Site.Until(() => client.sensors.Count == 3 && client.alarmZones.Count == 2 && client.GetActiveProfile() == "day");
            return site;
        }

        [Fact]
        public void TargetsFillTheListWhileSensorsAreKnown()
        {
            using (var site = Connected())
            {
                // Counts TargetsUpdateEvent raisings; the final assertion uses it to show that the
                // last target push raised nothing.
                var updates = 0;
                site.Client.TargetsUpdateEvent += (sender, e) => updates++;
                var point = "{'lat':45.001,'lng':9.001,'alt':0}";
                // t2 carries two tail points and "bad" none; only the two valid targets reach the
                // dictionary, and one update event covers the whole list.
                site.Push("['API.Targets.UPD.Main',[" + Target("t1", point) + "," + Target("t2", point + "," + point) + "," + Target("bad", "") + "]]", () => updates == 1);
                Assert.Equal(new[] { "t1", "t2" }, site.Client.targets.Keys.OrderBy(k => k));
                Assert.Equal(TrackType.Human, site.Client.targets["t2"].Type);

                // Emptying the camera list leaves only the radar, then emptying the radar list
                // leaves no sensors at all.
                site.Push("['API.Cameras.UPD',[]]", () => site.Client.sensors.Count == 1);
                site.Push("['API.Radars.UPD',[]]", () => site.Client.sensors.Count == 0);
                // With no sensors known this target list must be ignored; having no handled
                // condition, Push just sleeps before the count is checked.
                site.Push("['API.Targets.UPD.Main',[]]");
                Assert.Equal(1, updates);
            }
        }

        [Fact]
        public void AlarmsReachTheCallerAndBadOnesDoNot()
        {
            using (var site = Connected())
            {
                // Alarm events recorded before this test's pushes; Skip(before) looks only at the
                // new ones.
                var before = site.Seen(GeneralEventCode.AlarmStateChanged).Count;
                // An alarm with a null isAlarmed must raise nothing; the Single below fails if it
                // did.
                site.Push("['API.Zone.UPD.Alarm',{'uid':'zone-2','name':'Yard','isAlarmed':null}]");
                // alarmClass 4 is expected to come back as Alarm.Classification.Car.
                site.Push("['API.Zone.UPD.Alarm',{'uid':'zone-2','name':'Yard','isAlarmed':true,'alarmClass':4}]", () => site.Seen(GeneralEventCode.AlarmStateChanged).Count > before);
                var alarm = (Alarm)site.Seen(GeneralEventCode.AlarmStateChanged).Skip(before).Single().Data;
                Assert.Equal("zone-2", alarm.UID);
                Assert.Equal((int)Alarm.Classification.Car, alarm.AlarmClass);
            }
        }

        [Fact]
        public void MessagesPushedBackToBackAreHandledInOrder()
        {
            using (var site = Connected())
            {
                var before = site.Seen(GeneralEventCode.AlarmStateChanged).Count;
                // Fifty alarm classes cycling from 0 to 6, so a reordered or lost message shows up
                // as a mismatch in the sequence.
                var sent = Enumerable.Range(0, 50).Select(i => (int?)(i % 7)).ToList();
                foreach (var alarmClass in sent)
                    Assert.True(site.Server.Push("[\"API.Zone.UPD.Alarm\",{\"uid\":\"zone-2\",\"name\":\"Yard\",\"isAlarmed\":true,\"alarmClass\":" + alarmClass + "}]"));
                Site.Until(() => site.Seen(GeneralEventCode.AlarmStateChanged).Count == before + sent.Count);
                Assert.Equal(sent, site.Seen(GeneralEventCode.AlarmStateChanged).Skip(before).Select(e => ((Alarm)e.Data).AlarmClass));
            }
        }

        [Fact]
        public void ZoneListChangesRaiseCreatedChangedRemoved()
        {
            using (var site = Connected())
            {
                // The initial zones are zone-1 and zone-2; this list keeps zone-1, drops zone-2
                // and adds zone-3, so one change, one creation and one removal are expected, and
                // the wait is on the removal.
                site.Push("['API.Zones.UPD',[" + Zone("zone-1", "Gate") + "," + Zone("zone-3", "Pond") + "]]", () => site.Seen(GeneralEventCode.AlarmZoneRemoved).Count == 1);
                Assert.Equal("zone-1", ((AlarmZone)site.Seen(GeneralEventCode.AlarmZoneChanged).Single().Data).UID);
                // Last is used because the initial zones were recorded as created too.
                Assert.Equal("zone-3", ((AlarmZone)site.Seen(GeneralEventCode.AlarmZoneCreated).Last().Data).UID);
                Assert.Equal("zone-2", ((AlarmZone)site.Seen(GeneralEventCode.AlarmZoneRemoved).Single().Data).UID);
                Assert.Equal(new[] { "zone-1", "zone-3" }, site.Client.alarmZones.Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void SensorListsAddReplaceAndRemove()
        {
            using (var site = Connected())
            {
                var camera3 = Camera1.Replace("cam-1", "cam-3");
                // The list replaces all cameras: cam-1 is renamed, cam-3 is new and the other
                // initial camera drops out.
                site.Push("['API.Cameras.UPD',[" + Camera1 + "," + camera3 + "]]", () => site.Client.sensors.ContainsKey("cam-3"));
                Assert.Equal("Gate camera 2", site.Client.sensors["cam-1"].Name);
                Assert.Contains(site.Seen(GeneralEventCode.SensorStateChanged), e => ((Sensor)e.Data).UID == "cam-1");
                // Three creations from the initial site plus one for cam-3.
                Assert.Equal(4, site.Seen(GeneralEventCode.SensorCreated).Count);

                // Three removals in all: the initial camera dropped by the previous push, then
                // cam-1 and cam-3.
                site.Push("['API.Cameras.UPD',[]]", () => site.Seen(GeneralEventCode.SensorRemoved).Count == 3);
                Assert.Equal("radar-1", site.Client.sensors.Keys.Single());
                Assert.All(site.Seen(GeneralEventCode.SensorRemoved), e => Assert.IsType<Camera>(e.Data));
            }
        }

        [Fact]
        public void ProfilesSelectAddChangeAndRemove()
        {
            using (var site = Connected())
            {
                // A true result only means the request was accepted; the change is seen once the
                // server answers, hence the wait.
                Assert.True(site.Client.SetActiveProfile("night"));
                Site.Until(() => site.Client.GetActiveProfile() == "night");
                Assert.Equal("night", ((Profile)site.Seen(GeneralEventCode.ActiveProfileChanged).Last().Data).UID);

                // The list renames night, adds eve and leaves out day, so one profile each is
                // changed, created and removed while night stays active.
                site.Push("['API.Profile.UPD',{'ActiveProfile':'night','Profiles':[{'uid':'night','name':'Night shift'},{'uid':'eve','name':'Evening'}]}]",
                    () => site.Seen(GeneralEventCode.ProfileRemoved).Count == 1);
                Assert.Equal("day", ((Profile)site.Seen(GeneralEventCode.ProfileRemoved).Single().Data).UID);
                Assert.Equal("Night shift", ((Profile)site.Seen(GeneralEventCode.ProfileChanged).Single().Data).Name);
                Assert.Equal("eve", ((Profile)site.Seen(GeneralEventCode.ProfileCreated).Last().Data).UID);
            }
        }

        [Fact]
        public void CameraTrackingFollowsTheServer()
        {
            using (var site = Connected())
            {
                // Camera objects taken before any change; the last wait checks these instances, so
                // it passes only if tracking updates land on the same objects held in the sensor
                // list.
                var cameras = site.Client.sensors.Values.OfType<Camera>().ToList();
                // An unknown uid is refused at once with false.
                Assert.False(site.Client.CameraTrackingSet("nope", true));
                Assert.True(site.Client.CameraTrackingSet("cam-1", true));
                Site.Until(() => ((Camera)site.Client.sensors["cam-1"]).Tracking);
                // An autoTrack update for a camera the client doesn't know must change nothing.
                site.Push("['API.Cameras.UPD.autoTrack',[{'uid':'cam-9','value':true}]]");
                Assert.True(site.Client.CameraTrackingSet("cam-1", false));
                Site.Until(() => !((Camera)site.Client.sensors["cam-1"]).Tracking);

                Assert.True(site.Client.AllCamerasTrackingSet(false));
                Site.Until(() => cameras.All(c => !c.Tracking));
            }
        }

        [Fact]
        public void CameraMoveAnswersWithTheFieldOfView()
        {
            using (var site = Connected())
            {
                // Set by the first CameraFovUpdateEvent after the move request.
                CameraFov fov = null;
                site.Client.CameraFovUpdateEvent += (sender, e) => fov = e;
                Assert.False(site.Client.CameraMove("nope", new GeoCoordinate(45.002, 9.001)));
                Assert.True(site.Client.CameraMove("cam-1", new GeoCoordinate(45.002, 9.001)));
                Site.Until(() => fov != null);

                Assert.Equal("cam-1", fov.UID);
                // Solicited is expected to be set on the answer to this client's own move request.
                Assert.True(fov.Solicited);
                Assert.Equal(3, fov.Vertices.Count);
                Assert.Equal(45.002, fov.TargetPosition.Latitude, 6);
                Assert.Equal(9.001, fov.TargetPosition.Longitude, 6);
                // The two outer vertices lie on either side of the target's longitude, so the view
                // spans the requested point.
                Assert.True(fov.Vertices[1].Longitude < 9.001 && fov.Vertices[2].Longitude > 9.001);
            }
        }

        [Fact]
        public void LookUpsFindUidsAndNames()
        {
            using (var site = Connected())
            {
                var client = site.Client;
                // Names and uids come from the initial site state; a name or uid that isn't there
                // gives null, as the last two checks show.
                Assert.Equal("cam-1", client.GetEntityUid(EntityType.Sensor, "Gate camera"));
                Assert.Equal("zone-2", client.GetEntityUid(EntityType.AlarmZone, "Yard"));
                Assert.Equal("night", client.GetEntityUid(EntityType.Profile, "Night"));
                Assert.Equal("North radar", client.GetEntityName(EntityType.Sensor, "radar-1"));
                Assert.Equal("Gate", client.GetEntityName(EntityType.AlarmZone, "zone-1"));
                Assert.Equal("Day", client.GetEntityName(EntityType.Profile, "day"));
                Assert.Null(client.GetEntityUid(EntityType.Profile, "Dusk"));
                Assert.Null(client.GetEntityName(EntityType.Sensor, "nope"));
            }
        }

        [Fact]
        public void TraceLogGoesToTheLoopbackPort()
        {
            // The receiver is bound to loopback port 9050 before the client exists, so the first
            // trace line after EnableLog is caught; if the port is taken, the constructor throws
            // and the test fails.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9050)))
            using (var site = Connected())
            {
                // Receive throws after five seconds without a datagram, which fails the test
                // instead of hanging it.
                udp.Client.ReceiveTimeout = 5000;
                site.Client.EnableLog = true;
                Assert.True(site.Server.Push("[\"API.Zone.UPD.Alarm\",{\"uid\":\"zone-2\",\"name\":\"Yard\",\"isAlarmed\":false}]"));
                var from = new IPEndPoint(IPAddress.Any, 0);
                var line = Encoding.ASCII.GetString(udp.Receive(ref from));
                Assert.Contains("MassClient:: ioClient: API.Zones.UPD.Alarm", line);
            }
        }
    }
}
