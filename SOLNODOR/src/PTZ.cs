/*
 * Holds pan, tilt and zoom as three settable doubles.
 */
namespace SOLNODOR
{
    internal class PTZ
    {
        public double Pan { get; set; }
        public double Tilt { get; set; }
        public double Zoom { get; set; }
    }
}
