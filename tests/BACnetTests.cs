/*
 * Unit tests for the BACnet classes. The object tests encode read and write requests into byte
 * buffers and compare them with fixed bytes, then feed hand-built acknowledgements to the decoders
 * and check the fields these fill. The device tests cover Who-Is and I-Am frames, invoke id
 * bookkeeping, routed addresses and private transfer frames. Objects and devices register in
 * static tables (BACnetObject.obj_table, BACnetDevice.DevicesList). The assembly attribute turns
 * off parallel test runs, which would let one test see another's entries.
 */
using System;
using System.Collections.Generic;
using BACnet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BACnetObjectTests
{
    /// <summary>
    /// One device shared by every object test, built with an empty MAC address and network 0; each
    /// object is constructed against it.
    /// </summary>
    static BACnetDevice device = new BACnetDevice(1, new BACNET_ADDRESS(new byte[0], 0), "127.0.0.2");

    // the property ids of a read list, each written as context tag 0
    static List<uint> PropertyIds(byte[] buff, int len)
    {
        List<uint> ids = new List<uint>();
        // Reads tag after tag: the low three bits of a tag byte give the byte count n of the id
        // that follows, high byte first. For 0x09, 0x4D: n = 0x09 & 0x07 = 1, id = 0x4D = 77, and
        // i moves on by 2.
        for (int i = 0; i < len; )
        {
            int n = buff[i] & 0x07;
            uint id = 0;
            for (int k = 1; k <= n; k++)
                id = (id << 8) | buff[i + k];
            ids.Add(id);
            // Skipping the tag byte plus its n value bytes lands on the next tag; len, not the
            // buffer size, ends the loop, so the unused tail of the buffer is never read.
            i += n + 1;
        }
        return ids;
    }

    [Fact]
    public void AnalogInputListsNameAndFormat()
    {
        BACnetAI ai = new BACnetAI(5, device);
        byte[] buff = new byte[200];
        // Called with offset 0, so the returned position doubles as the length of the encoded
        // list.
        int len = ai.EncodeReadAllProperties(ref buff, 0);
        // The refresh list (8 ids) keeps the read-all order and drops 31, 118, 69, 65 and 106 from
        // the 13 ids of the read-all list.
        Assert.Equal(new uint[] { 77, 28, 85, 31, 111, 36, 103, 81, 118, 117, 69, 65, 106 }, PropertyIds(buff, len));
        len = ai.EncodeReadRefreshProperties(ref buff, 0);
        Assert.Equal(new uint[] { 77, 28, 85, 111, 36, 103, 81, 117 }, PropertyIds(buff, len));

        // [2] object-name, [4] { "Room" }, then [2] description, [4] { "Hall" }
        byte[] ack = { 0x29, 0x4D, 0x4E, 0x75, 0x05, 0x00, (byte)'R', (byte)'o', (byte)'o', (byte)'m', 0x4F,
                       0x29, 0x1C, 0x4E, 0x75, 0x05, 0x00, (byte)'H', (byte)'a', (byte)'l', (byte)'l', 0x4F };
        // The decoder handles one property result per call and returns the position of that
        // result's last byte: 10, the closing byte after "Room", so the second result starts at
        // index + 1.
        int index = ai.DecodeReadAllProperties(ack, 0);
        Assert.Equal(10, index);
        // The return of the second call is not needed; only the Description it fills is checked.
        ai.DecodeReadAllProperties(ack, index + 1);
        Assert.Equal("Room", ai.Name);
        Assert.Equal("Hall", ai.Description);

        // The data fields are set directly, with no decode, to give GetObjectData and the
        // formatter values to show.
        ai.data.Present_Value = 21.5f;
        ai.data.Units = 62;
        // The row holds a ushort 0, the instance number, the name decoded above and the present
        // value, in that order.
        object[] row = ai.GetObjectData();
        Assert.Equal((ushort)0, row[0]);
        Assert.Equal(5u, row[1]);
        Assert.Equal("Room", row[2]);
        Assert.Equal(21.5f, row[3]);
        // The value to format is passed in, while the unit text comes from data.Units, set to 62
        // above.
        Assert.Equal("21.5 °C", ai.PresentValueFormat(21.5f));
    }

    [Fact]
    public void DecodeSkipsUnknownPropertyAndWrongTag()
    {
        BACnetAO ao = new BACnetAO(6, device);
        // present-value as a real is skipped up to its closing tag; a name that is no string is ignored
        byte[] ack = { 0x29, 0x55, 0x4E, 0x44, 0x41, 0xAC, 0x00, 0x00, 0x4F,
                       0x29, 0x4D, 0x4E, 0x21, 0x05, 0x4F };
        // Even when the value is skipped, the decoder returns the position of the result's closing
        // byte, 8, so a caller can go on at 9, as the next line does.
        Assert.Equal(8, ao.DecodeReadAllProperties(ack, 0));
        ao.DecodeReadAllProperties(ack, 9);
        Assert.Equal("", ao.Name);
    }

    [Fact]
    public void WritePropertyEncodings()
    {
        BACnetBI bi = new BACnetBI(1, device);
        byte[] buff = new byte[64];
        // EncodeWriteProperty returns the byte count and picks the encoding from the property and
        // the value's type: here a bool present value takes a tag byte and a value byte.
        Assert.Equal(2, bi.EncodeWriteProperty(ref buff, 0, BACNET_PROPERTY_ID.PROP_PRESENT_VALUE, true));
        Assert.Equal(new byte[] { 0x91, 0x01 }, new byte[] { buff[0], buff[1] });
        // A string takes one byte ahead of its characters, so "On" needs 2 + 2 = 4 bytes.
        Assert.Equal(4, bi.EncodeWriteProperty(ref buff, 0, BACNET_PROPERTY_ID.PROP_ACTIVE_TEXT, "On"));
        Assert.Equal(new byte[] { 0x73, 0x00, (byte)'O', (byte)'n' }, new byte[] { buff[0], buff[1], buff[2], buff[3] });
        // 1000 = 0x03E8 needs two value bytes, so the tag's low bits hold 2 and the total is 3.
        Assert.Equal(3, bi.EncodeWriteProperty(ref buff, 0, BACNET_PROPERTY_ID.PROP_BI_PRESENT_RESISTANCE, 1000u));
        Assert.Equal(new byte[] { 0x22, 0x03, 0xE8 }, new byte[] { buff[0], buff[1], buff[2] });
        // The same bool written as out-of-service fits in the tag byte alone, one byte in all, so
        // the property id and not just the value type decides the form.
        Assert.Equal(1, bi.EncodeWriteProperty(ref buff, 0, BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE, true));
        Assert.Equal(0x11, buff[0]);

        BACnetProgram program = new BACnetProgram(2, device);
        // A byte value for program-change is written in the same two-byte form that the bool
        // present value used.
        Assert.Equal(2, program.EncodeWriteProperty(ref buff, 0, BACNET_PROPERTY_ID.PROP_PROGRAM_CHANGE, (byte)3));
        Assert.Equal(new byte[] { 0x91, 0x03 }, new byte[] { buff[0], buff[1] });
    }

    [Fact]
    public void PresentValueFormats()
    {
        BACnetBI bi = new BACnetBI(3, device);
        // With no active text set, the binary input falls back to ACTIVE; once Inactive_Text is
        // set, false shows that text.
        Assert.Equal("ACTIVE", bi.PresentValueFormat(true));
        bi.data.Inactive_Text = "Closed";
        Assert.Equal("Closed", bi.PresentValueFormat(false));

        BACnetMSV msv = new BACnetMSV(4, device);
        // Without State_Text the multi-state value hands back the number itself, as a uint.
        Assert.Equal(1u, msv.PresentValueFormat(1u));
        msv.data.State_Text = new string[] { "Off", "Low", "High" };
        // states count from 1
        msv.data.Present_Value = 1;
        // Both data.Present_Value and the argument carry the same state, so the check holds
        // whichever one the lookup reads; state 1 maps to State_Text[0] and state 3 to
        // State_Text[2].
        Assert.Equal("Off", msv.PresentValueFormat(1u));
        msv.data.Present_Value = 3;
        Assert.Equal("High", msv.PresentValueFormat(3u));

        DateTime t = new DateTime(2026, 3, 4, 5, 6, 7);
        // Date values use the current culture's short date pattern and time values its long time
        // pattern, so the expected strings come from the same ToString calls.
        Assert.Equal(t.ToString("d"), new BACnetDV(5, device).PresentValueFormat(t));
        Assert.Equal(t.ToString("T"), new BACnetTV(6, device).PresentValueFormat(t));
        // Converting through BACNET_DATE keeps only the date part; the time of day is dropped.
        Assert.Equal(t.Date, new BACNET_DATE(t).Convert_to_datetime());
        // A program state given as byte 2 shows as RUNNING.
        Assert.Equal("RUNNING", new BACnetProgram(7, device).PresentValueFormat((byte)2));
    }

    [Fact]
    public void ProgramSourceIsReadInBlocks()
    {
        BACnetProgram program = new BACnetProgram(8, device);
        // the first request asks for block 1
        byte[] buff = new byte[16];
        Assert.Equal(4, program.EncodeReadSource(ref buff, 0));
        Assert.Equal(new byte[] { 0x09, 0x5B, 0x19, 0x01 }, new byte[] { buff[0], buff[1], buff[2], buff[3] });
        // [1] program-location, block 1, [3] { octet string "abcde" }
        byte[] ack = { 0x19, 0x5B, 0x21, 0x01, 0x3E, 0x65, 0x05, (byte)'a', (byte)'b', (byte)'c', (byte)'d', (byte)'e', 0x3F };
        // The decoder returns 12, the position of the ack's last byte, and appends the five octets
        // to data.Source.
        Assert.Equal(12, program.DecodeReadProgramSource(ack, 0));
        Assert.Equal("abcde", program.data.Source);
        // a block out of order is not appended
        program.DecodeReadProgramSource(ack, 0);
        // Decoding block 1 a second time leaves Source unchanged, because after the first block
        // the program expects the next block number.
        Assert.Equal("abcde", program.data.Source);
    }

    [Fact]
    public void ClearEmptiesObjectTable()
    {
        // Constructing an object adds its row to the static obj_table; the object itself is not
        // kept.
        new BACnetAI(9, device);
        Assert.NotEqual(0, BACnetObject.obj_table.Rows.Count);
        // The shared device is added so that Clear has a device to remove as well as rows.
        BACnetDevice.DevicesList.Add(device);
        // Clear empties both the object table and the device list, which Device_Count reflects.
        BACnetDevice.Clear();
        Assert.Equal(0, BACnetObject.obj_table.Rows.Count);
        Assert.Equal(0, BACnetDevice.Device_Count);
    }
}

public class BACnetDeviceTests
{
    /// <summary>
    /// Builds a 21-byte I-Am frame, which its fourth byte, 0x15, matches. Only the low 16 bits of
    /// the instance go in, high byte first: 123 gives 0x00, 0x7B.
    /// </summary>
    static byte[] IAm(uint instance)
    {
        return new byte[] { 0x81, 0x0b, 0x00, 0x15, 0x01, 0x00, 0x10, 0x00, 0xC4, 0x02, 0x00, (byte)(instance >> 8), (byte)instance,
                            0x22, 0x05, 0xC4, 0x91, 0x00, 0x22, 0x02, 0x05 };
    }

    [Fact]
    public void WhoIsIAmAndReadProperties()
    {
        // Other tests leave devices in the static list; clearing first lets Device_Count start at
        // 0.
        BACnetDevice.Clear();
        byte[] buff = new byte[1500];
        // Who-Is is 12 bytes, written from the start of the buffer.
        Assert.Equal(12, BACnetDevice.EncodeWhoIs(ref buff));
        Assert.Equal(new byte[] { 0x81, 0x0b, 0x00, 0x0c, 0x01, 0x20, 0xFF, 0xFF, 0x00, 0xFF, 0x10, 0x08 }, new ArraySegment<byte>(buff, 0, 12));

        // A valid I-Am yields a new device holding the frame's instance and the sender's IP.
        BACnetDevice dev = BACnetDevice.DecodeIAm(IAm(123), "127.0.0.2");
        Assert.Equal(123u, dev.Instance);
        Assert.Equal(0, dev.Address.net);
        // A second I-Am with the same instance from another IP returns the same object and moves
        // it to the new IP, so the count stays 1.
        Assert.Same(dev, BACnetDevice.DecodeIAm(IAm(123), "127.0.0.3"));
        Assert.Equal("127.0.0.3", dev.IP);
        Assert.Equal(1, BACnetDevice.Device_Count);

        int len = dev.EncodeReadDeviceAllProperties(ref buff);
        // The invoke id is picked inside the encoder, so the test reads it from position 8 of the
        // request rather than predicting it; the expected frame casts len into its one-byte length
        // field.
        byte id = buff[8];
        Assert.Equal(new byte[] { 0x81, 0x0a, 0x00, (byte)len, 0x01, 0x04, 0x00, 0x05, id, 0x0e, 0x0c, 0x02, 0x00, 0x00, 0x7b, 0x1e,
                                  0x09, 0x4d, 0x09, 0x46, 0x09, 0x2c, 0x09, 0x0c, 0x09, 0x1c, 0x1f }, new ArraySegment<byte>(buff, 0, len));

        // name "DevO" (an 'O' is the byte of a closing tag [4]), an error for the model, firmware "1.2"
        byte[] ack = { 0x81, 0x0a, 0x00, 0x2d, 0x01, 0x00, 0x30, id, 0x0e, 0x0c, 0x02, 0x00, 0x00, 0x7b, 0x1e,
                       0x29, 0x4d, 0x4e, 0x75, 0x05, 0x00, (byte)'D', (byte)'e', (byte)'v', (byte)'O', 0x4f,
                       0x29, 0x46, 0x5e, 0x91, 0x02, 0x91, 0x20, 0x5f,
                       0x29, 0x2c, 0x4e, 0x75, 0x04, 0x00, (byte)'1', (byte)'.', (byte)'2', 0x4f, 0x1f };
        // The ack carries the id at position 7, one earlier than in the request; the encode above
        // registered dev under that id, so GetDeviceByInvoke finds it.
        Assert.Equal(id, BACnetInvoke.DecodeInvokeId(ack));
        Assert.Same(dev, BACnetInvoke.GetDeviceByInvoke(ack));
        // The decoder fills Name and Firmware from their results and leaves Model at its empty
        // default, because that result holds an error instead of a string.
        dev.DecodeReadDeviceAllProperties(ack);
        Assert.Equal("DevO", dev.Name);
        Assert.Equal("", dev.Model);
        Assert.Equal("1.2", dev.Firmware);
    }

    [Fact]
    public void ShortAndForeignFramesAreRefused()
    {
        byte[] whoIs = new byte[1500];
        BACnetDevice.EncodeWhoIs(ref whoIs);
        // A frame too short to hold a header gives null, not an exception.
        Assert.Null(BACnetDevice.DecodeIAm(new byte[3], "127.0.0.2"));
        // A Who-Is is not an I-Am, so it also gives null.
        Assert.Null(BACnetDevice.DecodeIAm(whoIs, "127.0.0.2"));
        byte[] notDevice = IAm(5);
        notDevice[9] = 0x00;    // an analog input, not a device
        Assert.Null(BACnetDevice.DecodeIAm(notDevice, "127.0.0.2"));
        // DecodeInvokeId reports both a too-short frame and a frame with no invoke id as -1.
        Assert.Equal(-1, BACnetInvoke.DecodeInvokeId(new byte[4]));
        Assert.Equal(-1, BACnetInvoke.DecodeInvokeId(whoIs));
        // An I-Am matches no pending request, so no device comes back.
        Assert.Null(BACnetInvoke.GetDeviceByInvoke(IAm(5)));
        // a destination address of 255 bytes: longer than any MAC address
        byte[] routed = new byte[300];
        // The 300-byte buffer holds all 255 address bytes, so the frame is long enough to read; -1
        // is expected anyway.
        new byte[] { 0x81, 0x0a, 0x01, 0x2c, 0x01, 0x20, 0x00, 0x05, 0xFF }.CopyTo(routed, 0);
        routed[266] = 9;
        Assert.Equal(-1, BACnetInvoke.DecodeInvokeId(routed));
    }

    [Fact]
    public void InvokeIdsAreUniquePerDevice()
    {
        BACnetDevice a = new BACnetDevice(1, new BACNET_ADDRESS(), "127.0.0.2");
        BACnetDevice b = new BACnetDevice(2, new BACNET_ADDRESS(), "127.0.0.3");
        // NextInvoke reserves an id for a device; the first ids handed out here are non-zero and
        // differ between the two devices.
        byte ia = BACnetInvoke.NextInvoke(a);
        byte ib = BACnetInvoke.NextInvoke(b);
        Assert.NotEqual(0, ia);
        Assert.NotEqual(ia, ib);
        // a device holds one id: its next request frees the old one first
        Assert.Equal(ia, BACnetInvoke.NextInvoke(a));
        // With a's id asked for again, b's id still maps back to b, read from position 7 of the
        // ack.
        byte[] ack = { 0x81, 0x0a, 0x00, 0x09, 0x01, 0x00, 0x30, ib, 0x0e };
        Assert.Same(b, BACnetInvoke.GetDeviceByInvoke(ack));
    }

    [Fact]
    public unsafe void RoutedAddressRoundTrip()
    {
        byte[] buff = new byte[32];
        BACNET_ADDRESS dst = new BACNET_ADDRESS(new byte[] { 0x05 }, 2001);
        BACNET_ADDRESS src = new BACNET_ADDRESS(new byte[] { 0x0a, 0x0b }, 300);
        fixed (byte* p = buff)
        {
            // The 11 bytes trace as: one leading byte, network 2001 = 0x07D1, MAC length 1 and
            // 0x05, network 300 = 0x012C, MAC length 2 and 0x0a 0x0b, and a final 0xFF.
            Assert.Equal(11, BACNET_ADDRESS.EncodeAddress(p, dst, src, true));
            Assert.Equal(new byte[] { 0x2C, 0x07, 0xD1, 0x01, 0x05, 0x01, 0x2C, 0x02, 0x0a, 0x0b, 0xFF }, new ArraySegment<byte>(buff, 0, 11));
            BACNET_ADDRESS d = new BACNET_ADDRESS(), s = new BACNET_ADDRESS();
            // Decoding reads back exactly the 11 bytes written and fills both addresses.
            Assert.Equal(11, BACNET_ADDRESS.DecodeAddress(p, ref d, ref s));
            Assert.Equal(2001, d.net);
            Assert.Equal(new byte[] { 0x05 }, d.mac);
            Assert.Equal(300, s.net);
            Assert.Equal(new byte[] { 0x0a, 0x0b }, s.mac);
        }
    }

    [Fact]
    public void PrivateTransferRoundTrip()
    {
        // The payload bytes are carried unchanged inside an octet string, as the expected frame
        // shows.
        byte[] frame = { 1, 17, 0xC0, 0x2C };
        byte[] buff = new byte[1500];
        int len = BACnetPrivateTransfer.EncodePrivateTransfer(new BACNET_ADDRESS(new byte[0], 0), frame, frame.Length, 7, ref buff);
        // confirmed request, invoke 7, service 18, [0] vendor 517, [1] service, [2] { octet string }
        Assert.Equal(new byte[] { 0x81, 0x0a, 0x00, (byte)len, 0x01, 0x04, 0x00, 0x05, 7, 18, 0x0a, 0x02, 0x05, 0x19, 0x01, 0x2e, 0x64, 1, 17, 0xC0, 0x2C, 0x2f },
                     new ArraySegment<byte>(buff, 0, len));
        // Fed the encoder's own request, the decoder returns 0, while the ack below returns its
        // payload; frame[0] only receives the id here.
        Assert.Equal(0, BACnetPrivateTransfer.DecodePrivateTransfer(buff, len, ref frame, ref frame[0]));

        byte[] ack = { 0x81, 0x0a, 0x00, 0x14, 0x01, 0x00, 0x30, 9, 18, 0x0a, 0x02, 0x05, 0x19, 0x01, 0x2e, 0x63, 1, 17, 0x55, 0x2f };
        byte[] received = new byte[16];
        byte id = 0;
        // The ack's octet string holds 3 bytes, which are copied into received; the return is that
        // count, and id gets the ack's invoke id, 9.
        Assert.Equal(3, BACnetPrivateTransfer.DecodePrivateTransfer(ack, ack.Length, ref received, ref id));
        Assert.Equal(9, id);
        Assert.Equal(new byte[] { 1, 17, 0x55 }, new ArraySegment<byte>(received, 0, 3));
        ack[11] = 0x06;     // another vendor
        Assert.Equal(0, BACnetPrivateTransfer.DecodePrivateTransfer(ack, ack.Length, ref received, ref id));
    }
}
