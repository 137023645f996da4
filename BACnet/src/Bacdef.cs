using System;

namespace BACnet 
{
    public class Bacdef {
        // Communicaion parameters
        public const byte BVLL_TYPE_BACNET_IP = 0x81;       // BACnet Virtual Link Layer for IP

        public const byte BACNET_PROTOCOL_VERSION = 1;
        public const byte BACNET_PROTOCOL_REVISION = 10;
        public const uint MAX_APDU_MSTP = 480;             // for MS/TP 480 octets
        public const uint MAX_APDU_IP = 1476;              // for IP 1476 octets
        public const ushort BACNET_VENDOR_ID = 517;           // ASHRAE = 0
        /// <summary>
        /// 22 bits of instance plus 10 bits of type make the 32-bit object identifier. 2^22 - 1 =
        /// 4194303.
        /// </summary>
        public const uint BACNET_MAX_INSTANCE = 0x3FFFFF;    // 22 bits (per bac port spec) 4194303
        public const byte BACNET_INSTANCE_BITS = 22;        // 22 bits for object instance
        /// <summary>
        /// 10 bits, so the highest type number is 1023.
        /// </summary>
        public const ushort BACNET_MAX_OBJECT = 0x3FF;       // 10 bits (per bac port spec)

        // Array parameters:
        public const uint BACNET_ARRAY_ALL = 0xFFFFFFFF;

        // BACnet Priority Array number
        public const byte BACNET_NO_PRIORITY = 0;
        /// <summary>
        /// Command priorities run from 1 (highest) to 16, and 0 means no priority.
        /// </summary>
        public const byte BACNET_MIN_PRIORITY = 1;
        public const byte BACNET_MAX_PRIORITY = 16;

        // used in Who-Is and I-Am
        // BACnet network number
        public const ushort BACNET_BROADCAST_NETWORK = 0xFFFF;

        /// <summary>
        /// A MAC address is at most 7 bytes, which DLEN allows.
        /// </summary>
        public const byte MAX_MAC_LEN = 7;

        //    +---------+--------+-------------+---------+--------+----...----+--------+
        //    |Ver  ICB | DNET   |  DLEN       |  DADR   | HopCnt |             | Pad (0)|
        //    |         | (2)    |(1) 0 or 1..7|(DLEN) 0 |  (1)   |      NSDU   |        |
        //    +---------+--------+-------------+---------+--------+----...----+--------+
        //    |(SNET set)
        //    |                       Packet if Routed bit is set in Control Octet
        //    +---------+--------+-------------+---------+--------+----...----+--------+
        //    |Ver  ICB | DNET   |  DLEN (1)   |  DADR   | SNET   |  SLEN  |  SADR  |
        //    |         | (2)    | 0...MAC_SIZE|  (DLEN) | (2)    | (1) 0  | (SLEN) |
        //    +---------+--------+-------------+---------+--------+----...----+--------+
        // ----------+
        //             |
        // |
        // |   |   |
        // ----------+-----------+---+---+---+---+
        // | HopCount  |   NSDU    |   |   |   |   |
        // |   (1)     | (17..54)  |   |   |   |   |
        // +-----------+-----------+---+---+---+---+

        public const uint MAX_NPDU = 26;
        // for MS/TP
        public const uint MAX_PDU_MSTP = 506;
        /// <summary>
        /// PDU size is the APDU limit plus the NPDU limit: 1476 + 26 = 1502, and 480 + 26 = 506.
        /// </summary>
        public const uint MAX_PDU_IP = 1502;

        // NPDU control octet bits
        public enum BacnetNpduControl_flag : byte
        {
            BACNET_CONTROL_DESTINATION = 0x20,
            BACNET_CONTROL_SOURCE = 0x08,
            BACNET_CONTROL_EXPECTING_REPLY = 0x04
        }

        // Character sets of a character string
        public enum BACNET_CHARACTER_ENCODING : byte
        {
            CHARACTER_ANSI_X34 = 0
        }
    }
}
