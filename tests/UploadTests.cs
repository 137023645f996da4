using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Communication;
using Xunit;

// Each upload through the real ApplicationUploader.exe against the device stand-in.
public class UploadTests
{
    /// <summary>
    /// All seven project files, in the order Rig writes them.
    /// </summary>
    static string[] all = { "project.bin", "regsdefvals.bin", "alarms.bin", "regsdescr.bin", "menuctrl.bin", "bacnetconf.bin", "version.bin" };

    [Fact]
    public void FullUploadOverTcpClient()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            string device = rig.Device("tcp-listen:127.0.0.2:" + port);
            rig.Write(Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port));
            rig.Upload("");
            // The arrival of version.bin is taken as the end of the upload.
            Assert.True(Rig.WaitFor(Path.Combine(device, "version.bin"), 60));
            rig.AssertSame(device, all);
        }
    }

    [Fact]
    public void HmiOnlyOverSerialPort()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            string device = rig.Device("tcp-listen:127.0.0.2:" + port);
            string tty = Path.Combine(rig.Dir, "ttyDEV");
            rig.Start("socat", "pty,raw,echo=0,link=" + tty + " tcp:127.0.0.2:" + port);
            Rig.WaitFor(tty, 10);
            CurrentConfiguration c = Rig.Config(ComModeType.Serial, TCPUDPModeType.TCP_Client, port);
            c.SerialPort = tty;
            rig.Write(c);
            // Argument 1 sends only the four files compared below; the uploader runs with
            // ptyioctl.so from the build folder preloaded.
            rig.Upload("1", "LD_PRELOAD", Path.Combine(rig.Dir, "ptyioctl.so"));
            Assert.True(Rig.WaitFor(Path.Combine(device, "version.bin"), 60));
            rig.AssertSame(device, "regsdescr.bin", "menuctrl.bin", "bacnetconf.bin", "version.bin");
            // None of the other three files reach the device in this mode.
            Assert.False(File.Exists(Path.Combine(device, "project.bin")));
            Assert.False(File.Exists(Path.Combine(device, "regsdefvals.bin")));
            Assert.False(File.Exists(Path.Combine(device, "alarms.bin")));
        }
    }

    [Fact]
    public void RestoreOverTcpServer()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            // the first register read gets no reply: the uploader asks again
            string device = rig.Device("tcp-connect:127.0.0.1:" + port, "drop=3");
            // The register contents before the upload, kept to compare with the registers after
            // the restore.
            byte[] before = File.ReadAllBytes(Path.Combine(device, "registers.bin"));
            rig.Write(Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Server, port));
            rig.Upload("0 1");
            Assert.True(Rig.WaitFor(Path.Combine(device, "version.bin"), 60));
            // the program upload cleared the registers; the uploader writes them back after its wait
            Assert.NotEqual(before, File.ReadAllBytes(Path.Combine(device, "registers.bin")));
            // Polls for up to 30 s; Same counts a read that fails while the file is being written
            // as a mismatch, so the loop just tries again.
            for (int t = 0; t < 300 && !Same(before, Path.Combine(device, "registers.bin")); t++)
                Thread.Sleep(100);
            Assert.Equal(before, File.ReadAllBytes(Path.Combine(device, "registers.bin")));
            rig.AssertSame(device, all);
        }
    }

    static bool Same(byte[] data, string file)
    {
        try
        {
            // Comparing the Base64 strings compares the bytes.
            return Convert.ToBase64String(data) == Convert.ToBase64String(File.ReadAllBytes(file));
        }
        catch (IOException)
        {
            return false;
        }
    }

    [Fact]
    public void StoredPasswordOverUsb()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            string device = rig.Device("tcp-listen:127.0.0.2:" + port, "password=abc");
            CurrentConfiguration c = Rig.Config(ComModeType.Serial, TCPUDPModeType.TCP_Client, port);
            c.SerialPort = "USB";
            c.SoftPassProt = true;
            c.SoftPassword = "abc";
            rig.Write(c);
            rig.Upload("1", "FTD2XX_DEVICE", "127.0.0.2:" + port);
            Assert.True(Rig.WaitFor(Path.Combine(device, "version.bin"), 60));
            rig.AssertSame(device, "regsdescr.bin", "menuctrl.bin", "bacnetconf.bin");
            Assert.Equal("abc", File.ReadAllText(Path.Combine(device, "password")));
        }
    }

    [Fact]
    public void TypedPasswordServesSecondPass()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            // the first block is refused three times, which locks the device again: a second pass
            string device = rig.Device("tcp-listen:127.0.0.2:" + port, "password=abc", "fail=1", "failures=3");
            CurrentConfiguration c = Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port);
            c.SoftPassProt = true;
            c.SoftPassword = "xyz";
            rig.Write(c);
            rig.Upload("1");
            // the stored password is refused, so the dialog asks, once
            Process dialog = rig.Start("xdotool", "search --sync --onlyvisible --name ^Password$ sleep 1 getwindowgeometry --shell %1 mousemove --window %1 100 40 click 1");
            int x = rig.Value(dialog, "X"), y = rig.Value(dialog, "Y");
            // Waiting for exit keeps the typing ahead of the Return below.
            rig.Start("xdotool", "type abc").WaitForExit();
            // a Return that comes before the dialog has taken the keys closes it ahead of them; the
            // inside of the box lies at 14, 34 in the dialog (the box at 12, 32, within its border)
            for (int t = 0; t < 100 && Stars(x + 14, y + 34) < 3; t++)
                Thread.Sleep(100);
            Assert.Equal(3, Stars(x + 14, y + 34));
            rig.Start("xdotool", "key Return").WaitForExit();
            // Once the right password is given, the upload goes on to the end.
            Assert.True(Rig.WaitFor(Path.Combine(device, "version.bin"), 60));
            rig.AssertSame(device, "regsdescr.bin", "menuctrl.bin", "bacnetconf.bin");
        }
    }

    // the characters that the password box at x, y shows: a run of dark columns for each star,
    // where the caret stands alone only in an empty box and else touches the last star
    static int Stars(int x, int y)
    {
        // Copies a 236 x 16 pixel strip of the screen, starting at x, y.
        Bitmap box = new Bitmap(236, 16);
        using (Graphics graphics = Graphics.FromImage(box))
            graphics.CopyFromScreen(x, y, 0, 0, box.Size);
        int runs = 0;
        bool dark = false;
        // A column is dark if any pixel in it has brightness below 0.5; a run is counted where a
        // dark column follows a light one or starts the strip. Columns light, dark, dark, light,
        // dark give 2.
        for (int i = 0; i < box.Width; i++)
        {
            bool column = false;
            for (int j = 0; j < box.Height; j++)
                column |= box.GetPixel(i, j).GetBrightness() < 0.5f;
            if (column && !dark)
                runs++;
            dark = column;
        }
        return runs;
    }

    [Fact]
    public void FirmwareHandOffOverUdp()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            // the device pads its name with 255; the file is newer by its year, older by month and day
            string device = rig.Device("udp:127.0.0.2:" + port, "version=1.2", "date=26-3-14", "padding=255");
            Directory.CreateDirectory(Path.Combine(rig.Dir, "devices"));
            // The firmware description sits in a devices folder beside the programs, under the
            // project's name, and holds a version, a date and the name.
            File.WriteAllText(Path.Combine(rig.Dir, "devices", "ELP20.inf"), "1.2\n27-1-5\nELP20\n");
            rig.Write(Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.UDP, port));
            rig.Upload("1");
            Assert.True(Rig.WaitFor(Path.Combine(device, "version.bin"), 60));
            // The uploader's firmware log must name the devices folder and the .bin file to use.
            string log = File.ReadAllText(Path.Combine(rig.Dir, "FirmwareUpdate.log"));
            Assert.Contains("devices", log);
            Assert.Contains("ELP20.bin", log);
            // The upload still delivers the files of mode 1.
            rig.AssertSame(device, "regsdescr.bin", "menuctrl.bin", "bacnetconf.bin");
        }
    }
}

// The error paths of the link and of the upload.
public class UploadErrorTests
{
    [Fact]
    public void SilentDeviceGivesNothing()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            rig.Device("tcp-listen:127.0.0.2:" + port, "address=2");
            Configuration.Current = Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port);
            // ComOpen opens the link in this process from Configuration.Current, not from the
            // file.
            Assert.True(Connection.ComOpen(false));
            byte[] buff = new byte[Connection.MAX_BUFF_LEN];
            buff[0] = 1;
            buff[1] = 17;
            Connection.Send(buff, 2);
            // Receive returns 0 when no reply comes; Rig's Dispose closes the link.
            Assert.Equal(0, Connection.Receive(ref buff));
        }
    }

    [Fact]
    public void CrcErrorGivesNegativeLength()
    {
        int port = Rig.Port();
        // A plain listener plays the device, so the test controls every byte it sends.
        System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse("127.0.0.2"), port);
        listener.Start();
        try
        {
            Configuration.Current = Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port);
            Assert.True(Connection.ComOpen(false));
            // The client connects inside ComOpen, so the connection is accepted only after that
            // call.
            System.Net.Sockets.Socket device = listener.AcceptSocket();
            device.Send(new byte[] { 1, 17, 0, 0x12, 0x34 });
            byte[] buff = new byte[Connection.MAX_BUFF_LEN];
            // The five bytes sent fail the check, and Receive reports them as -5.
            Assert.Equal(-5, Connection.Receive(ref buff));
            device.Close();
        }
        finally
        {
            // There is no Rig here, so the link and the listener are closed by hand, even when an
            // assertion fails.
            Connection.Close();
            listener.Stop();
        }
    }

    [Fact]
    public void OtherDeviceGetsNoProgram()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            string device = rig.Device("tcp-listen:127.0.0.2:" + port, "name=ELP30");
            rig.Write(Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port));
            rig.Upload("");
            Assert.True(rig.Printed(rig.Stub, "function 17", 30));
            Assert.False(rig.Printed(rig.Stub, "function 127 / 0", 3));
            Assert.False(File.Exists(Path.Combine(device, "project.bin")));
        }
    }

    [Fact]
    public void RefusedLastBlockStopsUpload()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            rig.Device("tcp-listen:127.0.0.2:" + port, "fail=1");
            // a program of one block, refused every time
            File.WriteAllBytes(Path.Combine(rig.Project, "project.bin"), new byte[100]);
            rig.Write(Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port));
            rig.Upload("");
            // Block 1 is sent and refused; no block 2 follows within 5 s.
            Assert.True(rig.Printed(rig.Stub, "function 127 / 1", 30));
            Assert.False(rig.Printed(rig.Stub, "function 127 / 2", 5));
        }
    }

    [Fact]
    public void MissingProjectStopsUpload()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            string device = rig.Device("tcp-listen:127.0.0.2:" + port);
            File.Delete(Path.Combine(rig.Project, "project.bin"));
            rig.Write(Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port));
            rig.Upload("");
            // Without project.bin the uploader still talks to the device but never gets as far as
            // function 127 / 2, and regsdefvals.bin, the next file, never arrives.
            Assert.True(rig.Printed(rig.Stub, "function 17", 30));
            Assert.False(rig.Printed(rig.Stub, "function 127 / 2", 3));
            Assert.False(File.Exists(Path.Combine(device, "regsdefvals.bin")));
        }
    }
}

public class UploaderWindowTests
{
    [Fact]
    public void ClosingWindowAbortsUpload()
    {
        using (Rig rig = new Rig())
        {
            int port = Rig.Port();
            string device = rig.Device("tcp-listen:127.0.0.2:" + port);
            // the form reads its settings where the program would: beside it
            string file = System.Windows.Forms.Application.StartupPath + @"\Communication.cnf";
            Configuration.Current = Rig.Config(ComModeType.TCPUDP, TCPUDPModeType.TCP_Client, port);
            Configuration.writeConfiguration(file);
            try
            {
                // The same arguments as the restore test, 0 and 1, after the project folder.
                ApplicationUploader.MainForm form = new ApplicationUploader.MainForm(new string[] { rig.Project, "0", "1" });
                form.Show();
                // restore waits 10 s after the version info before it writes the registers back
                for (int t = 0; t < 600 && !File.Exists(Path.Combine(device, "version.bin")); t++)
                {
                    // Up to 600 * 50 ms = 30 s; DoEvents runs the form's messages on this thread
                    // while it waits.
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(50);
                }
                // closing aborts the upload and closes the port at once
                form.Close();
                Assert.True(rig.Printed(rig.Stub, "link closed", 3));
                // Waiting 10 s covers the restore's wait; the registers are still 600 zero bytes,
                // so nothing was written back.
                Thread.Sleep(10000);
                Assert.Equal(new byte[600], File.ReadAllBytes(Path.Combine(device, "registers.bin")));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
