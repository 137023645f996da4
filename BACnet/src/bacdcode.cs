using System;

namespace BACnet
{
    // Binary APDU Code
    internal class Bacdcode
    {
        private static bool IS_EXTENDED_TAG_NUMBER(byte x) { return ((x & 0xF0) == 0xF0); }
        private static bool IS_EXTENDED_VALUE(byte x) { return ((x & 0x07) == 5); }
        private static bool IS_CONTEXT_SPECIFIC(byte x) { return ((x & 8) == 8); }
        private static bool IS_OPENING_TAG(byte x) { return ((x & 0x07) == 6); }
        private static bool IS_CLOSING_TAG(byte x) { return ((x & 0x07) == 7); }

        private unsafe static int encode_tag(
                byte* apdu,
                byte tag_number,
                bool context_specific,
                uint len_value_type)
        {
            int apdu_len = 1;

            // NOTE: The tag is encoded into the first 1 to 2 octets
            /* initialise encode buffer & encode tag */
            *apdu = (byte)0;
            if (context_specific)
            {
                *apdu = (byte)(*apdu | 0x08);
            }

            if (tag_number <= 14)
            {
                *apdu = (byte)(*apdu | (tag_number << 4));
            }
            else
            {
                *apdu = (byte)(*apdu | 0xF0);
                *(apdu + 1) = tag_number;
                apdu_len++;
            }

            if (len_value_type <= 4)
            {
                *apdu = (byte)(*apdu | (byte)len_value_type);
            }
            else
            {
                *apdu = (byte)(*apdu | 5);
                if (len_value_type <= 253) /* tagged as uint8_t */
                    apdu[apdu_len++] = (byte)len_value_type;
                else if (len_value_type <= 65535)
                {
                    /* tagged as a uint16_t */
                    apdu[apdu_len++] = 254;
                    apdu_len += Bacint.encode_unsigned16(&apdu[apdu_len], (ushort)len_value_type);
                }
                else
                {
                    /* tagged as uint32_t */
                    apdu[apdu_len++] = 255;
                    apdu_len += Bacint.encode_unsigned32(&apdu[apdu_len], len_value_type);
                }
            }

            return apdu_len;
        }

        // Encodes an unsigned value using the minmum number of octets required
        private unsafe static int encode_bacnet_unsigned(
                byte* apdu,
                uint value)
        {
            int apdu_len = 0;       // total length of the apdu, return value

            if (value < 0x100)
            {
                *apdu = (byte)value;
                apdu_len = 1;
            }
            else if (value < 0x10000)
            {
                apdu_len = Bacint.encode_unsigned16(apdu, (ushort)value);
            }
            else if (value < 0x1000000)
            {
                apdu_len = Bacint.encode_unsigned24(apdu, value);
            }
            else
            {
                apdu_len = Bacint.encode_unsigned32(apdu, value);
            }

            return (apdu_len);
        }

        // Encodes an enumerated value using the minmum number of octets required
        private unsafe static int encode_bacnet_enumerated(
                byte* apdu,
                uint value)
        {
            return encode_bacnet_unsigned(apdu, value);
        }

        private unsafe static int encode_bacnet_signed(
                byte* apdu,
                int value)
        {
            int len = 0;

            if ((value >= -128) && (value < 128))
            {
                len = Bacint.encode_signed8(apdu, (char)value);
            }
            else if ((value >= -32768) && (value < 32768))
            {
                len = Bacint.encode_signed16(apdu, (short)value);
            }
            else if ((value > -8388608) && (value < 8388608))
            {
                len = Bacint.encode_signed24(apdu, value);
            }
            else
            {
                len = Bacint.encode_signed32(apdu, value);
            }

            return (len);
        }

        private static byte byte_reverse_bits(byte in_byte)
        {
            byte out_byte = 0;
            if ((in_byte & 0x01) != 0)
                out_byte |= 0x80;
            if ((in_byte & 0x02) != 0)
                out_byte |= 0x40;
            if ((in_byte & 0x04) != 0)
                out_byte |= 0x20;
            if ((in_byte & 0x08) != 0)
                out_byte |= 0x10;
            if ((in_byte & 0x10) != 0)
                out_byte |= 0x08;
            if ((in_byte & 0x20) != 0)
                out_byte |= 0x04;
            if ((in_byte & 0x40) != 0)
                out_byte |= 0x02;
            if ((in_byte & 0x80) != 0)
                out_byte |= 0x01;
            return out_byte;
        }

        public unsafe static int decode_bitstring(
                byte* apdu,
                uint len_value,
                ref BACNET_BIT_STRING bit_string)
        {
            int len = 0;
            byte unused_bits = 0;

            if (len_value > 0)
            {
                /* decode the bitstring into a bit string */
                uint bytes_used = len_value - 1;
                if (bytes_used <= 15)
                {
                    len = 1;
                    uint i;
                    for (i = 0; i < bytes_used; i++)
                    {
                        bit_string.Set_octet((byte)i, byte_reverse_bits(apdu[len++]));
                    }
                    /* unused bits in final octet */
                    unused_bits = (byte)(*apdu & 0x07);
                    bit_string.Set_bits_used((byte)bytes_used, unused_bits);
                }
            }

            return len;
        }

        // from clause 20.2. Encoding of Tag Numbers, Lengths and Values
        public unsafe static int decode_tag_number_and_value(
                byte* apdu,
                byte* tag_number,
                uint* value)
        {
            int len = 1;

            len = decode_tag_number(apdu, tag_number);

            if (IS_EXTENDED_VALUE(*apdu))
            {
                ushort lvalue16;
                uint lvalue32;

                /* tagged as uint32_t */
                if (apdu[len] == 255)
                {
                    len++;
                    len += Bacint.decode_unsigned32(&apdu[len], &lvalue32);
                    if (value != null)
                    {
                        *value = lvalue32;
                    }
                }
                /* tagged as a uint16_t */
                else if (apdu[len] == 254)
                {
                    len++;
                    len += Bacint.decode_unsigned16(&apdu[len], &lvalue16);
                    if (value != null)
                    {
                        *value = lvalue16;
                    }
                }
                else
                {
                    if (value != null)
                    {
                        /* tagged as uint8_t */
                        *value = apdu[len];
                    }
                    len++;
                }
            }
            else if (IS_OPENING_TAG(*apdu))
            {
                if (value != null)
                    *value = 0;
            }
            else if (IS_CLOSING_TAG(*apdu))
            {
                if (value != null)
                    *value = 0;
            }
            else
            {
                if (value != null)
                    *value = (uint)(*apdu & 0x7);
            }

            return (len);
        }

        public static byte encode_max_segs_max_apdu(int max_segs, int max_apdu)
        {
            byte octet = 0;

            if (max_segs < 2)
            {
                octet = 0;
            }
            else if (max_segs < 4)
            {
                octet = 0x10;
            }
            else if (max_segs < 8)
            {
                octet = 0x20;
            }
            else if (max_segs < 16)
            {
                octet = 0x30;
            }
            else if (max_segs < 32)
            {
                octet = 0x40;
            }
            else if (max_segs < 64)
            {
                octet = 0x50;
            }
            else if (max_segs == 64)
            {
                octet = 0x60;
            }
            else
            {
                octet = 0x70;
            }

            if (max_apdu <= 50)
            {
                octet |= 0;
            }
            else if (max_apdu <= 128)
            {
                octet |= 1;
            }
            else if (max_apdu <= 206)
            {
                octet |= 2;
            }
            else if (max_apdu <= 480)
            {
                octet |= 3;
            }
            else if (max_apdu <= 1024)
            {
                octet |= 4;
            }
            else if (max_apdu <= 1476)
            {
                octet |= 5;
            }

            return (octet);
        }

        // A tag represents the data type and length of the data that follows.  Context-specific tags are
        // used to identify a parameter in the enclosing lists or proprietary structures.  The caller
        // determines what the data type is (real, int, list, etc.) and calls the appropriate encoding function
        // (e.g. encode_context_real, encode_context_int, etc.) with the corresponding tag. The encode function 
        // then uses the tag with the encoding rule to encode the tag.
        public unsafe static int encode_context_null(byte* apdu, byte tag_number)
        {
            return encode_tag(apdu, tag_number, true, 0);
        }

        public unsafe static int encode_application_null(byte* apdu)
        {
            return encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_NULL, false, 0);
        }

        public unsafe static int encode_context_boolean(byte* apdu, byte tag_number, bool boolean_value)
        {
            int len = 0;
            const uint value = 1;

            len = encode_tag(apdu, tag_number, true, value);
            // NOTE: As of 1.9, we correctly use 0 and not 0xFF 
            if (boolean_value)
            {
                *(apdu + len) = 1;
            }
            else
            {
                *(apdu + len) = 0;
            }

            len++;
            /* return the length added to the APDU */
            return (len);
        }

        public unsafe static int encode_application_boolean(byte* apdu, bool boolean_value)
        {
            int len = 0;
            uint value = 0;

            if (boolean_value)
                value = 1;
            len = encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_BOOLEAN, false, value);

            return (len);
        }

        // Decodes a bacnet boolean from the len_value_type variable as defined in 20.2.2. 
        // Boolean Encoding. Boolean data are directly encoded in the length/value/type field 
        // of the header octet. A value of 1 indicates TRUE; a value of 0 indicates FALSE.
        public static bool decode_boolean(uint len_value)
        {
            // NOTE: A logical boolean will not be encoded in this way but its application 
            // tag will.
            if (len_value > 0)
            {
                return true;
            }
            return false;
        }

        public unsafe static int encode_context_unsigned(byte* apdu, byte tag_number, uint value)
        {
            int len = 0;

            /* length of the encoded value bits */
            if (value < 256)
            {
                len = 1;
            }
            else if (value < 65536)
            {
                len = 2;
            }
            else if (value < 16777216)
            {
                len = 3;
            }
            else
            {
                len = 4;
            }

            /* encode the tag.  Note: we can only encode application
               tag types.  That is, bacnet data types as defined starting at page 468.
               Context specific types, such as BACNET_PROPERTY_ID can't be encoded here*/
            len = encode_tag(apdu, tag_number, true, (uint)len);

            /* the value is most-significant byte first */
            len += encode_bacnet_unsigned(&apdu[len], value);

            return (len);
        }

        /* from clause 20.2.4 and 20.2.12 */
        public unsafe static int decode_signed(
                byte* apdu,
                uint len_value,
                int* value)
        {
            if (value != null)
            {
                switch (len_value)
                {
                    case 1:
                        Bacint.decode_signed8(apdu, value);
                        break;
                    case 2:
                        Bacint.decode_signed16(apdu, value);
                        break;
                    case 3:
                        Bacint.decode_signed24(apdu, value);
                        break;
                    case 4:
                        Bacint.decode_signed32(apdu, value);
                        break;
                    default:
                        *value = 0;
                        break;
                }
            }

            /* returns the length of the encoded Unsigned */
            return ((int)len_value);
        }

        public unsafe static int decode_unsigned(
                byte* apdu,
                uint len_value,
                uint* value)
        {
            ushort decoded_value = 0;

            if (value != null)
            {
                switch (len_value)
                {
                    case 1:
                        *value = *apdu;
                        break;
                    case 2:
                        Bacint.decode_unsigned16(apdu, &decoded_value);
                        *value = decoded_value;
                        break;
                    case 3:
                        Bacint.decode_unsigned24(apdu, value);
                        break;
                    case 4:
                        Bacint.decode_unsigned32(apdu, value);
                        break;
                    default:
                        *value = 0;
                        break;
                }
            }

            /* returns the length of the encoded Unsigned */
            return ((int)len_value);
        }

        public unsafe static int decode_context_unsigned(
                byte* apdu,
                byte tag_number,
                uint* value)
        {
            byte my_tag = 0;
            uint len = 0;
            int apdu_len = 0;

            if (decode_is_context_tag(&apdu[apdu_len], tag_number))
            {
                apdu_len += decode_tag_number_and_value(&apdu[apdu_len], &my_tag, &len);
                apdu_len += decode_unsigned(&apdu[apdu_len], len, value);
            }
            else
            {
                apdu_len = -1;
            }

            return apdu_len;
        }

        public unsafe static int encode_application_unsigned(byte* apdu, uint value)
        {
            int len = 0;    // length of tag and value

            // NOTE: The encode_tag is being sent a non context tag
            len = encode_bacnet_unsigned(&apdu[1], value);
            len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_UNSIGNED_INT, false, (uint)len);

            return (len);
        }

        public unsafe static int encode_context_signed(
                byte* apdu,
                byte tag_number,
                int value)
        {
            int len = 0;

            /* length of the encoded value bits */
            if ((value >= -128) && (value < 128))
            {
                len = 1;
            }
            else if ((value >= -32768) && (value < 32768))
            {
                len = 2;
            }
            else if ((value > -8388608) && (value < 8388608))
            {
                len = 3;
            }
            else
            {
                len = 4;
            }

            /* encode the tag */
            len = encode_tag(apdu, tag_number, true, (uint)len);

            /* the value is most-significant byte first */
            len += encode_bacnet_signed(&apdu[len], value);

            /* return the length added to the APDU */
            return (len);
        }

        public unsafe static int encode_application_signed(byte* apdu, int value)
        {
            int len = 0;    // total length of the apdu, return value

            len = encode_bacnet_signed(&apdu[1], value);
            len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_SIGNED_INT, false, (uint)len);

            return (len);
        }

        public unsafe static int encode_context_real(
                byte* apdu,
                byte tag_number,
                float value)
        {
            int len = 0;

            /* The tag byte themselves indicate the type of value being sent 
                and its length.  encode tag*/
            len = encode_tag(apdu, tag_number, true, 4);
            len += Bacreal.encode_bacnet_real(value, &apdu[len]);

            return (len);
        }

        public unsafe static int encode_application_real(byte* apdu, float value)
        {
            int len = 0;    // total length of the apdu, return value

            len = Bacreal.encode_bacnet_real(value, &apdu[1]);
            len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_REAL, false, (uint)len);

            return (len);
        }

        public unsafe static int encode_context_double(
                byte* apdu,
                byte tag_number,
                double value)
        {
            int len = 0;

            /* The tag byte themselves indicate the type of value being sent 
                and its length, it uses 8 bytes*/
            len = encode_tag(apdu, tag_number, true, 8);
            len += Bacreal.encode_bacnet_double(value, &apdu[len]);

            return (len);
        }

        public unsafe static int encode_application_double(byte* apdu, double value)
        {
            int len = 0;    // total length of the apdu, return value

            len = Bacreal.encode_bacnet_double(value, &apdu[2]);
            len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_DOUBLE, false, (uint)len);

            return (len);
        }

        public unsafe static int encode_context_enumerated(
                byte* apdu,
                byte tag_number,
                uint value)
        {
            int len = 0;

            /* length of the encoded value bits */
            if (value < 256)
            {
                len = 1;
            }
            else if (value < 65536)
            {
                len = 2;
            }
            else if (value < 16777216)
            {
                len = 3;
            }
            else
            {
                len = 4;
            }

            /* encode the tag */
            len = encode_tag(apdu, tag_number, true, (uint)len);

            /* the value is most-significant byte first */
            len += encode_bacnet_enumerated(&apdu[len], value);

            /* return the length added to the APDU */
            return (len);
        }

        public unsafe static int encode_application_enumerated(byte* apdu, uint value)
        {
            int len = 0;    // length of the apdu, return value

            len = encode_bacnet_enumerated(&apdu[1], value);
            len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_ENUMERATED, false, (uint)len);

            return (len);
        }

        /* from clause 20.2.11 - it just an Unsigned value */
        public unsafe static int decode_enumerated(
                byte* apdu,
                uint len_value,
                uint* value)
        {
            uint lvalue = 0;
            int len = 0;

            len = decode_unsigned(apdu, len_value, &lvalue);
            if (value != null)
            {
                *value = lvalue;
            }

            return (len);
        }

        /* from clause 20.2.11 - it just an Unsigned value */
        public unsafe static int decode_context_enumerated(
                byte* apdu,
                byte tag_value,
                uint* value)
        {
            byte tag_number = 0;
            uint len_value = 0;
            int len = 0;

            if (decode_is_context_tag(&apdu[len], tag_value))
            {
                len += decode_tag_number_and_value(&apdu[len], &tag_number, &len_value);
                len += decode_enumerated(&apdu[len], len_value, value);
            }
            else
            {
                len = -1;
            }

            return (len);
        }

        public unsafe static int encode_octet_bytes_string(
                byte* apdu,
                byte[] octet_string,
                int len)
        {
            if (octet_string != null)
            {
                for (int i = 0; i < len; i++)
                {
                    apdu[i] = octet_string[i];
                }
            }

            return (len);
        }

        public unsafe static int encode_application_octet_bytes_string(
                byte* apdu,
                byte[] octet_string,
                int len)
        {
            int apdu_len = 0;   // total length of the apdu, return value

            if (octet_string != null)
            {
                apdu_len = encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_OCTET_STRING, false, (uint)len);
                if ((apdu_len + len) < 480)
                {
                    apdu_len += encode_octet_bytes_string(&apdu[apdu_len], octet_string, len);
                }
                else
                {
                    /* Dont' copy, and return 0 length, since it didn't fit */
                    apdu_len = 0;
                }
            }

            return (apdu_len);
        }

        public unsafe static int decode_octet_string(
                byte* apdu,
                uint len_value,
                byte[] octet_string)
        {
            uint i = 0;  /* counter */
            uint copy_len = len_value;

            if (octet_string == null)
                copy_len = 0;
            else if (copy_len > (uint)octet_string.Length)
                copy_len = (uint)octet_string.Length;

            for (i = 0; i < copy_len; i++)
            {
                octet_string[i] = *(apdu + i);
            }

            /* returns the length of the encoded Octet String */
            return ((int)len_value);
        }

        public unsafe static int decode_character_string(
                byte* apdu,
                uint len_value,
                char* char_string)
        {
            int i = 0;

            if (len_value > 512)
                len_value = 512;

            for (i = 0; i + 1 < len_value; i++)
            {
                char_string[i] = (char)(*(apdu + 1 + i) /* 1 for Character Set */);
            }

            /* returns the length of the encoded Character String */
            return ((int)len_value);
        }

        private unsafe static int encode_bacnet_character_string(byte* apdu, string char_string)
        {
            int i = 0;

            /* coding for ANSI X3.4 */
            *apdu = (byte)Bacdef.BACNET_CHARACTER_ENCODING.CHARACTER_ANSI_X34;
            for (i = 0; i < char_string.Length; i++)
            {
                *(apdu + 1 + i) = (byte)char_string[i];
            }

            /* returns number of bytes encoded */
            return (1 + char_string.Length);
        }

        public unsafe static int encode_application_character_string(byte* apdu, string char_string)
        {
            int apdu_len = 0;   // total length of the apdu, return value

            /* +1 is for the character set octet that is 
                prepended to the characters that make up the string. */
            apdu_len = encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_CHARACTER_STRING, false, (uint)(char_string.Length + 1));
            if ((apdu_len + char_string.Length + 1) < 480)
            {
                apdu_len += encode_bacnet_character_string(&apdu[apdu_len], char_string);
            }
            else
            {
                /* Dont' copy, and return 0 length, since it didn't fit */
                apdu_len = 0;
            }

            return (apdu_len);
        }

        public unsafe static int encode_context_character_string(
                byte* apdu,
                byte tag_number,
                string char_string)
        {
            int apdu_len = 0;   // total length of the apdu, return value	

            /* +1 is for the character set octet that is 
                prepended to the characters that make up the string. */
            apdu_len += encode_tag(apdu, tag_number, true, (uint)(char_string.Length + 1));
            if ((apdu_len + char_string.Length + 1) < 480)
            {
                apdu_len += encode_bacnet_character_string(&apdu[apdu_len], char_string);
            }
            else
            {
                /* Dont' copy, and return 0 length, since it didn't fit */
                apdu_len = 0;
            }

            return (apdu_len);
        }

        public unsafe static int decode_object_id(
                byte* apdu,
                ushort* object_type,
                uint* instance)
        {
            uint decoded_value = 0;     // object type and instance
            int len = 0;                // return value

            len = Bacint.decode_unsigned32(apdu, &decoded_value);
            *object_type = (ushort)((decoded_value >> 22) & 0x3FF);
            *instance = (decoded_value & 0x3FFFFF);

            return (len);
        }

        private unsafe static int encode_bacnet_object_id(
                byte* apdu,
                ushort object_type,
                uint instance)
        {
            uint value = 0;            /* for bitstring  manipulation */
            uint a;                 /* for bitstring  manipulation */
            int len = 0;            /* return value */

            a = object_type;
            value = ((a & 0x3FF) << 22) | (instance & 0x3FFFFF);
            len = Bacint.encode_unsigned32(apdu, value);

            return (len);
        }

        public unsafe static int encode_context_object_id(
                byte* apdu,
                byte tag_number,
                ushort object_type,
                uint instance)
        {
            int apdu_len = 0;           // total length of the apdu, return value

            apdu_len = encode_tag(apdu, tag_number, true, 4);
            apdu_len += encode_bacnet_object_id(&apdu[apdu_len], object_type, instance);

            return (apdu_len);
        }

        public unsafe static int decode_context_object_id(
                byte* apdu,
                byte tag_number,
                ushort* object_type,
                uint* instance)
        {
            int apdu_len = 0;       // total length of the apdu, return value

            if (decode_is_context_tag_with_length(&apdu[apdu_len], tag_number, &apdu_len))
            {
                apdu_len += decode_object_id(&apdu[apdu_len], object_type, instance);
            }
            else
            {
                apdu_len = -1;
            }

            return (apdu_len);
        }

        public unsafe static int encode_application_object_id(
                byte* apdu,
                ushort object_type,
                uint instance)
        {
            int apdu_len = 0;           // length of apdu, return value

            apdu_len = encode_bacnet_object_id(&apdu[1], object_type, instance);
            apdu_len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_OBJECT_ID, false, (uint)apdu_len);

            return (apdu_len);
        }

        /* This is used as the variable tag_number is from the perspective of the program
           being called rather than as in input to the function.*/
        public unsafe static int encode_opening_tag(
                byte* apdu,
                byte tag_number)
        {
            int len = 1;

            /* initialise encode buffer & encode tag */
            *apdu = 0;
            *apdu = (byte)(*apdu | 0x08);

            if (tag_number <= 14)
            {
                *apdu = (byte)(*apdu | (tag_number << 4));
            }
            else
            {
                *apdu = (byte)(*apdu | 0xF0);
                *(apdu + 1) = tag_number;
                len++;
            }

            *apdu = (byte)(*apdu | 6);

            return len;
        }

        public unsafe static int encode_closing_tag(
                byte* apdu,
                byte tag_number)
        {
            int len = 1;

            /* initialise encode buffer & encode tag */
            *apdu = 0;
            *apdu = (byte)(*apdu | 0x08);

            if (tag_number <= 14)
            {
                *apdu = (byte)(*apdu | (tag_number << 4));
            }
            else
            {
                *apdu = (byte)(*apdu | 0xF0);
                *(apdu + 1) = tag_number;
                len++;
            }

            *apdu = (byte)(*apdu | 7);

            return len;
        }

        // Used to decode a tag number
        public unsafe static int decode_tag_number(byte* apdu, byte* tag_number)
        {
            int len = 1;

            if (IS_EXTENDED_TAG_NUMBER(*apdu))
            {
                //NOTE: For a tag as defined by 20.2.1.2, this actually is the only place in bacdcode.c
                //where the extended 2 byte total encoding of a tag would be handled.  To encode the tag, we'd have
                //to write our own function since for all our encode_app_XYZ functions, a 1 byte tag number is assummed.
                if (tag_number != null)
                {
                    *tag_number = *(apdu + 1);
                }
                len++;
            }
            else if (tag_number != null)
            {
                *tag_number = (byte)(*apdu >> 4);
            }

            return (len);
        }

        public unsafe static bool decode_is_opening_tag_number(byte* apdu, byte tag_number)
        {
            byte my_tag_number = 0;

            decode_tag_number(apdu, &my_tag_number);
            return (IS_OPENING_TAG(*apdu) && (my_tag_number == tag_number));
        }

        public unsafe static bool decode_is_closing_tag_number(byte* apdu, byte tag_number)
        {
            byte my_tag_number = 0;

            decode_tag_number(apdu, &my_tag_number);
            return (IS_CLOSING_TAG(*apdu) && (my_tag_number == tag_number));
        }

        public unsafe static bool decode_is_context_tag(byte* apdu, byte tag_number)
        {
            byte my_tag_number = 0;

            decode_tag_number(apdu, &my_tag_number);
            return (IS_CONTEXT_SPECIFIC(*apdu) && (my_tag_number == tag_number));
        }

        public unsafe static bool decode_is_context_tag_with_length(byte* apdu, byte tag_number, int* tag_length)
        {
            byte my_tag_number = 0;

            *tag_length = decode_tag_number(apdu, &my_tag_number);
            return (IS_CONTEXT_SPECIFIC(*apdu) && (my_tag_number == tag_number));
        }

        public unsafe static int encode_bacnet_time(byte* apdu, ref BACNET_TIME btime)
        {
            *apdu = btime.hour;
            *(apdu + 1) = btime.min;
            *(apdu + 2) = btime.sec;
            *(apdu + 3) = btime.hundredths;
            int length = 4;
            return (length);
        }

        public unsafe static int encode_application_time(
                byte* apdu,
                ref BACNET_TIME btime)
        {
            int len = 0;

            len = encode_bacnet_time(&apdu[1], ref btime);
            len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_TIME, false, (uint)len);

            return (len);
        }

        public unsafe static int decode_time(
                byte* apdu,
                ref BACNET_TIME btime)
        {
            btime.hour = *apdu;
            btime.min = *(apdu + 1);
            btime.sec = *(apdu + 2);
            btime.hundredths = *(apdu + 3);

            return 4;
        }

        public unsafe static int encode_bacnet_date(byte* apdu, ref BACNET_DATE bdate)
        {
            if (bdate.year >= 1900)
            {
                *apdu = (byte)(bdate.year - 1900);
            }
            else if (bdate.year < 256)
            {
                *apdu = (byte)bdate.year;
            }
            else
            {
                return -1;
            }
            *(apdu + 1) = bdate.month;
            *(apdu + 2) = bdate.day;
            *(apdu + 3) = bdate.wday;

            return 4;
        }

        public unsafe static int encode_application_date(
                byte* apdu,
                ref BACNET_DATE bdate)
        {
            int len = 0;

            len = encode_bacnet_date(&apdu[1], ref bdate);
            len += encode_tag(apdu, (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_DATE, false, (uint)len);

            return (len);
        }

        public unsafe static int decode_date(
                byte* apdu,
                ref BACNET_DATE bdate)
        {
            bdate.year = (ushort)(*apdu + 1900);
            bdate.month = *(apdu + 1);
            bdate.day = *(apdu + 2);
            bdate.wday = *(apdu + 3);

            return 4;
        }
    }
}
