using ValraRa.Extra;
using Valve.VR;
using Xunit;

namespace ValraRa.Tests
{
    /// <summary>
    /// The headset's rotation is turned into yaw (X), pitch (Y) and roll (Z) in degrees.
    /// </summary>
    public class OpenVRAdapterTests
    {
        // A quarter turn about an axis has w = cos 45° and sin 45° on that axis.
        [Theory]
        [InlineData(1, 0, 0, 0, 0, 0, 0)]
        [InlineData(0.70710678, 0, 0, 0.70710678, 90, 0, 0)]
        [InlineData(0.70710678, 0.70710678, 0, 0, 0, 0, 90)]
        [InlineData(0.70710678, 0, 0.70710678, 0, 0, 90, 0)]
        public void EulerAnglesOfQuarterTurns(double w, double x, double y, double z, double yaw, double pitch, double roll)
        {
            var q = new HmdQuaternion_t { w = w, x = x, y = y, z = z };

            Vector3 angles = OpenVRAdapter.ToEulerAngles(q);

            Assert.Equal(yaw, angles.X, 0.01);
            Assert.Equal(pitch, angles.Y, 0.01);
            Assert.Equal(roll, angles.Z, 0.01);
        }

        [Fact]
        public void InitFailsWithoutVRRuntime()
        {
            Assert.False(new OpenVRAdapter().Init());
        }
    }
}
