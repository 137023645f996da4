using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BACnet;
using Communication;
using Xunit;

// BACnet/IP against the device stand-in and against sockets of the test.
public class BACnetLinkTests
{
    /// <summary>
    /// Searches child controls at any depth; an empty result makes the [0] throw, so a renamed
    /// control fails the test here.
    /// </summary>
    static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// Handles pending window messages in 20 ms rounds: Pump(100) gives five rounds, and any value
    /// from 1 to 20 gives one.
    /// </summary>
    static void Pump(int milliseconds)
    {
        for (int t = 0; t < milliseconds; t += 20)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Clicks Scan and checks that it is disabled at once, then pumps up to 1500 rounds of 20 ms
    /// (about 30 seconds) before requiring it to be enabled again.
    /// </summary>
    static void ScanAndWait(Form form)
    {
        Button scan = Find<Button>(form, "buttonScan");
        scan.PerformClick();
        Assert.False(scan.Enabled);
        for (int t = 0; t < 1500 && !scan.Enabled; t++)
            Pump(20);
        Assert.True(scan.Enabled);
    }

    [Fact]
    public void ScanListsDevicesAndSavesMarked()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            rig.Device("bacnet:127.0.0.2:" + port, "instance=1001", "name=ELP20A", "model=MODEL-ONE", "firmware=F1", "software=S1", "description=D1");
            rig.Device("bacnet:127.0.0.3:" + port, "instance=77", "name=ELP20B", "model=M2", "firmware=F2", "software=S2", "description=D2");
            string file = Application.StartupPath + "\\Communication.cnf";
            CurrentConfiguration c = Rig.Config(ComModeType.BACnetIP, TCPUDPModeType.UDP, port);
            c.BroadcastIPs = new string[] { "127.0.0.2", "127.0.0.3" };
            c.BACnetTimeout = 1000;
            Configuration.Current = c;
            Configuration.writeConfiguration(file);
            try
            {
                CommunicationSettings.MainForm form = new CommunicationSettings.MainForm();
                form.Show();
                ScanAndWait(form);
                ListView list = Find<ListView>(form, "listViewDevices");
                Assert.Equal(2, list.Items.Count);
                // a second scan updates the rows
                ScanAndWait(form);
                Assert.Equal(2, list.Items.Count);
                // a click on the instance column sorts by number
                typeof(ListView).GetMethod("OnColumnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list, new object[] { new ColumnClickEventArgs(1) });
                // Row layout: the check box column with empty text, then instance, name, firmware,
                // model, software, description and IP address.
                Assert.Equal(new string[] { "", "77", "ELP20B", "F2", "M2", "S2", "D2", "127.0.0.3" }, Texts(list.Items[0]));
                Assert.Equal(new string[] { "", "1001", "ELP20A", "F1", "MODEL-ONE", "S1", "D1", "127.0.0.2" }, Texts(list.Items[1]));
                list.Items[1].Checked = true;
                Find<Button>(form, "buttonOK").PerformClick();

                // Read back from the file, the devices keep the sorted order, 77 then 1001, and
                // only the checked row is marked.
                Configuration.readConfiguration(file);
                DeviceCom[] devices = Configuration.Current.Devices;
                Assert.Equal(2, devices.Length);
                Assert.False(devices[0].Marked);
                Assert.True(devices[1].Marked);
                Assert.Equal(1001u, devices[1].Instance);
                Assert.Equal("127.0.0.2", devices[1].IP);
                Assert.Equal(new string[] { "ELP20A", "MODEL-ONE", "F1", "S1", "D1" },
                             new string[] { devices[1].Name, devices[1].Model, devices[1].Firmware, devices[1].Software, devices[1].Description });
                Assert.Equal(0, devices[1].Address.net);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    [Fact]
    public void CancelDuringScanEndsProgram()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            rig.Device("bacnet:127.0.0.2:" + port, "instance=1001");
            CurrentConfiguration c = Rig.Config(ComModeType.BACnetIP, TCPUDPModeType.UDP, port);
            c.BACnetTimeout = 3000;
            rig.Write(c);
            // Runs the settings program as a separate process so that its exit and exit code can
            // be checked.
            Process settings = rig.Start("mono", Path.Combine(rig.Dir, "CommunicationSettings.exe"));
            // Scan, then Cancel while the scan still listens (under Xvfb the window has no frame)
            rig.Start("xdotool", "search --sync --onlyvisible --name \"Communication Settings\" sleep 1 mousemove --window %1 477 420 click 1 sleep 1 mousemove --window %1 842 420 click 1").WaitForExit();
            Assert.True(settings.WaitForExit(20000));
            Assert.Equal(0, settings.ExitCode);
        }
    }

    /// <summary>
    /// Subitem 0 is the item's own text, so the array follows the columns from the first.
    /// </summary>
    static string[] Texts(ListViewItem item)
    {
        string[] texts = new string[item.SubItems.Count];
        for (int i = 0; i < texts.Length; i++)
            texts[i] = item.SubItems[i].Text;
        return texts;
    }

    [Fact]
    public void UploadGoesToMarkedDeviceOnly()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            string marked = rig.Device("bacnet:127.0.0.2:" + port, "instance=1001");
            string other = rig.Device("bacnet:127.0.0.3:" + port, "instance=77");
            CurrentConfiguration c = Rig.Config(ComModeType.BACnetIP, TCPUDPModeType.UDP, port);
            c.Devices = new DeviceCom[] {
                new DeviceCom(false, 77, "", "", "", "", "", new BACNET_ADDRESS(new byte[0], 0), "127.0.0.3"),
                new DeviceCom(true, 1001, "", "", "", "", "", new BACNET_ADDRESS(new byte[0], 0), "127.0.0.2") };
            rig.Write(c);
            rig.Upload("");
            Assert.True(Rig.WaitFor(Path.Combine(marked, "version.bin"), 60));
            rig.AssertSame(marked, "project.bin", "regsdefvals.bin", "alarms.bin", "regsdescr.bin", "menuctrl.bin", "bacnetconf.bin", "version.bin");
            Assert.Single(Directory.GetFiles(other));
        }
    }

    static UdpClient Peer(out int port)
    {
        port = Rig.Port();
        CurrentConfiguration c = Rig.Config(ComModeType.BACnetIP, TCPUDPModeType.UDP, port);
        c.BACnetTimeout = 500;
        c.Devices = new DeviceCom[] { new DeviceCom(true, 5, "", "", "", "", "", new BACNET_ADDRESS(new byte[0], 0), "127.0.0.2") };
        Configuration.Current = c;
        UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), port));
        peer.Client.ReceiveTimeout = 5000;
        Assert.True(Connection.ComOpen(false));
        return peer;
    }

    [Fact]
    public void SegmentedAckArrivesWhole()
    {
        int port;
        using (UdpClient peer = Peer(out port))
        {
            try
            {
                IPEndPoint uploader = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);
                byte[] buff = new byte[1500];
                string ip = null;
                // complex ACK, invoke 5: segment 0 with more to follow, then segment 1, the last
                peer.Send(new byte[] { 0x81, 0x0a, 0x00, 0x0d, 0x01, 0x00, 0x3C, 5, 0, 4, 0x0e, 0xAA, 0xBB }, 13, uploader);
                // 0 means nothing is whole yet, but a SegmentAck must already have been sent.
                Assert.Equal(0, BACnetTSM.BACnetReceiveSegmentedPDU(ref buff, ref ip));
                IPEndPoint from = null;
                byte[] ack = peer.Receive(ref from);
                // SegmentAck 0x40 echoes invoke 5, sequence 0 and window 4.
                Assert.Equal(new byte[] { 0x40, 5, 0, 4 }, new ArraySegment<byte>(ack, 10, 4));
                // 0x38 keeps the segmented bit and drops more-follows, so sequence 1 is the last
                // segment.
                peer.Send(new byte[] { 0x81, 0x0a, 0x00, 0x0d, 0x01, 0x00, 0x38, 5, 1, 4, 0x0e, 0xCC, 0xDD }, 13, uploader);
                Assert.Equal(13, BACnetTSM.BACnetReceiveSegmentedPDU(ref buff, ref ip));
                // Reassembled: the segment fields are gone, 0x30 is a plain complex ACK and the
                // data is joined; 4 BVLC + 2 NPDU + 3 header + 4 data bytes = 13, matching the
                // length field 0x000d.
                Assert.Equal(new byte[] { 0x81, 0x0a, 0x00, 0x0d, 0x01, 0x00, 0x30, 5, 0x0e, 0xAA, 0xBB, 0xCC, 0xDD }, new ArraySegment<byte>(buff, 0, 13));
                ack = peer.Receive(ref from);
                Assert.Equal(new byte[] { 0x40, 5, 1, 4 }, new ArraySegment<byte>(ack, 10, 4));
            }
            finally
            {
                Connection.Close();
            }
        }
    }

    [Fact]
    public void ReplyWithForeignInvokeIdIsRefused()
    {
        int port;
        using (UdpClient peer = Peer(out port))
        {
            try
            {
                byte[] buff = new byte[Connection.MAX_BUFF_LEN];
                buff[0] = 1;
                buff[1] = 17;
                Connection.Send(buff, 2);
                IPEndPoint from = null;
                byte[] request = peer.Receive(ref from);
                // Byte 8 is the invoke id: 4 BVLC bytes, 2 NPDU bytes, then the PDU type and
                // max-APDU bytes.
                byte id = request[8];
                // the device's reply [1, 17, CRC] in a complex ACK of another invoke id
                byte[] reply = { 0x81, 0x0a, 0x00, 0x15, 0x01, 0x00, 0x30, (byte)(id + 1), 18, 0x0a, 0x02, 0x05, 0x19, 0x01, 0x2e, 0x64, 1, 17, 0xC0, 0x2C, 0x2f };
                peer.Send(reply, reply.Length, from);
                // The reply is well formed but answers invoke id + 1, so Receive must return 0.
                Assert.Equal(0, Connection.Receive(ref buff));
            }
            finally
            {
                Connection.Close();
            }
        }
    }

    [Fact]
    public void ScanEndsWhenDeviceNeverAnswersPropertyRead()
    {
        int port;
        using (UdpClient peer = Peer(out port))
        {
            Form form = new Form();
            form.Show();
            int found = 0;
            bool finished = false;
            Configuration.Current.BroadcastIPs = new string[] { "127.0.0.2" };
            CommunicationSettings.BACnetScanner.BACnetScanDevices(form, new Action<BACnetDevice>(delegate(BACnetDevice d) { found++; }), new Action<string>(delegate(string error) { finished = error == null; }));
            IPEndPoint from = null;
            peer.Receive(ref from);     // Who-Is
            // I-Am of device 5: object id 02 00 00 05 is type 8 shifted left 22 (0x02000000) plus
            // instance 5.
            byte[] iAm = { 0x81, 0x0a, 0x00, 0x14, 0x01, 0x00, 0x10, 0x00, 0xC4, 0x02, 0x00, 0x00, 0x05, 0x22, 0x05, 0xC4, 0x91, 0x03, 0x22, 0x02, 0x05 };
            iAm[3] = (byte)iAm.Length;
            peer.Send(iAm, iAm.Length, from);
            // The peer never answers the property read that follows, yet the scan must still end
            // with no error and the one device reported within 500 rounds of Pump(20), about 10
            // seconds.
            for (int t = 0; t < 500 && !finished; t++)
                Pump(20);
            Assert.True(finished);
            Assert.Equal(1, found);
            Connection.Close();
            form.Close();
        }
    }
}
