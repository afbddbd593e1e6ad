using Newtonsoft.Json;
using System.Collections.Generic;
using System.Device.Location;

namespace SOLNODOR
{
    public class Geometry
    {
        #region Object Types
        public enum GeometryType
        {
            polygon = 0,
            polyline = 1
        }
        #endregion

        #region Properties
        /// <summary>
        /// The type of geometry
        /// </summary>
        public GeometryType type { get; set; }
        /// <summary>
        /// The coordinates that define the geometry
        /// </summary>
        public List<GeoCoordinate> coordinates { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initial instance of a Geometry object
        /// </summary>
        public Geometry()
        {
            // Starts with an empty list so Equals and callers can enumerate coordinates without a
            // null check.
            this.coordinates = new List<GeoCoordinate>();
        }
        #endregion

        /// <summary>
        /// Whether two Geometry instances are equal
        /// </summary>
        /// <param name="tmpGeometry">The Geometry instance to compare against</param>
        /// <returns>True if the type and coordinates match</returns>
        public bool Equals(Geometry tmpGeometry)
        {
            // Throws if tmpGeometry is null, since its members are read without a check.
            bool e = true;

            // The coordinate checks still run after a type mismatch, but e is never set back to
            // true.
            if (this.type != tmpGeometry.type)
                e = false;

            foreach (var item in this.coordinates)
            {
                // Comparison is by set membership, so order and repeats are ignored: {A, B} equals
                // {B, A, A}.
                if (tmpGeometry.coordinates.Contains(item) == false)
                    e = false;
            }

            foreach (var item in tmpGeometry.coordinates)
            {
                if (this.coordinates.Contains(item) == false)
                    e = false;
            }

            return e;
        }
    }
}
