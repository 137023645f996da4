/*
 * Keeps the static list of BACnet/IP devices and builds and parses the frames used to find and
 * query them. EncodeWhoIs builds a broadcast discovery frame. Each reply goes through DecodeIAm,
 * which refreshes or appends the device with that instance in DevicesList.
 * EncodeReadDeviceAllProperties then asks one device for its text properties, and
 * DecodeReadDeviceAllProperties stores the answers in that device's fields. EncodeHeader,
 * SetLength and DecodeHeader handle the framing that BACnetPrivateTransfer also uses; the length
 * bytes are written last because they depend on the whole frame.
 */
using System;
using System.Collections;

namespace BACnet
{
    /// <summary>
    /// A BACnet/IP device found by Who-Is / I-Am, with the properties read from its device object.
    /// </summary>
    public class BACnetDevice
    {
        /// <summary>
        /// Shared by every scan: DecodeIAm appends to it and Clear empties it, and it holds only
        /// BACnetDevice items.
        /// </summary>
        public static ArrayList DevicesList = new ArrayList();
        public static int UpdateInterval = 10000;   // ms between two read-all of an object
        /// <summary>
        /// Clear does not reset this counter, so IDs keep rising across scans. For example, three
        /// devices get 1 to 3 in the first scan and 4 to 6 after a Clear.
        /// </summary>
        static int lastID = 0;

        public int ID;
        public uint Instance;
        public BACNET_ADDRESS Address;
        public string IP;
        public string Name = "";
        public string Model = "";
        public string Firmware = "";
        public string Software = "";
        public string Description = "";

        public BACnetDevice(uint inst, BACNET_ADDRESS addr, string ip)
        {
            // The pre-increment makes the first ID 1.
            ID = ++lastID;
            Instance = inst;
            Address = addr;
            IP = ip;
        }

        public static int Device_Count
        {
            get { return DevicesList.Count; }
        }

        // a new scan starts with no devices and no objects
        public static void Clear()
        {
            DevicesList.Clear();
            BACnetObject.Clear();
        }

        //writes BVLC (type, function, length set later) and NPDU, returns the index of the APDU
        internal unsafe static int EncodeHeader(byte* pbuffer, byte function, BACNET_ADDRESS dst, bool expectingReply)
        {
            // Bytes 2 and 3 are left for SetLength, which can run only after the APDU has been
            // written.
            pbuffer[0] = Bacdef.BVLL_TYPE_BACNET_IP;
            pbuffer[1] = function;
            pbuffer[4] = Bacdef.BACNET_PROTOCOL_VERSION;
            // The address encoder writes from byte 5, after the version byte, so adding 5 turns
            // its length into the APDU index.
            return 5 + BACNET_ADDRESS.EncodeAddress(&pbuffer[5], dst, null, expectingReply);
        }

        //sets the BVLC length and returns it
        internal static int SetLength(byte[] BIPbuff, int len)
        {
            // Big-endian over the whole frame from byte 0; for example, len 300 gives the bytes
            // 0x01 and 0x2C.
            BIPbuff[2] = (byte)(len >> 8);
            BIPbuff[3] = (byte)len;
            return len;
        }

        //checks BVLC and NPDU, returns the index of the APDU or -1; end is the frame length
        internal unsafe static int DecodeHeader(byte[] BIPbuff, int len, ref BACNET_ADDRESS src, out int end)
        {
            end = 0;
            // A frame needs the four BVLC bytes, the version byte and at least one more byte, and
            // len must lie within the buffer.
            if (BIPbuff == null || len < 6 || len > BIPbuff.Length)
                return -1;
            if (BIPbuff[0] != Bacdef.BVLL_TYPE_BACNET_IP || BIPbuff[4] != Bacdef.BACNET_PROTOCOL_VERSION)
                return -1;
            // The BVLC length is big-endian, so 0x00 and 0x19 give 25. It may be smaller than len,
            // because callers can pass the whole array length, but it may not be larger.
            end = (BIPbuff[2] << 8) | BIPbuff[3];
            if (end > len)
                return -1;

            // the address decoder works on a buffer of fixed size
            byte[] npdu = new byte[Bacdef.MAX_NPDU];
            // Copies at most MAX_NPDU bytes, or fewer for a shorter frame; the rest of npdu stays
            // zero.
            Array.Copy(BIPbuff, 5, npdu, 0, Math.Min(npdu.Length, len - 5));
            BACNET_ADDRESS dst = new BACNET_ADDRESS();
            int index = 5;
            fixed (byte* pnpdu = npdu)
            {
                // The decoder fills dst and src, and only src goes back to the caller.
                index += BACNET_ADDRESS.DecodeAddress(pnpdu, ref dst, ref src);
            }
            // A negative decoded length, or an NPDU that reaches end, leaves no room for an APDU,
            // so the frame is rejected.
            if (index < 5 || index >= end)
                return -1;
            return index;
        }

        //encodes Who-Is to the global broadcast, returns the frame length
        public static int EncodeWhoIs(ref byte[] BIPbuff)
        {
            int index;
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    // An empty MAC together with the broadcast network number forms the global
                    // broadcast destination.
                    BACNET_ADDRESS dst = new BACNET_ADDRESS(new byte[0], Bacdef.BACNET_BROADCAST_NETWORK);
                    // Function 0x0b goes with the broadcast destination, while the requests sent
                    // to one device below use 0x0a.
                    index = EncodeHeader(pbuffer, 0x0b, dst, false);
                    pbuffer[index++] = 0x10;    // unconfirmed request
                    pbuffer[index++] = 0x08;    // Who-Is
                }
            }
            return SetLength(BIPbuff, index);
        }

        //decodes I-Am: the device of that instance, refreshed or added; null for any other frame
        public static BACnetDevice DecodeIAm(byte[] BIPbuff, string ip)
        {
            BACNET_ADDRESS src = new BACNET_ADDRESS();
            int end;
            // Passes the whole array length, and DecodeHeader then limits parsing to the BVLC
            // length returned in end.
            int index = DecodeHeader(BIPbuff, BIPbuff == null ? 0 : BIPbuff.Length, ref src, out end);
            // Seven bytes are needed after the NPDU: two APDU header bytes, one tag byte and the
            // 4-byte object identifier. A null buffer already fails in DecodeHeader, so BIPbuff[1]
            // is never read.
            if (index < 0 || (BIPbuff[1] != 0x0a && BIPbuff[1] != 0x0b) || index + 7 > end)
                return null;
            // Only an unconfirmed request (0x10) with the service byte 0x00 counts as I-Am.
            if (BIPbuff[index] != 0x10 || BIPbuff[index + 1] != 0x00)
                return null;
            index += 2;

            ushort type;
            uint instance;
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    byte tag_number;
                    uint tag_len;
                    index += Bacdcode.decode_tag_number_and_value(&pbuffer[index], &tag_number, &tag_len);
                    // The first parameter must be an application-tagged object identifier 4 bytes
                    // long.
                    if (tag_number != (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_OBJECT_ID || tag_len != 4)
                        return null;
                    Bacdcode.decode_object_id(&pbuffer[index], &type, &instance);
                }
            }
            // Only a device object identifier names a device.
            if (type != (ushort)BACNET_OBJECT_TYPE.OBJECT_DEVICE)
                return null;

            // A device that answers again, for example after a second Who-Is, keeps its ID and
            // takes the latest IP and address.
            foreach (BACnetDevice device in DevicesList)
            {
                if (device.Instance == instance)
                {
                    device.IP = ip;
                    device.Address = src;
                    return device;
                }
            }
            // New instances are appended, so the list keeps discovery order.
            BACnetDevice dev = new BACnetDevice(instance, src, ip);
            DevicesList.Add(dev);
            return dev;
        }

        //encodes ReadPropertyMultiple of the device object's name, model, firmware, software and description
        public int EncodeReadDeviceAllProperties(ref byte[] BIPbuff)
        {
            int index;
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    // Goes to the device's own Address with expectingReply set, because a
                    // confirmed request gets an answer.
                    index = EncodeHeader(pbuffer, 0x0a, Address, true);
                    pbuffer[index++] = 0x00;    // confirmed request
                    pbuffer[index++] = Bacdcode.encode_max_segs_max_apdu(0, (int)Bacdef.MAX_APDU_IP);
                    pbuffer[index++] = BACnetInvoke.NextInvoke(this);
                    pbuffer[index++] = 14;      // ReadPropertyMultiple
                    // Context tag 0 holds the device object identifier, and opening and closing
                    // tag 1 wrap the property list, with each property encoded as a context-0
                    // enumerated value.
                    index += Bacdcode.encode_context_object_id(&pbuffer[index], 0, (ushort)BACNET_OBJECT_TYPE.OBJECT_DEVICE, Instance);
                    index += Bacdcode.encode_opening_tag(&pbuffer[index], 1);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], 0, (uint)BACNET_PROPERTY_ID.PROP_OBJECT_NAME);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], 0, (uint)BACNET_PROPERTY_ID.PROP_MODEL_NAME);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], 0, (uint)BACNET_PROPERTY_ID.PROP_FIRMWARE_REVISION);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], 0, (uint)BACNET_PROPERTY_ID.PROP_APPLICATION_SOFTWARE_VERSION);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], 0, (uint)BACNET_PROPERTY_ID.PROP_DESCRIPTION);
                    index += Bacdcode.encode_closing_tag(&pbuffer[index], 1);
                }
            }
            return SetLength(BIPbuff, index);
        }

        //decodes the complex ACK of EncodeReadDeviceAllProperties; error results are skipped
        public void DecodeReadDeviceAllProperties(byte[] BIPbuff)
        {
            BACNET_ADDRESS src = new BACNET_ADDRESS();
            int end;
            int index = DecodeHeader(BIPbuff, BIPbuff == null ? 0 : BIPbuff.Length, ref src, out end);
            // Three APDU bytes come first: 0x30 for the complex ACK, the invoke ID, which is
            // passed over, and the service byte, which must be 14 as in the request.
            if (index < 0 || index + 3 > end || BIPbuff[index] != 0x30 || BIPbuff[index + 2] != 14)
                return;
            index += 3;
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    ushort type;
                    uint instance;
                    int len = Bacdcode.decode_context_object_id(&pbuffer[index], 0, &type, &instance);
                    if (len < 0 || !Bacdcode.decode_is_opening_tag_number(&pbuffer[index + len], 1))
                        return;
                    // The +1 steps over the one-byte opening tag 1 of the result list.
                    index += len + 1;
                    // Each pass handles one result: the property ID in context tag 2, then either
                    // a value inside tag 4 or an error inside tag 5.
                    while (index < end && !Bacdcode.decode_is_closing_tag_number(&pbuffer[index], 1))
                    {
                        uint propertyID;
                        len = Bacdcode.decode_context_enumerated(&pbuffer[index], 2, &propertyID);
                        if (len < 0)
                            return;
                        index += len;
                        // Starts as the error case and is set to 4 when a value follows.
                        byte tag = 5;
                        if (Bacdcode.decode_is_opening_tag_number(&pbuffer[index], 4))
                        {
                            tag = 4;
                            // index + 1 skips the opening tag 4. A value that is not a non-empty
                            // character string gives null and leaves the field unchanged.
                            string text = decodeCharacterString(BIPbuff, index + 1, end);
                            if (text != null)
                            {
                                // Property IDs outside this list are read past but stored nowhere.
                                switch ((BACNET_PROPERTY_ID)propertyID)
                                {
                                    case BACNET_PROPERTY_ID.PROP_OBJECT_NAME: Name = text; break;
                                    case BACNET_PROPERTY_ID.PROP_MODEL_NAME: Model = text; break;
                                    case BACNET_PROPERTY_ID.PROP_FIRMWARE_REVISION: Firmware = text; break;
                                    case BACNET_PROPERTY_ID.PROP_APPLICATION_SOFTWARE_VERSION: Software = text; break;
                                    case BACNET_PROPERTY_ID.PROP_DESCRIPTION: Description = text; break;
                                }
                            }
                        }
                        else if (!Bacdcode.decode_is_opening_tag_number(&pbuffer[index], 5))
                            return;
                        // Steps over the opening tag. The loop then skips each element by its tag
                        // header plus tag_len: one value for tag 4, or two for tag 5 (error class
                        // and error code).
                        index++;
                        for (int values = (tag == 4) ? 1 : 2; values > 0 && index < end; values--)
                        {
                            byte tag_number;
                            uint tag_len;
                            index += Bacdcode.decode_tag_number_and_value(&pbuffer[index], &tag_number, &tag_len);
                            index += (int)tag_len;
                        }
                        // Steps over the one-byte closing tag 4 or 5.
                        index++;
                    }
                }
            }
        }

        //decodes an application-tagged character string at index, or null
        static unsafe string decodeCharacterString(byte[] BIPbuff, int index, int end)
        {
            fixed (byte* pbuffer = BIPbuff)
            {
                byte tag_number;
                uint tag_len;
                index += Bacdcode.decode_tag_number_and_value(&pbuffer[index], &tag_number, &tag_len);
                // Rejects anything that is not a character string, as well as empty values, values
                // over 512 bytes and values running past end.
                if (tag_number != (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_CHARACTER_STRING
                    || tag_len == 0 || tag_len > 512 || index + tag_len > end)
                {
                    return null;
                }
                char[] text = new char[512];
                fixed (char* ptext = text)
                {
                    Bacdcode.decode_character_string(&pbuffer[index], tag_len, ptext);
                }
                // The result is tag_len - 1 characters because a BACnet character string starts
                // with a character-set byte, so a 6-byte value gives 5 characters.
                return new string(text, 0, (int)tag_len - 1);
            }
        }
    }
}
