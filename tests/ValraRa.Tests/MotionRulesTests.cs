using ValraRa.Extra;
using Xunit;

namespace ValraRa.Tests
{
    /// <summary>
    /// The rules ProfileManager.CalculateOutput applies to each frame: a component's limit, the
    /// folding of pitch and roll, and the world yaw when LocalToWorld is on.
    /// </summary>
    public class MotionRulesTests
    {
        [Theory]
        [InlineData(500f, -1f, 500f)]
        [InlineData(50f, 10f, 10f)]
        [InlineData(-50f, 10f, -10f)]
        [InlineData(5f, 10f, 5f)]
        public void ClampHoldsWithinLimitUnlessLimitIsNegative(float value, float limit, float expected)
        {
            Assert.Equal(expected, Helpers.Clamp(value, limit));
        }

        [Theory]
        [InlineData(190f, -170f)]
        [InlineData(-190f, 170f)]
        [InlineData(-180f, 180f)]
        public void NormalizeAngleFoldsIntoHalfOpenRange(float angle, float expected)
        {
            Assert.Equal(expected, Helpers.NormalizeAngle(angle));
        }

        [Theory]
        [InlineData(30f)]
        public void GlobalYawOfPureYawIsThatYaw(float yaw)
        {
            Assert.Equal(yaw, new Matrix3x3(yaw, 0, 0).GetGlobalYaw(), 4);
        }
    }
}
