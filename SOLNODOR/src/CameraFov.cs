/*
 * Turns a dynamic JSON-like object into a read-only camera field-of-view record holding a uid, a
 * time, a list of vertex coordinates, a target position and a solicited flag. Only Parse writes
 * these properties, and it reports failure by handing back null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;

namespace SOLNODOR
{
    public class CameraFov
    {
        #region Properties
        public string UID { get; private set; }
        public double Timestamp { get; private set; }
        public List<GeoCoordinate> Vertices { get; private set; }
        public GeoCoordinate TargetPosition { get; private set; }
        public bool Solicited { get; private set; }
        #endregion

        #region Internal Functionality
        /// <summary>
        /// Any missing member or failed conversion throws inside the try and leaves tmp_fov null,
        /// so callers must null-check the result rather than catch.
        /// </summary>
        internal static void Parse(dynamic json, out CameraFov tmp_fov)
        {
            try
            {
                tmp_fov = new CameraFov();
                tmp_fov.UID = json.uid;
                tmp_fov.Timestamp = json.time;
                tmp_fov.Vertices = new List<GeoCoordinate>();

                // Vertices keep the order of json.vertices, and an empty array gives an empty list
                // rather than a failure.
                foreach (var vertex in json.vertices)
                {
                    double lat = vertex.lat;
                    double lng = vertex.lng;
                    double alt = vertex.alt;
                    tmp_fov.Vertices.Add(new GeoCoordinate(lat, lng, alt));
                }

                // GeoCoordinate throws for a latitude outside -90..90 or a longitude outside
                // -180..180, so a target or vertex with lat 95 makes the whole parse return null.
                tmp_fov.TargetPosition = new GeoCoordinate((double)json.targetPos.lat, (double)json.targetPos.lng, (double)json.targetPos.alt);
                tmp_fov.Solicited = json.solicited;
            }
            catch (Exception)
            {
                tmp_fov = null;
            }
        }
        #endregion
    }
}
