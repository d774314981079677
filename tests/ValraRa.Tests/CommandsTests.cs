using System.Linq;
using Xunit;

namespace ValraRa.Tests
{
    /// <summary>
    /// Each setter in Commands carries the type byte, length and offsets that
    /// YawController.TCPMessageReceived parses for the same value, so the values read back with
    /// the parser's Helpers calls.
    /// </summary>
    public class CommandsTests
    {
        [Fact]
        public void YawLimitReadsBackAsInt()
        {
            byte[] b = Commands.SET_YAW_LIMIT(270);

            Assert.Equal(0x70, b[0]);
            Assert.Equal(5, b.Length);
            Assert.Equal(270, Helpers.ByteArrayToInt(b, 1));
        }

        [Fact]
        public void YawReturnLimitReadsBackAsFloat()
        {
            byte[] b = Commands.SET_YAW_RETURN_LIMIT(12.75f);

            Assert.Equal(0x64, b[0]);
            Assert.Equal(5, b.Length);
            Assert.Equal(12.75f, Helpers.ByteArrayToFloat(b, 1));
        }

        [Fact]
        public void TiltLimitsReadBackAsBackFrontRoll()
        {
            byte[] b = Commands.SET_TILT_LIMITS(pitchF: 25, pitchB: 30, roll: 15);

            Assert.Equal(0x40, b[0]);
            Assert.Equal(13, b.Length);
            Assert.Equal(30, Helpers.ByteArrayToInt(b, 1));
            Assert.Equal(25, Helpers.ByteArrayToInt(b, 5));
            Assert.Equal(15, Helpers.ByteArrayToInt(b, 9));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FlagsReadBackAsBool(bool value)
        {
            byte[] yawLimit = Commands.SET_HAS_YAW_LIMIT(value);
            byte[] vibration = Commands.SET_HAS_VIBRATION(value, 80);

            Assert.Equal(0x62, yawLimit[0]);
            Assert.Equal(2, yawLimit.Length);
            Assert.Equal(value, Helpers.ByteArrayToBool(yawLimit, 1));
            Assert.Equal(0x61, vibration[0]);
            Assert.Equal(value, Helpers.ByteArrayToBool(vibration, 1));
            Assert.Equal(80, vibration[2]);
        }

        /// <summary>
        /// The request carries the set flag at 1; the seat's 0xE7 reply is the same without it.
        /// </summary>
        [Fact]
        public void SimOffsetCarriesSetFlagThenTheReplyLayout()
        {
            byte[] b = Commands.GET_SIM_OFFSET(true, 1.5f, -2.25f, 90f);
            byte[] reply = b.Take(1).Concat(b.Skip(2)).ToArray();

            Assert.Equal(0xE7, b[0]);
            Assert.Equal(14, b.Length);
            Assert.True(Helpers.ByteArrayToBool(b, 1));
            Assert.Equal(1.5f, Helpers.ByteArrayToFloat(reply, 1));
            Assert.Equal(-2.25f, Helpers.ByteArrayToFloat(reply, 5));
            Assert.Equal(90f, Helpers.ByteArrayToFloat(reply, 9));
        }
    }
}
