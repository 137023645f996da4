/*
 * Holds the BACnet numbers this code puts on and reads from the wire: application tag numbers,
 * object type numbers and property identifiers, each as an enum whose values are the wire codes,
 * plus a holder for decoded bit strings. Each enum lists only some codes and skips numbers between
 * them, so casting a decoded number can give a value with no named member. The enums are sized
 * byte, ushort and uint, so an unchecked cast from a wider decoded value keeps only its low bits.
 */
namespace BACnet
{
    // Application tags (clause 20.2.1.4)
    public enum BACNET_APPLICATION_TAG : byte
    {
        BACNET_APPLICATION_TAG_NULL = 0,
        BACNET_APPLICATION_TAG_BOOLEAN = 1,
        BACNET_APPLICATION_TAG_UNSIGNED_INT = 2,
        BACNET_APPLICATION_TAG_SIGNED_INT = 3,
        BACNET_APPLICATION_TAG_REAL = 4,
        BACNET_APPLICATION_TAG_DOUBLE = 5,
        BACNET_APPLICATION_TAG_OCTET_STRING = 6,
        BACNET_APPLICATION_TAG_CHARACTER_STRING = 7,
        BACNET_APPLICATION_TAG_ENUMERATED = 9,
        BACNET_APPLICATION_TAG_DATE = 10,
        BACNET_APPLICATION_TAG_TIME = 11,
        BACNET_APPLICATION_TAG_OBJECT_ID = 12
    }

    // Object types, numbered as Name.BACNET_OBJECT_TYPE is indexed
    public enum BACNET_OBJECT_TYPE : ushort
    {
        OBJECT_ANALOG_INPUT = 0,
        OBJECT_ANALOG_OUTPUT = 1,
        OBJECT_ANALOG_VALUE = 2,
        OBJECT_BINARY_INPUT = 3,
        OBJECT_BINARY_OUTPUT = 4,
        OBJECT_BINARY_VALUE = 5,
        OBJECT_DEVICE = 8,
        OBJECT_PROGRAM = 16,
        OBJECT_MULTI_STATE_VALUE = 19,
        OBJECT_BITSTRING_VALUE = 39,
        OBJECT_DATE_VALUE = 42,
        OBJECT_INTEGER_VALUE = 45,
        OBJECT_TIME_VALUE = 50
    }

    // Property identifiers; 512 and up are the vendor's own
    public enum BACNET_PROPERTY_ID : uint
    {
        PROP_ACTIVE_TEXT = 4,
        PROP_APPLICATION_SOFTWARE_VERSION = 12,
        PROP_DESCRIPTION = 28,
        PROP_DEVICE_TYPE = 31,
        PROP_EVENT_STATE = 36,
        PROP_FIRMWARE_REVISION = 44,
        PROP_INACTIVE_TEXT = 46,
        PROP_MAX_PRES_VALUE = 65,
        PROP_MIN_PRES_VALUE = 69,
        PROP_MODEL_NAME = 70,
        PROP_NUMBER_OF_STATES = 74,
        PROP_OBJECT_NAME = 77,
        PROP_OUT_OF_SERVICE = 81,
        PROP_POLARITY = 84,
        PROP_PRESENT_VALUE = 85,
        PROP_PRIORITY_ARRAY = 87,
        PROP_PROGRAM_CHANGE = 90,
        PROP_PROGRAM_LOCATION = 91,
        PROP_PROGRAM_STATE = 92,
        PROP_RELIABILITY = 103,
        PROP_RELINQUISH_DEFAULT = 104,
        PROP_RESOLUTION = 106,
        PROP_STATE_TEXT = 110,
        PROP_STATUS_FLAGS = 111,
        PROP_UNITS = 117,
        PROP_UPDATE_INTERVAL = 118,
        PROP_BI_VALUE_4_RANGE_BELOW_500 = 512,
        PROP_BI_VALUE_4_RANGE_500_1500 = 513,
        PROP_BI_VALUE_4_RANGE_1500_2500 = 514,
        PROP_BI_VALUE_4_RANGE_2500_3500 = 515,
        PROP_BI_VALUE_4_RANGE_ABOVE_3500 = 516,
        PROP_BI_PRESENT_RESISTANCE = 517
    }

    // Bits of a BACnet bit string, filled by Bacdcode.decode_bitstring
    public class BACNET_BIT_STRING
    {
        /// <summary>
        /// Count of meaningful bits, set only through Set_bits_used; the 15-byte buffer can carry
        /// at most 120 of them.
        /// </summary>
        public byte bits_used;
        public byte[] value = new byte[15];

        public void Set_octet(byte index, byte octet)
        {
            // Nothing checks the index beyond the array itself: an index of 15 or more throws
            // IndexOutOfRangeException.
            value[index] = octet;
        }

        public void Set_bits_used(byte bytes_used, byte unused_bits)
        {
            // Whole octets times eight, minus the unused bits of the last octet: 2 octets with 3
            // unused bits give 13.
            bits_used = (byte)(bytes_used * 8 - unused_bits);
        }
    }
}
