/*
 * Tests of the settings side: the configuration file round trip and its defaults, the settings
 * form writing what is typed into it, the list comparer, and Connection's hardware list and serial
 * open. Each test sets the static Configuration.Current before use, since readConfiguration,
 * writeConfiguration and the form all go through it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BACnet;
using Communication;
using Xunit;

public class ConfigurationTests
{
    [Fact]
    public void WriteReadDelete()
    {
        string file = Path.Combine(Path.GetTempPath(), "cnf-test-" + Guid.NewGuid() + ".cnf");
        Configuration.Current = new CurrentConfiguration();
        Configuration.Current.ComMode = ComModeType.BACnetIP;
        Configuration.Current.BroadcastIPs = new string[] { "127.0.0.2", "127.0.0.3" };
        Configuration.Current.Devices = new DeviceCom[] { new DeviceCom(true, 7, "n", "f", "m", "s", "d", new BACNET_ADDRESS(new byte[] { 1 }, 5), "127.0.0.2") };
        Configuration.writeConfiguration(file);
        // Nulling Current makes the checks depend on readConfiguration rebuilding it from the
        // file.
        Configuration.Current = null;
        Configuration.readConfiguration(file);
        Assert.Equal(ComModeType.BACnetIP, Configuration.Current.ComMode);
        Assert.Equal(new string[] { "127.0.0.2", "127.0.0.3" }, Configuration.Current.BroadcastIPs);
        Assert.Equal(7u, Configuration.Current.Devices[0].Instance);
        // The device's BACNET_ADDRESS, with network 5, survives the write and read.
        Assert.Equal(5, Configuration.Current.Devices[0].Address.net);
        Configuration.deleteConfiguration(file);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void MissingFileThrowsAndLeavesDefaults()
    {
        Configuration.Current = null;
        // Even when reading throws, Current is left set to a default configuration: Serial mode
        // and SerialSpeed 9.
        Assert.ThrowsAny<Exception>(() => Configuration.readConfiguration("/nonexistent/Communication.cnf"));
        Assert.Equal(ComModeType.Serial, Configuration.Current.ComMode);
        Assert.Equal(9, Configuration.Current.SerialSpeed);
    }
}

public class SettingsFormTests
{
    static T Find<T>(Form form, string name) where T : Control
    {
        // Searches nested controls too and takes the first match; a missing name throws.
        return (T)form.Controls.Find(name, true)[0];
    }

    [Fact]
    public void OkWritesWhatWasEntered()
    {
        // the form reads and writes the file where the program would: beside it
        string file = Application.StartupPath + "\\Communication.cnf";
        Configuration.Current = new CurrentConfiguration();
        // The device starts unmarked, so checking it in the list shows up in the file.
        Configuration.Current.Devices = new DeviceCom[] { new DeviceCom(false, 7, "n", "f", "m", "s", "d", new BACNET_ADDRESS(new byte[0], 0), "127.0.0.2") };
        Configuration.writeConfiguration(file);
        try
        {
            CommunicationSettings.MainForm form = new CommunicationSettings.MainForm();
            form.Show();
            // Indexes are not stored as they are: mode index 2 reads back as BACnetIP and speed
            // index 0 as SerialSpeed 2.
            Find<ComboBox>(form, "comboBoxComMode").SelectedIndex = 2;
            Find<ComboBox>(form, "comboBoxSerialSpeed").SelectedIndex = 0;
            Find<ComboBox>(form, "comboBoxLocalAddr").Text = "127.0.0.1";
            // A list separated by a comma and a space is split into two entries.
            Find<TextBox>(form, "textBoxBroadcastIPs").Text = "127.0.0.2, 127.0.0.3";
            Find<NumericUpDown>(form, "numericBACnetPort").Value = 47900;
            Find<CheckBox>(form, "checkBoxSoftPassProt").Checked = true;
            Find<TextBox>(form, "textBoxSoftPassword").Text = "secret";
            ListView list = Find<ListView>(form, "listViewDevices");
            // The list shows the instance in its second column.
            Assert.Equal("7", list.Items[0].SubItems[1].Text);
            list.Items[0].Checked = true;
            // OK writes the file that the test then reads back.
            Find<Button>(form, "buttonOK").PerformClick();

            Configuration.Current = null;
            Configuration.readConfiguration(file);
            CurrentConfiguration c = Configuration.Current;
            Assert.Equal(ComModeType.BACnetIP, c.ComMode);
            Assert.Equal(2, c.SerialSpeed);
            Assert.Equal("127.0.0.1", c.LocalAddr);
            Assert.Equal(new string[] { "127.0.0.2", "127.0.0.3" }, c.BroadcastIPs);
            Assert.Equal(47900, c.BACnetPort);
            Assert.True(c.SoftPassProt);
            Assert.Equal("secret", c.SoftPassword);
            Assert.True(c.Devices[0].Marked);
            Assert.Equal("127.0.0.2", c.Devices[0].IP);
        }
        finally
        {
            // The file is removed even when an assertion fails.
            File.Delete(file);
        }
    }

    [Fact]
    public void ComparerSortsInstanceAsNumber()
    {
        ListViewItem a = new ListViewItem(new string[] { "", "12", "b" });
        ListViewItem b = new ListViewItem(new string[] { "", "7", "a" });
        // Column 1 compares as numbers: 12 sorts after 7, although "12" comes before "7" as text;
        // Descending flips the sign.
        Assert.True(new CommunicationSettings.ListViewItemComparer3(1, SortOrder.Ascending).Compare(a, b) > 0);
        Assert.True(new CommunicationSettings.ListViewItemComparer3(1, SortOrder.Descending).Compare(a, b) < 0);
        // Column 2 compares as text, "b" after "a".
        Assert.True(new CommunicationSettings.ListViewItemComparer3(2, SortOrder.Ascending).Compare(a, b) > 0);
        // the first column holds only the check boxes: every row is its equal
        Assert.Equal(0, new CommunicationSettings.ListViewItemComparer3(0, SortOrder.Ascending).Compare(a, b));
    }
}

public class ConnectionTests
{
    [Fact]
    public void PortsHardwareAndPortThatCannotOpen()
    {
        bool loopback = false;
        // The hardware list must include the loopback address.
        foreach (Connection.EthernetHardware hardware in Connection.GetEthernetHardware())
            loopback |= hardware.IPaddrress == "127.0.0.1";
        Assert.True(loopback);

        Configuration.Current = new CurrentConfiguration();
        Configuration.Current.SerialPort = "/nonexistent/ttyS9";
        // A port path that does not exist makes SerialComOpen throw; Close afterwards releases
        // whatever it opened.
        Assert.ThrowsAny<Exception>(() => Connection.SerialComOpen(7));
        Connection.Close();
    }
}
