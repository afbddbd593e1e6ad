/*
 * Exercises the IVxApiSvc service against VXSystem: login rules and the licence check, retrying
 * logins, event subscription and injection, per-user saved data, and reactions to offline and
 * online notifications. Services come from Service. Tests that need a licence set the static
 * VXSystem.LicensedForTests switch, which Dispose clears after every test. Each test uses its own
 * host name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MassCommon;
using MassCommon.Services.VxApi;
using MassCommon.Services.VxApi.Types;
using VxSdkNet;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One class, so that the licence switch of the SDK stand-in is never changed under another test
    /// </summary>
    public class VxApiTests : IDisposable
    {
        private static IVxApiSvc Service()
        {
            return CommonModuleTests.LoadModule().Resolve<IVxApiSvc>();
        }

        private static VxInfo Info(string host, string user = "admin")
        {
            return new VxInfo { Host = host, Port = 443, Username = user, Password = "pw" };
        }

        /// <summary>
        /// An active-situation event whose property values are JSON strings in quotes; the received
        /// event is expected to carry them without the quotes.
        /// </summary>
        private static VxNewEvent AlarmEvent(string name)
        {
            var evt = new VxNewEvent { SituationType = Const.SituationTypeActive, GeneratorDeviceId = "mass", SourceDeviceId = "zone-1", Time = DateTime.UtcNow };
            evt.Properties.Add(new KeyValuePair<string, string>(Const.EventIdKey, "\"42\""));
            evt.Properties.Add(new KeyValuePair<string, string>(Const.NameKey, "\"" + name + "\""));
            evt.Properties.Add(new KeyValuePair<string, string>(Const.SeverityKey, "\"80\""));
            return evt;
        }

        public void Dispose()
        {
            // xUnit disposes the class after each test, so a test that turns the licence on can't
            // leave it on for the next one.
            VXSystem.LicensedForTests = false;
        }

        [Fact]
        public async Task LoginIsRefusedWithoutLicenceAndRetriesForever()
        {
            var vx = Service();
            // A blank host, a zero port and a user without a password are each refused without an
            // attempt, so LoginResult stays null.
            foreach (var invalid in new[] { Info(" "), new VxInfo { Host = "vx", Port = 0, AuthToken = "t" }, new VxInfo { Host = "vx", Port = 443, Username = "admin" } })
                await vx.Login(invalid);
            Assert.Null(vx.LoginResult);

            await vx.Login(Info("vx-licence"));
            // With the licence off, the system answers with this code and the service stays logged
            // out.
            Assert.Equal("VALUE_LICENSE_REQUIRED", vx.LoginResult);
            Assert.False(vx.IsLoggedIn);

            var stopped = Service();
            // LoginForever returns while retrying goes on, as the later wait for vx shows.
            await vx.LoginForever(Info("vx-licence"));
            await stopped.LoginForever(Info("vx-licence"));
            // Once stopped has had an answer, its Logout starts but is awaited only after the
            // licence is on: vx then logs in while stopped stays logged out.
            Site.Until(() => stopped.LoginResult != null);
            var logout = stopped.Logout();
            VXSystem.LicensedForTests = true;
            Site.Until(() => vx.IsLoggedIn, 15);
            await logout;
            Assert.False(stopped.IsLoggedIn);
        }

        [Fact]
        public async Task LoginByPasswordOrTokenThenLogout()
        {
            VXSystem.LicensedForTests = true;
            var vx = Service();
            await vx.Login(Info("vx-login"));
            Assert.True(vx.IsLoggedIn);
            // An empty LoginResult marks success.
            Assert.Equal("", vx.LoginResult);
            await vx.Logout();
            Assert.False(vx.IsLoggedIn);
            Assert.Null(await vx.GetUser());

            await vx.Login(new VxInfo { Host = "vx-login", Port = 443, AuthToken = "token-1" });
            // After a token login, the user is reported under the token's value.
            Assert.Equal("token-1", (await vx.GetUser()).Name);
        }

        [Fact]
        public async Task InjectedAlmelorEventsComeBackWhileSubscribed()
        {
            VXSystem.LicensedForTests = true;
            var vx = Service();
            var received = new List<VxEvent>();
            vx.VxEventSent += (sender, e) => received.Add(e);
            await vx.Login(Info("vx-events"));
            await vx.SubscribeToAlmelorVxEvents();

            // A second client, logged in as observer, must list exactly the situation types
            // registered by the subscription.
            var system = new VXSystem("vx-events", 443, true, "");
            system.Login("observer", "pw");
            Assert.Equal(Const.AlmelorSituationTypes, system.GetSituations(null).ConvertAll(s => s.Type));

            await vx.InjectEvent(AlarmEvent("Gate"));
            // An event without the id, name and severity properties is not passed on, so only the
            // Gate event arrives.
            await vx.InjectEvent(new VxNewEvent { SituationType = Const.SituationTypeActive, Time = DateTime.UtcNow });
            var evt = Assert.Single(received);
            Assert.Equal("42", evt.EventIdValue);
            Assert.Equal("Gate", evt.NameValue);
            Assert.Equal("80", evt.SeverityValue);
            // A severity value of 80 is expected to give an EventSeverity of 5.
            Assert.Equal(5, evt.EventSeverity);
            Assert.True(evt.IsActive);

            await vx.UnsubscribeFromAlmelorVxEvents();
            // After unsubscribing, injected events no longer reach VxEventSent.
            await vx.InjectEvent(AlarmEvent("Yard"));
            Assert.Single(received);
        }

        [Fact]
        public async Task SavedDataIsPrivateToItsUser()
        {
            VXSystem.LicensedForTests = true;
            var vx = Service();
            var other = Service();
            await vx.Login(Info("vx-data"));
            await other.Login(Info("vx-data", "guest"));

            await vx.SaveData("layout", new List<string> { "zone-1" });
            // The second save replaces the first under the same key.
            await vx.SaveData("layout", new List<string> { "zone-1", "zone-2" });
            Assert.Equal(new[] { "zone-1", "zone-2" }, await vx.GetData<List<string>>("layout"));
            // Another user on the same host gets null for that key.
            Assert.Null(await other.GetData<List<string>>("layout"));
        }

        [Fact]
        public async Task UserAndConnectionFollowTheSystem()
        {
            VXSystem.LicensedForTests = true;
            var vx = Service();
            var online = new List<bool>();
            var received = 0;
            vx.ConnectionChanged += (sender, state) => online.Add(state);
            vx.VxEventSent += (sender, evt) => received++;
            await vx.Login(Info("vx-online"));
            await vx.SubscribeToAlmelorVxEvents();
            Assert.Equal("admin", (await vx.GetUser()).Name);

            // While offline, GetUser gives null and the injected event is not delivered; after
            // going online the next one is, so one event arrives and the connection reports false,
            // then true.
            VXSystem.RaiseInternalEvent("vx-online", 443, InternalEvent.EventType.API_OFFLINE_ERROR);
            Assert.Null(await vx.GetUser());
            await vx.InjectEvent(AlarmEvent("Gate"));
            VXSystem.RaiseInternalEvent("vx-online", 443, InternalEvent.EventType.API_ONLINE);
            await vx.InjectEvent(AlarmEvent("Gate"));

            Assert.Equal(new[] { false, true }, online);
            Assert.Equal(1, received);
        }
    }
}
