/*
 * Checks the client library's parsers and list classes directly on JSON, with no server. Bad
 * fields give a null result, geometry equality treats coordinates as a set, and the profile and
 * zone lists raise events only for real changes. Entries come from site.json, so each case starts
 * from a valid record and breaks one field.
 */
using System;
using System.Device.Location;
using Newtonsoft.Json.Linq;
using SOLNODOR;
using Xunit;

namespace Tests
{
    public class ParserRulesTests
    {
        /// <summary>
        /// Rereads site.json on each call, so editing a returned object never affects another
        /// lookup.
        /// </summary>
        private static JObject Site(string list, int index)
        {
            return (JObject)JObject.Parse(System.IO.File.ReadAllText("site.json"))[list][index];
        }

        [Fact]
        public void ParsersGiveNullOnBadInput()
        {
            var camera = Site("cameras", 0);
            // -400 is rejected while -360 is still accepted and gives a course of 0.
            camera["orientation"]["pan"] = -400;
            Camera.Parse(camera, out var badCamera);
            Assert.Null(badCamera);
            camera["orientation"]["pan"] = -360;
            Camera.Parse(camera, out var goodCamera);
            Assert.Equal(0, goodCamera.Location.Course);

            var radar = Site("radars", 0);
            // Latitude 91 lies outside -90 to 90 and makes the radar invalid.
            radar["location"]["lat"] = 91;
            Radar.Parse(radar, out var badRadar);
            Assert.Null(badRadar);

            var zone = Site("zones", 1);
            ((JObject)zone["alarm"]).Remove("severity");
            AlarmZone.Parse(zone, out var badZone);
            Assert.Null(badZone);

            // Every field is present but the tail is empty, which alone makes the target invalid.
            var target = JObject.Parse("{'uid':'t','speed':1,'severity':1,'distance':1,'conf':1,'type':'Car','srcUid':[],'tail':[]}");
            Target.Parse(target, out var badTarget);
            Assert.Null(badTarget);
        }

        [Fact]
        public void GeometryEqualityIgnoresOrderAndRepeatsOnly()
        {
            GeoCoordinate a = new GeoCoordinate(45, 9), b = new GeoCoordinate(45.1, 9), c = new GeoCoordinate(45.2, 9);
            var ab = new Geometry { coordinates = { a, b } };
            // b, a and a repeat of a equal a and b, so order and duplicates don't matter; a
            // different point or the polyline type does.
            Assert.True(ab.Equals(new Geometry { coordinates = { b, a, new GeoCoordinate(45, 9) } }));
            Assert.False(ab.Equals(new Geometry { coordinates = { a, c } }));
            Assert.False(ab.Equals(new Geometry { coordinates = { a, b }, type = Geometry.GeometryType.polyline }));
        }

        [Fact]
        public void ActiveProfileMustBeInTheList()
        {
            var profiles = new ProfileList();
            var changes = 0;
            profiles.ActiveProfileChanged += (sender, e) => changes++;
            // The active uid ghost isn't in the list, so the whole parse fails, no profile becomes
            // active and no event is raised.
            dynamic json = JObject.Parse("{'ActiveProfile':'ghost','Profiles':[{'uid':'day','name':'Day'}]}");
            Assert.False(profiles.Parse(ref json));
            Assert.Null(profiles.ActiveProfile);
            Assert.Equal(0, changes);

            json = JObject.Parse("{'ActiveProfile':'day','Profiles':[]}");
            Assert.False(profiles.Parse(ref json));
            Assert.Empty(profiles);
        }

        [Fact]
        public void ZoneRaisesChangedOnlyWhenItChanges()
        {
            var zones = new AlarmZoneList();
            var events = 0;
            zones.AlarmZoneCreated += (sender, e) => events++;
            zones.AlarmZoneChanged += (sender, e) => events++;
            zones.AlarmZoneRemoved += (sender, e) => events++;
            dynamic json = new JArray(Site("zones", 0), Site("zones", 1));
            Assert.True(zones.Parse(ref json));
            // Parsing the same two zones again must raise nothing, so the count stays at the two
            // creations.
            json = new JArray(Site("zones", 0), Site("zones", 1));
            Assert.True(zones.Parse(ref json));
            Assert.Equal(2, events);

            var alarmed = Site("zones", 1);
            // Changing alarmedClass alone counts as a change and raises one AlarmZoneChanged.
            alarmed["alarmedClass"] = 2;
            json = new JArray(Site("zones", 0), alarmed);
            Assert.True(zones.Parse(ref json));
            Assert.Equal(3, events);
            Assert.Equal(2, zones["zone-2"].AlarmedClass);
        }
    }
}
