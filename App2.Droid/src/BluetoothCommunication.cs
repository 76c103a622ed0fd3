/*
 * Keeps a Bluetooth serial link to a device and reports its state to the shared App.
 * BluetoothReciever turns adapter, connection and bond broadcasts into three kinds of response:
 * changes of App.BTconnected, a prompt link check through MMUInterface.connectivityTimer, or a new
 * connection attempt. BluetoothFunctionality needs BT_init to run first, because it fetches the
 * adapter and allocates the receive buffer. checkBT then tries bonded devices in order through
 * connectRFComm, and a successful connection starts the receive task and the initial readout on
 * App._MMUInterface. readDataOverBT and sendDateOverBT move bytes over the open socket, and a lost
 * link clears BTconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Java;
using Java.IO;
using Java.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace App2.Droid
{
    [BroadcastReceiver]
    public class BluetoothReciever : BroadcastReceiver
    {
        public delegate void AdapterStateChange(State state);
        public event AdapterStateChange AdpaterStateChangeEvent;
        /// <summary>
        /// Read once, when the receiver is created, so it holds whatever Application.Current was at
        /// that moment.
        /// </summary>
        private App currentApp = ((App)Xamarin.Forms.Application.Current);

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == BluetoothAdapter.ActionStateChanged)
            {
                // -1 is the fallback when the extra is missing; it matches neither Off nor On, so
                // the switch then does nothing.
                State adapterState = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                State oldAdapterState = (State)intent.GetIntExtra(BluetoothAdapter.ExtraPreviousState, -1);

                switch (adapterState)
                {
                    //Verbindung wurde getrennt
                    case State.Off:
                        currentApp.BTconnected = false;
                        break;
                    //Verbindung wurde hergestellt
                    case State.On:                      
                        // Setting the timer to 1 makes the interface check the link at its next
                        // tick.
                        MMUInterface.connectivityTimer = 1;
                        break;
                    default:
                        break;
                }
            }
            else if (intent.Action == BluetoothDevice.ActionFound)
            {
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                // A discovered device triggers the same early link check as the adapter turning
                // on.
                MMUInterface.connectivityTimer = 1;
            }

            else if (intent.Action == BluetoothAdapter.ActionConnectionStateChanged)
            {
                // Connection-state ints share the State enum, which is why Connected and
                // Disconnected can be matched here.
                State adapterState = (State)intent.GetIntExtra(BluetoothAdapter.ExtraConnectionState, -1);
                State oldAdapterState = (State)intent.GetIntExtra(BluetoothAdapter.ExtraPreviousConnectionState, -1);

                switch (adapterState)
                {
                    case State.Disconnected:
                        break;
                    case State.Connected:
                        // The toast names the device that connected.
                        Toast.MakeText(context, "Connected to " + ((BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice)).Name, ToastLength.Short).Show(); 
                        // Same follow-up as a successful connectRFComm: mark the link up, make
                        // sure the receive task runs, then request the initial readout.
                        currentApp.BTconnected = true;
                        App._MMUInterface.checkAndRunRecTask();
                        App._MMUInterface.initialReadOut();
                        break;
                    default:
                        break;

                }
            }


            else if (intent.Action == BluetoothDevice.ActionBondStateChanged)
            {
                // Bond states are compared as plain ints against the Bond enum.
                int adapterState = intent.GetIntExtra(BluetoothDevice.ExtraBondState, -1);
                int oldAdapterState = intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, -1);

                // Only a completed bond starts a connection attempt; bonding in progress or
                // unbonding only leads to the link check below.
                if (adapterState == (int)Bond.Bonded)
                {
                    //New Dev paired
                    currentApp.ConnectRfComm();
                }


                MMUInterface.connectivityTimer = 1;
            }
        }
    }

    /// <summary>
    /// Owns the adapter, the RFCOMM socket and its streams. BT_init must run before checkBT,
    /// checkBondedDevice and readDataOverBT, which use the adapter and buffer it sets.
    /// </summary>
    public class BluetoothFunctionality
    {
        public BluetoothReciever BTReciever;
        private BluetoothAdapter mBluetoothAdapter;
        public BluetoothDevice actualDevice;
        public BluetoothSocket BT_RFSocket;
        /// <summary>
        /// The buffer is static and holds 255 bytes; inDataPointer is its current fill level and
        /// the next write position.
        /// </summary>
        static byte[] inData;
        short inDataPointer;
        private App currentApp = ((App)Xamarin.Forms.Application.Current);      
        /// <summary>
        /// Counts IOExceptions in a row while reading; each successful read pass sets it back to 0.
        /// </summary>
        public int ioFails;
        public System.IO.Stream outputStream;
        public BufferedInputStream inputStreamRead;
        private BufferedReader buffer;
        public bool BTConnctionOpen;

        /// <summary>
        /// Bonds actualDevice unless a bonded device already has its address; nothing happens while
        /// actualDevice is null.
        /// </summary>
        public void BT_StartPairing()
        {
            if (actualDevice != null)
            {
                foreach (BluetoothDevice dev in mBluetoothAdapter.BondedDevices)
                {
                    if (dev.Address == this.actualDevice.Address)
                    {
                         return;
                    }
                }
                actualDevice.CreateBond();
            }
        }

        /// <summary>
        /// Without an adapter, the receiver is not registered and mBluetoothAdapter stays null.
        /// </summary>
        public void BT_init(BluetoothReciever BTReciever)
        {
            inData = new byte[255];
            inDataPointer = 0;
            //Get BT Adapter onCreate
            mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            //Next steps
            if (mBluetoothAdapter != null)
            {
                // Each call adds one action for the same receiver instance, so its single
                // OnReceive gets all five broadcasts.
                Forms.Context.RegisterReceiver(BTReciever, new IntentFilter(BluetoothAdapter.ActionStateChanged));
                Forms.Context.RegisterReceiver(BTReciever, new IntentFilter(BluetoothAdapter.ActionConnectionStateChanged));
                Forms.Context.RegisterReceiver(BTReciever, new IntentFilter(BluetoothDevice.ActionFound));
                Forms.Context.RegisterReceiver(BTReciever, new IntentFilter(BluetoothDevice.ActionBondStateChanged));
                Forms.Context.RegisterReceiver(BTReciever, new IntentFilter(BluetoothDevice.ActionUuid));
            }
            else
            {
                //no BT avaiable
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Devices are tried one at a time, and the loop
        /// stops at the first one that leaves BTconnected true.
        /// </summary>
        public async void checkBT()
        {
            List<BluetoothDevice> BT_Devices = checkBondedDevice();

            // With the adapter off, no device is tried, yet BTTryToConnect is still cleared below.
            if (mBluetoothAdapter.State == State.On)
            {
                foreach (BluetoothDevice dev in BT_Devices)
                {
                    await connectRFComm(dev);
                    if (currentApp.BTconnected == true)
                        break;
                }
            }
            currentApp.BTTryToConnect = false;
        }

        /// <summary>
        /// Returns bonded devices whose name contains the fixed model text, with the last connected
        /// one first. Example: matches A, B, C where LAST_CONN is B's address: A gives [A], B is
        /// inserted in front to give [B, A], and C is appended to give [B, A, C].
        /// </summary>
        public List<BluetoothDevice> checkBondedDevice()
        {
            Helpers.Preferences prefs = new Helpers.Preferences();
            string lastDevConnected = prefs.getString("LAST_CONN");
            List<BluetoothDevice> devices = new List<BluetoothDevice>();
            foreach (BluetoothDevice dev in mBluetoothAdapter.BondedDevices)
            {
                if (dev.Name != null && dev.Name.Contains("QUARIREX MediaBox"))
                {
                    if ((lastDevConnected != null) && (dev.Address == lastDevConnected))
                    {
                        devices.Insert(0, dev);
                    }
                    else
                    {
                        devices.Add(dev);
                    }


                }
            }
                return devices;
        }

        public async Task connectRFComm(BluetoothDevice BLT_Dev)
        {
            Helpers.Preferences prefs = new Helpers.Preferences();
            // Releases the earlier socket before the field is replaced, so one socket at most
            // stays open.
            if (this.BT_RFSocket != null)
                BT_RFSocket.Close();
            BT_RFSocket = BLT_Dev.CreateInsecureRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
            try
            {
                await BT_RFSocket.ConnectAsync();
                if (BT_RFSocket.IsConnected)
                {
                    // Storing the address puts this device at the front of checkBondedDevice's
                    // list next time.
                    prefs.setString("LAST_CONN", BLT_Dev.Address);
                    currentApp.BTconnected = true;
                    App._MMUInterface.checkAndRunRecTask();
                    App._MMUInterface.initialReadOut();
                }
                else
                    currentApp.BTconnected = false;

            }
            catch (IOException e)
            {
                // A Java IOException from a failed connect marks the link down; other exception
                // types are not caught here.
                currentApp.BTconnected = false;
                System.Console.WriteLine("Connection failed " + e.Message);
            }
        }
        
        /// <summary>
        /// Blocks its thread while the link lasts. It polls the stream, appends the bytes to inData
        /// and hands the buffer to checkIncomingData. It returns only after 51 IOExceptions in a
        /// row, and then it clears BTconnected.
        /// </summary>
        public void readDataOverBT()
        {
            int byteCnt;

            inDataPointer = 0;
            Android.OS.Process.SetThreadPriority(ThreadPriority.MoreFavorable);
            inputStreamRead = new BufferedInputStream(BT_RFSocket.InputStream, 255);

            while (true)
            {
                try
                {
                    while ((byteCnt = inputStreamRead.Available()) > 0)
                    {
                        // A full buffer starts over at index 0 and drops the bytes not yet
                        // consumed.
                        if (inDataPointer >= inData.Length)
                        {
                            inDataPointer = 0;
                        }
                        // Reads no more than the free space allows. Example: at fill 250 with 20
                        // bytes available, min(20, 5) gives 5 bytes, the fill reaches 255, and the
                        // next pass wraps to 0.
                        int readCnt = inputStreamRead.Read(inData, inDataPointer, Math.Min(byteCnt, inData.Length - inDataPointer));
                        if (readCnt > 0)
                        {
                            inDataPointer = (short)(inDataPointer + readCnt);
                        }
                        // The fill level is at most 255, so it fits the byte. A false result
                        // resets the fill so the next bytes overwrite from index 0; true keeps
                        // them, so later bytes are appended.
                        if (!(App._MMUInterface.checkIncomingData(inData, (byte)inDataPointer)))
                        {
                            inDataPointer = 0;
                        }
                        ioFails = 0;
                        Java.Lang.Thread.Sleep(10);
                    }
                    // The 10 ms pauses keep the polling loop from spinning while no data is
                    // available.
                    Java.Lang.Thread.Sleep(10);
                }
                catch (IOException x)
                {
                    ioFails++;
                    if (ioFails > 50)
                    {
                        currentApp.BTconnected = false;
                        ioFails = 0;
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Writes the first len bytes, so 255 at most. If fetching the stream fails, the write uses
        /// the stream stored before; errors are logged, and only a "Broken pipe" message marks the
        /// link down.
        /// </summary>
        public void sendDateOverBT(byte[] dataToSend, byte len)
        {     
            try
            {
                outputStream = BT_RFSocket.OutputStream;
            }
            catch(Exception e)
            {
                Console.WriteLine("Error:" + e.Message);
            }
            try
            {     
                outputStream.Write(dataToSend, 0, len);                
            }
            catch (Exception e)
            {
                Console.WriteLine("Error:"  + e.Message);
                if (e.Message == "Broken pipe")
                    currentApp.BTconnected = false;

            }
        }


    }
    
    /// <summary>
    /// Implements the profile service listener with empty callbacks.
    /// </summary>
    public class ProfileListener : IBluetoothProfileServiceListener
    {
        public IntPtr Handle
        {
            get;
        }

        public void Dispose()
        {
        }

        public void OnServiceConnected([GeneratedEnum] ProfileType profile, IBluetoothProfile proxy)
        {

        }

        public void OnServiceDisconnected([GeneratedEnum] ProfileType profile)
        {
   
        }
    }
}
