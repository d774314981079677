using System;
using System.Buffers.Binary;
using System.Text;

namespace ValraRa
{
    /// <summary>
    /// The TCP commands sent to the seat (port 50020). Byte 0 is the code, then the arguments.
    /// Multi-byte values are big-endian (network order), as Helpers.ByteArrayToInt and
    /// ByteArrayToFloat read them back; a bool is one byte, 1 or 0.
    /// <code>
    /// 0x30 CHECK_IN             int port, ASCII game name
    /// 0x34 CHECKIN_APP          int port
    /// 0xA1 START
    /// 0xA2 STOP                 bool park
    /// 0xA3 EXIT
    /// 0x63 SET_MAX_POWER        int power
    /// 0x40 SET_TILT_LIMITS      int back pitch, int front pitch, int roll
    /// 0x70 SET_YAW_LIMIT        int limit
    /// 0x64 SET_YAW_RETURN_LIMIT float return
    /// 0x62 SET_HAS_YAW_LIMIT    bool
    /// 0x61 SET_HAS_VIBRATION    bool, byte limit
    /// 0xE7 GET_SIM_OFFSET       bool set, float yaw, float pitch, float roll
    /// 0xE9 DEBUG_REGISTER       bool register, bool verbose
    /// </code>
    /// The setters use the code and layout of the reply the seat sends back for the same value.
    /// Codes sent as plain bytes elsewhere: 0x55 calibrate, 0xB0 save, 0xB2 LED frame (UDP),
    /// 0xD2 LED message, 0xD4 system info, 0xE4 temperatures, 0xE5 state, 0xF6 parameters.
    /// Codes only received: 0x31 system info, 0x32 parameters, 0xF9 arcade event.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Checks in for a game: the seat streams orientation to the given local UDP port.
        /// </summary>
        public static byte[] CHECK_IN(int port, string gameName)
        {
            byte[] name = Encoding.ASCII.GetBytes(gameName);
            byte[] bytes = new byte[5 + name.Length];
            bytes[0] = 0x30;
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(1), port);
            name.CopyTo(bytes, 5);
            return bytes;
        }

        /// <summary>
        /// Checks in a tool (no game) that listens on the given local UDP port.
        /// </summary>
        public static byte[] CHECKIN_APP(int port) => WithInt(0x34, port);

        public static byte[] START => new byte[] { 0xA1 };

        /// <summary>
        /// With park set the seat moves to its parking position before stopping.
        /// </summary>
        public static byte[] STOP(bool park) => new byte[] { 0xA2, ToByte(park) };

        /// <summary>
        /// Ends the check-in before the socket closes.
        /// </summary>
        public static byte[] EXIT => new byte[] { 0xA3 };

        public static byte[] SET_MAX_POWER(int power) => WithInt(0x63, power);

        /// <summary>
        /// Written back, front, roll: the order of the 0x40 reply.
        /// </summary>
        public static byte[] SET_TILT_LIMITS(int pitchF, int pitchB, int roll)
        {
            byte[] bytes = new byte[13];
            bytes[0] = 0x40;
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(1), pitchB);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(5), pitchF);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(9), roll);
            return bytes;
        }

        public static byte[] SET_YAW_LIMIT(int limit) => WithInt(0x70, limit);

        public static byte[] SET_YAW_RETURN_LIMIT(float ret)
        {
            byte[] bytes = new byte[5];
            bytes[0] = 0x64;
            BinaryPrimitives.WriteSingleBigEndian(bytes.AsSpan(1), ret);
            return bytes;
        }

        public static byte[] SET_HAS_YAW_LIMIT(bool hasYawLimit) => new byte[] { 0x62, ToByte(hasYawLimit) };

        public static byte[] SET_HAS_VIBRATION(bool hasVibration, byte limit) => new byte[] { 0x61, ToByte(hasVibration), limit };

        /// <summary>
        /// With set false the values are ignored and the seat replies (0xE7) with its current
        /// offsets; with set true it stores them first.
        /// </summary>
        public static byte[] GET_SIM_OFFSET(bool set, float yaw, float pitch, float roll)
        {
            byte[] bytes = new byte[14];
            bytes[0] = 0xE7;
            bytes[1] = ToByte(set);
            BinaryPrimitives.WriteSingleBigEndian(bytes.AsSpan(2), yaw);
            BinaryPrimitives.WriteSingleBigEndian(bytes.AsSpan(6), pitch);
            BinaryPrimitives.WriteSingleBigEndian(bytes.AsSpan(10), roll);
            return bytes;
        }

        /// <summary>
        /// Registers (or unregisters) the checked-in client for the seat's diagnostic data; verbose
        /// asks for the extended set.
        /// </summary>
        public static byte[] DEBUG_REGISTER(bool register, bool verbose) => new byte[] { 0xE9, ToByte(register), ToByte(verbose) };

        private static byte[] WithInt(byte code, int value)
        {
            byte[] bytes = new byte[5];
            bytes[0] = code;
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(1), value);
            return bytes;
        }

        private static byte ToByte(bool value) => (byte)(value ? 1 : 0);
    }
}
