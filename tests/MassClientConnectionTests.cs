/*
 * Checks MassClient's connection life cycle against a test site. The tests cover the snapshot
 * after connecting, a wrong password never connecting, and Disconnect clearing state with a later
 * Connect working again. They also cover the client reconnecting by itself after the server stops
 * and a new one is started.
 */
using System.Linq;
using System.Threading;
using SOLNODOR;
using Xunit;

namespace Tests
{
    public class MassClientConnectionTests
    {
        [Fact]
        public void ConnectFillsTheSnapshot()
        {
            using (var site = new Site())
            {
                var client = site.Connect();

                Site.Until(() => client.profiles.Count == 2 && client.alarmZones.Count == 2 && client.sensors.Count == 3);
                Assert.Equal(ClientStatus.Connected, client.status);
                Assert.Equal(StatusEventCode.Connected, Assert.Single(site.Statuses));
                // Each of the three sensors gives one SensorCreated and one SensorStateChanged
                // event. The two zones and the two profiles each give one creation event.
                Assert.Equal(3, site.Seen(GeneralEventCode.SensorCreated).Count);
                Assert.Equal(3, site.Seen(GeneralEventCode.SensorStateChanged).Count);
                Assert.Equal(2, site.Seen(GeneralEventCode.AlarmZoneCreated).Count);
                Assert.Equal(2, site.Seen(GeneralEventCode.ProfileCreated).Count);
                // ActiveProfileChanged is waited for on its own, since it may arrive after the
                // counts above are already met.
                Site.Until(() => site.Seen(GeneralEventCode.ActiveProfileChanged).Count == 1);
                var alarm = (Alarm)site.Seen(GeneralEventCode.AlarmStateChanged).Single().Data;
                Assert.Equal("zone-1", alarm.UID);
                Assert.True(alarm.IsAlarmed);
                Assert.Equal(1, alarm.AlarmClass);
                Assert.IsType<Radar>(client.sensors["radar-1"]);
                // A Course of 270 shows that the client sets Location.Course from the site data;
                // the GeoCoordinate setter accepts 0 to 360.
                Assert.Equal(270, client.sensors["cam-2"].Location.Course);
            }
        }

        [Fact]
        public void WrongPasswordNeverConnects()
        {
            using (var site = new Site())
            {
                var client = site.Connect("wrong");
                // A refused login raises no event to wait for, so the test sleeps a fixed 1.5
                // seconds before checking.
                Thread.Sleep(1500);
                Assert.NotEqual(ClientStatus.Connected, client.status);
                Assert.Empty(client.sensors);
            }
        }

        [Fact]
        public void DisconnectClearsAndConnectWorksAgain()
        {
            using (var site = new Site())
            {
                var client = site.Connect();
                Site.Until(() => client.sensors.Count == 3 && client.alarmZones.Count == 2);

                client.Disconnect();
                Site.Until(() => client.status == ClientStatus.Disconnected);
                Assert.Empty(client.sensors);
                Assert.Empty(client.alarmZones);
                // A second Disconnect on an already disconnected client must change nothing.
                client.Disconnect();
                Assert.Equal(ClientStatus.Disconnected, client.status);

                var before = site.Statuses.Count;
                client.Connect();
                Site.Until(() => client.status == ClientStatus.Connected && client.sensors.Count == 3);
                // The 3.5-second pause gives any duplicate status time to arrive; exactly one
                // Connected must follow the reconnect.
                Thread.Sleep(3500);
                Assert.Equal(StatusEventCode.Connected, Assert.Single(site.Statuses.Skip(before)));
            }
        }

        [Fact]
        public void ReconnectsWhenTheServerComesBack()
        {
            using (var site = new Site())
            {
                var client = site.Connect();
                Site.Until(() => client.sensors.Count == 3);

                site.Server.Stop();
                Site.Until(() => site.Statuses.Contains(StatusEventCode.Disconnected));
                // Once the server is gone, the client reports Disconnected, yet it keeps the
                // status Connecting, retrying by itself, and has already emptied its sensors.
                Assert.Equal(ClientStatus.Connecting, client.status);
                Assert.Empty(client.sensors);

                site.Server = site.StartServer();
                // Reconnecting depends on the client's own retrying, so this wait is given a
                // larger limit of 15.
                Site.Until(() => client.status == ClientStatus.Connected && client.sensors.Count == 3, 15);
            }
        }
    }
}
