/*
 * Finds BACnet devices on a background thread and reports each one to a window. A Who-Is is
 * broadcast to every configured address. I-Am replies are decoded and handed to the window until
 * replies stop or the configured timeout passes since the last one. Every device found is then
 * asked for all its properties in turn. Results and the final outcome reach the window through
 * Form.Invoke, so the callbacks run on its UI thread while the scan thread waits for them to
 * return.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Communication;
using BACnet;

namespace CommunicationSettings
{
    class BACnetScanner
    {
        /// <summary>
        /// Static, so these hold the form and delegates of the most recent BACnetScanDevices call;
        /// bacNetScan reads them from its own thread.
        /// </summary>
        static Delegate bacNetMethod = null, bacNetFinish = null;
        static Form bacNetForm;

        // method gets each device that answers; finishOK the error that stopped the scan, or null
        public static System.Threading.Thread BACnetScanDevices(System.Windows.Forms.Form form, Delegate method, Delegate finishOK)
        {
            Thread thread = null;
            // These are set before the thread starts because bacNetScan takes no arguments and
            // reads them from the static fields.
            bacNetForm = form;
            bacNetMethod = method;
            bacNetFinish = finishOK;

            ThreadStart ts = new ThreadStart(bacNetScan);
            thread = new Thread(ts);
            thread.Start();
            return thread;
        }

        private static void bacNetScan()
        {
            String error = null;
            try
            {
                byte[] data = new byte[1500];
                int rxlen;
                String ip;

                //WhoIs
                BACnetDevice.Clear();
                // One buffer is reused for every request and reply, and rxlen is the length of the
                // encoded Who-Is.
                rxlen = BACnetDevice.EncodeWhoIs(ref data);
                // With no broadcast addresses configured, the limited broadcast address is used
                // and written back into the configuration.
                if ((Configuration.Current.BroadcastIPs == null) || (Configuration.Current.BroadcastIPs.Length == 0))
                {
                    Configuration.Current.BroadcastIPs = new string[] { "255.255.255.255" };
                }

                foreach (String broadcastIP in Configuration.Current.BroadcastIPs)
                {
                    // A failed send to one address is ignored so the remaining addresses still get
                    // the Who-Is.
                    try
                    {
                        Connection.BACnetSendPDU(broadcastIP, data, rxlen);
                    }
                    catch (Exception)
                    {
                    }
                }

                // TickCount is in milliseconds, and ti is reset on every decoded I-Am, so the
                // timeout counts from the last device found, not from the start of the scan.
                int ti = System.Environment.TickCount;
                while (true)
                {
                    ip = null;
                    rxlen = Connection.BACnetReceivePDU(ref data, ref ip);

                    // A receive result of zero or less ends discovery at once, whatever the
                    // timeout.
                    if (rxlen <= 0)
                        break;

                    BACnetDevice device = BACnetDevice.DecodeIAm(data, ip);
                    if (device != null)
                    {
                        bacNetForm.Invoke(bacNetMethod, new object[] { device });
                        ti = System.Environment.TickCount;
                    }

                    if (System.Environment.TickCount - ti > Configuration.Current.BACnetTimeout)
                        break;
                }

                // Try count per device; 3 marks it finished, either after three unanswered
                // requests or after any reply for it.
                byte[] hasResponseByte = new byte[BACnetDevice.Device_Count];
                for (int y = 0; y < hasResponseByte.Length; y++)
                {
                    hasResponseByte[y] = 0;
                }
                // i only moves inside the search below, so a silent device is asked three times in
                // a row (counts 0, 1, 2) before the scan moves past it.
                for (int i = 0; i < BACnetDevice.Device_Count; )
                {
                    int j;
                    // Looks at up to Device_Count slots starting at i, wrapping to 0, for a device
                    // still under three tries; finding none means every device is finished.
                    for (j = 0; j < BACnetDevice.Device_Count; j++)
                    {
                        if (hasResponseByte[i] < 3)
                            break;
                        i++;
                        if (i >= BACnetDevice.Device_Count)
                            i = 0;
                    }
                    if (j >= BACnetDevice.Device_Count)
                        break; //All devices had trys.

                    BACnetDevice dev = (BACnetDevice)BACnetDevice.DevicesList[i];

                    rxlen = dev.EncodeReadDeviceAllProperties(ref data);
                    Connection.BACnetSendPDU(dev.IP, data, rxlen);
                    hasResponseByte[i]++;

                    ip = null;
                    rxlen = Connection.BACnetReceivePDU(ref data, ref ip);
                    if (rxlen > 0)
                    {
                        // The reply is matched by invoke ID, so it may belong to a different
                        // device from the one just asked, and that device is the one marked
                        // finished.
                        BACnetDevice invokeDev = BACnetInvoke.GetDeviceByInvoke(data);
                        if (invokeDev != null)
                        {
                            invokeDev.DecodeReadDeviceAllProperties(data);

                            bacNetForm.Invoke(bacNetMethod, new object[] { invokeDev });

                            if (BACnetDevice.DevicesList.Contains(invokeDev))
                                hasResponseByte[BACnetDevice.DevicesList.IndexOf(invokeDev)] = 3;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            // Reached even after an exception, so the window is always told the scan has ended,
            // and why it stopped (null when nothing went wrong); a window closed during the scan
            // is not there to be told.
            try
            {
                bacNetForm.Invoke(bacNetFinish, new object[] { error });
            }
            catch (Exception)
            {
            }
        }
    }
}
