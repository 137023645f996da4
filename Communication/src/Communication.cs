/*
 * Keeps one settings object that is saved to and loaded from a file, and uses it to run a single
 * static link to a device over a serial port, a USB adapter driven through the FTD2XX library,
 * TCP, UDP or BACnet/IP. ComOpen reads Configuration.Current to pick and open a transport, and
 * Send and Receive then work on whichever one open set up last. All link state lives in static
 * fields, so only one link exists at a time and each open first closes the previous one. Every
 * outgoing frame gets a two-byte CRC appended by Send, and Receive checks and removes it.
 * BACnetTSM rebuilds segmented BACnet/IP replies from single datagrams got through Connection.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using BACnet;

namespace Communication
{
	/// <summary>
	/// Static holder for the current settings plus file load, save and delete; Current stays null
	/// until readConfiguration runs or it is assigned, and ComOpen and the port detection read it
	/// without a null check.
	/// </summary>
	public class Configuration
	{
		/// <summary>
		/// Shared by every static method in Connection; the serial port detection also changes
		/// LastSerialPort and saves it back to disk.
		/// </summary>
		public static CurrentConfiguration Current;
		//===============================================================================
		// Read and Write configuration from/to filefunctions
		//===============================================================================
		public static void readConfiguration(string filename)
		{
			// Uses DataContractSerializer on the [Serializable] CurrentConfiguration, so its
			// public fields are what goes into and out of the file.
			Stream FileStream = null;

			try
			{
				FileStream = File.OpenRead(filename);
				DataContractSerializer serializer = new DataContractSerializer(typeof(CurrentConfiguration));
				Current = (CurrentConfiguration)serializer.ReadObject(FileStream);
				FileStream.Close();
			}
			catch (Exception ex)
			{
				// On any failure Current is first replaced by a default CurrentConfiguration and
				// only then rethrown, so a caller that catches the error still has usable
				// settings.
				if (FileStream != null)
					FileStream.Close();

				//Configuration has to be set to default!
				Current = new CurrentConfiguration();

				throw ex;
			}
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, so a failed write can leave it empty or
		/// partial.
		/// </summary>
		public static void writeConfiguration(string filename)
		{
			Stream FileStream = null;
			try
			{
				FileStream = File.Open(filename, FileMode.Create);
				DataContractSerializer serializer = new DataContractSerializer(typeof(CurrentConfiguration));
				serializer.WriteObject(FileStream, Current);
				FileStream.Close();
			}
			catch (Exception ex)
			{
				if (FileStream != null)
					FileStream.Close();

				throw ex;
			}
		}

		/// <summary>
		/// Errors from File.Delete are passed on to the caller unchanged.
		/// </summary>
		public static void deleteConfiguration(string filename)
		{
			try
			{
				File.Delete(filename);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
	//===============================================================================
	// CurrentConfiguration
	//===============================================================================
	[Serializable]
	public class CurrentConfiguration
	{
		// General communication mode selection
		public ComModeType ComMode;

		// Serial port parameters
		public string SerialPort;
		/// <summary>
		/// Last port that answered during auto-detection; if it contains "COM" it is probed before
		/// every listed port.
		/// </summary>
		public string LastSerialPort;
		/// <summary>
		/// Index into BoudrateConst.Boudrate offset by 2: the rate used is Boudrate[SerialSpeed -
		/// 2], so only 2 to 12 are valid, and 0 or 1 throws when the port opens.
		/// </summary>
		public byte SerialSpeed;
		/// <summary>
		/// Read and write timeout in milliseconds for the serial and USB paths; Receive also uses
		/// it as the wait for the first byte.
		/// </summary>
		public int SerialTimeout;
		/// <summary>
		/// Sent as the first byte of the probe frame during port detection.
		/// </summary>
		public byte DeviceAddr;

		// TCP/UDP parameters
		public TCPUDPModeType TcpUdpMode;
		/// <summary>
		/// Local IPv4 address to bind or listen on, shared by the TCP/UDP and BACnet/IP modes.
		/// </summary>
		public string LocalAddr;
		public string RemoteAddr;
		/// <summary>
		/// The same port number is used locally and remotely in UDP mode.
		/// </summary>
		public int TcpUdpPort;
		/// <summary>
		/// Timeout in milliseconds for TCP/UDP; the TCP client connect wait is fixed at 3000 ms
		/// regardless.
		/// </summary>
		public int TcpUdpTimeout;

		// BACnet/IP parameters
		public int BACnetPort;
		/// <summary>
		/// Not read by any code in this file.
		/// </summary>
		public string[] BroadcastIPs;
		/// <summary>
		/// ComOpen sends BACnet traffic to the first entry whose Marked flag is set; null means no
		/// target is chosen.
		/// </summary>
		public DeviceCom[] Devices;
		public int BACnetTimeout;

		// General parameters
		//Show Pass Signs
		public bool ShowPassSigns;

		//Software Password Protection
		public bool SoftPassProt;
		/// <summary>
		/// Kept with the rest of the settings in the file as it was assigned.
		/// </summary>
		public string SoftPassword;

		/// <summary>
		/// Defaults used for a new object and after a failed readConfiguration.
		/// </summary>
		public CurrentConfiguration()
		{
			//General communication mode selection
			ComMode = ComModeType.Serial;

			//Serial port default parameters
			SerialPort = "COMx (autodetect)";
			LastSerialPort = "";
			// 9 - 2 = 7, and Boudrate[7] is 115200.
			SerialSpeed = 9; // 115.2k
			SerialTimeout = 300;
			DeviceAddr = 1;
			// TCP/UDP default parameters
			TcpUdpMode = TCPUDPModeType.TCP_Client;
			LocalAddr = "192.168.0.1";
			RemoteAddr = "192.168.0.8";
			TcpUdpPort = 56789;
			TcpUdpTimeout = 2000;

			// BACnet/IP default parameters
			BACnetPort = 47808;
			// A one-element list holding the IPv4 limited-broadcast address.
			BroadcastIPs = new string[] { "255.255.255.255" };
			BACnetTimeout = 5000;
			
			// Other default parameters
			Devices = null;
			//Show Pass Signs
			ShowPassSigns = false;

			//Software Password Protection
			SoftPassProt = false;
			SoftPassword = "";
		}
	}
	//===============================================================================
	// Connection
	//===============================================================================
	public class Connection
	{
		/// <summary>
		/// Values passed to FT_SetDataCharacteristics; only the 8-bit, two-stop-bit and no-parity
		/// ones are used.
		/// </summary>
		private const byte FT_BITS_8 = (8);
		private const byte FT_BITS_7 = (7);
		private const byte FT_BITS_6 = (6);
		private const byte FT_BITS_5 = (5);
		private const byte FT_STOP_BITS_1 = (0);
		private const byte FT_STOP_BITS_1_5 = (1);
		private const byte FT_STOP_BITS_2 = (2);
		private const byte FT_PARITY_NONE = (0);
		private const byte FT_PARITY_ODD = (1);
		private const byte FT_PARITY_EVEN = (2);
		private const byte FT_PARITY_MARK = (3);
		private const byte FT_PARITY_SPACE = (4);
		/// <summary>
		/// Largest frame Receive reads and calcCRC covers; buffers given to Receive must be at
		/// least this long, and buffers given to Send need room for two more bytes than the length
		/// passed.
		/// </summary>
		public const int MAX_BUFF_LEN = 2048;

		// Serial port
		private static SerialPort IOPort;
		/// <summary>
		/// Handle from FT_Open; zero means no USB device is open, which Close uses to decide
		/// whether to call FT_Close.
		/// </summary>
		private static uint ftdidevice = 0;
		private static string Port;
		/// <summary>
		/// Timeout in milliseconds taken from the active mode's settings; Receive polls up to this
		/// long for the first data.
		/// </summary>
		private static int Delay = 0;
		/// <summary>
		/// Sleep in milliseconds between polls once data has begun to arrive; a frame counts as
		/// complete when the byte count stays the same across one such sleep.
		/// </summary>
		private static int Interval = 0;
		private static ComModeType comMode;

		// TCP/UDP variables
		private static TCPUDPModeType tcpudpMode;
		/// <summary>
		/// Shared by the TCP server (accepted socket), UDP and BACnet/IP modes; Close closes it but
		/// does not reset it to null.
		/// </summary>
		private static Socket socket = null;
		private static TcpListener myList = null;
		private static TcpClient tcpClient = null;

		// BACnet/IP variables
		private static EndPoint endPointRemote = null;
		/// <summary>
		/// BACnet address handed to EncodePrivateTransfer for each outgoing frame in BACnet/IP
		/// mode.
		/// </summary>
		private static BACNET_ADDRESS BACnetAddr;
		/// <summary>
		/// Invoke id placed in each BACnet request and expected in the reply; Receive increments it
		/// after every datagram exchange, wrapping from 255 to 0.
		/// </summary>
		private static byte invokeId = 0;
		/// <summary>
		/// Set by the BACnet open; SetBACnetAddress, BACnetSendPDU and BACnetReceivePDU build
		/// endpoints with it, so they need that open to have run first.
		/// </summary>
		private static int BACnetPort;

		/// <summary>
		/// One IPv4 address of a local network adapter, with the adapter's name and description.
		/// </summary>
		public class EthernetHardware
		{
			public string IPaddrress;
			public string Name;
			public string Description;

			public EthernetHardware(string ip, string n, string d)
			{
				IPaddrress = ip;
				Name = n;
				Description = d;
			}
		}

		// DLL FUNCTION IMPORTS 
		//--------------------------------------------------------------------
		enum FT_STATUS
		{
			/// <summary>
			/// Return codes of the FTD2XX calls; only FT_OK is tested, in the USB open path.
			/// </summary>
			FT_OK = 0,
			FT_INVALID_HANDLE,
			FT_DEVICE_NOT_FOUND,
			FT_DEVICE_NOT_OPENED,
			FT_IO_ERROR,
			FT_INSUFFICIENT_RESOURCES,
			FT_INVALID_PARAMETER,
			FT_INVALID_BAUD_RATE,
			FT_DEVICE_NOT_OPENED_FOR_ERASE,
			FT_DEVICE_NOT_OPENED_FOR_WRITE,
			FT_FAILED_TO_WRITE_DEVICE,
			FT_EEPROM_READ_FAILED,
			FT_EEPROM_WRITE_FAILED,
			FT_EEPROM_ERASE_FAILED,
			FT_EEPROM_NOT_PRESENT,
			FT_EEPROM_NOT_PROGRAMMED,
			FT_INVALID_ARGS,
			FT_OTHER_ERROR,
		}

		/// <summary>
		/// The library is loaded when one of these functions is first called, so serial-only use
		/// never needs it.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Open(uint uiPort, ref uint ftHandle);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Close(uint ftHandle);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Read(uint ftHandle, byte[] lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Write(uint ftHandle, byte[] lpBuffer, uint dwBytesToRead,
								  ref uint lpdwBytesWritten);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetBaudRate(uint ftHandle, uint dwBaudRate);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetDataCharacteristics(uint ftHandle, byte uWordLength, byte uStopBits, byte uParity);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_GetStatus(uint ftHandle, ref uint lpdwAmountInRxQueue, ref uint lpdwAmountInTxQueue, ref uint lpdwEventStatus);
		// END OF IMPORTS
		//=============================================================================	
		// Get available ports
		//=============================================================================
		public static string[] GetAvailablePorts()
		{
			// Lists only the ports the system reports, so the "USB" and "COMx" choices have to be
			// added by the caller.
			return SerialPort.GetPortNames();
		}
		//=============================================================================	
		// Set Interval
		//=============================================================================
		public static void SetInterval(int interval)
		{
			// Every open path sets this to 50 ms.
			Interval = interval;
		}
		//=============================================================================	
		// Set BACnet Address
		//=============================================================================
		public static void SetBACnetAddress(BACNET_ADDRESS addr, string ip)
		{
			BACnetAddr = addr;
			// Throws on a malformed IP string; uses the current BACnetPort, so call it after the
			// BACnet open, as ComOpen does.
			endPointRemote = new IPEndPoint(IPAddress.Parse(ip), BACnetPort);
		}
		//=============================================================================	
		// Get available Ethernet hardwares
		//=============================================================================
		public static EthernetHardware[] GetEthernetHardware()
		{
			// Runs two passes over the same interface array, first counting IPv4 unicast addresses
			// to size the result and then filling it, so an adapter with two IPv4 addresses gives
			// two entries.
			NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
			int i = 0;
			IPInterfaceProperties properties;

			foreach (NetworkInterface adapter in interfaces)
			{
				properties = adapter.GetIPProperties();
				foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
				{
					if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						i++;
					}
				}
			}
			EthernetHardware[] hardwares = new EthernetHardware[i];

			i = 0;
			foreach (NetworkInterface adapter in interfaces)
			{
				properties = adapter.GetIPProperties();
				foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
				{
					if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						hardwares[i] = new EthernetHardware(ip.Address.ToString(), adapter.Name, adapter.Description);
						i++;
					}
				}
			}
			return hardwares;
		}
		//=============================================================================	
		// Calc CRC
		//=============================================================================
		private static ushort calcCRC(byte[] buff, int l)
		{
			// Reflected CRC-16 with polynomial 0xA001 and start value 0xFFFF over the first l
			// bytes; Send stores the low byte first and Receive checks it in the same order.
			ushort crc = 0xFFFF; //Pre value
			// Clamps l to 2046 so data plus CRC never exceeds MAX_BUFF_LEN.
			if (l > MAX_BUFF_LEN - 2) l = MAX_BUFF_LEN - 2;
			for (int i = 0; i < l; i++) // Characters calc.
			{
				crc ^= (ushort)buff[i];
				for (int k = 0; k < 8; k++)	//Bits calc.
				{
					if ((crc & 1) == 1)
					{
						crc = (ushort)((crc >> 1) ^ 0xA001);
					}
					else
					{
						crc >>= 1;
					}
				}
			}
			return crc;
		}
		/// <summary>
		/// Probes ports for a device that answers and returns the first port that does, or null if
		/// none does; each probe opens the port, sends one frame, reads the reply and closes it.
		/// </summary>
		private static string comDetect(bool lowSpeed)
		{
			try
			{
				string[] ports = SerialPort.GetPortNames();
				string port;
				int i = 0;
				// Starting at -1 makes the first pass try LastSerialPort before the listed ports,
				// so the port that worked last is found first; it may be probed twice if it is
				// also listed.
				if (Configuration.Current.LastSerialPort.Contains("COM"))
				{
					i = -1;
				}
				for (; i < ports.Length; i++)
				{
					if (i < 0)
					{
						port = Configuration.Current.LastSerialPort;
					}
					else
					{
						port = ports[i];
					}
					bool ok = false;

					try
					{
						// Open failures are swallowed so the scan goes on to the next port.
						if (lowSpeed)
							ok = open(port, 9600, Configuration.Current.SerialTimeout);
						else
							ok = open(port, BoudrateConst.Boudrate[Configuration.Current.SerialSpeed - 2], Configuration.Current.SerialTimeout);
					}
					catch (Exception ex)
					{
						//Cannot open port
					}

					if (ok)
					{
						// Probe frame is two bytes, DeviceAddr then 0x11; Send appends the CRC,
						// making four bytes on the wire.
						byte[] buff = new byte[MAX_BUFF_LEN];
						buff[0] = Configuration.Current.DeviceAddr;
						buff[1] = 0x11;
						Send(buff, 2);
						int dataLenght = Receive(ref buff);
						Close();
						// Accepts a port only if Receive reports 0x12 data bytes after the CRC
						// check and the second reply byte is below 0x80; any other reply, a
						// timeout or a CRC error moves on.
						if (dataLenght == 0x12 && buff[1] < 0x80)
						{
							// The working port is remembered and written to "Communication.cnf" in
							// the current directory, so the next detection tries it first.
							Configuration.Current.LastSerialPort = port;
							Configuration.writeConfiguration("Communication.cnf");
							return port;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return null;
		}
		/// <summary>
		/// Opens the transport chosen by ComMode with the saved settings and returns whether open
		/// succeeded; lowSpeed forces 9600 baud in serial mode and is ignored otherwise.
		/// </summary>
		public static bool ComOpen(bool lowSpeed)
		{
			SetInterval(50);
			bool ok = false;
			string port = Configuration.Current.SerialPort;
			// Any SerialPort value containing "USB" becomes exactly "USB", the value open and
			// Send/Receive test to use the FTD2XX path.
			if (port.Contains("USB"))
			{
				port = "USB";
			}

			try
			{
				switch (Configuration.Current.ComMode)
				{
					//Serial port mode
					case ComModeType.Serial:
						// A name with "COMx" triggers detection; detection closes its probe port,
						// so the found port is opened again here.
						if (port.Contains("COMx"))
						{
							port = comDetect(lowSpeed);
							if (port == null)
								return false;
						}
						if (lowSpeed)
							ok = open(port, 9600, Configuration.Current.SerialTimeout);
						else
							ok = open(port, BoudrateConst.Boudrate[Configuration.Current.SerialSpeed - 2], Configuration.Current.SerialTimeout);
						break;
					//TCP and UDP settings
					case ComModeType.TCPUDP:
						ok = open(
							Configuration.Current.TcpUdpMode,
							Configuration.Current.LocalAddr,
							Configuration.Current.RemoteAddr,
							Configuration.Current.TcpUdpPort,
							Configuration.Current.TcpUdpTimeout);
						break;
					//BACnet/IP settings
					case ComModeType.BACnetIP:
						ok = open(
							Configuration.Current.LocalAddr,
							Configuration.Current.BACnetPort,
							Configuration.Current.BACnetTimeout);
						// Only the first marked device is used; with none marked, BACnetAddr and
						// the remote endpoint keep their earlier values.
						if (Configuration.Current.Devices != null)
						{
							foreach (DeviceCom device in Configuration.Current.Devices)
							{
								if (device.Marked)
								{
									SetBACnetAddress(device.Address, device.IP);
									break;
								}
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return ok;
		}

		/// <summary>
		/// Like the serial branch of ComOpen but with the rate given directly as an index into
		/// Boudrate, without the offset of 2, and without reading ComMode.
		/// </summary>
		public static bool SerialComOpen(int boudrateIndex)
		{
			SetInterval(50);
			bool ok = false;
			string port = Configuration.Current.SerialPort;
			if (port.Contains("USB"))
			{
				port = "USB";
			}
			if (port.Contains("COMx"))
			{
				port = comDetect(false);
				if (port == null)
					return false;
			}
			try
			{
				ok = open(port, BoudrateConst.Boudrate[boudrateIndex], Configuration.Current.SerialTimeout);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return ok;
		}

		/// <summary>
		/// Serial or USB open, always 8 data bits, no parity and two stop bits; sets comMode, Port
		/// and Delay before opening so Send and Receive pick this path.
		/// </summary>
		private static bool open(string port, uint boudrate, int timeout)
		{
			Close();
			comMode = ComModeType.Serial;
			Port = port;
			Delay = timeout;
			try
			{
				if (Port == "USB")
				{
					FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
					// Get handle
					ftStatus = FT_Open(0, ref ftdidevice);
					if (ftStatus != FT_STATUS.FT_OK)
					{
						return false;
					}
					ftStatus = FT_SetBaudRate(ftdidevice, boudrate);
					ftStatus = FT_SetDataCharacteristics(ftdidevice, FT_BITS_8, FT_STOP_BITS_2, FT_PARITY_NONE);
				}
				else
				{
					// For a normal port the read and write timeouts are set before Open; an open
					// failure throws to the caller instead of returning false.
					IOPort = new SerialPort(port, (int)boudrate, Parity.None, 8, StopBits.Two);
					if (IOPort == null)
					{
						return false;
					}
					IOPort.ReadTimeout = Delay;
					IOPort.WriteTimeout = Delay;
					IOPort.Open();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}
		/// <summary>
		/// Opens TCP server, TCP client or UDP as given by tcpudpM; failures in the client or UDP
		/// paths throw, while a server with no incoming connection returns false.
		/// </summary>
		private static bool open(TCPUDPModeType tcpudpM, string localAddr, string remoteAddr, int IPport, int timeout)
		{
			Close();
			comMode = ComModeType.TCPUDP;
			Delay = timeout;
			tcpudpMode = tcpudpM;
			try
			{
				switch (tcpudpMode)
				{
					case TCPUDPModeType.TCP_Server:
						// Server mode busy-polls for up to 5000 ms for a client, accepts exactly
						// one connection and leaves the listener running until Close.
						myList = new TcpListener(IPAddress.Parse(localAddr), IPport);
						myList.Start();
						int t = Environment.TickCount;
						do
						{

						} while (!myList.Pending() && (Environment.TickCount - t) < 5000);
						t = Environment.TickCount - t;
						if (myList.Pending())
						{
							socket = myList.AcceptSocket();
						}
						else
						{
							myList.Stop();
							return false;
						}
						break;
					case TCPUDPModeType.TCP_Client:
						// Client mode connects to the first address DNS returns for remoteAddr and
						// waits at most 3000 ms, closing the client and throwing TimeoutException
						// if it has not connected.
						tcpClient = new TcpClient();
						tcpClient.ReceiveTimeout = Delay;
						tcpClient.SendTimeout = Delay;
						IAsyncResult result = tcpClient.BeginConnect(Dns.GetHostAddresses(remoteAddr)[0], IPport, null, null);
						if (!result.AsyncWaitHandle.WaitOne(3000, false))
						{
							tcpClient.Close();
							throw new TimeoutException();
						}
						tcpClient.EndConnect(result);
						break;
					case TCPUDPModeType.UDP:
						// UDP binds locally and sends to remoteAddr on the same port number;
						// Receive later replaces endPointRemote with the sender of each datagram.
						socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
						socket.Bind(new IPEndPoint(IPAddress.Parse(localAddr), IPport));
						endPointRemote = new IPEndPoint(IPAddress.Parse(remoteAddr), IPport);
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, Delay);
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, Delay);
						break;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}
		/// <summary>
		/// BACnet/IP open: one UDP socket bound to localAddr and port, with broadcast enabled so
		/// broadcast addresses can be used as targets.
		/// </summary>
		private static bool open(string localAddr, int port, int timeout)
		{
			Close();
			SetInterval(50);
			comMode = ComModeType.BACnetIP;
			BACnetPort = port;
			Delay = timeout;
			try
			{
				// Create socket for IP communication
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.Bind(new IPEndPoint(IPAddress.Parse(localAddr), BACnetPort));
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, Delay);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, Delay);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}
		//=============================================================================	
		// Close
		//=============================================================================
		public static void Close()
		{
			// Releases the USB handle, sockets, listener, TCP client and serial port; errors are
			// swallowed so it can be called at any time, including before anything is open.
			try
			{
				//Close FTDI
				if (ftdidevice != 0)
				{
					FT_Close(ftdidevice);
					ftdidevice = 0;
				}

				// Close Socket
				if (socket != null)
				{
					// The closed socket, listener and client stay in their fields, so a later
					// Close calls close on them again and any error is swallowed.
					socket.Close();
				}
				// Close TcpListener
				if (myList != null)
				{
					myList.Stop();
				}
				
				//Close TcpCLient
				if (tcpClient != null)
				{
					tcpClient.Close();
				}

				//Close IO Port
				if ((IOPort != null) && (IOPort.IsOpen))
				{
					// first discard everything in the buffers; a port whose adapter is gone can't,
					// and is closed all the same
					try
					{
						IOPort.DiscardInBuffer();
						IOPort.DiscardOutBuffer();
					}
					catch (Exception)
					{
					}
					// Blocks for twice the larger of the two port timeouts before closing; with
					// the default 300 ms that is 600 ms per close of an open serial port.
					System.Threading.Thread.Sleep(Math.Max(IOPort.ReadTimeout * 2, IOPort.WriteTimeout * 2));
					if(IOPort.IsOpen)
						IOPort.Close();
				}
			}
			catch (Exception ex)
			{
			}
		}
		//=============================================================================	
		// Receive
		//=============================================================================
		public static int Receive(ref byte[] buff)
		{
			// Returns the payload length with the CRC removed, 0 on timeout or any error, or the
			// negated raw length on a bad CRC or a frame of 2 bytes or fewer.
			uint numBytes = 0;
			uint numBytes0 = 0;
			try
			{
				switch (comMode)
				{
					//Serial port mode
					case ComModeType.Serial:
						if (Port == "USB")							//USB
						{
							uint status = 0;
							// USB path: polls the receive queue up to Delay ms for the first byte,
							// then waits until the count stays unchanged across one Interval
							// sleep, which marks the end of the frame.
							int t = Environment.TickCount;
							do
							{
								FT_GetStatus(ftdidevice, ref numBytes, ref status, ref status);
							} while (numBytes == 0 && ((Environment.TickCount - t) < Delay));

							if (numBytes == 0)
							{
								return 0;
							}
							do
							{
								numBytes0 = numBytes;
								System.Threading.Thread.Sleep(Interval);
								FT_GetStatus(ftdidevice, ref numBytes, ref status, ref status);
							} while (numBytes != numBytes0);

							// Caps the read at MAX_BUFF_LEN; anything beyond stays queued for the
							// next call.
							if (numBytes > MAX_BUFF_LEN) numBytes = MAX_BUFF_LEN;

							FT_Read(ftdidevice, buff, numBytes, ref numBytes0);
						}
						else										//Serial Port
						{
							// Same wait for data then wait for silence as the USB path, using
							// BytesToRead.
							int t = Environment.TickCount;
							do
							{
								numBytes = (uint)IOPort.BytesToRead;
							} while (numBytes == 0 && ((Environment.TickCount - t) < Delay));

							if (numBytes == 0)
							{
								return 0;
							}
							do
							{
								numBytes0 = numBytes;
								System.Threading.Thread.Sleep(Interval);
								numBytes = (uint)IOPort.BytesToRead;
							} while (numBytes != numBytes0);

							if (numBytes > MAX_BUFF_LEN) numBytes = MAX_BUFF_LEN;

							IOPort.Read(buff, 0, (int)numBytes);
						}
						break;
					//TCP and UDP modes
					case ComModeType.TCPUDP:
						switch (tcpudpMode)
						{
							case TCPUDPModeType.TCP_Server:		//TCP Server
								if (socket != null)
								{
									// Server mode uses the same wait for data then wait for
									// silence pattern on the accepted socket.
									int t = Environment.TickCount;
									do
									{
										numBytes = (uint)socket.Available;
									} while (numBytes == 0 && ((Environment.TickCount - t) < Delay));

									if (numBytes == 0)
									{
										return 0;
									}
									do
									{
										numBytes0 = numBytes;
										System.Threading.Thread.Sleep(Interval);
										numBytes = (uint)socket.Available;
									} while (numBytes != numBytes0);

									if (numBytes > MAX_BUFF_LEN) numBytes = MAX_BUFF_LEN;

									socket.Receive(buff, (int)numBytes, SocketFlags.None);
								}
								else
								{
									return 0;
								}
								break;
							case TCPUDPModeType.TCP_Client:		//TCP Client
								if (tcpClient != null)
								{
									// Client mode waits up to Delay for any data, then makes a
									// single Read of up to MAX_BUFF_LEN bytes, returning whatever
									// has arrived by then.
									NetworkStream tcpNs = tcpClient.GetStream();
									int t = Environment.TickCount;
									do
									{

									} while (!tcpNs.DataAvailable && (Environment.TickCount - t) < Delay);
									if (!tcpNs.DataAvailable)
									{
										return 0;
									}
									tcpNs.ReadTimeout = Delay;
									numBytes = (uint)tcpNs.Read(buff, 0, MAX_BUFF_LEN);
								}
								else
								{
									return 0;
								}
								break;
							case TCPUDPModeType.UDP:			//UDP
								if (socket != null)
								{
									// Waits until Available is non-zero and reads the same on two
									// polls in a row, then takes one datagram; ReceiveFrom also
									// sets endPointRemote to the sender.
									int t = Environment.TickCount;
									do
									{
										numBytes0 = numBytes;
										numBytes = (uint)socket.Available;
									} while (numBytes0 != numBytes || (numBytes == 0 && ((Environment.TickCount - t) < Delay)));
									if (numBytes == 0)
									{
										return 0;
									}
									numBytes = (uint)socket.ReceiveFrom(buff, ref endPointRemote);
								}
								else
								{
									return 0;
								}
								break;
						}
						break;
					//BACnet/IP mode
					case ComModeType.BACnetIP:
						if (socket != null)
						{
							// Reads datagrams until one decodes to a non-empty payload with an id
							// equal to invokeId, or Delay ms have passed since the call began;
							// datagrams that do not match are dropped.
							int t = Environment.TickCount;
							byte id = 0;
							while (true)
							{
								numBytes0 = numBytes;
								numBytes = (uint)socket.Available;
								if (numBytes0 != numBytes)
									continue;
								if (numBytes == 0 && ((Environment.TickCount - t) < Delay))
									continue;
								if (numBytes == 0)
								{
									return 0;
								}
								// Each datagram is read into a 1500-byte buffer and the
								// private-transfer wrapper is removed into buff.
								byte[] BIPbuff = new byte[1500];
								numBytes = (uint)socket.ReceiveFrom(BIPbuff, ref endPointRemote);
								// remove BACnet/IP header
								numBytes = (uint)BACnetPrivateTransfer.DecodePrivateTransfer(BIPbuff, (int)numBytes, ref buff, ref id);
								if (numBytes != 0 && invokeId == id)
									break;
								if ((Environment.TickCount - t) >= Delay)
									break;
							}
							// invokeId advances after every exchange that got a datagram, matched
							// or not, so the next Send uses a new id; a plain timeout returns
							// before this and leaves it unchanged.
							if (invokeId != id)
							{
								invokeId++;
								return 0;
							}
							invokeId++;
						}
						else
						{
							return 0;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				return 0;	//Receive Error or IP Receive Time-Out
			}
			if ((numBytes > 2) && (numBytes <= MAX_BUFF_LEN))
			{
				//Control CRC
				ushort crc = calcCRC(buff, (int)numBytes - 2);
				// Checks the trailing CRC; for a 10-byte frame the CRC covers bytes 0 to 7, byte 8
				// must equal its low byte and byte 9 its high byte, and the result is 8.
				byte sum0 = (byte)(crc);
				byte sum1 = (byte)(crc >> 8);
				if (sum0 != buff[numBytes - 2] || sum1 != buff[numBytes - 1])
				{
					//CRC error!
					return -(int)numBytes;
				}
				return (int)numBytes - 2;
			}
			else
			{
				// Also reached after a BACnet decode returns 0, which gives 0.
				return -(int)numBytes;	//These responses aren't in the right format or they are too short!
			}
		}

		//=============================================================================
		// Send
		//=============================================================================
		public static void Send(byte[] buff, int l)
		{

			// Calc CRC and concatenate to message
			ushort sum = calcCRC(buff, l);
			// Appends the CRC low byte then high byte, so buff must have room for l + 2 bytes; l
			// then counts them for every transport below.
			buff[l++] = (byte)sum;
			buff[l++] = (byte)(sum >> 8);

			// Send errors are swallowed, so a failed send shows up only as a timeout in the next
			// Receive.
			try
			{
				switch (comMode)
				{
					//Serial port mode
					case ComModeType.Serial:
						if (Port == "USB")							//USB
						{
							uint numBytes = 0;
							FT_Write(ftdidevice, buff, (uint)l, ref numBytes);
						}
						else										//Serial Port
						{
							IOPort.Write(buff, 0, l);
						}
						break;
					//TCP and UDP modes
					case ComModeType.TCPUDP:
						switch (tcpudpMode)
						{
							case TCPUDPModeType.TCP_Server:		//TCP Server
								if (socket != null)
								{
									socket.Send(buff, l, SocketFlags.None);
								}
								break;
							case TCPUDPModeType.TCP_Client:		//TCP Client
								if (tcpClient != null)
								{
									NetworkStream tcpNs = tcpClient.GetStream();
									tcpNs.WriteTimeout = Delay;
									tcpNs.Write(buff, 0, l);
								}
								break;
							case TCPUDPModeType.UDP:			//UDP
								if (socket != null)
								{
									socket.SendTo(buff, l, SocketFlags.None, endPointRemote);
								}
								break;
						}
						break;
					//BACnet/IP mode
					case ComModeType.BACnetIP:
						//Add BACnetIP header
						byte[] BIPbuff = new byte[1500];
						// Wraps the CRC-framed message with BACnetAddr and the current invokeId;
						// the matching reply is what Receive waits for.
						l = BACnetPrivateTransfer.EncodePrivateTransfer(BACnetAddr, buff, l, invokeId, ref BIPbuff);
						if (socket != null)
						{
							socket.SendTo(BIPbuff, l, SocketFlags.None, endPointRemote);
						}
						break;
				}
			}
			catch (Exception ex)
			{
			}
		}
		//=============================================================================	
		// BACnetSendPDU
		//=============================================================================
		public static void BACnetSendPDU(string ip, byte[] BIPbuff, int lb)
		{
			// Overwrites the shared endPointRemote, so a later Send in BACnet mode goes to this
			// address until something resets it.
			endPointRemote = new IPEndPoint(IPAddress.Parse(ip), BACnetPort);
			try
			{
				if (socket != null)
				{
					socket.SendTo(BIPbuff, lb, SocketFlags.None, endPointRemote);
				}
			}
			catch (Exception ex)
			{
				// Do not send
			}
		}
		//=============================================================================	
		// BACnetReceivePDU
		//=============================================================================
		public static int BACnetReceivePDU(ref byte[] BIPbuff, ref string ip)
		{
			endPointRemote = new IPEndPoint(IPAddress.Any, BACnetPort);
			int rBytes = 0;
			try
			{
				rBytes = socket.ReceiveFrom(BIPbuff, ref endPointRemote);
			}
			catch (Exception ex)
			{
			}
			ip = ((IPEndPoint)endPointRemote).Address.ToString();
			return rBytes;
		}
	}
	//=============================================================================
	// TransactionStateMachine
	//=============================================================================
	public class BACnetTSM
	{
		//===============================================
		// TSM Data
		//===============================================
		private class TSM_Data
		{
			/// <summary>
			/// Reassembly buffer holding headers plus the data of all segments received so far.
			/// </summary>
			public byte[] buff;
			public byte invoke_id;
			/// <summary>
			/// Next free position in buff; at the end it equals the length of the rebuilt message.
			/// </summary>
			public int buffIndex;
			/// <summary>
			/// Sequence number of the next segment to append; lower numbers are acknowledged again
			/// but not appended.
			/// </summary>
			public byte nextSequence;
			/// <summary>
			/// Tick count of the last accepted segment; updateTSM removes entries idle for more
			/// than 10000 ms.
			/// </summary>
			public int lastTime;

			public TSM_Data(byte invoke_id_)
			{
				// Caps a rebuilt message at 6144 bytes; a segment that would overflow drops the
				// whole entry.
				buff = new byte[6144];
				invoke_id = invoke_id_;
				buffIndex = 0;
				nextSequence = 0;
				lastTime = Environment.TickCount;
			}
		}
		/// <summary>
		/// Open reassemblies keyed by invoke id; a second reply with the same id is appended to the
		/// existing entry while it lives.
		/// </summary>
		private static ArrayList TSM_List = new ArrayList();
		//===============================================
		// FindTSM
		//===============================================
		static private TSM_Data findTSM(byte invoke_id)
		{
			// Linear search; returns the first entry with this invoke id, or null.
			foreach (TSM_Data data in TSM_List)
			{
				if (data.invoke_id == invoke_id)
					return data;
			}
			return null;
		}
		//===============================================
		// UpdateTSM
		//===============================================
		static void updateTSM()
		{
			// Removals are collected first and done after the scan, since removing from an
			// ArrayList while enumerating it throws.
			int LastTime = Environment.TickCount;
			ArrayList rmArray = new ArrayList();

			foreach (TSM_Data data in TSM_List)
			{
				if (LastTime - data.lastTime > 10000)
					rmArray.Add(data);
			}

			foreach (TSM_Data data in rmArray)
			{
				TSM_List.Remove(data);
			}
		}
		//===============================================
		// Receive Segmented PDU
		//===============================================
		static public int BACnetReceiveSegmentedPDU(ref byte[] BIPbuff, ref string ip)
		{
			// Receives one BACnet/IP datagram; non-segmented messages are copied to BIPbuff and
			// their length returned, while segments are acknowledged and stored, and 0 is returned
			// until the last one completes the message.
			updateTSM();

			byte[] BIPbuff2 = new byte[1500];
			// A receive error gives t = 0, which the checks below turn into a return of 0.
			int t = Connection.BACnetReceivePDU(ref BIPbuff2, ref ip);

			// PDU, Original-Unicast-NPDU    
			if ((BIPbuff2[0] != Bacdef.BVLL_TYPE_BACNET_IP) || (BIPbuff2[1] != 0x0A) || (BIPbuff2[4] != Bacdef.BACNET_PROTOCOL_VERSION))
			{
				return 0;
			}
			// Message length from BVLL bytes 2 and 3, high byte first.
			int n = (BIPbuff2[2] << 8) | BIPbuff2[3];
			// Save source and destination
			BACNET_ADDRESS destAddr = new BACNET_ADDRESS();
			BACNET_ADDRESS srcAddr = new BACNET_ADDRESS();

			int i = 5;	// skip BACnetIP header
			if (t <= i)
				return 0;
			// DecodeAddress returns how many NPDU bytes it read, leaving i at the APDU control
			// byte, and fills in the source address the acknowledgement is sent back to.
			unsafe { fixed (byte* pBIPbuff2 = BIPbuff2) i += BACNET_ADDRESS.DecodeAddress(&pBIPbuff2[i], ref destAddr, ref srcAddr); }
			// Rejects a decode that moved i backwards or past the end of the datagram.
			if (i < 5 || i >= t)
				return 0;

			// Is a segmented message?
			if ((BIPbuff2[i] & 0xF0) != 0x30)
			{
				// Received data is in buffer[] and can be use
				Array.Copy(BIPbuff2, BIPbuff, t);
				return t;
			}
			// The BVLL length must leave at least two bytes after the control byte.
			if (i >= n - 1)
				return 0;

			byte apduControll = BIPbuff2[i];
			// Only control bytes with 0x08 set go through reassembly; others fall to the plain
			// copy at the end.
			if ((apduControll & 0x08) != 0)
			{
				// segment header (invoke id, sequence number, window size, tag) must be present
				if (i + 5 > t)
					return 0;

				// After the two increments i points at the sequence number; the invoke id is one
				// byte before it and the window size one byte after.
				i++;
				byte invoke_id = BIPbuff2[i];
				TSM_Data data = findTSM(invoke_id);
				i++;
				byte sequenceNumber = BIPbuff2[i];
				byte Window_Size = BIPbuff2[i+1];

				// Get first segment
				if ((data == null) && (sequenceNumber == 0))
				{
					// A new entry starts only at sequence 0; a later segment with no entry returns
					// 0 without an acknowledgement.
					data = new TSM_Data(invoke_id);
					TSM_List.Add(data);

					// Keeps the headers up to the invoke id and stores the control byte with its
					// low four bits cleared, so the rebuilt message reads as one unsegmented
					// reply.
					Array.Copy(BIPbuff2, data.buff, i);
					// Save 0000 0XX0 (segmented request, MOR bit to zero)
					data.buff[i - 2] = (byte)((BIPbuff2[i - 2] & 0xF0));
					// Save Application tag
					data.buff[i] = BIPbuff2[i + 2];
					// save index
					data.buffIndex = i + 1;
				}

				if (data == null)
					return 0;

				// Got correct segment
				if (sequenceNumber <= data.nextSequence)
				{
					// Only the expected sequence is appended; a repeated older one is acknowledged
					// again so the sender can move on.
					if (sequenceNumber == data.nextSequence)
					{
						// skip older headers
						i += 3;
						// i now skips the sequence number, window size and the byte already kept,
						// so t - i is this segment's data length.
						if (data.buffIndex + (t - i) > data.buff.Length)
						{
							TSM_List.Remove(data);
							return 0;
						}
						// put data in buffer
						Array.Copy(BIPbuff2, i, data.buff, data.buffIndex, t - i);
						data.buffIndex += t - i;
						data.nextSequence++;
						data.lastTime = Environment.TickCount;
					}
					// send ACK
					i = 5;	// skip BACnetIP header
					// The acknowledgement reuses the first five bytes of the incoming datagram and
					// then writes, in order, a control byte, the source network number, MAC length
					// and MAC bytes, 0xFF, 0x40, invoke id, the sequence number received and the
					// window size.
					BIPbuff2[i++] = 0x24;
					BIPbuff2[i++] = (byte)(srcAddr.net >> 8);
					BIPbuff2[i++] = (byte)(srcAddr.net);
					BIPbuff2[i++] = (byte)srcAddr.mac.Length;

					for (int b = 0; b < srcAddr.mac.Length; b++)
					{
						BIPbuff2[i++] = srcAddr.mac[b];
					}

					BIPbuff2[i++] = 0xFF;
					BIPbuff2[i++] = 0x40;
					BIPbuff2[i++] = data.invoke_id;
					BIPbuff2[i++] = sequenceNumber;
					BIPbuff2[i++] = Window_Size;

					// Writes the acknowledgement's total length into BVLL bytes 2 and 3, high byte
					// first.
					BIPbuff2[2] = (byte)(i >> 8);
					BIPbuff2[3] = (byte)(i);

					// A segment ahead of nextSequence never gets here and gets no acknowledgement.
					Connection.BACnetSendPDU(ip, BIPbuff2, i);
					// Got last segment
					if ((apduControll & 0x04) == 0)
					{
						TSM_List.Remove(data);

						// The entry is already removed, so a caller buffer too small for the
						// rebuilt message loses it.
						if (BIPbuff == null || data.buffIndex > BIPbuff.Length)
							return 0;
						
						Array.Copy(data.buff, BIPbuff, data.buffIndex);
						// BACnetIP header
						BIPbuff[2] = (byte)(data.buffIndex >> 8);
						BIPbuff[3] = (byte)(data.buffIndex);
		
						return data.buffIndex;
					}
					else
					{
						// More segments follow; the caller keeps calling until a non-zero length
						// comes back.
						return 0;
					}
				}
				// Reached when the sequence number is ahead of nextSequence.
				return 0;
			}
			else
			{
				// Received data is in buffer[] and can be use
				Array.Copy(BIPbuff2, BIPbuff, t);
				// Segment bit clear: passed through like a non-segmented message, so BIPbuff must
				// hold t bytes.
				return t;
			}
		}
	}
	//===============================================================================
	// BoudrateConst
	//===============================================================================
	public class BoudrateConst
	{
		/// <summary>
		/// Display names in the same order as Boudrate, so one index selects both.
		/// </summary>
		public static string[] BoudrateName = new string[] {"9600", "14.4k", "19.2k", "28.8k", "38.4k", "57.6k", "76.8k", "115.2k", "230.4k", "250k", "0.5M"};
		/// <summary>
		/// Indexed directly by SerialComOpen and with an offset of 2 by ComOpen and the port
		/// detection.
		/// </summary>
		public static uint[] Boudrate = new uint[] { 9600, 14400, 19200, 28800, 38400, 57600, 76800, 115200, 230400, 250000, 500000 };
	}

	//===============================================================================
	// Device
	//===============================================================================
	[Serializable]
	public class DeviceCom
	{
		/// <summary>
		/// ComOpen picks the first device with this set as the BACnet target.
		/// </summary>
		public bool Marked;
		public uint Instance;
		public string Name;
		public string Firmware;
		public string Model;
		public string Software;
		public string Description;
		public BACNET_ADDRESS Address;
		public string IP;

		/// <summary>
		/// Stores the given values as they are, address and IP included.
		/// </summary>
		public DeviceCom(
			bool marked,
			uint instance,
			string name, 
			string firmware, 
			string model, 
			string software, 
			string description, 
			BACNET_ADDRESS address,
			string ip)
		{
			Marked = marked;
			Instance = instance;
			Name = name;
			Firmware = firmware;
			Model = model;
			Software = software;
			Description = description;
			Address = address;
			IP = ip;
		}

		/// <summary>
		/// Changes only the descriptive text; Marked, Instance, Address and IP stay as they were.
		/// </summary>
		public void Update(
			string name, 
			string firmware, 
			string model, 
			string software, 
			string description)
		{
			Name = name;
			Firmware = firmware;
			Model = model;
			Software = software;
			Description = description;
		}
	}

	//===============================================================================
	// ComModeType
	//===============================================================================
	public enum ComModeType
	{
		/// <summary>
		/// Serial is the default value, so comMode reads Serial before any open has run.
		/// </summary>
		Serial,
		TCPUDP,
		BACnetIP
	}

	//===============================================================================
	// TCPUDPModeType
	//===============================================================================
	public enum TCPUDPModeType
	{
		/// <summary>
		/// Picks the branch in open, Send and Receive when the mode is TCPUDP.
		/// </summary>
		TCP_Server,
		TCP_Client,
		UDP
	}
}
