/*
 * Loads Communication.cnf from the program folder into Configuration.Current, shows its values and
 * saved devices in the controls, and writes them back on OK. takeConfiguration copies the controls
 * into Configuration.Current, which the constructor, Scan and OK all rely on. Each device row
 * carries its DeviceCom in Tag, and rows are matched by BACnet instance number. A scan opens the
 * connection, then deviceFound is called for each answering device and scanFinished once at the
 * end, which closes the connection.
 */
using System;
using System.Windows.Forms;
using Communication;
using BACnet;

namespace CommunicationSettings
{
	/// <summary>
	/// Edits Communication.cnf beside the program and scans BACnet/IP devices.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxComMode;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBoxSerialPort;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBoxSerialSpeed;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown numericSerialTimeout;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown numericDeviceAddr;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox comboBoxTcpUdpMode;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox comboBoxLocalAddr;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox textBoxRemoteAddr;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.NumericUpDown numericTcpUdpPort;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.NumericUpDown numericTcpUdpTimeout;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.NumericUpDown numericBACnetPort;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.TextBox textBoxBroadcastIPs;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.NumericUpDown numericBACnetTimeout;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox textBoxSoftPassword;
		private System.Windows.Forms.CheckBox checkBoxSoftPassProt;
		private System.Windows.Forms.CheckBox checkBoxShowPassSigns;
		private System.Windows.Forms.ListView listViewDevices;
		private System.Windows.Forms.ColumnHeader columnMarked;
		private System.Windows.Forms.ColumnHeader columnInstance;
		private System.Windows.Forms.ColumnHeader columnName;
		private System.Windows.Forms.ColumnHeader columnFirmware;
		private System.Windows.Forms.ColumnHeader columnModel;
		private System.Windows.Forms.ColumnHeader columnSoftware;
		private System.Windows.Forms.ColumnHeader columnDescription;
		private System.Windows.Forms.ColumnHeader columnIP;
		private System.Windows.Forms.Button buttonScan;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxComMode = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBoxSerialPort = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBoxSerialSpeed = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.numericSerialTimeout = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.numericDeviceAddr = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.comboBoxTcpUdpMode = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.comboBoxLocalAddr = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.textBoxRemoteAddr = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.numericTcpUdpPort = new System.Windows.Forms.NumericUpDown();
			this.label10 = new System.Windows.Forms.Label();
			this.numericTcpUdpTimeout = new System.Windows.Forms.NumericUpDown();
			this.label11 = new System.Windows.Forms.Label();
			this.numericBACnetPort = new System.Windows.Forms.NumericUpDown();
			this.label12 = new System.Windows.Forms.Label();
			this.textBoxBroadcastIPs = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.numericBACnetTimeout = new System.Windows.Forms.NumericUpDown();
			this.label14 = new System.Windows.Forms.Label();
			this.textBoxSoftPassword = new System.Windows.Forms.TextBox();
			this.checkBoxSoftPassProt = new System.Windows.Forms.CheckBox();
			this.checkBoxShowPassSigns = new System.Windows.Forms.CheckBox();
			this.listViewDevices = new System.Windows.Forms.ListView();
			this.columnMarked = new System.Windows.Forms.ColumnHeader();
			this.columnInstance = new System.Windows.Forms.ColumnHeader();
			this.columnName = new System.Windows.Forms.ColumnHeader();
			this.columnFirmware = new System.Windows.Forms.ColumnHeader();
			this.columnModel = new System.Windows.Forms.ColumnHeader();
			this.columnSoftware = new System.Windows.Forms.ColumnHeader();
			this.columnDescription = new System.Windows.Forms.ColumnHeader();
			this.columnIP = new System.Windows.Forms.ColumnHeader();
			this.buttonScan = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(140, 20);
			this.label1.Text = "Communication mode:";
			// 
			// comboBoxComMode
			// 
			this.comboBoxComMode.Location = new System.Drawing.Point(155, 12);
			this.comboBoxComMode.Name = "comboBoxComMode";
			this.comboBoxComMode.Size = new System.Drawing.Size(170, 20);
			this.comboBoxComMode.TabIndex = 0;
			this.comboBoxComMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxComMode.Items.AddRange(new object[] { "Serial", "TCP/UDP", "BACnet/IP" });
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(140, 20);
			this.label2.Text = "Serial port:";
			// 
			// comboBoxSerialPort
			// 
			this.comboBoxSerialPort.Location = new System.Drawing.Point(155, 39);
			this.comboBoxSerialPort.Name = "comboBoxSerialPort";
			this.comboBoxSerialPort.Size = new System.Drawing.Size(170, 20);
			this.comboBoxSerialPort.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(12, 69);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(140, 20);
			this.label3.Text = "Serial speed:";
			// 
			// comboBoxSerialSpeed
			// 
			this.comboBoxSerialSpeed.Location = new System.Drawing.Point(155, 66);
			this.comboBoxSerialSpeed.Name = "comboBoxSerialSpeed";
			this.comboBoxSerialSpeed.Size = new System.Drawing.Size(170, 20);
			this.comboBoxSerialSpeed.TabIndex = 2;
			this.comboBoxSerialSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 96);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(140, 20);
			this.label4.Text = "Serial timeout (ms):";
			// 
			// numericSerialTimeout
			// 
			this.numericSerialTimeout.Location = new System.Drawing.Point(155, 93);
			this.numericSerialTimeout.Name = "numericSerialTimeout";
			this.numericSerialTimeout.Size = new System.Drawing.Size(170, 20);
			this.numericSerialTimeout.TabIndex = 3;
			this.numericSerialTimeout.Maximum = new decimal(600000);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(12, 123);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(140, 20);
			this.label5.Text = "Device address:";
			// 
			// numericDeviceAddr
			// 
			this.numericDeviceAddr.Location = new System.Drawing.Point(155, 120);
			this.numericDeviceAddr.Name = "numericDeviceAddr";
			this.numericDeviceAddr.Size = new System.Drawing.Size(170, 20);
			this.numericDeviceAddr.TabIndex = 4;
			this.numericDeviceAddr.Maximum = new decimal(255);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(12, 150);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(140, 20);
			this.label6.Text = "TCP/UDP mode:";
			// 
			// comboBoxTcpUdpMode
			// 
			this.comboBoxTcpUdpMode.Location = new System.Drawing.Point(155, 147);
			this.comboBoxTcpUdpMode.Name = "comboBoxTcpUdpMode";
			this.comboBoxTcpUdpMode.Size = new System.Drawing.Size(170, 20);
			this.comboBoxTcpUdpMode.TabIndex = 5;
			this.comboBoxTcpUdpMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxTcpUdpMode.Items.AddRange(new object[] { "TCP Server", "TCP Client", "UDP" });
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(12, 177);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(140, 20);
			this.label7.Text = "Local address:";
			// 
			// comboBoxLocalAddr
			// 
			this.comboBoxLocalAddr.Location = new System.Drawing.Point(155, 174);
			this.comboBoxLocalAddr.Name = "comboBoxLocalAddr";
			this.comboBoxLocalAddr.Size = new System.Drawing.Size(170, 20);
			this.comboBoxLocalAddr.TabIndex = 6;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(12, 204);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(140, 20);
			this.label8.Text = "Remote address:";
			// 
			// textBoxRemoteAddr
			// 
			this.textBoxRemoteAddr.Location = new System.Drawing.Point(155, 201);
			this.textBoxRemoteAddr.Name = "textBoxRemoteAddr";
			this.textBoxRemoteAddr.Size = new System.Drawing.Size(170, 20);
			this.textBoxRemoteAddr.TabIndex = 7;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(12, 231);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(140, 20);
			this.label9.Text = "TCP/UDP port:";
			// 
			// numericTcpUdpPort
			// 
			this.numericTcpUdpPort.Location = new System.Drawing.Point(155, 228);
			this.numericTcpUdpPort.Name = "numericTcpUdpPort";
			this.numericTcpUdpPort.Size = new System.Drawing.Size(170, 20);
			this.numericTcpUdpPort.TabIndex = 8;
			this.numericTcpUdpPort.Maximum = new decimal(65535);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(12, 258);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(140, 20);
			this.label10.Text = "TCP/UDP timeout (ms):";
			// 
			// numericTcpUdpTimeout
			// 
			this.numericTcpUdpTimeout.Location = new System.Drawing.Point(155, 255);
			this.numericTcpUdpTimeout.Name = "numericTcpUdpTimeout";
			this.numericTcpUdpTimeout.Size = new System.Drawing.Size(170, 20);
			this.numericTcpUdpTimeout.TabIndex = 9;
			this.numericTcpUdpTimeout.Maximum = new decimal(600000);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(12, 285);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(140, 20);
			this.label11.Text = "BACnet port:";
			// 
			// numericBACnetPort
			// 
			this.numericBACnetPort.Location = new System.Drawing.Point(155, 282);
			this.numericBACnetPort.Name = "numericBACnetPort";
			this.numericBACnetPort.Size = new System.Drawing.Size(170, 20);
			this.numericBACnetPort.TabIndex = 10;
			this.numericBACnetPort.Maximum = new decimal(65535);
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(12, 312);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(140, 20);
			this.label12.Text = "Broadcast addresses:";
			// 
			// textBoxBroadcastIPs
			// 
			this.textBoxBroadcastIPs.Location = new System.Drawing.Point(155, 309);
			this.textBoxBroadcastIPs.Name = "textBoxBroadcastIPs";
			this.textBoxBroadcastIPs.Size = new System.Drawing.Size(170, 20);
			this.textBoxBroadcastIPs.TabIndex = 11;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(12, 339);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(140, 20);
			this.label13.Text = "BACnet timeout (ms):";
			// 
			// numericBACnetTimeout
			// 
			this.numericBACnetTimeout.Location = new System.Drawing.Point(155, 336);
			this.numericBACnetTimeout.Name = "numericBACnetTimeout";
			this.numericBACnetTimeout.Size = new System.Drawing.Size(170, 20);
			this.numericBACnetTimeout.TabIndex = 12;
			this.numericBACnetTimeout.Maximum = new decimal(600000);
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(12, 366);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(140, 20);
			this.label14.Text = "Software password:";
			// 
			// textBoxSoftPassword
			// 
			this.textBoxSoftPassword.Location = new System.Drawing.Point(155, 363);
			this.textBoxSoftPassword.Name = "textBoxSoftPassword";
			this.textBoxSoftPassword.Size = new System.Drawing.Size(170, 20);
			this.textBoxSoftPassword.TabIndex = 13;
			this.textBoxSoftPassword.MaxLength = 8;
			// 
			// checkBoxSoftPassProt
			// 
			this.checkBoxSoftPassProt.Location = new System.Drawing.Point(12, 390);
			this.checkBoxSoftPassProt.Name = "checkBoxSoftPassProt";
			this.checkBoxSoftPassProt.Size = new System.Drawing.Size(250, 20);
			this.checkBoxSoftPassProt.TabIndex = 14;
			this.checkBoxSoftPassProt.Text = "Software password protection";
			// 
			// checkBoxShowPassSigns
			// 
			this.checkBoxShowPassSigns.Location = new System.Drawing.Point(12, 414);
			this.checkBoxShowPassSigns.Name = "checkBoxShowPassSigns";
			this.checkBoxShowPassSigns.Size = new System.Drawing.Size(250, 20);
			this.checkBoxShowPassSigns.TabIndex = 15;
			this.checkBoxShowPassSigns.Text = "Show password signs";
			// 
			// listViewDevices
			// 
			this.listViewDevices.CheckBoxes = true;
			this.listViewDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnMarked, this.columnInstance, this.columnName, this.columnFirmware, this.columnModel, this.columnSoftware, this.columnDescription, this.columnIP });
			this.listViewDevices.FullRowSelect = true;
			this.listViewDevices.Location = new System.Drawing.Point(340, 12);
			this.listViewDevices.Name = "listViewDevices";
			this.listViewDevices.Size = new System.Drawing.Size(540, 388);
			this.listViewDevices.TabIndex = 16;
			this.listViewDevices.View = System.Windows.Forms.View.Details;
			this.listViewDevices.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewDevices_ColumnClick);
			// 
			// columnMarked
			// 
			this.columnMarked.Text = "Marked";
			this.columnMarked.Width = 55;
			// 
			// columnInstance
			// 
			this.columnInstance.Text = "Instance";
			this.columnInstance.Width = 60;
			// 
			// columnName
			// 
			this.columnName.Text = "Name";
			this.columnName.Width = 80;
			// 
			// columnFirmware
			// 
			this.columnFirmware.Text = "Firmware";
			this.columnFirmware.Width = 60;
			// 
			// columnModel
			// 
			this.columnModel.Text = "Model";
			this.columnModel.Width = 60;
			// 
			// columnSoftware
			// 
			this.columnSoftware.Text = "Software";
			this.columnSoftware.Width = 60;
			// 
			// columnDescription
			// 
			this.columnDescription.Text = "Description";
			this.columnDescription.Width = 90;
			// 
			// columnIP
			// 
			this.columnIP.Text = "IP";
			this.columnIP.Width = 80;
			// 
			// buttonScan
			// 
			this.buttonScan.Location = new System.Drawing.Point(440, 408);
			this.buttonScan.Name = "buttonScan";
			this.buttonScan.Size = new System.Drawing.Size(75, 25);
			this.buttonScan.TabIndex = 17;
			this.buttonScan.Text = "Scan";
			this.buttonScan.UseVisualStyleBackColor = true;
			this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(720, 408);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 25);
			this.buttonOK.TabIndex = 18;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(805, 408);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 25);
			this.buttonCancel.TabIndex = 19;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// events
			// 
			this.comboBoxComMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxComMode_SelectedIndexChanged);
			this.checkBoxShowPassSigns.CheckedChanged += new System.EventHandler(this.checkBoxShowPassSigns_CheckedChanged);
			// 
			// MainForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(900, 443);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBoxComMode);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBoxSerialPort);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboBoxSerialSpeed);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.numericSerialTimeout);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.numericDeviceAddr);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.comboBoxTcpUdpMode);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.comboBoxLocalAddr);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.textBoxRemoteAddr);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.numericTcpUdpPort);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.numericTcpUdpTimeout);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.numericBACnetPort);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.textBoxBroadcastIPs);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.numericBACnetTimeout);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.textBoxSoftPassword);
			this.Controls.Add(this.checkBoxSoftPassProt);
			this.Controls.Add(this.checkBoxShowPassSigns);
			this.Controls.Add(this.listViewDevices);
			this.Controls.Add(this.buttonScan);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "MainForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Communication Settings";
			this.ResumeLayout(false);
		}

//----------------------------- Variables -------------------------------------

		private string fileName = Application.StartupPath + "\\Communication.cnf";
		/// <summary>
		/// Starts at Descending so the first column click sorts ascending.
		/// </summary>
		private SortOrder sortOrder = SortOrder.Descending;
		/// <summary>
		/// Callback types handed to BACnetScanner for per-device and end-of-scan notification.
		/// </summary>
		private delegate void DeviceFound( BACnetDevice device );
		private delegate void ScanFinished( string error );

		public MainForm()
		{
			InitializeComponent();
			try
			{
				// A failed read is ignored so the form still opens for editing.
				Configuration.readConfiguration( fileName );
			}
			catch( Exception )
			{
				// readConfiguration has left the defaults in Configuration.Current
			}

			// The two fixed entries come before the detected ports; the box stays editable, so a
			// saved port name not in the list can still be shown through Text.
			comboBoxSerialPort.Items.Add( "COMx (autodetect)" );
			comboBoxSerialPort.Items.Add( "USB" );
			comboBoxSerialPort.Items.AddRange( Connection.GetAvailablePorts() );
			comboBoxSerialSpeed.Items.AddRange( BoudrateConst.BoudrateName );
			foreach( Connection.EthernetHardware hardware in Connection.GetEthernetHardware() )
				comboBoxLocalAddr.Items.Add( hardware.IPaddrress );

			CurrentConfiguration c = Configuration.Current;
			// Combo indexes are cast straight to and from the enums, so item order in
			// InitializeComponent must match ComModeType and TCPUDPModeType.
			comboBoxComMode.SelectedIndex = (int)c.ComMode;
			comboBoxSerialPort.Text = c.SerialPort;
			// Stored speed codes are offset by 2 from the list index: code 2 is index 0, code 5 is
			// index 3; takeConfiguration adds the 2 back.
			comboBoxSerialSpeed.SelectedIndex = c.SerialSpeed - 2;
			// NumericUpDown throws ArgumentOutOfRangeException for a value outside 0 to its
			// Maximum (600000 ms, 255 or 65535), so stored values must lie in those ranges.
			numericSerialTimeout.Value = c.SerialTimeout;
			numericDeviceAddr.Value = c.DeviceAddr;
			comboBoxTcpUdpMode.SelectedIndex = (int)c.TcpUdpMode;
			comboBoxLocalAddr.Text = c.LocalAddr;
			textBoxRemoteAddr.Text = c.RemoteAddr;
			numericTcpUdpPort.Value = c.TcpUdpPort;
			numericTcpUdpTimeout.Value = c.TcpUdpTimeout;
			numericBACnetPort.Value = c.BACnetPort;
			if( c.BroadcastIPs != null )
				textBoxBroadcastIPs.Text = String.Join( ", ", c.BroadcastIPs );
			numericBACnetTimeout.Value = c.BACnetTimeout;
			checkBoxSoftPassProt.Checked = c.SoftPassProt;
			textBoxSoftPassword.Text = c.SoftPassword;
			checkBoxShowPassSigns.Checked = c.ShowPassSigns;
			// Called directly because setting Checked to its current value raises no event, and
			// the password mask must still be applied.
			checkBoxShowPassSigns_CheckedChanged( null, null );

			if( c.Devices != null )
			{
				foreach( DeviceCom d in c.Devices )
					showDevice( d );
			}
		}

		// takes the entered settings into Configuration.Current
		private void takeConfiguration()
		{
			CurrentConfiguration c = Configuration.Current;
			c.ComMode = (ComModeType)comboBoxComMode.SelectedIndex;
			c.SerialPort = comboBoxSerialPort.Text;
			c.SerialSpeed = (byte)(comboBoxSerialSpeed.SelectedIndex + 2);
			c.SerialTimeout = (int)numericSerialTimeout.Value;
			c.DeviceAddr = (byte)numericDeviceAddr.Value;
			c.TcpUdpMode = (TCPUDPModeType)comboBoxTcpUdpMode.SelectedIndex;
			c.LocalAddr = comboBoxLocalAddr.Text;
			c.RemoteAddr = textBoxRemoteAddr.Text;
			c.TcpUdpPort = (int)numericTcpUdpPort.Value;
			c.TcpUdpTimeout = (int)numericTcpUdpTimeout.Value;
			c.BACnetPort = (int)numericBACnetPort.Value;
			c.BroadcastIPs = textBoxBroadcastIPs.Text.Split( new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries );
			c.BACnetTimeout = (int)numericBACnetTimeout.Value;
			c.SoftPassProt = checkBoxSoftPassProt.Checked;
			c.SoftPassword = textBoxSoftPassword.Text;
			c.ShowPassSigns = checkBoxShowPassSigns.Checked;
		}

		private string[] deviceTexts( DeviceCom d )
		{
			// The first text is empty because the Marked column shows the row checkbox; indexes
			// follow the column order.
			return new string[] { "", d.Instance.ToString(), d.Name, d.Firmware, d.Model, d.Software, d.Description, d.IP };
		}

		// one row per device, holding its DeviceCom
		private void showDevice( DeviceCom d )
		{
			ListViewItem item = new ListViewItem( deviceTexts( d ) );
			item.Checked = d.Marked;
			item.Tag = d;
			listViewDevices.Items.Add( item );
		}

		// called by BACnetScanner for each device that answers
		private void deviceFound( BACnetDevice device )
		{
			foreach( ListViewItem item in listViewDevices.Items )
			{
				DeviceCom d = (DeviceCom)item.Tag;
				// A device already listed is updated in place and keeps its Marked state; a new
				// one is appended unmarked.
				if( d.Instance == device.Instance )
				{
					d.Update( device.Name, device.Firmware, device.Model, device.Software, device.Description );
					d.Address = device.Address;
					d.IP = device.IP;
					string[] texts = deviceTexts( d );
					// Starting at 1 leaves the Marked subitem and the checkbox untouched.
					for( int i = 1; i < texts.Length; i++ )
						item.SubItems[i].Text = texts[i];
					return;
				}
			}
			showDevice( new DeviceCom( false, device.Instance, device.Name, device.Firmware, device.Model, device.Software, device.Description, device.Address, device.IP ) );
		}

		private void scanFinished( string error )
		{
			// Re-runs the mode handler to re-enable Scan only if BACnet/IP is still selected; a
			// null error means the scan ended without failure.
			Connection.Close();
			comboBoxComMode_SelectedIndexChanged( null, null );
			if( error != null )
				MessageBox.Show( this, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
		}

		private void buttonScan_Click( object sender, EventArgs e )
		{
			// Stores the entered settings in Configuration.Current before the port is opened.
			takeConfiguration();
			try
			{
				// A false return is turned into an exception so both failures share one path:
				// close the port and report.
				if( ! Connection.ComOpen( false ) )
					throw new Exception( "Can't open communication port" );
			}
			catch( Exception exc )
			{
				Connection.Close();
				MessageBox.Show( this, exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}
			// Stays disabled until scanFinished runs.
			buttonScan.Enabled = false;
			BACnetScanner.BACnetScanDevices( this, new DeviceFound( deviceFound ), new ScanFinished( scanFinished ) );
		}

		private void buttonOK_Click( object sender, EventArgs e )
		{
			takeConfiguration();
			// Rows are saved in list order; each Tag's DeviceCom is updated in place with its
			// checkbox state.
			DeviceCom[] devices = new DeviceCom[listViewDevices.Items.Count];
			for( int i = 0; i < devices.Length; i++ )
			{
				devices[i] = (DeviceCom)listViewDevices.Items[i].Tag;
				devices[i].Marked = listViewDevices.Items[i].Checked;
			}
			Configuration.Current.Devices = devices;
			try
			{
				Configuration.writeConfiguration( fileName );
			}
			catch( Exception exc )
			{
				// On a write failure the form stays open with the edits intact.
				MessageBox.Show( this, exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}
			Close();
		}

		private void buttonCancel_Click( object sender, EventArgs e )
		{
			Close();
		}

		private void comboBoxComMode_SelectedIndexChanged( object sender, EventArgs e )
		{
			// Scanning is only offered in BACnet/IP mode.
			buttonScan.Enabled = comboBoxComMode.SelectedIndex == (int)ComModeType.BACnetIP;
		}

		private void checkBoxShowPassSigns_CheckedChanged( object sender, EventArgs e )
		{
			// '\0' turns masking off so the password is shown.
			textBoxSoftPassword.PasswordChar = checkBoxShowPassSigns.Checked ? '\0' : '*';
		}

		private void listViewDevices_ColumnClick( object sender, ColumnClickEventArgs e )
		{
			// Any column click flips the direction, even on a different column; assigning a new
			// sorter re-sorts the list.
			if( sortOrder == SortOrder.Ascending )
				sortOrder = SortOrder.Descending;
			else
				sortOrder = SortOrder.Ascending;
			listViewDevices.ListViewItemSorter = new ListViewItemComparer3( e.Column, sortOrder );
		}
	}
}
