/*
 * Multi-state value objects keep their data in a row of one static table shared by every instance.
 * The constructor adds a row linked to the base object's ID, and Clear empties that table for all
 * instances at once. The two encoding overrides append property identifiers after the base class's
 * own list. PresentValueFormat maps the 1-based present value onto its state text. BACNET_ADDRESS
 * holds a network number and MAC bytes, and its static methods read and write the destination and
 * source specifiers that follow the NPDU control octet.
 */
namespace BACnet
{
    public class BACnetMSV : BACnetObject
    {
        /// <summary>
        /// One table for the whole type, created once by the static constructor, so Clear also
        /// removes the rows of objects that still exist.
        /// </summary>
        static BACnetDataSet.MSVDataTable table;
        public BACnetDataSet.MSVRow data;

        static BACnetMSV()
        {
            table = new BACnetDataSet.MSVDataTable();
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetMSV(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_MULTI_STATE_VALUE, inst, dev)
        {
            data = table.NewMSVRow();
            // ParentObject ties this row to the base class's record through obj_data.ID, which the
            // base constructor has already had the chance to set because it runs before this body.
            data.ParentObject = obj_data.ID;
            table.AddMSVRow(data);
        }

        public override unsafe int EncodeReadAllProperties(ref byte[] BIPbuff, int index)
        {
            // The base list is written first and its returned index is where this class continues;
            // each encode call returns the bytes it wrote. For a property id below 256, encode_tag
            // builds 0x08 (context flag) | 0 (tag 0) | 1 (length) = 0x09, followed by one value
            // byte, so 2 bytes.
            index = base.EncodeReadAllProperties(ref BIPbuff, index);

            // fixed pins the array for the pointer writes, which have no bounds check, so the
            // caller's buffer must already hold the base list plus these entries.
            fixed (byte* p = BIPbuff)
            {
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_NUMBER_OF_STATES);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_STATE_TEXT);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRIORITY_ARRAY);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELINQUISH_DEFAULT);
            }

            return index;
        }

        public override unsafe int EncodeReadRefreshProperties(ref byte[] BIPbuff, int index)
        {
            index = base.EncodeReadRefreshProperties(ref BIPbuff, index);

            fixed (byte* p = BIPbuff)
            {
                // The refresh list is the read-all list without the priority array and relinquish
                // default.
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_NUMBER_OF_STATES);
                index += Bacdcode.encode_context_enumerated(&p[index], 0, (uint)BACNET_PROPERTY_ID.PROP_STATE_TEXT);
            }

            return index;
        }

        public override object[] GetObjectData()
        {
            // Slots 0 to 2 and 4 come from the base object's data, and slots 3 and 5 to 7 come
            // from this row.
            object[] ret = new object[8];
            ret[0] = obj_data.Type;
            ret[1] = obj_data.Instance;
            ret[2] = obj_data.Name;
            ret[3] = data.Present_Value;
            ret[4] = obj_data.Description;
            ret[5] = data.Status_Flags;
            ret[6] = data.Reliability;
            ret[7] = data.Out_Of_Service;
            return ret;
        }

        public override object PresentValueFormat(object val)
        {
            // A row whose State_Text was never set can hold DBNull instead of null, so both are
            // checked before the cast.
            if (data.State_Text != null && !(data.State_Text is System.DBNull))
            {
                string[] stateStrings = (string[])data.State_Text;
                // The index comes from the row's Present_Value, not from val. The value is
                // 1-based: with three texts, 1 returns stateStrings[0] and 3 returns
                // stateStrings[2]. A value of 0 or 4 falls through and returns val unchanged.
                if (stateStrings.Length > 0 && data.Present_Value > 0 && (data.Present_Value <= stateStrings.Length))
                {
                    return stateStrings[data.Present_Value - 1];
                }
            }
            return val;
        }
    }

    [System.Serializable]
    public class BACNET_ADDRESS
    {
        public byte[] mac;
        public ushort net;

        public BACNET_ADDRESS()
        {
            mac = new byte[0];
            // The default is the broadcast network with an empty MAC.
            net = Bacdef.BACNET_BROADCAST_NETWORK;
        }

        public BACNET_ADDRESS(byte[] m, ushort n)
        {
            mac = m;
            net = n;
        }

        // This would refer to the fields in the NPDU. Returns the length of the NPDU header, or -1
        // for an address longer than MAX_MAC_LEN, which no network has.
        public unsafe static int DecodeAddress(byte* BIPbuff, ref BACNET_ADDRESS dst, ref BACNET_ADDRESS src)
        {
            // BIPbuff points at the control octet, so reading starts one byte past it.
            int index = 1;

            if ((*BIPbuff & (byte)Bacdef.BacnetNpduControl_flag.BACNET_CONTROL_DESTINATION) != 0)
            {
                // The network number is big-endian: bytes 0x00 and 0x05 give 5.
                dst.net = (ushort)((BIPbuff[index] << 8) | (BIPbuff[index + 1]));
                index += 2;

                int i = BIPbuff[index];
                index++;
                // On -1, dst.net has already been overwritten and the MAC has not been read.
                if (i > Bacdef.MAX_MAC_LEN)
                    return -1;

                dst.mac = new byte[i];
                for (i = 0; i < dst.mac.Length; i++)
                {
                    dst.mac[i] = BIPbuff[index++];
                }
            }

            if ((*BIPbuff & (byte)Bacdef.BacnetNpduControl_flag.BACNET_CONTROL_SOURCE) != 0)
            {
                src.net = (ushort)((BIPbuff[index] << 8) | (BIPbuff[index + 1]));
                index += 2;

                int i = BIPbuff[index];
                index++;
                if (i > Bacdef.MAX_MAC_LEN)
                    return -1;

                src.mac = new byte[i];
                for (i = 0; i < src.mac.Length; i++)
                {
                    src.mac[i] = BIPbuff[index++];
                }
            }
            else
            {
                // With no source specifier only the network is reset to 0, and src.mac keeps its
                // previous contents.
                src.net = 0;
            }
            // The hop count follows the source specifier, so it is skipped only after both
            // specifiers have been read.
            if ((*BIPbuff & (byte)Bacdef.BacnetNpduControl_flag.BACNET_CONTROL_DESTINATION) != 0)
            {
                // hop count  assuming it is there if DNET is in the Packet
                index++;
            }

            return index;
        }

        // This would refer to the fields in the NPDU.
        public unsafe static int EncodeAddress(byte* BIPbuff, BACNET_ADDRESS dst, BACNET_ADDRESS src, bool expectingReply)
        {
            // len starts at 1 so the control octet at offset 0 is left for the flag bits ORed in
            // below.
            int len = 1;
            /* destination specifier and control octet */
            /* OR any control information in late, otherwise it gets overwritten */
            *BIPbuff = 0;
            // A null address or network 0 writes no destination specifier and sets no destination
            // flag.
            if (dst != null && dst.net != 0)
            {
                /* set the control bitmap for destination specifier */
                *BIPbuff = (byte)(*BIPbuff | (byte)Bacdef.BacnetNpduControl_flag.BACNET_CONTROL_DESTINATION);
                /* encode the dest address */
                BIPbuff[len++] = (byte)(dst.net >> 8);
                BIPbuff[len++] = (byte)(dst.net);
                // The MAC length is written as one byte, so a MAC longer than 255 bytes would
                // wrap.
                BIPbuff[len++] = (byte)dst.mac.Length;
                for (int i = 0; i < dst.mac.Length; i++)
                {
                    BIPbuff[len++] = dst.mac[i];
                }
            }

            /* send a source specifier, Only if the device has a virtual network number */
            if (src != null && src.net != 0)
            {
                *BIPbuff = (byte)(*BIPbuff | (byte)Bacdef.BacnetNpduControl_flag.BACNET_CONTROL_SOURCE);
                BIPbuff[len++] = (byte)(src.net >> 8);
                BIPbuff[len++] = (byte)(src.net);
                BIPbuff[len++] = (byte)src.mac.Length;
                for (int i = 0; i < src.mac.Length; i++)
                {
                    BIPbuff[len++] = src.mac[i];
                }
            }

            if (expectingReply)
            {
                *BIPbuff = (byte)(*BIPbuff | (byte)Bacdef.BacnetNpduControl_flag.BACNET_CONTROL_EXPECTING_REPLY);
            }

            if ((*BIPbuff & (byte)Bacdef.BacnetNpduControl_flag.BACNET_CONTROL_DESTINATION) != 0)
            {
                // This mirrors the decoder's skip. For destination net 5 with MAC {0x0A} and no
                // source, the layout is control, 0x00, 0x05, 0x01, 0x0A, 255, and 6 is returned.
                BIPbuff[len++] = 255;				// Hop Count
            }
            /* no application PDU, just network PDU messages */
            return len;
        }
    }
}
