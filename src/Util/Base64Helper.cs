/*
 * Converts strings, floats and point arrays to and from Base64 text by way of their raw bytes.
 * Floats travel as 4-byte values in the machine byte order used by BitConverter, and float3 points
 * are flattened into x, y, z triples, so DecBase64ToFloat3Array reverses EncBase64(float3[]).
 * Decoders differ on failure: the array decoders return null, while the single-float and point
 * decoders throw.
 */
using System;
using System.Text;

namespace LaserScanLib.Util
{
    public class Base64Helper
    {
        #region encoding
        /// <summary>
        /// Bytewise en-/decoding of use string.
        /// </summary>
        public static string EncBase64(string sin)
        {
            // ASCII encoding replaces characters outside 0-127 with '?', so such text does not
            // round-trip through DecBase64.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(sin));
        }

        public static string EncBase64(float inFloat)
        {
            byte[] inFloatBytes = BitConverter.GetBytes(inFloat); // returns single byte array

            return Convert.ToBase64String(inFloatBytes); // encode as base64 string               
        }

        public static string EncBase64(float[] inFloats)
        {
            // Four bytes per float; for example, 2 floats fill 8 bytes, which encode to 12 Base64
            // characters.
            byte[] inFloatBytes = new byte[inFloats.Length * 4];
            byte[] floatByteTemp = new byte[4];
            for (int i = 0; i < inFloats.Length; i++)
            {
                floatByteTemp = BitConverter.GetBytes(inFloats[i]);
                for (int j = 0; j < 4; j++)
                {
                    inFloatBytes[i * 4 + j] = floatByteTemp[j];
                }
            }

            return Convert.ToBase64String(inFloatBytes); // encode as base64 string               
        }

        public static string EncBase64(float3[] inFloats3)
        {
            // Unlike the float[] overload, which turns an empty array into an empty string, null
            // or empty input returns null here.
            if (inFloats3 == null || inFloats3.Length == 0)
                return null;

            // Points are laid out as x0 y0 z0 x1 y1 z1 and so on, the layout
            // DecBase64ToFloat3Array expects.
            float[] inFloats = new float[inFloats3.Length * 3];
            for (int i = 0; i < inFloats3.Length; i++)
            {
                inFloats[i * 3] = inFloats3[i].x;
                inFloats[i * 3 + 1] = inFloats3[i].y;
                inFloats[i * 3 + 2] = inFloats3[i].z;
            }
            return EncBase64(inFloats);
        }

        #endregion
        #region decoding
        public static string DecBase64(string sin)
        {
            return Encoding.ASCII.GetString(Convert.FromBase64String(sin));
        }

        public static float DecBase64ToFloat(string sin)
        {
            byte[] inFloatBytes = Convert.FromBase64String(sin);

            // Only exactly one float's worth of bytes is accepted.
            if (inFloatBytes.Length != 4)
                throw new Exception("invalid conversion");
            return BitConverter.ToSingle(inFloatBytes, 0);
        }

        /// <summary>
        ///         (points / angles / etc)
        /// </summary>
        public static float[] DecBase64ToFloatArray(string sin)
        {
            byte[] inFloatBytes;
            try
            {
                // Malformed Base64 or null input makes the conversion throw, and that is turned
                // into a null result.
                inFloatBytes = Convert.FromBase64String(sin);
            }
            catch (Exception)
            {
                return null;
            }

            // A byte count that is not a multiple of 4 cannot hold whole floats, so null is
            // returned instead of a truncated array.
            if (inFloatBytes.Length % 4 != 0)
                return null;

            float[] result = new float[inFloatBytes.Length / 4];

            for (int i = 0; i < result.Length; i++)
            {
                try
                {
                    result[i] = BitConverter.ToSingle(inFloatBytes, i * 4);
                }
                // input bytes are not string representations of floats
                catch (Exception)
                {
                    return null;
                }
            }
            return result;
        }

        public static float3[] DecBase64ToFloat3Array(string base64encoded)
        {
            float[] floats = DecBase64ToFloatArray(base64encoded);

            // Null covers both malformed Base64 and a byte count not divisible by 4.
            if (floats == null)
                throw new System.ArgumentException("Error while  decoding base64 encoded input: it's no float array.");

            int pointsNumber = floats.Length / 3;

            // For example, 36 bytes give 9 floats and so 3 points, while 8 bytes give 2 floats and
            // throw here.
            if (floats.Length % 3 != 0)
                throw new ArgumentException("points data float array is of invalid length");

            // fill to results
            float3[] result = new float3[pointsNumber];
            for (int i = 0; i < pointsNumber; i++)
                result[i] = new float3(
                    floats[i * 3],
                    floats[i * 3 + 1],
                    floats[i * 3 + 2]
                    );
            return result;
        }

        public static UInt32[] DecBase64ToUnsigned32Array(string sin)
        {
            byte[] inBytes;
            try
            {
                inBytes = Convert.FromBase64String(sin);
            }
            catch (Exception)
            {
                return null;
            }

            // Same whole-value rule as for floats: the byte count must be a multiple of 4.
            if (inBytes.Length % 4 != 0)
                return null;

            UInt32[] result = new UInt32[inBytes.Length / 4];

            for (int i = 0; i < result.Length; i++)
            {
                try
                {
                    result[i] = BitConverter.ToUInt32(inBytes, i * 4);
                }
                // input bytes are not representations of unsigned ints
                catch (Exception)
                {
                    return null;
                }
            }
            return result;
        }
        #endregion
    }
}
