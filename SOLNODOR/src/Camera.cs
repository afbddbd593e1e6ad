using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Device.Location;
using WebSocketSharp;

namespace SOLNODOR
{
    /// <summary>
    /// The Camera is an extenstion of the Sensor class 
    /// and provides data members, methods, and functionality required to implemt Camera specific functionality
    /// </summary>
    public class Camera : Sensor
    {
        /// <summary>
        /// Defines the horizontal Field Of View of the camera (from camera left boundary on the left to camera right boundary on the right). 
        /// The lower the number, the narrower the field of view; the higher the number, the wider the field of view.  
        /// </summary>
        public double FOV { get; protected set; }

        /// <summary>
        /// Gets the user name used to access the camera object (Read only).
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// Gets the password used to access the camera object (Read Only).
        /// </summary>
        public string Password { get; protected set; }
		
		/// <summary>
        /// Defines the Tracking property.  When tracking is true the camera will always point at the lead actor (robot, UAS, or USV).  
        /// Otherwise the camera will maintain a fixed orientation based on the user's parameters defined in the configuration file.
        /// </summary>
        public bool Tracking { get; internal set; }

        /// <summary>
        /// Default Constructor.  
        /// Initializes all data members to their default values.
        /// </summary>
        public Camera() : base()
        {
            Type = SensorType.Camera;
        }
        /// <summary>
        /// Parse a passed JSON object and return a new simulator Camera object
        /// </summary>
        /// <param name="json">A JSON encoding of a Camera Sensor</param>
        /// <param name="tmp_camera">A simulator Camera Object that reflects the input JSON data, or null if parsing failed.</param>
        internal static void Parse(dynamic json, out Camera tmp_camera)
        {
            // Any missing field, failed cast or out-of-range coordinate lands in the catch.
            try
            {
                tmp_camera               = new Camera();
                tmp_camera.Enabled       = (bool)json.enabled;
                tmp_camera.UID           = (string)json.uid;
                tmp_camera.Name          = (string)json.name;
                double lat               = (double)json.location.lat;
                double lng               = (double)json.location.lng;
                double alt               = (double)json.location.alt;
                double pan               = (double)json.orientation.pan;
                // The coordinate must exist before its Course is set, which is why this comes
                // before the pan is applied.
                tmp_camera.Location      = new GeoCoordinate(lat, lng, alt);
                // Wraps the pan angle into GeoCoordinate's 0 to 360 course range; -90 becomes 270
                // and 450 becomes 90. A pan below -360 stays negative, so the Course setter throws
                // and the whole parse yields null.
                tmp_camera.Location.Course = (pan + 360) % 360;
                tmp_camera.Color         = (string)json.style.color;
                // The flag arrives as a string, so "True" and "TRUE" also count as connected and
                // any other text means not connected. A missing value throws and yields null.
                tmp_camera.Connected     = ( (string)json.connected ).ToLower() == "true";
                tmp_camera.IP            = (string)json.IpAddress;
                tmp_camera.FOV           = (double)json.fov;
                tmp_camera.UserName      = (string)json.userName;
                tmp_camera.Password      = (string)json.password;
                tmp_camera.Tracking      = (bool)json.autoTrack;
            }
            catch (Exception)
            {
                // Callers must check for null, never a partly filled camera.
                tmp_camera = null;
            }
        }


    }
}
