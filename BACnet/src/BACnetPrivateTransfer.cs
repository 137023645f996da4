/*
 * Wraps a raw device frame in a ConfirmedPrivateTransfer request and unwraps it from the matching
 * complex ACK, using BACnetDevice's header helpers. EncodePrivateTransfer takes the caller's
 * invoke ID. DecodePrivateTransfer hands back the ACK's invoke ID so that the caller can pair the
 * answer with its request.
 */
using System;

namespace BACnet
{
    /// <summary>
    /// Tunnels a device frame through BACnet/IP in a ConfirmedPrivateTransfer of the vendor.
    /// </summary>
    public class BACnetPrivateTransfer
    {
        public const byte SERVICE_CONFIRMED_PRIVATE_TRANSFER = 18;
        public const uint SERVICE_NUMBER = 1;    // the vendor's service that carries a device frame

        public static int EncodePrivateTransfer(BACNET_ADDRESS dst, byte[] buff, int len, byte invokeId, ref byte[] BIPbuff)
        {
            int index;
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    index = BACnetDevice.EncodeHeader(pbuffer, 0x0a, dst, true);
                    pbuffer[index++] = 0x00;    // confirmed request
                    pbuffer[index++] = Bacdcode.encode_max_segs_max_apdu(0, (int)Bacdef.MAX_APDU_IP);
                    pbuffer[index++] = invokeId;
                    pbuffer[index++] = SERVICE_CONFIRMED_PRIVATE_TRANSFER;
                    // Context tag 0 carries the vendor ID and tag 1 the service number, and
                    // DecodePrivateTransfer rejects answers whose values differ.
                    index += Bacdcode.encode_context_unsigned(&pbuffer[index], 0, Bacdef.BACNET_VENDOR_ID);
                    index += Bacdcode.encode_context_unsigned(&pbuffer[index], 1, SERVICE_NUMBER);
                    index += Bacdcode.encode_opening_tag(&pbuffer[index], 2);
                    // Only the first len bytes of buff go into the octet string inside tag 2.
                    index += Bacdcode.encode_application_octet_bytes_string(&pbuffer[index], buff, len);
                    index += Bacdcode.encode_closing_tag(&pbuffer[index], 2);
                }
            }
            return BACnetDevice.SetLength(BIPbuff, index);
        }

        //copies the tunnelled frame of a complex ACK to buff and returns its length; 0 for any other frame
        public static int DecodePrivateTransfer(byte[] BIPbuff, int len, ref byte[] buff, ref byte id)
        {
            BACNET_ADDRESS src = new BACNET_ADDRESS();
            int end;
            int index = BACnetDevice.DecodeHeader(BIPbuff, len, ref src, out end);
            // Only frames with BVLC function 0x0a and all three APDU header bytes are examined.
            if (index < 0 || BIPbuff[1] != 0x0a || index + 3 > end)
                return 0;
            if (BIPbuff[index] != 0x30 || BIPbuff[index + 2] != SERVICE_CONFIRMED_PRIVATE_TRANSFER)
                return 0;
            // Read before index moves on, and copied to id only after the whole frame passes.
            byte invoke = BIPbuff[index + 1];
            index += 3;
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    uint vendor, service;
                    int n = Bacdcode.decode_context_unsigned(&pbuffer[index], 0, &vendor);
                    if (n < 0 || vendor != Bacdef.BACNET_VENDOR_ID)
                        return 0;
                    index += n;
                    n = Bacdcode.decode_context_unsigned(&pbuffer[index], 1, &service);
                    // The +1 below steps over the one-byte opening tag 2.
                    if (n < 0 || service != SERVICE_NUMBER || !Bacdcode.decode_is_opening_tag_number(&pbuffer[index + n], 2))
                        return 0;
                    index += n + 1;
                    byte tag_number;
                    uint tag_len;
                    index += Bacdcode.decode_tag_number_and_value(&pbuffer[index], &tag_number, &tag_len);
                    // The payload must be an octet string that ends within the frame and fits in
                    // buff; otherwise the method returns 0.
                    if (tag_number != (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_OCTET_STRING
                        || index + tag_len > end || tag_len > buff.Length)
                        return 0;
                    Bacdcode.decode_octet_string(&pbuffer[index], tag_len, buff);
                    id = invoke;
                    // An empty octet string also returns 0, the same value as a rejected frame,
                    // although id has been set.
                    return (int)tag_len;
                }
            }
        }
    }
}
