/*
 * Gives out one-byte invoke ids for requests to devices and maps a received packet back to the
 * device its invoke id belongs to. A single static list pairs each id with a device, so a reply's
 * id is found only after NextInvoke has registered it. The list keeps at most one entry per device
 * and at most 255 entries. Ids run from 1 to 255, so 0 and -1 act as "no match".
 */
using System;
using System.Collections.Generic;

namespace BACnet
{
    public class BACnetInvoke
    {
        private static System.Collections.ArrayList invokes = new System.Collections.ArrayList();

        /// <summary>
        /// Any earlier id for this device is dropped first, so each device holds at most one id.
        /// </summary>
        public static byte NextInvoke(BACnetDevice obj)
        {
            foreach (Invoke i in invokes)
            {
                if (i.bacnet_object == obj)
                {
                    // The break straight after Remove is what stops the foreach from going on over
                    // a list it has just changed, which would throw.
                    invokes.Remove(i); // erase previous invoke_id for this device
                    break;
                }
            }

            byte put = 1;

            // Entries are appended at the end, so position 0 holds the oldest one, and its id is
            // taken over by this device.
            if (invokes.Count >= 255) // re-use first invoke if buffer is full
            {
                put = ((Invoke)invokes[0]).invoke_id;
                invokes.RemoveAt(0);
            }
            else
            {
                // Takes the lowest free id; with ids {1, 2, 4} in use the result is 3. Fewer than
                // 255 entries leave at least one id in 1..255 free, so the search stops before put
                // wraps.
                for (put = 1; put <= 255; put++)
                {
                    bool exist = false;
                    foreach (Invoke i in invokes)
                    {
                        if (i.invoke_id == put)
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        break;
                    }
                }
            }

            invokes.Add(new Invoke(put, obj));

            return put;
        }

        private static byte GetInvoke(BACnetDevice obj)
        {
            foreach (Invoke i in invokes)
                if (i.bacnet_object == obj) return i.invoke_id;

            return 0;
        }

        private static BACnetDevice GetDevice(byte invoke_id)
        {
            foreach (Invoke i in invokes)
                if (i.invoke_id == invoke_id) return i.bacnet_object;

            return null;
        }

        public static unsafe int DecodeInvokeId(byte[] BIPbuff)
        {
            if (BIPbuff == null || BIPbuff.Length < 5)
                return -1;

            if ((BIPbuff[0] != Bacdef.BVLL_TYPE_BACNET_IP) || (BIPbuff[1] != 0x0a) || (BIPbuff[4] != Bacdef.BACNET_PROTOCOL_VERSION))
                return -1;

            // This is the 16-bit big-endian length from bytes 2 and 3; for example, 0x01, 0x02
            // gives 258.
            int apdu_len = BIPbuff[2] << 8 | BIPbuff[3];
            int index = 5;
            BACNET_ADDRESS destination = new BACNET_ADDRESS();
            BACNET_ADDRESS src = new BACNET_ADDRESS();
            byte[] npdu = new byte[Bacdef.MAX_NPDU];
            // Copies at most MAX_NPDU bytes, and fewer when the packet is shorter, so Array.Copy
            // never reads past the packet.
            Array.Copy(BIPbuff, index, npdu, 0, Math.Min(npdu.Length, BIPbuff.Length - index));
            fixed (byte* buff = npdu)
            {
                // Adds the length of the network header, so index moves to the first byte of the
                // APDU; a header the decoder refuses leaves index below 5.
                index += BACNET_ADDRESS.DecodeAddress(buff, ref destination, ref src); // skip Addresses
            }
            // Both the first APDU byte and the byte after it must lie inside the array.
            if (index < 5 || index + 1 >= BIPbuff.Length) return -1;

            if (BIPbuff[index] == 0x10) return -1; // no complex-ACK

            index++;

            // The id position must also fall inside the length the header declares.
            if (index >= apdu_len) return -1; // eroor

            return BIPbuff[index];
        }

        public static BACnetDevice GetDeviceByInvoke(byte[] BIPbuff)
        {
            int invoke_id = DecodeInvokeId(BIPbuff);

            // Values of 0 and below are rejected, since -1 marks a failed decode and 0 is never
            // given out.
            if (invoke_id > 0) return GetDevice((byte)invoke_id);

            return null;
        }

        class Invoke
        {
            public byte invoke_id;
            public BACnetDevice bacnet_object;

            public Invoke(byte i, BACnetDevice obj)
            {
                invoke_id = i;
                bacnet_object = obj;
            }
        }
    }
}
