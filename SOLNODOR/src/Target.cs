using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Device.Location;

namespace SOLNODOR
{
    public enum TrackType : byte
    {
        Generic = 0,
        Human = 1,
        Car = 2,
        Animal = 3,
    }


    public class Target
    {
        /// <summary>
        /// Target Unique ID
        /// </summary>
        public string UID { get; protected set; }

         /// <summary>
        /// Target Fusion status
        /// </summary>
        public Boolean Fused { get; protected set; }

        /// <summary>
        /// List containing the unique sensor identifier of the sensors generating the target
        /// </summary>
        public List<string> ParentSensors { get; protected set; }

        /// <summary>
        /// List of target past positions 
        /// </summary>
        public List<GeoCoordinate> Tail { get; protected set; }

        /// <summary>
        /// List of target past positions and timestamp
        /// </summary>
        public List<GeoCoordinate> TrackData { get; protected set; }

        /// <summary>
        /// Target creation time
        /// </summary>
        public DateTime CreationTime { get; protected set; }
        
        /// <summary>
        /// Target last position timestamp
        /// </summary>
        public DateTime Lastupdate { get; protected set; }
        
        /// <summary>
        /// Target current position (latitude, longitude and altitude)
        /// </summary>
        public GeoCoordinate CurrentPosition { get; protected set; }

        /// <summary>
        /// Ground Angle in degrees (0-360)
        /// </summary>
        public double Angle { get; protected set; }

        /// <summary>
        /// Speed in m/sec  (0 to 50)
        /// </summary>
        public double Speed { get; protected set; }
       
        /// <summary>
        /// Target classification
        /// </summary>
        public TrackType Type { get; protected set; }

        /// <summary>
        /// Target severity (a number from 0 to 100) used for the identification of the false positive.
        /// </summary>
        public int Severity { get; protected set; }

        /// <summary>
        /// Target distance from  Mass_Server
        /// </summary>
        public double Distance { get; protected set; }

        /// <summary>
        /// Target confidence (a number from 0 to 100) representing the probability of the target to belong to the AOI.
        /// </summary>
        public double Confidence { get; protected set; }

        /// <summary>
        /// CreationTime is the local time the object is built, not a server timestamp. Tail starts
        /// empty so Parse can append to it.
        /// </summary>
        internal Target()
        {
            this.CreationTime = DateTime.Now;
            this.Tail = new List<GeoCoordinate>();
        }

        /// <summary>
        /// Builds a Target from one server JSON object. On any missing field or failed cast the
        /// out value is null, so callers must check for null before using it.
        /// </summary>
        internal static void Parse(dynamic json, out Target tmp_track)
        {
            
            try
            {
                //ASSEGNAZIONI SENZA PARSE
                tmp_track = new Target();
                tmp_track.UID = (string)json.uid;
                tmp_track.Speed = (double)json.speed;
                tmp_track.Severity = (int)json.severity;
                tmp_track.Distance = (double)json.distance;
                tmp_track.Confidence = (double)json.conf;
                // Every target parsed from the server is marked as fused; nothing in the parse
                // reads a fused flag from the JSON.
                tmp_track.Fused = true;


                //declassification for future update
                try
                {
                    // An unknown or missing type string falls back to Generic instead of failing
                    // the target. Enum.Parse also accepts numeric strings, so "7" parses to a
                    // TrackType value that has no name.
                    tmp_track.Type = (TrackType)Enum.Parse(typeof(TrackType), (string)json.type);
                }
                catch { tmp_track.Type = TrackType.Generic; }


                tmp_track.ParentSensors = new List<string>();
                // srcUid and tail must be present and enumerable, otherwise the foreach throws and
                // the target is dropped.
                foreach (var item in json.srcUid)
                {
                    tmp_track.ParentSensors.Add((string)item);
                }
                foreach (var item in json.tail)
                {
                    double acc_lat;
                    double acc_lng;
                    double acc_alt;
                    acc_lat = (double)item.lat;
                    acc_lng = (double)item.lng;
                    acc_alt = (double)item.alt;
                    tmp_track.Tail.Add(new GeoCoordinate(acc_lat, acc_lng, acc_alt));
                }
                // Tail.Last() throws on an empty tail array, so a target with no positions fails
                // the whole parse and comes back null rather than without a position.
                tmp_track.CurrentPosition = tmp_track.Tail.Last();
                tmp_track.Lastupdate = DateTime.Now;


            }
            catch (Exception)
            {
                
                tmp_track = null;
                
            }
        }

        /// <summary>
        /// Copies only the trail, sensors and position into the existing object. Speed, severity,
        /// distance, confidence and type keep their first parsed values, and CreationTime is
        /// preserved.
        /// </summary>
        internal bool Update(Target track)
        {
            // Fresh lists are made so this target does not share list instances with the incoming
            // one.
            this.Tail = new List<GeoCoordinate>(track.Tail);
            this.ParentSensors = new List<string>(track.ParentSensors);
            this.CurrentPosition = track.CurrentPosition;
            this.Lastupdate = DateTime.Now;
            return true;
        }
    }
}
