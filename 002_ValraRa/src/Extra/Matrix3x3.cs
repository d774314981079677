using System;

namespace ValraRa.Extra
{
    /// <summary>
    /// A rotation matrix built from yaw, pitch and roll in degrees. Axes: X right, Y up, Z
    /// forward. The rotations are applied about the fixed world axes in this order: yaw about the
    /// vertical Y axis (positive turns right), then pitch about the X axis (positive raises the
    /// nose), then roll about the Z axis (positive raises the right side), so M = Roll * Pitch *
    /// Yaw. Read the other way this is roll, then pitch, then yaw about the body's own (tilted)
    /// vertical axis, which is how a game's local yaw is given.
    /// </summary>
    public class Matrix3x3
    {
        private readonly double[,] m;

        public Matrix3x3(float yaw, float pitch, float roll)
        {
            double y = yaw * Math.PI / 180.0, p = pitch * Math.PI / 180.0, r = roll * Math.PI / 180.0;
            double[,] yawM = { { Math.Cos(y), 0, Math.Sin(y) }, { 0, 1, 0 }, { -Math.Sin(y), 0, Math.Cos(y) } };
            double[,] pitchM = { { 1, 0, 0 }, { 0, Math.Cos(p), Math.Sin(p) }, { 0, -Math.Sin(p), Math.Cos(p) } };
            double[,] rollM = { { Math.Cos(r), -Math.Sin(r), 0 }, { Math.Sin(r), Math.Cos(r), 0 }, { 0, 0, 1 } };
            m = Multiply(rollM, Multiply(pitchM, yawM));
        }

        /// <summary>
        /// The world heading in degrees, in (-180, 180]: the rotated forward vector (the third
        /// column) projected on the horizontal plane. A pure yaw returns that yaw.
        /// </summary>
        public double GetGlobalYaw()
        {
            double yaw = Math.Atan2(m[0, 2], m[2, 2]) * 180.0 / Math.PI;
            return yaw <= -180.0 ? yaw + 360.0 : yaw;
        }

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            double[,] c = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        c[i, j] += a[i, k] * b[k, j];
            return c;
        }
    }
}
