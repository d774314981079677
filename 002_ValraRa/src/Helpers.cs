using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ValraRa
{
    /// <summary>
    /// Small math, byte and file helpers. ByteArrayToInt/ByteArrayToFloat read network order
    /// (big-endian), as the seat's single-value replies and the Commands setters use.
    /// ReadInt/ReadSingle read little-endian, as in the parameter block of the 0x32 reply.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The index of this very row, or -1. Profile rows compare by value, so IndexOf and
        /// Remove would find the first row equal to it.
        /// </summary>
        public static int IndexOfRow<T>(this IEnumerable<T> rows, object row)
        {
            return rows.ToList().FindIndex(r => ReferenceEquals(r, row));
        }

        /// <summary>
        /// Keeps v within -limit..limit. A negative limit (Limit -1) means no limit, so v is
        /// returned as it is.
        /// </summary>
        public static float Clamp(float v, float limit)
        {
            if (limit < 0) return v;
            return Math.Max(-limit, Math.Min(limit, v));
        }

        public static float ClampBetween(float v, float min, float max)
        {
            return Math.Max(min, Math.Min(max, v));
        }

        /// <summary>
        /// a + (b - a) * t, so t 0 gives a and t 1 gives b.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Folds any angle in degrees into (-180, 180]: 190 becomes -170, -180 becomes 180.
        /// </summary>
        public static float NormalizeAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f) angle -= 360f;
            else if (angle <= -180f) angle += 360f;
            return angle;
        }

        /// <summary>
        /// 4 bytes at index, big-endian.
        /// </summary>
        public static float ByteArrayToFloat(byte[] data, int index)
        {
            return BinaryPrimitives.ReadSingleBigEndian(data.AsSpan(index, 4));
        }

        /// <summary>
        /// 4 bytes at index, big-endian.
        /// </summary>
        public static int ByteArrayToInt(byte[] data, int index)
        {
            return BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(index, 4));
        }

        public static bool ByteArrayToBool(byte[] data, int index)
        {
            return data[index] != 0;
        }

        /// <summary>
        /// 4 bytes at index, little-endian.
        /// </summary>
        public static uint ReadInt(byte[] data, int index)
        {
            return BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(index, 4));
        }

        /// <summary>
        /// 4 bytes at index, little-endian.
        /// </summary>
        public static float ReadSingle(byte[] data, int index)
        {
            return BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(index, 4));
        }

        /// <summary>
        /// Splits value in network order: hi is the high byte (sent first), lo the low byte.
        /// </summary>
        public static void FromShort(ushort value, out byte hi, out byte lo)
        {
            hi = (byte)(value >> 8);
            lo = (byte)value;
        }

        /// <summary>
        /// Replaces every character Path.GetInvalidFileNameChars lists, plus ':', '/' and '\'
        /// (which it may omit on some systems), with '_'.
        /// </summary>
        public static string StringToFilename(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '/', '\\' }).ToArray();
            return string.Concat(name.Select(c => invalid.Contains(c) ? '_' : c));
        }

        public static void ExtractToDirectory(string zip, string dir, bool overwrite)
        {
            ZipFile.ExtractToDirectory(zip, dir, overwrite);
        }

        /// <summary>
        /// A copy of length elements starting at index.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
