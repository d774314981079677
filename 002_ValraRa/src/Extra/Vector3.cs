/*
 * A mutable three-component vector of doubles; the parameterless constructor leaves every
 * component at zero.
 */
namespace ValraRa.Extra
{
    public class Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3() { }

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
