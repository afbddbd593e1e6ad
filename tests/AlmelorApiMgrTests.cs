/*
 * Drives the Almelor manager service, resolved from the loaded module, against a test site's
 * server. The first test starts the service and waits for the initial snapshot. It then pushes an
 * alarm for zone-2, and after that a zone list holding only the first zone of site.json, checking
 * that the manager follows both. It ends by checking that Stop leaves the service disconnected
 * with no client. The second test checks that a blank password is refused.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MassCommon.Services.AlmelorApiMgr;
using SOLNODOR;
using Xunit;

namespace Tests
{
    public class AlmelorApiMgrTests
    {
        [Fact]
        public void StartFollowsTheServerUntilStop()
        {
            using (var site = new Site())
            {
                var manager = CommonModuleTests.LoadModule().Resolve<IAlmelorApiMgrSvc>();
                var statuses = new List<StatusEventCode>();
                var alarms = new List<Alarm>();
                var sensors = new List<Sensor>();
                manager.StatusChanged += (sender, code) => statuses.Add(code);
                manager.ReceivedAlarm += (sender, alarm) => alarms.Add(alarm);
                manager.SensorChanged += (sender, sensor) => sensors.Add(sensor);

                manager.Start("127.0.0.1", (uint)site.Port, Site.User, Site.Password);
                Site.Until(() => manager.IsConnected && manager.GetAlarmZones().Count == 2 && sensors.Count == 3);
                // The snapshot brings exactly one status, Connected, and one alarm, for zone-1.
                Assert.Equal(StatusEventCode.Connected, Assert.Single(statuses));
                Assert.Equal("zone-1", Assert.Single(alarms).UID);

                Assert.True(site.Server.Push("[\"API.Zone.UPD.Alarm\",{\"uid\":\"zone-2\",\"name\":\"Yard\",\"isAlarmed\":true,\"alarmClass\":1}]"));
                Site.Until(() => alarms.Count == 2);
                var zones = JObject.Parse(File.ReadAllText("site.json"))["zones"];
                // The pushed list holds only zones[0], so the manager must drop zone-2 rather than
                // only add, while zone-1 stays.
                Assert.True(site.Server.Push(new JArray("API.Zones.UPD", new JArray(zones[0])).ToString(Formatting.None)));
                Site.Until(() => !manager.GetAlarmZones().ContainsKey("zone-2"));
                Assert.True(manager.GetAlarmZones().ContainsKey("zone-1"));

                manager.Stop();
                Assert.False(manager.IsConnected);
                Assert.Null(manager.AlmelorClient);
            }
        }

        [Fact]
        public void BlankFieldsAreRefused()
        {
            var manager = CommonModuleTests.LoadModule().Resolve<IAlmelorApiMgrSvc>();
            // No Site is created here, so the assertions rest on Start refusing the white-space
            // password before it makes any client.
            manager.Start("127.0.0.1", 3000, Site.User, " ");
            Assert.Null(manager.AlmelorClient);
            Assert.False(manager.IsConnected);
        }
    }
}
