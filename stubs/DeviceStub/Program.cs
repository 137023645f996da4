// Stand-in for the controller (a device), which is not on this machine. It answers the uploader's
// protocol (frames [address][function][data][CRC low][CRC high]) on one link and keeps what it
// receives in a folder, so a run is checked by comparing files: each uploaded file under its own
// name, version.bin, registers.bin (the register image) and password (the password set). With a
// bacnet link it also answers Who-Is, ReadPropertyMultiple of its device object and the vendor's
// ConfirmedPrivateTransfer that tunnels the same frames; its BACnet encoding is its own.
//
// mono DeviceStub.exe link=<tcp-listen|tcp-connect|udp|bacnet>:<ip>:<port> folder=<dir>
//     [address=1] [name=ELP20] [version=1.2] [date=26-3-14] [password=] [registers=300]
//     [instance=1] [model=] [firmware=] [software=] [description=]
//     [padding=0] (the byte after the name) [drop=<function>] (no reply to its first request)
//     [fail=<sub>] (every 127/<sub> frame refused, which locks the device again) [failures=<count>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class DeviceStub
{
    static Dictionary<string, string> options = new Dictionary<string, string>();
    static byte address;
    static string name, folder, password, file;
    static byte[] version = new byte[5];    // version, revision, year, month, day
    static bool locked;
    static int failures;    // how many frames fail= refuses, -1 for all
    static ushort[] registers;

    static string Option(string key, string value)
    {
        return options.ContainsKey(key) ? options[key] : value;
    }

    static void Main(string[] args)
    {
        foreach (string arg in args)
        {
            int i = arg.IndexOf('=');
            options[arg.Substring(0, i)] = arg.Substring(i + 1);
        }
        address = byte.Parse(Option("address", "1"));
        name = Option("name", "ELP20");
        folder = Option("folder", ".");
        password = Option("password", "");
        locked = password != "";
        failures = int.Parse(Option("failures", "-1"));
        string[] v = Option("version", "1.2").Split('.');
        string[] d = Option("date", "26-3-14").Split('-');
        version = new byte[] { byte.Parse(v[0]), byte.Parse(v[1]), byte.Parse(d[0]), byte.Parse(d[1]), byte.Parse(d[2]) };
        registers = new ushort[int.Parse(Option("registers", "300"))];
        for (int i = 0; i < registers.Length; i++)
            registers[i] = (ushort)(i * 7 + 1);
        Directory.CreateDirectory(folder);
        SaveRegisters();

        string[] link = Option("link", "tcp-listen:127.0.0.2:56789").Split(':');
        IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(link[1]), int.Parse(link[2]));
        if (link[0] == "tcp-listen")
        {
            TcpListener listener = new TcpListener(endPoint);
            listener.Start();
            while (true)
                ServeStream(listener.AcceptSocket());
        }
        if (link[0] == "tcp-connect")
        {
            while (true)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
                    socket.Connect(endPoint);
                    ServeStream(socket);
                }
                catch (SocketException)
                {
                    socket.Close();
                    Thread.Sleep(100);
                }
            }
        }
        UdpClient udp = new UdpClient(endPoint);
        while (true)
        {
            IPEndPoint sender = null;
            byte[] frame = udp.Receive(ref sender);
            byte[] reply = link[0] == "bacnet" ? HandleBACnet(frame) : Handle(frame, frame.Length);
            if (reply != null)
                udp.Send(reply, reply.Length, sender);
        }
    }

    // a frame ends where its CRC fits; bytes that never make a frame are dropped after a pause
    static void ServeStream(Socket socket)
    {
        socket.ReceiveTimeout = 300;
        byte[] buffer = new byte[4096];
        int len = 0;
        while (true)
        {
            int n;
            try
            {
                n = socket.Receive(buffer, len, buffer.Length - len, SocketFlags.None);
            }
            catch (SocketException)
            {
                len = 0;
                continue;
            }
            if (n == 0)
                break;
            len += n;
            byte[] reply = Handle(buffer, len);
            if (reply != null || len >= 2 && Crc(buffer, len - 2) == (buffer[len - 2] | buffer[len - 1] << 8))
            {
                len = 0;
                if (reply != null)
                    socket.Send(reply);
            }
        }
        socket.Close();
        Console.WriteLine("link closed");
    }

    static ushort Crc(byte[] buff, int len)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= buff[i];
            for (int k = 0; k < 8; k++)
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
        }
        return crc;
    }

    static void SaveRegisters()
    {
        byte[] image = new byte[registers.Length * 2];
        for (int i = 0; i < registers.Length; i++)
        {
            image[2 * i] = (byte)(registers[i] >> 8);
            image[2 * i + 1] = (byte)registers[i];
        }
        File.WriteAllBytes(Path.Combine(folder, "registers.bin"), image);
    }

    // the reply to one frame with its CRC, or null when the frame is not for this device
    static byte[] Handle(byte[] frame, int len)
    {
        if (len < 4 || frame[0] != address || Crc(frame, len - 2) != (frame[len - 2] | frame[len - 1] << 8))
            return null;
        len -= 2;
        if (Option("drop", "") == frame[1].ToString())
        {
            options.Remove("drop");
            return null;
        }
        List<byte> reply = new List<byte>();
        reply.Add(address);
        reply.Add(frame[1]);
        byte sub = frame[2];
        Console.WriteLine("function " + frame[1] + (frame[1] == 127 ? " / " + sub : ""));
        switch (frame[1])
        {
            case 17:
                reply.AddRange(version);
                byte[] deviceName = new byte[11];
                for (int i = 0; i < deviceName.Length; i++)
                    deviceName[i] = byte.Parse(Option("padding", "0"));
                Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, 11), deviceName, 0);
                reply.AddRange(deviceName);
                break;
            case 125:
                byte[] info = new byte[16];
                Array.Copy(frame, 2, info, 0, Math.Min(16, len - 2));
                File.WriteAllBytes(Path.Combine(folder, "version.bin"), info);
                break;
            case 3:
                int start = frame[2] << 8 | frame[3];
                int count = Math.Max(0, Math.Min(frame[4] << 8 | frame[5], registers.Length - start));
                reply.Add((byte)(count * 2));
                for (int i = start; i < start + count; i++)
                {
                    reply.Add((byte)(registers[i] >> 8));
                    reply.Add((byte)registers[i]);
                }
                break;
            case 16:
                int first = frame[2] << 8 | frame[3];
                for (int i = 0; i < frame[6] / 2 && first + i < registers.Length; i++)
                    registers[first + i] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                SaveRegisters();
                reply.AddRange(new byte[] { frame[2], frame[3], frame[4], frame[5] });
                break;
            case 127:
                string pass = Encoding.ASCII.GetString(frame, 3, Math.Max(0, Math.Min(8, len - 3))).TrimEnd('\0');
                if (Option("fail", "") == sub.ToString() && failures != 0)
                {
                    failures--;
                    locked = password != "";
                    return Frame(new byte[] { address, 255, 0x04 });
                }
                string[] files = { "project", null, "regsdefvals", "alarms", null, "regsdescr", null, "menuctrl", null, "bacnetconf" };
                if (sub < files.Length && files[sub] != null)
                {
                    if (locked)
                        return Frame(new byte[] { address, 255, 0x04 });
                    file = Path.Combine(folder, files[sub] + ".bin");
                    File.WriteAllBytes(file, new byte[0]);
                }
                else if (sub == 0x01)
                {
                    int from = name.StartsWith("ELP07") || name.StartsWith("ELP09") || name.StartsWith("ELP10") ? 3 : 4;
                    using (FileStream stream = new FileStream(file, FileMode.Append))
                        stream.Write(frame, from, len - from);
                }
                else if (sub == 0x0f)
                {
                    if (pass != password)
                        return Frame(new byte[] { address, 255, 0x03 });
                    locked = false;
                }
                else if (sub == 0x0e)
                {
                    password = pass;
                    File.WriteAllText(Path.Combine(folder, "password"), pass);
                }
                else if (sub == 0x04)
                {
                    // the program phase is over: the controller restarts with cleared registers
                    registers = new ushort[registers.Length];
                    SaveRegisters();
                }
                reply.Add(sub);
                break;
            default:
                return null;
        }
        return Frame(reply.ToArray());
    }

    static byte[] Frame(byte[] data)
    {
        byte[] frame = new byte[data.Length + 2];
        data.CopyTo(frame, 0);
        ushort crc = Crc(data, data.Length);
        frame[data.Length] = (byte)crc;
        frame[data.Length + 1] = (byte)(crc >> 8);
        return frame;
    }

    //===== BACnet/IP =====

    // the reply to a BACnet/IP frame, or null
    static byte[] HandleBACnet(byte[] bip)
    {
        if (bip.Length < 8 || bip[0] != 0x81 || bip[4] != 0x01)
            return null;
        int i = 6;
        byte control = bip[5];
        if ((control & 0x20) != 0)
            i += 3 + bip[i + 2];
        if ((control & 0x08) != 0)
            i += 3 + bip[i + 2];
        if ((control & 0x20) != 0)
            i++;    // hop count
        uint instance = uint.Parse(Option("instance", "1"));
        List<byte> apdu = new List<byte>();
        // Any Who-Is is answered here without its optional instance range being read, whereas a
        // BACnet device answers only when its instance lies inside a range that is given.
        if (bip[i] == 0x10 && bip[i + 1] == 0x08)
        {
            // I-Am: device object id, max APDU 1476, no segmentation, vendor 517
            apdu.AddRange(new byte[] { 0x10, 0x00, 0xC4 });
            apdu.AddRange(BigEndian(8u << 22 | instance, 4));
            apdu.AddRange(new byte[] { 0x22, 0x05, 0xC4, 0x91, 0x03, 0x22, 0x02, 0x05 });
        }
        else if ((bip[i] & 0xF0) == 0x00 && bip[i + 3] == 14)
        {
            // ReadPropertyMultiple of the device object: each property asked for, in its order, as a string,
            // or an error result (class property, code unknown property) for one it does not have
            string[] texts = { Option("name", "ELP20"), Option("model", ""), Option("firmware", ""), Option("software", ""), Option("description", "") };
            uint[] ids = { 77, 70, 44, 12, 28 };
            apdu.AddRange(new byte[] { 0x30, bip[i + 2], 14, 0x0C });
            apdu.AddRange(BigEndian(8u << 22 | instance, 4));
            apdu.Add(0x1E);
            // The object identifier of the request is skipped unread, so the reply always names
            // this device object, whereas a BACnet device answers for the object that was asked
            // for.
            for (int k = i + 10; k < bip.Length && bip[k] != 0x1F; k += 1 + (bip[k] & 0x07))
            {
                // the property id [0] goes back as [2]
                uint id = 0;
                apdu.Add((byte)(bip[k] | 0x20));
                for (int n = 1; n <= (bip[k] & 0x07); n++)
                {
                    id = id << 8 | bip[k + n];
                    apdu.Add(bip[k + n]);
                }
                int found = Array.IndexOf(ids, id);
                if (found >= 0)
                {
                    apdu.Add(0x4E);
                    apdu.AddRange(Tagged(0x70, Encoding.ASCII.GetBytes("\0" + texts[found])));
                    apdu.Add(0x4F);
                }
                else
                    apdu.AddRange(new byte[] { 0x5E, 0x91, 0x02, 0x91, 0x20, 0x5F });
            }
            apdu.Add(0x1F);
        }
        else if ((bip[i] & 0xF0) == 0x00 && bip[i + 3] == 18)
        {
            // ConfirmedPrivateTransfer: [0] vendor 517, [1] service 1, [2] { octet string frame }
            int k = i + 4;
            if (bip[k] != 0x0A || bip[k + 1] != 0x02 || bip[k + 2] != 0x05 || bip[k + 3] != 0x19 || bip[k + 4] != 0x01 || bip[k + 5] != 0x2E)
                return null;
            k += 6;
            int len = bip[k] & 0x07;
            k++;
            if (len == 5)
            {
                len = bip[k++];
                if (len == 254)
                {
                    len = bip[k] << 8 | bip[k + 1];
                    k += 2;
                }
            }
            byte[] frame = new byte[len];
            Array.Copy(bip, k, frame, 0, len);
            byte[] reply = Handle(frame, len);
            if (reply == null)
                return null;
            apdu.AddRange(new byte[] { 0x30, bip[i + 2], 18, 0x0A, 0x02, 0x05, 0x19, 0x01, 0x2E });
            apdu.AddRange(Tagged(0x60, reply));
            apdu.Add(0x2F);
        }
        else
            return null;
        List<byte> frameOut = new List<byte>(new byte[] { 0x81, 0x0A });
        frameOut.AddRange(BigEndian((uint)(apdu.Count + 6), 2));
        frameOut.AddRange(new byte[] { 0x01, 0x00 });
        frameOut.AddRange(apdu);
        return frameOut.ToArray();
    }

    static byte[] BigEndian(uint value, int count)
    {
        byte[] bytes = new byte[count];
        for (int i = 0; i < count; i++)
            bytes[i] = (byte)(value >> (8 * (count - 1 - i)));
        return bytes;
    }

    // an application tag (0x60 octet string, 0x70 character string) with its length, then the data
    static byte[] Tagged(byte tag, byte[] data)
    {
        List<byte> bytes = new List<byte>();
        if (data.Length <= 4)
            bytes.Add((byte)(tag | data.Length));
        else
        {
            bytes.Add((byte)(tag | 5));
            if (data.Length <= 253)
                bytes.Add((byte)data.Length);
            else
            {
                bytes.Add(254);
                bytes.AddRange(BigEndian((uint)data.Length, 2));
            }
        }
        bytes.AddRange(data);
        return bytes.ToArray();
    }
}
