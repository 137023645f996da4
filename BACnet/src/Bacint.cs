/*
 * Writes and reads big-endian integers and IEEE 754 numbers through raw pointers, returning the
 * byte count so a caller can advance its pointer by it. No function checks the buffer, so the
 * caller must have the full width available. The signed encoders hand the two's complement bits to
 * the unsigned ones, and the signed decoders widen through sbyte or short so the sign carries into
 * the int.
 */
namespace BACnet
{
    // Big-endian integer encoding; each function returns its byte count
    internal class Bacint
    {
        public unsafe static int encode_unsigned16(byte* apdu, ushort value)
        {
            // High byte first: 0x1234 is written as 12 34.
            apdu[0] = (byte)(value >> 8);
            apdu[1] = (byte)value;
            return 2;
        }

        public unsafe static int decode_unsigned16(byte* apdu, ushort* value)
        {
            *value = (ushort)((apdu[0] << 8) | apdu[1]);
            return 2;
        }

        /// <summary>
        /// Bits above 24 are dropped: 0x01ABCDEF is written as AB CD EF.
        /// </summary>
        public unsafe static int encode_unsigned24(byte* apdu, uint value)
        {
            apdu[0] = (byte)(value >> 16);
            apdu[1] = (byte)(value >> 8);
            apdu[2] = (byte)value;
            return 3;
        }

        public unsafe static int decode_unsigned24(byte* apdu, uint* value)
        {
            *value = ((uint)apdu[0] << 16) | ((uint)apdu[1] << 8) | apdu[2];
            return 3;
        }

        public unsafe static int encode_unsigned32(byte* apdu, uint value)
        {
            apdu[0] = (byte)(value >> 24);
            apdu[1] = (byte)(value >> 16);
            apdu[2] = (byte)(value >> 8);
            apdu[3] = (byte)value;
            return 4;
        }

        public unsafe static int decode_unsigned32(byte* apdu, uint* value)
        {
            *value = ((uint)apdu[0] << 24) | ((uint)apdu[1] << 16) | ((uint)apdu[2] << 8) | apdu[3];
            return 4;
        }

        /// <summary>
        /// Only the low 8 bits of the 16-bit char are written.
        /// </summary>
        public unsafe static int encode_signed8(byte* apdu, char value)
        {
            apdu[0] = (byte)value;
            return 1;
        }

        /// <summary>
        /// Byte 0xFF comes back as -1 through the sbyte cast.
        /// </summary>
        public unsafe static int decode_signed8(byte* apdu, int* value)
        {
            *value = (sbyte)apdu[0];
            return 1;
        }

        public unsafe static int encode_signed16(byte* apdu, short value)
        {
            return encode_unsigned16(apdu, (ushort)value);
        }

        public unsafe static int decode_signed16(byte* apdu, int* value)
        {
            *value = (short)((apdu[0] << 8) | apdu[1]);
            return 2;
        }

        public unsafe static int encode_signed24(byte* apdu, int value)
        {
            return encode_unsigned24(apdu, (uint)value);
        }

        /// <summary>
        /// Example: FF FF FE gives (sbyte)0xFF = -1, shifted to 0xFFFF0000, then ORed with 0xFFFE
        /// to give -2.
        /// </summary>
        public unsafe static int decode_signed24(byte* apdu, int* value)
        {
            // the sign of the top byte is extended over the upper bits
            *value = ((sbyte)apdu[0] << 16) | (apdu[1] << 8) | apdu[2];
            return 3;
        }

        public unsafe static int encode_signed32(byte* apdu, int value)
        {
            return encode_unsigned32(apdu, (uint)value);
        }

        /// <summary>
        /// The int receives the same 32 bits, so FF FF FF FF reads as -1.
        /// </summary>
        public unsafe static int decode_signed32(byte* apdu, int* value)
        {
            return decode_unsigned32(apdu, (uint*)value);
        }
    }

    // IEEE 754 values, big-endian
    internal class Bacreal
    {
        public unsafe static int encode_bacnet_real(float value, byte* apdu)
        {
            // The float's bits are taken as they are, not converted: 1.0f is written as 3F 80 00
            // 00.
            return Bacint.encode_unsigned32(apdu, *(uint*)&value);
        }

        public unsafe static int encode_bacnet_double(double value, byte* apdu)
        {
            // The upper 32 bits go first, so 1.0 is written as 3F F0 00 00 00 00 00 00.
            ulong bits = *(ulong*)&value;
            Bacint.encode_unsigned32(apdu, (uint)(bits >> 32));
            Bacint.encode_unsigned32(&apdu[4], (uint)bits);
            return 8;
        }
    }
}
