// Stand-in for the tracking server that MassClient talks to (the real one commands radars and
// cameras): it serves a site file's sensors, zones and profiles over a WebSocket at path "/",
// with Basic authentication against the site's users, and answers the client's requests.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace MassServer
{
    public class TrackingServer
    {
        private readonly JObject site;
        private readonly WebSocketServer server;

        /// <param name="siteJson">users, cameras, radars, zones and profiles</param>
        public TrackingServer(string siteJson, int port)
        {
            site = JObject.Parse(siteJson);
            server = new WebSocketServer(IPAddress.Loopback, port) { ReuseAddress = true };
            server.AuthenticationSchemes = WebSocketSharp.Net.AuthenticationSchemes.Basic;
            server.Realm = "MassServer";
            server.UserCredentialsFinder = id =>
            {
                var password = (string)site["users"]?[id.Name];
                return password == null ? null : new WebSocketSharp.Net.NetworkCredential(id.Name, password);
            };
            server.AddWebSocketService<Session>("/", session => session.Server = this);
        }

        public void Start()
        {
            server.Start();
        }

        public void Stop()
        {
            server.Stop();
        }

        /// <summary>
        /// Sends a line [NAME, PAYLOAD] to every client as it is; anything else is refused
        /// </summary>
        public bool Push(string line)
        {
            try
            {
                if (JToken.Parse(line) is JArray array && array.Count == 2 && array[0].Type == JTokenType.String)
                {
                    Broadcast(line);
                    return true;
                }
            }
            catch (JsonReaderException)
            {
            }
            Console.WriteLine("not a [NAME, PAYLOAD] array: " + line);
            return false;
        }

        private void Broadcast(string line)
        {
            server.WebSocketServices["/"].Sessions.Broadcast(line);
        }

        private static string Message(string name, JToken payload)
        {
            return new JArray(name, payload).ToString(Formatting.None);
        }

        private void Handle(Session session, string name, JToken payload)
        {
            lock (site)
            {
                var camera = site["cameras"].FirstOrDefault(c => (string)c["uid"] == (string)(payload as JObject)?["uid"]);
                switch (name)
                {
                    case "AddUser":
                        Console.WriteLine("AddUser " + payload);
                        break;
                    case "API.Refresh":
                        session.Emit("API.Cameras.UPD", site["cameras"]);
                        session.Emit("API.Radars.UPD", site["radars"]);
                        session.Emit("API.Zones.UPD", site["zones"]);
                        session.Emit("API.Profile.UPD", site["profiles"]);
                        break;
                    case "SelectProfile":
                        if (site["profiles"]["Profiles"].Any(p => (string)p["uid"] == (string)payload))
                        {
                            site["profiles"]["ActiveProfile"] = (string)payload;
                            Broadcast(Message("API.Profile.UPD", site["profiles"]));
                        }
                        break;
                    case "API.Cameras.SET.autoTrack":
                        foreach (var each in site["cameras"])
                            each["autoTrack"] = (bool)payload["value"];
                        Broadcast(Message(name, new JObject { ["value"] = (bool)payload["value"] }));
                        break;
                    case "API.Camera.SET.autoTrack":
                        if (camera == null)
                            break;
                        camera["autoTrack"] = (bool)payload["value"];
                        Broadcast(Message("API.Cameras.UPD.autoTrack", new JArray(new JObject { ["uid"] = camera["uid"], ["value"] = camera["autoTrack"] })));
                        break;
                    case "API.Camera.MoveManual":
                        if (camera != null)
                            Broadcast(Message("API.Camera.UPD.View", TurnTowards(camera, (double)payload["pos"]["lat"], (double)payload["pos"]["lng"])));
                        break;
                }
            }
        }

        /// <summary>
        /// Points the camera at the position; its view is the camera and the two corners of its
        /// field of view, fov degrees wide around the bearing, at the position's distance
        /// </summary>
        private static JObject TurnTowards(JToken camera, double lat, double lng)
        {
            double lat1 = Radians((double)camera["location"]["lat"]), lng1 = Radians((double)camera["location"]["lng"]);
            double lat2 = Radians(lat), dLng = Radians(lng) - lng1;
            double bearing = Math.Atan2(Math.Sin(dLng) * Math.Cos(lat2), Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLng));
            double h = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLng / 2), 2);
            double distance = 2 * Math.Asin(Math.Sqrt(h));
            camera["orientation"]["pan"] = (bearing * 180 / Math.PI + 360) % 360;

            var vertices = new JArray(Point(lat1, lng1, (double)camera["location"]["alt"]));
            foreach (var side in new[] { -0.5, 0.5 })
            {
                double course = bearing + Radians(side * (double)camera["fov"]);
                double cornerLat = Math.Asin(Math.Sin(lat1) * Math.Cos(distance) + Math.Cos(lat1) * Math.Sin(distance) * Math.Cos(course));
                double cornerLng = lng1 + Math.Atan2(Math.Sin(course) * Math.Sin(distance) * Math.Cos(lat1), Math.Cos(distance) - Math.Sin(lat1) * Math.Sin(cornerLat));
                vertices.Add(Point(cornerLat, cornerLng, 0));
            }
            return new JObject
            {
                ["uid"] = camera["uid"],
                ["time"] = (double)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["vertices"] = vertices,
                ["targetPos"] = Point(lat2, Radians(lng), 0),
                ["solicited"] = true
            };
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private static JObject Point(double lat, double lng, double alt)
        {
            return new JObject { ["lat"] = lat * 180 / Math.PI, ["lng"] = (lng * 180 / Math.PI + 540) % 360 - 180, ["alt"] = alt };
        }

        private class Session : WebSocketBehavior
        {
            public TrackingServer Server;

            protected override void OnMessage(MessageEventArgs e)
            {
                var data = (JArray)JObject.Parse(e.Data)["data"];
                Server.Handle(this, (string)data[0], data[1]);
            }

            public void Emit(string name, JToken payload)
            {
                Send(Message(name, payload));
            }
        }
    }
}
